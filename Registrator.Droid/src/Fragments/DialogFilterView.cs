/*
 * Shows a bound filter dialog whose list is a recycler view with a vertical linear layout. The
 * dialog draws rounded corners over a transparent window and can appear above the lock screen. All
 * setup happens in OnCreateView; OnViewCreated is overridden with an empty body.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register(nameof(DialogFilterView))]
    internal class DialogFilterView : MvvmCross.Droid.Support.V4.MvxDialogFragment<DialogFilterViewModel>
    {
        /// <summary>
        /// Created in OnCreateView and assigned to the filter list there; nothing else in this
        /// class reads it afterwards.
        /// </summary>
        private LinearLayoutManager _layoutManager;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = this.BindingInflate(Resource.Layout.frgmt_dialog_filter, null);
            // The view gets the rounded background, and the window behind it is made transparent
            // below, so only the rounded shape shows.
            view.Background = Resources.GetDrawable(Resource.Drawable.round_corner, Application.Context.Theme);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            MvxRecyclerView recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.filterListView);

            // The list scrolls vertically, and items are not reversed, so the first item is at the
            // top.
            _layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);

            recyclerView.SetLayoutManager(_layoutManager);

            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            
            // ShowWhenLocked and DismissKeyguard let the dialog show over the lock screen.
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }


        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }
    }
}
