/*
 * Builds an audio player view for a custom question: a cover image, a control row with play,
 * rewind and forward buttons, a seek bar and two time labels, then title and caption text, stacked
 * with constraints. Setting MediaUrl resets or creates the MediaPlayer and prepares the source.
 * Play, Pause and the button handlers drive that player, and a 250 ms timer refreshes the position
 * label and seek bar while audio runs. MediaPlayer callbacks on this view mark the source
 * prepared, show the seek buttons and reset to the start on completion. Dispose releases the
 * player and the timer.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Views;
using Android.Widget;

using MelviTec.Core;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// The view registers itself as the completion, prepared and error listener of each MediaPlayer
    /// it creates, so the callbacks at the end of the class share its fields directly.
    /// </summary>
    public class OasisCustomQuestionAudioView : ConstraintLayout, MediaPlayer.IOnCompletionListener, MediaPlayer.IOnPreparedListener, MediaPlayer.IOnErrorListener
    {

        /// <summary>
        /// Carries the view whose play toggle was tapped, so one handler can serve several audio
        /// views.
        /// </summary>
        public class PlayToggleButtonClickedEventArgs : EventArgs
        {
            public OasisCustomQuestionAudioView SenderAudioView { get; set; }
        }
        /// <summary>
        /// Raised after each play/pause toggle completes without an exception, with this view as
        /// sender and in the arguments.
        /// </summary>
        public event EventHandler<PlayToggleButtonClickedEventArgs> PlayToggleButtonClicked;

        #region Fields

        private RelativeLayout m_playerContainer;
        private ImageView m_playToggleButton;
        private ImageView m_forwardToggleButton;
        private ImageView m_rewindToggleButton;
        private TextView m_currentPosTextView;
        private SeekBar m_seekBar;
        private TextView m_durationTextView;
        private TextView m_titleTextView;
        private TextView m_captionTextView;
        private ImageView m_coverImageView;
        private string m_coverImageFilePath;
        private ConstraintSet _constraintSet;
        private bool m_isPrepared;
        /// <summary>
        /// Kept apart from MediaPlayer.IsPlaying so a seek-bar drag that pauses the player still
        /// knows to resume it on release.
        /// </summary>
        private bool m_isCurrentlyPlaying;
        private MediaPlayer m_mediaPlayer;
        private string m_mediaUrl;
        private Drawable m_pauseButtonDrawable;
        private Drawable m_playButtonDrawable;
        private Drawable m_forwardButtonDrawable;
        private Drawable m_rewindButtonDrawable;
        private Context m_context;
        /// <summary>
        /// Elapses every 250 ms while playing; Pause disposes it and Play or the seek buttons
        /// recreate it when it is null.
        /// </summary>
        private System.Timers.Timer m_playTrackerTimer;

        #endregion

        #region Properties

        public ImageView CoverImageView
        {
            get { return m_coverImageView; }
        }

        public string CoverImageFilePath
        {
            get { return m_coverImageFilePath; }
            // A non-empty path is decoded scaled down to at most about 720 by 380 dp; blocking on
            // Result means the bitmap is set before the setter returns. Null or empty restores the
            // default audio icon.
            set
            {
                m_coverImageFilePath = value;

                if (!string.IsNullOrEmpty(m_coverImageFilePath))
                {
                    var scaledDownBitmap = AndroidUtility.BitmapUtility.LoadScaledDownBitmapForDisplayAsync(m_coverImageFilePath, AndroidUtility.ConvertDpToPixels(this, 720), AndroidUtility.ConvertDpToPixels(this, 380)).Result;
                    m_coverImageView.SetImageBitmap(scaledDownBitmap);
                }
                else
                {
                    m_coverImageView.SetImageResource(Resource.Drawable.icon_audio);
                }
            }
        }

        public TextView TitleTextView
        {
            get { return m_titleTextView; }
        }

        public TextView CaptionTextView
        {
            get { return m_captionTextView; }
        }

        public string MediaUrl
        {
            get { return m_mediaUrl; }
            // Every assignment invalidates the prepared and playing state, even when the same URL
            // is assigned again.
            set
            {
                m_mediaUrl = value;

                m_isPrepared = false;
                m_isCurrentlyPlaying = false;

                // The first assignment creates the player. Later ones call Reset, which returns
                // the player to its idle state so SetDataSource is accepted again.
                if (m_mediaPlayer == null) 
                {
                    InitializeMediaPlayer();
                }
                else
                {
                    m_mediaPlayer.Reset();
                }
                // An empty URL leaves the player idle with no source. Prepare is synchronous, so
                // the caller blocks until the source can be played or an exception is thrown.
                if (!string.IsNullOrEmpty(m_mediaUrl))
                {
                    m_mediaPlayer.SetDataSource(m_mediaUrl);
                    m_mediaPlayer.Prepare();
                }
            }
        }

        #endregion

        #region Constructors

        public OasisCustomQuestionAudioView(Context context) : base(context)
        {
            ConstructView(context);
        }

        public OasisCustomQuestionAudioView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            ConstructView(context);
        }

        /// <summary>
        /// Shared by both constructors. Each child gets a generated Id before any layout rule or
        /// constraint refers to it, because RelativeLayout rules and ConstraintSet connections are
        /// keyed by those ids.
        /// </summary>
        private void ConstructView(Context context)
        {
            m_context = context;

            _constraintSet = new ConstraintSet();

            m_pauseButtonDrawable = Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_pause, null);
            m_playButtonDrawable = Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_play, null);
            m_forwardButtonDrawable = Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_forward, null);
            m_rewindButtonDrawable = Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_rewind, null);

            // The timer is created up front but not started; only Play and the seek buttons start
            // it.
            InitializePlayTracker();

            m_coverImageView = new ImageView(context)
            {
                Id = GenerateViewId()
            };
            m_coverImageView.SetAdjustViewBounds(true);
            m_coverImageView.SetScaleType(ImageView.ScaleType.FitCenter);
            m_coverImageView.SetImageResource(Resource.Drawable.icon_audio);
            // A width and height of 0 let the ConstraintSet below size the cover, here by the 3:2
            // ratio and the maximum bounds.
            m_coverImageView.LayoutParameters = new ViewGroup.LayoutParams(0, 0);
            m_coverImageView.SetBackgroundColor(Color.LightGray);
            AddView(m_coverImageView);

            m_playerContainer = new RelativeLayout(context)
            {
                Id = GenerateViewId()
            };
            m_playerContainer.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
            AddView(m_playerContainer);

            m_playToggleButton = new ImageView(context)
            {
                Id = GenerateViewId()
            };
            m_playToggleButton.SetScaleType(ImageView.ScaleType.FitCenter);
            m_playToggleButton.Visibility = ViewStates.Visible;
            m_playToggleButton.Click += HandlePlayToggleButtonClicked;
            // Only the play button starts visible; forward and rewind stay invisible until
            // OnPrepared reports a loaded source.
            m_playToggleButton.SetImageDrawable(m_playButtonDrawable);
            RelativeLayout.LayoutParams playToggleButtonLayoutParams = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 36f), AndroidUtility.ConvertDpToPixels(this, 36f));
            playToggleButtonLayoutParams.AddRule(LayoutRules.AlignParentTop);
            playToggleButtonLayoutParams.AddRule(LayoutRules.AlignParentStart);
            m_playToggleButton.LayoutParameters = playToggleButtonLayoutParams;
            m_playerContainer.AddView(m_playToggleButton);

            m_forwardToggleButton = new ImageView(context)
            {
                Id = GenerateViewId()
            };
            m_forwardToggleButton.SetScaleType(ImageView.ScaleType.FitCenter);
            m_forwardToggleButton.Visibility = ViewStates.Invisible;
            m_forwardToggleButton.Click += HandleForwardToggleButtonClicked;
            m_forwardToggleButton.SetImageDrawable(m_forwardButtonDrawable);
            RelativeLayout.LayoutParams forwardToggleButtonLayoutParams = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 36f), AndroidUtility.ConvertDpToPixels(this, 36f));
            forwardToggleButtonLayoutParams.AddRule(LayoutRules.AlignTop, m_playToggleButton.Id);
            forwardToggleButtonLayoutParams.AddRule(LayoutRules.AlignParentEnd);
            m_forwardToggleButton.LayoutParameters = forwardToggleButtonLayoutParams;
            m_playerContainer.AddView(m_forwardToggleButton);

            // Rewind sits immediately left of forward, so forward has to be created first for its
            // Id to be referenced.
            m_rewindToggleButton = new ImageView(context)
            {
                Id = GenerateViewId()
            };
            m_rewindToggleButton.SetScaleType(ImageView.ScaleType.FitCenter);
            m_rewindToggleButton.Visibility = ViewStates.Invisible;
            m_rewindToggleButton.Click += HandleRewindToggleButtonClicked;
            m_rewindToggleButton.SetImageDrawable(m_rewindButtonDrawable);
            RelativeLayout.LayoutParams rewindToggleButtonLayoutParams = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 36f), AndroidUtility.ConvertDpToPixels(this, 36f));
            rewindToggleButtonLayoutParams.AddRule(LayoutRules.AlignTop, m_playToggleButton.Id);
            rewindToggleButtonLayoutParams.AddRule(LayoutRules.LeftOf, m_forwardToggleButton.Id);
            m_rewindToggleButton.LayoutParameters = rewindToggleButtonLayoutParams;
            m_playerContainer.AddView(m_rewindToggleButton);

            m_seekBar = new SeekBar(context)
            {
                Id = GenerateViewId()
            };
            // Pauses playback while the thumb is dragged, so the audio does not jump around during
            // the drag.
            m_seekBar.StartTrackingTouch += (sender, e) =>
            {
                if (m_isCurrentlyPlaying)
                {
                    m_mediaPlayer.Pause();
                }
            };
            m_seekBar.ProgressChanged += (sender, e) =>
            {
                // Only user drags seek. The programmatic Progress updates in UpdatePlayedDuration
                // also raise this event, and without this check each refresh would seek the
                // player. Example: progress 50 with Max 100 on a 180000 ms track seeks to 90000
                // ms.
                if (e.FromUser)
                {
                    int currentPositionToSeek = (int)((float)e.Progress / e.SeekBar.Max * m_mediaPlayer.Duration);

                    m_mediaPlayer.SeekTo(currentPositionToSeek);

                    UpdatePlayedDuration();
                }
            };
            m_seekBar.StopTrackingTouch += (sender, e) =>
            {
                // Resumes only if playback was running before the drag; a paused track stays
                // paused at its new position.
                if (m_isCurrentlyPlaying)
                {
                    m_mediaPlayer.Start();
                }
            };
            // The seek bar spans from the right of the play button to the left of rewind, so it
            // fills whatever width the three 36 dp buttons leave.
            RelativeLayout.LayoutParams seekBarLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            seekBarLayoutParams.AddRule(LayoutRules.AlignTop, m_playToggleButton.Id);
            seekBarLayoutParams.AddRule(LayoutRules.RightOf, m_playToggleButton.Id);
            seekBarLayoutParams.AddRule(LayoutRules.LeftOf, m_rewindToggleButton.Id);
            seekBarLayoutParams.TopMargin = AndroidUtility.ConvertDpToPixels(this, 8f);
            m_seekBar.LayoutParameters = seekBarLayoutParams;
            m_playerContainer.AddView(m_seekBar);

            m_currentPosTextView = new TextView(context)
            {
                Id = GenerateViewId()
            };
            m_currentPosTextView.Text = "00:00";
            RelativeLayout.LayoutParams currentPosTextViewLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // The position label sits under the seek bar's left edge, and the duration label sits
            // under its right edge.
            currentPosTextViewLayoutParams.AddRule(LayoutRules.AlignLeft, m_seekBar.Id);
            currentPosTextViewLayoutParams.AddRule(LayoutRules.Below, m_seekBar.Id);
            currentPosTextViewLayoutParams.TopMargin = AndroidUtility.ConvertDpToPixels(this, 8f);
            m_currentPosTextView.LayoutParameters = currentPosTextViewLayoutParams;
            m_playerContainer.AddView(m_currentPosTextView);

            m_durationTextView = new TextView(context)
            {
                Id = GenerateViewId()
            };
            m_durationTextView.Text = "00:00";
            RelativeLayout.LayoutParams durationTextViewLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            durationTextViewLayoutParams.AddRule(LayoutRules.AlignRight, m_seekBar.Id);
            durationTextViewLayoutParams.AddRule(LayoutRules.Below, m_seekBar.Id);
            durationTextViewLayoutParams.TopMargin = AndroidUtility.ConvertDpToPixels(this, 8f);
            m_durationTextView.LayoutParameters = durationTextViewLayoutParams;
            m_playerContainer.AddView(m_durationTextView);

            m_titleTextView = new TextView(context)
            {
                Id = GenerateViewId()
            };
            m_titleTextView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
            AddView(m_titleTextView);

            m_captionTextView = new TextView(context)
            {
                Id = GenerateViewId()
            };
            m_captionTextView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
            AddView(m_captionTextView);

            // Connections to target id 0 attach to the parent. The chain runs cover at the top,
            // player row 10 dp below it, then title, then caption, each with 10 dp side margins.
            // The cover keeps a 3:2 ratio within 450 by 300 dp.
            _constraintSet.SetDimensionRatio(m_coverImageView.Id, "3:2");
            _constraintSet.ConstrainMaxWidth(m_coverImageView.Id, AndroidUtility.ConvertDpToPixels(this, 450));
            _constraintSet.ConstrainMaxHeight(m_coverImageView.Id, AndroidUtility.ConvertDpToPixels(this, 300));
            _constraintSet.Connect(m_coverImageView.Id, (int)ConstraintSet.Top, 0, (int)ConstraintSet.Top, 0);
            _constraintSet.Connect(m_coverImageView.Id, (int)ConstraintSet.Left, 0, (int)ConstraintSet.Left, 0);
            _constraintSet.Connect(m_coverImageView.Id, (int)ConstraintSet.Right, 0, (int)ConstraintSet.Right, 0);
            // The player row is held between 52 and 100 dp tall.
            _constraintSet.ConstrainMaxHeight(m_playerContainer.Id, AndroidUtility.ConvertDpToPixels(this, 100));
            _constraintSet.ConstrainMinHeight(m_playerContainer.Id, AndroidUtility.ConvertDpToPixels(this, 52));
            _constraintSet.Connect(m_playerContainer.Id, (int)ConstraintSet.Top, m_coverImageView.Id, (int)ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_playerContainer.Id, (int)ConstraintSet.Left, 0, (int)ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_playerContainer.Id, (int)ConstraintSet.Right, 0, (int)ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_titleTextView.Id, (int)ConstraintSet.Top, m_playerContainer.Id, (int)ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_titleTextView.Id, (int)ConstraintSet.Left, 0, (int)ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_titleTextView.Id, (int)ConstraintSet.Right, 0, (int)ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_captionTextView.Id, (int)ConstraintSet.Top, m_titleTextView.Id, (int)ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_captionTextView.Id, (int)ConstraintSet.Left, 0, (int)ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_captionTextView.Id, (int)ConstraintSet.Right, 0, (int)ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.ApplyTo(this);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// On disposing, the player is released and disposed, and the timer is detached from its
        /// handler and disposed. Any exception, including one from base.Dispose, is logged with the
        /// media URL and then swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                System.Console.WriteLine("#### OasisAudioView Dispose: " + disposing);
                if (disposing)
                {
                    m_isPrepared = false;
                    m_isCurrentlyPlaying = false;

                    if (m_mediaPlayer != null)
                    {
                        System.Console.WriteLine("#### OasisAudioView Dispose: m_mediaPlayer != null  - " + m_mediaUrl);

                        m_mediaPlayer.Release();
                        m_mediaPlayer.Dispose();
                        m_mediaPlayer = null;
                    }

                    if (m_playTrackerTimer != null)
                    {
                        m_playTrackerTimer.Elapsed -= HandlePlayTrackerTimerElapsed;
                        m_playTrackerTimer.Dispose();
                        m_playTrackerTimer = null;
                    }
                    DisposePlayTracker();
                }

                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("OasisAudioView Dispose: " + ex + " - " + m_mediaUrl);
            }
        }

        /// <summary>
        /// Stops the position refresh by disposing the timer before pausing. The player is paused
        /// and the icon switched back only if the player reports that it is actually playing.
        /// </summary>
        public void Pause()
        {
            try
            {
                DisposePlayTracker();

                if (m_mediaPlayer != null && m_mediaPlayer.IsPlaying)
                {
                    m_mediaPlayer.Pause();
                    m_isCurrentlyPlaying = false;
                    m_playToggleButton.SetImageDrawable(m_playButtonDrawable);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("OasisAudioView Pause: " + ex + " - " + m_mediaUrl);
            }
        }

        /// <summary>
        /// Assumes a player exists. MediaUrl or InitializeMediaPlayer must have run first, or
        /// m_mediaPlayer is null here.
        /// </summary>
        public void Play()
        {
            if (m_mediaPlayer != null) 
            {
                System.Console.WriteLine("#### Play " + m_mediaPlayer);
            }
            // When OnPrepared has not yet marked the source ready, the source is set and prepared
            // here. An IllegalStateException from this path reaches the click handler, which
            // rebuilds the player and calls Play again.
            if (!m_isPrepared)
            {
                m_mediaPlayer.SetDataSource(m_mediaUrl);
                m_mediaPlayer.Prepare();
            }

            m_mediaPlayer.Start();
            m_isCurrentlyPlaying = true;
            m_playToggleButton.SetImageDrawable(m_pauseButtonDrawable);

            // Recreates the timer if Pause or Dispose had discarded it.
            if (m_playTrackerTimer == null)
            {
                InitializePlayTracker();
            }
            m_playTrackerTimer.Start();
        }

        /// <summary>
        /// Used after an IllegalStateException. Release frees the native player, and a fresh
        /// instance replaces it with all flags cleared.
        /// </summary>
        private void ReleaseAndInitializeMediaPlayer()
        {
            m_mediaPlayer.Release();
            m_mediaPlayer = null;
            InitializeMediaPlayer();
        }

        /// <summary>
        /// Creates a new player and attaches this view as its listener. The new player has no data
        /// source, so the next Play sets m_mediaUrl and prepares it.
        /// </summary>
        private void InitializeMediaPlayer()
        {
            m_mediaPlayer = null;
            m_isPrepared = false;
            m_isCurrentlyPlaying = false;
            m_mediaPlayer = new MediaPlayer();
            m_mediaPlayer.SetOnCompletionListener(this);
            m_mediaPlayer.SetOnPreparedListener(this);
            m_mediaPlayer.SetOnErrorListener(this);
            if (m_mediaPlayer != null)
            {
                System.Console.WriteLine("#### Play IllegalStateException " + m_mediaPlayer);
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Toggles on the player's own IsPlaying state. After a pause it refreshes the label and
        /// bar once, since the timer is gone by then.
        /// </summary>
        private void HandlePlayToggleButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (m_mediaPlayer.IsPlaying)
                {
                    Pause();
                    UpdatePlayedDuration();
                }
                else
                {
                    Play();
                }

                if (PlayToggleButtonClicked != null)
                {
                    PlayToggleButtonClickedEventArgs args = new PlayToggleButtonClickedEventArgs();
                    args.SenderAudioView = this;
                    PlayToggleButtonClicked(this, args);
                }
            }
            catch (Java.Lang.IllegalStateException ex)
            {
                System.Console.WriteLine("#### IllegalStateException " + ex);
                ReleaseAndInitializeMediaPlayer();
                Play();
            }
            catch (ObjectDisposedException ex)
            {
                System.Console.WriteLine("#### ObjectDisposedException " + ex);
                InitializeMediaPlayer();
                Play();
            }
        }

        /// <summary>
        /// Jumps back 10000 ms, that is 10 seconds, but only while audio is playing; taps while
        /// paused do nothing. Example: at 25000 ms the player seeks to 15000 ms.
        /// </summary>
        private void HandleRewindToggleButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (m_mediaPlayer.IsPlaying)
                {
                    m_mediaPlayer.SeekTo(m_mediaPlayer.CurrentPosition - 10000);
                    m_isCurrentlyPlaying = true;

                    if (m_playTrackerTimer == null)
                    {
                        InitializePlayTracker();
                    }
                    m_playTrackerTimer.Start();

                    UpdatePlayedDuration();
                }
            }
            catch (Java.Lang.IllegalStateException ex)
            {
                System.Console.WriteLine("#### IllegalStateException " + ex);
                ReleaseAndInitializeMediaPlayer();
            }
            catch (ObjectDisposedException ex)
            {
                System.Console.WriteLine("#### ObjectDisposedException " + ex);
                InitializeMediaPlayer();
            }
        }

        /// <summary>
        /// Jumps ahead 10000 ms under the same rules as rewind. Example: at 25000 ms the player
        /// seeks to 35000 ms.
        /// </summary>
        private void HandleForwardToggleButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (m_mediaPlayer.IsPlaying)
                {
                    m_mediaPlayer.SeekTo(m_mediaPlayer.CurrentPosition + 10000);
                    m_isCurrentlyPlaying = true;

                    if (m_playTrackerTimer == null)
                    {
                        InitializePlayTracker();
                    }
                    m_playTrackerTimer.Start();

                    UpdatePlayedDuration();
                }
            }
            catch (Java.Lang.IllegalStateException ex)
            {
                System.Console.WriteLine("#### IllegalStateException " + ex);
                ReleaseAndInitializeMediaPlayer();
            }
            catch (ObjectDisposedException ex)
            {
                System.Console.WriteLine("#### ObjectDisposedException " + ex);
                InitializeMediaPlayer();
            }
        }

        /// <summary>
        /// Can be called from the timer's thread-pool thread, so the work is passed to the activity
        /// helper to run synchronously on the UI thread. Nothing updates until OnPrepared has set
        /// m_isPrepared.
        /// </summary>
        private void UpdatePlayedDuration()
        {
            var activity = AndroidUtility.GetActivity(this);
            AndroidUtility.RunOnUIThreadSynchronous(activity, () =>
            {
                if (m_currentPosTextView != null && m_seekBar != null && m_isPrepared)
                {
                    var currentTimeStamp = TimeSpan.FromMilliseconds(m_mediaPlayer.CurrentPosition);
                    // Total minutes are floored rather than using the Minutes component, so long
                    // tracks keep counting. Example: 125000 ms shows "02:05", and 3725000 ms shows
                    // "62:05".
                    m_currentPosTextView.Text = string.Format("{0:00}:{1:00}", (int)Math.Floor(currentTimeStamp.TotalMinutes), currentTimeStamp.Seconds);

                    // Progress is scaled to 0..100, matching the seek bar's default Max. Example:
                    // 45000 of 180000 ms gives 25.
                    m_seekBar.Progress = (int)((float)m_mediaPlayer.CurrentPosition / (float)m_mediaPlayer.Duration * 100);
                }
            });
        }

        private void HandlePlayTrackerTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdatePlayedDuration();
        }
        #endregion

        #region PlayTracker

        /// <summary>
        /// Interval 250 ms with AutoReset set, so Elapsed repeats four times a second until the
        /// timer is stopped or disposed.
        /// </summary>
        private void InitializePlayTracker()
        {
            m_playTrackerTimer = new System.Timers.Timer();
            m_playTrackerTimer.Interval = 250;
            m_playTrackerTimer.AutoReset = true;
            m_playTrackerTimer.Elapsed += HandlePlayTrackerTimerElapsed;
        }

        /// <summary>
        /// Unhooks the handler before disposing, so a tick that is already queued finds no handler.
        /// Clearing the field lets the null checks elsewhere trigger a rebuild.
        /// </summary>
        private void DisposePlayTracker()
        {
            if (m_playTrackerTimer != null)
            {
                m_playTrackerTimer.Elapsed -= HandlePlayTrackerTimerElapsed;
                m_playTrackerTimer.Dispose();
                m_playTrackerTimer = null;
            }
        }

        #endregion

        #region Callback Implementation

        /// <summary>
        /// Rewinds to 0 so the next Play starts from the beginning, and shows 00:00 and an empty
        /// bar. The timer is stopped but kept, so Play can restart it.
        /// </summary>
        public void OnCompletion(MediaPlayer mp)
        {
            m_isCurrentlyPlaying = false;
            m_mediaPlayer.SeekTo(0);

            UpdatePlayedDuration();

            m_playToggleButton.SetImageDrawable(m_playButtonDrawable);
            if (m_playTrackerTimer != null)
            {
                m_playTrackerTimer.Stop();
            }
        }

        /// <summary>
        /// Only this callback sets m_isPrepared. It reveals the seek buttons, sets full volume on
        /// both channels and writes the track length into the duration label.
        /// </summary>
        public void OnPrepared(MediaPlayer mp)
        {
            m_isPrepared = true;
            m_playToggleButton.Visibility = ViewStates.Visible;
            m_forwardToggleButton.Visibility = ViewStates.Visible;
            m_rewindToggleButton.Visibility = ViewStates.Visible;
            m_mediaPlayer.SetVolume(1.0f, 1.0f);


            m_currentPosTextView.Text = "00:00";
            m_seekBar.Progress = 0;

            var durationTimeStamp = TimeSpan.FromMilliseconds(m_mediaPlayer.Duration);
            // The duration label uses the same minutes:seconds format as the position label, for
            // example 180000 ms shows "03:00".
            m_durationTextView.Text = string.Format("{0:00}:{1:00}", (int)Math.Floor(durationTimeStamp.TotalMinutes), durationTimeStamp.Seconds);
        }

        /// <summary>
        /// Only logs the error. Returning false reports it as unhandled, which leads MediaPlayer to
        /// call OnCompletion next.
        /// </summary>
        public bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra)
        {
            System.Console.WriteLine("### OnError: " + mp + " - " + what.ToString() + " - " + extra);

            return false;
        }

        #endregion
    }
}
