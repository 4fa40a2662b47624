/*
 * Activity that shows the lines of a DebugLogFileViewModel in the DebugLogFileLayout and closes
 * through that view model. CreateViewModel takes the view model left on
 * AndroidStateActivity.Instance and clears that slot. OnCreate then reads colours, texts and log
 * lines from it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using MelviTec.ViewModel;
using Uri = Android.Net.Uri;

namespace MelviTec.DroidXCore
{
    [Activity(Label = "DebugLogFileView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DebugLogFileView : OasisAppCompatActivityBase
    {
        Android.Widget.ScrollView m_logsScrollView;
        Android.Widget.TextView m_logsTV;
        Android.Widget.Button m_closeBtn;
        Android.Widget.LinearLayout m_mainLayout;

        public MelviTec.ViewModel.DebugLogFileViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the crash flag is set, no layout is loaded and none of the views are wired.
            if (AndroidStateActivity.Instance.IsCrashEncounter)
                return;

            SetContentView(Resource.Layout.DebugLogFileLayout);

            m_mainLayout = FindViewById<Android.Widget.LinearLayout>(Resource.Id.mainLayout);
            // ViewModel must already be set here by CreateViewModel, or this line fails.
            m_mainLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BackgroundColor));

            m_logsScrollView = FindViewById<Android.Widget.ScrollView>(Resource.Id.logs_scrollview);

            m_logsTV = FindViewById<Android.Widget.TextView>(Resource.Id.logs_tv);

            m_closeBtn = FindViewById<Android.Widget.Button>(Resource.Id.close_btn);

            // Joins the lines with newlines, so ["a", "b"] gives "a\nb" and an empty list gives an
            // empty text.
            m_logsTV.Text = string.Join("\n", ViewModel.LogLines);

            m_closeBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnCloseColor));
            m_closeBtn.Text = ViewModel.Close;
            m_closeBtn.SetTextColor(Android.Graphics.Color.White);
            // The close behaviour lives in the view model's handler, not in this activity.
            m_closeBtn.Click += ViewModel.BtnCloseClicked;
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // The view model must be placed on AndroidStateActivity.Instance before this activity
            // starts, otherwise creation throws.
            if (AndroidStateActivity.Instance.DebugLogFileViewModel == null)
            {
                throw new Exception("Need DebugLogFileViewModel  to create DebugLogFileView");
            }

            ViewModel = AndroidStateActivity.Instance.DebugLogFileViewModel;
            // Clearing the slot means each handed-over view model is used by only one activity, so
            // showing the screen again needs a new one.
            AndroidStateActivity.Instance.DebugLogFileViewModel = null;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }
    }
}
