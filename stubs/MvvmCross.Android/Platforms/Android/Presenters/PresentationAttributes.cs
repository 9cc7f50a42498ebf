// Stands in for MvvmCross.Platforms.Android.Presenters.Attributes (MvvmCross's Android platform layer, not
// served here): the attributes that tell the presenter how to show a view class.
using System;

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    public enum MvxPopBackStack
    {
        None = 0,
        Inclusive = 1,
    }

    /// <summary>The view is an activity of its own.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MvxActivityPresentationAttribute : Attribute
    {
    }

    /// <summary>The view is a fragment put into the container view of an activity that shows a view model of the host type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(
            Type activityHostViewModelType,
            int fragmentContentId,
            bool addToBackStack = false,
            MvxPopBackStack popBackStackImmediateFlag = MvxPopBackStack.None)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
            PopBackStackImmediateFlag = popBackStackImmediateFlag;
        }

        public Type ActivityHostViewModelType { get; }

        public int FragmentContentId { get; }

        public bool AddToBackStack { get; }

        public MvxPopBackStack PopBackStackImmediateFlag { get; }
    }

    /// <summary>The view is a dialog fragment shown over the current activity.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MvxDialogFragmentPresentationAttribute : Attribute
    {
    }
}
