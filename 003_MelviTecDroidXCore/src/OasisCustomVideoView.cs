/*
 * Builds a video player in code as a fixed-ratio layout that stacks four children: a full-size
 * video view, a bottom strip that anchors the media controller, a cover image and a black
 * play-icon overlay. Later children draw over earlier ones. Once the video is prepared the overlay
 * appears, along with the cover if it holds a drawable. Tapping the play icon or calling PlayVideo
 * starts playback and hides both. Media-player info callbacks become VideoBuffering events, the
 * nested video view raises play/pause and elapsed-time events, and the nested controller lifts its
 * anchor strip by its own height.
 */
using System;

using Android.Widget;
using Android.Content;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.OS;
using Android.Runtime;

namespace MelviTec.DroidXCore
{
    public class OasisCustomVideoView : FixedAspectRatioRelativeLayout, MediaPlayer.IOnInfoListener, MediaPlayer.IOnPreparedListener
    {
        /// <summary>
        /// Carries whether playback is waiting on buffering; false is also sent once frames start
        /// rendering.
        /// </summary>
        public class VideoBufferingEventArgs : EventArgs
        {
            public bool IsBuffering { get; set; }
            public VideoBufferingEventArgs(bool isBuffer) { IsBuffering = isBuffer; }
        }

        private ImageView ivCoverImage;
        private FrameLayout flPlayIconBackground;
        private ImageView ivPlayIcon;
        private OasisVideoView vvVideoView;
        private FrameLayout flVideoControlFrame;
        private ProgressBar pbLoadingIndicator;
        /// <summary>
        /// Built in ConstructView with the bottom strip as its anchor view.
        /// </summary>
        private OasisMediaController m_mediaController;

        #region Events and Properties

        /// <summary>
        /// These accessors expose the inner children so hosting code can wire their events and
        /// toggle the overlays itself.
        /// </summary>
        public OasisMediaController BaseMediaController { get { return m_mediaController; } }
        public OasisVideoView BaseVideoView { get { return vvVideoView; } }

        public ImageView CoverImageView { get { return ivCoverImage; } }
        public FrameLayout PlayIconBackgroundFrameLayout { get { return flPlayIconBackground; } }

        public ProgressBar LoadingIndicatorProgressBar { get { return pbLoadingIndicator; } }


        #endregion

        #region Constructors

        public OasisCustomVideoView(Context context) : base(context) { ConstructView(context); }
        public OasisCustomVideoView(Context context, IAttributeSet attrs) : base(context, attrs) { ConstructView(context); }


        #endregion

        #region Constructor Helpers

        /// <summary>
        /// This method is to consolidate all the logic for attaching events from different
        /// constructors in one method, ConstructView
        /// </summary>
        private void ConstructView(Context context)
        {
            // Children are added in drawing order: video, control strip, cover image, then the
            // play-icon overlay on top.
            SetBackgroundColor(Android.Graphics.Color.Black);
            vvVideoView = new OasisVideoView(context);
            vvVideoView.SetBackgroundColor(Android.Graphics.Color.Black);
            // Removing the handler before adding it leaves at most one subscription.
            vvVideoView.Prepared -= vvVideoView_Prepared;
            vvVideoView.Prepared += vvVideoView_Prepared;
            RelativeLayout.LayoutParams videoViewLayoutParams = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent,
                Android.Views.ViewGroup.LayoutParams.MatchParent);
            videoViewLayoutParams.AddRule(LayoutRules.CenterInParent);
            vvVideoView.LayoutParameters = videoViewLayoutParams;
            AddView(vvVideoView);

            flVideoControlFrame = new FrameLayout(context);
            RelativeLayout.LayoutParams videoControlFrameLayoutParams = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent,
                Android.Views.ViewGroup.LayoutParams.WrapContent);
            // The strip is pinned to the bottom edge across the full width, so the controller
            // anchors along the bottom of the player.
            videoControlFrameLayoutParams.AddRule(LayoutRules.AlignParentBottom);
            videoControlFrameLayoutParams.AddRule(LayoutRules.AlignParentStart);
            videoControlFrameLayoutParams.AddRule(LayoutRules.AlignParentEnd);
            flVideoControlFrame.LayoutParameters = videoControlFrameLayoutParams;
            AddView(flVideoControlFrame);

            // The controller keeps this strip and casts its parameters to
            // RelativeLayout.LayoutParams on every size change, which depends on the parameters
            // set just above.
            m_mediaController = new OasisMediaController(context, flVideoControlFrame);
            vvVideoView.SetMediaController(m_mediaController);

            // This view handles info and prepared callbacks itself, through OnInfo and OnPrepared.
            vvVideoView.SetOnInfoListener(this);
            vvVideoView.SetOnPreparedListener(this);

            ivCoverImage = new ImageView(context);
            ivCoverImage.SetScaleType(ImageView.ScaleType.FitCenter);
            RelativeLayout.LayoutParams coverImageLayoutParams = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent,
                Android.Views.ViewGroup.LayoutParams.MatchParent);
            ivCoverImage.LayoutParameters = coverImageLayoutParams;
            // The cover and the overlay start hidden and are shown only from the prepared handler.
            ivCoverImage.Visibility = ViewStates.Gone;
            AddView(ivCoverImage);

            flPlayIconBackground = new FrameLayout(context);
            flPlayIconBackground.SetBackgroundColor(Android.Graphics.Color.Black);
            RelativeLayout.LayoutParams playIconBackgroundLayoutParams = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent,
                Android.Views.ViewGroup.LayoutParams.MatchParent);
            flPlayIconBackground.LayoutParameters = playIconBackgroundLayoutParams;
            flPlayIconBackground.Visibility = ViewStates.Gone;
            AddView(flPlayIconBackground);

            ivPlayIcon = new ImageView(context);
            ivPlayIcon.SetImageDrawable(AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.icon_play_circle, null));
            // The play icon is a 64dp square centred in the black overlay.
            FrameLayout.LayoutParams playIconLayoutParams = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this,64),
                AndroidUtility.ConvertDpToPixels(this, 64));
            playIconLayoutParams.Gravity = GravityFlags.Center;
            ivPlayIcon.LayoutParameters = playIconLayoutParams;
            ivPlayIcon.Click -= ivCoverImagePlayIcon_Click;
            ivPlayIcon.Click += ivCoverImagePlayIcon_Click;
            flPlayIconBackground.AddView(ivPlayIcon);
        }
        /// <summary>
        /// Re-anchors the controller to the bottom strip, shows the cover only when an image has
        /// been set, and always shows the play overlay.
        /// </summary>
        private void vvVideoView_Prepared(object sender, EventArgs e)
        {
            m_mediaController.SetAnchorView(flVideoControlFrame);
            if (ivCoverImage.Drawable != null)
            {
                ivCoverImage.Visibility = ViewStates.Visible;

            }
            flPlayIconBackground.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Has the same effect as PlayVideo: starts the video, then hides the cover and the
        /// overlay.
        /// </summary>
        private void ivCoverImagePlayIcon_Click(object sender, EventArgs e)
        {
            vvVideoView.Start();


            ivCoverImage.Visibility = ViewStates.Gone;
            flPlayIconBackground.Visibility = ViewStates.Gone;
        }
        #endregion

        #region Custom Control Methods

        /// <summary>
        /// Starts playback for callers and hides the cover and overlay so they no longer hide the
        /// video.
        /// </summary>
        public void PlayVideo()
        {
            vvVideoView.Start();
            ivCoverImage.Visibility = ViewStates.Gone;
            flPlayIconBackground.Visibility = ViewStates.Gone;
        }

        #endregion

        /// <summary>
        /// Returns true for the three kinds it handles; any other kind is written to the console
        /// and reported as unhandled by returning false.
        /// </summary>
        public bool OnInfo(MediaPlayer mp, [GeneratedEnum] MediaInfo what, int extra)
        {
            switch (what)
            {
                // Rendering start and buffering end both report not buffering, and buffering start
                // reports buffering; nothing is raised when no handler is attached.
                case MediaInfo.VideoRenderingStart:
                    if (VideoBuffering != null)
                    {
                        VideoBufferingEventArgs args = new VideoBufferingEventArgs(false);
                        VideoBuffering(this, args);
                    }
                    return true;
                case MediaInfo.BufferingStart:
                    if (VideoBuffering != null)
                    {
                        VideoBufferingEventArgs args = new VideoBufferingEventArgs(true);
                        VideoBuffering(this, args);
                    }
                    return true;
                case MediaInfo.BufferingEnd:
                    if (VideoBuffering != null)
                    {
                        VideoBufferingEventArgs args = new VideoBufferingEventArgs(false);
                        VideoBuffering(this, args);
                    }
                    return true;
                default:
                    System.Console.WriteLine("Unrecognized MediaInfo");
                    return false;
            }
        }

        /// <summary>
        /// Turns on looping so the video restarts at its end, then runs the same overlay logic as
        /// the Prepared handler.
        /// </summary>
        public void OnPrepared(MediaPlayer mp)
        {
            mp.Looping = true;
            vvVideoView_Prepared(mp, EventArgs.Empty);
        }


        public event EventHandler<VideoBufferingEventArgs> VideoBuffering;

        /// <summary>
        /// A VideoView that raises VideoPlayPauseChange after every Start and Pause call, and on
        /// Pause also reports the current position in whole seconds.
        /// </summary>
        public class OasisVideoView : VideoView
        {
            public class VideoPlayPauseEventArgs : EventArgs
            {
                public bool IsPlaying { get; set; }
                public VideoPlayPauseEventArgs(bool isPlay) { IsPlaying = isPlay; }
            }
            public class AssetElapsedTimeChangedEventArgs : EventArgs
            {
                public int ElapsedTime { get; set; }
                public AssetElapsedTimeChangedEventArgs(int aElapsedTime) { ElapsedTime = aElapsedTime; }
            }

            public OasisVideoView(Context context) : base(context) { }

            public override void Start()
            {
                base.Start();

                if (VideoPlayPauseChange != null)
                {
                    OasisVideoView.VideoPlayPauseEventArgs args = new VideoPlayPauseEventArgs(true);
                    VideoPlayPauseChange(this, args);
                }
            }

            public override void Pause()
            {
                base.Pause();

                if (VideoPlayPauseChange != null)
                {
                    OasisVideoView.VideoPlayPauseEventArgs args = new VideoPlayPauseEventArgs(false);
                    VideoPlayPauseChange(this, args);
                }

                if(AssetElapsedTimeChanged != null)
                {
                    // Milliseconds are converted to seconds and truncated by the int cast, so
                    // 65400 ms gives 65.
                    var ElapsedTime = (int)TimeSpan.FromMilliseconds(this.CurrentPosition).TotalSeconds;
                    OasisVideoView.AssetElapsedTimeChangedEventArgs args = new AssetElapsedTimeChangedEventArgs(ElapsedTime);
                    AssetElapsedTimeChanged(this, args);
                }
            }

            public event EventHandler<VideoPlayPauseEventArgs> VideoPlayPauseChange;

            public event EventHandler<AssetElapsedTimeChangedEventArgs> AssetElapsedTimeChanged;

        }

        /// <summary>
        /// A MediaController that moves its anchor strip up by its own height whenever its size
        /// changes.
        /// </summary>
        public class OasisMediaController : MediaController
        {
            private FrameLayout m_anchorView;

            public OasisMediaController(Context context, FrameLayout anchorView) : base(context)
            { m_anchorView = anchorView; }


            protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
            {
                base.OnSizeChanged(w, h, oldw, oldh);
                RelativeLayout.LayoutParams anchorViewParentLayoutParams = (RelativeLayout.LayoutParams)m_anchorView.LayoutParameters;
                // The bottom margin equals the controller height, so h=120 px leaves a 120 px gap
                // below the strip; RequestLayout then applies the new margin.
                anchorViewParentLayoutParams.SetMargins(0, 0, 0, h);
                m_anchorView.LayoutParameters = anchorViewParentLayoutParams;
                m_anchorView.RequestLayout();
            }
        }

        /// <summary>
        /// Holds a playback time as a double.
        /// </summary>
        public class PlaybackTimeChangedEventArgs : EventArgs
        {
            public Double CurrentTime { get; set; }
            public PlaybackTimeChangedEventArgs(Double aCurrentTime)
            {
                CurrentTime = aCurrentTime;
            }
        }

        public event EventHandler<PlaybackTimeChangedEventArgs> PlaybackTimeChanged;
    }
}
