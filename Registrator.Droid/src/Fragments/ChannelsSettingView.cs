/*
 * Fragment shown in MainViewModel's content frame that lists channel settings in an
 * MvxRecyclerView. It inflates the bound layout and gives the list a vertical layout manager; the
 * list's items come from the layout's bindings.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    class ChannelsSettingView : MvxFragment<ChannelsSettingViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var v = this.BindingInflate(Resource.Layout.channel_settings_2, container, false);
            MvxRecyclerView mvxRecyclerView = v.FindViewById<MvxRecyclerView>(Resource.Id.recylcer);

            // Vertical and not reversed, so items stack top to bottom in list order.
            var layoutManager = new LinearLayoutManager(this.Context, LinearLayoutManager.Vertical, false);
            mvxRecyclerView.SetLayoutManager(layoutManager);

            return v;
        }
    }
}
