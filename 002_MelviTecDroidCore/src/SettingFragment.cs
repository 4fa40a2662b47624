/*
 * Builds a settings screen that runs inside one of three host activities: course catalog, navigate
 * error or course list. OnCreate records which host it is attached to and creates the
 * SettingViewModel. OnCreateView then inflates the layout, connects the buttons to view-model
 * handlers, builds three text-size segments and fills a language picker from LanguageManager. The
 * keep-login switch and the text-size segments write straight to AppSettings. A language choice is
 * only held in _selectedLanguage until Proceed is pressed; Proceed applies it, refreshes the
 * labels and asks the host to update its text and go home.
 */
namespace MelviTec.DroidCore
{
    using Android.App;
    using Android.Content.PM;
    using Android.OS;
    using Android.Support.V7.App;
    using Android.Views;
    using Android.Views.Animations;
    using Android.Widget;
    using Java.Lang;
    using MelviTec.Constant;
    using MelviTec.Utility;
    using MelviTec.ViewModel;
    using System.Collections.Generic;

    public class SettingFragment : Fragment, CompoundButton.IOnCheckedChangeListener, NumberPicker.IOnValueChangeListener, View.IOnTouchListener
    {
        /// <summary>
        /// Starts as the language selected when this instance is created. OnValueChange replaces it
        /// with the picker's choice, and HandleSelectLanguageClicked applies it. If the picker is
        /// never moved, Proceed reapplies this initial language.
        /// </summary>
        private LanguageManager.LanguageInfo _selectedLanguage = LanguageManager.Instance.SelectedLanguage;
        /// <summary>
        /// Gets the view model of Setting Fragment.
        /// </summary>
        public SettingViewModel ViewModel { get; private set; }

        private TextView m_usernameTV;

        private Android.Widget.Switch m_keeplogin;

        private CustomSegmentedControl m_textSizeSegmentedControl;

        private Button m_manageDownloadBtn;

        private Button m_syncDataBtn;

        private Button m_uploadLogsBtn;

        private Button m_changeLanguageBtn;

        private Button m_resetAppBtn;

        private RelativeLayout m_languageSelectorContainerCV;

        private TextView m_languageSelectorTitleTV;

        private NumberPicker m_languageSelectorListNP;

        private Button m_selectLanguageBtn;

        private ActivityCourseCatalogView m_parentActivity;

        private ActivityCourseListView m_parentCourseListActivity;

        private NavigateErrorView m_parentCourseErrorActivity;

        /// <summary>
        /// Holds the text-size drawables in segment order: 0 normal, 1 larger, 2 largest.
        /// TextSizeSegmentedControl_CheckedChange tints these same instances by index, so the list
        /// order must match the segment order.
        /// </summary>
        private List<Android.Graphics.Drawables.Drawable> m_selectedDrawable;

        /// <summary>
        /// Holds the language names in the same order as AvailableLanguages, so picker value n
        /// stands for AvailableLanguages[n] in OnValueChange.
        /// </summary>
        private List<string> m_languageStringList;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Compares exact runtime types rather than using "is". A subclass of
            // ActivityCourseCatalogView or NavigateErrorView therefore falls through to the last
            // branch, where the cast to ActivityCourseListView throws InvalidCastException unless
            // the host is that type. Exactly one of the three parent fields is set and the other
            // two stay null; the sizing branches in OnCreateView depend on this.
            if (this.Activity.GetType() == typeof(ActivityCourseCatalogView))
            {
                this.m_parentActivity = (ActivityCourseCatalogView)this.Activity;
            }
            else if (this.Activity.GetType() == typeof(NavigateErrorView))
            {
                this.m_parentCourseErrorActivity = (NavigateErrorView)this.Activity;
            }
            else
            {
                this.m_parentCourseListActivity = (ActivityCourseListView)this.Activity;
            }
         
            // Must exist before OnCreateView, which subscribes this object's handlers to the
            // buttons.
            this.ViewModel = new SettingViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.SettingFragment, container, false);

            this.m_usernameTV = view.FindViewById<TextView>(Resource.Id.username_tv);
            this.m_keeplogin = view.FindViewById<Android.Widget.Switch>(Resource.Id.keeplogin);
            this.m_textSizeSegmentedControl = view.FindViewById<CustomSegmentedControl>(Resource.Id.textsize_customsegmentedcontrol);
            this.m_manageDownloadBtn = view.FindViewById<Button>(Resource.Id.managedownload_btn);
            this.m_syncDataBtn = view.FindViewById<Button>(Resource.Id.syncdata_btn);
            this.m_uploadLogsBtn = view.FindViewById<Button>(Resource.Id.uploadlog_btn);
            this.m_changeLanguageBtn = view.FindViewById<Button>(Resource.Id.changeLanguage_btn);
            this.m_resetAppBtn = view.FindViewById<Button>(Resource.Id.resetApp_btn);
            this.m_languageSelectorContainerCV = view.FindViewById<RelativeLayout>(Resource.Id.language_selector_container);
            this.m_languageSelectorTitleTV = view.FindViewById<TextView>(Resource.Id.languageSelectorTitleTV);
            this.m_languageSelectorListNP = view.FindViewById<NumberPicker>(Resource.Id.languageListNP);
            this.m_selectLanguageBtn = view.FindViewById<Button>(Resource.Id.selectLanguageBtn);

            // Removing the handler before adding it keeps it from being attached twice to the same
            // button.
            this.m_manageDownloadBtn.Click -= this.ViewModel.HandleManageLocalAssetClicked;
            this.m_manageDownloadBtn.Click += this.ViewModel.HandleManageLocalAssetClicked;

            this.m_syncDataBtn.Click -= this.ViewModel.HandleBtnSyncDataClicked;
            this.m_syncDataBtn.Click += this.ViewModel.HandleBtnSyncDataClicked;

            this.m_uploadLogsBtn.Click -= this.ViewModel.HandleBtnPushAppLogClicked;
            this.m_uploadLogsBtn.Click += this.ViewModel.HandleBtnPushAppLogClicked;

            // The fragment handles this button itself, not the view model, because it only toggles
            // the selector panel inside this fragment.
            this.m_changeLanguageBtn.Click -= HandleChangeLanguageClicked;
            this.m_changeLanguageBtn.Click += HandleChangeLanguageClicked;

            this.m_resetAppBtn.Click -= this.ViewModel.HandleResetAppClicked;
            this.m_resetAppBtn.Click += this.ViewModel.HandleResetAppClicked;

            m_selectedDrawable = new List<Android.Graphics.Drawables.Drawable>();
            Android.Graphics.Drawables.Drawable settingSelected = base.Resources.GetDrawable(Resource.Drawable.buttonimage_textsize_normal);
            Android.Graphics.Drawables.Drawable courseSelected = Resources.GetDrawable(Resource.Drawable.buttonimage_textsize_larger);
            Android.Graphics.Drawables.Drawable assessmentSelected = Resources.GetDrawable(Resource.Drawable.buttonimage_textsize_largest);

            m_selectedDrawable.Add(settingSelected);
            m_selectedDrawable.Add(courseSelected);
            m_selectedDrawable.Add(assessmentSelected);

            // The loop below indexes SegmentButtonList up to this count (three), so the control
            // must expose at least that many segment buttons.
            this.m_textSizeSegmentedControl.NumberOfSegments = this.m_selectedDrawable.Count;

            for (int i = 0; i < this.m_textSizeSegmentedControl.NumberOfSegments; i++)
            {
                Android.Graphics.Drawables.Drawable drawable = this.m_selectedDrawable[i];
                this.m_textSizeSegmentedControl.SegmentButtonList[i].SetButtonDrawable(drawable);

                // Every branch applies the same sizing: 0 dp minimum width, 20 dp maximum width
                // and 15 dp padding at top and bottom. Only the context used for the dp-to-pixel
                // conversion differs, and it is chosen by whichever parent field OnCreate set.
                if (this.m_parentActivity != null)
                {
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetMinWidth(AndroidUtility.ConvertDpToPixels(this.m_parentActivity, 0));
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetMaxWidth(AndroidUtility.ConvertDpToPixels(this.m_parentActivity, 20));
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetPadding(0, AndroidUtility.ConvertDpToPixels(this.m_parentActivity, 15), 0, AndroidUtility.ConvertDpToPixels(this.m_parentActivity, 15));
                }
                else if (this.m_parentCourseErrorActivity != null)
                {
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetMinWidth(AndroidUtility.ConvertDpToPixels(Activity, 0));
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetMaxWidth(AndroidUtility.ConvertDpToPixels(Activity, 20));
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetPadding(0, AndroidUtility.ConvertDpToPixels(Activity, 15), 0, AndroidUtility.ConvertDpToPixels(Activity, 15));
                }
                else
                {
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetMinWidth(AndroidUtility.ConvertDpToPixels(this.m_parentCourseListActivity, 0));
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetMaxWidth(AndroidUtility.ConvertDpToPixels(this.m_parentCourseListActivity, 20));
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetPadding(0, AndroidUtility.ConvertDpToPixels(this.m_parentCourseListActivity, 15), 0, AndroidUtility.ConvertDpToPixels(this.m_parentCourseListActivity, 15));
                }
            }

            this.m_textSizeSegmentedControl.Invalidate();
            // The handler is subscribed before LoadSettingViewData checks the stored segment. That
            // check can fire the handler, which tints the stored segment and writes the same
            // preference back.
            this.m_textSizeSegmentedControl.CheckedChange -= this.TextSizeSegmentedControl_CheckedChange;
            this.m_textSizeSegmentedControl.CheckedChange += this.TextSizeSegmentedControl_CheckedChange;

            // The listener is also set before LoadSettingViewData. If restoring the Checked state
            // changes the switch, OnCheckedChanged runs and rewrites LoggedInLoginName from the
            // current user.
            this.m_keeplogin.SetOnCheckedChangeListener(this);

            this.LoadSettingViewData();

            this.m_languageSelectorListNP.MinValue = 0;
            // The picker range is 0 to count - 1. For example, three languages give values 0, 1
            // and 2, one per entry in m_languageStringList.
            this.m_languageSelectorListNP.MaxValue = LanguageManager.Instance.AvailableLanguages.Count - 1;

            this.m_languageStringList = new List<string>();

            // selectedIndex stays 0 when no available language matches the current language code.
            // If the second item matches, the picker opens at 1.
            int index = 0;
            int selectedIndex = index;
            foreach (var item in LanguageManager.Instance.AvailableLanguages)
            {
                this.m_languageStringList.Add(item.LanguageName);

                if (LanguageManager.Instance.SelectedLanguage.LanguageCode == item.LanguageCode)
                {
                    selectedIndex = index;
                }

                index++;
            }

            // Set after MinValue and MaxValue so that the array length, count, equals the range
            // size, max - min + 1.
            this.m_languageSelectorListNP.SetDisplayedValues(m_languageStringList.ToArray());

            this.m_languageSelectorListNP.SetOnValueChangedListener(this);

            this.m_languageSelectorListNP.Value = selectedIndex;

            // The selector panel starts hidden; HandleChangeLanguageClicked shows and hides it.
            this.m_languageSelectorContainerCV.Visibility = ViewStates.Gone;

            // OnTouch returns true, so the panel consumes touches and they do not reach the views
            // beneath it while it is shown.
            this.m_languageSelectorContainerCV.SetOnTouchListener(this);

            this.m_selectLanguageBtn.Click -= HandleSelectLanguageClicked;
            this.m_selectLanguageBtn.Click += HandleSelectLanguageClicked;

            SetText();

            return view;
        }

        /// <summary>
        /// Applies the localized strings for the current language. It runs at creation and again
        /// after a language change, so the labels update without recreating the fragment.
        /// </summary>
        private void SetText()
        {
            this.m_keeplogin.Text = LanguageManager.LocalizedWord.KeepMeLoggedIn;
            this.m_manageDownloadBtn.Text = LanguageManager.LocalizedWord.ManageDownloads;
            this.m_syncDataBtn.Text = LanguageManager.LocalizedWord.SyncData;
            this.m_uploadLogsBtn.Text = LanguageManager.LocalizedWord.UploadLogs;
            this.m_changeLanguageBtn.Text = LanguageManager.LocalizedWord.ChangeLanguage;
            this.m_resetAppBtn.Text = LanguageManager.LocalizedWord.ResetApp;

            this.m_languageSelectorTitleTV.Text = LanguageManager.LocalizedWord.SelectLanguage;
            this.m_selectLanguageBtn.Text = LanguageManager.LocalizedWord.Proceed;
        }
        /// <summary>
        /// Uses the same exact-type test as OnCreate, so it calls the parent field that was set
        /// there. SetActivityText runs before navigation so the host shows the new language first.
        /// </summary>
        private void SetNavigationDrawerTitleAndNavigateToHome()
        {
            if (this.Activity.GetType() == typeof(ActivityCourseCatalogView))
            {
                this.m_parentActivity.SetActivityText();
                this.m_parentActivity.NavigateToHomeScreen();
            }
            else if (this.Activity.GetType() == typeof(NavigateErrorView))
            {
                this.m_parentCourseErrorActivity.SetActivityText();
                this.m_parentCourseErrorActivity.NavigateToHomeScreen();
            }
            else
            {
                this.m_parentCourseListActivity.SetActivityText();
                this.m_parentCourseListActivity.NavigateToHomeScreen();
            }
        }

        public void HandleChangeLanguageClicked(object sender, System.EventArgs e)
        {                   
            // Toggles the panel. When showing, it makes the panel visible and fades alpha from 0
            // to 1 over 500 ms. When hiding, it sets the panel to Gone and plays the reverse fade.
            if (this.m_languageSelectorContainerCV.Visibility != ViewStates.Visible)
            {
                this.m_languageSelectorContainerCV.Visibility = ViewStates.Visible;

                Android.Views.Animations.AlphaAnimation fadeInAnimation = new Android.Views.Animations.AlphaAnimation(0, 1);
                fadeInAnimation.Duration = 500;
                this.m_languageSelectorContainerCV.StartAnimation(fadeInAnimation);
            }
            else
            {
                this.m_languageSelectorContainerCV.Visibility = ViewStates.Gone;

                Android.Views.Animations.AlphaAnimation fadeOutAnimation = new Android.Views.Animations.AlphaAnimation(1, 0);
                fadeOutAnimation.Duration = 500;
                this.m_languageSelectorContainerCV.StartAnimation(fadeOutAnimation);
            }                    
        }

        /// <summary>
        /// Hides the panel, then applies the staged language. AppSettings stores the code of
        /// whatever LanguageManager ends up selecting, not the staged object directly. After that
        /// the labels are refreshed and the host navigates home.
        /// </summary>
        public void HandleSelectLanguageClicked(object sender, System.EventArgs e)
        {
            this.m_languageSelectorContainerCV.Visibility = ViewStates.Gone;

            Android.Views.Animations.AlphaAnimation fadeOutAnimation = new Android.Views.Animations.AlphaAnimation(1, 0);
            fadeOutAnimation.Duration = 500;

            this.m_languageSelectorContainerCV.StartAnimation(fadeOutAnimation);

            LanguageManager.Instance.SetLanguage(this._selectedLanguage.Language);
            AppSettings.SelectedLanguage = LanguageManager.Instance.SelectedLanguage.LanguageCode;

            this.SetText();
            this.SetNavigationDrawerTitleAndNavigateToHome();
        }

        #region CompoundButton.IOnCheckedChangeListener
        /// <summary>
        /// Checked stores persistent login together with the current user's login name; unchecked
        /// clears both. AppSession.LoggedInUser is dereferenced without a null check on the checked
        /// path.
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
        #endregion

        /// <summary>
        /// Finds the checked button's position among the control's children. For example, tapping
        /// the third segment gives 2: that drawable is tinted white with SrcIn, the others are
        /// cleared, and TextSizePreference becomes (TextSize)2. If no button is checked, the lookup
        /// yields -1, every segment is cleared and -1 is cast into the enum.
        /// </summary>
        private void TextSizeSegmentedControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            int indexOfChild = this.m_textSizeSegmentedControl.IndexOfChild(this.m_textSizeSegmentedControl.FindViewById(this.m_textSizeSegmentedControl.CheckedRadioButtonId));

            for (int i = 0; i < this.m_textSizeSegmentedControl.NumberOfSegments; i++)
            {
                Android.Graphics.Drawables.Drawable selectedDrawable = this.m_selectedDrawable[i];

                if (i == indexOfChild)
                {
                    selectedDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#FFFFFF"), Android.Graphics.PorterDuff.Mode.SrcIn);
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetButtonDrawable(selectedDrawable);
                }
                else
                {
                    selectedDrawable.ClearColorFilter();
                    this.m_textSizeSegmentedControl.SegmentButtonList[i].SetButtonDrawable(selectedDrawable);
                }
            }

            AppSettings.TextSizePreference = (AppSettings.TextSize)indexOfChild;
        }

        /// <summary>
        /// Fills the widgets only when a user is logged in; otherwise they keep their layout
        /// defaults. The stored TextSizePreference is used directly as a SegmentButtonList index,
        /// so its numeric value must lie in 0..2.
        /// </summary>
        public void LoadSettingViewData()
        {
            MelviTec.BusinessModel.User loggedInUser = AppSession.LoggedInUser;
            if (loggedInUser != null)
            {
                this.m_usernameTV.Text = loggedInUser.UserName;
                this.m_keeplogin.Checked = AppSettings.PersistentLogin;
                this.m_textSizeSegmentedControl.SegmentButtonList[(int)AppSettings.TextSizePreference].Checked = true;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// newVal indexes AvailableLanguages directly, which relies on the displayed names having
        /// been built in the same order. The choice is only staged here and is applied when Proceed
        /// is pressed.
        /// </summary>
        public void OnValueChange(NumberPicker picker, int oldVal, int newVal)
        {
            var language = LanguageManager.Instance.AvailableLanguages[newVal];
            this._selectedLanguage = language;
        }

        /// <summary>
        /// Returns true for every touch; this listener is registered only on the language selector
        /// panel.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            return true;
        }
    }
}
