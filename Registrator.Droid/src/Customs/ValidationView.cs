/*
 * Base for the validated input views. Each one exposes its error text and edit field and
 * implements SetValidate to switch both between a valid and an invalid look.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Support.Constraints;

namespace Registrator.Droid.Customs
{
    abstract class ValidationView : ConstraintLayout
    {
        public abstract TextView ErrorMsg { get; set; }
        public abstract EditText Value { get; set; }

        protected ValidationView(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected ValidationView(Context context) : base(context)
        {
        }

        protected ValidationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ValidationView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ValidationView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }
        
        /// <summary>
        /// true selects the valid look and false the error look; the subclasses change the
        /// visibility of ErrorMsg and the background of Value.
        /// </summary>
        public abstract void SetValidate(bool isValid);
    }
}
