/*
 * Shows the device settings screen as a fragment in the main view's content frame. It only
 * inflates its layout with MvvmCross bindings and adds no code of its own.
 */
using Android.OS;
using Android.Views;
using Registrator.UI.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Registrator.Droid.Views
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    public class DevicesSettingsView : MvxFragment<DevicesSettingsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            View settingsView = this.BindingInflate(Resource.Layout.DevicesSettingsView, container, false);

            return settingsView;
        }
    }
}
