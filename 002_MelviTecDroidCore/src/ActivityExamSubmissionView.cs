/*
 * Shows the exam submission screen: a toolbar title, a large header, instruction text and two
 * image buttons whose clicks go straight to view model handlers. CreateViewModel builds the view
 * model from the UserExam left in the shared AndroidStateActivity singleton and then clears it, so
 * the caller must put the exam there before starting this activity. OnCreate reads ViewModel right
 * after base.OnCreate, so the view model must already exist by then. OnActivityResult closes this
 * screen when a child started with request code 99 reports a timeout or a completed submit.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Util;
using Toolbar = Android.Support.V7.Widget.Toolbar;

using MelviTec.ViewModel;
using Newtonsoft.Json;


namespace MelviTec.DroidCore
{
    /// <summary>
    /// Locale, orientation and screen-size changes are handled without recreating the activity,
    /// which matters because CreateViewModel consumes the shared UserExam and a second run would
    /// find it cleared.
    /// </summary>
    [Activity(Label = "ActivityExamSubmissionView", ConfigurationChanges = (ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize), Theme = "@style/OasisTheme.Activity")]
    public class ActivityExamSubmissionView : OasisAppCompatActivityBase
    { 
        private Toolbar toolbar;

        private TextView m_submissionHeader_tv;
        private TextView m_submissionText_tv;
        private ImageButton m_reviewExam_imagebtn;
        private ImageButton m_submitExam_imagebtn;

        /// <summary>
        /// The exam taken from shared state in CreateViewModel and kept for the life of the
        /// activity.
        /// </summary>
        private MelviTec.BusinessModel.UserExam m_userExam;

        public MelviTec.ViewModel.ActivityExamSubmissionViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the shared crash flag is set, no layout is loaded and no click handlers are
            // attached.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ExamSubmissionLayout);

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                // The toolbar is optional in the layout; the title and Up arrow are only applied
                // when it is found.
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_submissionHeader_tv = FindViewById<TextView>(Resource.Id.submissionheader_tv);
                // The header size is fixed here at 32 dip, overriding whatever the layout sets.
                m_submissionHeader_tv.SetTextSize(ComplexUnitType.Dip, 32);
                m_submissionHeader_tv.Text = ViewModel.SubmitTitle;

                m_submissionText_tv = FindViewById<TextView>(Resource.Id.submissiontext_tv);
                m_submissionText_tv.Text = ViewModel.SubmissionInstruction;

                m_reviewExam_imagebtn = FindViewById<ImageButton>(Resource.Id.review_btn);
                // Both buttons forward to view model methods, so the submit and review behaviour
                // lives in the view model, not here.
                m_reviewExam_imagebtn.Click += ViewModel.HandleReviewExamClick;

                m_submitExam_imagebtn = FindViewById<ImageButton>(Resource.Id.submit_btn);
                m_submitExam_imagebtn.Click += ViewModel.HandleSubmitExamClick;
            }
            
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // Hand-off is consume-once: the exam is read and then set to null.
            if (AndroidStateActivity.Instance.UserExam != null)
            {
                m_userExam = AndroidStateActivity.Instance.UserExam;
                ViewModel = new MelviTec.ViewModel.ActivityExamSubmissionViewModel(m_userExam);
                // Clearing it keeps a later screen from picking up this exam by mistake.
                AndroidStateActivity.Instance.UserExam = null;

            }
            else
            {
                // Without an exam the view model cannot be built, so creation stops here rather
                // than leaving ViewModel null for OnCreate.
                throw new System.Exception("Need UserExam to create ActivityExamSubmissionViewModel");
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
                // The toolbar Up arrow behaves exactly like the hardware back button.
                case Android.Resource.Id.Home:
                    // Handle clicking the Up button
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


        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only results for request code 99 that came back Ok with an intent are considered.
            if (requestCode == 99 && resultCode == Result.Ok && data != null)
            {
                if (data.HasExtra("quiztimeout"))
                {
                    // The flag can be present but false, in which case the screen stays open.
                    bool isQuizTimeout = data.GetBooleanExtra("quiztimeout", false);                 
                    if (isQuizTimeout)
                    {
                        Finish();
                    }
                }
                else if (data.HasExtra("aftersubmit"))
                {
                    // For this extra only its presence is checked; its value is never read.
                    Finish();
                }
            }
        }       

    }

}
