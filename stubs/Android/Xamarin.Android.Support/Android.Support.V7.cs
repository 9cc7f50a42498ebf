// Stand-in for Xamarin.Android.Support v7 AppCompat, RecyclerView and DiffUtil (Android is the host and is
// not on this machine): the app-compat activity with its support action bar, and a RecyclerView that keeps
// its adapter, layout manager, decorations and scroll listeners (rows are made only when asked through the
// adapter's CreateViewHolder/BindViewHolder: nothing is laid out here).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        internal Android.Support.V7.Widget.Toolbar Toolbar { get; }

        public Drawable BackgroundDrawable { get; private set; }

        public void SetBackgroundDrawable(Drawable d)
        {
            BackgroundDrawable = d;
            Toolbar.Background = d;
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AppCompatImageView : ImageView
    {
        protected AppCompatImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public AppCompatImageView(Context context) : base(context)
        {
        }

        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RecyclerView : ViewGroup
    {
        public const int TouchSlopDefault = 0;
        public const int TouchSlopPaging = 1;

        private readonly List<ItemDecoration> itemDecorations = new List<ItemDecoration>();
        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();

        // No layout pass runs here, so no child has an adapter position.
        public int GetChildAdapterPosition(View child) => -1;

        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public bool NestedScrollingEnabled { get; set; } = true;

        public int ScrollingTouchSlop { get; private set; } = TouchSlopDefault;

        public IReadOnlyList<ItemDecoration> ItemDecorations => itemDecorations;

        public IReadOnlyList<OnScrollListener> ScrollListeners => scrollListeners;

        public Adapter GetAdapter() => adapter;

        public LayoutManager GetLayoutManager() => layoutManager;

        private Adapter adapter;
        private LayoutManager layoutManager;

        public virtual void SetAdapter(Adapter adapter) => this.adapter = adapter;

        /// <summary>
        /// Only stores the manager. The real RecyclerView throws IllegalArgumentException when the
        /// manager is already attached to another RecyclerView, and then lays the list out again.
        /// </summary>
        public virtual void SetLayoutManager(LayoutManager layout) => layoutManager = layout;

        public void AddItemDecoration(ItemDecoration decor) => itemDecorations.Add(decor);

        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);

        /// <summary>
        /// Keeps the constant as given, whatever its value. The real RecyclerView turns
        /// TouchSlopDefault or TouchSlopPaging into a pixel distance from ViewConfiguration, and
        /// for any other value it logs a warning and uses the default.
        /// </summary>
        public void SetScrollingTouchSlop(int slopConstant) => ScrollingTouchSlop = slopConstant;

        public void ScrollToPosition(int position) => layoutManager?.ScrollToPosition(position);

        public abstract class Adapter : Java.Lang.Object
        {
            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            /// <summary>Makes a row holder, as the list does when it lays out a row.</summary>
            public ViewHolder CreateViewHolder(ViewGroup parent, int viewType) => OnCreateViewHolder(parent, viewType);

            /// <summary>Binds a holder to a row, as the list does when it lays out a row.</summary>
            public void BindViewHolder(ViewHolder holder, int position)
            {
                holder.AdapterPosition = position;
                OnBindViewHolder(holder, position);
            }

            /// <summary>
            /// This and the other notify methods do nothing here. In the real adapter they pass
            /// each change to the observers its RecyclerView registered, which then rebind or
            /// re-lay out the rows.
            /// </summary>
            public void NotifyDataSetChanged()
            {
            }

            public void NotifyItemChanged(int position)
            {
            }

            public void NotifyItemInserted(int position)
            {
            }

            public void NotifyItemRangeRemoved(int positionStart, int itemCount)
            {
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public View ItemView { get; }

            /// <summary>The row it is bound to; -1 (no position) until it is bound.</summary>
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            public bool AutoMeasureEnabled { get; set; } = true;

            public int ScrolledToPosition { get; private set; } = -1;

            public virtual void ScrollToPosition(int position) => ScrolledToPosition = position;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, State state)
            {
                outRect.Set(0, 0, 0, 0);
            }
        }

        public class State : Java.Lang.Object
        {
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        // No layout pass runs here, so no item is visible.
        public int FindFirstVisibleItemPosition() => -1;
        public int FindLastVisibleItemPosition() => -1;

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            // Any orientation is kept here. The real LinearLayoutManager throws
            // IllegalArgumentException for a value other than Horizontal or Vertical.
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }

        public bool ReverseLayout { get; set; }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            // A span count below 1 is kept here. The real GridLayoutManager throws
            // IllegalArgumentException for it.
            SpanCount = spanCount;
        }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public DividerItemDecoration(Context context, int orientation)
        {
            Orientation = orientation;
        }

        public int Orientation { get; }

        public Drawable Drawable { get; private set; }

        /// <summary>
        /// Drawable starts null and null is accepted, so no divider exists and the item offsets
        /// stay zero. The real DividerItemDecoration starts from the theme's list divider and
        /// throws IllegalArgumentException on a null drawable.
        /// </summary>
        public void SetDrawable(Drawable drawable) => Drawable = drawable;
    }
}

namespace Android.Support.V7.Widget.Helper
{
    // Named only in a using line of the project's code; nothing of it is called.
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Support.V7.Util
{
    public static class DiffUtil
    {
        public abstract class Callback : Java.Lang.Object
        {
            public abstract int OldListSize { get; }

            public abstract int NewListSize { get; }

            public abstract bool AreItemsTheSame(int oldItemPosition, int newItemPosition);

            public abstract bool AreContentsTheSame(int oldItemPosition, int newItemPosition);
        }
    }
}
