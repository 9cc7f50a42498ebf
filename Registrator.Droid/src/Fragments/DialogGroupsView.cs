/*
 * Shows a bound groups dialog, drawing the layout's rounded-corner background over a transparent
 * dialog window.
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
    [Register(nameof(DialogGroupsView))]
    public class DialogGroupsView : MvvmCross.Droid.Support.V4.MvxDialogFragment<DialogGroupsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.frgmt_dialog_groups, null);
            view.Background = Resources.GetDrawable(Resource.Drawable.round_corner, Application.Context.Theme);

            // Without a transparent window, the dialog's default background would show around the
            // rounded corners.
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            return view;
        }
    }
}
