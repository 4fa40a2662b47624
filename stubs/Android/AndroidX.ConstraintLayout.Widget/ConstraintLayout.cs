// Stand-in for the AndroidX ConstraintLayout library of the Android platform (no Android here):
// ConstraintLayout, Guideline and ConstraintSet. Nothing is laid out: the constraints are taken and
// kept, and a guideline reads its orientation from XML into its layout parameters.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Only orientation is read; other constraint attributes such as the guide begin or percent
        /// keep their defaults, whereas the library reads them from the XML.
        /// </summary>
        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs)
        {
            LayoutParams lParams = new LayoutParams(width, height);
            string lOrientation = attrs?.GetAttributeValue(null, "orientation");
            if (lOrientation != null)
            {
                lParams.Orientation = lOrientation == "vertical" ? LayoutParams.Vertical : LayoutParams.Horizontal;
            }
            return lParams;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public const int ParentId = 0;
            public const int Horizontal = 0;
            public const int Vertical = 1;

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public int GuideBegin { get; set; } = -1;

            public float GuidePercent { get; set; } = -1;

            public float HorizontalWeight { get; set; } = -1;

            public float VerticalBias { get; set; } = 0.5f;

            public int Orientation { get; set; } = -1;
        }
    }

    /// <summary>
    /// Stays visible here, whereas the library's Guideline makes itself gone and ignores later
    /// visibility changes.
    /// </summary>
    public class Guideline : View
    {
        public Guideline(Context context) : base(context)
        {
        }

        public Guideline(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ConstraintSet : Java.Lang.Object
    {
        public const int ParentId = 0;
        public const int Left = 1;
        public const int Right = 2;
        public const int Top = 3;
        public const int Bottom = 4;
        public const int MatchConstraintWrap = 1;

        private readonly List<int[]> m_connections = new List<int[]>();

        public void Connect(int startId, int startSide, int endId, int endSide)
        {
            Connect(startId, startSide, endId, endSide, 0);
        }

        public void Connect(int startId, int startSide, int endId, int endSide, int margin)
        {
            m_connections.Add(new[] { startId, startSide, endId, endSide, margin });
        }

        /// <summary>
        /// This and the other size, ratio and bias setters keep nothing here; the library records
        /// them for ApplyTo.
        /// </summary>
        public void ConstrainWidth(int viewId, int width)
        {
        }

        public void ConstrainHeight(int viewId, int height)
        {
        }

        public void ConstrainDefaultWidth(int viewId, int width)
        {
        }

        public void ConstrainDefaultHeight(int viewId, int height)
        {
        }

        public void ConstrainMaxWidth(int viewId, int width)
        {
        }

        public void ConstrainMaxHeight(int viewId, int height)
        {
        }

        public void ConstrainMinHeight(int viewId, int height)
        {
        }

        public void SetDimensionRatio(int viewId, string ratio)
        {
        }

        public void SetHorizontalBias(int viewId, float bias)
        {
        }

        // Applies the visibilities; the other constraints only place views, which nothing does here.
        public void SetVisibility(int viewId, int visibility)
        {
            m_connections.Add(new[] { viewId, -1, visibility });
        }

        public void ApplyTo(ConstraintLayout constraintLayout)
        {
            foreach (int[] lEntry in m_connections)
            {
                if (lEntry.Length == 3 && constraintLayout.FindViewById(lEntry[0]) is View lView)
                {
                    lView.Visibility = (ViewStates)lEntry[2];
                }
            }
        }
    }
}
