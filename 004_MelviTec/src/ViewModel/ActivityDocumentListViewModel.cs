/*
 * Backs a screen that lists the learning assets of one activity for one user, or of one module or
 * module section inside it, and reacts to taps and completion buttons on that screen. A
 * constructor loads the asset list, splits it into top-level and supporting assets, loads the
 * user's view history, numbers the video and non-text assets, and works out the section count and
 * the downloaded size. ActivityAssetList and ManagedUserLearningActivity are the shared state that
 * the later handlers read and update. The two counting helpers read ActivityAssetList, so they
 * must run after it is assigned. The handlers open a viewer for each asset type, record completion
 * and push synced data, or delete the activity's local files after the user confirms.
 */
using System;
using System.Collections.Generic;
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Plugin.Connectivity;

namespace MelviTec.ViewModel
{
    #region Enums
    
    /// <summary>
    /// Both constructors fill every list and count below before the first handler or property read,
    /// so an instance is usable as soon as it is built.
    /// </summary>
    public class ActivityDocumentListViewModel
    {
        /// <summary>
        /// Picks the phase filter (IsInPhase1 or IsInPhase2) when assets are loaded, which
        /// completion check MarkTextAssetAsComplete runs, and which activity part
        /// HandleProceedToNextSection starts from.
        /// </summary>
        public enum ContentType
        {
            LearningContent,
            BonusContent
        }

        /// <summary>
        /// Selects the branch HandleMarkAsCompleted takes. The first constructor never sets it, so
        /// it keeps the enum default of 0, which is Activity.
        /// </summary>
        public enum CurrentState
        {
            Activity,
            Module,
            ModuleSection
        }

        /// <summary>
        /// Action values for the two filter segments; the constructors pair All with the All title
        /// and New with the NotStarted title.
        /// </summary>
        public enum DocumentActionType
        {
            All,
            New
        }

        /// <summary>
        /// Tells the asset-loading overload whether to query by activity, by module ID or by
        /// section ID.
        /// </summary>
        public enum GetAssetBy
        {
            Activity,
            Module,
            ModuleSection  
        }

        /// <summary>
        /// Describes one segment of the filter control: what it does, its caption and whether it
        /// can be tapped.
        /// </summary>
        public class FilterDocumentButtonSegmentList
        {
            public DocumentActionType ButtonAction { get; set; }
            public bool IsEnabled { get; set; }
            public string TitleButton { get; set; }

            /// <summary>
            /// Both constructors pass true explicitly, so every segment built here is enabled.
            /// </summary>
            public FilterDocumentButtonSegmentList(DocumentActionType aButtonAction, string aTitleButton, bool aIsEnabled = true)
            {
                ButtonAction = aButtonAction;
                IsEnabled = aIsEnabled;
                TitleButton = aTitleButton;
			}
        }

        #endregion
        public List<LearningActivityAsset> SourceData;
        /// <summary>
        /// Holds every asset the screen shows, top-level and supporting, after the phase filter;
        /// the counting helpers and MarkTextAssetAsComplete all read this list.
        /// </summary>
        public List<LearningActivityAsset> ActivityAssetList { get; private set; }
        /// <summary>
        /// Assigned only when a video with no caption opens in the modal video view. Most other
        /// branches of ActivityDocumentListItemClicked reset it to null, while the YouTube,
        /// captioned-video and web-link paths leave it as it was.
        /// </summary>
        public LearningActivityAsset CurrentlyPlayingAsset;
        private const string c_MarkAsCompletedBackgroundColor = "#0080FF";
		
        /// <summary>
        /// Public field; the second constructor sets it to Module or ModuleSection, and
        /// HandleMarkAsCompleted reads it.
        /// </summary>
        public CurrentState CurrentStateActivityDocument;

		//PageSegmentDesign
		public List<string> FilterDocumentButtonSegmentedTitleList;
		/// <summary>
		/// Kept in the same order as the title list, All first and NotStarted second, so one index
		/// addresses both lists.
		/// </summary>
		public List<FilterDocumentButtonSegmentList> FilterDocumentButtonSegmentedDataList;

		/// <summary>
		/// Top-level assets, meaning those with no ParentLearningActivityAssetID, sorted by
		/// Sequence.
		/// </summary>
		public List<LearningActivityAsset> ActivityMainAssetList { get; private set; }
		/// <summary>
		/// Assets that hang under a parent asset, kept in query order without sorting.
		/// </summary>
		public List<LearningActivityAsset> ActivitySupportingAssetList { get; private set; }
		/// <summary>
		/// True when at least one top-level asset is of Text type; supporting assets are not
		/// checked.
		/// </summary>
		public bool HasTextAsset { get; private set; }
		/// <summary>
		/// Maps each top-level video's asset ID to its 1-based position among the top-level videos,
		/// in ActivityAssetList order rather than Sequence order.
		/// </summary>
		public Dictionary<int, int> IDAssetVideoToCountMap { get; private set; }
		public int CountVideoAsset { get; private set; }
		/// <summary>
		/// Same numbering as the video map, but it covers every top-level asset that is not Text,
		/// EPub or WebBased.
		/// </summary>
		public Dictionary<int, int> IDAssetNonTextToCountMap { get; private set; }
		public int CountAssetNonText { get; private set; }

		/// <summary>
		/// Loaded by the constructor for the listed asset IDs only; SetActivityAssetHistoryList can
		/// replace it later.
		/// </summary>
		public List<LearningActivityAssetViewHistory> ActivityAssetHistoryList { get; private set; }

        /// <summary>
        /// Recomputed on every read. An asset counts as viewed once any history row exists for it,
        /// even one with HasFinished false. For example, with main assets 1, 2 and 3 and history
        /// for 2, the result is assets 1 and 3.
        /// </summary>
        public List<LearningActivityAsset> UnviewedAssetList
        {
            get
            {
                List<int> listViewedAsset = ActivityAssetHistoryList.Select(x => x.LearningActivityAssetID).ToList();
                return ActivityMainAssetList.Where(x => !listViewedAsset.Contains(x.LearningActivityAssetID)).ToList();
            }
        }

        public User UserToDisplay { get; private set; }
        public LearningActivity LearningActivityToDisplay { get; private set; }
        public ContentType LearningContentType { get; private set; }
        public UserLearningActivity ManagedUserLearningActivity { get; private set; }
        public string MarkAsCompletedBackgroundColor { get; private set; }
        /// <summary>
        /// These three texts are read from LanguageManager on every access, so they follow a
        /// language change without rebuilding the view model.
        /// </summary>
        public string MarkAsCompletedText { get { return LanguageManager.LocalizedWord.MarkAsCompleted; } }
        public string ProceedToNextPartText { get { return LanguageManager.LocalizedInstruction.ProceedToNextPart; } }
        public string ViewedText { get { return LanguageManager.LocalizedWord.Viewed; } }

        /// <summary>
        /// Stays null when the activity-level constructor is used.
        /// </summary>
        public int? LearningModuleID { get; private set; }
        public LearningActivityModule LearningModule { get; private set; }
        public UserLearningActivityModule UserLearningModule { get; private set; }

        public int? LearningModuleSectionID { get; private set; }
        public LearningActivityModuleSection LearningModuleSection { get; private set; }
        public UserLearningActivityModuleSection UserLearningModuleSection { get; private set; }

		/// <summary>
		/// Not set by either constructor, so it starts at 0, which is the All segment in both
		/// lists.
		/// </summary>
		public int FilterDocumentButtonSegmentSelectedIndex { get; set; }
        /// <summary>
        /// Counted over the whole activity, even when the screen shows a single module or section.
        /// </summary>
        public int SectionCount { get; private set; }
		/// <summary>
		/// Size in MB, shown by DeleteLocalAssetsConfirmation.
		/// </summary>
		public double ActivityDownloadedSizeInMB { get; private set; }
		/// <summary>
		/// Read from the ParentActivity of the first part returned by GetPartDetailDataList.
		/// </summary>
		public bool ParentHasModule { get; private set; }

        #region Constructor

        /// <summary>
        /// Activity-level constructor: it loads only activity assets that are outside every module,
        /// and CurrentStateActivityDocument stays Activity.
        /// </summary>
        public ActivityDocumentListViewModel(LearningActivity aLearningActivity, User aUser, ContentType aContentType)
        {
			// The title list is built up front, while the matching data list gets its second entry
			// only after the asset counts are set.
			FilterDocumentButtonSegmentedTitleList = new List<string>()
			{
				LanguageManager.LocalizedWord.All,
				LanguageManager.LocalizedWord.NotStarted
			};

			FilterDocumentButtonSegmentedDataList = new List<FilterDocumentButtonSegmentList>();
			FilterDocumentButtonSegmentList firstItem = new FilterDocumentButtonSegmentList(DocumentActionType.All, LanguageManager.LocalizedWord.All, true);
			FilterDocumentButtonSegmentedDataList.Add(firstItem);

            LearningActivityToDisplay = aLearningActivity;
            UserToDisplay = aUser;
            LearningContentType = aContentType;
            // Later steps read UserLearningActivityID from this record, so a user activity record
            // must exist for this user and activity.
            ManagedUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(UserToDisplay.UserID, LearningActivityToDisplay.LearningActivityID);

            // Must come before the splits, the history query and both counting helpers, since all
            // of them read ActivityAssetList.
            ActivityAssetList = GetLearningActivityAssetToDisplayList();
			// An asset with no parent ID is a main asset; ordering by Sequence sets the order the
			// screen lists them in.
			ActivityMainAssetList = ActivityAssetList.Where(x => x.ParentLearningActivityAssetID.HasValue == false).OrderBy(x => x.Sequence).ToList();
			ActivitySupportingAssetList = ActivityAssetList.Where(x => x.ParentLearningActivityAssetID.HasValue).ToList();
			HasTextAsset = false;
			// Stops at the first Text asset found, because only the presence of one matters.
			for (int i = 0; i < ActivityMainAssetList.Count(); i++)
			{
				if (ActivityMainAssetList[i].LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Text)
				{
					HasTextAsset = true;
					break;
				}
			}
			// Includes the supporting assets, so their history rows are loaded too.
			var listAssetID = ActivityAssetList.Select(x => x.LearningActivityAssetID).ToList();

			ActivityAssetHistoryList = LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetIDList(ManagedUserLearningActivity.UserLearningActivityID, listAssetID);
			MarkAsCompletedBackgroundColor = c_MarkAsCompletedBackgroundColor;

			// Both helpers rebuild their maps from ActivityAssetList, so calling them again after
			// it changes resets the numbering.
			SetVideoAssetDetailCount();
			SetNonTextAssetDetailCount();
			FilterDocumentButtonSegmentList Item = new FilterDocumentButtonSegmentList(DocumentActionType.New, LanguageManager.LocalizedWord.NotStarted, true);
			FilterDocumentButtonSegmentedDataList.Add(Item);

			SectionCount = LearningActivityToDisplay.CalculateActivitySectionCount();
			// Downloaded activities whose streamable assets are not on the device get an estimate
			// that includes the exam.
			if (LearningActivityToDisplay.IsDownloaded && !LearningActivityToDisplay.IsStreamableAssetsDownloaded)
			{
				ActivityDownloadedSizeInMB = LearningActivityToDisplay.CalculateStreamingDownloadSizeWithExam();
			}
			else //has no educational video - or actual downloaded size is more than calculated (rare case)
			{
				// The division by 1024² turns a byte count into MB; for example 5,242,880 bytes
				// gives 5.0.
				ActivityDownloadedSizeInMB = LearningActivityToDisplay.CalculateDownloadedLocalAssetSize(true) / Math.Pow(1024, 2);
			}

			// Indexing with [0] requires GetPartDetailDataList to return at least one part, or an
			// ArgumentOutOfRangeException is thrown.
			var first = ActivityPartDetailListData.GetPartDetailDataList(LearningActivityToDisplay, ManagedUserLearningActivity)[0];
			ParentHasModule = first.ParentActivity.HasModules;
        }

        /// <summary>
        /// Module-aware constructor. With neither ID it behaves like the activity-level
        /// constructor, except that the asset loading goes through the GetAssetBy overload.
        /// </summary>
        public ActivityDocumentListViewModel(LearningActivity aLearningActivity, User aUser, ContentType aContentType, int? aLearningModuleID, int? aLearningModuleSectionID)
        {
			FilterDocumentButtonSegmentedTitleList = new List<string>()
			{
				LanguageManager.LocalizedWord.All,
				LanguageManager.LocalizedWord.NotStarted
			};

			FilterDocumentButtonSegmentedDataList = new List<FilterDocumentButtonSegmentList>();
			FilterDocumentButtonSegmentList firstItem = new FilterDocumentButtonSegmentList(DocumentActionType.All, LanguageManager.LocalizedWord.All, true);
			FilterDocumentButtonSegmentedDataList.Add(firstItem);

            // Both IDs are stored before any lookup, because the loading overload reads them
            // through .Value.
            LearningModuleID = aLearningModuleID;
            LearningModuleSectionID = aLearningModuleSectionID;

            // When both IDs are given, the section check below runs second, so the state ends up
            // as ModuleSection while LearningModule is still loaded.
            if (LearningModuleID.HasValue)
            {
                LearningModule = LearningActivityModule.GetLearningActivityModuleByLearningActivityModuleID(LearningModuleID.Value);
                CurrentStateActivityDocument = CurrentState.Module;
            }
			if (LearningModuleSectionID.HasValue)
			{
				LearningModuleSection = LearningActivityModuleSection.GetLearningActivityModuleSectionByLearningActivityModuleSectionID(LearningModuleSectionID.Value);
                CurrentStateActivityDocument = CurrentState.ModuleSection;
            }
            // The module lookups above do not depend on these fields, so setting them afterwards
            // is safe.
            LearningActivityToDisplay = aLearningActivity;
            UserToDisplay = aUser;
            LearningContentType = aContentType;
            ManagedUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(UserToDisplay.UserID, LearningActivityToDisplay.LearningActivityID);
            // LearningModule is only set when aLearningModuleID has a value. With only a section
            // ID, the section's own module ID is used. With neither, no module record is looked up.
            if (LearningModule != null || LearningModuleSection != null)
                UserLearningModule = UserLearningActivityModule.GetFirstUserLearningActivityModuleByLearningModuleIDAndUserLearningActivityID(LearningModule != null ? LearningModule.LearningActivityModuleID : LearningModuleSection.LearningActivityModuleID, ManagedUserLearningActivity.UserLearningActivityID);

			// Relies on UserLearningModule having been found above; if the module lookup returned
			// null, reading its UserLearningActivityModuleID throws.
			if (LearningModuleSectionID.HasValue)
			{
				UserLearningModuleSection = UserLearningActivityModuleSection.GetFirstUserLearningActivityModuleSectionByUserLearningActivityModuleIDAndLearningActivityModuleSectionID(UserLearningModule.UserLearningActivityModuleID, LearningModuleSectionID.Value);
			}

			// The three checks below cover every combination. A section ID, with or without a
			// module ID, selects the section's assets.
			if (!LearningModuleID.HasValue && !LearningModuleSectionID.HasValue)
				ActivityAssetList = GetLearningActivityAssetToDisplayList(GetAssetBy.Activity);
			// Module scope without a section ID.
			if (LearningModuleID.HasValue && !LearningModuleSectionID.HasValue)
				ActivityAssetList = GetLearningActivityAssetToDisplayList(GetAssetBy.Module);
			if (LearningModuleSectionID.HasValue)
				ActivityAssetList = GetLearningActivityAssetToDisplayList(GetAssetBy.ModuleSection);

			// From here on the steps match the activity-level constructor, applied to whichever
			// list was loaded above.
			ActivityMainAssetList = ActivityAssetList.Where(x => x.ParentLearningActivityAssetID.HasValue == false).OrderBy(x => x.Sequence).ToList();
			ActivitySupportingAssetList = ActivityAssetList.Where(x => x.ParentLearningActivityAssetID.HasValue).ToList();
			HasTextAsset = false;
			for (int i = 0; i < ActivityMainAssetList.Count(); i++)
			{
				if (ActivityMainAssetList[i].LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Text)
				{
					HasTextAsset = true;
					break;
				}
			}
			var listAssetID = ActivityAssetList.Select(x => x.LearningActivityAssetID).ToList();

			// The history query is keyed by the user activity, even when only a module's or
			// section's assets are listed.
			ActivityAssetHistoryList = LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetIDList(ManagedUserLearningActivity.UserLearningActivityID, listAssetID);
			MarkAsCompletedBackgroundColor = c_MarkAsCompletedBackgroundColor;

			// Numbering is per loaded list, so inside a section the first video is number 1.
			SetVideoAssetDetailCount();
			SetNonTextAssetDetailCount();
			FilterDocumentButtonSegmentList Item = new FilterDocumentButtonSegmentList(DocumentActionType.New, LanguageManager.LocalizedWord.NotStarted, true);
			FilterDocumentButtonSegmentedDataList.Add(Item);

			// Counts and sizes are taken for the whole activity, not for the module or section.
			SectionCount = LearningActivityToDisplay.CalculateActivitySectionCount();
			if (LearningActivityToDisplay.IsDownloaded && !LearningActivityToDisplay.IsStreamableAssetsDownloaded)
			{
				ActivityDownloadedSizeInMB = LearningActivityToDisplay.CalculateStreamingDownloadSizeWithExam();
			}
			else //has no educational video - or actual downloaded size is more than calculated (rare case)
			{
				ActivityDownloadedSizeInMB = LearningActivityToDisplay.CalculateDownloadedLocalAssetSize(true) / Math.Pow(1024, 2);
			}

			// Like the first constructor, this needs at least one part in the list.
			var first = ActivityPartDetailListData.GetPartDetailDataList(LearningActivityToDisplay, ManagedUserLearningActivity)[0];
			ParentHasModule = first.ParentActivity.HasModules;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the mean Progress of all parts; for example parts at 100, 50 and 0 give 50. It
        /// saves only when the stored value differs, using an exact double comparison. Average
        /// throws InvalidOperationException if the part list is empty.
        /// </summary>
        public void UpdateActivityProgress()
        {
            var listPartProgress = ActivityPartDetailListData.GetPartDetailDataList(LearningActivityToDisplay, ManagedUserLearningActivity);
            double averageProgress = listPartProgress.Select(x => x.Progress).Average();
            if (ManagedUserLearningActivity.Progress != averageProgress)
            {
                ManagedUserLearningActivity.Progress = averageProgress;
                ManagedUserLearningActivity.Save();
            }
        }

		/// <summary>
		/// Selects top-level Video assets, counts them, and numbers them from 1 in list order.
		/// Dictionary.Add throws ArgumentException if an asset ID appears twice.
		/// </summary>
		private void SetVideoAssetDetailCount()
		{
			IDAssetVideoToCountMap = new Dictionary<int, int>();

			var listVideoAsset = ActivityAssetList.Where(x => x.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Video && !x.ParentLearningActivityAssetID.HasValue).ToList();
			CountVideoAsset = listVideoAsset.Count();

			int count = 0;
			foreach (var eachVideoAsset in listVideoAsset)
			{
				// count + 1 makes the numbering 1-based; for three videos with IDs 40, 12 and 7,
				// the map is 40→1, 12→2, 7→3.
				IDAssetVideoToCountMap.Add(eachVideoAsset.LearningActivityAssetID, count + 1);
				count++;
			}
		}

		/// <summary>
		/// Same numbering scheme for top-level assets that are not Text, EPub or WebBased, such as
		/// videos, PDFs and images. A list made of a Text, a Video and a PDF gives the video 1 and
		/// the PDF 2.
		/// </summary>
		private void SetNonTextAssetDetailCount()
		{
			IDAssetNonTextToCountMap = new Dictionary<int, int>();

			var listAsset = ActivityAssetList.Where(x => x.LearningActivityAssetTypeID != (int)LearningActivityAsset.EnumiLearningActivityAssetType.Text 
			                                             && x.LearningActivityAssetTypeID != (int)LearningActivityAsset.EnumiLearningActivityAssetType.EPub
			                                             && x.LearningActivityAssetTypeID != (int)LearningActivityAsset.EnumiLearningActivityAssetType.WebBased
			                                             && !x.ParentLearningActivityAssetID.HasValue).ToList();
			CountAssetNonText = listAsset.Count();

			int count = 0;
			foreach (var eachAsset in listAsset)
			{
				IDAssetNonTextToCountMap.Add(eachAsset.LearningActivityAssetID, count + 1);
				count++;
			}
		}

        /// <summary>
        /// Used by the activity-level constructor. It keeps only assets with no
        /// LearningActivityModuleID, then applies the phase filter chosen by LearningContentType.
        /// </summary>
        private List<LearningActivityAsset> GetLearningActivityAssetToDisplayList()
        {
            List<LearningActivityAsset> ListActivityAssetToDisplay = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(LearningActivityToDisplay.LearningActivityID);
            if (LearningContentType == ContentType.LearningContent)
            {
                ListActivityAssetToDisplay = ListActivityAssetToDisplay.Where(x => x.IsInPhase1 && !x.LearningActivityModuleID.HasValue).ToList();
            }
            else
            {
                ListActivityAssetToDisplay = ListActivityAssetToDisplay.Where(x => x.IsInPhase2 && !x.LearningActivityModuleID.HasValue).ToList();
            }

            return ListActivityAssetToDisplay;
        }

        /// <summary>
        /// Activity scope drops module assets. Module scope drops assets that belong to a section.
        /// Section scope applies only the phase filter. An unmatched value returns the empty list
        /// created at the start.
        /// </summary>
        private List<LearningActivityAsset> GetLearningActivityAssetToDisplayList(GetAssetBy aGetAssetBy)
        {
            List<LearningActivityAsset> listActivityAssetToDisplay = new List<LearningActivityAsset>();
            if (aGetAssetBy == GetAssetBy.Activity)
            {
                listActivityAssetToDisplay = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(LearningActivityToDisplay.LearningActivityID);
                if (LearningContentType == ContentType.LearningContent)
                {
                    listActivityAssetToDisplay = listActivityAssetToDisplay.Where(x => x.IsInPhase1 && !x.LearningActivityModuleID.HasValue).ToList();
                }
                else
                {
                    listActivityAssetToDisplay = listActivityAssetToDisplay.Where(x => x.IsInPhase2 && !x.LearningActivityModuleID.HasValue).ToList();
                }
            }
            else if (aGetAssetBy == GetAssetBy.Module)
            {
                // LearningModuleID.Value throws InvalidOperationException when the ID is null; the
                // constructor only chooses Module scope when it has a value.
                listActivityAssetToDisplay = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityModuleID(LearningModuleID.Value);

                if (LearningContentType == ContentType.LearningContent)
                {
                    listActivityAssetToDisplay = listActivityAssetToDisplay.Where(x => x.IsInPhase1 && !x.LearningActivityModuleSectionID.HasValue).ToList();
                }
                else
                {
                    listActivityAssetToDisplay = listActivityAssetToDisplay.Where(x => x.IsInPhase2 && !x.LearningActivityModuleSectionID.HasValue).ToList();
                }
            }
            else if (aGetAssetBy == GetAssetBy.ModuleSection)
            {
                // Same precondition as the module branch, for LearningModuleSectionID.
                listActivityAssetToDisplay = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityModuleSectionID(LearningModuleSectionID.Value);

                if (LearningContentType == ContentType.LearningContent)
                {
                    listActivityAssetToDisplay = listActivityAssetToDisplay.Where(x => x.IsInPhase1).ToList();
                }
                else
                {
                    listActivityAssetToDisplay = listActivityAssetToDisplay.Where(x => x.IsInPhase2).ToList();
                }
            }

            return listActivityAssetToDisplay;
        }

        /// <summary>
        /// Replaces the history list, so the next read of UnviewedAssetList reflects the new rows.
        /// </summary>
        public void SetActivityAssetHistoryList(List<LearningActivityAssetViewHistory> aActivityAssetHistoryList)
        {
            ActivityAssetHistoryList = aActivityAssetHistoryList;
        }

        /// <summary>
        /// Marks every Text or EPub asset in ActivityAssetList, supporting ones included, as
        /// finished for this user. It reuses an existing history row or creates one, saves all rows
        /// together, then runs the phase completion check that matches LearningContentType.
        /// </summary>
        public void MarkTextAssetAsComplete()
        {
            // Loads every history row of the user activity, not just those for listed assets, and
            // SaveAll later writes this whole list back.
            var allAssetViewHistoryForUserActivity = LearningActivityAssetViewHistory.GetLearningActivityAssetViewHistorysByUserLearningActivityID(ManagedUserLearningActivity.UserLearningActivityID);
            int assetMarkedComplete = 0;
            // The list the screen shows: the activity's, or the module's or section's.
            var allAssetDisplayed = ActivityAssetList;

            foreach (LearningActivityAsset _activityAsset in allAssetDisplayed)
            {
                if (_activityAsset.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Text || _activityAsset.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.EPub)
                {
                    // Counts matching assets, not changed rows, so any Text or EPub asset in the
                    // list causes a save even if it was already finished.
                    assetMarkedComplete++;
                    LearningActivityAssetViewHistory activityAssetView = allAssetViewHistoryForUserActivity.Where(x => x.LearningActivityAssetID == _activityAsset.LearningActivityAssetID).FirstOrDefault();
                    if (activityAssetView == null)
                    {
                        // New rows are added to the same list so that SaveAll stores them along
                        // with the existing ones.
                        activityAssetView = new LearningActivityAssetViewHistory() { LearningActivityAssetID = _activityAsset.LearningActivityAssetID, UserLearningActivityID = ManagedUserLearningActivity.UserLearningActivityID };
                        allAssetViewHistoryForUserActivity.Add(activityAssetView);
                    }
					activityAssetView.HasFinished = true;
					activityAssetView.LastViewedTime = DateTime.UtcNow;
					// DoSync flags the row for SyncManager to push to the server.
					activityAssetView.DoSync = true;
                }
            }

            if (assetMarkedComplete > 0)
            {
                // Skipped when no Text or EPub asset is listed, which avoids a write that would
                // change nothing.
                LearningActivityAssetViewHistory.SaveAll(allAssetViewHistoryForUserActivity);
            }

            // Learning content runs the phase-1 check once per Text or EPub asset, while bonus
            // content runs a single phase-2 check.
            if (LearningContentType == ContentType.LearningContent)
            {
                foreach (LearningActivityAsset _activityAsset in allAssetDisplayed)
                {
                    if (_activityAsset.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Text || _activityAsset.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.EPub)
                    {
                        ManagedUserLearningActivity.CheckAndMarkPhase1Complete(_activityAsset);
                    }
                }
            }
            else if (LearningContentType == ContentType.BonusContent)
            {
                ManagedUserLearningActivity.CheckAndMarkPhase2Complete();
            }
        }

        /// <summary>
        /// Finds the current part by its PartType and opens the next part only when it is
        /// accessible; on the last part nothing happens. If no part matches, FindIndex returns -1,
        /// so with any parts present index 0 is the one checked.
        /// </summary>
        public void HandleProceedToNextSection(object sender, EventArgs e)
        {
            // Set the enum
            LearningActivity.ActivityPart _currentActivityPart;
            if (LearningContentType == ContentType.LearningContent)
            {
				_currentActivityPart = LearningActivity.ActivityPart.LearningContent;
            }
            else
            {
				_currentActivityPart = LearningActivity.ActivityPart.BonusContent;
            }

            List<ActivityPartDetailListData> _allParts = ActivityPartDetailListData.GetPartDetailDataList(LearningActivityToDisplay, ManagedUserLearningActivity);
            // LearningContent maps to the LearningContent part and any other content type maps to
            // BonusContent.
            int currentPartIndex = _allParts.FindIndex(x => x.PartType == _currentActivityPart);

            if (currentPartIndex < _allParts.Count - 1)
            {
                var nextPart = _allParts[currentPartIndex + 1];
                if (nextPart.IsAccessible)
                {
                    NavigationUtility.NavigateToLearningActivityPart(ManagedUserLearningActivity, nextPart, true);
                }
            }
        }

        /// <summary>
        /// The branch follows CurrentStateActivityDocument. Every branch ends by dismissing the
        /// screen, and afterwards a sync push starts in the background.
        /// </summary>
        public void HandleMarkAsCompleted(object sender, EventArgs e)
        {
            if (CurrentStateActivityDocument == CurrentState.Activity)
            {
                // The screen is dismissed and the completion dialog is shown whether or not
                // CompleteLearning ran.
                if (ManagedUserLearningActivity.CheckPhase1LearningCompletionEligibility(false))
                {
                    ManagedUserLearningActivity.CompleteLearning();
                }

                NavigationUtility.DismissCurrentController(true);

                // Only one message is shown, checked in this order: post exam first, then
                // evaluation questions, then congratulations.
                if (LearningActivityToDisplay.PostExamID != null)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.LearningCompleted, LanguageManager.LocalizedInstruction.PleaseProceedToWorkOnYourPostExam("Post-Test"), LanguageManager.LocalizedButton.OK);
                }
                else if (LearningActivityToDisplay.EvaluationQuestionCount > 0)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.LearningCompleted, LanguageManager.LocalizedInstruction.PleaseProceedToFillActivityEvaluation, LanguageManager.LocalizedButton.OK);
                }
                else
                {
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.LearningCompleted, LanguageManager.LocalizedInstruction.CongratulationYouCompletedActivity, LanguageManager.LocalizedButton.OK);
                }
            }
            else if (CurrentStateActivityDocument == CurrentState.Module)
            {
                // Looks the user's module record up again rather than using the UserLearningModule
                // field.
                var _userLearningModule = UserLearningActivityModule.GetFirstUserLearningActivityModuleByLearningModuleIDAndUserLearningActivityID(LearningModule.LearningActivityModuleID, ManagedUserLearningActivity.UserLearningActivityID);
                _userLearningModule.CompleteModule();
                NavigationUtility.DismissCurrentController(true);
            }
            else if (CurrentStateActivityDocument == CurrentState.ModuleSection)
            {
                // This looks up the user's module record, not the section. The
                // section's own module ID is used to find it, and then its
                // UserLearningActivityModuleID selects the user's section record.
                var _userLearningModule = UserLearningActivityModule.GetFirstUserLearningActivityModuleByLearningModuleIDAndUserLearningActivityID(LearningModuleSection.LearningActivityModuleID, ManagedUserLearningActivity.UserLearningActivityID);
                // Completes the user's section record found through the module record above.
                var _userLearningModuleSection = UserLearningActivityModuleSection.GetFirstUserLearningActivityModuleSectionByUserLearningActivityModuleIDAndLearningActivityModuleSectionID(_userLearningModule.UserLearningActivityModuleID, LearningModuleSection.LearningActivityModuleSectionID);
                _userLearningModuleSection.CompleteModuleSection();
                NavigationUtility.DismissCurrentController(true);
            }
			// The push runs on a thread-pool task that is not awaited, so this handler returns
			// before the push finishes, and any exception stays inside that task.
			Task.Run(async () => { await SyncManager.PushAllDoSyncData(); });
        }

		/// <summary>
		/// Dispatches a tapped asset by its type to the matching viewer, and for most opened types
		/// records the view time on ManagedUserLearningActivity.
		/// </summary>
		public void ActivityDocumentListItemClicked(LearningActivityAsset aSelectedData, UserLearningActivity aManagedUserLearningActivity)
		{
			// A video or web link with no local AssetPath needs a network connection; when offline
			// the user sees an alert and nothing opens.
			if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Video || aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.WebLink)
			{
				if (string.IsNullOrEmpty(aSelectedData.AssetPath) && !CrossConnectivity.Current.IsConnected)
				{
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.NoConnection, LanguageManager.LocalizedInstruction.PleaseConnectInternetToStream, LanguageManager.LocalizedButton.OK);

					CurrentlyPlayingAsset = null;
					return;
				}
			}

			if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Video || aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.WebLink)
			{
				if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Video)
				{
					// Matches the substrings case-sensitively; YouTube links open in the generic
					// web view.
					if (aSelectedData.AssetDownloadURL.Contains("youtube") || aSelectedData.AssetDownloadURL.Contains("youtu.be"))
					{
						NavigationUtility.NavigateToGenericWebView(aSelectedData.AssetName, aSelectedData.AssetDownloadURL);
					}
					else if (string.IsNullOrEmpty(aSelectedData.Caption))
					{
						// This is the only place CurrentlyPlayingAsset gets a non-null value.
						CurrentlyPlayingAsset = aSelectedData;
						NavigationUtility.NavigateToVideoModalView(aSelectedData, ManagedUserLearningActivity);
					}
					else
					{
						// The detail screen gets the aManagedUserLearningActivity parameter, while
						// the other navigations use the ManagedUserLearningActivity property.
						NavigationUtility.NavigateToActivityDocumentDetailScreen(aSelectedData, aManagedUserLearningActivity);
					}
				}
				else
				{
					NavigationUtility.NavigateToActivityDocumentDetailScreen(aSelectedData, aManagedUserLearningActivity);
				}
				// Runs for every video and web-link path, including YouTube.
				ManagedUserLearningActivity.MarkAssetViewedTime(aSelectedData);
			}
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.SCORM)
			{
				SCORMModule scormModuleData = SCORMModule.GetScormModuleByLearningActivityAssetID(aSelectedData.LearningActivityAssetID);
				// Without the user's SCORM record the asset does not open, and no view time is
				// recorded.
				UserSCORMModule userSCORMModuleData = UserSCORMModule.GetUserSCORMModuleByLearningActivityAssetIDAndUserLearningActivityID(aSelectedData.LearningActivityAssetID, ManagedUserLearningActivity.UserLearningActivityID);

				if (userSCORMModuleData != null)
				{
					NavigationUtility.PresentSCORMViewerScreen(ManagedUserLearningActivity, scormModuleData);
					CurrentlyPlayingAsset = null;
					ManagedUserLearningActivity.MarkAssetViewedTime(aSelectedData);
				}
				else
				{
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.CannotOpenFile, LanguageManager.LocalizedInstruction.FIleCannotOpenDueTechnicalIssue(aSelectedData.AssetName), LanguageManager.LocalizedButton.OK);
				}
			}
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Text)
			{
				// Text assets open nothing and record no view time.
				CurrentlyPlayingAsset = null;

			}
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.WebBased || aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.EPub)
			{
				// WebBased and EPub assets open from their local AssetPath rather than from the
				// download URL.
				NavigationUtility.NavigateToGenericWebView(aSelectedData.AssetName, aSelectedData.AssetPath);
				CurrentlyPlayingAsset = null;
				ManagedUserLearningActivity.MarkAssetViewedTime(aSelectedData);
			}
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.PDF)
			{
				NavigationUtility.NavigateToPDFWebView(aSelectedData, UserToDisplay);
				CurrentlyPlayingAsset = null;
				ManagedUserLearningActivity.MarkAssetViewedTime(aSelectedData);
			}
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Image)
			{
				NavigationUtility.NavigateToImageModalView(aSelectedData, ManagedUserLearningActivity);
				CurrentlyPlayingAsset = null;
				ManagedUserLearningActivity.MarkAssetViewedTime(aSelectedData);
			}
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Document)
			{
				// Path.GetExtension keeps the leading dot, and ToLower makes the match
				// case-insensitive; for example "Guide.PDF" gives ".pdf".
				if (DownloadableAssetDetailViewModel.SupportedExtension.Contains(Path.GetExtension(aSelectedData.AssetDownloadURL).ToLower()))
				{
					NavigationUtility.NavigateToDownloadableAssetDetailView(aSelectedData, ManagedUserLearningActivity);
					CurrentlyPlayingAsset = null;
					ManagedUserLearningActivity.MarkAssetViewedTime(aSelectedData);
				}
				else
				{
					CurrentlyPlayingAsset = null;

                    // Zip files get their own message; every other unsupported extension gets the
                    // generic incompatible-file message.
                    if (Path.GetExtension(aSelectedData.AssetDownloadURL).ToLower() == ".zip")
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ZipDownloadNotSupported, LanguageManager.LocalizedInstruction.ZipCannotDownloadedOnMobileDevice, LanguageManager.LocalizedButton.OK);
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.IncompatibleFileDetected, LanguageManager.LocalizedInstruction.IncompatibleFileDetected, LanguageManager.LocalizedButton.OK);
                    }
				}
			}
			else
			{
				// Any type not handled above gets the incompatible-file alert.
				CurrentlyPlayingAsset = null;
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.IncompatibleFileDetected, LanguageManager.LocalizedInstruction.IncompatibleFileDetected, LanguageManager.LocalizedButton.OK);
			}
		}

		/// <summary>
		/// Formats the stored MB size, then asks for confirmation before DeleteLocalAssets runs.
		/// Above 1024 MB it shows GB with one decimal, so 2048 becomes "2.0". Below 1 MB it shows
		/// the less-than-one text. Below 10 MB it shows one decimal, so 3.456 becomes "3.5".
		/// Otherwise it shows whole MB, so 123.6 becomes "124". Exactly 1024 shows as "1024" MB.
		/// </summary>
		public void DeleteLocalAssetsConfirmation()
		{
			string sizeInText;
			double rawDownloadedSize = this.ActivityDownloadedSizeInMB;
			if (rawDownloadedSize > 1024)
			{
				sizeInText = LanguageManager.LocalizedWord.LearningActivitySizeInGB(string.Format("{0:0.0}", rawDownloadedSize / 1024));
			}
			else if (rawDownloadedSize < 1)
			{
				sizeInText = LanguageManager.LocalizedWord.LearningActivitySizeLessThanOneMB;
			}
			else if (rawDownloadedSize < 10)
			{
				sizeInText = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0.0}", rawDownloadedSize));
			}
			else
			{
				sizeInText = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0}", rawDownloadedSize));
			}

            // Replace turns a literal backslash-n in the localized text into a real line break.
            // The destructive button runs DeleteLocalAssets, and Cancel does nothing.
            DialogUtility.ShowAlertDialogWithDestructiveButton(LanguageManager.LocalizedWord.DeleteConfirmation, LanguageManager.LocalizedInstruction.DeleteCourse(sizeInText).Replace("\\n", "\n"), LanguageManager.LocalizedWord.Delete, LanguageManager.LocalizedButton.Cancel, () => DeleteLocalAssets(), () => { });
		}

		/// <summary>
		/// Deletes the activity's local files, clears the download manager cache, closes the screen
		/// and confirms with the activity title.
		/// </summary>
		public void DeleteLocalAssets()
		{
			this.LearningActivityToDisplay.DeleteLocalAsset(true, false, true);
            Utility.ClearAllDownloadManagerCache();

			NavigationUtility.DismissCurrentController(true);

			DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DeleteSuccessful, LanguageManager.LocalizedInstruction.DeleteSuccessful(this.LearningActivityToDisplay.Title), LanguageManager.LocalizedButton.OK);
		}


        #endregion


    }

}
