/*
 * Draws a filled triangle pointing up or down, coloured by state: green uses Normal, yellow
 * Warning and red Alarm. Direction and initial state come from XML attributes in the two-argument
 * constructor, defaulting to down and yellow. After that only State can change, and its setter
 * just invalidates so OnDraw rebuilds the shared path and repaints.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Support.V4.Content;

namespace Registrator.Droid.Customs
{
    [Register("custom.views.ValueChangePicture")]
    class ValueChangePicture : View
    {
        public enum Direction
        {
            up,
            down
        }
        
        public enum StateEnum
        {
            green,
            yellow,
            red
        }

        private Paint _paint;
        private Path _path;
        private Direction _direction;
        private StateEnum _state;

        public StateEnum State
        {
            get => _state;
            set
            {
                _state = value;
                Invalidate();
            }
        }

        protected ValueChangePicture(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ValueChangePicture(Context context) : base(context)
        {
            _path = new Path();
            _paint = new Paint();
        }

        public ValueChangePicture(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ValueChangePicture);

            var direction = a.GetInt(Resource.Styleable.ValueChangePicture_direction, (int) Direction.down);
            var state = a.GetInt(Resource.Styleable.ValueChangePicture_state, (int) StateEnum.yellow);

            _direction = (Direction) direction;
            _state = (StateEnum) state;
            _path = new Path();
            _paint = new Paint();
        }

        /// <summary>
        /// Height of an equilateral triangle on the view's Width, sqrt(W² − (W/2)²). W/2 is integer
        /// division, so W 100 gives about 86.6 and W 101 gives sqrt(10201 − 2500), about 87.8.
        /// </summary>
        private float GetHeight(double width)
        {
            return Convert.ToSingle(Math.Sqrt(Math.Pow(Width, 2) - Math.Pow((Width / 2), 2)));
        }
        
        private Paint ConfigurePaint(Paint paint)
        {
            // A state value outside the three members, for example from an out-of-range attribute,
            // sets no colour, and the paint keeps its previous one.
            if (_state == StateEnum.green)
                paint.Color = new Color(ContextCompat.GetColor(Context, Resource.Color.Normal));
            if (_state == StateEnum.red)
                paint.Color = new Color(ContextCompat.GetColor(Context, Resource.Color.Alarm));
            if (_state == StateEnum.yellow)
                paint.Color = new Color(ContextCompat.GetColor(Context, Resource.Color.Warning));
            
            
#pragma warning disable 618
            paint.AntiAlias = true;
#pragma warning restore 618
            return paint;
        }

        private Path ConfigurePathDown(float width, Path path)
        {
            // After the reset the path starts at 0,0. For width 100 it runs to the apex at 50,86.6
            // at the bottom, then to 100,0 and back to 0,0, giving a triangle that points down.
            path.LineTo(width/2, GetHeight(width));
            path.LineTo(width, 0);
            path.LineTo(0 , 0);
            return path;
        }
        
        private Path ConfigurePathUp(float width, Path path)
        {
            // The base runs along the bottom from 0,h to w,h and the apex sits at w/2,0 on top.
            // The fill closes the open contour, and the final MoveTo only starts an empty one.
            path.MoveTo(0, GetHeight(width));
            path.LineTo(width, GetHeight(width));
            path.LineTo(width/2, 0);
            path.MoveTo(0, GetHeight(width));
            return path;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // The same Path is reused across draws and is reset before each draw.
            _path.Reset();
            var path = _direction == Direction.up ? ConfigurePathUp(canvas.Width, _path) : ConfigurePathDown(canvas.Width, _path);
            canvas.DrawPath(path, ConfigurePaint(_paint));
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                
            }
            return base.OnTouchEvent(e);
        }

        public ValueChangePicture(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ValueChangePicture(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }
    }
}
