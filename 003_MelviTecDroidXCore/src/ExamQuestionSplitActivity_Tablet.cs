/*
 * Builds a two-pane tablet screen for taking or reviewing an exam: a 280 dp question list on the
 * left, a 1 dp gray separator, and a question detail pane filling the rest, each hosting a
 * fragment. CreateViewModel takes the list view model once from the shared AndroidStateActivity
 * and wraps it in a new detail view model. OnResume then starts exam time tracking and subscribes
 * to reload requests, and OnPause stops tracking and unsubscribes. The activity relays callbacks
 * between the two fragments: selecting a question in the list scrolls the detail pane, and viewing
 * another question in the detail pane moves the list selection.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.Views;
using MelviTec.ViewModel;


namespace MelviTec.DroidXCore {
    /// <summary>
    /// This is the Split activity to show the list of questions while taking the exam or the review the question list
    /// </summary>
    [Activity(Label = "Exam Question", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ExamQuestionSplitActivity_Tablet : OasisAppCompatActivityBase, ExamQuestionListFragment.IExamQuestionListFragmentActivity, ExamQuestionDetailFragment.IExamQuestionDetailFragmentActivity {
        //class fields
        private RelativeLayout layoutMainLayout;
        private FrameLayout layoutExamQuestionListPlaceholder;
        private FrameLayout layoutExamQuestionDetailPlaceholder;
        /// <summary>
        /// Both fragments are kept in fields so the interface callbacks below can forward calls
        /// between them; they are assigned only when OnCreate builds the layout.
        /// </summary>
        private ExamQuestionListFragment m_examQuestionListFragment;
        private View vwFragmentSeparator;
        private ExamQuestionDetailFragment m_examQuestionDetailFragment;
        //Class Methods
        /// <summary>
        /// Standard Android Activity.OnCreate(Bundle?) method -- Entry Point
        /// </summary>
        /// Overview of OnCreate: http://developer.xamarin.com/guides/android/platform_features/activity_lifecycle/
        protected override void OnCreate(Android.OS.Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            // When the IsCrashEncounter flag is set, no layout is built and no fragments are
            // created, so both fragment fields stay null.
            if (!AndroidStateActivity.Instance.IsCrashEncounter) {
                // Every view gets a generated id because the relative-layout rules and the
                // fragment transaction refer to views only by id.
                layoutMainLayout = new RelativeLayout(this) {
                    Id = View.GenerateViewId(),
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                };
                SetContentView(layoutMainLayout);

                //List Fragment
                layoutExamQuestionListPlaceholder = new FrameLayout(this) {
                    Id = View.GenerateViewId(),
                    LayoutParameters = new RelativeLayout.LayoutParams(
						AndroidUtility.ConvertDpToPixels(this, 280),
						ViewGroup.LayoutParams.MatchParent),
                };
                // The cast holds because the parameters were just created as
                // RelativeLayout.LayoutParams; the list pane is then pinned to the top-left
                // corner.
                var layoutExamQuestionListPlaceholderParameters = ((RelativeLayout.LayoutParams)layoutExamQuestionListPlaceholder.LayoutParameters);
                layoutExamQuestionListPlaceholderParameters.AddRule(LayoutRules.AlignParentLeft);
                layoutExamQuestionListPlaceholderParameters.AddRule(LayoutRules.AlignParentTop);
                layoutMainLayout.AddView(layoutExamQuestionListPlaceholder);

                 //Fragment Separator 
                vwFragmentSeparator = new View(this) {
                    Id = View.GenerateViewId(),
                };
                vwFragmentSeparator.SetBackgroundColor(Android.Graphics.Color.Gray);
                var vwFragmentSeparatorParams = new RelativeLayout.LayoutParams(
                    AndroidUtility.ConvertDpToPixels(this, 1),
                    ViewGroup.LayoutParams.MatchParent);
                // The separator sits directly right of the list, so with a 280 dp list it covers
                // the strip from 280 to 281 dp.
                vwFragmentSeparatorParams.AddRule(LayoutRules.RightOf, layoutExamQuestionListPlaceholder.Id);
                layoutExamQuestionListPlaceholderParameters.AddRule(LayoutRules.AlignParentTop);
                vwFragmentSeparator.LayoutParameters = vwFragmentSeparatorParams;
                layoutMainLayout.AddView(vwFragmentSeparator);

                //Detail Fragment
                layoutExamQuestionDetailPlaceholder = new FrameLayout(this) {
                    Id = View.GenerateViewId(),
                    LayoutParameters = new RelativeLayout.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent),
                };
                var layoutExamQuestionDetailPlaceholderParameters = ((RelativeLayout.LayoutParams)layoutExamQuestionDetailPlaceholder.LayoutParameters);
                // The width is MatchParent, but RightOf the separator together with
                // AlignParentRight limits the pane to the space between the separator and the
                // right edge; on a 1280 dp wide screen that is 999 dp.
                layoutExamQuestionDetailPlaceholderParameters.AddRule(LayoutRules.RightOf, vwFragmentSeparator.Id);
                layoutExamQuestionDetailPlaceholderParameters.AddRule(LayoutRules.AlignParentRight);
                layoutExamQuestionDetailPlaceholderParameters.AddRule(LayoutRules.AlignParentTop);
                layoutMainLayout.AddView(layoutExamQuestionDetailPlaceholder);

                // One transaction places both fragments, so they are attached together by the
                // single Commit below.
                var fragmentTransaction = FragmentManager.BeginTransaction();
                m_examQuestionListFragment = new ExamQuestionListFragment();
                m_examQuestionListFragment.DoDisplayUpNavigationButton = false;
                fragmentTransaction.Replace(layoutExamQuestionListPlaceholder.Id, m_examQuestionListFragment);

                m_examQuestionDetailFragment = new ExamQuestionDetailFragment();
                fragmentTransaction.Replace(layoutExamQuestionDetailPlaceholder.Id, m_examQuestionDetailFragment);

                fragmentTransaction.Commit();
            }
        }

        #region Game Logic
        public ExamQuestionListViewModel ListViewModel {
            get;
            private set;
        }
        public ExamQuestionDetailViewModel DetailViewModel {
            get;
            private set;
        }
        /// <summary>
        /// Runs before OnResume reads ListViewModel; the detail view model is built on the same
        /// list view model, so both panes share one question list.
        /// </summary>
        protected override void CreateViewModel() {
            base.CreateViewModel();

            this.ListViewModel = AndroidStateActivity.Instance.ExamQuestionListViewModel;

            this.DetailViewModel = new ExamQuestionDetailViewModel(ListViewModel);
            // Clearing the shared slot consumes the hand-over, so a later instance created without
            // a new hand-over finds null and OnResume closes it.
            AndroidStateActivity.Instance.ExamQuestionListViewModel = null;
        }

        /// <summary>
        /// Overview of OnResume: http://developer.xamarin.com/guides/android/platform_features/activity_lifecycle/
        /// </summary>
        protected override void OnResume() {
            base.OnResume();
            // Without the handed-over list view model there is nothing to show, so the activity closes.
            if (this.ListViewModel == null) {
                Finish();
                return;
            }
            // Time tracking starts only when no crash is flagged, but the reload subscription
            // below is made either way.
            if (!AndroidStateActivity.Instance.IsCrashEncounter) {
                //start the timer on the exam report
                this.ListViewModel.StartExamTimeTracking();
            }

            //register to events
            ListViewModel.ViewReloadRequested += ViewReloadRequested;
        }

        /// <summary>
        /// Overview of OnPause: http://developer.xamarin.com/guides/android/platform_features/activity_lifecycle/
        /// </summary>
        protected override void OnPause() {
            base.OnPause();
            // Mirrors the early return in OnResume, where no subscription was made when the view
            // model was missing.
            if (this.ListViewModel == null) {
                return;
            }
            // Pairs with the start in OnResume, and removing the handler on every pause keeps it
            // from being attached twice after the next resume.
            this.ListViewModel.StopExamTimeTracking();

            //unregister to events
            ListViewModel.ViewReloadRequested -= ViewReloadRequested;
        }

        /// <summary>
        /// Overview of OnDestroy: http://developer.xamarin.com/guides/android/platform_features/activity_lifecycle/
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
        }
        #endregion

        /// <summary>
        /// On a reload request the detail view model reloads first, so the ViewIndex that the list
        /// selection then uses is the reloaded one; the detail adapter is refreshed last.
        /// </summary>
        private void ViewReloadRequested(object sender, EventArgs e) {
            DetailViewModel.ReloadViewModel();

            m_examQuestionDetailFragment.DisplayCurrentQuestionInScrollView();

            m_examQuestionListFragment.SetSelection(DetailViewModel.ViewIndex);
            m_examQuestionDetailFragment.QuestionDetailAdapter.NotifyDataSetChanged();
        }

        #region IExamQuestionListFragmentActivity Members

        /// <summary>
        /// Copies the list's SelectedIndex into the detail view model before scrolling, because the
        /// detail pane scrolls to its own ViewIndex.
        /// </summary>
        void ExamQuestionListFragment.IExamQuestionListFragmentActivity.OnQuestionSelected(object sender, ExamQuestionListFragment.ExamQuestionSelectedEventArgs e) {
            this.DetailViewModel.ViewIndex = this.ListViewModel.SelectedIndex;
            m_examQuestionDetailFragment.DisplayCurrentQuestionInScrollView();
        }

        /// <summary>
        /// A filter change in the list is forwarded to the detail fragment so both panes show the
        /// same filtered questions.
        /// </summary>
        void ExamQuestionListFragment.IExamQuestionListFragmentActivity.HandleQuestionFilterApplied(object sender, ExamQuestionListFilterViewModel.QuestionFilterChangedEventArgs e) {
            this.m_examQuestionDetailFragment.ApplyFilterChange();
        }

        #endregion

        #region ExamQuestionDetailFragment.IExamQuestionDetailFragmentActivity Members
        /// <summary>
        /// After a question changes in the detail pane, its row in the list is redrawn.
        /// </summary>
        void ExamQuestionDetailFragment.IExamQuestionDetailFragmentActivity.HandleQuestionUpdated(object sender, EventArgs e) {
            m_examQuestionListFragment.UpdateItemDisplay();

            //if the exam is completed and user went back and review all the question, we need to update the table header, since it will show the exam report button and label color is different
            if (this.ListViewModel.UserExamQuiz != null && this.ListViewModel.UserExamQuiz.IsCompleted) {

                m_examQuestionListFragment.LoadToolbarButtons();
            }

        }

        /// <summary>
        /// Keeps the list selection following the question shown in the detail pane, the reverse
        /// direction of OnQuestionSelected.
        /// </summary>
        void ExamQuestionDetailFragment.IExamQuestionDetailFragmentActivity.HandleViewedQuestionChanged(object sender, ExamQuestionDetailFragment.ViewedQuestionChangedEventArgs e) {
            m_examQuestionListFragment.SetSelection(e.QuestionIndex);
        }

        #endregion

        /// <summary>
        /// The toolbar's up (Home) button acts like the back button; any other item goes to the
        /// base handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item) {
            switch (item.ItemId) {
                case Android.Resource.Id.Home: {
                        this.OnBackPressed();
                        return true;
                    }
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
