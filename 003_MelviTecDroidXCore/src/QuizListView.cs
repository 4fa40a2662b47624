/*
 * Shows the quizzes of one exam, with an empty-state guide, a create-quiz button, row taps and
 * swipe-left deletion. The exam id travels through AndroidStateActivity.Instance.UserExamID:
 * OnCreate restores it from saved state before base.OnCreate runs, CreateViewModel consumes it,
 * and OnSaveInstanceState writes it back from m_userExamID. OnCreate wires the RecyclerView,
 * QuizListAdapter, swipe helper and guide views; each OnResume calls LoadQuizData, which rebinds
 * the list after the first load and refreshes the button and empty state. A left swipe passes
 * through QuizListItemTouchHelper to onSwipe and then to the adapter's removeItem, while row taps
 * and button taps go to the view model.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Util;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.CardView.Widget;
using Android.Views;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;
using Android.Views.InputMethods;
using Android.Animation;
using Google.Android.Material.FloatingActionButton;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Screen size and orientation changes are handled without recreating the activity, so rotating
    /// keeps the adapter and view model alive.
    /// </summary>
    [Activity(Label = "QuizListView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges =Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class QuizListView : OasisAppCompatActivityBase, QuizListItemTouchHelper.QuizListItemTouchHelperListener
    {

        #region Object
        /// <summary>
        /// Shared with QuizListAdapter, which captures it at construction and mutates its
        /// ExamQuizToDisplayList on delete.
        /// </summary>
        public MelviTec.ViewModel.QuizListViewModel ViewModel { get; private set; }
        #endregion

        #region UI Object
        // Top
        private AndroidX.AppCompat.Widget.Toolbar toolbar;

        // Menu
        private const int m_editMenuId = 99;
        private const int m_doneMenuId = 98;

        // Activeity
        private int m_userExamID;

        private RecyclerView m_quizRecycleView;
        /// <summary>
        /// Exposed so the adapter can find the swiped row's holder when a delete is cancelled.
        /// </summary>
        public RecyclerView QuizRV
        {
            get { return m_quizRecycleView; }
        }
        private RecyclerView.LayoutManager m_quizRecyclerViewLayoutManager;
        private QuizListAdapter m_quizRecyclerViewAdapter;

        //NoCourseConstraintLayout Override
        private ConstraintLayout m_noCourseConstraintLayout;
        private TextView m_noCourseTextView;
        private TextView m_createQuizGuideTextView;
        private FloatingActionButton m_createCourseFAB;
        private ImageView m_createQuizArrowImageView;
        #endregion

        #region Init function
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The saved id is restored only when the shared slot is empty, so an id set by the
            // launching screen takes precedence.
            if (savedInstanceState != null && savedInstanceState.ContainsKey("UserExamID") && AndroidStateActivity.Instance.UserExamID == null)
            {
                AndroidStateActivity.Instance.UserExamID = savedInstanceState.GetInt("UserExamID");
            }
            base.OnCreate(savedInstanceState);
            // With the crash flag set, no views are created; OnResume checks the same flag, so
            // LoadQuizData never touches these fields.
            if (AndroidStateActivity.Instance.IsCrashEncounter == false)
            {
                // Create your application here
                SetContentView(Resource.Layout.ActivityQuizListLayout);

                // Toolbar Set
                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // ViewModel must already exist after base.OnCreate, since the title and the
                    // adapter below both read it.
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                // create recyclerview
                m_quizRecycleView = FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.quiz_listview);
                m_quizRecyclerViewLayoutManager = new LinearLayoutManager(this);
                m_quizRecycleView.SetLayoutManager(m_quizRecyclerViewLayoutManager);
                m_quizRecycleView.SetBackgroundColor(Color.White);
                m_quizRecycleView.AddItemDecoration(new DividerItemDecoration(this, LinearLayoutManager.Vertical));

                //set recycle adapter
                m_quizRecyclerViewAdapter = new QuizListAdapter(this);
                m_quizRecycleView.SetAdapter(m_quizRecyclerViewAdapter);
                if (m_quizRecyclerViewAdapter != null)
                {
                    // Removing before adding keeps exactly one subscription of the handler.
                    m_quizRecyclerViewAdapter.ItemClicked -= HandleAssetClicked;
                    m_quizRecyclerViewAdapter.ItemClicked += HandleAssetClicked;
                }
                // add swiping left
                ItemTouchHelper.SimpleCallback itemTouchHelperCallback = new QuizListItemTouchHelper(0, ItemTouchHelper.Left, this);
                new ItemTouchHelper(itemTouchHelperCallback).AttachToRecyclerView(m_quizRecycleView);

                // NoCourseConstraintLayout
                m_noCourseConstraintLayout = FindViewById<ConstraintLayout>(Resource.Id.nocourse_constrainlayout);
                // Colors and texts of the empty-state guide come from the view model.
                m_noCourseConstraintLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.GuideBackgroundColor));

                m_noCourseTextView = FindViewById<TextView>(Resource.Id.nocourse_tv);
                m_noCourseTextView.SetText(ViewModel.NoQuizAlertText, TextView.BufferType.Normal);
                m_createQuizGuideTextView = FindViewById<TextView>(Resource.Id.createquizguide_tv);
                m_createQuizGuideTextView.SetText(ViewModel.CreateQuizGuideText, TextView.BufferType.Normal);

                m_createCourseFAB = FindViewById<FloatingActionButton>(Resource.Id.createcourse_fab);
                m_createCourseFAB.Click += (sender, e) =>
                {
                    // Create New Quiz
                    ViewModel.CreateNewQuizButtonClicked();
                };

                m_createQuizArrowImageView = FindViewById<ImageView>(Resource.Id.createquizarrow_iv);
            }
        }

        /// <summary>
        /// The exam id is consumed once: it is cleared after use, so a second view model cannot be
        /// built from the same value; a recreated screen gets it back from its saved state in
        /// OnCreate. A null id throws, because the screen cannot list quizzes without an exam.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            if (AndroidStateActivity.Instance.UserExamID != null)
            {
                m_userExamID = AndroidStateActivity.Instance.UserExamID.Value;
                ViewModel = new QuizListViewModel(m_userExamID);
                AndroidStateActivity.Instance.UserExamID = null;
            }
            else
            {
                throw new Exception("Need UserExamID to create QuizListViewModel");
            }
        }

        /// <summary>
        /// m_userExamID keeps the id after CreateViewModel clears the shared slot, so it can be
        /// saved for the next OnCreate.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt("UserExamID", m_userExamID);
        }

        /// <summary>
        /// The first load skips the adapter refresh, since the adapter was just built over a fresh
        /// view model; later resumes, such as returning from a quiz, reload the data.
        /// </summary>
        bool m_isFirstLoad = true;
        private void HandleAssetClicked(object sender, QuizListAdapter.ItemClickedEventArgs e)
        {
            // Clicks are handled only while this activity is the current one, so a late tap does
            // not act from behind another screen.
            if (AppDelegateBase.CurrentActivity == this)
            {
                // The position is resolved from the clicked row view at click time, so it reflects
                // earlier deletions.
                int itemPosition = m_quizRecycleView.GetChildAdapterPosition(e.Holder);
                UserExamQuiz targetExamQuiz = ViewModel.ExamQuizToDisplayList[itemPosition];

                ViewModel.HandleRowClicked(targetExamQuiz);
            }

        }

        protected override void OnResume()
        {
            base.OnResume();
            if (AndroidStateActivity.Instance.IsCrashEncounter == false)
            {
                LoadQuizData();
            }
            
        }
        #endregion

        #region Load Data
        // must be public
        public void LoadQuizData()
        {
            // Runs on every OnResume; the button and empty state are refreshed even on the first
            // load.
            if (m_isFirstLoad == false)
            {
                m_quizRecyclerViewAdapter.UpdateData();
            }
            
            RefreshCreateNewQuizButton();
            RefreshPage();

            m_isFirstLoad = false;
        }

        /// <summary>
        /// The view model recomputes the enabled state and tint first, then both are applied to the
        /// floating button; the adapter also calls this after a delete.
        /// </summary>
        public void RefreshCreateNewQuizButton()
        {
            // Update Create New Course Button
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

        /// <summary>
        /// Shows the list when it has quizzes and the guide text and arrow otherwise; for example,
        /// deleting the only quiz hides the list and shows the guide.
        /// </summary>
        public void RefreshPage()
        {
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
            // The toolbar's up arrow behaves like the back button.
            if (item.ItemId == Android.Resource.Id.Home )
            {
                OnBackPressed();
                return true;
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }


        #region Swip delegate handle
        /// <summary>
        /// Acts only for QuizDetailHolder rows that still have an adapter position, and only when a
        /// quiz exists at that position; removeItem then shows the confirmation dialog.
        /// </summary>
        public void onSwipe(RecyclerView.ViewHolder aViewHolder, int aDirection, int aPosition)
        {
            if (aViewHolder.GetType() == typeof(QuizListAdapter.QuizDetailHolder) && aViewHolder.AdapterPosition != RecyclerView.NoPosition)
            {
                string name = ViewModel.ExamQuizToDisplayList[aViewHolder.AdapterPosition].QuizName;

                var targetExamQuiz = ViewModel.ExamQuizToDisplayList[aViewHolder.AdapterPosition];

                int indexToDelete = aViewHolder.AdapterPosition;

                if (targetExamQuiz != null)
                {
                    m_quizRecyclerViewAdapter.removeItem(aViewHolder.AdapterPosition);
                }
            }
        }

        #endregion
    }

    // QuizListItemTouchHelper
    public class QuizListItemTouchHelper : ItemTouchHelper.SimpleCallback
    {
        /// <summary>
        /// Lets the swipe callback report completed swipes to the activity without depending on its
        /// type.
        /// </summary>
        public interface QuizListItemTouchHelperListener
        {
            void onSwipe(RecyclerView.ViewHolder aViewHolder, int aDirection, int aPosition);
        }
        private QuizListItemTouchHelperListener m_listener;


        /// <summary>
        /// dragDirs and swipeDirs are the ItemTouchHelper direction flags; QuizListView passes 0
        /// and Left.
        /// </summary>
        public QuizListItemTouchHelper(int dragDirs, int swipeDirs, QuizListItemTouchHelperListener aListener)
       : base(dragDirs, swipeDirs)
        {
            m_listener = aListener;
        }


        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            // do nothing
            return true;
        }

        /// <summary>
        /// Returning 0 disables swiping for any holder that is not a quiz row.
        /// </summary>
        public override int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            if (!(viewHolder is QuizListAdapter.QuizDetailHolder))
            {
                return 0;
            }
            return base.GetSwipeDirs(recyclerView, viewHolder);
        }

        /// <summary>
        /// viewHolder is null when a swipe ends; GetSwipeDirs lets only QuizDetailHolder rows be
        /// swiped, so the cast holds.
        /// </summary>
        public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
        {
            // The cast holds because only QuizDetailHolder rows can be swiped.
            if (viewHolder != null)
            {
                var foregroundView = (viewHolder as QuizListAdapter.QuizDetailHolder).foregroundView;
                DefaultUIUtil.OnSelected(foregroundView);
            }
        }

        /// <summary>
        /// Only the foreground view is drawn at the swipe offset, so the background with the delete
        /// icon stays in place and is revealed underneath; the same holds for OnChildDraw and
        /// ClearView below.
        /// </summary>
        public override void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            var foregroundView = (viewHolder as QuizListAdapter.QuizDetailHolder).foregroundView;
            DefaultUIUtil.OnDrawOver(c, recyclerView, foregroundView, dX, dY, actionState, isCurrentlyActive);
        }

        /// <summary>
        /// Resets the foreground view's translation when the swipe or its animation ends.
        /// </summary>
        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            var foregroundView = (viewHolder as QuizListAdapter.QuizDetailHolder).foregroundView;
            DefaultUIUtil.ClearView(foregroundView);
        }

        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            var foregroundView = (viewHolder as QuizListAdapter.QuizDetailHolder).foregroundView;
            DefaultUIUtil.OnDraw(c, recyclerView, foregroundView, dX, dY, actionState, isCurrentlyActive);
        }

        /// <summary>
        /// Forwards the holder's current adapter position, which the listener checks against
        /// NoPosition before using it.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            m_listener.onSwipe(viewHolder, direction, viewHolder.AdapterPosition);
        }

        public override int ConvertToAbsoluteDirection(int flags, int layoutDirection)
        {
            return base.ConvertToAbsoluteDirection(flags, layoutDirection);
        }
    }
}
