// Stand-in for the AndroidX ViewPager library of the Android platform (no Android here): ViewPager
// and PagerAdapter. On a layout pass the pager asks its adapter for the current page and those
// within OffscreenPageLimit of it, and lets the others go; only the current page is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    public class ViewPager : ViewGroup
    {
        private readonly Dictionary<int, Java.Lang.Object> m_pages = new Dictionary<int, Java.Lang.Object>();
        private readonly List<IOnPageChangeListener> m_listeners = new List<IOnPageChangeListener>();
        private PagerAdapter m_adapter;
        private int m_currentItem;
        private bool m_dataChanged;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PagerAdapter Adapter
        {
            get { return m_adapter; }
            set
            {
                if (m_adapter != null)
                {
                    m_adapter.Observers.Remove(this);
                    foreach (KeyValuePair<int, Java.Lang.Object> lPage in m_pages.ToList())
                    {
                        m_adapter.DestroyItem(this, lPage.Key, lPage.Value);
                    }
                    m_pages.Clear();
                }
                m_adapter = value;
                m_adapter?.Observers.Add(this);
                m_currentItem = 0;
                DataChanged();
            }
        }

        public int CurrentItem
        {
            get { return m_currentItem; }
            set { SetCurrentItem(value, true); }
        }

        /// <summary>
        /// Any value is kept here; the library raises values below 1 to 1.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public event EventHandler<PageScrolledEventArgs> PageScrolled;

        public void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            m_listeners.Add(listener);
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            int lItem = Math.Max(0, Math.Min(item, (m_adapter?.Count ?? 1) - 1));
            if (lItem == m_currentItem)
            {
                return;
            }
            m_currentItem = lItem;
            DataChanged();
            // smoothScroll is ignored: listeners hear one scroll at offset 0, then the selection,
            // then the idle state; the library reports the selection before the scroll and, when
            // smooth, settles over frames.
            m_listeners.ToList().ForEach(l => l.OnPageScrolled(lItem, 0, 0));
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(lItem, 0, 0));
            m_listeners.ToList().ForEach(l => l.OnPageSelected(lItem));
            m_listeners.ToList().ForEach(l => l.OnPageScrollStateChanged(0));
        }

        internal void DataChanged()
        {
            m_dataChanged = true;
            Android.App.ActivityThread.ScheduleTraversal(Window);
        }

        internal override bool OnLayoutPass()
        {
            if (!m_dataChanged || m_adapter == null)
            {
                return false;
            }
            m_dataChanged = false;
            int lCount = m_adapter.Count;
            foreach (KeyValuePair<int, Java.Lang.Object> lPage in m_pages.ToList())
            {
                bool lWanted = Math.Abs(lPage.Key - m_currentItem) <= OffscreenPageLimit && lPage.Key < lCount;
                // GetItemPosition is asked on every pass, also after a page change; the library
                // asks it only when the adapter reports a change.
                if (!lWanted || m_adapter.GetItemPosition(lPage.Value) == PagerAdapter.PositionNone)
                {
                    m_adapter.DestroyItem(this, lPage.Key, lPage.Value);
                    m_pages.Remove(lPage.Key);
                }
            }
            // Pages are made and let go without the StartUpdate, SetPrimaryItem and FinishUpdate
            // calls the library makes around them.
            for (int lPosition = Math.Max(0, m_currentItem - OffscreenPageLimit); lPosition < Math.Min(lCount, m_currentItem + OffscreenPageLimit + 1); lPosition++)
            {
                if (!m_pages.ContainsKey(lPosition))
                {
                    m_pages[lPosition] = m_adapter.InstantiateItem(this, lPosition);
                }
            }
            return true;
        }

        internal override IEnumerable<View> ShownChildren()
        {
            if (m_adapter == null || !m_pages.TryGetValue(m_currentItem, out Java.Lang.Object lCurrent))
            {
                return Enumerable.Empty<View>();
            }
            return base.ShownChildren().Where(c => m_adapter.IsViewFromObject(c, lCurrent));
        }

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrollStateChanged(int state);

            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageSelected(int position);
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; }

            public float PositionOffset { get; }

            public int PositionOffsetPixels { get; }
        }
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal List<ViewPager> Observers { get; } = new List<ViewPager>();

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            return InstantiateItem((View)container, position);
        }

        public virtual Java.Lang.Object InstantiateItem(View container, int position)
        {
            // An InvalidOperationException here, where the library throws Java's
            // UnsupportedOperationException with the same message.
            throw new InvalidOperationException("Required method InstantiateItem was not overridden");
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            DestroyItem((View)container, position, @object);
        }

        public virtual void DestroyItem(View container, int position, Java.Lang.Object @object)
        {
            throw new InvalidOperationException("Required method DestroyItem was not overridden");
        }

        public virtual int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionUnchanged;
        }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        public void NotifyDataSetChanged()
        {
            Observers.ToList().ForEach(p => p.DataChanged());
        }
    }
}
