// Stand-in for the AndroidX RecyclerView library of the Android platform (no Android here):
// ItemTouchHelper. A swipe of an item reaches the callback's OnSwiped.
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Left = 4;
        public const int Right = 8;

        private readonly Callback m_callback;

        public ItemTouchHelper(Callback callback)
        {
            m_callback = callback;
        }

        internal RecyclerView RecyclerView { get; private set; }

        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            RecyclerView = recyclerView;
            recyclerView?.AddItemDecoration(this);
        }

        // A user swiping the item at the position in a direction.
        internal void Swipe(int position, int direction)
        {
            RecyclerView.ViewHolder lHolder = RecyclerView?.FindViewHolderForAdapterPosition(position);
            if (lHolder != null && (!(m_callback is SimpleCallback lSimple) || (lSimple.GetSwipeDirs(RecyclerView, lHolder) & direction) != 0))
            {
                m_callback.OnSwiped(lHolder, direction);
            }
        }

        public abstract class Callback : Java.Lang.Object
        {
            public static IItemTouchUIUtil DefaultUIUtil { get; } = new ItemTouchUIUtil();

            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

            /// <summary>
            /// Flags come back unchanged, whereas the library turns Start and End into Left or
            /// Right for the layout direction.
            /// </summary>
            public virtual int ConvertToAbsoluteDirection(int flags, int layoutDirection)
            {
                return flags;
            }

            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
            }

            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
            {
            }

            public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
            }

            public virtual void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
            }
        }

        public abstract class SimpleCallback : Callback
        {
            private readonly int m_swipeDirs;

            /// <summary>
            /// Drag directions are dropped here; the library keeps them for its drag flags.
            /// </summary>
            protected SimpleCallback(int dragDirs, int swipeDirs)
            {
                m_swipeDirs = swipeDirs;
            }

            public virtual int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
                return m_swipeDirs;
            }
        }

        /// <summary>
        /// Draws and moves nothing, whereas the library's default util shifts the item view by dX
        /// and dY while drawing and resets it in ClearView.
        /// </summary>
        private sealed class ItemTouchUIUtil : Java.Lang.Object, IItemTouchUIUtil
        {
            public void ClearView(View view)
            {
            }

            public void OnDraw(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
            }

            public void OnDrawOver(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
            }

            public void OnSelected(View view)
            {
            }
        }
    }

    public interface IItemTouchUIUtil : IJavaObject
    {
        void ClearView(View view);

        void OnDraw(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive);

        void OnDrawOver(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive);

        void OnSelected(View view);
    }
}
