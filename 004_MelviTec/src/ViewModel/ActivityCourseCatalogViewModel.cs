/*
 * Backs the home catalog screen for one user. It builds one tile per CourseCatalogType value, and
 * each tile gives its localized title and color and navigates when clicked. It also searches the
 * full catalog by activity title. The full catalog is loaded on the first PerformSearch and reused
 * afterwards. RefreshData reloads the catalog and reruns the last search only when a search has
 * already loaded it, and it always reloads progress data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;

namespace MelviTec.ViewModel
{
	public class ActivityCourseCatalogViewModel
	{
		/// <summary>
		/// Full catalog sections. This stays null until the first PerformSearch, and RefreshData
		/// uses the null to skip reloading.
		/// </summary>
		List<ActivitySectionAndListData> m_fullCatalogDataList;
		/// <summary>
		/// Counts PerformSearch calls and is used only to tag the timing lines written to the
		/// console.
		/// </summary>
		int m_countExecute = 0;

		public enum CourseCatalogType
		{
			Featured,
			Browse,
			MyCourses,
			Favorites,
			Recommended,
			Recent
		}

		public string Title {
			get {
				return LanguageManager.LocalizedWord.Home;
			}
		}

		public int UserID { get; private set; }

		public User CurrentUser { get; private set; }

		public List<CourseCatalogGrid> CatalogGridDataList { get; private set; }

		public string BackgroundColor { get { return "#FFFFFF"; } }

		public string SearchBarPlaceholder { 
			get {
				return LanguageManager.LocalizedWord.Search;
			}
		}

		public string CatalogSearchText { get; private set; }

		public List<ActivitySectionAndListData> CatalogSearchResultList { get; private set; }

		public List<LearningActivityProgressData> ActivityProgressDataList { get; private set; }

		public ActivityCourseCatalogViewModel(int aUserID)
		{
			UserID = aUserID;
			CurrentUser = User.GetUserByUserID(UserID);
			ActivityProgressDataList = LearningActivityProgressData.GetLearningActivityProgressData(UserID);
			CatalogGridDataList = new List<CourseCatalogGrid>();
			// Creates six grids, one per enum value in ascending value order, which here is
			// declaration order. Each grid keeps a back reference to this view model so it can
			// reach CurrentUser when clicked.
			foreach (CourseCatalogType catalogType in Enum.GetValues(typeof(CourseCatalogType)))
			{
				CourseCatalogGrid gridInstance = new CourseCatalogGrid(catalogType, this);
				CatalogGridDataList.Add(gridInstance);
			}
		}

		public class CourseCatalogGrid
		{
			public ActivityCourseCatalogViewModel ParentViewModel { get; set; }

			public CourseCatalogType CatalogType { get; set; }

			/// <summary>
			/// The switch cases cover every declared value, so only a value cast from an undeclared
			/// number reaches the default and throws. BackgroundColor follows the same rule.
			/// </summary>
			public string Title {
				get {
					switch (CatalogType)
					{
						case CourseCatalogType.Featured:
							return LanguageManager.LocalizedWord.Featured;
						case CourseCatalogType.Browse:
							return LanguageManager.LocalizedWord.Browse;
						case CourseCatalogType.MyCourses:
							return LanguageManager.LocalizedWord.MyCourses;
						case CourseCatalogType.Favorites:
							return LanguageManager.LocalizedWord.Favorites;
						case CourseCatalogType.Recommended:
							return LanguageManager.LocalizedWord.Recommended;
						case CourseCatalogType.Recent:
							return LanguageManager.LocalizedWord.Recent;
						default:
							throw new Exception("Unrecognized Activity Part");
					}
				}
			}

			public string BackgroundColor {
				get {
					switch (CatalogType)
					{
						case CourseCatalogType.Featured:
							return "#FBB03A";
						case CourseCatalogType.Browse:
							return "#3589C9";
						case CourseCatalogType.MyCourses:
							return "#05A79B";
						case CourseCatalogType.Favorites:
							return "#FF3A30";
						case CourseCatalogType.Recommended:
							return "#37568F";
						case CourseCatalogType.Recent:
							return "#93278F";
						default:
							throw new Exception("Unrecognized Activity Part");
					}
				}
			}

			public CourseCatalogGrid(CourseCatalogType aCatalogType, ActivityCourseCatalogViewModel aParentViewModel)
			{
				CatalogType = aCatalogType;
				ParentViewModel = aParentViewModel;
			}

			/// <summary>
			/// Browse opens the browse-criteria view, and every other type opens the course list
			/// screen for its own CatalogType.
			/// </summary>
			public void HandleCatalogClicked()
			{
				if (CatalogType == CourseCatalogType.Browse)
				{
					NavigationUtility.NavigateToBrowseCourseCriteriaView(ParentViewModel.CurrentUser, false);
				}
				else
				{
					NavigationUtility.NavigateToActivityCourseListScreen(ParentViewModel.CurrentUser, CatalogType, false);
				}
			}
		}

		public void RefreshData()
		{
			if (m_fullCatalogDataList != null)
			{
				m_fullCatalogDataList = ActivitySectionAndListData.GetStandardModeActivityList(UserID);
				// The stored search text is already lowercased, and matching lowercases it again
				// anyway, so rerunning it gives the same matches against the reloaded catalog.
				PerformSearch(CatalogSearchText);
			}
			ActivityProgressDataList = LearningActivityProgressData.GetLearningActivityProgressData(UserID);
		}

		/// <summary>
		/// Matches without regard to case by lowercasing both the search text and each activity
		/// title and testing containment, so "Math" matches "Basic Mathematics". Only sections with
		/// a match are kept, each as a clone whose ActivityDataList holds just the matches and
		/// whose course count is recalculated. Null or empty text returns the full catalog list
		/// itself rather than a copy.
		/// </summary>
		public List<ActivitySectionAndListData> PerformSearch(string aCatalogSearchText)
		{
			m_countExecute += 1;
			Stopwatch sw = new Stopwatch();
			sw.Start();
			// Elapsed is read right after Start, so the start line shows almost zero, while the
			// stop line shows how long the search took.
			Console.WriteLine(m_countExecute.ToString() + " Time Start {0}", sw.Elapsed);

			if (m_fullCatalogDataList == null)
			{
				m_fullCatalogDataList = ActivitySectionAndListData.GetStandardModeActivityList(UserID);
			}
			CatalogSearchText = aCatalogSearchText;
			if (!string.IsNullOrEmpty(CatalogSearchText))
			{
				CatalogSearchText = CatalogSearchText.ToLower();
				CatalogSearchResultList = new List<ActivitySectionAndListData>();
				foreach (var section in m_fullCatalogDataList)
				{
					var filteredActivityList = section.ActivityDataList.Where(x => x.LearningActivity.Title.ToLower().Contains(CatalogSearchText)).ToList();
					if (filteredActivityList.Count > 0)
					{
						ActivitySectionAndListData sectionResult = section.Clone();
						sectionResult.ActivityDataList = filteredActivityList;
						sectionResult.RecalculateCourseCount();
						CatalogSearchResultList.Add(sectionResult);
					}
				}
			}
			else
			{
				CatalogSearchResultList = m_fullCatalogDataList;
			}

			Console.WriteLine(m_countExecute.ToString() + " Time Stop {0}", sw.Elapsed);
			sw.Stop();
			return CatalogSearchResultList;
		}

		public void HandleSearchResultActivityItemClicked(ActivitySectionAndListData.ActivityData aSelectedActivityItem)
		{
			aSelectedActivityItem.AccessActivity(CurrentUser, null, null);
		}
	}
}
