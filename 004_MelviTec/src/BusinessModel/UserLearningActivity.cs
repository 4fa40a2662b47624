/*
 * Stores one user's progress through one learning activity as a row of tblUserLearningActivity and
 * decides when the parts of that activity, and the activity itself, count as complete. Viewing
 * enters through MarkAssetViewedTime, which updates an asset view-history row and then tries phase
 * 1 or phase 2 completion. Those paths call CompleteLearning, which checks activity-wide
 * eligibility and calls CompleteActivity, which then recounts and may complete the parent activity
 * in turn. Time spent is totalled from asset engagement and exam seconds, and from children up to
 * parents. Each backed property raises its own dirty flag, and HandleObjectChanged uses those
 * flags so that unsaved local edits survive updates copied from another instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.InterfaceModel;
namespace MelviTec.BusinessModel
{
	/// <summary>
	/// The table holds at most one intended row per user and activity, but lookups by that pair use
	/// LIMIT 1, so if duplicates exist only the first row returned by SQLite is used.
	/// </summary>
	[SQLite.Table("tblUserLearningActivity")]
	public class UserLearningActivity : DbModelBase
	{
		/// <summary>
		/// Status IDs as the activity screens name them. Each equals the
		/// Constant.UserLearningActivityStatus ID of the same meaning; CreditCompleted has no status
		/// in this client's table, so it is 0, which no row ID takes.
		/// </summary>
		public static class UserLearningActivityStatus
		{
			/// <summary>
			/// Complete, Completed and CompletedPassed hold one value, and CompletedFailed and
			/// Failed hold another, so a switch over these constants can list only one name from
			/// each group as a case label.
			/// </summary>
			public const int Complete = Constant.UserLearningActivityStatus.Completed;
			public const int Completed = Constant.UserLearningActivityStatus.Completed;
			public const int CompletedPassed = Constant.UserLearningActivityStatus.Completed;
			public const int CompletedFailed = Constant.UserLearningActivityStatus.Failed;
			public const int Failed = Constant.UserLearningActivityStatus.Failed;
			public const int CreditCompleted = 0;
		}

		/// <summary>
		/// One tracker shared by every UserLearningActivity instance and handed to the base class
		/// through ModelChangeManager.
		/// </summary>
		private static readonly ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// Cache filled on the first read of AssociatedLearningActivity; it is not reloaded when
		/// LearningActivityID is set later, so a changed ID keeps returning the activity loaded
		/// first.
		/// </summary>
		LearningActivity m_associatedLearningActivity;
		public LearningActivity AssociatedLearningActivity
		{
			get
			{
				// A null lookup result leaves the cache empty, so the lookup runs again on the
				// next read.
				if (m_associatedLearningActivity == null)
				{
					m_associatedLearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(this.LearningActivityID);
				}

				return m_associatedLearningActivity;
			}
		}

		public bool IsAllChildActivityCompleted
		{
			get
			{
				// Uses the stored ChildActivityCompletionCount, not a live count, so
				// UpdateChildActivityProgressCount must run first for a current answer; with 3
				// child activities and a stored count of 2 this is false.
				return this.AssociatedLearningActivity.ChildActivityCount == this.ChildActivityCompletionCount;
			}
		}

		public bool DoDisplayCompletionMessage
		{
			get
			{
				// All three must hold: a completed activity whose status is Failed, or one that
				// still has credits for a manual request, shows no completion message.
				return this.IsActivityCompleted && this.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Completed && !this.HasCreditsForManualRequest;
			}
		}

		/// <summary>
		/// For engagement-time activities, eligibility needs HasCreditsForManualRequest and at
		/// least 15 minutes of TimeSpentInSeconds, whatever the status: 899 seconds gives 14.98
		/// minutes and false, 900 gives true, and a null time gives false. Other activities need
		/// HasCreditsForManualRequest and a Completed status instead.
		/// </summary>
		public bool CheckUserActivityManualCreditClaimEligibility(LearningActivity aAssociatedActivity = null)
		{
			// Callers that already hold the activity pass it in to skip the lazy lookup; the same
			// pattern is used by GetCompletedActivityParts and CalculateCompletedSectionCount.
			if (aAssociatedActivity == null)
			{
				aAssociatedActivity = this.AssociatedLearningActivity;
			}

			if (aAssociatedActivity.DoEngagementTimeBasedCredit)
			{
				if (this.HasCreditsForManualRequest)
				{
					if (this.TimeSpentInSeconds.HasValue)
					{
						return TimeSpan.FromSeconds(this.TimeSpentInSeconds.Value).TotalMinutes >= 15;
					}
				}

				return false;
			}

			return this.HasCreditsForManualRequest && this.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Completed;
		}

		/// <summary>
		/// Returns the parts that are both configured on the activity and done by this user, in a
		/// fixed order: pre-exam, learning, children, post-exam, assessment, assignment, bonus,
		/// evaluation. For example, a finished pre-exam and two completed children give [PreExam,
		/// ChildActivity, ChildActivity].
		/// </summary>
		public List<LearningActivity.ActivityPart> GetCompletedActivityParts(LearningActivity aAssociatedActivity = null)
		{
			if (aAssociatedActivity == null)
			{
				aAssociatedActivity = this.AssociatedLearningActivity;
			}

			List<LearningActivity.ActivityPart> aPartList = aAssociatedActivity.GetActivityParts();

			List<LearningActivity.ActivityPart> rList = new List<LearningActivity.ActivityPart>();

			if (aPartList.Contains(LearningActivity.ActivityPart.PreExam))
			{
				if (this.PreExamCompletionTime.HasValue)
				{
					rList.Add(LearningActivity.ActivityPart.PreExam);
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.LearningContent))
			{
				if (this.IsLearningCompleted)
				{
					rList.Add(LearningActivity.ActivityPart.LearningContent);
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.ChildActivity))
			{
				// ChildActivity is added once per completed child, so the list can be longer than
				// the number of distinct part kinds.
				for (int i = 0; i < this.ChildActivityCompletionCount; i++)
				{
					rList.Add(LearningActivity.ActivityPart.ChildActivity);
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.PostExam))
			{
				if (this.PostExamCompletionTime.HasValue)
				{
					rList.Add(LearningActivity.ActivityPart.PostExam);
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.AssessmentExam))
			{
				if (this.IsAssessmentExamCompleted)
				{
					rList.Add(LearningActivity.ActivityPart.AssessmentExam);
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.Assignment))
			{
				if (this.IsAssignmentCompleted)
				{
					rList.Add(LearningActivity.ActivityPart.Assignment);
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.BonusContent))
			{
				if (this.IsBonusContentCompleted)
				{
					rList.Add(LearningActivity.ActivityPart.BonusContent);
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.Evaluation))
			{
				// Evaluation counts as done when the whole activity is complete, not when
				// IsEvaluationCompleted is set.
				if (this.IsActivityCompleted)
				{
					rList.Add(LearningActivity.ActivityPart.Evaluation);
				}
			}

			return rList;
		}

		/// <summary>
		/// Recounts how many child activities this user has completed and stores that count; an
		/// activity with no children is left untouched and not saved. Passing false lets the caller
		/// change more fields before one Save.
		/// </summary>
		public void UpdateChildActivityProgressCount(bool aDoSave = true)
		{
			List<LearningActivity> aChildLearningActivityList = LearningActivity.GetLearningActivitysByParentID(this.LearningActivityID);

			if (aChildLearningActivityList.Count > 0)
			{
				List<int> aChildLearningActivityIDList = aChildLearningActivityList.Select(x => x.LearningActivityID).ToList();
				List<UserLearningActivity> aChildUserLearningActivityList = UserLearningActivity.GetUserLearningActivitysByLearningActivityIDListAndUserID(aChildLearningActivityIDList, this.UserID);
				// Only children that have a user row for this user are counted, and each completed
				// row counts once, so a child with no row adds nothing.
				int aCompletedCount = aChildUserLearningActivityList.Where(x => x.IsActivityCompleted).Count();

				this.ChildActivityCompletionCount = aCompletedCount;

				if (aDoSave)
				{
					this.Save();
				}
			}
		}

		/// <summary>
		/// Equals the length of GetCompletedActivityParts, so each completed child adds one to the
		/// count.
		/// </summary>
		public int CalculateCompletedSectionCount(LearningActivity aAssociatedActivity = null)
		{
			var aCompleteList = this.GetCompletedActivityParts(aAssociatedActivity);

			int aCompleteCount = aCompleteList.Count;

			return aCompleteCount;
		}

		/// <summary>
		/// Relative paths of the documents behind this row's user assignments; documents with a
		/// null or empty path are left out.
		/// </summary>
		public List<string> GetUserActivityDocumentFilePathList()
		{
			List<Document> aDocumentList = Document.GetUserAssignmentBackingDocumentsByUserLearningActivityID(this.UserLearningActivityID);
			List<string> aFilePathList = aDocumentList.Where(x => !String.IsNullOrEmpty(x.RelativeFilePath)).Select(x => x.RelativeFilePath).ToList();

			return aFilePathList;
		}
		
		/// <summary>
		/// Removes the files on disk first and then runs the delete statements, so if the SQL fails
		/// the files are already gone; a path whose file no longer exists is skipped.
		/// </summary>
		public void CascadeDelete()
		{
			List<string> aFilePathList = this.GetUserActivityDocumentFilePathList();

			foreach (string aFilePath in aFilePathList)
			{
				string aAbsoluteFilePath = FileUtility.GetAbsoluteFilePath(aFilePath);

				if (System.IO.File.Exists(aAbsoluteFilePath))
				{
					System.IO.File.Delete(aAbsoluteFilePath);
				}
			}

			// The whole statement list is built before any of it runs, so every ID it embeds is
			// read while the rows still exist.
			List<string> aSQLList = this.GetCascadeDeleteSql();

			SQL.Execute(aSQLList);
		}

		/// <summary>
		/// Builds, without running, the delete statements for this row and the rows hanging off it,
		/// ordered so that each subquery still finds the rows it joins through. The user assignment
		/// and document IDs are read now and written into the SQL text as literal lists.
		/// </summary>
		public List<string> GetCascadeDeleteSql()
		{
			List<string> rList = new List<string>();

			// Picks this user's exam attempts for the activity's pre-exam and post-exam only; the
			// join does not touch the assessment exam.
			List<UserExam> aUserExamList = UserExam.GetUserExamsBySQL(String.Format(@"SELECT pkUserExamID FROM tblUserExam INNER JOIN tblLearningActivity
 ON tblUserExam.fkExamID = tblLearningActivity.fkPreExamID OR tblUserExam.fkExamID = tblLearningActivity.fkPostExamID
 WHERE tblUserExam.fkUserID={0} AND tblLearningActivity.pkLearningActivityID={1}", this.UserID, this.LearningActivityID));

			// A null result is treated like an empty list.
			if (aUserExamList != null)
			{
				foreach (var aUserExam in aUserExamList)
				{
					// Each exam attempt adds its own statements ahead of the ones below.
					rList.AddRange(aUserExam.GetCascadeDeleteSql());
				}
			}

			// Only view history for assets that belong to this row's activity is removed.
			rList.Add(String.Format(@"DELETE FROM tblLearningActivityAssetViewHistory WHERE fkUserLearningActivityID={0} AND fkLearningActivityAssetID IN
 (
 SELECT pkLearningActivityAssetID FROM tblLearningActivityAsset
 WHERE fkLearningActivityID={1}
 )", this.UserLearningActivityID, this.LearningActivityID));

			// The SCORM rows are removed deepest first, because each subquery reaches this row
			// through item and module; removing a module or item earlier would leave its
			// interactions and objectives unmatched and so not deleted.
			rList.Add(String.Format(@"DELETE FROM tblUserSCORMItemInteractionObjective WHERE fkUserSCORMItemInteractionID IN
(SELECT pkUserSCORMItemInteractionID FROM tblUserSCORMItemInteraction INNER JOIN tblUserSCORMItem
ON tblUserSCORMItemInteraction.fkUserSCORMItemID = tblUserSCORMItem.pkUserSCORMItemID INNER JOIN tblUserSCORMModule
ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID
WHERE tblUserSCORMModule.fkUserLearningActivityID={0})", this.UserLearningActivityID));
			
			rList.Add(String.Format(@"DELETE FROM tblUserSCORMItemInteraction WHERE fkUserSCORMItemID IN
(SELECT pkUserSCORMItemID FROM  tblUserSCORMItem INNER JOIN tblUserSCORMModule
ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID
WHERE tblUserSCORMModule.fkUserLearningActivityID={0})", this.UserLearningActivityID));

			rList.Add(String.Format(@"DELETE FROM tblUserSCORMItemObjective WHERE fkUserSCORMItemID IN
(SELECT pkUserSCORMItemID FROM  tblUserSCORMItem INNER JOIN tblUserSCORMModule
ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID
WHERE tblUserSCORMModule.fkUserLearningActivityID={0})", this.UserLearningActivityID));

			// Items go after their interactions and objectives, and modules go after the items
			// that refer to them.
			rList.Add(String.Format(@"DELETE FROM tblUserSCORMItem WHERE fkUserSCORMModuleID IN
(SELECT pkUserSCORMModuleID FROM  tblUserSCORMModule
WHERE tblUserSCORMModule.fkUserLearningActivityID={0})", this.UserLearningActivityID));

			rList.Add(String.Format(@"DELETE FROM tblUserSCORMModule WHERE fkUserLearningActivityID={0}", this.UserLearningActivityID));

			// Both lists are loaded now, and their IDs become literal lists in the statements
			// below.
			List<UserAssignmentDocument> aUserAssignmentDocumentList = UserAssignmentDocument.GetUserAssignmentDocumentsByUserLearningActivityID(this.UserLearningActivityID);
			List<Document> aDocumentList = Document.GetUserAssignmentBackingDocumentsByUserLearningActivityID(this.UserLearningActivityID);

			List<int> aUserAssignmentDocumentIDList = aUserAssignmentDocumentList.Select(x => x.UserAssignmentDocumentID).ToList();
			List<int> aDocumentIDList = aDocumentList.Select(x => x.DocumentID).ToList();

			// User assignment documents are removed before the user assignments and before the
			// documents they are joined with.
			rList.Add(@"DELETE FROM tblUserAssignmentDocument WHERE pkUserAssignmentDocumentID IN (" + String.Join(",", aUserAssignmentDocumentIDList) + ")");
			rList.Add(String.Format(@"DELETE FROM tblUserAssignment WHERE fkUserLearningActivityID = {0}", this.UserLearningActivityID));
			rList.Add(@"DELETE FROM tblDocument WHERE pkDocumentID IN (" + String.Join(",", aDocumentIDList) + ")");
			
			// Evaluation responses are matched by user and by the activity's questions, not by
			// this row's ID.
			rList.Add(String.Format(@"DELETE FROM tblEvaluationResponse WHERE fkUserID={0} AND fkEvaluationQuestionID IN
(SELECT pkEvaluationQuestionID FROM tblEvaluationQuestion WHERE fkLearningActivityID={1})", this.UserID, this.LearningActivityID));

			// Sections go before modules because the subquery finds them through the module rows.
			rList.Add(String.Format(@"DELETE FROM tblUserLearningActivityModuleSection WHERE fkUserLearningActivityModuleID IN
 (
 SELECT pkUserLearningActivityModuleID FROM tblUserLearningActivityModule WHERE fkUserLearningActivityID = {0}
 )", this.UserLearningActivityID));
			rList.Add(String.Format(@"DELETE FROM tblUserLearningActivityModule WHERE fkUserLearningActivityID={0}", this.UserLearningActivityID));

			// This row goes last, after everything that refers to it.
			rList.Add(String.Format(@"DELETE FROM tblUserLearningActivity WHERE pkUserLearningActivityID={0}", this.UserLearningActivityID));

			return rList;

		}

		/// <summary>
		/// Passes a null history, so the other overload loads the history row itself.
		/// </summary>
		public LearningActivityAssetViewHistory MarkAssetViewedTime(LearningActivityAsset aActivityAsset, int? aElapsedTimeInSeconds = null, int? aEngagementTimeInSeconds = null, bool aOnlyUpdateTimeIfForward = true)
		{
			return this.MarkAssetViewedTime(aActivityAsset, null, aElapsedTimeInSeconds, aEngagementTimeInSeconds, aOnlyUpdateTimeIfForward);
		}

		/// <summary>
		/// Loads or creates the view-history row for this asset, stamps LastViewedTime in UTC,
		/// merges the elapsed and engagement times and caps them at the asset duration, recomputes
		/// the finished flag and saves with DoSync set. It then tries phase completion and
		/// refreshes the time totals, and returns the saved history row.
		/// </summary>
		public LearningActivityAssetViewHistory MarkAssetViewedTime(LearningActivityAsset aActivityAsset, LearningActivityAssetViewHistory aAssetViewHistory, int? aElapsedTimeInSeconds = null, int? aEngagementTimeInSeconds = null, bool aOnlyUpdateTimeIfForward = true)
		{
			LearningActivityAssetViewHistory aViewHistory = null;

			if (aAssetViewHistory != null)
			{
				aViewHistory = aAssetViewHistory;
			}
			else
			{
				aViewHistory = LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetID(this.UserLearningActivityID, aActivityAsset.LearningActivityAssetID);
			}

			if (aViewHistory == null)
			{
				// A new history row has no MainSystemID yet and is linked to both the asset and
				// this row.
				aViewHistory = new LearningActivityAssetViewHistory();
				aViewHistory.MainSystemID = null;

				aViewHistory.LearningActivityAssetID = aActivityAsset.LearningActivityAssetID;
				aViewHistory.UserLearningActivityID = this.UserLearningActivityID;
			}

			aViewHistory.LastViewedTime = DateTime.UtcNow;

			// A null time leaves the stored value unchanged.
			if (aElapsedTimeInSeconds != null)
			{
				if (aOnlyUpdateTimeIfForward)
				{
					// In forward-only mode the stored value wins when it is equal or larger:
					// stored 120 with incoming 90 keeps 120, while incoming 200 on an asset of
					// duration 180 stores 180.
					if (aViewHistory.ElapsedTimeInSeconds != null && aViewHistory.ElapsedTimeInSeconds >= aElapsedTimeInSeconds)
					{
						// Do nothing, as it only allow forward
					}
					else if (aActivityAsset.Duration != null && aElapsedTimeInSeconds > aActivityAsset.Duration)
					{
						aViewHistory.ElapsedTimeInSeconds = (int)(aActivityAsset.Duration.Value);
					}
					else
					{
						aViewHistory.ElapsedTimeInSeconds = aElapsedTimeInSeconds;
					}
				}
				else
				{
					// Without forward-only mode the value may move backward: stored 120 with
					// incoming 90 becomes 90, and it is still capped at the duration.
					if (aActivityAsset.Duration != null && aElapsedTimeInSeconds > aActivityAsset.Duration)
					{
						aViewHistory.ElapsedTimeInSeconds = (int)(aActivityAsset.Duration.Value);
					}
					else
					{
						aViewHistory.ElapsedTimeInSeconds = aElapsedTimeInSeconds;
					}

				}
			}
			// Engagement time follows the same rules as elapsed time, each checked on its own.
			if (aEngagementTimeInSeconds != null)
			{
				if (aOnlyUpdateTimeIfForward)
				{
					if(aViewHistory.EngagementTimeInSeconds != null && aViewHistory.EngagementTimeInSeconds >= aEngagementTimeInSeconds)
					{
						// Do nothing, as it only allow forward
					}
					else if (aActivityAsset.Duration != null && aEngagementTimeInSeconds > aActivityAsset.Duration)
					{
						aViewHistory.EngagementTimeInSeconds = (int)(aActivityAsset.Duration.Value);
					}
					else
					{
						aViewHistory.EngagementTimeInSeconds = aEngagementTimeInSeconds;
					}
				}
				else
				{
					if (aActivityAsset.Duration != null && aEngagementTimeInSeconds > aActivityAsset.Duration)
					{
						aViewHistory.EngagementTimeInSeconds = (int)(aActivityAsset.Duration.Value);
					}
					else
					{
						aViewHistory.EngagementTimeInSeconds = aEngagementTimeInSeconds;
					}
				}
			}

			// The finished flag is computed after both times are merged, so it reflects the values
			// being saved now.
			aViewHistory.CalculateAndUpdateHasFinishedStatus(aActivityAsset);
			aViewHistory.DoSync = true;
			aViewHistory.Save();

			// Check & Mark Completion for Phase 1, if date is not null, then it is completed so we no need check anymore to avoid spamming the data
			if (aActivityAsset.IsInPhase1 && this.LearningCompletionTime == null)
			{
				// Runs only while learning is not yet complete, so later views of phase 1 assets
				// skip the database counts.
				this.CheckAndMarkPhase1Complete(aActivityAsset);
			}
			// Check & Mark Completion for Phase 2	
			else if (aActivityAsset.IsInPhase2 && (this.LearningCompletionTime == null || this.IsBonusContentCompleted == false))
			{
				// Also reached for an asset marked in both phases once LearningCompletionTime is
				// set, because the phase 1 branch no longer applies.
				this.CheckAndMarkPhase2Complete();
			}

			// Refreshes this row's total and lets it climb to parents, which are re-summed from
			// their children's stored totals.
			this.UpdateTimeSpentInSeconds(true, false);

			return aViewHistory;
		}

		/// <summary>
		/// Picks the completion check by where the asset sits: in a section, in a module, or
		/// directly under the activity. It expects the user module and section rows created by
		/// GenerateNewUserLearningActivity; reading .Value of a null LearningActivityModuleID
		/// throws InvalidOperationException.
		/// </summary>
		public void CheckAndMarkPhase1Complete(LearningActivityAsset aActivityAsset)
		{
			// The Video is Part of Section
			if (aActivityAsset.LearningActivityModuleSectionID != null)
			{
				UserLearningActivityModule aUserModule = UserLearningActivityModule.GetFirstUserLearningActivityModuleByLearningModuleIDAndUserLearningActivityID(aActivityAsset.LearningActivityModuleID.Value, this.UserLearningActivityID);
				UserLearningActivityModuleSection aUserModuleSection = UserLearningActivityModuleSection.GetFirstUserLearningActivityModuleSectionByUserLearningActivityModuleIDAndLearningActivityModuleSectionID(aUserModule.UserLearningActivityModuleID, aActivityAsset.LearningActivityModuleSectionID.Value);

				if (aUserModuleSection.CheckModuleSectionCompletionEligibility(true))
				{
					aUserModuleSection.CompleteModuleSection();
				}
			}
			// The Video is Part of Module, no Section
			else if (aActivityAsset.LearningActivityModuleID != null)
			{
				UserLearningActivityModule aUserModule = UserLearningActivityModule.GetFirstUserLearningActivityModuleByLearningModuleIDAndUserLearningActivityID(aActivityAsset.LearningActivityModuleID.Value, this.UserLearningActivityID);

				if (aUserModule.CheckModuleCompletionEligibility(true))
				{
					aUserModule.CompleteModule();
				}
			}
			// The Video is Direct Asset Under Activity
			else
			{
				// For a direct asset the activity-wide phase 1 check runs with optional assets
				// included, so skippable direct assets must be finished too.
				if (this.CheckPhase1LearningCompletionEligibility(true))
				{
					this.CompleteLearning();
				}
			}
		}

		/// <summary>
		/// When every direct phase 2 asset passes, marks bonus content done, tries learning or
		/// activity completion, then saves and marks the row for sync.
		/// </summary>
		public void CheckAndMarkPhase2Complete()
		{
			if (this.CheckPhase2LearningCompletionEligibility())
			{
				// Set before the checks below so that CheckActivityCompletionEligibility already
				// sees bonus content as done.
				this.IsBonusContentCompleted = true;

				// If learning is not yet complete and Phase 1 is eligible, CompleteLearning also
				// attempts activity completion. Otherwise the activity-level check runs directly.
				if (this.LearningCompletionTime == null)
				{
					if (this.CheckPhase1LearningCompletionEligibility(true))
					{
						this.CompleteLearning();
					}
				}
				else if (this.CheckActivityCompletionEligibility())
				{
					this.CompleteActivity();
				}

				// Saves even when CompleteLearning has already saved, so the bonus flag is stored
				// in every case.
				this.DoSync = true;

				this.Save();
				// Registers this row's ID with ThreadSafeSyncMarker.UserActivity after the save,
				// the same step CompleteLearning and CompleteActivity take.
				ThreadSafeSyncMarker.UserActivity.SetRequireSync(this.UserLearningActivityID);
			}
		}


		/// <summary>
		/// True only when no user module of this row is incomplete and no direct phase 1 asset
		/// outside a module lacks a finished view. With false, assets that allow skipping are
		/// ignored: one unwatched skippable asset then still gives true, but gives false when true
		/// is passed.
		/// </summary>
		public bool CheckPhase1LearningCompletionEligibility(bool includeOptionalAssetCompletion = false)
		{
			// Counts this row's user module rows; an activity with no module rows counts 0 and
			// passes this half.
			int aModuleNotCompleteCount = SQL.ExecuteScalar<int>(String.Format(@"SELECT COUNT(*) FROM tblUserLearningActivityModule WHERE fkUserLearningActivityID={0} AND IsCompleted=0", this.UserLearningActivityID));

			string aSkipAssetSQL = "";

			if (!includeOptionalAssetCompletion)
			{
				aSkipAssetSQL = "AND tblLearningActivityAsset.AllowSkipping=0";
			}

			// The LEFT JOIN keeps assets that have no view history for this row, and the IS NULL
			// test counts them as unfinished.
			int aVideoNotCompleteCount = SQL.ExecuteScalar<int>(String.Format(@"SELECT COUNT(tblLearningActivityAsset.pkLearningActivityAssetID) FROM tblLearningActivityAsset LEFT JOIN tblLearningActivityAssetViewHistory
 ON tblLearningActivityAsset.pkLearningActivityAssetID = tbllearningActivityAssetViewHistory.fkLearningActivityAssetID AND tblLearningActivityAssetViewHistory.fkUserLearningActivityID={0}
 WHERE tblLearningActivityAsset.fkLearningActivityID={1} AND tblLearningActivityAsset.IsInPhase1=1 {2} AND 
 tblLearningActivityAsset.fkLearningActivityModuleID IS NULL AND (tblLearningActivityAssetViewHistory.HasFinished=0 OR tblLearningActivityAssetViewHistory.pkLearningActivityAssetViewHistoryID IS NULL)",
				this.UserLearningActivityID, this.LearningActivityID, aSkipAssetSQL));

			if(aModuleNotCompleteCount == 0 && aVideoNotCompleteCount == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same module count as the first query of the phase 1 check; no module rows also gives
		/// true.
		/// </summary>
		public bool CheckAllModuleIsComplete()
		{
			int aModuleNotCompleteCount = SQL.ExecuteScalar<int>(String.Format(@"SELECT COUNT(*) FROM tblUserLearningActivityModule WHERE fkUserLearningActivityID={0} AND IsCompleted=0", this.UserLearningActivityID));
			if (aModuleNotCompleteCount == 0)
			{
				return true;
			}
			return false;

		}

		/// <summary>
		/// Counts direct phase 2 assets outside modules whose view history for this row has
		/// HasFinished=0, and is true when that count is 0.
		/// </summary>
		public bool CheckPhase2LearningCompletionEligibility()
		{
			int aVideoNotCompleteCount = SQL.ExecuteScalar<int>(String.Format(@"SELECT COUNT(tblLearningActivityAsset.pkLearningActivityAssetID) FROM tblLearningActivityAsset LEFT JOIN tblLearningActivityAssetViewHistory
 ON tblLearningActivityAsset.pkLearningActivityAssetID = tbllearningActivityAssetViewHistory.fkLearningActivityAssetID AND tblLearningActivityAssetViewHistory.fkUserLearningActivityID={0}
 WHERE tblLearningActivityAsset.fkLearningActivityID={1} AND tblLearningActivityAsset.IsInPhase2=1 AND tblLearningActivityAsset.fkLearningActivityModuleID IS NULL AND tblLearningActivityAssetViewHistory.HasFinished=0",
				this.UserLearningActivityID, this.LearningActivityID));

			if (aVideoNotCompleteCount == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The learning flags are set before the eligibility check so that a LearningContent part
		/// passes it. The time is overwritten on every call, which is why the callers in this class
		/// only call this while LearningCompletionTime is null.
		/// </summary>
		public void CompleteLearning()
		{
			this.LearningCompletionTime = DateTime.UtcNow;
			this.IsLearningCompleted = true;

			bool aCompletionEligibility = this.CheckActivityCompletionEligibility();

			if (aCompletionEligibility)
			{
				// CompleteActivity saves on its own; the Save below then stores the learning
				// fields as well.
				this.CompleteActivity();
			}

			this.DoSync = true;
			Save();

			ThreadSafeSyncMarker.UserActivity.SetRequireSync(this.UserLearningActivityID);
		}

		/// <summary>
		/// Returns false for an activity that is already complete, which keeps CompleteActivity
		/// from being reached again through this check. Every configured part must be done, except
		/// that unfinished bonus content blocks only when the activity requires it and the pre-exam
		/// is never checked.
		/// </summary>
		public bool CheckActivityCompletionEligibility()
		{
			List<LearningActivity.ActivityPart> aPartList = this.AssociatedLearningActivity.GetActivityParts();

			if (this.IsActivityCompleted)
			{
				return false;
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.LearningContent))
			{
				if (!this.IsLearningCompleted)
				{
					return false;
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.AssessmentExam))
			{
				if (!this.IsAssessmentExamCompleted)
				{
					return false;
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.PostExam))
			{
				if (this.PostExamCompletionTime == null)
				{
					return false;
				}
			}

			if (aPartList.Contains(LearningActivity.ActivityPart.Assignment))
			{
				if (!this.IsAssignmentCompleted)
				{
					return false;
				}
			}
			if (aPartList.Contains(LearningActivity.ActivityPart.BonusContent))
			{
				if (!this.IsBonusContentCompleted)
				{
					if (this.AssociatedLearningActivity.IsBonusContentRequired)
					{
						return false;
					}
				}
			}
			if (aPartList.Contains(LearningActivity.ActivityPart.Evaluation))
			{
				if (!this.IsEvaluationCompleted)
				{
					return false;
				}
			}

			// Multi-part activities also need every child complete, judged from the stored child
			// count.
			if (this.AssociatedLearningActivity.LearningActivityTypeID == Constant.LearningActivityType.Multi_Part)
			{
				if (!this.IsAllChildActivityCompleted)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Recomputes the three assignment flags from the user's assignment rows and sets DoSync
		/// only when a flag changes. It does not save, so the caller must call Save; an activity
		/// with no assignments returns at once with its flags unchanged.
		/// </summary>
		public void UpdateActivityAssignmentStatus()
		{
			List<Assignment> aAssignmentList = Assignment.GetAssignmentsByLearningActivityID(this.LearningActivityID);

			if (aAssignmentList.Count == 0)
			{
				// No Need to process because no assignment table
				return;
			}
			else
			{
				List<int> aRequiredAssignmentIDList = aAssignmentList.Where(x => x.IsRequired).Select(x => x.AssignmentID).ToList();
				List<UserAssignment> aAllUserAssignmentList = UserAssignment.GetUserAssignmentsByUserLearningActivityID(this.UserLearningActivityID);

				List<ClientAssignmentFeedback> aClientAssignmentFeedbackList = ClientAssignmentFeedback.GetAllClientAssignmentFeedbacks();
				Dictionary<int, ClientAssignmentFeedback> aClientAssignmentFeedbackIDToObjMap = aClientAssignmentFeedbackList.ToDictionary(x => x.ClientAssignmentFeedbackID, x => x);

				// Required assignments whose user row has no PassedDate; required assignments with
				// no user row at all are not in this list.
				List<UserAssignment> aNonPassedUserAssignmentList = aAllUserAssignmentList.Where(x => aRequiredAssignmentIDList.Contains(x.AssignmentID) && x.PassedDate == null).ToList();
				// Any assignment, required or not, whose feedback demands a redo; a feedback ID
				// missing from the feedback table makes the dictionary throw KeyNotFoundException.
				List<UserAssignment> aRedoUserAssignmentList = aAllUserAssignmentList.Where(x => x.ClientAssignmentFeedbackID.HasValue && aClientAssignmentFeedbackIDToObjMap[x.ClientAssignmentFeedbackID.Value].RequireRedo).ToList();
				// Submitted but neither passed nor failed, meaning still awaiting a result.
				List<UserAssignment> aSubmittedUserAssignmentList = aAllUserAssignmentList.Where(x => x.PassedDate == null && x.FailedDate == null && x.SubmissionDate != null).ToList();
				List<UserAssignment> aNonSubmittedUserAssignmentList = aAllUserAssignmentList.Where(x => x.SubmissionDate == null).ToList();


				// For example, two required assignments, one passed and one submitted without a
				// result, leave one non-passed row, so the flag becomes false.
				bool aIsCompleted = true;
				if (aNonPassedUserAssignmentList.Count > 0)
				{
					aIsCompleted = false;
				}
				if (this.IsAssignmentCompleted != aIsCompleted)
				{
					this.IsAssignmentCompleted = aIsCompleted;
					this.DoSync = true;
				}


				bool aHasRedoRequests = false;
				if (aRedoUserAssignmentList.Count > 0)
				{
					aHasRedoRequests = true;
				}
				if (this.IsAssignmentRedoRequested != aHasRedoRequests)
				{
					this.IsAssignmentRedoRequested = aHasRedoRequests;
					this.DoSync = true;
				}

				bool aIsPendingReview = false;
				// Pending review needs at least one submission awaiting a result and no
				// unsubmitted assignments: one awaiting row plus one unsubmitted row gives false.
				if (aSubmittedUserAssignmentList.Count > 0 && aNonSubmittedUserAssignmentList.Count == 0)
				{
					aIsPendingReview = true;
				}
				if (this.IsAssignmentPendingReview != aIsPendingReview)
				{
					this.IsAssignmentPendingReview = aIsPendingReview;
					this.DoSync = true;
				}
			}
		}

		/// <summary>
		/// Applies the same rule as IsAssignmentCompleted in UpdateActivityAssignmentStatus without
		/// changing any field; no assignments gives true.
		/// </summary>
		public bool CheckAssignmentCompletionEligibility()
		{
			List<Assignment> aAssignmentList = Assignment.GetAssignmentsByLearningActivityID(this.LearningActivityID);
			List<int> aRequiredAssignmentIDList = aAssignmentList.Where(x => x.IsRequired).Select(x => x.AssignmentID).ToList();
			List<UserAssignment> aAllUserAssignmentList = UserAssignment.GetUserAssignmentsByUserLearningActivityID(this.UserLearningActivityID);

			List<UserAssignment> aNonPassedUserAssignmentList = aAllUserAssignmentList.Where(x => aRequiredAssignmentIDList.Contains(x.AssignmentID) && x.PassedDate == null).ToList();

			if (aNonPassedUserAssignmentList.Count > 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Only the first call stamps the time, sets the status and saves; the parent step below
		/// runs on every call, even for a row that was already complete.
		/// </summary>
		public void CompleteActivity()
		{
			if (this.ActivityCompletionTime == null)
			{
				this.ActivityCompletionTime = DateTime.UtcNow;
				this.IsActivityCompleted = true;

				List<ActivityPartDetailListData> aActivityPartDetailList = ActivityPartDetailListData.GetPartDetailDataList(this.AssociatedLearningActivity, this);
				// One failed part, for example a failed post-exam, sets the status to Failed even
				// though the activity counts as complete.
				int aFailedCount = aActivityPartDetailList.Where(x => x.IsFailed).Count();

				if (aFailedCount > 0)
				{
					this.UserLearningActivityStatusID = Constant.UserLearningActivityStatus.Failed;
				}
				else
				{
					this.UserLearningActivityStatusID = Constant.UserLearningActivityStatus.Completed;
				}

				this.DoSync = true;

				this.Save();
				ThreadSafeSyncMarker.UserActivity.SetRequireSync(this.UserLearningActivityID);
			}

			if (this.AssociatedLearningActivity.ParentID != null)
			{
				// Expects this user to have a row for the parent activity; a null result would
				// throw NullReferenceException on the next line.
				UserLearningActivity aParentActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(this.UserID, this.AssociatedLearningActivity.ParentID.Value);
				// The parent's child count is saved before its eligibility is checked, so a
				// multi-part parent sees this child as completed.
				aParentActivity.UpdateChildActivityProgressCount();

				bool aCompleteEligibility = aParentActivity.CheckActivityCompletionEligibility();
				if (aCompleteEligibility)
				{
					// The parent's own CompleteActivity repeats this step, so completion climbs
					// one level per call up to the root.
					aParentActivity.CompleteActivity();
				}
			}
		}

		/// <summary>
		/// Fills this object from a server JSON record, mapping server user, activity and program
		/// event IDs to local IDs through the given dictionaries; an ID missing from a map throws
		/// KeyNotFoundException. The status ID is copied without mapping. It does not save, and it
		/// returns true whenever it returns.
		/// </summary>
		public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToUserIDMap, Dictionary<int, int> aMainSystemIDToLearningActivityIDMap, Dictionary<int, int> aMainSystemIDToProgramEventIDMap)
		{
			Newtonsoft.Json.Linq.JObject aObject = Newtonsoft.Json.Linq.JObject.Parse(aJSONString);
			this.MainSystemID = aObject.Value<int>("UserLearningActivityID");
			this.UserID = aMainSystemIDToUserIDMap[aObject.Value<int>("UserID")];
			this.LearningActivityID = aMainSystemIDToLearningActivityIDMap[aObject.Value<int>("LearningActivityID")];
			this.UserLearningActivityStatusID = aObject.Value<int>("UserLearningActivityStatusID");
			this.IsAccessRevoked = aObject.Value<bool>("IsAccessRevoked");

			// The program event is read as a string first to test for empty or null, and then read
			// again as an int.
			if (!String.IsNullOrEmpty(aObject.Value<string>("ProgramEventID")))
			{
				int aPEventID = aObject.Value<int>("ProgramEventID");
				this.ProgramEventID = aMainSystemIDToProgramEventIDMap[aPEventID];
			}
			else
			{
				this.ProgramEventID = null;
			}

			// ActivityStartTime must be present and parseable; DateTime.Parse uses the current
			// culture.
			this.ActivityStartTime = DateTime.Parse(aObject.Value<string>("ActivityStartTime"));

			// A missing key, an empty value and a value whose text is a pair of quote characters
			// all count as no time; a parsed completion time also sets IsActivityCompleted, and no
			// time clears it.
			if (aObject["ActivityCompletionTime"] != null && aObject["ActivityCompletionTime"].ToString() != "" && aObject["ActivityCompletionTime"].ToString() != "\"\"")
			{
				this.ActivityCompletionTime = DateTime.Parse(aObject.Value<string>("ActivityCompletionTime"));
				this.IsActivityCompleted = true;
			}
			else
			{
				this.ActivityCompletionTime = null;
				this.IsActivityCompleted = false;
			}

			if (aObject["LearningStartTime"] != null && aObject["LearningStartTime"].ToString() != "" && aObject["LearningStartTime"].ToString() != "\"\"")
			{
				this.LearningStartTime = DateTime.Parse(aObject.Value<string>("LearningStartTime"));
			}
			else
			{
				this.LearningStartTime = null;
			}

			// Same rule as the activity completion time, driving IsLearningCompleted.
			if (aObject["LearningCompletionTime"] != null && aObject["LearningCompletionTime"].ToString() != "" && aObject["LearningCompletionTime"].ToString() != "\"\"")
			{
				this.LearningCompletionTime = DateTime.Parse(aObject.Value<string>("LearningCompletionTime"));
				this.IsLearningCompleted = true;
			}
			else
			{
				this.LearningCompletionTime = null;
				this.IsLearningCompleted = false;
			}

			if (aObject["PreExamStartTime"] != null && aObject["PreExamStartTime"].ToString() != "" && aObject["PreExamStartTime"].ToString() != "\"\"")
			{
				this.PreExamStartTime = DateTime.Parse(aObject.Value<string>("PreExamStartTime"));
			}
			else
			{
				this.PreExamStartTime = null;
			}

			if (aObject["PreExamCompletionTime"] != null && aObject["PreExamCompletionTime"].ToString() != "" && aObject["PreExamCompletionTime"].ToString() != "\"\"")
			{
				this.PreExamCompletionTime = DateTime.Parse(aObject.Value<string>("PreExamCompletionTime"));
			}
			else
			{
				this.PreExamCompletionTime = null;
			}

			if (aObject["PostExamStartTime"] != null && aObject["PostExamStartTime"].ToString() != "" && aObject["PostExamStartTime"].ToString() != "\"\"")
			{
				this.PostExamStartTime = DateTime.Parse(aObject.Value<string>("PostExamStartTime"));
			}
			else
			{
				this.PostExamStartTime = null;
			}

			// Reads the key PostExamCompleteTime, tested only for null or empty.
			if (!String.IsNullOrEmpty(aObject.Value<string>("PostExamCompleteTime")))
			{
				this.PostExamCompletionTime = DateTime.Parse(aObject.Value<string>("PostExamCompleteTime"));
			}
			else
			{
				this.PostExamCompletionTime = null;
			}
			this.CreditStatus = aObject.Value<string>("CreditStatus");
			this.ExternalUrl = aObject.Value<string>("ExternalUrl");
			this.IsAssessmentExamCompleted = aObject.Value<bool>("IsAssessmentExamCompleted");
			this.IsAssignmentCompleted = aObject.Value<bool>("IsAssignmentCompleted");
			this.IsAssignmentPendingReview = aObject.Value<bool>("IsAssignmentPendingReview");
			this.IsAssignmentRedoRequested = aObject.Value<bool>("IsAssignmentRedoRequested");
			this.IsBonusContentCompleted = aObject.Value<bool>("IsBonusContentCompleted");
			this.IsEvaluationCompleted = aObject.Value<bool>("IsEvaluationCompleted");
			this.ChildActivityCompletionCount = aObject.Value<int>("ChildActivityCompletionCount");
			this.Progress = aObject.Value<double>("Progress");
			this.HasCreditsForManualRequest = aObject.Value<bool>("HasCreditsForManualRequest");
			// Read as nullable, so a missing or null value sets no time spent.
			this.TimeSpentInSeconds = aObject.Value<int?>("TimeSpentInSeconds");
			this.ActivityLastVisitedTime = aObject.Value<DateTime>("ActivityLastVisitedTime");

			return true;
		}
		#region Hand Written Methods

		/// <summary>
		/// Most recently visited first.
		/// </summary>
		public static List<UserLearningActivity> GetRecentUserLearningActivitysByUserID(int UserID)
		{
			string aSQL = String.Format(@"SELECT * FROM tblUserLearningActivity WHERE fkUserID = {0} ORDER BY ActivityLastVisitedTime DESC", UserID);

			return GetUserLearningActivitysBySQL(aSQL);
		}

		/// <summary>
		/// The IDs are joined into a comma-separated list inside the IN clause.
		/// </summary>
		public static List<UserLearningActivity> GetUserLearningActivitysByLearningActivityIDListAndUserID(List<int> aLearningActivityIDList, int aUserID)
		{
			string aLearningActivityIDListCSV = String.Join(",", aLearningActivityIDList);

			string aSQL = String.Format(@"SELECT * FROM tblUserLearningActivity WHERE fkUserID = {0} AND fkLearningActivityID IN ({1})", aUserID, aLearningActivityIDListCSV);

			return GetUserLearningActivitysBySQL(aSQL);
		}


		public static List<UserLearningActivity> GetUserLearningActivitysByLearningActivityIDList(List<int> aLearningActivityIDList)
		{
			string aLearningActivityIDListCSV = String.Join(",", aLearningActivityIDList);
			string aSQL = @"SELECT * FROM tblUserLearningActivity WHERE fkLearningActivityID IN (" + aLearningActivityIDListCSV + ")";

			var aUserLearningActivityList = UserLearningActivity.GetUserLearningActivitysBySQL(aSQL);

			return aUserLearningActivityList;
		}

		/// <summary>
		/// Creates and saves the row with status ID 1, start and last-visited times set to now in
		/// UTC, DoSync true and no MainSystemID, then creates a user module row per module, user
		/// section rows per section and user exams for the pre-exam and post-exam. It is saved
		/// first so that its auto-increment ID exists before the module rows refer to it.
		/// </summary>
		public static UserLearningActivity GenerateNewUserLearningActivity(LearningActivity aLearningActivity, int? aProgramEventID, int aUserID, bool aIsDownloaded)
		{
			UserLearningActivity aNewItem = new UserLearningActivity(aUserID, aLearningActivity.LearningActivityID, aProgramEventID, 1, false, DateTime.UtcNow, null, false, null, null, false, null, null, null, null, false, false, false, false, false, false, 0, 0, false, false, 0, "", "", true, aIsDownloaded, DateTime.UtcNow, null);

			aNewItem.Save();


			// Generate All UserLearningActivityModule
			List<LearningActivityModule> aLearningActivityModuleList = LearningActivityModule.GetLearningActivityModulesByLearningActivityID(aLearningActivity.LearningActivityID);

			if (aLearningActivityModuleList.Count > 0)
			{
				List<UserLearningActivityModule> aAllGeneratedModuleList = new List<UserLearningActivityModule>();

				foreach (var aModule in aLearningActivityModuleList)
				{
					UserLearningActivityModule aNewModuleItem = new UserLearningActivityModule(aNewItem.UserLearningActivityID,
						aModule.LearningActivityModuleID,
						null,
						false,
						null,
						false,
						true,
						null);

					aAllGeneratedModuleList.Add(aNewModuleItem);
				}

				// Section rows are built after this save and read each module's
				// UserLearningActivityModuleID, so they rely on that ID being filled in by the
				// save.
				UserLearningActivityModule.SaveAll(aAllGeneratedModuleList);


				List<LearningActivityModuleSection> aLearningActivityModuleSectionList = LearningActivityModuleSection.GetLearningActivityModuleSectionsByLearningActivityID(aLearningActivity.LearningActivityID);
				List<UserLearningActivityModuleSection> aAllGeneratedModuleSectionList = new List<UserLearningActivityModuleSection>();

				if (aLearningActivityModuleSectionList.Count > 0)
				{
					foreach (var aUserModule in aAllGeneratedModuleList)
					{
						// Sections are matched to their user module by LearningActivityModuleID.
						List<LearningActivityModuleSection> aModuleListBelongToUserModule = aLearningActivityModuleSectionList.Where(x => x.LearningActivityModuleID == aUserModule.LearningActivityModuleID).ToList();

						foreach (var aModuleSection in aModuleListBelongToUserModule)
						{
							UserLearningActivityModuleSection aNewModuleSectionItem = new UserLearningActivityModuleSection(aUserModule.UserLearningActivityModuleID,
								aModuleSection.LearningActivityModuleSectionID,
								null,
								false,
								null,
								false,
								true,
								null);

							aAllGeneratedModuleSectionList.Add(aNewModuleSectionItem);
						}
					}

					UserLearningActivityModuleSection.SaveAll(aAllGeneratedModuleSectionList);
				}
			}

			if (aLearningActivity.PreExamID != null)
			{
				Exam aPreExam = Exam.GetExamByExamID(aLearningActivity.PreExamID.Value);
				// Each exam is created with its own AllowLearningMode setting and the same
				// downloaded flag as the row.
				UserExam aPreUserExam = UserExam.GenerateNewUserExam(aPreExam, aUserID, aPreExam.AllowLearningMode, aIsDownloaded);
			}

			if (aLearningActivity.PostExamID != null)
			{
				Exam aPostExam = Exam.GetExamByExamID(aLearningActivity.PostExamID.Value);
				UserExam aPostUserExam = UserExam.GenerateNewUserExam(aPostExam, aUserID, aPostExam.AllowLearningMode, aIsDownloaded);
			}

			AppLogger.Info(String.Format("Locally Generated User Learning Activity with LearningActivity MainSystemID {0} And UserID {1}", aLearningActivity.MainSystemID, aUserID));

			return aNewItem;
		}

		/// <summary>
		/// Returns null when the user has no row for that activity.
		/// </summary>
		public static UserLearningActivity GetFirstUserLearningActivityByUserIDAndLearningActivityID(int aUserID, int aLearningActivityID)
		{
			return GetFirstUserLearningActivityBySQL(String.Format("SELECT * FROM tblUserLearningActivity WHERE fkUserID={0} AND fkLearningActivityID={1} LIMIT 1", aUserID, aLearningActivityID));
		}

		/// <summary>
		/// Finds the activity that uses the exam, then this user's row for it.
		/// </summary>
		public static UserLearningActivity GetUserLearningActivityByExamAndUserID(Exam aExam, int aUserID)
		{
			LearningActivity aLearningActivity = LearningActivity.GetFirstLearningActivityByExam(aExam);
			UserLearningActivity aUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(aUserID, aLearningActivity.LearningActivityID);

			return aUserLearningActivity;
		}

		/// <summary>
		/// For a parent row, refreshes each child's total and sets its own to the sum of the
		/// children's stored totals. For a leaf row, adds asset engagement seconds to exam seconds
		/// and, when doCalculateParent is true, passes the result up to its ancestors. By default a
		/// total that is not larger than the stored one is ignored: 300 plus 120 engagement seconds
		/// and 200 exam seconds give 620, and a stored 700 stays.
		/// </summary>
		public void UpdateTimeSpentInSeconds(bool doCalculateParent, bool doCalculateNonMultipart, bool aOnlyUpdateIfLarger = true)
		{
			// Find if this is a parent activity
			List<LearningActivity> aChildActivityList = LearningActivity.GetLearningActivitysByParentID(this.LearningActivityID);

			if (aChildActivityList.Count() > 0)
			{
				foreach (var aChildLearningActivity in aChildActivityList)
				{
					UserLearningActivity aUserLearning = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(this.UserID, aChildLearningActivity.LearningActivityID);
					if (aUserLearning != null)
					{
						// Children are refreshed with doCalculateParent false so they do not climb
						// back up to this row.
						aUserLearning.UpdateTimeSpentInSeconds(false, doCalculateNonMultipart);
					}
				}

				List<int> aLearningActivityIDList = aChildActivityList.Select(x => x.LearningActivityID).ToList();
				List<UserLearningActivity> aUserLearningActivityList = UserLearningActivity.GetUserLearningActivitysByLearningActivityIDListAndUserID(aLearningActivityIDList, this.UserID);

				// Children with a null total add nothing to the sum.
				int aTotalSecondsSpent = aUserLearningActivityList.Where(x => x.TimeSpentInSeconds != null).Sum(x => x.TimeSpentInSeconds.Value);
				if(aOnlyUpdateIfLarger)
				{
					if(TimeSpentInSeconds != null && aTotalSecondsSpent <= TimeSpentInSeconds)
					{
						// Returning here skips the Save; the parent branch never calls the
						// ancestor rollup itself.
						return;
					}
				}

				this.TimeSpentInSeconds = aTotalSecondsSpent;

				this.Save();
			}
			else
			{
				List<LearningActivityAsset> aActivityAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(this.LearningActivityID);
				List<int> aActivityAssetIDList = aActivityAssetList.Select(x => x.LearningActivityAssetID).ToList();

				List<LearningActivityAssetViewHistory> aAssetViewHistoryList = LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetIDList(this.UserLearningActivityID, aActivityAssetIDList);
				// Only assets that have a history row with an engagement time are counted.
				int aAssetTotalSecondsSpent = aAssetViewHistoryList.Where(x => x.EngagementTimeInSeconds != null).Sum(x => x.EngagementTimeInSeconds.Value);

				LearningActivity aLearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(this.LearningActivityID);

				List<int> aExamIDList = new List<int>();

				if (aLearningActivity.PreExamID != null)
				{
					aExamIDList.Add(aLearningActivity.PreExamID.Value);
				}
				if (aLearningActivity.PostExamID != null)
				{
					aExamIDList.Add(aLearningActivity.PostExamID.Value);
				}
				if (aLearningActivity.AssessmentExamID != null)
				{
					aExamIDList.Add(aLearningActivity.AssessmentExamID.Value);
				}
				int aExamTotalSecondsSpent = 0;

				if (aExamIDList.Count > 0)
				{
					// Exam seconds come from this user's attempts at the activity's pre-exam,
					// post-exam and assessment exam.
					List<UserExam> aUserExamList = UserExam.GetUserExamsByExamIDListAndUserID(aExamIDList, this.UserID);
					aExamTotalSecondsSpent = aUserExamList.Sum(x => x.SecondsSpent);
				}

				int aTotalSecondsSpent = aAssetTotalSecondsSpent + aExamTotalSecondsSpent;

				if (aOnlyUpdateIfLarger && TimeSpentInSeconds != null && aTotalSecondsSpent <= TimeSpentInSeconds)
				{
					// do nothing
				}
				else
				{
					// update the current value
					this.TimeSpentInSeconds = aTotalSecondsSpent;

					this.Save();
				}

				// Only a leaf row with a parent starts the ancestor rollup.
				if (aLearningActivity.ParentID != null && doCalculateParent)
				{
					UserLearningActivity.UpdateParentTimeSpentInSeconds(this, doCalculateNonMultipart);
				}
			}
		}

		/// <summary>
		/// Collects the chain of ancestors from nearest to root, then updates each ancestor that
		/// has a row for the user. It throws when the activity has no parent.
		/// </summary>
		public static void UpdateParentTimeSpentInSeconds(UserLearningActivity aCurrentUserLearning, bool doCalculateNonMultipart, bool aOnlyUpdateIfLarger = true)
		{
			LearningActivity aCurrentLearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(aCurrentUserLearning.LearningActivityID);

			if (aCurrentLearningActivity.ParentID != null)
			{
				int aParentID = aCurrentLearningActivity.ParentID.Value;

				// Recursive Loop Grab All Parent And Child ID
				List<int> aLAIDList = new List<int>();
				aLAIDList.Add(aParentID);

				// For a chain C under B under A, starting from C gives [B, A]; B is updated before
				// A, so A's sum already sees B's new total.
				while (aCurrentLearningActivity.ParentID != null)
				{
					aCurrentLearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(aCurrentLearningActivity.ParentID.Value);

					if (aCurrentLearningActivity.ParentID != null)
					{
						aParentID = aCurrentLearningActivity.ParentID.Value;
						aLAIDList.Add(aParentID);
					}
				}

				foreach (var aLAID in aLAIDList)
				{
					UserLearningActivity aParentUserLearning = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(aCurrentUserLearning.UserID, aLAID);

					if (aParentUserLearning != null)
					{
						List<LearningActivity> aChildActivityList = LearningActivity.GetLearningActivitysByParentID(aLAID);
						List<int> aLearningActivityIDList = aChildActivityList.Select(x => x.LearningActivityID).ToList();
						List<UserLearningActivity> aUserLearningActivityList = UserLearningActivity.GetUserLearningActivitysByLearningActivityIDListAndUserID(aLearningActivityIDList, aCurrentUserLearning.UserID);

						// With false each ancestor is re-summed from its children's stored totals;
						// with true each ancestor recomputes its children fully through
						// UpdateTimeSpentInSeconds.
						if(!doCalculateNonMultipart)
						{
							int aTotalSecondsSpent = aUserLearningActivityList.Where(x => x.TimeSpentInSeconds != null).Sum(x => x.TimeSpentInSeconds.Value);

							if (aOnlyUpdateIfLarger)
							{
								if (aParentUserLearning.TimeSpentInSeconds != null && aTotalSecondsSpent <= aParentUserLearning.TimeSpentInSeconds)
								{
									// Skips only this ancestor; higher ancestors are still
									// processed.
									continue;
								}
							}

							aParentUserLearning.TimeSpentInSeconds = aTotalSecondsSpent;
							aParentUserLearning.Save();
						}
						else
						{
							aParentUserLearning.UpdateTimeSpentInSeconds(false, doCalculateNonMultipart);	
						}
					}
				}
			}
			else
			{
				throw new Exception("Current Learning Activity Has No Parent");
			}
		}

		/// <summary>
		/// Looks a row up by its server-side ID; returns null when none matches.
		/// </summary>
		public static UserLearningActivity GetUserLearningActivityByMainSystemID(int aMainSystemID)
		{
			string aSQL = String.Format("SELECT * FROM tblUserLearningActivity WHERE MainSystemID={0} LIMIT 1", aMainSystemID);
			return GetFirstUserLearningActivityBySQL(aSQL);
		}
		#endregion

		// Properties
		[SQLite.PrimaryKey, SQLite.AutoIncrement()]
		[SQLite.Column("pkUserLearningActivityID")]
		public int UserLearningActivityID { get; set; }
		
		/// <summary>
		/// Each property below follows one pattern: the setter writes the backing field and raises
		/// that field's dirty flag only when the value differs, so assigning an equal value leaves
		/// IsDirty unchanged.
		/// </summary>
		int m_userID;
		[SQLite.Column("fkUserID")]
		public int UserID
		{
			get 
			{
				return m_userID;
			}
			set 
			{
				if (m_userID != value)
				{
					m_userID = value;
					this.m_userIDIsDirty = true;
				}
			}
		}
		
		int m_learningActivityID;
		[SQLite.Column("fkLearningActivityID")]
		public int LearningActivityID
		{
			get 
			{
				return m_learningActivityID;
			}
			set 
			{
				if (m_learningActivityID != value)
				{
					m_learningActivityID = value;
					this.m_learningActivityIDIsDirty = true;
				}
			}
		}
		
		int? m_programEventID;
		[SQLite.Column("fkProgramEventID")]
		public int? ProgramEventID
		{
			get 
			{
				return m_programEventID;
			}
			set 
			{
				if (m_programEventID != value)
				{
					m_programEventID = value;
					this.m_programEventIDIsDirty = true;
				}
			}
		}
		
		int m_userLearningActivityStatusID;
		[SQLite.Column("fkUserLearningActivityStatusID")]
		public int UserLearningActivityStatusID
		{
			get 
			{
				return m_userLearningActivityStatusID;
			}
			set 
			{
				if (m_userLearningActivityStatusID != value)
				{
					m_userLearningActivityStatusID = value;
					this.m_userLearningActivityStatusIDIsDirty = true;
				}
			}
		}
		
		bool m_isAccessRevoked;
		public bool IsAccessRevoked
		{
			get 
			{
				return m_isAccessRevoked;
			}
			set 
			{
				if (m_isAccessRevoked != value)
				{
					m_isAccessRevoked = value;
					this.m_isAccessRevokedIsDirty = true;
				}
			}
		}
		
		DateTime m_activityStartTime;
		public DateTime ActivityStartTime
		{
			get 
			{
				return m_activityStartTime;
			}
			set 
			{
				if (m_activityStartTime != value)
				{
					m_activityStartTime = value;
					this.m_activityStartTimeIsDirty = true;
				}
			}
		}
		
		DateTime? m_activityCompletionTime;
		public DateTime? ActivityCompletionTime
		{
			get 
			{
				return m_activityCompletionTime;
			}
			set 
			{
				if (m_activityCompletionTime != value)
				{
					m_activityCompletionTime = value;
					this.m_activityCompletionTimeIsDirty = true;
				}
			}
		}
		
		/// <summary>
		/// Kept in step with ActivityCompletionTime: CompleteActivity and UpdateDataFromJSONString
		/// set both together.
		/// </summary>
		bool m_isActivityCompleted;
		public bool IsActivityCompleted
		{
			get 
			{
				return m_isActivityCompleted;
			}
			set 
			{
				if (m_isActivityCompleted != value)
				{
					m_isActivityCompleted = value;
					this.m_isActivityCompletedIsDirty = true;
				}
			}
		}
		
		DateTime? m_learningStartTime;
		public DateTime? LearningStartTime
		{
			get 
			{
				return m_learningStartTime;
			}
			set 
			{
				if (m_learningStartTime != value)
				{
					m_learningStartTime = value;
					this.m_learningStartTimeIsDirty = true;
				}
			}
		}
		
		DateTime? m_learningCompletionTime;
		public DateTime? LearningCompletionTime
		{
			get 
			{
				return m_learningCompletionTime;
			}
			set 
			{
				if (m_learningCompletionTime != value)
				{
					m_learningCompletionTime = value;
					this.m_learningCompletionTimeIsDirty = true;
				}
			}
		}
		
		/// <summary>
		/// Kept in step with LearningCompletionTime in the same way by CompleteLearning and
		/// UpdateDataFromJSONString.
		/// </summary>
		bool m_isLearningCompleted;
		public bool IsLearningCompleted
		{
			get 
			{
				return m_isLearningCompleted;
			}
			set 
			{
				if (m_isLearningCompleted != value)
				{
					m_isLearningCompleted = value;
					this.m_isLearningCompletedIsDirty = true;
				}
			}
		}
		
		DateTime? m_preExamStartTime;
		public DateTime? PreExamStartTime
		{
			get 
			{
				return m_preExamStartTime;
			}
			set 
			{
				if (m_preExamStartTime != value)
				{
					m_preExamStartTime = value;
					this.m_preExamStartTimeIsDirty = true;
				}
			}
		}
		
		DateTime? m_preExamCompletionTime;
		public DateTime? PreExamCompletionTime
		{
			get 
			{
				return m_preExamCompletionTime;
			}
			set 
			{
				if (m_preExamCompletionTime != value)
				{
					m_preExamCompletionTime = value;
					this.m_preExamCompletionTimeIsDirty = true;
				}
			}
		}
		
		DateTime? m_postExamStartTime;
		public DateTime? PostExamStartTime
		{
			get 
			{
				return m_postExamStartTime;
			}
			set 
			{
				if (m_postExamStartTime != value)
				{
					m_postExamStartTime = value;
					this.m_postExamStartTimeIsDirty = true;
				}
			}
		}
		
		DateTime? m_postExamCompletionTime;
		public DateTime? PostExamCompletionTime
		{
			get 
			{
				return m_postExamCompletionTime;
			}
			set 
			{
				if (m_postExamCompletionTime != value)
				{
					m_postExamCompletionTime = value;
					this.m_postExamCompletionTimeIsDirty = true;
				}
			}
		}
		
		bool m_isAssessmentExamCompleted;
		public bool IsAssessmentExamCompleted
		{
			get 
			{
				return m_isAssessmentExamCompleted;
			}
			set 
			{
				if (m_isAssessmentExamCompleted != value)
				{
					m_isAssessmentExamCompleted = value;
					this.m_isAssessmentExamCompletedIsDirty = true;
				}
			}
		}
		
		bool m_isAssignmentCompleted;
		public bool IsAssignmentCompleted
		{
			get 
			{
				return m_isAssignmentCompleted;
			}
			set 
			{
				if (m_isAssignmentCompleted != value)
				{
					m_isAssignmentCompleted = value;
					this.m_isAssignmentCompletedIsDirty = true;
				}
			}
		}
		
		bool m_isAssignmentRedoRequested;
		public bool IsAssignmentRedoRequested
		{
			get 
			{
				return m_isAssignmentRedoRequested;
			}
			set 
			{
				if (m_isAssignmentRedoRequested != value)
				{
					m_isAssignmentRedoRequested = value;
					this.m_isAssignmentRedoRequestedIsDirty = true;
				}
			}
		}
		
		bool m_isAssignmentPendingReview;
		public bool IsAssignmentPendingReview
		{
			get 
			{
				return m_isAssignmentPendingReview;
			}
			set 
			{
				if (m_isAssignmentPendingReview != value)
				{
					m_isAssignmentPendingReview = value;
					this.m_isAssignmentPendingReviewIsDirty = true;
				}
			}
		}
		
		bool m_isBonusContentCompleted;
		public bool IsBonusContentCompleted
		{
			get 
			{
				return m_isBonusContentCompleted;
			}
			set 
			{
				if (m_isBonusContentCompleted != value)
				{
					m_isBonusContentCompleted = value;
					this.m_isBonusContentCompletedIsDirty = true;
				}
			}
		}
		
		bool m_isEvaluationCompleted;
		public bool IsEvaluationCompleted
		{
			get 
			{
				return m_isEvaluationCompleted;
			}
			set 
			{
				if (m_isEvaluationCompleted != value)
				{
					m_isEvaluationCompleted = value;
					this.m_isEvaluationCompletedIsDirty = true;
				}
			}
		}
		
		/// <summary>
		/// Written by UpdateChildActivityProgressCount and by UpdateDataFromJSONString, and
		/// compared against the activity's child count by IsAllChildActivityCompleted.
		/// </summary>
		int m_childActivityCompletionCount;
		public int ChildActivityCompletionCount
		{
			get 
			{
				return m_childActivityCompletionCount;
			}
			set 
			{
				if (m_childActivityCompletionCount != value)
				{
					m_childActivityCompletionCount = value;
					this.m_childActivityCompletionCountIsDirty = true;
				}
			}
		}
		
		double m_progress;
		public double Progress
		{
			get 
			{
				return m_progress;
			}
			set 
			{
				if (m_progress != value)
				{
					m_progress = value;
					this.m_progressIsDirty = true;
				}
			}
		}
		
		bool m_hasReadLegalInfo;
		public bool HasReadLegalInfo
		{
			get 
			{
				return m_hasReadLegalInfo;
			}
			set 
			{
				if (m_hasReadLegalInfo != value)
				{
					m_hasReadLegalInfo = value;
					this.m_hasReadLegalInfoIsDirty = true;
				}
			}
		}
		
		bool m_hasCreditsForManualRequest;
		public bool HasCreditsForManualRequest
		{
			get 
			{
				return m_hasCreditsForManualRequest;
			}
			set 
			{
				if (m_hasCreditsForManualRequest != value)
				{
					m_hasCreditsForManualRequest = value;
					this.m_hasCreditsForManualRequestIsDirty = true;
				}
			}
		}
		
		/// <summary>
		/// Null means no total yet; the rollups treat a null child as zero, and any computed total
		/// replaces a null one.
		/// </summary>
		int? m_timeSpentInSeconds;
		public int? TimeSpentInSeconds
		{
			get 
			{
				return m_timeSpentInSeconds;
			}
			set 
			{
				if (m_timeSpentInSeconds != value)
				{
					m_timeSpentInSeconds = value;
					this.m_timeSpentInSecondsIsDirty = true;
				}
			}
		}
		
		string m_creditStatus;
		public string CreditStatus
		{
			get 
			{
				return m_creditStatus;
			}
			set 
			{
				if (m_creditStatus != value)
				{
					m_creditStatus = value;
					this.m_creditStatusIsDirty = true;
				}
			}
		}
		
		string m_externalUrl;
		public string ExternalUrl
		{
			get 
			{
				return m_externalUrl;
			}
			set 
			{
				if (m_externalUrl != value)
				{
					m_externalUrl = value;
					this.m_externalUrlIsDirty = true;
				}
			}
		}
		
		/// <summary>
		/// Set true by the completion paths and assignment status updates in this class, and set
		/// true on new rows.
		/// </summary>
		bool m_doSync;
		public bool DoSync
		{
			get 
			{
				return m_doSync;
			}
			set 
			{
				if (m_doSync != value)
				{
					m_doSync = value;
					this.m_doSyncIsDirty = true;
				}
			}
		}
		
		bool m_isDownloaded;
		public bool IsDownloaded
		{
			get 
			{
				return m_isDownloaded;
			}
			set 
			{
				if (m_isDownloaded != value)
				{
					m_isDownloaded = value;
					this.m_isDownloadedIsDirty = true;
				}
			}
		}
		
		DateTime m_activityLastVisitedTime;
		public DateTime ActivityLastVisitedTime
		{
			get 
			{
				return m_activityLastVisitedTime;
			}
			set 
			{
				if (m_activityLastVisitedTime != value)
				{
					m_activityLastVisitedTime = value;
					this.m_activityLastVisitedTimeIsDirty = true;
				}
			}
		}
		
		/// <summary>
		/// The server-side ID, filled from the JSON key UserLearningActivityID; rows created
		/// locally start with null.
		/// </summary>
		int? m_mainSystemID;
		public int? MainSystemID
		{
			get 
			{
				return m_mainSystemID;
			}
			set 
			{
				if (m_mainSystemID != value)
				{
					m_mainSystemID = value;
					this.m_mainSystemIDIsDirty = true;
				}
			}
		}

		// Construtors
		public UserLearningActivity() : base()
		{
		}
		
		/// <summary>
		/// Writes the backing fields directly, so a new object starts with no dirty flags;
		/// UserLearningActivityID stays at its default until the row is saved.
		/// </summary>
		public UserLearningActivity(int NewUserID, int NewLearningActivityID, int? NewProgramEventID, int NewUserLearningActivityStatusID, bool NewIsAccessRevoked, DateTime NewActivityStartTime, DateTime? NewActivityCompletionTime, bool NewIsActivityCompleted, DateTime? NewLearningStartTime, DateTime? NewLearningCompletionTime, bool NewIsLearningCompleted, DateTime? NewPreExamStartTime, DateTime? NewPreExamCompletionTime, DateTime? NewPostExamStartTime, DateTime? NewPostExamCompletionTime, bool NewIsAssessmentExamCompleted, bool NewIsAssignmentCompleted, bool NewIsAssignmentRedoRequested, bool NewIsAssignmentPendingReview, bool NewIsBonusContentCompleted, bool NewIsEvaluationCompleted, int NewChildActivityCompletionCount, double NewProgress, bool NewHasReadLegalInfo, bool NewHasCreditsForManualRequest, int? NewTimeSpentInSeconds, string NewCreditStatus, string NewExternalUrl, bool NewDoSync, bool NewIsDownloaded, DateTime NewActivityLastVisitedTime, int? NewMainSystemID) : base()
		{
			this.m_userID = NewUserID;
			this.m_learningActivityID = NewLearningActivityID;
			this.m_programEventID = NewProgramEventID;
			this.m_userLearningActivityStatusID = NewUserLearningActivityStatusID;
			this.m_isAccessRevoked = NewIsAccessRevoked;
			this.m_activityStartTime = NewActivityStartTime;
			this.m_activityCompletionTime = NewActivityCompletionTime;
			this.m_isActivityCompleted = NewIsActivityCompleted;
			this.m_learningStartTime = NewLearningStartTime;
			this.m_learningCompletionTime = NewLearningCompletionTime;
			this.m_isLearningCompleted = NewIsLearningCompleted;
			this.m_preExamStartTime = NewPreExamStartTime;
			this.m_preExamCompletionTime = NewPreExamCompletionTime;
			this.m_postExamStartTime = NewPostExamStartTime;
			this.m_postExamCompletionTime = NewPostExamCompletionTime;
			this.m_isAssessmentExamCompleted = NewIsAssessmentExamCompleted;
			this.m_isAssignmentCompleted = NewIsAssignmentCompleted;
			this.m_isAssignmentRedoRequested = NewIsAssignmentRedoRequested;
			this.m_isAssignmentPendingReview = NewIsAssignmentPendingReview;
			this.m_isBonusContentCompleted = NewIsBonusContentCompleted;
			this.m_isEvaluationCompleted = NewIsEvaluationCompleted;
			this.m_childActivityCompletionCount = NewChildActivityCompletionCount;
			this.m_progress = NewProgress;
			this.m_hasReadLegalInfo = NewHasReadLegalInfo;
			this.m_hasCreditsForManualRequest = NewHasCreditsForManualRequest;
			this.m_timeSpentInSeconds = NewTimeSpentInSeconds;
			this.m_creditStatus = NewCreditStatus;
			this.m_externalUrl = NewExternalUrl;
			this.m_doSync = NewDoSync;
			this.m_isDownloaded = NewIsDownloaded;
			this.m_activityLastVisitedTime = NewActivityLastVisitedTime;
			this.m_mainSystemID = NewMainSystemID;
		}

		// APIs
		public override int PrimaryKey
		{
			// Exposes the auto-increment key to the base class.
			get
			{
				return this.UserLearningActivityID;
			}
		}

		bool m_userIDIsDirty;
		bool m_learningActivityIDIsDirty;
		bool m_programEventIDIsDirty;
		bool m_userLearningActivityStatusIDIsDirty;
		bool m_isAccessRevokedIsDirty;
		bool m_activityStartTimeIsDirty;
		bool m_activityCompletionTimeIsDirty;
		bool m_isActivityCompletedIsDirty;
		bool m_learningStartTimeIsDirty;
		bool m_learningCompletionTimeIsDirty;
		bool m_isLearningCompletedIsDirty;
		bool m_preExamStartTimeIsDirty;
		bool m_preExamCompletionTimeIsDirty;
		bool m_postExamStartTimeIsDirty;
		bool m_postExamCompletionTimeIsDirty;
		bool m_isAssessmentExamCompletedIsDirty;
		bool m_isAssignmentCompletedIsDirty;
		bool m_isAssignmentRedoRequestedIsDirty;
		bool m_isAssignmentPendingReviewIsDirty;
		bool m_isBonusContentCompletedIsDirty;
		bool m_isEvaluationCompletedIsDirty;
		bool m_childActivityCompletionCountIsDirty;
		bool m_progressIsDirty;
		bool m_hasReadLegalInfoIsDirty;
		bool m_hasCreditsForManualRequestIsDirty;
		bool m_timeSpentInSecondsIsDirty;
		bool m_creditStatusIsDirty;
		bool m_externalUrlIsDirty;
		bool m_doSyncIsDirty;
		bool m_isDownloadedIsDirty;
		bool m_activityLastVisitedTimeIsDirty;
		bool m_mainSystemIDIsDirty;
		public override bool IsDirty 
		{
			get
			{
				// True when any of the 32 field flags is set; UserLearningActivityID has no flag.
				return (m_userIDIsDirty ||
						m_learningActivityIDIsDirty ||
						m_programEventIDIsDirty ||
						m_userLearningActivityStatusIDIsDirty ||
						m_isAccessRevokedIsDirty ||
						m_activityStartTimeIsDirty ||
						m_activityCompletionTimeIsDirty ||
						m_isActivityCompletedIsDirty ||
						m_learningStartTimeIsDirty ||
						m_learningCompletionTimeIsDirty ||
						m_isLearningCompletedIsDirty ||
						m_preExamStartTimeIsDirty ||
						m_preExamCompletionTimeIsDirty ||
						m_postExamStartTimeIsDirty ||
						m_postExamCompletionTimeIsDirty ||
						m_isAssessmentExamCompletedIsDirty ||
						m_isAssignmentCompletedIsDirty ||
						m_isAssignmentRedoRequestedIsDirty ||
						m_isAssignmentPendingReviewIsDirty ||
						m_isBonusContentCompletedIsDirty ||
						m_isEvaluationCompletedIsDirty ||
						m_childActivityCompletionCountIsDirty ||
						m_progressIsDirty ||
						m_hasReadLegalInfoIsDirty ||
						m_hasCreditsForManualRequestIsDirty ||
						m_timeSpentInSecondsIsDirty ||
						m_creditStatusIsDirty ||
						m_externalUrlIsDirty ||
						m_doSyncIsDirty ||
						m_isDownloadedIsDirty ||
						m_activityLastVisitedTimeIsDirty ||
						m_mainSystemIDIsDirty);
			}
		}

		protected override ModelChangeTracker ModelChangeManager 
		{
			get
			{
				return m_objectChangeTracker;
			}
		}
		
		/// <summary>
		/// Clears every field flag, so IsDirty reads false until a setter changes a value again.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			this.m_userIDIsDirty = false;
			this.m_learningActivityIDIsDirty = false;
			this.m_programEventIDIsDirty = false;
			this.m_userLearningActivityStatusIDIsDirty = false;
			this.m_isAccessRevokedIsDirty = false;
			this.m_activityStartTimeIsDirty = false;
			this.m_activityCompletionTimeIsDirty = false;
			this.m_isActivityCompletedIsDirty = false;
			this.m_learningStartTimeIsDirty = false;
			this.m_learningCompletionTimeIsDirty = false;
			this.m_isLearningCompletedIsDirty = false;
			this.m_preExamStartTimeIsDirty = false;
			this.m_preExamCompletionTimeIsDirty = false;
			this.m_postExamStartTimeIsDirty = false;
			this.m_postExamCompletionTimeIsDirty = false;
			this.m_isAssessmentExamCompletedIsDirty = false;
			this.m_isAssignmentCompletedIsDirty = false;
			this.m_isAssignmentRedoRequestedIsDirty = false;
			this.m_isAssignmentPendingReviewIsDirty = false;
			this.m_isBonusContentCompletedIsDirty = false;
			this.m_isEvaluationCompletedIsDirty = false;
			this.m_childActivityCompletionCountIsDirty = false;
			this.m_progressIsDirty = false;
			this.m_hasReadLegalInfoIsDirty = false;
			this.m_hasCreditsForManualRequestIsDirty = false;
			this.m_timeSpentInSecondsIsDirty = false;
			this.m_creditStatusIsDirty = false;
			this.m_externalUrlIsDirty = false;
			this.m_doSyncIsDirty = false;
			this.m_isDownloadedIsDirty = false;
			this.m_activityLastVisitedTimeIsDirty = false;
			this.m_mainSystemIDIsDirty = false;
		}
		
		/// <summary>
		/// Copies from the changed instance each field whose local dirty flag is clear, so local
		/// unsaved edits are kept: with Progress edited locally and a new TimeSpentInSeconds on the
		/// sender, the time is copied and Progress stays. The sender is ignored when it is this
		/// same object, and copying writes the fields directly, so it raises no flags.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			UserLearningActivity aChanged = sender as UserLearningActivity;
		
			if (this == aChanged)
			{
				return;
			}
		
			if (!m_userIDIsDirty)
			{
				m_userID = aChanged.UserID;
			}
		
			if (!m_learningActivityIDIsDirty)
			{
				m_learningActivityID = aChanged.LearningActivityID;
			}
		
			if (!m_programEventIDIsDirty)
			{
				m_programEventID = aChanged.ProgramEventID;
			}
		
			if (!m_userLearningActivityStatusIDIsDirty)
			{
				m_userLearningActivityStatusID = aChanged.UserLearningActivityStatusID;
			}
		
			if (!m_isAccessRevokedIsDirty)
			{
				m_isAccessRevoked = aChanged.IsAccessRevoked;
			}
		
			if (!m_activityStartTimeIsDirty)
			{
				m_activityStartTime = aChanged.ActivityStartTime;
			}
		
			if (!m_activityCompletionTimeIsDirty)
			{
				m_activityCompletionTime = aChanged.ActivityCompletionTime;
			}
		
			if (!m_isActivityCompletedIsDirty)
			{
				m_isActivityCompleted = aChanged.IsActivityCompleted;
			}
		
			if (!m_learningStartTimeIsDirty)
			{
				m_learningStartTime = aChanged.LearningStartTime;
			}
		
			if (!m_learningCompletionTimeIsDirty)
			{
				m_learningCompletionTime = aChanged.LearningCompletionTime;
			}
		
			if (!m_isLearningCompletedIsDirty)
			{
				m_isLearningCompleted = aChanged.IsLearningCompleted;
			}
		
			if (!m_preExamStartTimeIsDirty)
			{
				m_preExamStartTime = aChanged.PreExamStartTime;
			}
		
			if (!m_preExamCompletionTimeIsDirty)
			{
				m_preExamCompletionTime = aChanged.PreExamCompletionTime;
			}
		
			if (!m_postExamStartTimeIsDirty)
			{
				m_postExamStartTime = aChanged.PostExamStartTime;
			}
		
			if (!m_postExamCompletionTimeIsDirty)
			{
				m_postExamCompletionTime = aChanged.PostExamCompletionTime;
			}
		
			if (!m_isAssessmentExamCompletedIsDirty)
			{
				m_isAssessmentExamCompleted = aChanged.IsAssessmentExamCompleted;
			}
		
			if (!m_isAssignmentCompletedIsDirty)
			{
				m_isAssignmentCompleted = aChanged.IsAssignmentCompleted;
			}
		
			if (!m_isAssignmentRedoRequestedIsDirty)
			{
				m_isAssignmentRedoRequested = aChanged.IsAssignmentRedoRequested;
			}
		
			if (!m_isAssignmentPendingReviewIsDirty)
			{
				m_isAssignmentPendingReview = aChanged.IsAssignmentPendingReview;
			}
		
			if (!m_isBonusContentCompletedIsDirty)
			{
				m_isBonusContentCompleted = aChanged.IsBonusContentCompleted;
			}
		
			if (!m_isEvaluationCompletedIsDirty)
			{
				m_isEvaluationCompleted = aChanged.IsEvaluationCompleted;
			}
		
			if (!m_childActivityCompletionCountIsDirty)
			{
				m_childActivityCompletionCount = aChanged.ChildActivityCompletionCount;
			}
		
			if (!m_progressIsDirty)
			{
				m_progress = aChanged.Progress;
			}
		
			if (!m_hasReadLegalInfoIsDirty)
			{
				m_hasReadLegalInfo = aChanged.HasReadLegalInfo;
			}
		
			if (!m_hasCreditsForManualRequestIsDirty)
			{
				m_hasCreditsForManualRequest = aChanged.HasCreditsForManualRequest;
			}
		
			if (!m_timeSpentInSecondsIsDirty)
			{
				m_timeSpentInSeconds = aChanged.TimeSpentInSeconds;
			}
		
			if (!m_creditStatusIsDirty)
			{
				m_creditStatus = aChanged.CreditStatus;
			}
		
			if (!m_externalUrlIsDirty)
			{
				m_externalUrl = aChanged.ExternalUrl;
			}
		
			if (!m_doSyncIsDirty)
			{
				m_doSync = aChanged.DoSync;
			}
		
			if (!m_isDownloadedIsDirty)
			{
				m_isDownloaded = aChanged.IsDownloaded;
			}
		
			if (!m_activityLastVisitedTimeIsDirty)
			{
				m_activityLastVisitedTime = aChanged.ActivityLastVisitedTime;
			}
		
			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = aChanged.MainSystemID;
			}
		}
		
		/// <summary>
		/// Delegates to the base save.
		/// </summary>
		public override int Save()
		{
			return base.Save();
		}
		
		public static void SaveAll(List<UserLearningActivity> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<UserLearningActivity> GetAllUserLearningActivitys()
		{
			// Reads the whole table while holding the repository lock.
			lock (Repository.Locker)
			{
				return (from i in Repository.Instance.Table<UserLearningActivity>() select i).ToList();
			}
		}

		public static UserLearningActivity GetUserLearningActivityByUserLearningActivityID(int UserLearningActivityID)
		{
			lock (Repository.Locker)
			{
				 string aSQL = String.Format("select * from tblUserLearningActivity where pkUserLearningActivityID = {0}", UserLearningActivityID);
		
				 return GetFirstUserLearningActivityBySQL(aSQL);
			}
		}

		public static List<UserLearningActivity> GetUserLearningActivitysByUserLearningActivityIDs(List<int> UserLearningActivityIDs)
		{
			// A null or empty ID list returns an empty list without querying.
			if (UserLearningActivityIDs == null || UserLearningActivityIDs.Count == 0)
			{
				return new List<UserLearningActivity>();
			}

			string aSQL = String.Format("select * from tblUserLearningActivity where pkUserLearningActivityID in ({0})", String.Join(",", UserLearningActivityIDs.ToArray()));
			return GetUserLearningActivitysBySQL(aSQL);
		}

		/// <summary>
		/// Keys are local row IDs and values are server IDs; the next method gives the reverse map.
		/// </summary>
		public static Dictionary<int, int> GetUserLearningActivityIDToMainSystemIDMap()
		{
			string aSQL = "SELECT pkUserLearningActivityID, MainSystemID FROM tblUserLearningActivity";

			return SQL.ExecuteIntIntDictionary(aSQL);
		}

		public static Dictionary<int, int> GetMainSystemIDToUserLearningActivityIDMap()
		{
			string aSQL = "SELECT MainSystemID, pkUserLearningActivityID FROM tblUserLearningActivity";
			
			return SQL.ExecuteIntIntDictionary(aSQL);
		}

		public static List<UserLearningActivity> GetUserLearningActivitysBySQL(String sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<UserLearningActivity>(sql).ToList();
			}
		}

		/// <summary>
		/// GetUserLearningActivitysBySQL takes the same lock again on the same thread, which the
		/// lock statement allows; an empty result returns null.
		/// </summary>
		public static UserLearningActivity GetFirstUserLearningActivityBySQL(String sql)
		{
			lock (Repository.Locker)
			{
				List<UserLearningActivity> aList = GetUserLearningActivitysBySQL(sql);

				if(aList == null || aList.Count == 0)
				{
					return null;
				}

				return aList[0];
			}
		}

		/// <summary>
		/// Deletes only these rows, with none of the related rows or files that CascadeDelete
		/// removes.
		/// </summary>
		public static void DeleteUserLearningActivityByUserLearningActivityIDList(List<int> aUserLearningActivityIDList)
		{
			string aUserLearningActivityIDCSList = String.Format("DELETE FROM tblUserLearningActivity WHERE pkUserLearningActivityID IN({0})", string.Join(",", aUserLearningActivityIDList));

			SQL.ExecuteNonQuery(aUserLearningActivityIDCSList);
		}

		public static List<UserLearningActivity> GetUserLearningActivitysByUserLearningActivityStatusID(int UserLearningActivityStatusID)
		{
			string aSQL = "select * from tblUserLearningActivity where fkUserLearningActivityStatusID = " + UserLearningActivityStatusID.ToString();

			return GetUserLearningActivitysBySQL(aSQL);
		}

		public static List<UserLearningActivity> GetUserLearningActivitysByProgramEventID(int ProgramEventID)
		{
			string aSQL = "select * from tblUserLearningActivity where fkProgramEventID = " + ProgramEventID.ToString();

			return GetUserLearningActivitysBySQL(aSQL);
		}

		public static List<UserLearningActivity> GetUserLearningActivitysByLearningActivityID(int LearningActivityID)
		{
			string aSQL = "select * from tblUserLearningActivity where fkLearningActivityID = " + LearningActivityID.ToString();

			return GetUserLearningActivitysBySQL(aSQL);
		}

		public static List<UserLearningActivity> GetUserLearningActivitysByUserID(int UserID)
		{
			string aSQL = "select * from tblUserLearningActivity where fkUserID = " + UserID.ToString();

			return GetUserLearningActivitysBySQL(aSQL);
		}
	}
}
