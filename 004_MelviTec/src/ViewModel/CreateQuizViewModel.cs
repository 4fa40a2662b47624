/*
 * Runs a step-by-step quiz builder for one exam. The constructor loads the exam, the logged-in
 * user's first UserExam for it, the exam's questions and the user's per-question records, then
 * groups the question categories under their root categories for display. The view records each
 * choice through the Select, Add, Change and Update methods, and reads live counts and labels from
 * QuestionTypeGrid, QuestionRankType and ReviewQuizPartData, which all hold a reference back to
 * this view model. CreateQuiz checks the choices in a fixed order, then filters the user's
 * question records by root category and question type, orders them by difficulty and cuts them to
 * the chosen count. It then saves the quiz and its question links and navigates to the question
 * screen. When a check fails it shows an alert, and after OK it raises QuizStateNeedChange so the
 * view can return to the tab that needs input.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Linq;
using MelviTec.BusinessModel;
using Newtonsoft.Json.Serialization;

namespace MelviTec.ViewModel
{
    /// <summary>
    /// Holds both fixed UI text and the user's quiz selections. The constructor sets every
    /// selection, and after that they change only through the public methods below. The exceptions
    /// are the selected tab and the two refresh flags, which callers may set directly.
    /// </summary>
    public class CreateQuizViewModel
    {
        // All titles
        public string Title { get; private set; }


        public int ExamID { get; private set; }

        /// <summary>
        /// The CustomQuizName of this exam is built into every quiz-specific title, hint and alert
        /// message in this class.
        /// </summary>
        public Exam ExamToDisplay { get; private set; }

        public User CurrentUser { get; private set; }

        /// <summary>
        /// The user's first UserExam for this exam. Its UserExamID selects the user's question
        /// records, the existing quizzes checked for names and the owner of the new quiz. The
        /// constructor reads that ID directly, so this lookup must return a row.
        /// </summary>
        public UserExam UserExamToDisplay { get; private set; }

        public List<Question> QuestionToDisplayList { get; private set; }

        /// <summary>
        /// The user's per-question records (answered, correct, bookmarked, notes). CreateQuiz
        /// always builds the quiz from these records. QuestionTypeGrid counts Question objects only
        /// for AllQuestion and counts these records for every other type.
        /// </summary>
        public List<UserQuestion> UserQuestionToDisplayList { get; private set; }

        /// <summary>
        /// Distinct category IDs taken from the exam's questions, in first-seen order. Only the
        /// constructor reads it, to build ExamCategoryList.
        /// </summary>
        private List<int> CategoryIDList { get; set; }

        /// <summary>
        /// Distinct root IDs of the exam's categories, in first-seen order. Each one becomes one
        /// entry of ExamCategoryToDisplayList.
        /// </summary>
        private List<int> CategoryRootIDList { get; set; }


        /// <summary>
        /// The full category table. The constructor uses it to turn IDs into Category objects, and
        /// First throws InvalidOperationException if an ID is not in it.
        /// </summary>
        public List<Category> AllCategoryList { get; private set; }

        public List<Category> ExamCategoryList { get; private set; }

        /// <summary>
        /// Maps any category ID to its root category ID. Every category filter in this class
        /// compares root IDs through this map. A question whose category is not a key makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public Dictionary<int, int> GetCategoryToRootCategoryIDMap { get; private set; }

        /// <summary>
        /// The root categories offered for selection. The filters compare the selected IDs with
        /// root IDs, so SelectedCategoryIDList is expected to hold IDs from this list.
        /// </summary>
        public List<Category> ExamCategoryToDisplayList { get; private set; }

        /// <summary>
        /// One grid entry per QuestionType, in declared enum order. Each entry works out its count
        /// again every time it is read.
        /// </summary>
        public List<QuestionTypeGrid> QuestionTypeGridContentList { get; private set; }

        /// <summary>
        /// One entry per QuestionRank, in declared enum order, built only to supply titles.
        /// </summary>
        public List<QuestionRankType> QuestionRankTypeList { get; private set; }

        /// <summary>
        /// Maps a question ID to its Question for the category lookups in QuestionTypeGrid. Built
        /// once in the constructor, so it matches QuestionToDisplayList as loaded then.
        /// </summary>
        public Dictionary<int, Question> QuestionIDToDisplayListToObjMap { get; private set; }


        // Study Mode Background Color "#05a79b"
        private const string c_studyModeCardBackground = "#05a79b";
        /// <summary>
        /// The colour constants are exposed through getters so callers can read them as properties.
        /// The static ones can be read without an instance.
        /// </summary>
        public string StudyModeCardBackground { get { return c_studyModeCardBackground; } }

        // Exam Mode Background Color "#37568f"
        private const string c_examModeCardBackground = "#37568f";
        public string ExamModeCardBackground { get { return c_examModeCardBackground; } }

        private const string c_WhiteColor = "#FFFFFF";
        public static string WhiteColor { get { return c_WhiteColor; } }


        private const string c_LightBlueColor = "#356db4";
        public static string LightBlueColor { get { return c_LightBlueColor; } }

        private const string c_DarkBlueColor = "#275389";
        public static string DarkBlueColor { get { return c_DarkBlueColor; } }


        private const string c_NeedFilledColor = "#FF0000";
        public static string NeedFilledColor { get { return c_NeedFilledColor; } }

        /// <summary>
        /// Returns the same value as the study-mode card background.
        /// </summary>
        public static string CollectionItemColor { get { return c_studyModeCardBackground; } }


        // All text

        public string SelectQuizModeText { get { return "Select Quiz Mode"; } }

        public string StudyModeText { get { return "Study Mode"; } }

        /// <summary>
        /// ExamModeText and ReviewText come from LanguageManager. The other labels here are fixed
        /// English strings.
        /// </summary>
        public string ExamModeText { get { return LanguageManager.LocalizedWord.ExamMode; } }

        public string SpecifyCategoryText { get { return "Please Specify Category!"; } }

        public string EasiestText { get { return "Easiest"; } }

        public string RandomText { get { return "Random"; } }
        
        public string HardestText { get { return "Hardest"; } }

        public string SelectTimeLimitText { get { return "Please Select Time Limit!"; } }

        public string NoTimeLimitText { get { return "No Time Limit"; } }

        public string ReviewText { get { return LanguageManager.LocalizedWord.Review; } }


        public string AllCategorySelectedText { get { return "All Catagory Selected"; } }

        public string PleaseSelectQuizTimeText { get { return "Please Select Quiz Time"; } }


        // QuizModePart Text

        public string QuizModePart_TitleText
        {
            get;
            private set;
        }

        public string QuizModePart_StudyModeTitleText { get { return "Study Mode"; } }
        public string QuizModePart_StudyModeSubtitleText { get { return "You will be shown answer and critique before progressing to the next question"; } }

        public string QuizModePart_ExamModeTitleText { get { return "Exam Mode"; } }
        public string QuizModePart_ExamModeSubtitleText { get { return "You will not be shown any answer or critique before you complete the exam"; } }

        
        // Category Part Text

        public string CategoryPart_TitleText
        {
            get;
            private set;
        }


        // QuestionType Part Text

        public string QuestionTypePart_TitleText { get { return "Specify Question Type"; } }


        // QuestionCount Part Text

        public string QuestionCountPart_TitleText { get { return "Specify Number Of Question"; } }

        /// <summary>
        /// A composite format string: {0} is meant to be filled with a count by string.Format,
        /// giving for example " (12 Available)".
        /// </summary>
        public string QuestionCountPart_QuestionCountText { get { return " ({0} Available)"; } }


        // Timer Part Text

        public string TimerPart_TitleText { get { return "Set Timer Option"; } }

        public string TimerPart_NoTimeLimitText { get { return "No Time Limit"; } }

        public string TimerPart_SetTimeLimitText { get { return "Set Time Limit"; } }

        // Review And Generate Part Text

        public string ReviewAndGeneratePart_TitleText { get { return "Review And Generate"; } }
        /// <summary>
        /// Set once in the constructor from CustomQuizName, like QuizModePart_TitleText and
        /// CategoryPart_TitleText.
        /// </summary>
        public string ReviewAndGeneratePart_TitleQuizHint { get; private set; }
        public string ReviewAndGeneratePart_QuizModeTitle { get; private set; }
        public string ReviewAndGeneratePart_CategoriesTitle { get { return "Categories"; } }

        public string ReviewAndGeneratePart_QuestionTypeTitle { get { return "Question Type"; } }
        public string ReviewAndGeneratePart_NumberOfQuestionTitle { get { return "Number Of Question"; } }
        public string ReviewAndGeneratePart_QuestionsDifficultiesTitle { get { return "Question Difficulties"; } }
        public string ReviewAndGeneratePart_TimerTitle { get { return "Timer"; } }
        public string ReviewAndGeneratePart_CreateQuizButtonTitle { get { return "Create"; } }

        public string ReviewAndGeneratePart_GenerateText { get { return "GENERATE"; } }

        /// <summary>
        /// The builder's tabs in order. The constructor starts on QuizMode, and
        /// ReviewQuizPartData.PartState maps review rows back to these values.
        /// </summary>
        public enum CreateQuizState
        {
            QuizMode,
            Category,
            SpecifyQuestion,
            QuestionCount,
            Timer,
            ReviewAndGenerate
        }

        /// <summary>
        /// None means no mode has been picked yet. It is the start value, and CreateQuiz refuses to
        /// continue while it is set.
        /// </summary>
        public enum QuizMode
        {
            None,
            StudyMode,
            ExamMode
        }

        /// <summary>
        /// Declared order matters: the constructor builds QuestionTypeGridContentList by walking
        /// Enum.GetValues, which returns the values in this order.
        /// </summary>
        public enum QuestionType
        {
            AllQuestion,
            AnsweredQuestion,
            CorrectlyAnswerQuestion,
            IncorrectlyAnswerQuestion,
            UnasweredQuestion,
            BookmarkedQuestion,
            QuestionWithNotes
        }

        public enum QuestionRank
        {
            Easiest,
            Random,
            Hardest
        }

        /// <summary>
        /// None and Title have no review row. Title is used only as the target part when the quiz
        /// name is empty or already taken, and None when the target tab has no sub-part.
        /// </summary>
        public enum ReviewQuizPart
        {
            None,
            Title,
            QuizMode,
            Category,
            QuestionType,
            NumberOfQuestion,
            QuestionDifficulties,
            Timer
        }


        /// <summary>
        /// Callers set this directly; the constructor starts it on QuizMode.
        /// </summary>
        public CreateQuizState CreateQuizStateSelectedTab { get; set; }


        /// <summary>
        /// Selected root category IDs. An empty list means every category, both in CreateQuiz and
        /// in QuestionTypeGrid.QuestionCount. Adding the same ID twice is not rejected, and each
        /// copy is counted again in QuestionCount.
        /// </summary>
        public List<int> SelectedCategoryIDList { get; private set; }

        public QuizMode SelectedQuizMode { get; private set; }

        public QuestionType SelectedQuestionType { get; private set; }

        public string SelectedQuestionTypeTitle { get; private set; }

        /// <summary>
        /// A copy of the grid's QuestionCount taken when the type was selected. It does not follow
        /// later category changes until SelectQuestionType is called again.
        /// </summary>
        public int SelectedQuestionTypeCount { get; private set; }

        /// <summary>
        /// Stays 0 until SelectedQuestionCountValue is called. CreateQuiz takes exactly this many
        /// questions.
        /// </summary>
        public int SelectedQuestionCount { get; private set; }

        public QuestionRank SelectedQuestionRank { get; private set; }

        /// <summary>
        /// -1 means not chosen yet and blocks CreateQuiz. 0 means no time limit and is saved as
        /// null. A positive value is the limit in minutes.
        /// </summary>
        public int SelectedQuizTimeInMinutes { get; private set; }
        


        /// <summary>
        /// Both flags start true. Only AddSelectedCategoryID and UnselectedCategoryID set the
        /// refresh flag again, and nothing in this class sets either flag to false, so the view is
        /// expected to reset them.
        /// </summary>
        public bool IsNeedRecalculateQuestionCount { get; set; }

        public bool IsNeedRefreshSpecifyQuestionContainer { get; set; }


        /// <summary>
        /// One row per review part except None and Title: QuizMode, Category, QuestionType,
        /// NumberOfQuestion, QuestionDifficulties and Timer, six rows in all.
        /// </summary>
        public List<ReviewQuizPartData> ReviewQuizPartDataList { get; private set; }


        /// <summary>
        /// Tells the view which tab to open and, on the review tab, which part to focus.
        /// </summary>
        public class QuizStateNeedChangeEventArgs : EventArgs
        {
            public CreateQuizState QuizState { get; set; }

            public ReviewQuizPart ReviewQuizPart { get; set; }

            public QuizStateNeedChangeEventArgs(CreateQuizState aQuizState, ReviewQuizPart aReviewQuizPart) : base()
            {
                QuizState = aQuizState;
                ReviewQuizPart = aReviewQuizPart;
            }
        }

        /// <summary>
        /// Raised only from the OK callbacks of CreateQuiz's alert dialogs. Each raise checks for
        /// null first, so the event may have no subscribers.
        /// </summary>
        public event EventHandler<QuizStateNeedChangeEventArgs> QuizStateNeedChange;


        /// <summary>
        /// Loading runs in a fixed order: user, exam, UserExam, questions, and then the user's
        /// records, which need the UserExamID. The derived category lists, the question map and the
        /// default selections are built after that.
        /// </summary>
        public CreateQuizViewModel(int aExamID) : base()
        {
            ExamID = aExamID;

            CurrentUser = AppSession.LoggedInUser;

            ExamToDisplay = Exam.GetExamByExamID(ExamID);

            // Uses AppSession.LoggedInUser as it is when the object is built. A later change of
            // user does not reach this instance.
            UserExamToDisplay = UserExam.GetFirstUserExamByUserIDAndExamID(CurrentUser.UserID, ExamID);

            QuestionToDisplayList = Question.GetQuestionsByExamID(ExamID);

            UserQuestionToDisplayList = UserQuestion.GetUserQuestionsByUserExamID(UserExamToDisplay.UserExamID);


            // "Create " plus the exam's CustomQuizName. Several of the following titles put two
            // spaces around the name.
            Title = "Create " + ExamToDisplay.CustomQuizName;

            QuizModePart_TitleText = "Choose " + ExamToDisplay.CustomQuizName + " Mode";

            CategoryPart_TitleText = "Select  " + ExamToDisplay.CustomQuizName + "  Category";

            ReviewAndGeneratePart_TitleQuizHint = "Enter  " + ExamToDisplay.CustomQuizName + "  Title Here!";

            ReviewAndGeneratePart_QuizModeTitle = ExamToDisplay.CustomQuizName + "  Mode";


            CategoryIDList = QuestionToDisplayList.Select(x => x.CategoryID).ToList();

            // Removes repeated IDs, keeping each ID's first position. Example: questions in
            // categories 5, 5 and 7 give [5, 7].
            CategoryIDList = CategoryIDList.Distinct().ToList();


            AllCategoryList = Category.GetAllCategorys();

            ExamCategoryList = new List<Category>();

            foreach (int _currentCategoryID in CategoryIDList)
            {
                // First throws InvalidOperationException if a question's category ID is missing
                // from AllCategoryList.
                Category m_existingCategory = AllCategoryList.Where(x => x.CategoryID == _currentCategoryID).First();
                
                ExamCategoryList.Add(m_existingCategory);
            }


            GetCategoryToRootCategoryIDMap = Category.GetCategoryToRootCategoryIDMap();

            CategoryRootIDList = new List<int>();
            
            ExamCategoryToDisplayList = new List<Category>();

            foreach (Category m_category in ExamCategoryList)
            {
                // Continuing the example: if 5 and 7 both map to root 1, this loop adds [1, 1].
                // The dictionary indexer throws if a category has no entry.
                int m_rootCategoryIDAoAdd = GetCategoryToRootCategoryIDMap[m_category.CategoryID];
                
                CategoryRootIDList.Add(m_rootCategoryIDAoAdd);
            }

            // Duplicate roots are removed, so [1, 1] becomes [1] and one root category is shown.
            CategoryRootIDList = CategoryRootIDList.Distinct().ToList();

            foreach (int _rootCategoryIDAoAdd in CategoryRootIDList)
            {
                Category m_existingCategory = AllCategoryList.Where(x => x.CategoryID == _rootCategoryIDAoAdd).First();

                ExamCategoryToDisplayList.Add(m_existingCategory);
            }


            // ToDictionary throws ArgumentException if two questions share a QuestionID, so IDs
            // must be unique within the exam.
            QuestionIDToDisplayListToObjMap = QuestionToDisplayList.Select(x => new { c1 = x.QuestionID, c2 = x }).ToDictionary(x => x.c1, x => x.c2);


            // init view data
            // --------------
            CreateQuizStateSelectedTab = CreateQuizState.QuizMode;

            // SelectedQuestionType, SelectedQuestionRank and SelectedQuizTimeInMinutes also get
            // their defaults in this block.
            SelectedQuizMode = QuizMode.None;

            // At this point SelectedCategoryIDList is still null, so the grid's QuestionCount
            // takes its no-category branch and the snapshot counts over the whole exam.
            SelectQuestionType(new QuestionTypeGrid( QuestionType.AllQuestion, this ));

            SelectedQuestionRank = QuestionRank.Random;

            // The -1 start value makes CreateQuiz send the user to the Timer tab until a time is
            // chosen.
            SelectedQuizTimeInMinutes = -1;


            IsNeedRecalculateQuestionCount = true;

            IsNeedRefreshSpecifyQuestionContainer = true;


            // Created only after the default question-type snapshot above, which relies on this
            // list still being null.
            SelectedCategoryIDList = new List<int>();


            QuestionTypeGridContentList = new List<QuestionTypeGrid>();


            foreach (QuestionType m_type in Enum.GetValues(typeof(QuestionType)))
            {
                QuestionTypeGrid m_QuestionTypeGrid = new QuestionTypeGrid(m_type, this);
                QuestionTypeGridContentList.Add(m_QuestionTypeGrid);
            }




            QuestionRankTypeList = new List<QuestionRankType>();

            foreach (QuestionRank m_type in Enum.GetValues(typeof(QuestionRank)))
            {
                QuestionRankType m_QuestionRankType = new QuestionRankType(m_type, this);
                QuestionRankTypeList.Add(m_QuestionRankType);
            }





            DateTime m_currentTime = DateTime.Now;

            ReviewQuizPartDataList = new List<ReviewQuizPartData>();


            foreach (ReviewQuizPart m_type in Enum.GetValues(typeof(ReviewQuizPart)))
            {
                // Skipped because ReviewQuizPartData.Title has no case for None or Title and would
                // throw.
                if (m_type == ReviewQuizPart.None || m_type == ReviewQuizPart.Title)
                    continue;

                ReviewQuizPartData m_ReviewQuizPartData = new ReviewQuizPartData(m_type, this);
                ReviewQuizPartDataList.Add(m_ReviewQuizPartData);
            }

        }


        /// <summary>
        /// Sets the mode only; nothing else is checked or refreshed.
        /// </summary>
        public void ChangeSelectedQuizMode(QuizMode aSelectedQuizMode)
        {
            SelectedQuizMode = aSelectedQuizMode;
        }

        /// <summary>
        /// Takes the raw minutes, including 0 for no limit. A negative value keeps CreateQuiz
        /// blocked on the Timer tab.
        /// </summary>
        public void UpdateSelectedQuizTimeInMinutes(int aSelectedQuizTimeInMinutes)
        {
            SelectedQuizTimeInMinutes = aSelectedQuizTimeInMinutes;
        }


        /// <summary>
        /// Tab header text for each state. A value outside the enum throws.
        /// </summary>
        public string GetTitleTabByCreateQuizState(CreateQuizState aCreateQuizState)
        {
            switch (aCreateQuizState)
            {
                // Quiz Mode
                case CreateQuizState.QuizMode: return "Quiz Mode";
                // Category
                case CreateQuizState.Category: return "Category";
                // Specify Question
                case CreateQuizState.SpecifyQuestion: return "Specify Question";
                // Question Count
                case CreateQuizState.QuestionCount: return "Question Count";
                // Timer
                case CreateQuizState.Timer: return "Timed Quiz";
                // Review And Generate
                case CreateQuizState.ReviewAndGenerate: return "Review And Generate";
                default:
                    throw (new Exception("Unrecognized Create Quiz State"));
            }
        }
        
        
        /// <summary>
        /// Marks the question-type area for refresh because every QuestionTypeGrid count depends on
        /// the selected categories.
        /// </summary>
        public void AddSelectedCategoryID(int aCategoryID)
        {
            SelectedCategoryIDList.Add(aCategoryID);

            IsNeedRefreshSpecifyQuestionContainer = true;
        }

        /// <summary>
        /// List.Remove removes only the first copy of the ID and does nothing if the ID is not
        /// present. The refresh flag is set in both cases.
        /// </summary>
        public void UnselectedCategoryID(int aCategoryID)
        {
            SelectedCategoryIDList.Remove(aCategoryID);

            IsNeedRefreshSpecifyQuestionContainer = true;
        }


        /// <summary>
        /// Copies the type, title and current count out of the grid entry instead of keeping the
        /// entry itself.
        /// </summary>
        public void SelectQuestionType(QuestionTypeGrid aSelectedData)
        {
            SelectedQuestionType = aSelectedData.QuestionType;

            SelectedQuestionTypeTitle = aSelectedData.Title;

            SelectedQuestionTypeCount = aSelectedData.QuestionCount;
        }


        public void SelectedQuestionCountValue(int aQuestionCountValue)
        {
            SelectedQuestionCount = aQuestionCountValue;
        }


        public void SelectQuestionRank(QuestionRank aSelectedQuestionRank)
        {
            SelectedQuestionRank = aSelectedQuestionRank;
        }



        /// <summary>
        /// Checks run in order: empty name, name already used, no mode, no time. Each failure
        /// alerts and returns before anything is saved, and only the first failing check is
        /// reported. After the checks, a shortage of questions ends the method with only a log
        /// entry. Otherwise the quiz is built, saved and opened.
        /// </summary>
        public void CreateQuiz( string aQuizName )
        {
            Console.WriteLine("Try Create Quiz");

            // Loaded before the empty-name check, so it is fetched even when that check then
            // fails.
            List<UserExamQuiz> m_currentUserExamQuizList = UserExamQuiz.GetUserExamQuizsByUserExamID(UserExamToDisplay.UserExamID);

            bool m_isExamQuizNameIsAlreadyUsed = false;

            if (m_currentUserExamQuizList.Count > 0 && !string.IsNullOrEmpty(aQuizName))
            {
                // Uses exact, case-sensitive string equality, so "Quiz - 1" and "quiz - 1" count
                // as different names.
                int m_countOfExamQuizNameExisting = m_currentUserExamQuizList.ToList().Where(x => x.QuizName == aQuizName).Count();

                if (m_countOfExamQuizNameExisting > 0)
                {
                    m_isExamQuizNameIsAlreadyUsed = true;
                }

            }

            if (string.IsNullOrEmpty(aQuizName))
            {
                Console.WriteLine("Please Fill Quiz Name");

                // The callback runs when OK is pressed and sends the view to the Title part of the
                // review tab.
                DialogUtility.ShowAlertDialog("Information", "Please Fill "+ ExamToDisplay.CustomQuizName +" Name", "OK", () =>
                {
                    if( QuizStateNeedChange != null)
                    {
                        QuizStateNeedChange.Invoke(this, new QuizStateNeedChangeEventArgs(CreateQuizState.ReviewAndGenerate, ReviewQuizPart.Title));
                    }
                });

                return;
            }
            
            if (m_isExamQuizNameIsAlreadyUsed == true)
            {
                Console.WriteLine("Name Already Used");

                DialogUtility.ShowAlertDialog("Information", "Name Already Used", "OK", () =>
                {
                    if (QuizStateNeedChange != null)
                    {
                        QuizStateNeedChange.Invoke(this, new QuizStateNeedChangeEventArgs(CreateQuizState.ReviewAndGenerate, ReviewQuizPart.Title));
                    }
                });

                return;
            }
            
            if (SelectedQuizMode == QuizMode.None)
            {
                Console.WriteLine("Please Select Quiz Mode");

                // Sends the view back to the QuizMode tab, with no review part.
                DialogUtility.ShowAlertDialog("Information", "Please Select "+ ExamToDisplay.CustomQuizName + " Mode", "OK", () =>
                {
                    if (QuizStateNeedChange != null)
                    {
                        QuizStateNeedChange.Invoke(this, new QuizStateNeedChangeEventArgs(CreateQuizState.QuizMode, ReviewQuizPart.None));
                    }
                });

                return;
            }


            // Only the -1 start value or another negative value fails here; 0 passes as no limit.
            if (SelectedQuizTimeInMinutes < 0 )
            {
                Console.WriteLine("Please Select Quiz Time");

                DialogUtility.ShowAlertDialog("Information", "Please Select "+ ExamToDisplay.CustomQuizName + " Time", "OK", () =>
                {
                    if (QuizStateNeedChange != null)
                    {
                        QuizStateNeedChange.Invoke(this, new QuizStateNeedChangeEventArgs(CreateQuizState.Timer, ReviewQuizPart.None));
                    }
                });

                return;
            }
            else
            {
                // Filter Question Quiz By Selected Category
                List<int > _filterQuestionQuizBySelectedCategory = new List<int>();
                
                // With no category selected, every question ID in the exam is kept.
                if (SelectedCategoryIDList.Count == 0)
                {
                    _filterQuestionQuizBySelectedCategory = QuestionToDisplayList.Select(x => x.QuestionID).ToList();
                }
                else
                {
                    foreach ( int _selectedCategoryID in SelectedCategoryIDList)
                    {
                        // Keeps a question when its category's root equals the selected root,
                        // joining the results for each selected root. Example: selecting roots 1
                        // and 4 gathers the IDs of both groups into one list.
                        _filterQuestionQuizBySelectedCategory.AddRange(QuestionToDisplayList.Where(x => GetCategoryToRootCategoryIDMap[x.CategoryID] == _selectedCategoryID).Select(x => x.QuestionID).ToList() );
                    }
                }




                // Filter UserQuestion By Selected Question Type
                List<UserQuestion> m_filteredUserQuestion = new List<UserQuestion>();

                // Filters the user's records, not the Question objects. It combines the type rule
                // with the category list from above, using the same rules as the counts in
                // QuestionTypeGrid.
                switch (SelectedQuestionType)
                {
                    case QuestionType.AllQuestion:
                        m_filteredUserQuestion = UserQuestionToDisplayList.Where(x => _filterQuestionQuizBySelectedCategory.Contains(x.QuestionID)).ToList();
                        break;

                    case QuestionType.AnsweredQuestion:
                        m_filteredUserQuestion = UserQuestionToDisplayList.Where(x => x.HasAnswered == true && _filterQuestionQuizBySelectedCategory.Contains(x.QuestionID)).ToList();
                        break;

                    case QuestionType.CorrectlyAnswerQuestion:
                        // Correct and incorrect both require HasAnswered, so a record with
                        // HasAnsweredCorrectly set but not answered matches neither.
                        m_filteredUserQuestion = UserQuestionToDisplayList.Where(x => x.HasAnswered == true && x.HasAnsweredCorrectly == true && _filterQuestionQuizBySelectedCategory.Contains(x.QuestionID)).ToList();
                        break;

                    case QuestionType.IncorrectlyAnswerQuestion:
                        m_filteredUserQuestion = UserQuestionToDisplayList.Where(x => x.HasAnswered == true && x.HasAnsweredCorrectly == false && _filterQuestionQuizBySelectedCategory.Contains(x.QuestionID)).ToList();
                        break;

                    case QuestionType.UnasweredQuestion:
                        m_filteredUserQuestion = UserQuestionToDisplayList.Where(x => x.HasAnswered == false && _filterQuestionQuizBySelectedCategory.Contains(x.QuestionID)).ToList();
                        break;

                    case QuestionType.BookmarkedQuestion:
                        m_filteredUserQuestion = UserQuestionToDisplayList.Where(x => x.IsBookmarked == true && _filterQuestionQuizBySelectedCategory.Contains(x.QuestionID)).ToList();
                        break;

                    case QuestionType.QuestionWithNotes:
                        m_filteredUserQuestion = UserQuestionToDisplayList.Where(x => string.IsNullOrEmpty(x.UserNotes) == false && _filterQuestionQuizBySelectedCategory.Contains(x.QuestionID)).ToList();
                        break;

                    default:
                        throw (new Exception("Unrecognized Qustion Type"));
                }



                // Filter Question By Selected Question Rank
                Dictionary<int, Question> m_questionIDToObjMap = QuestionToDisplayList.Select(x => new { c1 = x.QuestionID, c2 = x }).ToDictionary(x => x.c1, x => x.c2);


                // Easiest and Hardest first put questions that have a PopulationCorrectPct ahead
                // of those without one. Example with percentages 80, null and 40: Easiest gives
                // 80, 40, null and Hardest gives 40, 80, null.
                switch (SelectedQuestionRank)
                {
                    case QuestionRank.Easiest:
                        m_filteredUserQuestion = m_filteredUserQuestion.OrderByDescending(x => m_questionIDToObjMap[x.QuestionID].PopulationCorrectPct.HasValue == true).ThenByDescending(x => m_questionIDToObjMap[x.QuestionID].PopulationCorrectPct).ToList();
                        break;

                    case QuestionRank.Random:
                        // Shuffle is called on the list itself, and no result is assigned, so the
                        // list keeps whatever order Shuffle leaves it in.
                        m_filteredUserQuestion.Shuffle();
                        break;

                    case QuestionRank.Hardest:
                        m_filteredUserQuestion = m_filteredUserQuestion.OrderByDescending(x => m_questionIDToObjMap[x.QuestionID].PopulationCorrectPct.HasValue == true).ThenBy(x => m_questionIDToObjMap[x.QuestionID].PopulationCorrectPct).ToList();
                        break;
                    
                    default:
                        throw (new Exception("Unrecognized Question Rank"));
                }




                // Example: 30 matching records and a chosen count of 20 keep the first 20 in the
                // order set above. 15 records and a count of 20 go to the else branch.
                if (m_filteredUserQuestion.Count() >= SelectedQuestionCount)
                {
                    // Take Specify Number Of Qustion
                    m_filteredUserQuestion = m_filteredUserQuestion.GetRange( 0 , SelectedQuestionCount );
                }
                else
                {
                    Console.WriteLine("Need More Question");

                    // No dialog is shown on this path. The method logs the needed and available
                    // counts and returns without saving anything.
                    AppLogger.Error("* Need More Question * Question Needed:" + SelectedQuestionCount + " - Available Question:" + m_filteredUserQuestion.Count() + " - For UserExam:" + UserExamToDisplay.MainSystemID);
                    return;
                }
                
                
                // Create UserExamQuiz
                // ---------------------
                UserExamQuiz m_userExamQuiz = new UserExamQuiz();

                m_userExamQuiz.QuizName = aQuizName;
                m_userExamQuiz.UserExamID = UserExamToDisplay.UserExamID;
                // True only for StudyMode; ExamMode is stored as false.
                m_userExamQuiz.IsLearningMode = SelectedQuizMode == QuizMode.StudyMode;

                // Stored in UTC, unlike the local DateTime.Now read in the constructor.
                m_userExamQuiz.CreationDate = DateTime.UtcNow;

                // 0 means no time limit and is stored as null. Any positive value is stored as the
                // number of minutes.
                if(SelectedQuizTimeInMinutes == 0)
                {
                    m_userExamQuiz.MaxTimeLimitInMinutes = null;
                }
                else
                {
                    m_userExamQuiz.MaxTimeLimitInMinutes = SelectedQuizTimeInMinutes;
                }


                // The quiz is saved before the link rows are built, because each row copies
                // m_userExamQuiz.UserExamQuizID, which is read after this call.
                m_userExamQuiz.Save();

                Console.WriteLine("Create Quiz Success");

                // Create UserExamQuizQuestion
                // ---------------------------

                List<UserExamQuizQuestion> m_userExamQuizQuestionToSaveList = new List<UserExamQuizQuestion>();
                
                // The link rows follow the order of m_filteredUserQuestion, so the difficulty or
                // shuffle order is what gets saved.
                foreach (UserQuestion m_userQuestion in m_filteredUserQuestion)
                {
                    UserExamQuizQuestion m_userExamQuizQuestion = new UserExamQuizQuestion();

                    m_userExamQuizQuestion.UserExamQuizID = m_userExamQuiz.UserExamQuizID;

                    m_userExamQuizQuestion.UserQuestionID = m_userQuestion.UserQuestionID;

                    m_userExamQuizQuestionToSaveList.Add(m_userExamQuizQuestion);
                }

                UserExamQuizQuestion.SaveAll(m_userExamQuizQuestionToSaveList);

                // Called only after SaveAll, so it runs with the quiz's question links already
                // stored.
                m_userExamQuiz.ResetCurrentUserExamQuizQuestionAnswer();
                
                Console.WriteLine("Create User Question Quiz Success");


                // Navigate To Exam Question Screen
                // ---------------------------------

                NavigationUtility.NavigateToExamQuestionScreen(UserExamToDisplay, m_userExamQuiz, null, null, false, true);
            }
            
        }


        /// <summary>
        /// Counts the exam's questions whose category maps to the given root. Example: root 1
        /// covering categories 5 and 7, with three questions in them, returns 3.
        /// </summary>
        public int GetCategoryQuestionCount(int aRootCategoryID)
        {
            return QuestionToDisplayList.Where(x => GetCategoryToRootCategoryIDMap[x.CategoryID] == aRootCategoryID ).Count();
        }


        /// <summary>
        /// Summary text for the Categories review row. Two or more selections give "N Categories",
        /// one gives that category's name, and none gives an empty string. A single selected ID
        /// that is missing from ExamCategoryToDisplayList makes First throw.
        /// </summary>
        public string GetCategoryNameList()
        {
            if (ExamCategoryToDisplayList != null)
            {
                if (SelectedCategoryIDList.Count() > 1)
                {
                    return SelectedCategoryIDList.Count() + " Categories";
                }
                else if (SelectedCategoryIDList.Count() == 1)
                {
                    return ExamCategoryToDisplayList.Where(x => x.CategoryID == SelectedCategoryIDList[0]).First().CategoryName;
                }

            }

            return "";
        }


        /// <summary>
        /// Proposes the next free numbered name. The base is the single selected category's name
        /// when exactly one category is selected, otherwise CustomQuizName. The result is one more
        /// than the highest number already used after "base - " in this UserExam's quizzes.
        /// </summary>
        public string GetNewUserExamQuizName()
        {
            List<UserExamQuiz > m_currentUserQuizList = UserExamQuiz.GetUserExamQuizsByUserExamID( UserExamToDisplay.UserExamID ).ToList();


            int m_maxExistingIndex = 0;
            int m_existingIndex = 0 ;

            string m_Pattern = ExamToDisplay.CustomQuizName;

            if (SelectedCategoryIDList.Count == 1)
            {
                // Loads the category by ID on each call instead of using
                // ExamCategoryToDisplayList.
                Category m_currentSelectedCategory = Category.GetCategoryByCategoryID(SelectedCategoryIDList[0]);

                m_Pattern = m_currentSelectedCategory.CategoryName;
            }
            
            // Regex.Escape makes characters in the base name match literally. The pattern has no
            // anchors, so a match can sit inside a longer name such as "My Quiz - 7".
            string m_regexPattern = Regex.Escape(m_Pattern) + " - ([0-9]+)";

            Regex m_Expr = new Regex(m_regexPattern);

            foreach (UserExamQuiz m_currentUserExamQuiz in m_currentUserQuizList)
            {
                Match m_expMatch = m_Expr.Match(m_currentUserExamQuiz.QuizName);
                
                if (m_expMatch.Success)
                {
                    // Group 1 holds the digits after " - ". Only the first match in each name is
                    // used.
                    m_existingIndex = int.Parse(m_expMatch.Groups[1].Value);

                    if (m_maxExistingIndex < m_existingIndex)
                    {
                        m_maxExistingIndex = m_existingIndex;
                    }
                }

            }


            // Example: existing names "Quiz - 3" and "Quiz - 12" give "Quiz - 13". With no matches
            // the result ends in " - 1".
            string m_newUserQuizName = m_Pattern + " - " + (m_maxExistingIndex + 1).ToString() ;


            return m_newUserQuizName;
        }



        /// <summary>
        /// One row of the review tab. It supplies the row label and the tab to open when the row is
        /// chosen.
        /// </summary>
        public class ReviewQuizPartData
        {
            public ReviewQuizPartData(ReviewQuizPart aReviewQuizPartType, CreateQuizViewModel aParentViewModel)
            {
                ReviewQuizPartType = aReviewQuizPartType;

                ParentViewModel = aParentViewModel;
            }


            public CreateQuizViewModel ParentViewModel { get; set; }

            public ReviewQuizPart ReviewQuizPartType { get; set; }

            /// <summary>
            /// Has no case for None or Title, which is why the constructor leaves those two out of
            /// the review list.
            /// </summary>
            public string Title
            {
                get {
                    switch (ReviewQuizPartType)
                    {
                        // Quiz Mode
                        case ReviewQuizPart.QuizMode: return "Quiz Mode";
                            // Category
                        case ReviewQuizPart.Category: return "Categories";
                            // Question Type
                        case ReviewQuizPart.QuestionType: return "Question Type";
                            // Number Of Question
                        case ReviewQuizPart.NumberOfQuestion: return "Number Of Question";
                            // Question Difficulties
                        case ReviewQuizPart.QuestionDifficulties: return "Question Difficulties";
                            // Timer
                        case ReviewQuizPart.Timer: return "Timer";
                        default:
                            throw (new Exception("Unrecognized ReviewQuizPart in ReviewQuizPartData"));
                    }
                }
            }


            /// <summary>
            /// QuestionDifficulties maps to the QuestionCount tab, the same as NumberOfQuestion, so
            /// those two rows open the same tab.
            /// </summary>
            public CreateQuizState PartState
            {
                get
                {
                    switch (ReviewQuizPartType)
                    {
                        // Quiz Mode
                        case ReviewQuizPart.QuizMode: return CreateQuizState.QuizMode;
                        // Category
                        case ReviewQuizPart.Category: return CreateQuizState.Category;
                        // Specify Question
                        case ReviewQuizPart.QuestionType: return CreateQuizState.SpecifyQuestion;
                        // Question Count
                        case ReviewQuizPart.NumberOfQuestion: return CreateQuizState.QuestionCount;
                        // Question Difficulties
                        case ReviewQuizPart.QuestionDifficulties: return CreateQuizState.QuestionCount;
                        // Timer
                        case ReviewQuizPart.Timer: return CreateQuizState.Timer;
                        default:
                            throw (new Exception("Unrecognized CreateQuizState in ReviewQuizPartData"));
                    }
                }
            }
        }


        /// <summary>
        /// One question-type option. Its count is worked out again from the parent view model on
        /// every read, so it always follows the current category selection.
        /// </summary>
        public class QuestionTypeGrid
        {
            public QuestionType QuestionType { get; set; }


            public int QuestionCount {
                get {
                    // The null check covers the constructor's early call, made before
                    // SelectedCategoryIDList exists. An empty list also counts over the whole
                    // exam.
                    if (m_viewModel.SelectedCategoryIDList != null && m_viewModel.SelectedCategoryIDList.Count > 0)
                    {
                        switch (QuestionType)
                        {
                            case QuestionType.AllQuestion:
                                int m_allQuestionCountValue = 0;
                                foreach (int _selectedCategoryID in m_viewModel.SelectedCategoryIDList)
                                {
                                    // Adds one count per selected root. Example: roots 1 and 4
                                    // with 6 and 9 questions return 15.
                                    m_allQuestionCountValue += m_viewModel.QuestionToDisplayList.Where(x => m_viewModel.GetCategoryToRootCategoryIDMap[x.CategoryID] == _selectedCategoryID).Count();
                                }
                                return m_allQuestionCountValue;

                            case QuestionType.AnsweredQuestion:

                                int m_answeredQuestionCountValue = 0;

                                foreach (int _selectedCategoryID in m_viewModel.SelectedCategoryIDList)
                                {
                                    // Each record's category is found through
                                    // QuestionIDToDisplayListToObjMap and then the root map. A
                                    // record whose QuestionID is not among the exam's questions
                                    // makes the indexer throw KeyNotFoundException.
                                    m_answeredQuestionCountValue += m_viewModel.UserQuestionToDisplayList.Where(x => x.HasAnswered == true && m_viewModel.GetCategoryToRootCategoryIDMap[m_viewModel.QuestionIDToDisplayListToObjMap[x.QuestionID].CategoryID] == _selectedCategoryID).Count();
                                }

                                return m_answeredQuestionCountValue;

                            case QuestionType.CorrectlyAnswerQuestion:

                                int m_correctlyAnswerQuestionCountValue = 0;

                                foreach (int _selectedCategoryID in m_viewModel.SelectedCategoryIDList)
                                {
                                    m_correctlyAnswerQuestionCountValue += m_viewModel.UserQuestionToDisplayList.Where(x => x.HasAnswered == true && x.HasAnsweredCorrectly == true && m_viewModel.GetCategoryToRootCategoryIDMap[m_viewModel.QuestionIDToDisplayListToObjMap[x.QuestionID].CategoryID] == _selectedCategoryID).Count();
                                }

                                return m_correctlyAnswerQuestionCountValue;

                            case QuestionType.IncorrectlyAnswerQuestion:

                                int m_incorrectlyAnswerQuestionCountValue = 0;

                                foreach (int _selectedCategoryID in m_viewModel.SelectedCategoryIDList)
                                {
                                    m_incorrectlyAnswerQuestionCountValue += m_viewModel.UserQuestionToDisplayList.Where(x => x.HasAnswered == true && x.HasAnsweredCorrectly == false && m_viewModel.GetCategoryToRootCategoryIDMap[m_viewModel.QuestionIDToDisplayListToObjMap[x.QuestionID].CategoryID] == _selectedCategoryID).Count();
                                }

                                return m_incorrectlyAnswerQuestionCountValue;

                            case QuestionType.UnasweredQuestion:

                                int m_unasweredQuestionCountValue = 0;

                                foreach (int _selectedCategoryID in m_viewModel.SelectedCategoryIDList)
                                {
                                    m_unasweredQuestionCountValue += m_viewModel.UserQuestionToDisplayList.Where(x => x.HasAnswered == false && m_viewModel.GetCategoryToRootCategoryIDMap[m_viewModel.QuestionIDToDisplayListToObjMap[x.QuestionID].CategoryID] == _selectedCategoryID).Count();
                                }

                                return m_unasweredQuestionCountValue;

                            case QuestionType.BookmarkedQuestion:

                                int m_bookmarkedQuestionCountValue = 0;

                                foreach (int _selectedCategoryID in m_viewModel.SelectedCategoryIDList)
                                {
                                    m_bookmarkedQuestionCountValue += m_viewModel.UserQuestionToDisplayList.Where(x => x.IsBookmarked == true && m_viewModel.GetCategoryToRootCategoryIDMap[m_viewModel.QuestionIDToDisplayListToObjMap[x.QuestionID].CategoryID] == _selectedCategoryID).Count();
                                }

                                return m_bookmarkedQuestionCountValue;

                            case QuestionType.QuestionWithNotes:

                                int m_questionWithNotesCountValue = 0;

                                foreach (int _selectedCategoryID in m_viewModel.SelectedCategoryIDList)
                                {
                                    m_questionWithNotesCountValue += m_viewModel.UserQuestionToDisplayList.Where(x => string.IsNullOrEmpty(x.UserNotes) == false && m_viewModel.GetCategoryToRootCategoryIDMap[m_viewModel.QuestionIDToDisplayListToObjMap[x.QuestionID].CategoryID] == _selectedCategoryID).Count();
                                }

                                return m_questionWithNotesCountValue;

                            default:
                                throw (new Exception("Unrecognized Qustion Type"));
                        }

                        
                    }
                    else
                    {
                        // With no categories selected, AllQuestion counts Question objects, while
                        // the other types count the user's records.
                        switch (QuestionType)
                        {
                            case QuestionType.AllQuestion:
                                return m_viewModel.QuestionToDisplayList.Count;

                            case QuestionType.AnsweredQuestion:
                                return m_viewModel.UserQuestionToDisplayList.Where(x => x.HasAnswered == true).Count();

                            case QuestionType.CorrectlyAnswerQuestion:
                                return m_viewModel.UserQuestionToDisplayList.Where(x => x.HasAnswered == true && x.HasAnsweredCorrectly == true).Count();

                            case QuestionType.IncorrectlyAnswerQuestion:
                                return m_viewModel.UserQuestionToDisplayList.Where(x => x.HasAnswered == true && x.HasAnsweredCorrectly == false).Count();

                            case QuestionType.UnasweredQuestion:
                                return m_viewModel.UserQuestionToDisplayList.Where(x => x.HasAnswered == false).Count();

                            case QuestionType.BookmarkedQuestion:
                                return m_viewModel.UserQuestionToDisplayList.Where(x => x.IsBookmarked == true).Count();

                            case QuestionType.QuestionWithNotes:
                                return m_viewModel.UserQuestionToDisplayList.Where(x => string.IsNullOrEmpty(x.UserNotes) == false).Count();

                            default:
                                throw (new Exception("Unrecognized Qustion Type"));
                        }
                    }
                }
            }

            /// <summary>
            /// Display label for each type. A value outside the enum throws.
            /// </summary>
            public string Title {
                get {
                    switch (QuestionType)
                    {
                        case QuestionType.AllQuestion:
                            return "All Question";

                        case QuestionType.AnsweredQuestion:
                            return "Answered Question";

                        case QuestionType.CorrectlyAnswerQuestion:
                            return "Correctly Answer Question";

                        case QuestionType.IncorrectlyAnswerQuestion:
                            return "Incorrectly Answer Question";

                        case QuestionType.UnasweredQuestion:
                            return "Unaswered Question";

                        case QuestionType.BookmarkedQuestion:
                            return "Bookmarked Question";

                        case QuestionType.QuestionWithNotes:
                            return "Question With Notes";

                        default:
                            throw ( new Exception("Unrecognized Qustion Type")) ;
                    }
                }
            }

            /// <summary>
            /// Set by the constructor and read by QuestionCount for the selections and data it
            /// counts.
            /// </summary>
            private CreateQuizViewModel m_viewModel;

            public QuestionTypeGrid(QuestionType aQuestionType, CreateQuizViewModel aViewModel)
            {
                this.QuestionType = aQuestionType;
                m_viewModel = aViewModel;
            }
        }


        /// <summary>
        /// A difficulty option. Its Title mirrors the EasiestText, RandomText and HardestText
        /// labels of the view model.
        /// </summary>
        public class QuestionRankType
        {
            public QuestionRank QuestionRank { get; set; }

            public string Title
            {
                get
                {
                    switch (QuestionRank)
                    {
                        case QuestionRank.Easiest:
                            return "Easiest";

                        case QuestionRank.Random:
                            return "Random";

                        case QuestionRank.Hardest:
                            return "Hardest";

                        default:
                            throw (new Exception("Unrecognized Question Rank"));
                    }
                }
            }

            private CreateQuizViewModel m_viewModel;

            public QuestionRankType(QuestionRank aQuestionRank, CreateQuizViewModel aViewModel )
            {
                QuestionRank = aQuestionRank;
                m_viewModel = aViewModel;
            }

        }
    }
}
