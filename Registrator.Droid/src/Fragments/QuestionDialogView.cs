/*
 * Shows a question dialog as a dialog fragment bound to its view model. Its view is inflated with
 * no parent and given a shadowed window shape as its background. The dialog window itself is made
 * transparent, so only that shape shows around the content.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.App;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Android.Runtime.Register( "QuestionDialogView" )]
    internal class QuestionDialogView : MvxDialogFragment<QuestionDialogViewModel>
    {
        public override View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState )
        {
            base.OnCreateView( inflater, container, savedInstanceState );

            var view = this.BindingInflate( Resource.Layout.question_dialog, null );

            //Устанавливаем общий фон
            view.Background = Resources.GetDrawable( Resource.Drawable.shape_window_width_shadow, Application.Context.Theme );

            // For a dialog fragment the dialog already exists when OnCreateView runs, so its
            // window can be changed here.
            this.Dialog.Window.SetBackgroundDrawable( new ColorDrawable( Color.Transparent ) );

            return view;
        }
    }
}
