// Stand-in for the Android platform (no Android here): the smaller Android.Graphics types the app
// uses. Nothing is drawn: a canvas takes the calls and does nothing.
namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// The bounds are always empty and one shared instance is returned, so a caller who changes
        /// it changes later reads; Android returns a new Rect holding the clip.
        /// </summary>
        public Rect ClipBounds { get; } = new Rect(0, 0, 0, 0);

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; }

        public void SetStyle(Style style)
        {
        }

        public sealed class Style : Java.Lang.Object
        {
            private Style()
            {
            }

            public static Style Fill { get; } = new Style();
        }
    }

    public class Path : Java.Lang.Object
    {
    }

    public class Point : Java.Lang.Object
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public sealed class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Height()
        {
            return Bottom - Top;
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            private Mode()
            {
            }

            public static Mode Src { get; } = new Mode();

            public static Mode SrcIn { get; } = new Mode();
        }
    }

    public class Shader : Java.Lang.Object
    {
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface()
        {
        }

        public static Typeface Default { get; } = new Typeface();

        public static Typeface DefaultBold { get; } = new Typeface();
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
    }
}
