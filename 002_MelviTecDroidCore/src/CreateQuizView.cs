/*
 * Hosts a step-by-step quiz builder for one exam. An exam id, read from saved state or from a
 * one-shot handoff on AndroidStateActivity, builds the CreateQuizViewModel, and a TabLayout bound
 * to a ViewPager shows the adapter's pages. Page changes can come from tab taps, the bottom-bar
 * arrows or the view model's QuizStateNeedChange event, and all of them end in OnPageSelected.
 * That method casts the page index to the selected CreateQuizState, sets arrow and button
 * visibility, refreshes the page being entered and calls UpdateFooterInformation, which describes
 * the current step from the view model's selections. The generate button passes the adapter's quiz
 * name to ViewModel.CreateQuiz.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;


namespace MelviTec.DroidCore
{
	/// <summary>
	/// Orientation and ScreenSize are listed, so rotating does not recreate the activity;
	/// OnConfigurationChanged runs instead and the view model, pager and listeners stay in place.
	/// </summary>
	[Activity(Label = "CreateQuizView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class CreateQuizView : OasisAppCompatActivityBase, Android.Support.V4.View.ViewPager.IOnPageChangeListener
    {
        Android.Support.V7.Widget.Toolbar toolbar;
        public MelviTec.ViewModel.CreateQuizViewModel ViewModel { get; private set; }

		/// <summary>
		/// Kept only so OnSaveInstanceState can write it out; the view model already holds the exam
		/// it was built with.
		/// </summary>
		int m_examID;

        TabLayout m_contentTabLayout;
        ViewPager m_contentViewPager;
        CreateQuizAdapter m_createQuizContentAdapter;

        View m_dividertab;
        
        RelativeLayout m_bottomBar;

        ImageView m_prevIV;
        ImageView m_nextIV;
        TextView m_tabinfoTV;

        Button m_generateBtn;

        public ViewPager ContentViewPager
        {
            get { return m_contentViewPager; }
        }

        public CreateQuizAdapter CreateQuizContentAdapter
        {
            get { return m_createQuizContentAdapter; }
        }

        public class CreateQuizStateChangedEventArgs : EventArgs
        {
            public MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState CurrentCreateQuizState { get; set; }

            public CreateQuizStateChangedEventArgs(MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState aCurrentCreateQuizState)
            {
                CurrentCreateQuizState = aCurrentCreateQuizState;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the crash flag is set, no layout is loaded and no field is assigned, so
            // ViewModel stays null; OnSaveInstanceState checks for that before writing the exam
            // id.
            if (!AndroidStateActivity.Instance.IsCrashEncounter) //Load View
            {
                SetContentView(Resource.Layout.ActivityCreateQuizLayout);

                // Saved state wins over the handoff, so a recreated activity ignores any ExamID
                // set for a newer screen.
                if (savedInstanceState != null && savedInstanceState.ContainsKey("CreateQuizExamID"))
                {
                    // A recreated activity reads the exam back from its saved state.
                    m_examID = savedInstanceState.GetInt("CreateQuizExamID");
                    this.ViewModel = new MelviTec.ViewModel.CreateQuizViewModel(m_examID);
                }
                else if (AndroidStateActivity.Instance.ExamID != null)
                {
                    // ExamID is a one-shot handoff: it is consumed and cleared here, and kept in
                    // the saved state for later recreation.
                    m_examID = (int)AndroidStateActivity.Instance.ExamID;
                    this.ViewModel = new MelviTec.ViewModel.CreateQuizViewModel(m_examID);
                    AndroidStateActivity.Instance.ExamID = null;
                }
                else
                {
                    // With neither source present the activity cannot build its view model and
                    // fails here, before any view is looked up.
                    throw new Exception("Need ExamID to create CreateQuizViewModel");
                }

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // The toolbar title comes from the view model, so it depends on the exam
                    // chosen above.
                    this.SupportActionBar.Title = this.ViewModel.Title;
                    this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                #region Content

                #region Custom Tab Set Up
                m_contentViewPager = FindViewById<ViewPager>(Resource.Id.contentcreatequiz_viewpager);
                // The adapter receives this activity and the support fragment manager, and it owns
                // the step pages reached later through properties such as PartQuizTypeContent.
                m_createQuizContentAdapter = new CreateQuizAdapter(this, this.SupportFragmentManager);
                m_contentViewPager.Adapter = m_createQuizContentAdapter;
                // This activity is registered as the page listener, so every page change reaches
                // OnPageSelected no matter what triggered it.
                m_contentViewPager.AddOnPageChangeListener(this);

                m_dividertab = FindViewById<View>(Resource.Id.dividertab_view);
                // The light blue from the view model is used for the divider, the tab indicator,
                // the selected tab text and the bottom bar; dark blue is used for the arrow and
                // generate buttons.
                m_dividertab.SetBackgroundColor(MelviTec.DroidCore.AndroidUtility.ParseHexStringToColor(MelviTec.ViewModel.CreateQuizViewModel.LightBlueColor));

                m_contentTabLayout = FindViewById<TabLayout>(Resource.Id.contentcreatequiz_tablayout);
                // SetupWithViewPager builds the tabs from the pager's adapter and links them both
                // ways, so a tap on a tab moves the pager and fires OnPageSelected.
                m_contentTabLayout.SetupWithViewPager(m_contentViewPager);
                m_contentTabLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
                m_contentTabLayout.SetSelectedTabIndicatorColor((int)MelviTec.DroidCore.AndroidUtility.ParseHexStringToColor(MelviTec.ViewModel.CreateQuizViewModel.LightBlueColor));
                // The first color is for unselected tab text (black) and the second for the
                // selected tab (light blue); both are passed as int color values.
                m_contentTabLayout.SetTabTextColors((int)Color.Black, (int)MelviTec.DroidCore.AndroidUtility.ParseHexStringToColor(MelviTec.ViewModel.CreateQuizViewModel.LightBlueColor));
                #endregion

                #region Control Bar
                m_bottomBar = FindViewById<RelativeLayout>(Resource.Id.bottombar_linearlayout);
                m_bottomBar.SetBackgroundColor(MelviTec.DroidCore.AndroidUtility.ParseHexStringToColor(MelviTec.ViewModel.CreateQuizViewModel.LightBlueColor));
                
                m_prevIV = FindViewById<ImageView>(Resource.Id.previcon_iv);
                // The pager opens on page 0 and OnPageSelected is not called for that first page,
                // so the initial visibility here has to match what OnPageSelected sets for
                // position 0.
                m_prevIV.Visibility = ViewStates.Invisible;
                Drawable prevDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_chevron_left, null);
                // Mutate gives this icon its own drawable state, so the white color filter does
                // not tint other places that use the same resource.
                prevDrawable = prevDrawable.Mutate();
                // SrcIn keeps the icon's shape and alpha and replaces its color with white.
                prevDrawable.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                m_prevIV.SetImageDrawable(prevDrawable);
                m_prevIV.SetBackgroundColor(MelviTec.DroidCore.AndroidUtility.ParseHexStringToColor(MelviTec.ViewModel.CreateQuizViewModel.DarkBlueColor));
                m_prevIV.Click += (sender, e) =>
                {
                    // Steps back one page with a smooth scroll; OnPageSelected hides this arrow on
                    // the first page.
                    m_contentViewPager.SetCurrentItem(m_contentViewPager.CurrentItem - 1, true);
                };

                m_nextIV = FindViewById<ImageView>(Resource.Id.nexticon_iv);
                Drawable nextDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_chevron_right, null);
                nextDrawable = nextDrawable.Mutate();
                nextDrawable.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                m_nextIV.SetImageDrawable(nextDrawable);
                m_nextIV.SetBackgroundColor(MelviTec.DroidCore.AndroidUtility.ParseHexStringToColor(MelviTec.ViewModel.CreateQuizViewModel.DarkBlueColor));
                m_nextIV.Click += (sender, e) =>
                {
                    // Steps forward one page; OnPageSelected hides this arrow on the last page,
                    // where the generate button appears in its place.
                    m_contentViewPager.SetCurrentItem(m_contentViewPager.CurrentItem + 1, true);
                };

                m_tabinfoTV = FindViewById<TextView>(Resource.Id.tabinfo_tv);
                m_generateBtn = FindViewById<Button>(Resource.Id.generatequiz_btn);
                // Starts hidden because only the last page (position 5) shows it.
                m_generateBtn.Visibility = ViewStates.Invisible;
                m_generateBtn.SetTextColor(Color.White);
                m_generateBtn.SetText(this.ViewModel.ReviewAndGeneratePart_GenerateText, TextView.BufferType.Normal);
                Drawable doneDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_done, null);
                doneDrawable = doneDrawable.Mutate();
                doneDrawable.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                m_generateBtn.SetCompoundDrawablesWithIntrinsicBounds(doneDrawable, null, null, null);
                m_generateBtn.SetBackgroundColor(MelviTec.DroidCore.AndroidUtility.ParseHexStringToColor(MelviTec.ViewModel.CreateQuizViewModel.DarkBlueColor));
                m_generateBtn.Click += (sender, e) =>
                {
                    // Only acts while this activity is AppDelegateBase.CurrentActivity, so a click
                    // that arrives while another activity is current is ignored.
                    if (AppDelegateBase.CurrentActivity == this)
                    {
                        // The button is disabled for the length of the CreateQuiz call and enabled
                        // again as soon as that call returns.
                        m_generateBtn.Enabled = false;
                        this.ViewModel.CreateQuiz(m_createQuizContentAdapter.GetQuizName());
                        m_generateBtn.Enabled = true;
                    }
                };

                #endregion

                // Filled once here for the view model's initial tab; later updates come from
                // OnPageSelected.
                UpdateFooterInformation();

                // Subscribed after the views are built, so the handler can rely on
                // m_contentViewPager existing.
                this.ViewModel.QuizStateNeedChange += QuizStateNeedChange;
                #endregion
            }
        }

        protected override void CreateViewModel()
		{
			base.CreateViewModel();
		}

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // ViewModel is null only when the crash branch in OnCreate skipped setup, and in that
            // case no exam id is stored.
            if (this.ViewModel != null)
            {
                // Read back under the same key by the first branch of OnCreate.
                outState.PutInt("CreateQuizExamID", m_examID);
            }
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
                // The toolbar's up arrow, turned on in OnCreate, is handled the same way as the
                // back button.
                case Android.Resource.Id.Home:
                    this.OnBackPressed();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        #region Custom Tab Control
        /// <summary>
        /// Nothing to do here; only page selection drives this screen.
        /// </summary>
        public void OnPageScrollStateChanged(int state)
        {

        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {

        }

        public void OnPageSelected(int position)
        {
            // The page index is cast straight to CreateQuizState, so the adapter's page order has
            // to match the enum's numeric order. For example, position 3 becomes whatever state
            // has the value 3.
            this.ViewModel.CreateQuizStateSelectedTab = (MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState) position;

            //Arrow Nav and Generate Quiz Button
            if (position == 0)
            {
                m_prevIV.Visibility = ViewStates.Invisible;
                m_nextIV.Visibility = ViewStates.Visible;
                m_generateBtn.Visibility = ViewStates.Invisible;
                m_tabinfoTV.Visibility = ViewStates.Visible;
            }
            else if (position == 5)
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

            // The page being entered is refreshed so that it reflects choices made on earlier
            // steps; for example, the review page at 5 rebuilds its summary each time it is
            // entered.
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

            // Runs after the selected tab was set above, because UpdateFooterInformation switches
            // on that value.
            UpdateFooterInformation();
        }
        #endregion

        /// <summary>
        /// Update footer information based on the text on current tab
        /// </summary>
        public void UpdateFooterInformation()
        {
            // Each step builds its footer text from the view model's current selection for that
            // step; a state with no case throws.
            switch (this.ViewModel.CreateQuizStateSelectedTab)
            {
                case MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState.QuizModeContent:
                    {
                        if (this.ViewModel.SelectedQuizMode == MelviTec.ViewModel.CreateQuizViewModel.QuizMode.StudyMode)
                        {
                            m_tabinfoTV.SetText(LanguageManager.LocalizedWord.StudyMode, TextView.BufferType.Normal);
                        }
                        else if (this.ViewModel.SelectedQuizMode == MelviTec.ViewModel.CreateQuizViewModel.QuizMode.ExamMode)
                        {
                            m_tabinfoTV.SetText(LanguageManager.LocalizedWord.ExamMode, TextView.BufferType.Normal);
                        }
                        else
                        {
                            // With no mode chosen, the prompt includes the exam's CustomQuizName.
                            m_tabinfoTV.SetText(LanguageManager.LocalizedInstruction.PleaseSelectQuizMode(this.ViewModel.ExamToDisplay.CustomQuizName), TextView.BufferType.Normal);
                        }
                        break;
                    }
                case MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState.CategoryContent:
                    {
                        // A null or empty list shows the "specify category" prompt. With 3
                        // categories selected, SelectQuizCategory receives "3".
                        if (this.ViewModel.SelectedCategoryIDList != null && this.ViewModel.SelectedCategoryIDList.Count > 0)
                        {
                            m_tabinfoTV.SetText(LanguageManager.LocalizedInstruction.SelectQuizCategory(this.ViewModel.SelectedCategoryIDList.Count.ToString()), TextView.BufferType.Normal);
                        }
                        else
                        {
                            m_tabinfoTV.SetText(LanguageManager.LocalizedInstruction.SpecifyCategory, TextView.BufferType.Normal);
                        }
                        break;
                    }
                case MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState.QuestionTypeContent:
                    {
                        m_tabinfoTV.SetText(LanguageManager.LocalizedWord.SelectedCategoryQuestion(this.ViewModel.SelectedQuestionTypeCount.ToString()), TextView.BufferType.Normal);
                        break;
                    }
                case MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState.QuestionCountContent:
                    {
                        // Easiest is the fallback: only Random and Hardest replace it, so any
                        // other rank value is shown as Easiest.
                        string selectedRank = LanguageManager.LocalizedWord.Easiest;
                        if(this.ViewModel.SelectedQuestionRank == MelviTec.ViewModel.CreateQuizViewModel.QuestionRank.Random)
                        {
                            selectedRank = LanguageManager.LocalizedWord.Random;
                        }
                        else if(this.ViewModel.SelectedQuestionRank == MelviTec.ViewModel.CreateQuizViewModel.QuestionRank.Hardest)
                        {
                            selectedRank = LanguageManager.LocalizedWord.Hardest;
                        }
                        m_tabinfoTV.SetText(LanguageManager.LocalizedWord.SelectedQuestionAndRankType(this.ViewModel.SelectedQuestionCount.ToString(), selectedRank), TextView.BufferType.Normal);
                        break;
                    }
                case MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState.TimeLimitContent:
                    {
                        // Negative means no time has been chosen yet and shows a prompt. Above 1
                        // uses the plural text (30 gives "30"), exactly 1 uses the singular text,
                        // and 0 means no limit.
                        if(this.ViewModel.SelectedQuizTimeInMinutes < 0)
                        {
                            m_tabinfoTV.SetText(LanguageManager.LocalizedInstruction.SelectTimeLimit, TextView.BufferType.Normal);
                        }
                        else if(this.ViewModel.SelectedQuizTimeInMinutes > 1)
                        {
                            m_tabinfoTV.SetText(LanguageManager.LocalizedWord.SelectedQuizTimeInMinutes(this.ViewModel.SelectedQuizTimeInMinutes.ToString()), TextView.BufferType.Normal);
                        }
                        else if (this.ViewModel.SelectedQuizTimeInMinutes == 1)
                        {
                            m_tabinfoTV.SetText(LanguageManager.LocalizedWord.SelectedQuizTimeInMinute(this.ViewModel.SelectedQuizTimeInMinutes.ToString()), TextView.BufferType.Normal);
                        }
                        else if (this.ViewModel.SelectedQuizTimeInMinutes == 0)
                        {
                            m_tabinfoTV.SetText(LanguageManager.LocalizedWord.NoTimeLimit, TextView.BufferType.Normal);
                        }
                        break;
                    }
                case MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState.ReviewAndGenerateContent:
                    {
                        // The review step has no footer text; OnPageSelected also hides the footer
                        // on that page.
                        m_tabinfoTV.SetText("", TextView.BufferType.Normal);
                        break;
                    }
                default:
                    {
                        throw new Exception("Unrecognized Create Quiz State");
                    }
            }
        }

        private void QuizStateNeedChange(Object sender, MelviTec.ViewModel.CreateQuizViewModel.QuizStateNeedChangeEventArgs e)
        {
            // A request for the review step is ignored, so the view model can move the pager to
            // any other step but not to the final page.
            if (e.QuizState != MelviTec.ViewModel.CreateQuizViewModel.CreateQuizState.ReviewAndGenerateContent)
            {
                // Smooth-scrolls to the page whose index equals the state's value. If the page
                // actually changes, OnPageSelected runs and stores the new state and footer.
                m_contentViewPager.SetCurrentItem((int)e.QuizState, true);
            }
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // Since rotation does not recreate the activity, the adapter is told its data changed
            // so the pager rebuilds its pages for the new configuration.
            m_createQuizContentAdapter.NotifyDataSetChanged();
        }
    }
}
