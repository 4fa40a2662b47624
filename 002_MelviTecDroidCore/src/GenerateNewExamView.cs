/*
 * Shows the screen where the user chooses between examination mode and learning mode for a new
 * exam. CreateViewModel takes the exam, two flags, learning activity and user from the shared
 * AndroidStateActivity singleton, builds the view model, and then clears those values. OnCreate
 * builds the toolbar and a ListView whose adapter has one row per GenerateExamInterfaceSection
 * member. There are two info rows, each with a title and an explanation, and one row with two
 * buttons. Each button sends its GenerateExamType to the view model.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using static MelviTec.ViewModel.GenerateNewExamViewModel;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Because orientation, layout and size changes are declared as handled, rotating the device
    /// does not recreate this activity. That matters because the handoff values in
    /// AndroidStateActivity are cleared once the view model has been built.
    /// </summary>
    [Activity(Label = "GenerateNewExamView", ConfigurationChanges = ConfigChanges.ScreenLayout | ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/OasisTheme.Activity")]
    public class GenerateNewExamView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// The values copied out of AndroidStateActivity in CreateViewModel and passed to the view
        /// model constructor.
        /// </summary>
        Exam TargetExam;
        Boolean DoStreamAssets;
        Boolean OpenDownloadScreen;
        LearningActivity TargetLearningActivity;
        User CurrentUser;

        public GenerateNewExamViewModel ViewModel { get; private set; }
        ListView m_generateExamListView;
        GenerateNewExamAdapter m_generateExam_Adapter;

        Android.Support.V7.Widget.Toolbar toolbar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // After a crash flag is set, no layout is inflated, so toolbar, list view and adapter
            // all stay null.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Set our view from the "main" layout resource
                SetContentView(Resource.Layout.ActivityGenerateNewExamLayout);
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // ViewModel.Title is read here, so ViewModel must already be assigned by this
                    // point. It is assigned only in CreateViewModel.
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }
                m_generateExamListView = FindViewById<ListView>(Resource.Id.generateexam_listview);
                m_generateExam_Adapter = new GenerateNewExamAdapter(this);
                m_generateExamListView.Adapter = m_generateExam_Adapter;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // All five handoff values must be present. The two flags are nullable in the state
            // object and are cast to bool only after this check. If any value is missing, the else
            // branch throws instead of building a partial view model.
            if (AndroidStateActivity.Instance.Exam != null && AndroidStateActivity.Instance.DoStreamAssets != null && AndroidStateActivity.Instance.OpenDownloadScreen != null && AndroidStateActivity.Instance.LearningActivity != null && AndroidStateActivity.Instance.User != null)
            {
                TargetExam = AndroidStateActivity.Instance.Exam;
                DoStreamAssets = (Boolean)AndroidStateActivity.Instance.DoStreamAssets;
                OpenDownloadScreen = (Boolean)AndroidStateActivity.Instance.OpenDownloadScreen;
                TargetLearningActivity = AndroidStateActivity.Instance.LearningActivity;
                CurrentUser = AndroidStateActivity.Instance.User;

                // The view model must be built before the shared fields below are nulled, because
                // they are read straight from the singleton.
                ViewModel = new GenerateNewExamViewModel(TargetExam, DoStreamAssets, OpenDownloadScreen, TargetLearningActivity, CurrentUser);
                // Reset state activity since the state activity might end up being stored longer than
                // necessary.
                AndroidStateActivity.Instance.Exam = null;
                AndroidStateActivity.Instance.DoStreamAssets = null;
                AndroidStateActivity.Instance.OpenDownloadScreen = null;
                AndroidStateActivity.Instance.LearningActivity = null;
                AndroidStateActivity.Instance.User = null;
            }
            else
            {
                // Throwing here stops the screen from running without a view model, since OnCreate
                // and the adapter read ViewModel without checking for null.
                throw new Exception("Need Exam, DoStreamAssets, OpenDownloadScreen, TargetLearningActivity and CurrentUser  to create GenerateNewExamViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar's up arrow (enabled in OnCreate) is handled like the system back
                // button.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// Feeds the list with fixed rows. Position n is matched against the
    /// GenerateExamInterfaceSection member whose integer value is n, and no per-row data object is
    /// kept.
    /// </summary>
    public class GenerateNewExamAdapter : BaseAdapter
    {
        GenerateNewExamView m_generateNewExamActivity;

        public GenerateNewExamAdapter(GenerateNewExamView activity)
        {
            m_generateNewExamActivity = activity;
        }

        public override int Count
        {
            get
            {
                // The row count equals the number of enum members. With three members, positions 0
                // to 2 are shown. A position that matches no member falls to the default case in
                // GetView.
                return Enum.GetValues(typeof(GenerateExamInterfaceSection)).Length;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Rows are built from the section enum and the view model, not from item objects, so
            // no item is returned.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int ViewTypeCount
        {
            get
            {
                // There are two layouts: the info cell (type 0) and the button cell (type 1). The
                // ListView only hands a recycled convertView back to a row with the same type,
                // which keeps the casts and lookups in GetView valid.
                return 2;
            }
        }

        public override int GetItemViewType(int position)
        {
            // Only the button row uses type 1. The info rows and the default case all inflate the
            // info cell layout, so they share type 0.
            return position == (int)GenerateExamInterfaceSection.ExamAndLearningBtn ? 1 : 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = null;
            // Both holders are created on every call and are not attached to the view, so the
            // FindViewById lookups run again each time a row is bound.
            ExamModeInfoHolder examModeInfoHolder = new ExamModeInfoHolder();
            ExamButtonHolder examButtonHolder = new ExamButtonHolder();
            switch (position)
            {
                case (int)GenerateExamInterfaceSection.ExamAndLearningModeInfoUpperSection:
                    // The upper info row describes examination mode. It passes false to pick the
                    // exam explanation text.
                    view = convertView ?? m_generateNewExamActivity.LayoutInflater.Inflate(Resource.Layout.ActivityLegalInfoCell, parent, false);
                    examModeInfoHolder.examInfoTitleTV = view.FindViewById<TextView>(Resource.Id.legalinfo_title_tv);
                    examModeInfoHolder.examInfoContentTV = view.FindViewById<TextView>(Resource.Id.legalinfo_content_tv);
                    examModeInfoHolder.examInfoTitleTV.Text = LanguageManager.LocalizedWord.ExaminationMode;
                    examModeInfoHolder.examInfoContentTV.Text = GetExaminationModeExplanationText(false);
                    // The text colour is set explicitly on every bind, so a recycled cell always
                    // shows black text.
                    examModeInfoHolder.examInfoTitleTV.SetTextColor(Android.Graphics.Color.Black);
                    examModeInfoHolder.examInfoContentTV.SetTextColor(Android.Graphics.Color.Black);
                    break;
                case (int)GenerateExamInterfaceSection.ExamAndLearningModeInfoLowerSection:
                    view = convertView ?? m_generateNewExamActivity.LayoutInflater.Inflate(Resource.Layout.ActivityLegalInfoCell, parent, false);
                    examModeInfoHolder.examInfoTitleTV = view.FindViewById<TextView>(Resource.Id.legalinfo_title_tv);
                    examModeInfoHolder.examInfoContentTV = view.FindViewById<TextView>(Resource.Id.legalinfo_content_tv);
                    examModeInfoHolder.examInfoTitleTV.Text = LanguageManager.LocalizedWord.LearningMode;
                    // The lower info row passes true to get the learning mode explanation.
                    examModeInfoHolder.examInfoContentTV.Text = GetExaminationModeExplanationText(true);
                    examModeInfoHolder.examInfoTitleTV.SetTextColor(Android.Graphics.Color.Black);
                    examModeInfoHolder.examInfoContentTV.SetTextColor(Android.Graphics.Color.Black);
                    break;
                case (int)GenerateExamInterfaceSection.ExamAndLearningBtn:
                    view = convertView ?? m_generateNewExamActivity.LayoutInflater.Inflate(Resource.Layout.ActivityGenerateNewExamButtonsCell, parent, false);
                    examButtonHolder.examinationBtn = view.FindViewById<Button>(Resource.Id.examination_btn);
                    examButtonHolder.learningBtn = view.FindViewById<Button>(Resource.Id.learning_btn);
                    // The button captions come from the view model, so the activity's ViewModel
                    // must be set before this row is drawn.
                    examButtonHolder.examinationBtn.Text = m_generateNewExamActivity.ViewModel.ExaminationModeTitle;
                    examButtonHolder.learningBtn.Text = m_generateNewExamActivity.ViewModel.LearningModeTitle;
                    // A recycled button keeps its old subscriptions. Removing the handler first
                    // leaves exactly one subscription of each kind. Without the removal, every
                    // rebind would add another, and one tap would call GenerateExamClicked several
                    // times.
                    examButtonHolder.examinationBtn.Click -= btnExaminationMode_Click;
                    examButtonHolder.examinationBtn.Click += btnExaminationMode_Click;
                    examButtonHolder.learningBtn.Click -= btnLearningMode_Click;
                    examButtonHolder.learningBtn.Click += btnLearningMode_Click;
                    break;
                default:
                    // Any position not in the enum still gets an empty info cell, so GetView never
                    // returns null.
                    view = convertView ?? m_generateNewExamActivity.LayoutInflater.Inflate(Resource.Layout.ActivityLegalInfoCell, parent, false);
                    break;
            }
            return view;
        }

        /// <summary>
        /// Returns the localized explanation: the learning mode text when the argument is true,
        /// otherwise the exam mode text.
        /// </summary>
        private string GetExaminationModeExplanationText(bool aIsLearningMode)
        {
            if (aIsLearningMode)
            {
                return LanguageManager.LocalizedInstruction.LearningModeExplanation;
            }
            else
            {
                return LanguageManager.LocalizedInstruction.ExamModeExplanation;
            }

        }

        public void btnExaminationMode_Click(Object sender, EventArgs e)
        {
            // Passes ExaminationMode to the view model, which handles the click. No work happens
            // in the adapter itself.
            m_generateNewExamActivity.ViewModel.GenerateExamClicked(GenerateExamType.ExaminationMode);
        }

        public void btnLearningMode_Click(Object sender, EventArgs e)
        {
            m_generateNewExamActivity.ViewModel.GenerateExamClicked(GenerateExamType.LearningMode);
        }

        /// <summary>
        /// Holds the title and content text views of an info cell for a single GetView call.
        /// </summary>
        public class ExamModeInfoHolder : Java.Lang.Object
        {
            public TextView examInfoTitleTV { get; set; }
            public TextView examInfoContentTV { get; set; }
        }

        public class ExamButtonHolder : Java.Lang.Object
        {
            public Button examinationBtn { get; set; }
            public Button learningBtn { get; set; }
        }
    }
}
