/*
 * Feeds a RecyclerView from the downloaded-activity list held by
 * ActivityDownloadedAssetListViewModel, creating one DownloadedActivityCell row per entry. Each
 * row has a background layer (delete icon and text) under a foreground layer (title and size).
 * Binding a row whose size is not yet known starts the view model's asynchronous size calculation.
 * removeItem deletes an entry from the list and from local storage, then tells the RecyclerView.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System.Threading.Tasks;

using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    public class DownloadedActivityAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Holds the row's views. The background/foreground split lets the swipe helper move only
        /// the foreground.
        /// </summary>
        public class DownloadedActivityHolder : RecyclerView.ViewHolder
        {
            public RelativeLayout backgroudView { get; private set; }
            public ImageView deleteIcon { get; private set; }
            public TextView deleteText { get; private set; }
            public LinearLayout foregroundView { get; private set; }
            public TextView titleActivity { get; private set; }
            public TextView sizeActivity { get; private set; }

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

        #region Private Variables
        private ActivityDownloadedAssetListViewModel m_viewModel;
        #endregion

        public DownloadedActivityAdapter(ActivityDownloadedAssetListViewModel aViewModel)
        {
            m_viewModel = aViewModel;
        }

        /// <summary>
        /// The count is read live from the view model list, so any change to that list must be
        /// followed by a matching Notify call.
        /// </summary>
        public override int ItemCount => m_viewModel.ActivityLocalAssetDetailList.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            DownloadedActivityHolder myHolder = holder as DownloadedActivityHolder;
            UpdateHolder(myHolder, m_viewModel.ActivityLocalAssetDetailList[position]);
        }

        /// <summary>
        /// The delete icon is tinted white with SrcIn. If the size has no value yet, an async
        /// calculation is started; the displayed size text is whatever the view model holds at bind
        /// time.
        /// </summary>
        public void UpdateHolder(DownloadedActivityHolder holder, ActivityDownloadedAssetListViewModel.ActivityLocalAssetDetail aCellData)
        {
            holder.deleteIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#FFFFFF"), PorterDuff.Mode.SrcIn);

            holder.titleActivity.Text = aCellData.ActivityName;
            holder.sizeActivity.Text = aCellData.ActivityDownloadedSizeText;
            if (!aCellData.ActivityDownloadedSize.HasValue)
            {
                this.m_viewModel.CalculateAssetSizeAsync(aCellData);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            DownloadedActivityHolder viewHolder = new DownloadedActivityHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.DownloadedActivityCell, parent, false));
            return viewHolder;
        }

        /// <summary>
        /// The entry is removed from the list before NotifyItemRemoved, so ItemCount already
        /// matches when the RecyclerView reacts. The entry is captured first so that
        /// DeleteLocalData still gets it after removal.
        /// </summary>
        public void removeItem(int position)
        {
            var deletedAssetInfo = m_viewModel.ActivityLocalAssetDetailList[position];
            m_viewModel.ActivityLocalAssetDetailList.RemoveAt(position);
            m_viewModel.DeleteLocalData(deletedAssetInfo);
            NotifyItemRemoved(position);
        }
    }
}
