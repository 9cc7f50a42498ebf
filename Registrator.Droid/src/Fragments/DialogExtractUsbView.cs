/*
 * Shows a bound USB-extraction dialog with rounded corners over a transparent window. The user
 * cannot close it with the back button or by tapping outside it, and it can appear above the lock
 * screen.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register(nameof(DialogExtractUsbView))]
    internal class DialogExtractUsbView : MvvmCross.Droid.Support.V4.MvxDialogFragment<DialogExtractUsbViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.frgmt_dialog_extract_usb, null);
            view.Background = Resources.GetDrawable(Resource.Drawable.round_corner, Application.Context.Theme);

            // A transparent window lets the rounded-corner background set on the view define the
            // dialog's visible shape.
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            // Both cancel paths are disabled, so the dialog stays open until it is closed from
            // code.
            this.Cancelable = false;
            this.Dialog.SetCanceledOnTouchOutside(false);

            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            // These flags let the dialog appear over the lock screen.
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }
    }
}
