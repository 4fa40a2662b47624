/*
 * Builds a horizontal row of small circular dots, one per page, and marks one of them as the
 * current page by giving it a darker fill. Each constructor stores the page count before calling
 * ConstructContainer, because the loop that creates the dots reads m_pageCount. SetSelectedPage
 * later only swaps each dot's background between the two shared drawables.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MelviTec.DroidCore
{
    public class CustomPageControl : LinearLayout
    {
        /// <summary>
        /// Returns the same list the control fills, so callers get every dot in left-to-right order
        /// and can change the dots directly.
        /// </summary>
        public List<ImageView> ImageViewList { get { return m_imageViewList; } }
        List<ImageView> m_imageViewList;
        /// <summary>
        /// Each drawable is created once and set as the background of many dots, so a dot's state
        /// changes by swapping which instance it points to.
        /// </summary>
        GradientDrawable m_grayCircleDrawable;
        GradientDrawable m_darkerGrayCircleDrawable;
        Context m_context;
        int m_pageCount;

        public CustomPageControl(int aPageCount, Context context) : base(context)
        {
            m_pageCount = aPageCount;
            ConstructContainer(context);
        }

        public CustomPageControl(int aPageCount, Context context, IAttributeSet attrs) : base(context, attrs)
        {
            m_pageCount = aPageCount;
            ConstructContainer(context);
        }

        public CustomPageControl(int aPageCount, Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            m_pageCount = aPageCount;
            ConstructContainer(context);
        }

        void ConstructContainer(Context aContext)
        {
            m_imageViewList = new List<ImageView>();
            m_context = aContext;

            m_grayCircleDrawable = new GradientDrawable();
            m_grayCircleDrawable.SetColor((int)Color.Gray);
            m_grayCircleDrawable.SetShape(ShapeType.Oval);

            m_darkerGrayCircleDrawable = new GradientDrawable();
            m_darkerGrayCircleDrawable.SetColor((int)Color.DarkGray);
            m_darkerGrayCircleDrawable.SetShape(ShapeType.Oval);

            this.Orientation = Orientation.Horizontal;

            // With a page count of zero or less the loop does not run and the row stays empty.
            // Each dot is 10 dp square with 10 dp margins on both sides, so the edges of
            // neighbouring dots sit 20 dp apart.
            for (int i = 0; i < m_pageCount; i++)
            {
                ImageView page = new ImageView(m_context);
                page.Id = View.GenerateViewId();
                page.Background = m_grayCircleDrawable;
                LinearLayout.LayoutParams layout = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 10));
                layout.LeftMargin = AndroidUtility.ConvertDpToPixels(m_context, 10);
                layout.RightMargin = AndroidUtility.ConvertDpToPixels(m_context, 10);
                page.LayoutParameters = layout;
                this.AddView(page);
                m_imageViewList.Add(page);
            }
        }

        public void SetSelectedPage(int selectedPage)
        {
            // selectedPage is 1-based, so valid values run from 1 to m_pageCount; any other value
            // leaves every dot as it was. Example: with 3 pages, SetSelectedPage(2) darkens index
            // 1 and resets indexes 0 and 2 to gray.
            if (selectedPage <= m_pageCount && selectedPage > 0)
            {
                for (int i = 0; i < m_pageCount; i++)
                {
                    if (i + 1 == selectedPage)
                    {
                        m_imageViewList[i].Background = m_darkerGrayCircleDrawable;
                    }
                    else
                    {
                        m_imageViewList[i].Background = m_grayCircleDrawable;
                    }
                }
            }
        }

    }
}
