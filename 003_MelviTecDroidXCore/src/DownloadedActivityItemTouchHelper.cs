/*
 * Swipe callback for the downloaded-activity list. It routes every selection, draw and clear step
 * to the row's foreground layer only, so the background with the delete icon stays put and is
 * revealed as the foreground slides. When a swipe completes, it hands the holder and its adapter
 * position to a listener, which does the actual removal. Every holder it receives is cast to
 * DownloadedActivityAdapter.DownloadedActivityHolder.
 */
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace MelviTec.DroidXCore
{
    public class DownloadedActivityItemTouchHelper : ItemTouchHelper.SimpleCallback
    {
        DownloadedActivityItemTouchHelperListener m_listener;

        /// <summary>
        /// dragDirs and swipeDirs go straight to SimpleCallback; DownloadedActivityView passes 0
        /// drag directions and left-only swipe.
        /// </summary>
        public DownloadedActivityItemTouchHelper(int dragDirs, int swipeDirs, DownloadedActivityItemTouchHelperListener aListener) : base(dragDirs, swipeDirs)
        {
            m_listener = aListener;
        }

        public interface DownloadedActivityItemTouchHelperListener
        {
            void onSwipe(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder aViewHolder, int aDirection, int aPosition);
        }

        public override bool OnMove(RecyclerView recyclerView,
                RecyclerView.ViewHolder viewHolder,
                RecyclerView.ViewHolder target)
        {
            // Reports every move as accepted; with 0 drag directions, as passed by
            // DownloadedActivityView, no drag starts.
            return true;
        }

        public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
        {
            // The helper calls this with a null holder when the interaction ends, so it skips
            // null.
            if (viewHolder != null)
            {
                DownloadedActivityAdapter.DownloadedActivityHolder foregroundView = viewHolder as DownloadedActivityAdapter.DownloadedActivityHolder;
                ItemTouchHelper.Callback.DefaultUIUtil.OnSelected(foregroundView.foregroundView);
            }
        }

        public override void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            DownloadedActivityAdapter.DownloadedActivityHolder foregroundView = viewHolder as DownloadedActivityAdapter.DownloadedActivityHolder;
            ItemTouchHelper.Callback.DefaultUIUtil.OnDrawOver(c, recyclerView, foregroundView.foregroundView, dX, dY, actionState, isCurrentlyActive);
        }

        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            DownloadedActivityAdapter.DownloadedActivityHolder foregroundView = viewHolder as DownloadedActivityAdapter.DownloadedActivityHolder;
            ItemTouchHelper.Callback.DefaultUIUtil.ClearView(foregroundView.foregroundView);
        }

        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            DownloadedActivityAdapter.DownloadedActivityHolder foregroundView = viewHolder as DownloadedActivityAdapter.DownloadedActivityHolder;
            ItemTouchHelper.Callback.DefaultUIUtil.OnDraw(c, recyclerView, foregroundView.foregroundView, dX, dY, actionState, isCurrentlyActive);
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            // The helper itself neither removes the row nor changes data; that is left to the
            // listener.
            m_listener.onSwipe(viewHolder, direction, viewHolder.AdapterPosition);
        }

        public override int ConvertToAbsoluteDirection(int flags, int layoutDirection)
        {
            return base.ConvertToAbsoluteDirection(flags, layoutDirection);
        }
    }
}
