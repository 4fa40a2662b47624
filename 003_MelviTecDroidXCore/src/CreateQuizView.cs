/*
 * Runs a step-by-step quiz builder for one exam: a ViewPager filled by CreateQuizAdapter, a
 * TabLayout bound to it, and a bottom bar with previous and next chevrons, a footer text and a
 * generate button. Each page position is cast straight to CreateQuizViewModel.CreateQuizState, so
 * the adapter's page order must match the enum's value order. On each page change the activity
 * stores the state in the view model, shows or hides the bar controls, refreshes some pages and
 * rewrites the footer from the view model's selections. The view model can ask for a jump to
 * another page through QuizStateNeedChange, and the generate button passes the adapter's quiz name
 * to the view model.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using Android.Graphics;
using AndroidX.ViewPager.Widget;
using Android.Views.InputMethods;
using Google.Android.Material.Tabs;
using MelviTec.ViewModel;
using MelviTec.DroidXCore;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Screen size and orientation changes are declared here, so a rotation does not recreate the
    /// activity; OnConfigurationChanged runs instead and keeps the pager and the view model alive.
    /// </summary>
    [Activity(Label = "CreateQuizView", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, Theme = "@style/OasisTheme.Activity")]
    public class CreateQuizView : OasisAppCompatActivityBase,ViewPager.IOnPageChangeListener
    {
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        /// <summary>
        /// Copy of the exam ID that OnSaveInstanceState writes back, needed because the shared
        /// ExamID is cleared once OnCreate has read it.
        /// </summary>
        private int m_examID;
        private TabLayout m_contentTabLayout;
        private ViewPager m_contentViewPager;
        private CreateQuizAdapter m_createQuizContentAdapter;
        private View m_dividertab;
        private RelativeLayout m_bottomBar;
        private ImageView m_prevIV;
        private ImageView m_nextIV;
        private TextView m_tabinfoTV;
        private Button m_generateBtn;


        /// <summary>
        /// Assigned only in OnCreate and stays null when the crash flag skips setup;
        /// OnSaveInstanceState relies on that null to skip saving.
        /// </summary>
        public CreateQuizViewModel ViewModel { get; private set; }
        public ViewPager ContentViewPager { get { return m_contentViewPager; } }
        public CreateQuizAdapter CreateQuizContentAdapter { get { return m_createQuizContentAdapter; } }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When the crash flag is set, nothing below runs and every view field stays null.
            if (AndroidStateActivity.Instance.IsCrashEncounter == false)
            {
                SetContentView(Resource.Layout.ActivityCreateQuizLayout);
                // The exam ID is handed over through shared state rather than the intent, so the
                // screen cannot start without it having been set just before launch. A recreated
                // screen takes it back from its saved state.
                if (savedInstanceState != null && savedInstanceState.ContainsKey("CreateQuizExamID"))
                {
                    AndroidStateActivity.Instance.ExamID = savedInstanceState.GetInt("CreateQuizExamID");
                }
                if (AndroidStateActivity.Instance.ExamID == null)
                {
                    throw new Exception("Need ExamID to create CreateQuizViewModel");
                }
                // ExamID is nullable, and the null case has already thrown above, so Value is
                // always present here.
                m_examID = AndroidStateActivity.Instance.ExamID.Value;
                this.ViewModel = new CreateQuizViewModel(m_examID);
                // Cleared after use so the next launch must set it again and cannot pick up this
                // screen's value.
                AndroidStateActivity.Instance.ExamID = null;
                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = this.ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }
                m_contentViewPager = FindViewById<ViewPager>(Resource.Id.contentcreatequiz_viewpager);
                // The adapter gets this activity as well as the fragment manager, and the
                // page-specific refreshes in OnPageSelected reach its page objects.
                m_createQuizContentAdapter = new CreateQuizAdapter(this, SupportFragmentManager);
                m_contentViewPager.Adapter = m_createQuizContentAdapter;
                m_contentViewPager.AddOnPageChangeListener(this);
                m_dividertab = FindViewById<View>(Resource.Id.dividertab_view);
                m_dividertab.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(CreateQuizViewModel.LightBlueColor));
                m_contentTabLayout = FindViewById<TabLayout>(Resource.Id.contentcreatequiz_tablayout);
                // Binds the tabs to the pager, so tapping a tab and swiping stay in step and both
                // end in OnPageSelected.
                m_contentTabLayout.SetupWithViewPager(m_contentViewPager);
                m_contentTabLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
                m_contentTabLayout.SetSelectedTabIndicatorColor((int)AndroidUtility.ParseHexStringToColor(CreateQuizViewModel.LightBlueColor));
                // Unselected tab text is black and the selected tab is light blue, matching the
                // indicator colour set above.
                m_contentTabLayout.SetTabTextColors((int)Color.Black, (int)AndroidUtility.ParseHexStringToColor(CreateQuizViewModel.LightBlueColor));
                m_bottomBar = FindViewById<RelativeLayout>(Resource.Id.bottombar_linearlayout);
                m_bottomBar.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(CreateQuizViewModel.LightBlueColor));
                m_prevIV = FindViewById<ImageView>(Resource.Id.previcon_iv);
                // The pager starts on page 0, and OnPageSelected does not fire for that first
                // page, so the first page's bar layout is set by hand here and for the generate
                // button below.
                m_prevIV.Visibility = ViewStates.Invisible;
                Android.Graphics.Drawables.Drawable coloredChevronLeftIC = Resources.GetDrawable(Resource.Drawable.icon_chevron_left, theme: null);
                // Mutate gives this view its own drawable state, so the white colour filter does
                // not alter the same icon wherever else it is loaded.
                coloredChevronLeftIC = coloredChevronLeftIC.Mutate();
                coloredChevronLeftIC.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                m_prevIV.SetImageDrawable(coloredChevronLeftIC);
                m_prevIV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(CreateQuizViewModel.DarkBlueColor));
                m_prevIV.Click += (object sender, EventArgs e) =>
                {
                    // The previous button is hidden on page 0, so this step back is not offered
                    // from the first page.
                    m_contentViewPager.SetCurrentItem(m_contentViewPager.CurrentItem - 1, true);
                };
                m_nextIV = FindViewById<ImageView>(Resource.Id.nexticon_iv);
                Android.Graphics.Drawables.Drawable coloredChevronRightIC = Resources.GetDrawable(Resource.Drawable.icon_chevron_right, theme: null);
                coloredChevronRightIC = coloredChevronRightIC.Mutate();
                coloredChevronRightIC.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                m_nextIV.SetImageDrawable(coloredChevronRightIC);
                m_nextIV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(CreateQuizViewModel.DarkBlueColor));
                m_nextIV.Click += (object sender, EventArgs e) =>
                {
                    // The next button is hidden on page 5, so this step forward is only offered
                    // from pages before the last one.
                    m_contentViewPager.SetCurrentItem(m_contentViewPager.CurrentItem + 1, true);
                };
                m_tabinfoTV = FindViewById<TextView>(Resource.Id.tabinfo_tv);
                m_generateBtn = FindViewById<Button>(Resource.Id.generatequiz_btn);
                m_generateBtn.Visibility = ViewStates.Invisible;
                m_generateBtn.SetTextColor(Color.White);
                m_generateBtn.SetText(ViewModel.ReviewAndGeneratePart_GenerateText, TextView.BufferType.Normal);
                Android.Graphics.Drawables.Drawable coloredGenerateBtnIcon = Resources.GetDrawable(Resource.Drawable.icon_done, theme: null);
                coloredGenerateBtnIcon = coloredGenerateBtnIcon.Mutate();
                coloredGenerateBtnIcon.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                m_generateBtn.SetCompoundDrawablesWithIntrinsicBounds(coloredGenerateBtnIcon, null, null, null);
                m_generateBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(CreateQuizViewModel.DarkBlueColor));
                m_generateBtn.Click += (object sender, EventArgs e) =>
                {
                    // Clicks are ignored unless AppDelegateBase reports this activity as the
                    // current one.
                    if (AppDelegateBase.CurrentActivity == this)
                    {
                        m_generateBtn.Enabled = false;
                        // The quiz name is read from the adapter's page at the moment of the
                        // click, not kept in this activity.
                        this.ViewModel.CreateQuiz(m_createQuizContentAdapter.GetQuizName());
                        m_generateBtn.Enabled = true; //Prevent user clicking the button too fast.
                    }
                };
                // Fills the footer for the first page, since no page-selected callback arrives for
                // it.
                UpdateFooterInformation();
                // Subscribed only after the pager exists, because the handler moves the pager.
                ViewModel.QuizStateNeedChange += QuizStateNeedChange;

            }
        }

        /// <summary>
        /// Carries one CreateQuizState value inside EventArgs.
        /// </summary>
        public class CreateQuizStateChangedEventArgs : EventArgs
        {
            public CreateQuizViewModel.CreateQuizState CurrentCreateQuizState { get; set; }
            public CreateQuizStateChangedEventArgs(CreateQuizViewModel.CreateQuizState aCurrentCreateQuizState)
            {
                CurrentCreateQuizState = aCurrentCreateQuizState;
            }
        }

        /// <summary>
        /// Only defers to the base class; this screen's ViewModel is built in OnCreate, where the
        /// exam ID is available.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            
        }

        /// <summary>
        /// The exam ID is saved only when OnCreate built a view model, so a screen that skipped
        /// setup on a crash saves nothing; on restore OnCreate copies this value back into shared
        /// state before reading it.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (this.ViewModel != null)
            {
                outState.PutInt("CreateQuizExamID", m_examID);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
           
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar's up arrow is sent to the same back handling as the device back key.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public void OnPageScrollStateChanged(int state)
        {
            
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
            
        }

        /// <summary>
        /// Fires on swipes, tab taps, button clicks and view model jumps alike, so the state, bar
        /// and footer are updated in one place.
        /// </summary>
        public void OnPageSelected(int position)
        {
            // For example, selecting page 3 stores (CreateQuizState)3, which
            // UpdateFooterInformation then compares against the named states.
            this.ViewModel.CreateQuizStateSelectedTab = (CreateQuizViewModel.CreateQuizState)position;
            // Page 0 hides previous and generate; page 5 hides next and the footer text and shows
            // generate; every other page shows both arrows and the footer.
            if (position == 0)
            {
                m_prevIV.Visibility = ViewStates.Invisible;
                m_nextIV.Visibility = ViewStates.Visible;
                m_generateBtn.Visibility = ViewStates.Invisible;
                m_tabinfoTV.Visibility = ViewStates.Visible;
            }
            else if(position == 5)
            {
                m_prevIV.Visibility = ViewStates.Visible;
                m_nextIV.Visibility = ViewStates.Invisible;
                m_generateBtn.Visibility = ViewStates.Visible;
                m_tabinfoTV.Visibility = ViewStates.Invisible;
            }
            else
            {
                m_prevIV.Visibility = ViewStates.Visible;
                m_nextIV.Visibility = ViewStates.Visible;
                m_generateBtn.Visibility = ViewStates.Invisible;
                m_tabinfoTV.Visibility = ViewStates.Visible;
            }
            
            // Only pages 5, 2 and 3 are refreshed when selected; the other pages are not touched
            // here.
            if (position == 5)
            {
                m_createQuizContentAdapter.PartQuizReviewAndGenerateContent.UpdateReviewAndGenerateContainer();
            }
            else if (position == 2)
            {
                m_createQuizContentAdapter.PartQuizTypeContent.QuizQuestionTypeGridAdapter.UpdateData();
            }
            else if (position == 3)
            {
                m_createQuizContentAdapter.PartQuizQuestionCountContent.UpdateQuizQuestionCountFragment();
            }
            // Must run after the state is stored above, because the footer text is chosen from
            // CreateQuizStateSelectedTab.
            UpdateFooterInformation();
        }

        /// <summary>
        /// Picks the footer text from the selected state and the view model's current choices, and
        /// each handled state returns at once. A state with no branch throws.
        /// </summary>
        public void UpdateFooterInformation()
        {
            if (this.ViewModel.CreateQuizStateSelectedTab == CreateQuizViewModel.CreateQuizState.QuizMode)
            {
                if (this.ViewModel.SelectedQuizMode == CreateQuizViewModel.QuizMode.StudyMode)
                {
                    m_tabinfoTV.SetText(LanguageManager.LocalizedWord.StudyMode, TextView.BufferType.Normal);
                    return;
                }
                else if(this.ViewModel.SelectedQuizMode == CreateQuizViewModel.QuizMode.ExamMode)
                {
                    m_tabinfoTV.SetText(LanguageManager.LocalizedWord.ExamMode, TextView.BufferType.Normal);
                    return;
                }
                else
                {
                    // Neither study nor exam mode chosen: the prompt is built with the exam's
                    // custom quiz name.
                    m_tabinfoTV.SetText(LanguageManager.LocalizedInstruction.PleaseSelectQuizMode(this.ViewModel.ExamToDisplay.CustomQuizName), TextView.BufferType.Normal);
                    return;
                }

            }
            if (this.ViewModel.CreateQuizStateSelectedTab == CreateQuizViewModel.CreateQuizState.Category)
            {
                // A null or empty list falls to the specify-category prompt; for example, three
                // selected categories pass "3" into the selected-category text.
                if (this.ViewModel.SelectedCategoryIDList != null && this.ViewModel.SelectedCategoryIDList.Count > 0)
                {
                    m_tabinfoTV.SetText(LanguageManager.LocalizedInstruction.SelectQuizCategory(this.ViewModel.SelectedCategoryIDList.Count.ToString()), TextView.BufferType.Normal);
                    return;
                }
                else
                {
                    m_tabinfoTV.SetText(LanguageManager.LocalizedInstruction.SpecifyCategory, TextView.BufferType.Normal);
                    return;
                }
            }

            if (this.ViewModel.CreateQuizStateSelectedTab == CreateQuizViewModel.CreateQuizState.SpecifyQuestion)
            {
                // Shows the count of selected question types as text.
                m_tabinfoTV.SetText(LanguageManager.LocalizedWord.SelectedCategoryQuestion(this.ViewModel.SelectedQuestionTypeCount.ToString()), TextView.BufferType.Normal);
                return;
            }

            if (this.ViewModel.CreateQuizStateSelectedTab == CreateQuizViewModel.CreateQuizState.QuestionCount)
            {
                // Easiest is the fallback for any rank that is neither Random nor Hardest.
                string rankTypeStr = LanguageManager.LocalizedWord.Easiest;
                if (this.ViewModel.SelectedQuestionRank == CreateQuizViewModel.QuestionRank.Random)
                {
                    rankTypeStr = LanguageManager.LocalizedWord.Random;
                }
                else if (this.ViewModel.SelectedQuestionRank == CreateQuizViewModel.QuestionRank.Hardest)
                {
                    rankTypeStr = LanguageManager.LocalizedWord.Hardest;
                }
                m_tabinfoTV.SetText(LanguageManager.LocalizedWord.SelectedQuestionAndRankType(this.ViewModel.SelectedQuestionCount.ToString(), rankTypeStr), TextView.BufferType.Normal);
                return;
            }

            if (this.ViewModel.CreateQuizStateSelectedTab == CreateQuizViewModel.CreateQuizState.Timer)
            {
                // Negative means no time chosen yet; for example, 45 uses the plural text with
                // "45", 1 uses the singular text and 0 shows no time limit.
                if (this.ViewModel.SelectedQuizTimeInMinutes < 0)
                {
                    m_tabinfoTV.SetText(LanguageManager.LocalizedInstruction.SelectTimeLimit, TextView.BufferType.Normal);
                    return;
                }
                else if (this.ViewModel.SelectedQuizTimeInMinutes > 1)
                {
                    m_tabinfoTV.SetText(LanguageManager.LocalizedWord.SelectedQuizTimeInMinutes(this.ViewModel.SelectedQuizTimeInMinutes.ToString()), TextView.BufferType.Normal);
                    return;
                }
                else if (this.ViewModel.SelectedQuizTimeInMinutes == 1)
                {
                    m_tabinfoTV.SetText(LanguageManager.LocalizedWord.SelectedQuizTimeInMinute(this.ViewModel.SelectedQuizTimeInMinutes.ToString()), TextView.BufferType.Normal);
                    return;
                }
                else if (this.ViewModel.SelectedQuizTimeInMinutes == 0)
                {
                    m_tabinfoTV.SetText(LanguageManager.LocalizedWord.NoTimeLimit, TextView.BufferType.Normal);
                    return;
                }
                // A value matching none of the checks above leaves the footer unchanged instead of
                // throwing.
                return;
            }

            if (this.ViewModel.CreateQuizStateSelectedTab == CreateQuizViewModel.CreateQuizState.ReviewAndGenerate)
            {
                // The footer is emptied on the review page, where OnPageSelected also hides it.
                m_tabinfoTV.SetText("", TextView.BufferType.Normal);
                return;
            }
            // Any state without a branch above ends here, so a new CreateQuizState value needs its
            // own footer case.
            Exception e = new Exception("Unrecognized Create Quiz State");
            throw e;
        }

        /// <summary>
        /// Moves the pager to the page whose position equals the requested state; the resulting
        /// page-selected callback then updates the view model state and the footer.
        /// </summary>
        void QuizStateNeedChange(object sender, CreateQuizViewModel.QuizStateNeedChangeEventArgs e)
        {
            // Requests for ReviewAndGenerate are ignored, so the view model cannot move the user
            // onto the review page.
            if (e.QuizState != CreateQuizViewModel.CreateQuizState.ReviewAndGenerate)
            {
                m_contentViewPager.SetCurrentItem((int)e.QuizState, true);
            }
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // Because rotation keeps this activity, the adapter is told its data changed so pages
            // are rebuilt for the new configuration; the null check covers a screen whose OnCreate
            // skipped setup.
            m_createQuizContentAdapter?.NotifyDataSetChanged();

        }
    }
}
