/*
 * A ViewPager whose swiping can be switched off through IsPagingEnabled, which both constructors
 * set to true.
 */
using AndroidX.ViewPager.Widget;
using Android.Content;
using Android.Util;
using Android.Views;

namespace MelviTec.DroidXCore
{
    public class CustomViewPager : ViewPager
    {
        #region Variables

        public bool IsPagingEnabled { get; set; }

        #endregion

        public CustomViewPager(Context context)
            : base(context)
        {
            Initialize();
        }

        public CustomViewPager(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            IsPagingEnabled = true;
        }

        /// <summary>
        /// When paging is off the &amp;&amp; short-circuits: base is never called and false is
        /// returned, so swipes are neither consumed nor intercepted and reach child views.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return (IsPagingEnabled && base.OnTouchEvent(e));
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return (IsPagingEnabled && base.OnInterceptTouchEvent(ev));
        }
    }
}
