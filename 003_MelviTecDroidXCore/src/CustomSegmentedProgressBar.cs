/*
 * Displays a bar split into equal light-gray segments inside a rounded, transparent, flat
 * CardView. The constructors first create the horizontal root container and the empty tracking
 * lists, then build three segments by default. Setting SegmentCount or ViewCornerRadius rebuilds
 * the segments. Callers reach the segments through SegmentViewList, and each rebuild replaces
 * those views, so any coloring applied earlier has to be redone afterwards.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Orientation = Android.Widget.Orientation;

using AndroidX.CardView.Widget;


namespace MelviTec.DroidXCore
{
	public class CustomSegmentedProgressBar : CardView
    {
        LinearLayout m_rootContainer;
        List<LinearLayout> m_segmentViewList;
        List<LinearLayout> m_segmentSeparatorViewList;
        int m_segmentCount;
        float m_viewCornerRadius;
        Context m_context;

        public List<LinearLayout> SegmentViewList
        {
            get
            {
                return m_segmentViewList;
            }
        }

        public int SegmentCount
        {
            get
            {
                return m_segmentCount;
            }
            set
            {
                m_segmentCount = value;
                ConstructSegments();
            }
        }

        public float ViewCornerRadius
        {
            get
            {
                return m_viewCornerRadius;
            }
            set
            {
                m_viewCornerRadius = value;
                this.Radius = m_viewCornerRadius;
                ConstructSegments();
            }
        }

        public CustomSegmentedProgressBar(Context context) : base(context)
        {
            ConstructRootLayout(context);
            ConstructSegments();
        }

        public CustomSegmentedProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ConstructRootLayout(context);
            ConstructSegments();
        }

        public CustomSegmentedProgressBar(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            ConstructRootLayout(context);
            ConstructSegments();
        }

        /// <summary>
        /// Must run before ConstructSegments, which relies on the lists and the root container
        /// created here.
        /// </summary>
        private void ConstructRootLayout(Context context)
        {
            m_context = context;
            this.m_segmentViewList = new List<LinearLayout>();
            this.m_segmentSeparatorViewList = new List<LinearLayout>();
            this.m_segmentCount = 3;
            this.SetCardBackgroundColor((int)Color.Transparent);
            this.Elevation = 0.0f;
            // The default corner radius is 5 dp converted to pixels. ViewCornerRadius later
            // overwrites it with whatever value it is given.
            this.Radius = AndroidUtility.ConvertDpToPixels(m_context, 5);

            this.m_rootContainer = new LinearLayout(m_context);
            this.m_rootContainer.Orientation = Orientation.Horizontal;
            var rootContainerLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rootContainerLayoutParams.SetMargins(0, 0, 0, 0);
            m_rootContainer.LayoutParameters = rootContainerLayoutParams;
            this.AddView(m_rootContainer);
        }

        private void ConstructSegments()
        {
            // Both segments and separators are removed so that each rebuild starts from an empty
            // container.
            foreach(var view in m_segmentViewList)
            {
                m_rootContainer.RemoveView(view);
            }
            m_segmentViewList.Clear();

            foreach (var view in m_segmentSeparatorViewList)
            {
                m_rootContainer.RemoveView(view);
            }
            m_segmentSeparatorViewList.Clear();

            // For example, a count of 3 yields segment, separator, segment, separator, segment:
            // five children with two separators. A count of zero or less adds nothing.
            for (int i = 0; i < m_segmentCount; i++)
            {
                if (i > 0)
                {
                    LinearLayout segmentSeparator = new LinearLayout(m_context);
                    segmentSeparator.SetBackgroundColor(Color.White);
					// The width is 5 raw pixels rather than dp, and the zero weight keeps the
					// separator from stretching.
					var separatorLayoutParams = new LinearLayout.LayoutParams(5, ViewGroup.LayoutParams.MatchParent, 0);
                    separatorLayoutParams.SetMargins(0, 0, 0, 0);
                    segmentSeparator.LayoutParameters = separatorLayoutParams;
                    m_rootContainer.AddView(segmentSeparator);
                    m_segmentSeparatorViewList.Add(segmentSeparator);
                }
                LinearLayout segment = new LinearLayout(m_context);
                segment.SetBackgroundColor(Color.LightGray);
				// Every segment gets weight 1, which splits the width left after the separators
				// equally among them.
				var segmentLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1);
                segmentLayoutParams.SetMargins(0, 0, 0, 0);
                segment.LayoutParameters = segmentLayoutParams;
                m_rootContainer.AddView(segment);
                m_segmentViewList.Add(segment);
            }
        }
    }
}
