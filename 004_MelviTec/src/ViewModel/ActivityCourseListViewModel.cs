/*
 * Loads a user's course sections for one catalog type, keeps them as a full list and a filtered
 * view, sorts the activities inside each section, and runs a title search that also looks into
 * bundle children. Each constructor picks a data source, points FilteredCourseList at
 * FullCourseList, loads progress data and applies the LastVisited sort. ApplyCourseListFilter
 * rebuilds FilteredCourseList from FullCourseList. PerformSearch builds CatalogSearchResultList
 * from FilteredCourseList, and ApplySearchCourseListFilter and SortSearchCourse then work on that
 * result, so PerformSearch must run before them. Sorting reorders section objects in place, and
 * SelectedFilterType and SelectedSortType are shared by the main list and the search list.
 */
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MelviTec.ViewModel
{
    public class ActivityCourseListViewModel
    {
        /// <summary>
        /// Sections exactly as returned by the data source. Each constructor and RefreshData
        /// replace this list.
        /// </summary>
        public List<ActivitySectionAndListData> FullCourseList { get; private set; }
        /// <summary>
        /// Either the same list object as FullCourseList (AllCourse filter) or new section objects
        /// holding filtered activity lists. Sorting and PerformSearch read from here.
        /// </summary>
        public List<ActivitySectionAndListData> FilteredCourseList { get; private set; }
        public List<LearningActivityProgressData> ActivityProgressDataList { get; private set; }
        public int UserID { get; private set; }
        /// <summary>
        /// Only the three-argument constructor sets this. Otherwise it stays null, so the other
        /// constructors and RefreshData pass null to the catalog query.
        /// </summary>
        public int? SearchCriteriaOptionID { get; private set; }
        public User CurrentUser { get; private set; }

        private const String c_BackgroundColor = "#FFFFFF";
        private const String c_LeftBoxBorderColor = "#599ED2";

        /// <summary>
        /// The colour properties are filled from the constants below in every constructor and are
        /// not changed afterwards.
        /// </summary>
        public String BackgroundColor { get; private set; }
        public String LeftBoxBorderColor { get; private set; }
        public String StatusBorderColor { get; private set; }
        public String StatusFontColor { get; private set; }

        private const String c_StatusBorderColor = "#3A8CCA";
        private const String c_StatusFontColor = "#007AFF";

        /// <summary>
        /// Decides the Title text and, when a catalog exists, whether SortCourse does anything at
        /// all.
        /// </summary>
        public ActivityCourseCatalogViewModel.CourseCatalogType CatalogType { get; private set; }

        /// <summary>
        /// Written by both ApplyCourseListFilter and ApplySearchCourseListFilter, so a filter
        /// chosen on the search list is also the one RefreshData re-applies to the main list.
        /// </summary>
        public Constant.CourseCatalogFilterType SelectedFilterType { get; private set; }
        public String CatalogSearchText { get; private set; }
        /// <summary>
        /// Null until PerformSearch assigns them. ApplySearchCourseListFilter and SortSearchCourse
        /// dereference these lists, so PerformSearch must be called first.
        /// </summary>
        public List<ActivitySectionAndListData> CatalogSearchResultList { get; private set; }
        public List<ActivitySectionAndListData> FilteredCatalogSearchResultList { get; private set; }
        /// <summary>
        /// Counts PerformSearch calls. It is only used to prefix that method's console log lines.
        /// </summary>
        int m_countExecute = 0;
        public String SearchBarPlaceholder
        {
            get
            {
                return LanguageManager.LocalizedWord.Search;
            }
        }

        public bool HasCatalog { get; private set; }

        /// <summary>
        /// True only when no catalog is in use and the config flag is on. MyCourses then loads the
        /// standard-mode list instead of the catalog query.
        /// </summary>
        private bool DoShowAllAvailableCourseOnMyCourse
        {
            get
            {
                return !HasCatalog && AppConfig.NoCatalog_ShowAllAvailableCourse;
            }
        }

        /// <summary>
        /// Appended by GetTitleSortText to the option that matches the current sort.
        /// </summary>
        public String UnicodeCheckmark
        {
            get
            {
                return "✓";
            }
        }

        public String SortDialogTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.SortBy + ":";
            }
        }

        public String DoubleSpace
        {
            get
            {
                return "  ";
            }
        }

        public String LastVisitedText
        {
            get
            {
                return LanguageManager.LocalizedWord.LastVisitedFirst;
            }
        }

        public String NameText
        {
            get
            {
                return LanguageManager.LocalizedWord.Name;
            }
        }

        public String NewestFirstText
        {
            get
            {
                return LanguageManager.LocalizedWord.NewestFirst;
            }
        }

        public String OlderFirstText
        {
            get
            {
                return LanguageManager.LocalizedWord.OlderFirst;
            }
        }

        public String CancelText
        {
            get
            {
                return LanguageManager.LocalizedButton.Cancel;
            }
        }

        public enum SortType
        {
            Cancel,
            LastVisited,
            Name,
            NewestFirst,
            OlderFirst
        }

        public SortType SelectedSortType { get; private set; }

        /// <summary>
        /// Builds one entry of the sort dialog. For example, aSortType Name with aSelectedSortType
        /// Name returns DoubleSpace + NameText + DoubleSpace + "✓", and any other selected type
        /// returns NameText alone. An enum value not handled by the switch leaves the empty string,
        /// which can still receive the checkmark.
        /// </summary>
        public String GetTitleSortText(SortType aSortType, SortType aSelectedSortType)
        {
            String textSortWord = "";

            switch (aSortType)
            {
                case SortType.LastVisited:
                    textSortWord = LastVisitedText;
                    break;
                case SortType.Name:
                    textSortWord = NameText;
                    break;
                case SortType.NewestFirst:
                    textSortWord = NewestFirstText;
                    break;
                case SortType.OlderFirst:
                    textSortWord = OlderFirstText;
                    break;
                case SortType.Cancel:
                    textSortWord = CancelText;
                    break;
            }

            if (aSortType == aSelectedSortType)
            {
                textSortWord = DoubleSpace + textSortWord + DoubleSpace + UnicodeCheckmark;
            }

            return textSortWord;
        }

        /// <summary>
        /// Reorders activities inside each section of FilteredCourseList by replacing each
        /// section's ActivityDataList. With the AllCourse filter those sections are the
        /// FullCourseList objects themselves. Cancel matches no branch, so it changes neither the
        /// order nor SelectedSortType.
        /// </summary>
        public void SortCourse(SortType aSelectedSortType)
        {
            // With a catalog, Featured, Recent and Recommended lists keep their source order. The
            // method returns before SelectedSortType is updated, so the dialog keeps its previous
            // checkmark.
            if (HasCatalog)
            {
                if (
                    CatalogType == ActivityCourseCatalogViewModel.CourseCatalogType.Featured ||
                    CatalogType == ActivityCourseCatalogViewModel.CourseCatalogType.Recent ||
                    CatalogType == ActivityCourseCatalogViewModel.CourseCatalogType.Recommended
                    )
                {
                    return;
                }
            }

            if (aSelectedSortType == SortType.LastVisited)
            {
                SelectedSortType = aSelectedSortType;

                foreach (ActivitySectionAndListData courseSection in FilteredCourseList)
                {
                    // Visited activities come first, newest visit first, and never-visited ones
                    // (null UserLearningActivity) follow in their previous order. For example, A
                    // visited 10:00, B never visited and C visited 12:00 become C, A, B.
                    List<ActivitySectionAndListData.ActivityData> _sortedCourseList = courseSection.ActivityDataList.Where(x => x.UserLearningActivity != null).OrderByDescending(x => x.UserLearningActivity.ActivityLastVisitedTime).ToList();
                    List<ActivitySectionAndListData.ActivityData> _toBeAddedAtLast = courseSection.ActivityDataList.Where(x => x.UserLearningActivity == null).ToList();

                    courseSection.ActivityDataList = _sortedCourseList;
                    courseSection.ActivityDataList.AddRange(_toBeAddedAtLast);
                }
            }
            else if (aSelectedSortType == SortType.Name)
            {
                SelectedSortType = aSelectedSortType;

                foreach (ActivitySectionAndListData courseSection in FilteredCourseList)
                {
                    // Ordering by title uses the default string comparison. OrderBy is stable, so
                    // equal titles keep their prior relative order.
                    courseSection.ActivityDataList = courseSection.ActivityDataList.OrderBy(x => x.LearningActivity.Title).ToList();
                }
            }
            else if (aSelectedSortType == SortType.NewestFirst)
            {
                SelectedSortType = aSelectedSortType;

                foreach (ActivitySectionAndListData courseSection in FilteredCourseList)
                {
                    // NewestFirst and OlderFirst differ only in the direction of the
                    // PublicationDate ordering.
                    courseSection.ActivityDataList = courseSection.ActivityDataList.OrderByDescending(x => x.LearningActivity.PublicationDate).ToList();
                }
            }
            else if (aSelectedSortType == SortType.OlderFirst)
            {
                SelectedSortType = aSelectedSortType;

                foreach (ActivitySectionAndListData courseSection in FilteredCourseList)
                {
                    courseSection.ActivityDataList = courseSection.ActivityDataList.OrderBy(x => x.LearningActivity.PublicationDate).ToList();
                }
            }
        }

        /// <summary>
        /// Same four orderings as SortCourse but applied to FilteredCatalogSearchResultList, with
        /// no catalog-type check. It also writes the shared SelectedSortType.
        /// </summary>
        public void SortSearchCourse(SortType aSelectedSortType)
        {
            if (aSelectedSortType == SortType.LastVisited)
            {
                SelectedSortType = aSelectedSortType;

                // Search sections are clones made in PerformSearch, or the FilteredCourseList
                // sections themselves when the query was empty. In that case this also reorders
                // the main list.
                foreach (ActivitySectionAndListData courseSection in FilteredCatalogSearchResultList)
                {
                    List<ActivitySectionAndListData.ActivityData> _sortedCourseList = courseSection.ActivityDataList.Where(x => x.UserLearningActivity != null).OrderByDescending(x => x.UserLearningActivity.ActivityLastVisitedTime).ToList();
                    List<ActivitySectionAndListData.ActivityData> _toBeAddedAtLast = courseSection.ActivityDataList.Where(x => x.UserLearningActivity == null).ToList();

                    courseSection.ActivityDataList = _sortedCourseList;
                    courseSection.ActivityDataList.AddRange(_toBeAddedAtLast);
                }
            }
            else if (aSelectedSortType == SortType.Name)
            {
                SelectedSortType = aSelectedSortType;

                foreach (ActivitySectionAndListData courseSection in FilteredCatalogSearchResultList)
                {
                    courseSection.ActivityDataList = courseSection.ActivityDataList.OrderBy(x => x.LearningActivity.Title).ToList();
                }
            }
            else if (aSelectedSortType == SortType.NewestFirst)
            {
                SelectedSortType = aSelectedSortType;

                foreach (ActivitySectionAndListData courseSection in FilteredCatalogSearchResultList)
                {
                    courseSection.ActivityDataList = courseSection.ActivityDataList.OrderByDescending(x => x.LearningActivity.PublicationDate).ToList();
                }
            }
            else if (aSelectedSortType == SortType.OlderFirst)
            {
                SelectedSortType = aSelectedSortType;

                foreach (ActivitySectionAndListData courseSection in FilteredCatalogSearchResultList)
                {
                    courseSection.ActivityDataList = courseSection.ActivityDataList.OrderBy(x => x.LearningActivity.PublicationDate).ToList();
                }
            }
        }

        /// <summary>
        /// Localized heading for the current CatalogType. Any value not listed throws, so a new
        /// catalog type needs a case here.
        /// </summary>
        public String Title
        {
            get
            {
                switch (CatalogType)
                {
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Featured:
                        {
                            return LanguageManager.LocalizedWord.Featured;
                        }
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Browse:
                        {
                            return LanguageManager.LocalizedWord.Browse;
                        }
                    case ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses:
                        {
                            return LanguageManager.LocalizedWord.MyCourses;
                        }
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Favorites:
                        {
                            return LanguageManager.LocalizedWord.Favorites;
                        }
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Recommended:
                        {
                            return LanguageManager.LocalizedWord.Recommended;
                        }
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Recent:
                        {
                            return LanguageManager.LocalizedWord.Recent;
                        }
                    default:
                        {
                            throw new Exception("Unrecognized Course Catalog Type");
                        }
                }
            }
        }
        /// <summary>
        /// Only the first constructor uses this, to time its console log lines. It is stopped and
        /// reset at the end of that constructor.
        /// </summary>
        System.Diagnostics.Stopwatch _createViewModelTime;
        /// <summary>
        /// The catalog setting comes from AppConfig.DoCourseCatalog. SearchCriteriaOptionID is
        /// still null when the catalog query runs below.
        /// </summary>
        public ActivityCourseListViewModel(int aUserID, ActivityCourseCatalogViewModel.CourseCatalogType aCatalogType)
        {
            _createViewModelTime = new Stopwatch();
            _createViewModelTime.Start();

            HasCatalog = AppConfig.DoCourseCatalog;

            UserID = aUserID;

            // CurrentUser is used later by HandleItemClicked and by PerformSearch when loading
            // bundle children.
            CurrentUser = User.GetUserByUserID(UserID);

            BackgroundColor = c_BackgroundColor;

            CatalogType = aCatalogType;

            LeftBoxBorderColor = c_LeftBoxBorderColor;

            StatusBorderColor = c_StatusBorderColor;

            StatusFontColor = c_StatusFontColor;
            Console.WriteLine("* ActivityCourseListView ActivityCourseListViewModel GetDataSource Start " + _createViewModelTime.Elapsed.ToString());
            // MyCourses falls back to the standard-mode list when there is no catalog and the
            // config flag asks for all available courses. Every other case uses the catalog query.
            if (CatalogType == ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses && DoShowAllAvailableCourseOnMyCourse)
            {
                FullCourseList = GetDataSource(UserID);
            }
            else
            {
                FullCourseList = GetDataSource(UserID, CatalogType, SearchCriteriaOptionID);
            }

            // Both properties refer to one list until a non-AllCourse filter is applied.
            FilteredCourseList = FullCourseList;
            Console.WriteLine("* ActivityCourseListView ActivityCourseListViewModel GetDataSource End " + _createViewModelTime.Elapsed.ToString());
            Console.WriteLine("* ActivityCourseListView ActivityCourseListViewModel GetLearningActivityProgressData Start " + _createViewModelTime.Elapsed.ToString());
            ActivityProgressDataList = LearningActivityProgressData.GetLearningActivityProgressData(UserID);
            Console.WriteLine("* ActivityCourseListView ActivityCourseListViewModel GetLearningActivityProgressData End " + _createViewModelTime.Elapsed.ToString());

            // SelectedSortType is set before SortCourse so LastVisited is marked even when
            // SortCourse returns early for Featured, Recent or Recommended.
            SelectedSortType = SortType.LastVisited;
            SortCourse(SelectedSortType);
            Console.WriteLine("* ActivityCourseListView ActivityCourseListViewModel CreateViewModelTime A " + _createViewModelTime.Elapsed.ToString());
            _createViewModelTime.Stop();
            _createViewModelTime.Reset();
        }
        /// <summary>
        /// Forces HasCatalog to true whatever the config says. DoShowAllAvailableCourseOnMyCourse
        /// is then false, so this always uses the catalog query with the given search option.
        /// </summary>
        public ActivityCourseListViewModel(int aUserID, ActivityCourseCatalogViewModel.CourseCatalogType aCatalogType, int? aSearchCriteriaOptionID)
        {
            HasCatalog = true;

            UserID = aUserID;

            CurrentUser = User.GetUserByUserID(UserID);

            BackgroundColor = c_BackgroundColor;

            CatalogType = aCatalogType;

            LeftBoxBorderColor = c_LeftBoxBorderColor;

            StatusBorderColor = c_StatusBorderColor;

            StatusFontColor = c_StatusFontColor;

            SearchCriteriaOptionID = aSearchCriteriaOptionID;

            FullCourseList = GetDataSource(UserID, CatalogType, SearchCriteriaOptionID);

            FilteredCourseList = FullCourseList;

            ActivityProgressDataList = LearningActivityProgressData.GetLearningActivityProgressData(UserID);

            SelectedSortType = SortType.LastVisited;
            SortCourse(SelectedSortType);
        }

        /// <summary>
        /// Fixed to MyCourses with HasCatalog false, so SortCourse never takes its early return for
        /// lists built here.
        /// </summary>
        public ActivityCourseListViewModel(int aUserID)
        {
            HasCatalog = false;

            UserID = aUserID;

            CurrentUser = User.GetUserByUserID(UserID);

            BackgroundColor = c_BackgroundColor;

            LeftBoxBorderColor = c_LeftBoxBorderColor;

            StatusBorderColor = c_StatusBorderColor;

            StatusFontColor = c_StatusFontColor;

            CatalogType = ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses;

            // Whether all available courses are shown still depends on
            // AppConfig.NoCatalog_ShowAllAvailableCourse, because HasCatalog is false here.
            if (DoShowAllAvailableCourseOnMyCourse)
            {
                FullCourseList = GetDataSource(UserID);
            }
            else
            {
                FullCourseList = GetDataSource(UserID, CatalogType, null);
            }

            FilteredCourseList = FullCourseList;

            ActivityProgressDataList = LearningActivityProgressData.GetLearningActivityProgressData(UserID);

            SelectedSortType = SortType.LastVisited;
            SortCourse(SelectedSortType);
        }

        /// <summary>
        /// Reloads with the same source choice as the constructors, then re-applies the stored
        /// filter and sort in that order. The filter rebuilds lists in source order, or reuses the
        /// freshly loaded FullCourseList, so sorting must follow it. Search results are not rebuilt
        /// here.
        /// </summary>
        public void RefreshData()
        {
            if (CatalogType == ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses && DoShowAllAvailableCourseOnMyCourse)
            {
                FullCourseList = GetDataSource(UserID);
            }
            else
            {
                FullCourseList = GetDataSource(UserID, CatalogType, SearchCriteriaOptionID);
            }

            ApplyCourseListFilter(SelectedFilterType);

            SortCourse(SelectedSortType);

            ActivityProgressDataList = LearningActivityProgressData.GetLearningActivityProgressData(UserID);
        }

        /// <summary>
        /// Keeps one output section per source section, even when its filtered activity list is
        /// empty, and copies CompletedCourseCount from the source section unchanged. For a section
        /// with X not started, Y started but not complete and Z completed: NotStarted gives [X],
        /// InProgress gives [Y], Completed gives [Z]. A filter value other than these four yields a
        /// list with no sections.
        /// </summary>
        public List<ActivitySectionAndListData> ApplyCourseListFilter(Constant.CourseCatalogFilterType aSelectedFilter)
        {
            SelectedFilterType = aSelectedFilter;

            // AllCourse shares FullCourseList itself rather than copying it.
            if (SelectedFilterType == Constant.CourseCatalogFilterType.AllCourse)
            {
                FilteredCourseList = FullCourseList;

                return FilteredCourseList;
            }

            // A new list of new section objects, so FullCourseList's sections keep their activity
            // lists. The activity items themselves are shared between both lists.
            FilteredCourseList = new List<ActivitySectionAndListData>();

            for (int xx = 0; xx < FullCourseList.Count(); xx++)
            {
                if (SelectedFilterType == Constant.CourseCatalogFilterType.NotStarted)
                {
                    List<ActivitySectionAndListData.ActivityData> _filteredSectionData = FullCourseList[xx].ActivityDataList.Where(x => x.IsActivityStarted == false).ToList();

                    ActivitySectionAndListData filteredActivitySectionAndListData = new ActivitySectionAndListData(FullCourseList[xx].SectionName, FullCourseList[xx].AssociatedTrack, _filteredSectionData, FullCourseList[xx].CompletedCourseCount);

                    FilteredCourseList.Add(filteredActivitySectionAndListData);
                }
                else if (SelectedFilterType == Constant.CourseCatalogFilterType.InProgress)
                {
                    List<ActivitySectionAndListData.ActivityData> _filteredSectionData = FullCourseList[xx].ActivityDataList.Where(x => x.IsActivityStarted == true).ToList();
                    // The two Where steps together keep activities that are started and not
                    // completed.
                    _filteredSectionData = _filteredSectionData.Where(x => x.IsActivityCompleted == false).ToList();

                    ActivitySectionAndListData filteredActivitySectionAndListData = new ActivitySectionAndListData(FullCourseList[xx].SectionName, FullCourseList[xx].AssociatedTrack, _filteredSectionData, FullCourseList[xx].CompletedCourseCount);

                    FilteredCourseList.Add(filteredActivitySectionAndListData);
                }
                else if (SelectedFilterType == Constant.CourseCatalogFilterType.Completed)
                {
                    // Completed checks only IsActivityCompleted and does not look at
                    // IsActivityStarted.
                    List<ActivitySectionAndListData.ActivityData> _filteredSectionData = FullCourseList[xx].ActivityDataList.Where(x => x.IsActivityCompleted == true).ToList();

                    ActivitySectionAndListData filteredActivitySectionAndListData = new ActivitySectionAndListData(FullCourseList[xx].SectionName, FullCourseList[xx].AssociatedTrack, _filteredSectionData, FullCourseList[xx].CompletedCourseCount);

                    FilteredCourseList.Add(filteredActivitySectionAndListData);
                }
            }

            return FilteredCourseList;
        }

        /// <summary>
        /// Mirror of ApplyCourseListFilter that reads CatalogSearchResultList and writes
        /// FilteredCatalogSearchResultList. AllCourse restores the unfiltered search result by
        /// reference.
        /// </summary>
        public List<ActivitySectionAndListData> ApplySearchCourseListFilter(Constant.CourseCatalogFilterType aSelectedFilter)
        {
            SelectedFilterType = aSelectedFilter;

            if (SelectedFilterType == Constant.CourseCatalogFilterType.AllCourse)
            {
                FilteredCatalogSearchResultList = CatalogSearchResultList;

                return FilteredCatalogSearchResultList;
            }

            FilteredCatalogSearchResultList = new List<ActivitySectionAndListData>();

            for (int xx = 0; xx < CatalogSearchResultList.Count(); xx++)
            {
                if (SelectedFilterType == Constant.CourseCatalogFilterType.NotStarted)
                {
                    List<ActivitySectionAndListData.ActivityData> _filteredSectionData = CatalogSearchResultList[xx].ActivityDataList.Where(x => x.IsActivityStarted == false).ToList();

                    ActivitySectionAndListData filteredActivitySectionAndListData = new ActivitySectionAndListData(CatalogSearchResultList[xx].SectionName, CatalogSearchResultList[xx].AssociatedTrack, _filteredSectionData, CatalogSearchResultList[xx].CompletedCourseCount);

                    FilteredCatalogSearchResultList.Add(filteredActivitySectionAndListData);
                }
                else if (SelectedFilterType == Constant.CourseCatalogFilterType.InProgress)
                {
                    List<ActivitySectionAndListData.ActivityData> _filteredSectionData = CatalogSearchResultList[xx].ActivityDataList.Where(x => x.IsActivityStarted == true).ToList();
                    _filteredSectionData = _filteredSectionData.Where(x => x.IsActivityCompleted == false).ToList();

                    ActivitySectionAndListData filteredActivitySectionAndListData = new ActivitySectionAndListData(CatalogSearchResultList[xx].SectionName, CatalogSearchResultList[xx].AssociatedTrack, _filteredSectionData, CatalogSearchResultList[xx].CompletedCourseCount);

                    FilteredCatalogSearchResultList.Add(filteredActivitySectionAndListData);
                }
                else if (SelectedFilterType == Constant.CourseCatalogFilterType.Completed)
                {
                    List<ActivitySectionAndListData.ActivityData> _filteredSectionData = CatalogSearchResultList[xx].ActivityDataList.Where(x => x.IsActivityCompleted == true).ToList();

                    ActivitySectionAndListData filteredActivitySectionAndListData = new ActivitySectionAndListData(CatalogSearchResultList[xx].SectionName, CatalogSearchResultList[xx].AssociatedTrack, _filteredSectionData, CatalogSearchResultList[xx].CompletedCourseCount);

                    FilteredCatalogSearchResultList.Add(filteredActivitySectionAndListData);
                }
            }

            return FilteredCatalogSearchResultList;
        }

        /// <summary>
        /// The query uses the UserID property, not aUserID. Every call here passes UserID, so the
        /// two agree. The SearchCriteriaOptionID parameter hides the property of the same name.
        /// </summary>
        private List<ActivitySectionAndListData> GetDataSource(int aUserID, ActivityCourseCatalogViewModel.CourseCatalogType aCatalogType, int? SearchCriteriaOptionID)
        {
            return ActivitySectionAndListData.GetActivitySectionListByCatalogType(UserID, aCatalogType, SearchCriteriaOptionID);
        }

        /// <summary>
        /// Standard-mode source used when MyCourses shows all available courses without a catalog.
        /// </summary>
        private List<ActivitySectionAndListData> GetDataSource(int aUserID)
        {
            return ActivitySectionAndListData.GetStandardModeActivityList(UserID);
        }

        /// <summary>
        /// Passes the current user to the activity, with null for the two remaining arguments.
        /// </summary>
        public void HandleItemClicked(ActivitySectionAndListData.ActivityData aActivitySelected)
        {
            aActivitySelected.AccessActivity(CurrentUser, null, null);
        }

        /// <summary>
        /// Case-insensitive substring search on titles over FilteredCourseList, so the active
        /// filter limits what can be found. In each section, direct matches come first, then
        /// matching children of every bundle activity in that section. Sections with no match are
        /// dropped. A null or empty query returns FilteredCourseList itself. The result also resets
        /// FilteredCatalogSearchResultList, so a search filter must be applied again afterwards,
        /// although SelectedFilterType keeps its old value.
        /// </summary>
        public List<ActivitySectionAndListData> PerformSearch(string aCatalogSearchText)
        {
            m_countExecute++;
            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            System.Console.WriteLine(m_countExecute.ToString() + "--------------------------------------------------");
            System.Console.WriteLine(m_countExecute.ToString() + " ActivityCourseListViewModel PerformSearch Time Start " + stopWatch.Elapsed.ToString() + " - " + aCatalogSearchText);
            CatalogSearchText = aCatalogSearchText;
            if (!String.IsNullOrEmpty(CatalogSearchText))
            {
                // The query and each title are lowered with the current culture before Contains,
                // which makes the match case-insensitive. For example, "Safety" matches "Workplace
                // safety".
                CatalogSearchText = CatalogSearchText.ToLower();

                CatalogSearchResultList = new List<ActivitySectionAndListData>();

                foreach (ActivitySectionAndListData courseSection in FilteredCourseList)
                {
                    List<ActivitySectionAndListData.ActivityData> _searchResultList = new List<ActivitySectionAndListData.ActivityData>();

                    List<ActivitySectionAndListData.ActivityData> _activityDataList = courseSection.ActivityDataList.Where(x => x.LearningActivity.Title.ToLower().Contains(CatalogSearchText)).ToList();
                    if (_activityDataList.Count > 0)
                        _searchResultList.AddRange(_activityDataList);

                    System.Console.WriteLine("ActivityCourseListViewModel Search at ActivityDataList in " + stopWatch.Elapsed.ToString() + " - " + aCatalogSearchText);
                    // Bundles are found by activity type. Only their IDs are kept, and they are
                    // used to fetch child sections. A bundle whose own title matches is already in
                    // the direct matches.
                    List<int> _bundleDataList = courseSection.ActivityDataList.Where(x => x.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.Bundle).Select(x => x.LearningActivityID).ToList();
                    if (_bundleDataList.Count > 0)
                    {
                        System.Console.WriteLine("ActivityCourseListViewModel Search at All Bundle Start in " + stopWatch.Elapsed.ToString() + " - " + aCatalogSearchText);
                        var _counter = 0;
                        foreach (var bundleData in _bundleDataList)
                        {
                            _counter += 1;
                            System.Console.WriteLine("ActivityCourseListViewModel Search at Bundle Start in " + stopWatch.Elapsed.ToString() + " - " + _counter.ToString());
                            // One child-section fetch per bundle per search, so the cost grows
                            // with the number of bundles in the filtered list.
                            List<ActivitySectionAndListData> childSectionList = ActivitySectionAndListData.GetActivityChildSections(CurrentUser.UserID, bundleData);
                            System.Console.WriteLine("ActivityCourseListViewModel Search AllChild in Bundle Get in " + stopWatch.Elapsed.ToString() + " - " + _counter.ToString());
                            foreach (var childSection in childSectionList)
                            {
                                System.Console.WriteLine("ActivityCourseListViewModel Search AllChild Bundle Start at " + stopWatch.Elapsed.ToString() + " - " + _counter.ToString());
                                List<ActivitySectionAndListData.ActivityData> _bundleActivityDataList = childSection.ActivityDataList.Where(x => x.LearningActivity.Title.ToLower().Contains(CatalogSearchText)).ToList();
                                System.Console.WriteLine("ActivityCourseListViewModel Search AllChild Bundle Finish at " + stopWatch.Elapsed.ToString() + " - " + _counter.ToString());
                                if (_bundleActivityDataList.Count > 0)
                                {
                                    // The ID list is rebuilt for each child section, so it covers
                                    // direct matches and children added from earlier bundles. For
                                    // example, activity 42 matching directly and again inside a
                                    // bundle appears once.
                                    var _catalogSearchDataIDList = _searchResultList.Select(x => x.LearningActivityID).ToList();
                                    List<ActivitySectionAndListData.ActivityData> _bundleActivityRemainingDataList = _bundleActivityDataList.Where(x => !_catalogSearchDataIDList.Contains(x.LearningActivityID)).ToList();
                                    _searchResultList.AddRange(_bundleActivityRemainingDataList);
                                }
                                System.Console.WriteLine("ActivityCourseListViewModel Search AllChild Bundle AddToList Finish at " + stopWatch.Elapsed.ToString() + " - " + _counter.ToString());
                            }
                            System.Console.WriteLine("ActivityCourseListViewModel Search at Bundle Finish in " + stopWatch.Elapsed.ToString() + " - " + _counter.ToString());
                        }
                    }
                    System.Console.WriteLine("ActivityCourseListViewModel Search at All Bundle Finish in " + stopWatch.Elapsed.ToString() + " - " + aCatalogSearchText);
                    System.Console.WriteLine("_catalogSearchDataList Count: " + _searchResultList.Count + " - " + aCatalogSearchText);
                    if (_searchResultList.Count > 0)
                    {
                        // The section is cloned so the source section keeps its full activity
                        // list. The clone gets only the matches and then RecalculateCourseCount,
                        // unlike the filter methods, which copy CompletedCourseCount.
                        var _searchGroup = courseSection.Clone();
                        _searchGroup.ActivityDataList = _searchResultList;
                        _searchGroup.RecalculateCourseCount();
                        CatalogSearchResultList.Add(_searchGroup);
                    }
                }
                System.Console.WriteLine("ActivityCourseListViewModel Create CatalogSearchResultList in " + stopWatch.Elapsed.ToString() + " - " + aCatalogSearchText);
            }
            else
            {
                // Same list object as FilteredCourseList, so SortSearchCourse on this result
                // reorders the main list's sections too.
                CatalogSearchResultList = FilteredCourseList;
                System.Console.WriteLine("ActivityCourseListViewModel Query Null or Empty Return FilteredCourseList in " + stopWatch.Elapsed.ToString() + " - " + aCatalogSearchText);
            }

            System.Console.WriteLine(m_countExecute.ToString() + " ActivityCourseListViewModel PerformSearch Time Stop " + stopWatch.Elapsed.ToString() + " - " + aCatalogSearchText);
            stopWatch.Stop();
            System.Console.WriteLine("ActivityCourseListViewModel CatalogSearchResultList Count: " + CatalogSearchResultList.Count + " - " + aCatalogSearchText);
            System.Console.WriteLine(m_countExecute.ToString() + "--------------------------------------------------");
            // Search results start unfiltered. The caller applies ApplySearchCourseListFilter
            // separately if needed.
            FilteredCatalogSearchResultList = CatalogSearchResultList;
            return FilteredCatalogSearchResultList;
        }
    }
}
