/*
 * Feeds a grid of learning-activity assets to an Android adapter view, building one of three cell
 * kinds per item: a plain text cell, a text cell with its supporting documents, or a cover-image
 * cell for every other asset type. GetItemViewType and GetView apply the same asset-type test, so
 * the view the framework hands back for recycling is of the kind being built. Item data comes from
 * the activity's view model (source list, supporting assets, count maps and texts), while the
 * view-history list and cover sizes are held here. The Update methods replace that state, and all
 * but UpdateCellSize call NotifyDataSetChanged so the grid redraws. Taps on a supporting document
 * are passed on to the view model.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static MelviTec.DroidXCore.ActivityDocumentListView;

namespace MelviTec.DroidXCore
{
    public class DocumentGridAdapter : BaseAdapter
    {
        /// <summary>
        /// Owning activity; its ViewModel supplies the source list, supporting assets, count maps
        /// and localized texts read during GetView.
        /// </summary>
        private ActivityDocumentListView m_documentListActivity;
        
        /// <summary>
        /// One entry per viewed asset at most is read: GetView takes the first entry whose asset ID
        /// matches, and no entry means the view status is hidden.
        /// </summary>
        private List<LearningActivityAssetViewHistory> m_assetHistoryList;
        private UserLearningActivity m_userLearningActivity;
        private List<LearningActivityAsset> m_sourceData;
        /// <summary>
        /// Cover size in pixels, set by the constructor, UpdateViewHistoryData or UpdateCellSize;
        /// it sizes covers, play icons and the supporting-document cells.
        /// </summary>
        private int m_coverHeight;
        private int m_coverWidth;

        /// <summary>
        /// The play icon is a quarter of the cover in each direction, using integer division; a 200
        /// x 300 cover gives a 50 x 75 icon.
        /// </summary>
        private int m_playButtonHeight { get { return m_coverHeight / 4; } }
        private int m_playButtonWidth { get { return m_coverWidth / 4; } }

        /// <summary>
        /// Values are returned by GetItemViewType and must stay in the range 0 to ViewTypeCount -
        /// 1, which holds because ViewTypeCount counts these members.
        /// </summary>
        private enum CellType
        {
            TextCell,
            TextWithSupportDocumentCell,
            NonTextCell
        }        

        /// <summary>
        /// aAssetData is stored into the view model first, and m_sourceData is then read back from
        /// the view model, so both refer to what SourceData returns.
        /// </summary>
        public DocumentGridAdapter(ActivityDocumentListView activity, List<LearningActivityAsset> aAssetData, List<LearningActivityAssetViewHistory> aAssetViewHistoryData, UserLearningActivity aUserLearningActivity, int aCoverHeight, int aCoverWidth)
        {
            m_documentListActivity = activity;

            //If we load the data from the database, the activity view model will be empty
            m_documentListActivity.ViewModel.SourceData = aAssetData;

            m_sourceData = m_documentListActivity.ViewModel.SourceData;
            m_assetHistoryList = aAssetViewHistoryData;
            m_userLearningActivity = aUserLearningActivity;
            m_coverHeight = aCoverHeight;
            m_coverWidth = aCoverWidth;
        }

        /// <summary>
        /// Count follows m_sourceData, so it changes only after UpdateData swaps the list.
        /// </summary>
        public override int Count
        {
            get { return m_sourceData.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The ID is just the position, so IDs do not stay with an asset when UpdateData reorders
        /// or replaces the list.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Returns the asset at position from the current list; an out-of-range position throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public LearningActivityAsset Item(int position)
        {
            return m_sourceData[position];
        }

        /// <summary>
        /// Text and HTML assets become TextWithSupportDocumentCell when any supporting asset names
        /// them as parent, otherwise TextCell; all other types become NonTextCell. GetView must
        /// reach the same choice for the same asset, or a recycled view of another kind would be
        /// passed in.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var _rowData = m_sourceData[position];
            if (_rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Text || _rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.HTML)
            {
                //For Html Content, we show either CustomTextAsset or CustomTextAssetWithSupportingDocument
                if (m_documentListActivity.ViewModel.ActivitySupportingAssetList.Where(x => x.ParentLearningActivityAssetID == _rowData.LearningActivityAssetID).Count() > 0)
                    return (int)CellType.TextWithSupportDocumentCell;

                return (int)CellType.TextCell;
            }

            return (int)CellType.NonTextCell;
        }

        /// <summary>
        /// Returns 3, one per CellType member, so adding a member widens the range automatically.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return Enum.GetValues(typeof(CellType)).Length;
            }
        }

        /// <summary>
        /// Builds or refills the cell for position. Text and HTML assets with supporting documents
        /// return a CustomTextAssetWithSupportingDocument, other text assets use the text-cell
        /// layout, and all remaining types use the cover layout with title, view status, duration
        /// and count.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var _rowData = m_sourceData[position];            
            // Null when the asset has no history entry, which hides the view-status text further
            // down.
            var _historyData = m_assetHistoryList.Where(x => x.LearningActivityAssetID == _rowData.LearningActivityAssetID).FirstOrDefault();                        

            View _itemView = null;            

            if (_rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Text || _rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.HTML)
            {
                var _listSupportingAsset = m_documentListActivity.ViewModel.ActivitySupportingAssetList.Where(x => x.ParentLearningActivityAssetID == _rowData.LearningActivityAssetID).ToList();
                // Same test as GetItemViewType, so convertView here, when not null, was built by
                // this branch.
                if (_listSupportingAsset.Count() > 0)
                {
                    CustomTextAssetWithSupportingDocument _outerView;

                    // Cell size is derived from the cover width: the width is halved with integer
                    // division and the height is 80% of that, truncated. A cover width of 301
                    // gives 150 and then 120.
                    if (convertView == null)
                    {
                        _outerView = new CustomTextAssetWithSupportingDocument(m_documentListActivity);
                        _outerView.CellWidth = m_coverWidth / 2;
                        _outerView.CellHeight = (int)(m_coverWidth / 2 * 0.8);
                        Console.WriteLine("Set CellWidth:" + _outerView.CellWidth + " - CellHeight:" + _outerView.CellHeight);                                                
                    }
                    else
                    {
                        _outerView = convertView as CustomTextAssetWithSupportingDocument;
                        Console.WriteLine("Current CellWidth:" + _outerView.CellWidth + " - CellHeight:" + _outerView.CellHeight);
                        // A recycled cell is resized only when the cover width has changed since
                        // it was built, for example after UpdateCellSize or UpdateViewHistoryData.
                        if (_outerView.CellWidth != m_coverWidth / 2)
                        {
                            _outerView.CellWidth = m_coverWidth / 2;
                            _outerView.CellHeight = (int)(m_coverWidth / 2 * 0.8);
                            Console.WriteLine("Update CellWidth:" + _outerView.CellWidth + " - CellHeight:" + _outerView.CellHeight);
                        }
                        else
                        {
                            Console.WriteLine("NOT Update CellWidth & CellHeight");
                        }                        
                    }

                    // Removing before adding keeps a recycled cell at one subscription, so a tap
                    // calls SupportingAssetClicked once instead of once per reuse.
                    _outerView.SupportingAssetClicked -= SupportingAssetClicked;
                    _outerView.SupportingAssetClicked += SupportingAssetClicked;
                    _outerView.SupportingAssetList = _listSupportingAsset;
                    _outerView.MainAssetTitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetName, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    _outerView.MainAssetContentTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetContent, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);

                    return _outerView;
                }


                // The holder is built anew on every call from FindViewById and is not stored on
                // the view; the title and content are HTML converted with compact mode.
                _itemView = convertView ?? m_documentListActivity.LayoutInflater.Inflate(Resource.Layout.ActivityDocumentTextCell, parent, false);

                var _viewHolder = new DocumentTextListViewHolder()
                {
                    documentTitleTV = _itemView.FindViewById<TextView>(Resource.Id.document_title_tv),
                    documentContentTV = _itemView.FindViewById<TextView>(Resource.Id.document_content_tv)
                };

                _viewHolder.documentTitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetName, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                _viewHolder.documentContentTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetContent, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
            }
            else
            {
                // Non-text cells reuse convertView when given; the list only hands back views of
                // this cell type, so the same child IDs are present.
                _itemView = convertView ?? m_documentListActivity.LayoutInflater.Inflate(Resource.Layout.ActivityDocumentNonTextCell, parent, false);

                var _viewHolder = new DocumentNonTextListViewHolder();

                _viewHolder.documentCoverIV = _itemView.FindViewById<ImageView>(Resource.Id.document_cover_iv);
                _viewHolder.documentPlayButtonVideoIV = _itemView.FindViewById<ImageView>(Resource.Id.playicon_iv);
                _viewHolder.documentTitleTV = _itemView.FindViewById<TextView>(Resource.Id.document_title_tv);
                _viewHolder.documentViewStatusTV = _itemView.FindViewById<TextView>(Resource.Id.document_viewstatus_tv);
                _viewHolder.documentCountStatusTV = _itemView.FindViewById<TextView>(Resource.Id.document_countstatus_tv);
                _viewHolder.documentDurationStatusTV = _itemView.FindViewById<TextView>(Resource.Id.document_durationstatus_tv);

                // Layout params are set on every call so a recycled cell picks up cover sizes
                // changed since it was built; both images are centred in their RelativeLayout.
                var _coverLayoutParams = new RelativeLayout.LayoutParams(m_coverWidth, m_coverHeight);
                _coverLayoutParams.AddRule(LayoutRules.CenterInParent);
                _viewHolder.documentCoverIV.LayoutParameters = _coverLayoutParams;

                var _playIconLayoutParams = new RelativeLayout.LayoutParams(m_playButtonWidth, m_playButtonHeight);
                _playIconLayoutParams.AddRule(LayoutRules.CenterInParent);
                _viewHolder.documentPlayButtonVideoIV.LayoutParameters = _playIconLayoutParams;

                // The old drawable is disposed and cleared before a new cover is set, so a
                // recycled cell does not keep the previous item's image.
                if (_viewHolder.documentCoverIV.Drawable != null)
                {
                    _viewHolder.documentCoverIV.Drawable.Dispose();
                    _viewHolder.documentCoverIV.SetImageDrawable(null);                    
                }

                //Set Image cover
                if (!string.IsNullOrEmpty(_rowData.IconImageFilePath) && File.Exists(FileUtility.GetAbsoluteFilePath(_rowData.IconImageFilePath)))
                {
                    _viewHolder.documentCoverIV.SetScaleType(ImageView.ScaleType.FitCenter);
                    if (_viewHolder.documentCoverIV.Drawable != null)
                        _viewHolder.documentCoverIV.Drawable.Dispose();
                    _viewHolder.documentCoverIV.SetImageBitmap(AndroidUtility.GenerateResizedImage(FileUtility.GetAbsoluteFilePath(_rowData.IconImageFilePath), m_coverWidth, m_coverHeight));                    

                    _viewHolder.documentPlayButtonVideoIV.Visibility = ViewStates.Invisible;

                    if (_rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Video)
                        _viewHolder.documentPlayButtonVideoIV.Visibility = ViewStates.Visible;
                }
                else
                {
                    //Do not have image cover, check type
                    _viewHolder.documentCoverIV.SetScaleType(ImageView.ScaleType.FitCenter);
                    _viewHolder.documentPlayButtonVideoIV.Visibility = ViewStates.Invisible;

                    // Without an icon image the cover falls back by type; Image assets use their
                    // own file as cover when it exists, and unmatched types get the generic
                    // learning icon.
                    switch (_rowData.LearningActivityAssetTypeID)
                    {
                        case Constant.LearningActivityAssetType.Video:
                            _viewHolder.documentCoverIV.SetImageResource(Resource.Drawable.icon_movie);
                            break;
                        case Constant.LearningActivityAssetType.Audio:
                            _viewHolder.documentCoverIV.SetImageResource(Resource.Drawable.icon_audio);
                            break;
                        case Constant.LearningActivityAssetType.DownloadableFile:
                            _viewHolder.documentCoverIV.SetImageResource(Resource.Drawable.icon_downloadablefile);
                            break;
                        case Constant.LearningActivityAssetType.PDF:
                            _viewHolder.documentCoverIV.SetImageResource(Resource.Drawable.icon_pdf);
                            break;
                        case Constant.LearningActivityAssetType.Image:
                            if (!string.IsNullOrEmpty(_rowData.AssetPath) && File.Exists(FileUtility.GetAbsoluteFilePath(_rowData.AssetPath)))
                                _viewHolder.documentCoverIV.SetImageBitmap(AndroidUtility.GenerateResizedImage(FileUtility.GetAbsoluteFilePath(_rowData.AssetPath), m_coverWidth, m_coverHeight));
                            else
                                _viewHolder.documentCoverIV.SetImageResource(Resource.Drawable.icon_image);
                            break;
                        default:
                            _viewHolder.documentCoverIV.SetImageResource(Resource.Drawable.icon_learning);
                            break;
                    }
                }

                //Set Title
                _viewHolder.documentTitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(_rowData.AssetName, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);

                //Set View Status
                if (_historyData != null && _historyData.LastViewedTime != null)
                {                    
                    if (_rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Video && _historyData.ElapsedTimeInSeconds != null && _rowData.Duration != null)
                    {
                        // Complete when elapsed time reaches the duration rounded down: with a
                        // duration of 120.7 s, 120 s elapsed counts as watched. Otherwise the
                        // ratio is shown as a whole percentage, so 45 s of 180 s gives 25 percent.
                        if ((Double?)_historyData.ElapsedTimeInSeconds >= Math.Floor((double)(_rowData.Duration)))
                        { _viewHolder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.WatchedComplete; }
                        else
                        {
                            _viewHolder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.WatchedProgress(String.Format("{0:p0}", (double)(_historyData.ElapsedTimeInSeconds) / (double)(_rowData.Duration)));
                        }
                    }
                    else if (_rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.SCORM ||
                             _rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Exam ||
                             _rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Quiz)
                        _viewHolder.documentViewStatusTV.Text = _historyData.HasFinished ? LanguageManager.LocalizedWord.Completed : LanguageManager.LocalizedWord.Started;
                    else if (_rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Audio)
                    {
                        // Audio uses the same completion and percentage rule as video, and falls
                        // back to a plain listened text when either value is missing.
                        if (_historyData.ElapsedTimeInSeconds != null && _rowData.Duration != null)
                        {
                            if ((Double?)_historyData.ElapsedTimeInSeconds >= Math.Floor((double)(_rowData.Duration)))
                            { _viewHolder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.ListenedCompleted; }
                            else
                            {
                                _viewHolder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.ListenedProgress(String.Format("{0:p0}", (double)(_historyData.ElapsedTimeInSeconds) / (double)(_rowData.Duration)));
                            }
                        }
                        else
                        {
                            _viewHolder.documentViewStatusTV.Text = LanguageManager.LocalizedWord.Listened;
                        }
                    }
                    else
                    {
                        // Any other type gets the generic viewed text from the view model.
                        _viewHolder.documentViewStatusTV.Text = m_documentListActivity.ViewModel.ViewedText;
                    }

                    _viewHolder.documentViewStatusTV.Visibility = ViewStates.Visible;
                }
                else
                {
                    _viewHolder.documentViewStatusTV.Visibility = ViewStates.Invisible;
                }

                //Set Document Duration
                if (_rowData.Duration != null)
                {   
                    var _duration = TimeSpan.FromSeconds((double)(_rowData.Duration));

                    _viewHolder.documentDurationStatusTV.Visibility = ViewStates.Visible;

                    if (_duration.Hours > 0)
                        _viewHolder.documentDurationStatusTV.Text = String.Format("{0:00}:{1:00}:{2:00}", _duration.Hours, _duration.Minutes, _duration.Seconds);
                    else
                        _viewHolder.documentDurationStatusTV.Text = String.Format("{0}:{1:00}", _duration.Minutes, _duration.Seconds);
                }
                else
                {
                    _viewHolder.documentDurationStatusTV.Visibility = ViewStates.Invisible;
                }

                //SET INDEX DOCUMENT COUNT STATUS
                if (_rowData.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Video)
                {   
                    _viewHolder.documentCountStatusTV.Visibility = ViewStates.Visible;

                    _viewHolder.documentCountStatusTV.Text = m_documentListActivity.ViewModel.IDAssetVideoToCountMap[_rowData.LearningActivityAssetID].ToString() + "/" + m_documentListActivity.ViewModel.CountVideoAsset.ToString();
                }
                else
                {
                    _viewHolder.documentCountStatusTV.Visibility = ViewStates.Invisible;
                }

                // This block runs after the video block and, for every type other than Text, HTML
                // or Link, which includes video, replaces the count text with the asset's position
                // among non-text assets. A Link hides the count. The asset ID must be a key in
                // IDAssetNonTextToCountMap, or the indexer throws.
                if (_rowData.LearningActivityAssetTypeID != Constant.LearningActivityAssetType.Text && 
                    _rowData.LearningActivityAssetTypeID != Constant.LearningActivityAssetType.HTML && 
                    _rowData.LearningActivityAssetTypeID != Constant.LearningActivityAssetType.Link)
                {
                    _viewHolder.documentCountStatusTV.Visibility = ViewStates.Visible;

                    _viewHolder.documentCountStatusTV.Text = m_documentListActivity.ViewModel.IDAssetNonTextToCountMap[_rowData.LearningActivityAssetID].ToString() + "/" + m_documentListActivity.ViewModel.CountAssetNonText.ToString();
                }
                else
                {
                    _viewHolder.documentCountStatusTV.Visibility = ViewStates.Invisible;
                }
            }
            
            return _itemView;
        }

        /// <summary>
        /// Passes the tapped supporting asset to the view model together with the view model's
        /// managed user learning activity, not the one given to the constructor.
        /// </summary>
        public void SupportingAssetClicked(object sender, CustomTextAssetWithSupportingDocument.SupportingAssetClickedEventArgs e)
        {
            m_documentListActivity.ViewModel.ActivityDocumentListItemClicked(e.AssetClicked, m_documentListActivity.ViewModel.ManagedUserLearningActivity);
        }

        /// <summary>
        /// Plain holders for the text cell's views; they derive from Java.Lang.Object so they can
        /// be handed to Android APIs that take Java objects.
        /// </summary>
        public class DocumentTextListViewHolder : Java.Lang.Object
        {
            public TextView documentTitleTV { get; set; }
            public TextView documentContentTV { get; set; }

            public DocumentTextListViewHolder() : base()
            {
            }
        }

        public class DocumentNonTextListViewHolder : Java.Lang.Object
        {
            public ImageView documentCoverIV { get; set; }
            public ImageView documentPlayButtonVideoIV { get; set; }

            public TextView documentTitleTV { get; set; }
            public TextView documentViewStatusTV { get; set; }
            public TextView documentCountStatusTV { get; set; }
            public TextView documentDurationStatusTV { get; set; }

            public DocumentNonTextListViewHolder() : base()
            {
            }
        }

        /// <summary>
        /// Replaces the history list and cover size together and redraws, so view statuses, cover
        /// sizes and supporting-cell sizes are all refreshed on the next GetView calls.
        /// </summary>
        public void UpdateViewHistoryData(List<LearningActivityAssetViewHistory> aAssetViewHistoryData, int aCoverHeight, int aCoverWidth)
        {
            m_assetHistoryList = aAssetViewHistoryData;
            m_coverHeight = aCoverHeight;
            m_coverWidth = aCoverWidth;

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Only the adapter's own list is replaced; the view model's SourceData is not reassigned
        /// here. Count and positions follow the new list after the redraw.
        /// </summary>
        public void UpdateData(List<LearningActivityAsset> aUpdatedSourceData)
        {
            m_sourceData = aUpdatedSourceData;

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Unlike the other update methods this does not call NotifyDataSetChanged, so the new size
        /// applies only as cells are next built or refilled through GetView.
        /// </summary>
        public void UpdateCellSize(int aCoverHeight, int aCoverWidth)
        {
            m_coverHeight = aCoverHeight;
            m_coverWidth = aCoverWidth;
        }
   }
}
