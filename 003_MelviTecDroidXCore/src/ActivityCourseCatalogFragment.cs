/*
 * Shows a course catalog screen as a grid of colored tiles, plus a search box whose results
 * replace the grid with a list. OnCreate takes the hosting ActivityCourseCatalogView and its view
 * model. OnCreateView inflates the layout and builds the tiles through LoadCatalogList. OnResume
 * refreshes data, re-enables the tiles and listens for scheduled sync completion until OnPause.
 * Each keystroke restarts a 500 ms one-shot timer; when it fires on a timer thread it raises
 * PerformSearch, whose handler runs the view-model search under a static mutex and posts every
 * view change back to the main thread. The cancel, focus and search handlers switch the grid,
 * instruction text, cancel button, spinner and result list between tile, instruction, searching
 * and result states.
 */
using System;
using System.Threading;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Graphics;
using AndroidX.CardView.Widget;
using System.Collections.Generic;
using MelviTec.ViewModel;
using MelviTec.InterfaceModel;
using MelviTec;
using AndroidX.ViewPager.Widget;
using AndroidX.GridLayout.Widget;
using Android.Media;
using Google.Android.Material.Tabs;
using Android.Content.Res;
using AndroidX.RecyclerView.Widget;
using Plugin.Connectivity;

using FragmentListener = Android.App.FragmentManager.IOnBackStackChangedListener;
using GridLayout = AndroidX.GridLayout.Widget.GridLayout;
using Timer = System.Timers.Timer;
using Android.Content;
using System.Timers;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Acts as its own query-text, focus and scroll listener, so the SearchView and list callbacks
    /// arrive at the explicit interface members below.
    /// </summary>
    public class ActivityCourseCatalogFragment : Android.App.Fragment, Android.Widget.SearchView.IOnQueryTextListener, View.IOnFocusChangeListener, AbsListView.IOnScrollListener
    {
        /// <summary>
        /// Same view model instance the hosting activity owns, assigned in OnCreate; it is null
        /// before then.
        /// </summary>
        public ActivityCourseCatalogViewModel ViewModel { get; private set; }

        GridLayout m_coursecatalog_GridLayout = null;

        public GridLayout Coursecatalog_GridLayout
        {
             get { return m_coursecatalog_GridLayout; }
        }

        /// <summary>
        /// One tile per entry of ViewModel.CatalogGridDataList, rebuilt by each LoadCatalogList;
        /// EnableAllTiles and DisableAllTiles walk it, so it must exist before either runs.
        /// </summary>
        List<CatalogPartContainer> m_catalogPartContainerList = null;
        Android.Widget.SearchView m_coursecatalog_searchview = null;

        Button m_cancelBtn = null;
        ProgressBar m_progressbar_search = null;
        TextView m_searchInstructionTV = null;
        AndroidX.RecyclerView.Widget.RecyclerView m_searchResultRV = null;

        public AndroidX.RecyclerView.Widget.RecyclerView SearchResultRV
        {
            get { return m_searchResultRV; }
        }
        
        AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager m_searchResultRVLayoutManager = null;
        /// <summary>
        /// Stays null until the first search with results, and a new adapter replaces it for each
        /// later result set; RefreshFragmentData tests it for null.
        /// </summary>
        CourseListRVAdapter m_searchResultRVAdapter = null;

        /// <summary>
        /// Pending debounce timer, static so every instance of this fragment shares it; null means
        /// no search is waiting to fire.
        /// </summary>
        static Timer timer;
        /// <summary>
        /// Static mutex that lets only one HandlePerformSearch run at a time, across timer threads
        /// and fragment instances.
        /// </summary>
        static Mutex m_performSearchLock = new Mutex();
        ActivityCourseCatalogView m_parentActivity;

        /// <summary>
        /// Compared with each finished search keyword in HandlePerformSearch; search work runs only
        /// when the two differ.
        /// </summary>
        string m_currentKeyword = null;

        /// <summary>
        /// Adapter index of the first visible search result when a result was tapped, used by
        /// RefreshFragmentData to scroll back.
        /// </summary>
        int m_firstVisibleSearchListBeforeNavigateToActivityDetail = 0;
        /// <summary>
        /// Set by HandleCancelClicked and cleared when a focused search starts.
        /// </summary>
        bool m_cancelSearchClicked = false;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The cast throws InvalidCastException unless the hosting activity is an
            // ActivityCourseCatalogView; OnCreateView and LoadCatalogList rely on m_parentActivity
            // being set here.
            m_parentActivity = (ActivityCourseCatalogView)this.Activity;
            ViewModel = m_parentActivity.ViewModel;

        }

        public override void OnResume()
        {
            base.OnResume();

            RefreshFragmentData();
            // EnableAllTiles undoes the DisableAllTiles done when a tile was tapped, so coming
            // back to this screen makes the tiles usable again.
            EnableAllTiles();
            // Subscribed here and removed in OnPause, so the handler fires only while the fragment
            // is resumed and is never attached twice.
            SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;

            MelviTec.AppDelegateBase.Instance.DisplayUnreadMobileMessages();
        }

        public override void OnPause()
        {
            base.OnPause();
            SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
        }

        void HandleScheduledDataSyncCompleted (object sender, EventArgs e)
        {
            // Goes through Utility.InvokeOnMainThread because the refresh touches views, whatever
            // thread raises the sync event.
            Utility.InvokeOnMainThread (()=> {
                this.RefreshFragmentData ();
                this.EnableAllTiles ();
            });
        }

        /// <summary>
        /// Makes only the first RefreshFragmentData skip ViewModel.RefreshData; every later call
        /// reloads.
        /// </summary>
        private bool m_isFirstLoad = true;

        /// <summary>
        /// Reloads view-model data except on the first call. When the result list is showing, it
        /// pushes the view model's current search results and progress data into the existing
        /// adapter and scrolls back to the saved position.
        /// </summary>
        public void RefreshFragmentData()
        {
            if (!m_isFirstLoad)
            {
                ViewModel.RefreshData();
            }

            if (m_searchResultRVAdapter != null && m_searchResultRV.Visibility == ViewStates.Visible)
            {
                m_searchResultRVAdapter.UpdateData (ViewModel.CatalogSearchResultList, ViewModel.ActivityProgressDataList);
                // Scrolls only while the saved index is still in range: with 12 saved and 8 items
                // after the update, no scroll happens.
                if (m_firstVisibleSearchListBeforeNavigateToActivityDetail < m_searchResultRVAdapter.ItemCount)
                {
                    m_searchResultRV.SmoothScrollToPosition(m_firstVisibleSearchListBeforeNavigateToActivityDetail);
                }
            }

            m_isFirstLoad = false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.ActivityCourseCatalogFragmentLayout, container, false);

            this.m_coursecatalog_searchview = view.FindViewById<Android.Widget.SearchView> (Resource.Id.coursecatalog_searchview);
            m_coursecatalog_searchview.SetQueryHint(ViewModel.SearchBarPlaceholder);
            m_coursecatalog_searchview.Focusable = false;
            // This fragment receives both text changes and focus changes of the query field.
            m_coursecatalog_searchview.SetOnQueryTextListener(this);
            m_coursecatalog_searchview.SetOnQueryTextFocusChangeListener(this);

            m_cancelBtn = view.FindViewById<Button>(Resource.Id.cancel_btn);
            m_cancelBtn.Text = LanguageManager.LocalizedButton.Cancel;
            m_cancelBtn.Visibility = ViewStates.Gone;
            // Removing before adding keeps exactly one Click subscription for this handler.
            m_cancelBtn.Click -= HandleCancelClicked;
            m_cancelBtn.Click += HandleCancelClicked;

            m_progressbar_search = view.FindViewById<ProgressBar>(Resource.Id.progressbar_search);

            this.m_coursecatalog_GridLayout = view.FindViewById<GridLayout> (Resource.Id.coursecatalog_gridlayout);
            // LoadCatalogList needs the grid field assigned just above and m_parentActivity from
            // OnCreate.
            LoadCatalogList ();

            m_searchResultRV = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView> (Resource.Id.search_result_rv);
            // HandleSearchResultClicked later casts this list's layout manager back to
            // LinearLayoutManager, so the type set below must stay a LinearLayoutManager.
            m_searchResultRV.AddItemDecoration(new DividerItemDecoration(m_parentActivity, LinearLayoutManager.Vertical));

            m_searchResultRVLayoutManager = new LinearLayoutManager(m_parentActivity);
            m_searchResultRV.SetLayoutManager(m_searchResultRVLayoutManager);

            m_searchInstructionTV = view.FindViewById<TextView>(Resource.Id.search_instruction_tv);

            return view;
        }

        /// <summary>
        /// Returns from search to the tile grid and sets m_cancelSearchClicked.
        /// </summary>
        void HandleCancelClicked(object sender, EventArgs e)
        {
            m_cancelSearchClicked = true;
            // Focus is cleared before the query is emptied. SetQuery raises OnQueryTextChange, and
            // when the debounced empty search runs it finds the box unfocused, so
            // HandlePerformSearch leaves the grid in place instead of showing the instruction
            // state again.
            m_coursecatalog_searchview.ClearFocus();
            m_coursecatalog_searchview.SetQuery("", false);

            if (m_searchInstructionTV.Visibility != ViewStates.Gone)
            {
                // The text is reset because the no-results branch of HandlePerformSearch puts
                // NoCourseFound into this view; Replace turns each literal backslash-n pair in the
                // localized string into a real line break.
                m_searchInstructionTV.Text = LanguageManager.LocalizedInstruction.Search.Replace("\\n", "\n");
                m_searchInstructionTV.Visibility = ViewStates.Gone;
            }

            if (m_cancelBtn.Visibility != ViewStates.Gone)
            {
                m_cancelBtn.Visibility = ViewStates.Gone;
            }

            if (m_searchResultRV.Visibility != ViewStates.Gone)
            {
                m_searchResultRV.Visibility = ViewStates.Gone;
            }

            if (m_coursecatalog_GridLayout.Visibility != ViewStates.Visible)
            {
                m_coursecatalog_GridLayout.Visibility = ViewStates.Visible;
            }

        }

        #region implemented abstract members of SearchView.IOnQueryTextListener
        /// <summary>
        /// Same return to the tile grid as HandleCancelClicked, without touching
        /// m_cancelSearchClicked; public so other code can leave search mode.
        /// </summary>
        public void ShowTiles()
        {
            m_coursecatalog_searchview.ClearFocus();
            m_coursecatalog_searchview.SetQuery ("", false);

            if (m_searchInstructionTV.Visibility != ViewStates.Gone)
            {
                m_searchInstructionTV.Text = LanguageManager.LocalizedInstruction.Search.Replace("\\n", "\n");
                m_searchInstructionTV.Visibility = ViewStates.Gone;
            }

            if (m_cancelBtn.Visibility != ViewStates.Gone)
            {
                m_cancelBtn.Visibility = ViewStates.Gone;
            }

            if (m_searchResultRV.Visibility != ViewStates.Gone)
            {
                m_searchResultRV.Visibility = ViewStates.Gone;
            }

            if (m_coursecatalog_GridLayout.Visibility != ViewStates.Visible)
            {
                m_coursecatalog_GridLayout.Visibility = ViewStates.Visible;
            }

        }

        /// <summary>
        /// Entering an empty search box shows the instruction state: instruction and cancel button
        /// visible, result list gone, grid invisible. Losing focus, or gaining it with text already
        /// typed, changes nothing.
        /// </summary>
        void Android.Views.View.IOnFocusChangeListener.OnFocusChange (View v, bool hasFocus)
        {
            if (hasFocus && String.IsNullOrEmpty(m_coursecatalog_searchview.Query))
            {
                if (m_searchInstructionTV.Visibility != ViewStates.Visible)
                {
                    m_searchInstructionTV.Text = LanguageManager.LocalizedInstruction.Search.Replace("\\n", "\n");
                    m_searchInstructionTV.Visibility = ViewStates.Visible;
                    // The cancel button is only shown together with the instruction, so it is left
                    // alone when the instruction was already visible.
                    m_cancelBtn.Visibility = ViewStates.Visible;
                }

                if (m_searchResultRV.Visibility != ViewStates.Gone)
                {
                    m_searchResultRV.Visibility = ViewStates.Gone;
                }

                if (m_coursecatalog_GridLayout.Visibility != ViewStates.Invisible)
                {
                    // Invisible rather than Gone hides the grid but keeps its space in the layout.
                    m_coursecatalog_GridLayout.Visibility = ViewStates.Invisible;
                }
            }
        }

        /// <summary>
        /// Debounces typing: each change stops the pending timer and starts a new 500 ms one-shot
        /// timer carrying this text. Typing "ma" then "mat" within 500 ms searches only "mat", 500
        /// ms after the last keystroke.
        /// </summary>
        bool Android.Widget.SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            // Exchange takes the old timer and nulls the field in one step, so the stop below acts
            // on whichever timer was pending.
            Timer previousTimer = Interlocked.Exchange(ref timer, null);
            if (previousTimer != null)
            {
                previousTimer.Stop();
            }

            timer = new Timer(500);
            // AutoReset false makes the timer fire once; its Elapsed handler runs on a thread-pool
            // thread, not the UI thread.
            timer.AutoReset = false;
            timer.Elapsed += (object sender, ElapsedEventArgs e) => {
                // Only the timer that fired is cleared; a newer one from a later keystroke stays.
                Interlocked.CompareExchange(ref timer, null, (Timer)sender);
                // HandlePerformSearch is attached a few lines below, well before the 500 ms
                // elapse.
                if(this.PerformSearch != null)
                {
                    this.PerformSearch(this, new PerformSearchEventArgs(newText));
                }
            };

            timer.Start();

            // Removing and re-adding keeps a single HandlePerformSearch subscription however many
            // keystrokes arrive.
            PerformSearch -= HandlePerformSearch;
            PerformSearch += HandlePerformSearch;

            // Returning false lets the SearchView carry on with its default handling, such as
            // showing suggestions.
            return false;
        }

        #endregion

        #region search event
        /// <summary>
        /// Carries the query text captured when the debounce timer was created.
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
        /// Raised from the timer thread, so subscribers must not touch views directly.
        /// </summary>
        public event EventHandler<PerformSearchEventArgs> PerformSearch;
        #endregion

        /// <summary>
        /// Runs on the timer thread while holding the static mutex. It acts only when the query
        /// differs from m_currentKeyword, and switches views only while the search box still has
        /// focus; all view changes are posted through Utility.InvokeOnMainThread.
        /// </summary>
        void HandlePerformSearch(object sender, PerformSearchEventArgs e)
        {
            // The Elapsed handler clears the static timer before the search runs, so
            // OnScrollStateChanged treats a null timer as "no search pending".

            string didFinishSearchKeyword = e.QuerySearch;

            // WaitOne blocks until any earlier search finishes, so two timer callbacks never call
            // ViewModel.PerformSearch at once; the finally block releases the mutex even if the
            // search throws.
            m_performSearchLock.WaitOne();
            try
            {

            if (m_currentKeyword != didFinishSearchKeyword)
            {
                // An unfocused box means the user has already left search, for example through
                // cancel, so no search state is shown.
                if (m_coursecatalog_searchview.HasFocus)
                {
                    m_cancelSearchClicked = false;

                    //prepare new search
                    if (String.IsNullOrEmpty(e.QuerySearch))
                    {
                        // A query emptied while focused goes back to the instruction state, the
                        // same one OnFocusChange shows.
                        Utility.InvokeOnMainThread(() =>
                        {
                            if (m_searchInstructionTV.Visibility != ViewStates.Visible)
                            {
                                m_searchInstructionTV.Text = LanguageManager.LocalizedInstruction.Search.Replace("\\n", "\n");
                                m_searchInstructionTV.Visibility = ViewStates.Visible;
                                m_cancelBtn.Visibility = ViewStates.Visible;
                            }
                            if (m_searchResultRV.Visibility != ViewStates.Gone)
                            {
                                m_searchResultRV.Visibility = ViewStates.Gone;
                            }

                            if (m_coursecatalog_GridLayout.Visibility != ViewStates.Invisible)
                            {
                                m_coursecatalog_GridLayout.Visibility = ViewStates.Invisible;
                            }

                        });
                    }
                    else
                    {
                        // Hides the instruction, list and grid and shows the spinner before the
                        // search below, which may be slow.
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
                                if (m_coursecatalog_GridLayout.Visibility != ViewStates.Gone)
                                {
                                    m_coursecatalog_GridLayout.Visibility = ViewStates.Gone;
                                }
                                m_progressbar_search.Visibility = ViewStates.Visible;
                            }
                        });

                        // The search itself runs on this background thread, outside the
                        // main-thread posts.
                        List<ActivitySectionAndListData> _searchResult = ViewModel.PerformSearch(e.QuerySearch);
                        Utility.InvokeOnMainThread(() =>
                        {
                            // Results are applied only while the grid is not visible. If the user
                            // cancelled during the search, the grid is visible again and the late
                            // result is dropped.
                            if (m_coursecatalog_GridLayout.Visibility != ViewStates.Visible)
                            {
                                if (_searchResult.Count > 0)
                                {
                                    if (m_searchInstructionTV.Visibility != ViewStates.Gone)
                                    {
                                        m_searchInstructionTV.Visibility = ViewStates.Gone;
                                    }
                                    if (m_searchResultRV.Visibility != ViewStates.Visible)
                                    {
                                        m_searchResultRV.Visibility = ViewStates.Visible;
                                    }

                                    if (m_coursecatalog_GridLayout.Visibility != ViewStates.Invisible)
                                    {
                                        m_coursecatalog_GridLayout.Visibility = ViewStates.Invisible;
                                    }

                                    // A fresh adapter is built for each result set, so the
                                    // ItemClicked subscription is attached to it here.
                                    m_searchResultRVAdapter = new CourseListRVAdapter (m_parentActivity, _searchResult, ViewModel.ActivityProgressDataList);
                                    m_searchResultRV.SetAdapter(m_searchResultRVAdapter);
                                    if (m_searchResultRVAdapter != null)
                                    {
                                        m_searchResultRVAdapter.ItemClicked -= HandleSearchResultClicked;
                                        m_searchResultRVAdapter.ItemClicked += HandleSearchResultClicked;
                                    }
                                }
                                else
                                {
                                    // With no matches, the instruction view shows the
                                    // NoCourseFound text, which is why the other paths reset its
                                    // text before showing it.
                                    m_searchInstructionTV.Text = LanguageManager.LocalizedWord.NoCourseFound;
                                    if (m_searchInstructionTV.Visibility != ViewStates.Visible)
                                    {
                                        m_searchInstructionTV.Visibility = ViewStates.Visible;
                                    }
                                    if (m_searchResultRV.Visibility != ViewStates.Gone)
                                    {
                                        m_searchResultRV.Visibility = ViewStates.Gone;
                                    }

                                    if (m_coursecatalog_GridLayout.Visibility != ViewStates.Invisible)
                                    {
                                        m_coursecatalog_GridLayout.Visibility = ViewStates.Invisible;
                                    }
                                }
                            }
                        });
                    }


                }

                // The spinner is hidden whenever the keyword differed, whether or not the box
                // still had focus.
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
        /// Submitting adds nothing, because searches run only from the debounced text changes;
        /// false leaves the SearchView's default submit handling in place.
        /// </summary>
        bool Android.Widget.SearchView.IOnQueryTextListener.OnQueryTextSubmit(string query)
        {
            return false;
        }

        /// <summary>
        /// Saves the first visible row so RefreshFragmentData can scroll back to it after
        /// returning, then passes the tapped item to the view model.
        /// </summary>
        void HandleSearchResultClicked(object sender, CourseListRVAdapter.ItemClickedEventArgs e)
        {
            LinearLayoutManager layoutManager = (LinearLayoutManager) m_searchResultRV.GetLayoutManager();
            m_firstVisibleSearchListBeforeNavigateToActivityDetail = layoutManager.FindFirstVisibleItemPosition();

            // GetChildAdapterPosition maps the clicked holder to its index in the adapter's data.
            ViewModel.HandleSearchResultActivityItemClicked (m_searchResultRVAdapter.Item (m_searchResultRV.GetChildAdapterPosition(e.Holder)));
        }

        /// <summary>
        /// Rebuilds the tile grid from ViewModel.CatalogGridDataList. Old views are removed and one
        /// tile is made per entry; the tiles are then placed in a grid whose column count depends
        /// on device and orientation.
        /// </summary>
        public void LoadCatalogList()
        {
            int userId = m_parentActivity.CurrentUserID;

            m_coursecatalog_GridLayout.RemoveAllViews();

            this.m_catalogPartContainerList = new List<CatalogPartContainer>();

            foreach (ActivityCourseCatalogViewModel.CourseCatalogGrid _courseCatalogGrid in ViewModel.CatalogGridDataList)
            {
                CatalogPartContainer courseCatalogPartUI = new CatalogPartContainer(m_parentActivity.ApplicationContext);
                // The tile background comes from the entry's hex color string, while the title
                // uses the view model's page background color.
                courseCatalogPartUI.SetBackgroundColor(AndroidUtility.ParseHexStringToColor (_courseCatalogGrid.BackgroundColor));
                courseCatalogPartUI.CatalogTitleTV.Text = _courseCatalogGrid.Title;
                courseCatalogPartUI.CatalogTitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor (ViewModel.BackgroundColor));

                switch (_courseCatalogGrid.CatalogType)
                {
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Featured:
                        courseCatalogPartUI.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_featured);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Browse:
                        courseCatalogPartUI.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_browse);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses:
                        courseCatalogPartUI.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_mycourse);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Favorites:
                        courseCatalogPartUI.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_favorites);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Recommended:
                        courseCatalogPartUI.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_recommended);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Recent:
                        courseCatalogPartUI.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_recent);
                        break;
                    default:
                        // A catalog type outside these six cases stops the load with an exception.
                        throw new System.Exception("Unrecognized Activity Part");
                }

                // Tapping a tile disables every tile so repeated taps cannot start an action
                // twice; EnableAllTiles in OnResume or after a sync turns them back on.
                courseCatalogPartUI.Click += ( sender, e) => {
                    this.DisableAllTiles();
                    _courseCatalogGrid.HandleCatalogClicked();
                };

                this.m_catalogPartContainerList.Add(courseCatalogPartUI);
            }

            this.EnableAllTiles();

            //load GridLayout
            int columnCount = 2;

            // Two columns on phones and in portrait; three only on a non-phone device in
            // landscape.
            if (Utility.GetUserInterfaceIdiomIsPhone() == false && this.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                columnCount = 3;
            }

            // Rows are rounded up: 5 tiles in 2 columns give ceil(2.5) = 3 rows, and 6 tiles in 3
            // columns give 2.
            int rowCount = (int)Math.Ceiling((double)this.m_catalogPartContainerList.Count / (double)columnCount);

            m_coursecatalog_GridLayout.ColumnCount = columnCount;
            m_coursecatalog_GridLayout.RowCount = rowCount;

            // Int32.MinValue is GridLayout's undefined start, so each tile goes automatically into
            // the next free cell; weight 1 shares spare row and column space evenly.
            GridLayout.Spec rowSpec = GridLayout.InvokeSpec(Int32.MinValue, 1f);
            GridLayout.Spec columnSpec = GridLayout.InvokeSpec(Int32.MinValue, 1f);

            for (int i = 0; i < m_catalogPartContainerList.Count; i++)
            {
                CatalogPartContainer catalogPart = m_catalogPartContainerList[i];
                GridLayout.LayoutParams catalogPartLayoutParam = new GridLayout.LayoutParams(columnSpec, rowSpec);

                // Zero width and height let the weights decide the cell size, so every tile gets
                // an equal share of the grid.
                catalogPartLayoutParam.Width = 0;
                catalogPartLayoutParam.Height = 0;
                catalogPartLayoutParam.SetGravity((int)GravityFlags.FillHorizontal);

                // These margins are raw pixels, unlike the dp-converted padding inside each tile.
                catalogPartLayoutParam.SetMargins(10, 10, 10, 10);
                catalogPart.LayoutParameters = catalogPartLayoutParam;

                m_coursecatalog_GridLayout.AddView(catalogPart);
            }

        }
        #region implemented abstract members of IOnScrollListener

        void AbsListView.IOnScrollListener.OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {

        }

        /// <summary>
        /// When the user starts dragging and no debounce is waiting, the search box loses focus.
        /// With a search pending, focus stays, because HandlePerformSearch shows results only while
        /// the box has focus.
        /// </summary>
        void AbsListView.IOnScrollListener.OnScrollStateChanged(AbsListView view, ScrollState scrollState)
        {
            System.Console.WriteLine("Listview onScroll: " + scrollState.ToString());
            if (scrollState == ScrollState.TouchScroll && ActivityCourseCatalogFragment.timer == null)
            {
                m_coursecatalog_searchview.ClearFocus();
            }
        }

        #endregion



        /// <summary>
        /// Both methods toggle Clickable over m_catalogPartContainerList, which must already exist,
        /// so they can be used only after LoadCatalogList.
        /// </summary>
        private void DisableAllTiles()
        {
            foreach (CatalogPartContainer _catalogPartContainer in m_catalogPartContainerList)
            {
                _catalogPartContainer.Clickable = false;
            }
        }

        public void EnableAllTiles()
        {
            foreach (CatalogPartContainer _catalogPartContainer in m_catalogPartContainerList)
            {
                _catalogPartContainer.Clickable = true;
            }
        }

        /// <summary>
        /// One catalog tile: a vertical LinearLayout with 10 dp padding that holds a one-line title
        /// above an icon filling the remaining height.
        /// </summary>
        private class CatalogPartContainer : LinearLayout
        {
            private TextView tvCatalogTitle;
            private ImageView ivCatalogIcon;

            public TextView CatalogTitleTV
            {
                get { return tvCatalogTitle; }
            }

            public ImageView CatalogIconIV
            {
                get { return ivCatalogIcon; }
            }

            public CatalogPartContainer(Context context) : base(context)
            {
                this.Orientation = Android.Widget.Orientation.Vertical;
                this.SetPadding(AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10));

                tvCatalogTitle = new TextView(context);
                tvCatalogTitle.Id = View.GenerateViewId();

                // Title size is 16 on phones and 36 otherwise; the TextSize setter takes scaled
                // pixels.
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    tvCatalogTitle.TextSize = 16;
                }
                else
                {
                    tvCatalogTitle.TextSize = 36;
                }

                tvCatalogTitle.SetTextColor(Android.Graphics.Color.White);
                tvCatalogTitle.SetMaxLines(1);
                // Long titles stay on one line and end with an ellipsis.
                tvCatalogTitle.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
                LinearLayout.LayoutParams titleParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                titleParams.Weight = 0;
                tvCatalogTitle.LayoutParameters = titleParams;
                this.AddView(tvCatalogTitle);

                ivCatalogIcon = new ImageView(context);
                ivCatalogIcon.Id = View.GenerateViewId();
                ivCatalogIcon.SetScaleType(ImageView.ScaleType.FitCenter);
                ivCatalogIcon.SetAdjustViewBounds(true);
                LinearLayout.LayoutParams iconParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                // Weight 1 against the title's 0 gives the icon all leftover vertical space;
                // FitCenter with adjusted bounds keeps its aspect ratio, and the icon sits at the
                // right.
                iconParams.Weight = 1;
                iconParams.SetMargins(AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10));
                iconParams.Gravity = GravityFlags.Right;
                ivCatalogIcon.LayoutParameters = iconParams;

                this.AddView(ivCatalogIcon);
            }
        }
    }
}
