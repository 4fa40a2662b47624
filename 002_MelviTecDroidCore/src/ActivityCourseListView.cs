/*
 * Shows a user's course list on Android, either under a course catalog (AppConfig.DoCourseCatalog)
 * or as a home screen whose navigation drawer swaps the list for settings, support and message
 * center fragments. OnCreate picks the layout and binds views to a view model that CreateViewModel
 * builds from AndroidStateActivity values. Two RecyclerViews, the course list and search results,
 * share the screen, and their visibility states act as the screen's mode for refresh, filter, sort
 * and back handling. Typing starts a 500 ms timer whose handler searches off the UI thread under a
 * mutex, and syncs end in RefreshView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using MelviTec.Constant;
using MelviTec.InterfaceModel;
using MelviTec.ViewModel;
using SearchView = Android.Widget.SearchView;

namespace MelviTec.DroidCore
{
	
	[Activity(
		Label = "ActivityCourseListView",
		Theme = "@style/OasisTheme.Activity",
		ParentActivity = typeof(ActivityCourseCatalogView),
		ConfigurationChanges = (ConfigChanges)(ConfigChanges.ScreenSize | ConfigChanges.Orientation)
	)]
	public partial class ActivityCourseListView : OasisAppCompatActivityBase, SearchView.IOnQueryTextListener, View.IOnClickListener, View.IOnFocusChangeListener, global::Android.Widget.AbsListView.IOnScrollListener, NavigationView.IOnNavigationItemSelectedListener
	{
		
		/// <summary>
		/// Set by CreateViewModel and read from OnCreate onward, so it must exist before OnCreate
		/// reaches the toolbar title.
		/// </summary>
		public ActivityCourseListViewModel ViewModel { get; private set; }
		
		/* attribute: view models */
		int m_userID;
		/// <summary>
		/// Only filled in catalog mode when AndroidStateActivity carries an option id; otherwise it
		/// keeps its default of zero.
		/// </summary>
		int m_searchCriteriaOptionID;
		ActivityCourseCatalogViewModel.CourseCatalogType m_catalogType;
		
		/* UI Objects */
		LinearLayout m_courseListContainer;
		/// <summary>
		/// Drawer mode only: hosts the settings, support and message center fragments and is shown
		/// in place of m_courseListContainer.
		/// </summary>
		FrameLayout m_menuDrawerContainer;
		/// <summary>
		/// Null in catalog mode, because only the drawer layout is searched for it; the drawer
		/// handlers are only wired in drawer mode.
		/// </summary>
		DrawerLayout m_drawerLayout;
		RelativeLayout m_navDrawerContainerLayout;
		NavigationView m_NavView;

		/// <summary>
		/// Each fragment is created at most once and reused when its drawer item is picked again.
		/// </summary>
		SettingFragment m_settingFragment;
		const string m_settingFragmentTag = "SettingFragment";

		SupportFragment m_supportFragment;
		const string m_supportFragmentTag = "SupportFragment";

		MessageCenterFragment m_messageCenterFragment;
		const string m_messageCenterFragmentTag = "MessageCenterFragment";

		/// <summary>
		/// Holds only the most recently started transaction; every drawer switch begins and commits
		/// a fresh one.
		/// </summary>
		FragmentTransaction m_fragmentTr;

		/* RecyclerView objects */
		RecyclerView m_courseActivityRV;
		RecyclerView.LayoutManager m_courseActivityRVLayoutManager;
        /// <summary>
        /// Left null when the list is empty at load and created later by RefreshView once courses
        /// appear.
        /// </summary>
        CourseListRVAdapter m_courseActivityRVAdapter;

        /* Additional UI Views */
        Android.Support.V7.Widget.Toolbar toolbar;	
		/// <summary>
		/// Shown in place of the list when the summed activity count is zero; its text depends on
		/// the catalog type.
		/// </summary>
		TextView m_NoCourseTV;

        SearchView m_course_searchview;
        Button m_cancelBtn;

        /// <summary>
        /// Its Refreshing flag is turned off only at the end of RefreshView.
        /// </summary>
        SwipeRefreshLayout m_swipeRefreshLayout;

        /* Feature Attributes */
        const int m_filterMenuId = 99;
		const int m_sortMenuId = 98;
        /// <summary>
        /// False while a drawer fragment replaces the course list, so OnCreateOptionsMenu leaves
        /// out filter and sort for the non-catalog case.
        /// </summary>
        bool m_courseListVisible = true;
        /// <summary>
        /// Lets OnResume skip the refresh that would repeat the binding OnCreate has just done.
        /// </summary>
        bool m_isFirstLoad = true;
        ProgressBar m_progressbar_search;

        /* Course Search List */
        RecyclerView m_searchResultRV;
        RecyclerView.LayoutManager m_searchResultRVLayoutManager;
        CourseListRVAdapter m_searchResultRVAdapter;

        TextView m_searchInstructionTV;
        LinearLayout m_searchResultView;

        /// <summary>
        /// Debounce timer for search input. It is static, so it is shared by every instance of this
        /// activity; null means no search is pending.
        /// </summary>
        static System.Timers.Timer timer;

        public string CourseCatalogFragmentTag
        {
            get
            {
                // Returns the settings fragment tag, the only tag this getter reads.
                return m_settingFragmentTag;
            }
        }

        public RecyclerView CourseActivityRV
        {
            get
            {
                return m_courseActivityRV;
            }
        }

        public RecyclerView SearchResultRV
        {
            get
            {
                return m_searchResultRV;
            }
        }

        /// <summary>
        /// Raised from the debounce timer's Elapsed handler, so its subscribers run on a thread
        /// pool thread, not the UI thread.
        /// </summary>
        public event EventHandler<PerformSearchEventArgs> PerformSearch;
        /// <summary>
        /// Last filter chosen in the filter screen; passed back to that screen so it opens with the
        /// current choice.
        /// </summary>
        CourseCatalogFilterType m_selectedFilter;
        /// <summary>
        /// Kept from OnCreateOptionsMenu so UpdateFilterIcon can change the filter icon later.
        /// </summary>
        IMenu m_menu;
		string m_currentKeyword;

        bool m_cancelSearchClicked = false;
        /// <summary>
        /// The whole setup is skipped after a recorded crash, leaving no content view and all view
        /// fields null. Catalog mode uses a plain layout with an up button; otherwise the drawer
        /// layout is used and the settings fragment is loaded, hidden, into the container while the
        /// course list stays visible.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
				if (AppConfig.DoCourseCatalog)
				{
					SetContentView(Resource.Layout.ActivityCourseListLayout);
				}
				else
				{
					SetContentView(Resource.Layout.ActivityCourseListDrawerLayout);
					m_courseListContainer = FindViewById<LinearLayout>(Resource.Id.course_list_container);
					m_menuDrawerContainer = FindViewById<FrameLayout>(Resource.Id.container);
					m_courseListContainer.Visibility = ViewStates.Visible;
					m_menuDrawerContainer.Visibility = ViewStates.Gone;

					// Preloads the settings fragment so the container already has content before
					// any drawer item is picked.
					m_fragmentTr = FragmentManager.BeginTransaction();

					m_settingFragment = new SettingFragment();
					m_fragmentTr.Replace(Resource.Id.container, m_settingFragment, m_settingFragmentTag);
					m_fragmentTr.Commit();

					m_navDrawerContainerLayout = FindViewById<RelativeLayout>(Resource.Id.navdrawer_container);
					m_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.CourseCatalog_DrawerLayout);
					m_NavView = FindViewById<NavigationView>(Resource.Id.coursecatalog_NavView);
					// GravityFlags.Start selects the drawer on the leading edge, which is where
					// the toolbar menu icon opens it.
					if (m_drawerLayout.IsDrawerOpen((int) GravityFlags.Start))
					{
						m_drawerLayout.CloseDrawer((int)GravityFlags.Start);
					}

					if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.TextColor))
					{
						m_NavView.ItemTextColor = ColorStateList.ValueOf(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.TextColor));
					}
					// The icon tint also takes the flyout text color, so icons match the item
					// labels.
					if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.TextColor))
					{
						m_NavView.ItemIconTintList = ColorStateList.ValueOf(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.TextColor));
					}
					if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.BackgroundColor))
					{
						m_navDrawerContainerLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.BackgroundColor));
					}
				}

				// Each new screen starts unfiltered, which matches the plain filter icon set in
				// OnCreateOptionsMenu.
				m_selectedFilter = CourseCatalogFilterType.All;
				toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
				// Without a toolbar no action bar is set, and in drawer mode the drawer then has
				// no menu icon to open it.
				if (toolbar != null)
				{
					SetSupportActionBar(toolbar);
					SupportActionBar.Title = ViewModel.Title;

					if (AppConfig.DoCourseCatalog)
					{
						SupportActionBar.SetDisplayHomeAsUpEnabled(true);
					}
					else
					{
						toolbar.SetNavigationIcon(Resource.Drawable.icon_menu);
						// Routes the menu icon tap to View.IOnClickListener.OnClick, which opens
						// the drawer.
						toolbar.SetNavigationOnClickListener(this);

						m_NavView.SetNavigationItemSelectedListener(this);
					}
				}


                m_swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.activitylist_swiperefresh);
                
                m_courseActivityRV = FindViewById<RecyclerView>(Resource.Id.activitycourse_rv);
                // Both lists are vertical with divider lines between rows.
                m_courseActivityRV.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));

                m_courseActivityRVLayoutManager = new LinearLayoutManager(this);
                m_courseActivityRV.SetLayoutManager(m_courseActivityRVLayoutManager);

                m_NoCourseTV = FindViewById<TextView>(Resource.Id.no_course_tv);
                m_course_searchview = FindViewById<SearchView>(Resource.Id.activitylist_searchview);
                m_cancelBtn = FindViewById<Button>(Resource.Id.cancel_btn);

                m_progressbar_search = FindViewById<ProgressBar>(Resource.Id.progressbar_search);

                m_searchResultRV = FindViewById<RecyclerView>(Resource.Id.search_result_rv);
                m_searchResultRV.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));

                m_searchResultRVLayoutManager = new LinearLayoutManager(this);
                m_searchResultRV.SetLayoutManager(m_searchResultRVLayoutManager);

                m_searchInstructionTV = FindViewById<TextView>(Resource.Id.search_instruction_tv);
                m_searchResultView = FindViewById<LinearLayout>(Resource.Id.search_result_view);

                // The list counts as empty when the activity counts summed over all sections are
                // zero, even if sections exist. In that case the adapter is not created here, and
                // every later use of m_courseActivityRVAdapter must allow for null.
                if (ViewModel.FilteredCourseList.Select(x => x.ActivityDataListCount).Sum() > 0)
                {
                    m_courseActivityRVAdapter = new CourseListRVAdapter(this, ViewModel.FilteredCourseList, ViewModel.ActivityProgressDataList);
                    m_courseActivityRV.SetAdapter(m_courseActivityRVAdapter);
                }
                else
                {
                    m_swipeRefreshLayout.Visibility = ViewStates.Gone;
                    m_searchResultRV.Visibility = ViewStates.Gone;

                    m_NoCourseTV.Visibility = ViewStates.Visible;
                    // Without a catalog or in the AllCourses catalog, an empty list means the user
                    // has no course access; a narrower catalog only found nothing.
                    if (!ViewModel.HasCatalog || ViewModel.CatalogType == ActivityCourseCatalogViewModel.CourseCatalogType.AllCourses)
                    {
                        m_NoCourseTV.Text = LanguageManager.LocalizedInstruction.DontHaveAccessToAnyCourse;
                    }
                    else
                    {
                        m_NoCourseTV.Text = LanguageManager.LocalizedWord.NoCourseFound;
                    }
                }

                if (m_courseActivityRVAdapter != null)
                {
                    // Removing before adding keeps exactly one subscription if this code runs
                    // again.
                    m_courseActivityRVAdapter.ItemClicked -= HandleAssetClicked;
                    m_courseActivityRVAdapter.ItemClicked += HandleAssetClicked;
                }

                m_course_searchview.SetQueryHint(ViewModel.SearchBarPlaceholder);
                // Keeps the search view from taking focus when the screen opens, so the search
                // instructions do not appear on their own.
                m_course_searchview.Focusable = false;
                m_course_searchview.SetOnQueryTextListener(this);
                m_course_searchview.SetOnQueryTextFocusChangeListener(this);

                // The cancel button only appears once the search view gains focus.
                m_cancelBtn.Visibility = ViewStates.Gone;
                m_cancelBtn.Text = LanguageManager.LocalizedButton.Cancel;
                m_cancelBtn.Click -= HandleCancelClicked;
                m_cancelBtn.Click += HandleCancelClicked;

                m_swipeRefreshLayout.Refresh -= HandleSwipteToRefresh;
                m_swipeRefreshLayout.Refresh += HandleSwipteToRefresh;

                // Search is offered only for the plain course list and the AllCourses catalog;
                // other catalog types hide it.
                if (ViewModel.HasCatalog && ViewModel.CatalogType != ActivityCourseCatalogViewModel.CourseCatalogType.AllCourses)
                {
                    m_course_searchview.Visibility = ViewStates.Gone;
                }

                if (!AppConfig.DoCourseCatalog)
				{
					// The store review prompt runs only on the drawer home screen; its texts are
					// set in CreateViewModel.
					AuditApp.Android.AndroidPlaystoreAudit.Instance.Run(this);
				}

                // Applies the localized labels right after the views are found.
                SetActivityText(null);
            }
        }

        /// <summary>
        /// Relabels the drawer items and the search texts from LanguageManager, so calling it again
        /// after a language change updates them in place. The argument is not read.
        /// </summary>
        public void SetActivityText(string aCurrentFragmentTitle=null)
		{
            // m_NavView only exists in drawer mode, so the drawer items are relabeled only there.
            if (!AppConfig.DoCourseCatalog)
			{
				var menu = m_NavView.Menu;
				var menuItem = menu.FindItem (Resource.Id.action_myactivities);
				menuItem.SetTitle (LanguageManager.LocalizedWord.MyCourses);
				var menuItem1 = menu.FindItem (Resource.Id.action_settings);
				menuItem1.SetTitle (LanguageManager.LocalizedWord.Settings);
				var menuItem2 = menu.FindItem (Resource.Id.action_support);
				menuItem2.SetTitle (LanguageManager.LocalizedWord.Support);
				var menuItem3 = menu.FindItem (Resource.Id.action_messageCenter);
				menuItem3.SetTitle (LanguageManager.LocalizedWord.MessageCenter);
				var menuItem4 = menu.FindItem (Resource.Id.action_logoff);
				menuItem4.SetTitle (LanguageManager.LocalizedWord.LogOff);
			}

			m_cancelBtn.Text = LanguageManager.LocalizedButton.Cancel;
            m_course_searchview.SetQueryHint(ViewModel.SearchBarPlaceholder);
		}

        /// <summary>
        /// In catalog mode UserID and CatalogType are required and SearchCriteriaOptionID is
        /// optional; anything else throws. The option id is cleared once used, so a later creation
        /// builds a view model without it, and UserID is cleared unless the screen was opened from
        /// a notification.
        /// </summary>
        protected override void CreateViewModel()
        {
			base.CreateViewModel();

			if (AppConfig.DoCourseCatalog)
			{
				if (AndroidStateActivity.Instance.UserID != null &&
					AndroidStateActivity.Instance.CourseCatalogType != null &&
					AndroidStateActivity.Instance.SearchCriteriaOptionID != null)
				{
					m_userID = (int)AndroidStateActivity.Instance.UserID;
					m_searchCriteriaOptionID = (int)AndroidStateActivity.Instance.SearchCriteriaOptionID;
					m_catalogType = (ActivityCourseCatalogViewModel.CourseCatalogType)AndroidStateActivity.Instance.CourseCatalogType;
					ViewModel = new ActivityCourseListViewModel(m_userID, m_catalogType, m_searchCriteriaOptionID);

					// Clears the option so it applies to this screen only.
					AndroidStateActivity.Instance.SearchCriteriaOptionID = null;
				}
				else if (AndroidStateActivity.Instance.UserID != null &&
						 AndroidStateActivity.Instance.CourseCatalogType != null &&
						 AndroidStateActivity.Instance.SearchCriteriaOptionID == null)
				{
					m_userID = (int)AndroidStateActivity.Instance.UserID;
					m_catalogType = (ActivityCourseCatalogViewModel.CourseCatalogType)AndroidStateActivity.Instance.CourseCatalogType;

					ViewModel = new ActivityCourseListViewModel(m_userID, m_catalogType);
				}
				else
				{
					throw new Exception("Need UserID, CatalogType, and SearchCriteriaOptionID(Option) to create ActivityCourseListViewModel");
				}

				if (!AndroidStateActivity.Instance.IsFromNotification)
				{
					AndroidStateActivity.Instance.UserID = null;
				}
			}
			else
			{
				// Drawer mode has no catalog type and casts UserID directly, so the id must
				// already be set in AndroidStateActivity.
				m_userID = (int)AndroidStateActivity.Instance.UserID;
				ViewModel = new ActivityCourseListViewModel(m_userID);

				// Sets the texts of the review prompt that OnCreate later runs.
				AuditApp.Android.AndroidPlaystoreAudit.Instance.Localize(
					LanguageManager.LocalizedInstruction.ReviewOurApp,
					LanguageManager.LocalizedWord.RemindMeLater,
					LanguageManager.LocalizedWord.DontRemindMe,
					LanguageManager.LocalizedWord.ReviewApp); 
			}
        }

        /// <summary>
        /// The only listener set through SetNavigationOnClickListener here is the toolbar menu icon
        /// in drawer mode, so every call opens the drawer.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
		{
			m_drawerLayout.OpenDrawer((int) GravityFlags.Start);
		}
			
		/// <summary>
		/// My Courses brings the list back; the other content items hide the list, show the
		/// fragment container and rebuild the options menu so filter and sort drop out. Log off
		/// hands control to NavigationUtility. Returning false for any other id leaves that item
		/// unselected.
		/// </summary>
		bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
		{
			// Marks the item checked before the id is tested, so even log off and unknown ids are
			// checked.
			menuItem.SetChecked(true);
			int id = menuItem.ItemId;
			m_drawerLayout.CloseDrawers();
			if (id == Resource.Id.action_myactivities)
			{
				NavigateToHomeScreen();
				return true;
			}
			m_courseListContainer.Visibility = ViewStates.Gone;
			m_menuDrawerContainer.Visibility = ViewStates.Visible;
			m_courseListVisible = false;
			// Rebuilds the menu now that m_courseListVisible is false.
			InvalidateOptionsMenu();
			if (id == Resource.Id.action_settings)
			{
                if (toolbar != null) { SupportActionBar.Title = LanguageManager.LocalizedWord.Settings; }
                if (m_settingFragment == null)
                {
                    m_settingFragment = new SettingFragment();
                }
                m_fragmentTr = FragmentManager.BeginTransaction();
                // Each item replaces whatever fragment is in the container, using its own tag.
                m_fragmentTr.Replace(m_menuDrawerContainer.Id, m_settingFragment, m_settingFragmentTag);
                m_fragmentTr.Commit();
                return true;
            }
			else if (id == Resource.Id.action_support)
			{
                if (toolbar != null) { SupportActionBar.Title = LanguageManager.LocalizedWord.Support; }
				if (m_supportFragment == null)
				{
					m_supportFragment = new SupportFragment();
				}
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(m_menuDrawerContainer.Id, m_supportFragment, m_supportFragmentTag);
                m_fragmentTr.Commit();
                return true;
            }
			else if (id == Resource.Id.action_messageCenter)
			{
                if (toolbar != null) { SupportActionBar.Title = LanguageManager.LocalizedWord.MessageCenter; }
                if (m_messageCenterFragment == null)
                {
                    m_messageCenterFragment = new MessageCenterFragment();
                }
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(m_menuDrawerContainer.Id, m_messageCenterFragment, m_messageCenterFragmentTag);
                m_fragmentTr.Commit();
                return true;
            }
            else if (id == Resource.Id.action_logoff)
            {
                NavigationUtility.Logout(false);         
                return true;
            }
            else
            {
                return false;
            }
        }

		/// <summary>
		/// Undoes a drawer switch: restores the title, checks the first drawer item, shows the
		/// list, rebuilds the menu with filter and sort, and reloads data.
		/// </summary>
		public void NavigateToHomeScreen()
		{
            if (toolbar != null) { SupportActionBar.Title = ViewModel.Title; }

			// Assumes My Courses is the first item in the drawer menu.
			m_NavView.Menu.GetItem(0).SetChecked(true);
			m_courseListContainer.Visibility = ViewStates.Visible;
			m_menuDrawerContainer.Visibility = ViewStates.Gone;
			m_courseListVisible = true;
			InvalidateOptionsMenu();
            RefreshView();
		}


        /// <summary>
        /// Sync completion is only followed while the screen is in the foreground, between this
        /// subscription and the matching removal in OnPause.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                if (!m_isFirstLoad)
                {
                    RefreshView();
                }

                SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;

                m_isFirstLoad = false;
				// Unread messages are shown only on the drawer home screen while the list, not a
				// fragment, is on screen.
				if (!AppConfig.DoCourseCatalog && m_courseListContainer != null && m_courseListContainer.Visibility == ViewStates.Visible)
				{
					AppDelegateBase.Instance.DisplayUnreadMobileMessages ();
				}
            }
        }

        /// <summary>
        /// Removing the handler here pairs with the addition in OnResume, so each resume adds
        /// exactly one handler.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
        }


        /// <summary>
        /// The refresh is posted to the main thread because RefreshView changes views.
        /// </summary>
        void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        {
            Utility.InvokeOnMainThread(() =>
            {
                RefreshView();
            });
        }

        /// <summary>
        /// Reloads the view model and rebinds. With courses present it creates the course adapter
        /// if it was missing, shows the list and updates whichever list is visible: the course list
        /// first, else the search results. With no courses it shows the empty message. It always
        /// ends the pull to refresh spinner.
        /// </summary>
        void RefreshView()
        {
            ViewModel.RefreshData();

            if (ViewModel.FilteredCourseList.Select(x => x.ActivityDataListCount).Sum() > 0)
            {
                // The adapter can be missing only when the list was empty in OnCreate.
                if (m_courseActivityRVAdapter == null)
                {
                    m_courseActivityRVAdapter = new CourseListRVAdapter(this, ViewModel.FilteredCourseList, ViewModel.ActivityProgressDataList);
                    m_courseActivityRVAdapter.ItemClicked += HandleAssetClicked;
                    m_courseActivityRV.SetAdapter(m_courseActivityRVAdapter);
                }
                m_swipeRefreshLayout.Visibility = ViewStates.Visible;
                m_NoCourseTV.Visibility = ViewStates.Gone;

                // When the course list is Invisible or Gone, search is active, so only the search
                // results are rebound from the view model's filtered search list.
                if (m_courseActivityRVAdapter != null && m_courseActivityRV.Visibility == ViewStates.Visible)
                {
                    m_courseActivityRVAdapter.UpdateData(ViewModel.FilteredCourseList, ViewModel.ActivityProgressDataList);
                }
                else if (m_searchResultRVAdapter != null && m_searchResultRV.Visibility == ViewStates.Visible)
                {
                    m_searchResultRVAdapter.UpdateData(ViewModel.FilteredCatalogSearchResultList, ViewModel.ActivityProgressDataList);
                }
            }
            else
            {
                // An empty result hides the refresh layout, so pull to refresh is no longer
                // possible until a later refresh brings courses back.
                m_swipeRefreshLayout.Visibility = ViewStates.Gone;
                m_searchResultRV.Visibility = ViewStates.Gone;

                m_NoCourseTV.Visibility = ViewStates.Visible;
                if (!ViewModel.HasCatalog || ViewModel.CatalogType == ActivityCourseCatalogViewModel.CourseCatalogType.AllCourses)
                {
                    m_NoCourseTV.Text = LanguageManager.LocalizedInstruction.DontHaveAccessToAnyCourse;
                }
                else
                {
                    m_NoCourseTV.Text = LanguageManager.LocalizedWord.NoCourseFound;
                }
            }

            // Runs on both branches so the spinner never stays up after a refresh.
            m_swipeRefreshLayout.Refreshing = false;
        }

		/// <summary>
		/// Ignores taps when another activity is in front. The tapped row is turned into an adapter
		/// position, and the matching item is passed to the view model.
		/// </summary>
		private void HandleSearchResultClicked(object sender, CourseListRVAdapter.ItemClickedEventArgs e)
        {
            if (AppDelegateBase.CurrentActivity == this)
            {
                var recyclerLayoutManager = ((LinearLayoutManager)m_searchResultRV.GetLayoutManager());

                // GetChildAdapterPosition with the holder's view gives the row's index in the
                // adapter's current data.
                var courseItem = m_searchResultRVAdapter.Item(m_searchResultRV.GetChildAdapterPosition(e.Holder));
                ViewModel.HandleItemClicked(courseItem);
            }
        }

        /// <summary>
        /// Leaves search mode: the course list is shown and the instructions, cancel button,
        /// results and progress bar are hidden. Focus is cleared before the query is emptied, so
        /// the search scheduled by that text change finds the view unfocused and does not show the
        /// instructions again.
        /// </summary>
        void HandleCancelClicked(object sender, EventArgs e)
        {
            m_cancelSearchClicked = true;
            m_course_searchview.ClearFocus();
            // False replaces the text without submitting it.
            m_course_searchview.SetQuery("", false);

            if (m_searchInstructionTV.Visibility != ViewStates.Gone)
            {
                // The localized instruction stores line breaks as a backslash and n; this turns
                // them into real newlines.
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
        /// Forces a sync; this handler does not stop the spinner itself, which RefreshView does
        /// when it runs.
        /// </summary>
        private async void HandleSwipteToRefresh(object sender, EventArgs e)
        {
            await SyncManager.PerformScheduledDataSync(ViewModel.CurrentUser, forceSync: true);
        }
        /// <summary>
        /// Same as HandleSearchResultClicked but for the course list: the holder's adapter position
        /// picks the item passed to the view model.
        /// </summary>
        private void HandleAssetClicked(object sender, CourseListRVAdapter.ItemClickedEventArgs e)
        {
            if (AppDelegateBase.CurrentActivity == this)
            {
                var recyclerLayoutManager = ((LinearLayoutManager)m_searchResultRV.GetLayoutManager());

                var courseItem = m_courseActivityRVAdapter.Item(m_courseActivityRV.GetChildAdapterPosition(e.Holder));
                ViewModel.HandleItemClicked(courseItem);
            }
        }

        /// <summary>
        /// Filter appears for the non-catalog list while it is visible, or for the AllCourses
        /// catalog. Sort appears for the non-catalog visible list or any catalog type other than
        /// newest, most popular and recently changed, since those types already fix an order. The
        /// menu is kept in m_menu.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if ((!ViewModel.HasCatalog && m_courseListVisible) ||
                (ViewModel.HasCatalog && ViewModel.CatalogType == ActivityCourseCatalogViewModel.CourseCatalogType.AllCourses))
            {
                menu.Add(0, m_filterMenuId, 0, LanguageManager.LocalizedWord.Filter)
                 .SetIcon(Resource.Drawable.icon_filter)
                .SetShowAsAction(ShowAsAction.IfRoom);
            }

            if ((!ViewModel.HasCatalog && m_courseListVisible) ||
                (ViewModel.HasCatalog && ViewModel.CatalogType != ActivityCourseCatalogViewModel.CourseCatalogType.NewestCourses &&
                    ViewModel.CatalogType != ActivityCourseCatalogViewModel.CourseCatalogType.MostPopularCourses &&
                    ViewModel.CatalogType != ActivityCourseCatalogViewModel.CourseCatalogType.RecentlyChangedCourses))
            {
                menu.Add(0, m_sortMenuId, 0, LanguageManager.LocalizedWord.Sort)
                 .SetIcon(Resource.Drawable.icon_sort)
                .SetShowAsAction(ShowAsAction.IfRoom);

            }
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow goes through OnBackPressed, so it first leaves search mode before
            // leaving the screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();

                return true;
            }
            else if (item.ItemId == m_filterMenuId)
            {
                // While search results are showing, the filter screen works on the search result
                // list instead of the full course list.
                if (m_searchResultRV.Visibility == ViewStates.Visible)
                {
                    NavigationUtility.PresentActivityCourseListFilterView(ViewModel.CatalogSearchResultList, m_selectedFilter, m_filterMenuId, false);
                }
                else
                {
                    NavigationUtility.PresentActivityCourseListFilterView(ViewModel.FullCourseList, m_selectedFilter, m_filterMenuId, false);
                }
                return true;
            }
            else if (item.ItemId == m_sortMenuId)
            {
                ShowSortOption();
                return true;
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Only a successful result for request code 99, the filter id, is handled. The chosen
        /// filter arrives as JSON in the selectedFilter extra and is stored before it is applied.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == m_filterMenuId && resultCode == Result.Ok)
            {
                if (data != null)
                {
                    if (data.HasExtra("selectedFilter"))
                    {
                        var selectedFilter = JsonConvert.DeserializeObject<CourseCatalogFilterType>(data.GetStringExtra("selectedFilter"));
                        m_selectedFilter = selectedFilter;
                        HandleCourseFilterApplied(selectedFilter);
                    }
                }
            }
        }

        /// <summary>
        /// Filters the course list and updates the filter icon; the search results are filtered as
        /// well only while they are on screen, using the same filter.
        /// </summary>
        public void HandleCourseFilterApplied(CourseCatalogFilterType aSelectedFilter)
        {
            ViewModel.ApplyCourseListFilter(aSelectedFilter);
            UpdateFilterIcon(aSelectedFilter);

            // The course adapter is null when the list was empty at load, so it is checked first.
            if (m_courseActivityRVAdapter != null)
            {
                m_courseActivityRVAdapter.UpdateData(ViewModel.FilteredCourseList, ViewModel.ActivityProgressDataList);
            }
            if (m_searchResultRV.Visibility == ViewStates.Visible)
            {
                ViewModel.ApplySearchCourseListFilter(aSelectedFilter);
                // Assumes a visible search list already has an adapter, which HandlePerformSearch
                // creates before making that list visible.
                m_searchResultRVAdapter.UpdateData(ViewModel.FilteredCatalogSearchResultList, ViewModel.ActivityProgressDataList);
            }
        }

        /// <summary>
        /// A solid icon marks an active filter; All restores the outline icon. It depends on the
        /// item added in OnCreateOptionsMenu being in m_menu.
        /// </summary>
        private void UpdateFilterIcon(CourseCatalogFilterType aSelectedFilter)
        {
            if (aSelectedFilter == CourseCatalogFilterType.All)
            {
                m_menu.FindItem(m_filterMenuId)
                        .SetIcon(Resource.Drawable.icon_filter)
                        .SetShowAsAction(ShowAsAction.IfRoom);
            }
            else
            {
                m_menu.FindItem(m_filterMenuId)
                        .SetIcon(Resource.Drawable.icon_filter_solid)
                        .SetShowAsAction(ShowAsAction.IfRoom);
            }
        }

        /// <summary>
        /// Builds the four sort choices in a fixed order; the view model marks the current one
        /// through GetTitleSortText. The dialog uses the current activity as its context.
        /// </summary>
        private void ShowSortOption()
        {
            var alertDialog = new Android.Support.V7.App.AlertDialog.Builder(AppDelegateBase.CurrentActivity);
            alertDialog.SetTitle(LanguageManager.LocalizedWord.SortBy + ":");

            string[] items =new string[] {
                ViewModel.GetTitleSortText(ActivityCourseListViewModel.SortType.Title, ViewModel.SelectedSortType),
                ViewModel.GetTitleSortText(ActivityCourseListViewModel.SortType.Newest, ViewModel.SelectedSortType),
                ViewModel.GetTitleSortText(ActivityCourseListViewModel.SortType.RecentlyChanged, ViewModel.SelectedSortType),
                ViewModel.GetTitleSortText(ActivityCourseListViewModel.SortType.MostPopular, ViewModel.SelectedSortType),
            };

            alertDialog.SetItems(items, HandleSortOptionClicked);
            var dialog = alertDialog.Create();
            dialog.Show();
		}

        /// <summary>
        /// The tapped index maps to a SortType by adding one, so it relies on Title, Newest,
        /// RecentlyChanged and MostPopular having values one greater than their dialog positions;
        /// for example, tapping Newest gives index 1, and the sort value is 2.
        /// </summary>
        private void HandleSortOptionClicked(object sender, DialogClickEventArgs e)
        {
            if (m_courseActivityRVAdapter != null)
            {
                // The cast binds before the addition, so the enum value is incremented.
                ViewModel.SortCourse((ActivityCourseListViewModel.SortType)e.Which+1);
                m_courseActivityRVAdapter.UpdateData(ViewModel.FilteredCourseList, ViewModel.ActivityProgressDataList);
            }
            
            // Search results are sorted only while they are visible and have an adapter.
            if (m_searchResultRV.Visibility == ViewStates.Visible && m_searchResultRVAdapter != null)
            {
                ViewModel.SortSearchCourse((ActivityCourseListViewModel.SortType)e.Which+1);
                m_searchResultRVAdapter.UpdateData(ViewModel.FilteredCatalogSearchResultList, ViewModel.ActivityProgressDataList);
            }
        }

        /// <summary>
        /// Focusing an empty search view enters search mode: instructions and cancel appear,
        /// results are hidden, and the course list turns Invisible, which marks search mode for
        /// RefreshView, OnBackPressed and the search result handler.
        /// </summary>
        void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
        {
            if (hasFocus && String.IsNullOrEmpty(m_course_searchview.Query))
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

                if (m_courseActivityRV.Visibility != ViewStates.Invisible)
                {
                    m_courseActivityRV.Visibility = ViewStates.Invisible;
                }
            }
        }

		/// <summary>
		/// Static, so searches from every instance of this activity run one at a time.
		/// </summary>
		private static Mutex m_performSearchLock = new Mutex();
		/// <summary>
		/// Each change stops and drops the previous timer and starts a new one-shot 500 ms timer,
		/// so only text left unchanged for 500 ms is searched. Typing a then b quickly cancels the
		/// timer for a, and one search for ab runs 500 ms after the b. Returning false keeps the
		/// search view's default handling.
		/// </summary>
		bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }

            timer = new System.Timers.Timer();
            timer.Interval = 500;
            timer.AutoReset = false;
            timer.Elapsed += (sender, e) =>
            {
                if (PerformSearch != null)
                {
                    PerformSearch(this, new PerformSearchEventArgs(newText));
                }
            };
            timer.Start();

            // Removing before adding keeps a single HandlePerformSearch subscription however many
            // keystrokes arrive.
            PerformSearch -= HandlePerformSearch;
            PerformSearch += HandlePerformSearch;

            return false;
		}


		/// <summary>
		/// Carries the text that was in the search view when the timer was started.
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
		/// Runs off the UI thread after the debounce delay. The mutex is released in a finally
		/// block, so an exception thrown between WaitOne and ReleaseMutex does not leave later
		/// searches blocked.
		/// </summary>
		private void HandlePerformSearch(object sender, PerformSearchEventArgs e)
		{
            // Clearing the timer marks that no search is pending, which lets a touch scroll clear
            // focus again.
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }

			string _keyword = e.QuerySearch;
			m_performSearchLock.WaitOne();
			try
			{

			if (m_currentKeyword != _keyword)
			{                
				// Results are only worked on while the search view has focus; a search that
				// follows cancel finds no focus and only hides the progress bar.
				if (m_course_searchview.HasFocus)
				{
                    m_cancelSearchClicked = false;
					// An empty query shows the instructions instead of searching.
					if (String.IsNullOrEmpty(e.QuerySearch))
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

							if (m_courseActivityRV.Visibility != ViewStates.Invisible)
							{
								m_courseActivityRV.Visibility = ViewStates.Invisible;
							}
						});
					}
					else
					{
                        // Hides both lists and shows the progress bar before the search starts, on
                        // the main thread.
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

                                if (m_courseActivityRV.Visibility != ViewStates.Gone)
                                {
                                    m_courseActivityRV.Visibility = ViewStates.Gone;
                                }

                                m_progressbar_search.Visibility = ViewStates.Visible;
                            }
                        });

						// Runs on the timer thread and blocks it until the view model returns,
						// holding the mutex the whole time.
						List<ActivitySectionAndListData> _searchResult = ViewModel.PerformSearch(e.QuerySearch);
						System.Console.WriteLine("_searchResult: "+_searchResult.Count.ToString()+" - "+e.QuerySearch);
						Utility.InvokeOnMainThread(() =>
						{
							// Results are applied only while the course list is not Visible; if
							// cancel or back restored it during the search, the results are
							// dropped.
							if (m_courseActivityRV.Visibility != ViewStates.Visible)
							{
                                if (_searchResult.Count > 0)
                                {
									if (m_searchResultRV.Visibility != ViewStates.Visible)
									{
										m_searchResultRV.Visibility = ViewStates.Visible;
									}

									if (m_courseActivityRV.Visibility != ViewStates.Invisible)
									{
										m_courseActivityRV.Visibility = ViewStates.Invisible;
									}

                                    // The search adapter is created on the first non-empty result
                                    // and reused after that with new data.
                                    if (m_searchResultRVAdapter == null)
                                    {
                                        m_searchResultRVAdapter = new CourseListRVAdapter(this, _searchResult, ViewModel.ActivityProgressDataList);
                                        m_searchResultRV.SetAdapter(m_searchResultRVAdapter);
                                    }
                                    else
                                    {
                                        m_searchResultRVAdapter.UpdateData(_searchResult, ViewModel.ActivityProgressDataList);
                                    }

                                    if (m_searchResultRVAdapter != null)
                                    {
                                        // Removing before adding keeps one click subscription
                                        // despite this running on every search.
                                        m_searchResultRVAdapter.ItemClicked -= HandleSearchResultClicked;
                                        m_searchResultRVAdapter.ItemClicked += HandleSearchResultClicked;
                                    }
                                    
									System.Console.WriteLine("m_searchResultListView: "+m_searchResultRVAdapter.ItemCount.ToString()+" - "+e.QuerySearch);
									System.Console.WriteLine("m_searchResultListView: "+_searchResult?.ToString()+" - "+e.QuerySearch);
									System.Console.WriteLine("m_searchResultListView: " + ViewModel.ActivityProgressDataList.Count.ToString()+" - "+e.QuerySearch);
                                }
                                else
                                {
                                    // No matches reuse the instructions view for the no course
                                    // message while the course list stays Invisible.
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
				}

                // Hides the progress bar whether or not a search ran.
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
		/// Submit is left to the search view; searches only come from text changes.
		/// </summary>
		bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string query)
		{
            return false;
		}

		void AbsListView.IOnScrollListener.OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
		{
		}

		/// <summary>
		/// Starting a touch scroll hides the keyboard by clearing focus, but only when no search is
		/// pending.
		/// </summary>
		void AbsListView.IOnScrollListener.OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
		{
			Console.WriteLine("Listview onScroll: " + scrollState.ToString());
			if (scrollState == ScrollState.TouchScroll && timer == null)
			{
				m_course_searchview.ClearFocus();
			}
                
		}

        /// <summary>
        /// While in search mode, back hides the instructions and results and shows the course list
        /// instead of leaving the screen; otherwise it does the normal back action.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_courseActivityRV.Visibility != ViewStates.Visible)
            {
                if (m_searchInstructionTV.Visibility != ViewStates.Invisible)
                {
                    m_searchInstructionTV.Visibility = ViewStates.Invisible;
                }
                if (m_searchResultRV.Visibility != ViewStates.Invisible)
                {
                    m_searchResultRV.Visibility = ViewStates.Invisible;
                }
                if (m_courseActivityRV.Visibility != ViewStates.Visible)
                {
                    m_courseActivityRV.Visibility = ViewStates.Visible;
                    return;
                }
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
