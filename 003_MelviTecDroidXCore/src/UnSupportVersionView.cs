/*
 * Shows a full-screen notice that the installed app version is unsupported. Its title,
 * instructions and colors come from a view model that another screen leaves in
 * AndroidStateActivity.Instance. The view model is taken once in CreateViewModel, and the shared
 * slot is then cleared. An upgrade button opens the view model's app link and is hidden when no
 * link is provided.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    [Activity(Label = "UnSupportVersionView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenLayout |
                                                        Android.Content.PM.ConfigChanges.SmallestScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class UnSupportVersionView : OasisAppCompatActivityBase
    {
        public UnsupportedVersionViewModel ViewModel { get; private set; }

        LinearLayout m_rootLayout;
        TextView m_titleUnsupported_tv;
        TextView m_instructionUnsupported_tv;
        Button m_upgrade_btn;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.UnSupportedVersionFragmentLayout);
                m_rootLayout = FindViewById<LinearLayout>(Resource.Id.rootLayout);
                m_titleUnsupported_tv = FindViewById<TextView>(Resource.Id.unsupported_title);
                m_instructionUnsupported_tv = FindViewById<TextView>(Resource.Id.unsupported_instruction);
                m_upgrade_btn = FindViewById<Button>(Resource.Id.upgrade_btn);

                // The background and button colors arrive as hex strings and are parsed into
                // Android colors.
                m_rootLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BackgroundColor));
                m_titleUnsupported_tv.Text = ViewModel.UnsupportedTitle;
                m_titleUnsupported_tv.SetTextColor(Color.White);
                m_instructionUnsupported_tv.Text = ViewModel.UnsupportedInstruction;
                m_instructionUnsupported_tv.SetTextColor(Color.White);
                m_upgrade_btn.Text = ViewModel.UpgradeApp;
                m_upgrade_btn.SetTextColor(Color.White);
                m_upgrade_btn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnUpgradeBackgroundColor));
                m_upgrade_btn.Click += btnUpgrade_Clicked;
                // Hiding the button when the link is null or empty means the click handler below
                // runs only with a non-empty link.
                if (string.IsNullOrEmpty(ViewModel.AppLink))
                {
                    m_upgrade_btn.Visibility = ViewStates.Gone;
                }
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // The shared slot is cleared right after it is read, so the view model is handed to
            // one activity instance only.
            ViewModel = AndroidStateActivity.Instance.UnsupportedVersionViewModel;
            AndroidStateActivity.Instance.UnsupportedVersionViewModel = null;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        // React to the user tapping the back button in the title bar.
        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

		void btnUpgrade_Clicked(object sender,System.EventArgs e)
		{
            var uri = Android.Net.Uri.Parse(ViewModel.AppLink);

            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.SetData(uri);
            // NoHistory keeps the launched screen off the back stack. NewDocument together with
            // MultipleTask opens it as a separate task.
            intent.AddFlags(Android.Content.ActivityFlags.NoHistory |
                              Android.Content.ActivityFlags.NewDocument |
                              Android.Content.ActivityFlags.MultipleTask);
            try
            {
                AppDelegateBase.CurrentActivity.StartActivity(intent);
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                // When no installed app can handle the link, this fallback opens the Google Play
                // store page for this app's own package.
                AppDelegateBase.CurrentActivity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + Application.Context.PackageName)));
            }
		}
    }
}
