/*
 * Runs the settings screen. Unless a crash was flagged, it inflates the layout, binds the view
 * model's button handlers, sets up toolbar and drawer navigation, and fills a three-segment
 * text-size control with icons. OnResume loads the logged-in user's name, the keep-login state and
 * the stored text size into the views. Changes to the switch or the segments write straight back
 * to AppSettings. OnCreate reads ViewModel, so CreateViewModel must already have assigned it when
 * that code runs.
 */
using AndroidX.DrawerLayout.Widget;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Navigation;
using AndroidX.AppCompat.App;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using MelviTec.ViewModel;
using System.Collections.Generic;

namespace MelviTec.DroidXCore
{
    [Activity(Label = "SettingView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SettingView : OasisAppCompatActivityBase, View.IOnClickListener, NavigationView.IOnNavigationItemSelectedListener, CompoundButton.IOnCheckedChangeListener
    {
        private DrawerLayout m_drawerLayout;
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        private NavigationView m_NavView;
        private TextView m_usernameTV;
        private Switch m_keeplogin;
        private CustomSegmentedControl m_textSizeSegmentedControl;
        private Button m_manageDownloadBtn;
        private Button m_syncDataBtn;
        private Button m_uploadLogsBtn;

        public SettingViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A flagged crash skips all setup and leaves every view field null; OnResume checks
            // the same flag before touching them.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.SettingLayout);

                m_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.CourseCatalog_DrawerLayout);
                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                m_NavView = FindViewById<NavigationView>(Resource.Id.coursecatalog_NavView);
                m_usernameTV = FindViewById<TextView>(Resource.Id.username_tv);
                m_keeplogin = FindViewById<Switch>(Resource.Id.keeplogin);
                m_textSizeSegmentedControl = FindViewById<CustomSegmentedControl>(Resource.Id.textsize_customsegmentedcontrol);
                m_manageDownloadBtn = FindViewById<Button>(Resource.Id.managedownload_btn);
                m_syncDataBtn = FindViewById<Button>(Resource.Id.syncdata_btn);
                m_uploadLogsBtn = FindViewById<Button>(Resource.Id.uploadlog_btn);

                // Detaching before attaching keeps a single subscription if this code runs again
                // on the same instance.
                m_manageDownloadBtn.Click -= this.ViewModel.HandleManageLocalAssetClicked;
                m_manageDownloadBtn.Click += this.ViewModel.HandleManageLocalAssetClicked;

                m_syncDataBtn.Click -= this.ViewModel.HandleBtnSyncDataClicked;
                m_syncDataBtn.Click += this.ViewModel.HandleBtnSyncDataClicked;

                m_uploadLogsBtn.Click -= this.ViewModel.HandleBtnPushAppLogClicked;
                m_uploadLogsBtn.Click += this.ViewModel.HandleBtnPushAppLogClicked;

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);

                    SupportActionBar.Title = ViewModel.Title;
                    toolbar.SetNavigationIcon(Resource.Drawable.icon_menu);
                    toolbar.SetNavigationOnClickListener(this);
                }

                toolbar.SetNavigationOnClickListener(this);
                m_NavView.SetNavigationItemSelectedListener(this);

                // Icon order must match the TextSize enum order, because the checked segment's
                // index is cast straight to that enum and back.
                List<int> _drawables = new List<int>();
                _drawables.Add(Resource.Drawable.buttonimage_textsize_normal);
                _drawables.Add(Resource.Drawable.buttonimage_textsize_larger);
                _drawables.Add(Resource.Drawable.buttonimage_textsize_largest);

                // The loop reads SegmentButtonList up to NumberOfSegments, so the control must
                // expose that many buttons once the count is set.
                m_textSizeSegmentedControl.NumberOfSegments = _drawables.Count;
                for (int i = 0; i < m_textSizeSegmentedControl.NumberOfSegments; i++)
                {
                    // Loaded with no theme; each icon goes on the left side of its segment button.
                    Drawable _drawable = Resources.GetDrawable(_drawables[i], null);
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetCompoundDrawablesWithIntrinsicBounds(_drawable, null, null, null);
                }
                m_textSizeSegmentedControl.Invalidate();
                // Uses the same detach-then-attach pattern as the buttons, so only one handler
                // stays attached.
                m_textSizeSegmentedControl.CheckedChange -= TextSizeSegmentedControl_CheckedChange;
                m_textSizeSegmentedControl.CheckedChange += TextSizeSegmentedControl_CheckedChange;

                m_keeplogin.SetOnCheckedChangeListener(this);
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            ViewModel = new SettingViewModel();
        }

        /// <summary>
        /// Turning the switch on stores the current user's login name with the persistent flag;
        /// turning it off clears both. It also fires when LoadSettingViewData sets Checked to a
        /// different value.
        /// </summary>
        void CompoundButton.IOnCheckedChangeListener.OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            if (isChecked)
            {
                AppSettings.PersistentLogin = true;
                AppSettings.LoggedInLoginName = AppSession.LoggedInUser.LoginName;
            }
            else
            {
                AppSettings.PersistentLogin = false;
                AppSettings.LoggedInLoginName = null;
            }
        }

        /// <summary>
        /// Finds the checked segment's position among the control's children, tints that icon white
        /// with SrcIn, clears the other icons' tint, and saves the position as the text-size
        /// preference; the third segment gives index 2, saved as TextSize value 2.
        /// </summary>
        private void TextSizeSegmentedControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            int _index = m_textSizeSegmentedControl.IndexOfChild(FindViewById(m_textSizeSegmentedControl.CheckedRadioButtonId));
            for (int i = 0; i < m_textSizeSegmentedControl.NumberOfSegments; i++)
            {
                if (i == _index)
                {
                    m_textSizeSegmentedControl.SegmentButtonList[i].GetCompoundDrawables()[0].SetColorFilter(AndroidUtility.ParseHexStringToColor("#FFFFFF"), PorterDuff.Mode.SrcIn);
                }
                else
                {
                    m_textSizeSegmentedControl.SegmentButtonList[i].GetCompoundDrawables()[0].ClearColorFilter();
                }
            }
            AppSettings.TextSizePreference = (Constant.AppSettings.TextSize)_index;
            Toast.MakeText(BaseContext, "UnChecked: " + _index, ToastLength.Short).Show();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                LoadSettingViewData();
            }
        }

        /// <summary>
        /// Does nothing without a logged-in user. Setting Checked on the switch or a segment can
        /// fire the listeners above, which write the same values back and retint the icons.
        /// </summary>
        public void LoadSettingViewData()
        {
            User _loggedInUser = AppSession.LoggedInUser;
            if (_loggedInUser != null)
            {
                m_usernameTV.Text = _loggedInUser.UserName;
                m_keeplogin.Checked = AppSettings.PersistentLogin;
                // The stored enum value is used directly as a segment index, so it must be 0 to 2
                // here.
                m_textSizeSegmentedControl.SegmentButtonList[(int)AppSettings.TextSizePreference].Checked = true;
            }


        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            return base.OnOptionsItemSelected(item);
        }

        #region IOnClickListener Impl
        /// <summary>
        /// Registered only as the toolbar's navigation listener, so a click here comes from the
        /// menu icon and opens the drawer from the start edge.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            m_drawerLayout.OpenDrawer((int)GravityFlags.Start);
        }
        #endregion
        #region IOnNavigationItemSelectedListener Impl
        /// <summary>
        /// Every selection is marked checked and closes the drawer. The activity, settings and
        /// support items are consumed without navigating, log off calls
        /// NavigationUtility.Logout(false), and any other item returns false so it counts as
        /// unhandled.
        /// </summary>
        bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
        {
            menuItem.SetChecked(true);

            //closing drawer on item click
            int _itemSelectedID = menuItem.ItemId;
            m_drawerLayout.CloseDrawers();

            //Check to see which item was being clicked and perform appropriate action
            if (_itemSelectedID == Resource.Id.action_myactivities)
            {
                return true;
            }
            else if (_itemSelectedID == Resource.Id.action_settings)
            {
                return true;
            }
            else if (_itemSelectedID == Resource.Id.action_support)
            {
                return true;
            }
            else if (_itemSelectedID == Resource.Id.action_logoff)
            {
                NavigationUtility.Logout(false);
                return true;
            }
            return false;
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
        #endregion
    }
}
