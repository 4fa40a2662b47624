// Stand-in for the AndroidX RecyclerView library of the Android platform (no Android here):
// RecyclerView and its adapter, view holders, layout manager and item decorations. On a layout pass
// after the adapter is set or reports a change, the view has a holder for every item (there is no
// scrolling): holders of the right view type are kept and bound again, others are created.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        private readonly List<ViewHolder> m_holders = new List<ViewHolder>();
        private readonly List<ItemDecoration> m_decorations = new List<ItemDecoration>();
        private Adapter m_adapter;
        private LayoutManager m_layoutManager;
        private bool m_dataChanged;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            m_adapter?.Observers.Remove(this);
            foreach (ViewHolder lHolder in m_holders.ToList())
            {
                RemoveHolder(lHolder);
            }
            m_adapter = adapter;
            m_adapter?.Observers.Add(this);
            DataChanged();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            m_layoutManager = layout;
            if (layout != null)
            {
                layout.RecyclerView = this;
            }
        }

        public LayoutManager GetLayoutManager()
        {
            return m_layoutManager;
        }

        public void AddItemDecoration(ItemDecoration decor)
        {
            m_decorations.Add(decor);
        }

        public ViewHolder FindViewHolderForAdapterPosition(int position)
        {
            return m_holders.FirstOrDefault(h => h.AdapterPosition == position);
        }

        public int GetChildAdapterPosition(View child)
        {
            return m_holders.FirstOrDefault(h => h.ItemView == child)?.AdapterPosition ?? NoPosition;
        }

        /// <summary>
        /// Does nothing here; the library scrolls the item into view.
        /// </summary>
        public void SmoothScrollToPosition(int position)
        {
        }

        internal IReadOnlyList<ItemDecoration> Decorations
        {
            get { return m_decorations; }
        }

        internal int HolderCount
        {
            get { return m_holders.Count; }
        }

        internal void DataChanged()
        {
            m_dataChanged = true;
            Android.App.ActivityThread.ScheduleTraversal(Window);
        }

        /// <summary>
        /// The holder is rebound at once, or a full refresh is scheduled when it is missing or its
        /// view type changed; the library rebinds on its next layout.
        /// </summary>
        internal void ItemChanged(int position)
        {
            ViewHolder lHolder = FindViewHolderForAdapterPosition(position);
            if (lHolder == null || lHolder.ItemViewType != m_adapter.GetItemViewType(position))
            {
                DataChanged();
                return;
            }
            m_adapter.OnBindViewHolder(lHolder, position);
        }

        internal void ItemRemoved(int position)
        {
            ViewHolder lHolder = FindViewHolderForAdapterPosition(position);
            if (lHolder != null)
            {
                RemoveHolder(lHolder);
            }
            foreach (ViewHolder lLater in m_holders.Where(h => h.AdapterPosition > position))
            {
                lLater.AdapterPosition--;
            }
        }

        internal override bool OnLayoutPass()
        {
            if (!m_dataChanged)
            {
                return false;
            }
            m_dataChanged = false;
            int lCount = m_adapter?.ItemCount ?? 0;
            for (int lPosition = 0; lPosition < lCount; lPosition++)
            {
                int lType = m_adapter.GetItemViewType(lPosition);
                ViewHolder lHolder = lPosition < m_holders.Count ? m_holders[lPosition] : null;
                if (lHolder == null || lHolder.ItemViewType != lType)
                {
                    if (lHolder != null)
                    {
                        // A holder of the wrong type is dropped rather than kept for another
                        // position, whereas the library's recycled view pool reuses holders by
                        // view type.
                        RemoveHolder(lHolder);
                    }
                    lHolder = m_adapter.OnCreateViewHolder(this, lType);
                    lHolder.ItemViewType = lType;
                    m_holders.Insert(lPosition, lHolder);
                    AddView(lHolder.ItemView, lPosition, lHolder.ItemView.LayoutParameters ?? GenerateLayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent, null));
                }
                lHolder.AdapterPosition = lPosition;
                m_adapter.OnBindViewHolder(lHolder, lPosition);
            }
            foreach (ViewHolder lExtra in m_holders.Skip(lCount).ToList())
            {
                RemoveHolder(lExtra);
            }
            return true;
        }

        private void RemoveHolder(ViewHolder holder)
        {
            m_holders.Remove(holder);
            holder.AdapterPosition = NoPosition;
            bool lWasAttached = holder.ItemView.IsAttachedToWindow;
            RemoveView(holder.ItemView);
            if (lWasAttached)
            {
                m_adapter?.OnViewDetachedFromWindow(holder);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal List<RecyclerView> Observers { get; } = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder)
            {
            }

            public void NotifyDataSetChanged()
            {
                Observers.ToList().ForEach(r => r.DataChanged());
            }

            public void NotifyItemChanged(int position)
            {
                Observers.ToList().ForEach(r => r.ItemChanged(position));
            }

            public void NotifyItemRemoved(int position)
            {
                Observers.ToList().ForEach(r => r.ItemRemoved(position));
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; set; }

            public int AdapterPosition { get; internal set; } = NoPosition;

            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context)
        {
        }

        /// <summary>
        /// Position 0 whenever any holder exists, since nothing scrolls; the library gives the
        /// first item on screen.
        /// </summary>
        public int FindFirstVisibleItemPosition()
        {
            return RecyclerView != null && RecyclerView.HolderCount > 0 ? 0 : RecyclerView.NoPosition;
        }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        /// <summary>
        /// Draws no divider and ignores the orientation, unlike the library, which paints its
        /// divider drawable between items.
        /// </summary>
        public DividerItemDecoration(Context context, int orientation)
        {
        }
    }
}
