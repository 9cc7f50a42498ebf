// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables (Android is the host and is not
// on this machine): colours with Android's ARGB packing, paints and paths that keep what is set on them, a
// canvas that draws nothing, and drawables that remember their resource id, colour and colour filter.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));

        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public byte A => (byte)(argb >> 24);

        public byte R => (byte)(argb >> 16);

        public byte G => (byte)(argb >> 8);

        public byte B => (byte)argb;

        public int ToArgb() => argb;

        /// <summary>"#RRGGBB" or "#AARRGGBB", as Android's Color.parseColor.</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the hex forms are accepted here. Android's parseColor also takes colour names
            // such as "red" or "gray", which this stub rejects with IllegalArgumentException.
            if (colorString != null && colorString.Length > 1 && colorString[0] == '#'
                && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                if (colorString.Length == 7)
                {
                    value |= 0xFF000000;
                }

                return new Color(unchecked((int)value));
            }

            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static implicit operator int(Color color) => color.argb;

        public bool Equals(Color other) => argb == other.argb;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => argb;

        public static bool operator ==(Color left, Color right) => left.argb == right.argb;

        public static bool operator !=(Color left, Color right) => left.argb != right.argb;

        public override string ToString() => $"#{unchecked((uint)argb):X8}";
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;

        public bool AntiAlias { get; set; }

        public Style CurrentStyle { get; private set; } = Style.Fill;

        public void SetStyle(Style style) => CurrentStyle = style;

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();
            public static readonly Style FillAndStroke = new Style();

            private Style()
            {
            }
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    /// <summary>
    /// MoveTo, LineTo and Reset ignore their arguments here, so a path never holds any geometry.
    /// Android's Path records the points as contours.
    /// </summary>
    public class Path : Java.Lang.Object
    {
        public void MoveTo(float x, float y)
        {
        }

        public void LineTo(float x, float y)
        {
        }

        public void Reset()
        {
        }
    }

    /// <summary>Draws nothing: there is no screen here.</summary>
    public class Canvas : Java.Lang.Object
    {
        public int Width { get; }

        public int Height { get; }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }

        public void DrawRect(Rect r, Paint paint)
        {
        }

        public void DrawPath(Path path, Paint paint)
        {
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public sealed class Typeface : Java.Lang.Object
    {
        public static readonly Typeface Default = new Typeface();

        private Typeface()
        {
        }
    }

    public static class PorterDuff
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode SrcAtop = new Mode("SRC_ATOP");

            private readonly string name;

            private Mode(string name)
            {
                this.name = name;
            }

            public override string ToString() => name;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        protected Drawable()
        {
        }

        internal Drawable(int resourceId)
        {
            ResourceId = resourceId;
        }

        /// <summary>The resource id it was loaded from; 0 for one made in code.</summary>
        public int ResourceId { get; }

        public Color? FilterColor { get; private set; }

        public PorterDuff.Mode FilterMode { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            FilterColor = color;
            FilterMode = mode;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
