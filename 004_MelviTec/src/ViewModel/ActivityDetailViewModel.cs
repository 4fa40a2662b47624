/*
 * Builds the screen state for one user's enrolment in a learning activity and handles that
 * screen's actions. The constructor loads the user, the activity, the optional catalog entry and
 * the activity's descendants, then calls LoadViewModelData. LoadViewModelData fills the progress,
 * colour, banner, section, tab, asset and live-session properties; RefreshData reruns it. The
 * remaining methods consume that state: credit text, asset search, opening an asset by type,
 * deleting downloads, and starting a credit request or evaluation. The nested
 * LiveCourseSessionDetail pairs each live session with the user's registration for it, if any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;
using Plugin.Connectivity;

namespace MelviTec.ViewModel
{
    public class ActivityDetailViewModel
    {
		/// <summary>
		/// Chosen in LoadViewModelData from the user's activity status: Failed and Completed follow
		/// the status, and every other status shows the percentage text.
		/// </summary>
		public enum ActivityProgressDisplayType
		{
			Completed,
			Failed,
			Text
		}

		/// <summary>
		/// LoadViewModelData adds these to ActivityDetailTableViewSectionList in declaration order;
		/// only ActivityInfo is added every time.
		/// </summary>
		public enum ActivityDetailTableViewSection
		{
			MessageBanner,
			CoverImage,
			ActivityInfo
		}

		/// <summary>
		/// Hex colour strings shared by the progress display and the bar background properties.
		/// </summary>
		const string c_redIslandColor = "#D10000";
		const string c_greenIslandColor = "#5DA909";
		const string c_islandDarkGreyColor = "#616161";

		public User User
		{
			get;
			private set;
		}

		public LearningActivity LearningActivity
		{
			get;
			private set;
		}

		public UserLearningActivity UserLearningActivity
		{
			get;
			private set;
		}

		public UserLearningActivityCatalog UserLearningActivityCatalog
		{
			get;
			private set;
		}

		/// <summary>
		/// Every part of the activity, as returned by
		/// ActivityPartDetailListData.GetPartDetailDataList; it drives the saved progress and the
		/// Course tab.
		/// </summary>
		public List<ActivityPartDetailListData> ActivityPartDataList
		{
			get;
			private set;
		}

		/// <summary>
		/// The parts shown in the list, which can be fewer than ActivityPartDataList because
		/// evaluation parts are removed for engagement-time-based credit.
		/// </summary>
		public List<ActivityPartDetailListData> VisibleActivityPartDataList
		{
			get;
			private set;
		}

		public List<LiveCourseSessionDetail> LiveCourseSessionDetailList
		{
			get;
			private set;
		}

		public string CourseTitle
		{
			get
			{
				return LearningActivity.Title;
			}
		}

		public string CourseSubtitle
		{
			get
			{
				return LearningActivity.SimplifiedSubtitleDisplay;
			}	
		}

		public ActivityProgressDisplayType ActivityProgressCenterDisplay
		{
			get;
			private set;
		}

		public string ActivityProgressCenterDisplayBackgroundColor
		{
			get;
			private set;
		}

		public string ActivityProgressBarColor
		{
			get;
			private set;
		}

		/// <summary>
		/// Fraction from 0 to 1 of visible parts that are complete; this is separate from the
		/// averaged progress saved on UserLearningActivity.
		/// </summary>
		public float ActivityProgress
		{
			get;
			private set;
		}

		public string ActivityProgressText
		{
			get;
			private set;
		}

		const string c_claimedKeyword = "Claimed";
		const string c_waivedKeyword = "Waived";

		public string ClaimedKeyword
		{
			get
			{
				return c_claimedKeyword;
			}
		}

		public string WaivedKeyword
		{
			get
			{
				return c_waivedKeyword;
			}
		}

		public string NoCreditKeyword
		{
			get
			{
				return LanguageManager.LocalizedWord.NoCredits;
			}
		}

		/// <summary>
		/// Taken from UserLearningActivity.CheckUserActivityManualCreditClaimEligibility on each
		/// load.
		/// </summary>
		public bool DoDisplayCreditRequestButton
		{
			get;
			private set;
		}

		public enum ActivityInfoTabs
		{
			EventDetail,
			Course,
			NoContent
		}

		/// <summary>
		/// Holds at least one entry after a load, because NoContent is added when nothing else is.
		/// </summary>
		public List<ActivityInfoTabs> ActivityInfoTabList
		{
			get;
			private set;
		}

		public List<ActivityDetailTableViewSection> ActivityDetailTableViewSectionList
		{
			get;
			private set;
		}

		/// <summary>
		/// Index into ActivityInfoTabList; set to 0 only in the constructor, so it keeps its value
		/// across RefreshData.
		/// </summary>
		public int SelectedActivityInfoTabIndex
		{
			get;
			set;
		}

		public string IncompleteProgressBarBackgroundColor
		{
			get
			{
				return "#BCD0D0D0";
			}
		}

		public string CompleteProgressBarBackgroundColor
		{
			get
			{
				return c_greenIslandColor;
			}
		}

		public string FailedProgressBarBackgroundColor
		{
			get
			{
				return c_redIslandColor;
			}
		}

		public string RelativePathCoverImage
		{
			get;
			private set;
		}

		/// <summary>
		/// True when the activity has an evaluation part the user has not finished;
		/// HandleRequestCreditClicked then opens the evaluation instead of the credit request.
		/// </summary>
		public bool DoShowEvaluationBeforeCredit
		{
			get;
			private set;
		}

		public string SearchBarPlaceholder
		{
			get
			{
				return LanguageManager.LocalizedWord.SearchAsset;
			}
		}

		public string ActivityBannerMessageHtml
		{
			get;
			private set;
		}

		public enum BannerStyle
		{
			Successful,
			Failure
		}

		public BannerStyle ActivityBannerStyle
		{
			get;
			private set;
		}

		/// <summary>
		/// All descendants of the root activity, loaded once in the constructor; PerformSearch
		/// walks it to build each asset's parent chain, and RefreshData does not reload it.
		/// </summary>
		private List<LearningActivity> CurrentLearningActivityChildList
		{
			get;
			set;
		}

		/// <summary>
		/// The user, activity and child list are read by ID from aUserLearningActivity, so the data
		/// loaded here matches that record's user and activity.
		/// </summary>
		public ActivityDetailViewModel(UserLearningActivity aUserLearningActivity)
		{
			this.UserLearningActivity = aUserLearningActivity;
			this.User = User.GetUserByUserID(aUserLearningActivity.UserID);
			this.LearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);
			// Can be null when there is no catalog record; ActivityCreditInfo then falls back to
			// the activity's own credit summary.
			UserLearningActivityCatalog = UserLearningActivityCatalog.GetFirstUserLearningActivityCatalogByUserIDAndLearningActivityID(User.UserID, aUserLearningActivity.LearningActivityID);

			var allChildIDList = BusinessModel.LearningActivity.GetAllChildLearningActivityIDListByRootID(aUserLearningActivity.LearningActivityID);

			CurrentLearningActivityChildList = BusinessModel.LearningActivity.GetLearningActivitysByLearningActivityIDList(allChildIDList);
			SelectedActivityInfoTabIndex = 0;

			LoadViewModelData();
		}

		/// <summary>
		/// Recomputes every derived property from the stored records, and also writes the averaged
		/// part progress back to UserLearningActivity when it has changed.
		/// </summary>
		public void LoadViewModelData()
		{
			LearningActivity learningActivityToGetClosestParentWithCoverImage = this.LearningActivity;
			RelativePathCoverImage = learningActivityToGetClosestParentWithCoverImage.CoverImageFilePath;

			// Walks up the parent chain until a cover path is non-empty and the file exists on
			// disk, or the root is reached; if none qualifies, the path is left at the root's own
			// value, which may be empty or missing.
			while ((string.IsNullOrEmpty(RelativePathCoverImage) || !System.IO.File.Exists(FileUtility.GetAbsoluteFilePath(RelativePathCoverImage))) 
				&& learningActivityToGetClosestParentWithCoverImage.ParentID.HasValue)
			{
				learningActivityToGetClosestParentWithCoverImage = LearningActivity.GetLearningActivityByLearningActivityID(learningActivityToGetClosestParentWithCoverImage.ParentID.Value);
				RelativePathCoverImage = learningActivityToGetClosestParentWithCoverImage.CoverImageFilePath;
			}
						
			// Reset first so a refresh clears a banner when the completion message no longer
			// applies.
			ActivityBannerMessageHtml = null;

			if (!string.IsNullOrEmpty(LearningActivity.CustomCompletionMessage) && UserLearningActivity.DoDisplayCompletionMessage)
			{
				ActivityBannerMessageHtml = LearningActivity.CustomCompletionMessage;
			}

			ActivityPartDataList = ActivityPartDetailListData.GetPartDetailDataList(LearningActivity, UserLearningActivity);

			double progress = 0;
			// Average throws on an empty sequence, so an activity with no parts stays at progress
			// 0.
			if(ActivityPartDataList.Count > 0)
			{
				progress = ActivityPartDataList.Select(x =>
				{
					return x.Progress;
				}).Average();
			}

			// Saves only when the value differs, so repeated loads or refreshes do not write the
			// record again.
			if(UserLearningActivity.Progress != progress)
			{
				UserLearningActivity.Progress = progress;
				UserLearningActivity.Save();
			}

			VisibleActivityPartDataList = ActivityPartDataList;

			//...hide the Evaluation part in the Course View, as Evaluation is mandatory to complete before the User can claim credit
			if(LearningActivity.DoEngagementTimeBasedCredit)
			{
				// Filtering only the visible list keeps the evaluation in ActivityPartDataList, so
				// it still counts toward saved progress and toward hasEvaluationPart below.
				VisibleActivityPartDataList = VisibleActivityPartDataList.Where(x =>
				{
					return x.PartType != LearningActivity.ActivityPart.Evaluation;
				}).ToList();
			}
		

			ActivityDetailTableViewSectionList = new List<ActivityDetailTableViewSection>();

			int numberOfActivityPartsComplete = VisibleActivityPartDataList.Where(x =>
			{
				return x.IsComplete;
			}).Count();

			int numberOfActivityPartsFailed = VisibleActivityPartDataList.Where(x =>
			{
				return x.IsFailed;
			}).Count();

			int numberOfActivityPartsTotal = VisibleActivityPartDataList.Count();

			// Colours follow the stored status, not the part counts; an in-progress activity gets
			// a dark grey centre with a green bar.
			if (UserLearningActivity.UserLearningActivityStatusID == UserLearningActivity.UserLearningActivityStatus.Failed)
			{
				ActivityProgressCenterDisplay = ActivityProgressDisplayType.Failed;

				ActivityProgressCenterDisplayBackgroundColor = c_redIslandColor;

				ActivityProgressBarColor = c_redIslandColor;
			}
			else if (UserLearningActivity.UserLearningActivityStatusID == UserLearningActivity.UserLearningActivityStatus.Completed)
			{
				ActivityProgressCenterDisplay = ActivityProgressDisplayType.Completed;

				ActivityProgressCenterDisplayBackgroundColor = c_greenIslandColor;

				ActivityProgressBarColor = c_greenIslandColor;
			}
			else
			{
				ActivityProgressCenterDisplay = ActivityProgressDisplayType.Text;

				ActivityProgressCenterDisplayBackgroundColor = c_islandDarkGreyColor;

				ActivityProgressBarColor = c_greenIslandColor;
			}

			// For example, 3 visible parts with 2 complete gives 2 / 3.0 ≈ 0.667, shown by the
			// "p0" format as about 67%; zero visible parts gives 0 instead of dividing by zero.
			ActivityProgress = numberOfActivityPartsTotal > 0 ? numberOfActivityPartsComplete/ (float)numberOfActivityPartsTotal : 0;
			ActivityProgressText = ActivityProgress.ToString("p0");
			
			bool hasEvaluationPart = ActivityPartDataList.Where(x =>
			{
				return x.PartType == LearningActivity.ActivityPart.Evaluation;
			}).Any();

			// Checks the full part list, because the visible list may already have dropped the
			// evaluation.
			DoShowEvaluationBeforeCredit = hasEvaluationPart && !UserLearningActivity.IsEvaluationCompleted;

			

			// Section order is fixed: banner, then cover image on phones only, then activity info.
			if(!string.IsNullOrEmpty(ActivityBannerMessageHtml))
			{
				this.ActivityDetailTableViewSectionList.Add(ActivityDetailTableViewSection.MessageBanner);
			}

			if(Utility.GetUserInterfaceIdiomIsPhone())
			{
				this.ActivityDetailTableViewSectionList.Add(ActivityDetailTableViewSection.CoverImage);
			}

			this.ActivityDetailTableViewSectionList.Add(ActivityDetailTableViewSection.ActivityInfo);

			this.DoDisplayCreditRequestButton = UserLearningActivity.CheckUserActivityManualCreditClaimEligibility(LearningActivity);

			// The descendant IDs are fetched again here, with the root appended last, so asset
			// search covers the root and every child.
			ParentAndAllChildIDList = LearningActivity.GetAllChildLearningActivityIDListByRootID(UserLearningActivity.LearningActivityID);
			//Append Root ID to List
			ParentAndAllChildIDList.Add(UserLearningActivity.LearningActivityID);
			ParentAndAllChildAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityIDList(ParentAndAllChildIDList);
			ActivityInfoTabList = new List<ActivityInfoTabs>();

			LiveCourseSessionDetailList = new List<LiveCourseSessionDetail>();
			// The EventDetail tab appears only for a live activity that has at least one session,
			// and it is added before Course so it comes first.
			if(LearningActivity.LearningActivityTypeID == LearningActivity.LearningActivityType.LiveLearningActivity)
			{
				List<LiveLearningActivitySession> currentLiveLearningActivitySessionList = LiveLearningActivitySession.GetLiveLearningActivitySessionsByLearningActivityID(LearningActivity.LearningActivityID);
				if(currentLiveLearningActivitySessionList.Count>0)
				{
					ActivityInfoTabList.Add(ActivityInfoTabs.EventDetail);

					List<UserLiveLearningActivitySessionRegistration> userLiveLearningActivitySessionRegistrationList = UserLiveLearningActivitySessionRegistration.GetUserLiveLearningActivitySessionRegistrationListByUserIDAndLearningActivityID(UserLearningActivity.UserID, UserLearningActivity.LearningActivityID);

					foreach(LiveLearningActivitySession _session in currentLiveLearningActivitySessionList)
					{
						// Null when the user has no registration for this session;
						// LiveCourseSessionDetail treats that as not registered.
						UserLiveLearningActivitySessionRegistration _userRegistrationSession = userLiveLearningActivitySessionRegistrationList.Where(x => x.LiveLearningActivitySessionID == _session.LiveLearningActivitySessionID).FirstOrDefault();
						LiveCourseSessionDetail current = new LiveCourseSessionDetail(_session, _userRegistrationSession);
						LiveCourseSessionDetailList.Add(current);
					}

				
				}
			}

			// Uses the full part list, so the Course tab still shows when the only part is a
			// hidden evaluation.
			if(ActivityPartDataList.Count > 0)
			{
				ActivityInfoTabList.Add(ActivityInfoTabs.Course);
			}

			if (ActivityInfoTabList.Count == 0)
			{
				ActivityInfoTabList.Add(ActivityInfoTabs.NoContent);
			}

		}

		/// <summary>
		/// Reruns the full load, including the cover lookup, the progress save and the session
		/// queries.
		/// </summary>
		public void RefreshData()
		{
			LoadViewModelData();
		}

		/// <summary>
		/// A locked part shows its lock reason and returns without navigating; any other action
		/// opens the part.
		/// </summary>
		public void HandleActionButtonClicked(ActivityPartDetailListData aActivityPartDetail)
		{
			if(aActivityPartDetail.Action == ActivityPartDetailListData.PartAction.Locked)
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.AccessLocked, aActivityPartDetail.PartLockedReason, LanguageManager.LocalizedButton.OK);
				return;
			}

			NavigationUtility.NavigateToLearningActivityPart(UserLearningActivity, aActivityPartDetail, false);
		}

		public void DeleteLocalAssetsConfirmation()
		{
			// The size is divided by 1024² to get megabytes. For example, 0.4 gives "< 1 MB", 5.4
			// gives "5.4 MB", 250.6 gives "251 MB" and 2048 gives "2.0 GB"; exactly 1024 is not
			// above 1024, so it shows as "1024 MB".
			double sizeInMegaBytes = LearningActivity.CalculateDownloadedLocalAssetSize(true) / (Math.Pow(1024, 2));

			string sizeDisplayText;
			if (sizeInMegaBytes > 1024)
			{
				double sizeInGigaBytes = sizeInMegaBytes / 1024;
				sizeDisplayText = string.Format("{0:0.0} GB", sizeInGigaBytes);
			}
			else if (sizeInMegaBytes < 1)
			{
				sizeDisplayText = "< 1 MB";
			}
			else if (sizeInMegaBytes < 10)
			{
				sizeDisplayText = string.Format("{0:0.0} MB", sizeInMegaBytes);
			}
			else
			{
				sizeDisplayText = string.Format("{0:0} MB", sizeInMegaBytes);
			}

			// Deletion runs only from the destructive button's callback; the cancel callback does
			// nothing.
			DialogUtility.ShowAlertDialogWithDestructiveButton(LanguageManager.LocalizedWord.DeleteConfirmation, LanguageManager.LocalizedInstruction.DeleteCourse(sizeDisplayText), LanguageManager.LocalizedWord.Delete, LanguageManager.LocalizedButton.Cancel, () =>
			{
				DeleteLocalAssets();
			},
			() =>
			{

			});
		}

		/// <summary>
		/// Deletes the downloaded assets of this activity and its descendants, clears the download
		/// manager cache, closes the current screen and then shows the success alert with the
		/// course title.
		/// </summary>
		public void DeleteLocalAssets()
		{
			LearningActivity.DeleteLocalAsset(aPerformRecursiveDeletion: true);
			Utility.ClearAllDownloadManagerCache();
			NavigationUtility.DismissCurrentController(true);
			DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DeleteSuccessful, LanguageManager.LocalizedInstruction.DeleteSuccessful(CourseTitle), LanguageManager.LocalizedButton.OK);
		}

		/// <summary>
		/// A null catalog falls back to the activity's credit summary; an empty label, or the
		/// literal "No Credits", becomes the localized no-credit word; any other label is returned
		/// as it is.
		/// </summary>
		public string ActivityCreditInfo
		{
			get
			{
				if(this.UserLearningActivityCatalog != null)
				{
					if(!string.IsNullOrEmpty(UserLearningActivityCatalog.CreditLabel))
					{
						if(UserLearningActivityCatalog.CreditLabel.Equals("No Credits"))
						{
							return LanguageManager.LocalizedWord.NoCredits;
						}
						else
						{
							return UserLearningActivityCatalog.CreditLabel;
						}
					}
					else
					{
						return LanguageManager.LocalizedWord.NoCredits;
					}
				}

				return LearningActivity.AvailableCreditSummary;
			}
		}

		/// <summary>
		/// Splits the credit text on commas and puts the credit earned so far in front of each
		/// unclaimed, unwaived entry. For example, 1000 seconds gives ceil(1000 / 900) = 2; with a
		/// scale setting of 0.5 that is 1, so "1.5 CE" becomes "1/1.5 CE", and "0.5 CE" becomes
		/// "0.5/0.5 CE" because earned credit is capped at the entry's maximum.
		/// </summary>
		public List<string> GetCreditList()
		{
			string[] CreditArray = this.ActivityCreditInfo.Split(",".ToCharArray());
			List<string> parsedActivityCreditList = CreditArray.Select(x =>
			{
				return x.Trim();
			}).ToList();

			float totalCreditEarned = 0;

			if (UserLearningActivity.TimeSpentInSeconds.HasValue)
			{
				int totalTimeSpentInSeconds = UserLearningActivity.TimeSpentInSeconds.Value;
				// Time under 15 minutes earns nothing; from 15 minutes on, each started 15-minute
				// block counts as one, so 900 seconds gives 1 and 901 gives 2.
				if(totalTimeSpentInSeconds >= 15 * 60)
				{
					double totalCreditCalculated = totalTimeSpentInSeconds / (15.0 * 60.0);
					totalCreditEarned = (float)Math.Ceiling(totalCreditCalculated);
				}
				
			}
			// The setting value is parsed with the invariant culture, so it must use a dot as the
			// decimal separator.
			var clientSetting = ClientSetting.GetClientSettingBySettingCode((int)Constant.ClientSetting.ClientSettingCode.CEUScale);
			float convertedClaimedCredit = totalCreditEarned * float.Parse(clientSetting.SettingValue, System.Globalization.CultureInfo.InvariantCulture);
			for (int i = 0; i < parsedActivityCreditList.Count(); i++)
			{
				// Entries containing Claimed or Waived are returned unchanged. The others must
				// start with a number followed by a space, because the text before the first space
				// is parsed as the maximum credit.
				if(!parsedActivityCreditList[i].Contains(ClaimedKeyword) && !parsedActivityCreditList[i].Contains(WaivedKeyword))
				{
					int trimSpaceIndex = parsedActivityCreditList[i].IndexOf(" ");
					string credit = parsedActivityCreditList[i].Substring(0, trimSpaceIndex);

					float actualMaximumCredit = float.Parse(credit, System.Globalization.CultureInfo.InvariantCulture);
										
					if (convertedClaimedCredit > actualMaximumCredit)
					{
						parsedActivityCreditList[i] = actualMaximumCredit.ToString() + "/" + parsedActivityCreditList[i];
					}
					else
					{
						parsedActivityCreditList[i] = convertedClaimedCredit.ToString() + "/" + parsedActivityCreditList[i];
					}
				}
			}
			return parsedActivityCreditList;
		}

		public string AssetSearchKeywordText
		{
			get;
			private set;
		}

		public List<int> ParentAndAllChildIDList
		{
			get;
			private set;
		}

		public List<LearningActivityAsset> ParentAndAllChildAssetList
		{
			get;
			private set;
		}

		public List<LearningActivityAsset> AssetSearchResultList
		{
			get;
			private set;
		}

		/// <summary>
		/// The keyword is lower-cased and matched as a substring of each asset's name or caption;
		/// an empty or null keyword returns every asset. Each result is paired with a chain of
		/// activities that starts at the asset's own activity and ends at the root.
		/// </summary>
		public List<LearningActivityAssetWithActivityHierarchy> PerformSearch(string aAssetSearchKeywordText)
		{
			AssetSearchKeywordText = aAssetSearchKeywordText;

			if(!string.IsNullOrEmpty(AssetSearchKeywordText))
			{
				AssetSearchKeywordText = AssetSearchKeywordText.ToLower();
				// Both AssetName and Caption are lower-cased here, so neither may be null for any
				// asset in the list.
				AssetSearchResultList = ParentAndAllChildAssetList.Where(x => x.AssetName.ToLower().Contains(AssetSearchKeywordText) || x.Caption.ToLower().Contains(AssetSearchKeywordText)).ToList();
			}
			else
			{
				AssetSearchResultList = ParentAndAllChildAssetList;
			}

			var resultList = new List<LearningActivityAssetWithActivityHierarchy>();

			foreach(var _currentAsset in AssetSearchResultList)
			{
				List<LearningActivity> _currentChildLearningActivityHierarchy = new List<LearningActivity>();

				// An asset on the root activity gets a chain holding only the root.
				if(_currentAsset.LearningActivityID == LearningActivity.LearningActivityID)
				{
					_currentChildLearningActivityHierarchy.Add(LearningActivity);
				}
				else
				{
					// For a child asset, the chain follows ParentID through the cached descendants
					// until it reaches the root's direct child, and then the root is appended; for
					// example, grandchild, then child, then root.
					var _learningActivityToAdd = CurrentLearningActivityChildList.Where(x => x.LearningActivityID == _currentAsset.LearningActivityID).FirstOrDefault();
					if(_learningActivityToAdd != null)
					{
						_currentChildLearningActivityHierarchy.Add(_learningActivityToAdd);
						while(_learningActivityToAdd.ParentID != LearningActivity.LearningActivityID)
						{
							_learningActivityToAdd = CurrentLearningActivityChildList.Where(x => x.LearningActivityID == _learningActivityToAdd.ParentID).FirstOrDefault();
							_currentChildLearningActivityHierarchy.Add(_learningActivityToAdd);
						}
						_currentChildLearningActivityHierarchy.Add(LearningActivity);

					}
					else
					{
						// Searching fails with this exception when an asset belongs to an activity
						// that is neither the root nor among the descendants loaded in the
						// constructor.
						throw new Exception("Cannot Find Learning Activity To Create LearningActivity Hierarchy in Asset Search");
					}


				}

				var result = new LearningActivityAssetWithActivityHierarchy(_currentAsset, _currentChildLearningActivityHierarchy);
				resultList.Add(result);
			}

			return resultList;
		}

		/// <summary>
		/// Result item for PerformSearch: one asset plus its activity chain, which runs from the
		/// nearest activity to the root.
		/// </summary>
		public class LearningActivityAssetWithActivityHierarchy
		{
			public LearningActivityAsset CurrentAsset
			{
				get;
				private set;
			}

			public List<LearningActivity> ActivityHierarchy
			{
				get;
				private set;
			}

			public LearningActivityAssetWithActivityHierarchy(LearningActivityAsset aCurrentAsset, List<LearningActivity> activityHierarchy)
			{
				CurrentAsset = aCurrentAsset;
				ActivityHierarchy = activityHierarchy;
			}
		}



		/// <summary>
		/// Opens the selected asset by type and records it as viewed only after a viewer was
		/// opened; alert-only outcomes and Text assets do not mark it viewed.
		/// </summary>
		public void ActivityDocumentListItemClicked(LearningActivityAsset aSelectedData)
		{
			// Looks up the enrolment record for the asset's own activity, which may be a child,
			// rather than using the root's UserLearningActivity.
			UserLearningActivity currentUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(User.UserID, aSelectedData.LearningActivityID);

			//LearningActivityAssetTypeID = 3 (Video), 4(Document View from Knowledge Checks)
			if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Video || (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.WebLink))
            {
				// An empty AssetPath is treated as not downloaded; only then is the connection
				// checked, and the method returns before anything is marked viewed.
				if(string.IsNullOrEmpty(aSelectedData.AssetPath) && !CrossConnectivity.Current.IsConnected)
				{
					//Not Yet Downloaded, No connection, prompt user
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.NoConnection, LanguageManager.LocalizedInstruction.PleaseConnectInternetToStream, LanguageManager.LocalizedButton.OK);
					return;
				}
            }

            //DO CHECKS FIRST BEFORE MARKING ASSET AS VIEWED!

			//LearningActivityAssetTypeID = 3 (Video), 4(Document View from Knowledge Checks)
			if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Video || aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.WebLink)
			{
				// A video whose download URL contains either "youtube" or "youtu.be" opens in the
				// generic web view using that URL.
				if(aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Video && (aSelectedData.AssetDownloadURL.Contains("youtube") || aSelectedData.AssetDownloadURL.Contains("youtu.be")))
				{
					//Youtube videos are opened in a web view
					NavigationUtility.NavigateToGenericWebView(aSelectedData.AssetName, aSelectedData.AssetDownloadURL, false);
				}
				else
				{
					//Videos with captions open the shared document detail screen
					if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Video && string.IsNullOrEmpty(aSelectedData.Caption))
					{
						NavigationUtility.NavigateToVideoModalView(aSelectedData, currentUserLearningActivity, false);
					}
					else
					{
						NavigationUtility.NavigateToActivityDocumentDetailScreen(aSelectedData, currentUserLearningActivity, false);
					}
				   
				}
				currentUserLearningActivity.MarkAssetViewedTime(aSelectedData);
			}
			//LearningActivityAssetTypeID = 10 (SCORM)
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.SCORM)
			{
				// The SCORM module is looked up by the asset's ID and shown for the child-level
				// enrolment record.
				SCORMModule currentScormModule = SCORMModule.GetScormModuleByLearningActivityAssetID(aSelectedData.LearningActivityAssetID);
				NavigationUtility.PresentSCORMViewerScreen(currentUserLearningActivity, currentScormModule);

				currentUserLearningActivity.MarkAssetViewedTime(aSelectedData);
			}
			//LearningActivityAssetTypeID = 7(Live Event)
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Text)
			{

			}
			//LearningActivityAssetTypeID = 9(URL)
			//LearningActivityAssetTypeID = 11(Certificate etc)
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.EPub || aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.WebBased)
			{
				// These types open AssetPath, not AssetDownloadURL, in the web view.
				NavigationUtility.NavigateToGenericWebView(aSelectedData.AssetName, aSelectedData.AssetPath, false);
				currentUserLearningActivity.MarkAssetViewedTime(aSelectedData);
			}
			//LearningActivityAssetTypeID = 1(Document PDF)
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.PDF)
			{
				NavigationUtility.NavigateToPDFWebView(aSelectedData, User, false);
				currentUserLearningActivity.MarkAssetViewedTime(aSelectedData);
			}
			//LearningActivityAssetTypeID = 2(Image)
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Image)
			{
				NavigationUtility.NavigateToImageModalView(aSelectedData, currentUserLearningActivity, false);
				currentUserLearningActivity.MarkAssetViewedTime(aSelectedData);
			}
			//LearningActivityAssetTypeID = 5(Download)
			else if (aSelectedData.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Document)
			{
				// The extension is read from the download URL and lower-cased before the check, so
				// ".PDF" and ".pdf" are treated alike.
				if (DownloadableAssetDetailViewModel.SupportedExtension.Contains(System.IO.Path.GetExtension(aSelectedData.AssetDownloadURL).ToLower()))
				{
					NavigationUtility.NavigateToDownloadableAssetDetailView(aSelectedData, currentUserLearningActivity, false);
					currentUserLearningActivity.MarkAssetViewedTime(aSelectedData);
				}
				else
				{
					// Zip files get their own message; any other unsupported extension gets the
					// generic incompatible-file alert.
					if (System.IO.Path.GetExtension(aSelectedData.AssetDownloadURL).ToLower() == ".zip")
					{
						DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ZipDownloadNotSupported, LanguageManager.LocalizedInstruction.ZipCannotDownloadedOnMobileDevice, LanguageManager.LocalizedButton.OK);
					}
					else
					{
						//Unsupported file extension for download will result in alert message
						DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.IncompatibleFileDetected, LanguageManager.LocalizedInstruction.IncompatibleFileDetected, LanguageManager.LocalizedButton.OK);
					}
				}
			}
			else
			{
				//Unsupported File Type will be showed too
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.IncompatibleFileDetected, LanguageManager.LocalizedInstruction.IncompatibleFileDetected, LanguageManager.LocalizedButton.OK);
			}
		}

		/// <summary>
		/// When an unfinished evaluation part exists, the user is sent to the evaluation first;
		/// otherwise the credit request view opens directly.
		/// </summary>
		public void HandleRequestCreditClicked()
		{
			if(DoShowEvaluationBeforeCredit)
			{
				NavigationUtility.NavigateToEvaluationIntroScreen(UserLearningActivity, true, false, null);
			}
			else
			{
				NavigationUtility.NavigateToCreditRequestView(UserLearningActivity);
			}
		}

		/// <summary>
		/// Wraps one live session and the user's registration for it; a null registration means the
		/// user is not registered.
		/// </summary>
		public class LiveCourseSessionDetail
		{
			public LiveLearningActivitySession ActivitySession
			{
				get;
				set;
			}

			public UserLiveLearningActivitySessionRegistration UserSessionRegistration
			{
				get;
				set;
			}

			public bool HasRegistered
			{
				get
				{
					return UserSessionRegistration != null;
                }
			}

			/// <summary>
			/// Checks run in a fixed order: attended, then cancelled, waitlisted and unpaid; a
			/// registration that passes all of these reads Registered.
			/// </summary>
			public string RegistrationStatus{
				get{
					if(HasRegistered)
					{
						if(UserSessionRegistration.HasAttended)
						{
							return LanguageManager.LocalizedWord.Attended;
						}

						if(UserSessionRegistration.IsCancelled)
						{
							return LanguageManager.LocalizedWord.Cancelled;
						}

						if(UserSessionRegistration.IsWaitlisted)
						{
							return LanguageManager.LocalizedWord.InWaitlist;
						}

						if(!UserSessionRegistration.IsPaid)
						{
							return LanguageManager.LocalizedWord.NotPaid;
						}

						return LanguageManager.LocalizedWord.Registered;
					}

					return LanguageManager.LocalizedWord.NotRegistered;

				}
			}

			/// <summary>
			/// An empty or null location is shown as an online meeting.
			/// </summary>
			public string SessionLocationDisplay {
				get{
					if(!string.IsNullOrEmpty(ActivitySession.LiveEventLocation))
					{
						return ActivitySession.LiveEventLocation;
					}

					return LanguageManager.LocalizedWord.OnlineMeeting;
				}
			}

			/// <summary>
			/// Uses a two-date format when the local end date is later than the start date, and
			/// otherwise shows one date with a start and end time, for example "Mon, 3/4/2024: 9:00
			/// AM - 11:00 AM" followed by the timezone code.
			/// </summary>
			public string SessionTimeDisplay
			{
				get{
					if(SessionTimeZoneEndTime.Date > SessionTimeZoneStartTime.Date)
					{
						return string.Format("{0:M/d/yyyy h:mm tt} - {1:M/d/yyyy h:mm tt} {2}", SessionTimeZoneStartTime, SessionTimeZoneEndTime, ActivitySession.TimezoneCode);
					}
					else
					{
						return string.Format("{0:ddd, M/d/yyyy}: {0:h:mm tt} - {1:h:mm tt} {2}", SessionTimeZoneStartTime, SessionTimeZoneEndTime, ActivitySession.TimezoneCode);
					}
				}
			}

			/// <summary>
			/// Adds the session's offset in hours to the UTC time; for example, 14:00 UTC with an
			/// offset of -5 gives 9:00.
			/// </summary>
			public DateTime SessionTimeZoneStartTime
			{
				get{
					return ActivitySession.SessionStartTimeUTC.AddHours(ActivitySession.SessionStartTimeOffset);
				}
			}

			public DateTime SessionTimeZoneEndTime
			{
				get
				{
					return ActivitySession.SessionEndTimeUTC.AddHours(ActivitySession.SessionEndTimeOffset);
				}
			}

			public bool DoDisplayAccessButton
			{
				get{
					// Requires an active, paid registration that is neither cancelled nor
					// waitlisted, a session that has not yet ended in UTC, and either a personal
					// meeting link or the event URL.
					return HasRegistered && !UserSessionRegistration.IsCancelled && !UserSessionRegistration.IsWaitlisted && UserSessionRegistration.IsPaid && DateTime.UtcNow < ActivitySession.SessionEndTimeUTC
						&& (!string.IsNullOrEmpty(UserSessionRegistration.OnlineMeetingLink) || !string.IsNullOrEmpty(ActivitySession.LiveEventURL));
				}
			}

			public LiveCourseSessionDetail(LiveLearningActivitySession activitySession, UserLiveLearningActivitySessionRegistration userSessionRegistration)
			{
				ActivitySession = activitySession;
				UserSessionRegistration = userSessionRegistration;
			}

			/// <summary>
			/// UserSessionRegistration must be non-null here; DoDisplayAccessButton is true only
			/// when it is.
			/// </summary>
			public void AccessOnlineMeeting()
			{
				//Cannot access if current date already leave end time
				if (DateTime.UtcNow > ActivitySession.SessionEndTimeUTC)
				{
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.AccessRestricted, LanguageManager.LocalizedInstruction.TheMeetingHasEnded, LanguageManager.LocalizedButton.OK);
				}
                else if (DateTime.UtcNow.AddMinutes(15) < ActivitySession.SessionStartTimeUTC)
                {
					// Access opens 15 minutes before the UTC start: with a 10:00 start, 9:50 is
					// allowed because 10:05 is not earlier than 10:00, but 9:40 shows this alert
					// because 9:55 is earlier.
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.AccessRestricted, LanguageManager.LocalizedInstruction.MeetingAccessibleBeforeStarts(string.Format("{0:M/d/yyy h:mm tt}", this.SessionTimeZoneStartTime), ActivitySession.TimezoneCode), LanguageManager.LocalizedButton.OK);
                }
                else
				{
					// The user's own meeting link takes priority, and the session's event URL is
					// used only when that link is empty.
					string currentMeetLinkUrl = (!string.IsNullOrEmpty(UserSessionRegistration.OnlineMeetingLink)) ? UserSessionRegistration.OnlineMeetingLink : ActivitySession.LiveEventURL;
					NavigationUtility.OpenBrowser(currentMeetLinkUrl);
				}


			}

		}

		

    }


}
