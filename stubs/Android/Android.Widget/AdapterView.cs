// Stand-in for the Android platform (no Android here): adapter views and BaseAdapter. On a layout
// pass after the adapter is set or reports a change, ListView and GridView ask the adapter for the
// view of every item (there is no scrolling, so all items are there; an item's old view of the same
// type is handed back for reuse, as Android recycles it) and keep them as children; a tap on an item
// raises ItemClick with its position.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter : IJavaObject
    {
        int Count { get; }

        int ViewTypeCount { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        int GetItemViewType(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        private readonly List<AdapterView> m_observers = new List<AdapterView>();

        public abstract int Count { get; }

        public virtual int ViewTypeCount
        {
            get { return 1; }
        }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public virtual int GetItemViewType(int position)
        {
            return 0;
        }

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            foreach (AdapterView lObserver in m_observers.ToList())
            {
                lObserver.DataChanged();
            }
        }

        internal void RegisterObserver(AdapterView view)
        {
            m_observers.Add(view);
        }

        internal void UnregisterObserver(AdapterView view)
        {
            m_observers.Remove(view);
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            return this[position] as Java.Lang.Object;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        private readonly List<View> m_itemViews = new List<View>();
        private readonly List<int> m_itemTypes = new List<int>();
        private IAdapter m_boundAdapter;
        private bool m_dataChanged;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int FirstVisiblePosition
        {
            // Always 0, and the last position counts every item, as nothing scrolls here; on
            // Android both give the positions on screen.
            get { return 0; }
        }

        public int LastVisiblePosition
        {
            get { return HeaderCount + m_itemViews.Count - 1; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal abstract IAdapter RawAdapter { get; }

        internal virtual int HeaderCount
        {
            get { return 0; }
        }

        // A tap on the item at a position (headers counted, as a ListView counts them).
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
            {
                return false;
            }
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        // The position of the item that holds the view, or -1.
        public int GetPositionForView(View view)
        {
            for (View lView = view; lView != null; lView = lView.Parent as View)
            {
                if (lView.Parent == this)
                {
                    return IndexOfChild(lView);
                }
            }
            return -1;
        }

        internal long ItemIdAt(int position)
        {
            int lIndex = position - HeaderCount;
            return lIndex >= 0 && RawAdapter != null && lIndex < RawAdapter.Count ? RawAdapter.GetItemId(lIndex) : -1;
        }

        internal void DataChanged()
        {
            m_dataChanged = true;
            Android.App.ActivityThread.ScheduleTraversal(Window);
        }

        /// <summary>
        /// Builds a view for every item and reuses a view only at its own position; Android builds
        /// just the items on screen and may hand back any scrapped view of the same type.
        /// </summary>
        internal override bool OnLayoutPass()
        {
            if (!m_dataChanged)
            {
                return false;
            }
            m_dataChanged = false;
            List<View> lOldViews = m_itemViews.ToList();
            List<int> lOldTypes = m_itemTypes.ToList();
            foreach (View lOld in m_itemViews)
            {
                RemoveView(lOld);
            }
            m_itemViews.Clear();
            m_itemTypes.Clear();
            IAdapter lAdapter = RawAdapter;
            for (int lPosition = 0; lAdapter != null && lPosition < lAdapter.Count; lPosition++)
            {
                int lType = lAdapter.GetItemViewType(lPosition);
                bool lIsReusable = lAdapter == m_boundAdapter && lPosition < lOldViews.Count && lOldTypes[lPosition] == lType;
                View lItem = lAdapter.GetView(lPosition, lIsReusable ? lOldViews[lPosition] : null, this);
                m_itemViews.Add(lItem);
                m_itemTypes.Add(lType);
                AddView(lItem);
            }
            m_boundAdapter = lAdapter;
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private T m_adapter;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public T Adapter
        {
            get { return m_adapter; }
            set
            {
                (m_adapter as BaseAdapter)?.UnregisterObserver(this);
                m_adapter = value;
                (m_adapter as BaseAdapter)?.RegisterObserver(this);
                DataChanged();
            }
        }

        internal override IAdapter RawAdapter
        {
            get { return m_adapter; }
        }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private readonly HashSet<int> m_checkedItems = new HashSet<int>();

        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ChoiceMode ChoiceMode { get; set; }

        public void SetItemChecked(int position, bool value)
        {
            // Positions are recorded even when ChoiceMode is None; Android ignores SetItemChecked
            // in that mode.
            if (ChoiceMode == ChoiceMode.Single && value)
            {
                m_checkedItems.Clear();
            }
            if (value)
            {
                m_checkedItems.Add(position);
            }
            else
            {
                m_checkedItems.Remove(position);
            }
        }

        public void ClearChoices()
        {
            m_checkedItems.Clear();
        }

        public void InvalidateViews()
        {
            DataChanged();
        }

        /// <summary>
        /// Does nothing, as every item is already laid out.
        /// </summary>
        public void SmoothScrollToPosition(int position)
        {
        }

        public interface IOnScrollListener : IJavaObject
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);

            void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
        }
    }

    public class ListView : AbsListView
    {
        private readonly List<View> m_headers = new List<View>();

        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int DividerHeight { get; set; }

        internal override int HeaderCount
        {
            get { return m_headers.Count; }
        }

        // Header views come first, before the adapter's items.
        public void AddHeaderView(View v)
        {
            m_headers.Add(v);
            AddView(v, m_headers.Count - 1, v.LayoutParameters ?? GenerateLayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent, null));
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }

        public GridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// These three are ignored and items are not set out in columns; Android's GridView
        /// arranges them by these values.
        /// </summary>
        public void SetNumColumns(int numColumns)
        {
        }

        public void SetHorizontalSpacing(int horizontalSpacing)
        {
        }

        public void SetVerticalSpacing(int verticalSpacing)
        {
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
    }
}
