/*
 * A test screen that reuses the login layout to unzip a fixed archive from the app's
 * Library/Application Support folder into an ExtractTest folder beside it. OnCreate restyles the
 * login views, hides the credential card, relabels the login button and appends a horizontal
 * progress bar. A button press shows the bar and runs the extraction on a thread-pool task. Each
 * processed entry posts the completed fraction back to the UI thread, and the bar is hidden again
 * when the task ends or fails. Any entry whose resolved path falls outside the target folder stops
 * the extraction with an exception.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Support.V4.Content;
using Java.Util.Zip;
using Xamarin.Android;
using MelviTec.StandardCore;
using Android.Views.InputMethods;
using Android.Content.Res;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Debug = System.Diagnostics.Debug;
using Encoding = System.Text.Encoding;
using Android.Support.Design.Widget;
using System.Threading.Tasks;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Orientation and screen-size changes are handled in place, so rotation does not recreate the
    /// activity and a running extraction keeps its progress bar.
    /// </summary>
    [Activity(Label = "ExtractZip", Theme = "@style/OasisTheme.Splash", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
        WindowSoftInputMode = SoftInput.AdjustPan)]
    public class ExtractZip : AppCompatActivity
    {
        LinearLayout loginForm_AllLayout;
        CardView loginForm_LinearLayout;

        ImageView splashscreen_lefticon;
        ImageView splashscreen_bottomicon;
        ImageView loginForm_usernameIconIV;
        ImageView loginForm_passwordIconIV;

        EditText loginForm_ETUsername;
        EditText loginForm_ETPassword;

        Button loginForm_BtnLogin;
        TextView loginForm_TVForgotPassword;
        ProgressBar m_progress;

        #region Icon Image

        /// <summary>
        /// Hex colour string parsed by AndroidUtility and applied as a tint to both input icons.
        /// </summary>
        string m_iconColorFilter = "#D9D9D9";

        #endregion Icon Image

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Applied before SetContentView so the inflated layout uses the login theme instead of
            // the splash theme named in the Activity attribute.
            SetTheme(Resource.Style.OasisTheme_Splash_Login);
            SetContentView(Resource.Layout.LoginForm);

			// Phones are locked to portrait; other devices keep free rotation.
			if (Utility.GetUserInterfaceIdiomIsPhone())
            {
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }
            loginForm_LinearLayout = FindViewById<CardView>(Resource.Id.loginForm_LinearLayout);
            loginForm_AllLayout = FindViewById<LinearLayout>(Resource.Id.loginForm_AllLayout);

            //Icon ImageView
            splashscreen_lefticon = FindViewById<ImageView>(Resource.Id.clientIconIV);
            splashscreen_bottomicon = FindViewById<ImageView>(Resource.Id.clientIconBottomIV);
            loginForm_usernameIconIV = FindViewById<ImageView>(Resource.Id.loginForm_IVUsernameIcon);
            loginForm_usernameIconIV.SetColorFilter(AndroidUtility.ParseHexStringToColor(m_iconColorFilter));
            loginForm_usernameIconIV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginInfoPromptBackgroundColor));
            loginForm_passwordIconIV = FindViewById<ImageView>(Resource.Id.loginForm_IVPasswordIcon);
            loginForm_passwordIconIV.SetColorFilter(AndroidUtility.ParseHexStringToColor(m_iconColorFilter));
            loginForm_passwordIconIV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginInfoPromptBackgroundColor));

            //EditText
            loginForm_ETUsername = FindViewById<EditText>(Resource.Id.loginForm_ETUsername);
            loginForm_ETUsername.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginIslandBackgroundColor));
            loginForm_ETPassword = FindViewById<EditText>(Resource.Id.loginForm_ETPassword);
            loginForm_ETPassword.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginIslandBackgroundColor));

            //Button
            loginForm_BtnLogin = FindViewById<Button>(Resource.Id.loginForm_BtnLogin);
            loginForm_BtnLogin.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginButtonBackgroundColor));

            //TextView
            loginForm_TVForgotPassword = FindViewById<TextView>(Resource.Id.loginForm_TVForgotPassword);
            loginForm_TVForgotPassword.SetTextColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.ForgotPasswordTextColor));

            if (string.IsNullOrEmpty(AppConfig.PasswordRecoveryURL) || string.IsNullOrWhiteSpace(AppConfig.PasswordRecoveryURL))
            {
                loginForm_TVForgotPassword.Visibility = ViewStates.Invisible;
            }
            else
            {
                loginForm_TVForgotPassword.Visibility = ViewStates.Visible;
            }

			loginForm_BtnLogin.Text = LanguageManager.LocalizedWord.ExtractZip;
            // Removing before adding keeps the handler from being attached twice to the same
            // button.
            loginForm_BtnLogin.Click -= LoginForm_BtnLogin_Click;
            loginForm_BtnLogin.Click += LoginForm_BtnLogin_Click;

            // Whatever the recovery URL check chose, the link ends up hidden here, together with
            // the username and password card. Only the icons, the button and the progress bar stay
            // visible.
            loginForm_TVForgotPassword.Visibility = ViewStates.Gone;
            loginForm_LinearLayout.Visibility = ViewStates.Gone;

            // A determinate bar on a 0 to 100 scale, added at the end of the outer layout and
            // shown only while extracting.
            m_progress = new ProgressBar(this);
            m_progress.Indeterminate = false;
            m_progress.Max = 100;
            m_progress.Progress = 0;
            m_progress.Visibility = ViewStates.Gone;
            LinearLayout.LayoutParams _reportFilingPresentationLayoutParams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent,
                LinearLayout.LayoutParams.WrapContent);

            m_progress.LayoutParameters = _reportFilingPresentationLayoutParams;
            loginForm_AllLayout.AddView(m_progress);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Declared async void, so no caller sees its exceptions. The catch below logs them, and
        /// after the await the finally hides the bar again.
        /// </summary>
        async void LoginForm_BtnLogin_Click(object sender, EventArgs e)
        {
            m_progress.Visibility = ViewStates.Visible;
            Utility.ProgressHandler _progressHandler = null;
            bool _overwrite = true;
            // Both paths are resolved by FileUtility from relative Library paths; the archive name
            // is fixed.
            string _sourceZipPath = FileUtility.GetAbsoluteFilePath(Path.Combine("Library", "Application Support", "ActivityAssetPackage_Full_713.zip"));
            string _destinationDirectoryPath = FileUtility.GetAbsoluteFilePath(Path.Combine("Library", "Application Support", "ExtractTest"));
            FileUtility.EnsureDirectoryExist(_destinationDirectoryPath); // delete previous content

            try
            {
                // Moves the blocking Java zip reads off the UI thread; progress comes back through
                // UpdateProgressView.
                await Task.Run(async () => {
                    await ExtractZipProcess(_overwrite, _sourceZipPath, _destinationDirectoryPath);
                });
            }
            catch (Exception _exception)
            {
                Debug.WriteLine(_exception);
            }
            finally
            {
                m_progress.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Writes every entry of the archive under the destination folder and returns the fraction
        /// of entries handled, which is 1 when the loop finishes normally. Entries are processed in
        /// archive order, and all of them share one 32 KB buffer.
        /// </summary>
        private async Task<float> ExtractZipProcess(bool aOverwrite, string aSourceZipPath, string aDestinationDirectoryPath) {
            using (var _zip = new ZipFile (aSourceZipPath)) {
                Java.Util.IEnumeration _enumerator = _zip.Entries ();
                byte[] _buffer = new byte[32 * 1024];
                // The entry count serves as the progress denominator; directory entries count the
                // same as files.
                int _zipEntryTotal = _zip.Size ();
                int _zipEntryProcessed = 0;
                string _destinationFullPath = Path.GetFullPath (aDestinationDirectoryPath);
                // The trailing separator stops a sibling folder that shares the prefix from
                // passing the check. With the destination /x/ExtractTest/, an entry resolving to
                // /x/ExtractTest2/a fails StartsWith.
                if (!_destinationFullPath.EndsWith (Path.DirectorySeparatorChar.ToString (), StringComparison.Ordinal)) {
                    _destinationFullPath += Path.DirectorySeparatorChar;
                }

                while (_enumerator.HasMoreElements) {
                    ZipEntry _entry = (ZipEntry)_enumerator.NextElement ();
                    string _entryTargetSavePath = Path.Combine (aDestinationDirectoryPath, _entry.Name);
                    string _entryFullPath = Path.GetFullPath (_entryTargetSavePath);

                    // An entry passes if its normalized path lies inside the destination or is the
                    // destination itself. Example: ../evil resolves to /x/evil and throws, while
                    // an entry resolving to /x/ExtractTest matches through the second test.
                    if (!_entryFullPath.StartsWith (_destinationFullPath, StringComparison.Ordinal)
                        && !string.Equals (_entryFullPath + Path.DirectorySeparatorChar, _destinationFullPath, StringComparison.Ordinal)) {
                        throw new Exception (string.Format ("Zip entry [{0}] is outside of target directory", _entry.Name));
                    }

                    if (_entry.IsDirectory) {
                        FileUtility.EnsureDirectoryExist (_entryTargetSavePath);
                    }
                    else {
                        // With aOverwrite true, an existing file is deleted first. Otherwise the
                        // whole extraction stops at the first clash, and entries already written
                        // stay in place.
                        if (File.Exists (_entryTargetSavePath)) {
                            if (aOverwrite) {
                                File.Delete (_entryTargetSavePath);
                            }
                            else {
                                throw new Exception (string.Format ("File already exist on target path [{0}]", _entryTargetSavePath));
                            }
                        }

                        // Parent folders are created even when no directory entry for them came
                        // earlier in the archive.
                        FileUtility.EnsureDirectoryExist (Path.GetDirectoryName (_entryTargetSavePath));

                        using (var _inputStream = _zip.GetInputStream (_entry)) {
                            using (var _outputStream = new Java.IO.FileOutputStream (_entryTargetSavePath)) {
                                bool _continueToRead = true;

                                while (_continueToRead) {
                                    int _bytesRead = _inputStream.Read (_buffer, 0, _buffer.Length);

                                    if (_bytesRead == 0) {
                                        _continueToRead = false;
                                    }
                                    else {
                                        _outputStream.Write (_buffer, 0, _bytesRead);
                                    }
                                }
                            }
                        }
                    }

                    _zipEntryProcessed++;

                    // Example: after the 3rd of 12 entries this reports 0.25, which the bar shows
                    // as 25.
                    UpdateProgressView ((float)_zipEntryProcessed / (float)_zipEntryTotal);
                }

                return (float)_zipEntryProcessed / (float)_zipEntryTotal;
            }
        }

        /// <summary>
        /// Called from the worker task, so the bar is changed only inside the main-thread callback.
        /// The fraction is scaled to 0..100 and truncated, so 0.256 becomes 25.
        /// </summary>
        private void UpdateProgressView(float aNewProgress) {
            Utility.InvokeOnMainThread (() => {
                // SetProgress with animation exists from API 24; older versions set the value
                // directly.
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    m_progress.SetProgress((int)(aNewProgress * 100), true);
                }
                else
                {
                    m_progress.Progress = (int)(aNewProgress * 100);
                }
            });
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Dismisses any progress dialog shown through DialogUtility whenever the activity
            // state is saved.
            DialogUtility.DismissProgressDialog();
        }

        public override void OnBackPressed()
        {   
            base.OnBackPressed();
            // After the default back handling, the app goes to the login screen.
            NavigationUtility.NavigateToLoginScreen(true, true);
        }
    }
}
