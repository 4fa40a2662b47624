/*
 * Builds the state of a filter panel over one user's exam questions: which filter buttons exist,
 * how many questions each covers, and which one is selected. The constructor loads the exam, the
 * graded flag and the category-to-root map, then calls LoadFilterButtonState, which depends on all
 * of them. That method fetches the user's questions, optionally narrows them to one root category,
 * and builds a fresh button list whose members depend on the exam's bookmark tool and on whether
 * the attempt is completed and submitted. ApplyFilter moves the selection across the existing
 * buttons and raises QuestionFilterApplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.Constant;

namespace MelviTec.ViewModel
{
	public class ExamQuestionListFilterViewModel
	{
		public class FilterButtonData
		{
			public string ButtonText { get; set; }
			public int QuestionCount { get; set; }
			public QuestionListFilterType FilterType { get; set; }
			public bool IsSelected { get; set; }
			public bool IsDualColumnButton { get; set; }
			public bool IsEnabled { get { return QuestionCount > 0; } }

			public string TextColor { get { return c_filterButtonTextColor; } }
			/// <summary>
			/// Selection wins over enablement: a selected button with QuestionCount 0 still gets
			/// the selected colour, and only unselected buttons fall back to the enabled or
			/// disabled colour.
			/// </summary>
			public string BackgroundColor { get { return this.IsSelected ? c_selectedFilterButtonColor : this.IsEnabled ? c_notSelectedFilterButtonColor : c_disabledFilterButtonColor; } }

			/// <summary>
			/// QuestionCount starts at 0, so a button counts as disabled until a count is assigned.
			/// </summary>
			public FilterButtonData(QuestionListFilterType filterType, string buttonText) { this.FilterType = filterType; this.ButtonText = buttonText; }
		}

		public class QuestionFilterChangedEventArgs : EventArgs
		{
			public QuestionListFilterType SelectedFilter { get; set; }
			public QuestionFilterChangedEventArgs(QuestionListFilterType aSelectedFilter) { SelectedFilter = aSelectedFilter; }
		}

		public class FilterButton
		{
			public QuestionListFilterType FilterType { get; set; }
			public string FilterText { get; set; }
			public string BackgrounColor { get; set; }
			public string TextColor { get; set; }

			public FilterButton() { }
		}

		private const string c_BtnFilterBookmarksBackgroundColor = "#0080FF";
		private const string c_BtnFilterAnswersBackgroundColor = "#D9D9D9";
		private const string c_selectedFilterButtonColor = "#0080FF";
		private const string c_notSelectedFilterButtonColor = "#9A9A9A";
		private const string c_disabledFilterButtonColor = "#D8D8D8";
		private const string c_filterButtonTextColor = "#FFFFFF";

		/// <summary>
		/// Raised only by ApplyFilter, carrying the newly selected filter.
		/// </summary>
		public event EventHandler<QuestionFilterChangedEventArgs> QuestionFilterApplied;

		public bool ExamIsGraded { get; private set; }
		/// <summary>
		/// Maps any category ID to the ID of its root category, so questions in subcategories can
		/// be matched against a root-level CategoryFilter.
		/// </summary>
		public Dictionary<int, int> CategoryToRootCategoryIDMap { get; private set; }

		public UserExam UserExam { get; private set; }
		public Exam Exam { get; private set; }
		public Category CategoryFilter { get; private set; }
		public QuestionListFilterType SelectedQuestionListFilter { get; private set; }
		/// <summary>
		/// Starts true here and changes only through SetDoLockUserInteraction.
		/// </summary>
		public bool DoLockUserInteraction { get; private set; }
		public string Title { get; private set; }

		public string BtnShowAllQuestionsFilterName { get { return LanguageManager.LocalizedWord.AllQuestion; } }
		public string BtnFilterBookmarksFilterName { get { return LanguageManager.LocalizedWord.Bookmarked; } }
		public string BtnFilterRightAnswersFilterName { get { return LanguageManager.LocalizedWord.RightAnswers; } }
		public string BtnFilterWrongAnswersFilterName { get { return LanguageManager.LocalizedWord.WrongAnswers; } }
		public string BtnFilterAnsweredFilterName { get { return LanguageManager.LocalizedWord.Answered; } }
		public string BtnFilterUnansweredFilterName { get { return LanguageManager.LocalizedWord.Unanswered; } }

		public string BtnFilterBookmarksBackgroundColor { get; private set; }
		public string BtnFilterAnswersBackgroundColor { get; private set; }

		public string SelectedFilterButtonColor { get { return c_selectedFilterButtonColor; } }
		public string NotSelectedFilterButtonColor { get { return c_notSelectedFilterButtonColor; } }
		public string DisabledFilterButtonColor { get { return c_disabledFilterButtonColor; } }
		public string FilterButtonTextColor { get { return c_filterButtonTextColor; } }
		
		public List<FilterButtonData> FilterButtonDataList { get; private set; }
		
		public ExamQuestionListFilterViewModel(UserExam aTargetUserExam, Category aCategoryFilter, QuestionListFilterType aCurrentListFilter)
		{
			Title = LanguageManager.LocalizedWord.Filter;
			UserExam = aTargetUserExam;
			Exam = Exam.GetExamByExamID(UserExam.ExamID);
			CategoryFilter = aCategoryFilter;
			SelectedQuestionListFilter = aCurrentListFilter;
			// The same completed-and-submitted test that LoadFilterButtonState uses to choose the
			// graded button set.
			ExamIsGraded = UserExam.IsCompleted && UserExam.IsSubmitted;
			CategoryToRootCategoryIDMap = Category.GetCategoryToRootCategoryIDMap();
			DoLockUserInteraction = true;

			BtnFilterAnswersBackgroundColor = c_BtnFilterAnswersBackgroundColor;
			BtnFilterBookmarksBackgroundColor = c_BtnFilterBookmarksBackgroundColor;

			// Must run last, because it reads UserExam, Exam, CategoryFilter,
			// SelectedQuestionListFilter and the root map set above.
			LoadFilterButtonState();
		}

		/// <summary>
		/// Replaces FilterButtonDataList with a new list each call, so any references to the
		/// earlier button objects stop being updated.
		/// </summary>
		public void LoadFilterButtonState()
		{
			Dictionary<int, int> _userQuestionToCategoryIDMap;
			var _userQuestions = new List<UserQuestion>();
			
			_userQuestions = UserQuestion.GetUserQuestionsByUserExamID(UserExam.UserExamID);

			// With a null CategoryFilter every user question counts, in the order the lookup
			// returned them; only this branch sorts by Sequence.
			if(CategoryFilter != null)
			{
				_userQuestionToCategoryIDMap = SQL.ExecuteIntIntDictionary(string.Format(
					"SELECT tblUserQuestion.pkUserQuestionID, tblQuestion.fkCategoryID "
					+ "FROM tblUserQuestion "
					+ "INNER JOIN tblQuestion ON tblUserQuestion.fkQuestionID = tblQuestion.pkQuestionID "
					+ "WHERE tblUserQuestion.fkUserExamID={0}", UserExam.UserExamID));

				// A two-step lookup: user question to its category, then category to its root. For
				// example, user question 7 in category 12 with root 3 is kept only when
				// CategoryFilter.CategoryID is 3. Every question must appear in both maps, or the
				// dictionary indexer throws.
				_userQuestions = _userQuestions.Where(x => CategoryToRootCategoryIDMap[_userQuestionToCategoryIDMap[x.UserQuestionID]] == CategoryFilter.CategoryID)
					.OrderBy(x => x.Sequence)
					.ToList();
			}

			FilterButtonDataList = new List<FilterButtonData>();

			var _allQuetionButtonData = new FilterButtonData(QuestionListFilterType.AllQuestions, LanguageManager.LocalizedWord.AllQuestions) { QuestionCount = _userQuestions.Count };
			FilterButtonDataList.Add(_allQuetionButtonData);

			// Without the bookmark tool, All Questions is the only button on its row and is marked
			// to span both columns.
			if(Exam.PresentLearnerTool_Bookmark)
			{
				var _bookmarkQuestionButtonData = new FilterButtonData(QuestionListFilterType.BookmarkedQuestion, LanguageManager.LocalizedWord.Bookmarked)
				{
					QuestionCount = _userQuestions.Where(x => x.IsBookmarked).Count()
				};

				FilterButtonDataList.Add(_bookmarkQuestionButtonData);
			}
			else
			{
				_allQuetionButtonData.IsDualColumnButton = true;
			}

			// In the graded set, Wrong counts answered-but-incorrect questions, so unanswered ones
			// fall in neither button: 10 questions with 6 correct, 3 wrong and 1 unanswered give 6
			// and 3.
			if(UserExam.IsCompleted && UserExam.IsSubmitted)
			{
				var _correctAnswerButtonData = new FilterButtonData(QuestionListFilterType.CorrectAnswer, LanguageManager.LocalizedWord.CorrectAnswers)
				{
					QuestionCount = _userQuestions.Where(x => x.HasAnsweredCorrectly).Count()
				};

				FilterButtonDataList.Add(_correctAnswerButtonData);

				var _wrongAnswerButtonData = new FilterButtonData(QuestionListFilterType.IncorrectAnswer, LanguageManager.LocalizedWord.WrongAnswers)
				{
					QuestionCount = _userQuestions.Where(x => x.HasAnswered && !x.HasAnsweredCorrectly).Count()
				};

				FilterButtonDataList.Add(_wrongAnswerButtonData);
			}
			else
			{
				// In the ungraded set, Answered and Unanswered split the questions, so their
				// counts add up to the All Questions count.
				var _answeredButtonData = new FilterButtonData(QuestionListFilterType.Answered, LanguageManager.LocalizedWord.Answered)
				{
					QuestionCount = _userQuestions.Where(x => x.HasAnswered).Count()
				};

				FilterButtonDataList.Add(_answeredButtonData);

				var _unansweredButtonData = new FilterButtonData(QuestionListFilterType.Unanswered, LanguageManager.LocalizedWord.Unanswered)
				{
					QuestionCount = _userQuestions.Where(x => !x.HasAnswered).Count()
				};

				FilterButtonDataList.Add(_unansweredButtonData);
			}

			// If the current filter has no button in this set (for example Answered once the exam
			// is graded), no button is marked selected.
			foreach(var _filterButtonData in FilterButtonDataList)
				_filterButtonData.IsSelected = this.SelectedQuestionListFilter == _filterButtonData.FilterType;
		}

		public void SetDoLockUserInteraction(bool aDoLockUserInteraction) { this.DoLockUserInteraction = aDoLockUserInteraction; }

		/// <summary>
		/// Accepts any filter type without recounting or checking that the button is enabled; it
		/// only moves the selection flags and notifies subscribers.
		/// </summary>
		public void ApplyFilter(QuestionListFilterType aSelectedFilter)
		{
			this.SelectedQuestionListFilter = aSelectedFilter;

			foreach(var _filterButtonData in FilterButtonDataList)
				_filterButtonData.IsSelected = this.SelectedQuestionListFilter == _filterButtonData.FilterType;

			QuestionFilterApplied?.Invoke(this, new QuestionFilterChangedEventArgs(this.SelectedQuestionListFilter));
		}
	}
}
