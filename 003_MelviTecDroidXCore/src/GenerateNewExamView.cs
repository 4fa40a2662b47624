/*
 * Activity that shows the generate-new-exam list through GenerateNewExamAdapter. CreateViewModel
 * takes six handoff values left on the AndroidStateActivity singleton, builds the view model from
 * them and then clears them, so each handoff is used only once. OnCreate then sets up the toolbar
 * and the list, and both read that view model.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using MelviTec.ViewModel;
using System;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Listing these ConfigurationChanges keeps Android from recreating the activity on rotation or
    /// a screen-size change; a second CreateViewModel run would find the handoff values already
    /// cleared and throw.
    /// </summary>
    [Activity(Label = "GenerateNewExamView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class GenerateNewExamView : OasisAppCompatActivityBase
    {
        private MelviTec.BusinessModel.Exam TargetExam;
        private bool DoStreamAssets;
        private bool OpenDownloadScreen;
        private MelviTec.BusinessModel.LearningActivity TargetLearningActivity;
        private MelviTec.BusinessModel.User CurrentUser;
        private bool GenerateMissingExamOnly;

        public GenerateNewExamViewModel ViewModel { get; private set; }

        private ListView m_generateExamListView;
        private GenerateNewExamAdapter m_generateExam_Adapter;
        private AndroidX.AppCompat.Widget.Toolbar toolbar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // After a recorded crash, the layout, toolbar and list setup are all skipped.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                this.SetContentView(Resource.Layout.ActivityGenerateNewExamLayout);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    ///Make the ToolBar be our App Bar
                    SetSupportActionBar(toolbar);
                    // ViewModel must already exist at this point, so CreateViewModel has to have
                    // run before this line.
                    SupportActionBar.Title = ViewModel.Title;
                    //Show the Back/Home button on the ToolBar
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_generateExamListView = FindViewById<ListView>(Resource.Id.generateexam_listview);
                // The adapter keeps a reference to this activity and reads its ViewModel for every
                // row it draws.
                m_generateExam_Adapter = new GenerateNewExamAdapter(this);
                m_generateExamListView.Adapter = m_generateExam_Adapter;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            //Create your view model then.
            if (AndroidStateActivity.Instance.Exam != null && AndroidStateActivity.Instance.DoStreamAssets != null
                && AndroidStateActivity.Instance.OpenDownloadScreen != null && AndroidStateActivity.Instance.LearningActivity != null && AndroidStateActivity.Instance.User != null && AndroidStateActivity.Instance.GenerateMissingExamOnly != null)
            {
                // Reached only when all six values are present; if any one is missing, the else
                // branch throws instead of building a partial view model.
                TargetExam = AndroidStateActivity.Instance.Exam;
                // The three flags are nullable, and the check above guarantees each has a value
                // for these casts.
                DoStreamAssets = (bool)AndroidStateActivity.Instance.DoStreamAssets;
                OpenDownloadScreen = (bool)AndroidStateActivity.Instance.OpenDownloadScreen;
                TargetLearningActivity = AndroidStateActivity.Instance.LearningActivity;
                CurrentUser = AndroidStateActivity.Instance.User;
                GenerateMissingExamOnly = (bool)AndroidStateActivity.Instance.GenerateMissingExamOnly;
                ViewModel = new GenerateNewExamViewModel(TargetExam, DoStreamAssets, OpenDownloadScreen, TargetLearningActivity, CurrentUser, GenerateMissingExamOnly);

                // Clearing the singleton right after use consumes the handoff, so nothing that
                // reads it later sees these values.
                AndroidStateActivity.Instance.Exam = null;
                AndroidStateActivity.Instance.DoStreamAssets = null;
                AndroidStateActivity.Instance.OpenDownloadScreen = null;
                AndroidStateActivity.Instance.LearningActivity = null;
                AndroidStateActivity.Instance.User = null;
                AndroidStateActivity.Instance.GenerateMissingExamOnly = null;
            }
            else
            { //Handle data inconsistancy
                throw new Exception("Need Exam, DoStreamAssets, OpenDownloadScreen, TargetLearningActivity and CurrentUser  to create GenerateNewExamViewModel");
            }

        }


        protected override void OnResume()
        {
            base.OnResume();

        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow behaves the same as the back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

    }
}
