/*
 * Shows the Ethernet settings as a fragment placed in MainViewModel's content_frame. The
 * network_setting layout is inflated with MvvmCross bindings to NetworkSettingViewModel.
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
    /// The Ethernet settings: DHCP or a static address, mask, gateway and DNS.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    class NetworkSettingView : MvxFragment<NetworkSettingViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // container is passed only for layout parameters, and attachToRoot false leaves adding
            // the view to the fragment manager.
            return this.BindingInflate(Resource.Layout.network_setting, container, false);
        }
    }
}
