/*
 * UserExamQuiz maps one row of tblUserExamQuiz, a single attempt at a quiz inside a user's exam,
 * and holds its timing, completion and score state. A quiz is built by
 * GenerateAdminDefinedUserExamQuiz, which picks questions by one of three rules.
 * MarkUserExamQuizStarted then fixes the start time and any cutoff. UpdateUserQuizProgress or
 * AutoCompleteQuizDueToTimeout sets CompletionDate and Score, and RetakeQuiz clears them again.
 * Each property setter raises its own dirty flag, which IsDirty, UnsetDirtyFlag and
 * HandleObjectChanged use, and DoSync marks rows that GetDoSyncUserExamQuizzes returns for
 * syncing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// The business model class for user exam quizzes.
	/// </summary>
	[Table("tblUserExamQuiz")]
	public class UserExamQuiz : DbModelBase
	{
		/// <summary>
		/// A single tracker is shared by every UserExamQuiz instance and handed to the base class
		/// through ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// sqlite-net needs a parameterless constructor to build rows in Query&lt;T&gt; and
		/// Table&lt;T&gt;; all dirty flags start false here.
		/// </summary>
		public UserExamQuiz()
		{
		}

		/// <summary>
		/// Helps identify whether or not the user has completed the quiz (usually only for timed quizzes).
		/// </summary>
		/// <value><c>true</c> if this instance is completed; otherwise, <c>false</c>.</value>
		public bool IsCompleted{
			get{
				// Completion rests only on CompletionDate being set, so RetakeQuiz makes a quiz
				// incomplete again by nulling it.
				return CompletionDate != null;
			}
		}
			
		/// <summary>
		/// Determines whether or not the should grade quiz
		/// </summary>
		/// <value><c>true</c> if do grade quiz; otherwise, <c>false</c>.</value>
		public bool DoGradeQuiz{
			get{
				// Learning-mode quizzes are graded at any time; other quizzes are graded only
				// after completion.
				if(IsLearningMode){
					return true;
				} else {
					return IsCompleted;
				}
			}
		}

		/// <summary>
		/// Helps determine the amount of remaining quiz time.  If it's null, then no time limit exists.
		/// <br />
		/// However, if the quiz is already completed, then no more time can be done.
		/// Null will also be returned in that case.
		/// </summary>
		/// <value>The remaining quiz time.</value>
		public TimeSpan? RemainingQuizTime{
			get{
				// A quiz with no cutoff, or one already completed, yields null. Example: cutoff
				// 10:30 UTC, now 10:12 UTC, gives 18 minutes.
				if(AccessCutoffDateTime != null && !IsCompleted){
					var remainingTime = AccessCutoffDateTime.Value - DateTime.UtcNow;

					// Past the cutoff the result is clamped to TimeSpan.Zero rather than null, so
					// callers can tell "expired" apart from "no limit".
					if(remainingTime.TotalSeconds < 0){
						remainingTime = TimeSpan.Zero;
					}

					return remainingTime;
				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// Updates the user quiz progress.
		/// </summary>
		/// <param name="aDoSave">If set to <c>true</c> then save to the database when finished.</param>
		public void UpdateUserQuizProgress(bool aDoSave){
			// The counts are recomputed from the UserQuestion rows on every call; nothing is
			// cached on this object.
			var userQuestionList = UserQuestion.GetUserQuestionListByUserExamQuizID(UserExamQuizID);
			int totalQuestions = userQuestionList.Count();
			int totalAnswered = userQuestionList.Where(x => x.HasAnswered).Count();
			int totalAnsweredCorrect = userQuestionList.Where(x => x.HasAnsweredCorrectly).Count();
					
			// Completion happens only once every question is answered and only if not already
			// completed, so repeated calls never move CompletionDate or rescore.
			if(!IsCompleted && (totalAnswered == totalQuestions)){
				CompletionDate = DateTime.UtcNow;

				// A quiz finished without ever being started gets a StartTime equal to
				// CompletionDate, which is a zero duration.
				if(StartTime == null){
					StartTime = CompletionDate;
				}

				// Score is a fraction from 0 to 1. Example: 8 correct of 10 gives 0.8.
				Score = ((double)totalAnsweredCorrect / (double)totalQuestions);
				// Raising DoSync puts the row in the set returned by GetDoSyncUserExamQuizzes.
				DoSync = true;

				// When aDoSave is false the changes stay pending in the dirty flags until the
				// caller saves.
				if(aDoSave){
					Save();
				}
			}					
		}

		/// <summary>
		/// Auto completes the quiz when the time allocated for the quiz is expired.
		/// </summary>
		public void AutoCompleteQuizDueToTimeout(bool aDoSave){
			// Unlike UpdateUserQuizProgress, this does not wait for all answers, and unanswered
			// questions count as wrong. Example: 3 correct of 10 with 4 unanswered gives 0.3.
			var userQuestionList = UserQuestion.GetUserQuestionListByUserExamQuizID(UserExamQuizID);
			int totalQuestions = userQuestionList.Count();
			int totalAnsweredCorrect = userQuestionList.Where(x => x.HasAnsweredCorrectly).Count();

			// StartTime is left as it is here, and an already completed quiz keeps its original
			// score and date.
			if(!IsCompleted){
				CompletionDate = DateTime.UtcNow;
				Score = ((double)totalAnsweredCorrect / (double)totalQuestions);
				// IsTimedOut records that this completion came from the clock rather than from
				// answering everything.
				IsTimedOut = true;
				DoSync = true;

				if(aDoSave){
					Save();
				}
			}						
		}

		/// <summary>
		/// Gets the user exam quizzes for a list of user exam IDs.
		/// </summary>
		/// <returns>The user exam quizzes by user exam ID list.</returns>
		/// <param name="aUserExamIDList">A user exam ID list.</param>
		public static List<UserExamQuiz> GetUserExamQuizzesByUserExamIDList(List<int> aUserExamIDList){
			// The IDs are joined into an IN list. Example: [3, 7] becomes "IN(3,7)".
			var sql = $"SELECT * FROM tblUserExamQuiz WHERE fkUserExamID IN({string.Join(",", aUserExamIDList)})";

			return GetUserExamQuizsBySQL(sql);
		}

		/// <summary>
		/// Only builds the statements and does not run them; the caller must run them in list
		/// order.
		/// </summary>
		public static List<string> GetCascadeDeleteSqlByUserExamQuizIDList(IEnumerable<int> aUserQuizIDList){
			List<string> result = new List<string>();

			//The delete sql must be in this order because without it, the foreign key
			// may complain upon saving to the database.
			result.Add($"DELETE FROM tblUserExamQuizQuestion WHERE fkUserExamQuizID IN ({string.Join(",", aUserQuizIDList)})");
			result.Add($"DELETE FROM tblUserExamQuiz WHERE pkUserExamQuizID IN ({string.Join(",", aUserQuizIDList)})");

			return result;
		}

		public static List<string> GetCascadeDeleteSqlByUserExamQuizID(int aUserExamQuizID){
			// Wraps the single ID in a list so both entry points produce the same two statements.
			return GetCascadeDeleteSqlByUserExamQuizIDList(new List<int>{ aUserExamQuizID });
		}
		

		/// <summary>
		/// Rows with DoSync=1 are those changed by progress, timeout or start handling and not yet
		/// cleared.
		/// </summary>
		public static List<UserExamQuiz> GetDoSyncUserExamQuizzes(){
			var sql = $"SELECT * FROM tblUserExamQuiz WHERE DoSync=1";

			return GetUserExamQuizsBySQL(sql);
		}

		public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToUserExamIDMap){
			// JObject.Parse throws on malformed text, so nothing is assigned unless the whole
			// string parses.
			JObject json = JObject.Parse(aJSONString);

			return UpdateDataFromJSONObject(json, aMainSystemIDToUserExamIDMap);
		}

		/// <summary>
		/// Fields are assigned one by one, so an exception partway leaves earlier fields already
		/// changed. MainSystemID and DoSync are not touched, and the method always returns true.
		/// </summary>
		public bool UpdateDataFromJSONObject(JObject aJSONObj, Dictionary<int, int> aMainSystemIDToUserExamIDMap){
			var json = aJSONObj;

			QuizName = json.Value<string>("QuizName");
			// The server's UserExamID is translated to the local key through the map; an ID
			// missing from the map throws KeyNotFoundException.
			UserExamID = aMainSystemIDToUserExamIDMap[json.Value<int>("UserExamID")];
			IsLearningMode = json.Value<bool>("IsLearningMode");
			CreationDate = DateTime.Parse(json.Value<string>("CreationDateInUTC"));
			var completionDate = json.Value<string>("CompletionDateInUTC");
			// An absent or empty value becomes null instead of reaching DateTime.Parse.
			CompletionDate = String.IsNullOrEmpty(completionDate) ? (DateTime?)null : DateTime.Parse(completionDate);
			var score = json.Value<string>("Score");
			// The server sends a percentage, which is divided to match the local 0–1 fraction.
			// Example: "85" becomes 0.85.
			Score = String.IsNullOrEmpty(score) ? (double?)null : double.Parse(score)/100.0;
			var maxTimeLimitInMinutes = json.Value<string>("MaxTimeLimitInMinutes");
			MaxTimeLimitInMinutes = String.IsNullOrEmpty(maxTimeLimitInMinutes) ? (int?)null : int.Parse(maxTimeLimitInMinutes);
			var accessCutoffDateTime = json.Value<string>("AccessCutoffDateTimeInUTC");
			AccessCutoffDateTime = String.IsNullOrEmpty(accessCutoffDateTime) ? (DateTime?)null : DateTime.Parse(accessCutoffDateTime);
			IsTimedOut = json.Value<bool>("IsTimedOut");
			var startTime = json.Value<string>("StartTimeInUTC");
			StartTime = String.IsNullOrEmpty(startTime) ? (DateTime?)null : DateTime.Parse(startTime);
			// LastModifiedDateInUTC has no null guard, so it must be present for DateTime.Parse to
			// succeed.
			ServerLastModifiedDate = DateTime.Parse(json.Value<string>("LastModifiedDateInUTC"));

			return true;
		}

		/// <summary>
		/// Generates a user exam quiz that was defined by the admin/server
		/// </summary>
		/// <returns>The admin defined user exam quiz.</returns>
		/// <param name="aUserExamID">A parent user exam id.</param>
		public static UserExamQuiz GenerateAdminDefinedUserExamQuiz(int aUserExamID){
			//Pull data from the database
			var currentUserExam = UserExam.GetUserExamByUserExamID(aUserExamID);
			// The user exam ID is taken from the saved UserExam row.
			var examData = Exam.GetExamByExamID(currentUserExam.ExamID);
			var currentUserQuestionList = UserQuestion.GetUserQuestionsByUserExamID(currentUserExam.UserExamID);
			// The question IDs are captured for the Contains filter below, where order does not
			// matter.
			List<int> _currentUserQuestionListQuestionID = currentUserQuestionList.Select(x => x.QuestionID).ToList();
			// Shuffles in place, so the Static and DynamicPooling rules both see the questions in
			// random order.
			currentUserQuestionList.Shuffle();
			var allQuestionList = Question.GetAllQuestions();
			// Narrows the global question list to questions that belong to this user exam.
			List<Question> _allCurrentExamQuestionsList = allQuestionList.Where(x => _currentUserQuestionListQuestionID.Contains(x.QuestionID)).ToList();
			var allCategoryList = Category.GetAllCategorys();
			Dictionary<int, Category> _categoryIDToObjMap = allCategoryList.ToDictionary(x => x.CategoryID, x => x);
			// Maps each question to its Category object; a CategoryID missing from the category
			// map makes ToDictionary's selector throw.
			Dictionary<int, Category> _questionIDToCategoryObjMap = _allCurrentExamQuestionsList.ToDictionary(x => x.QuestionID, x => _categoryIDToObjMap[x.CategoryID]);
			var examRequiredQuestionList = ExamCategoryRequiredQuestionCount.GetExamCategoryRequiredQuestionCountsByExamID(examData.ExamID);

			//Count all previously taken exam quizzes
			var userExamQuizzes = GetUserExamQuizsByUserExamID(currentUserExam.UserExamID).ToList();
			// Deleted quizzes are ignored when finding the next quiz number.
			userExamQuizzes = userExamQuizzes.Where(x => !x.IsDeleted).ToList();

			int currentQuizCount = 0;
			int currentMatchedQuizCount = 0;
			// The name is escaped so its characters match literally. Example: "Practice - 2" and
			// "Practice - 5" exist, the highest is 5, and the new quiz becomes "Practice - 6". The
			// pattern is not anchored, so the suffix may sit anywhere in the name.
			string quizNamePattern = Regex.Escape(examData.CustomQuizName ?? string.Empty) + " - ([0-9]+)";
			Regex r = new Regex(quizNamePattern);

			foreach(var _currentUserExamQuiz in userExamQuizzes){
				Match m = r.Match(_currentUserExamQuiz.QuizName);

				if(m.Success){
					// Keeps the largest number seen rather than the last one, because existing
					// quizzes come back in no guaranteed order.
					currentMatchedQuizCount = int.Parse(m.Groups[1].Value);

					if(currentQuizCount < currentMatchedQuizCount){
						currentQuizCount = currentMatchedQuizCount;
					}
				}
			}

			//Generate the quiz
			string currentQuizName = examData.CustomQuizName + " - " + (currentQuizCount + 1);
			var userExamQuiz = new UserExamQuiz();
			userExamQuiz.QuizName = currentQuizName;
			userExamQuiz.UserExamID = currentUserExam.UserExamID;
			// Exams that disallow exam mode produce learning-mode quizzes, which DoGradeQuiz
			// grades at any time.
			userExamQuiz.IsLearningMode = !examData.AllowExamMode;
			userExamQuiz.CreationDate = DateTime.UtcNow;
			userExamQuiz.MaxTimeLimitInMinutes = examData.MaxTimeLimitInMinutes;
			// The quiz is saved first so that UserExamQuizID holds the generated key that every
			// child row below references.
			userExamQuiz.Save();
			var userExamQuestionList = new List<UserExamQuizQuestion>();

			//One to one: Select all questions and put them into the userExamQuizQuestionList
			if(examData.ExamQuestionGenerationRuleID == Constant.ExamQuestionGenerationRule.Static){
				// Static: every user question is included once, in the shuffled order.
				foreach(var currentUserQuestion in currentUserQuestionList){
					var userExamQuizQuestion = new UserExamQuizQuestion();
					userExamQuizQuestion.UserExamQuizID = userExamQuiz.UserExamQuizID;
					userExamQuizQuestion.UserQuestionID = currentUserQuestion.UserQuestionID;
					userExamQuestionList.Add(userExamQuizQuestion);
				}
			//Stochastic: Select a random question and place it into the user exam question list
			} else if (examData.ExamQuestionGenerationRuleID == Constant.ExamQuestionGenerationRule.DynamicPooling){
				// Taking the first RequiredQuestionCount items of the shuffled list picks a random
				// subset with no repeats.
				for(int i = 0; i < examData.RequiredQuestionCount.Value; ++i){
					var userExamQuizQuestion = new UserExamQuizQuestion();
					userExamQuizQuestion.UserExamQuizID = userExamQuiz.UserExamQuizID;
					userExamQuizQuestion.UserQuestionID = currentUserQuestionList[i].UserQuestionID;
					userExamQuestionList.Add(userExamQuizQuestion);
				}
			//Category Driven: Find the amount of questions that need to be stored from each category and place them into the user exam question list
			} else{
				// One required-count row per category: questions from that category or from any of
				// its descendants qualify.
				foreach (var _currentRequiredQuestion in examRequiredQuestionList)
				{
					//Get all questions within the category that we need
					var currentCategoryUserQuestions = currentUserQuestionList.Where(x => _questionIDToCategoryObjMap[x.QuestionID].IsChildOfCategory(_currentRequiredQuestion.CategoryID) || _questionIDToCategoryObjMap[x.QuestionID].CategoryID == _currentRequiredQuestion.CategoryID).ToList();

					// Takes the first N matches from the already shuffled list, which is a random
					// pick within the category.
					for (int i = 0; i < _currentRequiredQuestion.NumberOfRequiredQuestion; ++i)
					{
						var userExamQuizQuestion = new UserExamQuizQuestion();
						userExamQuizQuestion.UserExamQuizID = userExamQuiz.UserExamQuizID;
						userExamQuizQuestion.UserQuestionID = currentCategoryUserQuestions[i].UserQuestionID;
						userExamQuestionList.Add(userExamQuizQuestion);
					}
				}

				// The final shuffle mixes the categories, which were appended one block at a time.
				userExamQuestionList.Shuffle();
			}

			//We could have just used objects but I wanted to position things before doing a save
			// which ends up in a bulk save.
			//Bulk save the user exam question list into the database
			UserExamQuizQuestion.SaveAll(userExamQuestionList);

			//Reset user answers
			userExamQuiz.ResetCurrentUserExamQuizQuestionAnswer();

			// The returned object is already saved, with its questions stored and their prior
			// answers reset.
			return userExamQuiz;
		}

		/// <summary>
		/// Follows quiz questions to UserQuestion rows to Question IDs, so the parent UserExam
		/// resets answers only for this quiz's questions. Always returns true.
		/// </summary>
		public bool ResetCurrentUserExamQuizQuestionAnswer(){
			var currentUserExamQuizQuestionList = UserExamQuizQuestion.GetUserExamQuizQuestionsByUserExamQuizID(UserExamQuizID);

			List<int> userQuestionIDList = currentUserExamQuizQuestionList.Select(x => x.UserQuestionID).ToList();

            var userQuestionList = UserQuestion.GetUserQuestionsByUserQuestionIDs(userQuestionIDList);

            List<int> questionIDs = userQuestionList.Select(x => x.QuestionID).ToList();

			var currentUserExam = UserExam.GetUserExamByUserExamID(UserExamID);

			currentUserExam.ResetPartialUserAnswers(questionIDs);

			return true;
		}

		/// <summary>
		/// Answers are cleared first, then the timing fields, so the next MarkUserExamQuizStarted
		/// sets a fresh StartTime and cutoff.
		/// </summary>
		public void RetakeQuiz(){
			ResetCurrentUserExamQuizQuestionAnswer();
			StartTime = null;
			CompletionDate = null;
			Score = null;
			AccessCutoffDateTime = null;
			IsTimedOut = false;

			Save();
			// Called after the save, so the sync check works with the row as just written.
			ThreadSafeSyncMarker.UserExamQuiz.CheckRequireSync(UserExamQuizID);
		}

		/// <summary>
		/// Marks this quiz instance as starting.
		/// </summary>
		public void MarkUserExamQuizStarted(){
			// An existing StartTime is kept, so resuming a quiz does not restart its clock.
			if(StartTime == null){
				StartTime = DateTime.UtcNow;
				DoSync = true;
			}

			if(MaxTimeLimitInMinutes != null){
				if(AccessCutoffDateTime == null){
					// Example: started at 10:00 UTC with a 30-minute limit gives a cutoff of 10:30
					// UTC. The cutoff is set once and is not recalculated later.
					AccessCutoffDateTime = StartTime.Value.AddMinutes(MaxTimeLimitInMinutes.Value);
					DoSync = true;
				}
			}

			// Nothing is written when a resumed quiz already has its start time and cutoff.
			if(IsDirty){
				Save();
				ThreadSafeSyncMarker.UserExamQuiz.CheckRequireSync(UserExamQuizID);
			}
		}

		#region Model properties

		/// <summary>
		/// UserExamQuiz primary key
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkUserExamQuizID")]
		public int UserExamQuizID { get; set; }

		// quizName
		private string m_quizName;
		private bool m_quizNameIsDirty = false;

		public string QuizName
		{
			get { return m_quizName; }
			set
			{
				// Every setter follows this pattern: the flag is raised only when the value really
				// changes, so setting the same value again leaves IsDirty unchanged.
				if (m_quizName != value)
				{
					m_quizName = value;
					m_quizNameIsDirty = true;
				}
			}
		}

		// userExamID
		private int m_userExamID;
		private bool m_userExamIDIsDirty = false;

		/// <summary>
		/// UserExamQuiz foreign key: UserExamID
		/// </summary>
		[Column("fkUserExamID")]
		public int UserExamID
		{
			get { return m_userExamID; }
			set
			{
				if (m_userExamID != value)
				{
					m_userExamID = value;
					m_userExamIDIsDirty = true;
				}
			}
		}

		// isLearningMode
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

		// creationDate
		private DateTime m_creationDate;
		private bool m_creationDateIsDirty = false;

		public DateTime CreationDate
		{
			get { return m_creationDate; }
			set
			{
				if (m_creationDate != value)
				{
					m_creationDate = value;
					m_creationDateIsDirty = true;
				}
			}
		}

		// completionDate
		private DateTime? m_completionDate;
		private bool m_completionDateIsDirty = false;

		/// <summary>
		/// This value alone drives IsCompleted.
		/// </summary>
		public DateTime? CompletionDate
		{
			get { return m_completionDate; }
			set
			{
				if (m_completionDate != value)
				{
					m_completionDate = value;
					m_completionDateIsDirty = true;
				}
			}
		}

		// score
		private double? m_score;
		private bool m_scoreIsDirty = false;

		/// <summary>
		/// Stored as a fraction from 0 to 1, both when computed locally and when imported.
		/// </summary>
		public double? Score
		{
			get { return m_score; }
			set
			{
				if (m_score != value)
				{
					m_score = value;
					m_scoreIsDirty = true;
				}
			}
		}

		// maxTimeLimitInMinutes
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

		// accessCutoffDateTime
		private DateTime? m_accessCutoffDateTime;
		private bool m_accessCutoffDateTimeIsDirty = false;

		/// <summary>
		/// A UTC instant; RemainingQuizTime measures against DateTime.UtcNow.
		/// </summary>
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

		// isTimedOut
		private bool m_isTimedOut;
		private bool m_isTimedOutIsDirty = false;

		public bool IsTimedOut
		{
			get { return m_isTimedOut; }
			set
			{
				if (m_isTimedOut != value)
				{
					m_isTimedOut = value;
					m_isTimedOutIsDirty = true;
				}
			}
		}

		// startTime
		private DateTime? m_startTime;
		private bool m_startTimeIsDirty = false;

		public DateTime? StartTime
		{
			get { return m_startTime; }
			set
			{
				if (m_startTime != value)
				{
					m_startTime = value;
					m_startTimeIsDirty = true;
				}
			}
		}

		// serverLastModifiedDate
		private DateTime? m_serverLastModifiedDate;
		private bool m_serverLastModifiedDateIsDirty = false;

		/// <summary>
		/// Filled only from the server's LastModifiedDateInUTC during JSON import.
		/// </summary>
		public DateTime? ServerLastModifiedDate
		{
			get { return m_serverLastModifiedDate; }
			set
			{
				if (m_serverLastModifiedDate != value)
				{
					m_serverLastModifiedDate = value;
					m_serverLastModifiedDateIsDirty = true;
				}
			}
		}

		// isDeleted
		private bool m_isDeleted;
		private bool m_isDeletedIsDirty = false;

		public bool IsDeleted
		{
			get { return m_isDeleted; }
			set
			{
				if (m_isDeleted != value)
				{
					m_isDeleted = value;
					m_isDeletedIsDirty = true;
				}
			}
		}

		// doSync
		private bool m_doSync;
		private bool m_doSyncIsDirty = false;

		/// <summary>
		/// Set true by local changes that need syncing; rows with it set are found by
		/// GetDoSyncUserExamQuizzes.
		/// </summary>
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

		// mainSystemID
		private int? m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;

		/// <summary>
		/// The server-side ID that the two ID-map methods pair with pkUserExamQuizID.
		/// </summary>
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

		#region Constructor

		/// <summary>
		/// Writes the backing fields directly, so no dirty flag is raised and a new object reports
		/// IsDirty as false.
		/// </summary>
		public UserExamQuiz(string NewQuizName, int NewUserExamID, bool NewIsLearningMode, DateTime NewCreationDate, DateTime? NewCompletionDate, double? NewScore, int? NewMaxTimeLimitInMinutes, DateTime? NewAccessCutoffDateTime, bool NewIsTimedOut, DateTime? NewStartTime, DateTime? NewServerLastModifiedDate, bool NewIsDeleted, bool NewDoSync, int? NewMainSystemID)
		{
			m_quizName = NewQuizName;

			m_userExamID = NewUserExamID;

			m_isLearningMode = NewIsLearningMode;

			m_creationDate = NewCreationDate;

			m_completionDate = NewCompletionDate;

			m_score = NewScore;

			m_maxTimeLimitInMinutes = NewMaxTimeLimitInMinutes;

			m_accessCutoffDateTime = NewAccessCutoffDateTime;

			m_isTimedOut = NewIsTimedOut;

			m_startTime = NewStartTime;

			m_serverLastModifiedDate = NewServerLastModifiedDate;

			m_isDeleted = NewIsDeleted;

			m_doSync = NewDoSync;

			m_mainSystemID = NewMainSystemID;
		}

		#endregion

		#region Inherited DbModelBase Methods

		public override int PrimaryKey { get { return UserExamQuizID; } }

		/// <summary>
		/// True when any setter has changed a value since the flags were last cleared;
		/// MarkUserExamQuizStarted saves only in that case.
		/// </summary>
		public override bool IsDirty
		{
			get { return
					m_quizNameIsDirty
					|| m_userExamIDIsDirty
					|| m_isLearningModeIsDirty
					|| m_creationDateIsDirty
					|| m_completionDateIsDirty
					|| m_scoreIsDirty
					|| m_maxTimeLimitInMinutesIsDirty
					|| m_accessCutoffDateTimeIsDirty
					|| m_isTimedOutIsDirty
					|| m_startTimeIsDirty
					|| m_serverLastModifiedDateIsDirty
					|| m_isDeletedIsDirty
					|| m_doSyncIsDirty
					|| m_mainSystemIDIsDirty
				; }
		}

		protected override  ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		/// <summary>
		/// Lowers every flag so IsDirty reads false again; HandleObjectChanged then lets outside
		/// changes flow into all fields.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_quizNameIsDirty = false;

			m_userExamIDIsDirty = false;

			m_isLearningModeIsDirty = false;

			m_creationDateIsDirty = false;

			m_completionDateIsDirty = false;

			m_scoreIsDirty = false;

			m_maxTimeLimitInMinutesIsDirty = false;

			m_accessCutoffDateTimeIsDirty = false;

			m_isTimedOutIsDirty = false;

			m_startTimeIsDirty = false;

			m_serverLastModifiedDateIsDirty = false;

			m_isDeletedIsDirty = false;

			m_doSyncIsDirty = false;

			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Merges another instance's values: fields this instance changed locally keep their own
		/// values, and the rest are copied. The copies go to backing fields, so no flags are
		/// raised.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as UserExamQuiz;

			// A change event raised by this same instance needs no merge.
			if (this == obj)
			{
				return;
			}

			if (!m_quizNameIsDirty)
			{
				m_quizName = obj.QuizName;
			}

			if (!m_userExamIDIsDirty)
			{
				m_userExamID = obj.UserExamID;
			}

			if (!m_isLearningModeIsDirty)
			{
				m_isLearningMode = obj.IsLearningMode;
			}

			if (!m_creationDateIsDirty)
			{
				m_creationDate = obj.CreationDate;
			}

			if (!m_completionDateIsDirty)
			{
				m_completionDate = obj.CompletionDate;
			}

			if (!m_scoreIsDirty)
			{
				m_score = obj.Score;
			}

			if (!m_maxTimeLimitInMinutesIsDirty)
			{
				m_maxTimeLimitInMinutes = obj.MaxTimeLimitInMinutes;
			}

			if (!m_accessCutoffDateTimeIsDirty)
			{
				m_accessCutoffDateTime = obj.AccessCutoffDateTime;
			}

			if (!m_isTimedOutIsDirty)
			{
				m_isTimedOut = obj.IsTimedOut;
			}

			if (!m_startTimeIsDirty)
			{
				m_startTime = obj.StartTime;
			}

			if (!m_serverLastModifiedDateIsDirty)
			{
				m_serverLastModifiedDate = obj.ServerLastModifiedDate;
			}

			if (!m_isDeletedIsDirty)
			{
				m_isDeleted = obj.IsDeleted;
			}

			if (!m_doSyncIsDirty)
			{
				m_doSync = obj.DoSync;
			}

			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = obj.MainSystemID;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		// Save
		public override int Save()
		{
			// Delegates to the base save; the return value is passed through unchanged.
			int returnValue = base.Save();

			return returnValue;
		}

		// SaveAll
		public static void SaveAll(List<UserExamQuiz> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		// GetAllUserExamQuizs
		public static List<UserExamQuiz> GetAllUserExamQuizs()
		{
			// Every query takes Repository.Locker so that only one thread at a time uses the
			// shared connection.
			lock (Repository.Locker)
			{
				return (from i in Repository.Instance.Table<UserExamQuiz>() select i).ToList();
			}
		}

		// GetUserExamQuizByUserExamQuizID
		public static UserExamQuiz GetUserExamQuizByUserExamQuizID(int UserExamQuizID)
		{
			lock (Repository.Locker)
			{
				var sql = $@"select * from tblUserExamQuiz where pkUserExamQuizID = {UserExamQuizID}";
				return GetFirstUserExamQuizBySQL(sql);
			}
		}

		public static List<UserExamQuiz> GetUserExamQuizsByUserExamQuizIDs(List<int> UserExamQuizIDs)
		{
			// A null or empty list returns an empty result without building an empty IN clause.
			if(UserExamQuizIDs == null || UserExamQuizIDs.Count == 0){
				return new List<UserExamQuiz>();
			}
			var sql =
				$@"select * from tblUserExamQuiz where pkUserExamQuizID in ({string.Join(",",
                        UserExamQuizIDs.ToArray())})";

			return GetUserExamQuizsBySQL(sql);
		}

		// GetUserExamQuizIDToMainSystemIDMap
		public static Dictionary<int, int> GetUserExamQuizIDToMainSystemIDMap()
		{
			var sql = $@"SELECT pkUserExamQuizID, MainSystemID FROM tblUserExamQuiz";

			// The first selected column becomes the key and the second the value; the next method
			// swaps them.
			return SQL.ExecuteIntIntDictionary(sql);
		}

		// GetMainSystemIDToUserExamQuizIDMap
		public static Dictionary<int, int> GetMainSystemIDToUserExamQuizIDMap()
		{
			var sql = $@"SELECT MainSystemID, pkUserExamQuizID FROM tblUserExamQuiz";

			return SQL.ExecuteIntIntDictionary(sql);
		}

		// GetUserExamQuizsBySQL
		public static List<UserExamQuiz> GetUserExamQuizsBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<UserExamQuiz>(sql).ToList();
			}
		}

		// GetFirstUserExamQuizBySQL
		public static UserExamQuiz GetFirstUserExamQuizBySQL(string sql)
		{
			// C# locks are reentrant on the same thread, so the nested lock inside
			// GetUserExamQuizsBySQL does not block.
			lock (Repository.Locker)
			{
				var modelList = GetUserExamQuizsBySQL(sql);

				if (null == modelList)
					return null;
				else if (modelList.Count == 0)
					return null;

				return modelList[0];
			}
		}

		// DeleteUserExamQuizByUserExamQuizIDList
		public static void DeleteUserExamQuizByUserExamQuizIDList(List<int> aUserExamQuizIDList)
		{
			// Removes only quiz rows; GetCascadeDeleteSqlByUserExamQuizIDList also removes the
			// child question rows.
			var sql = $"DELETE FROM tblUserExamQuiz WHERE pkUserExamQuizID IN({string.Join(",", aUserExamQuizIDList)})";

			SQL.ExecuteNonQuery(sql);
		}

		// GetUserExamQuizsByUserExamID
		public static List<UserExamQuiz> GetUserExamQuizsByUserExamID(int UserExamID)
		{
			// Deleted quizzes are included; callers such as the quiz generator filter them out.
			var sql = "select * from tblUserExamQuiz where fkUserExamID = " + UserExamID;
			return GetUserExamQuizsBySQL(sql);
		}

		#endregion
	}
}
