// Stand-in for Mono.Android's Android.Views (+ .Animations, .InputMethods) (Android is the host and is not
// on this machine): views keep what is set on them and their listeners; a view group holds its children and
// FindViewById looks through the tree; LayoutInflater asks the app's layout source (LayoutInflater.LayoutFactory,
// set by the app's resource layer) for the view tree of a layout id.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        private IOnClickListener onClickListener;

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public View(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// This stub ignores the attributes, and so do the other constructors that take them,
        /// unlike Android, where a view applies the attributes of its layout element.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        public Context Context { get; }

        public Resources Resources => (Context ?? Android.App.Application.Context).Resources;

        public int Id { get; set; } = -1;

        public Java.Lang.Object Tag { get; set; }

        public ViewGroup Parent { get; internal set; }

        public ViewStates Visibility { get; set; }

        public Drawable Background { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        /// <summary>
        /// Width and Height can be set here and nothing measures or lays out a view, unlike
        /// Android, where they are read-only and come from layout.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public event EventHandler Click;

        public static View Inflate(Context context, int resource, ViewGroup root) =>
            LayoutInflater.From(context).Inflate(resource, root, root != null);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewById(int id) => id == -1 ? null : FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public void SetOnClickListener(IOnClickListener l)
        {
            onClickListener = l;
            Clickable = true;
        }

        /// <summary>What a tap does: the click listener and the Click handlers, if the view is enabled.</summary>
        public bool PerformClick()
        {
            // A disabled view gives false here without calling anything, unlike Android, where
            // PerformClick calls the click listener whether or not the view is enabled.
            if (!Enabled)
            {
                return false;
            }

            var handled = onClickListener != null || Click != null;
            onClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Android, which schedules a new layout pass.
        /// </summary>
        public void RequestLayout()
        {
        }

        public void Invalidate()
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>
        /// Always false here, and no touch leads to PerformClick, unlike Android, where a clickable
        /// view handles touches and turns a tap into a click.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child)
        {
            if (child.Parent != null)
            {
                // Android throws IllegalStateException here; this stub throws
                // IllegalArgumentException.
                throw new Java.Lang.IllegalArgumentException("The specified child already has a parent.");
            }

            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
            {
                child.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in children)
            {
                child.Parent = null;
            }

            children.Clear();
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }

            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    /// <summary>
    /// Inflates layouts by resource id. There is no compiled layout here: the view tree of a layout comes from
    /// <see cref="LayoutFactory"/>, which the app's resource layer sets (it reads the layout files).
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context)
        {
            Context = context;
        }

        /// <summary>Makes a new view tree for a layout id in a context; set by the app's resource layer.</summary>
        public static Func<Context, int, View> LayoutFactory { get; set; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Returns root when the tree is attached to it, as on a device, else the tree.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var factory = LayoutFactory ?? throw new InvalidOperationException($"No layout source is set (LayoutInflater.LayoutFactory); layout 0x{resource:x} cannot be inflated.");
            // A layout id the factory does not know gives InflateException here, unlike Android,
            // which throws Resources.NotFoundException.
            var view = factory(Context ?? Android.App.Application.Context, resource)
                       ?? throw new InflateException($"Layout 0x{resource:x} not found.");
            // When attachToRoot is false, root is ignored here, unlike Android, which still uses
            // it to give the view its layout parameters.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        ShowWhenLocked = 0x00080000,
        DismissKeyguard = 0x00400000,
        TurnScreenOn = 0x00200000,
        Fullscreen = 0x00000400,
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public Drawable BackgroundDrawable { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
            BackgroundDrawable = drawable;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }
    }
}

namespace Android.Views.Animations
{
    public class Transformation : Java.Lang.Object
    {
    }

    public abstract class Animation : Java.Lang.Object
    {
        protected Animation()
        {
        }

        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    /// <summary>There is no on-screen keyboard here: it is never active and toggling it does nothing.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        public bool IsActive => false;

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
        }
    }
}
