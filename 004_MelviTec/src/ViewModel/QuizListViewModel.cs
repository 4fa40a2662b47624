/*
 * Builds the data behind a screen that lists one user exam's quizzes and its create-quiz button.
 * The constructor loads the user exam and its exam. LoadUserExamQuizViewItemList then fills shared
 * lists: the non-deleted quizzes, their question links and the exam's user questions. The status,
 * button and creation methods read those lists, so they reflect the last load or RefreshData call.
 * Deleting a quiz updates storage and the in-memory quiz list, while creating one first checks the
 * exam's count limits and then either opens a user-defined creation view or generates an
 * admin-defined quiz.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class QuizListViewModel
    {
        /// <summary>
        /// The gray color marks the create button when a limit blocks creation; the blue color
        /// marks it when creation is allowed.
        /// </summary>
        private const string c_LightGrayColor = "#7f7f7f";
        private const string c_BlueBtnColor = "#0080FF";
        private const string c_GuideBackgroundColor = "#85b0e5";
        private const string c_GuideTextColor = "#000000";
        private const string c_CreateQuizButtonTitleEnable = "Create New Quiz";
        private const string c_CreateQuizButtonTitleDisable = "Max Practice Limit";

        #region properties

        public string Title { get; private set; }
        public Int32 UserExamID { get; private set; }
        public User CurrentUser { get; private set; }
        public UserExam CurrentUserExam { get; private set; }
        public Exam CurrentExam { get; private set; }
        /// <summary>
        /// Holds the non-deleted quizzes of this user exam, newest first; the button checks and
        /// DeleteLocalData work on this list.
        /// </summary>
        public List<UserExamQuiz> ExamQuizToDisplayList { get; private set; }
        public List<int> ExamQuizToDisplayIDList { get; private set; }
        public List<UserQuestion> UserQuestionToDisplayList { get; private set; }
        public List<UserExamQuizQuestion> UserExamQuizQuestionToDisplayList { get; private set; }
        /// <summary>
        /// Has one entry per quiz in ExamQuizToDisplayList, in the same order, and is rebuilt from
        /// scratch on every load.
        /// </summary>
        public List<UserExamQuizViewItem> UserExamQuizViewItemList { get; private set; }
        public string BtnCreateQuiz_BackgroundColor { get; private set; }
        public string GuideBackgroundColor { get { return c_GuideBackgroundColor; } }
        public string GuideTextColor { get { return c_GuideTextColor; } }
        
        public bool BtnCreateQuiz_IsHidden { get; private set; }
        public bool BtnCreateQuiz_IsEnable { get; private set; }
        public string BtnCreateQuiz_TitleText { get; private set; }
        public string NoQuizAlertText { get; private set; }
        public string CreateQuizGuideText { get; private set; }
        public bool IsEnableCreateQuiz { get; private set; }
	#endregion

		/// <summary>
		/// Order matters here: CurrentExam is looked up through CurrentUserExam.ExamID, and the
		/// list load reads CurrentUserExam, so both must be set before LoadUserExamQuizViewItemList
		/// runs. IsEnableCreateQuiz keeps its default false until RefreshCreateNewQuizButton
		/// applies the limits.
		/// </summary>
		public QuizListViewModel(int aUserExamID)
		{
            BtnCreateQuiz_TitleText = c_CreateQuizButtonTitleEnable;
            BtnCreateQuiz_BackgroundColor = c_BlueBtnColor;
            this.UserExamID = aUserExamID;
            this.CurrentUser = AppSession.LoggedInUser;
            this.CurrentUserExam = UserExam.GetUserExamByUserExamID(UserExamID);
            this.CurrentExam = Exam.GetExamByExamID(CurrentUserExam.ExamID);
            this.Title = this.CurrentExam.CustomQuizName;
            // The exam's custom quiz name is lowercased into both messages, so a name "Practice
            // Test" gives "You don't have any practice test right now."
            this.NoQuizAlertText = "You don't have any "+CurrentExam.CustomQuizName.ToLower()+" right now.";
            this.CreateQuizGuideText = "Create a new " + CurrentExam.CustomQuizName.ToLower() + " here.";
            LoadUserExamQuizViewItemList();
         }

        /// <summary>
        /// Returns the answered fraction of one quiz, using its question links read from storage
        /// and matched against UserQuestionToDisplayList from the last load. For example, 4 matched
        /// questions with 3 answered give 0.75. With no matched questions the division is 0f/0f,
        /// which yields NaN in float arithmetic.
        /// </summary>
        public float CountUserQuizStatus(int aUserExamQuizID)
        {
            List<UserExamQuizQuestion> quizQuestions = UserExamQuizQuestion.GetUserExamQuizQuestionsByUserExamQuizID(aUserExamQuizID);
            var _userQuestionIDList = quizQuestions.Select(x => x.UserQuestionID).ToList();
            var userQuestions = UserQuestionToDisplayList.Where(x => _userQuestionIDList.Contains(x.UserQuestionID)).ToList();
            var quizCompletedQuestion = userQuestions.Where(x => x.HasAnswered).ToList();
            return (float)quizCompletedQuestion.Count() / (float)userQuestions.Count();
        }

        /// <summary>
        /// Counts the quiz's link rows queried fresh from storage rather than from the cached
        /// lists.
        /// </summary>
        public int NumberQuizQuestion(int aUserExamQuizID)
        {
            List<UserExamQuizQuestion> quizQuestions = UserExamQuizQuestion.GetUserExamQuizQuestionsByUserExamQuizID(aUserExamQuizID);
            return quizQuestions.Count();
        }

        public void RefreshData()
        {
            LoadUserExamQuizViewItemList();
        }

        private void LoadUserExamQuizViewItemList()
        {
            var _userExamQuizs = UserExamQuiz.GetUserExamQuizsByUserExamID(UserExamID);
            // The IsDeleted filter hides quizzes soft-deleted by DeleteLocalData, and sorting by
            // CreationDate descending puts the newest quiz first.
            ExamQuizToDisplayList = _userExamQuizs.Where(x => x.IsDeleted == false).OrderByDescending(x => x.CreationDate).ToList();
            ExamQuizToDisplayIDList = ExamQuizToDisplayList.Select(x => x.UserExamQuizID).ToList();
            UserQuestionToDisplayList = UserQuestion.GetUserQuestionsByUserExamID(CurrentUserExam.UserExamID);
            // Fetches the links for all displayed quizzes in one query; the loop below then groups
            // them per quiz.
            UserExamQuizQuestionToDisplayList = UserExamQuizQuestion.GetUserExamQuizQuestionsByUserExamQuizIDList(ExamQuizToDisplayIDList);
            UserExamQuizViewItemList = new List<UserExamQuizViewItem>();
            
            foreach(UserExamQuiz _currentUserExamQuiz in ExamQuizToDisplayList)
            {
		        // Example: a quiz linked to questions 3, 7 and 9, where 3 and 7 are answered and
		        // only 7 is correct, gives a total of 3, answered 2 and correct 1.
		        var _idUserExamQuizQuestionList = UserExamQuizQuestionToDisplayList.Where(x => x.UserExamQuizID == _currentUserExamQuiz.UserExamQuizID ).Select(x => x.UserQuestionID).ToList();
		        int _totalQuestionCount = _idUserExamQuizQuestionList.Count;
		        int _answeredQuestionCount = (UserQuestionToDisplayList.Where(x => (_idUserExamQuizQuestionList.Contains(x.UserQuestionID) && x.HasAnswered == true ))).ToList().Count;
		        int _correctQuestionCount = (UserQuestionToDisplayList.Where(x => (_idUserExamQuizQuestionList.Contains(x.UserQuestionID) && x.HasAnsweredCorrectly == true ))).ToList().Count;
		        // The constructor re-queries the quiz's questions by its ID, so the stored counts
		        // come from those queries.
		        UserExamQuizViewItem _userExamQuizViewItem = new UserExamQuizViewItem(_currentUserExamQuiz, _totalQuestionCount, _answeredQuestionCount, _correctQuestionCount);
		        UserExamQuizViewItemList.Add(_userExamQuizViewItem);
            }

        }

        /// <summary>
        /// Quizzes known to the main system (MainSystemID set) stay as rows marked deleted and
        /// flagged for sync. Local-only quizzes are removed by running the statements
        /// GetCascadeDeleteSqlByUserExamQuizID returns.
        /// </summary>
        public void DeleteLocalData(UserExamQuiz aUserExamQuizToDelete)
        {
            if (aUserExamQuizToDelete.MainSystemID.HasValue)
            {
                aUserExamQuizToDelete.IsDeleted = true;
                aUserExamQuizToDelete.DoSync = true;
                aUserExamQuizToDelete.Save();
            }
            else
            {
                List<string> _sqlList = UserExamQuiz.GetCascadeDeleteSqlByUserExamQuizID(aUserExamQuizToDelete.UserExamQuizID);
                SQL.Execute(_sqlList);
            }
            // UserExamQuizViewItemList is left as it was; only RefreshData rebuilds it.
            ExamQuizToDisplayList.Remove(aUserExamQuizToDelete);
        }
		
		public void HandleRowClicked(UserExamQuiz aSelectedUserQuiz)
        {
            NavigationUtility.OpenExamQuizQuestionScreen(CurrentUserExam, aSelectedUserQuiz);
        }

        /// <summary>
        /// Example: MaxPracticeCount 5 with 5 listed quizzes, or MaxConcurrentOpen 2 with 2
        /// incomplete quizzes, turns the button gray and disables it. A limit with no value never
        /// blocks creation.
        /// </summary>
        public void RefreshCreateNewQuizButton()
        {
            var _ongoingExamQuizList = ExamQuizToDisplayList.Where(x => x.IsCompleted == false).ToList();
            if ((CurrentExam.PracticeExamGenerationRule_MaxPracticeCount.HasValue && ExamQuizToDisplayList.Count >= CurrentExam.PracticeExamGenerationRule_MaxPracticeCount.Value) || (CurrentExam.PracticeExamGenerationRule_MaxConcurrentOpen.HasValue && _ongoingExamQuizList.Count >= CurrentExam.PracticeExamGenerationRule_MaxConcurrentOpen.Value ))
            {
                BtnCreateQuiz_BackgroundColor = c_LightGrayColor;
                IsEnableCreateQuiz = false;
            }
            else
            {
                BtnCreateQuiz_BackgroundColor = c_BlueBtnColor;
                IsEnableCreateQuiz = true;
            }
        }

        public void CreateNewQuizButtonClicked()
        {
            // Checks the same two limits as RefreshCreateNewQuizButton, in order, so the
            // total-count alert wins when both are reached. Each alert returns before anything is
            // created.
            var _currentExamQuizList = ExamQuizToDisplayList.ToList();
            var _ongoingExamQuizList = _currentExamQuizList.Where(x => x.IsCompleted == false).ToList();
            if(CurrentExam.PracticeExamGenerationRule_MaxPracticeCount.HasValue)
            {
                if(_currentExamQuizList.Count >= CurrentExam.PracticeExamGenerationRule_MaxPracticeCount.Value)
                {
                    DialogUtility.ShowAlertDialog("Alert", "You can only have " + CurrentExam.PracticeExamGenerationRule_MaxPracticeCount.Value.ToString() + " "+ CurrentExam.CustomQuizName.ToLower() +" at a time", "OK");
                    return;
                }
            }

            if(CurrentExam.PracticeExamGenerationRule_MaxConcurrentOpen.HasValue)
            {
                if(_ongoingExamQuizList.Count >= CurrentExam.PracticeExamGenerationRule_MaxConcurrentOpen.Value)
                {
                    DialogUtility.ShowAlertDialog("Alert", "You can only have " + CurrentExam.PracticeExamGenerationRule_MaxConcurrentOpen.Value.ToString() + " open " + CurrentExam.CustomQuizName.ToLower() + " at a time", "OK");
                    return;
                }
            }

            // Reading .Value on an empty nullable throws InvalidOperationException, so this rule
            // must be set. A true value opens the creation view for the exam, and a false value
            // generates a quiz immediately.
            if(CurrentExam.PracticeExamGenerationRule_UserDefined.Value)
            {
                NavigationUtility.NavigateToCreateQuizView(CurrentExam.ExamID);
            }
            else
            {
                UserExamQuiz _createNewQuiz = UserExamQuiz.GenerateAdminDefinedUserExamQuiz(UserExamID);
                // Navigation to the new quiz is deferred to the alert's callback, so it happens
                // only after the user dismisses the alert.
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Success, LanguageManager.LocalizedInstruction.NewQuizCreated(CurrentExam.CustomQuizName.ToLower(), _createNewQuiz.QuizName), LanguageManager.LocalizedButton.OK, () =>
                {
                    NavigationUtility.NavigateToExamQuestionScreen(CurrentUserExam, _createNewQuiz);
                });
            }
            
        }

        /// <summary>
        /// Pairs one quiz with its total, answered and correct question counts for a list row.
        /// </summary>
        public class UserExamQuizViewItem
        {
            public Int32 TotalQuestionCount { get; set; }
            public Int32 AnsweredQuestionCount { get; set; }
            public Int32 CorrectQuestionCount { get; set; }
            public UserExamQuiz UserExamQuiz { get; set; }       

            public UserExamQuizViewItem(UserExamQuiz aUserExamQuiz, int aTotalQuestionCount, int aAnsweredQuestionCount, int aCorrectQuestionCount)
            {
                UserExamQuiz = aUserExamQuiz;
                TotalQuestionCount = aTotalQuestionCount;
                AnsweredQuestionCount = aAnsweredQuestionCount;
                CorrectQuestionCount = aCorrectQuestionCount;

                // Recalculates the counts from UserQuestion rows loaded by ID through two more
                // queries per item. HasAnswered and HasAnsweredCorrectly are counted
                // independently, so a row can add to both counts.
                List<UserExamQuizQuestion> _userExamQuizQuestionList = UserExamQuizQuestion.GetUserExamQuizQuestionsByUserExamQuizID(aUserExamQuiz.UserExamQuizID);
                List<int> _userQuestionIds = _userExamQuizQuestionList.Select(x => x.UserQuestionID).ToList();
                List<UserQuestion> _userQuestionList = UserQuestion.GetUserQuestionsByUserQuestionIDs(_userQuestionIds);
                TotalQuestionCount = _userQuestionList.Count;
                AnsweredQuestionCount = _userQuestionList.Where(x=>x.HasAnswered).ToList().Count;
                CorrectQuestionCount = _userQuestionList.Where(x=>x.HasAnsweredCorrectly).ToList().Count;
            }
        }
    }
}
