using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	/// <summary>
	/// Serves two screens: the list of search criteria, or the options of one criterion, each
	/// showing only entries with at least one course.
	/// </summary>
	public class BrowseCourseCriteriaViewModel
	{
		public string Title { get; private set; }

		public List<SearchCriteria> SearchCriteriaList { get; private set; }
		public List<SearchCriteriaOption> SearchCriteriaOptionList { get; private set; }

		public User CurrentUser { get; private set; }
		public BrowseCourse CourseBrowseType { get; private set; }
		public Dictionary<int, int> IDOptionToCount { get; private set; }

		public enum BrowseCourse
		{
			CourseCriteria,
			CourseCriteriaOption
		}

		public BrowseCourseCriteriaViewModel(User aUser)
		{
			this.Title = LanguageManager.LocalizedWord.Browse;

			this.CurrentUser = aUser;
			this.SearchCriteriaList = SearchCriteria.GetAllSearchCriterias();
			this.CourseBrowseType = BrowseCourse.CourseCriteria;

			//count the number of course based per search criteria
			this.IDOptionToCount = SearchCriteria.GetUserSearchCriteriaIDActivityCountMap(this.CurrentUser.UserID);

			//filter down course with zero count
			this.IDOptionToCount = this.IDOptionToCount.Where(x => x.Value > 0).ToDictionary(x => x.Key, x => x.Value);

			//filter down search criteria if they have zero course count
			this.SearchCriteriaList = this.SearchCriteriaList.Where(x => this.IDOptionToCount.ContainsKey(x.SearchCriteriaID)).ToList();
		}

		public BrowseCourseCriteriaViewModel(User aUser, int aSearchCriteriaID)
		{
			this.CurrentUser = aUser;

			SearchCriteria searchCriteria = SearchCriteria.GetSearchCriteriaBySearchCriteriaID(aSearchCriteriaID);

			this.Title = searchCriteria.CriteriaName;

			this.SearchCriteriaOptionList = SearchCriteriaOption.GetSearchCriteriaOptionsBySearchCriteriaID(aSearchCriteriaID);

			//count the number of course per search criteria option
			this.IDOptionToCount = SearchCriteriaOption.GetUserSearchCriteriaOptionIDActivityCountMap(this.CurrentUser.UserID);
			this.CourseBrowseType = BrowseCourse.CourseCriteriaOption;

			//filter out course count that is zero
			this.IDOptionToCount = this.IDOptionToCount.Where(x => x.Value > 0).ToDictionary(x => x.Key, x => x.Value);

			//filter out search criteria option that has zero course count
			this.SearchCriteriaOptionList = this.SearchCriteriaOptionList.Where(x => this.IDOptionToCount.ContainsKey(x.SearchCriteriaOptionID)).ToList();
		}

		public void ItemCriteriaClicked(int SearchCriteria, User aUser)
		{
			NavigationUtility.NavigateToBrowseCourseCriteriaView(aUser, SearchCriteria, false);
		}

		public void ItemCriteriaOptionClicked(int SearchCriteria, User aUser)
		{
			// The chosen criterion option is not passed on; the course list opens in Browse mode
			// only.
			NavigationUtility.NavigateToActivityCourseListScreen(aUser, ActivityCourseCatalogViewModel.CourseCatalogType.Browse, false);
		}
	}
}
