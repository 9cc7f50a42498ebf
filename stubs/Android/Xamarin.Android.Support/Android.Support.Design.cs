// Stand-in for Xamarin.Android.Support.Design and ConstraintLayout (Android is the host and is not on this
// machine): BottomSheetBehavior keeps its state and tells its callback of each change, BottomAppBar and
// MaterialButton are plain views; the other design widgets are only named by the code.
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    public class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateDragging = 1;
        public const int StateSettling = 2;
        public const int StateExpanded = 3;
        public const int StateCollapsed = 4;
        public const int StateHidden = 5;

        private static readonly ConditionalWeakTable<View, BottomSheetBehavior> behaviors = new ConditionalWeakTable<View, BottomSheetBehavior>();

        private readonly View view;
        private int state = StateCollapsed;
        private BottomSheetCallback callback;

        private BottomSheetBehavior(View view)
        {
            this.view = view;
        }

        /// <summary>The behavior of a bottom-sheet view (one per view).</summary>
        public static BottomSheetBehavior From(View view)
        {
            if (view == null)
            {
                throw new Java.Lang.IllegalArgumentException("The view is not a child of CoordinatorLayout");
            }

            return behaviors.GetValue(view, v => new BottomSheetBehavior(v));
        }

        /// <summary>A change of state is handed to the callback, as on a device.</summary>
        public int State
        {
            get => state;
            set
            {
                if (state == value)
                {
                    return;
                }

                state = value;
                callback?.OnStateChanged(view, value);
            }
        }

        public void SetBottomSheetCallback(BottomSheetCallback callback) => this.callback = callback;

        public abstract class BottomSheetCallback : Java.Lang.Object
        {
            public abstract void OnSlide(View bottomSheet, float slideOffset);

            public abstract void OnStateChanged(View bottomSheet, int newState);
        }
    }

    /// <summary>Only named by the code (its assembly is listed); nothing of it is called.</summary>
    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context) : base(context)
        {
        }

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>Only named by the code (its assembly is listed); nothing of it is called.</summary>
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }

        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>Only named by the code (its assembly is listed); nothing of it is called.</summary>
    public class FloatingActionButton : ImageView
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Android.Support.Design.BottomAppBar
{
    public class BottomAppBar : Android.Support.V7.Widget.Toolbar
    {
        protected BottomAppBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BottomAppBar(Context context) : base(context)
        {
        }

        public BottomAppBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Android.Support.Design.Button
{
    public class MaterialButton : Android.Widget.Button
    {
        protected MaterialButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public MaterialButton(Context context) : base(context)
        {
        }

        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Android.Support.Constraints
{
    public class ConstraintLayout : ViewGroup
    {
        protected ConstraintLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ConstraintLayout(Context context) : base(context)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }
    }
}
