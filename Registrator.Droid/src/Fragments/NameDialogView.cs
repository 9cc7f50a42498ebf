/*
 * Asks for a device or file name in a modal dialog fragment bound to NameDialogViewModel through
 * the dialog_name layout. It shows over the lock screen, and only its own buttons close it.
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
    /// <summary>
    /// A device or file name.
    /// </summary>
    [MvxDialogFragmentPresentation]
    [Register(nameof(NameDialogView))]
    class NameDialogView : MvxDialogFragment<NameDialogViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.dialog_name, null);
            // round_corner gives the view its shape. The window's own background is cleared on the
            // next line, since otherwise it would show as a rectangle behind the corners.
            view.Background = Resources.GetDrawable(Resource.Drawable.round_corner, Application.Context.Theme);
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            // Closed only through its buttons.
            this.Cancelable = false;
            // Cancelable covers the back key, and this call separately covers touches outside the
            // window.
            this.Dialog.SetCanceledOnTouchOutside(false);

            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }
    }
}
