/*
 * Shows a user's courses as a list inside a fragment hosted by ActivityCourseListView, with a
 * debounced search box that swaps that list for a separate result list. Instance packs the user,
 * catalog type and optional search option into the arguments bundle. OnCreate turns them into an
 * ActivityCourseListViewModel, and OnCreateView builds both RecyclerViews from its filtered course
 * list. RefreshFragmentData reloads the data on later resumes and whenever a scheduled data sync
 * completes. Typing restarts a static 500 ms timer that raises PerformSearch, and
 * HandlePerformSearch runs the view model search on the timer's thread under a static mutex,
 * posting view changes to the main thread. The visibility of the course list, result list,
 * instruction text, spinner and cancel button records which mode is on screen, and the refresh and
 * search code read it back to decide which adapter to update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Timers;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using MelviTec.InterfaceModel;
using MelviTec.ViewModel;
using static MelviTec.ViewModel.ActivityCourseCatalogViewModel;

namespace MelviTec.DroidXCore
{
    public class ActivityCourseListFragment : Fragment, SearchView.IOnQueryTextListener, View.IOnFocusChangeListener, AbsListView.IOnScrollListener
    {
        #region properties

        #region member variables

        /// <summary>
        /// Makes the first RefreshFragmentData call (from the first OnResume) do nothing, because
        /// OnCreateView has just built the list from the view model created in OnCreate; every
        /// later call reloads.
        /// </summary>
        private bool m_isFirstLoad = true;

        private CourseCatalogType m_catalogType;

        /// <summary>
        /// Set in OnCreate from the hosting activity; the click handlers compare it with
        /// AppDelegateBase.CurrentActivity.
        /// </summary>
        private ActivityCourseListView m_parentActivity;
        private LinearLayout m_courseListContainer;

        SwipeRefreshLayout m_swipeRefreshLayout;
        RecyclerView m_courseActivityRV;
        RecyclerView.LayoutManager m_courseActivityRVLayoutManager;
        CourseListRVAdapter m_courseActivityRVAdapter;
        TextView m_NoCourseTV;

        SearchView m_course_searchview;
        Button m_cancelBtn;
        LinearLayout m_searchResultView;
        ProgressBar m_progressbar_search;
        TextView m_searchInstructionTV;

        RecyclerView m_searchResultRV;
        RecyclerView.LayoutManager m_searchResultRVLayoutManager;
        CourseListRVAdapter m_searchResultRVAdapter;

        /// <summary>
        /// Static, so it is shared by every instance of this fragment; it lets only one
        /// HandlePerformSearch body run at a time when timer callbacks overlap.
        /// </summary>
        static System.Threading.Mutex m_performSearchLock = new System.Threading.Mutex();

        /// <summary>
        /// Set to true by the cancel button and back to false when a focused search starts.
        /// </summary>
        bool m_cancelSearchClicked = false;
        /// <summary>
        /// Static debounce timer shared by all instances; null when no search is pending, which
        /// OnScrollStateChanged uses to tell whether a search is about to run.
        /// </summary>
        static Timer timer;

        /// <summary>
        /// HandlePerformSearch does its work only when the query differs from this value.
        /// </summary>
        private string m_currentKeyword;
        private int m_userID;
        private int m_searchCriteriaOptionID;

        #endregion

        public ActivityCourseListViewModel ViewModel { get; private set; }

        /// <summary>
        /// The views and adapters are exposed read-only; CourseActivityRVAdapter and
        /// SearchResultRVAdapter stay null until their first list is built.
        /// </summary>
        public RecyclerView CourseActivityRV { get { return m_courseActivityRV; } }
        public CourseListRVAdapter CourseActivityRVAdapter { get { return m_courseActivityRVAdapter; } }

        public TextView SearchInstructionTV { get { return m_searchInstructionTV; } }
        public RecyclerView SearchResultRV { get { return m_searchResultRV; } }
        public CourseListRVAdapter SearchResultRVAdapter { get { return m_searchResultRVAdapter; } }

        /// <summary>
        /// Carries the query text captured when the debounce timer was started.
        /// </summary>
        public class PerformSearchEventArgs : EventArgs
        {
            public string QuerySearch { get; set; }

            public PerformSearchEventArgs(string aQuerySearch)
            {
                this.QuerySearch = aQuerySearch;
            }
        }
        /// <summary>
        /// Raised from the debounce timer's Elapsed handler, so handlers run on a thread-pool
        /// thread rather than the UI thread; OnQueryTextChange keeps HandlePerformSearch subscribed
        /// exactly once.
        /// </summary>
        public event EventHandler<PerformSearchEventArgs> PerformSearch;

        #endregion

        #region public methods

        /// <summary>
        /// This builds the fragment's arguments. When DoCourseCatalog is set, the catalog type is
        /// passed through unchanged, and searchCriteriaOptionID is stored only when it has a value.
        /// When DoCourseCatalog is not set, every type except Favorites is stored as MyCourses.
        /// CreateViewModel reads these keys back.
        /// </summary>
        public static ActivityCourseListFragment Instance(int aUserID, CourseCatalogType aCourseCatalogType, int? aSearchCriteriaOptionID = null)
        {
            ActivityCourseListFragment fragment = new ActivityCourseListFragment();

            var args = new Bundle();

            if (AppConfig.DoCourseCatalog)
            {
                if (aSearchCriteriaOptionID != null)
                {
                    args.PutInt("userID", aUserID);
                    args.PutString("courseCatalogType", aCourseCatalogType.ToString());
                    args.PutInt("searchCriteriaOptionID", aSearchCriteriaOptionID.Value);
                }
                else if (aSearchCriteriaOptionID == null)
                {
                    args.PutInt("userID", aUserID);
                    args.PutString("courseCatalogType", aCourseCatalogType.ToString());
                }
            }
            else
            {
                if (aCourseCatalogType == CourseCatalogType.Favorites)
                {
                    args.PutInt("userID", aUserID);
                    args.PutString("courseCatalogType", aCourseCatalogType.ToString());
                }
                else
                {
                    args.PutInt("userID", aUserID);
                    args.PutString("courseCatalogType", CourseCatalogType.MyCourses.ToString());
                }

            }

            // The bundle goes into Arguments so CreateViewModel can read it, including when the
            // system recreates the fragment.
            fragment.Arguments = args;

            return fragment;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Rebuilds the view model from the arguments written by Instance; it must run before
        /// OnCreateView, which reads ViewModel straight away.
        /// </summary>
        private void CreateViewModel()
        {
            if (Arguments != null)
            {
                if(AppConfig.DoCourseCatalog)
                {
                    // Bundle.GetInt returns 0 for a missing key, so an option ID of 0 is handled
                    // the same as no option: Instance(7, Catalog, 0) stores 0 and the two-argument
                    // constructor is used here.
                    if (Arguments.GetInt("searchCriteriaOptionID") != 0)
                    {
                        // Enum.Parse throws if the stored string is missing or is not a
                        // CourseCatalogType name, so the arguments must come from Instance.
                        CourseCatalogType _courseCatalogType = (CourseCatalogType)Enum.Parse(typeof(CourseCatalogType), Arguments.GetString("courseCatalogType"));
                        ViewModel = new ActivityCourseListViewModel(Arguments.GetInt("userID"), _courseCatalogType, Arguments.GetInt("searchCriteriaOptionID"));
                    }
                    else
                    {
                        CourseCatalogType _courseCatalogType = (CourseCatalogType)Enum.Parse(typeof(CourseCatalogType), Arguments.GetString("courseCatalogType"));
                        ViewModel = new ActivityCourseListViewModel(Arguments.GetInt("userID"), _courseCatalogType);
                    }
                }
                else
                {
                    CourseCatalogType _courseCatalogType = (CourseCatalogType)Enum.Parse(typeof(CourseCatalogType), Arguments.GetString("courseCatalogType"));
                    if (_courseCatalogType == CourseCatalogType.Favorites)
                    {
                        ViewModel = new ActivityCourseListViewModel(Arguments.GetInt("userID"), _courseCatalogType);
                    }
                    else
                    {
                        // Every non-Favorites type was already stored as MyCourses by Instance, so
                        // only the user ID is passed here.
                        ViewModel = new ActivityCourseListViewModel(Arguments.GetInt("userID"));
                    }
                }
            }
            else
            {
                // A fragment created without Instance has no Arguments and fails here during
                // OnCreate.
                throw new Exception("Need Arguments to create ActivityCourseListViewModel");
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The cast throws if the fragment is hosted by any other activity type.
            m_parentActivity = (ActivityCourseListView)Activity;

            CreateViewModel();
        }

        public override void OnResume()
        {
            base.OnResume();

            // On the first resume this only clears m_isFirstLoad, because OnCreateView has already
            // filled the list.
            RefreshFragmentData();

            // The subscription here and the removal in OnPause must stay paired: each extra
            // subscription would refresh the fragment again per sync, and a paused fragment would
            // otherwise keep reacting to syncs.
            SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;

            if (!AppConfig.DoCourseCatalog)
            {
                MelviTec.AppDelegateBase.Instance.DisplayUnreadMobileMessages();
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
        }

        /// <summary>
        /// The sync event may arrive on any thread, so the refresh, which touches views, is
        /// marshalled to the main thread.
        /// </summary>
        void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        {
            Utility.InvokeOnMainThread(() =>
            {
                RefreshFragmentData();
            });
        }

        /// <summary>
        /// Reloads the view model and shows either the list or the empty-state message. It runs
        /// only after the first load: later resumes and sync completions.
        /// </summary>
        public void RefreshFragmentData()
        {
            if (!m_isFirstLoad)
            {
                ViewModel.RefreshData();
                // Sums the activity counts over all sections. For example, sections holding 0, 0
                // and 3 activities give 3, so the list is shown; all empty sections give 0 and the
                // message is shown.
                if (ViewModel.FilteredCourseList.Select(x => x.ActivityDataListCount).Sum() > 0)
                {
                    // The adapter may not exist yet if OnCreateView found no activities, so it is
                    // created and wired here the first time data appears.
                    if (m_courseActivityRVAdapter == null)
                    {
                        m_courseActivityRVAdapter = new CourseListRVAdapter(this, ViewModel.FilteredCourseList, this.ViewModel.ActivityProgressDataList);
                        m_courseActivityRVAdapter.ItemClicked += HandleAssetClicked;
                        m_courseActivityRV.SetAdapter(m_courseActivityRVAdapter);
                    }
                    m_swipeRefreshLayout.Visibility = ViewStates.Visible;
                    m_NoCourseTV.Visibility = ViewStates.Gone;
                    // Only the list currently on screen is updated. While search results are
                    // visible they are refreshed from FilteredCatalogSearchResultList, not from
                    // the last typed search.
                    if (m_courseActivityRVAdapter != null && m_courseActivityRV.Visibility == ViewStates.Visible)
                    {
                        m_courseActivityRVAdapter.UpdateData(this.ViewModel.FilteredCourseList, this.ViewModel.ActivityProgressDataList);
                    }
                    else if (m_searchResultRVAdapter != null && m_searchResultRV.Visibility == ViewStates.Visible)
                    {
                        m_searchResultRVAdapter.UpdateData(this.ViewModel.FilteredCatalogSearchResultList, this.ViewModel.ActivityProgressDataList);
                    }
                }
                else
                {
                    m_swipeRefreshLayout.Visibility = ViewStates.Gone;
                    m_searchResultRV.Visibility = ViewStates.Gone;
                    m_NoCourseTV.Visibility = ViewStates.Visible;
                    // Without a catalog, or with catalog type MyCourses, the message reports that the
                    // user has no course access. Otherwise it reports that no course was found.
                    if (!ViewModel.HasCatalog || ViewModel.CatalogType == CourseCatalogType.MyCourses)
                    {
                        m_NoCourseTV.Text = LanguageManager.LocalizedInstruction.DontHaveAccessToAnyCourse;
                    }
                    else
                    {
                        m_NoCourseTV.Text = LanguageManager.LocalizedWord.NoCourseFound;
                    }
                }

                // Stops the pull-to-refresh spinner started by a swipe, since a swipe ends in a
                // sync whose completion calls this method.
                m_swipeRefreshLayout.Refreshing = false;

                // Reapplies the current localized button text and search hint each time data is
                // reloaded.
                m_cancelBtn.Text = LanguageManager.LocalizedButton.Cancel;
                m_course_searchview.SetQueryHint(ViewModel.SearchBarPlaceholder);
            }

            m_isFirstLoad = false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflates without attaching, as the fragment framework adds the returned view to the
            // container itself.
            View view = inflater.Inflate(Resource.Layout.FragmentCourseList, container, false);
            m_courseListContainer = view.FindViewById<LinearLayout>(Resource.Id.course_list_container);
            m_course_searchview = view.FindViewById<SearchView>(Resource.Id.activitylist_searchview);
            m_cancelBtn = view.FindViewById<Button>(Resource.Id.cancel_btn);

            m_swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.activitylist_swiperefresh);
            m_courseActivityRV = view.FindViewById<RecyclerView>(Resource.Id.activitycourse_rv);
            // Both RecyclerViews get vertical dividers and their own LinearLayoutManager, as a
            // layout manager cannot be shared between them.
            m_courseActivityRV.AddItemDecoration(new DividerItemDecoration(this.Activity, DividerItemDecoration.Vertical));
            m_courseActivityRVLayoutManager = (RecyclerView.LayoutManager)new LinearLayoutManager(this.Activity);
            m_courseActivityRV.SetLayoutManager(m_courseActivityRVLayoutManager);
            
            m_NoCourseTV = view.FindViewById<TextView>(Resource.Id.no_course_tv);

            m_searchResultView = view.FindViewById<LinearLayout>(Resource.Id.search_result_view);
            m_progressbar_search = view.FindViewById<ProgressBar>(Resource.Id.progressbar_search);
            m_searchInstructionTV = view.FindViewById<TextView>(Resource.Id.search_instruction_tv);

            m_searchResultRV = view.FindViewById<RecyclerView>(Resource.Id.search_result_rv);
            m_searchResultRV.AddItemDecoration(new DividerItemDecoration(this.Activity, DividerItemDecoration.Vertical));
            m_searchResultRVLayoutManager = (RecyclerView.LayoutManager)new LinearLayoutManager(this.Activity);
            m_searchResultRV.SetLayoutManager(m_searchResultRVLayoutManager);
            
            // The course adapter exists only once there is at least one activity (here or at a
            // later refresh). Code that reaches it through CourseActivityRVAdapter must allow for null.
            if (ViewModel.FilteredCourseList.Select(x => x.ActivityDataListCount).Sum() > 0)
            {
                m_courseActivityRVAdapter = new CourseListRVAdapter(this, ViewModel.FilteredCourseList, this.ViewModel.ActivityProgressDataList);
                m_courseActivityRV.SetAdapter(m_courseActivityRVAdapter);
            }
            else
            {
                m_swipeRefreshLayout.Visibility = ViewStates.Gone;
                m_searchResultRV.Visibility = ViewStates.Gone;
                m_NoCourseTV.Visibility = ViewStates.Visible;
                if (!ViewModel.HasCatalog || ViewModel.CatalogType == CourseCatalogType.MyCourses)
                {
                    m_NoCourseTV.Text = LanguageManager.LocalizedInstruction.DontHaveAccessToAnyCourse;
                }
                else
                {
                    m_NoCourseTV.Text = LanguageManager.LocalizedWord.NoCourseFound;
                }
            }

            // Removing the handler before adding it keeps a single subscription, so each tap on a
            // list item is handled once.
            if (m_courseActivityRVAdapter != null)
            {
                m_courseActivityRVAdapter.ItemClicked -= HandleAssetClicked;
                m_courseActivityRVAdapter.ItemClicked += HandleAssetClicked;
            }

            m_course_searchview.SetQueryHint(ViewModel.SearchBarPlaceholder);
            // The search view does not take focus by itself; search mode starts only when the user
            // taps it, which triggers OnFocusChange.
            m_course_searchview.Focusable = false;
            m_course_searchview.SetOnQueryTextListener(this);
            m_course_searchview.SetOnQueryTextFocusChangeListener(this);

            m_cancelBtn.Visibility = ViewStates.Gone;
            m_cancelBtn.Text = LanguageManager.LocalizedButton.Cancel;

            // Unsubscribing first means repeated OnCreateView calls on the same fragment do not
            // stack click or refresh handlers.
            m_cancelBtn.Click -= HandleCancelClicked;
            m_cancelBtn.Click += HandleCancelClicked;

            m_swipeRefreshLayout.Refresh -= HandleSwipteToRefresh;
            m_swipeRefreshLayout.Refresh += HandleSwipteToRefresh;

            // Search is offered only for the user's own courses or when there is no catalog; other
            // catalog types hide the search box.
            if (ViewModel.HasCatalog && ViewModel.CatalogType != CourseCatalogType.MyCourses)
            {
                m_course_searchview.Visibility = ViewStates.Gone;
            }

            return view;
        }

        /// <summary>
        /// Leaves search mode: it hides the instruction text, cancel button, result list and
        /// spinner and shows the course list again. The typed query stays in the search view.
        /// </summary>
        void HandleCancelClicked(object sender, EventArgs e)
        {
            // Set before the views change and cleared in HandlePerformSearch when a new focused
            // search begins.
            m_cancelSearchClicked = true;

            if (m_searchInstructionTV.Visibility != ViewStates.Gone)
            {
                m_searchInstructionTV.Text = LanguageManager.LocalizedInstruction.Search;
                m_searchInstructionTV.Visibility = ViewStates.Gone;
            }
            
            if(m_cancelBtn.Visibility != ViewStates.Gone)
            {
                m_cancelBtn.Visibility = ViewStates.Gone;
            }

            if (m_searchResultRV.Visibility != ViewStates.Gone)
            {
                m_searchResultRV.Visibility = ViewStates.Gone;
            }

            // Making the course list Visible also makes a search result that is still being posted
            // be discarded, since HandlePerformSearch shows results only while the course list is
            // not Visible.
            if (m_courseActivityRV.Visibility != ViewStates.Visible)
            {
                m_courseActivityRV.Visibility = ViewStates.Visible;
            }
            
            if (m_progressbar_search.Visibility != ViewStates.Gone)
            {
                m_progressbar_search.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Starts a forced sync (second argument true). The refresh spinner stays on until
        /// RefreshFragmentData sets Refreshing to false.
        /// </summary>
        async void HandleSwipteToRefresh(object sender, EventArgs e)
        {
            await SyncManager.PerformScheduledDataSync(this.ViewModel.CurrentUser, true);


        }

        void HandleAssetClicked(object sender, CourseListRVAdapter.ItemClickedEventArgs e)
        {
            // Taps are ignored while another activity is current, so a tap arriving during a
            // screen change does not open an item.
            if (AppDelegateBase.CurrentActivity == m_parentActivity)
            {
                // The tapped row's adapter position selects the item from the course adapter,
                // which the view model then opens.
                this.ViewModel.HandleItemClicked(m_courseActivityRVAdapter.Item(m_courseActivityRV.GetChildAdapterPosition(e.Holder)));
            }
        }

        /// <summary>
        /// Debounces typing: each change stops and drops the pending timer and starts a fresh
        /// one-shot timer holding this text. Typing "a", "ab" and "abc" less than 500 ms apart
        /// searches only for "abc".
        /// </summary>
        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }

            timer = new System.Timers.Timer(500);  // 500 milliseconds sample rate
            timer.AutoReset = false;  // Makes it fire only once each time Start() is called

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the search and its
            // handler run off the UI thread.
            timer.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                if (this.PerformSearch != null)
                {
                    this.PerformSearch(this, new PerformSearchEventArgs(newText));
                }
            };
            
            timer.Start();


            // The handler is attached on first use, and the unsubscribe-then-subscribe keeps it
            // attached once no matter how many keystrokes arrive.
            PerformSearch -= HandlePerformSearch;
            PerformSearch += HandlePerformSearch;

            // Returning false lets the SearchView apply its default handling.
            return false;
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string query)
        {
            // Submit does nothing here; searches run only through the debounce timer.
            return false;
        }

        /// <summary>
        /// Runs on the timer thread. It clears the static timer, then under the mutex either shows
        /// the search instructions (empty query) or runs the view model search and shows its
        /// results. View changes are posted to the main thread.
        /// </summary>
        void HandlePerformSearch(object sender, PerformSearchEventArgs e)
        {
            // Setting timer to null tells OnScrollStateChanged that no search is pending any
            // longer.
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }

            string newText = e.QuerySearch;

            // WaitOne and ReleaseMutex are called on the same thread in try/finally, which a Mutex
            // requires because it is owned by the thread that acquired it.
            m_performSearchLock.WaitOne();
            try
            {
            // Nothing is done if the text equals m_currentKeyword. A search box without focus also
            // skips the search, but the spinner is still hidden below.
            if (m_currentKeyword != newText)
            {
                if (m_course_searchview.HasFocus)
                {
                    m_cancelSearchClicked = false;

                    #region when keyword is empty

                    // An empty query returns to the instruction screen. The course list is set
                    // Invisible rather than Gone, so it keeps its layout space and the
                    // result-posting check below treats it as hidden.
                    if (String.IsNullOrEmpty(e.QuerySearch))
                    {
                        Utility.InvokeOnMainThread(() =>
                        {
                            if (m_searchInstructionTV.Visibility != ViewStates.Visible)
                            {
                                // Turns the two-character sequence backslash-n in the localized
                                // text into real line breaks.
                                m_searchInstructionTV.Text = LanguageManager.LocalizedInstruction.Search.Replace("\\n", "\n");
                                m_searchInstructionTV.Visibility = ViewStates.Visible;

                                m_cancelBtn.Visibility = ViewStates.Visible;
                            }
                            
                            if (m_searchResultRV.Visibility != ViewStates.Gone)
                            {
                                m_searchResultRV.Visibility = ViewStates.Gone;
                            }

                            if (m_courseActivityRV.Visibility != ViewStates.Invisible)
                            {
                                m_courseActivityRV.Visibility = ViewStates.Invisible;
                            }
                        });
                    }

                    #endregion
                    #region when the keyword is not empty

                    else
                    {
                        // Before searching, hides the other views and shows the spinner.
                        Utility.InvokeOnMainThread(() =>
                        {
                            if (!String.IsNullOrEmpty(e.QuerySearch))
                            {
                                if (m_searchInstructionTV.Visibility != ViewStates.Gone)
                                {
                                    m_searchInstructionTV.Visibility = ViewStates.Gone;
                                }

                                if (m_searchResultRV.Visibility != ViewStates.Gone)
                                {
                                    m_searchResultRV.Visibility = ViewStates.Gone;
                                }

                                if (m_courseActivityRV.Visibility != ViewStates.Gone)
                                {
                                    m_courseActivityRV.Visibility = ViewStates.Gone;
                                }

                                m_progressbar_search.Visibility = ViewStates.Visible;
                            }
                        });

                        // The search runs on this background thread, holding the mutex, so the UI
                        // stays responsive while it works.
                        List<ActivitySectionAndListData> _searchResult = this.ViewModel.PerformSearch(e.QuerySearch);
                        System.Console.WriteLine("_searchResult: " + _searchResult.Count.ToString() + " - " + e.QuerySearch);

                        Utility.InvokeOnMainThread(() =>
                        {
                            // Results are shown only if the course list is still hidden. If cancel
                            // made it Visible during the search, the results are dropped.
                            if (m_courseActivityRV.Visibility != ViewStates.Visible)
                            {
                                if (_searchResult.Count > 0)
                                {
                                    // create and update adapter
                                    if (m_searchResultRV.Visibility != ViewStates.Visible)
                                    {
                                        m_searchResultRV.Visibility = ViewStates.Visible;
                                    }

                                    if (m_courseActivityRV.Visibility != ViewStates.Invisible)
                                    {
                                        m_courseActivityRV.Visibility = ViewStates.Invisible;
                                    }
                                    // The result adapter is created on the first non-empty result
                                    // and reused afterwards through UpdateData.
                                    if (m_searchResultRVAdapter == null)
                                    {
                                        m_searchResultRVAdapter = new CourseListRVAdapter(this, _searchResult, this.ViewModel.ActivityProgressDataList);
                                        m_searchResultRV.SetAdapter(m_searchResultRVAdapter);
                                    }
                                    else
                                    {
                                        m_searchResultRVAdapter.UpdateData(_searchResult, this.ViewModel.ActivityProgressDataList);
                                    }

                                    // Removing and re-adding the click handler keeps one
                                    // subscription across repeated searches.
                                    if (m_searchResultRVAdapter != null)
                                    {
                                        m_searchResultRVAdapter.ItemClicked -= HandleSearchResultClicked;
                                        m_searchResultRVAdapter.ItemClicked += HandleSearchResultClicked;
                                    }

                                    System.Console.WriteLine("m_searchResultListView: " + m_searchResultRVAdapter.ItemCount.ToString() + " - " + e.QuerySearch);
                                    System.Console.WriteLine("m_searchResultListView: " + _searchResult?.ToString() + " - " + e.QuerySearch);
                                    System.Console.WriteLine("m_searchResultListView: " + this.ViewModel.ActivityProgressDataList.Count.ToString() + " - " + e.QuerySearch);
                                }
                                else
                                {
                                    // An empty result reuses the instruction text view to show the
                                    // no-course message in place of the list.
                                    m_searchInstructionTV.Text = LanguageManager.LocalizedWord.NoCourseFound;
                                    if (m_searchInstructionTV.Visibility != ViewStates.Visible)
                                    {
                                        m_searchInstructionTV.Visibility = ViewStates.Visible;
                                    }

                                    if (m_searchResultRV.Visibility != ViewStates.Gone)
                                    {
                                        m_searchResultRV.Visibility = ViewStates.Gone;
                                    }

                                    if (m_courseActivityRV.Visibility != ViewStates.Invisible)
                                    {
                                        m_courseActivityRV.Visibility = ViewStates.Invisible;
                                    }
                                }
                            }
                        });
                    }

                    #endregion
                }

                // Hides the spinner after the result post has been queued, including when the
                // search box had lost focus.
                Utility.InvokeOnMainThread(() =>
                {
                    if (m_progressbar_search.Visibility != ViewStates.Gone)
                    {
                        m_progressbar_search.Visibility = ViewStates.Gone;
                    }
                });

            }
            }
            finally
            {
                m_performSearchLock.ReleaseMutex();
            }

        }

        /// <summary>
        /// Like HandleAssetClicked, but resolves the tapped row through the search result adapter,
        /// so the item comes from the latest search results.
        /// </summary>
        void HandleSearchResultClicked(object sender, CourseListRVAdapter.ItemClickedEventArgs e)
        {
            if (AppDelegateBase.CurrentActivity == m_parentActivity)
            {
                this.ViewModel.HandleItemClicked(m_searchResultRVAdapter.Item(m_searchResultRV.GetChildAdapterPosition(e.Holder)));
            }
        }

        /// <summary>
        /// Gaining focus with an empty query enters search mode: instructions and cancel are shown
        /// and the course list is made Invisible. Focus with text already typed, or losing focus,
        /// changes nothing.
        /// </summary>
        void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
        {
            if (hasFocus && string.IsNullOrEmpty(m_course_searchview.Query))
            {
                if (m_searchInstructionTV.Visibility != ViewStates.Visible)
                {
                    m_searchInstructionTV.Text = LanguageManager.LocalizedInstruction.Search;
                    m_searchInstructionTV.Visibility = ViewStates.Visible;

                    m_cancelBtn.Visibility = ViewStates.Visible;
                }

                if (m_searchResultRV.Visibility != ViewStates.Gone)
                {
                    m_searchResultRV.Visibility = ViewStates.Gone;
                }

                if (m_courseActivityRV.Visibility != ViewStates.Invisible)
                {
                    m_courseActivityRV.Visibility = ViewStates.Invisible;
                }
            }
        }

        void AbsListView.IOnScrollListener.OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
        }

        /// <summary>
        /// When the user starts dragging a list and no debounced search is pending, focus leaves
        /// the search box; a pending timer keeps focus so that HandlePerformSearch's focus check
        /// still passes.
        /// </summary>
        void AbsListView.IOnScrollListener.OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
        {
            System.Console.WriteLine("Listview onScroll: " + scrollState.ToString());
            if (scrollState == ScrollState.TouchScroll && timer == null)
            {
                m_course_searchview.ClearFocus();
            }
        }

        #endregion
    }
}
