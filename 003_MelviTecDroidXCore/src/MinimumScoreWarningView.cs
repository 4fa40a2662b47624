/*
 * Shows a warning screen with a title, an instruction text and a reset button, all taken from a
 * MinimumScoreWarningViewModel. CreateViewModel builds the view model from the UserExam and Exam
 * left in AndroidStateActivity; the base OnCreate calls it before this OnCreate goes on. If that
 * throws, IsCrashEncounter is set and no layout is built. The text and the reset action both come
 * from the view model, so this activity only wires views to it.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using MelviTec.ViewModel;
using MelviTec.InterfaceModel;
using MelviTec.BusinessModel;

using AlertDialog = Android.App.AlertDialog;
using Environment = Android.OS.Environment;
using MelviTec.Constant;
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Handling orientation and screen size changes here keeps the activity from being recreated on
    /// rotation. A recreation would run CreateViewModel again after the shared UserExam and Exam
    /// were cleared, and it would throw.
    /// </summary>
    [Activity(Label = "MinimumScoreWarningView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MinimumScoreWarningView : OasisAppCompatActivityBase
    {
        private Toolbar toolbar;
        private ScrollView m_scrollview;
        private TextView m_minimumscore_tv;
        private Button m_reset_btn;
        public MinimumScoreWarningViewModel ViewModel { get; private set; }
        private UserExam m_userExam = null;
        private Exam m_exam = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When CreateViewModel failed, ViewModel is still null and every view-model access
            // below would throw, so the whole screen setup is skipped.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {

                SetContentView(Resource.Layout.MinimumScoreWarningLayout);

                Title = ViewModel.Title;

                m_minimumscore_tv = FindViewById<TextView>(Resource.Id.minimumscore_tv);
                m_minimumscore_tv.Text = ViewModel.InstructionText;

                m_reset_btn = FindViewById<Button>(Resource.Id.reset_btn);
                m_reset_btn.SetText(ViewModel.ResetButtonTitle, TextView.BufferType.Normal);
                m_reset_btn.Click += (object sender, EventArgs e) =>
                {
                    ViewModel.HandleResetButtonClicked();
                };

                toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                // The layout may lack a toolbar; in that case the Title set above is the only
                // title shown.
                if(toolbar != null)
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

            if (AndroidStateActivity.Instance.UserExam != null && AndroidStateActivity.Instance.Exam != null)
            {
                m_userExam = AndroidStateActivity.Instance.UserExam;
                m_exam = AndroidStateActivity.Instance.Exam;
                ViewModel = new MinimumScoreWarningViewModel(m_userExam, m_exam);

                // These are cleared right after use so that a later screen does not pick up this
                // exam by mistake.
                AndroidStateActivity.Instance.UserExam = null;
                AndroidStateActivity.Instance.Exam = null;
            }
            else
            {
                // OasisAppCompatActivityBase.OnCreate catches this exception, sends it to the log
                // and shows its error path.
                throw new Exception("Need UserExam, and Exam to create MinimumScoreWarningViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // https://stackoverflow.com/a/45112548
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // The toolbar's up arrow is handled as a back press, which returns to the previous
                // activity.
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
