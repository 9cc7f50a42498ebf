/*
 * Shows the group editor as a fragment inside MainViewModel's content_frame, with its view built
 * from the group_edit layout and bound to GroupEditViewModel.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    /// <summary>
    /// A channel group: its name and the channels it holds.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    class GroupEditView : MvxFragment<GroupEditViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // attachToRoot is false: the fragment manager adds the returned view to container
            // itself.
            return this.BindingInflate(Resource.Layout.group_edit, container, false);
        }
    }
}
