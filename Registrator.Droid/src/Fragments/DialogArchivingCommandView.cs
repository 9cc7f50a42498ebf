/*
 * Shows the archiving-command view model as an MvvmCross dialog fragment. The bound layout carries
 * its own drawable background and the dialog window behind it is made transparent, so only the
 * drawable is seen. The user can dismiss the dialog with back or by touching outside it.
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
    [Register("DialogArchivingCommandView")]
    class DialogArchivingCommandView : MvxDialogFragment<DialogArchivingCommandViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // With a null parent, layout parameters declared on the XML root are not applied to
            // the inflated view.
            View view = this.BindingInflate(Resource.Layout.DialogArchivingCommandView, null);
            view.Background = this.Resources.GetDrawable(Resource.Drawable.velisy_knopka, Application.Context.Theme);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            Cancelable = true;
            Dialog.SetCanceledOnTouchOutside(true);
            return view;
        }
    }
}
