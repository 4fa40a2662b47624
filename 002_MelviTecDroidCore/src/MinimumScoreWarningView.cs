/*
 * Shows a warning screen with a title, instruction text and a reset button whose click calls the
 * view model's HandleResetButtonClicked. CreateViewModel needs both a UserExam and an Exam in the
 * shared AndroidStateActivity singleton, builds the view model from them and clears both. All text
 * comes from the view model, so OnCreate depends on ViewModel being set once base.OnCreate
 * returns. The toolbar Up arrow behaves like back.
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


namespace MelviTec.DroidCore
{
    /// <summary>
    /// Locale, orientation and screen-size changes do not recreate the activity, so the consumed
    /// shared exam data is not needed again.
    /// </summary>
    [Activity(Label = "MinimumScoreWarningView", ConfigurationChanges = (ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize), Theme = "@style/OasisTheme.Activity")]
    public class MinimumScoreWarningView : OasisAppCompatActivityBase
    {
        private Toolbar toolbar;

        private ScrollView m_scrollview;     
        private TextView m_minimumscore_tv;     
        private Button m_reset_btn;  

        private MelviTec.BusinessModel.UserExam m_userExam;     
        private MelviTec.BusinessModel.Exam m_exam;

        public MelviTec.ViewModel.MinimumScoreWarningViewModel ViewModel { get; private set; } 

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the shared crash flag is set, no layout is loaded and the button gets no
            // handler.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
             
                SetContentView(Resource.Layout.MinimumScoreWarningLayout);
                // The activity title is set here and again on the support action bar once the
                // toolbar is found further down.
                Title = ViewModel.Title;
             
                m_minimumscore_tv = FindViewById<TextView>(Resource.Id.minimumscore_tv);
                m_minimumscore_tv.Text = ViewModel.InstructionText;

                m_reset_btn = FindViewById<Button>(Resource.Id.reset_btn);
                // BufferType.Normal sets the label as plain text.
                m_reset_btn.SetText(ViewModel.ResetButtonTitle, TextView.BufferType.Normal);
                // The lambda drops the sender and event arguments and just calls the view model.
                m_reset_btn.Click += (sender, e) =>
                {
                    ViewModel.HandleResetButtonClicked();
                };

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                // Without a toolbar in the layout, only the activity Title above applies.
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }    
            }       
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // Both objects must be present; if either is missing the method throws and neither
            // shared value is cleared.
            if (AndroidStateActivity.Instance.UserExam != null && AndroidStateActivity.Instance.Exam != null)
            {
                m_userExam = AndroidStateActivity.Instance.UserExam;
                m_exam = AndroidStateActivity.Instance.Exam;
                ViewModel = new MelviTec.ViewModel.MinimumScoreWarningViewModel(m_userExam, m_exam);

                // Both are cleared after use so a later screen cannot pick up this exam pair.
                AndroidStateActivity.Instance.UserExam = null;
                AndroidStateActivity.Instance.Exam = null;

            }
            else
            {              
                // Throwing keeps OnCreate from running with a null ViewModel.
                throw new System.Exception("Need UserExam, and Exam to create MinimumScoreWarningViewModel");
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
                // The Up arrow goes through OnBackPressed, so it acts exactly like the back
                // button.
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

    }
}
