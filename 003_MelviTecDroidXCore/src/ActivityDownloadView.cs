/*
 * Shows a panel that tracks the download or loading of one learning activity, and opens that
 * activity once the download manager reports it is complete. CreateViewModel takes the learning
 * activity and stream flag handed over through AndroidStateActivity.Instance and clears them.
 * OnCreate then builds every view in code, applies the constraints and calls LoadDownloadView.
 * LoadDownloadView subscribes to the UserActivityDownloadManager found by activity id and user id
 * and shows its current progress. Progress, completion and failure events then update the ring,
 * open the activity or show an alert; while the app is backgrounded UI work is skipped, OnResume
 * catches up, and OnDestroy removes the three subscriptions.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.FloatingActionButton;
using Java.Lang;
using MelviTec.BusinessModel;
using MelviTec.DroidXCore;
using AuditApp.Android;
using System.IO;
using Android.Net;
using Android.Text;
using Plugin.Connectivity;
using MelviTec.ViewModel;
using static MelviTec.LanguageManager;
using Android.Views.Animations;
using static MelviTec.UserActivityDownloadManager;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Handles rotation, resizing and night-mode changes itself: the view model handoff below is
    /// cleared after first use, so recreating this activity would throw.
    /// </summary>
    [Activity(Label = "ActivityDownloadView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.SmallestScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.UiMode)]
    public class ActivityDownloadView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// Root view passed to SetContentView; it fills the window with the view model's background
        /// color and holds the download island, which is centered in it on non-phone devices.
        /// </summary>
        FrameLayout layoutMainLayout;
        //Views - Root Containers
        ConstraintLayout vwDownloadIsland;
        /// <summary>
        /// Lies exactly over the cover image, tinted with the overlay color; the title is added
        /// after it and so is drawn above both.
        /// </summary>
        View vwCoverViewOverlay;

        //Views - UI Element
        ImageView ivCourseCover;
        TextView tvTitleActivity;
        /// <summary>
        /// Status line under the cover; OnCreate sets it once, and UpdateProgressView replaces it
        /// with staged messages when assets are streamed.
        /// </summary>
        TextView tvLoadingContent;
        /// <summary>
        /// Percentage text centered over the ring, written by UpdateProgressView.
        /// </summary>
        TextView tvDownloadProgress;
        Button btnBack;
        Button btnCancel;
        /// <summary>
        /// Max is set to 1000, so a progress fraction from 0 to 1 maps to per-mille steps.
        /// </summary>
        ProgressBar pbDownloadProgress;

        //Properties

        public ActivityDownloadViewModel ViewModel { get; private set; }

        /// <summary>
        /// Nothing is built when AndroidStateActivity reports a crash, leaving an empty window.
        /// Otherwise ViewModel must already have been set by CreateViewModel, since its colors,
        /// texts and learning activity are read throughout.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Keeps the screen on while this window is shown, so the device does not sleep
                // during the download.
                this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                //Generate UI
                int displayHeight = AndroidUtility.GetCurrentDisplaySize(this).HeightPixels;
                int displayWidth = AndroidUtility.GetCurrentDisplaySize(this).WidthPixels;

                //Outside Container
                layoutMainLayout = new FrameLayout(this);
                layoutMainLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.BackgroundColor));
                this.SetContentView(layoutMainLayout);

                //Constraint Set Initialization
                AndroidX.ConstraintLayout.Widget.ConstraintSet constraintSet = new AndroidX.ConstraintLayout.Widget.ConstraintSet();


                //Download Island View
                vwDownloadIsland = new ConstraintLayout(this);
                vwDownloadIsland.Id = View.GenerateViewId();
                vwDownloadIsland.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.ContainerViewBackgroundColor));
                FrameLayout.LayoutParams vwDownloadIslandLayoutParams;
                // Phones fill the screen with the island; other devices get a fixed-size card
                // chosen by the display size in dp.
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    vwDownloadIslandLayoutParams = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
                }
                else
                {
                    DroidXCore.AndroidUtility.OasisDisplayMetrics currDisplayHW = DroidXCore.AndroidUtility.GetCurrentDisplaySize(this);

                    // Both sides must reach 720dp for the larger 375x675dp card. For example, an
                    // 800x1280dp display gets it, while a 600x960dp one falls back to 320x550dp.
                    if (currDisplayHW.WidthInDp >= 720 && currDisplayHW.HeightInDp >= 720)
                    {
                        vwDownloadIslandLayoutParams = new FrameLayout.LayoutParams(DroidXCore.AndroidUtility.ConvertDpToPixels(this, 375), DroidXCore.AndroidUtility.ConvertDpToPixels(this, 675));
                    }
                    else
                    {
                        vwDownloadIslandLayoutParams = new FrameLayout.LayoutParams(DroidXCore.AndroidUtility.ConvertDpToPixels(this, 320), DroidXCore.AndroidUtility.ConvertDpToPixels(this, 550));
                    }
                }
                // Center gravity only shows in the fixed-size cases, where the island is smaller
                // than the screen.
                vwDownloadIslandLayoutParams.Gravity = GravityFlags.Center;
                vwDownloadIsland.LayoutParameters = vwDownloadIslandLayoutParams;
                layoutMainLayout.AddView(vwDownloadIsland);

                //Course cover ImageView 
                ivCourseCover = new ImageView(this);
                ivCourseCover.Id = View.GenerateViewId();
                ivCourseCover.SetBackgroundColor(Android.Graphics.Color.ParseColor(this.ViewModel.ContainerViewBackgroundColor));

                Drawable coverDrawable = null;

                // Uses the stored cover only when a relative path is set and the file exists at
                // its absolute path; an empty path and a missing file both fall back to the
                // bundled default cover.
                if (!string.IsNullOrEmpty(this.ViewModel.ActivityCoverImageRelativeFilePath))
                {
                    string learningActivityCoverImageAbsolutePath = MelviTec.FileUtility.GetAbsoluteFilePath(this.ViewModel.ActivityCoverImageRelativeFilePath);

                    if (File.Exists(learningActivityCoverImageAbsolutePath))
                    {
                        coverDrawable = Drawable.CreateFromPath(learningActivityCoverImageAbsolutePath);
                    }
                    else
                    {
                        coverDrawable = GetDrawable(Resource.Drawable.defaultactivitycover);
                    }
                }
                else
                {
                    coverDrawable = GetDrawable(Resource.Drawable.defaultactivitycover);
                }

                ivCourseCover.SetImageDrawable(coverDrawable);

                // A 0x0 size means match constraints, so the width comes from the left and right
                // connections to the island and the height from the ratio below.
                ivCourseCover.LayoutParameters = new ViewGroup.LayoutParams(0, 0);
                constraintSet.Connect(ivCourseCover.Id, ConstraintSet.Left, vwDownloadIsland.Id, ConstraintSet.Left, 0);
                constraintSet.Connect(ivCourseCover.Id, ConstraintSet.Right, vwDownloadIsland.Id, ConstraintSet.Right, 0);
                constraintSet.Connect(ivCourseCover.Id, ConstraintSet.Top, vwDownloadIsland.Id, ConstraintSet.Top, 0);
                // "H, 1:1" derives the height from the width, giving a square cover as wide as the
                // island.
                constraintSet.SetDimensionRatio(ivCourseCover.Id, "H, 1:1");
                vwDownloadIsland.AddView(ivCourseCover);

                //Overlay above cover
                vwCoverViewOverlay = new View(this);
                vwCoverViewOverlay.Id = View.GenerateViewId();
                vwCoverViewOverlay.SetBackgroundColor(Android.Graphics.Color.ParseColor(this.ViewModel.OverlayViewBackgroundColor));
                // Pinned to all four edges of the cover, so the overlay has exactly the cover's
                // size.
                vwCoverViewOverlay.LayoutParameters = new ViewGroup.LayoutParams(0, 0);
                constraintSet.Connect(vwCoverViewOverlay.Id, ConstraintSet.Bottom, ivCourseCover.Id, ConstraintSet.Bottom, 0);
                constraintSet.Connect(vwCoverViewOverlay.Id, ConstraintSet.Top, ivCourseCover.Id, ConstraintSet.Top, 0);
                constraintSet.Connect(vwCoverViewOverlay.Id, ConstraintSet.Left, ivCourseCover.Id, ConstraintSet.Left, 0);
                constraintSet.Connect(vwCoverViewOverlay.Id, ConstraintSet.Right, ivCourseCover.Id, ConstraintSet.Right, 0);
                vwDownloadIsland.AddView(vwCoverViewOverlay);


                //Course title
                tvTitleActivity = new TextView(this);
                tvTitleActivity.Id = View.GenerateViewId();
                // White text drawn over the overlay near the cover's bottom edge, up to three
                // lines ending in an ellipsis.
                tvTitleActivity.SetTextColor(Android.Graphics.Color.White);
                tvTitleActivity.Text = this.ViewModel.LearningActivity.Title;
                tvTitleActivity.Ellipsize = TextUtils.TruncateAt.End;
                tvTitleActivity.SetMaxLines(3);
                constraintSet.Connect(tvTitleActivity.Id, ConstraintSet.Left, ivCourseCover.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 10));
                constraintSet.Connect(tvTitleActivity.Id, ConstraintSet.Right, ivCourseCover.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 10));
                constraintSet.Connect(tvTitleActivity.Id, ConstraintSet.Bottom, ivCourseCover.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 15));
                // Bias 0 keeps the title at the left margin when it is narrower than the space
                // between its left and right connections.
                constraintSet.SetHorizontalBias(tvTitleActivity.Id, 0);
                constraintSet.ConstrainDefaultWidth(tvTitleActivity.Id, 1);
                constraintSet.ConstrainDefaultHeight(tvTitleActivity.Id, 1);
                vwDownloadIsland.AddView(tvTitleActivity);

                //Message about loading
                tvLoadingContent = new TextView(this);
                tvLoadingContent.Id = View.GenerateViewId();
                // Picks the first status text. Activities with streamable assets that are
                // downloaded rather than streamed get the downloading wording, all others the
                // loading wording, and exams get their own variant of each.
                if (this.ViewModel.LearningActivity.HasStreamableAsset && !this.ViewModel.DoStreamAssets)
                {
                    if (this.ViewModel.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.AssessmentExam)
                    {
                        tvLoadingContent.Text = this.ViewModel.DownloadingExamText;
                    }
                    else
                    {
                        tvLoadingContent.Text = this.ViewModel.DownloadingContentText;
                    }
                }
                else
                {
                    if (this.ViewModel.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.AssessmentExam)
                    {
                        tvLoadingContent.Text = this.ViewModel.LoadingExamText;
                    }
                    else
                    {
                        tvLoadingContent.Text = this.ViewModel.LoadingContentText;
                    }
                }
                tvLoadingContent.SetBackgroundColor(Android.Graphics.Color.ParseColor(this.ViewModel.DownloadMessageBackgroundColor));
                // One line with an ellipsis, spanning the cover's width directly below it.
                tvLoadingContent.SetSingleLine(true);
                tvLoadingContent.Gravity = GravityFlags.Center;
                tvLoadingContent.Ellipsize = TextUtils.TruncateAt.End;
                tvLoadingContent.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
                constraintSet.Connect(tvLoadingContent.Id, ConstraintSet.Left, ivCourseCover.Id, ConstraintSet.Left, 0);
                constraintSet.Connect(tvLoadingContent.Id, ConstraintSet.Right, ivCourseCover.Id, ConstraintSet.Right, 0);
                constraintSet.Connect(tvLoadingContent.Id, ConstraintSet.Top, ivCourseCover.Id, ConstraintSet.Bottom, 0);
                constraintSet.ConstrainDefaultHeight(tvLoadingContent.Id, 1);
                vwDownloadIsland.AddView(tvLoadingContent);

                //Back button
                btnBack = new Button(this);
                btnBack.Id = View.GenerateViewId();
                // Removing before adding keeps exactly one Click subscription even if this code
                // runs again for the same button.
                btnBack.Click -= btnBack_Click;
                btnBack.Click += btnBack_Click;
                btnBack.Text = LocalizedWord.Back;
                btnBack.SetTextSize(Android.Util.ComplexUnitType.Sp, 9);
                btnBack.SetTextColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.DownloadProgressBarProgressColor));
                btnBack.Background = this.Resources.GetDrawable(Resource.Drawable.button_round, null);
                // Pinned 10dp from the island's bottom-left corner; a 60dp width and a 1:1 ratio
                // make it a 60dp square.
                constraintSet.Connect(btnBack.Id, ConstraintSet.Left, vwDownloadIsland.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 10));
                constraintSet.Connect(btnBack.Id, ConstraintSet.Bottom, vwDownloadIsland.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10));
                constraintSet.ConstrainWidth(btnBack.Id, AndroidUtility.ConvertDpToPixels(this, 60));
                constraintSet.SetDimensionRatio(btnBack.Id, "1:1");
                vwDownloadIsland.AddView(btnBack);

                //Cancel button
                btnCancel = new Button(this);
                btnCancel.Id = View.GenerateViewId();
                btnCancel.Click -= btnCancel_Click;
                btnCancel.Click += btnCancel_Click;
                btnCancel.Text = LocalizedButton.Cancel;
                btnCancel.SetTextSize(Android.Util.ComplexUnitType.Sp, 9);
                btnCancel.SetTextColor(Android.Graphics.Color.Red);
                btnCancel.Background = this.Resources.GetDrawable(Resource.Drawable.button_round, null);
                // Mirrors the back button in the bottom-right corner, with its own red text.
                constraintSet.Connect(btnCancel.Id, ConstraintSet.Right, vwDownloadIsland.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 10));
                constraintSet.Connect(btnCancel.Id, ConstraintSet.Bottom, vwDownloadIsland.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10));
                constraintSet.ConstrainWidth(btnCancel.Id, AndroidUtility.ConvertDpToPixels(this, 60));
                constraintSet.SetDimensionRatio(btnCancel.Id, "1:1");
                vwDownloadIsland.AddView(btnCancel);

                //Progress Bar
                pbDownloadProgress = new ProgressBar(this, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
                pbDownloadProgress.Id = View.GenerateViewId();
                // Horizontal style drawn with a ring drawable; Indeterminate is off so the
                // Progress value is what gets drawn.
                pbDownloadProgress.ProgressDrawable = this.Resources.GetDrawable(Resource.Drawable.ring_progress_bar, null);
                pbDownloadProgress.Indeterminate = false;
                pbDownloadProgress.Max = 1000;
                pbDownloadProgress.Progress = 0;
                pbDownloadProgress.SetPadding(-AndroidUtility.ConvertDpToPixels(this, 20), -AndroidUtility.ConvertDpToPixels(this, 20), -AndroidUtility.ConvertDpToPixels(this, 20), -AndroidUtility.ConvertDpToPixels(this, 20));
                // Placed between the buttons. Its left edge is 48dp right of the back button's
                // left edge and its right edge 48dp left of the cancel button's right edge. Its
                // top is 8dp under the status line, its bottom 16dp above the cancel button's
                // bottom, and the 1:1 ratio keeps the ring round.
                constraintSet.Connect(pbDownloadProgress.Id, ConstraintSet.Left, btnBack.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 48));
                constraintSet.Connect(pbDownloadProgress.Id, ConstraintSet.Right, btnCancel.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 48));
                constraintSet.Connect(pbDownloadProgress.Id, ConstraintSet.Top, tvLoadingContent.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 8));
                constraintSet.Connect(pbDownloadProgress.Id, ConstraintSet.Bottom, btnCancel.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 16));
                constraintSet.SetDimensionRatio(pbDownloadProgress.Id, "1:1");
                vwDownloadIsland.AddView(pbDownloadProgress);

                //Progress percentage
                tvDownloadProgress = new TextView(this);
                tvDownloadProgress.Id = View.GenerateViewId();
                tvDownloadProgress.Gravity = GravityFlags.Center;
                tvDownloadProgress.SetTextColor(Android.Graphics.Color.Black);
                tvDownloadProgress.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
                // Takes the progress bar's bounds with centered text, so the percentage sits
                // inside the ring.
                constraintSet.Connect(tvDownloadProgress.Id, ConstraintSet.Left, pbDownloadProgress.Id, ConstraintSet.Left, 0);
                constraintSet.Connect(tvDownloadProgress.Id, ConstraintSet.Right, pbDownloadProgress.Id, ConstraintSet.Right, 0);
                constraintSet.Connect(tvDownloadProgress.Id, ConstraintSet.Top, pbDownloadProgress.Id, ConstraintSet.Top, 0);
                constraintSet.Connect(tvDownloadProgress.Id, ConstraintSet.Bottom, pbDownloadProgress.Id, ConstraintSet.Bottom, 0);
                constraintSet.ConstrainDefaultHeight(tvDownloadProgress.Id, 1);
                vwDownloadIsland.AddView(tvDownloadProgress);

                // ApplyTo only affects children already in the island, so it must run after every
                // AddView above.
                constraintSet.ApplyTo(vwDownloadIsland);

                // Runs last because it writes to the progress bar and percentage text created
                // above.
                LoadDownloadView();

            }

        }
        /// <summary>
        /// Builds the view model from the handoff on AndroidStateActivity.Instance. It throws when
        /// the learning activity or the stream flag is missing, so a caller must set both before
        /// opening this screen.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            if (AndroidStateActivity.Instance.LearningActivity != null && AndroidStateActivity.Instance.DoStreamAssets != null)
            {
                var doStream = AndroidStateActivity.Instance.DoStreamAssets.Value;

                LearningActivity targetLearningActivity = AndroidStateActivity.Instance.LearningActivity;

                int? targetUserQuestionMainSystemId = AndroidStateActivity.Instance.SelectedUserQuestionMainSystemID;

                UserExam targetUserExam = AndroidStateActivity.Instance.UserExam;

                // The question id and the exam are passed only together; with no question id the
                // exam is dropped even if one was set.
                if (targetUserQuestionMainSystemId != null)
                {
                    this.ViewModel = new ActivityDownloadViewModel(targetLearningActivity, doStream, targetUserQuestionMainSystemId, targetUserExam);
                }
                else
                {
                    this.ViewModel = new ActivityDownloadViewModel(targetLearningActivity, doStream, null, null);
                }

                // Only these two fields are cleared here; the selected question id and the exam
                // stay on the shared state.
                AndroidStateActivity.Instance.LearningActivity = null;
                AndroidStateActivity.Instance.DoStreamAssets = null;
            }
            else
            {
                throw new System.Exception("Need LearningActivity and DoStreamAssets to create ActivityDownloadView");
            }
        }

        /// <summary>
        /// Re-reads progress from the manager because progress events are not applied while the app
        /// is backgrounded. It also opens the activity if completion arrived during that time.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                UserActivityDownloadManager targetManager = UserActivityDownloadManager.GetUserActivityDownloadManager(this.ViewModel.LearningActivity.LearningActivityID, this.ViewModel.CurrentUser.UserID);

                UpdateProgressView((float)targetManager.DownloadProgress);

                if (m_isDownloadComplete)
                    OpenDownloadedActivityView();
            }
        }

        /// <summary>
        /// Unsubscribes from the manager found by the same activity id and user id used in
        /// LoadDownloadView, so that manager stops calling into this screen.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            UserActivityDownloadManager targetManager = UserActivityDownloadManager.GetUserActivityDownloadManager(this.ViewModel.LearningActivity.LearningActivityID, this.ViewModel.CurrentUser.UserID);

            targetManager.DownloadProgressUpdated -= HandleActivityDownloadProgressUpdated;
            targetManager.DownloadCompleted -= HandleActivityDownloadCompleted;
            targetManager.DownloadFailed -= HandleActivityDownloadFailed;
        }

        /// <summary>
        /// Set by HandleActivityDownloadCompleted; lets OnResume open the activity when completion
        /// came in while the app was backgrounded.
        /// </summary>
        bool m_isDownloadComplete = false;

        /// <summary>
        /// Leaves the screen without touching the download.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            this.Finish();
        }

        /// <summary>
        /// Cancels through the manager for this activity and user, then leaves the screen.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            UserActivityDownloadManager downloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(this.ViewModel.LearningActivity.LearningActivityID, this.ViewModel.CurrentUser.UserID);
            downloadManager.CancelDownload();

            this.Finish();
        }

        /// <summary>
        /// Sets the view model's user learning activity from the stored record and subscribes the
        /// three handlers. It then shows the manager's current progress, so a download already
        /// under way appears at its real position.
        /// </summary>
        private void LoadDownloadView()
        {
            this.ViewModel.SetUserLearningActivity(UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(this.ViewModel.CurrentUser.UserID, this.ViewModel.LearningActivity.LearningActivityID));

            UserActivityDownloadManager downloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(this.ViewModel.LearningActivity.LearningActivityID, this.ViewModel.CurrentUser.UserID);

            // Removing first keeps each handler subscribed only once if this runs again for the
            // same manager.
            downloadManager.DownloadProgressUpdated -= this.HandleActivityDownloadProgressUpdated;
            downloadManager.DownloadCompleted -= this.HandleActivityDownloadCompleted;
            downloadManager.DownloadFailed -= this.HandleActivityDownloadFailed;

            downloadManager.DownloadProgressUpdated += this.HandleActivityDownloadProgressUpdated;
            downloadManager.DownloadCompleted += this.HandleActivityDownloadCompleted;
            downloadManager.DownloadFailed += this.HandleActivityDownloadFailed;

            UpdateProgressView((float)downloadManager.DownloadProgress);
        }

        /// <summary>
        /// aNewProgress is a fraction from 0 to 1. For example, 0.4567 sets the bar to 456 of 1000
        /// (the cast truncates) and shows a whole percent, about 46. Below 0.1 one decimal is
        /// shown, so 0.034 reads about 3.4.
        /// </summary>
        private void UpdateProgressView(float aNewProgress)
        {
            // Animated SetProgress needs API 24 (N); older versions set Progress directly.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.N) 
                pbDownloadProgress.SetProgress((int)(aNewProgress * 1000), true);
            else
                pbDownloadProgress.Progress = (int)(aNewProgress * 1000);

            tvDownloadProgress.Text = (aNewProgress >= 0.1) ? aNewProgress.ToString("P0") : aNewProgress.ToString("P1");

            // When assets are streamed, the status line follows progress in quarters instead of
            // keeping its first text. For example, 0.3 shows EncryptingUserData and 0.8 shows
            // FinalizingUserExperience.
            if (this.ViewModel.LearningActivity.HasStreamableAsset && this.ViewModel.DoStreamAssets == true)
            {


                if (aNewProgress < 0.25)
                {
                    tvLoadingContent.Text = LocalizedWord.SecuringCommunicationChannel;
                }
                else if (aNewProgress >= 0.25 && aNewProgress < 0.5)
                {
                    tvLoadingContent.Text = LocalizedWord.EncryptingUserData;
                }
                else if (aNewProgress >= 0.5 && aNewProgress < 0.75)
                {
                    tvLoadingContent.Text = LocalizedWord.EstablishingSynchronizationPoints;
                }
                else
                {
                    tvLoadingContent.Text = LocalizedWord.FinalizingUserExperience;
                }
            }
        }

        /// <summary>
        /// On the main thread, dismisses this screen and, once that completes, opens the target.
        /// That is the selected question when a question id was handed over, otherwise the activity
        /// itself, using the UserLearningActivity set by LoadDownloadView or the completion
        /// handler.
        /// </summary>
        private void OpenDownloadedActivityView()
        {
            Utility.InvokeOnMainThread(() =>
            {
                NavigationUtility.DismissCurrentController(false, () =>
                {
                    if (this.ViewModel.SelectedUserQuestionMainSystemID != null)
                    {
                        UserQuestion selectedQuestion = UserQuestion.GetUserQuestionByMainSystemID(this.ViewModel.SelectedUserQuestionMainSystemID.Value);
                        NavigationUtility.NavigateToReleaseQuestionFromPushNotification(this.ViewModel.UserLearningActivity, this.ViewModel.UserExam, selectedQuestion.UserQuestionID);
                    }
                    else
                    {
                        NavigationUtility.OpenActivity(this.ViewModel.UserLearningActivity, this.ViewModel.LearningActivity, this.ViewModel.CurrentUser, false, true);
                    }
                });
            });
        }

        /// <summary>
        /// Skips UI updates while the app is backgrounded, because OnResume reads the latest
        /// progress instead. Updates are posted to the main thread since views may only be changed
        /// there.
        /// </summary>
        private void HandleActivityDownloadProgressUpdated(object sender, DownloadProgressUpdatedEventArgs e)
        {
            if (!MelviTec.AppDelegateBase.Instance.AppIsBackgrounded)
            {
                Utility.InvokeOnMainThread(() =>
                {
                    this.UpdateProgressView((float)e.DownloadProgress);
                });
            }
        }
        
        /// <summary>
        /// Stores the manager's user learning activity so navigation uses that record, then marks
        /// completion. It opens the activity at once when the app is in the foreground, otherwise
        /// OnResume does it later.
        /// </summary>
        private void HandleActivityDownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            UserActivityDownloadManager targetMonitor = sender as UserActivityDownloadManager;

            this.ViewModel.SetUserLearningActivity(targetMonitor.ManagedUserActivity);

            m_isDownloadComplete = true;
            if (!MelviTec.AppDelegateBase.Instance.AppIsBackgrounded)
                OpenDownloadedActivityView();
        }

        private void HandleActivityDownloadFailed(object sender, DownloadFailedEventArgs e)
        {
            UserActivityDownloadManager targetMonitor = (UserActivityDownloadManager)sender;

            // Alerts only when the status reads WaitingToRestart, as a failed download leaves it;
            // other statuses, such as one set by a cancel, show nothing.
            if (targetMonitor.DownloadStatus == UserActivityDownloadStatus.WaitingToRestart)
            {
                // The alert is shown on the main thread, and its OK button dismisses this screen.
                Utility.InvokeOnMainThread(() =>
                {
                    MelviTec.DialogUtility.ShowAlertDialog(LocalizedWord.DownloadFailed, LocalizedInstruction.ProblemWhenDownloadingOnlineCourse(this.ViewModel.LearningActivity.Title), LocalizedButton.OK, () =>
                    {
                        NavigationUtility.DismissCurrentController(true, null);
                    });
                });
            }
        }
    }
}
