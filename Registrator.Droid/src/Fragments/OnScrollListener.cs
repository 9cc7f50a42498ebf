using System;
using Android.Support.V7.Widget;

namespace Registrator.Droid.Fragments
{
    /// <summary>
    /// Paging of a list: reports the first visible row (UpPosition) on every scroll, and asks for
    /// the next page when the last row is reached scrolling down (LoadMoreEvent, with the last
    /// visible row) or for the previous page when the first row is reached scrolling up
    /// (LoadUpEvent, with the first visible row). IsLoading is set when a page is asked for; the
    /// owner clears it when the page is in.
    /// </summary>
    public class OnScrollListener : RecyclerView.OnScrollListener
    {
        private readonly LinearLayoutManager _layoutManager;

        public OnScrollListener(LinearLayoutManager layoutManager)
        {
            _layoutManager = layoutManager;
        }

        public event EventHandler<int> LoadMoreEvent;
        public event EventHandler<int> LoadUpEvent;
        public event EventHandler<int> UpPosition;

        public bool IsLoading { get; set; }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            var first = _layoutManager.FindFirstVisibleItemPosition();
            var last = _layoutManager.FindLastVisibleItemPosition();
            UpPosition?.Invoke(this, first);

            if (IsLoading)
                return;

            if (dy > 0 && last >= recyclerView.GetAdapter().ItemCount - 1)
            {
                IsLoading = true;
                LoadMoreEvent?.Invoke(this, last);
            }
            else if (dy < 0 && first == 0)
            {
                IsLoading = true;
                LoadUpEvent?.Invoke(this, first);
            }
        }
    }
}
