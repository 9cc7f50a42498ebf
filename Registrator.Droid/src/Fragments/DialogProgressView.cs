/*
 * Presents the progress dialog for DialogProgressViewModel using the bound dialog_progress layout.
 * The user cannot dismiss it with the back key or an outside tap, and it can show above the lock
 * screen.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Registrator.UI.ViewModels;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation()]
    [Register("DialogProgressView")]
    class DialogProgressView : MvxDialogFragment<DialogProgressViewModel>
    {
        /// <summary>
        /// Returns the binding-inflated layout rather than the base view, with a transparent window
        /// so the layout's drawable forms the frame.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            
            var contentLayout = this.BindingInflate(Resource.Layout.dialog_progress, null);
            contentLayout.Background = Resources.GetDrawable(Resource.Drawable.BackIconAnim, Application.Context.Theme);
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            this.Cancelable = false;
            this.Dialog.SetCanceledOnTouchOutside(false);

            return contentLayout;
        }

        /// <summary>
        /// ShowWhenLocked and DismissKeyguard let the dialog appear while the device is locked.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }
    }
}
