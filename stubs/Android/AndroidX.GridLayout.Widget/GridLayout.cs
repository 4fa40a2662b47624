// Stand-in for the AndroidX GridLayout library of the Android platform (no Android here): GridLayout
// keeps its children and their cell specs; nothing is laid out.
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.GridLayout.Widget
{
    public class GridLayout : ViewGroup
    {
        public const int Undefined = int.MinValue;

        public GridLayout(Context context) : base(context)
        {
        }

        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ColumnCount { get; set; }

        public int RowCount { get; set; }

        public static Spec InvokeSpec(int start, float weight)
        {
            return new Spec(start, 1, weight);
        }

        public static Spec InvokeSpec(int start, int size, float weight)
        {
            return new Spec(start, size, weight);
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs)
        {
            // Both specs stay undefined, as layout_row, layout_column and the other XML attributes
            // are not read, unlike the library.
            return new LayoutParams(new Spec(Undefined, 1, 0), new Spec(Undefined, 1, 0)) { Width = width, Height = height };
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(Spec rowSpec, Spec columnSpec) : base(WrapContent, WrapContent)
            {
                RowSpec = rowSpec;
                ColumnSpec = columnSpec;
            }

            public Spec RowSpec { get; }

            public Spec ColumnSpec { get; }

            internal GravityFlags Gravity { get; private set; }

            public void SetGravity(GravityFlags gravity)
            {
                Gravity = gravity;
            }

            public void SetGravity(int gravity)
            {
                Gravity = (GravityFlags)gravity;
            }
        }

        public class Spec : Java.Lang.Object
        {
            internal Spec(int start, int size, float weight)
            {
                Start = start;
                Size = size;
                Weight = weight;
            }

            internal int Start { get; }

            internal int Size { get; }

            internal float Weight { get; }
        }
    }
}
