/*
 * Shows one learning activity's detail screen: a header with title, banner, cover image, per-part
 * progress and time-based credit, a list of parts or event sessions, and an asset search that
 * temporarily replaces that list. The activity's data comes from a view model built in
 * CreateViewModel from shared state held by AndroidStateActivity.Instance, and LoadActivityDetail
 * pushes that data into the views on every resume and after each completed scheduled sync. Typing
 * in the search view restarts a 500 ms one-shot timer, and only the last timer to fire raises
 * PerformSearch. HandlePerformSearch then runs on the timer thread under a static mutex, calls the
 * view model's search and posts every view change back to the main thread. The list, results,
 * instruction text and cancel button swap visibility, and the cancel button, back button and focus
 * changes move the screen between the detail list and the search state.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Linq;
using MelviTec.BusinessModel;
using Android.Net.Wifi;
using MelviTec.ViewModel;
using MelviTec.InterfaceModel;
using System.IO;
using Android.Text.Method;
using System.Threading;
using System.Timers;
using Android.Text.Style;
using Android.Text;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.AppCompat.App;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Because orientation and screen size changes are declared as handled, rotating the device
    /// keeps this instance and its view model instead of recreating the activity. The class is its
    /// own query-text and focus listener for the search view, and OnCreate registers both.
    /// </summary>
    [Activity(Label = "ActivityDetailView"
             , Theme = "@style/OasisTheme.Activity"      
             , ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ActivityDetailView : OasisAppCompatActivityBase
                                    , SearchView.IOnQueryTextListener   
                                    , View.IOnFocusChangeListener
    {
        #region UI Variable
        /// <summary>
        /// Set as the support action bar only when the layout contains it; its up button is handled
        /// in OnOptionsItemSelected.
        /// </summary>
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        /// <summary>
        /// Item id given to the delete menu entry in OnCreateOptionsMenu and matched in
        /// OnOptionsItemSelected to start the local-asset delete confirmation.
        /// </summary>
        private const int m_deleteMenuId = 99;
        private IMenu m_menu;
        //ActivityInfoView
        private ListView m_activityDetailListView;
        /// <summary>
        /// Feeds the detail list; UpdateData is called after each load and tab change so the rows
        /// follow the view model's selected tab.
        /// </summary>
        private DetailActivityListAdapter m_activityDetailList_Adapter;
        //Header Views
        private TextView tvActivityMessageBanner;
        private TextView m_activityTitleLbl;
        private TextView m_activitySubtitleLbl;
        /// <summary>
        /// Gets one segment per activity part; LoadActivityDetail colours each segment by that
        /// part's state.
        /// </summary>
        private CustomSegmentedProgressBar m_activitySegmentedProgressBar;
        private ImageView m_activityCoverIV;
        private Button m_claimCreditBtn;
        /// <summary>
        /// Tab switcher between the event and course views, shown only when the view model offers
        /// more than one tab.
        /// </summary>
        private CustomSegmentedControl m_activityInfoSC;
        private SwipeRefreshLayout m_swipeRefreshActivityDetail;
        //Header Views End
        //Credit View
        private RelativeLayout m_timebaseCreditContainer;
        private ImageView m_timeBaseCreditIcon;
        private TextView m_totalTimeSpendTV;
        private TextView m_spendTV;
        /// <summary>
        /// Receives the view model's credit labels and marks the ones matching the claimed keyword.
        /// </summary>
        private CustomScrollListLabelInBox m_timebasedCreditList;

        //Search View
        private RecyclerView m_searchResultRV;
        private RecyclerView.LayoutManager m_searchResultRVLayoutManager;
        /// <summary>
        /// Created on the first non-empty search result and then reused, with UpdateData replacing
        /// its items.
        /// </summary>
        private SearchAssetListRVAdapter m_searchResultRVAdapter;
        private SearchView m_asset_searchview;
        private Button m_cancelBtn;
        private ProgressBar m_progressbar_search;
        private TextView m_searchInstructionTV;
        private LinearLayout m_searchResultView;
        #endregion

        /// <summary>
        /// Static, so every instance of this screen shares one pending debounce timer; it holds the
        /// timer that will run the next search, or null once that timer has fired.
        /// </summary>
        private static System.Timers.Timer timer;
        /// <summary>
        /// Started and stopped around each view model search, then reset, so it never carries
        /// elapsed time from one search to the next.
        /// </summary>
        private System.Diagnostics.Stopwatch m_performSearchTime;
        private bool m_cancelSearchClicked;
        /// <summary>
        /// HandlePerformSearch does its work only when the fired query differs from this value.
        /// </summary>
        private string m_currentKeyword;

        #region ViewModel
        /// <summary>
        /// Set in CreateViewModel; OnCreate already reads it for the search hint, so it must exist
        /// before that point.
        /// </summary>
        public ActivityDetailViewModel ViewModel { get; private set; }
        #endregion

        /// <summary>
        /// Exposes the results list so other code can reach the view that shows search results.
        /// </summary>
        public RecyclerView SearchResultRV { get { return this.m_searchResultRV; } }

        #region LifeCycle Function
        /// <summary>
        /// Returns straight after the base call when a crash has been recorded, leaving the layout
        /// unset and every view field null; OnResume checks the same flag before touching them.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (AndroidStateActivity.Instance.IsCrashEncounter)
            {
                return;
            }

            // Created here so HandlePerformSearch can time searches without a null check.
            m_performSearchTime = new System.Diagnostics.Stopwatch();

            //View Setup
            SetContentView(Resource.Layout.ActivityDetailLayout);
            // The title is blanked because the header inside the list shows the course title
            // instead.
            toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                this.SupportActionBar.Title = "";
                this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }            

            m_activityDetailListView = FindViewById<ListView>(Resource.Id.activitydetail_listview);
            // The adapter is handed this activity so it can read the view model's rows.
            m_activityDetailList_Adapter = new DetailActivityListAdapter(this);
            m_activityDetailListView.Adapter = m_activityDetailList_Adapter;
            // Removing before adding keeps the handler subscribed once, even if this code runs
            // again for the same view.
            m_activityDetailListView.ItemClick -= HandleActivityDetailClicked;
            m_activityDetailListView.ItemClick += HandleActivityDetailClicked;

            // Inflated with the list as parent for layout parameters but not attached, because
            // AddHeaderView adds it as the list's first row; item positions therefore start at 1
            // for real data.
            View ActivityDetailHeaderPart = this.LayoutInflater.Inflate(Resource.Layout.ActivityDetailCellHeader, m_activityDetailListView, false);
            tvActivityMessageBanner = ActivityDetailHeaderPart.FindViewById<TextView>(Resource.Id.activity_messagebanner_tv);
            m_activityTitleLbl = ActivityDetailHeaderPart.FindViewById<TextView>(Resource.Id.activity_title_iv);
            m_activitySubtitleLbl = ActivityDetailHeaderPart.FindViewById<TextView>(Resource.Id.activity_subtitle_iv);
            m_activitySegmentedProgressBar = ActivityDetailHeaderPart.FindViewById<CustomSegmentedProgressBar>(Resource.Id.activity_segmentedprogressbar);
            m_activityCoverIV = ActivityDetailHeaderPart.FindViewById<ImageView>(Resource.Id.activity_cover_iv);
            m_claimCreditBtn = ActivityDetailHeaderPart.FindViewById<Button>(Resource.Id.activity_creditclaim_btn);
            m_activityInfoSC = ActivityDetailHeaderPart.FindViewById<CustomSegmentedControl>(Resource.Id.activity_info_segmented_control);

            //Segmented control style setup
            m_activityInfoSC.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#EEEEEE"));
            m_activityInfoSC.TextColor = Color.Black;
            m_activityInfoSC.BackColor = AndroidUtility.ParseHexStringToColor("#EEEEEE");
            m_activityInfoSC.BorderColor = Color.Transparent;
            m_activityInfoSC.SelectedTextColor = Color.Black;
            m_activityInfoSC.SelectedBackColor = Color.White;
            m_activityInfoSC.PressedTextColor = Color.Black;
            m_activityInfoSC.PressedBackColor = Color.Transparent;
            m_activityInfoSC.DisableTextColor = Color.Black;
            m_activityInfoSC.DisableBackColor = Color.Transparent;

            m_claimCreditBtn.Click -= HandleCreditRequestButtonClicked;
            m_claimCreditBtn.Click += HandleCreditRequestButtonClicked;
            // From this point row 0 of the list is this header, which is why
            // HandleActivityDetailClicked ignores position 0 and subtracts one.
            m_activityDetailListView.AddHeaderView(ActivityDetailHeaderPart);

            m_swipeRefreshActivityDetail = FindViewById<SwipeRefreshLayout>(Resource.Id.activitydetail_swiperefresh);
            // A pull only starts a scheduled sync; the spinner is stopped in
            // HandleScheduledDataSyncCompleted when that sync reports back.
            m_swipeRefreshActivityDetail.Refresh -= HandleSwipeToRefresh;
            m_swipeRefreshActivityDetail.Refresh += HandleSwipeToRefresh;
            //Activity Detail Header End

            //Credit Info
            m_timebaseCreditContainer = FindViewById<RelativeLayout>(Resource.Id.timebase_credit_container);
            m_timeBaseCreditIcon = FindViewById<ImageView>(Resource.Id.timebase_credit_icon_iv);
            m_totalTimeSpendTV = FindViewById<TextView>(Resource.Id.totaltimespend_tv);
            m_spendTV = FindViewById<TextView>(Resource.Id.timespendtext_tv);
            m_timebasedCreditList = FindViewById<CustomScrollListLabelInBox>(Resource.Id.credit_list_box);

            //Search View Part
            m_asset_searchview = FindViewById<SearchView>(Resource.Id.activitylist_searchview);
            m_cancelBtn = FindViewById<Button>(Resource.Id.cancel_btn);
            m_progressbar_search = FindViewById<ProgressBar>(Resource.Id.progressbar_search);
            m_searchResultRV = FindViewById<RecyclerView>(Resource.Id.search_result_rv);
            // Results get a vertical divider between rows and a linear vertical layout.
            m_searchResultRV.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));
            m_searchResultRVLayoutManager = new LinearLayoutManager(this);
            m_searchResultRV.SetLayoutManager(m_searchResultRVLayoutManager);
            m_searchInstructionTV = FindViewById<TextView>(Resource.Id.search_instruction_tv);
            m_searchResultView = FindViewById<LinearLayout>(Resource.Id.search_result_view);

            m_asset_searchview.SetQueryHint(ViewModel.SearchBarPlaceholder);
            // Not focusable at start, so the keyboard and search overlay do not open when the
            // screen appears; the search state begins only when focus moves to the query field.
            m_asset_searchview.Focusable = false;
            m_asset_searchview.SetOnQueryTextListener(this);
            m_asset_searchview.SetOnQueryTextFocusChangeListener(this);

            // The cancel button appears only once the search state is entered, in OnFocusChange or
            // HandlePerformSearch.
            m_cancelBtn.Visibility = ViewStates.Gone;
            m_cancelBtn.Click -= HandleCancelClicked;
            m_cancelBtn.Click += HandleCancelClicked;
        }
        /// <summary>
        /// Picks the data source in priority order: first a pending stack of notification targets,
        /// then a one-shot UserLearningActivity hand-off, and otherwise throws. Both sources are
        /// consumed so a later screen does not reuse them.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            if (AndroidStateActivity.Instance.NotificationHandlerParentUserActivityDetailStack != null &&
                AndroidStateActivity.Instance.NotificationHandlerParentUserActivityDetailStack.Count > 0)
            {
                // Takes the entry at the shared index and advances it, so successive detail
                // screens opened from one notification each get the next entry. Example: with a
                // stack of 2 and index 0, the first screen uses entry 0 and index becomes 1; the
                // second uses entry 1, index becomes 2, equals the count, and the stack is
                // cleared.
                ViewModel = new ActivityDetailViewModel(AndroidStateActivity.Instance.NotificationHandlerParentUserActivityDetailStack[AndroidStateActivity.Instance.NotificationHandlerActivityStackIndex]);
                AndroidStateActivity.Instance.NotificationHandlerActivityStackIndex += 1;

                if (AndroidStateActivity.Instance.NotificationHandlerActivityStackIndex == AndroidStateActivity.Instance.NotificationHandlerParentUserActivityDetailStack.Count)
                {
                    // Clearing the stack makes the next screen fall back to UserLearningActivity;
                    // the index is not reset here.
                    AndroidStateActivity.Instance.NotificationHandlerParentUserActivityDetailStack = null;
                }
            }
            else
            {
                if (AndroidStateActivity.Instance.UserLearningActivity != null)
                {
                    ViewModel = new ActivityDetailViewModel(AndroidStateActivity.Instance.UserLearningActivity);
                    // Cleared after use so the same activity is not shown again by a later screen
                    // without a fresh hand-off.
                    AndroidStateActivity.Instance.UserLearningActivity = null;
                }
                else
                {
                    throw new System.Exception("Need UserLearningActivity to create ActivityDetailViewModel");
                }
            }
        }
     
        protected override void OnStart()
        {
            base.OnStart();
        }
        /// <summary>
        /// Reloads on every resume so changes made on screens opened from here show when the user
        /// comes back.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (AndroidStateActivity.Instance.IsCrashEncounter)
            {
                return;
            }

            LoadActivityDetail();
            // Subscribed here and removed in OnPause, so sync results are applied only while this
            // screen is in front and the handler is never added twice.
            SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;
            // Search is offered only for multi-part activities that have at least one asset;
            // otherwise the search view is hidden.
            if (ViewModel.ParentAndAllChildAssetList.Count() > 0 && ViewModel.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.Multi_Part)
            {
                m_asset_searchview.Visibility = ViewStates.Visible;
            }
            else
            {
                m_asset_searchview.Visibility = ViewStates.Gone;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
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

        #region Event Handler
        /// <summary>
        /// The sync event may arrive off the main thread, so all work is posted to it. The activity
        /// is looked up again by ID: if it still exists the screen reloads, and if it is gone its
        /// progress was reset, so the user is told and sent to the course catalog. The refresh
        /// spinner is stopped in both cases.
        /// </summary>
        private void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        {
            Utility.InvokeOnMainThread(() => {
                UserLearningActivity _userLearningActivity = UserLearningActivity.GetUserLearningActivityByUserLearningActivityID(ViewModel.UserLearningActivity.UserLearningActivityID);

                if (_userLearningActivity != null)
                {
                    m_swipeRefreshActivityDetail.Refreshing = false;
                    LoadActivityDetail();
                }
                else
                {
                    m_swipeRefreshActivityDetail.Refreshing = false;
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ProgressReset,
                                                  LanguageManager.LocalizedInstruction.ProgressHasBeenReset,
                                                  LanguageManager.LocalizedButton.OK, 
                                                  () => {
                                                      NavigationUtility.NavigateToActivityCourseCatalogScreen(ViewModel.User, true);
                                                  });
                }
            });
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            //First parameter is the menu group
            menu.Add(0, m_deleteMenuId, 0, LanguageManager.LocalizedWord.Delete).SetIcon(Resource.Drawable.icon_delete).SetShowAsAction(ShowAsAction.Always);

            this.m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow goes through OnBackPressed, so it closes the search state first when
            // that is open, just like the back button.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                this.OnBackPressed();
                return true;
            }
            else if (item.ItemId == m_deleteMenuId)
            {
                ViewModel.DeleteLocalAssetsConfirmation();
                return true;
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }
        /// <summary>
        /// Ignores clicks while another activity is current and clicks on the header row at
        /// position 0. The row index is position minus one and points into the list for the
        /// selected tab, e.g. position 3 on the course tab is VisibleActivityPartDataList[2]. Event
        /// rows act only when their access button would show; course rows act only when the part
        /// has an action.
        /// </summary>
        private void HandleActivityDetailClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (AppDelegateBase.CurrentActivity == this && e.Position > 0)
            {
                var _selectedTab = ViewModel.ActivityInfoTabList[ViewModel.SelectedActivityInfoTabIndex];

                switch (_selectedTab)
                {
                    case ActivityDetailViewModel.ActivityInfoTabs.EventDetail:
                        ActivityDetailViewModel.LiveCourseSessionDetail _liveCourseActionItem = ViewModel.LiveCourseSessionDetailList[e.Position - 1];

                        if (_liveCourseActionItem.DoDisplayAccessButton)
                        {
                            _liveCourseActionItem.AccessOnlineMeeting();
                        }
                        break;
                    case ActivityDetailViewModel.ActivityInfoTabs.Course:

                        if (ViewModel.VisibleActivityPartDataList[e.Position - 1].Action != ActivityPartDetailListData.PartAction.NoAction)
                        {
                            ActivityPartDetailListData _item = ViewModel.VisibleActivityPartDataList[e.Position - 1];
                            ViewModel.HandleActionButtonClicked(_item);
                        }
                        break;
                    default:
                        // Reached only for a tab type with no case here.
                        throw new System.Exception("Unhadled Tab type on GetCell");
                }
            }
        }
        /// <summary>
        /// The current-activity check drops clicks that arrive after another screen has come to the
        /// front.
        /// </summary>
        private void HandleCreditRequestButtonClicked(object sender, EventArgs e)
        {
            if (AppDelegateBase.CurrentActivity == this)
            {
                ViewModel.HandleRequestCreditClicked();
            }
        }
        #endregion

        #region private Function
        /// <summary>
        /// Fills every header and credit view from the view model and then refreshes the list. On
        /// the first call the data is used as built in CreateViewModel; later calls, on resume or
        /// after a sync, first make the view model refresh its data.
        /// </summary>
        private void LoadActivityDetail()
        {   
            if (!m_isFirstLoad)
            {
                ViewModel.RefreshData();
            }

            //Message Banner
            if (!string.IsNullOrEmpty(ViewModel.ActivityBannerMessageHtml))
            {
                tvActivityMessageBanner.Visibility = ViewStates.Visible;
                // Green for a successful banner, red for any other style; the HTML is shown with
                // working links in the title's typeface.
                if (ViewModel.ActivityBannerStyle == ActivityDetailViewModel.BannerStyle.Successful)
                {
                    tvActivityMessageBanner.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#a6e6a6"));
                }
                else
                {
                    tvActivityMessageBanner.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#e6afaf"));
                }
                tvActivityMessageBanner.SetText(AndroidUtility.ConvertHTMLtoSpanned(ViewModel.ActivityBannerMessageHtml, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                tvActivityMessageBanner.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
                tvActivityMessageBanner.SetTypeface(m_activityTitleLbl.Typeface, TypefaceStyle.Normal);
                tvActivityMessageBanner.SetTextColor(Color.Black);
            }
            else
            {
                tvActivityMessageBanner.Visibility = ViewStates.Gone;
            }

            m_activityTitleLbl.Text = ViewModel.CourseTitle;

            if (!string.IsNullOrEmpty(ViewModel.CourseSubtitle))
            {
                m_activitySubtitleLbl.Visibility = ViewStates.Visible;
                m_activitySubtitleLbl.SetText(AndroidUtility.ConvertHTMLtoSpanned(ViewModel.CourseSubtitle, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                m_activitySubtitleLbl.SetTextColor(Color.Black);
            }
            else
            {
                m_activitySubtitleLbl.Visibility = ViewStates.Gone;
            }

            // The segment count comes from the same part list the loop below walks, so segment i
            // always matches part i.
            m_activitySegmentedProgressBar.SegmentCount = ViewModel.ActivityPartDataList.Count;

            if (!string.IsNullOrEmpty(ViewModel.RelativePathCoverImage))
            {

                // A stored relative path is used only if the file exists on disk; a missing path
                // or missing file both fall back to the default cover.
                string _fullfilepath = FileUtility.GetAbsoluteFilePath(ViewModel.RelativePathCoverImage);
                if (System.IO.File.Exists(_fullfilepath))
                {
                    Bitmap _bitmap = BitmapFactory.DecodeFile(_fullfilepath);
                    m_activityCoverIV.SetImageBitmap(_bitmap);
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
            for (int i = 0; i < ViewModel.ActivityPartDataList.Count; i++)
            {
                // Failed is checked before plain completion because a failed part is also marked
                // complete and would otherwise be coloured as completed.
                if (ViewModel.ActivityPartDataList[i].IsComplete && ViewModel.ActivityPartDataList[i].Status == ActivityPartDetailListData.PartStatus.Failed)
                {
                    m_activitySegmentedProgressBar.SegmentViewList[i].SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.FailedProgressBarBackgroundColor));
                }
                else if (ViewModel.ActivityPartDataList[i].IsComplete)
                {
                    m_activitySegmentedProgressBar.SegmentViewList[i].SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.CompleteProgressBarBackgroundColor));
                }
                else
                {
                    m_activitySegmentedProgressBar.SegmentViewList[i].SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.IncompleteProgressBarBackgroundColor));
                }
            }

            // The time-spent box shows only when the activity grants credit by engagement time and
            // the view model reports some credit info.
            if (ViewModel.LearningActivity.DoEngagementTimeBasedCredit && ViewModel.ActivityCreditInfo != ViewModel.NoCreditKeyword)
            {
                m_timebaseCreditContainer.Visibility = ViewStates.Visible;

                // A null time spent counts as 0 seconds. Whole days are counted into the hours:
                // 90000 seconds gives 25h0m, shown as "25h".
                TimeSpan _spentTime = TimeSpan.FromSeconds(ViewModel.UserLearningActivity.TimeSpentInSeconds.HasValue ? ViewModel.UserLearningActivity.TimeSpentInSeconds.Value : 0);
                // Hours are sized at 14 sp and the unit letters at 8 sp, converted to pixels for
                // this screen.
                m_totalTimeSpendTV.SetText(GenerateAttributedString((int)_spentTime.TotalHours, _spentTime.Minutes,
                                                                    AndroidUtility.ConvertSpToPixels(this, (float)14.0),
                                                                    AndroidUtility.ConvertSpToPixels(this, (float)8.0)), TextView.BufferType.Spannable);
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

            // With zero or one tab there is nothing to switch, so the control is hidden and the
            // list shows the view model's single selected tab.
            if (ViewModel.ActivityInfoTabList.Count > 1)
            {
                m_activityInfoSC.Visibility = ViewStates.Visible;
                // Setting the count builds the segment buttons that the loop below labels by
                // position.
                m_activityInfoSC.NumberOfSegments = ViewModel.ActivityInfoTabList.Count;

                for (int i = 0; i < ViewModel.ActivityInfoTabList.Count; i++)
                {
                    switch(ViewModel.ActivityInfoTabList[i])
                    {
                        case ActivityDetailViewModel.ActivityInfoTabs.EventDetail:
                            m_activityInfoSC.SegmentButtonList[i].Text = LanguageManager.LocalizedWord.Event;
                            break;
                        case ActivityDetailViewModel.ActivityInfoTabs.Course:
                            m_activityInfoSC.SegmentButtonList[i].Text = LanguageManager.LocalizedWord.Course;
                            break;
                        default:
                            throw new System.Exception("Unhandled activity info tab type");
                    }
                }
                // The segment of the view model's saved tab index is checked so a reload keeps the
                // user's tab.
                m_activityInfoSC.SegmentButtonList[ViewModel.SelectedActivityInfoTabIndex].Checked = true;
                m_activityInfoSC.Invalidate();

                // Removed then added because this method runs on every resume and sync, and each
                // run must leave exactly one handler.
                m_activityInfoSC.CheckedChange -= m_activityInfoSC_CheckedChange;
                m_activityInfoSC.CheckedChange += m_activityInfoSC_CheckedChange;
            }
            else
            {
                m_activityInfoSC.Visibility = ViewStates.Gone;
            }

            m_activityDetailList_Adapter.UpdateData();
            // Set after the first full pass so later calls refresh the view model first.
            m_isFirstLoad = false;
        }
        /// <summary>
        /// Turns the checked button's id into its position among the control's children, stores
        /// that as the selected tab index, and rebuilds the list for that tab. Positions match
        /// ActivityInfoTabList because LoadActivityDetail labelled the buttons in that order.
        /// </summary>
        void m_activityInfoSC_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            this.ViewModel.SelectedActivityInfoTabIndex = m_activityInfoSC.IndexOfChild(this.FindViewById(m_activityInfoSC.CheckedRadioButtonId));
            m_activityDetailList_Adapter.UpdateData();
        }
        /// <summary>
        /// The true argument is passed through to the sync; the results arrive through the
        /// ScheduledDataSyncCompleted event, not from this await.
        /// </summary>
        private async void HandleSwipeToRefresh(object sender, EventArgs e)
        {
            await SyncManager.PerformScheduledDataSync(ViewModel.User, true);   
        }

        /// <summary>
        /// Builds text such as "2h15m", "3h" or "45m", with the numbers at aFontSizeH1 and the unit
        /// letters at aFontSizeH2. Zero hours gives minutes only, so zero hours and zero minutes
        /// gives "0m"; whole hours with zero minutes drop the minutes.
        /// </summary>
        public Android.Text.ISpanned GenerateAttributedString(int aHour, int aMinute, int aFontSizeH1, int aFontSizeH2)
        {
            string _message = string.Empty;
            if (aHour > 0)
            {
                if (aMinute > 0)
                {
                    _message = string.Format("{0}h{1}m", aHour, aMinute);
                }
                else
                {
                    _message = string.Format("{0}h", aHour);
                }
            }
            else
            {
                _message = string.Format("{0}m", aMinute);
            }

            SpannableStringBuilder titleAttr = new SpannableStringBuilder(_message);

            // Initialize
            int? _secondSubStringStartIndex = null;
            int? _firstSubStringStartIndex = null;
            int? _secondSubStringEndIndex = null;

            #region Setup Attributed String Base on length
            // Span ranges are start-inclusive, end-exclusive character indexes. For 25 hours 5
            // minutes the text is "25h5m": h is at 2, m at 4, and minutes start at 2 + 1 = 3, so
            // the numbers get [0,2) and [3,4) and the letters [2,3) and [4,5).
            if (aHour > 0)
            {
                if (aMinute > 0)
                {
                    _firstSubStringStartIndex = _message.IndexOf("h");
                    _secondSubStringStartIndex = _message.IndexOf("m");
                    _secondSubStringEndIndex = aHour.ToString().Length + 1;
                    titleAttr.SetSpan(new AbsoluteSizeSpan(aFontSizeH1), 0, aHour.ToString().Length, SpanTypes.ExclusiveExclusive);
                    titleAttr.SetSpan(new AbsoluteSizeSpan(aFontSizeH1), _secondSubStringEndIndex.Value, _secondSubStringEndIndex.Value + aMinute.ToString().Length, SpanTypes.ExclusiveExclusive);
                    titleAttr.SetSpan(new AbsoluteSizeSpan(aFontSizeH2), _firstSubStringStartIndex.Value, _firstSubStringStartIndex.Value + 1, SpanTypes.ExclusiveExclusive);
                    titleAttr.SetSpan(new AbsoluteSizeSpan(aFontSizeH2), _secondSubStringStartIndex.Value, _secondSubStringStartIndex.Value + 1, SpanTypes.ExclusiveExclusive);
                }
                else
                {
                    // For 3 hours and no minutes the text is "3h": the number gets [0,1) and the h
                    // gets [1,2).
                    _firstSubStringStartIndex = _message.IndexOf("h");
                    titleAttr.SetSpan(new AbsoluteSizeSpan(aFontSizeH1), 0, aHour.ToString().Length, SpanTypes.ExclusiveExclusive);
                    titleAttr.SetSpan(new AbsoluteSizeSpan(aFontSizeH2), _firstSubStringStartIndex.Value, _firstSubStringStartIndex.Value + 1, SpanTypes.ExclusiveExclusive);
                }
            }
            else
            {
                // For 45 minutes the text is "45m": IndexOf gives 2, so the number gets [0,2) and
                // the m gets [2,3).
                _secondSubStringStartIndex = _message.IndexOf("m");
                _secondSubStringEndIndex = 0;
                titleAttr.SetSpan(new AbsoluteSizeSpan(aFontSizeH1), 0, aMinute.ToString().Length, SpanTypes.ExclusiveExclusive);
                titleAttr.SetSpan(new AbsoluteSizeSpan(aFontSizeH2), _secondSubStringStartIndex.Value, _secondSubStringStartIndex.Value + 1, SpanTypes.ExclusiveExclusive);
            }
            #endregion

            return titleAttr;
        }

        /// <summary>
        /// Leaves the search state and shows the detail list again. Focus is cleared before the
        /// query is emptied, so if that change schedules a search, HandlePerformSearch finds the
        /// view unfocused and does not reopen the search state. The instruction text is refreshed
        /// before being hidden so it is correct when shown next.
        /// </summary>
        private void HandleCancelClicked(object sender, EventArgs e)
        {
            m_cancelSearchClicked = true;
            m_asset_searchview.ClearFocus();
            m_asset_searchview.SetQuery("", false);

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
            if (m_activityDetailListView.Visibility != ViewStates.Visible)
            {
                m_activityDetailListView.Visibility = ViewStates.Visible;
            }
            if (m_progressbar_search.Visibility != ViewStates.Gone)
            {
                m_progressbar_search.Visibility = ViewStates.Gone;
            }
        }


        /// <summary>
        /// While the search state hides the detail list, back closes the search and brings the list
        /// back instead of leaving the screen; only when the list is already visible does back
        /// leave the screen.
        /// </summary>
        public override void OnBackPressed()
        {
            if (this.m_activityDetailListView.Visibility != ViewStates.Visible)
            {
                if (m_searchInstructionTV.Visibility != ViewStates.Invisible)
                {
                    m_searchInstructionTV.Visibility = ViewStates.Invisible;
                }
                if (m_searchResultRV.Visibility != ViewStates.Invisible)
                {
                    m_searchResultRV.Visibility = ViewStates.Invisible;
                }
                if (this.m_activityDetailListView.Visibility != ViewStates.Visible)
                {
                    m_activityDetailListView.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                base.OnBackPressed();
            }
        }

        #endregion

        #region View.IOnFocusChangeListener
        /// <summary>
        /// Gaining focus with an empty query opens the search state: the instruction and cancel
        /// button show, results hide, and the list becomes invisible rather than gone. Because it
        /// is no longer Visible, OnBackPressed and the search result step treat the screen as being
        /// in search mode. Losing focus, or gaining it with text already present, changes nothing
        /// here.
        /// </summary>
        void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
        {
            if (hasFocus && string.IsNullOrEmpty(m_asset_searchview.Query))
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
                if (m_activityDetailListView.Visibility != ViewStates.Invisible)
                {
                    m_activityDetailListView.Visibility = ViewStates.Invisible;
                }

            }
        }
        #endregion

        #region SearchView.IOnQueryTextListener
        /// <summary>
        /// Debounces typing: the pending timer is taken atomically and stopped, and a new 500 ms
        /// timer is started for the latest text. Example: typing "a" then "b" within half a second
        /// stops the "a" timer, so only "ab" is searched. The timer fires on a pool thread, so
        /// PerformSearch and its handler run off the main thread.
        /// </summary>
        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            System.Timers.Timer _previousTimer = Interlocked.Exchange(ref timer, null);
            if (_previousTimer != null)
            {
                _previousTimer.Stop();
            }
            // The timer is stored before its handler is attached and started, so
            // HandlePerformSearch can find it in the shared field when it fires.
            timer = new System.Timers.Timer(500);// 0.5 seconds
            timer.AutoReset = false; //so that it only calls the method once

            // The lambda captures this call's newText, so each timer searches the text it was
            // started for.
            timer.Elapsed += (sender, e) => {
                if (PerformSearch != null)
                {
                    PerformSearch(sender, new PerformSearchEventArgs(newText));
                }
            };
            timer.Start();

            #region Event Handler
            // Removed and re-added on every keystroke so HandlePerformSearch stays subscribed
            // exactly once.
            PerformSearch -= HandlePerformSearch;
            PerformSearch += HandlePerformSearch;
            #endregion

            // False leaves the search view's own default handling for the text change in place.
            return false;
        }

        // Declare the event
        public event EventHandler<PerformSearchEventArgs> PerformSearch;
        /// <summary>
        /// Carries the query text from the timer that fired to HandlePerformSearch.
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
        /// Runs on the timer's thread and does every view change through InvokeOnMainThread. The
        /// static mutex lets only one search run at a time across timers and instances; it is
        /// released by this same thread at the end.
        /// </summary>
        private void HandlePerformSearch(object sender, PerformSearchEventArgs e)
        {
            // Stops and drops the timer that just fired so OnQueryTextChange does not stop it
            // again. A newer timer started meanwhile is left in place.
            System.Timers.Timer _firedTimer = sender as System.Timers.Timer;
            if (_firedTimer != null && Interlocked.CompareExchange(ref timer, null, _firedTimer) == _firedTimer)
            {
                _firedTimer.Stop();
            }
            string _querySearch = e.QuerySearch;
            m_performSearchLock.WaitOne();

            // With focus, an empty query shows the instruction prompt, and a non-empty one shows
            // the progress bar, runs the view model search on this background thread, and posts
            // the result. Without focus, as after cancel, the search state is not reopened; only
            // the progress bar is hidden.
            if (m_currentKeyword != _querySearch)
            {
                if (this.m_asset_searchview.HasFocus)
                {
                    m_cancelSearchClicked = false;
                    if (string.IsNullOrEmpty(e.QuerySearch))
                    {
                        Utility.InvokeOnMainThread(() => {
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
                            if (m_activityDetailListView.Visibility != ViewStates.Invisible)
                            {
                                m_activityDetailListView.Visibility = ViewStates.Invisible;
                            }
                        });
                    }
                    else
                    {
                        Utility.InvokeOnMainThread(() => {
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
                                if (m_activityDetailListView.Visibility != ViewStates.Gone)
                                {
                                    m_activityDetailListView.Visibility = ViewStates.Gone;
                                }
                                m_progressbar_search.Visibility = ViewStates.Visible;
                            }
                        });

                        m_performSearchTime.Start();
                        // This call runs on the timer thread while the mutex is held, so a newer
                        // search waits until it returns.
                        var _searchResult = ViewModel.PerformSearch(e.QuerySearch);
                        m_performSearchTime.Stop();
                        m_performSearchTime.Reset();

                        // The result is applied only if the detail list is still not Visible when
                        // the posted work runs; if the user cancelled or went back meanwhile, the
                        // result is dropped.
                        Utility.InvokeOnMainThread(() => {
                            if (m_activityDetailListView.Visibility != ViewStates.Visible)
                            {
                                if (_searchResult.Count > 0)
                                {
                                    if (this.m_searchResultRV.Visibility != ViewStates.Visible)
                                    {
                                        this.m_searchResultRV.Visibility = ViewStates.Visible;
                                    }
                                    if (m_activityDetailListView.Visibility != ViewStates.Invisible)
                                    {
                                        m_activityDetailListView.Visibility = ViewStates.Invisible;
                                    }

                                    // The adapter is created on the first non-empty result and
                                    // attached once; later results replace its items.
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
                                        // Re-subscribed after each update so the click handler
                                        // stays attached exactly once.
                                        m_searchResultRVAdapter.ItemClicked -= HandleSearchResultClicked;
                                        m_searchResultRVAdapter.ItemClicked += HandleSearchResultClicked;
                                    }
                                }
                                else
                                {
                                    // An empty result turns the instruction label into a
                                    // no-results message and keeps the list and results hidden.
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
                // Runs for every new query, focused or not, so the progress bar shown above never
                // stays on screen.
                Utility.InvokeOnMainThread(() => {
                    if (m_progressbar_search.Visibility != ViewStates.Gone)
                    {
                        m_progressbar_search.Visibility = ViewStates.Gone;
                    }
                });
            }
            m_performSearchLock.ReleaseMutex();
        }
        /// <summary>
        /// False leaves submit to the search view's default handling; searches run from text
        /// changes only.
        /// </summary>
        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string query)
        {
            return false;
        }

        /// <summary>
        /// Ignored unless this screen is current. The tapped view holder is mapped to its adapter
        /// position, and the asset at that position goes to the view model to open.
        /// </summary>
        private void HandleSearchResultClicked(object sender, SearchAssetListRVAdapter.ItemClickedEventArgs e)
        {
            if (AppDelegateBase.CurrentActivity == this)
            {
                LinearLayoutManager _layoutManager = (LinearLayoutManager)m_searchResultRV.GetLayoutManager();
                ViewModel.ActivityDocumentListItemClicked(m_searchResultRVAdapter.Item(m_searchResultRV.GetChildAdapterPosition(e.Holder)).CurrentAsset);
            }
        }
        #endregion

        /// <summary>
        /// True until the first LoadActivityDetail finishes, so the first load skips the view model
        /// refresh.
        /// </summary>
        private bool m_isFirstLoad = true;


        /// <summary>
        /// Static, so searches from every instance of this screen share one lock and never run at
        /// the same time.
        /// </summary>
        private static Mutex m_performSearchLock = new Mutex();
    }
}
