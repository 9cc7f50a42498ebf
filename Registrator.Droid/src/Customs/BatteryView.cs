/*
 * Shows the device battery state in a small composite view. When inflated from XML it loads the
 * BatteryView layout and keeps a progress bar and a charging icon. BatteryInfoChanged then shows
 * only the charging icon while charging, and otherwise shows only the bar, filled to the given
 * fraction.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.Constraints;
using Android.Animation;
using Android.Support.Design.Widget;

namespace Registrator.Droid.Customs
{
    /// <summary>
    /// Layouts refer to this view by the registered Java name.
    /// </summary>
    [Register("custom.views.BatteryView")]
    public class BatteryView : FrameLayout
    {
        private Context _context;
        private ProgressBar _batteryLvl;
        private ImageView _charge;

        protected BatteryView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BatteryView(Context context) : base(context)
        {
        }

        public BatteryView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView(context, attrs);
        }

        public BatteryView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView(context, attrs);
        }

        public BatteryView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView(context, attrs);
        }

        private void InitView(Context context, IAttributeSet attrs)
        {
            _context = context;
            Inflate(context, Resource.Layout.BatteryView, this);
            _batteryLvl = FindViewById<ProgressBar>(Resource.Id.battery_level);
            _charge = FindViewById<ImageView>(Resource.Id.battery_level_charge);
        }

        public void BatteryInfoChanged(bool isCharging, double batteryLvl)
        {
            if (isCharging)
            {
                _batteryLvl.Visibility = ViewStates.Gone;
                _charge.Visibility = ViewStates.Visible;
                return;
            }
            _charge.Visibility = ViewStates.Gone;
            _batteryLvl.Visibility = ViewStates.Visible;
            //%
            _batteryLvl.Max = 100;
            // batteryLvl is a fraction, so 0.42 gives progress 42 of 100; the cast truncates, so
            // 0.999 gives 99. While charging the method returns early and the bar keeps its last
            // value.
            _batteryLvl.Progress = (int)(batteryLvl * 100);
        }
    }
}
