/*
 * Shows a read-only screen of debug log lines and a close button. Its texts, colours and lines
 * come from a view model that another screen leaves in the shared AndroidStateActivity.Instance
 * slot. CreateViewModel takes that model out of the slot and clears it. OnCreate then builds the
 * screen from the model. The close button's click goes straight to the view model. When a crash
 * has been flagged, OnCreate sets no layout at all.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MelviTec.ViewModel;
using Android.Graphics;
using MelviTec.StandardCore;
using MelviTec.Shared;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Documentation: To show log and view log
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
    ///             <name>m_logsScrollView </name>
    ///             <do>Wt[]</do>
    ///             <description>ScrollView to scroll each line of log.</description>
    ///         </item>
    ///         <item>
    ///             <name>m_logsTV</name>
    ///             <do>Wt[]</do>
    ///             <description>TextView to view log.</description>
    ///         </item>
    ///         <item>
    ///             <name>m_closeBtn</name>
    ///             <do>Wt[]</do>
    ///             <description>Button to dismiss screen.</description>
    ///         </item>
    ///         <item>
    ///             <name>ViewModel</name>
    ///             <do>Mt[]</do>
    ///             <description>ViewModel of this screen.</description>
    ///         </item>
    ///     </list>
    /// </remarks>
    [Activity(Label = "DebugLogFileView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class DebugLogFileView : OasisAppCompatActivityBase
    {
        private ScrollView m_logsScrollView;
        private TextView m_logsTV;
        private Button m_closeBtn;

        private LinearLayout m_mainLayout;

        public DebugLogFileViewModel ViewModel { get; private set; }

        /// <summary>
        /// Reads ViewModel as soon as base.OnCreate returns, so the view model must already be set
        /// by CreateViewModel at that point.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When a crash is flagged, no layout is set, no views are looked up and no handlers
            // are attached.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.DebugLogFileLayout);
                m_mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);

                // Colours are kept as hex strings in the view model and turned into Android
                // colours here.
                m_mainLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BackgroundColor));
                m_logsScrollView = FindViewById<ScrollView>(Resource.Id.logs_scrollview);
                m_logsTV = FindViewById<TextView>(Resource.Id.logs_tv);
                m_closeBtn = FindViewById<Button>(Resource.Id.close_btn);
                // Joins the lines with newlines, so ["a", "b"] becomes "a\nb" and an empty list
                // gives an empty text. The TextView sits inside the ScrollView, so long logs
                // scroll.
                m_logsTV.Text = String.Join("\n", ViewModel.LogLines);
                m_closeBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnCloseColor));
                m_closeBtn.Text = this.ViewModel.Close;
                m_closeBtn.SetTextColor(Color.White);


                // The close action lives in the view model; the activity only forwards the click.
                m_closeBtn.Click += ViewModel.BtnCloseClicked;
            }
        }

        /// <summary>
        /// Takes the view model once from the shared slot.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            if (AndroidStateActivity.Instance.DebugLogFileViewModel != null)
            {
                ViewModel = AndroidStateActivity.Instance.DebugLogFileViewModel;
                // Clearing the slot means each stored model feeds only one activity, and the next
                // one needs a fresh model.
                AndroidStateActivity.Instance.DebugLogFileViewModel = null;
            }
            else
            {
                // Without a prepared model the screen cannot be built, so creation fails instead
                // of showing an empty screen.
                throw new Exception("Need DebugLogFileViewModel  to create DebugLogFileView");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }
    }
}
