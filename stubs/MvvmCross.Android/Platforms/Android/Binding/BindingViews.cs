// Stands in for MvvmCross.Platforms.Android.Binding.Views (MvvmCross's Android binding layer, not served
// here): the bindable pickers the app's layouts name; they are the plain Android pickers of the stand-in.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxTimePicker : TimePicker
    {
        public MvxTimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class MvxDatePicker : DatePicker
    {
        public MvxDatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
