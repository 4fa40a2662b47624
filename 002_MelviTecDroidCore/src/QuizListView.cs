/*
 * Activity that lists a user's quizzes for one exam, shows an empty-state guide when there are
 * none and offers a button to create a quiz. CreateViewModel takes the exam id handed over through
 * AndroidStateActivity and builds the QuizListViewModel. OnCreate then reads that view model to
 * set up the toolbar, the RecyclerView with its QuizListAdapter, a left-swipe touch helper and the
 * empty-state views. Each OnResume reloads data, except the first, then refreshes the create
 * button and switches between the list and the empty state. Row taps go to the view model, and
 * left swipes go through onSwipe to the adapter's delete confirmation.
 */
using Android.App;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.OS;
using Android.Graphics;
using MelviTec.ViewModel;
using Android.Content;
using Android.Support.V7.Widget.Helper;
using Android.Support.Constraints;
using MelviTec.BusinessModel;
using System;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Support.V7.Widget.RecyclerView;

namespace MelviTec.DroidCore
{
    [Activity (Label = "QuizListView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class QuizListView : OasisAppCompatActivityBase, QuizListItemTouchHelper.QuizListItemTouchHelperListener
    {
        #region Properties
        /// <summary>
        /// True until the first LoadQuizData, so the first resume skips the adapter's data reload.
        /// </summary>
        bool m_isFirstLoad = true;

        Android.Support.V7.Widget.Toolbar toolbar;

        /// <summary>
        /// Set only in CreateViewModel. OnCreate reads it just after base.OnCreate, so it must
        /// exist by then.
        /// </summary>
        public QuizListViewModel ViewModel { get; private set; }

        const int m_editMenuId = 99;
        const int m_doneMenuId = 98;

        int m_userExamID;

        RecyclerView m_quizRecycleView;
        RecyclerView.LayoutManager m_quizRecyclerViewLayoutManager;
        QuizListAdapter m_quizRecyclerViewAdapter;

        ConstraintLayout m_noCourseConstraintLayout;
        TextView m_noCourseTextView;
        TextView m_createQuizGuideTextView;
        Android.Support.Design.Widget.FloatingActionButton m_createCourseFAB;
        ImageView m_createQuizArrowImageView;

        /// <summary>
        /// Exposed so the adapter can find a row's holder when a delete is cancelled.
        /// </summary>
        public RecyclerView QuizRV
        {
            get { return m_quizRecycleView; }
        }
        #endregion

        #region Lifecycle
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When a crash state is flagged, no layout is built; OnResume checks the same flag, so
            // the view fields are not touched.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityQuizListLayout);

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_quizRecycleView = FindViewById<RecyclerView>(Resource.Id.quiz_listview);

                m_quizRecyclerViewLayoutManager = new LinearLayoutManager(this);
                m_quizRecycleView.SetLayoutManager(m_quizRecyclerViewLayoutManager);

                m_quizRecycleView.SetBackgroundColor(Color.White);
                m_quizRecycleView.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));

                m_quizRecyclerViewAdapter = new QuizListAdapter(this);
                m_quizRecycleView.SetAdapter(m_quizRecyclerViewAdapter);

                if (m_quizRecyclerViewAdapter != null)
                {
                    // Removing the handler first stops it from being attached twice.
                    m_quizRecyclerViewAdapter.ItemClicked -= HandleAssetClicked;
                    m_quizRecyclerViewAdapter.ItemClicked += HandleAssetClicked;
                }

                // Drag directions are 0 and only left swipes are allowed; swipes are reported back
                // through this activity's onSwipe.
                QuizListItemTouchHelper simpleItemTouchCallback = new QuizListItemTouchHelper(0, ItemTouchHelper.Left, this);

                new ItemTouchHelper(simpleItemTouchCallback).AttachToRecyclerView(m_quizRecycleView);

                m_noCourseConstraintLayout = FindViewById<ConstraintLayout>(Resource.Id.nocourse_constrainlayout);
                m_noCourseConstraintLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.GuideBackgroundColor));

                m_noCourseTextView = FindViewById<TextView>(Resource.Id.nocourse_tv);
                m_noCourseTextView.SetText(ViewModel.NoQuizAlertText, TextView.BufferType.Normal);

                m_createQuizGuideTextView = FindViewById<TextView>(Resource.Id.createquizguide_tv);

                m_createCourseFAB = FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.createcourse_fab);
                m_createCourseFAB.Click += delegate { ViewModel.CreateNewQuizButtonClicked(); };

                m_createQuizArrowImageView = FindViewById<ImageView>(Resource.Id.createquizarrow_iv);
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // The exam id is used once and then cleared, so a later CreateViewModel without a new
            // id throws.
            if (AndroidStateActivity.Instance.UserExamID != null)
            {
                m_userExamID = (int)AndroidStateActivity.Instance.UserExamID;
                this.ViewModel = new QuizListViewModel(m_userExamID);
                AndroidStateActivity.Instance.UserExamID = null;
            }
            else
            {
                throw new System.Exception("Need UserExamID to create QuizListViewModel");
            }
        }
        #endregion
        #region Event
        void HandleAssetClicked(object sender, QuizListAdapter.ItemClickedEventArgs e)
        {
            // Taps that arrive while another activity is current are ignored.
            if (AppDelegateBase.CurrentActivity == this)
            {
                // Maps the tapped row view to its current adapter position, so the lookup stays
                // correct after rows are removed.
                var userExamQuiz = ViewModel.ExamQuizToDisplayList[m_quizRecycleView.GetChildAdapterPosition(e.Holder)];

                ViewModel.HandleRowClicked(userExamQuiz);
            }
        }
            #endregion

            #region UpdateView

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                LoadQuizData();
            }
        }

        public void LoadQuizData()
        {
            // Later resumes reload the view model's data and rebind the rows; the first one only
            // updates the button and the layout.
            if (!m_isFirstLoad)
                m_quizRecyclerViewAdapter.UpdateData();

            RefreshCreateNewQuizButton();
            RefreshPage();

            m_isFirstLoad = false;
        }

        public void RefreshCreateNewQuizButton()
        {
            // The view model is refreshed first so that the color and the enabled flag read below
            // are current.
            ViewModel.RefreshCreateNewQuizButton();
            m_createCourseFAB.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(AndroidUtility.ParseHexStringToColor(ViewModel.BtnCreateQuiz_BackgroundColor));
            if (ViewModel.IsEnableCreateQuiz)
            {
                m_createCourseFAB.Enabled = true;
            }
            else
            {
                m_createCourseFAB.Enabled = false;
            }
        }

        public void RefreshPage()
        {
            // Either the list is visible, or the empty-state text, guide and arrow are; never
            // both.
            if (ViewModel.ExamQuizToDisplayList.Count > 0)
            {
                m_quizRecycleView.Visibility = ViewStates.Visible;
                m_noCourseTextView.Visibility = ViewStates.Gone;
                m_createQuizGuideTextView.Visibility = ViewStates.Gone;
                m_createQuizArrowImageView.Visibility = ViewStates.Gone;
            }
            else
            {
                m_quizRecycleView.Visibility = ViewStates.Gone;
                m_noCourseTextView.Visibility = ViewStates.Visible;
                m_createQuizGuideTextView.Visibility = ViewStates.Visible;
                m_createQuizArrowImageView.Visibility = ViewStates.Visible;
            }
        }
        #endregion

        #region ToolbarControl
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
                // The toolbar's up arrow acts like the back button.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
        #endregion

        #region ItemTouchHelper
        /// <summary>
        /// Called by QuizListItemTouchHelper after a swipe. The holder's current AdapterPosition is
        /// used rather than aPosition.
        /// </summary>
        public void onSwipe(RecyclerView.ViewHolder aViewHolder, int aDirection, int aPosition)
        {
            // The exact type match skips other holder types, and the NoPosition check skips
            // holders no longer bound to the adapter.
            if (aViewHolder.GetType() == typeof(QuizListAdapter.QuizDetailHolder) && aViewHolder.AdapterPosition != RecyclerView.NoPosition)
            {
                string userExamQuizName = ViewModel.ExamQuizToDisplayList[aViewHolder.AdapterPosition].QuizName;

                UserExamQuiz userExamQuiz = ViewModel.ExamQuizToDisplayList[aViewHolder.AdapterPosition];
                int position = aViewHolder.AdapterPosition;
                if (userExamQuiz != null)
                {
                    m_quizRecyclerViewAdapter.removeItem(aViewHolder.AdapterPosition);
                }
            }

        }
        #endregion
    }
}
