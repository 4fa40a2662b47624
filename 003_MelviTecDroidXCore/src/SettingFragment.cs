/*
 * Builds the settings screen for a signed-in user, covering the keep-me-logged-in switch, a
 * three-step text-size selector, buttons for download management, data sync, log upload and app
 * reset, and an overlay for picking the app language. OnCreate records which of three activity
 * types hosts the fragment and creates the view model. OnCreateView then finds the widgets, wires
 * their events and fills them from AppSettings and AppSession. Changes are written straight back
 * to AppSettings as the user toggles the switch or picks a text size. A language choice is held
 * until Proceed is pressed, then applied, saved and followed by a return to the host's home
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Graphics;

using MelviTec.Constant;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// The fragment is itself the listener for the keep-login switch, the language picker and
    /// touches on the language overlay.
    /// </summary>
    public class SettingFragment : Fragment, Switch.IOnCheckedChangeListener, NumberPicker.IOnValueChangeListener , View.IOnTouchListener
    {
        TextView m_usernameTV;

        Switch m_keeplogin;
        CustomSegmentedControl m_textSizeSegmentedControl;
        Button m_manageDownloadBtn;
        Button m_syncDataBtn;
        Button m_uploadLogsBtn;
        Button m_changeLanguageBtn;
        Button m_resetAppBtn;
        RelativeLayout m_languageSelectorContainerCV;
        TextView m_languageSelectorTitleTV;
        NumberPicker m_languageSelectorListNP;
        Button m_selectLanguageBtn;

        /// <summary>
        /// OnCreate sets exactly one of these three fields, matching the host activity's exact
        /// runtime type; the others stay null.
        /// </summary>
        ActivityCourseCatalogView m_parentActivity;
        ActivityCourseListView m_parentCourseListActivity;
        NavigateErrorView m_parentCourseErrorActivity;

        /// <summary>
        /// Tinted icons for the text-size segments, stored by segment position: normal, larger,
        /// then largest.
        /// </summary>
        List<Drawable> m_selectedDrawable;
        public SettingViewModel ViewModel
        {
            get;
            private set;
        }

        List<string> m_languageStringList;
        /// <summary>
        /// The language shown as chosen in the picker, starting as the current language. It changes
        /// on each picker move but is only applied by HandleSelectLanguageClicked, so pressing
        /// Proceed without moving the picker reapplies the current language.
        /// </summary>
        LanguageManager.LanguageInfo _selectedLanguage = LanguageManager.Instance.SelectedLanguage;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The check compares exact types, so a subclass of either named activity falls through
            // to the final cast. Any host other than these three makes that cast throw.
            if (Activity.GetType() == typeof(ActivityCourseCatalogView))
            {
                m_parentActivity = (ActivityCourseCatalogView)Activity;
            }
                
            else if (Activity.GetType() == typeof(NavigateErrorView))
            {
                m_parentCourseErrorActivity = (NavigateErrorView)Activity;
            }
            else
            {
                m_parentCourseListActivity = (ActivityCourseListView)Activity;
            }

            // The view model lives as long as the fragment instance, so it outlasts any view that
            // OnCreateView recreates.
            ViewModel = new SettingViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.SettingFragment, container, false);

            m_usernameTV = view.FindViewById<TextView>(Resource.Id.username_tv);

            m_keeplogin = view.FindViewById<Switch>(Resource.Id.keeplogin);
            m_textSizeSegmentedControl = view.FindViewById<CustomSegmentedControl>(Resource.Id.textsize_customsegmentedcontrol);
            m_manageDownloadBtn = view.FindViewById<Button>(Resource.Id.managedownload_btn);
            m_syncDataBtn = view.FindViewById<Button>(Resource.Id.syncdata_btn);
            m_uploadLogsBtn = view.FindViewById<Button>(Resource.Id.uploadlog_btn);
            m_changeLanguageBtn = view.FindViewById<Button>(Resource.Id.changeLanguage_btn);
            m_resetAppBtn = view.FindViewById<Button>(Resource.Id.resetApp_btn);

            m_languageSelectorContainerCV = view.FindViewById<RelativeLayout>(Resource.Id.language_selector_container);
            m_languageSelectorTitleTV = view.FindViewById<TextView>(Resource.Id.languageSelectorTitleTV);
            m_languageSelectorListNP = view.FindViewById<NumberPicker>(Resource.Id.languageListNP);
            m_selectLanguageBtn = view.FindViewById<Button>(Resource.Id.selectLanguageBtn);

            // Each handler is removed before it is added so that a recreated view, sharing the
            // same view model, never gets the same handler twice.
            m_manageDownloadBtn.Click -= ViewModel.HandleManageLocalAssetClicked;
            m_manageDownloadBtn.Click += ViewModel.HandleManageLocalAssetClicked;

            m_syncDataBtn.Click -= ViewModel.HandleBtnSyncDataClicked;
            m_syncDataBtn.Click += ViewModel.HandleBtnSyncDataClicked;

            m_uploadLogsBtn.Click -= ViewModel.HandleBtnPushAppLogClicked;
            m_uploadLogsBtn.Click += ViewModel.HandleBtnPushAppLogClicked;

            m_changeLanguageBtn.Click -= HandleChangeLanguageClicked;
            m_changeLanguageBtn.Click += HandleChangeLanguageClicked;

            m_resetAppBtn.Click -= ViewModel.HandleResetAppClicked;
            m_resetAppBtn.Click += ViewModel.HandleResetAppClicked;

            m_selectedDrawable = new List<Drawable>();
            Drawable bg_textsize_normal = Resources.GetDrawable(Resource.Drawable.buttonimage_textsize_normal,null);
            Drawable bg_textsize_larger = Resources.GetDrawable(Resource.Drawable.buttonimage_textsize_larger,null);
            Drawable bg_textsize_largest = Resources.GetDrawable(Resource.Drawable.buttonimage_textsize_largest,null);

            // SrcIn keeps each icon's shape but paints it solid black.
            bg_textsize_normal.SetColorFilter(AndroidUtility.ParseHexStringToColor("#000000"), PorterDuff.Mode.SrcIn);
            bg_textsize_larger.SetColorFilter(AndroidUtility.ParseHexStringToColor("#000000"), PorterDuff.Mode.SrcIn);
            bg_textsize_largest.SetColorFilter(AndroidUtility.ParseHexStringToColor("#000000"), PorterDuff.Mode.SrcIn);

            m_selectedDrawable.Add(bg_textsize_normal);
            m_selectedDrawable.Add(bg_textsize_larger);
            m_selectedDrawable.Add(bg_textsize_largest);

            // The segment count comes from the icon list, so the loop below, the change handler
            // and the enum cast all use the same three positions.
            m_textSizeSegmentedControl.NumberOfSegments = m_selectedDrawable.Count;
            m_textSizeSegmentedControl.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#DADADA"));
            m_textSizeSegmentedControl.TextColor = Color.Black;

            m_textSizeSegmentedControl.BackColor = AndroidUtility.ParseHexStringToColor("#DADADA");
            m_textSizeSegmentedControl.BorderColor = Color.Transparent;
            m_textSizeSegmentedControl.SelectedTextColor = Color.Black;

            m_textSizeSegmentedControl.SelectedBackColor = Color.White;
            m_textSizeSegmentedControl.PressedTextColor = Color.Black;
            m_textSizeSegmentedControl.PressedBackColor = Color.Transparent;

            m_textSizeSegmentedControl.DisableTextColor = Color.Black;
            m_textSizeSegmentedControl.DisableBackColor = Color.Transparent;

            for (int i = 0; i < m_textSizeSegmentedControl.NumberOfSegments; i++)
            {
                Drawable currentDrawable = m_selectedDrawable[i];
                m_textSizeSegmentedControl.SegmentButtonList[i].SetButtonDrawable(currentDrawable);

                // The sizes are in dp and are converted through whichever host field is set. Both
                // dp sizes are the same in all three branches.
                if (m_parentActivity != null)
                {
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetMinWidth(m_parentActivity.ConvertDpToPixels(0));
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetMaxWidth(m_parentActivity.ConvertDpToPixels(20));
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetPadding(0, m_parentActivity.ConvertDpToPixels(15), 0, m_parentActivity.ConvertDpToPixels(15));
                }
                else if (m_parentCourseErrorActivity != null)
                {
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetMinWidth(Activity.ConvertDpToPixels(0));
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetMaxWidth(Activity.ConvertDpToPixels(20));
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetPadding(0, Activity.ConvertDpToPixels(15), 0, Activity.ConvertDpToPixels(15));
                }
                else
                {
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetMinWidth(m_parentCourseListActivity.ConvertDpToPixels(0));
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetMaxWidth(m_parentCourseListActivity.ConvertDpToPixels(20));
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetPadding(0, m_parentCourseListActivity.ConvertDpToPixels(15), 0, m_parentCourseListActivity.ConvertDpToPixels(15));
                }
            }

            m_textSizeSegmentedControl.Invalidate();

            // The handler is attached before LoadSettingViewData, so checking the saved segment
            // there also runs it and writes the same preference back.
            m_textSizeSegmentedControl.CheckedChange -= TextSizeSegmentedControl_CheckedChange;
            m_textSizeSegmentedControl.CheckedChange += TextSizeSegmentedControl_CheckedChange;
            // The switch listener is also live before LoadSettingViewData. Restoring a checked
            // state therefore runs OnCheckedChanged, which stores the current user's login name
            // again.
            m_keeplogin.SetOnCheckedChangeListener(this);

            LoadSettingViewData();

            m_languageSelectorListNP.MinValue = 0;
            // The picker range is 0 to count − 1, one slot per available language. For three
            // languages the range is 0..2, and that matches the length of the displayed-values
            // array that NumberPicker needs.
            m_languageSelectorListNP.MaxValue = LanguageManager.Instance.AvailableLanguages.Count - 1;

            m_languageStringList = new List<string>();

            int index = 0;
            int selectedIndex = 0;
            // The name list keeps the order of AvailableLanguages, so a picker value can be used
            // directly as an index in OnValueChange. If no code matches the current language,
            // selectedIndex stays 0.
            foreach (LanguageManager.LanguageInfo languageinfo in LanguageManager.Instance.AvailableLanguages)
            {
                m_languageStringList.Add(languageinfo.LanguageName);

                if (LanguageManager.Instance.SelectedLanguage.LanguageCode == languageinfo.LanguageCode)
                    selectedIndex = index;

                index++;
            }

            m_languageSelectorListNP.SetDisplayedValues(m_languageStringList.ToArray());
            m_languageSelectorListNP.SetOnValueChangedListener(this);
            m_languageSelectorListNP.Value = selectedIndex;

            // The overlay starts hidden. Its touch listener swallows touches while it is shown, so
            // they do not reach the settings beneath it.
            m_languageSelectorContainerCV.Visibility = ViewStates.Gone;
            m_languageSelectorContainerCV.SetOnTouchListener(this);

            m_selectLanguageBtn.Click -= HandleSelectLanguageClicked;
            m_selectLanguageBtn.Click += HandleSelectLanguageClicked;

            SetText();

            return view;
        }

        /// <summary>
        /// Sets every caption from the active language. It is called again after a language change
        /// so the screen updates without being rebuilt.
        /// </summary>
        void SetText()
        {
            m_keeplogin.Text = LanguageManager.LocalizedWord.KeepMeLoggedIn;
            m_manageDownloadBtn.Text = LanguageManager.LocalizedWord.ManageDownloads;
            m_syncDataBtn.Text = LanguageManager.LocalizedWord.SyncData;
            m_uploadLogsBtn.Text = LanguageManager.LocalizedWord.UploadLogs;
            m_changeLanguageBtn.Text = LanguageManager.LocalizedWord.ChangeLanguage;
            m_resetAppBtn.Text = LanguageManager.LocalizedWord.ResetApp;
            m_languageSelectorTitleTV.Text = LanguageManager.LocalizedWord.SelectLanguage;
            m_selectLanguageBtn.Text = LanguageManager.LocalizedWord.Proceed;
        }

        /// <summary>
        /// Dispatches on the same exact-type checks as OnCreate, so the host field it uses is the
        /// one set there. The course-list host's SetActivityText takes an argument, and null is
        /// passed.
        /// </summary>
        void SetNavigationDrawerTitleAndNavigateToHome()
        {
            if (Activity.GetType() == typeof(ActivityCourseCatalogView))
            {
                m_parentActivity.SetActivityText();
                m_parentActivity.NavigateToHomeScreen();
                return;
            } else if (Activity.GetType() == typeof(NavigateErrorView))
            {
                m_parentCourseErrorActivity.SetActivityText();
                m_parentCourseErrorActivity.NavigateToHomeScreen();
                return;
            } else
            {
                m_parentCourseListActivity.SetActivityText(null);
                m_parentCourseListActivity.NavigateToHomeScreen();
                return;
            }
        }

        /// <summary>
        /// Toggles the language overlay, fading it in over 500 ms when it is hidden or out when it
        /// is shown.
        /// </summary>
        public void HandleChangeLanguageClicked(object sender, EventArgs e)
        {
            if (m_languageSelectorContainerCV.Visibility != ViewStates.Visible)
            {
                m_languageSelectorContainerCV.Visibility = ViewStates.Visible;

                Android.Views.Animations.AlphaAnimation fadeInAnimation = new Android.Views.Animations.AlphaAnimation(0, 1);
                fadeInAnimation.Duration = 500;

                m_languageSelectorContainerCV.StartAnimation(fadeInAnimation);
            }
            else
            {
                m_languageSelectorContainerCV.Visibility = ViewStates.Gone;
                Android.Views.Animations.AlphaAnimation fadeOutAnimation = new Android.Views.Animations.AlphaAnimation(1, 0);
                fadeOutAnimation.Duration = 500;

                m_languageSelectorContainerCV.StartAnimation(fadeOutAnimation);
            }
        }

        /// <summary>
        /// Hides the overlay and applies the language that was pending. It saves that language's
        /// code in AppSettings so the choice persists, refreshes this fragment's captions, and
        /// finally has the host refresh its own text and go to its home screen.
        /// </summary>
        public void HandleSelectLanguageClicked(object sender, EventArgs e)
        {
            m_languageSelectorContainerCV.Visibility = ViewStates.Gone;

            Android.Views.Animations.AlphaAnimation fadeOutAnimation = new Android.Views.Animations.AlphaAnimation(1, 0);
            fadeOutAnimation.Duration = 500;

            m_languageSelectorContainerCV.StartAnimation(fadeOutAnimation);

            LanguageManager.Instance.SetLanguage(_selectedLanguage.Language);
            AppSettings.SelectedLanguage = LanguageManager.Instance.SelectedLanguage.LanguageCode;

            SetText();
            SetNavigationDrawerTitleAndNavigateToHome();
        }

        #region Switch
        /// <summary>
        /// Checking the switch stores the signed-in user's login name, which needs
        /// AppSession.LoggedInUser to be set. Unchecking clears the stored name along with the
        /// flag.
        /// </summary>
        void Switch.IOnCheckedChangeListener.OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            if (isChecked == true)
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
        #endregion

        #region RadioGroup
        void TextSizeSegmentedControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            // The checked button's id is turned back into its view and then into its position
            // within the control. For example, checking the second segment gives index 1.
            int currentRadioButtonIndex = m_textSizeSegmentedControl.IndexOfChild(m_textSizeSegmentedControl.FindViewById(m_textSizeSegmentedControl.CheckedRadioButtonId));

            for (int i = 0; i < m_textSizeSegmentedControl.NumberOfSegments; i++)
            {
                Drawable currentDrawable = m_selectedDrawable[i];

                if (i == currentRadioButtonIndex)
                {
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetButtonDrawable(currentDrawable);
                }
                else
                {
                    m_textSizeSegmentedControl.SegmentButtonList[i].SetButtonDrawable(currentDrawable);
                }
            }

            // The position is cast directly to the TextSize enum, so index 1 is stored as
            // (TextSize)1. This relies on the segment order matching the enum's values.
            AppSettings.TextSizePreference = (Constant.AppSettings.TextSize)currentRadioButtonIndex;
        }
        #endregion


        #region Custom Function

        /// <summary>
        /// Fills the username, switch and text-size segment only when a user is signed in.
        /// Otherwise the widgets keep their layout defaults.
        /// </summary>
        public void LoadSettingViewData()
        {
            User user = AppSession.LoggedInUser;

            if (user != null)
            {
                m_usernameTV.Text = user.UserName;

                m_keeplogin.Checked = AppSettings.PersistentLogin;
                // The saved enum value is used as the segment index, the reverse of the cast in
                // the change handler.
                m_textSizeSegmentedControl.SegmentButtonList[(int)AppSettings.TextSizePreference].Checked = true;
            }
        }

        #endregion

        #region App Lifecycle
        public override void OnResume()
        {
            base.OnResume();
        }
        #endregion

        #region Language Selector

        /// <summary>
        /// Only records the choice. Nothing changes until Proceed is pressed.
        /// </summary>
        public void OnValueChange(NumberPicker picker, int oldVal, int newVal)
        {
            _selectedLanguage = LanguageManager.Instance.AvailableLanguages[newVal];
        }

        #endregion

        /// <summary>
        /// Returning true consumes every touch on the overlay, so taps inside it never reach the
        /// controls behind it.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            return true;
        }
    }
}
