using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using MelviTec.Shared;
using MelviTec.ViewModel;


namespace MelviTec.DroidCore
{
    /// <summary>
    /// Documentation: To allow user to  upgrade app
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
    ///             <name>m_rootLayout</name>
    ///             <do>Wt[]</do>
    ///             <description>Main layout for this screen.</description>
    ///         </item>
    ///         <item>
    ///             <name>m_titleUnsupported_tv </name>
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
    public class UnsupportedVersionDialogFragment : Android.App.DialogFragment
    {
        private LinearLayout m_rootLayout;
        private TextView m_titleUnsupported_tv;
        private TextView m_instructionUnsupported_tv;
        private Button m_upgrade_btn;

        public UnsupportedVersionViewModel ViewModel { get; private set; }

        public UnsupportedVersionDialogFragment() { }

        /// <summary>
        /// Builds the fragment with no arguments; everything it shows comes from the shared view
        /// model read in OnViewCreated.
        /// </summary>
        public static UnsupportedVersionDialogFragment newInstance()
        {
            var f = new UnsupportedVersionDialogFragment();
            return f;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflates without attaching to the container, as a fragment view must be, since the
            // fragment manager adds it.
            return inflater.Inflate(Resource.Layout.UnSupportedVersionFragmentLayout, container, false);
        }

        /// <summary>
        /// Documentation: To prepare view
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Reads the shared view model without clearing it, unlike the activity, so that
            // activity can still take it; a null here throws on the colour lookup below.
            ViewModel = AndroidStateActivity.Instance.UnsupportedVersionViewModel;
            m_rootLayout = view.FindViewById<LinearLayout>(Resource.Id.rootLayout);
            m_titleUnsupported_tv = view.FindViewById<TextView>(Resource.Id.unsupported_title);
            m_instructionUnsupported_tv = view.FindViewById<TextView>(Resource.Id.unsupported_instruction);
            m_upgrade_btn = view.FindViewById<Button>(Resource.Id.upgrade_btn);

            m_rootLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BackgroundColor));
            m_titleUnsupported_tv.Text = this.ViewModel.UnsupportedTitle;
            m_instructionUnsupported_tv.Text = this.ViewModel.UnsupportedInstruction;
            m_upgrade_btn.Text = this.ViewModel.UpgradeApp;
            m_upgrade_btn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BtnUpgradeBackgroundColor));
            m_upgrade_btn.Click += btnUpgrade_Clicked;
            // With no link there is nothing to open, so the button is removed from the layout.
            if (string.IsNullOrEmpty(this.ViewModel.AppLink))
                m_upgrade_btn.Visibility = ViewStates.Gone;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Opens the store link as its own task, kept out of the back stack; if nothing handles it,
        /// the store's web page for this app.
        /// </summary>
        private void btnUpgrade_Clicked(object sender, System.EventArgs e)
        {
            Intent i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(this.ViewModel.AppLink));
            i.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument | ActivityFlags.MultipleTask);
            try
            {
                Activity.StartActivity(i);
            }
            catch (ActivityNotFoundException)
            {
                Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + Activity.PackageName)));
            }
        }

    }
}
