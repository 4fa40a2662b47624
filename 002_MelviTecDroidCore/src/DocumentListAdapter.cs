/*
 * Feeds a ListView with one row per learning activity asset and picks one of two row layouts by
 * asset type ID. Rows of types 7 and 9 show the asset name and content; other rows show a cover
 * image, a title, a view status from the matching history entry, a duration when the asset has
 * one, and a video counter for type 3. The asset list is stored in the owning activity's
 * ViewModel, which also supplies the viewed label and the video counters. UpdateData and
 * UpdateViewHistoryData swap one list and make the ListView redraw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;

namespace MelviTec.DroidCore
{
    public class DocumentListAdapter : BaseAdapter
    {
        /// <summary>
        /// Owning activity; supplies the LayoutInflater for new rows and the ViewModel for labels
        /// and counters.
        /// </summary>
        private ActivityDocumentListView m_documentListActivity;
        /// <summary>
        /// History searched per row by asset id; an asset with no entry gets no view status.
        /// </summary>
        private List<LearningActivityAssetViewHistory> m_assetHistoryList;
        private UserLearningActivity m_userLearningActivity;
        private List<LearningActivityAsset> m_sourceData;

        /// <summary>
        /// Stores the asset list in the activity's ViewModel and then reads SourceData back, so the
        /// adapter renders the list the view model returns at that moment.
        /// </summary>
        public DocumentListAdapter(ActivityDocumentListView activity, List<LearningActivityAsset> aAssetData, List<LearningActivityAssetViewHistory> aAssetViewHistoryData, UserLearningActivity aUserLearningActivity)
        {
            m_documentListActivity = activity;
            m_documentListActivity.ViewModel.SourceData = aAssetData;
            m_sourceData = m_documentListActivity.ViewModel.SourceData;
            m_assetHistoryList = aAssetViewHistoryData;
            m_userLearningActivity = aUserLearningActivity;
        }

        public override int Count
        {
            get { return m_sourceData.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Must match the values 0 and 1 that GetItemViewType returns, so the ListView only hands
        /// back a convertView with the same layout.
        /// </summary>
        public override int ViewTypeCount
        {
            get { return 2; }
        }

        public override int GetItemViewType(int position)
        {
            var typeId = m_sourceData[position].LearningActivityAssetTypeID;
            // E.g. type 9 gives 0, the text layout, and type 3 gives 1, the non-text layout.
            return ((typeId == 7) || (typeId == 9)) ? 0 : 1;
        }

        /// <summary>
        /// Typed access to a row's asset, since GetItem below returns null.
        /// </summary>
        public LearningActivityAsset Item(int position)
        {
            return m_sourceData[position];
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            LearningActivityAsset _rowData = m_sourceData [position];
            // First history entry for this asset, or null if there is none; the whole list is
            // scanned on every call.
            LearningActivityAssetViewHistory _assetHistory = m_assetHistoryList.Where (x => x.LearningActivityAssetID == _rowData.LearningActivityAssetID).FirstOrDefault ();
            View view;

            // This test has to agree with GetItemViewType, because reusing convertView assumes the
            // recycled row already has this layout.
            if((_rowData.LearningActivityAssetTypeID == 7) || (_rowData.LearningActivityAssetTypeID == 9))
            {
                view = convertView ?? m_documentListActivity.LayoutInflater.Inflate(Resource.Layout.ActivityDocumentTextCell, parent, false);
                // The holder is built fresh on each call and not attached to the view, so the
                // child views are looked up every time.
                var holder = new DocumentTextListViewHolder();
                holder.documentTitleTV = view.FindViewById<TextView> (Resource.Id.document_title_tv);
                holder.documentContentTV = view.FindViewById<TextView> (Resource.Id.document_content_tv);

                holder.documentTitleTV.Text = _rowData.AssetName;
                holder.documentContentTV.Text = _rowData.AssetContent;

            }
            else
            {
                view = convertView ?? m_documentListActivity.LayoutInflater.Inflate(Resource.Layout.ActivityDocumentNonTextCell, parent, false);
                var holder = new DocumentNonTextListViewHolder();
                holder.documentCoverIV = view.FindViewById<ImageView> (Resource.Id.document_cover_iv);
                holder.documentPlayButtonVideoIV = view.FindViewById<ImageView> (Resource.Id.playicon_iv);
                holder.documentTitleTV = view.FindViewById<TextView> (Resource.Id.document_title_tv);
                holder.documentViewStatusTV = view.FindViewById<TextView> (Resource.Id.document_viewstatus_tv);
                holder.documentCountStatusTV = view.FindViewById<TextView> (Resource.Id.document_countstatus_tv);
                holder.documentDurationStatusTV = view.FindViewById<TextView> (Resource.Id.document_durationstatus_tv);
    
                // check if image file can be found in local device
                Bitmap iconImage = null;
                // A custom icon is used only when its path is set, the file exists and
                // BitmapFactory decodes it; a failed decode returns null and falls through to the
                // default icons.
                if (!string.IsNullOrEmpty (_rowData.IconImageFilePath)) 
                {
                    var iconFilePath = FileUtility.GetAbsoluteFilePath (_rowData.IconImageFilePath);
                    if (System.IO.File.Exists (iconFilePath)) 
                    {
                        iconImage = Android.Graphics.BitmapFactory.DecodeFile (iconFilePath);
                    }
                }
                if (iconImage != null) 
                {
                    holder.documentCoverIV.SetScaleType (ImageView.ScaleType.FitCenter);
                    holder.documentCoverIV.SetImageBitmap (iconImage);
                    // The play overlay shows only for type 3 rows with their own icon; rows with a
                    // default icon keep it hidden.
                    holder.documentPlayButtonVideoIV.Visibility = ViewStates.Invisible;
                    if (_rowData.LearningActivityAssetTypeID == 3) 
                    {
                        holder.documentPlayButtonVideoIV.Visibility = ViewStates.Visible;
                    }
                } 
                else // show default icon image
                {
                    holder.documentCoverIV.SetScaleType (ImageView.ScaleType.FitCenter);
                    holder.documentPlayButtonVideoIV.Visibility = ViewStates.Invisible;
                    switch (_rowData.LearningActivityAssetTypeID) {
                    case 3:
                        holder.documentCoverIV.SetImageResource (Resource.Drawable.icon_movie);
                        break;
                    case 4:
                        holder.documentCoverIV.SetImageResource (Resource.Drawable.icon_audio);
                        break;
                    case 5:
                        holder.documentCoverIV.SetImageResource (Resource.Drawable.icon_downloadablefile);
                        break;
                    case 1:
                        holder.documentCoverIV.SetImageResource (Resource.Drawable.icon_pdf);
                        break;
                    // use actual image when available
                    case 2:
                        // Type 2 tries the asset file itself as the cover and falls back to
                        // icon_learning, as the default case does.
                        Bitmap assetImage = null;
                        if (!string.IsNullOrEmpty (_rowData.AssetPath)) 
                        {
                            var assetFilePath = FileUtility.GetAbsoluteFilePath (_rowData.AssetPath);
                            if (System.IO.File.Exists (assetFilePath)) 
                            {
                                assetImage = Android.Graphics.BitmapFactory.DecodeFile (assetFilePath);
                            }
                        }
                        if (assetImage != null) 
                        {
                            holder.documentCoverIV.SetImageBitmap (assetImage);
                        }
                        else
                        {
                            holder.documentCoverIV.SetImageResource (Resource.Drawable.icon_learning);
                        }
                        break;
                    default:
                        holder.documentCoverIV.SetImageResource (Resource.Drawable.icon_learning);
                        break;
                    }
                }

                holder.documentTitleTV.Text = _rowData.AssetName;
                // Status shows only once a history entry has a last viewed time; otherwise it is
                // made Invisible, so it still takes up its space.
                if ((_assetHistory != null) && (_assetHistory.LastViewedTime.HasValue)) 
                {
                    if (_rowData.LearningActivityAssetTypeID == 3) 
                    {
                        // Video progress needs both elapsed seconds and a duration; if either is
                        // missing, the generic viewed text is shown.
                        if ((_assetHistory.ElapsedTimeInSeconds.HasValue) && (_rowData.Duration.HasValue)) 
                        {
                            var duration = 0d;
                            if (_assetHistory.ElapsedTimeInSeconds.HasValue) 
                            {
                                duration = (double)_assetHistory.ElapsedTimeInSeconds;
                            }
                            // Comparing against the floored duration means that with a duration of
                            // 120.6, 120 elapsed seconds already counts as complete.
                            if (duration >= Math.Floor ((double)_rowData.Duration)) 
                            {
                                holder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.WatchedComplete;
                            }
                            else 
                            {
                                // The ratio is shown as a whole percentage; e.g. 45 of 120 seconds
                                // is 0.375, shown as 38 percent in the current culture's format.
                                holder.documentViewStatusTV.Text = LanguageManager.LocalizedWord
                                    .WatchedProgress (string.Format ("{0:p0}", (double)(_assetHistory.ElapsedTimeInSeconds.Value / (double)_rowData.Duration.Value)));
                            }
                        } 
                        else 
                        {
                            holder.documentViewStatusTV.Text = m_documentListActivity.ViewModel.ViewedText;
                        }
                    } 
                    else if ((_rowData.LearningActivityAssetTypeID == 10) || (_rowData.LearningActivityAssetTypeID == 12)
                        || (_rowData.LearningActivityAssetTypeID == 6)) 
                    {
                        // Types 10, 12 and 6 show Completed or Started from HasFinished instead of
                        // the viewed label.
                        holder.documentViewStatusTV.Text = _assetHistory.HasFinished ? LanguageManager.LocalizedWord.Completed : LanguageManager.LocalizedWord.Started;
                    }
                    else
                    {
                        holder.documentViewStatusTV.Text = m_documentListActivity.ViewModel.ViewedText;                        
                    }
                    holder.documentViewStatusTV.Visibility = ViewStates.Visible;
                } 
                else 
                {
                    holder.documentViewStatusTV.Visibility = ViewStates.Invisible;
                }
                if (_rowData.Duration.HasValue) 
                {
                    // Only the minutes and seconds parts are shown, so hours drop out; e.g. 65
                    // seconds shows as 1:05, and 3725 seconds (1 h 2 min 5 s) shows as 2:05.
                    var ts = TimeSpan.FromSeconds((double)_rowData.Duration);
                    holder.documentDurationStatusTV.Visibility = ViewStates.Visible;
                    holder.documentDurationStatusTV.Text = String.Format ("{0}:{1:00}", ts.Minutes, ts.Seconds);
                } 
                else 
                {
                    holder.documentDurationStatusTV.Visibility = ViewStates.Invisible;
                }
                if (_rowData.LearningActivityAssetTypeID == 3) 
                {
                    holder.documentCountStatusTV.Visibility = ViewStates.Visible;
                    // Shows this video's place among all video assets, e.g. 2/5;
                    // IDAssetVideoToCountMap is expected to hold every type 3 asset id.
                    holder.documentCountStatusTV.Text = m_documentListActivity.ViewModel.IDAssetVideoToCountMap [_rowData.LearningActivityAssetID].ToString() + "/" +
                        m_documentListActivity.ViewModel.CountVideoAsset.ToString();
                } 
                else 
                {
                    holder.documentCountStatusTV.Visibility = ViewStates.Invisible;
                }
            }
          return view;
        }

        /// <summary>
        /// NotifyDataSetChanged makes the ListView call GetView again for the visible rows, which
        /// then read their status from the new list.
        /// </summary>
        public void UpdateViewHistoryData(List<LearningActivityAssetViewHistory> aAssetViewHistoryData)
        {
            m_assetHistoryList = aAssetViewHistoryData;
            this.NotifyDataSetChanged ();
        }

        /// <summary>
        /// Only the adapter's reference changes; ViewModel.SourceData is not reassigned here.
        /// </summary>
        public void UpdateData(List<LearningActivityAsset> aUpdatedSourceData)
        {
            m_sourceData = aUpdatedSourceData;
            this.NotifyDataSetChanged ();
        }

        /// <summary>
        /// Holds the title and content views of a text row.
        /// </summary>
        public class DocumentTextListViewHolder : Java.Lang.Object
        {
            public TextView documentTitleTV{ get; set;}
            public TextView documentContentTV{ get; set;}
        }

        /// <summary>
        /// Holds the cover, play overlay, title, status, counter and duration views of a non-text
        /// row.
        /// </summary>
        public class DocumentNonTextListViewHolder : Java.Lang.Object
        {
            public ImageView documentCoverIV { get; set; }
            public ImageView documentPlayButtonVideoIV { get; set; }
            public TextView documentTitleTV { get; set; }
            public TextView documentViewStatusTV { get; set; }
            public TextView documentCountStatusTV { get; set; }
            public TextView documentDurationStatusTV { get; set; }
        }
    }
}
