/*
 * Shows a support screen with a feedback field, the app version, the device id and a logo. Submit
 * hides the keyboard and passes the typed text to SupportViewModel. Tapping the logo shows a store
 * rating prompt. Tapping the version text seven times opens the developer tools view, and the tap
 * count restarts whenever the fragment resumes.
 */
namespace MelviTec.DroidCore
{
    using Android.App;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AuditApp.Android;
    using MelviTec.Utility;
    using MelviTec.ViewModel;
    using System;

    public class SupportFragment : Fragment
    {
        private TextView m_supportTV;

        private EditText m_feedbackET;

        private Button m_submitBtn;

        private TextView m_versionTV;

        private TextView m_deviceIDTV;

        private ImageView m_logoIV;

        /// <summary>
        /// Counts taps on the version text since the last OnResume.
        /// </summary>
        private int m_countVersionClick;

        /// <summary>
        /// Kept so the submit handler can get the window token needed to hide the keyboard.
        /// </summary>
        private View m_currentView;

        public SupportViewModel ViewModel { get; private set; }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.ViewModel = new SupportViewModel();
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            this.m_currentView = inflater.Inflate(Resource.Layout.SupportFragmentLayout, container, false);

            this.m_supportTV = this.m_currentView.FindViewById<TextView>(Resource.Id.support_tv);
            this.m_feedbackET = this.m_currentView.FindViewById<EditText>(Resource.Id.feedback_et);
            this.m_submitBtn = this.m_currentView.FindViewById<Button>(Resource.Id.submit_btn);
            this.m_versionTV = this.m_currentView.FindViewById<TextView>(Resource.Id.version_tv);
            this.m_logoIV = this.m_currentView.FindViewById<ImageView>(Resource.Id.icon_oasis);
            this.m_deviceIDTV = this.m_currentView.FindViewById<TextView>(Resource.Id.deviceid_tv);

            this.m_submitBtn.Click -= this.btnSubmit_TouchUpInside;
            this.m_submitBtn.Click += this.btnSubmit_TouchUpInside;

            this.m_logoIV.Click -= this.rateApp;
            this.m_logoIV.Click += this.rateApp;

            // Each label is the view model's prefix text joined directly to its value.
            this.m_versionTV.Text = this.ViewModel.VersionText + AppConfig.Version;
            this.m_deviceIDTV.Text = this.ViewModel.DeviceIDText + this.ViewModel.DeviceID;

            this.m_versionTV.Click -= this.versionText_Clicked;
            this.m_versionTV.Click += this.versionText_Clicked;

            this.m_supportTV.Text = this.ViewModel.SupportPrompt;
            this.m_submitBtn.Text = this.ViewModel.Submit;

            return this.m_currentView;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Resetting here means the seven taps must all happen within one visit to the screen.
            this.m_countVersionClick = 0;
        }

        private void versionText_Clicked(object sender, EventArgs e)
        {
            this.m_countVersionClick++;
            // Only the seventh tap navigates, because the test is for equality. Later taps (8, 9
            // and so on) do nothing until OnResume resets the count.
            if (this.m_countVersionClick == 7)
            {
                NavigationUtility.NavigateToDeveloperToolsView();
            }
        }

        private void btnSubmit_TouchUpInside(object sender, EventArgs e)
        {
            // The text is read before the keyboard is hidden and before the view model is called.
            string feedbackText = this.m_feedbackET.Text;
            Android.Views.InputMethods.InputMethodManager imm = this.Activity.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            imm.HideSoftInputFromWindow(this.m_currentView.WindowToken, 0);
            this.ViewModel.HandleSubmit(feedbackText);
        }

        private void rateApp(object sender, EventArgs e)
        {
            AndroidPlaystoreAudit.Instance.ShowPrompt(this.Activity);
        }
    }
}
