/*
 * Shows one downloadable learning asset and hands its file to whichever installed app can open it.
 * CreateViewModel takes the asset and the user learning activity from the shared
 * AndroidStateActivity instance, builds the view model and subscribes to its download events.
 * OnCreate builds a small layout in code and a progress overlay. OnResume shows that overlay and
 * opens the asset at once if its file is already on the device. Otherwise the overlay stays until
 * the view model reports a finished download, which opens the asset, or a failure, which hides the
 * overlay; a redownload event shows it again.
 */
using System;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using Android.Graphics;
using Android.Webkit;
using Android.Content;
using Java.IO;
using Android.Net;

using AndroidX.AppCompat.Widget;

using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using AndroidX.Core.Content;
using Android.Util;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Because ConfigurationChanges is set, rotation and screen size changes do not recreate the
    /// activity, so the views and overlay built in OnCreate are kept.
    /// </summary>
    [Activity(Label = "DownloadableAssetDetailView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DownloadableAssetDetailView : OasisAppCompatActivityBase
    {
        public DownloadableAssetDetailViewModel ViewModel { get; private set; }

        private LinearLayout layoutMainLayout;
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        private RelativeLayout layoutReload;

        private CustomOverlayView vwOverlayView;
        private ProgressOverlayView vwProgressOverlayView;

        /// <summary>
        /// Set once in CreateViewModel and read by OnResume to check whether the asset is already
        /// on disk.
        /// </summary>
        private LearningActivityAsset SelectedData { get; set; }
        private UserLearningActivity CurrentUserLearningActivity { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // ViewModel.Title is read below, so the view model must exist by the time
            // base.OnCreate returns.
            base.OnCreate(savedInstanceState);

            // When a crash has been flagged nothing is built here, and OnResume skips its work
            // under the same check.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                layoutMainLayout = new LinearLayout(this);
                layoutMainLayout.Id = View.GenerateViewId();
                layoutMainLayout.Orientation = Android.Widget.Orientation.Vertical;
                this.SetContentView(layoutMainLayout);

                toolbar = new AndroidX.AppCompat.Widget.Toolbar(this);
                toolbar.Id = Resource.Id.toolbar;
                layoutMainLayout.AddView(toolbar);
                SetSupportActionBar(toolbar);
                SupportActionBar.Title = ViewModel.Title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
             
                // layoutReload fills all the space under the toolbar; nothing is added to it here.
                layoutReload = new RelativeLayout(this);
                layoutReload.Id = View.GenerateViewId();
                layoutReload.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                layoutMainLayout.AddView(layoutReload);

                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(this);
                }

                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(this, DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground);
                }

                FrameLayout.LayoutParams progressViewLayoutParams = new FrameLayout.LayoutParams(ActionBar.LayoutParams.MatchParent, ActionBar.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = progressViewLayoutParams;
                // The progress view becomes the overlay's island, so ShowOverlay puts a full-size,
                // semi-transparent loading view over the activity.
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            if (
            AndroidStateActivity.Instance.LearningActivityAsset != null
            && AndroidStateActivity.Instance.UserLearningActivity != null
            )
            {
                // Both values are used only once: they are kept in fields and the shared slots are
                // then set to null, so a later screen cannot pick up the same pair.
                SelectedData = AndroidStateActivity.Instance.LearningActivityAsset;
                CurrentUserLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;
                ViewModel = new DownloadableAssetDetailViewModel(SelectedData, CurrentUserLearningActivity);
                // These three subscriptions are removed again in OnDestroy.
                ViewModel.AssetDownloadFinished += HandleAssetDownloadFinished;
                ViewModel.AssetDownloadFailed += HandleAssetDownloadFailed;
                ViewModel.AssetRedownloadEvent += HandleAssetRedownloadownloadEvent;

                AndroidStateActivity.Instance.LearningActivityAsset = null;
                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else
            {
                // Opening this activity without both shared values set fails here.
                throw new Exception("Need LearningActivityAsset, UserLearningActivity  to create DownloadableAssetDetailViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // The overlay goes up first; if the file is not there yet, it stays until one of
                // the download events arrives.
                vwOverlayView.ShowOverlay(this);

                // An AssetPath that resolves to an existing absolute file opens at once, while an
                // empty path or a missing file leaves only the overlay.
                if (!string.IsNullOrEmpty(SelectedData.AssetPath) && FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(SelectedData.AssetPath)))
                {
                    OpenAsset(SelectedData);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.AssetDownloadFinished -= HandleAssetDownloadFinished;
            ViewModel.AssetDownloadFailed -= HandleAssetDownloadFailed;
            ViewModel.AssetRedownloadEvent -= HandleAssetRedownloadownloadEvent;
            ViewModel.UnsubcribeAllEvent();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow, enabled in OnCreate, acts like the system back button.
            if (item.ItemId == Android.Resource.Id.Home)//back button
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        private void HandleAssetDownloadFinished(object sender, DownloadableAssetDetailViewModel.FinishDownloadEventArgs e)
        {
            // Each handler posts its work to the main thread because it touches views.
            Utility.InvokeOnMainThread(() =>
            {
                OpenAsset(e.FinishDownloadedAsset);
            });
        }

        private void HandleAssetDownloadFailed(object sender, EventArgs e)
        {
            Utility.InvokeOnMainThread(() =>
            {
                vwOverlayView.DismissOverlay();
            });
        }

        private void HandleAssetRedownloadownloadEvent(object sender, EventArgs e)
        {
            Utility.InvokeOnMainThread(() =>
            {
                vwOverlayView.ShowOverlay(this);
            });
        }

        /// <summary>
        /// Dismisses the overlay, then, if the asset file exists, starts an ACTION_VIEW intent for
        /// it and finishes this activity; with no file, only the overlay is removed.
        /// </summary>
        void OpenAsset(LearningActivityAsset aCurrentAsset)
        {
            try
            {

                vwOverlayView.DismissOverlay();

                if (!string.IsNullOrEmpty(aCurrentAsset.AssetPath) && FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(aCurrentAsset.AssetPath)))
                {
                    Intent intentPickFile = new Intent(Intent.ActionView);
                    File file = new File(FileUtility.GetAbsoluteFilePath(aCurrentAsset.AssetPath));

                    // The file is shared as a content URI from the FileProvider whose authority is
                    // the package name plus ".fileProvider", not as a file path; FileProvider
                    // accepts only an authority that matches a declared provider.
                    Android.Net.Uri uri = FileProvider.GetUriForFile(this.ApplicationContext, this.Application.ApplicationContext.PackageName + ".fileProvider", file); 

                    // The MIME type comes from the URI's extension, for example ".pdf" gives
                    // "application/pdf", so Android looks for an app that handles that type.
                    String mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(uri.ToString()));
                    intentPickFile.SetDataAndType(uri, mimeType);


                    // NoHistory keeps the viewer out of the back stack once the user leaves it,
                    // and the grant flags let the receiving app read and write through the content
                    // URI.
                    intentPickFile.AddFlags(ActivityFlags.NoHistory | ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                    StartActivity(intentPickFile);
                    // Finishing here means that returning from the viewer does not show this
                    // screen again.
                    Finish();
                }
            }
            catch (ActivityNotFoundException)
            {
                // StartActivity throws this when no installed app handles the type; the user is
                // told, and the current screen is dismissed after OK.
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Information, LanguageManager.LocalizedInstruction.ThereNoActivityThatSupportThisFile, LanguageManager.LocalizedButton.OK, () =>
                {
                    NavigationUtility.DismissCurrentController(true);
                });

            }
            catch (Exception z)
            {
                // Any other error is only logged; the overlay has already been dismissed.
                System.Console.WriteLine("Exception:" + z);
            }
        }
    }
}
