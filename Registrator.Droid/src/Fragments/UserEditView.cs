/*
 * Fragment for the UserEditViewModel screen, shown inside MainViewModel's content_frame. It
 * inflates the UserEdit layout through MvvmCross so its bindings target the view model, and passes
 * false so the fragment manager attaches the view.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using Registrator.UI.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;
	
namespace Registrator.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    class UserEditView : MvxFragment<UserEditViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.UserEdit, container, false);
        }
    }
}
