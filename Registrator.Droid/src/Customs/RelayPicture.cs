/*
 * The State setter stores the relay state, sets visibility and asks for layout and a redraw.
 * OnDraw then fills a rectangle inset from each edge by the ErrorPadding dimension, strokes its
 * border, and for Error adds both diagonals. One fill Paint, one border Paint and one Rect are
 * kept per view and reconfigured on every draw, and colours are looked up from resources each
 * time.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Support.V4.Content;
using Registrator.UI.Models;

namespace Registrator.Droid.Customs
{
    /// <summary>
    /// Draws a relay box: hidden when Nope, filled with the alarm colour when On, and crossed
    /// out when Error.
    /// </summary>
    [Register("custom.views.RelayPicture")]
    class RelayPicture : View
    {
        private Paint _paint;
        private Paint _strokePaint;
        private Rect _rect;
        
        private ChannelRelayModel.UiRelayState _state;

        public ChannelRelayModel.UiRelayState State
        {
            get => _state;
            set
            {
                _state = value;
                // Visibility is set here as well as in OnDraw, because an invisible view is not
                // drawn and so could not show itself again.
                Visibility = value == ChannelRelayModel.UiRelayState.Nope ? ViewStates.Invisible : ViewStates.Visible;
                RequestLayout();
                Invalidate();
            }
        }

        protected RelayPicture(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public RelayPicture(Context context) : base(context)
        {
            // Paints and rectangle are created once here, so OnDraw allocates no Paint or Rect.
            _rect = new Rect();
            _paint = new Paint();
            _strokePaint = new Paint();
        }

        public RelayPicture(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _rect = new Rect();
            _paint = new Paint();
            _strokePaint = new Paint();
        }

        private Paint ConfigureStrokePaint(Paint strokePaint)
        {
            // Stroke style draws only outlines, so the border pass leaves the fill visible and the
            // error pass draws thin lines.
            strokePaint.SetStyle(Paint.Style.Stroke);
            strokePaint.Color = new Color(ContextCompat.GetColor(Context, Resource.Color.RelayBorder));
            return strokePaint;
        }
        
        /// <summary>
        /// The fill uses RelayAlarm only in the On state; Error and any other drawn state use
        /// RelayNormal.
        /// </summary>
        private Paint ConfigurePaint(Paint paint)
        {
            if (_state == ChannelRelayModel.UiRelayState.On)
            {
                paint.Color = new Color(ContextCompat.GetColor(Context, Resource.Color.RelayAlarm));
            }
            else
            {
                paint.Color = new Color(ContextCompat.GetColor(Context, Resource.Color.RelayNormal));
            }
#pragma warning disable 618
            _paint.AntiAlias = true;
#pragma warning restore 618
            return paint;
        }

        private Rect ConfigurePath(Rect rect, int width, int height)
        {
            // corner is the ErrorPadding dimension in pixels; for example, a 100 by 60 view with
            // corner 8 gives a rectangle from 8,8 to 92,52.
            var corner = Convert.ToInt32(Resources.GetDimension(Resource.Dimension.ErrorPadding));
            rect.Set(corner, corner, width - corner, height - corner);
            return rect;
        }

        private void DrawErrorLines(Canvas canvas, int width, int height)
        {
            var corner = Convert.ToInt32(Resources.GetDimension(Resource.Dimension.ErrorPadding));
            // The two lines join opposite corners of the same inset rectangle that ConfigurePath
            // builds, for example 8,8 to 92,52 and 92,8 to 8,52, forming a cross inside the
            // border.
            canvas.DrawLine(corner, corner, width - corner , height - corner, ConfigureStrokePaint(_strokePaint));
            canvas.DrawLine(width - corner, corner, corner, height - corner, ConfigureStrokePaint(_strokePaint));
        }
        
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (_state == ChannelRelayModel.UiRelayState.Nope)
            {
                // Invisible views are not drawn, so going from Nope back to visible relies on the
                // State setter.
                Visibility = ViewStates.Invisible;
                return;
            }
            Visibility = ViewStates.Visible;
            // The fill is drawn before the stroke so the border stays on top; both passes use the
            // same inset rectangle, recomputed from the current size.
            canvas.DrawRect(ConfigurePath(_rect, Width, Height), ConfigurePaint(_paint));
            canvas.DrawRect(ConfigurePath(_rect, Width, Height), ConfigureStrokePaint(_strokePaint));
            if (_state == ChannelRelayModel.UiRelayState.Error)
            {
                DrawErrorLines(canvas, Width, Height);
            }
        }

        public RelayPicture(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public RelayPicture(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }
    }
}
