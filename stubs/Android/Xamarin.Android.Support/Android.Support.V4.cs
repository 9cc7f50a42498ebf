// Stand-in for Xamarin.Android.Support v4 (Android is the host and is not on this machine): fragments and
// dialog fragments with their lifecycle run by a small FragmentManager (replace/add/remove, back stack),
// ContextCompat colours from the app's resource tables, and the widget types the code only names.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The activity that hosts the fragment; null until it is added.</summary>
        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public Resources Resources => (Context ?? Android.App.Application.Context).Resources;

        /// <summary>The view OnCreateView returned; null before and after the view's life.</summary>
        public View View { get; internal set; }

        public string Tag { get; internal set; }

        public bool IsAdded => Activity != null;

        public LayoutInflater LayoutInflater => LayoutInflater.From(Context);

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        internal void PerformCreateView(ViewGroup container)
        {
            OnCreate(null);
            View = OnCreateView(LayoutInflater.From(Context), container, null);
            if (View != null)
            {
                OnViewCreated(View, null);
            }

            OnResume();
        }

        internal void PerformDestroy()
        {
            OnPause();
            if (View != null)
            {
                OnDestroyView();
                View.Parent?.RemoveView(View);
                View = null;
            }

            OnDestroy();
            Activity = null;
        }
    }

    public class DialogFragment : Fragment
    {
        private bool cancelable = true;

        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Dialog Dialog { get; private set; }

        public bool Cancelable
        {
            get => cancelable;
            set => cancelable = value;
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Context);

        /// <summary>Adds the fragment to the manager's activity and shows it as a dialog holding its view.</summary>
        public void Show(FragmentManager manager, string tag)
        {
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public void Dismiss()
        {
            Activity?.SupportFragmentManager.BeginTransaction().Remove(this).Commit();
        }

        internal void PerformShowDialog()
        {
            OnCreate(null);
            Dialog = OnCreateDialog(null);
            View = OnCreateView(LayoutInflater.From(Context), null, null);
            if (View != null)
            {
                Dialog.SetContentView(View);
                OnViewCreated(View, null);
            }

            Dialog.Show();
            OnResume();
        }

        internal void PerformDismissDialog()
        {
            Dialog?.Dismiss();
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }
    }

    /// <summary>
    /// Runs fragment transactions at once on Commit: a fragment's view goes into the container view of the
    /// activity's content (found by id); a dialog fragment added without a container is shown as a dialog.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity activity;
        private readonly List<Fragment> fragments = new List<Fragment>();
        private readonly Stack<List<Action>> backStack = new Stack<List<Action>>();

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public IList<Fragment> Fragments => fragments.ToList();

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.View?.Parent?.Id == id);

        public Fragment FindFragmentByTag(string tag) => fragments.LastOrDefault(f => f.Tag == tag);

        /// <summary>Undoes the last transaction added to the back stack; false when there is none.</summary>
        public bool PopBackStackImmediate()
        {
            if (backStack.Count == 0)
            {
                return false;
            }

            foreach (var undo in backStack.Pop().AsEnumerable().Reverse())
            {
                undo();
            }

            return true;
        }

        internal void Commit(List<FragmentTransaction.Op> ops, bool addToBackStack)
        {
            var undo = new List<Action>();
            foreach (var op in ops)
            {
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Add:
                        AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        undo.Add(() => RemoveFragment(op.Fragment));
                        break;
                    case FragmentTransaction.OpKind.Remove:
                        var containerId = op.Fragment.View?.Parent?.Id ?? 0;
                        RemoveFragment(op.Fragment);
                        undo.Add(() => AddFragment(op.Fragment, containerId, op.Fragment.Tag));
                        break;
                    case FragmentTransaction.OpKind.Replace:
                        foreach (var old in fragments.Where(f => f.View?.Parent?.Id == op.ContainerId && f != op.Fragment).ToList())
                        {
                            RemoveFragment(old);
                            undo.Add(() => AddFragment(old, op.ContainerId, old.Tag));
                        }

                        AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        undo.Add(() => RemoveFragment(op.Fragment));
                        break;
                }
            }

            if (addToBackStack)
            {
                backStack.Push(undo);
            }
        }

        private void AddFragment(Fragment fragment, int containerId, string tag)
        {
            fragment.Activity = activity;
            fragment.Tag = tag;
            fragments.Add(fragment);
            if (containerId == 0 && fragment is DialogFragment dialog)
            {
                dialog.PerformShowDialog();
                return;
            }

            var container = containerId == 0 ? null : activity.FindViewById(containerId) as ViewGroup;
            if (containerId != 0 && container == null)
            {
                throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{containerId:x} for fragment {fragment.GetType().Name}");
            }

            fragment.PerformCreateView(container);
            if (container != null && fragment.View != null && fragment.View.Parent == null)
            {
                container.AddView(fragment.View);
            }
        }

        private void RemoveFragment(Fragment fragment)
        {
            if (!fragments.Remove(fragment))
            {
                return;
            }

            (fragment as DialogFragment)?.PerformDismissDialog();
            fragment.PerformDestroy();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Op> ops = new List<Op>();
        private bool addToBackStack;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => AddOp(OpKind.Add, 0, fragment, tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => AddOp(OpKind.Add, containerViewId, fragment, null);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => AddOp(OpKind.Add, containerViewId, fragment, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => AddOp(OpKind.Replace, containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => AddOp(OpKind.Replace, containerViewId, fragment, tag);

        public FragmentTransaction Remove(Fragment fragment) => AddOp(OpKind.Remove, 0, fragment, null);

        public FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            return this;
        }

        public int Commit()
        {
            manager.Commit(ops, addToBackStack);
            return 0;
        }

        private FragmentTransaction AddOp(OpKind kind, int containerId, Fragment fragment, string tag)
        {
            ops.Add(new Op { Kind = kind, ContainerId = containerId, Fragment = fragment, Tag = tag });
            return this;
        }

        internal enum OpKind
        {
            Add,
            Remove,
            Replace,
        }

        internal sealed class Op
        {
            public OpKind Kind;
            public int ContainerId;
            public Fragment Fragment;
            public string Tag;
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>The colour value of a colour resource, from the app's resource tables.</summary>
        public static int GetColor(Context context, int id) => context.GetColor(id);
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>Only named by the code (its assembly is listed); nothing of it is called.</summary>
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Android.Support.V4.View
{
    /// <summary>Only named by the code (its assembly is listed); nothing of it is called.</summary>
    public class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
