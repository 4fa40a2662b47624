/*
 * Builds the question list for one user exam, or for one quiz inside it, and keeps the list
 * narrowed by filters with one item selected. The constructor runs ConstructViewModel, which turns
 * every user question into a QuestionListItem with its series, scoring flag and quiz position. It
 * then runs FilterQuestion, which narrows that master list by root category and by answer or
 * bookmark state, and finally sets the selection. ReloadData repeats the same order. A static
 * System.Timers.Timer re-reads the remaining time every second, raises RemainingExamTimeChanged,
 * and shows an expiry dialog when time runs out. Quiz delete and retake run only after a Yes/No
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using System.Timers;
namespace MelviTec.ViewModel
{
    /// <summary>
    /// View model for one exam or quiz question list; when the quiz is null it works in exam mode.
    /// </summary>
    public class ExamQuestionListViewModel
    {
        private UserExam m_userExam;
        /// <summary>
        /// Null in exam mode; IsQuizMode, RemainingExamTime, IsLearningMode and the item status
        /// rules all branch on this field.
        /// </summary>
        private UserExamQuiz m_userExamQuiz;
        private Exam m_exam;

        /// <summary>
        /// Holds every item in ascending Sequence order, and FilterQuestion always starts again
        /// from it.
        /// </summary>
        private List<QuestionListItem> m_masterUserExamQuestionList;
        /// <summary>
        /// Either the same list object as the master list (no filter) or a filtered copy holding
        /// the same item objects, so IsSelected set through one list shows in the other.
        /// </summary>
        private List<QuestionListItem> m_questionItemList;

        private Category m_categoryFilter;
        private QuestionListFilterType m_currentQuestionListFilter;

        public event EventHandler<RemainingExamTimeChangedEventArgs> RemainingExamTimeChanged;
        public event EventHandler<EventArgs> ViewReloadRequested;

        /// <summary>
        /// Filled on the first category filter and then kept, so later filters and ReloadData reuse
        /// them without querying again.
        /// </summary>
        private Dictionary<int, int> m_userQuestionToCategoryIDMap;
        private Dictionary<int, int> m_categoryToRootIDMap;

        private bool IsFirstLoad;

        /// <summary>
        /// Returns the quiz timer in quiz mode, otherwise the exam timer; StartExamTimeTracking
        /// does nothing when this is null.
        /// </summary>
        public TimeSpan? RemainingExamTime
        {
            get
            {
                if (m_userExamQuiz != null)
                {
                    return m_userExamQuiz.RemainingQuizTime;
                }
                else
                {
                    return m_userExam.RemainingExamTime;
                }
            }
        }

        /// <summary>
        /// Stays null only when a null isAssessment is passed, because ConstructViewModel assigns
        /// it only for non-null values.
        /// </summary>
        private bool? m_isAssessment;
        public bool? IsAssessment
        {
            get { return m_isAssessment; }
        }
        public List<QuestionListItem> QuestionItemList
        {
            get { return m_questionItemList; }
        }

        public Exam Exam
        {
            get { return m_exam; }
        }

        public UserExam UserExam
        {
            get { return m_userExam; }
        }

        public UserExamQuiz UserExamQuiz
        {
            get { return m_userExamQuiz; }
        }

        public bool IsQuizMode
        {
            get { return m_userExamQuiz != null; }
        }

        public bool DoShowFilterQuestionBtn
        {
            get { return !IsQuizMode; }
        }

        public bool DoShowQuizDeleteButton
        {
            get { return IsQuizMode; }
        }

        public bool DoShowQuizRetakeButton
        {
            get { return IsQuizMode && m_userExamQuiz.IsCompleted; }
        }

        public bool IsLearningMode
        {
            get
            {
                return !IsQuizMode ? m_userExam.IsLearningMode : m_userExamQuiz.IsLearningMode;
            }
        }

        /// <summary>
        /// The getter returns the position of the first selected item in the filtered list, and 0
        /// when nothing is selected or the list is empty. The setter clears IsSelected on every
        /// master item, including hidden ones, before selecting filtered item [value]. An index
        /// outside the filtered list throws ArgumentOutOfRangeException.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                int index = m_questionItemList.FindIndex(obj => obj.IsSelected);

                if (index >= 0)
                    return index;
                return 0;
            }
            set
            {
                foreach (QuestionListItem data in m_masterUserExamQuestionList)
                {
                    data.IsSelected = false;
                }

                m_questionItemList[value].IsSelected = true;
            }
        }

        public string ExamName
        {
            get { return m_exam.ExamName; }
        }

        /// <summary>
        /// Count before any filter, which lets the view compare it with QuestionItemList.Count.
        /// </summary>
        public int UnfilteredExamQuestionCount
        {
            get { return m_masterUserExamQuestionList.Count; }
        }

        public Category CategoryFilter
        {
            get { return m_categoryFilter; }
        }

        public QuestionListFilterType QuestionListFilter
        {
            get { return m_currentQuestionListFilter; }
        }

        /// <summary>
        /// Uses the truncated TotalHours, not Hours, so durations over a day keep counting hours:
        /// 26h 3m 9s gives "26:03:09", 1h 5m 7s gives "1:05:07", and 4m 9s gives "04:09".
        /// </summary>
        public string GetRemainingExamTimeDisplay(TimeSpan aRemainingExamTime)
        {
            if (aRemainingExamTime.TotalHours >= 1)
            {
                return string.Format("{0:0}:{1:00}:{2:00}", (int)aRemainingExamTime.TotalHours, aRemainingExamTime.Minutes, aRemainingExamTime.Seconds);
            }
            return string.Format("{0:00}:{1:00}", aRemainingExamTime.Minutes, aRemainingExamTime.Seconds);
        }

        /// <summary>
        /// The order matters. The master list must exist before FilterQuestion runs, and the
        /// selection is set last so it indexes the filtered list. On first construction no item is
        /// selected yet, so FilterQuestion has nothing to carry over.
        /// </summary>
        public ExamQuestionListViewModel(UserExam aUserExam, UserExamQuiz aUserQuiz, Category aCategoryFilter = null, QuestionListFilterType aQuestionListFilter = QuestionListFilterType.AllQuestions, int? selectedUserQuestionID = null, bool? isAssessment = false)
        {
            ConstructViewModel(aUserExam, aUserQuiz, isAssessment);
            FilterQuestion(aCategoryFilter, aQuestionListFilter);
            if (selectedUserQuestionID != null)
            {
                MarkUserQuestionAsSelected(selectedUserQuestionID.Value);
            }
            else if (m_questionItemList.Count > 0)
            {
                SelectedIndex = 0;
            }
            IsFirstLoad = true;
        }

        /// <summary>
        /// Rebuilds the master list from the database with new item objects, so any earlier
        /// selection and filter result is discarded. Callers must run FilterQuestion afterwards to
        /// set m_questionItemList for the current filters.
        /// </summary>
        private void ConstructViewModel(UserExam aUserExam, UserExamQuiz aUserExamQuiz, bool? isAssessment = false)
        {
            m_userExam = aUserExam;
            m_userExamQuiz = aUserExamQuiz;
            m_exam = Exam.GetExamByExamID(m_userExam.ExamID);
            if (isAssessment != null)
            {
                m_isAssessment = (bool)isAssessment;
            }
            m_masterUserExamQuestionList = new List<QuestionListItem>();
            List<UserQuestion> userQuestionList;

            List<QuestionSeries> questionSeriesList = QuestionSeries.GetQuestionSeriesByExamID(m_userExam.ExamID);
            List<ExamQuestion> examQuestionList = ExamQuestion.GetExamQuestionsByExamID(m_userExam.ExamID);

            // Both queries share the same join and WHERE clause, so any question ID found in the
            // series map also has a sequence entry, and the lookup below cannot miss.
            Dictionary<int, int> questionIDToQuestionSeriesIDMap = SQL.ExecuteIntIntDictionary(
                $@"SELECT tblQuestion.pkQuestionID, tblQuestion.fkQuestionSeriesID
                    FROM tblQuestion INNER JOIN tblExamQuestion
                    ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID
                    WHERE tblQuestion.fkQuestionSeriesID IS NOT NULL AND tblExamQuestion.fkExamID = {m_userExam.ExamID}"
                );

            Dictionary<int, int> questionIDToSequenceInQuestionSeries = SQL.ExecuteIntIntDictionary(
                $@"SELECT tblQuestion.pkQuestionID, tblQuestion.SequenceInQuestionSeries
                    FROM tblQuestion INNER JOIN tblExamQuestion
                    ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID
                    WHERE tblQuestion.fkQuestionSeriesID IS NOT NULL AND tblExamQuestion.fkExamID = {m_userExam.ExamID}"
                );

            if (m_userExamQuiz != null)
            {
                userQuestionList = UserQuestion.GetUserQuestionListByUserExamQuizID(m_userExamQuiz.UserExamQuizID);
            }
            else
            {
                userQuestionList = UserQuestion.GetUserQuestionsByUserExamID(m_userExam.UserExamID);
            }

            // The list is sorted before numbering so that quiz positions follow Sequence. For
            // example, quiz questions with Sequence 12, 40 and 7 get QuizSequence 2, 3 and 1.
            userQuestionList = userQuestionList.OrderBy(x => x.Sequence).ToList();

            // ToDictionary throws ArgumentException if two series or two exam questions share an
            // ID.
            Dictionary<int, QuestionSeries> questionSeriesIDToMap = questionSeriesList.ToDictionary(x => x.QuestionSeriesID, x => x);
            Dictionary<int, ExamQuestion> questionIDToExamQuestion = examQuestionList.ToDictionary(x => x.QuestionID, x => x);

            int quizSequence = 1;
            foreach (UserQuestion userQuestion in userQuestionList)
            {
                // Every item of the same series gets the same QuestionSeries object from
                // questionSeriesIDToMap, which the series neighbour checks compare by reference.
                QuestionListItem item = new QuestionListItem(userQuestion, m_userExam, m_userExamQuiz, m_exam);
                if (questionIDToQuestionSeriesIDMap.ContainsKey(userQuestion.QuestionID))
                {
                    item.QuestionSeries = questionSeriesIDToMap[questionIDToQuestionSeriesIDMap[userQuestion.QuestionID]];
                    item.SequenceInQuestionSeries = questionIDToSequenceInQuestionSeries[userQuestion.QuestionID];
                }

                // A question with no ExamQuestion row keeps IsScored false, and its status then
                // reads LockedByIsNotScored.
                if (questionIDToExamQuestion.ContainsKey(userQuestion.QuestionID))
                {
                    ExamQuestion eq = questionIDToExamQuestion[userQuestion.QuestionID];
                    item.IsScored = eq.IsEnabled;
                }
                // Exam-mode items keep QuizSequence null, so their Sequence falls back to the
                // stored UserQuestion.Sequence.
                if (IsQuizMode)
                {
                    item.QuizSequence = quizSequence;
                    quizSequence++;
                }
                m_masterUserExamQuestionList.Add(item);
            }
            m_questionItemList = m_masterUserExamQuestionList;
        }

        /// <summary>
        /// Both filters combine: an item must pass the category filter and the list filter type.
        /// The current selection is carried over to the new list when possible.
        /// </summary>
        private void FilterQuestion(Category aCategoryFilter, QuestionListFilterType aQuestionListFilter)
        {
            m_questionItemList = m_masterUserExamQuestionList;

            m_categoryFilter = aCategoryFilter;
            m_currentQuestionListFilter = aQuestionListFilter;

            // Read before filtering, while the list still holds every item, so that a selected
            // item about to be hidden can still be found.
            QuestionListItem _preFilterSelectedQuestion = m_questionItemList.Where(x => x.IsSelected).FirstOrDefault();
            if (m_categoryFilter != null || m_currentQuestionListFilter != QuestionListFilterType.AllQuestions)
            {
                IEnumerable<QuestionListItem> filteredList = m_masterUserExamQuestionList;

                if (m_categoryFilter != null)
                {
                    if (m_userQuestionToCategoryIDMap == null)
                    {
                        // Maps each user question of this user exam to the category of its
                        // question.
                        m_userQuestionToCategoryIDMap = SQL.ExecuteIntIntDictionary($"SELECT tblUserQuestion.pkUserQuestionID, tblQuestion.fkCategoryID FROM tblUserQuestion INNER JOIN tblQuestion ON tblUserQuestion.fkQuestionID = tblQuestion.pkQuestionID WHERE tblUserQuestion.fkUserExamID={m_userExam.UserExamID}");
                    }
                    if (m_categoryToRootIDMap == null)
                    {
                        m_categoryToRootIDMap = Category.GetCategoryToRootCategoryIDMap();
                    }
                    // Looks up user question to category, then category to root, and compares the
                    // root with the filter. A question in category 14 whose root is 3 therefore
                    // matches a filter with CategoryID 3. ToList runs the lookups at once, while
                    // the caches are loaded.
                    filteredList = filteredList.Where(x => m_categoryToRootIDMap[m_userQuestionToCategoryIDMap[x.UserQuestion.UserQuestionID]] == m_categoryFilter.CategoryID).ToList();
                }

                // The Where calls below are lazy and run only at the ToList that follows the
                // switch. The default case covers AllQuestions combined with a category filter.
                switch (m_currentQuestionListFilter)
                {
                    case QuestionListFilterType.BookmarkedQuestion:
                        filteredList = filteredList.Where(x => x.UserQuestion.IsBookmarked);
                        break;
                    case QuestionListFilterType.Answered:
                        filteredList = filteredList.Where(x => x.UserQuestion.HasAnswered);
                        break;
                    case QuestionListFilterType.Unanswered:
                        filteredList = filteredList.Where(x => !x.UserQuestion.HasAnswered);
                        break;
                    case QuestionListFilterType.CorrectAnswer:
                        filteredList = filteredList.Where(x => x.UserQuestion.HasAnsweredCorrectly);
                        break;
                    case QuestionListFilterType.IncorrectAnswer:
                        // Keeps every item not answered correctly, so unanswered items also appear
                        // under this filter.
                        filteredList = filteredList.Where(x => !x.UserQuestion.HasAnsweredCorrectly);
                        break;
                    default:
                        AppLogger.Info("No Need to Filter, just show All Question. Because it's filtered by Question filter type: " + m_currentQuestionListFilter.ToString() + " For Category Filter:" + m_categoryFilter?.ToString());
                        break;
                }
                m_questionItemList = filteredList.ToList();

            }

            // A selected item that is still visible stays selected. If it was hidden, it is
            // deselected and the first visible item whose Sequence is at least its Sequence is
            // selected, or the first visible item if none is. For example, with Sequence 5 hidden
            // and 2, 7, 9 visible, 7 is selected; with 2, 3 visible, 2 is selected. When the
            // filtered list is empty, the hidden item keeps IsSelected.
            if (_preFilterSelectedQuestion != null && m_questionItemList.Count > 0)
            {
                if (m_questionItemList.Count > 0)
                {
                    int idx = m_questionItemList.IndexOf(_preFilterSelectedQuestion);
                    if (idx == -1)
                    {
                        _preFilterSelectedQuestion.IsSelected = false;
                        //Select nearest pre-filltered.
                        QuestionListItem finalSelection = m_questionItemList.Where(x => x.Sequence >= _preFilterSelectedQuestion.Sequence).FirstOrDefault();
                        if (finalSelection != null)
                            finalSelection.IsSelected = true;
                        else
                            m_questionItemList[0].IsSelected = true;
                    }
                }
                else
                {
                    _preFilterSelectedQuestion.IsSelected = false;
                }

            }
        }

        /// <summary>
        /// Clears both filters and selects the first item. The SelectedIndex setter indexes item 0,
        /// so this expects at least one question.
        /// </summary>
        public void ReloadData()
        {
            ConstructViewModel(m_userExam, m_userExamQuiz, m_isAssessment);
            FilterQuestion(null, QuestionListFilterType.AllQuestions);
            SelectedIndex = 0;
            IsFirstLoad = true;
        }

        /// <summary>
        /// RetakeQuiz calls this after rebuilding the list so a subscribed view can redraw itself.
        /// </summary>
        public void RaiseViewReloadRequestedEvent()
        {
            ViewReloadRequested?.Invoke(this, EventArgs.Empty);
        }
        #region "Helper Method For UI Generation"

        /// <summary>
        /// Checks neighbours in the filtered list, so a filter that hides series members can break
        /// the chain. QuestionSeries is compared by reference, which works because
        /// ConstructViewModel gives one shared instance to each series.
        /// </summary>
        public bool CalculateHasNextQuestionInSeries(QuestionListItem aQuestionItem)
        {
            if (aQuestionItem.QuestionSeries != null)
            {
                int currentIndex = m_questionItemList.IndexOf(aQuestionItem);
                if (currentIndex < (m_questionItemList.Count - 1))
                {
                    return m_questionItemList[currentIndex + 1].QuestionSeries == aQuestionItem.QuestionSeries;
                }
            }

            return false;
        }

        public bool CalculateHasPreviousQuestionInSeries(QuestionListItem aQuestionItem)
        {
            if (aQuestionItem.QuestionSeries != null)
            {
                int currentIndex = m_questionItemList.IndexOf(aQuestionItem);
                if (currentIndex > 0)
                {
                    return m_questionItemList[currentIndex - 1].QuestionSeries == aQuestionItem.QuestionSeries;
                }
            }

            return false;
        }

        #endregion

        #region "Helper Method For QuestionFilter"

        /// <summary>
        /// Keeps the current list filter type and replaces only the category.
        /// </summary>
        public void ApplyCategoryFilter(Category aCategoryFilter)
        {
            FilterQuestion(aCategoryFilter, m_currentQuestionListFilter);
        }

        /// <summary>
        /// Keeps the current category and replaces only the list filter type.
        /// </summary>
        public void ApplyQuestionListFilter(QuestionListFilterType aQuestionListFilter)
        {
            FilterQuestion(m_categoryFilter, aQuestionListFilter);
        }

        #endregion
        /// <summary>
        /// Selects the matching item in the master list and clears all others, even when the match
        /// is hidden by a filter; in that case the SelectedIndex getter falls back to 0. If the
        /// match is visible, the SelectedIndex setter clears and reselects it at its filtered
        /// position. An unknown ID leaves no item selected.
        /// </summary>
        public void MarkUserQuestionAsSelected(int aUserQuestionID)
        {
            for (int index = 0; index < m_masterUserExamQuestionList.Count; index++)
            {
                QuestionListItem item = m_masterUserExamQuestionList[index];
                if (item.UserQuestion.UserQuestionID == aUserQuestionID)
                {
                    item.IsSelected = true;
                    int filteredIndex = m_questionItemList.IndexOf(item);
                    if (filteredIndex >= 0)
                        SelectedIndex = filteredIndex;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }



        #region "Quiz Related Method"

        /// <summary>
        /// Runs only on Yes, and No does nothing. A quiz that has a MainSystemID is soft-deleted
        /// and flagged for sync. A quiz without one is removed from the local database with cascade
        /// delete queries. Both paths then close the current screen.
        /// </summary>
        public void DeleteQuiz()
        {
            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DiscardQuizName(m_exam.CustomQuizName.ToLower()), LanguageManager.LocalizedInstruction.DiscardQuizName(m_exam.CustomQuizName.ToLower()), LanguageManager.LocalizedButton.Yes, LanguageManager.LocalizedButton.No,
            (() =>
            {
                Console.WriteLine("Delete Exam Quiz");
                if (m_userExamQuiz.MainSystemID.HasValue)
                {
                    m_userExamQuiz.IsDeleted = true;
                    m_userExamQuiz.DoSync = true;
                    m_userExamQuiz.Save();
                }
                else
                {
                    //In this case it's a new Exam that never being synced, no need to sync, direct delete from local db
                    List<string> listOFQuery = UserExamQuiz.GetCascadeDeleteSqlByUserExamQuizID(m_userExamQuiz.UserExamQuizID);
                    SQL.Execute(listOFQuery);
                }

                NavigationUtility.DismissCurrentController(true);
            }),
            null
            );
        }

        /// <summary>
        /// On Yes, resets and restarts the quiz, then rebuilds the list so items show the reset
        /// answers. It then tells the view to reload and restarts the timer. StartExamTimeTracking
        /// starts a new timer only if none is running.
        /// </summary>
        public void RetakeQuiz()
        {
            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.RetakeQuizName(m_exam.CustomQuizName.ToLower()), LanguageManager.LocalizedInstruction.RetakeQuizName(m_exam.CustomQuizName.ToLower()), LanguageManager.LocalizedButton.Yes, LanguageManager.LocalizedButton.No,
            (() =>
            {
                m_userExamQuiz.RetakeQuiz();
                m_userExamQuiz.MarkUserExamQuizStarted();
                ReloadData();
                RaiseViewReloadRequestedEvent();
                StartExamTimeTracking();
            }),
            null
            );
        }


        #endregion

        #region "Exam Timer"

        public event EventHandler<EventArgs> QuizTimesUpEvent;
        /// <summary>
        /// Static, so one timer is shared by all instances. Start does not create a second one
        /// while it exists, and Stop sets it back to null.
        /// </summary>
        private static Timer m_remainingTimerInformation;

        /// <summary>
        /// Does nothing for untimed exams or while a timer already exists. Ticking starts only when
        /// time remains and the quiz is not completed, or the exam not submitted. When time is
        /// already zero or less, the matching expiry dialog is shown at once. Time remaining on a
        /// completed quiz or submitted exam starts nothing.
        /// </summary>
        public void StartExamTimeTracking()
        {
            if (RemainingExamTime != null)
            {
                TimeSpan? timer = RemainingExamTime;
                if (m_remainingTimerInformation == null)
                {
                    if (timer.Value.TotalSeconds > 0 &&
                        ((IsQuizMode && !m_userExamQuiz.IsCompleted) ||
                        (!IsQuizMode && !m_userExam.IsSubmitted)))
                    {
                        // Elapsed runs on a thread-pool thread because no SynchronizingObject is
                        // set, so event handlers run off the UI thread.
                        m_remainingTimerInformation = new Timer(1000); // 1000 = 1 second
                        m_remainingTimerInformation.AutoReset = true;
                        m_remainingTimerInformation.Start();
                        m_remainingTimerInformation.Elapsed += (sender, e) =>
                        {
                            // The remaining time is re-read on every tick instead of counted down
                            // here, so the value always comes from the quiz or exam object.
                            TimeSpan? c = RemainingExamTime;
                            if (c.Value.TotalSeconds > 0)
                            {
                                RemainingExamTimeChanged?.Invoke(
                                   this,
                                   new RemainingExamTimeChangedEventArgs(c.Value)
                                   );
                            }
                            else
                            {
                                // The timer is stopped before the dialog opens, so later ticks
                                // cannot open more expiry dialogs.
                                StopExamTimeTracking();
                                string title;
                                string message;
                                if (IsQuizMode)
                                {
                                    title = LanguageManager.LocalizedWord.TimeUp;
                                    message = LanguageManager.LocalizedInstruction.QuizTimerExpired;
                                }
                                else
                                {
                                    title = LanguageManager.LocalizedWord.ExamTimedOut;
                                    message = LanguageManager.LocalizedInstruction.ExamTimedOut;
                                }

                                DialogUtility.ShowAlertDialog(title, message,
                                    LanguageManager.LocalizedButton.OK,
                                    () =>
                                    {
                                        // Only a quiz is auto-completed on timeout; an exam only
                                        // closes the question screen.
                                        if (IsQuizMode)
                                        {
                                            UserExamQuiz.AutoCompleteQuizDueToTimeout(true);
                                        }
                                        NavigationUtility.DismissQuestionScreen();
                                    });
                            }
                        };
                    }
                    else
                    {
                        // Reached when time is zero or less, or when time remains but the quiz is
                        // completed or the exam submitted; only the first two cases show a dialog.
                        if (IsQuizMode && timer.Value.TotalSeconds <= 0)
                        {
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.TimeUp, LanguageManager.LocalizedInstruction.QuizTimerExpired, LanguageManager.LocalizedButton.OK, () =>
                            {
                                UserExamQuiz.AutoCompleteQuizDueToTimeout(true);
                                NavigationUtility.DismissQuestionScreen();
                            });
                        }
                        else if (!IsQuizMode && timer.Value.TotalSeconds <= 0)
                        {
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamTimedOut, LanguageManager.LocalizedInstruction.ExamTimedOut, LanguageManager.LocalizedButton.OK, () =>
                            {
                                NavigationUtility.DismissQuestionScreen();
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setting the field to null lets the next StartExamTimeTracking call create a new timer.
        /// </summary>
        public void StopExamTimeTracking()
        {
            if (m_remainingTimerInformation != null)
            {
                m_remainingTimerInformation.Stop();
                m_remainingTimerInformation = null;
            }
        }

        #endregion

        /// <summary>
        /// Carries the remaining time read on each timer tick.
        /// </summary>
        public class RemainingExamTimeChangedEventArgs : EventArgs
        {
            public TimeSpan RemainingExamTime { get; set; }
            public RemainingExamTimeChangedEventArgs(TimeSpan aRemainingExamTime)
            {
                RemainingExamTime = aRemainingExamTime;
            }
        }

        /// <summary>
        /// One row of the question list, pairing a user question with the context its status
        /// getters need.
        /// </summary>
        public class QuestionListItem
        {

            #region "Related Object"

            /// <summary>
            /// Private context set once by the constructor and read only by the calculated
            /// properties and status getters.
            /// </summary>
            private UserExam UserExam { get; set; }
            private UserExamQuiz UserExamQuiz { get; set; }
            private Exam Exam { get; set; }

            #endregion

            public UserQuestion UserQuestion { get; set; }
            public QuestionSeries QuestionSeries { get; set; }
            public int? SequenceInQuestionSeries { get; set; }
            public bool IsSelected { get; set; }
            public bool IsScored { get; set; }
            public int? QuizSequence { get; set; }
            #region "Calculated Property"

            /// <summary>
            /// Uses the 1-based quiz position when set, otherwise the stored UserQuestion.Sequence.
            /// FilterQuestion uses it to pick the nearest selection, and Title shows it.
            /// </summary>
            public int Sequence
            {
                get
                {
                    if (QuizSequence == null)
                    {
                        return UserQuestion.Sequence;
                    }
                    else
                    {
                        return QuizSequence.Value;
                    }
                }
            }

            public bool IsQuizMode
            {
                get { return UserExamQuiz != null; }
            }

            /// <summary>
            /// Takes the grading flag from the quiz in quiz mode, otherwise from the exam.
            /// </summary>
            public bool IsGraded
            {
                get { return !IsQuizMode ? UserExam.DoGradeExam : UserExamQuiz.DoGradeQuiz; }
            }

            public string Title
            {
                get { return LanguageManager.LocalizedInstruction.BookmarkQuestionAssessmentDetail(Sequence.ToString()); }
            }

            #endregion

            #region "Item Status"

            public enum QuestionListItemStatus : int
            {
                Unanswered = 0,
                Answered = 1,
                Correct = 2,
                Incorrect = 3,
                LockedByTimeRelease = 4,
                LockedByIsNotScored = 5,
                QuestionTimeOut = 6
            }

            public QuestionListItemStatus QuestionItemStatus
            {
                get { return GetQuestionListItemStatus(); }
            }

            public enum QuestionListBookmarkStatus : int
            {
                Bookmarked = 0,
                NotBookmarked = 1,
                FeatureDisabled = 2
            }

            public QuestionListBookmarkStatus QuestionBookmarkStatus
            {
                get { return GetQuestionBookmarkStatus(); }
            }

            public enum QuestionListQuestionNoteStatus : int
            {
                HasQuestionNotes = 0,
                NoQuestionNotes = 1,
                FeatureDisabled = 2
            }

            public QuestionListQuestionNoteStatus QuestionNoteStatus
            {
                get { return GetQuestionNoteStatus(); }
            }

            #endregion

            public QuestionListItem(UserQuestion aUserQuestion, UserExam aUserExam, UserExamQuiz aUserExamQuiz, Exam aExam)
            {
                UserQuestion = aUserQuestion;
                UserExam = aUserExam;
                UserExamQuiz = aUserExamQuiz;
                Exam = aExam;
            }

            #region "Enum Getters"

            /// <summary>
            /// Order decides the result. A time-release lock wins, then an unscored item, then
            /// graded correct, then graded answered but not correct (Incorrect). After that comes
            /// answered but ungraded, which stays Answered even when correct, then unanswered after
            /// a timeout, and finally Unanswered.
            /// </summary>
            private QuestionListItemStatus GetQuestionListItemStatus()
            {
                // Compares with DateTime.UtcNow, so AvailableStartDate is read as UTC.
                if (UserQuestion.AvailableStartDate != null && UserQuestion.AvailableStartDate.Value > DateTime.UtcNow)
                    return QuestionListItemStatus.LockedByTimeRelease;

                if (!IsScored)
                {
                    return QuestionListItemStatus.LockedByIsNotScored;
                }
                if (IsGraded && UserQuestion.HasAnsweredCorrectly)
                {
                    return QuestionListItemStatus.Correct;
                }
                else if (IsGraded && UserQuestion.HasAnswered)
                {
                    return QuestionListItemStatus.Incorrect;
                }
                else if (UserQuestion.HasAnswered)
                {
                    return QuestionListItemStatus.Answered;
                }
                else if (!UserQuestion.HasAnswered && (IsQuizMode && UserExamQuiz.IsTimedOut || !IsQuizMode && UserExam.IsTimedOut))
                {
                    return QuestionListItemStatus.QuestionTimeOut;
                }
                return QuestionListItemStatus.Unanswered;
            }

            /// <summary>
            /// The exam's bookmark tool setting overrides the item's own bookmark flag.
            /// </summary>
            private QuestionListBookmarkStatus GetQuestionBookmarkStatus()
            {
                if (!Exam.PresentLearnerTool_Bookmark)
                {
                    return QuestionListBookmarkStatus.FeatureDisabled;
                }
                else if (UserQuestion.IsBookmarked)
                {
                    return QuestionListBookmarkStatus.Bookmarked;
                }
                else
                {
                    return QuestionListBookmarkStatus.NotBookmarked;
                }
            }

            /// <summary>
            /// Notes made only of whitespace count as no notes.
            /// </summary>
            private QuestionListQuestionNoteStatus GetQuestionNoteStatus()
            {
                if (!Exam.PresentLearnerTool_NoteTaking)
                {
                    return QuestionListQuestionNoteStatus.FeatureDisabled;
                }
                else if (!string.IsNullOrWhiteSpace(UserQuestion.UserNotes))
                {
                    return QuestionListQuestionNoteStatus.HasQuestionNotes;
                }
                else
                {
                    return QuestionListQuestionNoteStatus.NoQuestionNotes;
                }
            }
            #endregion
        }
    }
}
