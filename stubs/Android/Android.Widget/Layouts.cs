// Stand-in for the Android platform (no Android here): the framework layouts. They only keep their
// children and the layout parameters the app sets (nothing is measured); a layout made from XML
// reads its orientation, and gives its children parameters from their layout_* attributes.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Orientation = attrs?.GetAttributeValue(null, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        public Orientation Orientation { get; set; }

        public float WeightSum { get; set; }

        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity)
        {
            // The gravity is kept exactly as given, whereas Android adds start when the horizontal
            // part is missing and top when the vertical part is missing, then requests a layout.
            Gravity = gravity;
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs)
        {
            LayoutParams lParams = new LayoutParams(width, height);
            ReadLinearParams(lParams, attrs);
            return lParams;
        }

        internal static void ReadLinearParams(LayoutParams lParams, IAttributeSet attrs)
        {
            lParams.Weight = Android.Content.Res.ResourceTable.ParseFloat(attrs?.GetAttributeValue(null, "layout_weight"), 0);
            lParams.Gravity = XmlAttributeSet.Gravity(attrs?.GetAttributeValue(null, "layout_gravity"));
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public GravityFlags Gravity { get; set; }

            public float Weight { get; set; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs)
        {
            return new LayoutParams(width, height) { Gravity = XmlAttributeSet.Gravity(attrs?.GetAttributeValue(null, "layout_gravity")) };
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs)
        {
            // Rules are not read from layout_* attributes such as layout_below or
            // layout_alignParentTop here, so children inflated from XML get no rules, unlike on
            // Android, which reads them.
            return new LayoutParams(width, height);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly Dictionary<LayoutRules, int> m_rules = new Dictionary<LayoutRules, int>();

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public void AddRule(LayoutRules verb)
            {
                m_rules[verb] = -1;
            }

            public void AddRule(LayoutRules verb, int subject)
            {
                m_rules[verb] = subject;
            }
        }
    }

    /// <summary>
    /// This class and HorizontalScrollView add no limit on children and do not scroll, unlike
    /// Android, which throws when a scroll view is given a second direct child.
    /// </summary>
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context)
        {
        }

        public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    // The framework toolbar; the app names it only in an alias.
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
        AlignParentStart = 20,
        AlignParentEnd = 21,
    }
}
