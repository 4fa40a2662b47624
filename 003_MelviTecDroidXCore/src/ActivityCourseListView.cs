/*
 * Hosts a course list fragment inside a FrameLayout, in one of two modes chosen by
 * AppConfig.DoCourseCatalog. In catalog mode it uses a plain layout with an up arrow, and builds
 * the list from user, catalog type and optional search option held on the AndroidStateActivity
 * singleton. In drawer mode it adds a navigation drawer that swaps the container between the
 * course list, favorites, settings, support and message center fragments, or logs off. Toolbar
 * filter and sort items act on the course list fragment's view model and push the resulting lists
 * into its adapters; the filter choice returns from a separate view through OnActivityResult.
 * m_courseListFragment, m_courseListVisible, m_selectedFilter and m_menu are shared across these
 * callbacks, and CreateViewModel must have set m_courseListFragment before OnCreate commits it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using Google.Android.Material.Navigation;
using AndroidX.DrawerLayout.Widget;
using Android.Content.Res;
using Android.Widget;
using MelviTec.Constant;
using static MelviTec.ViewModel.ActivityCourseCatalogViewModel;
using MelviTec.ViewModel;
using Newtonsoft.Json;
using AndroidX.AppCompat.App;
using AuditApp.Android;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Listing Orientation and ScreenSize in ConfigurationChanges makes Android deliver rotation to
    /// the running activity instead of recreating it, so the cached fragments, m_selectedFilter and
    /// m_menu survive a rotation. ParentActivity names the catalog view as the up target.
    /// </summary>
    [Activity(Label = "ActivityCourseListView",
              Theme = "@style/OasisTheme.Activity",
              ParentActivity = typeof(ActivityCourseCatalogView),
              ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]

    public class ActivityCourseListView :
        OasisAppCompatActivityBase,
        View.IOnClickListener,
        NavigationView.IOnNavigationItemSelectedListener
    {
        /// <summary>
        /// Copied from AndroidStateActivity in CreateViewModel; m_userID is also used when
        /// favorites or a fresh course list fragment are created later.
        /// </summary>
        private int m_userID;
        /// <summary>
        /// Only set when a search option was supplied; otherwise it keeps its default of 0.
        /// </summary>
        private int m_searchCriteriaOptionID;
        private CourseCatalogType m_catalogType;

        /// <summary>
        /// Each fragment kind has its own tag, passed to FragmentTransaction.Replace along with the
        /// fragment.
        /// </summary>
        private string m_courseListFragmentTag = "CourseListFragment";
        private string m_courseFavoritesFragmentTag = "CourseFavoritesFragment";
        private string m_settingFragmentTag = "SettingFragment";
        private string m_supportFragmentTag = "SupportFragment";
        private string m_messageCenterFragmentTag = "MessageCenterFragment";
        private FrameLayout m_courseListContent;

        private DrawerLayout m_drawerLayout;
        private RelativeLayout m_navDrawerContainerLayout;
        private NavigationView m_NavView;
        /// <summary>
        /// True while the course list fragment is in the container. Drawer items other than home
        /// set it false, NavigateToHomeScreen sets it true, and OnCreateOptionsMenu reads it after
        /// each InvalidateOptionsMenu to decide whether filter and sort appear.
        /// </summary>
        private bool m_courseListVisible = true;
        private ActivityCourseListFragment m_courseListFragment;
        /// <summary>
        /// Favorites reuses the course list fragment class with CourseCatalogType.Favorites; like
        /// the three fragments below, it is created on first selection and then kept and reused.
        /// </summary>
        private ActivityCourseListFragment m_courseFavoritesFragment;
        private SettingFragment m_settingFragment;
        private SupportFragment m_supportFragment;
        private MessageCenterFragment m_messageCenterFragment;
        /// <summary>
        /// Holds only the most recent transaction; every navigation begins and commits a fresh one.
        /// </summary>
        private FragmentTransaction m_fragmentTr;
        AndroidX.AppCompat.Widget.Toolbar toolbar;

        /// <summary>
        /// Ids for the toolbar items added in code. The filter id doubles as the request code that
        /// OnActivityResult matches for the filter view's result.
        /// </summary>
        private static readonly int m_filterMenuId = 99;
        private static readonly int m_sortMenuId = 98;
        /// <summary>
        /// Passed to the filter view so it starts from the current choice, and replaced when that
        /// view returns a new one.
        /// </summary>
        private CourseCatalogFilterType m_selectedFilter;
        /// <summary>
        /// Kept from OnCreateOptionsMenu so UpdateFilterIcon can change the filter icon after the
        /// menu has been built.
        /// </summary>
        private IMenu m_menu;

        public string CourseCatalogFragmentTag { get { return m_courseListFragmentTag; } }

        
        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate ( savedInstanceState );
            // When the crash flag is set nothing is inflated and the view fields stay null;
            // OnResume checks the same flag so it never touches them.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                if (AppConfig.DoCourseCatalog)
                {
                    SetContentView(Resource.Layout.ActivityCourseListLayout);
                }
                else
                {
                    // Drawer mode inflates the drawer layout and looks up the flyout container,
                    // the drawer and its navigation view, which later drawer code expects to be
                    // present.
                    SetContentView(Resource.Layout.ActivityCourseListDrawerLayout);
                    m_navDrawerContainerLayout = FindViewById<RelativeLayout>(Resource.Id.navdrawer_container);
                    m_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.CourseCatalog_DrawerLayout);
                    m_NavView = FindViewById<NavigationView>(Resource.Id.coursecatalog_NavView);
                    // Starts with the drawer closed on the start edge.
                    if (m_drawerLayout.IsDrawerOpen(GravityCompat.Start))
                    {
                        m_drawerLayout.CloseDrawer(GravityCompat.Start);
                    }

                    // Flyout colours are hex strings; an empty or null value leaves the layout's
                    // default. TextColor drives both item text and icon tint.
                    if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.TextColor))
                    {
                        m_NavView.ItemTextColor = ColorStateList.ValueOf(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.TextColor));
                    }

                    if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.TextColor))
                    {
                        m_NavView.ItemIconTintList = ColorStateList.ValueOf(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.TextColor));
                    }

                    if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.BackgroundColor))
                    {
                        m_navDrawerContainerLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.BackgroundColor));
                    }
                }

                // Every fragment transaction in this class targets this container by its Id.
                m_courseListContent = FindViewById<FrameLayout>(Resource.Id.container);

                // m_courseListFragment must already be set by CreateViewModel; this shows it as
                // the first fragment under the course list tag.
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(m_courseListContent.Id, m_courseListFragment, m_courseListFragmentTag);
                m_fragmentTr.Commit();

                // Each creation starts unfiltered, which matches the outline filter icon that
                // OnCreateOptionsMenu adds.
                m_selectedFilter = CourseCatalogFilterType.AllCourse;

                // The toolbar may be missing from the inflated layout; code that sets
                // SupportActionBar.Title first checks that it is not null.
                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            }
        }

        /// <summary>
        /// Only drawer mode has a navigation view, so in catalog mode there is nothing to localize.
        /// The drawer items are retitled from LanguageManager on each OnResume.
        /// </summary>
        public void SetActivityText(string aCurrentFragmentTitle = null)
        {
            if (!AppConfig.DoCourseCatalog)
            {
                var menu = m_NavView.Menu;
                menu.FindItem(Resource.Id.action_myactivities).SetTitle(LanguageManager.LocalizedWord.MyCourses);
                menu.FindItem(Resource.Id.action_settings).SetTitle(LanguageManager.LocalizedWord.Settings);
                menu.FindItem(Resource.Id.action_support).SetTitle(LanguageManager.LocalizedWord.Support);
                menu.FindItem(Resource.Id.action_messageCenter).SetTitle(LanguageManager.LocalizedWord.MessageCenter);
                menu.FindItem(Resource.Id.action_logoff).SetTitle(LanguageManager.LocalizedWord.LogOff);
            }
        }

        /// <summary>
        /// Reads its inputs from the AndroidStateActivity singleton and builds the course list
        /// fragment from them. In catalog mode UserID and CourseCatalogType are required and
        /// SearchCriteriaOptionID is optional; drawer mode only needs UserID and always shows
        /// MyCourses.
        /// </summary>
        protected override void CreateViewModel ()
        {
            base.CreateViewModel();

            if (AppConfig.DoCourseCatalog)
            {
                if (AndroidStateActivity.Instance.UserID != null &&
                    AndroidStateActivity.Instance.CourseCatalogType != null &&
                    AndroidStateActivity.Instance.SearchCriteriaOptionID != null)
                {
                    // The search option is consumed here and cleared just below, so a later open
                    // without a new option takes the second branch.
                    m_userID = AndroidStateActivity.Instance.UserID.Value;
                    m_searchCriteriaOptionID = AndroidStateActivity.Instance.SearchCriteriaOptionID.Value;
                    m_catalogType = AndroidStateActivity.Instance.CourseCatalogType;
                    m_courseListFragment = ActivityCourseListFragment.Instance(m_userID, m_catalogType, m_searchCriteriaOptionID);

                    //reset base on source
                    AndroidStateActivity.Instance.SearchCriteriaOptionID = null;
                }
                else if (AndroidStateActivity.Instance.UserID != null &&
                         AndroidStateActivity.Instance.CourseCatalogType != null &&
                         AndroidStateActivity.Instance.SearchCriteriaOptionID == null)
                {
                    m_userID = AndroidStateActivity.Instance.UserID.Value;
                    m_catalogType = AndroidStateActivity.Instance.CourseCatalogType;
                    m_courseListFragment = ActivityCourseListFragment.Instance(m_userID, m_catalogType);

                }
                else
                {
                    // Reached when UserID or CourseCatalogType is null.
                    throw new Exception("Need UserID, CatalogType, and SearchCriteriaOptionID(Option) to create ActivityCourseListViewModel");
                }

                // UserID is cleared once used, except when the activity was opened from a
                // notification.
                if (!AndroidStateActivity.Instance.IsFromNotification)
                {
                    AndroidStateActivity.Instance.UserID = null;
                }
            }
            else
            {
                // UserID.Value throws InvalidOperationException if UserID is null. The review
                // prompt strings are localized here before OnResume runs the prompt in drawer
                // mode.
                m_userID = AndroidStateActivity.Instance.UserID.Value;
                m_courseListFragment = ActivityCourseListFragment.Instance(m_userID, CourseCatalogType.MyCourses);
                AndroidPlaystoreAudit.Instance.Localize(LanguageManager.LocalizedInstruction.ReviewOurApp, LanguageManager.LocalizedWord.RemindMeLater, LanguageManager.LocalizedWord.DontRemindMe, LanguageManager.LocalizedWord.ReviewApp);
            }

        }

        /// <summary>
        /// Registered only in drawer mode (in OnResume) as the toolbar navigation icon's click
        /// handler; it opens the drawer.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            m_drawerLayout.OpenDrawer(GravityCompat.Start);
        }

        /// <summary>
        /// Marks the item checked and closes the drawer, then either returns home or swaps the
        /// container to the chosen fragment and retitles the toolbar. Returns true when the id is
        /// handled and false for any other id.
        /// </summary>
        bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
        {
            menuItem.SetChecked ( true );
            int id = menuItem.ItemId;

            m_drawerLayout.CloseDrawers();

            if ( id == Resource.Id.action_myactivities )
            {
                NavigateToHomeScreen();
                return true;
            }
            else
            {
                // Set before InvalidateOptionsMenu so the rebuilt menu, in drawer mode, leaves out
                // filter and sort while a non-list fragment is shown.
                m_courseListVisible = false;
                InvalidateOptionsMenu();

                if (id == Resource.Id.action_favorites)
                {
                    if (toolbar != null)
                    {
                        SupportActionBar.Title = LanguageManager.LocalizedWord.Favorites;
                    }

                    // Created once and reused, so returning to favorites shows the same fragment
                    // instance.
                    if (m_courseFavoritesFragment == null)
                    {
                        m_courseFavoritesFragment = ActivityCourseListFragment.Instance(m_userID, CourseCatalogType.Favorites);
                    }

                    m_fragmentTr = FragmentManager.BeginTransaction();
                    m_fragmentTr.Replace(m_courseListContent.Id, m_courseFavoritesFragment, m_courseFavoritesFragmentTag);
                    m_fragmentTr.Commit();

                    return true;
                }
                else if (id == Resource.Id.action_settings)
                {
                    if (toolbar != null)
                    {
                        SupportActionBar.Title = LanguageManager.LocalizedWord.Settings;
                    }

                    if (m_settingFragment == null)
                    {
                        m_settingFragment = new SettingFragment();
                    }

                    m_fragmentTr = FragmentManager.BeginTransaction();
                    m_fragmentTr.Replace(m_courseListContent.Id, m_settingFragment, m_settingFragmentTag);
                    m_fragmentTr.Commit();

                    return true;
                }
                else if (id == Resource.Id.action_support)
                {
                    if (toolbar != null)
                    {
                        SupportActionBar.Title = LanguageManager.LocalizedWord.Support;
                    }

                    if (m_supportFragment == null)
                    {
                        m_supportFragment = new SupportFragment();
                    }

                    m_fragmentTr = FragmentManager.BeginTransaction();
                    m_fragmentTr.Replace(m_courseListContent.Id, m_supportFragment, m_supportFragmentTag);
                    m_fragmentTr.Commit();

                    return true;
                }
                else if (id == Resource.Id.action_messageCenter)
                {
                    if (toolbar != null)
                    {
                        SupportActionBar.Title = LanguageManager.LocalizedWord.MessageCenter;
                    }

                    if (m_messageCenterFragment == null)
                    {
                        m_messageCenterFragment = new MessageCenterFragment();
                    }

                    m_fragmentTr = FragmentManager.BeginTransaction();
                    m_fragmentTr.Replace(m_courseListContent.Id, m_messageCenterFragment, m_messageCenterFragmentTag);
                    m_fragmentTr.Commit();

                    return true;
                }
                else if (id == Resource.Id.action_logoff)
                {
                    // Log off is handled by NavigationUtility; no fragment change happens here.
                    NavigationUtility.Logout(false);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Restores the course list in the container and the toolbar title from its view model,
        /// marks the first drawer item checked, and rebuilds the menu with the visible flag true so
        /// filter and sort come back.
        /// </summary>
        public void NavigateToHomeScreen()
        {
            if (toolbar != null)
            {
                SupportActionBar.Title = m_courseListFragment.ViewModel.Title;
            }

            if (m_courseListFragment == null)
            {
                m_courseListFragment = ActivityCourseListFragment.Instance(m_userID, CourseCatalogType.MyCourses);
            }

            m_fragmentTr = FragmentManager.BeginTransaction();
            m_fragmentTr.Replace(m_courseListContent.Id, m_courseListFragment, m_courseListFragmentTag);
            m_fragmentTr.Commit();

            // Checks whichever item sits at position 0 of the drawer menu, so reordering the menu
            // changes which entry is marked.
            m_NavView.Menu.GetItem ( 0 ).SetChecked ( true );
            m_courseListVisible = true;
            InvalidateOptionsMenu();

            RefreshView();
        }

        /// <summary>
        /// Runs on every resume: SetSupportActionBar is reapplied and the title taken from the
        /// course list view model before the mode-specific navigation setup.
        /// </summary>
        protected override void OnResume ()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);

                    SupportActionBar.Title = m_courseListFragment.ViewModel.Title;

                    if (AppConfig.DoCourseCatalog)
                    {
                        // The up arrow arrives in OnOptionsItemSelected as
                        // Android.Resource.Id.Home.
                        SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    }
                    else
                    {
                        // Drawer mode replaces the up arrow with a menu icon whose click handler
                        // is this activity's OnClick, and routes drawer item selections back here.
                        toolbar.SetNavigationIcon(Resource.Drawable.icon_menu);
                        toolbar.SetNavigationOnClickListener(this);

                        m_NavView.SetNavigationItemSelectedListener(this);
                    }
                }

                if(!AppConfig.DoCourseCatalog)
                {
                    // Only drawer mode runs the review prompt, using the strings localized in
                    // CreateViewModel.
                    AndroidPlaystoreAudit.Instance.Run ( this );
                }
                SetActivityText();
            }
        }

        protected override void OnPause ()
        {
            base.OnPause();
        }

        private void RefreshView ()
        {
            

        }

        private void HandleSearchResultClicked (object sender, CourseListRVAdapter.ItemClickedEventArgs e)
        {
            var currentActivity = AppDelegateBase.CurrentActivity;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // In drawer mode, filter shows only while the course list is the active fragment. In
            // catalog mode it shows only for the MyCourses catalog. Because && binds tighter than ||,
            // the first condition groups as (!DoCourseCatalog && m_courseListVisible).
            if (!AppConfig.DoCourseCatalog && m_courseListVisible || (AppConfig.DoCourseCatalog && m_courseListFragment.ViewModel.CatalogType == CourseCatalogType.MyCourses))
            {
                menu.Add(0, m_filterMenuId, 0, LanguageManager.LocalizedWord.Filter)
                    .SetIcon(Resource.Drawable.icon_filter)
                    .SetShowAsAction(ShowAsAction.Always);
            }

            // Sort is left out for the Recent, Featured and Recommended catalogs. In drawer mode it
            // follows the same visibility flag as filter.
            if (!AppConfig.DoCourseCatalog && m_courseListVisible || (AppConfig.DoCourseCatalog && m_courseListFragment.ViewModel.CatalogType != CourseCatalogType.Recent && m_courseListFragment.ViewModel.CatalogType != CourseCatalogType.Featured && m_courseListFragment.ViewModel.CatalogType != CourseCatalogType.Recommended))
            {
                menu.Add(0, m_sortMenuId, 0, LanguageManager.LocalizedWord.Sort)
                    .SetIcon(Resource.Drawable.icon_sort)
                    .SetShowAsAction(ShowAsAction.Always);
            }

            // Stored for UpdateFilterIcon; the base call then adds any items it contributes.
            m_menu = menu;

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Routing the up arrow through OnBackPressed means it first leaves the search results
            // view before leaving the activity.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            else if (item.ItemId == m_filterMenuId)
            {
                // The filter view receives whichever list the user is looking at: the search
                // results when their recycler is visible, otherwise the full course list. The
                // current filter and the filter menu id go along with it.
                if (m_courseListFragment.SearchResultRV.Visibility == ViewStates.Visible)
                {
                    NavigationUtility.PresentActivityCourseListFilterView(m_courseListFragment.ViewModel.CatalogSearchResultList, m_selectedFilter, m_filterMenuId, false);
                }
                else
                {
                    NavigationUtility.PresentActivityCourseListFilterView(m_courseListFragment.ViewModel.FullCourseList, m_selectedFilter, m_filterMenuId, false);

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

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Acts only on an OK result for the filter request that carries a "selectedFilter"
            // extra; the extra is a JSON string deserialized into the filter enum and stored so
            // the next filter view starts from it.
            if (requestCode == m_filterMenuId && resultCode == Result.Ok && data != null && data.HasExtra("selectedFilter"))
            {
                var selectedFilter = JsonConvert.DeserializeObject<CourseCatalogFilterType>(data.GetStringExtra("selectedFilter"));

                m_selectedFilter = selectedFilter;

                HandleCourseFilterApplied(selectedFilter);
            }
        }

        /// <summary>
        /// Filters the course list in the view model, updates the icon, then pushes the filtered
        /// list into the adapter if it exists. The search results are filtered and refreshed only
        /// while their recycler is visible. For example, choosing AllCourse restores the outline
        /// icon.
        /// </summary>
        public void HandleCourseFilterApplied(CourseCatalogFilterType aSelectedFilter)
        {
            m_courseListFragment.ViewModel.ApplyCourseListFilter(aSelectedFilter);
            UpdateFilterIcon(aSelectedFilter);
            if (m_courseListFragment.CourseActivityRVAdapter != null)
            {
                m_courseListFragment.CourseActivityRVAdapter.UpdateData(m_courseListFragment.ViewModel.FilteredCourseList, m_courseListFragment.ViewModel.ActivityProgressDataList);
            }

            if (m_courseListFragment.SearchResultRV.Visibility == ViewStates.Visible)
            {
                m_courseListFragment.ViewModel.ApplySearchCourseListFilter(aSelectedFilter);
                m_courseListFragment.SearchResultRVAdapter.UpdateData(m_courseListFragment.ViewModel.FilteredCatalogSearchResultList, m_courseListFragment.ViewModel.ActivityProgressDataList);

            }
        }

        private void UpdateFilterIcon(CourseCatalogFilterType aSelectedFilter)
        {
            // The solid icon marks that a filter is active, and the outline icon marks AllCourse.
            // FindItem assumes the filter item is in the current menu.
            if(aSelectedFilter == CourseCatalogFilterType.AllCourse)
            {
                m_menu.FindItem(m_filterMenuId).SetIcon(Resource.Drawable.icon_filter).SetShowAsAction(ShowAsAction.Always);
            }
            else
            {
                m_menu.FindItem(m_filterMenuId).SetIcon(Resource.Drawable.icon_filter_solid).SetShowAsAction(ShowAsAction.Always);

            }
        }
        
        /// <summary>
        /// Builds the sort dialog on AppDelegateBase.CurrentActivity. Each row's text comes from
        /// GetTitleSortText, which receives that row's sort type together with the current
        /// SelectedSortType.
        /// </summary>
        private void ShowSortOption()
        {
            AndroidX.AppCompat.App.AlertDialog.Builder sortDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(AppDelegateBase.CurrentActivity);
            sortDialog.SetTitle(LanguageManager.LocalizedWord.SortBy + ":");
            string[] items = {
                                m_courseListFragment.ViewModel.GetTitleSortText(ActivityCourseListViewModel.SortType.LastVisited,m_courseListFragment.ViewModel.SelectedSortType),
                                m_courseListFragment.ViewModel.GetTitleSortText(ActivityCourseListViewModel.SortType.Name,m_courseListFragment.ViewModel.SelectedSortType),
                                m_courseListFragment.ViewModel.GetTitleSortText(ActivityCourseListViewModel.SortType.NewestFirst,m_courseListFragment.ViewModel.SelectedSortType),
                                m_courseListFragment.ViewModel.GetTitleSortText(ActivityCourseListViewModel.SortType.OlderFirst,m_courseListFragment.ViewModel.SelectedSortType)
                            };
            // HandleSortOptionClicked receives the tapped row index in e.Which.
            sortDialog.SetItems(items, HandleSortOptionClicked);
            sortDialog.Create().Show();
        }

        private void HandleSortOptionClicked(object sender, DialogClickEventArgs e)
        {
            if (m_courseListFragment.CourseActivityRVAdapter != null)
            {
                // The dialog lists sort options in this order: LastVisited, Name, NewestFirst,
                // OlderFirst. The clicked index starts at 0, so adding 1 maps it to the enum, whose
                // values 1 to 4 are these in the same order. For example, tapping the third row (Which = 2)
                // sorts by the value 3. Reordering the items array or the enum breaks this
                // mapping.
                m_courseListFragment.ViewModel.SortCourse((ActivityCourseListViewModel.SortType)e.Which + 1);
                m_courseListFragment.CourseActivityRVAdapter.UpdateData(m_courseListFragment.ViewModel.FilteredCourseList, m_courseListFragment.ViewModel.ActivityProgressDataList);
            }
            // The search results are sorted only while their recycler is visible and their adapter
            // exists; the course list is sorted whenever its adapter exists.
            if (m_courseListFragment.SearchResultRV.Visibility == ViewStates.Visible && m_courseListFragment.SearchResultRVAdapter != null)
            {
                m_courseListFragment.ViewModel.SortSearchCourse((ActivityCourseListViewModel.SortType)e.Which + 1);
                m_courseListFragment.SearchResultRVAdapter.UpdateData(m_courseListFragment.ViewModel.FilteredCatalogSearchResultList, m_courseListFragment.ViewModel.ActivityProgressDataList);
            }
        }

        /// <summary>
        /// While the course list recycler is hidden, which happens when search results are showing,
        /// back hides the search instruction and results, shows the course list again, and is
        /// consumed. When the course list is already visible, back falls through to the default
        /// behaviour.
        /// </summary>
        public override void OnBackPressed()
        {
            if(m_courseListFragment.CourseActivityRV.Visibility != ViewStates.Visible)
            {
                if (m_courseListFragment.SearchInstructionTV.Visibility != ViewStates.Invisible)
                {
                    m_courseListFragment.SearchInstructionTV.Visibility = ViewStates.Invisible;
                }
                if (m_courseListFragment.SearchResultRV.Visibility != ViewStates.Invisible)
                {
                    m_courseListFragment.SearchResultRV.Visibility = ViewStates.Invisible;
                }
                if (m_courseListFragment.CourseActivityRV.Visibility != ViewStates.Visible)
                {
                    m_courseListFragment.CourseActivityRV.Visibility = ViewStates.Visible;
                }
                return;
            }
            base.OnBackPressed();
        }
    }
}
