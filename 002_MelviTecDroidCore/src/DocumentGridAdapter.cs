/*
 * Supplies the cells of a grid of learning assets and picks one of three cell kinds for each
 * asset. Asset types 7 and 9 become text cells. If the view model's ActivitySupportingAssetList
 * has any asset whose parent is this one, the text cell also lists those supporting documents.
 * Every other type becomes a cover cell with an image or type icon, a title, a duration, a view
 * status taken from the matching view-history entry, and counters from the view model's count
 * maps. GetView reads sizes and lists from fields that the Update methods replace.
 * UpdateViewHistoryData and UpdateData call NotifyDataSetChanged so the grid rebinds;
 * UpdateCellSize only affects cells bound afterwards. Clicks on supporting documents are passed on
 * to the view model.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelviTec.DroidCore
{
    public class DocumentGridAdapter : BaseAdapter
    {
        // Data Structure
        private ActivityDocumentListView m_documentListActivity;
        /// <summary>
        /// View-history entries that GetView searches by asset id; entries for assets not in the
        /// grid are never matched.
        /// </summary>
        private List<LearningActivityAssetViewHistory> m_assetHistoryList;
        private UserLearningActivity m_userLearningActivity;
        /// <summary>
        /// The list the cells are built from; Count and every position index into it.
        /// </summary>
        private List<LearningActivityAsset> m_sourceData;

        // Cell size
        private int m_coverHeight;
        private int m_coverWidth;
        /// <summary>
        /// The play icon is a quarter of the cover in each direction; for example, a 400 by 300
        /// cover gives a 100 by 75 icon.
        /// </summary>
        private int m_playButtonHeight { get { return m_coverHeight / 4; } }
        private int m_playButtonWidth { get { return m_coverWidth / 4; } }

        /// <summary>
        /// Values run from 0 to 2 because Android uses GetItemViewType results as indexes below
        /// ViewTypeCount.
        /// </summary>
        private enum CellType { TextCell = 0, TextWithSupportDocumentCell, NonTextCell }

        public DocumentGridAdapter(
            ActivityDocumentListView activity,
            List<LearningActivityAsset> aAssetData,
            List<LearningActivityAssetViewHistory> aAssetViewHistoryData,
            UserLearningActivity aUserLearningActivity,
            int aCoverHeight,
            int aCoverWidth)
        {
            m_documentListActivity = activity;
            // The asset list is stored in the view model first and then read back, so the adapter
            // uses whatever list the SourceData property keeps.
            m_documentListActivity.ViewModel.SourceData = aAssetData;
            m_sourceData = m_documentListActivity.ViewModel.SourceData;
            m_assetHistoryList = aAssetViewHistoryData;
            m_userLearningActivity = aUserLearningActivity;
            m_coverHeight = aCoverHeight;
            m_coverWidth = aCoverWidth;
        }

        public override int Count
        {
            get { return m_sourceData.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// The position itself serves as the id, so an id follows its asset only while the list
        /// order stays the same.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Typed access by position; a position outside 0 to Count-1 makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public LearningActivityAsset Item(int position)
        {
            return m_sourceData[position];
        }


        /// <summary>
        /// Must classify rows exactly as GetView does, because the grid hands GetView only recycled
        /// views of the type returned here, and GetView casts them on that basis.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var _rowData = m_sourceData[position];

            // Types 7 and 9 take a text cell; which of the two depends on whether any supporting
            // asset names this asset as its parent.
            if (_rowData.LearningActivityAssetTypeID == 7 || _rowData.LearningActivityAssetTypeID == 9)
            {
                var assetsChildren = m_documentListActivity.ViewModel.ActivitySupportingAssetList.Where(x => x.ParentLearningActivityAssetID == _rowData.LearningActivityAssetID)
                                                                                                 .ToList();
                if (assetsChildren.Count() > 0)
                {
                    return (int)CellType.TextWithSupportDocumentCell;
                }
                return (int)CellType.TextCell;
            }
            return (int)CellType.NonTextCell;
        }


        public override int ViewTypeCount
        {
            get
            {
                // Counts the CellType members, which gives 3, so adding a member raises the count
                // to match.
                return Enum.GetValues(typeof(CellType)).Length;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {


            var _rowData = m_sourceData[position];

            // FirstOrDefault gives null when no history entry matches, which leaves the view
            // status hidden further down.
            LearningActivityAssetViewHistory assetHistory = m_assetHistoryList.Where(x => x.LearningActivityAssetID == _rowData.LearningActivityAssetID).FirstOrDefault();

            View resultView = null;

            if (_rowData.LearningActivityAssetTypeID == 7 || _rowData.LearningActivityAssetTypeID == 9)
            {
                var assetsChildren = m_documentListActivity.ViewModel.ActivitySupportingAssetList.Where(x => x.ParentLearningActivityAssetID == _rowData.LearningActivityAssetID)
                                                                                              .ToList();
                // Same test as GetItemViewType, so this branch only ever receives recycled cells
                // of this kind.
                if (assetsChildren.Count() > 0)
                {
                    CustomTextAssetWithSupportingDocument cellView;
                    // not available cell then create
                    if (convertView == null)
                    {
                        cellView = new CustomTextAssetWithSupportingDocument(m_documentListActivity);
                        // Cell width is half the cover width, and height is 80 percent of that
                        // width; for example, a cover width of 300 gives a 150 by 120 cell.
                        cellView.CellWidth = m_coverWidth / 2;
                        cellView.CellHeight = (int)(m_coverWidth / 2 * 0.8);
                        Console.WriteLine("Set CellWidth:" + cellView.CellWidth + " - CellHeight:" + cellView.CellHeight);
                    }
                    // available but need to update
                    else
                    {
                        // The as cast relies on GetItemViewType having routed only cells of this
                        // kind to this view type.
                        cellView = convertView as CustomTextAssetWithSupportingDocument;

                        Console.WriteLine("Current CellWidth:" + cellView.CellWidth + " - CellHeight:" + cellView.CellHeight);
                        // Only the width is compared, because the height is derived from it, so a
                        // matching width means both values are current.
                        if (cellView.CellWidth != m_coverWidth / 2)
                        {
                            cellView.CellWidth = m_coverWidth / 2;
                            cellView.CellHeight = (int)(m_coverWidth / 2 * 0.8);
                            Console.WriteLine("Update CellWidth:" + cellView.CellWidth + " - CellHeight:" + cellView.CellHeight);
                        }
                        else
                        {
                            Console.WriteLine("NOT Update CellWidth & CellHeight");
                        }
                    }
                    // Removing the handler before adding it keeps one subscription per recycled
                    // cell, so a click reaches the view model once.
                    cellView.SupportingAssetClicked -= SupportingAssetClicked;
                    cellView.SupportingAssetClicked += SupportingAssetClicked;

                    // The supporting assets are reassigned on every call because a recycled cell
                    // may still show another asset's list.
                    cellView.SupportingAssetList = assetsChildren;
                    //this assset should specified which is main
                    cellView.MainAssetTitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetName, global::Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    cellView.MainAssetContentTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetContent, global::Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);

                    return cellView;

                }
                else
                {
                    // A recycled text cell is reused; otherwise one is inflated without attaching
                    // it, since the grid attaches returned views itself.
                    resultView = convertView ?? m_documentListActivity.LayoutInflater.Inflate(
                    Resource.Layout.ActivityDocumentTextCell, parent, false);

                    // The holder here is only a local grouping: it is filled by FindViewById on
                    // every call and is not stored on the view.
                    DocumentTextListViewHolder holder = new DocumentTextListViewHolder();

                    // get views
                    holder.documentTitleTV = resultView.FindViewById<TextView>(Resource.Id.document_title_tv);
                    holder.documentContentTV = resultView.FindViewById<TextView>(Resource.Id.document_content_tv);

                    // update data
                    holder.documentTitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetName, global::Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    holder.documentContentTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetContent, global::Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);

                }
            }
            else
            {
                resultView = convertView ?? m_documentListActivity.LayoutInflater.Inflate(
                Resource.Layout.ActivityDocumentNonTextCell, parent, false);

                DocumentNonTextListViewHolder holder = new DocumentNonTextListViewHolder();

                // get views
                holder.documentCoverIV = resultView.FindViewById<ImageView>(Resource.Id.document_cover_iv);
                holder.documentPlayButtonVideoIV = resultView.FindViewById<ImageView>(Resource.Id.playicon_iv);
                holder.documentTitleTV = resultView.FindViewById<TextView>(Resource.Id.document_title_tv);
                holder.documentViewStatusTV = resultView.FindViewById<TextView>(Resource.Id.document_viewstatus_tv);
                holder.documentCountStatusTV = resultView.FindViewById<TextView>(Resource.Id.document_countstatus_tv);
                holder.documentDurationStatusTV = resultView.FindViewById<TextView>(Resource.Id.document_durationstatus_tv);

                // The cover and play icon are sized on every bind, so sizes changed by
                // UpdateViewHistoryData or UpdateCellSize also reach recycled cells.
                var coverParams = new RelativeLayout.LayoutParams(m_coverWidth, m_coverHeight);
                coverParams.AddRule(LayoutRules.CenterInParent);
                holder.documentCoverIV.LayoutParameters = coverParams;

                var playButtonParams = new RelativeLayout.LayoutParams(m_playButtonWidth, m_playButtonHeight);
                playButtonParams.AddRule(LayoutRules.CenterInParent);
                holder.documentPlayButtonVideoIV.LayoutParameters = playButtonParams;

                // update data
                if (holder.documentCoverIV.Drawable != null)
                {
                    holder.documentCoverIV.Drawable.Dispose();
                    holder.documentCoverIV.SetImageDrawable(null);
                }

                // A custom icon file is used when its path is set and the file exists on disk;
                // otherwise a fallback icon is chosen by asset type.
                if (!(string.IsNullOrEmpty(_rowData.IconImageFilePath)) && File.Exists(FileUtility.GetAbsoluteFilePath(_rowData.IconImageFilePath)))
                {
                    {
                        holder.documentCoverIV.SetScaleType(ImageView.ScaleType.FitCenter);

                        if (holder.documentCoverIV.Drawable != null)
                        {
                            holder.documentCoverIV.Drawable.Dispose();
                        }
                        // The icon file is decoded resized to the cover size before it is shown.
                        holder.documentCoverIV.SetImageBitmap(AndroidUtility.GenerateResizedImage(FileUtility.GetAbsoluteFilePath(_rowData.IconImageFilePath), m_coverWidth, m_coverHeight));
                    }

                    // The play icon is hidden first and shown only for type 3, since a recycled
                    // cell may still have it visible.
                    holder.documentPlayButtonVideoIV.Visibility = ViewStates.Invisible;
                    if (_rowData.LearningActivityAssetTypeID == 3)
                    {
                        holder.documentPlayButtonVideoIV.Visibility = ViewStates.Visible;
                    }

                }
                else
                {
                    holder.documentCoverIV.SetScaleType(ImageView.ScaleType.FitCenter);
                    holder.documentPlayButtonVideoIV.Visibility = ViewStates.Invisible;
                    // Fallback icons by type. Type 2 first tries to show the asset file itself as
                    // the image and uses icon_image only when that file is missing. Types not
                    // listed get icon_learning.
                    switch (_rowData.LearningActivityAssetTypeID)
                    {
                        case 3:
                            holder.documentCoverIV.SetImageResource(Resource.Drawable.icon_movie);
                            break;
                        case 4:
                            holder.documentCoverIV.SetImageResource(Resource.Drawable.icon_audio);
                            break;
                        case 5:
                            holder.documentCoverIV.SetImageResource(Resource.Drawable.icon_downloadablefile);
                            break;
                        case 1:
                            holder.documentCoverIV.SetImageResource(Resource.Drawable.icon_pdf);
                            break;
                        case 2:
                            if (!(string.IsNullOrEmpty(_rowData.AssetPath)) && File.Exists(FileUtility.GetAbsoluteFilePath(_rowData.AssetPath)))
                            {
                                holder.documentCoverIV.SetImageBitmap(AndroidUtility.GenerateResizedImage(FileUtility.GetAbsoluteFilePath(_rowData.AssetPath), m_coverWidth, m_coverHeight));
                            }
                            else
                            {
                                holder.documentCoverIV.SetImageResource(Resource.Drawable.icon_image);
                            }
                            break;
                        default:
                            holder.documentCoverIV.SetImageResource(Resource.Drawable.icon_learning);
                            break;
                    }
                }

                holder.documentTitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetName, global::Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);

                // A status is shown only when a history entry with LastViewedTime exists;
                // otherwise the label is hidden so a recycled cell does not keep another asset's
                // status.
                if (assetHistory != null && assetHistory.LastViewedTime != null)
                {
                    // Type 3 counts as fully watched once elapsed seconds reach the whole seconds
                    // of the duration; for example, a duration of 90.6 floors to 90, so 90 seconds
                    // elapsed is complete. Short of that, the ratio is shown through {0:p0} as a
                    // whole percentage, so 0.5 shows as 50 %.
                    if (_rowData.LearningActivityAssetTypeID == 3 && assetHistory.ElapsedTimeInSeconds != null && _rowData.Duration != null && assetHistory.ElapsedTimeInSeconds >= Math.Floor((double)_rowData.Duration))
                    {
                        holder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.WatchedComplete;
                    }
                    else if (_rowData.LearningActivityAssetTypeID == 3 && assetHistory.ElapsedTimeInSeconds != null && _rowData.Duration != null)
                    {
                        holder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.WatchedProgress(string.Format("{0:p0}", assetHistory.ElapsedTimeInSeconds.Value / _rowData.Duration.Value));
                    }
                    else if (_rowData.LearningActivityAssetTypeID == 10 || _rowData.LearningActivityAssetTypeID == 12 || _rowData.LearningActivityAssetTypeID == 6)
                    {
                        // Types 10, 12 and 6 show only Completed or Started, taken from
                        // HasFinished.
                        holder.documentViewStatusTV.Text = assetHistory.HasFinished ? LanguageManager.LocalizedWord.Completed : LanguageManager.LocalizedWord.Started;
                    }
                    else if (_rowData.LearningActivityAssetTypeID == 4 && assetHistory.ElapsedTimeInSeconds != null && _rowData.Duration != null)
                    {
                        if (assetHistory.ElapsedTimeInSeconds >= Math.Floor((double)_rowData.Duration))
                        {
                            holder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.ListenedCompleted;
                        }
                        else
                        {
                            holder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.ListenedProgress(string.Format("{0:p0}", assetHistory.ElapsedTimeInSeconds.Value / _rowData.Duration.Value));
                        }
                    }
                    else if (_rowData.LearningActivityAssetTypeID == 4)
                    {
                        holder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.Listened;
                    }
                    else
                    {
                        // Any other viewed asset shows the view model's shared text.
                        holder.documentViewStatusTV.Text = m_documentListActivity.ViewModel.ViewedText;
                    }
                    holder.documentViewStatusTV.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.documentViewStatusTV.Visibility = ViewStates.Invisible;
                }

                if (_rowData.Duration != null)
                {
                    // The duration is in seconds, and hours appear only when the Hours component
                    // is not zero; for example, 3725 gives 01:02:05 while 125 gives 2:05.
                    TimeSpan time = TimeSpan.FromSeconds((double)_rowData.Duration);
                    holder.documentDurationStatusTV.Visibility = ViewStates.Visible;

                    if (time.Hours > 0)
                    {
                        holder.documentDurationStatusTV.Text = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
                    }
                    else
                    {
                        holder.documentDurationStatusTV.Text = string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
                    }
                }
                else
                {
                    holder.documentDurationStatusTV.Visibility = ViewStates.Invisible;
                }

                if (_rowData.LearningActivityAssetTypeID == 3)
                {
                    holder.documentCountStatusTV.Visibility = ViewStates.Visible;
                    // Shows this video's position among the video assets against their total, for
                    // example 2/5.
                    holder.documentCountStatusTV.Text = m_documentListActivity.ViewModel.IDAssetVideoToCountMap[_rowData.LearningActivityAssetID].ToString() + "/" + m_documentListActivity.ViewModel.CountVideoAsset.ToString();
                }
                else
                {
                    holder.documentCountStatusTV.Visibility = ViewStates.Invisible;
                }

                // This check runs after the video counter and also matches type 3, so every cell
                // in this branch except type 11 ends up showing its position among the non-text
                // assets, for example 3/8. Type 11 hides the label.
                if (_rowData.LearningActivityAssetTypeID != 7 && _rowData.LearningActivityAssetTypeID != 9 && _rowData.LearningActivityAssetTypeID != 11)
                {
                    holder.documentCountStatusTV.Visibility = ViewStates.Visible;
                    holder.documentCountStatusTV.Text = m_documentListActivity.ViewModel.IDAssetNonTextToCountMap[_rowData.LearningActivityAssetID].ToString() + "/" + m_documentListActivity.ViewModel.CountAssetNonText.ToString();
                }
                else
                {
                    holder.documentCountStatusTV.Visibility = ViewStates.Invisible;
                }
            }

            return resultView;
        }

        public void SupportingAssetClicked(object sender, CustomTextAssetWithSupportingDocument.SupportingAssetClickedEventArgs e)
        {
            // Forwards the clicked supporting asset together with the view model's managed user
            // learning activity.
            m_documentListActivity.ViewModel.ActivityDocumentListItemClicked(e.AssetClicked, m_documentListActivity.ViewModel.ManagedUserLearningActivity);
        }

        public void UpdateViewHistoryData(List<LearningActivityAssetViewHistory> aAssetViewHistoryData, int aCoverHeight, int aCoverWidth)
        {
            // Replaces the history and the cover size, then asks the grid to rebind its visible
            // cells with the new values.
            m_assetHistoryList = aAssetViewHistoryData;
            m_coverHeight = aCoverHeight;
            m_coverWidth = aCoverWidth;
            NotifyDataSetChanged();
        }

        public void UpdateData(List<LearningActivityAsset> aUpdatedSourceData)
        {
            // Replaces only the adapter's list; the view model's SourceData keeps the list set in
            // the constructor.
            m_sourceData = aUpdatedSourceData;
            NotifyDataSetChanged();
        }

        public void UpdateCellSize(int aCoverHeight, int aCoverWidth)
        {
            // Does not notify the grid, so the new sizes appear only as cells are next bound.
            m_coverHeight = aCoverHeight;
            m_coverWidth = aCoverWidth;
        }

        /// <summary>
        /// Adapter View Holder to avoid calling FindViewById<View>() in getView method
        /// </summary>
        public class DocumentTextListViewHolder : Java.Lang.Object
        {
            public TextView documentTitleTV { get; set; }
            public TextView documentContentTV { get; set; }
        }

        /// <summary>
        /// Groups the views of a cover cell that GetView fills on every bind.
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
