/*
 * Builds, for one user, a progress summary of every learning activity. All activities, the user's
 * activity records, the user's exam records and all exams are loaded once and indexed by ID. Each
 * activity then gets a download size and an ordered list of parts (pre-test, modules, child
 * activities, post-test, assessment, assignment, bonus content, evaluation, bundle members). Each
 * part's status is derived from the matching user records. DisplayGradeAsProgress reads the user
 * exams gathered during that build, so it is only meaningful after the assessment exam record, if
 * any, has been added to AssociatedUserExamList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using System.Text.RegularExpressions;

namespace MelviTec.InterfaceModel
{
	/// <summary>
	/// Display model for one activity's progress for a user, filled by
	/// GetLearningActivityProgressData.
	/// </summary>
	public class LearningActivityProgressData
	{
		/// <summary>
		/// Statuses shown per part. NotStarted is the first member, so it is also the value of any
		/// part whose status the code never sets.
		/// </summary>
		public enum ActivityPartStatus
		{
			NotStarted,
			Started,
			Failed,
			Completed
		}

		/// <summary>
		/// One row in an activity's breakdown: a display label, the kind of part from the
		/// business-model enum, and the user's status on it.
		/// </summary>
		public class ActivityPart
		{
			public string PartName { get; set; }

			public BusinessModel.LearningActivity.ActivityPart PartType { get; set; }

			public ActivityPartStatus PartStatus { get; set; }
		}

		public BusinessModel.LearningActivity AssociatedLearningActivity { get; set; }

		public BusinessModel.UserLearningActivity AssociatedUserLearningActivity { get; set; }

		public List<ActivityPart> AssociatedActivityPartList { get; set; }

		/// <summary>
		/// Filled with the pre-test, post-test and assessment exam records the user has for this
		/// activity, in that order, skipping any exam without a record.
		/// </summary>
		public List<BusinessModel.UserExam> AssociatedUserExamList { get; set; }

		public List<Exam> AssociatedExamList { get; set; }

		/// <summary>
		/// Null for activities without an assessment exam. Otherwise it is 0 when the user has no
		/// record, else either the exam score or the answered fraction, as chosen by
		/// DisplayGradeAsProgress.
		/// </summary>
		public float? ActivityProgress { get; set; }

		/// <summary>
		/// True only for an Exam-type activity whose assessment exam record is submitted and also
		/// completed or timed out. It searches AssociatedUserExamList, so during the build it can
		/// only see exam records already added.
		/// </summary>
		public bool DisplayGradeAsProgress
		{
			get
			{
				if (AssociatedLearningActivity != null && AssociatedUserExamList != null)
				{
					if (AssociatedLearningActivity.LearningActivityTypeID == BusinessModel.LearningActivity.LearningActivityType.Exam)
					{
						// An Exam-type activity is expected to carry an AssessmentExamID; reading
						// Value on a null one throws once the list has any entry to compare.
						BusinessModel.UserExam matchedUserExam = AssociatedUserExamList.Where(x => x.ExamID == AssociatedLearningActivity.AssessmentExamID.Value).FirstOrDefault();

						if (matchedUserExam != null && matchedUserExam.IsSubmitted)
						{
							if (matchedUserExam.IsCompleted || matchedUserExam.IsTimedOut)
								return true;
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Activity download size plus the size of one linked exam, chosen by BaseExamID first and
		/// AssessmentExamID second.
		/// </summary>
		public double FullDownloadSizeWithExam { get; set; }

		/// <summary>
		/// The lists start empty so the builder can Add to them directly; the user activity record
		/// and ActivityProgress start null.
		/// </summary>
		public LearningActivityProgressData()
		{
			AssociatedUserExamList = new List<UserExam>();
			AssociatedExamList = new List<Exam>();
			AssociatedActivityPartList = new List<ActivityPart>();
		}

		/// <summary>
		/// Returns one entry per learning activity, in the order GetAllLearningActivitys returns
		/// them, whether or not the user has started it.
		/// </summary>
		public static List<LearningActivityProgressData> GetLearningActivityProgressData(int aUserID)
		{
			// All four lists are loaded once per call and shared by every activity in the loop.
			List<BusinessModel.LearningActivity> learningActivityList = BusinessModel.LearningActivity.GetAllLearningActivitys();
			List<UserLearningActivity> userLearningActivityList = UserLearningActivity.GetUserLearningActivitysByUserID(aUserID);
			List<UserExam> userExamList = UserExam.GetUserExamsByUserID(aUserID);
			List<Exam> examList = BusinessModel.Exam.GetAllExams();

			// Each list is indexed by ID so the per-activity loop looks records up instead of
			// scanning. ToDictionary throws on a repeated key, so the user may have at most one
			// activity record per activity and one exam record per exam.
			Dictionary<int, BusinessModel.LearningActivity> learningActivityDictionary = learningActivityList.ToDictionary(x => x.LearningActivityID, x => x);
			Dictionary<int, UserLearningActivity> userLearningActivityDictionary = userLearningActivityList.ToDictionary(x => x.LearningActivityID, x => x);
			Dictionary<int, UserExam> userExamDictionary = userExamList.ToDictionary(x => x.ExamID, x => x);
			Dictionary<int, Exam> examDictionary = examList.ToDictionary(x => x.ExamID, x => x);

			List<LearningActivityProgressData> learningActivityProgressDataList = new List<LearningActivityProgressData>();
			foreach (BusinessModel.LearningActivity learningActivity in learningActivityList)
			{
				LearningActivityProgressData _newLearningProgressData = new LearningActivityProgressData();
				_newLearningProgressData.AssociatedLearningActivity = learningActivity;

				// Example: a download size of 120 with a base exam of 30 gives 150. The indexer
				// throws if the referenced exam is not in examList.
				if (_newLearningProgressData.AssociatedLearningActivity.BaseExamID.HasValue)
				{
					_newLearningProgressData.FullDownloadSizeWithExam = _newLearningProgressData.AssociatedLearningActivity.FullDownloadMBSize + examDictionary[_newLearningProgressData.AssociatedLearningActivity.BaseExamID.Value].DownloadSize;
				}
				else if (_newLearningProgressData.AssociatedLearningActivity.AssessmentExamID.HasValue)
				{
					_newLearningProgressData.FullDownloadSizeWithExam = _newLearningProgressData.AssociatedLearningActivity.FullDownloadMBSize + examDictionary[_newLearningProgressData.AssociatedLearningActivity.AssessmentExamID.Value].DownloadSize;
				}
				else
				{
					_newLearningProgressData.FullDownloadSizeWithExam = _newLearningProgressData.AssociatedLearningActivity.FullDownloadMBSize;
				}

				// Left null when the user has no record for this activity; each block below that
				// reads it then reports NotStarted for its part.
				if (userLearningActivityDictionary.ContainsKey(_newLearningProgressData.AssociatedLearningActivity.LearningActivityID))
					_newLearningProgressData.AssociatedUserLearningActivity = userLearningActivityDictionary[_newLearningProgressData.AssociatedLearningActivity.LearningActivityID];

				// Reused as a scratch variable. Each block assigns a fresh instance before filling
				// and appending it, so earlier parts are not overwritten.
				ActivityPart _newActivityPart = null;

				//pretest
				if (_newLearningProgressData.AssociatedLearningActivity.PreExamID.HasValue)
				{
					// Added only when the activity has a pre-test. Its status depends on both the
					// user's exam record and the pre-exam times on the activity record.
					_newActivityPart = new ActivityPart();
					_newActivityPart.PartName = "Pre-Test";
					_newActivityPart.PartType = BusinessModel.LearningActivity.ActivityPart.PreExam;

					// The user's pre-test exam record is also collected into
					// AssociatedUserExamList whenever one exists.
					if (userExamDictionary.ContainsKey(_newLearningProgressData.AssociatedLearningActivity.PreExamID.Value))
					{
						UserExam matchedUserExam = userExamDictionary[_newLearningProgressData.AssociatedLearningActivity.PreExamID.Value];
						_newLearningProgressData.AssociatedUserExamList.Add(matchedUserExam);

						if (_newLearningProgressData.AssociatedUserLearningActivity != null)
						{
							// A completion time decides between Failed and Completed from the exam
							// status; any other exam status leaves the default NotStarted. Without
							// a completion time, a start time means Started.
							if (_newLearningProgressData.AssociatedUserLearningActivity.PreExamCompletionTime.HasValue)
							{
								if (matchedUserExam.UserExamStatusID == (int)UserExam.UserExamStatusType.Failed)
								{
									_newActivityPart.PartStatus = ActivityPartStatus.Failed;
								}
								else if (matchedUserExam.UserExamStatusID == (int)UserExam.UserExamStatusType.Submitted)
								{
									_newActivityPart.PartStatus = ActivityPartStatus.Completed;
								}
							}
							else if (_newLearningProgressData.AssociatedUserLearningActivity.PreExamStartTime.HasValue)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Started;
							}
							else
							{
								_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
							}
						}
						else
						{
							_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
						}
					}
					else
					{
						_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
					}

					_newLearningProgressData.AssociatedActivityPartList.Add(_newActivityPart);
				}

				//module content
				if (_newLearningProgressData.AssociatedLearningActivity.Phase1LearningAssetCount > 0 || _newLearningProgressData.AssociatedLearningActivity.HasModules)
				{
					// Shown when there are phase-one assets or modules. Its status comes only from
					// the activity record's learning start and completion times, with completion
					// taking precedence.
					_newActivityPart = new ActivityPart();
					_newActivityPart.PartName = "Course Modules";
					_newActivityPart.PartType = BusinessModel.LearningActivity.ActivityPart.LearningContent;
					if (_newLearningProgressData.AssociatedUserLearningActivity != null)
					{
						if (_newLearningProgressData.AssociatedUserLearningActivity.LearningCompletionTime.HasValue)
						{
							_newActivityPart.PartStatus = ActivityPartStatus.Completed;
						}
						else if (_newLearningProgressData.AssociatedUserLearningActivity.LearningStartTime.HasValue)
						{
							_newActivityPart.PartStatus = ActivityPartStatus.Started;
						}
						else
						{
							_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
						}
					}
					else
					{
						_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
					}

					_newLearningProgressData.AssociatedActivityPartList.Add(_newActivityPart);
				}

				//child activity
				if (_newLearningProgressData.AssociatedLearningActivity.HasChildActivity)
				{
					// Children are taken from the already loaded activity list by ParentID and
					// shown in Sequence order.
					List<BusinessModel.LearningActivity> childActivityList = learningActivityList.Where(x => x.ParentID == _newLearningProgressData.AssociatedLearningActivity.LearningActivityID).OrderBy(x => x.Sequence).ToList();
					foreach (BusinessModel.LearningActivity childActivity in childActivityList)
					{
						_newActivityPart = new ActivityPart();
						_newActivityPart.PartType = BusinessModel.LearningActivity.ActivityPart.ChildActivity;
						// Runs of whitespace collapse to one space, so titles with uneven spacing
						// still compare equal in the prefix test below.
						_newActivityPart.PartName = Regex.Replace(childActivity.Title ?? string.Empty, @"\s+", " ");
						if (userLearningActivityDictionary.ContainsKey(childActivity.LearningActivityID))
						{
							UserLearningActivity matchedChildUserLearningActivity = userLearningActivityDictionary[childActivity.LearningActivityID];
							string parentActivityTitle = Regex.Replace(_newLearningProgressData.AssociatedLearningActivity.Title ?? string.Empty, @"\s+", " ");

							// The parent title is stripped only when the user has a record for the
							// child. Example: parent Safety Basics and child Safety Basics - Part
							// 1 leave " - Part 1", and the next regex removes the leading space
							// and dash to give Part 1. An empty parent title always matches, so
							// only leading non-alphanumerics are removed.
							if (_newActivityPart.PartName.StartsWith(parentActivityTitle))
							{
								_newActivityPart.PartName = _newActivityPart.PartName.Substring(parentActivityTitle.Length);
								_newActivityPart.PartName = Regex.Replace(_newActivityPart.PartName, @"^[^a-zA-Z0-9]+", "");
							}

							// Failed wins over completion. A record that is neither failed,
							// completed nor started keeps the default NotStarted.
							if (matchedChildUserLearningActivity.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Failed)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Failed;
							}
							else if (matchedChildUserLearningActivity.IsActivityCompleted)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Completed;
							}
							else if (matchedChildUserLearningActivity.ActivityStartTime != null)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Started;
							}
						}
						else
						{
							// With no user record for the child, the part is NotStarted and keeps
							// its full normalized title.
							_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
						}

						_newLearningProgressData.AssociatedActivityPartList.Add(_newActivityPart);
					}
				}

				//post test
				if (_newLearningProgressData.AssociatedLearningActivity.PostExamID.HasValue)
				{
					_newActivityPart = new ActivityPart();
					_newActivityPart.PartName = "Post-Test";
					_newActivityPart.PartType = BusinessModel.LearningActivity.ActivityPart.PostExam;

					// Same rules as the pre-test, using the post-test exam record and the activity
					// record's post-exam times.
					if (userExamDictionary.ContainsKey(_newLearningProgressData.AssociatedLearningActivity.PostExamID.Value))
					{
						UserExam matchedUserExam = userExamDictionary[_newLearningProgressData.AssociatedLearningActivity.PostExamID.Value];
						_newLearningProgressData.AssociatedUserExamList.Add(matchedUserExam);

						if (_newLearningProgressData.AssociatedUserLearningActivity != null)
						{
							if (_newLearningProgressData.AssociatedUserLearningActivity.PostExamCompletionTime.HasValue)
							{
								if (matchedUserExam.UserExamStatusID == (int)UserExam.UserExamStatusType.Failed)
								{
									_newActivityPart.PartStatus = ActivityPartStatus.Failed;
								}
								else if (matchedUserExam.UserExamStatusID == (int)UserExam.UserExamStatusType.Submitted)
								{
									_newActivityPart.PartStatus = ActivityPartStatus.Completed;
								}
							}
							else if (_newLearningProgressData.AssociatedUserLearningActivity.PostExamStartTime.HasValue)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Started;
							}
							else
							{
								_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
							}
						}
						else
						{
							_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
						}
					}
					else
					{
						_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
					}

					_newLearningProgressData.AssociatedActivityPartList.Add(_newActivityPart);
				}

				//assessment exam
				if (_newLearningProgressData.AssociatedLearningActivity.AssessmentExamID.HasValue)
				{
					// The assessment block is the only place ActivityProgress is set.
					_newActivityPart = new ActivityPart();
					_newActivityPart.PartName = "Assessment Exam";
					_newActivityPart.PartType = BusinessModel.LearningActivity.ActivityPart.AssessmentExam;
					// Unlike the pre- and post-test blocks, the exam record is only consulted when
					// an activity record exists. Without either record, progress is set to 0.
					if (_newLearningProgressData.AssociatedUserLearningActivity != null)
					{
						if (userExamDictionary.ContainsKey(_newLearningProgressData.AssociatedLearningActivity.AssessmentExamID.Value))
						{
							UserExam matchedUserExam = userExamDictionary[_newLearningProgressData.AssociatedLearningActivity.AssessmentExamID.Value];
							_newLearningProgressData.AssociatedUserExamList.Add(matchedUserExam);

							// Any exam status other than Failed or Submitted counts as Started.
							if (matchedUserExam.UserExamStatusID == (int)UserExam.UserExamStatusType.Failed)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Failed;
							}
							else if (matchedUserExam.UserExamStatusID == (int)UserExam.UserExamStatusType.Submitted)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Completed;
							}
							else
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Started;
							}

							// Must follow the Add above, because DisplayGradeAsProgress finds the
							// assessment record by searching AssociatedUserExamList.
							if (_newLearningProgressData.DisplayGradeAsProgress)
							{
								_newLearningProgressData.ActivityProgress = (float)matchedUserExam.CalculateUserExamScore();
							}
							else
							{
								// Float division: 3 answered of 12 gives 0.25. A
								// TotalQuestionCount of 0 yields NaN or infinity here rather than
								// an exception.
								_newLearningProgressData.ActivityProgress = (float)matchedUserExam.AnsweredQuestionCount / (float)matchedUserExam.TotalQuestionCount;
							}
						}
						else
						{
							_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
							_newLearningProgressData.ActivityProgress = 0;
						}
					}
					else
					{
						_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
						_newLearningProgressData.ActivityProgress = 0;
					}

					_newLearningProgressData.AssociatedActivityPartList.Add(_newActivityPart);
				}

				//assignment
				if (_newLearningProgressData.AssociatedLearningActivity.AssignmentCount > 0)
				{
					_newActivityPart = new ActivityPart();
					_newActivityPart.PartName = "Assignment";
					_newActivityPart.PartType = BusinessModel.LearningActivity.ActivityPart.Assignment;
					if (_newLearningProgressData.AssociatedUserLearningActivity != null)
					{
						List<BusinessModel.UserAssignment> userAssignmentList = BusinessModel.UserAssignment.GetUserAssignmentsByUserLearningActivityID(_newLearningProgressData.AssociatedUserLearningActivity.UserLearningActivityID);
						// Counts only assignments that have a submission date.
						// IsAssignmentCompleted on the activity record overrides this count.
						int assignedAssignmentCount = userAssignmentList.Where(x => x.SubmissionDate.HasValue).Count();

						if (_newLearningProgressData.AssociatedUserLearningActivity.IsAssignmentCompleted)
						{
							_newActivityPart.PartStatus = ActivityPartStatus.Completed;
						}
						else if (assignedAssignmentCount > 0)
						{
							_newActivityPart.PartStatus = ActivityPartStatus.Started;
						}
						else
						{
							_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
						}
					}
					else
					{
						_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
					}

					_newLearningProgressData.AssociatedActivityPartList.Add(_newActivityPart);
				}

				//bonus content
				if (_newLearningProgressData.AssociatedLearningActivity.Phase2LearningAssetCount > 0)
				{
					// Shown when there are phase-two assets; counting finished views needs the
					// activity record.
					_newActivityPart = new ActivityPart();
					_newActivityPart.PartName = "Bonus Content";
					_newActivityPart.PartType = BusinessModel.LearningActivity.ActivityPart.BonusContent;
					if (_newLearningProgressData.AssociatedUserLearningActivity != null)
					{
						List<BusinessModel.LearningActivityAsset> activityAssetList = BusinessModel.LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(_newLearningProgressData.AssociatedUserLearningActivity.LearningActivityID);
						// Keeps only phase-two assets, then keeps only view history for those
						// assets, so views of other content do not count. Example: two finished
						// views among the phase-two assets mark the part Started unless
						// IsBonusContentCompleted is set.
						activityAssetList = activityAssetList.Where(x => x.IsInPhase2).ToList();
						List<int> _activityAssetIDList = activityAssetList.Select(x => x.LearningActivityAssetID).ToList();
						List<BusinessModel.LearningActivityAssetViewHistory> assetViewHistoryList = BusinessModel.LearningActivityAssetViewHistory.GetLearningActivityAssetViewHistorysByUserLearningActivityID(_newLearningProgressData.AssociatedUserLearningActivity.UserLearningActivityID);
						assetViewHistoryList = assetViewHistoryList.Where(x => _activityAssetIDList.Contains(x.LearningActivityAssetID)).ToList();

						int viewedBonusContentCount = assetViewHistoryList.Where(x => x.HasFinished).Count();

						if (_newLearningProgressData.AssociatedUserLearningActivity.IsBonusContentCompleted)
						{
							_newActivityPart.PartStatus = ActivityPartStatus.Completed;
						}
						else if (viewedBonusContentCount > 0)
						{
							_newActivityPart.PartStatus = ActivityPartStatus.Started;
						}
						else
						{
							_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
						}
					}
					else
					{
						_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
					}

					_newLearningProgressData.AssociatedActivityPartList.Add(_newActivityPart);
				}

				//evaluation
				if (_newLearningProgressData.AssociatedLearningActivity.EvaluationQuestionCount > 0)
				{
					_newActivityPart = new ActivityPart();
					_newActivityPart.PartName = "Evaluation";
					_newActivityPart.PartType = BusinessModel.LearningActivity.ActivityPart.Evaluation;
					if (_newLearningProgressData.AssociatedUserLearningActivity != null)
					{
						int evaluationQuestionCount = BusinessModel.EvaluationQuestion.GetLearningActivityEvaluationQuestionCount(_newLearningProgressData.AssociatedUserLearningActivity.LearningActivityID);
						List<BusinessModel.EvaluationResponse> savedEvaluationResponses = BusinessModel.EvaluationResponse.GetUserActivityEvaluationResponses(_newLearningProgressData.AssociatedUserLearningActivity);
						int savedEvaluationResponseCount = savedEvaluationResponses.Count;

						// For a completed activity, a Failed status triggers a check for required
						// evaluation questions still unanswered. With some left, saved responses
						// mean Started and none mean NotStarted; with none left the part is
						// Completed. Incomplete activities use the saved response count alone.
						if (_newLearningProgressData.AssociatedUserLearningActivity.IsActivityCompleted)
						{
							if (_newLearningProgressData.AssociatedUserLearningActivity.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Failed)
							{
								int unansweredActivityRequiredEvaluationQuestionCount = BusinessModel.EvaluationResponse.GetUnansweredActivityRequiredEvaluationQuestionCount(_newLearningProgressData.AssociatedLearningActivity.LearningActivityID, _newLearningProgressData.AssociatedUserLearningActivity.UserID);
								if (unansweredActivityRequiredEvaluationQuestionCount > 0)//activity was required but not evaluated
								{
									if (savedEvaluationResponseCount > 0)//activity has saved but not submitted evaluation
									{
										_newActivityPart.PartStatus = ActivityPartStatus.Started;
									}
									else//activity has never been evaluated
									{
										_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
									}
								}
								else//nothing to do for a required activity that is already completed
								{
									_newActivityPart.PartStatus = ActivityPartStatus.Completed;
								}
								
							}
							else//activity was already evaluated
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Completed;
							}
						}
						else if (savedEvaluationResponseCount > 0)
						{
							_newActivityPart.PartStatus = ActivityPartStatus.Started;
						}
						else
						{
							_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
						}
					}
					else
					{
						_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
					}

					_newLearningProgressData.AssociatedActivityPartList.Add(_newActivityPart);
				}

				//bundle content
				if (_newLearningProgressData.AssociatedLearningActivity.LearningActivityTypeID == BusinessModel.LearningActivity.LearningActivityType.Bundle)
				{
					// Bundle members come from bundle rows rather than ParentID. ToDictionary
					// throws if the same member appears twice in one bundle.
					List<BusinessModel.LearningActivityBundle> learningActivityBundleList = BusinessModel.LearningActivityBundle.GetLearningActivityBundlesByBundleParentLearningActivityID(_newLearningProgressData.AssociatedLearningActivity.LearningActivityID);
					Dictionary<int, int> _childActivityIDToDisplayOrderMap = learningActivityBundleList.ToDictionary(x => x.BundleContentLearningActivityID, x => x.DisplayOrder);

					// Members missing from the loaded activity list are dropped, and the rest are
					// ordered by the bundle's DisplayOrder.
					List<BusinessModel.LearningActivity> childActivityList = learningActivityList.Where(x => _childActivityIDToDisplayOrderMap.ContainsKey(x.LearningActivityID)).OrderBy(x => _childActivityIDToDisplayOrderMap[x.LearningActivityID]).ToList();
					List<BusinessModel.UserLearningActivity> childUserLearningActivityList = userLearningActivityList.Where(x => _childActivityIDToDisplayOrderMap.ContainsKey(x.LearningActivityID)).ToList();

					foreach (BusinessModel.LearningActivity _childActivity in childActivityList)
					{
						_newActivityPart = new ActivityPart();
						_newActivityPart.PartType = BusinessModel.LearningActivity.ActivityPart.ChildActivity;
						_newActivityPart.PartName = Regex.Replace(_childActivity.Title ?? string.Empty, @"\s+", " ");

						// Linear search among the user's records for bundle members. Title
						// stripping and status rules then match the child-activity block above.
						BusinessModel.UserLearningActivity matchedUserLearningActivity = childUserLearningActivityList.Where(x => x.LearningActivityID == _childActivity.LearningActivityID).FirstOrDefault();
						if (matchedUserLearningActivity != null)
						{
							// Looks up the bundle activity itself by its own ID, giving the same
							// title as AssociatedLearningActivity.
							string parentActivityTitle = Regex.Replace(learningActivityDictionary[_newLearningProgressData.AssociatedLearningActivity.LearningActivityID].Title ?? string.Empty, @"\s+", " ");

							if (_newActivityPart.PartName.StartsWith(parentActivityTitle))
							{
								_newActivityPart.PartName = _newActivityPart.PartName.Substring(parentActivityTitle.Length);
								_newActivityPart.PartName = Regex.Replace(_newActivityPart.PartName, @"^[^a-zA-Z0-9]+", "");
							}

							if (matchedUserLearningActivity.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Failed)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Failed;
							}
							else if (matchedUserLearningActivity.IsActivityCompleted)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Completed;
							}
							else if (matchedUserLearningActivity.ActivityStartTime != null)
							{
								_newActivityPart.PartStatus = ActivityPartStatus.Started;
							}
						}
						else
						{
							_newActivityPart.PartStatus = ActivityPartStatus.NotStarted;
						}

						_newLearningProgressData.AssociatedActivityPartList.Add(_newActivityPart);
					}


				}

				// Added after all parts are built, including activities with no user record at
				// all.
				learningActivityProgressDataList.Add(_newLearningProgressData);
			}

			return learningActivityProgressDataList;
		}
	}
}
