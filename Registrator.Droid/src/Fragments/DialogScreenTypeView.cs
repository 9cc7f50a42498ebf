/*
 * Presents the screen type picker for DialogScreenTypeViewModel using the
 * view_modbus_spinner_cancel layout with a transparent window. It does not turn off cancelling and
 * adds no lock-screen window flags, so the dialog defaults apply.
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
    [MvxDialogFragmentPresentation()]
    [Register("DialogScreenTypeView")]
    public class DialogScreenTypeView : MvxDialogFragment<DialogScreenTypeViewModel>
    {
        /// <summary>
        /// Returns the binding-inflated layout rather than the base view; only the layout's
        /// drawable background is visible around the content.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var contentLayout = this.BindingInflate(Resource.Layout.view_modbus_spinner_cancel, null);
            contentLayout.Background = Resources.GetDrawable(Resource.Drawable.BackIconAnim, Application.Context.Theme);
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            return contentLayout;
        }
    }
}
