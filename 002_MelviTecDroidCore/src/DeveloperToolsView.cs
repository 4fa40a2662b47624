/*
 * Gives developers a screen of test actions: open the debug log viewer, upload log files, upload
 * the database through the view model, flash a test progress dialog, and leave the screen. Like
 * the other screens, it takes its view model once from AndroidStateActivity.Instance in
 * CreateViewModel and builds every button from it in OnCreate. The two upload handlers follow the
 * same pattern: disable the button and show the uploading text, await the work, restore the
 * button, then show an alert on failure. The test dialog is closed by a one-shot timer kept in a
 * field and reused across clicks.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MelviTec.Shared;
using MelviTec.StandardCore;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Documentation: To view and test developer tools. log, etc
    /// </summary>
    /// 
    /// <remarks>
    ///     <list type="table">
    ///         <listheader>
    ///             <name>Variable name</name>
    ///             <do>Shortform data type</do>
    ///             <description>Description.</description>
    ///         </listheader>
    ///         <item>
    ///             <name>m_showLogBtn</name>
    ///             <do>Wt[]</do>
    ///             <description>Button for debug log file view.</description>
    ///         </item>
    ///         <item>
    ///             <name>m_uploadLogBtn</name>
    ///             <do>Wt[]</do>
    ///             <description>Button to upload debug log file.</description>
    ///         </item>
    ///         <item>
    ///             <name>m_uploadDatabaseBtn</name>
    ///             <do>Wt[]</do>
    ///             <description>Button for upload database and backup log file.</description>
    ///         </item>
    ///         <item>
    ///             <name>m_exitScreenBtn</name>
    ///             <do>Wt[]</do>
    ///             <description>Button for exit this screen.</description>
    ///         </item>
    ///         <item>
    ///             <name>ViewModel</name>
    ///             <do>Mt[]</do>
    ///             <description>ViewModel for this screen.</description>
    ///         </item>
    ///     </list>
    /// </remarks>
    [Activity(Label = "DeveloperToolsView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class DeveloperToolsView : OasisAppCompatActivityBase
    {
        private Button m_showLogBtn;
        private Button m_uploadLogBtn;
        private Button m_uploadDatabaseBtn;
        private Button m_testProgressDialogBtn;
        private Button m_exitScreenBtn;
        /// <summary>
        /// Created on the first test-dialog click and reused after that, so at most one timer
        /// exists per activity.
        /// </summary>
        private Timer m_timer;

        private LinearLayout m_mainLayout;

        public DeveloperToolsViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Everything below reads ViewModel, so CreateViewModel must have set it by the time
            // base.OnCreate returns.
            base.OnCreate(savedInstanceState);

            // A flagged crash skips all layout and handler setup.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.DeveloperToolsLayout);
                m_mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);

                m_mainLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BackgroundColor));
                m_showLogBtn = FindViewById<Button>(Resource.Id.showLog_btn);
                m_uploadLogBtn = FindViewById<Button>(Resource.Id.uploadLog_btn);
                m_uploadDatabaseBtn = FindViewById<Button>(Resource.Id.uploadDatabase_btn);
                m_exitScreenBtn = FindViewById<Button>(Resource.Id.exitScreen_btn);

                // Every button shares the BtnBlueColor background; only the text colours differ
                // per button.
                m_showLogBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnBlueColor));
                m_showLogBtn.Text = this.ViewModel.ShowDebugLogText;
                m_showLogBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnShowLogTitleColor));
                m_showLogBtn.Click += btnShowLog_TouchUpInside;

                m_uploadLogBtn = FindViewById<Button>(Resource.Id.uploadLog_btn);
                m_uploadLogBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnBlueColor));
                m_uploadLogBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnUploadLogTitleColor));
                m_uploadLogBtn.Text = this.ViewModel.UploadDebugLogText;
                m_uploadLogBtn.Click += btnUploadLog_TouchUpInside;

                m_uploadDatabaseBtn = FindViewById<Button>(Resource.Id.uploadDatabase_btn);
                m_uploadDatabaseBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnBlueColor));
                m_uploadDatabaseBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnUploadDatabaseTitleColor));
                m_uploadDatabaseBtn.Text = this.ViewModel.UploadDatabaseText;
                m_uploadDatabaseBtn.Click += btnUploadDatabase_TouchUpInside;

                m_testProgressDialogBtn = FindViewById<Button>(Resource.Id.progresstest_btn);
                m_testProgressDialogBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnBlueColor));
                m_testProgressDialogBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnUploadDatabaseTitleColor));
                // This label is fixed in code, while the other button labels come from the view
                // model.
                m_testProgressDialogBtn.Text = "Test Progress Dialog";
                // Shows the progress dialog, then arms a 3 second timer whose Elapsed handler
                // dismisses it.
                m_testProgressDialogBtn.Click += (sender, e) => 
                {
                    DialogUtility.ShowProgressDialog("Test", "Testing Progress");
                    // Built lazily so repeated clicks do not stack up timers and Elapsed handlers.
                    if (m_timer == null)
                    {
                        m_timer = new Timer(3000);
                        m_timer.Elapsed += (sender1, e1) => 
                        {
                            DialogUtility.DismissProgressDialog();
                            return;
                        };
                        // With AutoReset false the timer fires once per Start, and Enabled drops
                        // back to false after it fires.
                        m_timer.AutoReset = false;
                    }
                    // After a firing the timer is stopped, so Start arms it again. A click while
                    // it is still running leaves it running, so the dialog closes 3 s after the
                    // earlier click.
                    m_timer.Start();
                };
                m_exitScreenBtn = FindViewById<Button>(Resource.Id.exitScreen_btn);

                m_exitScreenBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnBlueColor));
                m_exitScreenBtn.SetTextColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnExitScreenTitleColor));
                m_exitScreenBtn.Text = this.ViewModel.BtnExitScreenText;
                m_exitScreenBtn.Click += btnExitScreen_TouchUpInside;
            }
        }

        /// <summary>
        /// Same one-time handoff as the other screens: take the model, clear the slot, or throw if
        /// none was prepared.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            if (AndroidStateActivity.Instance.DeveloperToolsViewModel != null)
            {
                ViewModel = AndroidStateActivity.Instance.DeveloperToolsViewModel;
                // Clearing stops a later activity from reusing a model meant for this one.
                AndroidStateActivity.Instance.DeveloperToolsViewModel = null;
            }
            else
            {
                // OnCreate cannot work without the model, so creation stops here.
                throw new Exception("Need DeveloperToolsViewModel  to create DeveloperToolsView");
            }
        }

        /// <summary>
        /// Documentation: To pushing to log file view
        /// </summary>
        void btnShowLog_TouchUpInside(object sender, EventArgs e)
        {
            // Navigates only while this activity is the app's current activity; a tap at any other
            // time is ignored.
            if (AppDelegateBase.CurrentActivity == this)
            {
                NavigationUtility.NavigateToDebugLogFileView(false);
            }
        }

        /// <summary>
        /// Documentation: To upload log file
        /// </summary>
        async void btnUploadLog_TouchUpInside(object sender, EventArgs e)
        {

            // Disabling the button blocks further taps until this upload ends.
            m_uploadLogBtn.Enabled = false;
            m_uploadLogBtn.Text = this.ViewModel.UploadingText;
            m_uploadLogBtn.SetBackgroundResource(Android.Resource.Color.Transparent);
            // Starts as true but is always replaced by the upload's result before it is read.
            bool isSuccessful = true;
            // Runs the upload on a worker thread so the UI thread stays free while it runs. The
            // code after the await resumes on the UI thread's context, where the button can be
            // updated.
            await Task.Run(() =>
            {
                isSuccessful = SyncManager.PushAppLogFilesToServer();
            });

            // Restores the button in every case before any failure alert is shown.
            m_uploadLogBtn.Enabled = true;
            m_uploadLogBtn.Text = this.ViewModel.UploadDebugLogText;
            // The background is restored with BtnUploadLogBackgroundColor, not the BtnBlueColor
            // set in OnCreate.
            m_uploadLogBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnUploadLogBackgroundColor));

            if (!isSuccessful)
            { 
                DialogUtility.ShowAlertDialog("Upload Failed", "Cannot upload database to server at the moment", "Ok");
              
            }
        }

        /// <summary>
        /// Documentation: To upload database and log file
        /// </summary>
        async void btnUploadDatabase_TouchUpInside(object sender, EventArgs e)
        {
            // Same disable-and-restore pattern as the log upload. Here the view model's async
            // method does the work, so no Task.Run is used.
            m_uploadDatabaseBtn.Enabled = false;
            m_uploadDatabaseBtn.Text = this.ViewModel.UploadingText;
            // A dark gray background marks the button as busy, where the log upload uses a
            // transparent one.
            m_uploadDatabaseBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.DarkGrayColor));
            bool isSuccessful = true;
            // The view model decides success; false leads to the alert below once the button is
            // restored.
            isSuccessful = await ViewModel.BtnUploadDatabaseClicked();

            m_uploadDatabaseBtn.Enabled = true;
            m_uploadDatabaseBtn.Text = this.ViewModel.UploadDatabaseText;
            // The button is restored with BtnUploadDatabaseBackgroundColor rather than the blue it
            // started with.
            m_uploadDatabaseBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnUploadDatabaseBackgroundColor));

            if (!isSuccessful)
            {
                DialogUtility.ShowAlertDialog("Upload Failed", "Cannot upload database to server at the moment", "Ok");
            
            }

        }


        /// <summary>
        /// Documentation: To dismiss current controller
        /// </summary>
        void btnExitScreen_TouchUpInside(object sender, EventArgs e)
        {
            // The dismissal goes through NavigationUtility rather than calling Finish directly.
            NavigationUtility.DismissCurrentController(true, null);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }
    }
}
