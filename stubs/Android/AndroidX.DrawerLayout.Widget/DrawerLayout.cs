// Stand-in for the AndroidX DrawerLayout library of the Android platform (no Android here):
// DrawerLayout. A child with a layout_gravity is a drawer; it is shown only while open.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        /// <summary>
        /// One flag for every drawer, as the gravity arguments are ignored; the library opens,
        /// closes and reports each drawer by its gravity.
        /// </summary>
        private bool m_open;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void OpenDrawer(int gravity)
        {
            m_open = true;
        }

        public void CloseDrawer(int gravity)
        {
            m_open = false;
        }

        public void CloseDrawers()
        {
            m_open = false;
        }

        public bool IsDrawerOpen(int drawerGravity)
        {
            return m_open;
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs)
        {
            return new LayoutParams(width, height) { Gravity = XmlAttributeSet.Gravity(attrs?.GetAttributeValue(null, "layout_gravity")) };
        }

        internal override IEnumerable<View> ShownChildren()
        {
            return base.ShownChildren().Where(c => m_open || !((c.LayoutParameters as LayoutParams)?.Gravity > 0));
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }
}
