/*
 * Shows the introduction screen before an evaluation. It takes a learning activity or exam handed
 * over through AndroidStateActivity, builds an EvaluationIntroViewModel from it, and displays the
 * title, an HTML prompt and a button whose click goes straight to the view model. CreateViewModel
 * is the only place ViewModel is assigned, so OnCreate relies on it having run during
 * base.OnCreate. m_isRecreated is set first so that this call can tell a restored instance from a
 * fresh launch. When the shared state reports a crash, no layout is set.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using V7Widget = Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.Content.Res;
using Android.Content;
using MelviTec.ViewModel;
using Android.Content.PM;

namespace MelviTec.DroidCore
{ 
    /// <summary>
    /// Orientation and screen-size changes are handled in place, so a rotation does not recreate
    /// the activity; this matters because the hand-off it was started with is consumed on first
    /// creation.
    /// </summary>
    [Activity(Label = "EvaluationIntroView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class EvaluationIntroView : OasisAppCompatActivityBase
    {
        private BusinessModel.UserLearningActivity m_userLearningActivity {get; set; }
        private BusinessModel.UserExam m_userExam {get; set; }
        private bool m_isRecreated;

        private ImageView m_evaluationLogoIV;
        private TextView m_evaluationPromptTV;
        private Button m_goToEvaluationBtn;
        private V7Widget.Toolbar toolbar;
        public EvaluationIntroViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)         
        {
            // An instance recreated from saved state finds the hand-off objects already cleared.
            m_isRecreated = savedInstanceState != null;
            base.OnCreate(savedInstanceState);

            // When the shared state flags a crash, the activity builds no views and stays open
            // without content.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // A recreated instance has no view model and nothing to show.
                if (ViewModel == null)
                {
                    Finish();
                    return;
                }

                SetContentView(Resource.Layout.EvaluationIntroLayout);

                this.toolbar = FindViewById<V7Widget.Toolbar>(Resource.Id.toolbar);
                if (this.toolbar != null)
                {
                    this.SetSupportActionBar(this.toolbar);
                    this.SupportActionBar.Title = ViewModel.Title;
                    this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_evaluationLogoIV = FindViewById<ImageView>(Resource.Id.evaluationIntroLogo_iv);

                m_evaluationPromptTV = FindViewById<TextView>(Resource.Id.evaluationPrompt_tv);

                // The prompt arrives as HTML and is shown as styled text in compact mode, which
                // separates block elements with single line breaks.
                m_evaluationPromptTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(ViewModel.EvaluationPrompt,Android.Text.FromHtmlOptions.ModeCompact),TextView.BufferType.Normal);

                m_goToEvaluationBtn = FindViewById<Button>(Resource.Id.gotoEvaluation_btn);

                // The click goes directly to the view model's handler, so what tapping the button
                // does is decided there, not in this activity.
                m_goToEvaluationBtn.Click += ViewModel.BtnGoToEvaluationClicked;
            }
        }

        /// <summary>
        /// Takes a one-shot handoff from AndroidStateActivity. A learning activity wins over an
        /// exam if both are set. The consumed value is nulled so a later screen cannot pick it up
        /// again. It throws when neither is present, unless the activity was recreated; then
        /// ViewModel stays null and OnCreate closes it.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel ();
            if (AndroidStateActivity.Instance.UserLearningActivity != null) {
                this.m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;                
                ViewModel = new ViewModel.EvaluationIntroViewModel(this.m_userLearningActivity);
                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else if (AndroidStateActivity.Instance.UserExam != null) {
                this.m_userExam = AndroidStateActivity.Instance.UserExam;                
                ViewModel = new ViewModel.EvaluationIntroViewModel(this.m_userExam);
                AndroidStateActivity.Instance.UserExam = null;
            }
            else if (!m_isRecreated) {
                throw new Exception ("Need UserLearningActivity or UserExam  to create EvaluationIntroViewModel");
            }
        }

        protected override void OnDestroy()                                            
        {
            base.OnDestroy ();
        }


        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            // The toolbar's Up arrow reports the platform Home id; it is treated as a back press,
            // and returning true marks the item as handled.
            if (item.ItemId == Android.Resource.Id.Home) {
                this.OnBackPressed ();
                return true;
            }

            return base.OnOptionsItemSelected (item);
        }

        public override void OnBackPressed ()
        {
            base.OnBackPressed ();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }
    }
}
