/*
 * Hosts the main signed-in screen: a navigation drawer whose menu swaps one content container
 * between a course catalog, settings, support and message-center fragment, or logs out. The view
 * model is built by CreateViewModel, which the base class's OnCreate calls before this class's
 * OnCreate body runs, so ViewModel is ready when the toolbar title is set. If that step throws,
 * the shared IsCrashEncounter flag makes OnCreate skip all setup. A toolbar refresh item runs a
 * data sync off the main thread and then asks the visible catalog fragment to reload. Fragment
 * instances are cached in fields and found again by tag for rotation, refresh and back-key
 * handling.
 */
using System;

using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Content.PM;
using MelviTec.ViewModel;
using Newtonsoft.Json;
using Android.Support.Design.Widget;
using AuditApp.Android;
using Android.Content;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Declaring orientation and screen-size changes here keeps the activity alive on rotation;
    /// OnConfigurationChanged runs instead of a restart, which is why it reloads the catalog list
    /// itself.
    /// </summary>
    [Activity(Label = "ActivityCourseCatalogView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ActivityCourseCatalogView : OasisAppCompatActivityBase, View.IOnClickListener, NavigationView.IOnNavigationItemSelectedListener
    {
        /// <summary>
        /// Tags passed to each Replace call so the fragments can be found again with
        /// FindFragmentByTag; only the catalog tag is exposed, through CourseCatalogFragmentTag.
        /// </summary>
        private string m_courseCatalogFragmentTag = "CourseCatalogFragment";
        private string m_settingFragmentTag = "SettingFragment";
        private string m_supportFragmentTag = "SupportFragment";
        private string m_messageCenterFragmentTag = "MessageCenterFragment";

        private RelativeLayout m_navDrawerContainerLayout;


        private DrawerLayout m_drawerLayout;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private NavigationView m_NavView;

        /// <summary>
        /// Copy of the user id taken from the shared state in CreateViewModel; CurrentUserID
        /// carries the same value for outside readers.
        /// </summary>
        private int m_userID;

        public ActivityCourseCatalogViewModel ViewModel { get; private set; }
        public int CurrentUserID { get; private set; }

        public string CourseCatalogFragmentTag
        {
            get
            {
                return m_courseCatalogFragmentTag;
            }
        }

        /// <summary>
        /// Id for the refresh item added at runtime in OnCreateOptionsMenu; OnOptionsItemSelected
        /// matches on it, so it must differ from any option id the base class handles.
        /// </summary>
        private const int m_refreshMenuId = 99;

        /// <summary>
        /// Fragment instances are created on first use and reused by later navigation, so each
        /// screen keeps one instance per activity.
        /// </summary>
        ActivityCourseCatalogFragment m_courseCatalogFragment;
        SettingFragment m_settingFragment;
        SupportFragment m_supportFragment;
        MessageCenterFragment m_messageCenterFragment;

        /// <summary>
        /// Holds only the most recent transaction; every navigation begins and commits a fresh one.
        /// </summary>
        FragmentTransaction m_fragmentTr;

        ProgressBar m_syncInProgressIndicator;

        /// <summary>
        /// Vertical tile with a one-line title above an icon, padded 10dp on every side and sized
        /// by its own layout parameters.
        /// </summary>
        private class CatalogPartContainer : LinearLayout
        {
            private TextView tvCatalogTitle;
            private ImageView ivCatalogIcon;

            public TextView CatalogTitleTV
            {
                get 
                { 
                    return tvCatalogTitle; 
                }
            }

            public ImageView CatalogIconIV
            {
                get
                {
                    return ivCatalogIcon;
                }
            }

            public CatalogPartContainer(Android.Content.Context context) : base(context)
            {
                this.Orientation = Orientation.Vertical;

                this.SetPadding(
                    AndroidUtility.ConvertDpToPixels(context, 10),
                    AndroidUtility.ConvertDpToPixels(context, 10),
                    AndroidUtility.ConvertDpToPixels(context, 10),
                    AndroidUtility.ConvertDpToPixels(context, 10));


                tvCatalogTitle = new TextView(context);
                tvCatalogTitle.Id = View.GenerateViewId();
                // Title text is 16 on phones and 36 on other devices, so tiles stay readable on
                // larger screens.
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    tvCatalogTitle.TextSize = 16;
                }
                else
                {
                    tvCatalogTitle.TextSize = 36;
                }
                
                tvCatalogTitle.SetTextColor(Android.Graphics.Color.White);
                // One line with an end ellipsis keeps long titles from pushing the icon down.
                tvCatalogTitle.SetMaxLines(1);
                tvCatalogTitle.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
                var titlePL = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Weight 0 keeps the title at its natural height, while the icon's weight 1 gives
                // it all remaining vertical space in the tile.
                titlePL.Weight = 0;
                tvCatalogTitle.LayoutParameters = titlePL;

                AddView(tvCatalogTitle);

                ivCatalogIcon = new ImageView(context);
                ivCatalogIcon.Id = View.GenerateViewId();
                ivCatalogIcon.SetScaleType(ImageView.ScaleType.FitCenter);
                // With FitCenter, adjusting view bounds keeps the icon's aspect ratio as it fills
                // the weighted space.
                ivCatalogIcon.SetAdjustViewBounds(true);
                var iconPL = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                iconPL.Weight = 1;
                iconPL.SetMargins(
                    AndroidUtility.ConvertDpToPixels(context, 10),
                    AndroidUtility.ConvertDpToPixels(context, 10),
                    AndroidUtility.ConvertDpToPixels(context, 10),
                    AndroidUtility.ConvertDpToPixels(context, 10));
                iconPL.Gravity = GravityFlags.Right;
                ivCatalogIcon.LayoutParameters = iconPL;
                this.AddView(ivCatalogIcon);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The base OnCreate has already run CreateViewModel; if that threw, the flag is true
            // and an error screen or dialog was shown, so no layout or fragment is set up and
            // ViewModel may be null.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                System.Console.WriteLine("ActivityCourseCatalogView OnCreate");


                SetContentView(Resource.Layout.ActivityCourseCatalogLayout);

                m_syncInProgressIndicator = FindViewById<ProgressBar>(Resource.Id.sync_indicator);
                // Hidden until RefreshClicked shows it for the length of a sync.
                m_syncInProgressIndicator.Visibility = ViewStates.Gone;

                // The catalog fragment goes into the container first with its tag; the rotation,
                // refresh and back handlers rely on finding it by that tag.
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_courseCatalogFragment = new ActivityCourseCatalogFragment();
                m_fragmentTr.Replace(Resource.Id.container, m_courseCatalogFragment, m_courseCatalogFragmentTag);
                m_fragmentTr.Commit();

                m_navDrawerContainerLayout = FindViewById<RelativeLayout>(Resource.Id.navdrawer_container);

                m_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.CourseCatalog_DrawerLayout);
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                m_NavView = FindViewById<NavigationView>(Resource.Id.coursecatalog_NavView);

                // Flyout colors are optional; an empty setting keeps the layout's defaults. The
                // text color is applied to both item text and icon tint.
                if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.TextColor))
                {
                    m_NavView.ItemTextColor = global::Android.Content.Res.ColorStateList.ValueOf(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.TextColor));
                }
                if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.TextColor))
                {
                    m_NavView.ItemIconTintList = global::Android.Content.Res.ColorStateList.ValueOf(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.TextColor));
                }

                if (!string.IsNullOrEmpty(AppConfig.FlyoutTheme.BackgroundColor))
                {
                    m_navDrawerContainerLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.FlyoutTheme.BackgroundColor));
                }

                //initializing toolbar  
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // ViewModel.Title is available here because CreateViewModel ran inside
                    // base.OnCreate above.
                    SupportActionBar.Title = ViewModel.Title;

                    //setting app icon in toolbar  
                    toolbar.SetNavigationIcon(Resource.Drawable.icon_menu);
                }
                // Taps on the toolbar's navigation icon go to OnClick, which opens the drawer.
                toolbar.SetNavigationOnClickListener(this);
                m_NavView.SetNavigationItemSelectedListener(this);

                SetActivityText();

                AndroidPlaystoreAudit.Instance.Run(this);
            }
        }

        /// <summary>
        /// Replaces the drawer menu titles with localized words, looking each item up by its
        /// resource id, so all five ids must exist in the drawer menu.
        /// </summary>
        public void SetActivityText()
        {
            IMenu menu = m_NavView.Menu;
            IMenuItem menuItemCatalog = menu.FindItem(Resource.Id.action_myactivities);
            menuItemCatalog.SetTitle(LanguageManager.LocalizedWord.Home);

            IMenuItem menuItemSettings = menu.FindItem(Resource.Id.action_settings);
            menuItemSettings.SetTitle(LanguageManager.LocalizedWord.Settings);

            IMenuItem menuItemSupport = menu.FindItem(Resource.Id.action_support);
            menuItemSupport.SetTitle(LanguageManager.LocalizedWord.Support);

            IMenuItem menuItemMessageCenter = menu.FindItem(Resource.Id.action_messageCenter);
            menuItemMessageCenter.SetTitle(LanguageManager.LocalizedWord.MessageCenter);

            IMenuItem menuItemLogout = menu.FindItem(Resource.Id.action_logoff);
            menuItemLogout.SetTitle(LanguageManager.LocalizedWord.LogOff);

        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            System.Console.WriteLine("ActivityCourseCatalogView CreateViewModel");

            // The user id is a one-shot handoff: it is read and then cleared, along with the
            // notification flag, so creating this activity again without a new id throws. For
            // example, UserID 42 yields a view model for user 42 and leaves UserID null; the
            // exception is caught by the base OnCreate, which sets IsCrashEncounter.
            if (AndroidStateActivity.Instance.UserID != null)
            {
                m_userID = (int)AndroidStateActivity.Instance.UserID;

                CurrentUserID = m_userID;
                ViewModel = new ActivityCourseCatalogViewModel(m_userID);

                AndroidStateActivity.Instance.UserID = null;
                AndroidStateActivity.Instance.IsFromNotification = false;
            }
            else
            {
                throw new Exception("Need UserID to create ActivityCourseCatalogViewModel");
            }

            // Supplies the localized review-prompt strings before OnCreate calls
            // AndroidPlaystoreAudit.Run.
            AndroidPlaystoreAudit.Instance.Localize(
                LanguageManager.LocalizedInstruction.ReviewOurApp, LanguageManager.LocalizedWord.RemindMeLater, LanguageManager.LocalizedWord.DontRemindMe, LanguageManager.LocalizedWord.ReviewApp);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // Since rotation does not recreate the activity, the catalog list is reloaded for the
            // new size, but only when the catalog fragment is the one on screen.
            ActivityCourseCatalogFragment courseCatalogFragment = FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(CourseCatalogFragmentTag);
            if (courseCatalogFragment != null && courseCatalogFragment.IsVisible)
            {
                courseCatalogFragment.LoadCatalogList();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The refresh item is always shown as a toolbar icon rather than in the overflow menu.
            menu.Add(0, m_refreshMenuId, 0, LanguageManager.LocalizedWord.Refresh).SetIcon(Resource.Drawable.icon_refresh).SetShowAsAction(ShowAsAction.Always);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if(item.ItemId == m_refreshMenuId)
            {
                RefreshClicked();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void RefreshClicked()
        {
            // The work runs on a pool thread so the awaited sync does not block the UI; view
            // changes are posted back with InvokeOnMainThread. The order is: show the indicator
            // and a toast, sync with the true flag, refresh the view model data, hide the
            // indicator, then refresh the catalog fragment.
            System.Threading.Tasks.Task.Run(async () => {
                Utility.InvokeOnMainThread(() => {
                    m_syncInProgressIndicator.Visibility = ViewStates.Visible;
                    Toast.MakeText(AppDelegateBase.CurrentActivity, LanguageManager.LocalizedWord.SyncingAccount, ToastLength.Long).Show();
                });

                await SyncManager.PerformScheduledDataSync(ViewModel.CurrentUser, true);
                ViewModel.RefreshData();

                Utility.InvokeOnMainThread(() => {
                    Toast.MakeText(AppDelegateBase.CurrentActivity, LanguageManager.LocalizedWord.SyncSuccessful, ToastLength.Long).Show();
                    m_syncInProgressIndicator.Visibility = ViewStates.Gone;
                });

                // Only a visible catalog fragment is told to reload; the settings, support and
                // message-center screens are not refreshed here.
                ActivityCourseCatalogFragment courseCatalogFragment = FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(CourseCatalogFragmentTag);
                if (courseCatalogFragment != null && courseCatalogFragment.IsVisible)
                {
                    courseCatalogFragment.RefreshFragmentData();
                }
            });
        }

        void View.IOnClickListener.OnClick(View v)
        {
            // The drawer is attached to the start edge, so the start gravity opens it.
            m_drawerLayout.OpenDrawer((int)GravityFlags.Start);
        }

        #region Nav Item Click Event
        bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
        {
            //Checking if the item is in checked status or not, if not making it checked status  
            menuItem.SetChecked(true);

            int id = menuItem.ItemId;
            // Drawers close before the container is swapped, so the new screen is not shown under
            // an open drawer.
            m_drawerLayout.CloseDrawers();

            if (id == Resource.Id.action_myactivities)
            {
                NavigateToHomeScreen();
                return true;
            }
            else if (id == Resource.Id.action_settings)
            {
                // The title is changed only when a toolbar exists, since SupportActionBar was set
                // up from it in OnCreate.
                if (toolbar != null)
                {
                    SupportActionBar.Title = LanguageManager.LocalizedWord.Settings;
                }

                if (m_settingFragment == null)
                {
                    m_settingFragment = new SettingFragment();
                }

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

                if (m_supportFragment == null)
                {
                    m_supportFragment = new SupportFragment();
                }
                m_fragmentTr = FragmentManager.BeginTransaction();
                m_fragmentTr.Replace(Resource.Id.container, m_supportFragment, m_supportFragmentTag);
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
                m_fragmentTr.Replace(Resource.Id.container, m_messageCenterFragment, m_messageCenterFragmentTag);
                m_fragmentTr.Commit();

                return true;
            }
            else if (id == Resource.Id.action_logoff)
            {
                // Logout is handed to NavigationUtility with false; this activity does no further
                // work afterwards.
                NavigationUtility.Logout(false);

                return true;
            }

            // Menu ids not handled above return false, reporting the selection as unhandled.
            return false;
        }
        #endregion

        public void NavigateToHomeScreen()
        {
            if (toolbar != null)
            {
                SupportActionBar.Title = ViewModel.Title;
            }

            if (m_courseCatalogFragment == null)
            {
                m_courseCatalogFragment = new ActivityCourseCatalogFragment();
            }

            // Marks the item at position 0 as checked, so the home entry must stay first in the
            // drawer menu for the highlight to match.
            m_NavView.Menu.GetItem(0).SetChecked(true);

            m_fragmentTr = FragmentManager.BeginTransaction();
            m_fragmentTr.Replace(Resource.Id.container, m_courseCatalogFragment, m_courseCatalogFragmentTag);
            m_fragmentTr.Commit();
        }

        public override void OnBackPressed()
        {
            // Closing the drawer does not end the method; the fragment check below still runs on
            // the same press.
            if (m_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
            {
                m_drawerLayout.CloseDrawer((int)GravityFlags.Start);
            }

            ActivityCourseCatalogFragment courseCatalogFragment = FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(CourseCatalogFragmentTag);
            if (courseCatalogFragment != null && courseCatalogFragment.IsVisible)
            {
                // A hidden tile grid means the catalog fragment is showing something other than
                // its tiles, so back restores the tiles instead of leaving. For example, with the
                // grid gone, a first press calls ShowTiles and a second press, now with the grid
                // visible, runs the default back handling.
                if (courseCatalogFragment.Coursecatalog_GridLayout.Visibility != ViewStates.Visible)
                {
                    courseCatalogFragment.ShowTiles();
                }
                else
                {
                    base.OnBackPressed();
                }
            }
            else
            {
                base.OnBackPressed();
            }
        }
    } 
}
