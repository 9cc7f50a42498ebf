/*
 * Hosts the light-parameter edit view model as a fragment inside MainViewModel's content_frame. It
 * is not added to the back stack, and the pop is inclusive. The bound layout is inflated with the
 * container for layout parameters but not attached, because the fragment manager attaches the
 * returned view.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.content_frame,
        addToBackStack: false,
        popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    class LightParamEditView : MvxFragment<LightParamEditViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.LightParamEditView, container, false);
            return view;
        }
    }
}
