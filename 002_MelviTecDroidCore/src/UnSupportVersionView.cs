/*
 * Blocks use of the app when its version is no longer supported, showing a title, an instruction
 * and an upgrade button. Texts, colours and the store link come from a view model taken from
 * AndroidStateActivity.Instance in CreateViewModel. The slot is cleared right after, so each
 * stored model feeds one activity. The button opens the link as a new task; if no app can open it,
 * the button falls back to the store's web page for this package. The button is hidden when there
 * is no link.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using MelviTec.Shared;
using MelviTec.StandardCore;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Documentation: To allow user to upgrade for unsupported version
    /// </summary>
    /// <remarks>
    ///     <list type="table">
    ///         <listheader>
    ///             <name>Variable name</name>
    ///             <do>Shortform data type</do>
    ///             <description>Description.</description>
    ///         </listheader>
    ///         <item>
    ///             <name>m_rootLayout</name>
    ///             <do>Wt[]</do>
    ///             <description>Main layout for this screen.</description>
    ///         </item>
    ///         <item>
    ///             <name>m_titleUnsupported_tv</name>
    ///             <do>Wt[]</do>
    ///             <description>Title for unsupported version.</description>
    ///         </item>
    ///         <item>
    ///             <name>m_instructionUnsupported_tv</name>
    ///             <do>Wt[]</do>
    ///             <description>Instruction for unsupported version.</description>
    ///         </item>
    ///         <item>
    ///             <name>m_upgrade_btn</name>
    ///             <do>Wt[]</do>
    ///             <description>Upgrade Button to upgrade app.</description>
    ///         </item>
    ///         <item>
    ///             <name>ViewModel</name>
    ///             <do>Mt[]</do>
    ///             <description>ViewModel for this screen.</description>
    ///         </item>
    ///     </list>
    /// </remarks>
    [Activity(Label = "UnSupportVersionView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class UnSupportVersionView : OasisAppCompatActivityBase
    {
        private LinearLayout m_rootLayout;
        private TextView m_titleUnsupported_tv;
        private TextView m_instructionUnsupported_tv;
        private Button m_upgrade_btn;

        public UnsupportedVersionViewModel ViewModel { get; private set; }

        /// <summary>
        /// Reads ViewModel right after base.OnCreate, so CreateViewModel must have stored a model
        /// by then.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A flagged crash skips all layout and handler setup.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.UnSupportedVersionFragmentLayout);
                m_rootLayout = FindViewById<LinearLayout>(Resource.Id.rootLayout);
                m_titleUnsupported_tv = FindViewById<TextView>(Resource.Id.unsupported_title);
                m_instructionUnsupported_tv = FindViewById<TextView>(Resource.Id.unsupported_instruction);
                m_upgrade_btn = FindViewById<Button>(Resource.Id.upgrade_btn);
                m_rootLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BackgroundColor));
                m_titleUnsupported_tv.Text = this.ViewModel.UnsupportedTitle;
                // Text colours are fixed to white here, not read from the view model.
                m_titleUnsupported_tv.SetTextColor(Color.White);
                m_instructionUnsupported_tv.Text = this.ViewModel.UnsupportedInstruction;
                m_instructionUnsupported_tv.SetTextColor(Color.White);
                m_upgrade_btn.Text = this.ViewModel.UpgradeApp;
                m_upgrade_btn.SetTextColor(Color.White);
                m_upgrade_btn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnUpgradeBackgroundColor));
                m_upgrade_btn.Click += btnUpgrade_Clicked;
                // A null or empty link leaves nothing to open, so the button is removed from the
                // layout (Gone frees its space, unlike Invisible).
                if (string.IsNullOrEmpty(ViewModel.AppLink))
                    m_upgrade_btn.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        /// <summary>
        /// Unlike the other screens, there is no null check here: whatever the slot holds is taken
        /// as is.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            this.ViewModel = AndroidStateActivity.Instance.UnsupportedVersionViewModel;
            // Clearing means the next unsupported-version screen needs a newly stored model.
            AndroidStateActivity.Instance.UnsupportedVersionViewModel = null;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }


        /// <summary>
        /// Adds nothing to the default back behaviour.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        private void btnUpgrade_Clicked(object sender, EventArgs e)
        {
            // The link is parsed exactly as the view model gives it.
            Android.Net.Uri u = Android.Net.Uri.Parse(this.ViewModel.AppLink);
            Intent i = new Intent(Intent.ActionView, u);
            // NoHistory keeps the opened screen from staying in the back stack once the user
            // leaves it.
            i.AddFlags(ActivityFlags.NoHistory);
            // NewDocument together with MultipleTask makes the store open as its own task on every
            // tap.
            i.AddFlags(ActivityFlags.NewDocument);
            i.AddFlags(ActivityFlags.MultipleTask);
            // Only ActivityNotFoundException is caught, which is thrown when no installed app
            // handles the link. The fallback rebuilds a store web address from this app's package
            // name.
            try
            {
                // Started from the app's current activity rather than directly from this one.
                AppDelegateBase.CurrentActivity.StartActivity(i);
            }
            catch (ActivityNotFoundException)
            {
                //When google store app not exist (eg Huawei phone), simply navigate to link in web browser
                AppDelegateBase.CurrentActivity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + Android.App.Application.Context.PackageName)));
            }
        }
    }
}
