/*
 * Plays a question video full screen, using a view model placed in shared state by the calling
 * screen. CreateViewModel picks up that model or throws. OnCreate sets the video path, or shows a
 * message and finishes if there is no path. OnResume starts playback. Play and pause changes
 * toggle keep-screen-on, and the Done action behaves like the back key.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;


namespace MelviTec.DroidXCore
{
    [Activity(Label = "VideoQuestionModalView", Theme = "@style/OasisTheme.ActivityFullScreen", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class VideoQuestionModalView : OasisAppCompatActivityBase
    {
        OasisCustomVideoView m_videoPlayer = null;
        ProgressBar m_loadingIndicator = null;
        /// <summary>
        /// Item id for the Done action, matched in OnOptionsItemSelected.
        /// </summary>
        const int m_doneMenuId = 99;
        IMenu m_menu = null;

        public ViewModel.VideoQuestionModalViewModel ViewModel { get; private set; }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.VideoModalLayout);
                m_videoPlayer = FindViewById<OasisCustomVideoView>(Resource.Id.videoplayer_ovvPlayer);
                m_loadingIndicator = FindViewById<ProgressBar>(Resource.Id.loading_indicator);
                
                Console.WriteLine(AppDelegateBase.CurrentActivity);

                // FileUtility resolves the stored path to an absolute file path before it is given
                // to the player.
                if (!string.IsNullOrEmpty(ViewModel.VideoPath))
                {
                    m_videoPlayer.BaseVideoView.SetVideoPath(FileUtility.GetAbsoluteFilePath(ViewModel.VideoPath));
                }
                else
                {
                    Toast.MakeText(this, LanguageManager.LocalizedWord.CannotFindVideo, ToastLength.Long).Show();
                    Finish();
                }

                // Removing the handler before adding it keeps a single subscription if this code
                // runs again.
                m_videoPlayer.BaseVideoView.VideoPlayPauseChange -= HandlePlayPauseChange;
                m_videoPlayer.BaseVideoView.VideoPlayPauseChange += HandlePlayPauseChange;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            if(AndroidStateActivity.Instance.VideoQuestionModalViewModel!= null)
            {
                // The view model is handed over through shared state and cleared when the screen
                // finishes, so a recreated screen can pick it up again.
                ViewModel = AndroidStateActivity.Instance.VideoQuestionModalViewModel;
            }
            else
            {
                throw new Exception("Need VideoQuestionModalViewModel  to create VideoQuestionModalView");
            }
        }

        /// <summary>
        /// The screen is kept on only while the video is playing and may turn off again once it
        /// pauses or stops.
        /// </summary>
        void HandlePlayPauseChange(object sender, OasisCustomVideoView.OasisVideoView.VideoPlayPauseEventArgs e)
        {
            if(e.IsPlaying)
            {
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            }
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Configuration changes arrive here instead of recreating the activity, and each one
            // requests free rotation across all sensor orientations.
            RequestedOrientation = ScreenOrientation.FullSensor;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                PlayVideo();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            // The shared slot is cleared only when the screen is truly finishing, and only if it
            // still holds this same view model, so a newer model stored there is left in place.
            if (IsFinishing && ViewModel != null && AndroidStateActivity.Instance.VideoQuestionModalViewModel == ViewModel)
            {
                AndroidStateActivity.Instance.VideoQuestionModalViewModel = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// The video surface is drawn above the window, and the cover image and play icon are
        /// hidden before playback starts.
        /// </summary>
        void PlayVideo()
        {
            m_videoPlayer.BaseVideoView.SetZOrderOnTop(true);
            m_videoPlayer.CoverImageView.Visibility = ViewStates.Gone;
            m_videoPlayer.PlayIconBackgroundFrameLayout.Visibility = ViewStates.Gone;
            m_videoPlayer.BaseVideoView.Start();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, m_doneMenuId, 0, LanguageManager.LocalizedWord.Done).SetShowAsAction(ShowAsAction.Always);
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == m_doneMenuId)
            {
                // Done follows the same path as the back key, which finishes the screen through
                // the base implementation.
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }


        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
    }
}
