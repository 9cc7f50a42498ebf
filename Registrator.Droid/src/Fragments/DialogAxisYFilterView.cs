/*
 * Presents the Y-axis filter view model as an MvvmCross dialog fragment. The inflated layout
 * carries the drawable background and the dialog window is transparent. OnCreateDialog adds window
 * flags so that the dialog can appear over the lock screen and dismiss a non-secure keyguard.
 * Cancelling is left at the dialog defaults. The view lifecycle overrides only pass through to the
 * base.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register("DialogAxisYFilterView")]
    class DialogAxisYFilterView : MvxDialogFragment<DialogAxisYFilterViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.DialogAxisYFilterView, null);
            // The drawable goes on the inflated root, and the window background is cleared on the
            // next line, so the dialog's default frame does not show around it.
            view.Background = this.Resources.GetDrawable(Resource.Drawable.velisy_knopka, Application.Context.Theme);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Dialog dialog = base.OnCreateDialog(savedInstanceState);
            // The flags are added to the dialog's own window, so they apply only while this dialog
            // is shown.
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);
            return dialog;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }
    }
}
