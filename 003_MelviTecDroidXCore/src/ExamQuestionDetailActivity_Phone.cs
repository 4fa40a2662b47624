/*
 * Shows one exam question on a phone by placing an ExamQuestionDetailFragment in a full-screen
 * frame. The view model comes from the AndroidStateActivity singleton slot, which CreateViewModel
 * reads and then empties. OnCreate closes the activity when no model is available. Exam time
 * tracking on the model's question list runs only between OnResume and OnPause. The fragment
 * reaches the model through DetailViewModel.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using MelviTec.ViewModel;
using TextAlignment = Android.Views.TextAlignment;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Handling Orientation and ScreenSize here means rotation does not recreate the activity, so
    /// the view model taken once from the singleton stays in use. AdjustPan shifts the window
    /// rather than resizing it when the keyboard opens.
    /// </summary>
    [Activity(Label = "Exam Question Detail", Theme = "@style/OasisTheme.Activity", WindowSoftInputMode = Android.Views.SoftInput.AdjustPan, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ExamQuestionDetailActivity_Phone : OasisAppCompatActivityBase, ExamQuestionDetailFragment.IExamQuestionDetailFragmentActivity
    {
        // Main Layout
        RelativeLayout layoutMainLayout;
        FrameLayout layoutExamQuestionDetailPlaceholder;

        // Fragments
        private ExamQuestionDetailFragment m_examQuestionDetailFragment;

        // Properties
        public ExamQuestionDetailViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Call base method
            base.OnCreate(savedInstanceState);

            // When IsCrashEncounter is set, no layout or fragment is built.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // A recreated instance finds no handed-over view model and has nothing to show.
                if (ViewModel == null)
                {
                    Finish();
                    return;
                }

                #region Main Layout Setup
                layoutMainLayout = new RelativeLayout(this);
                // Generated IDs give the fragment transaction below a valid container ID without a
                // layout resource.
                layoutMainLayout.Id = View.GenerateViewId();
                layoutMainLayout.SetBackgroundColor(Android.Graphics.Color.Rgb(245, 245, 245));
                layoutMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                SetContentView(layoutMainLayout);
                #endregion
              
                #region Add Exam Question Detail Fragment
                // Create a layout to hold the ExamQuestionDetailFragment
                layoutExamQuestionDetailPlaceholder = new FrameLayout(this);
                layoutExamQuestionDetailPlaceholder.Id = View.GenerateViewId();
                layoutExamQuestionDetailPlaceholder.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                layoutMainLayout.AddView(layoutExamQuestionDetailPlaceholder);

                // Create Exam Question Detail Fragment
                m_examQuestionDetailFragment = new ExamQuestionDetailFragment();

                // Add ExamQuestionDetailFragment to the placeholder layout
                FragmentTransaction transaction = this.FragmentManager.BeginTransaction();
                // Replace, not Add, leaves one detail fragment in the placeholder.
                transaction.Replace(layoutExamQuestionDetailPlaceholder.Id, m_examQuestionDetailFragment);
                transaction.Commit();
                #endregion
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            //Retrieve exam question detail viewmodel from application state
            ViewModel = AndroidStateActivity.Instance.ExamQuestionDetailViewModel;
            // Clearing the slot stops a later screen from picking up this question's model by
            // mistake. If this activity is recreated, ViewModel comes back null and OnCreate closes it.
            AndroidStateActivity.Instance.ExamQuestionDetailViewModel = null;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The null check covers the case where OnCreate finished the activity for lack of a
            // model.
            ViewModel?.BaseQuestionListModel.StartExamTimeTracking();
        }

        protected override void OnPause()
        {
            base.OnPause();

            ViewModel?.BaseQuestionListModel.StopExamTimeTracking();
        }

        public void HandleQuestionUpdated(object sender, EventArgs e)
        {
        }

        public void HandleViewedQuestionChanged(object sender, ExamQuestionDetailFragment.ViewedQuestionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Satisfies the fragment's host interface, so the fragment can read the same model this
        /// activity holds.
        /// </summary>
        public ExamQuestionDetailViewModel DetailViewModel
        {
            get
            {
                return ViewModel;
            }
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // The action bar's home button behaves like Back.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
