// Stands in for MvvmCross.Droid.Support.V7.RecyclerView (MvvmCross's bindable RecyclerView, not served
// here): the app's lists are MvxRecyclerViews in its layouts; here it is the Android stand-in's RecyclerView
// (its bound ItemsSource is not evaluated).
using Android.Content;
using Android.Util;

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    public class MvxRecyclerView : global::Android.Support.V7.Widget.RecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
