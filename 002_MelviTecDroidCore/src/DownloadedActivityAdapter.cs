/*
 * Binds a view model's list of downloaded activity assets to RecyclerView rows and supports
 * swipe-to-delete. The adapter reads its count and row data directly from
 * ActivityLocalAssetDetailList, so that list is the single source of truth. removeItem deletes
 * from the list, asks the view model to delete the local data, then notifies the RecyclerView. The
 * touch-helper callback moves only each row's foreground layer while it is swiped, exposing the
 * background layer with the delete icon and text. When a swipe completes, the callback reports the
 * row's adapter position to a listener.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using MelviTec.ViewModel;
using Android.Util;
using Android.Content;

namespace MelviTec.DroidCore
{
	public class DownloadedActivityAdapter : RecyclerView.Adapter
	{
		public DownloadedActivityAdapter(ActivityDownloadedAssetListViewModel aViewModel)
		{
			m_viewModel = aViewModel;
		}
		private ActivityDownloadedAssetListViewModel m_viewModel;
		/// <summary>
		/// The count is read live from the view model list, so any other code that changes this
		/// list must also call a matching Notify method, or the RecyclerView's cached layout will
		/// disagree with it.
		/// </summary>
		public override int ItemCount { get { return m_viewModel.ActivityLocalAssetDetailList.Count; } }
		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// Holders come from OnCreateViewHolder below, so this cast yields a
			// DownloadedActivityHolder rather than null.
			var lHolder = holder as DownloadedActivityHolder;
			UpdateHolder(lHolder, m_viewModel.ActivityLocalAssetDetailList[position]);
		}

		public void UpdateHolder(DownloadedActivityHolder holder, ActivityDownloadedAssetListViewModel.ActivityLocalAssetDetail aCellData)
		{
			// SrcIn keeps the icon's alpha shape and replaces its colour, so the icon draws solid
			// white.
			holder.deleteIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#FFFFFF"), PorterDuff.Mode.SrcIn);
			holder.titleActivity.Text = aCellData.ActivityName;
			holder.sizeActivity.Text = aCellData.ActivityDownloadedSizeText;
			// The size is computed lazily: a null size starts an asynchronous calculation, and the
			// row shows the current size text in the meantime.
			if (aCellData.ActivityDownloadedSize == null) { m_viewModel.CalculateAssetSizeAsync(aCellData); }

		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// attachToRoot is false because the RecyclerView attaches row views itself.
			View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.DownloadedActivityCell, parent, false);
			var lHolder = new DownloadedActivityHolder(view);
			return lHolder;
		}

		public void removeItem(int position)
		{
			// The detail is read before RemoveAt, so DeleteLocalData receives the row that was
			// actually removed.
			var lAssetDetail = m_viewModel.ActivityLocalAssetDetailList[position];
			m_viewModel.ActivityLocalAssetDetailList.RemoveAt(position);
			m_viewModel.DeleteLocalData(lAssetDetail);
			// Notifying after the list change keeps ItemCount consistent with the removal
			// animation.
			NotifyItemRemoved(position);
		}

		public class DownloadedActivityHolder : RecyclerView.ViewHolder
		{
			public RelativeLayout backgroudView { get; private set; }
			public ImageView deleteIcon { get; }
			public TextView deleteText { get; }
			public LinearLayout foregroundView { get; }
			public TextView titleActivity { get; }
			public TextView sizeActivity { get; }


			public DownloadedActivityHolder(View itemView) : base(itemView)
			{
				backgroudView = itemView.FindViewById<RelativeLayout>(Resource.Id.background_view);
				deleteIcon = itemView.FindViewById<ImageView>(Resource.Id.delete_icon);
				deleteText = itemView.FindViewById<TextView>(Resource.Id.delete_text);
				foregroundView = itemView.FindViewById<LinearLayout>(Resource.Id.foreground_view);
				titleActivity = itemView.FindViewById<TextView>(Resource.Id.course_title_tv);
				sizeActivity = itemView.FindViewById<TextView>(Resource.Id.course_size_tv);
			}
		}
	}

	public class DownloadedActivityItemTouchHelper : ItemTouchHelper.SimpleCallback
	{
		public DownloadedActivityItemTouchHelper(int dragDirs, int swipeDirs, DownloadedActivityItemTouchHelperListener aListener) : base(dragDirs, swipeDirs)
		{
			m_listener = aListener;
		}

		DownloadedActivityItemTouchHelperListener m_listener;

		/// <summary>
		/// Returns true without touching the list; whether dragging can happen at all depends on
		/// the dragDirs passed to the constructor.
		/// </summary>
		public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
		{
			return true;
		}
		public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
		{
			// ItemTouchHelper passes a null holder when the selection is cleared.
			if (viewHolder != null)
			{
				var viewForeground = (viewHolder as DownloadedActivityAdapter.DownloadedActivityHolder);
				ItemTouchHelper.Callback.DefaultUIUtil.OnSelected(viewForeground.foregroundView);
			}

		}

		public override void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
		{
			var viewForeground = (viewHolder as DownloadedActivityAdapter.DownloadedActivityHolder);
			// Only foregroundView is translated by dX and dY, so the background row stays in place
			// and shows underneath.
			ItemTouchHelper.Callback.DefaultUIUtil.OnDrawOver(c, recyclerView, viewForeground.foregroundView, dX, dY, actionState, isCurrentlyActive);
		}

		public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
		{
			var viewForeground = (viewHolder as DownloadedActivityAdapter.DownloadedActivityHolder);
			// Resets the foreground translation once the swipe ends or is cancelled.
			ItemTouchHelper.Callback.DefaultUIUtil.ClearView(viewForeground.foregroundView);
		}
		public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
		{
			var viewForeground = (viewHolder as DownloadedActivityAdapter.DownloadedActivityHolder);
			ItemTouchHelper.Callback.DefaultUIUtil.OnDraw(c, recyclerView, viewForeground.foregroundView, dX, dY, actionState, isCurrentlyActive);

		}

		public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
		{
			// AdapterPosition can be -1 (NO_POSITION) if the adapter changed and layout has not
			// run yet.
			m_listener.onSwipe(viewHolder, direction, viewHolder.AdapterPosition);
		}
		public override int ConvertToAbsoluteDirection(int flags, int layoutDirection)
		{
			return base.ConvertToAbsoluteDirection(flags, layoutDirection);
		}

		public interface DownloadedActivityItemTouchHelperListener
		{
			void onSwipe(RecyclerView.ViewHolder aViewHolder, int aDirection, int aPosition);
		}
	}
}
