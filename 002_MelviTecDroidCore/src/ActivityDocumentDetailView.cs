/*
 * Shows one learning-activity asset either as a tappable video cover that opens a separate video
 * view or as an embedded audio player, and records how long the user engages with it.
 * CreateViewModel takes the asset and user activity handed over through the shared
 * AndroidStateActivity singleton and clears that hand-off. OnCreate wires the views by asset type,
 * and OnResume refreshes the caption and restores the saved audio position. Audio events feed
 * elapsed time and engagement tracking into the view model, and OnDestroy stops tracking and
 * writes the view-history record.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using MelviTec.ViewModel;
using Android.Support.Design.Widget;
using Android.Runtime;
using Android.Support.Constraints;
using MelviTec.Service;
using Android.Media;
using System.IO;
using MelviTec.BusinessModel;
using Android.Text;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Handling orientation and screen-size changes here means rotation does not recreate the
    /// activity, so OnCreate does not rerun and the audio player and its event subscriptions
    /// survive a rotation.
    /// </summary>
    [Activity(Label = "ActivityDocumentDetailView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ActivityDocumentDetailView : OasisAppCompatActivityBase
    {
        #region Fields

        /// <summary>
        /// Lets OnResume skip ReloadData on the first resume, when the view model has only just
        /// been built; OnResume clears it at the end of each run.
        /// </summary>
        private bool m_isFirstLoad = true;
        private LearningActivityAsset TargetLearningActivityAsset;
        private UserLearningActivity CurrentUserLearningActivity;

        private Android.Support.V7.Widget.Toolbar toolbar;

        /// <summary>
        /// Stays null when the asset has no icon path or the file is absent, which selects the
        /// built-in movie drawable instead.
        /// </summary>
        private Bitmap m_coverImage = null;
        private ConstraintLayout m_videoCoverLayout;
        private ImageView m_videoCoverIV;
        private ImageView m_videoPlayIconIV;

        private OasisAudioView m_audioPlayer;

        private TextView m_documentCaption_tv; 

        #endregion

        #region Properties

        public ActivityDocumentDetailViewModel ViewModel { get; private set; }
        #endregion

        #region Activity Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the crash flag is set, no layout is inflated and the view fields stay null;
            // OnResume checks the same flag, so it never touches them either.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityDocumentDetail);

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.AssetToDisplay.AssetName;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_videoCoverLayout = FindViewById<ConstraintLayout>(Resource.Id.videocover_constraintlayout);
                m_videoCoverIV = FindViewById<ImageView>(Resource.Id.document_cover_iv);
                m_videoPlayIconIV = FindViewById<ImageView>(Resource.Id.playicon_iv);

                m_documentCaption_tv = FindViewById<TextView>(Resource.Id.document_caption_tv); 
                m_audioPlayer = FindViewById<OasisAudioView>(Resource.Id.audioplayer_oavPlayer);

                // Every type ID other than VideoAsset takes the audio branch, so only video assets
                // get the cover and tap-to-open behaviour.
                if (ViewModel.AssetToDisplay.LearningActivityAssetTypeID == (int)LearningActivityAsset.LearningActivityAssetType.VideoAsset)
                {
                    m_videoCoverLayout.Visibility = ViewStates.Visible;
                    m_audioPlayer.Visibility = ViewStates.Gone;

                    if (!String.IsNullOrEmpty(ViewModel.AssetToDisplay.IconImageFilePath))
                    {
                        string imageAbsoutePath = FileUtility.GetAbsoluteFilePath(ViewModel.AssetToDisplay.IconImageFilePath);

                        if (System.IO.File.Exists(imageAbsoutePath))
                        {
                            m_coverImage = BitmapFactory.DecodeFile(imageAbsoutePath);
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

                    m_videoCoverIV.Click += OpenVideo;
                    m_videoPlayIconIV.Click += OpenVideo;
                }
                else
                {
                    m_videoCoverLayout.Visibility = ViewStates.Gone;
                    m_audioPlayer.Visibility = ViewStates.Visible;

                    // A stored AssetPath is resolved to an absolute local file and preferred; with
                    // no local path, the player streams from the download URL.
                    if (!String.IsNullOrEmpty(ViewModel.AssetToDisplay.AssetPath))
                    {
                        m_audioPlayer.MediaURL = FileUtility.GetAbsoluteFilePath(ViewModel.AssetToDisplay.AssetPath);
                    }
                    else
                    {
                        m_audioPlayer.MediaURL = ViewModel.AssetToDisplay.AssetDownloadURL;
                    }

                    m_audioPlayer.AssetTitle = ViewModel.AssetToDisplay.AssetName;
                    m_audioPlayer.CoverImageFilePath = ViewModel.AssetToDisplay.IconImageFilePath;

                    // Removing each handler before adding it keeps a single registration, so one
                    // event never runs the same handler twice.
                    m_audioPlayer.AssetElapsedTimeChanged -= HandleAudioElapsedTimeChanged;
                    m_audioPlayer.AssetElapsedTimeChanged += HandleAudioElapsedTimeChanged;

                    MediaPlayerService.PlaybackStatusChanged -= HandleAudioPlaybackStatusChanged;
                    // This subscription is removed in OnDestroy, so the event stops calling into
                    // this activity once it is destroyed.
                    MediaPlayerService.PlaybackStatusChanged += HandleAudioPlaybackStatusChanged;
                   
                }
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // Both hand-off values must be present, or creation throws. Clearing them after use
            // means a later creation without a fresh hand-off also throws.
            if (AndroidStateActivity.Instance.LearningActivityAsset != null && AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                TargetLearningActivityAsset = AndroidStateActivity.Instance.LearningActivityAsset;
                CurrentUserLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;

                ViewModel = new ActivityDocumentDetailViewModel(TargetLearningActivityAsset, CurrentUserLearningActivity);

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
            // A tap only navigates while this activity is the current one, so a tap that arrives
            // after another screen has come to the front does nothing.
            if (AppDelegateBase.CurrentActivity == this)
            {
                NavigationUtility.NavigateToVideoModalView(ViewModel.AssetToDisplay, ViewModel.ManagedUserLearningActivity, false);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // On later resumes, such as a return from the video view, the view model reloads
                // so the caption and view history reflect any changes.
                if (!m_isFirstLoad)
                {
                    ViewModel.ReloadData();
                }

                //Caption
                if (!string.IsNullOrEmpty(ViewModel.AssetToDisplay.Caption))
                {
                    // The caption is treated as HTML and converted to styled text in compact mode;
                    // an empty caption falls back to the view model's placeholder text.
                    m_documentCaption_tv.SetText(AndroidUtility.ConvertHTMLtoSpanned(ViewModel.AssetToDisplay.Caption, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                }
                else
                {
                    m_documentCaption_tv.Text = ViewModel.NoCaptionText;
                }


                //Elapsed Time
                if (ViewModel.CurrentAssetViewHistory != null)
                {
                    // Seeking to a saved position applies only to audio assets that have a
                    // recorded elapsed time.
                    if (ViewModel.CurrentAssetViewHistory.ElapsedTimeInSeconds != null && ViewModel.AssetToDisplay.LearningActivityAssetTypeID == (int)LearningActivityAsset.LearningActivityAssetType.AudioAsset)
                    {
                        if (ViewModel.CurrentAssetViewHistory != null)
                        {
                            if (ViewModel.CurrentAssetViewHistory.ElapsedTimeInSeconds.HasValue)
                            {
                                // Because && binds tighter than ||, this reads as (bound and not
                                // playing) or not bound, so it seeks unless a bound service is
                                // already playing, and a resume does not pull running playback
                                // back to the saved point.
                                if (m_audioPlayer.ServiceBound && !m_audioPlayer.MediaPlayerService.IsCurrentlyPlaying || !m_audioPlayer.ServiceBound)
                                {
                                    m_audioPlayer.MoveToLastDuration(ViewModel.CurrentAssetViewHistory.ElapsedTimeInSeconds.Value);
                                }
                            }
                        }
                    }
                }

                m_isFirstLoad = false;
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Engagement tracking is stopped explicitly because, once this handler is removed, a
            // later non-Playing status can no longer stop it.
            MediaPlayerService.PlaybackStatusChanged -= HandleAudioPlaybackStatusChanged;
            ViewModel.StopTrackingEngagementTime();
            ViewModel.UpdateViewHistoryRecord();
        }

        #endregion

        #region Actions

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's Up arrow, enabled in OnCreate, is routed to the same path as the
            // system Back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
        #endregion

        #region Handlers

        void HandleAudioElapsedTimeChanged(object sender, OasisAudioView.AssetElapsedTimeChangedEventArgs e)
        {
            var timeElapsed = e.ElapsedTime;
            // Only a larger value is stored, so the recorded time never moves backwards: with 120
            // s recorded, a seek back to 30 s sends 30, which is ignored, and 120 remains.
            if (timeElapsed > ViewModel.TimeElapsed)
            {
                ViewModel.SetTimeElapsed(timeElapsed);
            }
        }

        void HandleAudioPlaybackStatusChanged(object sender,
                                                MediaPlayerService.PlaybackStatusChangedEventArgs e)
        {
            // Any status other than Playing, such as a pause or stop, ends the current
            // engagement-tracking interval.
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
