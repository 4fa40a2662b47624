/*
 * Shows a waiting screen while one learning activity's content downloads or loads, then opens that
 * activity once the download finishes. CreateViewModel takes the activity and the streaming flag
 * from the shared AndroidStateActivity instance and clears them. OnCreate then builds the whole
 * layout in code with a ConstraintSet, and LoadDownloadView subscribes to the
 * UserActivityDownloadManager for this activity and user. Progress, completion and failure events
 * from that manager drive UpdateProgressView, OpenDownloadedActivityView and a failure dialog,
 * with UI work posted to the main thread. A completion that arrives while the app is backgrounded
 * is remembered in m_isDownloadComplete and acted on in OnResume, and OnDestroy detaches the
 * handlers.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Support.Constraints;
using MelviTec;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// ScreenSize and Orientation are declared as handled config changes, so rotating the device
    /// does not destroy and recreate the activity, and the layout built in OnCreate and the
    /// download subscriptions survive rotation.
    /// </summary>
    [Activity(Label="ActivityDownloadView", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Theme="@style/OasisTheme.Activity")]
    public class ActivityDownloadView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// Built by CreateViewModel. OnCreate and most later methods read it, so it must be set
        /// before they run.
        /// </summary>
        public ActivityDownloadViewModel ViewModel { get; private set; }

        private FrameLayout layoutMainLayout;
        private ConstraintLayout vwDownloadIsland;
        private View vwCoverViewOverlay;
        private ImageView ivCourseCover;
        private TextView tvTitleActivity;
        /// <summary>
        /// Status line under the cover. OnCreate sets its first text, and UpdateProgressView
        /// replaces it with stage text while assets are streamed.
        /// </summary>
        private TextView tvLoadingContent;
        private TextView tvDownloadProgress;
        /// <summary>
        /// Runs from 0 to 1000, so a manager fraction of 0.4567 is shown as 456.
        /// </summary>
        private ProgressBar pbDownloadProgress;
        private Button btnBack;
        private Button btnCancel;
        
        /// <summary>
        /// Set by HandleActivityDownloadCompleted. OnResume checks it to open the activity when
        /// completion came while the app was in the background.
        /// </summary>
        private bool m_isDownloadComplete = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When a crash has been flagged, building the screen is skipped entirely; OnResume
            // makes the same check.
            if (AndroidStateActivity.Instance.IsCrashEncounter == true)
                return;
            
            // Keeps the display awake for as long as this screen is shown, so the device does not
            // sleep while progress is shown.
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);

            float realActivityHeight = AndroidUtility.GetCurrentDisplaySize(this).HeightPixels;
            AndroidUtility.OasisDisplayMetrics realActivityDipMetrics = AndroidUtility.GetCurrentDisplaySize(this);

            //Download View Main FrameLayout
            layoutMainLayout = new FrameLayout(this);
            layoutMainLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BackgroundColor));
            SetContentView(layoutMainLayout);

            // Collects the constraints for every child of the island. They take effect only at
            // ApplyTo near the end, after all the views have been added.
            ConstraintSet downloadSet = new ConstraintSet();

            vwDownloadIsland = new ConstraintLayout(this);
            // Generated ids are required because ConstraintSet refers to every view by its id.
            vwDownloadIsland.Id = View.GenerateViewId();
            vwDownloadIsland.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.ContainerViewBackgroundColor));

            FrameLayout.LayoutParams islandView;
            // On phones the island fills the screen; on other devices it becomes a fixed-size card
            // centred in the frame.
            if (Utility.GetUserInterfaceIdiomIsPhone())
            {
                islandView = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }
            else
            {
                // Both sides must be at least 720dp for the large 375x675dp card. For example, an
                // 800x600dp display fails on height and gets the 320x550dp card.
                if(realActivityDipMetrics.WidthInDp >= 720 && realActivityDipMetrics.HeightInDp >= 720)
                {
                    islandView = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 375), AndroidUtility.ConvertDpToPixels(this, 675));
                }
                else
                {
                    islandView = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 320), AndroidUtility.ConvertDpToPixels(this, 550));
                }

            }
            // Centres the card in the root frame; a phone-sized island already matches the parent,
            // so it is unaffected.
            islandView.Gravity = GravityFlags.Center;
            vwDownloadIsland.LayoutParameters = islandView;

            layoutMainLayout.AddView(vwDownloadIsland);


            //----------------------ImageView for Course Cover

            ivCourseCover = new ImageView(this);
            ivCourseCover.Id = View.GenerateViewId();
            ivCourseCover.SetBackgroundColor(Android.Graphics.Color.ParseColor(ViewModel.ContainerViewBackgroundColor));

            Android.Graphics.Drawables.Drawable courseCoverImage = null;
            // The bundled defaultactivitycover is used both when no cover path is set and when the
            // file at that path is not on disk.
            if (!string.IsNullOrEmpty(ViewModel.ActivityCoverImageRelativeFilePath))
            {
                //Get local cover image file, but first...
                var localFilePath = FileUtility.GetAbsoluteFilePath(ViewModel.ActivityCoverImageRelativeFilePath);

                //Verify if local file exists, set it as image view 
                if (File.Exists(localFilePath))
                {
                    courseCoverImage = Android.Graphics.Drawables.Drawable.CreateFromPath(localFilePath);
                }
                else
                {
                    //Else, fetch defaultactivitycover from DroidCore Resource
                    courseCoverImage = GetDrawable(Resource.Drawable.defaultactivitycover);
                }
            }
            else
            {
                courseCoverImage = GetDrawable(Resource.Drawable.defaultactivitycover);
            }

            ivCourseCover.SetImageDrawable(courseCoverImage);
            //-----------------------

            ivCourseCover.LayoutParameters = new ViewGroup.LayoutParams(0, 0);
            //Fit to the width
            downloadSet.Connect(ivCourseCover.Id, (int)ConstraintSet.ConstraintLeft, vwDownloadIsland.Id, (int)ConstraintSet.ConstraintLeft, 0);
            downloadSet.Connect(ivCourseCover.Id, (int)ConstraintSet.ConstraintRight, vwDownloadIsland.Id, (int)ConstraintSet.ConstraintRight, 0);
            downloadSet.Connect(ivCourseCover.Id, (int)ConstraintSet.ConstraintTop, vwDownloadIsland.Id, (int)ConstraintSet.ConstraintTop, 0);

            // The width is 0 and pinned to both island edges, so the island sets it; "H, 1:1" then
            // derives the height from that width, giving a square cover as wide as the card.
            downloadSet.SetDimensionRatio(ivCourseCover.Id, "H, 1:1");
            vwDownloadIsland.AddView(ivCourseCover);

            //Warp with Masking layout
            vwCoverViewOverlay = new View(this);
            vwCoverViewOverlay.Id = View.GenerateViewId();
            vwCoverViewOverlay.SetBackgroundColor(Android.Graphics.Color.ParseColor(ViewModel.OverlayViewBackgroundColor));
            // Size 0 with all four edges tied to the cover makes the overlay cover exactly the
            // image's bounds.
            vwCoverViewOverlay.LayoutParameters = new ViewGroup.LayoutParams(0, 0);
            downloadSet.Connect(vwCoverViewOverlay.Id, (int)ConstraintSet.ConstraintTop, ivCourseCover.Id, (int)ConstraintSet.ConstraintTop, 0);
            downloadSet.Connect(vwCoverViewOverlay.Id, (int)ConstraintSet.ConstraintBottom, ivCourseCover.Id, (int)ConstraintSet.ConstraintBottom, 0);
            downloadSet.Connect(vwCoverViewOverlay.Id, (int)ConstraintSet.ConstraintLeft, ivCourseCover.Id, (int)ConstraintSet.ConstraintLeft, 0);
            downloadSet.Connect(vwCoverViewOverlay.Id, (int)ConstraintSet.ConstraintRight, ivCourseCover.Id, (int)ConstraintSet.ConstraintRight, 0);
            // Added after the cover and before the title, so it draws over the image but under the
            // text.
            vwDownloadIsland.AddView(vwCoverViewOverlay);

            //--------------Titles

            tvTitleActivity = new TextView(this);
            tvTitleActivity.Id = View.GenerateViewId();
            tvTitleActivity.SetTextColor(Android.Graphics.Color.ParseColor("#ffffff"));
            tvTitleActivity.Text = ViewModel.LearningActivity.Title;
            tvTitleActivity.Ellipsize = TextUtils.TruncateAt.End;
            // The title wraps to at most three lines and then ends with an ellipsis.
            tvTitleActivity.SetMaxLines(3);
            downloadSet.Connect(tvTitleActivity.Id, (int)ConstraintSet.ConstraintLeft, ivCourseCover.Id, (int)ConstraintSet.ConstraintLeft, AndroidUtility.ConvertDpToPixels(this, 10));
            downloadSet.Connect(tvTitleActivity.Id, (int)ConstraintSet.ConstraintRight, ivCourseCover.Id, (int)ConstraintSet.ConstraintRight, AndroidUtility.ConvertDpToPixels(this, 10));
            // Anchored 15dp above the bottom of the cover, so a longer title grows upward over the
            // image.
            downloadSet.Connect(tvTitleActivity.Id, (int)ConstraintSet.ConstraintBottom, ivCourseCover.Id, (int)ConstraintSet.ConstraintBottom, AndroidUtility.ConvertDpToPixels(this, 15));
            // Bias 0 keeps a title narrower than the cover against its left margin instead of
            // centring it between both constraints.
            downloadSet.SetHorizontalBias(tvTitleActivity.Id, 0f);
            downloadSet.ConstrainDefaultWidth(tvTitleActivity.Id, 1);
            downloadSet.ConstrainDefaultHeight(tvTitleActivity.Id, 1);
            vwDownloadIsland.AddView(tvTitleActivity);

            tvLoadingContent = new TextView(this);
            tvLoadingContent.Id = View.GenerateViewId();

            // Only an activity that has streamable assets and is not being streamed gets the
            // "downloading" wording. Everything else, including streaming, gets the "loading"
            // wording, and exams get their own variant in each branch.
            if (ViewModel.LearningActivity.HasStreamableAsset && !ViewModel.DoStreamAssets)
            {
                if (ViewModel.LearningActivity.LearningActivityTypeID == (int)MelviTec.CoreData.LearningActivityType.Exam)
                {
                    tvLoadingContent.Text = ViewModel.DownloadingExamText;
                }
                else
                {
                    tvLoadingContent.Text = ViewModel.DownloadingContentText;
                }
            }
            else
            {
                if (ViewModel.LearningActivity.LearningActivityTypeID == (int)MelviTec.CoreData.LearningActivityType.Exam)
                {
                    tvLoadingContent.Text = ViewModel.LoadingExamText;
                }
                else
                {
                    tvLoadingContent.Text = ViewModel.LoadingContentText;
                }
            }

            tvLoadingContent.SetBackgroundColor(Android.Graphics.Color.ParseColor(ViewModel.DownloadMessageBackgroundColor));
            // Kept to one line and truncated with an ellipsis, so the label's height stays steady
            // when UpdateProgressView swaps in longer stage messages.
            tvLoadingContent.SetSingleLine(true);
            tvLoadingContent.Gravity = GravityFlags.Center;
            tvLoadingContent.Ellipsize = TextUtils.TruncateAt.End;
            tvLoadingContent.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10),
                    AndroidUtility.ConvertDpToPixels(this, 10),
                    AndroidUtility.ConvertDpToPixels(this, 10),
                    AndroidUtility.ConvertDpToPixels(this, 10));
            downloadSet.Connect(tvLoadingContent.Id, (int)ConstraintSet.ConstraintLeft, ivCourseCover.Id, (int)ConstraintSet.ConstraintLeft, 0);
            downloadSet.Connect(tvLoadingContent.Id, (int)ConstraintSet.ConstraintRight, ivCourseCover.Id, (int)ConstraintSet.ConstraintRight, 0);
            // The top is tied to the bottom of the cover, so the label sits directly under the
            // square image.
            downloadSet.Connect(tvLoadingContent.Id, (int)ConstraintSet.ConstraintTop, ivCourseCover.Id, (int)ConstraintSet.ConstraintBottom, 0);
            downloadSet.ConstrainDefaultHeight(tvLoadingContent.Id, 1);
            vwDownloadIsland.AddView(tvLoadingContent);

            //----------------------------
            btnBack = new Android.Widget.Button(this);
            btnBack.Id = View.GenerateViewId();
            // Back only closes this screen; see btnBack_Click.
            btnBack.Click += btnBack_Click;

            btnBack.Text = LanguageManager.LocalizedWord.Back;
            btnBack.SetTextSize(ComplexUnitType.Dip, 9);
            btnBack.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.DownloadProgressBarProgressColor));
            btnBack.Background = this.Resources.GetDrawable(Resource.Drawable.button_round);
            downloadSet.Connect(btnBack.Id, (int)ConstraintSet.ConstraintLeft, vwDownloadIsland.Id, (int)ConstraintSet.ConstraintLeft, AndroidUtility.ConvertDpToPixels(this, 10));
            downloadSet.Connect(btnBack.Id, (int)ConstraintSet.ConstraintBottom, vwDownloadIsland.Id, (int)ConstraintSet.ConstraintBottom, AndroidUtility.ConvertDpToPixels(this, 10));
            // A 60dp width with a 1:1 ratio gives a 60dp square button, 10dp from the bottom-left
            // corner of the island.
            downloadSet.ConstrainWidth(btnBack.Id, AndroidUtility.ConvertDpToPixels(this, 60));
            downloadSet.SetDimensionRatio(btnBack.Id, "1:1");
            vwDownloadIsland.AddView(btnBack);

            btnCancel = new Android.Widget.Button(this);
            btnCancel.Id = View.GenerateViewId();
            btnCancel.Click += btnCancel_Click;

            btnCancel.Text = LanguageManager.LocalizedButton.Cancel;
            btnCancel.SetTextSize(ComplexUnitType.Dip, 9);
            // Cancel is drawn in red; unlike Back, it also stops the download.
            btnCancel.SetTextColor(Android.Graphics.Color.ParseColor("#ff0000"));
            btnCancel.Background = this.Resources.GetDrawable(Resource.Drawable.button_round);
            // This mirrors the Back button: a 60dp square placed 10dp from the bottom-right
            // corner.
            downloadSet.Connect(btnCancel.Id, (int)ConstraintSet.ConstraintRight, vwDownloadIsland.Id, (int)ConstraintSet.ConstraintRight, AndroidUtility.ConvertDpToPixels(this, 10));
            downloadSet.Connect(btnCancel.Id, (int)ConstraintSet.ConstraintBottom, vwDownloadIsland.Id, (int)ConstraintSet.ConstraintBottom, AndroidUtility.ConvertDpToPixels(this, 10));
            downloadSet.ConstrainWidth(btnCancel.Id, AndroidUtility.ConvertDpToPixels(this, 60));
            downloadSet.SetDimensionRatio(btnCancel.Id, "1:1");
            vwDownloadIsland.AddView(btnCancel);

            //----------------
            pbDownloadProgress = new ProgressBar(this, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
            pbDownloadProgress.Id = View.GenerateViewId();
            pbDownloadProgress.ProgressDrawable = this.Resources.GetDrawable(Resource.Drawable.ring_progress_bar);
            pbDownloadProgress.Indeterminate = false;
            // A maximum of 1000 gives tenth-of-a-percent steps, which matches the one-decimal text
            // shown below 10%.
            pbDownloadProgress.Max = 1000;
            pbDownloadProgress.Progress = 0;
            // Negative 20dp padding on every side pushes the ring drawable's bounds outward past
            // the view's edges.
            pbDownloadProgress.SetPadding(-AndroidUtility.ConvertDpToPixels(this, 20), -AndroidUtility.ConvertDpToPixels(this, 20), -AndroidUtility.ConvertDpToPixels(this, 20), -AndroidUtility.ConvertDpToPixels(this, 20));
            // The ring spans from 48dp inside Back's left edge to 48dp inside Cancel's right edge,
            // and vertically from 8dp below the status label to 16dp above the buttons' bottom.
            // The 1:1 ratio keeps it square within that space.
            downloadSet.Connect(pbDownloadProgress.Id, (int)ConstraintSet.ConstraintLeft, btnBack.Id, (int)ConstraintSet.ConstraintLeft, AndroidUtility.ConvertDpToPixels(this, 48));
            downloadSet.Connect(pbDownloadProgress.Id, (int)ConstraintSet.ConstraintRight, btnCancel.Id, (int)ConstraintSet.ConstraintRight, AndroidUtility.ConvertDpToPixels(this, 48));
            downloadSet.Connect(pbDownloadProgress.Id, (int)ConstraintSet.ConstraintTop, tvLoadingContent.Id, (int)ConstraintSet.ConstraintBottom, AndroidUtility.ConvertDpToPixels(this, 8));
            downloadSet.Connect(pbDownloadProgress.Id, (int)ConstraintSet.ConstraintBottom, btnCancel.Id, (int)ConstraintSet.ConstraintBottom, AndroidUtility.ConvertDpToPixels(this, 16));
            downloadSet.SetDimensionRatio(pbDownloadProgress.Id, "1:1");
            vwDownloadIsland.AddView(pbDownloadProgress);

            ////----Download Text View
            tvDownloadProgress = new TextView(this);
            tvDownloadProgress.Id = View.GenerateViewId();
            tvDownloadProgress.Gravity = GravityFlags.Center;
            tvDownloadProgress.SetTextColor(Android.Graphics.Color.ParseColor("#000000"));
            tvDownloadProgress.SetTextSize(ComplexUnitType.Dip, 24);
            // Tying all four edges to the progress bar centres the percentage text inside the
            // ring.
            downloadSet.Connect(tvDownloadProgress.Id, (int)ConstraintSet.ConstraintLeft, pbDownloadProgress.Id, (int)ConstraintSet.ConstraintLeft, 0);
            downloadSet.Connect(tvDownloadProgress.Id, (int)ConstraintSet.ConstraintRight, pbDownloadProgress.Id, (int)ConstraintSet.ConstraintRight, 0);
            downloadSet.Connect(tvDownloadProgress.Id, (int)ConstraintSet.ConstraintBottom, pbDownloadProgress.Id, (int)ConstraintSet.ConstraintBottom, 0);
            downloadSet.Connect(tvDownloadProgress.Id, (int)ConstraintSet.ConstraintTop, pbDownloadProgress.Id, (int)ConstraintSet.ConstraintTop, 0);
            downloadSet.ConstrainDefaultHeight(tvDownloadProgress.Id, 1);
            vwDownloadIsland.AddView(tvDownloadProgress);

            // Constraints added after this call would not be applied, so every view must be set up
            // before it.
            downloadSet.ApplyTo(vwDownloadIsland);

            // Subscribes to the download manager and shows the current progress at once.
            LoadDownloadView();
        }

        /// <summary>
        /// Create the viewmodel to be used in this controller
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // Both values must be placed on AndroidStateActivity before this activity starts;
            // otherwise creation throws.
            if (AndroidStateActivity.Instance.LearningActivity != null && AndroidStateActivity.Instance.DoStreamAssets.HasValue )
            {
                LearningActivity learningActivity = AndroidStateActivity.Instance.LearningActivity;
                bool doStreamAssets = AndroidStateActivity.Instance.DoStreamAssets.Value;

                // With a selected question, the exam and question id are also passed, so
                // OpenDownloadedActivityView can navigate to that question instead of the
                // activity.
                if (AndroidStateActivity.Instance.SelectedUserQuestionMainSystemID.HasValue)
                {
                    ViewModel = new ActivityDownloadViewModel(learningActivity, 
                        doStreamAssets, 
                        AndroidStateActivity.Instance.SelectedUserQuestionMainSystemID, 
                        AndroidStateActivity.Instance.UserExam);
                }
                else
                {
                    ViewModel = new ActivityDownloadViewModel(learningActivity, 
                        doStreamAssets);
                }



                // Clears the handed-over values so a later screen cannot pick them up;
                // SelectedUserQuestionMainSystemID and UserExam are left as they are.
                AndroidStateActivity.Instance.LearningActivity = null;
                AndroidStateActivity.Instance.DoStreamAssets = null;
            }
            else
            {
                throw new Exception("Need LearningActivity and DoStreamAssets to create ActivityDownloadView");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (AndroidStateActivity.Instance.IsCrashEncounter == true)
                return;

            //Update progress when resumed
            var userActivityDownloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(ViewModel.LearningActivity.LearningActivityID, ViewModel.CurrentUser.UserID);

            // Progress events are ignored while the app is backgrounded, so the manager's current
            // value is read again on return.
            UpdateProgressView((float)userActivityDownloadManager.DownloadProgress);

            // Opens the activity when its download finished while the app was in the background.
            if (m_isDownloadComplete == true)
            {
                OpenDownloadedActivityView();
            }

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Looks up the manager by the same activity id and user id as LoadDownloadView, so the
            // handlers attached there are the ones detached here.
            var userActivityDownloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(ViewModel.LearningActivity.LearningActivityID, ViewModel.CurrentUser.UserID);
            //Remove event handler wirings
            userActivityDownloadManager.DownloadProgressUpdated -= HandleActivityDownloadProgressUpdated;
            userActivityDownloadManager.DownloadCompleted -= HandleActivityDownloadCompleted;
            userActivityDownloadManager.DownloadFailed -= HandleActivityDownloadFailed;
        }

        void btnBack_Click(object sender, EventArgs e)
        {
            // Closes the screen without calling CancelDownload.
            this.Finish();
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            var userActivityDownloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(ViewModel.LearningActivity.LearningActivityID, ViewModel.CurrentUser.UserID);
            // The download is cancelled before the screen closes.
            userActivityDownloadManager.CancelDownload();

            this.Finish();
        }

        private void LoadDownloadView()
        {

            // Loads the stored user record for this activity before subscribing;
            // HandleActivityDownloadCompleted later replaces it with the manager's record.
            ViewModel.SetUserLearningActivity(UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(ViewModel.CurrentUser.UserID, ViewModel.LearningActivity.LearningActivityID));

            // Each handler is removed before being added, so a manager that already holds them
            // still calls each one only once per event. Removing a handler that is not attached
            // does nothing.
            var userActivityDownloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(ViewModel.LearningActivity.LearningActivityID, ViewModel.CurrentUser.UserID);

            //Remove event handler wirings
            userActivityDownloadManager.DownloadProgressUpdated -= HandleActivityDownloadProgressUpdated;
            userActivityDownloadManager.DownloadCompleted -= HandleActivityDownloadCompleted;
            userActivityDownloadManager.DownloadFailed -= HandleActivityDownloadFailed;

            //Wire up event handlers
            userActivityDownloadManager.DownloadProgressUpdated += HandleActivityDownloadProgressUpdated;
            userActivityDownloadManager.DownloadCompleted += HandleActivityDownloadCompleted;
            userActivityDownloadManager.DownloadFailed += HandleActivityDownloadFailed;

            // Shows any progress the download has already made, without waiting for the next
            // event.
            UpdateProgressView((float)userActivityDownloadManager.DownloadProgress);
        }

        /// <summary>
        /// Treats aNewProgress as a fraction in which 1 means done; it drives the ring, the
        /// percentage text and, when streaming, the stage label.
        /// </summary>
        private void UpdateProgressView(float aNewProgress)
        {

            // Animated SetProgress(int, bool) exists from API 24; older versions set the value
            // without animation.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
            {
                pbDownloadProgress.SetProgress((int)(aNewProgress * 1000), true);
            }
            else
            {
                pbDownloadProgress.Progress = (int)(aNewProgress * 1000);
            }
            // Values of 0.1 and above drop decimals: 0.4567 shows as about 46%. Smaller values
            // keep one decimal: 0.053 shows as about 5.3%. The exact format follows the current
            // culture.
            tvDownloadProgress.Text = aNewProgress >= 0.1 ? aNewProgress.ToString("P0") : aNewProgress.ToString("P1");

            // While streaming, the label moves through four messages in quarters. For example, 0.3
            // shows EncryptingUserData, and 0.75 or more shows FinalizingUserExperience.
            if (ViewModel.LearningActivity.HasStreamableAsset && ViewModel.DoStreamAssets)
            {
                if (aNewProgress < 0.25)
                {
                    tvLoadingContent.Text = LanguageManager.LocalizedWord.SecuringCommunicationChannel;
                }
                else if (aNewProgress >= 0.25 && aNewProgress < 0.5)
                {
                    tvLoadingContent.Text = LanguageManager.LocalizedWord.EncryptingUserData;
                }
                else if (aNewProgress >= 0.5 && aNewProgress < 0.75)
                {
                    tvLoadingContent.Text = LanguageManager.LocalizedWord.EstablishingSynchronizationPoints;
                }
                else
                {
                    tvLoadingContent.Text = LanguageManager.LocalizedWord.FinalizingUserExperience;
                }
            }

        }

        private void OpenDownloadedActivityView()
        {

            // Posted to the main thread because it is reached both from the completion event and
            // from OnResume.
            Utility.InvokeOnMainThread(() =>
            {
                // This screen is dismissed first, and the navigation runs in the callback, so the
                // downloaded content replaces the waiting screen.
                NavigationUtility.DismissCurrentController(false, () => 
                {
                    // A selected question opens that question through its UserQuestion record;
                    // otherwise the learning activity itself opens.
                    if(ViewModel.SelectedUserQuestionMainSystemID.HasValue)
                    {
                        var uq = UserQuestion.GetUserQuestionByMainSystemID(ViewModel.SelectedUserQuestionMainSystemID.Value);

                        NavigationUtility.NavigateToReleaseQuestionFromPushNotification(ViewModel.UserLearningActivity, ViewModel.UserExam, uq.UserQuestionID); 
                    }
                    else
                    {
                        NavigationUtility.OpenActivity(ViewModel.UserLearningActivity, ViewModel.LearningActivity, ViewModel.CurrentUser, false, true);    
                    }

                });

            });
        }

        #region Activity Download Event Handlers

        private void HandleActivityDownloadProgressUpdated(object sender, MelviTec.ViewModel.UserActivityDownloadManager.DownloadProgressUpdatedEventArgs e)
        {
            //Only attempt to update UI if still intended for user
            if (AppDelegateBase.Instance.AppIsBackgrounded == false)
            {
                Utility.InvokeOnMainThread(() =>
                {
                    UpdateProgressView((float)e.DownloadProgress);
                });
            }
        }

        private void HandleActivityDownloadCompleted(object sender, MelviTec.ViewModel.UserActivityDownloadManager.DownloadCompletedEventArgs e)
        {
            UserActivityDownloadManager manager = sender as UserActivityDownloadManager;

            // Stores the manager's user activity so OpenDownloadedActivityView navigates with the
            // record the download produced.
            ViewModel.SetUserLearningActivity(manager.ManagedUserActivity);

            // Set before the background check, so OnResume can still open the activity if the app
            // is currently backgrounded.
            m_isDownloadComplete = true;

            //Only attempt to open app view if still intended for user
            //otherwise wait for when user come back to this app to do it
            if (AppDelegateBase.Instance.AppIsBackgrounded == false)
            {
                OpenDownloadedActivityView();
            }
        }

        private void HandleActivityDownloadFailed(object sender, MelviTec.ViewModel.UserActivityDownloadManager.DownloadFailedEventArgs e)
        {

            UserActivityDownloadManager currentDownloadManager = (UserActivityDownloadManager)sender;

            // The alert appears only when the manager reports Idle; under any other status the
            // event is ignored.
            if (currentDownloadManager.DownloadStatus != UserActivityDownloadManager.UserActivityDownloadStatus.Idle)
            {
                return;
            }

            Utility.InvokeOnMainThread(() =>
            {

                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DownloadFailed, 
                                              LanguageManager.LocalizedInstruction.ProblemWhenDownloadingOnlineCourse(ViewModel.LearningActivity.Title), 
                                              LanguageManager.LocalizedButton.OK,
                                              () =>
                                              {
                                                  // Pressing OK dismisses this screen.
                                                  NavigationUtility.DismissCurrentController(true, null);
                                              });
            });

        }
        #endregion
    }
}
