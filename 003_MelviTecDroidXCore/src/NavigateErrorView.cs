/*
 * Activity that hosts NavigateErrorFragment in a container beside a navigation drawer with four
 * menu entries. OnCreate sets up the layout, toolbar and drawer only when no crash has been
 * recorded, then runs the store audit. Drawer selections swap the container's fragment with a
 * tagged Replace transaction, reuse the settings, support and error fragments once created, and
 * set the toolbar title to match. The toolbar's navigation icon opens the drawer, and the back key
 * closes an open drawer before doing anything else.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Navigation;
using Unity;
using AndroidX.DrawerLayout.Widget;
using AuditApp.Android;
using MelviTec.ViewModel;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// activity error view.
    /// </summary>
    [Activity(Label = "NavigateErrorView", Theme = "@style/OasisTheme.Activity",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class NavigateErrorView : OasisAppCompatActivityBase, View.IOnClickListener, NavigationView.IOnNavigationItemSelectedListener
    {
        private DrawerLayout m_drawerLayout;
        private Toolbar toolbar;
        private NavigationView m_NavView;

        /// <summary>
        /// Tag under which the error fragment is placed; OnConfigurationChanged looks fragments up
        /// by this same tag.
        /// </summary>
        private string m_navigateErrorFragmentTag = "NavigateErrorFragment";
        string m_settingFragmentTag = "SettingFragment";
        string m_supportFragmentTag = "SupportFragment";

        private NavigateErrorFragment m_navigateErrorFragment;
        private SettingFragment m_settingFragment;
        private SupportFragment m_supportFragment;

        public NavigateErrorViewModel ViewModel { get; private set; }

        private FragmentTransaction m_fragmentTr;

        private ProgressBar m_syncInProgressIndicator;

        public string NavigateErrorFragmentTag => m_navigateErrorFragmentTag;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When a crash has been recorded none of the setup below runs, so no content view,
            // fragment, toolbar or drawer listener is set.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.NavigateErrorViewLayout);

                m_fragmentTr = this.FragmentManager.BeginTransaction();
                m_navigateErrorFragment = new NavigateErrorFragment();
                // Replace removes whatever fragment the container holds and adds the error
                // fragment under its tag; Commit schedules the change rather than running it at
                // once.
                m_fragmentTr.Replace(Resource.Id.container, m_navigateErrorFragment, m_navigateErrorFragmentTag);
                m_fragmentTr.Commit();

                m_drawerLayout = this.FindViewById<DrawerLayout>(Resource.Id.CourseCatalog_DrawerLayout);
                toolbar = this.FindViewById<Toolbar>(Resource.Id.toolbar);

                //NavMenu & LogOut color
                m_NavView = this.FindViewById<NavigationView>(Resource.Id.errorview_NavView);
                // The colour resource is read as a string and parsed as hex for the drawer
                // background.
                m_NavView.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.Resources.GetString(Resource.Color.splashscreen_backgroundcolor)));

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // ViewModel is assigned only in CreateViewModel, so that has to have run
                    // before this line or the title lookup throws NullReferenceException.
                    SupportActionBar.Title = ViewModel.Title;
                    toolbar.SetNavigationIcon(Resource.Drawable.icon_menu);
                }

                toolbar.SetNavigationOnClickListener(this);

                m_NavView.SetNavigationItemSelectedListener(this);

                SetActivityText();

                AndroidPlaystoreAudit.Instance.Run(this);
            }
        }

        /// <summary>
        /// Sets the four drawer entries' titles from LanguageManager.LocalizedWord; FindItem
        /// returns null for an id missing from the menu, and SetTitle on that would throw.
        /// </summary>
        public void SetActivityText()
        {
            var menu = m_NavView.Menu;
            menu.FindItem(Resource.Id.action_myactivities).SetTitle(LanguageManager.LocalizedWord.MyCourses);
            menu.FindItem(Resource.Id.action_settings).SetTitle(LanguageManager.LocalizedWord.Settings);
            menu.FindItem(Resource.Id.action_support).SetTitle(LanguageManager.LocalizedWord.Support);
            menu.FindItem(Resource.Id.action_logoff).SetTitle(LanguageManager.LocalizedWord.LogOff);
        }

        /// <summary>
        /// Create view model.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            ViewModel = new NavigateErrorViewModel();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Because ConfigurationChanges lists Orientation and ScreenSize, rotation calls this
        /// method instead of recreating the activity. The list is reloaded only when the tagged
        /// fragment is a visible course catalog fragment; the error fragment itself is left alone.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            ActivityCourseCatalogFragment aFragment = this.FragmentManager.FindFragmentByTag(NavigateErrorFragmentTag) as ActivityCourseCatalogFragment;
            // The as cast yields null when no fragment has the tag or the fragment is of another
            // type, and GetValueOrDefault turns that null into false, so nothing is reloaded.
            if ((aFragment?.IsVisible).GetValueOrDefault())
            {
                aFragment.LoadCatalogList();
            }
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
            // The only click listener set to this activity is on the toolbar's navigation icon, so
            // a click here opens the drawer from the start edge.
            m_drawerLayout.OpenDrawer((int)GravityFlags.Start);
        }

        bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
        {
            //setting drawer to check the selected item
            menuItem.SetChecked(true);
            // The item is marked checked before its id is compared, so even an id that no branch
            // handles stays checked.
            var chosenItem = menuItem.ItemId;
            // closing DrawerLayout after selection
            m_drawerLayout.CloseDrawers();

            if (chosenItem == Resource.Id.action_myactivities)
            {
                NavigateToHomeScreen();
                return (true);
            }
            else if (chosenItem == Resource.Id.action_settings)
            {
                if (toolbar != null)
                {
                    SupportActionBar.Title = LanguageManager.LocalizedWord.Settings;
                }

                // Settings and support fragments are created on first selection and kept, so later
                // selections put the same instance back into the container.
                if (m_settingFragment == null)
                {
                    m_settingFragment = new SettingFragment();
                }

                m_fragmentTr = this.FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(Resource.Id.container, m_settingFragment, m_settingFragmentTag);
                m_fragmentTr.Commit();

                return (true);
            }
            else if (chosenItem == Resource.Id.action_support)
            {
                if (toolbar != null)
                {
                    SupportActionBar.Title = LanguageManager.LocalizedWord.Support;
                }

                if (m_supportFragment == null)
                {
                    m_supportFragment = new SupportFragment();
                }

                m_fragmentTr = this.FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(Resource.Id.container, m_supportFragment, m_supportFragmentTag);
                m_fragmentTr.Commit();

                return (true);
            }
            else if (chosenItem == Resource.Id.action_logoff)
            {
                // Log off only calls NavigationUtility.Logout(false); the container and title are
                // left as they are.
                NavigationUtility.Logout(false);
                return true;
            }

            // Returning false reports the item as not handled.
            return false;
        }

        /// <summary>
        /// Navigate to home screen.
        /// </summary>
        public void NavigateToHomeScreen()
        {
            if (toolbar != null)
            {
                SupportActionBar.Title = ViewModel.Title;
            }

            if (m_navigateErrorFragment == null)
            {
                m_navigateErrorFragment = new NavigateErrorFragment();
            }
            // The entry at position 0 is checked, not one found by id, so the highlight depends on
            // the menu's order.
            m_NavView.Menu.GetItem(0).SetChecked(true);
            m_fragmentTr = this.FragmentManager.BeginTransaction();
            m_fragmentTr.Replace(Resource.Id.container, m_navigateErrorFragment, m_navigateErrorFragmentTag);
            m_fragmentTr.Commit();
        }

        public override void OnBackPressed()
        {
            // With the drawer open, the press only closes the drawer.
            if (m_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
            {
                m_drawerLayout.CloseDrawer((int)GravityFlags.Start);
                return;
            }
            base.OnBackPressed();
        }
    }
}
