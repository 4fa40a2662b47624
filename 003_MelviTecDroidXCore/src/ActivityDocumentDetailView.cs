/*
 * Shows one learning asset on its own screen. A video asset gets a cover image that opens the
 * video view when tapped, and every other asset type is played inline through the audio view. The
 * view model is built in CreateViewModel from the asset and user activity handed over through the
 * shared AndroidStateActivity instance, and OnCreate relies on ViewModel already being set when it
 * reads AssetToDisplay. Audio progress and playback status feed the view model's elapsed time and
 * engagement timer. OnResume refreshes the caption and restores the audio position, and OnDestroy
 * stops the timer and writes the view history record.
 */
using System;
using Android.App;
using Android.Content;  
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using MelviTec.DroidXCore;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Declaring ScreenSize and Orientation as handled changes means Android does not recreate the
    /// activity on rotation, so OnCreate does not run again and the audio view keeps its state.
    /// </summary>
    [Activity(Label = "ActivityDocumentDetailView", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, Theme = "@style/OasisTheme.Activity")]
    public class ActivityDocumentDetailView : OasisAppCompatActivityBase
    {
        public ActivityDocumentDetailViewModel ViewModel { get; private set; }

        /// <summary>
        /// Copies of the objects taken from the shared state; they stay here after CreateViewModel
        /// clears the shared fields.
        /// </summary>
        private LearningActivityAsset TargetLearningActivityAsset;
        private UserLearningActivity CurrentUserLearningActivity;
        private Android.Widget.TextView documentCaption_tv;
        /// <summary>
        /// OnResume skips ReloadData on the first resume, because the view model was just built,
        /// and reloads on every later resume.
        /// </summary>
        private bool m_isFirstLoad = true;

        private AndroidX.AppCompat.Widget.Toolbar toolbar;

        /// <summary>
        /// Decoded from the asset's icon file; stays null when there is no icon path or the file is
        /// missing, which selects the fallback movie icon.
        /// </summary>
        private Bitmap m_coverImage;

        private ConstraintLayout m_videoCoverLayout;
        private ImageView m_videoCoverIV;
        private ImageView m_videoPlayIconIV;

        private OasisAudioView m_audioPlayer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // if app crash, just back to landing page
            if(AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Skips all view setup, so the views and fields stay null; OnResume checks the
                // same flag and returns before touching them.
                return;
            }

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.ActivityDocumentDetail);

            // Initialize UI 
            toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.Title = ViewModel.AssetToDisplay.AssetName;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            m_videoCoverLayout = FindViewById<ConstraintLayout>(Resource.Id.videocover_constraintlayout);
            m_videoCoverIV = FindViewById<ImageView>(Resource.Id.document_cover_iv);
            m_videoPlayIconIV = FindViewById<ImageView>(Resource.Id.playicon_iv);

            documentCaption_tv = FindViewById<TextView>(Resource.Id.document_caption_tv);
            m_audioPlayer = FindViewById<OasisAudioView>(Resource.Id.audioplayer_oavPlayer);

            // Only the video type takes this branch; any other asset type, not just audio, goes to
            // the audio player below.
            if (ViewModel.AssetToDisplay.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Video)
            {
                m_videoCoverLayout.Visibility = ViewStates.Visible;
                m_audioPlayer.Visibility = ViewStates.Gone;

                if (!string.IsNullOrEmpty(ViewModel.AssetToDisplay.IconImageFilePath))
                {
                    // The stored icon path is relative and is turned into an absolute path before
                    // the existence check.
                    string coverImageAbsPath = FileUtility.GetAbsoluteFilePath(ViewModel.AssetToDisplay.IconImageFilePath);
                    if (System.IO.File.Exists(coverImageAbsPath))
                    {
                        m_coverImage = BitmapFactory.DecodeFile(coverImageAbsPath);
                    }
                }

                if (m_coverImage != null)
                {
                    m_videoCoverIV.SetImageBitmap(m_coverImage);
                }
                else
                {
                    m_videoCoverIV.SetImageResource(Resource.Drawable.icon_movie);
                }

                // The cover and the play icon both open the video, so a tap anywhere on the cover
                // works.
                m_videoCoverIV.Click += OpenVideo;
                m_videoPlayIconIV.Click += OpenVideo;
                 

            }
            else
            {
                m_videoCoverLayout.Visibility = ViewStates.Gone;
                m_audioPlayer.Visibility = ViewStates.Visible;

                // A downloaded local file is preferred; without an asset path the player streams
                // from the download URL instead.
                if (!string.IsNullOrEmpty(ViewModel.AssetToDisplay.AssetPath))
                {
                    m_audioPlayer.MediaURL = FileUtility.GetAbsoluteFilePath(ViewModel.AssetToDisplay.AssetPath);
                }
                else
                {
                    m_audioPlayer.MediaURL = ViewModel.AssetToDisplay.AssetDownloadURL;
                }

                m_audioPlayer.AssetTitle = ViewModel.AssetToDisplay.AssetName;
                m_audioPlayer.CoverImageFilePath = ViewModel.AssetToDisplay.IconImageFilePath;
                // Removing before adding leaves a single subscription even if this code runs again
                // on the same instance.
                m_audioPlayer.AssetElapsedTimeChanged -= HandleAudioElapsedTimeChanged;
                m_audioPlayer.AssetElapsedTimeChanged += HandleAudioElapsedTimeChanged;
                // Engagement time counts while the audio plays.
                MediaPlayerService.PlaybackStatusChanged -= HandleAudioPlaybackStatusChanged;
                // The same handler is removed in OnDestroy so the service event stops calling into
                // this activity once it is destroyed.
                MediaPlayerService.PlaybackStatusChanged += HandleAudioPlaybackStatusChanged;
            }
        }

        /// <summary>
        /// Consumes the asset and user activity left in the shared state and throws if either is
        /// missing, so this screen cannot start without both.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            if (AndroidStateActivity.Instance.LearningActivityAsset != null && AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                TargetLearningActivityAsset = AndroidStateActivity.Instance.LearningActivityAsset;
                CurrentUserLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;

                ViewModel = new ActivityDocumentDetailViewModel(TargetLearningActivityAsset, CurrentUserLearningActivity);

                // Reset the state.
                AndroidStateActivity.Instance.LearningActivityAsset = null;
                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else
            {
                throw new Exception("Need TargetLearningActivityAsset & UserLearningActivity to create ActivityDocumentDetailViewModel");
            }
        }

        private void OpenVideo(object sender, EventArgs e)
        {
            // Navigates only while AppDelegateBase.CurrentActivity is this instance, so a tap that
            // arrives after another screen has taken over is ignored.
            if (AppDelegateBase.CurrentActivity == this)
            {
                NavigationUtility.NavigateToVideoModalView(ViewModel.AssetToDisplay, ViewModel.ManagedUserLearningActivity, false);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // if app crash, just return
            if (AndroidStateActivity.Instance.IsCrashEncounter)
            {
                return;
            }

            if (m_isFirstLoad == false)
            {
                ViewModel.ReloadData();
            }

            //Update Caption
            if (!string.IsNullOrEmpty(ViewModel.AssetToDisplay.Caption))
            {
                // The caption is stored as HTML and converted to styled text; an empty caption
                // shows the view model's NoCaptionText instead.
                documentCaption_tv.SetText(AndroidUtility.ConvertHTMLtoSpanned(ViewModel.AssetToDisplay.Caption, Android.Text.FromHtmlOptions.ModeLegacy
                                                                               | Android.Text.FromHtmlOptions.ModeCompact | Android.Text.FromHtmlOptions.SeparatorLineBreakParagraph), TextView.BufferType.Normal);
            }
            else
            {
                documentCaption_tv.Text = ViewModel.NoCaptionText;
            }

            if (ViewModel.CurrentAssetViewHistory != null)
            {
                // only for audio
                
                if (ViewModel.CurrentAssetViewHistory.ElapsedTimeInSeconds != null && ViewModel.AssetToDisplay.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Audio)
                {
                    if (ViewModel.CurrentAssetViewHistory != null)
                    {
                        if (ViewModel.CurrentAssetViewHistory.ElapsedTimeInSeconds.HasValue)
                        {
                            // Seeks when no service is bound, or when one is bound but not
                            // playing, so resuming never jumps a track that is already playing.
                            if (!m_audioPlayer.ServiceBound || (m_audioPlayer.ServiceBound && !m_audioPlayer.MediaPlayerService.IsCurrentlyPlaying))
                            {
                                m_audioPlayer.MoveToLastDuration(ViewModel.CurrentAssetViewHistory.ElapsedTimeInSeconds.Value); // last duration is media file's duration not video player's duration.
                            }
                        }
                    }
                }
            }

            m_isFirstLoad = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // Order matters here: the service handler is removed first, tracking is stopped, and
            // only then is the view history record written.
            base.OnDestroy();
            MediaPlayerService.PlaybackStatusChanged -= HandleAudioPlaybackStatusChanged;

            // stop countting engagement time 
            ViewModel.StopTrackingEngagementTime();

            // update data to database
            ViewModel.UpdateViewHistoryRecord();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar's up arrow behaves exactly like the back button.
                case global::Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        #region Handle Event

        /// <summary>
        /// Keeps the furthest position reached: with TimeElapsed at 120, a seek back to 30 leaves
        /// it at 120, and playing on to 130 raises it to 130.
        /// </summary>
        private void HandleAudioElapsedTimeChanged(object sender, OasisAudioView.AssetElapsedTimeChangedEventArgs e)
        {
            int audioElapsedTime = e.ElapsedTime; //seconds, real time in media
            if (audioElapsedTime > ViewModel.TimeElapsed)
            {
                ViewModel.SetTimeElapsed(audioElapsedTime);
            }
        }

        private void HandleAudioPlaybackStatusChanged(object sender, MediaPlayerService.PlaybackStatusChangedEventArgs e)
        {
            // Playing starts the engagement timer and any other status stops it, so paused or
            // stopped audio does not count.
            if (e.NewStatus == MediaPlayerService.PlaybackStatus.Playing)
            {
                ViewModel.StartTrackingEngagementTime();
            }
            else
            {
                ViewModel.StopTrackingEngagementTime();
            }
        }

        #endregion
    }
}
