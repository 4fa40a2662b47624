using System;
using System.Threading.Tasks;

namespace MelviTec.ViewModel
{
    /// <summary>
    /// Supplies colours and fixed English labels for the developer tools screen, plus the database
    /// upload action.
    /// </summary>
    public class DeveloperToolsViewModel
    {
        #region Color Constant

        private const string c_BackgroundColor = "#EDEDED";
        private const string c_BtnBlueColor = "#0080FF";
        private const string c_WhiteColor = "#FFFFFF";
        private const string c_DarkGrayColor = "#555555";

        #endregion

        /// <summary>
        /// Gets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        public string BackgroundColor { get; private set; }

        /// <summary>
        /// Gets the color of the button blue.
        /// </summary>
        /// <value>The color of the button blue.</value>
        public string BtnBlueColor { get; private set; }

        /// <summary>
        /// Gets the color of the button show log title.
        /// </summary>
        /// <value>The color of the button show log title.</value>
        public string BtnShowLogTitleColor { get; private set; }

        /// <summary>
        /// Gets the color of the button upload log title.
        /// </summary>
        /// <value>The color of the button upload log title.</value>
        public string BtnUploadLogTitleColor { get; private set; }

        /// <summary>
        /// Gets the color of the button upload database title.
        /// </summary>
        /// <value>The color of the button upload database title.</value>
        public string BtnUploadDatabaseTitleColor { get; private set; }

        /// <summary>
        /// Gets the color of the button exit screen title.
        /// </summary>
        /// <value>The color of the button exit screen title.</value>
        public string BtnExitScreenTitleColor { get; private set; }

        /// <summary>
        /// Gets the color of the button upload log background.
        /// </summary>
        /// <value>The color of the button upload log background.</value>
        public string BtnUploadLogBackgroundColor { get; private set; }

        /// <summary>
        /// Gets the color of the button upload database background.
        /// </summary>
        /// <value>The color of the button upload database background.</value>
        public string BtnUploadDatabaseBackgroundColor { get; private set; }

        /// <summary>
        /// Gets the dark gray color.
        /// </summary>
        /// <value>The dark gray color.</value>
        public string DarkGrayColor { get; private set; }

        public string ShowDebugLogText
        {
            get
            {
                return "Show Debug Log";
            }
        }

        public string UploadDebugLogText
        {
            get
            {
                return "Upload Debug Log";
            }
        }

        public string BtnExitScreenText
        {
            get
            {
                return "Exit Interface";
            }
        }

        public string UploadingText
        {
            get
            {
                return "Uploading";
            }
        }

        public string UploadDatabaseText
        {
            get
            {
                return "Upload Database";
            }
        }

        /// <summary>
        /// Every button title is white, and both upload buttons use the same blue as the primary
        /// button colour.
        /// </summary>
        public DeveloperToolsViewModel()
        {
            BackgroundColor = c_BackgroundColor;
            BtnBlueColor = c_BtnBlueColor;
            BtnShowLogTitleColor = c_WhiteColor;
            BtnUploadLogTitleColor = c_WhiteColor;
            BtnUploadDatabaseTitleColor = c_WhiteColor;
            BtnExitScreenTitleColor = c_WhiteColor;
            BtnUploadDatabaseBackgroundColor = c_BtnBlueColor;
            DarkGrayColor = c_DarkGrayColor;
            BtnUploadLogBackgroundColor = c_BtnBlueColor;
        }

        public async Task<bool> BtnUploadDatabaseClicked()
        {
            // Starts as true and takes the push result; if the push throws, the exception comes
            // out of the awaited Task.Run instead of returning false.
            bool _isSuccessful = true;
            await Task.Run(async () =>
            {
                // Runs the push on a worker thread so the caller's thread is not blocked while the
                // database file is sent.
                _isSuccessful = await SyncManager.PushDatabaseFileToServer();
            });
            // Read after the await, so it holds the value the push returned.
            return _isSuccessful;
        }
    }
}
