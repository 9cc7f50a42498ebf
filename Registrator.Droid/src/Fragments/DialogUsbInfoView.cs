/*
 * Presents USB information for DialogUsbInfoViewModel using the bound dialog_info_usb layout in a
 * transparent window that can show over the lock screen. Unlike the modal dialogs, it leaves
 * cancelling at the default.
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
    [Register("DialogUsbInfoView")]
    class DialogUsbInfoView : MvxDialogFragment<DialogUsbInfoViewModel>
    {
        /// <summary>
        /// Returns the binding-inflated layout rather than the base view, so bindings in
        /// dialog_info_usb resolve against the view model.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            
            var contentLayout = this.BindingInflate(Resource.Layout.dialog_info_usb, null);
            contentLayout.Background = Resources.GetDrawable(Resource.Drawable.BackIconAnim, Application.Context.Theme);
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            return contentLayout;
        }

        /// <summary>
        /// Window flags let the dialog appear above the lock screen and dismiss a keyguard that is
        /// not secure.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }
    }
}
