using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace Registrator.Droid
{
    /// <summary>
    /// Even spacing between the cells of a grid list. spanCount must be the grid's column count;
    /// with includeEdge the outer edges get the same spacing as the gaps between cells.
    /// </summary>
    public class ChannelOffsetDecoration : RecyclerView.ItemDecoration
    {
        private readonly int _spanCount;
        private readonly int _spacing;
        private readonly bool _includeEdge;

        public ChannelOffsetDecoration(int spanCount, int spacing, bool includeEdge)
        {
            _spanCount = spanCount;
            _spacing = spacing;
            _includeEdge = includeEdge;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var position = parent.GetChildAdapterPosition(view);
            var column = position % _spanCount;

            if (_includeEdge)
            {
                outRect.Left = _spacing - column * _spacing / _spanCount;
                outRect.Right = (column + 1) * _spacing / _spanCount;
                outRect.Top = position < _spanCount ? _spacing : 0;
                outRect.Bottom = _spacing;
            }
            else
            {
                outRect.Left = column * _spacing / _spanCount;
                outRect.Right = _spacing - (column + 1) * _spacing / _spanCount;
                outRect.Top = position >= _spanCount ? _spacing : 0;
                outRect.Bottom = 0;
            }
        }
    }
}
