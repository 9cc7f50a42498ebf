/*
 * Shows incoming events in a dialog that cannot be cancelled and can appear over the lock screen.
 * The events sit in a RecyclerView adapter whose Items list this view edits directly. The view
 * model pushes changes through a bound interaction: single or batch inserts, trimming, active-flag
 * toggles and new-event notices. OnInteractionRequested applies each change to Items and raises
 * the matching adapter notice. A scroll listener reports the position and when either edge is
 * reached; the edge handlers pull a page from the view model, swap it into the list, then clear
 * the listener's IsLoading flag. OnCreateView must assign every view field before OnViewCreated
 * applies the binding that starts interaction callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Registrator.Droid.Adapters;
using Registrator.UI.Interactions;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Registrator.UI.ViewModels;
using Registrator.Droid.Fragments;
using Android.App;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Registrator.UI.Models.Dialog;
using System.Threading.Tasks;
using Android.Support.Constraints;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation()]
    [Register("DialogNewEventView")]
    class DialogNewEventView : MvxDialogFragment<DialogNewEventViewModel>
    {
        private RecyclerView _recyclerView;
        /// <summary>
        /// Raises the load-down, load-up and position events; the two load handlers clear its
        /// IsLoading flag once they finish.
        /// </summary>
        private OnScrollListener _scrollListener;
        private NewEventListAdapter _adapter;
        private Button _button;
        private FrameLayout _upButton;
        private TextView _newEventText;
        private ImageView _imageUp;
        private ImageView _imageUpCount;
        /// <summary>
        /// Counts new-event notices received while the list is away from the top, shown in the up
        /// button badge; it is reset when the reported position is 0 or below and when the view is
        /// created.
        /// </summary>
        private int _countNewEvent;
        private IMvxInteraction<NewAlarmInteraction> _interaction;
        /// <summary>
        /// Set by the one-way binding in OnViewCreated; the setter moves the Requested subscription
        /// from the previous interaction to the new one, so only one interaction drives the list.
        /// </summary>
        public IMvxInteraction<NewAlarmInteraction> Interaction
        {
            get => _interaction;
            set
            {
                if (_interaction != null)
                    _interaction.Requested -= OnInteractionRequested;
                _interaction = value;
                _interaction.Requested += OnInteractionRequested;
            }
        }

        /// <summary>
        /// Applies one change from the view model to the adapter's list and sends the matching
        /// adapter notice. Afterwards it refreshes the acknowledge button label from the resulting
        /// item count.
        /// </summary>
        private void OnInteractionRequested(object sender, MvxValueEventArgs<NewAlarmInteraction> e)
        {
            switch (e.Value.Type)
            {
                // A single new event goes to index 0, and the list scrolls there.
                case NewAlarmInteraction.NewAlarmType.Single:
                    _adapter.Items.Insert(0, e.Value.Singe);
                    _adapter.NotifyItemInserted(0);

                    _recyclerView.ScrollToPosition(0);
                    break;
                // A batch is prepended in its given order, and the adapter is told the whole data
                // set changed rather than given a range notice.
                case NewAlarmInteraction.NewAlarmType.Multi:
                    _adapter.Items.InsertRange(0, e.Value.List);
                    _adapter.NotifyDataSetChanged();
                    break;
                // Trims DeleteItems rows from the end of the list: with ItemCount 30 and
                // DeleteItems 5, RemoveRange starts at index 25.
                case NewAlarmInteraction.NewAlarmType.Delete:
                    _adapter.Items.RemoveRange(_adapter.ItemCount - e.Value.DeleteItems, e.Value.DeleteItems);
                    _adapter.NotifyItemRangeRemoved(_adapter.ItemCount - e.Value.DeleteItems, e.Value.DeleteItems);
                    break;
                case NewAlarmInteraction.NewAlarmType.Notification:
                    // The notice is counted only while the stored scroll position is not 0; the
                    // arrow image is swapped for the count image.
                    if (ViewModel.ScrollPosition != 0)
                    {
                        _countNewEvent++;
                        _newEventText.Text = _countNewEvent.ToString();
                        _imageUp.Visibility = ViewStates.Gone;
                        _imageUpCount.Visibility = ViewStates.Visible;
                    }
                    break;
                case NewAlarmInteraction.NewAlarmType.Active:
                case NewAlarmInteraction.NewAlarmType.DeActive:
                    // Matches the row through the item's Compare method rather than by reference;
                    // if no row matches, the change is ignored.
                    var item = _adapter.Items.FirstOrDefault(x => x.Compare(e.Value.Singe));

                    if (item != null)
                    {
                        switch (e.Value.Type)
                        {
                            case NewAlarmInteraction.NewAlarmType.Active:
                                item.IsActive = true;
                                break;
                            case NewAlarmInteraction.NewAlarmType.DeActive:
                                item.IsActive = false;
                                break;
                        }

                        // Writes the item back at its own index and notifies only that row, so
                        // just that row rebinds with the new IsActive value.
                        var index = _adapter.Items.IndexOf(item);
                        _adapter.Items[index] = item;
                        _adapter.NotifyItemChanged(index);
                    }
                    break;
            }


            // Uses the first label when more than one item is listed, and the single-item label
            // set in OnCreateView otherwise.
            _button.Text = _adapter.ItemCount > 1 ? "Квитировать все" : "Квитировать";
        }

        /// <summary>
        /// Inflates the bound layout and frames the dialog. Wires up the list, scroll listener,
        /// acknowledge button and up button, assigning every field the handlers use.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var contentLayout = this.BindingInflate(Resource.Layout.dialog_new_event, null);
            contentLayout.Background = Resources.GetDrawable(Resource.Drawable.BackIconAnim, Application.Context.Theme);
            // A transparent window background leaves the layout's own drawable as the visible
            // frame.
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            // Neither the back key nor a touch outside dismisses this dialog.
            this.Cancelable = false;
            this.Dialog.SetCanceledOnTouchOutside(false);


            _recyclerView = contentLayout.FindViewById<RecyclerView>(Resource.Id.RV_EventList);
            LinearLayoutManager linearLayoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            linearLayoutManager.AutoMeasureEnabled = false;
            _recyclerView.SetLayoutManager(linearLayoutManager);
            _recyclerView.NestedScrollingEnabled = false;
            _scrollListener = new OnScrollListener(linearLayoutManager);
            _adapter = new NewEventListAdapter();
            _recyclerView.SetAdapter(_adapter);
            _recyclerView.AddOnScrollListener(_scrollListener);

            // Attached here and detached in OnDestroyView, so each created view subscribes once.
            _scrollListener.LoadMoreEvent += ScrollListenerOnLoadDownEvent;
            _scrollListener.LoadUpEvent += ScrollListenerOnLoadUpEvent;
            _scrollListener.UpPosition += ScrollListenerOnUpPosition;


            _button = contentLayout.FindViewById<Button>(Resource.Id.btnNewEventRead);
            _button.Click += ButtonOnClick;
            _button.Text = "Квитировать";

            _upButton = contentLayout.FindViewById<FrameLayout>(Resource.Id.up_button);
            _newEventText = contentLayout.FindViewById<TextView>(Resource.Id.newEventText);
            // The up button starts hidden; ScrollListenerOnUpPosition shows it whenever the
            // reported position is not 0.
            _upButton.Visibility = ViewStates.Gone;
            _upButton.Click += UpButtonOnClick;

            _imageUp = contentLayout.FindViewById<ImageView>(Resource.Id.imageUp);
            _imageUpCount = contentLayout.FindViewById<ImageView>(Resource.Id.imageUpCount);
            // Only one of the two images is visible at a time: imageUp by default, and
            // imageUpCount once a notice has been counted.
            _imageUpCount.Visibility = ViewStates.Gone;

            return contentLayout;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Binds Interaction one way to the view model; assigning it subscribes
            // OnInteractionRequested, which needs the views created in OnCreateView.
            var confirmButtonSet = this.CreateBindingSet<DialogNewEventView, DialogNewEventViewModel>();
            confirmButtonSet.Bind(this)
                .For(view => view.Interaction)
                .To(viewModel => viewModel.Interaction)
                .OneWay();

            confirmButtonSet.Apply();
            _countNewEvent = 0;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            // These flags let the dialog show above the lock screen and dismiss a keyguard that is
            // not secure.
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }

        private void ButtonOnClick(object sender, EventArgs e)
        {
            ViewModel.ReadAll();
        }

        /// <summary>
        /// Stores the position clamped at zero, so -3 stores 0 and 7 stores 7. At 0 or below it
        /// clears the notice count and badge and restores the arrow image.
        /// </summary>
        private void ScrollListenerOnUpPosition(object sender, int e)
        {
            ViewModel.ScrollPosition = e < 0 ? 0 : e;

            if (e <= 0)
            {
                _countNewEvent = 0;
                _newEventText.Text = "";

                _imageUp.Visibility = ViewStates.Visible;
                _imageUpCount.Visibility = ViewStates.Gone;
            }

            // The button shows for any non-zero value, including negative ones.
            _upButton.Visibility = e != 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// When the view model returns a non-empty top page, it replaces the whole list. If the
        /// page is empty, the current items stay. In both cases the list scrolls to row 0 and the
        /// badge text and image are reset.
        /// </summary>
        private void UpButtonOnClick(object sender, EventArgs e)
        {
            var list = ViewModel.GetTop();

            if (list.Count != 0)
            {
                _adapter.Items.Clear();
                _adapter.Items.AddRange(list);
                _adapter.NotifyDataSetChanged();
            }

            _recyclerView.ScrollToPosition(0);
            _newEventText.Text = "";

            _imageUp.Visibility = ViewStates.Visible;
            _imageUpCount.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Prepends the newer page and drops the same number of rows from the end, so the list
        /// keeps its size. With 40 items and a 10-item page, last is 30: rows 30 to 39 go and the
        /// list still holds 40. When the page is at least as long as the list, last is below 1 and
        /// the list is replaced.
        /// </summary>
        private async void ScrollListenerOnLoadUpEvent(object sender, int e)
        {
            var newList = ViewModel.GetNewUp();

            if (newList.Count != 0)
            {
                var last = _adapter.ItemCount - newList.Count;

                if (last < 1)
                {
                    _adapter.Items.Clear();
                    _adapter.Items.AddRange(newList);
                }
                else
                {
                    _adapter.Items.RemoveRange(last, newList.Count);
                    _adapter.Items.InsertRange(0, newList);
                }
                _adapter.NotifyItemRangeRemoved(last < 1 ? 0 : last, newList.Count);
                _adapter.NotifyDataSetChanged();

                // The target is twice the page size minus two, e.g. 18 for a 10-item page, which
                // is past the inserted rows.
                _recyclerView.ScrollToPosition(newList.Count * 2 - 2);

                await Task.Delay(500);
            }
            // After a non-empty page IsLoading is cleared only after a 500 ms pause; after an
            // empty page it is cleared at once.
            _scrollListener.IsLoading = false;
        }

        /// <summary>
        /// Appends the older page and removes as many rows from the front, so the list keeps its
        /// size. It then scrolls to e minus the page size: with e 35 and 10 new rows, the target is
        /// 25, where the former row 35 now sits.
        /// </summary>
        private async void ScrollListenerOnLoadDownEvent(object sender, int e)
        {
            var newList = ViewModel.GetNewDown();

            if (newList.Count != 0)
            {
                _adapter.Items.AddRange(newList);
                _adapter.NotifyDataSetChanged();

                _adapter.Items.RemoveRange(0, newList.Count);
                _adapter.NotifyItemRangeRemoved(0, newList.Count);

                _recyclerView.ScrollToPosition(e - newList.Count);
                await Task.Delay(500);
            }
            _scrollListener.IsLoading = false;
        }

        /// <summary>
        /// Detaches every handler attached in OnCreateView before the base class tears down the
        /// view.
        /// </summary>
        public override void OnDestroyView()
        {
            _scrollListener.LoadMoreEvent -= ScrollListenerOnLoadDownEvent;
            _scrollListener.LoadUpEvent -= ScrollListenerOnLoadUpEvent;
            _scrollListener.UpPosition -= ScrollListenerOnUpPosition;

            _button.Click -= ButtonOnClick;

            _upButton.Click -= UpButtonOnClick;

            base.OnDestroyView();
        }
    }
}
