/*
 * Runs the course catalog screen for one signed-in user. It has a toolbar with a refresh action
 * and a navigation drawer that swaps a single container between the catalog, settings, support and
 * message-center fragments. CreateViewModel takes a one-shot user id from the shared
 * AndroidStateActivity state, clears it and builds the view model. OnCreate reads that view
 * model's title, so CreateViewModel must have run before that point. Refresh runs a data sync on a
 * background task, sends every UI change back to the main thread, and then reloads the catalog
 * fragment if it is visible. Back first closes the drawer and then restores the catalog tiles
 * before it leaves the screen.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Navigation;
using Newtonsoft.Json;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using Orientation = Android.Widget.Orientation;
using AuditApp.Android;
using Android.Content.Res;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Listing Orientation and ScreenSize means a rotation does not recreate the activity. Android
    /// calls OnConfigurationChanged instead, and that method rebuilds the catalog list.
    /// </summary>
    [Activity(
         Label = "ActivityCourseCatalogView",
         Theme = "@style/OasisTheme.Activity",
         ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ActivityCourseCatalogView : OasisAppCompatActivityBase
        , View.IOnClickListener,
        NavigationView.IOnNavigationItemSelectedListener
    {
        #region ~ Attributes ~   
        /// <summary>
        /// The panel behind the drawer menu; OnCreate tints it with the flyout background color
        /// when one is configured.
        /// </summary>
        private RelativeLayout m_navDrawerContainerLayout;
        private DrawerLayout m_drawerLayout;
        private Toolbar toolbar;
        private NavigationView m_NavView;
        /// <summary>
        /// Filled only in CreateViewModel, from the shared state, before that state is cleared.
        /// </summary>
        private int m_userID;
        /// <summary>
        /// Added to the toolbar menu in OnCreateOptionsMenu and matched in OnOptionsItemSelected.
        /// Any other toolbar item with id 99 would also be handled as refresh.
        /// </summary>
        private const int m_refreshMenuId = 99;

        /// <summary>
        /// Every fragment is committed under its tag. The catalog tag is the key that
        /// OnConfigurationChanged, RefreshClicked and OnBackPressed use to find the live catalog
        /// fragment.
        /// </summary>
        private string m_courseCatalogFragmentTag = "CourseCatalogFragment";          
        private string m_settingFragmentTag = "SettingFragment";
        private string m_supportFragmentTag = "SupportFragment";
        private string m_messageCenterFragmentTag = "MessageCenterFragment";

        /// <summary>
        /// Holds the most recent transaction only; each navigation begins and commits a new one
        /// instead of reusing it.
        /// </summary>
        private Android.App.FragmentTransaction m_fragmentTr;

        /// <summary>
        /// Hidden at creation, shown while a refresh sync runs, and hidden again on success or
        /// failure.
        /// </summary>
        private ProgressBar m_syncInProgressIndicator;
        #endregion

        #region ~ Properties ~   
        /// <summary>
        /// Null until CreateViewModel runs; the toolbar title and the refresh sync both read it.
        /// </summary>
        public ViewModel.ActivityCourseCatalogViewModel ViewModel { get; private set; }

        public int CurrentUserID { get; private set; }

        public string CourseCatalogFragmentTag
        {
            get
            {
                return m_courseCatalogFragmentTag;
            }
        }

        /// <summary>
        /// Each screen fragment is created on first use and then reused, so returning to a screen
        /// replaces the container with the same instance.
        /// </summary>
        private ActivityCourseCatalogFragment m_courseCatalogFragment;

        private SettingFragment m_settingFragment;

        private SupportFragment m_supportFragment;

        private MessageCenterFragment m_messageCenterFragment;
        #endregion

        #region ~ LifeCycleMethods ~   
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When the crash flag is set, none of the setup runs, so the layout is never set and
            // every view field stays null.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                Console.WriteLine("ActivityCourseCatalogView OnCreate");
                SetContentView(Resource.Layout.ActivityCourseCatalogLayout);

                m_syncInProgressIndicator = FindViewById<ProgressBar>(Resource.Id.sync_indicator);
                m_syncInProgressIndicator.Visibility = ViewStates.Gone;

                // The catalog is placed under its tag at once, so the tag lookups elsewhere find
                // it from the first frame.
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_courseCatalogFragment = new ActivityCourseCatalogFragment();
                m_fragmentTr.Replace(Resource.Id.container, m_courseCatalogFragment, m_courseCatalogFragmentTag);
                m_fragmentTr.Commit();

                m_navDrawerContainerLayout = FindViewById<RelativeLayout>(Resource.Id.navdrawer_container);
                m_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.CourseCatalog_DrawerLayout);
                toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                m_NavView = FindViewById<NavigationView>(Resource.Id.coursecatalog_NavView);

                //Customize the menu view for every flyout theme configuration from client side
                if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.TextColor))
                    m_NavView.ItemTextColor = Android.Content.Res.ColorStateList.ValueOf(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.TextColor));
                // The flyout text color drives both item text and icon tint; an empty value leaves
                // the theme defaults in place.
                if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.TextColor))
                    m_NavView.ItemIconTintList = Android.Content.Res.ColorStateList.ValueOf(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.TextColor));
                if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.BackgroundColor))
                    m_navDrawerContainerLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.BackgroundColor));

                // The title comes from ViewModel, which is set only in CreateViewModel.
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.Title;
                    toolbar.SetNavigationIcon(Resource.Drawable.icon_menu);
                }

                // The toolbar's navigation icon is the only view given this listener, so its click
                // reaches OnClick and opens the drawer.
                toolbar.SetNavigationOnClickListener(this);
                m_NavView.SetNavigationItemSelectedListener(this);
                SetActivityText();
                // Runs after the prompt text was supplied by Localize in CreateViewModel.
                AuditApp.Android.AndroidPlaystoreAudit.Instance.Run(this);

                // The favorites entry is hidden again each time the activity is created.
                m_NavView.Menu.FindItem(Resource.Id.action_favorites).SetVisible(false);
            }
        }

        /// <summary>
        /// Looks up five drawer items by id and overwrites their layout titles with the current
        /// localized words.
        /// </summary>
        public void SetActivityText()
        {
            IMenu menu = m_NavView.Menu;
            menu.FindItem(Resource.Id.action_myactivities).SetTitle(LanguageManager.LocalizedWord.Home);
            menu.FindItem(Resource.Id.action_settings).SetTitle(LanguageManager.LocalizedWord.Settings);
            menu.FindItem(Resource.Id.action_support).SetTitle(LanguageManager.LocalizedWord.Support);
            menu.FindItem(Resource.Id.action_messageCenter).SetTitle(LanguageManager.LocalizedWord.MessageCenter);
            menu.FindItem(Resource.Id.action_logoff).SetTitle(LanguageManager.LocalizedWord.LogOff);
        }

        /// <summary>
        /// Consumes the pending user id once. For example, a stored UserID of 42 sets m_userID and
        /// CurrentUserID to 42 and then resets the stored value to null. Any later call without a
        /// new id throws.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            Console.WriteLine("ActivityCourseCatalogView CreateViewModel");
            if (AndroidStateActivity.Instance.UserID != null)
            {
                m_userID = AndroidStateActivity.Instance.UserID.Value;
                CurrentUserID = m_userID;
                ViewModel = new ViewModel.ActivityCourseCatalogViewModel(m_userID);

                // Clearing both values here keeps a later activity from reusing this user id or
                // the notification flag.
                AndroidStateActivity.Instance.UserID = null;
                AndroidStateActivity.Instance.IsFromNotification = false;
            }
            else
                throw new Exception("Need UserID to create ActivityCourseCatalogViewModel");

            // Supplies the four localized strings for the review prompt that OnCreate later runs.
            AndroidPlaystoreAudit.Instance.Localize(LanguageManager.LocalizedInstruction.ReviewOurApp, LanguageManager.LocalizedWord.RemindMeLater, LanguageManager.LocalizedWord.DontRemindMe, LanguageManager.LocalizedWord.ReviewApp);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Because rotation keeps this activity alive, the visible catalog is reloaded here to fit
        /// the new size; a hidden or replaced catalog is left alone.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            var catalogFragment = FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(CourseCatalogFragmentTag);
            if (catalogFragment != null && catalogFragment.IsVisible)
            {
                catalogFragment.LoadCatalogList();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Group 0 and order 0 with ShowAsAction.Always keep the refresh icon on the toolbar
            // and out of the overflow.
            menu.Add(0, m_refreshMenuId, 0, LanguageManager.LocalizedWord.Refresh).SetIcon(Resource.Drawable.icon_refresh).SetShowAsAction(ShowAsAction.Always);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == m_refreshMenuId)
            {
                RefreshClicked();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The whole sync runs off the main thread. Each view or toast change is wrapped in
        /// InvokeOnMainThread.
        /// </summary>
        private void RefreshClicked()
        {
            Task.Run(async () =>
            {
                Utility.InvokeOnMainThread(() =>
                {
                    m_syncInProgressIndicator.Visibility = ViewStates.Visible;
                    Toast.MakeText(AppDelegateBase.CurrentActivity, LanguageManager.LocalizedWord.SyncingAccount, ToastLength.Long).Show();
                });

                // On failure the indicator is hidden and the exception message is shown. The
                // return then skips both RefreshData and the fragment reload.
                try
                {
                    await SyncManager.PerformScheduledDataSync(ViewModel.CurrentUser, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ActivityCourseCatalogView sync failed: " + ex.Message);
                    Utility.InvokeOnMainThread(() =>
                    {
                        m_syncInProgressIndicator.Visibility = ViewStates.Gone;
                        Toast.MakeText(AppDelegateBase.CurrentActivity, ex.Message, ToastLength.Long).Show();
                    });
                    return;
                }

                // Runs on the background task, and only after the sync has finished without an
                // exception.
                ViewModel.RefreshData();

                Utility.InvokeOnMainThread(() =>
                {
                    Toast.MakeText(AppDelegateBase.CurrentActivity, LanguageManager.LocalizedWord.SyncSuccessful, ToastLength.Long).Show();
                    m_syncInProgressIndicator.Visibility = ViewStates.Gone;
                });

                // The lookup happens after the data refresh, so a visible catalog reloads from the
                // updated view model. If the user has moved to another screen, nothing is
                // reloaded.
                var catalogFragment = FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(CourseCatalogFragmentTag);
                if (catalogFragment != null && catalogFragment.IsVisible)
                {
                    catalogFragment.RefreshFragmentData();
                }
            });
        }

        /// <summary>
        /// Opens the drawer from the start edge, which is left in left-to-right layouts.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            m_drawerLayout.OpenDrawer(GravityCompat.Start);
        }

        /// <summary>
        /// Marks the item as checked and closes the drawer, then dispatches on the item id. It
        /// returns true for the five known ids and false for anything else.
        /// </summary>
        bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
        {
            menuItem.SetChecked(true);
            int id = menuItem.ItemId;
            m_drawerLayout.CloseDrawers();
            if (id == Resource.Id.action_myactivities)//Action_Home
            {
                //Go Home Screen
                NavigateToHomeScreen();
                return true;
            }  
            // Settings, support and message center share one pattern: set the toolbar title,
            // create the fragment on first use, then replace the container under that fragment's
            // tag.
            if (id == Resource.Id.action_settings)//Action_Settings
            {//Go Setting Screen
                if (toolbar != null)
                    SupportActionBar.Title = LanguageManager.LocalizedWord.Settings;

                if (m_settingFragment == null)
                    m_settingFragment = new SettingFragment();
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(Resource.Id.container, m_settingFragment, m_settingFragmentTag);
                m_fragmentTr.Commit();

                return true;
            }

            if (id == Resource.Id.action_support)//Action_Support
            {//Go Support Screen
                if (toolbar != null)
                    SupportActionBar.Title = LanguageManager.LocalizedWord.Support;

                if (m_supportFragment == null)
                    m_supportFragment = new SupportFragment();
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(Resource.Id.container, m_supportFragment, m_supportFragmentTag);
                m_fragmentTr.Commit();

                return true;
            }

            if (id == Resource.Id.action_messageCenter)//Action_MessageCenter
            {//Go MessageCenter Screen
                if (toolbar != null)
                    SupportActionBar.Title = LanguageManager.LocalizedWord.MessageCenter;

                if (m_messageCenterFragment == null)
                    m_messageCenterFragment = new MessageCenterFragment();
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(Resource.Id.container, m_messageCenterFragment, m_messageCenterFragmentTag);
                m_fragmentTr.Commit();
                return true;
            }

            // Passes false to Logout; this activity does not finish itself here.
            if (id == Resource.Id.action_logoff)//Action_Logout
            {//Go Logout
                NavigationUtility.Logout(false);
                return true;
            }
            return false;
        }

        #endregion

        #region ~ Methods ~    
        /// <summary>
        /// Restores the view model title and reuses the cached catalog fragment, or creates one. It
        /// then re-checks the first drawer item and replaces the container under the catalog tag.
        /// </summary>
        public void NavigateToHomeScreen()
        {
            if (toolbar != null)
                SupportActionBar.Title = ViewModel.Title;

            if (m_courseCatalogFragment == null)
            {
                m_courseCatalogFragment = new ActivityCourseCatalogFragment();
            }
            m_NavView.Menu.GetItem(0).SetChecked(true);//At first init this will have to SetChecked otherwise the first item is never checked
            m_fragmentTr = FragmentManager.BeginTransaction();
            m_fragmentTr.Replace(Resource.Id.container, m_courseCatalogFragment, m_courseCatalogFragmentTag);
            m_fragmentTr.Commit();
        }

        /// <summary>
        /// Back first closes an open drawer, then, if the catalog's tile grid is hidden, shows the
        /// tiles instead of leaving. Only when the grid is already visible, or another screen is
        /// shown, does the default back run; with the drawer open, only the drawer is closed.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_drawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                m_drawerLayout.CloseDrawer(GravityCompat.Start);
                return;
            }

            var catalogFragment = FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(CourseCatalogFragmentTag);
            if (catalogFragment != null && catalogFragment.IsVisible)
            {
                if (catalogFragment.Coursecatalog_GridLayout.Visibility != ViewStates.Visible)
                {
                    catalogFragment.ShowTiles();

                    return;
                }
            }
            base.OnBackPressed();
        }
        #endregion        

        #region ~ Constructor ~        
        #endregion

        #region ~ Inner Class ~       
        /// <summary>
        /// A vertical LinearLayout built in code: a one-line title sits above an icon, with 10 dp
        /// of padding on every side.
        /// </summary>
        private class CatalogPartContainer : LinearLayout
        {
            private TextView tvCatalogTitle;
            public TextView CatalogTitleTV
            {
                get
                {
                    return tvCatalogTitle;
                }
            }

            private ImageView ivCatalogIcon;
            public ImageView CatalogIconIV
            {
                get
                {
                    return ivCatalogIcon;
                }
            }

            public CatalogPartContainer(Context context) : base(context)
            {
                this.Orientation = Orientation.Vertical;
                // Each side's 10 dp is converted to pixels for this context's screen density.
                this.SetPadding(AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10));


                tvCatalogTitle = new TextView(context);
                tvCatalogTitle.Id = GenerateViewId();
                //Resize string for Phone and Tablet
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    // Phones get 16 and other devices get 36. The TextSize setter takes scaled
                    // pixels, so both sizes follow the user's font scale.
                    tvCatalogTitle.TextSize = 16;
                }
                else
                {
                    tvCatalogTitle.TextSize = 36;
                }
                tvCatalogTitle.SetTextColor(Color.White);
                // A single line with an end ellipsis keeps long titles from pushing the icon down.
                tvCatalogTitle.SetMaxLines(1);
                tvCatalogTitle.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
                var tvParam = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                // The title has weight 0, so it keeps its natural height. The icon below has
                // weight 1 and takes the remaining vertical space.
                tvParam.Weight = 0;
                tvCatalogTitle.LayoutParameters = tvParam;
                this.AddView(tvCatalogTitle);

                ivCatalogIcon = new ImageView(context);
                ivCatalogIcon.Id = GenerateViewId();
                // FitCenter together with adjusted view bounds keeps the icon's aspect ratio while
                // it fills the space given to it.
                ivCatalogIcon.SetScaleType(ImageView.ScaleType.FitCenter);
                ivCatalogIcon.SetAdjustViewBounds(true);
                var ivParam = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                ivParam.Weight = 1;
                ivParam.SetMargins(AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 10));
                // In a vertical layout only the horizontal gravity applies, so this pushes the
                // icon to the right edge.
                ivParam.Gravity = GravityFlags.Right;
                ivCatalogIcon.LayoutParameters = ivParam;
                this.AddView(ivCatalogIcon);
            }
        }
        #endregion
    }
}
