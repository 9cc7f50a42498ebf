// Stands in for MvvmCross.Droid.Support.V7.AppCompat.Widget (MvvmCross's AppCompat bindable widgets, not
// served here): the spinner the app binds "Enabled" on and the radio group the Setup names. The Android
// stand-in has no spinner or radio group, so they are a plain view group and a linear layout here.
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MvvmCross.Droid.Support.V7.AppCompat.Widget
{
    public class MvxAppCompatSpinner : ViewGroup
    {
        public MvxAppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class MvxAppCompatRadioGroup : LinearLayout
    {
        public MvxAppCompatRadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
