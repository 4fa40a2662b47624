/*
 * Backs a filter panel over a given list of course sections. The constructor counts activities by
 * status for the filter buttons. ApplyFilter records the chosen CourseCatalogFilterType and
 * announces it through the CourseFilterApplied event. DoLockUserInteraction starts true and
 * changes only through SetDoLockUserInteraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using MelviTec.InterfaceModel;

namespace MelviTec.ViewModel
{
	public class ActivityCourseListFilterViewModel
	{
		const string c_BtnFilterBookmarksBackgroundColor = "#0080FF";
		const string c_BtnFilterAnswersBackgroundColor = "#D9D9D9";
		public List<ActivitySectionAndListData> MyCourseDataList;
		CourseCatalogFilterType m_currentFilter;

		public Category CategoryFilter { get; private set; }
		public CourseCatalogFilterType CourseCatalogListFilter { get; private set; }
		public bool DoLockUserInteraction { get; private set; }

		public string Title { get; private set; }

		public string BtnFilterShowAllCourseFilterName {
			get { return LanguageManager.LocalizedWord.AllCourses; }
		}

		public string BtnFilterNotStartedFilterName {
			get { return LanguageManager.LocalizedWord.NotStarted; }
		}

		public string BtnFilterInProgressFilterName {
			get { return LanguageManager.LocalizedWord.InProgress; }
		}

		public string BtnFilterCompletedFilterName {
			get { return LanguageManager.LocalizedWord.Completed; }
		}

		public string BtnFilterBookmarksBackgroundColor { get; private set; }

		public string BtnFilterAnswersBackgroundColor { get; private set; }

		public string EnableButtonBackGround { get { return "#808080"; } }

		public string DisableButtonBackGround { get { return c_BtnFilterAnswersBackgroundColor; } }

		public int AllCourseCount { get; private set; }

		public int NotStartedCount { get; private set; }

		public int InProgressCount { get; private set; }

		public int CompletedCount { get; private set; }

		public class CourseFilterChangedEventArgs : EventArgs
		{
			public CourseCatalogFilterType SelectedFilter { get; set; }

			public CourseFilterChangedEventArgs(CourseCatalogFilterType aSelectedFilter)
			{
				SelectedFilter = aSelectedFilter;
			}
		}

		public class FilterButton
		{
			public CourseCatalogFilterType FilterType { get; set; }
			public string FilterText { get; set; }
			public string BackgrounColor { get; set; }
			public string TextColor { get; set; }
		}

		public event EventHandler<CourseFilterChangedEventArgs> CourseFilterApplied;

		/// <summary>
		/// Sums over all sections. NotStarted counts activities not yet started, Completed counts
		/// completed ones, and InProgress is the remainder by subtraction. For five activities with
		/// two not started and one completed, InProgress is 5 - (2 + 1) = 2. An empty list leaves
		/// every count at zero. The passed list is stored as it is, not copied.
		/// </summary>
		public ActivityCourseListFilterViewModel(List<ActivitySectionAndListData> aActivitySectionAndListData)
		{
			Title = LanguageManager.LocalizedWord.Filter;
			MyCourseDataList = aActivitySectionAndListData;
			DoLockUserInteraction = true;
			AllCourseCount = NotStartedCount = InProgressCount = CompletedCount = 0;
			foreach (var section in MyCourseDataList)
			{
				var activityList = section.ActivityDataList;
				AllCourseCount += activityList.Count;
				{
					var filteredCountActivityList = activityList.Where(x => !x.IsActivityStarted).ToList();
					NotStartedCount += filteredCountActivityList.Count;
				}
				{
					var filteredCountActivityList = activityList.Where(x => x.IsActivityCompleted).ToList();
					CompletedCount += filteredCountActivityList.Count;
				}
				// Recomputed after each section from the running totals, so the value left at the
				// end reflects all sections.
				InProgressCount = AllCourseCount - (NotStartedCount + CompletedCount);
			}
			BtnFilterAnswersBackgroundColor = c_BtnFilterAnswersBackgroundColor;
			BtnFilterBookmarksBackgroundColor = c_BtnFilterBookmarksBackgroundColor;
		}

		public void SetDoLockUserInteraction(bool aDoLockUserInteraction)
		{
			DoLockUserInteraction = aDoLockUserInteraction;
		}

		/// <summary>
		/// The filter is stored before the event is raised, so handlers that read
		/// CourseCatalogListFilter see the new value. With no subscribers, only the stored value
		/// changes.
		/// </summary>
		public void ApplyFilter(CourseCatalogFilterType aSelectedFilter)
		{
			CourseCatalogListFilter = aSelectedFilter;
			if (CourseFilterApplied != null)
			{
				CourseFilterApplied(this, new CourseFilterChangedEventArgs(CourseCatalogListFilter));
			}
		}
	}
}
