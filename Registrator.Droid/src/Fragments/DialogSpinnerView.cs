/*
 * Presents a selectable list for DialogSpinnerViewModel inside a transparent dialog that can show
 * over the lock screen. OnCreateView attaches a vertical LinearLayoutManager to the bound
 * MvxRecyclerView and keeps it in a field. OnViewCreated then uses that manager to scroll to the
 * view model's SelectedIndex. Cancelling is not turned off, so the dialog defaults apply.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation()]
    [Register("DialogSpinnerView")]
    public class DialogSpinnerView : MvxDialogFragment<DialogSpinnerViewModel>
    {
        /// <summary>
        /// Assigned in OnCreateView and used in OnViewCreated, which relies on the platform calling
        /// them in that order.
        /// </summary>
        private LinearLayoutManager _layoutManager;

        /// <summary>
        /// Inflates with binding support, so the recycler's items come from the bound layout, and
        /// installs the layout manager that OnViewCreated scrolls.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            
            var contentLayout = this.BindingInflate(Resource.Layout.dialog_spinner_view, null);
            contentLayout.Background = Resources.GetDrawable(Resource.Drawable.BackIconAnim, Application.Context.Theme);
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            var recyclerView = contentLayout.FindViewById<MvxRecyclerView>(Resource.Id.items_recycler_view);
            _layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(_layoutManager);

            return contentLayout;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }

        /// <summary>
        /// Scrolls so the row at SelectedIndex is brought into view when the dialog opens, e.g.
        /// index 12 in a long list.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var position = ViewModel.SelectedIndex;
            _layoutManager.ScrollToPosition(position);
        }
    }
}
