/*
 * Shows an error message inside a screen that has a navigation drawer. On creation, the activity
 * puts a NavigateErrorFragment into the container, localizes the drawer items and makes the
 * toolbar's navigation icon open the drawer. Choosing a drawer item swaps the container between
 * the error, settings and support fragments, or logs the user off. Each fragment is created once,
 * kept in a field and reused by later selections. NavigateErrorFragment builds its own
 * NavigateErrorViewModel and displays that model's ErrorMessage.
 */
using System;

using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.OS;
using AuditApp.Android;
using MelviTec.ViewModel;
using Android.Support.Design.Widget;
using MelviTec.BusinessModel;
using MelviTec.BusinessLogic;
using Android.Content.PM;

namespace MelviTec.DroidCore
{
    [Activity(Label = "NavigateErrorView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class NavigateErrorView : OasisAppCompatActivityBase, View.IOnClickListener, NavigationView.IOnNavigationItemSelectedListener
    {

        /// <summary>
        /// Tags under which each fragment is placed in the container, so the fragment manager can
        /// find them again by tag.
        /// </summary>
        string m_navigateErrorFragmentTag = "NavigateErrorFragment";
        string m_settingFragmentTag = "SettingFragment";
        string m_supportFragmentTag = "SupportFragment";

        private DrawerLayout m_drawerLayout;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private NavigationView m_NavView;
        private NavigateErrorFragment m_navigateErrorFragment;
        private SettingFragment m_settingFragment;
        private SupportFragment m_supportFragment;
        /// <summary>
        /// Holds whichever transaction was started last; each swap begins and commits a new one.
        /// </summary>
        private FragmentTransaction m_fragmentTr;

        private ProgressBar m_syncInProgressIndicator;

        public NavigateErrorViewModel ViewModel { get; private set; }

        public string NavigateErrorFragmentTag { get { return m_navigateErrorFragmentTag; } }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // The layout must contain the container, drawer, toolbar and navigation view ids
                // looked up below.
                SetContentView(Resource.Layout.NavigateErrorViewLayout);

                m_fragmentTr = FragmentManager.BeginTransaction();
                m_navigateErrorFragment = new NavigateErrorFragment();
                m_fragmentTr.Replace(Resource.Id.container, m_navigateErrorFragment, m_navigateErrorFragmentTag);
                m_fragmentTr.Commit();

                m_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.CourseCatalog_DrawerLayout);
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                m_NavView = FindViewById<NavigationView>(Resource.Id.errorview_NavView);

                m_NavView.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(Resources.GetString(Resource.Color.splashscreen_backgroundcolor)));

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // The title comes from the view model, so CreateViewModel must have run before
                    // this point.
                    SupportActionBar.Title = ViewModel.Title;

                    toolbar.SetNavigationIcon(Resource.Drawable.icon_menu);
                }
                // The activity is its own click listener, and OnClick opens the drawer from the
                // start edge.
                toolbar.SetNavigationOnClickListener(this);

                m_NavView.SetNavigationItemSelectedListener(this);

                SetActivityText();

                AndroidPlaystoreAudit.Instance.Run(this);
            }
        }

        /// <summary>
        /// Replaces the titles of the four drawer items with localized words; each id must exist in
        /// the navigation menu, or FindItem returns null.
        /// </summary>
        public void SetActivityText()
        {
            IMenu menu = m_NavView.Menu;

            IMenuItem tab = menu.FindItem(Resource.Id.action_myactivities);
            tab.SetTitle(LanguageManager.LocalizedWord.MyCourses);

            IMenuItem tab2 = menu.FindItem(Resource.Id.action_settings);
            tab2.SetTitle(LanguageManager.LocalizedWord.Settings);

            IMenuItem tab3 = menu.FindItem(Resource.Id.action_support);
            tab3.SetTitle(LanguageManager.LocalizedWord.Support);

            IMenuItem tab4 = menu.FindItem(Resource.Id.action_logoff);
            tab4.SetTitle(LanguageManager.LocalizedWord.LogOff);
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            ViewModel = new NavigateErrorViewModel();
        }


        protected override void OnResume()
        {
            base.OnResume();

        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            ActivityCourseCatalogFragment courseCatalogFragment = FragmentManager.FindFragmentByTag(NavigateErrorFragmentTag) as ActivityCourseCatalogFragment;
            if (courseCatalogFragment != null && courseCatalogFragment.IsVisible)
                courseCatalogFragment.LoadCatalogList();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            return base.OnOptionsItemSelected(item);
        }

        void View.IOnClickListener.OnClick(View v)
        {
            m_drawerLayout.OpenDrawer((int)GravityFlags.Start);
        }

        bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
        {
            // Set item in checked state
            menuItem.SetChecked(true);

            int id = menuItem.ItemId;

            // Close drawer when select item in NavigationDrawer
            m_drawerLayout.CloseDrawers();

            if (id == Resource.Id.action_myactivities)
            {
                NavigateToHomeScreen();

                return true;
            }
            else if (id == Resource.Id.action_settings)
            {
                // SupportActionBar is only set up when the toolbar was found, so the title is
                // changed only in that case.
                if (toolbar != null)
                {
                    SupportActionBar.Title = LanguageManager.LocalizedWord.Settings;
                }

                // The settings fragment is reused after its first creation, and Replace puts it in
                // the container under its tag.
                if (m_settingFragment == null) { m_settingFragment = new SettingFragment(); }
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(Resource.Id.container, m_settingFragment, m_settingFragmentTag);
                m_fragmentTr.Commit();

                return true;
            }
            else if (id == Resource.Id.action_support)
            {
                if (toolbar != null)
                {
                    SupportActionBar.Title = LanguageManager.LocalizedWord.Support;
                }

                if (m_supportFragment == null) { m_supportFragment = new SupportFragment(); }
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(Resource.Id.container, m_supportFragment, m_supportFragmentTag);
                m_fragmentTr.Commit();

                return true;
            }
            else if (id == Resource.Id.action_logoff)
            {
                // Logs the user off; false is passed through to NavigationUtility.Logout as is.
                NavigationUtility.Logout(false);
                return true;
            }
            else
            {

                // Returning false tells NavigationView the selection was not handled.
                return false;
            }
        }

        /// <summary>
        /// Restores the view model's title and the error fragment in the container, and marks the
        /// first drawer item as checked.
        /// </summary>
        public void NavigateToHomeScreen()
        {
            if (toolbar != null)
            {
                SupportActionBar.Title = ViewModel.Title;
            }

            if (m_navigateErrorFragment == null) { m_navigateErrorFragment = new NavigateErrorFragment(); }
            m_NavView.Menu.GetItem(0).SetChecked(true);
            m_fragmentTr = FragmentManager.BeginTransaction();
            m_fragmentTr.Replace(Resource.Id.container, m_navigateErrorFragment, m_navigateErrorFragmentTag);
            m_fragmentTr.Commit();
        }

        public override void OnBackPressed()
        {
            // An open drawer is closed, and the base back action still runs afterwards in every
            // case.
            if (m_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
                m_drawerLayout.CloseDrawer((int)GravityFlags.Start);
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// Content fragment that shows the error text; it reads nothing from its host activity's view
    /// model.
    /// </summary>
    public class NavigateErrorFragment : Fragment
    {
        private TextView m_errorMessageTV;
        private NavigateErrorView m_parentActivity;

        public NavigateErrorViewModel ViewModel { get; private set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Assumes the host is NavigateErrorView; the cast fails under any other activity.
            m_parentActivity = (NavigateErrorView)Activity;
            ViewModel = new NavigateErrorViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            View vwRootLayout = inflater.Inflate(Resource.Layout.NavigateErrorFragment, container, false);

            m_errorMessageTV = vwRootLayout.FindViewById<TextView>(Resource.Id.error_message_tv);
            m_errorMessageTV.Text = ViewModel.ErrorMessage;
            return vwRootLayout;
        }


        public override void OnResume()
        {
            base.OnResume();
        }
    }

}
