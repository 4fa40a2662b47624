/*
 * Shows a horizontal row of small gray circles, one per page, and darkens the circle for the
 * selected page. All circles are built once in the constructor from the page count it receives, so
 * the count cannot change afterwards. Two shared drawables are swapped onto the circles'
 * backgrounds by SetSelectedPage, which takes a 1-based page number.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace MelviTec.DroidXCore
{
    public class CustomPageControl : LinearLayout
    {
        /// <summary>
        /// Circles are kept in the order they were added to the layout, so index i is page i + 1.
        /// </summary>
        List<ImageView> m_imageViewList;
        /// <summary>
        /// One drawable instance is shared as the background of every unselected circle.
        /// </summary>
        GradientDrawable m_grayCircleDrawable;
        /// <summary>
        /// One drawable instance is shared by the selected circle.
        /// </summary>
        GradientDrawable m_darkerGrayCircleDrawable;
        Context m_context;
        int m_pageCount;

        public List<ImageView> ImageViewList
        {
            get
            {
                return m_imageViewList;
            }
        }

        /// <summary>
        /// Each constructor stores the page count before calling ConstructContainer, because the
        /// loop there reads m_pageCount.
        /// </summary>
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

            Orientation = Android.Widget.Orientation.Horizontal;

            // A page count of zero or less adds no circles.
            for (int i = 0; i < m_pageCount; i++)
            {
                ImageView imageView = new ImageView(m_context);
                imageView.Id = Android.Views.View.GenerateViewId();

                imageView.Background = m_grayCircleDrawable;

                // Each circle is 10dp square with a 10dp margin on each side, so neighbouring
                // circles end up 20dp apart.
                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 10));
                layoutParams.LeftMargin = AndroidUtility.ConvertDpToPixels(m_context, 10);
                layoutParams.RightMargin = AndroidUtility.ConvertDpToPixels(m_context, 10);
                imageView.LayoutParameters = layoutParams;

                AddView(imageView);

                m_imageViewList.Add(imageView);
            }
        }

        public void SetSelectedPage(int selectedPage)
        {
            // Valid pages run from 1 to m_pageCount. With 3 pages, 3 highlights the last circle,
            // while 0 or 4 changes nothing and leaves the previous highlight in place.
            if (selectedPage <= m_pageCount && selectedPage > 0)
            {
                for (int i = 0; i < m_pageCount; i++)
                {
                    // Converts the 0-based index to a page number. With selectedPage 2, only index
                    // 1 gets the darker drawable.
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
