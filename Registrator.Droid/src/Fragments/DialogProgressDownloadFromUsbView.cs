/*
 * Shows the USB download progress view model in an MvvmCross dialog with a transparent window and
 * a drawable background on the layout. The user cannot cancel it with back or with an outside
 * touch. Its window flags let it appear over the lock screen and dismiss a non-secure keyguard.
 * The Register attribute sets the Java-side name through which Android refers to the fragment
 * class.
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
    [Register("DialogProgressDownloadFromUsbViewModel")]
    class DialogProgressDownloadFromUsbView : MvxDialogFragment<DialogProgressDownloadFromUsbViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.DialogProgressDownloadFromUsbView, null);
            view.Background = this.Resources.GetDrawable(Resource.Drawable.velisy_knopka, Application.Context.Theme);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            // Back presses and outside touches are both ignored, so the dialog stays up for as
            // long as its view model keeps it presented.
            Cancelable = false;
            Dialog.SetCanceledOnTouchOutside(false);
            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Dialog dialog = base.OnCreateDialog(savedInstanceState);
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);
            return dialog;
        }
    }
}
