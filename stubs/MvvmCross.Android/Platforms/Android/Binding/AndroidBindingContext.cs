// Stands in for MvvmCross.Platforms.Android.Binding.BindingContext (MvvmCross's Android binding layer, not
// served here): the binding context of an Android view and BindingInflate, which inflates a layout through
// the Android stand-in's LayoutInflater in the view's context. The layout's MvxBind expressions are not
// evaluated here.
using System;
using Android.Content;
using Android.Views;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        /// <summary>The context layouts are inflated in (the activity, or the fragment's activity).</summary>
        Context Context { get; }
    }

    public interface IMvxAndroidBindingContextOwner : IMvxBindingContextOwner
    {
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Func<Context> _context;

        public MvxAndroidBindingContext(Func<Context> context)
        {
            _context = context;
        }

        public Context Context => _context?.Invoke();
    }

    public static class MvxAndroidBindingContextHelpers
    {
        public static View BindingInflate(this IMvxAndroidBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            return owner.BindingInflate(resourceId, viewGroup, viewGroup != null);
        }

        public static View BindingInflate(this IMvxAndroidBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var context = (owner.BindingContext as IMvxAndroidBindingContext)?.Context;
            return LayoutInflater.From(context).Inflate(resourceId, viewGroup, attachToRoot);
        }
    }
}
