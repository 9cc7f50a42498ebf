/*
 * A text view showing an integer count: setting Events stores the number and writes its decimal
 * text into Text.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Registrator.Droid.Fragments
{
    /// <summary>
    /// Shows a number of events; its "Text" binding (EventViewTargetBinding) sets Events.
    /// </summary>
    [Register("custom.views.EventView")]
    public class EventView : TextView
    {
        private int _events;

        /// <summary>
        /// The handle constructor lets the Android runtime wrap an existing Java instance of this
        /// view.
        /// </summary>
        protected EventView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public EventView(Context context) : base(context)
        {
        }

        public EventView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int Events
        {
            get => _events;
            set
            {
                _events = value;
                Text = value.ToString();
            }
        }
    }
}
