/*
 * Runs the Android screen for one learning activity. It has a header with title, subtitle, cover
 * image, segmented progress bar and an optional time-based credit summary, above a list of
 * activity parts, and an asset search overlay on top. The view model is built from a user learning
 * activity that AndroidStateActivity hands over and then clears. OnResume fills the views and
 * subscribes to scheduled sync completion, which either reloads or, when the record has
 * disappeared, sends the user back to the catalog. Typing in the search view starts a 500 ms
 * one-shot timer whose Elapsed callback raises PerformSearch. HandlePerformSearch then runs the
 * view-model search under a static mutex off the main thread and posts every view change back to
 * the main thread. The part list's visibility doubles as the search-mode flag: search hides it,
 * and cancel, back and result display all test or restore it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Timer = System.Timers.Timer;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Orientation and screen-size changes are declared as handled here, so Android does not
    /// recreate the activity on rotation and the fields, view model and any search in progress keep
    /// their state.
    /// </summary>
    [Activity(
        Label = "ActivityDetailView",
        Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ActivityDetailView : OasisAppCompatActivityBase, SearchView.IOnQueryTextListener,
        View.IOnFocusChangeListener
    {
        #region Properties

        /// <summary>
        /// Assigned only in CreateViewModel, and read from OnCreate onward, so every method below
        /// assumes it is already set.
        /// </summary>
        public ActivityDetailViewModel ViewModel { get; private set; }
        /// <summary>
        /// Carries the query text captured when the debounce timer was armed to
        /// HandlePerformSearch, so the search runs on the text as it was at the last keystroke.
        /// </summary>
        public class PerformSearchEventArgs : EventArgs 
        {
            public string QuerySearch { get; set; }
            public PerformSearchEventArgs(string aQuerySearch)
            {
                QuerySearch = aQuerySearch;
            }
        }

        /// <summary>
        /// Raised from the System.Timers.Timer Elapsed callback, so subscribers run on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        public event EventHandler<PerformSearchEventArgs> PerformSearch;
        
        /// <summary>
        /// Exposes the search result list, for example to the adapter that fills it.
        /// </summary>
        public RecyclerView SearchResultRV
        {
            get { return m_searchResultRV; }
        }
        #endregion
        
        #region Constructors
        public ActivityDetailView() : base()
        {
        }
        
        #endregion

        #region Private Properties

        /// <summary>
        /// Item id given to the delete menu entry in OnCreateOptionsMenu and matched again in
        /// OnOptionsItemSelected; the two must agree.
        /// </summary>
        private const int m_deleteMenuId = 99;

        private Android.Support.V7.Widget.Toolbar toolbar;
        private IMenu m_menu;
        private ListView m_activityDetailListView;
        private DetailActivityListAdapter m_activityDetailList_Adapter;
        private TextView m_activityTitleLbl;
        private TextView m_activitySubtitleLbl;
        private CustomSegmentedProgressBar m_activitySegmentedProgressBar;
        private ImageView m_activityCoverIV;
        private Button m_claimCreditBtn;
        private SwipeRefreshLayout m_swipeRefreshActivityDetail;

        private RelativeLayout m_timebaseCreditContainer;
        private ImageView m_timeBaseCreditIcon;
        private TextView m_totalTimeSpendTV;
        private TextView m_spendTV;
        private CustomScrollListLabelInBox m_timebasedCreditList;
        private RecyclerView m_searchResultRV;
        private RecyclerView.LayoutManager m_searchResultRVLayoutManager;
        private SearchAssetListRVAdapter m_searchResultRVAdapter;

        private SearchView m_asset_searchview;
        private Button m_cancelBtn;
        private ProgressBar m_progressbar_search;
        private TextView m_searchInstructionTV;
        private LinearLayout m_searchResultView;
        /// <summary>
        /// Static, so one pending debounce timer is shared by every instance of this activity. Each
        /// keystroke replaces it, and HandlePerformSearch clears it.
        /// </summary>
        private static Timer timer;
        /// <summary>
        /// Lets the first LoadActivityDetail use the view model's data as constructed and makes
        /// every later load call RefreshData first.
        /// </summary>
        private bool m_isFirstLoad = true;
        private Stopwatch _performSearchTime;
        private bool m_cancelSearchClicked;
        private string m_currentKeyword;
        /// <summary>
        /// Static mutex that serialises HandlePerformSearch calls, so two debounced searches never
        /// run the view-model search at the same time. Mutex has thread affinity, so it must be
        /// released on the thread that took it.
        /// </summary>
        private static Mutex m_performSearchLock = new Mutex();
        
        #endregion

        #region Life Cycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When a crash has been flagged, no views are looked up and no handlers are attached;
            // OnResume checks the same flag because every view field would still be null.
            if(!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                _performSearchTime = new Stopwatch();
                
                SetContentView(Resource.Layout.ActivityDetailLayout);
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = "";
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_activityDetailListView = FindViewById<ListView>(Resource.Id.activitydetail_listview);
                
                // Each handler below is removed before it is added, so the view holds at most one
                // subscription even if this setup runs again on the same views.
                m_activityDetailList_Adapter = new DetailActivityListAdapter(this);
                m_activityDetailListView.Adapter = m_activityDetailList_Adapter;
                m_activityDetailListView.ItemClick -= HandleActivityDetailClicked;
                m_activityDetailListView.ItemClick += HandleActivityDetailClicked;

                // Inflating with the ListView as parent but without attaching gives the header the
                // list's layout parameters; AddHeaderView then adds it as row 0.
                var headerView = LayoutInflater.Inflate(Resource.Layout.ActivityDetailCellHeader, m_activityDetailListView,
                    false);

                m_activityTitleLbl = headerView.FindViewById<TextView>(Resource.Id.activity_title_iv);
                m_activitySubtitleLbl = headerView.FindViewById<TextView>(Resource.Id.activity_subtitle_iv);
                m_activitySegmentedProgressBar =
                    headerView.FindViewById<CustomSegmentedProgressBar>(Resource.Id.activity_segmentedprogressbar);
                m_activityCoverIV = headerView.FindViewById<ImageView>(Resource.Id.activity_cover_iv);
                m_claimCreditBtn = headerView.FindViewById<Button>(Resource.Id.activity_creditclaim_btn);
                m_claimCreditBtn.Click -= HandleCreditRequestButtonClicked;
                m_claimCreditBtn.Click += HandleCreditRequestButtonClicked;

                // Because the header occupies position 0, item positions in
                // HandleActivityDetailClicked are one ahead of the indexes in
                // VisibleActivityPartDataList.
                m_activityDetailListView.AddHeaderView(headerView);
                m_swipeRefreshActivityDetail =
                    FindViewById<SwipeRefreshLayout>(Resource.Id.activitydetail_swiperefresh);
                m_swipeRefreshActivityDetail.Refresh -= HandleSwipeToRefresh;
                m_swipeRefreshActivityDetail.Refresh += HandleSwipeToRefresh;

                m_timebaseCreditContainer = FindViewById<RelativeLayout>(Resource.Id.timebase_credit_container);
                m_timeBaseCreditIcon = FindViewById<ImageView>(Resource.Id.timebase_credit_icon_iv);
                m_totalTimeSpendTV = FindViewById<TextView>(Resource.Id.totaltimespend_tv);
                m_spendTV = FindViewById<TextView>(Resource.Id.timespendtext_tv);
                m_timebasedCreditList = FindViewById<CustomScrollListLabelInBox>(Resource.Id.credit_list_box);

                m_asset_searchview = FindViewById<SearchView>(Resource.Id.activitylist_searchview);

                m_cancelBtn = FindViewById<Button>(Resource.Id.cancel_btn);
                m_progressbar_search = FindViewById<ProgressBar>(Resource.Id.progressbar_search);
                m_searchResultRV = FindViewById<RecyclerView>(Resource.Id.search_result_rv);
                // Draws a vertical-list divider between search result rows.
                m_searchResultRV.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));
                
                m_searchResultRVLayoutManager = new LinearLayoutManager(this);
                m_searchResultRV.SetLayoutManager(m_searchResultRVLayoutManager);

                m_searchInstructionTV = FindViewById<TextView>(Resource.Id.search_instruction_tv);
                m_searchResultView = FindViewById<LinearLayout>(Resource.Id.search_result_view);

                // Uses the view model here, so CreateViewModel must already have run by this
                // point.
                m_asset_searchview.SetQueryHint(ViewModel.SearchBarPlaceholder);
                // The search view starts unfocusable so it does not take focus and open the search
                // overlay when the screen appears.
                m_asset_searchview.Focusable = false;
                m_asset_searchview.SetOnQueryTextListener(this);
                m_asset_searchview.SetOnQueryTextFocusChangeListener(this);
            
                // The cancel button appears only once search mode starts, in the focus-change and
                // empty-query paths.
                m_cancelBtn.Visibility = ViewStates.Gone;
                m_cancelBtn.Click -= HandleCancelClicked;
                m_cancelBtn.Click += HandleCancelClicked;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // The shared UserLearningActivity is consumed once and then cleared, so a second call
            // without a new value being stored throws.
            if (AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                ViewModel = new ActivityDetailViewModel(AndroidStateActivity.Instance.UserLearningActivity);
                AndroidStateActivity.Instance.UserLearningActivity = null;
                
            }
            else
            {
                // Creating the screen without a learning activity to show is treated as a hard
                // error instead of showing an empty screen.
                throw new Exception("Need UserLearningActivity to create ActivityDetailViewModel");
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            
        }

        /// <summary>
        /// Reloading on every resume picks up progress made in screens opened from this one.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                LoadActivityDetail();
                // Subscribed here and removed in OnPause, so a background sync only updates the
                // screen while it is in the foreground and the handler is never attached twice.
                SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;
                // The search bar is shown only for document-type activities that have at least one
                // asset to search; with zero assets or any other type it is hidden.
                if (ViewModel.ParentAndAllChildAssetList.Count() > 0 && ViewModel.LearningActivity.LearningActivityTypeID == (int)Constants.LearningActivityType.Document)
                {
                    m_asset_searchview.Visibility = ViewStates.Visible;
                }
                else
                {
                    m_asset_searchview.Visibility = ViewStates.Gone;
                }
            }
            
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Removing the handler balances the subscription in OnResume; without it each resume
            // would add another handler and reload the screen repeatedly.
            SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
            
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
        #endregion

        #region Private Functions

        private void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        {
            // The sync event may arrive off the UI thread, so the record lookup and all view
            // changes are marshalled to the main thread.
            Utility.InvokeOnMainThread(() =>
            {
                // Looks the record up again by id to detect that the sync removed it, which the
                // alert below treats as a progress reset.
                var userLearningActivity = UserLearningActivity.GetUserLearningActivityByUserLearningActivityID(ViewModel.UserLearningActivity.UserLearningActivityID);
                if (userLearningActivity != null)
                {
                    // Clears the swipe-refresh spinner started by HandleSwipeToRefresh on both
                    // branches, whether or not the record still exists.
                    m_swipeRefreshActivityDetail.Refreshing = false;
                    LoadActivityDetail();
                }
                else
                {
                    m_swipeRefreshActivityDetail.Refreshing = false;
                    // The reset record can no longer be shown, so the only way out of the alert is
                    // navigation to the course catalog for the same user.
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ProgressReset, LanguageManager.LocalizedInstruction.ProgressHasBeenReset, LanguageManager.LocalizedButton.OK, () =>
                    {
                        NavigationUtility.NavigateToActivityCourseCatalogScreen(ViewModel.User, true);
                    });
                }
            });
        }

        #endregion

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Adds the delete entry in code, with a localized title, instead of inflating a menu
            // resource; it goes to the action bar only if there is room.
            var deleteMenuItem = menu.Add(0, m_deleteMenuId, 0, LanguageManager.LocalizedWord.Delete);
            deleteMenuItem.SetIcon(Resource.Drawable.icon_delete);
            deleteMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow goes through OnBackPressed, so it first closes the search
            // overlay instead of leaving the screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            if (item.ItemId == m_deleteMenuId)
            {
                // Only asks the view model to confirm; deletion itself is left to the view model.
                ViewModel.DeleteLocalAssetsConfirmation();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
        
        private void HandleActivityDetailClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Acts only when this is the current activity and a real row was tapped. Position 0 is
            // the header, so position 3 maps to part index 2, and parts whose action is None are
            // ignored.
            if (AppDelegateBase.CurrentActivity == this && e.Position > 0 && ViewModel.VisibleActivityPartDataList.ElementAt(e.Position - 1).Action != InterfaceModel.ActivityPartDetailListData.PartAction.None)
            {
                var assetData = ViewModel.VisibleActivityPartDataList.ElementAt(e.Position - 1);
                ViewModel.HandleActionButtonClicked(assetData);
            }
        }

        private void HandleCreditRequestButtonClicked(object sender, EventArgs e)
        {
            // The current-activity check drops taps that arrive while another screen is in front.
            if (AppDelegateBase.CurrentActivity == this)
            {
                ViewModel.HandleRequestCreditClicked();
            }
        }

        private void LoadActivityDetail()
        {
            // On the first call the view model's data is used as built; later calls, from resume
            // or sync, refresh it first.
            if (!m_isFirstLoad)
            {
                ViewModel.RefreshData();
            }
            m_activityTitleLbl.Text = ViewModel.CourseTitle;
            if (!string.IsNullOrEmpty(ViewModel.CourseSubtitle))
            {
                m_activitySubtitleLbl.Visibility = ViewStates.Visible;
                m_activitySubtitleLbl.Text = ViewModel.CourseSubtitle;
            }
            else
            {
                m_activitySubtitleLbl.Visibility = ViewStates.Gone;
            }

            // One segment per activity part; the loop below indexes SegmentViewList by part index,
            // so the bar must hold one view per part once this is set.
            m_activitySegmentedProgressBar.SegmentCount = ViewModel.ActivityPartDataList.Count;

            // Falls back to the bundled default cover both when no cover path is recorded and when
            // the recorded file is not on disk.
            if (!string.IsNullOrEmpty(ViewModel.RelativePathCoverImage))
            {
                var filepath = FileUtility.GetAbsoluteFilePath(ViewModel.RelativePathCoverImage);
                if (System.IO.File.Exists(filepath))
                {
                    var bitmap = BitmapFactory.DecodeFile(filepath);
                    m_activityCoverIV.SetImageBitmap(bitmap);
                }
                else
                {
                    m_activityCoverIV.SetImageResource(Resource.Drawable.defaultactivitycover);
                }
            }
            else
            {
                m_activityCoverIV.SetImageResource(Resource.Drawable.defaultactivitycover);
            }

            // A complete part whose status is Failed gets the failed colour, any other complete
            // part the complete colour, and an unfinished part the incomplete colour. For example,
            // parts [complete-passed, complete-failed, open] give complete, failed and incomplete.
            for (int i = 0; i < ViewModel.ActivityPartDataList.Count; i++)
            {
                if (ViewModel.ActivityPartDataList[i].IsComplete &&
                    ViewModel.ActivityPartDataList[i].Status ==
                    InterfaceModel.ActivityPartDetailListData.PartStatus.Failed)
                {
                    m_activitySegmentedProgressBar.SegmentViewList[i].SetBackgroundColor(AndroidUtility
                        .ParseHexStringToColor(ViewModel.FailedProgressBarBackgroundColor));
                }
                else if (ViewModel.ActivityPartDataList[i].IsComplete)
                {
                    m_activitySegmentedProgressBar.SegmentViewList[i].SetBackgroundColor(AndroidUtility
                        .ParseHexStringToColor(ViewModel.CompleteProgressBarBackgroundColor));
                }
                else
                {
                    m_activitySegmentedProgressBar.SegmentViewList[i].SetBackgroundColor(AndroidUtility
                        .ParseHexStringToColor(ViewModel.IncompleteProgressBarBackgroundColor));
                }
            }

            // The time-spent box appears only when the activity awards time-based credit and its
            // credit info is not the view model's no-credit keyword.
            if (ViewModel.LearningActivity.DoEngagementTimeBasedCredit &&
                ViewModel.ActivityCreditInfo != ViewModel.NoCreditKeyword)
            {
                m_timebaseCreditContainer.Visibility = ViewStates.Visible;
                // A null time spent counts as zero, which shows as "0m".
                double timeSpentInSecondsDouble = (ViewModel.UserLearningActivity.TimeSpentInSeconds != null)
                    ? (double) ViewModel.UserLearningActivity.TimeSpentInSeconds
                    : 0;

                // Only the hours and minutes are shown. Seconds are dropped, and whole days are
                // counted into the hours, so 90000 seconds shows as "25h".
                TimeSpan t = TimeSpan.FromSeconds(timeSpentInSecondsDouble);

                // The cast truncates, so 3725 seconds gives TotalHours 1.03 and Minutes 2, shown
                // as "1h2m". Numbers are 14sp and unit letters 8sp, converted to pixels.
                m_totalTimeSpendTV.SetText(
                    GenerateAttributedString((int)t.TotalHours, t.Minutes,
                        AndroidUtility.ConvertSpToPixels(this, 14),
                        AndroidUtility.ConvertSpToPixels(this, 8)), TextView.BufferType.Spannable);

                // Credit labels equal to the claimed keyword are the ones the list box marks with
                // a checkmark.
                m_timebasedCreditList.CheckmarkKeyword = ViewModel.ClaimedKeyword;
                m_timebasedCreditList.LabelStringList = ViewModel.GetCreditList();
            }
            else
            {
                m_timebaseCreditContainer.Visibility = ViewStates.Gone;
            }

            if (ViewModel.DoDisplayCreditRequestButton)
            {
                m_claimCreditBtn.Visibility = ViewStates.Visible;
            }
            else
            {
                m_claimCreditBtn.Visibility = ViewStates.Gone;
            }

            // The adapter receives only the visible parts, while the progress bar above counts all
            // parts, so row indexes and segment indexes can differ.
            m_activityDetailList_Adapter.UpdateData(ViewModel.VisibleActivityPartDataList);
            // Set last, so a load that fails partway through refreshes again on the next call.
            m_isFirstLoad = false;
        }

        private async void HandleSwipeToRefresh(object sender, EventArgs e)
        {
            // The refresh spinner is not cleared here; HandleScheduledDataSyncCompleted turns it
            // off when the sync reports completion.
            await SyncManager.PerformScheduledDataSync(ViewModel.User, true);
        }

        /// <summary>
        /// Builds the time-spent label with the numbers in aFontSizeH1 and the unit letters in
        /// aFontSizeH2. For example, 2 hours 5 minutes gives "2h5m": "2" is at 0–1, "h" at 1, "5"
        /// at 2–3 and "m" at 3. When aHour is 0 only minutes are shown, so 0 hours 0 minutes gives
        /// "0m".
        /// </summary>
        public ISpanned GenerateAttributedString(int aHour, int aMinute, int aFontSizeH1, int aFontSizeH2)
        {
            // The local named seconds holds the whole label text; every span below indexes into
            // it.
            var s = string.Empty;
            var seconds = "";
            // Hours are shown only when positive, and minutes are dropped when zero with hours
            // present. So 3 hours 0 minutes gives "3h", and 0 hours 7 minutes gives "7m".
            if (aHour > 0)
            {
                if (aMinute > 0)
                {
                    seconds = string.Format("{0}h{1}m", aHour, aMinute);
                }
                else
                {
                    seconds = string.Format("{0}h", aHour);
                }
            }
            else
            {
                seconds = string.Format("{0}m", aMinute);
            }

            var spannable = new SpannableStringBuilder(seconds);

            int? startHourPosition = null;
            int? lengthHour = null;
            int? indexOfH = null;
            int? indexOfM = null;

            if (aHour > 0)
            {
                if (aMinute > 0)
                {
                    // IndexOf finds the unit letters because only digits come before them, so the
                    // first "h" and the first "m" are the unit letters.
                    indexOfH = seconds.IndexOf("h");
                    indexOfM = seconds.IndexOf("m");

                    startHourPosition = 0;
                    // Hour digits plus the "h" mark where the minute digits start. For 12 hours 30
                    // minutes the text is "12h30m": the hour digits span 0–2, lengthHour is 3, the
                    // minute digits span 3–5, "h" is at 2 and "m" at 5.
                    lengthHour = aHour.ToString().Length + 1;

                    // ExclusiveExclusive spans do not grow to cover text inserted at their edges,
                    // so each size applies only to the characters measured here.
                    spannable.SetSpan(new AbsoluteSizeSpan(aFontSizeH1), 0, aHour.ToString().Length, SpanTypes.ExclusiveExclusive);
                    spannable.SetSpan(new AbsoluteSizeSpan(aFontSizeH1), lengthHour.Value, lengthHour.Value + aMinute.ToString().Length, SpanTypes.ExclusiveExclusive);
                    spannable.SetSpan(new AbsoluteSizeSpan(aFontSizeH2), indexOfH.Value, indexOfH.Value + 1, SpanTypes.ExclusiveExclusive);
                    spannable.SetSpan(new AbsoluteSizeSpan(aFontSizeH2), indexOfM.Value, indexOfM.Value + 1, SpanTypes.ExclusiveExclusive);
                }
                else
                {
                    indexOfH = seconds.IndexOf("h");
                    spannable.SetSpan(new AbsoluteSizeSpan(aFontSizeH1), 0, aHour.ToString().Length, SpanTypes.ExclusiveExclusive);
                    spannable.SetSpan(new AbsoluteSizeSpan(aFontSizeH2), indexOfH.Value, indexOfH.Value + 1, SpanTypes.ExclusiveExclusive);
                }
            }
            else
            {
                // In the minutes-only form the number starts at 0, so "45m" gets the large size on
                // 0–2 and the small size on the "m" at 2.
                indexOfM = seconds.IndexOf("m");
                lengthHour = 0;
                spannable.SetSpan(new AbsoluteSizeSpan(aFontSizeH1), 0, aMinute.ToString().Length, SpanTypes.ExclusiveExclusive);
                spannable.SetSpan(new AbsoluteSizeSpan(aFontSizeH2), indexOfM.Value, indexOfM.Value + 1, SpanTypes.ExclusiveExclusive);
            }


            return spannable;
        }
        
        private void HandleCancelClicked(object sender, EventArgs e)
        {
            // Clearing focus and emptying the query without submitting leaves search mode; the
            // rest restores the normal layout.
            m_cancelSearchClicked = true;
            m_asset_searchview.ClearFocus();
            m_asset_searchview.SetQuery("", false);
            if(m_searchInstructionTV.Visibility != ViewStates.Gone)
            {
                // The text is restored to the search instruction before hiding because a search
                // with no results overwrites it with the no-asset message. Escaped "\n" sequences
                // in the localized string become real line breaks.
                m_searchInstructionTV.Text = LanguageManager.LocalizedInstruction.Search.Replace("\\n", "\n");
                m_searchInstructionTV.Visibility = ViewStates.Gone;
            }
            if(m_cancelBtn.Visibility != ViewStates.Gone)
            {
                m_cancelBtn.Visibility = ViewStates.Gone;
            }
            if(m_searchResultRV.Visibility != ViewStates.Gone)
            {
                m_searchResultRV.Visibility = ViewStates.Gone;
            }
            // Making the part list visible again is what marks search mode as ended for
            // OnBackPressed and for any search still finishing.
            if(m_activityDetailListView.Visibility != ViewStates.Visible)
            {
                m_activityDetailListView.Visibility = ViewStates.Visible;
            }
            if(m_progressbar_search.Visibility != ViewStates.Gone)
            {
                m_progressbar_search.Visibility = ViewStates.Gone;
            }
        }

        public override void OnBackPressed()
        {
            // A hidden part list means search mode is active, so back closes the overlay and shows
            // the list instead of leaving the screen.
            if (m_activityDetailListView.Visibility != ViewStates.Visible)
            {
                if (m_searchInstructionTV.Visibility != ViewStates.Invisible)
                {
                    m_searchInstructionTV.Visibility = ViewStates.Invisible;
                }

                if (m_searchResultRV.Visibility != ViewStates.Invisible)
                {
                    m_searchResultRV.Visibility = ViewStates.Invisible;
                }

                if (m_activityDetailListView.Visibility != ViewStates.Visible)
                {
                    m_activityDetailListView.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                base.OnBackPressed();
            }
        }

        void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
        {
            // Search mode opens only when the view gains focus with an empty query; refocusing
            // with text present leaves the current results as they are.
            if (hasFocus && String.IsNullOrEmpty(m_asset_searchview.Query))
            {
                if(m_searchInstructionTV.Visibility != ViewStates.Visible)
                {
                    m_searchInstructionTV.Text = LanguageManager.LocalizedInstruction.Search.Replace("\\n", "\n");
                    m_searchInstructionTV.Visibility = ViewStates.Visible;
                    m_cancelBtn.Visibility = ViewStates.Visible;
                }
                if(m_searchResultRV.Visibility != ViewStates.Gone)
                {
                    m_searchResultRV.Visibility = ViewStates.Gone;
                }
                // Invisible, not Gone, keeps the list's layout space while it is hidden; any state
                // other than Visible counts as search mode elsewhere.
                if(m_activityDetailListView.Visibility != ViewStates.Invisible)
                {
                    m_activityDetailListView.Visibility = ViewStates.Invisible;
                }
            }
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            // Each keystroke cancels the pending timer and arms a new one, so typing "abc" quickly
            // searches once, for "abc", 500 ms after the last key.
            if(timer != null)
            {
                timer.Stop();
                timer = null;
            }
            timer = new Timer(500);
            // AutoReset false makes the timer fire only once.
            timer.AutoReset = false;
            timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                if (PerformSearch != null)
                {
                    // The lambda captures this keystroke's text, so the search uses the query as
                    // it was when the timer was armed.
                    PerformSearch(this, new ActivityDetailView.PerformSearchEventArgs(newText));
                }
            };
            timer.Start();
            // Removing before adding keeps exactly one HandlePerformSearch subscription however
            // many keystrokes arrive.
            PerformSearch -= HandlePerformSearch;
            PerformSearch += HandlePerformSearch;

            // Returning false leaves the default SearchView handling in place; the search itself
            // is driven by the timer.
            return false;
        }

        /// <summary>
        /// Runs on the timer's thread-pool thread, so every view change is posted to the main
        /// thread while the view-model search runs here, blocking only this thread.
        /// </summary>
        private void HandlePerformSearch(object sender, ActivityDetailView.PerformSearchEventArgs e)
        {
            // Clears the shared timer so the next keystroke arms a new one.
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            var query = e.QuerySearch;
            // Held until the end, so overlapping debounced searches run one after another rather
            // than together.
            m_performSearchLock.WaitOne();
            // Work is done only for a query that differs from m_currentKeyword and while the
            // search view has focus; otherwise only the progress bar is hidden.
            if (m_currentKeyword != query)
            {
                if (m_asset_searchview.HasFocus)
                {
                    m_cancelSearchClicked = false;
                    // An emptied query returns to the instruction state: instruction and cancel
                    // button shown, results hidden, part list hidden.
                    if (String.IsNullOrEmpty(e.QuerySearch))
                    {
                        Utility.InvokeOnMainThread(() =>
                        {
                            if (m_searchInstructionTV.Visibility != ViewStates.Visible)
                            {
                                m_searchInstructionTV.Text =
                                    LanguageManager.LocalizedInstruction.Search.Replace("\\n", "\n");
                                m_searchInstructionTV.Visibility = ViewStates.Visible;
                                m_cancelBtn.Visibility = ViewStates.Visible;
                            }

                            if (m_searchResultRV.Visibility != ViewStates.Gone)
                            {
                                m_searchResultRV.Visibility = ViewStates.Gone;
                            }

                            if (m_activityDetailListView.Visibility != ViewStates.Invisible)
                            {
                                m_activityDetailListView.Visibility = ViewStates.Invisible;
                            }
                        });
                    }
                    else
                    {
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

                                // Gone, not Invisible, hides the part list while the spinner
                                // shows.
                                if (m_activityDetailListView.Visibility != ViewStates.Gone)
                                {
                                    m_activityDetailListView.Visibility = ViewStates.Gone;
                                }

                                m_progressbar_search.Visibility = ViewStates.Visible;
                            }
                        });

                        // The stopwatch times only the view-model search and is reset afterwards,
                        // so each search is measured from zero.
                        _performSearchTime.Start();
                        var _searchResult = ViewModel.PerformSearch(e.QuerySearch);
                        _performSearchTime.Stop();
                        _performSearchTime.Reset();

                        Utility.InvokeOnMainThread(() =>
                        {
                            // Results are applied only if the part list is still hidden. If cancel
                            // or back restored it while the search ran, the late results are
                            // dropped.
                            if (m_activityDetailListView.Visibility != ViewStates.Visible)
                            {
                                if (_searchResult.Count > 0)
                                {
                                    if (m_searchResultRV.Visibility != ViewStates.Visible)
                                    {
                                        m_searchResultRV.Visibility = ViewStates.Visible;
                                    }

                                    if (m_activityDetailListView.Visibility != ViewStates.Invisible)
                                    {
                                        m_activityDetailListView.Visibility = ViewStates.Invisible;
                                    }

                                    // The adapter is created on the first search with hits and
                                    // only updated with new data after that.
                                    if (m_searchResultRVAdapter == null)
                                    {
                                        m_searchResultRVAdapter = new SearchAssetListRVAdapter(this, _searchResult);
                                        m_searchResultRV.SetAdapter(m_searchResultRVAdapter);
                                    }
                                    else
                                    {
                                        m_searchResultRVAdapter.UpdateData(_searchResult);
                                    }

                                    if (m_searchResultRVAdapter != null)
                                    {
                                        // Removed before adding so repeated searches leave a
                                        // single click subscription on the adapter.
                                        m_searchResultRVAdapter.ItemClicked -= HandleSearchResultClicked;
                                        m_searchResultRVAdapter.ItemClicked += HandleSearchResultClicked;
                                    }
                                }
                                else
                                {
                                    // A search with zero results reuses the instruction label for
                                    // the no-asset message, which HandleCancelClicked later
                                    // resets.
                                    m_searchInstructionTV.Text = LanguageManager.LocalizedWord.NoAssetFound;
                                    if (m_searchInstructionTV.Visibility != ViewStates.Visible)
                                    {
                                        m_searchInstructionTV.Visibility = ViewStates.Visible;
                                    }

                                    if (m_searchResultRV.Visibility != ViewStates.Gone)
                                    {
                                        m_searchResultRV.Visibility = ViewStates.Gone;
                                    }

                                    if (m_activityDetailListView.Visibility != ViewStates.Invisible)
                                    {
                                        m_activityDetailListView.Visibility = ViewStates.Invisible;
                                    }
                                }
                            }
                        });
                    }
                }

                // Queued after the posts above; it hides the spinner whether the search found
                // results or not.
                Utility.InvokeOnMainThread(() =>
                {
                    if (m_progressbar_search.Visibility != ViewStates.Gone)
                    {
                        m_progressbar_search.Visibility = ViewStates.Gone;
                    }
                });
            }

            // Released on the same thread that called WaitOne, which Mutex requires.
            m_performSearchLock.ReleaseMutex();
        }

       

        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string query)
        {
            // Pressing submit does not start a search of its own; searches come only from text
            // changes.
            return false;
        }
        
        private void HandleSearchResultClicked(object sender, SearchAssetListRVAdapter.ItemClickedEventArgs e)
        {
            if (AppDelegateBase.CurrentActivity == this)
            {
                var assetLayoutManager = (LinearLayoutManager) m_searchResultRV.GetLayoutManager();
                // Maps the tapped holder to its adapter position and passes that row's asset to
                // the view model, which decides what opening it means.
                ViewModel.ActivityDocumentListItemClicked(m_searchResultRVAdapter.Item(m_searchResultRV.GetChildAdapterPosition(e.Holder)).CurrentAsset);
            }
        }
    }
}
