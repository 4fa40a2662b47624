/*
 * Binds a list of learning-activity asset search results to a RecyclerView, one cell per item,
 * showing the title, caption, a shortened path of parent activities and a thumbnail.
 * OnCreateViewHolder inflates each cell once and attaches a click handler that raises ItemClicked
 * with the cell's view. OnBindViewHolder refills that holder from the item at the given position
 * each time the cell is reused. UpdateData swaps the whole list reference and asks the view for a
 * full rebind. The adapter keeps the caller's list by reference, so changes to that list show up
 * only after a notify call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Net;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Provider;
using Android.Locations;
using Android.Graphics.Drawables;
using MelviTec.ViewModel;
using BM = MelviTec.BusinessModel;

namespace MelviTec.DroidCore
{
    public class SearchAssetListRVAdapter : RecyclerView.Adapter
    {
        private ActivityDetailView m_parentActivityActivityDetailView;
        private List<ActivityDetailViewModel.LearningActivityAssetWithActivityHierarchy> m_assetResultList;

        public SearchAssetListRVAdapter(ActivityDetailView activity, List<ActivityDetailViewModel.LearningActivityAssetWithActivityHierarchy> AssetResultList)
        {
            m_parentActivityActivityDetailView = activity;
            m_assetResultList = AssetResultList;
        }

        public override int ItemCount
        {
            get
            {
                return m_assetResultList.Count;
            }
        }

        public ActivityDetailViewModel.LearningActivityAssetWithActivityHierarchy Item(int position)
        {
            return m_assetResultList[position];
        }

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        /// <summary>
        /// The click handler is attached when the cell is created, not when it is bound, so a
        /// recycled cell never gains extra handlers. The event args carry only the item view and no
        /// position, so subscribers must work out which item was clicked themselves.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.SearchAssetCell, parent, false);
            AssetViewHolderRV viewHolder = new AssetViewHolderRV(itemView);

            itemView.Click += (sender, e) =>
            {
                if (this.ItemClicked != null)
                {
                    ItemClickedEventArgs args = new ItemClickedEventArgs(itemView);
                    ItemClicked(this, args);
                }
            };

            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            AssetViewHolderRV viewHolder = holder as AssetViewHolderRV;
            var activityHierarchyItem = m_assetResultList[position];
            // The thumbnail is decoded to a 90 by 90 dp target converted to pixels for the current
            // screen density.
            int height = AndroidUtility.ConvertDpToPixels(global::Android.App.Application.Context, 90.0f);
            int width = AndroidUtility.ConvertDpToPixels(global::Android.App.Application.Context, 90.0f);

            viewHolder.assetTitleTV.Text = activityHierarchyItem.CurrentAsset.AssetName;
            viewHolder.assetCaptionTV.Text = activityHierarchyItem.CurrentAsset.Caption;

            // Each title is put in front of the text built so far, so the last activity enumerated
            // ends up leftmost. Two titles are kept, and a third causes a "... > " prefix and a
            // stop. For example A, B, C, D gives "A", then "B > A", then "... > B > A". An empty
            // hierarchy leaves the text empty. A blank result so far is replaced rather than
            // joined.
            String activityHierarchy = "";
            int hierarchyCount = 0;
            foreach (BM.LearningActivity LA in activityHierarchyItem.ActivityHierarchy)
            {
                if (hierarchyCount < 2)
                {
                    if (!String.IsNullOrEmpty(activityHierarchy) && !String.IsNullOrWhiteSpace(activityHierarchy))
                    {
                        activityHierarchy = LA.Title + " > " + activityHierarchy;
                    }
                    else
                    {
                        activityHierarchy = LA.Title;
                    }
                }
                else
                {
                    activityHierarchy = "... > " + activityHierarchy;
                    break;
                }
                hierarchyCount++;
            }
            viewHolder.assetActivityTitleTV.Text = activityHierarchy;

            // A recycled holder still shows the previous item's image. Disposing and clearing it
            // here also means the null check below reflects only this item's bitmap.
            if (viewHolder.assetCoverIV.Drawable != null)
            {
				viewHolder.assetCoverIV.Drawable.Dispose();
                viewHolder.assetCoverIV.SetImageDrawable(null);
            }
            Bitmap myBitmap = null;
            // A bitmap is loaded only when the asset has an icon path and the resolved absolute
            // file exists on disk.
            if (!String.IsNullOrEmpty(activityHierarchyItem.CurrentAsset.IconImageFilePath))
            {
                String iconAbsoluteFilePath = FileUtility.GetAbsoluteFilePath(activityHierarchyItem.CurrentAsset.IconImageFilePath);
                if (File.Exists(iconAbsoluteFilePath))
                {
                    myBitmap = AndroidUtility.GenerateResizedImage(iconAbsoluteFilePath, width, height);
                    viewHolder.assetCoverIV.SetImageBitmap(myBitmap);
                }
            }

            // A type-specific built-in icon is used whenever no bitmap was set. Asset types
            // without a case fall back to the generic learning icon.
            if (viewHolder.assetCoverIV.Drawable == null)
            {
                switch (activityHierarchyItem.CurrentAsset.LearningActivityAssetTypeID)
                {
                    case MelviTec.BusinessModel.LearningActivityAssetType.VideoFile:
                        viewHolder.assetCoverIV.SetImageResource(Resource.Drawable.icon_movie);
                        break;
                    case MelviTec.BusinessModel.LearningActivityAssetType.AudioFile:
                        viewHolder.assetCoverIV.SetImageResource(Resource.Drawable.icon_audio);
                        break;
                    case MelviTec.BusinessModel.LearningActivityAssetType.DownloadableFile:
                        viewHolder.assetCoverIV.SetImageResource(Resource.Drawable.icon_downloadablefile);
                        break;
                    case MelviTec.BusinessModel.LearningActivityAssetType.PDFFile:
                        viewHolder.assetCoverIV.SetImageResource(Resource.Drawable.icon_pdf);
                        break;
                    case MelviTec.BusinessModel.LearningActivityAssetType.DailyOrHomeworkImage:
						viewHolder.assetCoverIV.SetImageResource(Resource.Drawable.icon_image);
                        break;
                    default:
                        viewHolder.assetCoverIV.SetImageResource(Resource.Drawable.icon_learning);
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the list reference and rebinds every visible cell. ItemCount then reports the
        /// new list's size.
        /// </summary>
        public void UpdateData(List<ActivityDetailViewModel.LearningActivityAssetWithActivityHierarchy> aCatalogDataSource)
        {
            this.m_assetResultList = aCatalogDataSource;
            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// Despite its name, Holder holds the clicked cell's root View, not the
        /// RecyclerView.ViewHolder.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public View Holder { get; set; }

            public ItemClickedEventArgs(View aHolder)
            {
                Holder = aHolder;
            }
        }

        /// <summary>
        /// Looks up the four child views once per inflated cell, using the ids from the
        /// SearchAssetCell layout, so binding does not repeat FindViewById.
        /// </summary>
        public class AssetViewHolderRV : RecyclerView.ViewHolder
        {
            public ImageView assetCoverIV { get; set; }
            public TextView assetTitleTV { get; set; }
            public TextView assetCaptionTV { get; set; }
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
