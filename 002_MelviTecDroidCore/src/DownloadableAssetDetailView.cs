/*
 * Opens one downloadable learning asset in an external viewer app. CreateViewModel takes the asset
 * and user activity handed over through AndroidStateActivity, clears that handoff and subscribes
 * to three view model events. OnResume shows a blocking overlay and, when the asset's file is
 * already on disk, passes it straight to OpenAsset. Otherwise the overlay stays up until a view
 * model event either opens the finished asset or hides the overlay. OpenAsset turns the file into
 * a FileProvider content URI, launches a view intent for its MIME type and finishes this activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AuditApp.Android;
using Newtonsoft.Json;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Unity.Attributes;
using static MelviTec.DroidCore.DialogUtility;
using Android.Net;
using Android.Support.V4.Content;
using Java.IO;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Listing Orientation and ScreenSize in ConfigurationChanges means rotation does not recreate
    /// the activity, so the view model and its event subscriptions survive it.
    /// </summary>
    [Activity(Label = "DownloadableAssetDetailView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DownloadableAssetDetailView : OasisAppCompatActivityBase
    {
        #region Fields and Properties
        private LinearLayout layoutMainLayout;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private RelativeLayout layoutReload;
        private CustomOverlayView vwOverlayView;
        private ProgressOverlayView vwProgressOverlayView;

        /// <summary>
        /// Set only in CreateViewModel, and read by OnCreate for the toolbar title.
        /// </summary>
        public DownloadableAssetDetailViewModel ViewModel { get; private set; }

        /// <summary>
        /// The asset OnResume checks on disk, so it must be filled by CreateViewModel before the
        /// activity resumes.
        /// </summary>
        private LearningActivityAsset SelectedData{ get; set;}
        private UserLearningActivity CurrentUserLearningActivity { get;  set;}

        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When the crash flag is set, no views are built; OnResume checks the same flag, so it
            // never touches the overlay that was never created.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                //Layout
                layoutMainLayout = new LinearLayout(this);
                layoutMainLayout.Id = View.GenerateViewId();
                layoutMainLayout.Orientation = Android.Widget.Orientation.Vertical;
                SetContentView(layoutMainLayout);

                //Toolbar
                toolbar = new Android.Support.V7.Widget.Toolbar(this);
                toolbar.Id = Resource.Id.toolbar;
                layoutMainLayout.AddView(toolbar);
                SetSupportActionBar(toolbar);
                // Reads ViewModel.Title, so the view model must already exist when this line runs.
                SupportActionBar.Title = ViewModel.Title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                layoutReload = new RelativeLayout(this);
                layoutReload.Id = View.GenerateViewId();
                layoutReload.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                layoutMainLayout.AddView(layoutReload);

                if (vwOverlayView == null)
                {  //Setup Progress Overlay
                    vwOverlayView = new CustomOverlayView(this);
                }
                if (vwProgressOverlayView == null)
                {  //Setup Progress Overlay
                    vwProgressOverlayView = new ProgressOverlayView(this, LoadingProgressOverlayStyle.LoadingProgres);
                }

                FrameLayout.LayoutParams progressOverlayViewLayoutParam = new FrameLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = progressOverlayViewLayoutParam;

                // The progress view is sized to fill its parent and is given to the overlay as its
                // island; ShowOverlay and DismissOverlay below only act on vwOverlayView.
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // Both handoff values must be present; if either is missing, the view model is not
            // built and an exception is thrown instead.
            if(AndroidStateActivity.Instance.LearningActivityAsset != null && AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                SelectedData = AndroidStateActivity.Instance.LearningActivityAsset;
                CurrentUserLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;
                ViewModel = new DownloadableAssetDetailViewModel(SelectedData,CurrentUserLearningActivity);

                ViewModel.AssetDownloadFinished += HandleAssetDownloadFinished;
                ViewModel.AssetDownloadFailed += HandleAssetDownloadFailed;
                ViewModel.AssetRedownloadEvent += HandleAssetRedownloadownloadEvent;

                // The handoff is cleared once used, so a later screen cannot pick up this asset;
                // if CreateViewModel ran again without a new handoff, it would throw.
                AndroidStateActivity.Instance.LearningActivityAsset = null;
                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else
            {
                throw new Exception("Need LearningActivityAsset, UserLearningActivity  to create DownloadableAssetDetailViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // The overlay blocks the screen while the file is checked or fetched, and
                // OpenAsset or the failure handler hides it.
                vwOverlayView.ShowOverlay(this);
                //Check File Existed
                if (!string.IsNullOrEmpty(SelectedData.AssetPath) && FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(SelectedData.AssetPath)))
                {
                    //Open File
                    OpenAsset(SelectedData);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Detaching these handlers stops the view model from calling back into a destroyed
            // activity; UnsubcribeAllEvent then runs the view model's own cleanup.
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
            // Home is the up arrow enabled in OnCreate, and it is handled like the back button.
            if (item.ItemId == Android.Resource.Id.Home)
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

        private void HandleAssetDownloadFinished(object sender,DownloadableAssetDetailViewModel.FinishDownloadEventArgs e)
        {
            // The event handlers marshal to the main thread because they touch views and start
            // activities.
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

        /// <summary>
        /// A redownload raises the overlay again, and it stays until the next finished or failed
        /// event.
        /// </summary>
        private void HandleAssetRedownloadownloadEvent(object sender, EventArgs e)
        {
            Utility.InvokeOnMainThread(() =>
            {
                vwOverlayView.ShowOverlay(this);
            });
        }


        private void OpenAsset(LearningActivityAsset aCurrentAsset)
        {
            try
            {
                // The overlay is hidden first, so a missing file leaves this activity open with
                // nothing showing over it.
                vwOverlayView.DismissOverlay();
                if (!string.IsNullOrEmpty(aCurrentAsset.AssetPath) && FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(aCurrentAsset.AssetPath)))
                {
                    Intent fileViewIntent = new Intent(Android.Content.Intent.ActionView);

                    File currentFile = new Java.IO.File(FileUtility.GetAbsoluteFilePath(aCurrentAsset.AssetPath));
                    Android.Net.Uri currentFileUri;

                    // The authority is the package name plus ".fileProvider", which must match the
                    // "${applicationId}.fileProvider" authority declared on OasisFileProvider, or
                    // GetUriForFile fails.
                    currentFileUri = FileProvider.GetUriForFile(ApplicationContext,
                        ApplicationContext.PackageName + ".fileProvider",currentFile);

                    // For a URI ending in "/notes.pdf", the extension is "pdf" and the MIME type
                    // is "application/pdf"; an unknown extension yields a null type.
                    string fileExtension = MimeTypeMap.GetFileExtensionFromUrl(currentFileUri.ToString());
                    string fileMimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileExtension);

                    fileViewIntent.SetDataAndType(currentFileUri, fileMimeType);
                    // The grant flags let the viewer app read and write the file through the
                    // content URI, since the provider itself is not exported.
                    fileViewIntent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);

                    StartActivity(fileViewIntent);
                    // Finishing here means returning from the viewer does not land back on this
                    // screen.
                    Finish();
                }
            }
            catch (ActivityNotFoundException)
            {
                //There is no Apps That Support
                DialogUtility.ShowAlertDialog(
                    LanguageManager.LocalizedWord.Information,
                    LanguageManager.LocalizedInstruction.ThereNoActivityThatSupportThisFile,
                    LanguageManager.LocalizedButton.OK, () =>
                        {
                            // Pressing OK dismisses the current screen, because no app can show
                            // the file.
                            NavigationUtility.DismissCurrentController(true);
                        });
            }
            catch (Exception ex)
            {
                // Any other failure is only logged, and the overlay has already been dismissed.
                Console.WriteLine("Exception:"+ex);
            }

            
        }

    }
}
