/*
 * Shows the exam submission screen: a toolbar with an up button, header and instruction text taken
 * from the view model, and review and submit buttons whose clicks go to the view model. The view
 * model is built from the exam held in the shared AndroidStateActivity instance, which
 * CreateViewModel takes and then clears, so OnCreate needs ViewModel to be set before it runs.
 * Results coming back from the phone question-detail activity can close this screen.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

using Android.Views;
using Android.Widget;
using Android.Util;

using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Screen size and orientation changes are declared as handled by the activity itself, so
    /// Android does not recreate it when the device rotates.
    /// </summary>
    [Activity(Label = "ActivityExamSubmissionView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class ActivityExamSubmissionView : OasisAppCompatActivityBase
    {
        public ActivityExamSubmissionViewModel ViewModel { get; private set; }
                               
        Toolbar toolbar;
        TextView m_submissionHeader_tv;
        TextView m_submissionText_tv;
        ImageButton m_reviewExam_imagebtn;
        ImageButton m_submitExam_imagebtn;
        UserExam m_userExam;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When a crash has been recorded, no layout is set and no buttons are wired, which
            // leaves the activity empty.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ExamSubmissionLayout);
                toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                if (toolbar != null) 
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }
   
                                              
                m_reviewExam_imagebtn = FindViewById<ImageButton>(Resource.Id.review_btn);
                m_reviewExam_imagebtn.Click += ViewModel.HandleReviewExamClick;
                m_submitExam_imagebtn = FindViewById<ImageButton>(Resource.Id.submit_btn);
                m_submitExam_imagebtn.Click += ViewModel.HandleSubmitExamClick;
                
                m_submissionHeader_tv = FindViewById<TextView>(Resource.Id.submissionheader_tv);
                // The header size is set in code to 32 density-independent pixels, replacing any
                // size given in the layout.
                m_submissionHeader_tv.SetTextSize(ComplexUnitType.Dip, 32);
                m_submissionHeader_tv.Text = ViewModel.SubmitTitle; 
                m_submissionText_tv = FindViewById<TextView>(Resource.Id.submissiontext_tv);
                m_submissionText_tv.Text = ViewModel.SubmissionInstruction; 
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            if (AndroidStateActivity.Instance.UserExam != null)
            {
                m_userExam = AndroidStateActivity.Instance.UserExam;
                ViewModel = new ActivityExamSubmissionViewModel(m_userExam);
                // The shared exam can be used only once. After this line it is null, so a later
                // call throws unless an exam is stored again first.
                AndroidStateActivity.Instance.UserExam = null;
            }
            else
                throw new Exception("Need UserExam to create ActivityExamSubmissionViewModel");
        }
        
        protected override void OnResume()
        {
            base.OnResume();				              
        }
       
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow acts the same as the back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed ()
        {
            base.OnBackPressed ();
        }


        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == Implementation_NavigationUtility.ActivityForResultRequestCode.ExamQuestionDetailActivity_Phone && resultCode == Result.Ok & data != null)
            {
                // If the quiztimeout extra is present but false, handling stops here. The
                // aftersubmit extra is checked only when quiztimeout is absent, and it closes the
                // screen whatever its value.
                if (data.HasExtra("quiztimeout"))
                {
                    bool bQuizTimeout = data.GetBooleanExtra("quiztimeout", false);
                    if (bQuizTimeout)
                    {
                        Finish();
                        return;
                    }
                }
                else if (data.HasExtra("aftersubmit"))
                    Finish();
            }
        }
                
    }
}
