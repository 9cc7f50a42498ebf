/*
 * Hosts the module-output edit view model in MainViewModel's content_frame, without a back-stack
 * entry and with an inclusive pop. During view creation its MvxRecyclerView of outputs gets a
 * vertical LinearLayoutManager, without which no rows would be laid out.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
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
    class ModuleOutputEditView : MvxFragment<ModuleOutputEditViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.ModuleOutputEditView, container, false);
            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.output_list_recycler_view);
            // A new local manager is made on every view creation, and only the RecyclerView keeps
            // a reference to it.
            var _layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(_layoutManager);
            return view;
        }
    }
}
