/*
 * Backs an assignment detail screen that shows one learning activity's assignments as numbered
 * sections, each with a list of named uploads. The constructor loads the activity, its assignments
 * and the user's assignment records. AssignmentListCollectionSource must run before the section
 * queries, because it builds the lookup maps that CountIncompleteAssignmentItem and
 * CalculateAssignmentCompletionStatus read. The setter methods hold playback and recording state
 * for the view. SetStatusTheme picks the colors of the status and feedback panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;

namespace MelviTec.ViewModel
{
	public class AssignmentDetailViewModel
	{
		private const string c_BtnProceedToNextSectionBackgroundColor = "#0080FF";
		private const string c_ContentViewBackgroundColor = "#E9F4DD";
		private const string c_FooterButtonBackgroundColor = "#0080FF";

		/// <summary>
		/// Each status theme uses a border and background pair; SetStatusTheme also reuses the
		/// border color as the label text color.
		/// </summary>
		private const string c_BorderYellowColor = "#E0B12F";
		private const string c_BackgroundLighYellowColor = "#F7ECC5";
		private const string c_BorderGreenColor = "#55772E";
		private const string c_BackgroundLighGreenColor = "#E1EFC9";
		private const string c_BorderRedColor = "#992703";
		private const string c_BackgroundLighRedColor = "#FFE0D6";

		/// <summary>
		/// Filled by the constructor; AssignmentList and UserAssignmentList below are set
		/// separately, by AssignmentListCollectionSource, from whatever lists the caller passes.
		/// </summary>
		public List<Assignment> CurrentAssignmentList { get; private set; }
		public List<UserAssignment> CurrentUserAssignmentList { get; private set; }
		public LearningActivity LearningActivity { get; private set; }
		public UserLearningActivity UserLearningActivity { get; private set; }
		public User CurrentUser { get; private set; }
		public bool HasAccessToMicrophone { get; private set; }

		public string BtnProceedToNextSectionBackgroundColor { get; private set; }
		public string ContentViewBackgroundColor { get; private set; }
		public string FooterButtonBackgroundColor { get; private set; }
		//end properties

		//constants
		public string ProceedToNextPartText { get { return LanguageManager.LocalizedInstruction.ProceedToNextPart; } }
		public string PlayingText { get { return LanguageManager.LocalizedWord.Playing; } }
		public string DownloadingText { get { return LanguageManager.LocalizedWord.Downloading; } }
		public string UploadedText { get { return LanguageManager.LocalizedWord.Uploaded; } }
		public string RecordingText { get { return LanguageManager.LocalizedWord.Recording; } }
		public string ReadyToRecordText { get { return LanguageManager.LocalizedWord.ReadyToRecord; } }
		public string NoMicrophoneAccessText { get { return LanguageManager.LocalizedWord.NoMicrophoneAccess; } }
		//end constants

		//Sectioned MVVM
		public List<Assignment> AssignmentList { get; private set; }
		public List<UserAssignment> UserAssignmentList { get; private set; }

		/// <summary>
		/// Holds every client feedback returned by GetAllClientAssignmentFeedbacks, keyed by
		/// ClientAssignmentFeedbackID, with no filter by activity.
		/// </summary>
		public Dictionary<int, ClientAssignmentFeedback> FeedbackIDToObjectMap { get; private set; }

		public Dictionary<int, Assignment> AssignmentIDToObjectMap { get; private set; }
		public Dictionary<int, UserAssignment> UserAssignmentIDToObjectMap { get; private set; }
		/// <summary>
		/// Built with ToDictionary, so two user assignments with the same AssignmentID make
		/// AssignmentListCollectionSource throw ArgumentException.
		/// </summary>
		public Dictionary<int, UserAssignment> AssignmentIDToUserAssignmentObjectMap { get; private set; }
		/// <summary>
		/// The section index is the position in AssignmentList after it is sorted by DisplayOrder,
		/// so index 0 is the lowest DisplayOrder.
		/// </summary>
		public Dictionary<int, List<AssignmentUploadFriendlyName>> SectionIndexToFriendlyNameListMap { get; private set; }
		/// <summary>
		/// Keeps one document per friendly name ID: when loading, the one with the highest
		/// UserAssignmentDocumentID wins.
		/// </summary>
		public Dictionary<int, UserAssignmentDocument> AssignmentFriendlyNameIDToUserAssignmentDocumentMap { get; private set; }
		public Dictionary<int, Document> DocumentIDToObjectMap { get; private set; }

		/// <summary>
		/// The playback and recording state here is only stored, through the Set methods; nothing
		/// in this class reads it.
		/// </summary>
		public AssignmentUploadFriendlyName CurrentlyRecordingFriendlyName { get; private set; }
		public Document CurrentlyPlayingDocument { get; private set; }
		public Document QueuedForPlayDocument { get; private set; }

		public string RecordingRelativeFilePath { get; private set; }

		//status and feedback island
		public string AssignmentStatusAndFeedbackIslandBorderColor { get; private set; }
		public string AssignmentStatusAndFeedbackIslandBackgroundColor { get; private set; }
		public string AssignmentStatusAndScoreLabelTextColor { get; private set; }
		//end status and feedback island

		public AssignmentDetailViewModel(UserLearningActivity aUserLearningActivity)
		{
			// Microphone access is assumed until the view reports otherwise through
			// SetHasAccessToMicrophone.
			this.HasAccessToMicrophone = true;

			this.UserLearningActivity = aUserLearningActivity;
			this.LearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(this.UserLearningActivity.LearningActivityID);

			this.CurrentAssignmentList = Assignment.GetAssignmentsByLearningActivityID(aUserLearningActivity.LearningActivityID);
			this.CurrentUserAssignmentList = UserAssignment.GetUserAssignmentsByUserLearningActivityID(aUserLearningActivity.UserLearningActivityID);

			// Captures the user logged in at construction time; a later change of
			// AppSession.LoggedInUser is not picked up.
			this.CurrentUser = AppSession.LoggedInUser;

			//set initial UI color layout seen by user
			this.BtnProceedToNextSectionBackgroundColor = c_BtnProceedToNextSectionBackgroundColor;
			this.ContentViewBackgroundColor = c_ContentViewBackgroundColor;
			this.FooterButtonBackgroundColor = c_FooterButtonBackgroundColor;
		}

		public void SetHasAccessToMicrophone(bool aHasAccessToMicrophone)
		{
			this.HasAccessToMicrophone = aHasAccessToMicrophone;
		}

		/// <summary>
		/// Moves to the part that follows the assignment part in the activity's part list. For
		/// example, with parts [lesson, assignment, quiz] the assignment is at index 1, 1 &lt; 2,
		/// so the quiz is opened. Nothing happens when the assignment is the last part or when the
		/// next part is not accessible.
		/// </summary>
		public void BtnProceedToNextSectionClicked(object sender, EventArgs e)
		{
			List<ActivityPartDetailListData> dataList = ActivityPartDetailListData.GetPartDetailDataList(this.LearningActivity, this.UserLearningActivity);
			int indexOfCurrentPart = dataList.FindIndex(x => x.PartType == LearningActivity.ActivityPart.Assignment);
			if (indexOfCurrentPart < dataList.Count - 1)
			{
				ActivityPartDetailListData partData = dataList[indexOfCurrentPart + 1];
				if (partData.IsAccessible)
				{
					NavigationUtility.NavigateToLearningActivityPart(this.UserLearningActivity, partData, false);
				}
			}
			//Otherwise, we have reached the last part of the activity
		}

		/// <summary>
		/// Sorts the assignments, then builds every lookup map the section methods need. The sort
		/// must come before the section loop, because section indexes are list positions.
		/// </summary>
		public void AssignmentListCollectionSource(List<Assignment> aAssignmentList, List<UserAssignment> aUserAssignmentList)
		{
			this.AssignmentList = aAssignmentList;
			// OrderBy is stable, so assignments with equal DisplayOrder keep the order they were
			// passed in.
			this.AssignmentList = this.AssignmentList.OrderBy(x => x.DisplayOrder).ToList();
			this.AssignmentIDToObjectMap = this.AssignmentList.ToDictionary(x => x.AssignmentID, x => x);

			this.UserAssignmentList = aUserAssignmentList;
			this.UserAssignmentIDToObjectMap = this.UserAssignmentList.ToDictionary(x => x.UserAssignmentID, x => x);
			this.AssignmentIDToUserAssignmentObjectMap = this.UserAssignmentList.ToDictionary(x => x.AssignmentID, x => x);

			List<int> userAssignmentIDList = this.UserAssignmentList.Select(x => x.UserAssignmentID).ToList();
			// Fetches the uploaded documents of all the given user assignments in one call.
			List<UserAssignmentDocument> userAssignmentDocumentList = UserAssignmentDocument.GetUserAssignmentDocumentsByUserAssignmentIDs(userAssignmentIDList);
			this.AssignmentFriendlyNameIDToUserAssignmentDocumentMap = new Dictionary<int, UserAssignmentDocument>();
			foreach (UserAssignmentDocument userAssignmentDocument in userAssignmentDocumentList)
			{
				// Several uploads can exist for one friendly name; only the newest is kept. For
				// example, documents 5 and 9 for friendly name 3 leave document 9 in the map, in
				// either arrival order.
				if (!this.AssignmentFriendlyNameIDToUserAssignmentDocumentMap.ContainsKey(userAssignmentDocument.FriendlyNameID))
				{
					this.AssignmentFriendlyNameIDToUserAssignmentDocumentMap.Add(userAssignmentDocument.FriendlyNameID, userAssignmentDocument);
				}
				else
				{
					UserAssignmentDocument previousUserAssignmentDocument = this.AssignmentFriendlyNameIDToUserAssignmentDocumentMap[userAssignmentDocument.FriendlyNameID];
					if (userAssignmentDocument.UserAssignmentDocumentID > previousUserAssignmentDocument.UserAssignmentDocumentID)
					{
						//we have older UserAssignmentDocument than this one, kick the old one out and replace with newer one
						this.AssignmentFriendlyNameIDToUserAssignmentDocumentMap.Remove(userAssignmentDocument.FriendlyNameID);
						this.AssignmentFriendlyNameIDToUserAssignmentDocumentMap.Add(userAssignmentDocument.FriendlyNameID, userAssignmentDocument);
					}
				}
			}

			// Upload document IDs and feedback document IDs are fetched together, so both kinds
			// resolve through DocumentIDToObjectMap.
			List<int> documentIDList = userAssignmentDocumentList.Select(x => x.DocumentID).ToList();
			documentIDList.AddRange(this.UserAssignmentList.Where(x => x.FeedbackDocumentID.HasValue).Select(x => x.FeedbackDocumentID.Value));
			List<Document> documentList = Document.GetDocumentsByDocumentIDs(documentIDList);
			this.DocumentIDToObjectMap = documentList.ToDictionary(x => x.DocumentID, x => x);

			List<AssignmentUploadFriendlyName> assignmentUploadFriendlyNameList = AssignmentUploadFriendlyName.GetAssignmentUploadFriendlyNameListByLearningActivityID(this.UserLearningActivity.LearningActivityID);
			this.SectionIndexToFriendlyNameListMap = new Dictionary<int, List<AssignmentUploadFriendlyName>>();
			// Every section gets an entry, even one with no friendly names. This lets
			// CountIncompleteAssignmentItem look up any valid section index.
			for (int sectionIndex = 0; sectionIndex < this.AssignmentList.Count; sectionIndex++)
			{
				Assignment _assignment = this.AssignmentList[sectionIndex];
				// Friendly names are matched to their assignment and ordered by Sequence within
				// the section.
				List<AssignmentUploadFriendlyName> currentFriendlyNameList = assignmentUploadFriendlyNameList.Where(x => x.AssignmentID == _assignment.AssignmentID).OrderBy(x => x.Sequence).ToList();
				this.SectionIndexToFriendlyNameListMap.Add(sectionIndex, currentFriendlyNameList);
			}

			//retrieve all the client feedbacks
			List<ClientAssignmentFeedback> ClientAssignmentFeedbackList = ClientAssignmentFeedback.GetAllClientAssignmentFeedbacks();
        		this.FeedbackIDToObjectMap = 
				ClientAssignmentFeedbackList.ToDictionary(x => x.ClientAssignmentFeedbackID, x => x);

		}


		public void SetQueuedForPlayDocument(Document aQueuedForPlayDocument)
		{
			this.QueuedForPlayDocument = aQueuedForPlayDocument;
		}

		public void SetCurrentlyPlayingDocument(Document aCurrentlyPlayingDocument)
		{
			this.CurrentlyPlayingDocument = aCurrentlyPlayingDocument;
		}

		public void SetRecordingRelativeFilePath(string aRecordingRelativeFilePath)
		{
			this.RecordingRelativeFilePath = aRecordingRelativeFilePath;
		}

		public void SetCurrentlyRecordingFriendlyName(AssignmentUploadFriendlyName aCurrentlyRecordingFriendlyName)
		{
			this.CurrentlyRecordingFriendlyName = aCurrentlyRecordingFriendlyName;
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if this friendly name already has a document,
		/// unlike the newest-wins rule used when loading.
		/// </summary>
		public void AddAssignmentFriendlyNameIDToUserAssignmentDocumentMap(int aAssignmentUploadFriendlyNameID, UserAssignmentDocument aUserAssignmentDocument)
		{
			this.AssignmentFriendlyNameIDToUserAssignmentDocumentMap.Add(aAssignmentUploadFriendlyNameID, aUserAssignmentDocument);
		}

		/// <summary>
		/// A section is complete only when none of its friendly names is missing a document, so a
		/// section with no friendly names counts as complete.
		/// </summary>
		public bool CalculateAssignmentCompletionStatus(int section)
		{
			int incompleteItemCount = this.CountIncompleteAssignmentItem(section);
			if (incompleteItemCount > 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Counts the friendly names in the section that have no entry in the document map. For
		/// example, 3 names with documents for 2 gives 1. Throws if AssignmentListCollectionSource
		/// has not run or the section index is out of range.
		/// </summary>
		public int CountIncompleteAssignmentItem(int section)
		{
			List<AssignmentUploadFriendlyName> friendlyNameList = this.SectionIndexToFriendlyNameListMap[section];
			return friendlyNameList.Where(x => !this.AssignmentFriendlyNameIDToUserAssignmentDocumentMap.ContainsKey(x.AssignmentUploadFriendlyNameID)).Count();
		}

		public void SetStatusTheme(StatusTheme aTheme)
		{
			if (aTheme == StatusTheme.WaitingForReview)
			{
				this.AssignmentStatusAndFeedbackIslandBorderColor = AssignmentDetailViewModel.c_BorderYellowColor;
				this.AssignmentStatusAndFeedbackIslandBackgroundColor = AssignmentDetailViewModel.c_BackgroundLighYellowColor;
				this.AssignmentStatusAndScoreLabelTextColor = AssignmentDetailViewModel.c_BorderYellowColor;
			}
			else if (aTheme == StatusTheme.Passed)
			{
				this.AssignmentStatusAndFeedbackIslandBorderColor = AssignmentDetailViewModel.c_BorderGreenColor;
				this.AssignmentStatusAndFeedbackIslandBackgroundColor = AssignmentDetailViewModel.c_BackgroundLighGreenColor;
				this.AssignmentStatusAndScoreLabelTextColor = AssignmentDetailViewModel.c_BorderGreenColor;
			}
			else if (aTheme == StatusTheme.Failed)
			{
				this.AssignmentStatusAndFeedbackIslandBorderColor = AssignmentDetailViewModel.c_BorderRedColor;
				this.AssignmentStatusAndFeedbackIslandBackgroundColor = AssignmentDetailViewModel.c_BackgroundLighRedColor;
				this.AssignmentStatusAndScoreLabelTextColor = AssignmentDetailViewModel.c_BorderRedColor;
			}
			else
			{
				// Reached only by a StatusTheme value outside the three named members, such as a
				// cast integer.
				throw new Exception("Unhandled theme color");
			}
		}

		/// <summary>
		/// Selects the color set applied by SetStatusTheme.
		/// </summary>
		public enum StatusTheme
		{
			WaitingForReview,
			Passed,
			Failed
		}
	}
}
