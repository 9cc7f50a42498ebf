/*
 * Fragment for the UsersSettingViewModel screen, placed in MainViewModel's content_frame.
 * BindingInflate builds the UsersSetting layout with bindings to the view model, and passes false
 * so the container is not attached here.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using Registrator.UI.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Registrator.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    class UsersSettingView : MvxFragment<UsersSettingViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.UsersSetting, container, false);
        }
    }
}
