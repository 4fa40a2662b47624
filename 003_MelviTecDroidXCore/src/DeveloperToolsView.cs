/*
 * Activity with developer actions: open the debug log screen, upload log files, upload the
 * database, show a progress dialog for three seconds, and close the screen. CreateViewModel takes
 * a DeveloperToolsViewModel from AndroidStateActivity.Instance and clears that slot, throwing if
 * none was set. OnCreate then colours and labels every button from that view model. The two upload
 * handlers are async. Each disables its button and shows the uploading text while the work runs,
 * then restores the button and shows an alert when the result is false.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    [Activity(Label = "DeveloperToolsView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DeveloperToolsView : OasisAppCompatActivityBase
    {
        private Android.Widget.Button m_showLogBtn;
        private Android.Widget.Button m_uploadLogBtn;
        private Android.Widget.Button m_uploadDatabaseBtn;
        private Android.Widget.Button m_testProgressDialogBtn;
        private Android.Widget.Button m_exitScreenBtn;
        /// <summary>
        /// Created on the first tap of the progress-test button and reused for every later tap.
        /// </summary>
        private System.Timers.Timer m_timer;
        private Android.Widget.LinearLayout m_mainLayout;

        public DeveloperToolsViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the crash flag is set, no layout is loaded and no button is wired.
            if (AndroidStateActivity.Instance.IsCrashEncounter)
                return;

            SetContentView(Resource.Layout.DeveloperToolsLayout);

            m_mainLayout = FindViewById<Android.Widget.LinearLayout>(Resource.Id.mainLayout);
            // ViewModel must already be set here by CreateViewModel, or this line fails.
            m_mainLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BackgroundColor));

            m_showLogBtn = FindViewById<Android.Widget.Button>(Resource.Id.showLog_btn);
            m_uploadLogBtn = FindViewById<Android.Widget.Button>(Resource.Id.uploadLog_btn);
            m_uploadDatabaseBtn = FindViewById<Android.Widget.Button>(Resource.Id.uploadDatabase_btn);
            m_exitScreenBtn = FindViewById<Android.Widget.Button>(Resource.Id.exitScreen_btn);

            m_showLogBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnBlueColor));
            m_showLogBtn.Text = ViewModel.ShowDebugLogText;
            m_showLogBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnShowLogTitleColor));
            m_showLogBtn.Click += btnShowLog_TouchUpInside;

            m_uploadLogBtn = FindViewById<Android.Widget.Button>(Resource.Id.uploadLog_btn);
            m_uploadLogBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnBlueColor));
            m_uploadLogBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnUploadLogTitleColor));
            m_uploadLogBtn.Text = ViewModel.UploadDebugLogText;
            m_uploadLogBtn.Click += btnUploadLog_TouchUpInside;

            m_uploadDatabaseBtn = FindViewById<Android.Widget.Button>(Resource.Id.uploadDatabase_btn);
            m_uploadDatabaseBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnBlueColor));
            m_uploadDatabaseBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnUploadDatabaseTitleColor));
            m_uploadDatabaseBtn.Text = ViewModel.UploadDatabaseText;
            m_uploadDatabaseBtn.Click += btnUploadDatabase_TouchUpInside;

            m_testProgressDialogBtn = FindViewById<Android.Widget.Button>(Resource.Id.progresstest_btn);
            m_testProgressDialogBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnBlueColor));
            m_testProgressDialogBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnUploadDatabaseTitleColor));
            m_testProgressDialogBtn.Text = "Test Progress Dialog";
            // Shows a progress dialog and schedules its dismissal three seconds later.
            m_testProgressDialogBtn.Click += (sender, e) =>
            {
                DialogUtility.ShowProgressDialog("Test", "Testing Progress");
                // The timer and its Elapsed handler are created only once, so repeated taps never
                // attach a second dismiss handler.
                if (m_timer == null)
                {
                    m_timer = new System.Timers.Timer(3000);
                    m_timer.Elapsed += (sender1, e1) => DialogUtility.DismissProgressDialog();
                    // With AutoReset false, each Start fires Elapsed once after 3000 ms instead of
                    // repeating.
                    m_timer.AutoReset = false;
                }
                m_timer.Start();
            };

            m_exitScreenBtn = FindViewById<Android.Widget.Button>(Resource.Id.exitScreen_btn);
            m_exitScreenBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnBlueColor));
            m_exitScreenBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnExitScreenTitleColor));
            m_exitScreenBtn.Text = ViewModel.BtnExitScreenText;
            m_exitScreenBtn.Click += btnExitScreen_TouchUpInside;
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            if (AndroidStateActivity.Instance.DeveloperToolsViewModel == null)
            {
                // The view model has to be placed on AndroidStateActivity.Instance before
                // navigating here.
                throw new Exception("Need DeveloperToolsViewModel  to create DeveloperToolsView");
            }

            ViewModel = AndroidStateActivity.Instance.DeveloperToolsViewModel;
            // Clearing the slot makes the view model a one-time handover to this activity
            // instance.
            AndroidStateActivity.Instance.DeveloperToolsViewModel = null;
        }

        void btnShowLog_TouchUpInside(object sender, EventArgs e)
        {
            // Navigates only while AppDelegateBase.CurrentActivity refers to this activity, so a
            // tap handled while another screen is current opens nothing.
            if (AppDelegateBase.CurrentActivity == this)
            {
                NavigationUtility.NavigateToDebugLogFileView(false);
            }
        }

        async void btnUploadLog_TouchUpInside(object sender, EventArgs e)
        {
            // Disabling the button blocks a second upload until this one completes.
            m_uploadLogBtn.Enabled = false;
            m_uploadLogBtn.Text = ViewModel.UploadingText;
            m_uploadLogBtn.SetBackgroundResource(Android.Resource.Color.DarkerGray);

            // Starts as true and is replaced by the result of the upload.
            Boolean _isSuccessful = true;

            // Task.Run moves the log upload off the UI thread. The await resumes on the captured
            // context before the button is changed again.
            await System.Threading.Tasks.Task.Run(() =>
            {
                _isSuccessful = SyncManager.PushAppLogFilesToServer();
            });

            m_uploadLogBtn.Enabled = true;
            m_uploadLogBtn.Text = ViewModel.UploadDebugLogText;
            // The restored background comes from BtnUploadLogBackgroundColor, not BtnBlueColor,
            // which OnCreate set at first.
            m_uploadLogBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnUploadLogBackgroundColor));

            if (!_isSuccessful)
            {
                DialogUtility.ShowAlertDialog("Upload Failed", "Cannot upload database to server at the moment", "Ok");
            }
        }

        async void btnUploadDatabase_TouchUpInside(object sender, EventArgs e)
        {
            m_uploadDatabaseBtn.Enabled = false;
            m_uploadDatabaseBtn.Text = ViewModel.UploadingText;
            m_uploadDatabaseBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.DarkGrayColor));

            // The view model does the database upload and returns whether it succeeded, so no
            // Task.Run is needed here.
            bool _isSuccessful = await ViewModel.BtnUploadDatabaseClicked();

            m_uploadDatabaseBtn.Enabled = true;

            m_uploadDatabaseBtn.Text = ViewModel.UploadDatabaseText;
            // Restores the text, and sets the background from BtnUploadDatabaseBackgroundColor
            // rather than the BtnBlueColor used in OnCreate.
            m_uploadDatabaseBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnUploadDatabaseBackgroundColor));
            if (!_isSuccessful)
            {
                DialogUtility.ShowAlertDialog("Upload Failed", "Cannot upload database to server at the moment", "Ok");
            }
        }

        void btnExitScreen_TouchUpInside(object sender, EventArgs e)
        {
            // Leaves the screen through the navigation helper, passing true and a null second
            // argument.
            NavigationUtility.DismissCurrentController(true, null);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }
    }
}
