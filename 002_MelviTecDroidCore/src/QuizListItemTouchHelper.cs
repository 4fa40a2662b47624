/*
 * Callback for ItemTouchHelper on the quiz list. Drag and swipe directions come from the
 * constructor. Every select, draw and clear hook applies the default movement only to the row
 * holder's foregroundView, so that view slides while the rest of the row stays in place. A
 * finished swipe is handed to the listener with the holder, the direction and the adapter
 * position. All hooks cast the holder to QuizListAdapter.QuizDetailHolder, so the list must use
 * only that holder type.
 */
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Graphics;

namespace MelviTec.DroidCore
{
    public class QuizListItemTouchHelper : ItemTouchHelper.SimpleCallback
    {
        /// <summary>
        /// Receives finished swipes; deciding what a swipe does to the list is left to it.
        /// </summary>
        private QuizListItemTouchHelperListener m_listener; 

        public QuizListItemTouchHelper(int dragDirs, int swipeDirs, QuizListItemTouchHelperListener aListener) : base(dragDirs, swipeDirs)
        {
            m_listener = aListener;
        }
        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            // Reports every move as accepted without reordering anything here.
            return true;
        }
        public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
        {
            // ItemTouchHelper passes null when the interaction ends and nothing is selected, so
            // the cast is skipped in that case.
            if (viewHolder != null)
            {
                QuizListAdapter.QuizDetailHolder holder = (QuizListAdapter.QuizDetailHolder)viewHolder;
                // Hands only the foreground view to the default UI helper, so selection effects
                // apply to it and not to the whole row.
                ItemTouchHelper.Callback.DefaultUIUtil.OnSelected(holder.foregroundView);
            }
        }
        public override void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            QuizListAdapter.QuizDetailHolder holder = (QuizListAdapter.QuizDetailHolder)viewHolder;
            ItemTouchHelper.Callback.DefaultUIUtil.OnDrawOver(c, recyclerView, holder.foregroundView, dX, dY, actionState, isCurrentlyActive);
        }
        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            QuizListAdapter.QuizDetailHolder holder = (QuizListAdapter.QuizDetailHolder)viewHolder;
            // Resets the foreground view's translation after a swipe or drag ends or is cancelled,
            // so a reused row starts from its resting position.
            ItemTouchHelper.Callback.DefaultUIUtil.ClearView(holder.foregroundView);
        }
        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            QuizListAdapter.QuizDetailHolder holder = (QuizListAdapter.QuizDetailHolder)viewHolder;
            // dX and dY move only the foreground view, which reveals whatever the row keeps
            // beneath it.
            ItemTouchHelper.Callback.DefaultUIUtil.OnDraw(c, recyclerView, holder.foregroundView, dX, dY, actionState, isCurrentlyActive);
        }
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            // The position is read from the holder when the swipe completes and passed with the
            // direction flag.
            m_listener.onSwipe(viewHolder, direction, viewHolder.AdapterPosition);
        }
        public override int ConvertToAbsoluteDirection(int flags, int layoutDirection)
        {
            return base.ConvertToAbsoluteDirection(flags, layoutDirection);
        }

        /// <summary>
        /// Implemented by the code that owns the list, so it can react to a swipe at a given
        /// adapter position.
        /// </summary>
        public interface QuizListItemTouchHelperListener
        {
            void onSwipe(RecyclerView.ViewHolder aViewHolder, int aDirection, int aPosition);
        }
    }
}
