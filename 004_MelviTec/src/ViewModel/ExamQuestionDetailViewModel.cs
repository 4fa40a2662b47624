using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    /// <summary>
    /// Maintains relevant exam, user exam, user exam quiz, and collection of user question information. Serves as middle-man between UI controller and backend
    /// </summary>
    public class ExamQuestionDetailViewModel
    {
        private ExamQuestionListViewModel m_questionListModel;

        private ExamQuestionDetailItem m_currentQuestionItem;
        private ExamQuestionDetailItem m_prevQuestionItem;
        private ExamQuestionDetailItem m_nextQuestionItem;

        private List<ExamQuestionDetailItem> m_cachedQuestionData;
        private const int c_questionCacheSize = 10;

        private DateTime? m_currentQuestionDisplayDate = null;

        private int m_viewIndex;

        /// <summary>
        /// The parent model (question list) of this detail view model
        /// </summary>
        public ExamQuestionListViewModel BaseQuestionListModel
        {
            get
            {
                return m_questionListModel;
            }
        }

        /// <summary>
        /// The text size (as read from user settings) appropriate for current question
        /// </summary>
        public float PreferredTextSize
        {
            get
            {
                return Utility.GetPreferredFontSize(Utility.TextType.QuestionText, AppSettings.TextSizePreference);
            }
        }

        /// <summary>
        /// Index of currently displaying question detail
        /// </summary>
        public int ViewIndex
        {
            get
            {
                return m_viewIndex;
            }
            set
            {
                m_viewIndex = value;
                // The setter does more than store the index. It commits time for the question
                // being left and reloads the previous, current and next items.
                this.LoadQuestionDetailData();
            }
        }

        /// <summary>
        /// Given a question item, returns the corresponding index its question list parent (view model)
        /// </summary>
        /// <param name="aQuestionItem"></param>
        /// <returns></returns>
        public int GetQuestionViewIndex(ExamQuestionDetailItem aQuestionItem)
        {
            // Items are matched by UserQuestion reference, so an item whose UserQuestion came from
            // a separate load returns -1.
            return m_questionListModel.QuestionItemList.FindIndex(x => x.UserQuestion == aQuestionItem.UserQuestion);
        }

        /// <summary>
        /// The aggregate question item which is currently selected for display (active user exam model)
        /// </summary>
        public ExamQuestionDetailItem CurrentQuestionItem
        {
            get
            {
                return m_currentQuestionItem;
            }
        }

        /// <summary>
        /// The aggregate question item which has the preceding displacement index of current question item (active user exam model)
        /// </summary>
        public ExamQuestionDetailItem PrevQuestionItem
        {
            get
            {
                return m_prevQuestionItem;
            }
        }

        /// <summary>
        /// The aggregate question item which has the next displacement index of current question item (active user exam model)
        /// </summary>
        public ExamQuestionDetailItem NextQuestionItem
        {
            get
            {
                return m_nextQuestionItem;
            }
        }

        /// <summary>
        /// Returns the exam record corresponding with this (active user exam / quiz) view model
        /// </summary>
        public Exam Exam
        {
            get
            {
                return m_questionListModel.Exam;
            }
        }

        /// <summary>
        /// Returns the user exam (attempt) record corresponding with this (active user exam / quiz) view model
        /// </summary>
        public UserExam UserExam
        {
            get
            {
                return m_questionListModel.UserExam;
            }
        }

        /// <summary>
        /// Returns the user exam quiz (if any) record corresponding with this (active user exam / quiz) view model
        /// </summary>
        public UserExamQuiz UserExamQuiz
        {
            get
            {
                return m_questionListModel.UserExamQuiz;
            }
        }

        /// <summary>
        /// Whether model corresponds with quiz mode navigation environment
        /// </summary>
        public bool IsQuizMode
        {
            get
            {
                return m_questionListModel.IsQuizMode;
            }
        }

        /// <summary>
        /// Whether model corresponds with learning mode navigation environment
        /// </summary>
        public bool IsLearningMode
        {
            get
            {
                return m_questionListModel.IsLearningMode;
            }
        }

        /// <summary>
        /// Number of question items in the parent question list.
        /// </summary>
        public int QuestionCount
        {
            get
            {
                return m_questionListModel.QuestionItemList.Count();
            }
        }

        /// <summary>
        /// Returns the exam name / title.
        /// </summary>
        public string ExamName
        {
            get
            {
                return m_questionListModel.ExamName;
            }
        }

        /// <summary>
        /// Whether we have initialized the view model of current question timer for elapsed time calculation/commission purpose
        /// </summary>
        public bool IsQuestionTimerInitialized
        {
            get
            {
                return m_currentQuestionItem != null && m_currentQuestionDisplayDate.HasValue;
            }
        }

        /// <summary>
        /// Localized header text : "Question {sequence}/{total question count}".
        /// </summary>
        public string CurrentQuestionDisplayTitle
        {
            get
            {
                // The total shown is the unfiltered question count, so with a filtered list the
                // header can read "Question 3/50" while QuestionCount is smaller.
                return LanguageManager.LocalizedWord.FilterCourseCount(m_currentQuestionItem.QuestionListItem.Sequence.ToString(), m_questionListModel.UnfilteredExamQuestionCount.ToString());
            }
        }

        /// <summary>
        /// Whether to show answer/check button on the footer of question screen (vs tap to select answer)
        /// </summary>
        public bool UseButtonToSubmitQuestionAnswer
        {
            get
            {
                // Learning mode and submitted exams follow the auto-submit setting. Active exams
                // follow the auto-advance setting.
                if (IsLearningMode || this.UserExam.IsSubmitted)
                {
                    return !AppSettings.AutoSubmitResponse;
                }
                else
                {
                    return !AppSettings.AutoAdvanceQuestion;
                }
            }
        }

        /// <summary>
        /// Text to use from question screen answer/check button title.
        /// </summary>
        public string QuestionAnswerSubmitButtonText
        {
            get
            {
                if (IsLearningMode || (!IsQuizMode && this.UserExam.IsSubmitted))
                {
                    return LanguageManager.LocalizedWord.CheckAnswer;
                }
                else 
                {
                    return LanguageManager.LocalizedWord.Submit;
                }
            }
        }

        public UserLearningActivity CurrentUserLearningActivity { get; private set; }

        public event EventHandler<EventArgs> ExamCompleted;

        /// <summary>
        /// Parameterized constructor - takes the list model as value to be assigned as parent view model reference.
        /// </summary>
        /// <param name="questionListModel"></param>
        public ExamQuestionDetailViewModel(ExamQuestionListViewModel questionListModel)
        {
            this.m_questionListModel = questionListModel;
            m_viewIndex = m_questionListModel.SelectedIndex;

            m_cachedQuestionData = new List<ExamQuestionDetailItem>();

            // The first load happens before CurrentUserLearningActivity is set. The timer is not
            // started yet at that point, so no commit runs and nothing reads the still-null
            // activity.
            this.LoadQuestionDetailData();

            // The learning activity must be loaded before any time commit, because
            // CommitQuestionTimerElapsed updates its time spent.
            this.CurrentUserLearningActivity = UserLearningActivity.GetUserLearningActivityByExamAndUserID(this.Exam, this.UserExam.UserID);

            //Ensure banner is shown anytime according to current exam state
            if (this.CheckShouldShowSubmitBanner())
            {
                this.DoShowSubmitBanner = true;
            }
        }

        /// <summary>
        /// Reload the selected question detail, previous, and next questions
        /// </summary>
        private void LoadQuestionDetailData()
        {
            //Commit elapsed time spent in last question
            if (IsQuestionTimerInitialized)
            {
                CommitQuestionTimerElapsed(false);
            }

            // On an empty question list, all three items are cleared and no indexing happens.
            if (m_questionListModel.QuestionItemList.Count > 0)
            {
                //Load the previous question
                if (m_viewIndex > 0)
                {
                    var prevQuestionItem = m_questionListModel.QuestionItemList[m_viewIndex - 1];
                    m_prevQuestionItem = GetOrCreateQuestionDetailItem(prevQuestionItem);
                }
                else
                {
                    m_prevQuestionItem = null;
                }

                //Load the current question
                if (m_viewIndex >= 0)
                {
                    var currentQuestionItem = m_questionListModel.QuestionItemList[m_viewIndex];
                    m_currentQuestionItem = GetOrCreateQuestionDetailItem(currentQuestionItem);
                }
                else
                {
                    m_currentQuestionItem = null;
                }

                //Load the next question
                if (m_viewIndex < (m_questionListModel.QuestionItemList.Count - 1))
                {
                    var nextQuestionItem = m_questionListModel.QuestionItemList[m_viewIndex + 1];
                    m_nextQuestionItem = GetOrCreateQuestionDetailItem(nextQuestionItem);
                }
                else
                {
                    m_nextQuestionItem = null;
                }
            }
            else
            {
                m_prevQuestionItem = null;
                m_currentQuestionItem = null;
                m_nextQuestionItem = null;
            }

            // The timer restarts for the newly current question after the commit above, which
            // keeps the old and new questions' times separate.
            InitializeQuestionTimer();
            // Statuses are recomputed for every cached item, not only the three loaded here, so
            // flags stay up to date after grading or a time-out changes exam-wide state.
            CalculateUserQuestionAnswerStatus();
            CalculateUserQuestionRemediationStatus();
        }

        /// <summary>
        /// Switch to next text size preference: normal, larger, largest, back to normal etc.
        /// </summary>
        public void ToggleTextSize()
        {
            if (AppSettings.TextSizePreference == MelviTec.Constant.AppSettings.TextSize.Normal)
            {
                AppSettings.TextSizePreference = MelviTec.Constant.AppSettings.TextSize.Larger;
            }
            else if (AppSettings.TextSizePreference == MelviTec.Constant.AppSettings.TextSize.Larger)
            {
                AppSettings.TextSizePreference = MelviTec.Constant.AppSettings.TextSize.Largest;
            }
            else
            {
                AppSettings.TextSizePreference = MelviTec.Constant.AppSettings.TextSize.Normal;
            }
        }

        /// <summary>
        /// Toggle bookmark (favorite) status on user question, in other words bookmark / unbookmark current question for the user.
        /// </summary>
        public void ToggleBookmark()
        {
            CurrentQuestionItem.UserQuestion.IsBookmarked = !CurrentQuestionItem.UserQuestion.IsBookmarked;
            CurrentQuestionItem.UserQuestion.DoSync = true;
            CurrentQuestionItem.UserQuestion.Save();
            ThreadSafeSyncMarker.UserQuestion.SetRequireSync(CurrentQuestionItem.UserQuestion.UserQuestionID);
        }

        /// <summary>
        /// Reloads the model (synchronize with question list)
        /// </summary>
        public void ReloadViewModel()
        {
            // The cache is cleared before resynchronizing, so every item is rebuilt from the
            // database and picks up changes made elsewhere.
            m_cachedQuestionData.Clear();
            this.SynchronizeSelectedQuestionWithQuestionList();

            // Resetting the flag lets CheckShouldShowSubmitBanner raise the banner again after a
            // reload.
            DoShowSubmitBanner = false;
        }

        /// <summary>
        /// Reset data in question list and synchronize navigation index
        /// </summary>
        public void SynchronizeSelectedQuestionWithQuestionList()
        {
            m_viewIndex = m_questionListModel.SelectedIndex;
            LoadQuestionDetailData();
        }

        /// <summary>
        /// Calculate question status dependent (enum type binding) display properties
        /// </summary>
        public void CalculateUserQuestionAnswerStatus()
        {
            foreach (var userQuestionItem in m_cachedQuestionData)
            {
                CalculateUserQuestionAnswerStatus(userQuestionItem, false);
            }
        }

        /// <summary>
        /// Calculate question item answer status for current user question, which can be used in determining question class/style/color in question list item display
        /// </summary>
        /// <param name="aUserQuestionItem"></param>
        /// <param name="FromAnswerClicked">Whether cause of state calculation is due to tap on answer button</param>
        public void CalculateUserQuestionAnswerStatus(ExamQuestionDetailItem aUserQuestionItem, bool FromAnswerClicked = false)
        {
            //If question record is marked as answered (or timed out) and is to be graded, update status
            if ((aUserQuestionItem.UserQuestion.HasAnswered || (IsQuizMode && this.UserExamQuiz.IsTimedOut) || (!IsQuizMode && this.UserExam.IsTimedOut))
				&& (aUserQuestionItem.Question.QuestionTypeID != (int)Question.QuestionType.OrderedResponse || !FromAnswerClicked)
                && ((IsQuizMode && this.UserExamQuiz.DoGradeQuiz) || (!IsQuizMode && this.UserExam.DoGradeExam)))
            {
                aUserQuestionItem.AnswerStatus = ExamQuestionDetailItem.QuestionAnswerStatus.Graded;
            }
            else 
            {
                // Without grading, the status only reflects whether an answer was saved.
                if (aUserQuestionItem.UserQuestion.HasAnswered)
                {
                    aUserQuestionItem.AnswerStatus = ExamQuestionDetailItem.QuestionAnswerStatus.Answered;
                }
                else
                {
                    aUserQuestionItem.AnswerStatus = ExamQuestionDetailItem.QuestionAnswerStatus.Unanswered;
                }
            }
        }

        /// <summary>
        /// Given a question item, determine the visibility remediation section such as the correct answer badge, and
        /// remediation reference and commentary.
        /// </summary>
        public void CalculateUserQuestionRemediationStatus()
        {
            foreach (var userQuestionItem in m_cachedQuestionData)
            {
                CalculateUserQuestionRemediationStatus(userQuestionItem);
            }
        }
        public void CalculateUserQuestionRemediationStatus(ExamQuestionDetailItem aUserQuestionItem)
        {
            //If we want to display remediation and we have sufficient data to show it, then show it
            if (m_questionListModel.Exam.DisplayRemediation && aUserQuestionItem.AnswerStatus == ExamQuestionDetailItem.QuestionAnswerStatus.Graded)
            {
                aUserQuestionItem.DoShowCorrectAnswer = true;
                // DoShowRemediationMaterial is never cleared inside this branch. It is reset only
                // when the item falls to the else branch.
                if (aUserQuestionItem.HasReference || aUserQuestionItem.HasCommentary)
                {
                    aUserQuestionItem.DoShowRemediationMaterial = true;
                }
            }
            else
            {
                aUserQuestionItem.DoShowCorrectAnswer = false;
                aUserQuestionItem.DoShowRemediationMaterial = false;
            }
        }

        /// <summary>
        /// Change the UI bound user answer option entity record IsSelected property.
        /// </summary>
        /// <param name="aSelectedAnswerOption"></param>
        public void SelectUserAnswer(UserAnswerOptionDetail aSelectedAnswerOption)
        {
            // Ordered response options toggle on their own, so several may be selected. For every
            // other type, selection is exclusive: the tapped option becomes the only selected one.
            if (m_currentQuestionItem.Question.QuestionTypeID == (int)Question.QuestionType.OrderedResponse) 
            {
                for (int index = 0; index < m_currentQuestionItem.UserAnswerOptionList.Count; index++)
                {
                    
                    var answerOption = m_currentQuestionItem.UserAnswerOptionList[index];
                    // Options are matched by reference, so the argument must be an instance from
                    // this item's UserAnswerOptionList. A copy selects nothing in the ordered
                    // response branch and clears every option in the other branch.
                    if (answerOption == aSelectedAnswerOption)
                    {
                        if (answerOption.IsSelected)
                        {
                            answerOption.IsSelected = false;
                        }
                        else {
                            answerOption.IsSelected = true;
                        }

                        break;
                    }
                }
            }
            else 
            {
                for (int index = 0; index < m_currentQuestionItem.UserAnswerOptionList.Count; index++)
                {
                    var answerOption = m_currentQuestionItem.UserAnswerOptionList[index];
                    if (answerOption == aSelectedAnswerOption)
                    {
                        answerOption.IsSelected = true;
                    }
                    else
                    {
                        answerOption.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Save user answer to database record. 
        /// Flow:
        ///     1. If no answer selected (based on UI random access question store selected option property) present modal warning
        ///     2. Update user question database record - answered
        ///     3. Update user answer option database record - is selected
        ///     4. Update user exam model database record - progress percent/milepost
        ///     5. If user exam / quiz completed, synchronize user exam model database record score
        ///     6. Calculate visual status of question answer
        ///     7. Set post-save navigation action:
        ///         a. Quiz mode and quiz is just completed - go to designated question
        ///         b. Exam submission:
        ///             1. Completed - Reload current question
        ///             2. Not completed, but answered for the first time - Advance question
        ///             3. Not completed, not first time answer - No action (UI for review answers)
        ///
        /// </summary>
        /// <param name="isSubmitFromButtonSubmit"></param>
        /// <returns></returns>
        public UserQuestionAnswerPostSubmitAction SubmitSelectedUserAnswer(bool isSubmitFromButtonSubmit = false)
        {
            var postSubmitAction = UserQuestionAnswerPostSubmitAction.NoAction;

            var _userExam = m_questionListModel.UserExam;
            var _userExamQuiz = m_questionListModel.UserExamQuiz;
            var _wasUserAnswerCorrect = false;

            // Completion is captured before anything is saved so the code below can tell "just
            // completed by this answer" apart from "already completed".
            var _isUserExamCompletedBeforeSubmission = IsQuizMode ? _userExamQuiz.IsCompleted : _userExam.IsCompleted;

            //Update user question elapsed time
            CommitQuestionTimerElapsed(false);

            UserAnswerOptionDetail selectedAnswerOptionSingle = null;
            List<UserAnswerOptionDetail> selectedAnswerOptionMultiple = null;

            List<UserAnswerOptionDetail> correctAnswerOptionMultiple = new List<UserAnswerOptionDetail>();

            List<UserAnswerOptionDetail> correctAnswerOptionWrongMultiple = new List<UserAnswerOptionDetail>();
            List<UserAnswerOptionDetail> selectedAnswerOptionWrongMultiple = new List<UserAnswerOptionDetail>();

            UserAnswerOption _selectedAnswerOptionEntity = null;

            //Get user question record first so it's ready for time commit on fail validation
            var _userQuestion = m_currentQuestionItem.UserQuestion;

            //Update user answer option (selection to submitted) database records
            var _allUserAnswerOptions = UserAnswerOption.GetUserAnswerOptionsByUserQuestionID(_userQuestion.UserQuestionID);

            //If not ordered response question...
            if (m_currentQuestionItem.Question.QuestionTypeID != (int)Question.QuestionType.OrderedResponse)
            {
                // For single-answer types, at most one option is selected (SelectUserAnswer
                // enforces this), so FirstOrDefault picks the user's answer.
                selectedAnswerOptionSingle = m_currentQuestionItem.UserAnswerOptionList.Where(x => x.IsSelected).FirstOrDefault();

                //If no answer is selected present a warning message and exit without submitting the answer 
                if (selectedAnswerOptionSingle == null)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SelectionRequired, LanguageManager.LocalizedInstruction.SelectAnswerBeforeContinue, LanguageManager.LocalizedButton.OK);
                    return UserQuestionAnswerPostSubmitAction.NoAction;
                }

                // This is the option stored as selected in the database, and it is compared with
                // the on-screen choice to skip a resave when nothing changed.
                _selectedAnswerOptionEntity = _allUserAnswerOptions.Where(x => x.IsSelected).FirstOrDefault();
            }
            //Else (ordered response question) ...
            else 
            {
                selectedAnswerOptionMultiple = m_currentQuestionItem.UserAnswerOptionList.Where(x => x.IsSelected).ToList();

                // An ordered response with nothing selected is only rejected on an explicit button
                // submit. A tap-driven save with an empty selection goes through and is logged as
                // "unanswered".
                if (!selectedAnswerOptionMultiple.Any() && isSubmitFromButtonSubmit)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SelectionRequired, LanguageManager.LocalizedInstruction.SelectAnswerBeforeContinue, LanguageManager.LocalizedButton.OK);
                    return UserQuestionAnswerPostSubmitAction.NoAction;
                }

                correctAnswerOptionMultiple = m_currentQuestionItem.UserAnswerOptionList.Where(x => x.IsCorrect).ToList();

                // The answer is correct only when the selected set equals the correct set. For
                // example, with correct {A, C} and selected {A, B}, C is a missed correct option
                // and B is a wrong selection, so the answer is wrong. Options are compared by
                // reference.
                correctAnswerOptionWrongMultiple = correctAnswerOptionMultiple.Except(selectedAnswerOptionMultiple).ToList();
                selectedAnswerOptionWrongMultiple = selectedAnswerOptionMultiple.Except(correctAnswerOptionMultiple).ToList();

                if (!correctAnswerOptionWrongMultiple.Any() && !selectedAnswerOptionWrongMultiple.Any())
                {
                    _wasUserAnswerCorrect = true;
                }
            }

			//If selected different answer from original, or we don't have good answer entity for some reason
			//Or we're re-submitting ordered response question
            if (selectedAnswerOptionSingle == null || _selectedAnswerOptionEntity == null ||
                selectedAnswerOptionSingle.UserAnswerOptionID != _selectedAnswerOptionEntity.UserAnswerOptionID ||
                m_currentQuestionItem.Question.QuestionTypeID == (int)Question.QuestionType.OrderedResponse)
            {
                //Mark all answer options for this question corresponding on the corresponding UI binding Is Selected property
                var selectedAnswerOptionIDList = new List<int>();

                //If not ordered response question...
                if (m_currentQuestionItem.Question.QuestionTypeID != (int)Question.QuestionType.OrderedResponse)
                {
                    foreach (var answerOption in _allUserAnswerOptions)
                    {
                        if (answerOption.UserAnswerOptionID == selectedAnswerOptionSingle.UserAnswerOptionID)
                        {
                            answerOption.IsSelected = true;
                            // Correctness for single-answer types comes from the on-screen
                            // option's IsCorrect flag.
                            _wasUserAnswerCorrect = selectedAnswerOptionSingle.IsCorrect;
                        }
                        else
                        {
                            answerOption.IsSelected = false;
                        }
                    }
                }
                //Else (ordered response question) ...
                else
                {
                    if (selectedAnswerOptionMultiple.Count > 0)
                    {
                        selectedAnswerOptionIDList = selectedAnswerOptionMultiple.Select(x => x.UserAnswerOptionID).ToList();
                        foreach (var answerOption in _allUserAnswerOptions)
                        {
                            if (selectedAnswerOptionIDList.Contains(answerOption.UserAnswerOptionID))
                            {
                                answerOption.IsSelected = true;
                            }
                            else
                            {
                                answerOption.IsSelected = false;
                            }
                        }
                    }
                    else 
                    {
                        // With no selection, every stored option is cleared, but the question is
                        // still marked HasAnswered below.
                        foreach (var answerOption in _allUserAnswerOptions)
                        {
                            answerOption.IsSelected = false;
                        }
                    }
                }
                UserAnswerOption.SaveAll(_allUserAnswerOptions);

                //Update user answer (answered/is selected) database record
                _userQuestion.AnsweredDateTime = DateTime.UtcNow;
                // HasAnswered is set even for an empty ordered response selection, so such a
                // question counts toward progress and completion.
                _userQuestion.HasAnswered = true;
                _userQuestion.HasAnsweredCorrectly = _wasUserAnswerCorrect;
                _userQuestion.DoSync = true;

                _userQuestion.Save();

                //Mark as require sync
                ThreadSafeSyncMarker.UserQuestion.SetRequireSync(_userQuestion.UserQuestionID);

                string returnLog;
                //If not multiple type question
                if (m_currentQuestionItem.Question.QuestionTypeID != (int)Question.QuestionType.OrderedResponse)
                {
                    if (_userQuestion.MainSystemID != null)
                    {
                        if (selectedAnswerOptionSingle.UserAnswerOptionMainSystemID != null)
                        {
                            returnLog = String.Format("User has answered question {0}(User Question ID {1}) for {2} with user option {3}(User Option ID {4})", _userQuestion.Sequence, _userQuestion.MainSystemID, Exam.ExamName, selectedAnswerOptionSingle.AnswerOptionLetter, selectedAnswerOptionSingle.UserAnswerOptionMainSystemID);
                        }
                        else
                        {
                            returnLog = String.Format("User has answered question {0} for {1} with user option {2}", _userQuestion.Sequence, this.Exam.ExamName, selectedAnswerOptionSingle.AnswerOptionLetter);
                        }
                    }
                    else
                    {
                        returnLog = String.Format("User has answered question {0} for {1} with user option {2}", _userQuestion.Sequence, this.Exam.ExamName, selectedAnswerOptionSingle.AnswerOptionLetter);
                    }
                }
                //Else (ordered response question) ...
                else
                {
                    if (selectedAnswerOptionMultiple.Count > 0)
                    {
                        if (_userQuestion.MainSystemID != null)
                        {
                            returnLog = String.Format("User has answered question {0} (User Question ID {1}) for {2}", _userQuestion.Sequence, _userQuestion.MainSystemID, Exam.ExamName);
                        }
                        else
                        {
                            returnLog = String.Format("User has answered question {0} for {1}", _userQuestion.Sequence, Exam.ExamName);
                        }
                        returnLog += " with user option: \n";
                        foreach (var _option in selectedAnswerOptionMultiple)
                        {
                            if (_option.UserAnswerOptionMainSystemID != null)
                            {
                                returnLog += String.Format("- user option {0} (User Option ID {1})", _option.AnswerOptionLetter, _option.UserAnswerOptionMainSystemID);
                            }
                            else
                            {
                                returnLog += String.Format("- user option {0}", _option.AnswerOptionLetter);
                            }
                        }
                    }
                    else
                    {
                        if (_userQuestion.MainSystemID != null)
                        {
                            returnLog = String.Format("User has unanswered question {0} (User Question ID {1}) for {2}.", _userQuestion.Sequence, _userQuestion.MainSystemID, Exam.ExamName);
                        }
                        else
                        {
                            returnLog = String.Format("User has unanswered question {0} for {1}.", _userQuestion.Sequence, Exam.ExamName);
                        }
                    }
                }

                AppLogger.Info(returnLog);
                AppAuditHelper.Info(returnLog);

                //Update user exam (or user exam quiz) answer progress
                _userExam.UpdateUserExamProgress(false);

                _userExam.DoSync = true;
                _userExam.Save();

                //Update mirror symmetrical user question and user exam since we are using symmetrical question in design
                var shadowingUserExams = _userExam.GetShadowingUserExamList();
                shadowingUserExams = shadowingUserExams.Where(x => x.IsDownloaded).ToList();
                if (shadowingUserExams.Count > 0)
                {
                    // The shadow answers are written with SQL that matches by base answer option
                    // ID (fkAnswerOptionID), because user answer option IDs differ between
                    // attempts.
                    var exemptCurrentUserExamIDList = shadowingUserExams.Select(x => x.UserExamID).ToList();
                    var shadowingUserQuestions = m_currentQuestionItem.UserQuestion.GetShadowingUserQuestionList();
                    var shadowingUserQuestionIDList = shadowingUserQuestions.Select(x => x.UserQuestionID).ToList();

                    var sqlStatements = new List<string>();

                    //If not multiple type question
                    if (m_currentQuestionItem.Question.QuestionTypeID != (int)Question.QuestionType.OrderedResponse)
                    {
                        // The first statement clears the selected option and the second sets it.
                        // Limiting each to rows in the opposite state touches only the rows that
                        // change.
                        sqlStatements.Add(String.Format("UPDATE tblUserAnswerOption SET IsSelected=0 WHERE fkUserQuestionID IN({0}) AND IsSelected=1 AND fkAnswerOptionID!={1}", String.Join(",", shadowingUserQuestionIDList), selectedAnswerOptionSingle.AnswerOptionID));
                        sqlStatements.Add(String.Format("UPDATE tblUserAnswerOption SET IsSelected=1 WHERE fkUserQuestionID IN({0}) AND IsSelected=0 AND fkAnswerOptionID={1}", String.Join(",", shadowingUserQuestionIDList), selectedAnswerOptionSingle.AnswerOptionID));
                    }
                    else
                    {
                        if (selectedAnswerOptionMultiple.Count > 0)
                        {
                            var selectedBaseAnswerOptionIDList = selectedAnswerOptionMultiple.Select(x => x.AnswerOptionID).ToList();
                            sqlStatements.Add(String.Format("UPDATE tblUserAnswerOption SET IsSelected=0 WHERE fkUserQuestionID IN({0}) AND IsSelected=1 AND fkAnswerOptionID NOT IN({1})", String.Join(",", shadowingUserQuestionIDList), String.Join(",", selectedBaseAnswerOptionIDList)));
                            sqlStatements.Add(String.Format("UPDATE tblUserAnswerOption SET IsSelected=1 WHERE fkUserQuestionID IN({0}) AND IsSelected=0 AND fkAnswerOptionID IN({1})", String.Join(",", shadowingUserQuestionIDList), String.Join(",", selectedBaseAnswerOptionIDList)));
                        }
                        else
                        {
                            // An empty ordered response selection clears every option on the
                            // shadow questions, matching the current question.
                            sqlStatements.Add(String.Format("UPDATE tblUserAnswerOption SET IsSelected=0 WHERE fkUserQuestionID IN({0})", String.Join(",", shadowingUserQuestionIDList)));
                        }
                    }

                    // The ID lists are joined straight into SQL. An empty
                    // shadowingUserQuestionIDList produces "IN()", so this step depends on shadow
                    // questions existing whenever shadow exams do.
                    BusinessModel.SQL.Execute(sqlStatements);

                    foreach (var shadowingUserQuestion in shadowingUserQuestions)
                    {
                        shadowingUserQuestion.AnsweredDateTime = DateTime.UtcNow;
                        shadowingUserQuestion.HasAnswered = true;
                        // Shadow questions take the correctness worked out for the current
                        // question, not a value computed from their own options.
                        shadowingUserQuestion.HasAnsweredCorrectly = _wasUserAnswerCorrect;
                    }
                    UserQuestion.SaveAll(shadowingUserQuestions);

                    foreach (var shadowingUserExam in shadowingUserExams)
                    {
                        //Recalculate the shadowing user exams progress
                        shadowingUserExam.UpdateUserExamProgress(false);
                    }

                    UserExam.SaveAll(shadowingUserExams);
                }

                //Update user exam (or user exam quiz) submit / complete score if necessary
                if (IsQuizMode)
                {
                    _userExamQuiz.UpdateUserQuizProgress(true);
                }
                //Else we're exam mode
                else
                {
                    // In exam mode, the score is recorded only when the exam is already submitted
                    // and this answer is the one that completes it. The stored highest score only
                    // ever increases.
                    if (_userExam.IsSubmitted && !_isUserExamCompletedBeforeSubmission && _userExam.IsCompleted)
                    {
                        var examScore = _userExam.CalculateUserExamScore();
                        if (!_userExam.HighestScore.HasValue || examScore > _userExam.HighestScore)
                        {
                            _userExam.HighestScore = examScore;
                            _userExam.DoSync = true;
                            _userExam.Save();

                            ThreadSafeSyncMarker.UserExam.SetRequireSync(_userExam.UserExamID);
                        }
                    }
                }

                //Synchronize answer value for the view model
                var currentQuestionDetailItem = m_cachedQuestionData.Where(x => x.UserQuestion.UserQuestionID == _userQuestion.UserQuestionID).FirstOrDefault();
                if (currentQuestionDetailItem != null)
                {
                    foreach (var _userAnswerDetail in currentQuestionDetailItem.UserAnswerOptionList)
                    {
                        var userAnswerModel = _allUserAnswerOptions.Where(x => x.UserAnswerOptionID == _userAnswerDetail.UserAnswerOptionID).FirstOrDefault();
                        // The on-screen options are copied from the saved records, so the UI shows
                        // what was persisted.
                        _userAnswerDetail.IsSelected = userAnswerModel.IsSelected;
                    }

                    // A tap-driven save passes true, so an ordered response is not graded while
                    // the user is still building the selection.
                    CalculateUserQuestionAnswerStatus(currentQuestionDetailItem, !isSubmitFromButtonSubmit);
                    CalculateUserQuestionRemediationStatus(currentQuestionDetailItem);
                }
            }

            //Determine post submit navigation action for controller
            //Ordered response selection without button submit takes no navigation action
            if (m_currentQuestionItem.Question.QuestionTypeID == (int)Question.QuestionType.OrderedResponse && !isSubmitFromButtonSubmit)
            {
                postSubmitAction = UserQuestionAnswerPostSubmitAction.NoAction;
            }
            else if (IsQuizMode)
            {
                postSubmitAction = this.SetQuizModePostSubmitAction(_isUserExamCompletedBeforeSubmission);
            }
            else
            {
                postSubmitAction = this.SetExamModePostSubmitAction(_isUserExamCompletedBeforeSubmission);
            }

            // The banner is raised once, the first time an unsubmitted exam becomes complete.
            // DoShowSubmitBanner then blocks repeats until ReloadViewModel resets it.
            if (this.CheckShouldShowSubmitBanner())
            {
                this.DoShowSubmitBanner = true;

                if (this.ShowSubmitBanner != null)
                {
                    this.ShowSubmitBanner(this, EventArgs.Empty);
                }
            }

            return postSubmitAction;
        }

        /// <summary>
        /// Determine post question submit action flags for quiz mode. 
        /// Quiz mode:
        /// 
        ///     If is quizzes complete after selected answer submitted:
        ///         a. If user has not completed the quizzes (settings), notify student with message to continue reviewing
        ///         b. If user has completed quizzes, notify student with message that he/she can move on to recommended or other learning actions
        ///         
        ///     Not quizzes complete after selected answer submitted - just navigate to next quiz
        /// </summary>
        /// <param name="IsQuizCompletedBeforeAnswerSubmission"></param>
        private UserQuestionAnswerPostSubmitAction SetQuizModePostSubmitAction(bool IsQuizCompletedBeforeAnswerSubmission)
        {
            var _postSubmitAction = UserQuestionAnswerPostSubmitAction.NoAction;

            //If student just completed the quiz, notify
            if (this.UserExamQuiz.IsCompleted && !IsQuizCompletedBeforeAnswerSubmission)
            {
                //Manually update synchronized UI (question flags) because didn't invoke selection for AnswerClicked
                LoadQuestionDetailData();
                //Stop tracking cumulative exam time when all prompts are answered
                m_questionListModel.StopExamTimeTracking();

                _postSubmitAction = UserQuestionAnswerPostSubmitAction.GoToDesignatedQuestion;

                var userExamQuizs = UserExamQuiz.GetUserExamQuizsByUserExamID(this.UserExamQuiz.UserExamID);
                var totalIncompleteUserExamQuizsCount = userExamQuizs.Where(x => !x.IsCompleted).Count();

                // The dialog text depends on whether another quiz can be generated: either the
                // total number of quizzes has reached the maximum, or the number of open quizzes
                // has reached the concurrent limit. For example, with a maximum of 3 and 3 quizzes
                // already created, only review is offered. A null limit means there is no cap.
                var doReachMaxPracticeCount = this.Exam.PracticeExamGenerationRule_MaxPracticeCount != null && (this.Exam.PracticeExamGenerationRule_MaxPracticeCount.Value <= userExamQuizs.Count());
                var doReachMaxConcurrentOpen = this.Exam.PracticeExamGenerationRule_MaxConcurrentOpen != null && (this.Exam.PracticeExamGenerationRule_MaxConcurrentOpen.Value <= totalIncompleteUserExamQuizsCount);

                if (doReachMaxPracticeCount || doReachMaxConcurrentOpen)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.QuizComplete(this.Exam.CustomQuizName), LanguageManager.LocalizedInstruction.CanReviewQuestion, LanguageManager.LocalizedButton.OK);
                }
                else
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.QuizComplete(this.Exam.CustomQuizName), LanguageManager.LocalizedInstruction.CanReviewOrGenerateQuiz(this.Exam.CustomQuizName), LanguageManager.LocalizedButton.OK);
                }

                // The condition repeats the outer check, so ExamCompleted fires only on the
                // transition to complete.
                if (this.UserExamQuiz.IsCompleted && !IsQuizCompletedBeforeAnswerSubmission && ExamCompleted != null)
                {
                    ExamCompleted.Invoke(this, EventArgs.Empty);
                }
            }
            //Else (not complete) ...
            else
            {
                //If student is back in learning mode, do not advance
                if (this.IsLearningMode)
                {
                    _postSubmitAction = UserQuestionAnswerPostSubmitAction.ReloadCurrentQuestion;
                }
                else
                {
                    _postSubmitAction = NavigateToNextExaminationModeQuestion();
                }
            }

            return _postSubmitAction;
        }

        /// <summary>
        /// Determine post question submit action flags for exam mode. 
        /// Exam mode:
        /// 
        /// Review / Resume mode:
        ///     Exam has been completed from previous answer before question submission
        ///         a. Deduce if student is currently on last unanswered question, or on a reviewing question
        ///         b. If on last unanswered question, no post answer submit nav action.
        ///         c. If reviewing question, reload the question with response so student can continue reviewing
        ///     Exam has been submitted
        ///         Reload the current question
        /// 
        /// Exam mode:
        /// 
        ///     If exam complete after selected answer submitted:
        ///         a. If user has not submitted the exam, notify student with message to review answered questions, and submit exam if desired
        ///         b. If user has submitted the exan, notify student with message that he or she can review questions, or direct him or her to their object
        ///         
        ///         In either case there will be a banner on the bottom allbeling "Completed" and offering a button to go to an exam submission screen if desired
        ///         
        ///     Not done after selected answer submitted, and this is a learning mode attempt:
        ///         Reload the current question item
        ///     
        ///     Not done after selected answer submitted, not learning mode attempt:
        ///         a. If student simply views the question (answered = false) go do next question
        ///         b. If student just answered the question and he/she has just re-viewed the question, no action
        ///         
        /// </summary>
        /// <param name="IsExamCompletedBeforeAnswerSubmission"></param>
        private UserQuestionAnswerPostSubmitAction SetExamModePostSubmitAction(bool IsExamCompletedBeforeAnswerSubmission)
        {
            var _postSubmitAction = UserQuestionAnswerPostSubmitAction.NoAction;

            //If it's a learning mode test - information pop-up + auto submit on exam completion
            if (IsLearningMode)
            {
                //Reload the current question with updated display info
                _postSubmitAction = UserQuestionAnswerPostSubmitAction.ReloadCurrentQuestion;

                //If student just completed the exam, notify student to submit (auto submit), and auto submit learning mode exam test.
                if (this.UserExam.IsCompleted && !IsExamCompletedBeforeAnswerSubmission)                
                {
                    if (this.UserExam.IsSubmitted)
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamCompleted, LanguageManager.LocalizedInstruction.FinishAnsweringAllQuestionSubmitExam, LanguageManager.LocalizedButton.OK);
                    }
                    else 
                    {
                        LearningActivity LearningActivity = null;
                        if (m_questionListModel.Exam.ExamTypeID == (int)Exam.ExamType.Assessment)
                        {
                            LearningActivity = LearningActivity.GetFirstLearningActivityByAssessmentExamID(this.UserExam.ExamID);
                        }

                        // Assessments tied to a learning activity of type 6 go to that activity's
                        // detail screen. All other cases open the exam submission screen.
                        if (LearningActivity != null && LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.AssessmentExam)
                        {
                            var userLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(this.UserExam.UserID, LearningActivity.LearningActivityID);
                            // This reads the attempt's own IsLearningMode flag, which is separate
                            // from the IsLearningMode property checked above.
                            if (!this.UserExam.IsLearningMode)
                            {
                                NavigationUtility.NavigateToActivityDetailScreen(userLearningActivity, LearningActivity, true);
                            }
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamCompleted, LanguageManager.LocalizedInstruction.FinishAnsweringAllQuestionSubmitExam, LanguageManager.LocalizedButton.OK);
                        }
                        else
                        {
                            NavigationUtility.NavigateToActivityExamSubmissionScreen(this.UserExam, true);
                        }
                    }
                }
            }
            //Else (not learning mode) ...
            else
            {
                //If student is reviewing a mode, do not continue to the next question
                if (this.UserExam.IsSubmitted)
                {
                    //Continue to review the current question with updated display info
                    _postSubmitAction = UserQuestionAnswerPostSubmitAction.ReloadCurrentQuestion;
                }
                //Else (student is in exam mode answering questions) ...
                else
                {
                    //If student just completed the exam, notify student to review the exam and submit the exam
                    if (this.UserExam.IsCompleted && !IsExamCompletedBeforeAnswerSubmission)
                    {
                        // In modes other than online learning and online learning kiosk,
                        // completion takes no navigation action and ExamCompleted below is the
                        // only signal.
                        if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearning || AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
                        {
                            // The branch above returned only when the exam was not submitted, so
                            // this check is always false here.
                            if (this.UserExam.IsSubmitted)
                            {
                                //Refresh the question tile view now that the exam is complete
                                LoadQuestionDetailData();
                                _postSubmitAction = UserQuestionAnswerPostSubmitAction.GoToDesignatedQuestion;
                                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamCompleted, LanguageManager.LocalizedInstruction.FinishAnsweringAllQuestionReviewExam, LanguageManager.LocalizedButton.OK);
                            }
                            else
                            {
                                LearningActivity LearningActivity = null;
                                if (m_questionListModel.Exam.ExamTypeID == (int)Exam.ExamType.Assessment)
                                {
                                    LearningActivity = LearningActivity.GetFirstLearningActivityByAssessmentExamID(this.UserExam.ExamID);
                                }
                                
                                if (LearningActivity != null && LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.AssessmentExam)
                                {
                                    var userLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(this.UserExam.UserID, LearningActivity.LearningActivityID);
                                    NavigationUtility.NavigateToActivityDetailScreen(userLearningActivity, LearningActivity, true);

                                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamCompleted, LanguageManager.LocalizedInstruction.FinishAnsweringAllQuestionSubmitExam, LanguageManager.LocalizedButton.OK);
                                }
                                else
                                {
                                    NavigationUtility.NavigateToActivityExamSubmissionScreen(this.UserExam, true);
                                }
                            }
                        }
                    }
                    //Else (not complete) continue navigating to the next question
                    else
                    {
                        _postSubmitAction = NavigateToNextExaminationModeQuestion();
                    }
                }
            }

            // ExamCompleted fires in every exam-mode path, but only on the submit that completes
            // the exam.
            if (this.UserExam.IsCompleted && !IsExamCompletedBeforeAnswerSubmission && ExamCompleted != null)
            {
                ExamCompleted.Invoke(this, EventArgs.Empty);
            }

            return _postSubmitAction;
        }

        public string SubmitButtonTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Submit;
            }
        }

        public string BlueColor
        {
            get
            {
                return "#0080FF";
            }
        }

        public string GrayColor
        {
            get
            {
                return "#CCEBEBEB";
            }
        }

        public string DarkGrayColor
        {
            get
            {
                return "#555555";
            }
        }

        public event EventHandler<EventArgs> ShowSubmitBanner;

        public bool DoShowSubmitBanner { get; private set; }

        public bool CheckShouldShowSubmitBanner()
        {
            var shouldShowSubmitBanner = false;

            // The banner is needed for a completed exam that has not been submitted, and only if
            // it is not already showing.
            if (DoShowSubmitBanner == false && this.UserExam.IsCompleted
                && this.UserExam.IsSubmitted == false)
            {
                shouldShowSubmitBanner = true;
            }

            return shouldShowSubmitBanner;
        }

        /// <summary>
        /// Move the question pointer to next not-yet-answered question or just next available after current question
        /// </summary>
        /// <returns></returns>
        private UserQuestionAnswerPostSubmitAction NavigateToNextExaminationModeQuestion()
        {
            var action   = UserQuestionAnswerPostSubmitAction.NoAction;

            //Student is in exam mode, we go to next question if one is available
            if (ViewIndex < (this.QuestionCount - 1))
            {
                action = UserQuestionAnswerPostSubmitAction.AdvanceToNextQuestion;
            }
            else
            {
                // On the last question, the user is sent to the first unanswered question in list
                // order.
                var nextUnansweredQuestion = m_questionListModel.QuestionItemList.Where(x => !x.UserQuestion.HasAnswered).FirstOrDefault();
                if (nextUnansweredQuestion != null)
                {
                    //Auto-load next unanswered question
                    int nextUnansweredQuestionIndex = m_questionListModel.QuestionItemList.IndexOf(nextUnansweredQuestion);
                    // Setting ViewIndex commits the current question's time and reloads its
                    // neighbours. The list model's SelectedIndex is then aligned so both models
                    // point at the same question.
                    this.ViewIndex = nextUnansweredQuestionIndex;
                    m_questionListModel.SelectedIndex = nextUnansweredQuestionIndex;

                    action = UserQuestionAnswerPostSubmitAction.GoToDesignatedQuestion;
                }
                else
                {
                    //Refresh question we are on;
                    action = UserQuestionAnswerPostSubmitAction.ReloadCurrentQuestion;
                }
            }

            return action;
        }

        /// <summary>
        /// Start keeping track of current question display time.
        /// </summary>
        public void InitializeQuestionTimer()
        {
            m_currentQuestionDisplayDate = DateTime.UtcNow;
        }

        ///<summary>
        /// Try to commit the elapsed time spent in a question
        /// </summary>
        /// <param name="aLogShortTimeLapse"></param>
        public void CommitQuestionTimerElapsed(bool aLogShortTimeLapse = false)
        {
            //Skip if is a quiz or user exam attempt has been submitted
            if (m_questionListModel.UserExamQuiz == null && !m_questionListModel.UserExam.IsSubmitted)
            {
                //Skip if the current question is already answered and we are in learning mode
                if (!m_currentQuestionItem.UserQuestion.HasAnswered || !m_questionListModel.UserExam.IsLearningMode)
                {
                    //Skip if the exam is a fresh restart
                    if (m_questionListModel.UserExam.ExamResetCount == 0)
                    {
                        if (m_currentQuestionDisplayDate.HasValue)
                        {
                            // Elapsed time is measured in UTC so a device clock or time-zone
                            // change between display and commit does not skew the interval. Only
                            // the timer start is compared here; the stored total on the user
                            // question is incremented, never replaced.
                            var timeInterval = DateTime.UtcNow - (DateTime)m_currentQuestionDisplayDate;
                            // Seconds are floored, so 4.9 s counts as 4 and anything under 1 s
                            // counts as 0. With a display time of 10:00:00.0 and a commit at
                            // 10:00:07.8, 7 seconds are added.
                            var elapsedSecondsOnQuestion = (int)Math.Floor(timeInterval.TotalSeconds);

                            //Skip if the time spent is shorter than 3 seconds, unless short time lapses are to be logged.
                            if (elapsedSecondsOnQuestion >= 3 || aLogShortTimeLapse)
                            {
                                //increment seconds spent on question
                                m_currentQuestionItem.UserQuestion.IncrementSecondsSpent(elapsedSecondsOnQuestion);

                                //reset timer
                                InitializeQuestionTimer();

                                //Update user learning activity
                                this.CurrentUserLearningActivity.UpdateTimeSpentInSeconds(true, false, true);
                            }
                        }
                        else
                        {
                            // This path is reached when the display date was cleared by
                            // DiscardQuestionTimer but a commit still happened. It only logs a
                            // warning and adds no time.
                            AppLogger.Warn("UpdateQuestionTimeSpent called before initialization on UserQuestion MainSystemID " + m_currentQuestionItem.UserQuestion.MainSystemID.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear data - like when user exits the controller
        /// </summary>
        public void DiscardQuestionTimer()
        {
            m_currentQuestionDisplayDate = null;
        }

        private ExamQuestionDetailItem GetOrCreateQuestionDetailItem(ExamQuestionListViewModel.QuestionListItem questionListItem)
        {
            // Cache entries are keyed by UserQuestionID, so the same question reached from another
            // index returns the same instance and keeps its on-screen selections.
            var cachedQuestionDataItem = m_cachedQuestionData.Where(x => x.UserQuestion.UserQuestionID == questionListItem.UserQuestion.UserQuestionID).FirstOrDefault();

            if (cachedQuestionDataItem == null)
            {
                var cachedQuestionID = questionListItem.UserQuestion.UserQuestionID;
                var baseQuestionID = questionListItem.UserQuestion.QuestionID;

                //Load the data
                cachedQuestionDataItem = new ExamQuestionDetailItem(this, questionListItem);
                cachedQuestionDataItem.Question = BusinessModel.Question.GetQuestionByQuestionID(baseQuestionID);
                cachedQuestionDataItem.UserQuestion = questionListItem.UserQuestion;
                cachedQuestionDataItem.QuestionSeries = questionListItem.QuestionSeries;
                if (cachedQuestionDataItem.QuestionSeries != null)
                {
                    cachedQuestionDataItem.QuestionSeriesQuestionCount = cachedQuestionDataItem.QuestionSeries.GetSeriesQuestionCount();
                }

                //Ensure to order images by SortIndex
                var allQuestionImageList = QuestionImage.GetQuestionImagesByQuestionID(baseQuestionID);
                // Images are sorted by SortIndexString, which is a string sort: "10" comes before
                // "2" unless the values are padded.
                cachedQuestionDataItem.QuestionImageList = allQuestionImageList.Where(x => x.ShowInQuestion == true).OrderBy(x => x.SortIndexString).ToList();
                cachedQuestionDataItem.CommentaryImageList = allQuestionImageList.Where(x => x.ShowInCommentary == true).OrderBy(x => x.SortIndexString).ToList();
                cachedQuestionDataItem.ImageList = BusinessModel.Image.GetImagesByQuestionID(baseQuestionID);

                var allQuestionVideoList = BusinessModel.Video.GetVideosByQuestionID(baseQuestionID);
                cachedQuestionDataItem.QuestionVideoList = allQuestionVideoList.Where(x => x.ShowInQuestion == true).OrderBy(x => x.Title).ToList();
                cachedQuestionDataItem.CommentaryVideoList = allQuestionVideoList.Where(x => x.ShowInCommentary == true).OrderBy(x => x.Title).ToList();

                var allQuestionAudioList = BusinessModel.Audio.GetAudiosByQuestionID(baseQuestionID);
                cachedQuestionDataItem.QuestionAudioList = allQuestionAudioList.Where(x => x.ShowInQuestion == true).OrderBy(x => x.Title).ToList();
                cachedQuestionDataItem.CommentaryAudioList = allQuestionAudioList.Where(x => x.ShowInCommentary==true).OrderBy(x => x.Title).ToList();

                if (questionListItem.QuestionSeries != null)
                {
                    cachedQuestionDataItem.QuestionSeriesDocumentList = BusinessModel.QuestionSeriesDocument.GetQuestionSeriesDocumentsByQuestionSeriesID(questionListItem.QuestionSeries.QuestionSeriesID);
                }
                cachedQuestionDataItem.UserAnswerOptionList = UserAnswerOptionDetail.GetUserAnswerOptionDetailListByUserQuestionID(cachedQuestionID).OrderBy(x => x.Sequence).ToList();

                //Set question item display status
                CalculateUserQuestionAnswerStatus(cachedQuestionDataItem);
                CalculateUserQuestionRemediationStatus(cachedQuestionDataItem);
                
                //Add to cache
                m_cachedQuestionData.Add(cachedQuestionDataItem);

                //Trim cache
                TrimQuestionDataCache();
            }

            return cachedQuestionDataItem;
        }

        private void TrimQuestionDataCache()
        {
            int totalItemCount = m_cachedQuestionData.Count();

            //If we exceed the desired size of the cache, trim it off from the beginning
            if (totalItemCount > c_questionCacheSize)
            {
                var numberOfItemsToRemove = totalItemCount - c_questionCacheSize;
                for (int cachePosIdx = 0; cachePosIdx < numberOfItemsToRemove; cachePosIdx++)
                {
                    m_cachedQuestionData.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Get the detail for question item at specific index in question item list
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ExamQuestionDetailItem GetQuestionDetailItem(int index)
        {
            return GetOrCreateQuestionDetailItem(m_questionListModel.QuestionItemList[index]);
        }

        public event EventHandler<EventArgs> RefreshQuestionAfterSubmit;

        /// <summary>
        /// Handle exam submission when user tapped "Submit" button in any navigation context when user exam is markable as complete (all questions answered)
        /// </summary>
        public async void SubmitExam()
        {
            // This requires CurrentUserLearningActivity, set in the constructor, to be non-null.
            var la = LearningActivity.GetLearningActivityByLearningActivityID(this.CurrentUserLearningActivity.LearningActivityID);

            DialogUtility.ShowProgressDialog(la.Title, LanguageManager.LocalizedWord.SubmitExam);

            var isSubmitSuccessful = await ActivityHelper.SubmitActivityUserExam(this.CurrentUserLearningActivity, this.UserExam, this.Exam, true);

            DialogUtility.DismissProgressDialog();
        }

        /// <summary>
        /// Responsible for deducing the action to take on controller post answer submission for a question
        /// </summary>
        public enum UserQuestionAnswerPostSubmitAction
        {
            NoAction = 0,
            ReloadCurrentQuestion,
            AdvanceToNextQuestion,
            GoToDesignatedQuestion
        }

        /// <summary>
        /// Responsible for maintaining questions listview detailed questions (active user exam/quiz)
        /// </summary>
        public class ExamQuestionDetailItem
        {
            public ExamQuestionDetailViewModel ParentViewModel { get; private set; }
            public ExamQuestionListViewModel.QuestionListItem QuestionListItem { get; private set; }
            public Question Question { get; set; }
            public UserQuestion UserQuestion { get; set; }
            public QuestionSeries QuestionSeries { get; set; }

            /// <summary>
            /// Item count of user question for the detail (parent) question's selected question series.
            /// Null if member (current) user question is not in a question series
            /// </summary>
            public int? QuestionSeriesQuestionCount { get; set; }

            public List<QuestionImage> QuestionImageList { get; set; }
            public List<QuestionImage> CommentaryImageList { get; set; }
            public List<Image> ImageList { get; set; }
            public List<Video> QuestionVideoList { get; set; }
            public List<Video> CommentaryVideoList { get; set; }
            public List<Audio> QuestionAudioList { get; set; }
            public List<Audio> CommentaryAudioList { get; set; }
            public List<QuestionSeriesDocument> QuestionSeriesDocumentList { get; set; }

            public List<UserAnswerOptionDetail> UserAnswerOptionList { get; set; }
            public bool DoShowRemediationMaterial { get; set; }
            public bool DoShowCorrectAnswer { get; set; }

            public QuestionAnswerStatus AnswerStatus { get; set; }

            public string BannerBackgroundColor
            {
                get
                {
                    return "#F7CDCD";
                }
            }

            public bool HasCommentary
            {
                get
                {
                    return !String.IsNullOrEmpty(Question.Commentary) || CommentaryImageList.Count > 0 || CommentaryVideoList.Count > 0 || CommentaryAudioList.Count > 0;
                }
            }

            public bool HasReference
            {
                get
                {
                    return !String.IsNullOrEmpty(Question.Reference);
                }
            }

            public bool HasRemediationField1
            {
                get
                {
                    return !String.IsNullOrEmpty(Question.RemediationField1);
                }
            }

            public bool HasRemediationField2
            {
                get
                {
                    return !String.IsNullOrEmpty(Question.RemediationField2);
                }
            }

            public bool IsStemAndLeadInCombined
            {
                get
                {
                    // Stem and lead-in are shown in one row when either is blank, so a question
                    // with only a lead-in shows it in the stem row.
                    return String.IsNullOrWhiteSpace(Question.Stem) || String.IsNullOrWhiteSpace(Question.LeadIn);
                }
            }

            public string QuestionStemRowText
            {
                get
                {
                    if (IsStemAndLeadInCombined && string.IsNullOrWhiteSpace(Question.Stem))
                    {
                        return Question.LeadIn;
                    }
                    else
                    {
                        return Question.Stem;
                    }
                }
            }

            public bool DoesStemContainComplexHTML
            {
                get
                {
                    return Utility.DoStringContainComplexHTML(QuestionStemRowText);
                }
            }

            public string GenerateTextSizeAwareHTML(String aHtmlString, string aFontFamily, float aFontSize)
            {
                String htmlTextToShow = String.Empty;
                if (!string.IsNullOrWhiteSpace(aHtmlString))
                {
                    String rawHtmlText = aHtmlString;

                    //Process the carriage return in raw HTML text when the source does not have the complex HTML
                    if (!Utility.DoStringContainComplexHTML(rawHtmlText))
                    {
                        // Plain text gets its line breaks turned into <br />. Complex HTML is left
                        // alone, since its own markup controls the layout.
                        rawHtmlText = rawHtmlText.Replace(Environment.NewLine, "<br />");
                    }

                    //To prevent P element at first child header(two lines space from above) and last child to footer(two lines space from below). Also alter the font size specified in the caller
                    htmlTextToShow = "\n" +
     "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0\">" + "\n" +
                                     "<style>" + "\n" +
                                    "body{" + "\n" +
                                    string.Format("font-family: '{0}';", aFontFamily) + "\n" +
                                    string.Format("font-size:{0}px;", aFontSize) + "\n" +
                                    "}" + "\n" +
                                    "p:first-child{margin-top:0;}" + "\n" +
                                    "p:last-child{margin-bottom:0;}" + "\n" +
                                    "</style>" + "\n" +
                                    "<body>" + "\n" +
                                    String.Format("      {0}", rawHtmlText) + "\n" +
                                    "</body>";
                }
                return htmlTextToShow;
            }

            public bool HasImageAnswerOptions
            {
                get
                {
                    return UserAnswerOptionList.Where(x => x.HasImage).Any();
                }
            }

            public bool IsLockedByTimeRelease
            {
                get
                {
                    return this.QuestionListItem.QuestionItemStatus == ExamQuestionListViewModel.QuestionListItem.QuestionListItemStatus.LockedByTimeRelease;
                }
            }

            public bool IsLockedByNotScored
            {
                get
                {
                    return this.QuestionListItem.QuestionItemStatus == ExamQuestionListViewModel.QuestionListItem.QuestionListItemStatus.LockedByIsNotScored;
                }
            }

            /// <summary>
            /// Returns the on-screen text meant to show in question series header, or else empty string. Example: "Series (2 Questions)". Localization alteration (e.g. "Series has {question count} questions") handled internally, do not localize further.
            /// </summary>
            public string QuestionSeries_SeriesHeaderTitle
            {
                get
                {
                    if (this.QuestionSeriesQuestionCount != null)
                    {
                        return LanguageManager.LocalizedWord.QuestionSeriesCount(this.QuestionSeriesQuestionCount.ToString());
                    }
                    else 
                    {
                        return "";
                    }
                }
            }

            /// <summary>
            /// Returns the on-screen text meant to show in question series header, or else empty string. Example: "QUESTION #2". Localization alteration (e.g. "Question #{question item index}/{question count}") handled internally, do not localize further.
            /// </summary>
            public string QuestionSeries_QuestionHeaderTitle
            {
                get
                {
                    if (Question.SequenceInQuestionSeries != null)
                    {
                        return LanguageManager.LocalizedInstruction.BookmarkQuestionAssessmentDetail(Question.SequenceInQuestionSeries.ToString()).ToUpper();
                    }
                    else
                    {
                        return "";
                    }
                }
            }

            public bool HasGradedQuestion
            {
                get
                {
                    return AnswerStatus == ExamQuestionDetailItem.QuestionAnswerStatus.Graded;
                }
            }

            /// <summary>
            /// Total count of commentary multimedia association
            /// </summary>
            public int CommentaryMultimediaCount
            {
                get
                {
                    return CommentaryImageList.Count + CommentaryVideoList.Count + CommentaryAudioList.Count;
                }
            }

            /// <summary>
            /// Total count of question multimedia association
            /// </summary>
            public int QuestionMultimediaCount
            {
                get
                {
                    return QuestionImageList.Count + QuestionVideoList.Count + QuestionAudioList.Count;
                }
            }

            /// <summary>
            /// Text to show inside answer status banner on question detail screen bottom, or else empty string.
            /// </summary>
            public string StatusBannerText
            {
                get
                {
                    var text = "";

                    if (HasGradedQuestion && ParentViewModel.IsQuizMode)
                    {
                        if (ParentViewModel.UserExamQuiz.IsTimedOut)
                        {
                            // The time-limit notice appears only for graded questions in a
                            // timed-out quiz that were never answered, based on whether
                            // AnsweredDateTime is set.
                            if (!UserQuestion.AnsweredDateTime.HasValue)
                            {
                                text = LanguageManager.LocalizedInstruction.DidNotAnsweQuestionWithinTimeLimit;
                            }
                        }
                    }

                    return text;
                }
            }

            /// <summary>
            /// Parameterized constructor - initializes child collection properties to empty List<T> values.
            /// </summary>
            /// <param name="aParentModel"></param>
            public ExamQuestionDetailItem(ExamQuestionDetailViewModel aParentModel, ExamQuestionListViewModel.QuestionListItem aQuestionListItem)
            {
                this.ParentViewModel = aParentModel;
                this.QuestionListItem = aQuestionListItem;
                this.QuestionImageList = new List<QuestionImage>();
                this.CommentaryImageList = new List<QuestionImage>();
                this.ImageList = new List<Image>();
                this.QuestionVideoList = new List<Video>();

                this.CommentaryVideoList = new List<Video>();
                this.QuestionAudioList = new List<Audio>();
                this.CommentaryAudioList = new List<Audio>();
                this.QuestionSeriesDocumentList = new List<QuestionSeriesDocument>();
                this.UserAnswerOptionList = new List<UserAnswerOptionDetail>();
            }

            public enum QuestionAnswerStatus
            {
                Unanswered,
                Answered,
                Graded
            }
        }
    }
}
