using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// A user's attempt at an exam: its mode, timing, submission and progress. Its questions are
	/// UserQuestion rows; custom practice quizzes drawn from them are UserExamQuiz rows. The
	/// exam-level twin of UserExamQuiz.
	/// </summary>
	[Table("tblUserExam")]
	public class UserExam : DbModelBase
	{
		/// <summary>
		/// Shared by all instances so a save of one copy can refresh other in-memory copies of the
		/// same row.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// Status IDs (tblUserExamStatus, seeded by Constant.UserExamStatus) after which the attempt may
		/// be reset: a failed attempt.
		/// </summary>
		public enum UserExamStatus
		{
			Resettable = Constant.UserExamStatus.Failed
		}

		/// <summary>
		/// The outcome of a submitted attempt as its status ID tells it.
		/// </summary>
		public enum UserExamStatusType
		{
			Submitted = Constant.UserExamStatus.Passed,
			Failed = Constant.UserExamStatus.Failed
		}

		public UserExam()
		{
		}

		/// <summary>
		/// A timed attempt whose cutoff has passed.
		/// </summary>
		[Ignore]
		public bool IsTimedOut
		{
			get
			{
				return AccessCutoffDateTime.HasValue && DateTime.UtcNow >= AccessCutoffDateTime.Value;
			}
		}

		/// <summary>
		/// The time left of a timed attempt, zero once the cutoff has passed. Null when the attempt has
		/// no cutoff (not timed, or not started yet) or is submitted.
		/// </summary>
		[Ignore]
		public TimeSpan? RemainingExamTime
		{
			get
			{
				if (AccessCutoffDateTime != null && !IsSubmitted)
				{
					var remainingTime = AccessCutoffDateTime.Value - DateTime.UtcNow;

					if (remainingTime.TotalSeconds < 0)
					{
						remainingTime = TimeSpan.Zero;
					}

					return remainingTime;
				}
				return null;
			}
		}

		/// <summary>
		/// The mode of the attempt as shown to the user.
		/// </summary>
		[Ignore]
		public string SelectedExamMode
		{
			get
			{
				return IsLearningMode ? LanguageManager.LocalizedWord.LearningMode : LanguageManager.LocalizedWord.ExaminationMode;
			}
		}

		/// <summary>
		/// Learning mode grades answers as they come; otherwise grading waits until the attempt is
		/// submitted or its time is out.
		/// </summary>
		[Ignore]
		public bool DoGradeExam
		{
			get
			{
				if (IsLearningMode)
				{
					return true;
				}
				return IsSubmitted || IsTimedOut;
			}
		}

		/// <summary>
		/// The share of the attempt's questions answered correctly, e.g. 7 of 10 gives 0.7; 0 when it
		/// has no questions.
		/// </summary>
		public float CalculateUserExamScore()
		{
			var userQuestionList = UserQuestion.GetUserQuestionsByUserExamID(UserExamID);
			if (userQuestionList.Count == 0)
			{
				return 0;
			}
			return (float)userQuestionList.Count(x => x.HasAnsweredCorrectly) / userQuestionList.Count;
		}

		/// <summary>
		/// Recounts the questions, the answered and the correctly answered ones; the attempt is
		/// completed when every question is answered.
		/// </summary>
		/// <param name="saveNow">If set to <c>true</c> then save to the database when finished.</param>
		public void UpdateUserExamProgress(bool saveNow)
		{
			var userQuestionList = UserQuestion.GetUserQuestionsByUserExamID(UserExamID);
			TotalQuestionCount = userQuestionList.Count;
			AnsweredQuestionCount = userQuestionList.Count(x => x.HasAnswered);
			CorrectQuestionCount = userQuestionList.Count(x => x.HasAnsweredCorrectly);
			IsCompleted = TotalQuestionCount > 0 && AnsweredQuestionCount == TotalQuestionCount;

			if (saveNow)
			{
				Save();
			}
		}

		/// <summary>
		/// Marks this attempt as starting: the start time is set once, and a timed attempt gets its
		/// cutoff from the start time, so opening it again does not extend it.
		/// </summary>
		public void MarkUserExamAsStarted()
		{
			if (ExamStartTime == null)
			{
				ExamStartTime = DateTime.UtcNow;
				DoSync = true;
			}

			if (MaxTimeLimitInMinutes != null && AccessCutoffDateTime == null)
			{
				AccessCutoffDateTime = ExamStartTime.Value.AddMinutes(MaxTimeLimitInMinutes.Value);
				DoSync = true;
			}

			if (IsDirty)
			{
				Save();
				ThreadSafeSyncMarker.UserExam.SetRequireSync(UserExamID);
			}
		}

		/// <summary>
		/// Clears all answers for a retake, puts the questions and options in a new order where the
		/// exam randomizes them, and counts the reset; the reset reaches the server with the next push.
		/// </summary>
		public void ResetUserAnswers()
		{
			var userQuestionList = UserQuestion.GetUserQuestionsByUserExamID(UserExamID);
			var userAnswerOptionList = UserAnswerOption.GetUserAnswerOptionsByUserExamID(UserExamID);

			SequenceUserQuestionsAndAnswerOptions(Exam.GetExamByExamID(ExamID), userQuestionList, userAnswerOptionList);

			ResetAnswers(userQuestionList, userAnswerOptionList);

			ExamResetCount += 1;
			UnsyncedResetCount += 1;
			UnsyncedLocalResetDate = DateTime.UtcNow;
			DoSync = true;
			UpdateUserExamProgress(true);
			ThreadSafeSyncMarker.UserExam.SetRequireSync(UserExamID);
		}

		/// <summary>
		/// Clears the answers to the given questions (Question IDs) only, e.g. those of a practice quiz
		/// taken again.
		/// </summary>
		public void ResetPartialUserAnswers(List<int> questionIDs)
		{
			var userQuestionList = UserQuestion.GetUserQuestionsByUserExamID(UserExamID).Where(x => questionIDs.Contains(x.QuestionID)).ToList();
			var userAnswerOptionList = UserAnswerOption.GetUserAnswerOptionsByUserQuestionIDList(userQuestionList.Select(x => x.UserQuestionID).ToList());

			ResetAnswers(userQuestionList, userAnswerOptionList);

			DoSync = true;
			UpdateUserExamProgress(true);
			ThreadSafeSyncMarker.UserExam.SetRequireSync(UserExamID);
		}

		private static void ResetAnswers(List<UserQuestion> aUserQuestionList, List<UserAnswerOption> aUserAnswerOptionList)
		{
			foreach (var userQuestion in aUserQuestionList)
			{
				userQuestion.HasAnswered = false;
				userQuestion.HasAnsweredCorrectly = false;
				userQuestion.AnsweredDateTime = null;
				userQuestion.AnswerResetDate = DateTime.UtcNow;
				userQuestion.DoSync = true;
			}
			foreach (var userAnswerOption in aUserAnswerOptionList)
			{
				userAnswerOption.IsSelected = false;
			}

			UserQuestion.SaveAll(aUserQuestionList);
			UserAnswerOption.SaveAll(aUserAnswerOptionList);
			ThreadSafeSyncMarker.UserQuestion.SetRequireSync(aUserQuestionList.Select(x => x.UserQuestionID).ToList());
		}

		/// <summary>
		/// Numbers the questions from 1, in random order when the exam randomizes them, and each
		/// question's options from 1, in their default order when the question fixes it and in random
		/// order otherwise. The caller saves.
		/// </summary>
		private static void SequenceUserQuestionsAndAnswerOptions(Exam aExam, List<UserQuestion> aUserQuestionList, List<UserAnswerOption> aUserAnswerOptionList)
		{
			List<int> questionIDList = aUserQuestionList.Select(x => x.QuestionID).Distinct().ToList();
			Dictionary<int, Question> questionMap = Question.GetQuestionsByQuestionIDs(questionIDList).ToDictionary(x => x.QuestionID, x => x);
			Dictionary<int, int> defaultSequenceMap = AnswerOption.GetAnswerOptionsByQuestionIDList(questionIDList).ToDictionary(x => x.AnswerOptionID, x => x.DefaultSequence);

			var orderedUserQuestionList = aUserQuestionList.OrderBy(x => x.Sequence).ToList();
			if (aExam.RandomizeQuestions)
			{
				orderedUserQuestionList.Shuffle();
			}

			for (int i = 0; i < orderedUserQuestionList.Count; ++i)
			{
				var userQuestion = orderedUserQuestionList[i];
				userQuestion.Sequence = i + 1;

				var orderedUserAnswerOptionList = aUserAnswerOptionList.Where(x => x.UserQuestionID == userQuestion.UserQuestionID).OrderBy(x => defaultSequenceMap[x.AnswerOptionID]).ToList();
				if (!questionMap[userQuestion.QuestionID].FixedAnswerOptionSequence)
				{
					orderedUserAnswerOptionList.Shuffle();
				}
				for (int j = 0; j < orderedUserAnswerOptionList.Count; ++j)
				{
					orderedUserAnswerOptionList[j].Sequence = j + 1;
				}
			}
		}

		/// <summary>
		/// Creates a user's attempt at an exam on the device, with a user question for each question
		/// enabled in the exam and a user answer option for each of its options. The attempt has no
		/// server ID until SyncManager pushes it.
		/// </summary>
		public static UserExam GenerateNewUserExam(Exam aExam, int aUserID, bool aIsLearningMode, bool aIsDownloaded)
		{
			var userExam = new UserExam();
			userExam.UserID = aUserID;
			userExam.ExamID = aExam.ExamID;
			userExam.IsLearningMode = aIsLearningMode;
			userExam.MaxTimeLimitInMinutes = aExam.MaxTimeLimitInMinutes;
			userExam.UserExamCreditDescription = aExam.ExamCreditDescription;
			userExam.IsDownloaded = aIsDownloaded;
			userExam.DoSync = true;
			// Saved first so the key is assigned before the user questions refer to it.
			userExam.Save();

			var questionList = Question.GetQuestionsByExamID(aExam.ExamID);
			var userQuestionList = questionList.Select(x => new UserQuestion() { QuestionID = x.QuestionID, UserExamID = userExam.UserExamID }).ToList();
			UserQuestion.SaveAll(userQuestionList);

			var userQuestionIDByQuestionIDMap = userQuestionList.ToDictionary(x => x.QuestionID, x => x.UserQuestionID);
			var userAnswerOptionList = AnswerOption.GetAnswerOptionsByQuestionIDList(questionList.Select(x => x.QuestionID).ToList())
				.Select(x => new UserAnswerOption() { UserQuestionID = userQuestionIDByQuestionIDMap[x.QuestionID], AnswerOptionID = x.AnswerOptionID }).ToList();

			SequenceUserQuestionsAndAnswerOptions(aExam, userQuestionList, userAnswerOptionList);
			UserQuestion.SaveAll(userQuestionList);
			UserAnswerOption.SaveAll(userAnswerOptionList);

			userExam.UpdateUserExamProgress(true);

			return userExam;
		}

		/// <summary>
		/// The user's attempts at the exams that shadow this attempt's exam (ShadowExam); they mirror
		/// this attempt's answers.
		/// </summary>
		public List<UserExam> GetShadowingUserExamList()
		{
			if (!ShadowExam.ExamIDToShadowingExamIDListMap.ContainsKey(ExamID))
			{
				return new List<UserExam>();
			}

			List<int> shadowingExamIDList = ShadowExam.ExamIDToShadowingExamIDListMap[ExamID];
			return GetUserExamsBySQL($"SELECT * FROM tblUserExam WHERE fkUserID = ? AND fkExamID IN ({string.Join(",", shadowingExamIDList.Select(x => "?"))})",
				new object[] { UserID }.Concat(shadowingExamIDList.Cast<object>()).ToArray());
		}

		/// <summary>
		/// Deletes the attempt with its quizzes, questions and answer options, in one transaction.
		/// </summary>
		public void CascadeDelete()
		{
			SQL.Execute(GetCascadeDeleteSql());
		}

		/// <summary>
		/// The statements that delete the attempt and the rows under it, children first. Only
		/// UserExamID is used, so an object read with that column alone will do.
		/// </summary>
		public List<string> GetCascadeDeleteSql()
		{
			List<string> result = new List<string>();

			result.Add($"DELETE FROM tblUserExamQuizQuestion WHERE fkUserExamQuizID IN (SELECT pkUserExamQuizID FROM tblUserExamQuiz WHERE fkUserExamID = {UserExamID})");
			result.Add($"DELETE FROM tblUserExamQuiz WHERE fkUserExamID = {UserExamID}");
			result.Add($"DELETE FROM tblUserAnswerOption WHERE fkUserQuestionID IN (SELECT pkUserQuestionID FROM tblUserQuestion WHERE fkUserExamID = {UserExamID})");
			result.Add($"DELETE FROM tblUserQuestion WHERE fkUserExamID = {UserExamID}");
			result.Add($"DELETE FROM tblUserExam WHERE pkUserExamID = {UserExamID}");

			return result;
		}

		/// <summary>
		/// Reads the server's user exam record ("UserExamAndProgress"): UserExamMapID is the server's
		/// ID, ExamID and UserID are the server's IDs of the exam and the user (through the maps),
		/// IsInteractiveMode is the learning mode, and scores come as percentages, a negative or
		/// missing one meaning none; the other columns are read under their own names. DoSync,
		/// IsDownloaded and the unsynced reset data are the device's own. The caller saves.
		/// </summary>
		public bool UpdateDataFromJSONObject(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToExamIDMap, Dictionary<int, int> aMainSystemIDToUserIDMap)
		{
			MainSystemID = aJSONObject.Value<int>("UserExamMapID");
			ExamID = aMainSystemIDToExamIDMap[aJSONObject.Value<int>("ExamID")];
			UserID = aMainSystemIDToUserIDMap[aJSONObject.Value<int>("UserID")];
			UserExamStatusID = aJSONObject.Value<int>("UserExamStatusID");
			ExamStartTime = aJSONObject.Value<DateTime?>("ExamStartTime");
			IsCompleted = aJSONObject.Value<bool>("IsCompleted");
			IsSubmitted = aJSONObject.Value<bool>("IsSubmitted");
			SubmissionDate = aJSONObject.Value<DateTime?>("SubmissionDate");
			IsLearningMode = aJSONObject.Value<bool>("IsInteractiveMode");
			MaxTimeLimitInMinutes = aJSONObject.Value<int?>("MaxTimeLimitInMinutes");
			AccessCutoffDateTime = aJSONObject.Value<DateTime?>("AccessCutoffDateTime");
			HasReadDisclosure = aJSONObject.Value<bool>("HasReadDisclosure");
			HasReadPrivacyPolicy = aJSONObject.Value<bool>("HasReadPrivacyPolicy");
			SecondsSpent = aJSONObject.Value<int>("SecondsSpent");
			TotalQuestionCount = aJSONObject.Value<int>("TotalQuestionCount");
			AnsweredQuestionCount = aJSONObject.Value<int>("AnsweredQuestionCount");
			CorrectQuestionCount = aJSONObject.Value<int>("CorrectQuestionCount");
			UserExamCreditDescription = aJSONObject.Value<string>("UserExamCreditDescription") ?? "";
			IsCreditAvailableForManualRequest = aJSONObject.Value<bool>("IsCreditAvailableForManualRequest");
			ExamResetCount = aJSONObject.Value<int>("ExamResetCount");
			OriginalScore = ConvertServerScore(aJSONObject.Value<double?>("OriginalScore"));
			HighestScore = ConvertServerScore(aJSONObject.Value<double?>("HighestScore"));

			return true;
		}

		/// <summary>
		/// The server's percentage as the fraction kept here, e.g. 85 becomes 0.85.
		/// </summary>
		private static double? ConvertServerScore(double? aServerScore)
		{
			if (aServerScore == null || aServerScore.Value < 0)
			{
				return null;
			}
			return aServerScore.Value / 100;
		}

		#region Model properties

		[PrimaryKey, AutoIncrement, Column("pkUserExamID")]
		public int UserExamID { get; set; }

		private int m_userID;
		private bool m_userIDIsDirty = false;

		[Column("fkUserID")]
		public int UserID
		{
			get { return m_userID; }
			set
			{
				if (m_userID != value)
				{
					m_userID = value;
					m_userIDIsDirty = true;
				}
			}
		}

		private int m_examID;
		private bool m_examIDIsDirty = false;

		[Column("fkExamID")]
		public int ExamID
		{
			get { return m_examID; }
			set
			{
				if (m_examID != value)
				{
					m_examID = value;
					m_examIDIsDirty = true;
				}
			}
		}

		private int m_userExamStatusID = Constant.UserExamStatus.InProgress;
		private bool m_userExamStatusIDIsDirty = false;

		[Column("fkUserExamStatusID")]
		public int UserExamStatusID
		{
			get { return m_userExamStatusID; }
			set
			{
				if (m_userExamStatusID != value)
				{
					m_userExamStatusID = value;
					m_userExamStatusIDIsDirty = true;
				}
			}
		}

		private DateTime? m_examStartTime;
		private bool m_examStartTimeIsDirty = false;

		public DateTime? ExamStartTime
		{
			get { return m_examStartTime; }
			set
			{
				if (m_examStartTime != value)
				{
					m_examStartTime = value;
					m_examStartTimeIsDirty = true;
				}
			}
		}

		private bool m_isCompleted;
		private bool m_isCompletedIsDirty = false;

		public bool IsCompleted
		{
			get { return m_isCompleted; }
			set
			{
				if (m_isCompleted != value)
				{
					m_isCompleted = value;
					m_isCompletedIsDirty = true;
				}
			}
		}

		private bool m_isSubmitted;
		private bool m_isSubmittedIsDirty = false;

		public bool IsSubmitted
		{
			get { return m_isSubmitted; }
			set
			{
				if (m_isSubmitted != value)
				{
					m_isSubmitted = value;
					m_isSubmittedIsDirty = true;
				}
			}
		}

		private DateTime? m_submissionDate;
		private bool m_submissionDateIsDirty = false;

		public DateTime? SubmissionDate
		{
			get { return m_submissionDate; }
			set
			{
				if (m_submissionDate != value)
				{
					m_submissionDate = value;
					m_submissionDateIsDirty = true;
				}
			}
		}

		private bool m_isLearningMode;
		private bool m_isLearningModeIsDirty = false;

		public bool IsLearningMode
		{
			get { return m_isLearningMode; }
			set
			{
				if (m_isLearningMode != value)
				{
					m_isLearningMode = value;
					m_isLearningModeIsDirty = true;
				}
			}
		}

		private int? m_maxTimeLimitInMinutes;
		private bool m_maxTimeLimitInMinutesIsDirty = false;

		public int? MaxTimeLimitInMinutes
		{
			get { return m_maxTimeLimitInMinutes; }
			set
			{
				if (m_maxTimeLimitInMinutes != value)
				{
					m_maxTimeLimitInMinutes = value;
					m_maxTimeLimitInMinutesIsDirty = true;
				}
			}
		}

		private DateTime? m_accessCutoffDateTime;
		private bool m_accessCutoffDateTimeIsDirty = false;

		public DateTime? AccessCutoffDateTime
		{
			get { return m_accessCutoffDateTime; }
			set
			{
				if (m_accessCutoffDateTime != value)
				{
					m_accessCutoffDateTime = value;
					m_accessCutoffDateTimeIsDirty = true;
				}
			}
		}

		private bool m_hasReadDisclosure;
		private bool m_hasReadDisclosureIsDirty = false;

		public bool HasReadDisclosure
		{
			get { return m_hasReadDisclosure; }
			set
			{
				if (m_hasReadDisclosure != value)
				{
					m_hasReadDisclosure = value;
					m_hasReadDisclosureIsDirty = true;
				}
			}
		}

		private bool m_hasReadPrivacyPolicy;
		private bool m_hasReadPrivacyPolicyIsDirty = false;

		public bool HasReadPrivacyPolicy
		{
			get { return m_hasReadPrivacyPolicy; }
			set
			{
				if (m_hasReadPrivacyPolicy != value)
				{
					m_hasReadPrivacyPolicy = value;
					m_hasReadPrivacyPolicyIsDirty = true;
				}
			}
		}

		private int m_secondsSpent;
		private bool m_secondsSpentIsDirty = false;

		public int SecondsSpent
		{
			get { return m_secondsSpent; }
			set
			{
				if (m_secondsSpent != value)
				{
					m_secondsSpent = value;
					m_secondsSpentIsDirty = true;
				}
			}
		}

		private bool m_isDownloaded;
		private bool m_isDownloadedIsDirty = false;

		public bool IsDownloaded
		{
			get { return m_isDownloaded; }
			set
			{
				if (m_isDownloaded != value)
				{
					m_isDownloaded = value;
					m_isDownloadedIsDirty = true;
				}
			}
		}

		private bool m_doSync;
		private bool m_doSyncIsDirty = false;

		public bool DoSync
		{
			get { return m_doSync; }
			set
			{
				if (m_doSync != value)
				{
					m_doSync = value;
					m_doSyncIsDirty = true;
				}
			}
		}

		private int m_totalQuestionCount;
		private bool m_totalQuestionCountIsDirty = false;

		public int TotalQuestionCount
		{
			get { return m_totalQuestionCount; }
			set
			{
				if (m_totalQuestionCount != value)
				{
					m_totalQuestionCount = value;
					m_totalQuestionCountIsDirty = true;
				}
			}
		}

		private int m_answeredQuestionCount;
		private bool m_answeredQuestionCountIsDirty = false;

		public int AnsweredQuestionCount
		{
			get { return m_answeredQuestionCount; }
			set
			{
				if (m_answeredQuestionCount != value)
				{
					m_answeredQuestionCount = value;
					m_answeredQuestionCountIsDirty = true;
				}
			}
		}

		private int m_correctQuestionCount;
		private bool m_correctQuestionCountIsDirty = false;

		public int CorrectQuestionCount
		{
			get { return m_correctQuestionCount; }
			set
			{
				if (m_correctQuestionCount != value)
				{
					m_correctQuestionCount = value;
					m_correctQuestionCountIsDirty = true;
				}
			}
		}

		private string m_userExamCreditDescription = "";
		private bool m_userExamCreditDescriptionIsDirty = false;

		public string UserExamCreditDescription
		{
			get { return m_userExamCreditDescription; }
			set
			{
				if (m_userExamCreditDescription != value)
				{
					m_userExamCreditDescription = value;
					m_userExamCreditDescriptionIsDirty = true;
				}
			}
		}

		private bool m_isCreditAvailableForManualRequest;
		private bool m_isCreditAvailableForManualRequestIsDirty = false;

		public bool IsCreditAvailableForManualRequest
		{
			get { return m_isCreditAvailableForManualRequest; }
			set
			{
				if (m_isCreditAvailableForManualRequest != value)
				{
					m_isCreditAvailableForManualRequest = value;
					m_isCreditAvailableForManualRequestIsDirty = true;
				}
			}
		}

		private int m_examResetCount;
		private bool m_examResetCountIsDirty = false;

		public int ExamResetCount
		{
			get { return m_examResetCount; }
			set
			{
				if (m_examResetCount != value)
				{
					m_examResetCount = value;
					m_examResetCountIsDirty = true;
				}
			}
		}

		private int m_unsyncedResetCount;
		private bool m_unsyncedResetCountIsDirty = false;

		public int UnsyncedResetCount
		{
			get { return m_unsyncedResetCount; }
			set
			{
				if (m_unsyncedResetCount != value)
				{
					m_unsyncedResetCount = value;
					m_unsyncedResetCountIsDirty = true;
				}
			}
		}

		private DateTime? m_unsyncedLocalResetDate;
		private bool m_unsyncedLocalResetDateIsDirty = false;

		public DateTime? UnsyncedLocalResetDate
		{
			get { return m_unsyncedLocalResetDate; }
			set
			{
				if (m_unsyncedLocalResetDate != value)
				{
					m_unsyncedLocalResetDate = value;
					m_unsyncedLocalResetDateIsDirty = true;
				}
			}
		}

		private double? m_originalScore;
		private bool m_originalScoreIsDirty = false;

		public double? OriginalScore
		{
			get { return m_originalScore; }
			set
			{
				if (m_originalScore != value)
				{
					m_originalScore = value;
					m_originalScoreIsDirty = true;
				}
			}
		}

		private double? m_highestScore;
		private bool m_highestScoreIsDirty = false;

		public double? HighestScore
		{
			get { return m_highestScore; }
			set
			{
				if (m_highestScore != value)
				{
					m_highestScore = value;
					m_highestScoreIsDirty = true;
				}
			}
		}

		private int? m_lastAccessedUserQuestionID;
		private bool m_lastAccessedUserQuestionIDIsDirty = false;

		public int? LastAccessedUserQuestionID
		{
			get { return m_lastAccessedUserQuestionID; }
			set
			{
				if (m_lastAccessedUserQuestionID != value)
				{
					m_lastAccessedUserQuestionID = value;
					m_lastAccessedUserQuestionIDIsDirty = true;
				}
			}
		}

		private int? m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;

		public int? MainSystemID
		{
			get { return m_mainSystemID; }
			set
			{
				if (m_mainSystemID != value)
				{
					m_mainSystemID = value;
					m_mainSystemIDIsDirty = true;
				}
			}
		}

		#endregion // Model properties

		#region Inherited DbModelBase Methods

		public override int PrimaryKey { get { return UserExamID; } }

		public override bool IsDirty
		{
			get { return
					m_userIDIsDirty
					|| m_examIDIsDirty
					|| m_userExamStatusIDIsDirty
					|| m_examStartTimeIsDirty
					|| m_isCompletedIsDirty
					|| m_isSubmittedIsDirty
					|| m_submissionDateIsDirty
					|| m_isLearningModeIsDirty
					|| m_maxTimeLimitInMinutesIsDirty
					|| m_accessCutoffDateTimeIsDirty
					|| m_hasReadDisclosureIsDirty
					|| m_hasReadPrivacyPolicyIsDirty
					|| m_secondsSpentIsDirty
					|| m_isDownloadedIsDirty
					|| m_doSyncIsDirty
					|| m_totalQuestionCountIsDirty
					|| m_answeredQuestionCountIsDirty
					|| m_correctQuestionCountIsDirty
					|| m_userExamCreditDescriptionIsDirty
					|| m_isCreditAvailableForManualRequestIsDirty
					|| m_examResetCountIsDirty
					|| m_unsyncedResetCountIsDirty
					|| m_unsyncedLocalResetDateIsDirty
					|| m_originalScoreIsDirty
					|| m_highestScoreIsDirty
					|| m_lastAccessedUserQuestionIDIsDirty
					|| m_mainSystemIDIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			m_userIDIsDirty = false;
			m_examIDIsDirty = false;
			m_userExamStatusIDIsDirty = false;
			m_examStartTimeIsDirty = false;
			m_isCompletedIsDirty = false;
			m_isSubmittedIsDirty = false;
			m_submissionDateIsDirty = false;
			m_isLearningModeIsDirty = false;
			m_maxTimeLimitInMinutesIsDirty = false;
			m_accessCutoffDateTimeIsDirty = false;
			m_hasReadDisclosureIsDirty = false;
			m_hasReadPrivacyPolicyIsDirty = false;
			m_secondsSpentIsDirty = false;
			m_isDownloadedIsDirty = false;
			m_doSyncIsDirty = false;
			m_totalQuestionCountIsDirty = false;
			m_answeredQuestionCountIsDirty = false;
			m_correctQuestionCountIsDirty = false;
			m_userExamCreditDescriptionIsDirty = false;
			m_isCreditAvailableForManualRequestIsDirty = false;
			m_examResetCountIsDirty = false;
			m_unsyncedResetCountIsDirty = false;
			m_unsyncedLocalResetDateIsDirty = false;
			m_originalScoreIsDirty = false;
			m_highestScoreIsDirty = false;
			m_lastAccessedUserQuestionIDIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as UserExam;

			if (this == obj)
			{
				return;
			}

			if (!m_userIDIsDirty)
			{
				m_userID = obj.UserID;
			}

			if (!m_examIDIsDirty)
			{
				m_examID = obj.ExamID;
			}

			if (!m_userExamStatusIDIsDirty)
			{
				m_userExamStatusID = obj.UserExamStatusID;
			}

			if (!m_examStartTimeIsDirty)
			{
				m_examStartTime = obj.ExamStartTime;
			}

			if (!m_isCompletedIsDirty)
			{
				m_isCompleted = obj.IsCompleted;
			}

			if (!m_isSubmittedIsDirty)
			{
				m_isSubmitted = obj.IsSubmitted;
			}

			if (!m_submissionDateIsDirty)
			{
				m_submissionDate = obj.SubmissionDate;
			}

			if (!m_isLearningModeIsDirty)
			{
				m_isLearningMode = obj.IsLearningMode;
			}

			if (!m_maxTimeLimitInMinutesIsDirty)
			{
				m_maxTimeLimitInMinutes = obj.MaxTimeLimitInMinutes;
			}

			if (!m_accessCutoffDateTimeIsDirty)
			{
				m_accessCutoffDateTime = obj.AccessCutoffDateTime;
			}

			if (!m_hasReadDisclosureIsDirty)
			{
				m_hasReadDisclosure = obj.HasReadDisclosure;
			}

			if (!m_hasReadPrivacyPolicyIsDirty)
			{
				m_hasReadPrivacyPolicy = obj.HasReadPrivacyPolicy;
			}

			if (!m_secondsSpentIsDirty)
			{
				m_secondsSpent = obj.SecondsSpent;
			}

			if (!m_isDownloadedIsDirty)
			{
				m_isDownloaded = obj.IsDownloaded;
			}

			if (!m_doSyncIsDirty)
			{
				m_doSync = obj.DoSync;
			}

			if (!m_totalQuestionCountIsDirty)
			{
				m_totalQuestionCount = obj.TotalQuestionCount;
			}

			if (!m_answeredQuestionCountIsDirty)
			{
				m_answeredQuestionCount = obj.AnsweredQuestionCount;
			}

			if (!m_correctQuestionCountIsDirty)
			{
				m_correctQuestionCount = obj.CorrectQuestionCount;
			}

			if (!m_userExamCreditDescriptionIsDirty)
			{
				m_userExamCreditDescription = obj.UserExamCreditDescription;
			}

			if (!m_isCreditAvailableForManualRequestIsDirty)
			{
				m_isCreditAvailableForManualRequest = obj.IsCreditAvailableForManualRequest;
			}

			if (!m_examResetCountIsDirty)
			{
				m_examResetCount = obj.ExamResetCount;
			}

			if (!m_unsyncedResetCountIsDirty)
			{
				m_unsyncedResetCount = obj.UnsyncedResetCount;
			}

			if (!m_unsyncedLocalResetDateIsDirty)
			{
				m_unsyncedLocalResetDate = obj.UnsyncedLocalResetDate;
			}

			if (!m_originalScoreIsDirty)
			{
				m_originalScore = obj.OriginalScore;
			}

			if (!m_highestScoreIsDirty)
			{
				m_highestScore = obj.HighestScore;
			}

			if (!m_lastAccessedUserQuestionIDIsDirty)
			{
				m_lastAccessedUserQuestionID = obj.LastAccessedUserQuestionID;
			}

			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = obj.MainSystemID;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<UserExam> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<UserExam> GetAllUserExams()
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<UserExam>().ToList();
			}
		}

		public static UserExam GetUserExamByUserExamID(int aUserExamID)
		{
			return GetUserExamsBySQL("SELECT * FROM tblUserExam WHERE pkUserExamID = ?", aUserExamID).FirstOrDefault();
		}

		public static UserExam GetUserExamByMainSystemID(int aMainSystemID)
		{
			return GetUserExamsBySQL("SELECT * FROM tblUserExam WHERE MainSystemID = ?", aMainSystemID).FirstOrDefault();
		}

		public static List<UserExam> GetUserExamsByUserExamIDs(List<int> aUserExamIDList)
		{
			return GetUserExamsBySQL($"SELECT * FROM tblUserExam WHERE pkUserExamID IN ({string.Join(",", aUserExamIDList.Select(x => "?"))})", aUserExamIDList.Cast<object>().ToArray());
		}

		public static Dictionary<int, int> GetUserExamIDToMainSystemIDMap()
		{
			return SQL.ExecuteIntIntDictionary("SELECT pkUserExamID, MainSystemID FROM tblUserExam");
		}

		/// <summary>
		/// Runs a SELECT on tblUserExam; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<UserExam> GetUserExamsBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<UserExam>(sql, args);
			}
		}

		public static UserExam GetFirstUserExamByUserIDAndExamID(int aUserID, int aExamID)
		{
			return GetUserExamsBySQL("SELECT * FROM tblUserExam WHERE fkUserID = ? AND fkExamID = ? ORDER BY pkUserExamID", aUserID, aExamID).FirstOrDefault();
		}

		public static List<UserExam> GetUserExamsByUserID(int aUserID)
		{
			return GetUserExamsBySQL("SELECT * FROM tblUserExam WHERE fkUserID = ?", aUserID);
		}

		public static List<UserExam> GetUserExamsByExamIDListAndUserID(List<int> aExamIDList, int aUserID)
		{
			return GetUserExamsBySQL($"SELECT * FROM tblUserExam WHERE fkUserID = ? AND fkExamID IN ({string.Join(",", aExamIDList.Select(x => "?"))})",
				new object[] { aUserID }.Concat(aExamIDList.Cast<object>()).ToArray());
		}

		/// <summary>
		/// The attempts of the users of a kiosk's program event.
		/// </summary>
		public static List<UserExam> GetUserExamsByProgramEventID(int aProgramEventID)
		{
			return GetUserExamsBySQL("SELECT tblUserExam.* FROM tblUserExam INNER JOIN tblUser ON tblUserExam.fkUserID = tblUser.pkUserID WHERE tblUser.fkKioskProgramEventID = ?", aProgramEventID);
		}

		#endregion
	}
}
