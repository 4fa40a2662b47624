/*
 * RecyclerView adapter for asset search results, where each row shows the asset name, caption, a
 * shortened trail of activity titles, and a cover image or type icon. It reads from a list
 * reference that UpdateData replaces before redrawing every row. Row clicks raise ItemClicked
 * carrying the clicked row's root view rather than a position. The nested holder looks up a row's
 * views once at creation and reuses them each time the row is bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    public class SearchAssetListRVAdapter : RecyclerView.Adapter
    {      
        private ActivityDetailView m_parentActivityActivityDetailView;

        List<ActivityDetailViewModel.LearningActivityAssetWithActivityHierarchy> m_assetResultList;
        public SearchAssetListRVAdapter(ActivityDetailView activity, List<ActivityDetailViewModel.LearningActivityAssetWithActivityHierarchy> AssetResultList)
        {
            this.m_parentActivityActivityDetailView = activity;

            m_assetResultList = AssetResultList;
        }

        /// <summary>
        /// Counts the current list directly, so a null list throws here.
        /// </summary>
        public override int ItemCount => m_assetResultList.Count;

        public ActivityDetailViewModel.LearningActivityAssetWithActivityHierarchy Item(int position)
        {
            return m_assetResultList[position];
        }

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.SearchAssetCell, parent, false);
            AssetViewHolderRV viewHolder = new AssetViewHolderRV(itemView);

            // The handler is attached once per created holder and stays with the view as
            // RecyclerView reuses it for other positions.
            itemView.Click += (sender, e) =>
            {
                // With no subscribers the click is simply ignored.
                if(ItemClicked != null)
                {
                    ItemClickedEventArgs itemClickedEventArgs = new ItemClickedEventArgs(itemView);
                    ItemClicked(this, itemClickedEventArgs);
                }
            };

            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            AssetViewHolderRV holderRV = holder as AssetViewHolderRV;

            var dataItem = m_assetResultList[position];

            // Cover images are bounded to 90dp by 90dp, converted to pixels, before decoding.
            int coverImageMaxHeight = AndroidUtility.ConvertDpToPixels(Android.App.Application.Context, 90);
            int coverImageMaxWidth = AndroidUtility.ConvertDpToPixels(Android.App.Application.Context, 90);

            // setup data
            holderRV.assetTitleTV.Text = dataItem.CurrentAsset.AssetName;
            holderRV.assetCaptionTV.Text = dataItem.CurrentAsset.Caption;

            // make activity hierarchy string
            string titleString = "";
            // Each title is prepended, and the third one turns into "... > " and stops: for
            // hierarchy A, B, C, D the text goes "A", then "B > A", then "... > B > A".
            int counter = 0;
            foreach (LearningActivity hierarchyActivity in dataItem.ActivityHierarchy)
            {
                if (counter < 2)
                {
                    // A whitespace-only result counts as empty, so a blank first title is replaced
                    // by the next title instead of being prefixed with it.
                    if (!string.IsNullOrEmpty(titleString) && !string.IsNullOrWhiteSpace(titleString))
                    {
                        titleString = hierarchyActivity.Title + " > " + titleString;
                    }
                    else
                    {
                        titleString = hierarchyActivity.Title;
                    }
                }
                else
                {
                    titleString = "... > " + titleString;
                    break;
                }
                counter++;
            }
            holderRV.assetActivityTitleTV.Text = titleString;

            // set icon image for this asset
            if(holderRV.assetCoverIV.Drawable != null)
            {
                //remove current image
                holderRV.assetCoverIV.Drawable.Dispose();
                holderRV.assetCoverIV.SetImageDrawable(null); 
            }

            Bitmap coverImage = null;
            if (!string.IsNullOrEmpty(dataItem.CurrentAsset.IconImageFilePath))
            {
                string coverImageAbsolutePath = FileUtility.GetAbsoluteFilePath(dataItem.CurrentAsset.IconImageFilePath);
                if (File.Exists(coverImageAbsolutePath))
                {
                    // The icon file is decoded already resized to the 90dp bounds, not at full
                    // size.
                    coverImage = AndroidUtility.GenerateResizedImage(coverImageAbsolutePath, coverImageMaxWidth, coverImageMaxHeight);
                    holderRV.assetCoverIV.SetImageBitmap(coverImage);
                }
            }

            // Reached when the path is empty, the file is missing, or no bitmap was produced, so
            // every row still shows an icon.
            if (holderRV.assetCoverIV.Drawable == null)
            {
                // no image icon for this asset
                // set default icon
                switch (dataItem.CurrentAsset.LearningActivityAssetTypeID)
                {
                    case Constant.LearningActivityAssetType.Video: holderRV.assetCoverIV.SetImageResource(Resource.Drawable.icon_movie);
                        break;

                    case Constant.LearningActivityAssetType.Audio: holderRV.assetCoverIV.SetImageResource(Resource.Drawable.icon_audio);
                        break;

                    case Constant.LearningActivityAssetType.DownloadableFile: holderRV.assetCoverIV.SetImageResource(Resource.Drawable.icon_downloadablefile);
                        break;

                    case Constant.LearningActivityAssetType.PDF: holderRV.assetCoverIV.SetImageResource(Resource.Drawable.icon_pdf);
                        break;

                    case Constant.LearningActivityAssetType.Image: holderRV.assetCoverIV.SetImageResource(Resource.Drawable.icon_image);
                        break;

                    // Asset types not listed above fall back to the generic learning icon.
                    default:
                        holderRV.assetCoverIV.SetImageResource(Resource.Drawable.icon_learning);
                        break;
                }

            }
        }

        /// <summary>
        /// Swaps in the new list reference and redraws every row; the adapter holds no copy, so
        /// later changes to that list show on the next bind.
        /// </summary>
        public void UpdateData(List<ActivityDetailViewModel.LearningActivityAssetWithActivityHierarchy> aCatalogDataSource)
        {
            m_assetResultList = aCatalogDataSource;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Despite its name, Holder is the clicked row's root view, not the RecyclerView view
        /// holder.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public View Holder { get; set; }
            public ItemClickedEventArgs(View aHolder)
            {
                this.Holder = aHolder;
            }
        }

        /// <summary>
        /// Caches the row's four views once when the holder is created, so binding does not repeat
        /// FindViewById.
        /// </summary>
        public class AssetViewHolderRV : RecyclerView.ViewHolder
        {
            public ImageView assetCoverIV { get; set; }

            public TextView assetTitleTV { get; set; }
            public TextView assetCaptionTV{ get; set; }

            public TextView assetActivityTitleTV { get; set; }

            public AssetViewHolderRV(View itemView) : base(itemView)
            {
                assetCoverIV = itemView.FindViewById<ImageView>(Resource.Id.asset_cover_iv);
                assetTitleTV = itemView.FindViewById<TextView>(Resource.Id.asset_title_tv);
                assetCaptionTV = itemView.FindViewById<TextView>(Resource.Id.asset_caption_tv);
                assetActivityTitleTV = itemView.FindViewById<TextView>(Resource.Id.activity_title_tv);
            }
        }
    }
}
