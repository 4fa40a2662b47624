using System;
using System.Collections.Generic;
using System.IO;

namespace MelviTec.ViewModel
{
    /// <summary>
    /// Builds the log line list once at construction; later writes to the log file are not picked
    /// up until a new instance is created.
    /// </summary>
    public class DebugLogFileViewModel
    {
        #region Color Constant

        private const string c_BackgroundColor = "#E6E6E6";
        private const string c_BlueColor = "#0080FF";

        #endregion

        #region Public Properties

        /// <summary>
        /// UIColor for Background color
        /// </summary>
        public string BackgroundColor { get; private set; }

        /// <summary>
        /// UIColor for close button
        /// </summary>
        public string BtnCloseColor { get; private set; }

        /// <summary>
        /// Gets or sets the log lines.
        /// </summary>
        /// <value>The log lines.</value>
        public List<string> LogLines { get; private set; }

        #endregion

        public string Close
        {
            get
            {
                return "Close";
            }
        }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MelviTec.ViewModel.DebugLogFileViewModel"/> class.
        /// </summary>
        public DebugLogFileViewModel()
        {
            BackgroundColor = c_BackgroundColor;
            BtnCloseColor = c_BlueColor;

            LogLines = new List<string>();
            // Reads the whole file synchronously in the constructor, so a large log delays showing
            // the screen; each line keeps its order and becomes one list entry.
            string filePath = Logger.DebugFilePath;
            if (File.Exists(filePath))
            {
                using (StreamReader file = new StreamReader(filePath))
                {
                    string line = file.ReadLine();
                    while (line != null)
                    {
                        LogLines.Add(line);
                        line = file.ReadLine();
                    }
                }
            }
            else
            {
                // A missing file still yields one line, so the view never shows an empty list just
                // because no log was written yet.
                LogLines.Add("Log File does not exist!");
            }
        }

        #endregion

        #region Button Handling

        /// <summary>
        /// Handles the close button clicked event.
        /// </summary>
        /// <param name="sender">S ender.</param>
        /// <param name="e">E.</param>
        public void BtnCloseClicked(object sender, EventArgs e)
        {
            // Dismisses with animation and no completion callback.
            NavigationUtility.DismissCurrentController(true, null);
        }

        #endregion
    }
}
