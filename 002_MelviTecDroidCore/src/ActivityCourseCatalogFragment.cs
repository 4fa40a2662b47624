/*
 * Shows the course catalog as a grid of tappable tiles and swaps it for a search-result list while
 * the user types in the search field. Each text change restarts a shared 500 ms one-shot timer;
 * when it fires, the PerformSearch event runs HandlePerformSearch on the timer's thread, which
 * runs one search at a time under a static mutex, queries the view model, and posts every view
 * change back to the main thread. Tiles are built from the view model's catalog grid list and are
 * disabled once one is tapped, then re-enabled on resume or after a scheduled data sync. The
 * result list's scroll position is saved before a result is opened and scrolled back to on the
 * next refresh.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MelviTec.InterfaceModel;
using MelviTec.ViewModel;
using Android.Support.V7.Widget;
using System.Threading;
using Android.Text;
using Android.Webkit;
using Android.Support.Design.Widget;
using MelviTec.DroidCore;
using GridLayout = Android.Support.V7.Widget.GridLayout;
using SearchView = Android.Widget.SearchView;

namespace MelviTec.DroidCore
{
    public class ActivityCourseCatalogFragment : Fragment, SearchView.IOnQueryTextListener, View.IOnFocusChangeListener, AbsListView.IOnScrollListener
    {
        /// <summary>
        /// Makes the first RefreshFragmentData call skip ViewModel.RefreshData, so the first
        /// OnResume does not reload data the view was just built from in OnCreateView.
        /// </summary>
        private bool m_isFirstLoad = true;
        public ActivityCourseCatalogViewModel ViewModel { get; private set; }
        GridLayout m_coursecatalog_GridLayout;
        public GridLayout Coursecatalog_GridLayout { get { return m_coursecatalog_GridLayout; } }
        List<CatalogPartContainer> m_catalogPartContainerList;
        SearchView m_coursecatalog_searchview;
        Button m_cancelBtn;
        ProgressBar m_progressbar_search;
        TextView m_searchInstructionTV;
        /// <summary>
        /// Static, so every instance of this fragment shares it; it holds the pending debounce
        /// timer, or null once that timer has fired or been taken out by a newer text change.
        /// </summary>
        static System.Timers.Timer timer;
        RecyclerView m_searchResultRV;
        public RecyclerView SearchResultRV { get { return m_searchResultRV; } }
        private RecyclerView.LayoutManager m_searchResultRVLayoutManager;
        CourseListRVAdapter m_searchResultRVAdapter;
        ActivityCourseCatalogView m_parentActivity;
        string m_currentKeyword;
        public class PerformSearchEventArgs : EventArgs { public string QuerySearch { get; set; } public PerformSearchEventArgs(string aQuerySearch) { QuerySearch = aQuerySearch; } }
        /// <summary>
        /// Static, so only one HandlePerformSearch runs at a time across all instances, even though
        /// timers fire on separate threads.
        /// </summary>
        static Mutex m_performSearchLock = new Mutex();
        public event EventHandler<PerformSearchEventArgs> PerformSearch;

        /// <summary>
        /// Saved by HandleSearchResultClicked and scrolled back to by RefreshFragmentData when the
        /// fragment resumes.
        /// </summary>
        int m_firstVisibleSearchListBeforeNavigateToActivityDetail = 0;
        bool m_cancelSearchClicked = false;

        /// <summary>
        /// The cast ties this fragment to ActivityCourseCatalogView as its host; any other host
        /// makes it throw InvalidCastException, and the view model is shared with that activity
        /// rather than created here.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            m_parentActivity = (ActivityCourseCatalogView)this.Activity;
            ViewModel = m_parentActivity.ViewModel;
        }

        /// <summary>
        /// Re-enables the tiles that the last tile tap disabled, and subscribes to sync completion;
        /// OnPause removes the subscription, so a paused fragment gets no sync callbacks.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            RefreshFragmentData();

            EnableAllTiles();
            SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;

            AppDelegateBase.Instance.DisplayUnreadMobileMessages();
        }

        public override void OnPause()
        {
            base.OnPause();

            SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
        }

        /// <summary>
        /// Posted to the main thread because both calls change views.
        /// </summary>
        void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        {
            Utility.InvokeOnMainThread(() =>
            {
                RefreshFragmentData();

                EnableAllTiles();
            });
        }

        /// <summary>
        /// Reloads view-model data (except on the first call), then rebinds the search list only if
        /// it is showing, passing the current search result and progress lists to the existing
        /// adapter.
        /// </summary>
        public void RefreshFragmentData()
        {
            if (!m_isFirstLoad)
            {
                ViewModel.RefreshData();
            }

            if (m_searchResultRVAdapter != null && m_searchResultRV.Visibility == ViewStates.Visible)
            {
                m_searchResultRVAdapter.UpdateData(ViewModel.CatalogSearchResultList, ViewModel.ActivityProgressDataList);

                // The saved position is used only if it still exists: with 12 saved and 8 results
                // after the refresh, no scroll happens.
                if (m_firstVisibleSearchListBeforeNavigateToActivityDetail < m_searchResultRVAdapter.ItemCount)
                {
                    m_searchResultRV.SmoothScrollToPosition(m_firstVisibleSearchListBeforeNavigateToActivityDetail);
                }
            }

            m_isFirstLoad = false;
        }

        /// <summary>
        /// Runs before OnResume, so every view field used by RefreshFragmentData and the search
        /// handlers is set here; the result list gets its adapter only later, when a search finds
        /// courses.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.ActivityCourseCatalogFragmentLayout, container, false);

            m_coursecatalog_searchview = v.FindViewById<SearchView>(Resource.Id.coursecatalog_searchview);
            m_coursecatalog_searchview.SetQueryHint(ViewModel.SearchBarPlaceholder);
            m_coursecatalog_searchview.Focusable = false;
            m_coursecatalog_searchview.SetOnQueryTextListener(this);
            m_coursecatalog_searchview.SetOnQueryTextFocusChangeListener(this);

            m_cancelBtn = v.FindViewById<Button>(Resource.Id.cancel_btn);
            m_cancelBtn.Text = LanguageManager.LocalizedButton.Cancel;
            m_cancelBtn.Visibility = ViewStates.Gone;
            // Removing before adding keeps exactly one subscription if this method runs again for
            // the same button.
            m_cancelBtn.Click -= HandleCancelClicked;
            m_cancelBtn.Click += HandleCancelClicked;

            m_progressbar_search = v.FindViewById<ProgressBar>(Resource.Id.progressbar_search);

            m_coursecatalog_GridLayout = v.FindViewById<GridLayout>(Resource.Id.coursecatalog_gridlayout);

            // Must follow the grid lookup above, because LoadCatalogList clears and fills
            // m_coursecatalog_GridLayout.
            LoadCatalogList();

            m_searchResultRV = v.FindViewById<RecyclerView>(Resource.Id.search_result_rv);
            m_searchResultRV.AddItemDecoration(new DividerItemDecoration(m_parentActivity, DividerItemDecoration.Vertical));
            m_searchResultRVLayoutManager = new LinearLayoutManager(m_parentActivity);
            m_searchResultRV.SetLayoutManager(m_searchResultRVLayoutManager);

            m_searchInstructionTV = v.FindViewById<TextView>(Resource.Id.search_instruction_tv);

            return v;
        }

        /// <summary>
        /// Returns from search to the tile view: clears focus and the query without submitting it,
        /// hides the instruction, cancel button and results, and shows the grid again. The flag set
        /// first is reset to false when the next search runs.
        /// </summary>
        void HandleCancelClicked(object sender, EventArgs e)
        {
            m_cancelSearchClicked = true;
            m_coursecatalog_searchview.ClearFocus();
            m_coursecatalog_searchview.SetQuery("", false);

            if (m_searchInstructionTV.Visibility != ViewStates.Gone)
            {
                // The localized text stores line breaks as a literal backslash-n pair, which is
                // turned into real newlines before display.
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
        /// Same reset as the cancel button but without setting m_cancelSearchClicked, for callers
        /// outside this fragment.
        /// </summary>
        public void ShowTiles()
        {
            m_coursecatalog_searchview.ClearFocus();
            m_coursecatalog_searchview.SetQuery("", false);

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
        /// Acts only when the field gains focus with an empty query: shows the instruction and
        /// cancel button, hides results, and makes the grid Invisible so it keeps its space. Losing
        /// focus changes nothing here.
        /// </summary>
        public void OnFocusChange(View v, bool hasFocus)
        {
            if (hasFocus && string.IsNullOrEmpty(m_coursecatalog_searchview.Query))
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
            }
        }

        public bool OnQueryTextChange(string newText)
        {
            // Takes the pending timer out atomically and stops it, so only the newest text is
            // searched: typing "c", "co", "cou" less than 500 ms apart leaves one search, for
            // "cou".
            var previousTimer = Interlocked.Exchange(ref timer, null);
            if (previousTimer != null)
            {
                previousTimer.Stop();
            }

            timer = new System.Timers.Timer(500);
            // One-shot: the timer fires once, 500 ms after the last change, and newText is
            // captured by the handler below.
            timer.AutoReset = false;
            timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                // Clears the shared timer only while it is still the one that fired, so that
                // OnScrollStateChanged can tell no search is pending and a newer timer is kept.
                Interlocked.CompareExchange(ref timer, null, (System.Timers.Timer)sender);
                if (this.PerformSearch != null)
                {
                    this.PerformSearch(this, new PerformSearchEventArgs(newText));
                }
            };
            timer.Start();
            // Removing before adding keeps a single HandlePerformSearch subscription although this
            // runs on every keystroke.
            this.PerformSearch -= HandlePerformSearch;
            this.PerformSearch += HandlePerformSearch;

            // Returning false leaves the SearchView's default handling of the change in place.
            return false;
        }

        /// <summary>
        /// Runs on the thread the timer fired on, so the search itself runs off the UI thread and
        /// each view change is posted to the main thread. Work happens only while the search field
        /// still has focus; the progress bar is hidden at the end in any case.
        /// </summary>
        void HandlePerformSearch(object sender, PerformSearchEventArgs e)
        {
            var searchQuery = e.QuerySearch;

            m_performSearchLock.WaitOne();
            try
            {

            if (m_currentKeyword != searchQuery)
            {
                if (m_coursecatalog_searchview.HasFocus)
                {
                    m_cancelSearchClicked = false;

                    // An empty query, e.g. after deleting all text, brings back the instruction
                    // state that OnFocusChange shows, with the grid Invisible.
                    if (string.IsNullOrEmpty(e.QuerySearch))
                    {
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
                        // Before searching, hides the instruction, results and grid (Gone) and
                        // shows the progress bar.
                        Utility.InvokeOnMainThread(() =>
                        {
                            if (!string.IsNullOrEmpty(e.QuerySearch))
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

                        // Runs on the background thread between the two posted blocks, while the
                        // mutex is held.
                        var _searchResult = ViewModel.PerformSearch(e.QuerySearch);

                        Utility.InvokeOnMainThread(() =>
                        {
                            // If cancel or ShowTiles made the grid Visible while the search ran,
                            // the results are dropped and the tiles stay on screen.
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

                                    // A new adapter is created for each search with results;
                                    // RefreshFragmentData later updates this same adapter in
                                    // place.
                                    m_searchResultRVAdapter = new CourseListRVAdapter(m_parentActivity, _searchResult, ViewModel.ActivityProgressDataList);
                                    m_searchResultRV.SetAdapter(m_searchResultRVAdapter);
                                    if (m_searchResultRVAdapter != null)
                                    {
                                        m_searchResultRVAdapter.ItemClicked -= HandleSearchResultClicked;
                                        m_searchResultRVAdapter.ItemClicked += HandleSearchResultClicked;
                                    }
                                }
                                else
                                {
                                    // With no results, the instruction TextView shows the
                                    // localized "no course found" text instead of the search hint.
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

                // Hides the progress bar whenever the keyword check passes, also when the field
                // had lost focus and no search ran.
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
                // Runs on every path, also when the search throws, so later searches do not block.
                m_performSearchLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Searches start only from text changes; returning false leaves submit to the SearchView's
        /// default behaviour.
        /// </summary>
        public bool OnQueryTextSubmit(string query)
        {
            return false;
        }

        void HandleSearchResultClicked(object sender, CourseListRVAdapter.ItemClickedEventArgs e)
        {
            // The cast relies on the LinearLayoutManager that OnCreateView sets on this list.
            LinearLayoutManager llm = (LinearLayoutManager)m_searchResultRV.GetLayoutManager();
            m_firstVisibleSearchListBeforeNavigateToActivityDetail = llm.FindFirstVisibleItemPosition();
            // Maps the clicked holder to its adapter position and passes that item to the view
            // model, which handles the navigation.
            ViewModel.HandleSearchResultActivityItemClicked(m_searchResultRVAdapter.Item(m_searchResultRV.GetChildAdapterPosition(e.Holder)));
        }

        /// <summary>
        /// Rebuilds all tiles from scratch on each call, one per entry of CatalogGridDataList, in
        /// list order. A catalog type outside the six handled below throws, so no tile is added for
        /// the whole grid.
        /// </summary>
        public void LoadCatalogList()
        {
            var m_currentLoginUserId = m_parentActivity.CurrentUserID;

            m_coursecatalog_GridLayout.RemoveAllViews();
            m_catalogPartContainerList = new List<CatalogPartContainer>();
            
            foreach (ActivityCourseCatalogViewModel.CourseCatalogGrid _courseCatalogGrid in ViewModel.CatalogGridDataList)
            {
                CatalogPartContainer container = new CatalogPartContainer(m_parentActivity.ApplicationContext);
                // Tile background comes from the entry's hex color, while the title text uses the
                // view model's background color.
                container.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(_courseCatalogGrid.BackgroundColor));

                container.CatalogTitleTV.Text = _courseCatalogGrid.Title;
                container.CatalogTitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.BackgroundColor));

                switch(_courseCatalogGrid.CatalogType)
                {
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Featured:
                        container.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_featured);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Browse:
                        container.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_browse);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses:
                        container.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_mycourse);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Favourites:
                        container.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_favorites);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Recommended:
                        container.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_recommended);
                        break;
                    case ActivityCourseCatalogViewModel.CourseCatalogType.Recent:
                        container.CatalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_recent);
                        break;
                    default:
                        throw new Exception("Unrecognized Activity Part");
                }

                // The lambda captures the foreach variable, which C# gives a fresh copy per
                // iteration, so each tile calls its own entry. Disabling all tiles first makes
                // later taps do nothing until EnableAllTiles runs on resume or after a sync.
                container.Click += (object sender, EventArgs e) =>
                {
                    DisableAllTiles();

                    _courseCatalogGrid.HandleCatalogClicked();
                };

                m_catalogPartContainerList.Add(container);
            }

            EnableAllTiles();

            // Two columns, or three on a non-phone device in landscape. Rows are count divided by
            // columns rounded up: 7 tiles in 3 columns give 3 rows, 6 tiles in 2 columns give 3.
            int column = 2;
            if (!Utility.GetUserInterfaceIdiomIsPhone() && Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                column = 3;
            }
            int row = (int)Math.Ceiling((double)m_catalogPartContainerList.Count / (double)column);
            m_coursecatalog_GridLayout.ColumnCount = column;
            m_coursecatalog_GridLayout.RowCount = row;
            // Weight 1.0 on both specs, with width and height 0 below, gives every tile an equal
            // share of the grid's rows and columns; the margins are 10 pixels, not dp.
            var rowSpec = GridLayout.InvokeSpec(GridLayout.Undefined, 1.0f);
            var columnSpec = GridLayout.InvokeSpec(GridLayout.Undefined, 1.0f);
            for (int i = 0; i < m_catalogPartContainerList.Count; i++)
            {
                var catalogContainer = m_catalogPartContainerList[i];

                GridLayout.LayoutParams p = new GridLayout.LayoutParams(columnSpec, rowSpec);
                p.Width = 0;
                p.Height = 0;
                p.SetGravity(GravityFlags.FillHorizontal);
                p.SetMargins(10, 10, 10, 10);
                catalogContainer.LayoutParameters = p;

                m_coursecatalog_GridLayout.AddView(catalogContainer);
            }
        }

        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // Empty implementation to conform to IOnScrollListener
        }

        /// <summary>
        /// On a touch scroll with no search pending, clears focus from the search field. While a
        /// timer is pending the focus is kept, because HandlePerformSearch only searches while the
        /// field has focus.
        /// </summary>
        public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
        {
            System.Console.WriteLine("Listview onScroll: " + scrollState.ToString());
            if (scrollState == ScrollState.TouchScroll && timer == null)
            {
                m_coursecatalog_searchview.ClearFocus();
            }
        }

        /// <summary>
        /// Pairs with EnableAllTiles; both walk the list filled by LoadCatalogList, so they act on
        /// the tiles of its last call.
        /// </summary>
        void DisableAllTiles()
        {
            foreach(CatalogPartContainer container in m_catalogPartContainerList)
            {
                container.Clickable = false;
            }
        }

        public void EnableAllTiles()
        {
            foreach (CatalogPartContainer container in m_catalogPartContainerList)
            {
                container.Clickable = true;
            }
        }

        /// <summary>
        /// Vertical tile: a one-line title, cut off with an ellipsis at the end, sits on top with
        /// weight 0, and the icon below takes the remaining height with weight 1, right-aligned and
        /// scaled to fit. Padding and icon margins are 10 dp converted to pixels; title size is 16
        /// sp on phones and 36 sp otherwise.
        /// </summary>
        class CatalogPartContainer : LinearLayout
        {
            TextView tvCatalogTitle;
            ImageView ivCatalogIcon;
            public TextView CatalogTitleTV { get { return tvCatalogTitle; } }
            public ImageView CatalogIconIV { get { return ivCatalogIcon; } }

            public CatalogPartContainer(Context context) : base(context)
            {
                this.Orientation = Android.Widget.Orientation.Vertical;
                this.SetPadding(AndroidUtility.ConvertDpToPixels(context, 10f), AndroidUtility.ConvertDpToPixels(context, 10f), AndroidUtility.ConvertDpToPixels(context, 10f), AndroidUtility.ConvertDpToPixels(context, 10f));

                tvCatalogTitle = new TextView(context);
                tvCatalogTitle.Id = View.GenerateViewId();
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    tvCatalogTitle.TextSize = 16f;
                }
                else
                {
                    tvCatalogTitle.TextSize = 36f;
                }
                tvCatalogTitle.SetTextColor(Android.Graphics.Color.White);
                tvCatalogTitle.SetMaxLines(1);
                tvCatalogTitle.Ellipsize = TextUtils.TruncateAt.End;
                LinearLayout.LayoutParams titleParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                titleParams.Weight = 0f;
                tvCatalogTitle.LayoutParameters = titleParams;
                this.AddView(tvCatalogTitle);

                ivCatalogIcon = new ImageView(context);
                ivCatalogIcon.Id = View.GenerateViewId();
                ivCatalogIcon.SetScaleType(ImageView.ScaleType.FitCenter);
                ivCatalogIcon.SetAdjustViewBounds(true);
                LinearLayout.LayoutParams iconParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                iconParams.Weight = 1f;
                iconParams.SetMargins(AndroidUtility.ConvertDpToPixels(context, 10f), AndroidUtility.ConvertDpToPixels(context, 10f), AndroidUtility.ConvertDpToPixels(context, 10f), AndroidUtility.ConvertDpToPixels(context, 10f));
                iconParams.Gravity = GravityFlags.Right;
                ivCatalogIcon.LayoutParameters = iconParams;
                this.AddView(ivCatalogIcon);
            }
        }
    }
}
