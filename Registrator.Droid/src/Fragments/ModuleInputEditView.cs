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
    /// <summary>
    /// An input module: name, template, communication settings and the template's parameters. Like
    /// the output module page it replaces the content of content_frame and is not put on the back
    /// stack.
    /// </summary>
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.content_frame,
        addToBackStack: false,
        popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    class ModuleInputEditView : MvxFragment<ModuleInputEditViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.ModuleInputEditView, container, false);
            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.input_list_recycler_view);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            return view;
        }
    }
}
