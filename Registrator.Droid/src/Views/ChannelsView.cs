/*
 * Shows the channels screen as a fragment inside the main view's content frame. It inflates the
 * layout with MvvmCross bindings and lays out the recycler list as a four-column grid, with paging
 * touch slop and an item decoration.
 */
using Android.OS;
using Android.Views;
using Registrator.UI.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Android.Support.V7.Widget;

namespace Registrator.Droid.Views
{
    /// <summary>
    /// The false argument keeps this fragment off the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    public class ChannelsView : MvxFragment<ChannelsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view returned by the base call is discarded; the bound layout inflated next is
            // what the fragment shows.
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.ChannelsView, container, false);

            MvxRecyclerView recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.list2);

            // Four columns; the decoration added below is given the same count as its first
            // argument.
            GridLayoutManager layout = new GridLayoutManager(this.Context, 4);

            recyclerView.SetLayoutManager(layout);
            recyclerView.SetScrollingTouchSlop(RecyclerView.TouchSlopPaging);
            recyclerView.AddItemDecoration(new ChannelOffsetDecoration(4, 10, true));

            return view;
        }
    }
}
