/*
 * Plays one learning-asset video full screen and keeps its viewing record in a view model.
 * CreateViewModel takes the asset and the user activity left on the AndroidStateActivity singleton
 * and then clears them. OnCreate reads that ViewModel, wires the player's events, and picks either
 * a local file or the download URL. Play, pause and buffering events start and stop
 * engagement-time tracking, while prepare, pause, completion and elapsed-time events store the
 * position in whole seconds. Pause, destroy and completion persist the view history. Each resume
 * seeks to the stored position and starts playback, and the close icon's visibility follows the
 * media controller.
 */
using Android.OS;
using Android.Content;
using Android.Content.Res;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Runtime;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.PM;
using System;
using MelviTec.BusinessModel;
using static Android.Views.View;
using Android.Net;


namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Orientation and screen-size changes are declared as handled here, so rotating does not
    /// recreate the activity and the one-shot state is not read again.
    /// </summary>
    [Activity(Label = "VideoModalView", Theme = "@style/OasisTheme.ActivityFullScreen",  ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.ScreenSize))]

    public class VideoModalView : MelviTec.DroidXCore.OasisAppCompatActivityBase, View.IOnFocusChangeListener
    {
        public MelviTec.ViewModel.VideoModalViewModel ViewModel { get; private set; }
        private OasisCustomVideoView m_videoPlayer;
        private ProgressBar m_loadingIndicator;
        private ImageView m_closeIcon;
        private Drawable _closeIconDrawable;


        private LearningActivityAsset SelectedData { get; set; }
        private UserLearningActivity ManagedUserLearningActivity { get; set; }
        /// <summary>
        /// Item id of the Done menu entry, matched again in OnOptionsItemSelected.
        /// </summary>
        private const int m_doneMenuId = 99;
        private IMenu m_menu;

        /// <summary>
        /// All view setup is skipped when a crash has been flagged, leaving the fields null;
        /// OnPause and OnDestroy do nothing when m_videoPlayer was never set.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if(!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.VideoModalLayout);

                m_videoPlayer = FindViewById<OasisCustomVideoView>(Resource.Id.videoplayer_ovvPlayer);
                m_loadingIndicator = FindViewById<ProgressBar>(Resource.Id.loading_indicator);
                m_closeIcon = FindViewById<ImageView>(Resource.Id.closeicon_iv);


                // Removing each handler before adding it keeps a single subscription per handler.
                m_videoPlayer.BaseVideoView.Prepared -= PrepareVideoPlay;
                m_videoPlayer.BaseVideoView.Prepared += PrepareVideoPlay;
                m_videoPlayer.BaseVideoView.Completion -= CompletionVideoPlay;
                m_videoPlayer.BaseVideoView.Completion += CompletionVideoPlay;
                m_videoPlayer.BaseVideoView.AssetElapsedTimeChanged -= HandleVideoElapsedTimeChanged;
                m_videoPlayer.BaseVideoView.AssetElapsedTimeChanged += HandleVideoElapsedTimeChanged;
                // Controller focus changes are routed to OnFocusChange, which shows or hides the
                // close icon.
                m_videoPlayer.BaseMediaController.OnFocusChangeListener = this;
                m_videoPlayer.BaseMediaController.ViewAttachedToWindow -= BaseMediaControllerAttached;
                m_videoPlayer.BaseMediaController.ViewAttachedToWindow += BaseMediaControllerAttached;
                m_videoPlayer.BaseMediaController.ViewDetachedFromWindow -= BaseMediaControllerDetached;
                m_videoPlayer.BaseMediaController.ViewDetachedFromWindow += BaseMediaControllerDetached;

                _closeIconDrawable = this.Resources.GetDrawable(Resource.Drawable.clear_black, null);
                // SrcIn tints only the icon's own pixels and leaves the transparent areas clear.
                _closeIconDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#F4F4F4"), PorterDuff.Mode.SrcIn);
                m_closeIcon.SetImageDrawable(_closeIconDrawable);
                m_closeIcon.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#26FFFFFF"));
                m_closeIcon.Click += M_closeIcon_Click;

                // A stored local path wins; a null or empty path streams from the download URL
                // instead.
                if (!string.IsNullOrEmpty(ViewModel.CurrentlyPlayingAsset.AssetPath))
                {
                    m_videoPlayer.BaseVideoView.SetVideoPath(FileUtility.GetAbsoluteFilePath(ViewModel.CurrentlyPlayingAsset.AssetPath));
                }
                else
                {
                    var myVideoUri = Android.Net.Uri.Parse(ViewModel.CurrentlyPlayingAsset.AssetDownloadURL);
                    m_videoPlayer.BaseVideoView.SetVideoURI(myVideoUri);
                }

                m_videoPlayer.BaseVideoView.VideoPlayPauseChange -= HandlePlayPauseChange;
                m_videoPlayer.BaseVideoView.VideoPlayPauseChange += HandlePlayPauseChange;

                m_videoPlayer.VideoBuffering -= HandleVideoBuffering;
                m_videoPlayer.VideoBuffering += HandleVideoBuffering;

                // The close icon is 50dp with a 15dp margin, reduced to 25dp and 10dp on phones;
                // both margins are measured from the top left.
                int iconMargin, iconSize;
                iconSize = AndroidUtility.ConvertDpToPixels(this, 50);
                iconMargin = AndroidUtility.ConvertDpToPixels(this, 15);

                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    iconSize =  AndroidUtility.ConvertDpToPixels(this, 25);
                    iconMargin = AndroidUtility.ConvertDpToPixels(this, 10);

                }
                RelativeLayout.LayoutParams viewCloseIconlayoutParams = new RelativeLayout.LayoutParams(iconSize, iconSize)
                {
                    LeftMargin = iconMargin,
                    TopMargin = iconMargin
                };
                m_closeIcon.LayoutParameters = viewCloseIconlayoutParams;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // Both values must be present; otherwise an exception is thrown and no view model is
            // created.
            if (AndroidStateActivity.Instance.LearningActivityAsset != null
                && AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                SelectedData = AndroidStateActivity.Instance.LearningActivityAsset;
                ManagedUserLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;

                ViewModel = new MelviTec.ViewModel.VideoModalViewModel(SelectedData, ManagedUserLearningActivity);

                // Clearing the singleton makes this a one-shot handoff, so a later call finds
                // nulls and throws unless the values are set again.
                AndroidStateActivity.Instance.LearningActivityAsset = null;
                AndroidStateActivity.Instance.UserLearningActivity = null;


            }
            else
            {
                throw new Exception($"Need SelectedData, ManagedUserLearningActivity  to create VideoModalViewModel");
            }
        }

        private void M_closeIcon_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }


        /// <summary>
        /// Buffering pauses engagement tracking, and rendering start or buffering end resumes it.
        /// </summary>
        private void HandleVideoBuffering(object sender, OasisCustomVideoView.VideoBufferingEventArgs e)
        {
            if (e.IsBuffering)
            {
                ViewModel.StopTrackingEngagementTime();
            }
            else
            {
                ViewModel.StartTrackingEngagementTime();
            }
        }

        /// <summary>
        /// Keeps the screen awake only while playing and ties engagement tracking to play and
        /// pause.
        /// </summary>
        private void HandlePlayPauseChange(object sender, OasisCustomVideoView.OasisVideoView.VideoPlayPauseEventArgs e)
        {
            if (e.IsPlaying)
            {
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                ViewModel.StartTrackingEngagementTime();
            }
            else
            {
                Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                ViewModel.StopTrackingEngagementTime();
            }
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Example: a stored 42 seconds seeks to 42000 ms; a missing or negative value
                // leaves the position unchanged.
                if (ViewModel.AssetViewHistory != null)
                {
                    if (ViewModel.AssetViewHistory.ElapsedTimeInSeconds.HasValue)
                    {
                        if (ViewModel.AssetViewHistory.ElapsedTimeInSeconds.Value >= 0
                            && m_videoPlayer.BaseVideoView != null)
                        {
                            m_videoPlayer.BaseVideoView.SeekTo(
                                (int)TimeSpan.FromSeconds(ViewModel.AssetViewHistory.ElapsedTimeInSeconds.Value).TotalMilliseconds);
                        }
                    }
                }
                // Playback starts on every resume, including the first one after OnCreate.
                PlayVideo();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            if (m_videoPlayer == null)
            {
                return;
            }

            // The position is saved in truncated whole seconds before tracking stops and the
            // record is written, so the stored time is where playback was left.
            ViewModel.SetVideoTimeElapsed((int)TimeSpan.FromMilliseconds(m_videoPlayer.BaseVideoView.CurrentPosition).TotalSeconds);
            ViewModel.StopTrackingEngagementTime();
            ViewModel.UpdateViewHistoryRecord();

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (m_videoPlayer == null)
            {
                return;
            }

            // Runs the same save, stop and persist sequence as OnPause, then detaches the
            // handlers.
            ViewModel.SetVideoTimeElapsed((int)Math.Floor(TimeSpan.FromMilliseconds(m_videoPlayer.BaseVideoView.CurrentPosition).TotalSeconds));
            ViewModel.StopTrackingEngagementTime();
            ViewModel.UpdateViewHistoryRecord();

            m_videoPlayer.BaseVideoView.Prepared -= PrepareVideoPlay;
            m_videoPlayer.BaseVideoView.Completion -= CompletionVideoPlay;
            m_videoPlayer.BaseVideoView.VideoPlayPauseChange -= HandlePlayPauseChange;
            m_videoPlayer.VideoBuffering -= HandleVideoBuffering;
        }

        private void PlayVideo()
        {
            // Places the video surface above the activity window, hides the cover and overlay,
            // then starts playback and tracking.
            m_videoPlayer.BaseVideoView.SetZOrderOnTop(true);
            m_videoPlayer.CoverImageView.Visibility = ViewStates.Gone;
            m_videoPlayer.PlayIconBackgroundFrameLayout.Visibility = ViewStates.Gone;
            m_videoPlayer.BaseVideoView.Start();
            ViewModel.StartTrackingEngagementTime();
        }

        /// <summary>
        /// Stores the position the player reports when it becomes prepared.
        /// </summary>
        private void PrepareVideoPlay(object sender, EventArgs e)
        {

            ViewModel.SetVideoTimeElapsed((int)TimeSpan.FromMilliseconds(m_videoPlayer.BaseVideoView.CurrentPosition).TotalSeconds);
        }


        /// <summary>
        /// On completion the full duration is stored as elapsed, so 185300 ms becomes 185 s;
        /// tracking then stops and the record is saved.
        /// </summary>
        private void CompletionVideoPlay(object sender, EventArgs e)
        {
            ViewModel.SetVideoTimeElapsed((int)TimeSpan.FromMilliseconds(m_videoPlayer.BaseVideoView.Duration).TotalSeconds);
            ViewModel.StopTrackingEngagementTime();
            ViewModel.UpdateViewHistoryRecord();

        }

        /// <summary>
        /// Only ever raises the stored time: with 120 stored, a pause at 90 keeps 120 and a pause
        /// at 150 stores 150.
        /// </summary>
        private void HandleVideoElapsedTimeChanged(object sender, OasisCustomVideoView.OasisVideoView.AssetElapsedTimeChangedEventArgs e)
        {

            var currentElapsedTime = e.ElapsedTime;
            if (currentElapsedTime > ViewModel.VideoTimeElapsed)
            {
                ViewModel.SetVideoTimeElapsed(currentElapsedTime);

            }

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Done is always shown as an action, and selecting it behaves like pressing back.
            menu.Add(0, m_doneMenuId, 0, LanguageManager.LocalizedWord.Done).SetShowAsAction(ShowAsAction.Always);
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
          

            if (item.ItemId == m_doneMenuId)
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

        /// <summary>
        /// Invisible rather than Gone keeps the close icon's space in the layout.
        /// </summary>
        public void OnFocusChange(View v, bool hasFocus)
        {
            if (hasFocus)
            {
                m_closeIcon.Visibility = ViewStates.Visible;
            }
            else
            {
                m_closeIcon.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// The close icon shows while the controller is attached to a window and hides when the
        /// controller is detached.
        /// </summary>
        private void BaseMediaControllerAttached(object sender, ViewAttachedToWindowEventArgs e)
        {
            m_closeIcon.Visibility = ViewStates.Visible;
        }

        private void BaseMediaControllerDetached(object sender, ViewDetachedFromWindowEventArgs e)
        {
            m_closeIcon.Visibility = ViewStates.Invisible;
        }
    }
}
