/*
 * Builds an audio player panel: a cover image above a row with play, rewind and forward buttons, a
 * seek bar, and position and duration labels, all driving a MediaPlayerService reached through a
 * MediaPlayerServiceConnection. Construction lays out the views, starts binding and subscribes to
 * the service's prepared and completion events. When the connection reports its binder, the view
 * pushes its URL and title to the service and runs the work that was queued while unbound. A 250
 * ms timer and user seeks both lead to UpdatePlayedDuration, which refreshes the labels and seek
 * bar on the UI thread and raises AssetElapsedTimeChanged. Calls that need the service before
 * binding wait in a static list shared by every instance, and detaching unbinds the service and
 * marks the view to rebind on its next attach.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Newtonsoft.Json;
using System.Net.Http;
using System.Timers;


namespace MelviTec.DroidXCore
{
    /// <summary>
    /// The view sets no data source itself; it only hands MediaURL and AssetTitle to the service
    /// when the binder connects, so the service sees those values only if they are set before that
    /// connection.
    /// </summary>
    public class OasisAudioView : ConstraintLayout
    {

        // *********************************************************

        public class AssetElapsedTimeChangedEventArgs : System.EventArgs
        {
            /// <summary>
            /// Whole seconds of playback, truncated from the player's millisecond position by
            /// UpdatePlayedDuration.
            /// </summary>
            public int ElapsedTime { get; set; }
            public AssetElapsedTimeChangedEventArgs(int aElapsedTime)
            {
                ElapsedTime = aElapsedTime;
            }
        }

        // *********************************************************

        public ImageView CoverImageView
        {
            get
            {
                return m_coverImageView;
            }
        }

        // *********************************************************

        private MediaPlayerService m_mediaPlayerService
        {
            // Resolves the service through the connection's binder on every read, so it is null
            // until the binder exists; each read also writes a diagnostic block to the console.
            get
            {
                System.Console.WriteLine("-=-=-=-=-=-=-=-=-=-=-=-=-=-=");
                System.Console.WriteLine("get m_mediaPlayerService");
                System.Console.WriteLine($"m_mediaPlayerServiceConnection != null: {m_mediaPlayerServiceConnection?.ToString() != null}");
                System.Console.WriteLine($"m_mediaPlayerServiceConnection.Binder != null: {m_mediaPlayerServiceConnection.Binder?.ToString() != null}");
                System.Console.WriteLine("-=-=-=-=-=-=-=-=-=-=-=-=-=-=");
                if (m_mediaPlayerServiceConnection != null && m_mediaPlayerServiceConnection.Binder != null)
                {
                    return m_mediaPlayerServiceConnection.Binder.GetMediaPlayerService();
                }
                return null;
            }
        }

        /// <summary>
        /// Public form of the same binder lookup, so callers also get null before binding.
        /// </summary>
        public MediaPlayerService MediaPlayerService
        { 
            get
            {
                return m_mediaPlayerService;
            } 
        }

        /// <summary>
        /// Becomes true in HandleServiceBindConnected and false again when the view detaches and
        /// unbinds.
        /// </summary>
        public bool ServiceBound
        {
            get
            {
                return m_serviceBound;
            }
        }

        /// <summary>
        /// Copied into the service only in HandleServiceBindConnected; a change made after the
        /// binder has connected updates this field alone.
        /// </summary>
        public string MediaURL
        {
            get
            {
                return m_mediaURL;
            }
            set
            {
                m_mediaURL = value;
            }
        }

        /// <summary>
        /// Like MediaURL, this reaches the service only at connection time.
        /// </summary>
        public string AssetTitle
        {
            get
            {
                return m_assetTitle;
            }
            set
            {
                m_assetTitle = value;
            }
        }

        /// <summary>
        /// Setting the path also replaces the image in the cover view, which both constructors
        /// create before any caller can set it.
        /// </summary>
        public string CoverImageFilePath
        {
            get
            {
                return m_coverImageFilePath;
            }
            set
            {
                m_coverImageFilePath = value;
                if (!string.IsNullOrEmpty(m_coverImageFilePath))
                {
                    // Reads Result on the async load, so the setter blocks until a bitmap scaled
                    // down for a 720 by 380 dp target has been decoded.
                    Bitmap imageBitmap = AndroidUtility.BitmapUtility.LoadScaledDownBitmapForDisplayAsync(m_coverImageFilePath, AndroidUtility.ConvertDpToPixels(this, 720), AndroidUtility.ConvertDpToPixels(this, 380)).Result;
                    m_coverImageView.SetImageBitmap(imageBitmap);
                }
                else
                {
                    // A null or empty path restores the default audio icon.
                    m_coverImageView.SetImageResource(Resource.Drawable.icon_audio);
                }
            }
        }

        /// <summary>
        /// Exposed to callers; the view itself wires its Click to the play and pause toggle.
        /// </summary>
        public ImageView PlayToggleButton
        {
            get
            {
                return m_playToggleButton;
            }
        }

        public ImageView ForwardToggleButton
        {
            get
            {
                return m_forwardToggleButton;
            }
        }

        public ImageView RewindToggleButton
        {
            get
            {
                return m_rewindToggleButton;
            }
        }

        // *********************************************************

        public event EventHandler<AssetElapsedTimeChangedEventArgs> AssetElapsedTimeChanged;

        // *********************************************************

        public OasisAudioView(Context context) : base(context)
        {
            // Both constructors run the same setup, so a view inflated from XML gets the same
            // children and bindings as one built in code.
            ConstructView(context);
        }

        // *********************************************************

        public OasisAudioView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ConstructView(context);
        }

        // *********************************************************

        private void ConstructView(Context context)
        {
            _constraintSet = new ConstraintSet();
            // The four button images are loaded once; the play toggle swaps between the play and
            // pause images as playback changes.
            m_pauseButtonDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_pause, null);
            m_playButtonDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_play, null);
            m_forwardButtonDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_forward, null);
            m_rewindButtonDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_rewind, null);
            // A connection is created only when none exists, and binding starts right away; the
            // result arrives later through ServiceBinderConnected.
            if (m_mediaPlayerServiceConnection == null)
            {
                m_mediaPlayerServiceConnection = new MediaPlayerServiceConnection();
            }
            m_mediaPlayerServiceConnection.BindService();
            // Removing each handler before adding it keeps a single subscription if this setup
            // runs again on the same connection or events.
            m_mediaPlayerServiceConnection.ServiceBinderConnected -= HandleServiceBindConnected;
            m_mediaPlayerServiceConnection.ServiceBinderConnected += HandleServiceBindConnected;
            MediaPlayerService.MediaPlayerPrepared -= HandleMediaPlayerServicePrepared;
            MediaPlayerService.MediaPlayerPrepared += HandleMediaPlayerServicePrepared;
            MediaPlayerService.MediaPlayerCompletion -= HandleMediaPlayerServiceCompletion;
            MediaPlayerService.MediaPlayerCompletion += HandleMediaPlayerServiceCompletion;

            // System.Timers.Timer fires on a pool thread every 250 ms until stopped. It is created
            // stopped and is started only by Play, Rewind and Forward.
            m_playTrackerTimer = new Timer();
            m_playTrackerTimer.Interval = 250;
            m_playTrackerTimer.AutoReset = true;
            m_playTrackerTimer.Elapsed += HandlePlayTrackerTimerElapsed;

            m_coverImageView = new ImageView(context);
            m_coverImageView.Id = View.GenerateViewId();
            m_coverImageView.SetAdjustViewBounds(true);
            m_coverImageView.SetScaleType(ImageView.ScaleType.FitCenter);
            m_coverImageView.SetImageResource(Resource.Drawable.icon_audio);
            // A 0 by 0 size inside a ConstraintLayout means match constraints, so the cover's real
            // size comes from the 3:2 ratio and the maximum limits set on the ConstraintSet below.
            ViewGroup.LayoutParams coverImageViewLP = new ViewGroup.LayoutParams(0, 0);
            m_coverImageView.LayoutParameters = coverImageViewLP;
            m_coverImageView.SetBackgroundColor(Color.LightGray);
            this.AddView(m_coverImageView);

            // The player row fills the parent's width, and its 0 height lets the ConstraintSet's
            // 52 to 100 dp limits decide its height.
            m_playerContainer = new RelativeLayout(context);
            m_playerContainer.Id = View.GenerateViewId();
            ViewGroup.LayoutParams playerContainerViewLp = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
            m_playerContainer.LayoutParameters = playerContainerViewLp;
            this.AddView(m_playerContainer);

            m_playToggleButton = new ImageView(context);
            m_playToggleButton.Id = View.GenerateViewId();
            m_playToggleButton.SetScaleType(ImageView.ScaleType.FitCenter);
            // The three buttons stay invisible until HandleMediaPlayerServicePrepared shows them,
            // so they cannot be pressed before the player has media.
            m_playToggleButton.Visibility = ViewStates.Invisible;
            m_playToggleButton.Click += HandlePlayToggleButtonClicked;
            // A 36 dp square pinned to the top start corner of the row; forward, rewind and the
            // seek bar align their tops to it.
            RelativeLayout.LayoutParams playToggleBtnLP = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 36), AndroidUtility.ConvertDpToPixels(this, 36));
            playToggleBtnLP.AddRule(LayoutRules.AlignParentTop);
            playToggleBtnLP.AddRule(LayoutRules.AlignParentStart);
            m_playToggleButton.LayoutParameters = playToggleBtnLP;
            m_playerContainer.AddView(m_playToggleButton);

            m_forwardToggleButton = new ImageView(context);
            m_forwardToggleButton.Id = View.GenerateViewId();
            m_forwardToggleButton.SetScaleType(ImageView.ScaleType.FitCenter);
            m_forwardToggleButton.Visibility = ViewStates.Invisible;
            m_forwardToggleButton.Click += HandleForwardToggleButtonClicked;
            // Forward and rewind keep one fixed image each, unlike the play button, whose image
            // follows the playback state.
            m_forwardToggleButton.SetImageDrawable(m_forwardButtonDrawable);
            RelativeLayout.LayoutParams forwardToggleBtnLP = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 36), AndroidUtility.ConvertDpToPixels(this, 36));
            forwardToggleBtnLP.AddRule(LayoutRules.AlignTop, m_playToggleButton.Id);
            forwardToggleBtnLP.AddRule(LayoutRules.AlignParentEnd);
            m_forwardToggleButton.LayoutParameters = forwardToggleBtnLP;
            m_playerContainer.AddView(m_forwardToggleButton);

            m_rewindToggleButton = new ImageView(context);
            m_rewindToggleButton.Id = View.GenerateViewId();
            m_rewindToggleButton.SetScaleType(ImageView.ScaleType.FitCenter);
            m_rewindToggleButton.Visibility = ViewStates.Invisible;
            m_rewindToggleButton.Click += HandleRewindToggleButtonClicked;
            m_rewindToggleButton.SetImageDrawable(m_rewindButtonDrawable);
            RelativeLayout.LayoutParams rewindToggleBtnLP = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 36), AndroidUtility.ConvertDpToPixels(this, 36));
            rewindToggleBtnLP.AddRule(LayoutRules.AlignTop, m_playToggleButton.Id);
            // Rewind sits directly left of forward, so the row ends with rewind then forward.
            rewindToggleBtnLP.AddRule(LayoutRules.LeftOf, m_forwardToggleButton.Id);
            m_rewindToggleButton.LayoutParameters = rewindToggleBtnLP;
            m_playerContainer.AddView(m_rewindToggleButton);

            m_seekBar = new SeekBar(context);
            m_seekBar.Id = View.GenerateViewId();
            // Starting a drag pauses the underlying MediaPlayer directly rather than through the
            // service's Pause, and the check reads the service's IsCurrentlyPlaying flag, not the
            // player's own state.
            m_seekBar.StartTrackingTouch += (object sender, SeekBar.StartTrackingTouchEventArgs e) =>
            {
                if (m_mediaPlayerService.IsCurrentlyPlaying)
                {
                    m_mediaPlayerService.MediaPlayer.Pause();
                }
            };
            m_seekBar.ProgressChanged += (object sender, SeekBar.ProgressChangedEventArgs e) =>
            {
                // Progress set in code by UpdatePlayedDuration also raises this event; FromUser
                // filters those calls out, so a refresh never triggers a seek.
                if (e.FromUser)
                {
                    // The progress becomes a fraction of the bar's maximum, scaled to the track
                    // length in milliseconds: progress 25 of max 100 on a 200,000 ms track seeks
                    // to 50,000 ms.
                    float percent = (float)e.Progress / e.SeekBar.Max;
                    int duration = (int)(percent * m_mediaPlayerService.MediaPlayer.Duration);
                    m_mediaPlayerService.MediaPlayer.SeekTo(duration);
                    // Refreshes the labels at once instead of waiting up to 250 ms for the next
                    // timer tick.
                    UpdatePlayedDuration();
                }
            };
            m_seekBar.StopTrackingTouch += (object sender, SeekBar.StopTrackingTouchEventArgs e) =>
            {
                // On release the player resumes if the service still reports playback, undoing the
                // pause made when the drag began.
                if (m_mediaPlayerService.IsCurrentlyPlaying)
                {
                    m_mediaPlayerService.MediaPlayer.Start();
                }
            };
            // The seek bar fills the gap between the play button and rewind, shifted 8 dp down
            // from the buttons' top edge.
            RelativeLayout.LayoutParams seekBarLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            seekBarLP.AddRule(LayoutRules.AlignTop, m_playToggleButton.Id);
            seekBarLP.AddRule(LayoutRules.RightOf, m_playToggleButton.Id);
            seekBarLP.AddRule(LayoutRules.LeftOf, m_rewindToggleButton.Id);
            seekBarLP.TopMargin = AndroidUtility.ConvertDpToPixels(this, 8);
            m_seekBar.LayoutParameters = seekBarLP;
            m_playerContainer.AddView(m_seekBar);

            m_currentPosTextView = new TextView(context);
            m_currentPosTextView.Id = View.GenerateViewId();
            // Both labels start at 00:00; the duration label is filled in when the service reports
            // preparation.
            m_currentPosTextView.Text = "00:00";
            RelativeLayout.LayoutParams positionLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // Position sits under the left end of the seek bar, and duration sits under its right
            // end.
            positionLP.AddRule(LayoutRules.AlignLeft, m_seekBar.Id);
            positionLP.AddRule(LayoutRules.Below, m_seekBar.Id);
            positionLP.TopMargin = AndroidUtility.ConvertDpToPixels(this, 8);
            m_currentPosTextView.LayoutParameters = positionLP;
            m_playerContainer.AddView(m_currentPosTextView);

            m_durationTextView = new TextView(context);
            m_durationTextView.Id = View.GenerateViewId();
            m_durationTextView.Text = "00:00";
            RelativeLayout.LayoutParams durationLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            durationLP.AddRule(LayoutRules.AlignRight, m_seekBar.Id);
            durationLP.AddRule(LayoutRules.Below, m_seekBar.Id);
            durationLP.TopMargin = AndroidUtility.ConvertDpToPixels(this, 8);
            m_durationTextView.LayoutParameters = durationLP;
            m_playerContainer.AddView(m_durationTextView);

            // The cover keeps a 3:2 shape, capped at 450 by 300 dp, and hangs from the top of the
            // view across its width.
            _constraintSet.SetDimensionRatio(m_coverImageView.Id, "3:2");
            _constraintSet.ConstrainMaxWidth(m_coverImageView.Id, AndroidUtility.ConvertDpToPixels(this, 450));
            _constraintSet.ConstrainMaxHeight(m_coverImageView.Id, AndroidUtility.ConvertDpToPixels(this, 300));
            _constraintSet.Connect(m_coverImageView.Id, ConstraintSet.Top, ConstraintSet.ParentId, ConstraintSet.Top, 0);
            _constraintSet.Connect(m_coverImageView.Id, ConstraintSet.Left, ConstraintSet.ParentId, ConstraintSet.Left, 0);
            _constraintSet.Connect(m_coverImageView.Id, ConstraintSet.Right, ConstraintSet.ParentId, ConstraintSet.Right, 0);

            // The row sits 10 dp below the cover with 10 dp side margins, and its height stays
            // between 52 and 100 dp.
            _constraintSet.ConstrainMaxHeight(m_playerContainer.Id, AndroidUtility.ConvertDpToPixels(this, 100));
            _constraintSet.ConstrainMinHeight(m_playerContainer.Id, AndroidUtility.ConvertDpToPixels(this, 52));
            _constraintSet.Connect(m_playerContainer.Id, ConstraintSet.Top, m_coverImageView.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_playerContainer.Id, ConstraintSet.Left, ConstraintSet.ParentId, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 10));
            _constraintSet.Connect(m_playerContainer.Id, ConstraintSet.Right, ConstraintSet.ParentId, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 10));

            // Applying has to come after every child is added and has a generated id, because the
            // set refers to the children by those ids.
            _constraintSet.ApplyTo(this);
        }

        // *********************************************************

        protected override void OnDetachedFromWindow()
        {
            System.Console.WriteLine($"OasisAudioView OnDetachedFromWindow : {m_mediaURL}");
            try
            {
                // Handlers are removed first so a detached view stops reacting to prepared and
                // completion events.
                MediaPlayerService.MediaPlayerPrepared -= HandleMediaPlayerServicePrepared;
                MediaPlayerService.MediaPlayerCompletion -= HandleMediaPlayerServiceCompletion;
                m_playTrackerTimer.Stop();
                // Only a detach while bound unbinds; m_rebindOnAttach then records that
                // OnAttachedToWindow must bind again.
                if (m_serviceBound)
                {
                    m_mediaPlayerServiceConnection.UnbindService();
                    m_serviceBound = false;
                    m_rebindOnAttach = true;
                    m_mediaPlayerService.DetachedFromWindow();
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed so that base.OnDetachedFromWindow below still
                // runs.
                System.Console.WriteLine($"OasisAudioView OnDetachedFromWindow: {exception} - {m_mediaPlayerService.MediaUrl}");
            }
            base.OnDetachedFromWindow();
        }

        // *********************************************************

        protected override void OnAttachedToWindow()
        {
            System.Console.WriteLine($"OasisAudioView OnAttachedToWindow : {m_mediaURL}");
            // Restores the subscriptions removed on detach; the remove-then-add pair keeps them
            // single when attach follows construction without a detach in between.
            MediaPlayerService.MediaPlayerPrepared -= HandleMediaPlayerServicePrepared;
            MediaPlayerService.MediaPlayerPrepared += HandleMediaPlayerServicePrepared;
            MediaPlayerService.MediaPlayerCompletion -= HandleMediaPlayerServiceCompletion;
            MediaPlayerService.MediaPlayerCompletion += HandleMediaPlayerServiceCompletion;
            // Rebinding happens only after a detach has unbound the service; on the first attach,
            // ConstructView has already started binding.
            if (m_rebindOnAttach)
            {
                m_rebindOnAttach = false;
                m_mediaPlayerServiceConnection.BindService();
            }
            // The service's AttachedToWindow call needs the binder, so it runs on the main thread
            // now if bound, or waits in the queue until HandleServiceBindConnected drains it.
            Action _alertAction = () =>
            {
                System.Console.WriteLine($"OasisAudioView OnAttachedToWindow MediaPlayerService: {this.MediaPlayerService?.ToString() == null}");
                this.MediaPlayerService.AttachedToWindow();
            };
            if (!m_serviceBound)
            {
                // The queue is static and shared by every panel. A connection in any panel runs
                // the queued actions of all of them, and an action whose own panel is not yet
                // bound is queued again.
                QueueUntilBound(_alertAction);
            }
            else
            {
                Utility.InvokeOnMainThread(() =>
                {
                    _alertAction.Invoke();
                });
            }
            base.OnAttachedToWindow();
        }

        // *********************************************************

        protected override void Dispose(bool disposing)
        {
            try
            {
                System.Console.WriteLine($"OasisAudioView Dispose: {disposing}");
                // The service is null here when the binder is gone, so it is read null-safely.
                System.Console.WriteLine($"OasisAudioView Dispose: m_mediaPlayer != null :{m_mediaPlayerService?.MediaPlayer != null} - {m_mediaPlayerService?.MediaPlayer?.ToString()}");
                // The service is disposed only when the binder still yields one; the
                // null-conditional skips the call otherwise.
                m_mediaPlayerService?.Dispose();
                MediaPlayerService.MediaPlayerPrepared -= HandleMediaPlayerServicePrepared;
                MediaPlayerService.MediaPlayerCompletion -= HandleMediaPlayerServiceCompletion;
                // The timer is unhooked and released once; setting it to null makes a second
                // Dispose skip this block, and Rewind, Forward and completion test for null for
                // the same reason.
                if (m_playTrackerTimer != null)
                {
                    m_playTrackerTimer.Elapsed -= HandlePlayTrackerTimerElapsed;
                    m_playTrackerTimer.Dispose();
                    m_playTrackerTimer = null;
                }
                // base.Dispose runs inside the try, after the view's own cleanup.
                base.Dispose(disposing);
            }
            catch (Exception exception)
            {
                System.Console.WriteLine($"OasisAudioView Dispose: {exception} - {m_mediaPlayerService?.MediaUrl}");
            }
        }

        // *********************************************************

        public void Stop()
        {
            // Acts only on a prepared player; otherwise the call changes nothing, including the
            // timer and the icon.
            if (m_mediaPlayerService.IsPrepared)
            {
                m_mediaPlayerService.Stop();
                m_playTrackerTimer.Stop();
                m_playToggleButton.SetImageDrawable(m_playButtonDrawable);
            }
        }

        // *********************************************************

        public void Pause()
        {
            try
            {
                // Does nothing when there is no service or player, or when the player is not
                // playing.
                if (m_mediaPlayerService?.MediaPlayer != null && m_mediaPlayerService.MediaPlayer.IsPlaying)
                {
                    m_mediaPlayerService.Pause();
                    m_playTrackerTimer.Stop();
                    m_playToggleButton.SetImageDrawable(m_playButtonDrawable);
                }
            }
            catch (Exception exception)
            {
                System.Console.WriteLine($"OasisAudioView Pause: {exception} - {m_mediaPlayerService?.MediaUrl}");
            }
        }

        // *********************************************************

        public void Play()
        {
            // Play has no guards and expects a bound service; it starts the 250 ms position timer
            // and shows the pause icon.
            m_mediaPlayerService.Play();
            m_playTrackerTimer.Start();
            m_playToggleButton.SetImageDrawable(m_pauseButtonDrawable);
        }

        // *********************************************************

        private void HandlePlayToggleButtonClicked(object sender, System.EventArgs e)
        {
            // External listeners hear the click before this view toggles its own playback, and
            // they receive the view in SenderAudioView.
            if (this.PlayToggleButtonClicked != null)
            {
                PlayToggleButtonClickedEventArgs args = new PlayToggleButtonClickedEventArgs();
                args.SenderAudioView = this;
                this.PlayToggleButtonClicked(this, args);
            }

            // Branches on the player's real state. After pausing, one refresh is made because the
            // timer has just stopped.
            if (m_mediaPlayerService.MediaPlayer.IsPlaying)
            {
                this.Pause();
                UpdatePlayedDuration();
            }
            else
            {
                this.Play();
            }
        }

        // *********************************************************

        private void HandleRewindToggleButtonClicked(object sender, System.EventArgs e)
        {
            // Does nothing unless audio is playing; after the jump, the timer restarts if it still
            // exists and the labels refresh at once.
            if (m_mediaPlayerService.MediaPlayer.IsPlaying)
            {
                m_mediaPlayerService.Rewind();
                if (m_playTrackerTimer != null)
                {
                    m_playTrackerTimer.Start();
                }
                UpdatePlayedDuration();
            }
        }

        // *********************************************************

        private void HandleForwardToggleButtonClicked(object sender, System.EventArgs e)
        {
            // Same rules as rewind: it acts only during playback, and the refresh follows the
            // jump.
            if (m_mediaPlayerService.MediaPlayer.IsPlaying)
            {
                m_mediaPlayerService.Forward();
                if (m_playTrackerTimer != null)
                {
                    m_playTrackerTimer.Start();
                }
                UpdatePlayedDuration();
            }
        }

        public void MoveToLastDuration(int aLastDuration)
        {
            // aLastDuration is captured by the closure, so a call made before binding keeps its
            // value until the queued action finally runs; a negative value or a missing player
            // skips the seek.
            Action _alertAction = () =>
            {
                int lastDuration = aLastDuration;
                if (lastDuration >= 0 && m_mediaPlayerService.MediaPlayer != null)
                {
                    m_mediaPlayerService.MoveToLastDuration(lastDuration);
                    this.UpdatePlayedDuration();
                }
            };
            // Before binding, the seek waits in the queue; after binding, it is posted to the main
            // thread, where the label update also happens.
            if (!m_serviceBound)
            {
                QueueUntilBound(_alertAction);
            }
            else
            {
                Utility.InvokeOnMainThread(() =>
                {
                    _alertAction.Invoke();
                });
            }
        }

        // *********************************************************

        public class PlayToggleButtonClickedEventArgs: System.EventArgs
        {
            /// <summary>
            /// Set to the view whose play button was pressed, so one handler can serve many panels.
            /// </summary>
            public OasisAudioView SenderAudioView { get; set; }
            public PlayToggleButtonClickedEventArgs(): base()
            {

            }
        }

        public event EventHandler<PlayToggleButtonClickedEventArgs> PlayToggleButtonClicked;

        // *********************************************************

        public static List<Action> DefferedAlertActionList = new List<Action>();

        private void QueueUntilBound(Action aAction)
        {
            // Declared before assignment so the lambda below can capture the variable and add the
            // same delegate back to the list.
            Action deferred = null;
            deferred = () =>
            {
                // Reads this instance's m_serviceBound when the wrapper runs, not when it was
                // queued.
                if (m_serviceBound)
                {
                    aAction.Invoke();
                }
                else
                {
                    DefferedAlertActionList.Add(deferred);
                }
            };
            // Nothing runs here; the first attempt happens on the next RunDefferedAlertAction.
            DefferedAlertActionList.Add(deferred);
        }

        // *********************************************************

        private RelativeLayout m_playerContainer;
        /// <summary>
        /// Shows the play image when idle and the pause image while playing.
        /// </summary>
        private ImageView m_playToggleButton;
        private ImageView m_forwardToggleButton;
        private ImageView m_rewindToggleButton;
        private TextView m_currentPosTextView;
        private SeekBar m_seekBar;
        private TextView m_durationTextView;
        private ImageView m_coverImageView;
        private ConstraintSet _constraintSet;
        private bool m_serviceBound;
        /// <summary>
        /// Set when a detach unbinds the service and cleared when the next attach binds again.
        /// </summary>
        private bool m_rebindOnAttach;
        private MediaPlayerServiceConnection m_mediaPlayerServiceConnection;
        private string m_mediaURL;
        private string m_assetTitle;
        private Android.Graphics.Drawables.Drawable m_pauseButtonDrawable;
        private Android.Graphics.Drawables.Drawable m_playButtonDrawable;
        private Android.Graphics.Drawables.Drawable m_forwardButtonDrawable;
        private Android.Graphics.Drawables.Drawable m_rewindButtonDrawable;
        /// <summary>
        /// Created in ConstructView and null after Dispose.
        /// </summary>
        private Timer m_playTrackerTimer;
        private string m_coverImageFilePath;

        // *********************************************************

        private void HandlePlayTrackerTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Called on a timer pool thread; UpdatePlayedDuration moves the work onto the
            // activity's UI thread.
            UpdatePlayedDuration();
        }

        // *********************************************************

        private void UpdatePlayedDuration()
        {
            // Runs through the activity's UI thread because the timer calls this from a pool
            // thread and the widgets must be touched on the UI thread.
            AndroidUtility.RunOnUIThreadSynchronous(AndroidUtility.GetActivity(this), () =>
            {
                // Nothing updates until the service reports a prepared player.
                if (m_currentPosTextView != null && m_seekBar != null && m_mediaPlayerService.IsPrepared)
                {
                    TimeSpan playedDuration = TimeSpan.FromMilliseconds(m_mediaPlayerService.MediaPlayer.CurrentPosition);
                    // Minutes are the floored total, so they do not wrap at an hour: 125,000 ms
                    // shows 02:05, and 3,725,000 ms shows 62:05.
                    m_currentPosTextView.Text = string.Format("{0:00}:{1:00}", Math.Floor(playedDuration.TotalMinutes), playedDuration.Seconds);
                    // Progress is a 0 to 100 percentage, matching the SeekBar's default maximum of
                    // 100 that the seek handler divides by: 50,000 of 200,000 ms gives 25.
                    m_seekBar.Progress = (int)(m_mediaPlayerService.MediaPlayer.CurrentPosition / (float)m_mediaPlayerService.MediaPlayer.Duration * 100f);
                    // Send out a event
                    if (AssetElapsedTimeChanged != null && m_mediaPlayerService.MediaPlayer != null)
                    {
                        // There are 1000 millisecond in a second
                        AssetElapsedTimeChanged(m_mediaPlayerService.MediaPlayer, new AssetElapsedTimeChangedEventArgs((int)TimeSpan.FromMilliseconds(m_mediaPlayerService.MediaPlayer.CurrentPosition).TotalSeconds));
                    }
                }
            });
        }

        // *********************************************************

        private void HandleServiceBindConnected(object sender, MediaPlayerServiceConnection.ServiceBinderConnectedEventArgs e)
        {
            // m_serviceBound must be true before the deferred actions run, because each one adds
            // itself back to the queue while its own instance is still unbound.
            m_serviceBound = true;
            // The view's URL and title reach the service only here, once per connection.
            m_mediaPlayerService.MediaUrl = m_mediaURL;
            m_mediaPlayerService.AssetTitle = m_assetTitle;
            RunDefferedAlertAction();
        }

        // *********************************************************

        /// <summary>
        /// This is called everytime the media player service has finished playing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleMediaPlayerServiceCompletion(object sender, System.EventArgs e)
        {
            // On completion the labels get a final refresh, the button returns to play, and the
            // timer stops until Play starts it again.
            UpdatePlayedDuration();
            m_playToggleButton.SetImageDrawable(m_playButtonDrawable);
            if (m_playTrackerTimer != null)
            {
                m_playTrackerTimer.Stop();
            }
        }

        // *********************************************************

        private void HandleMediaPlayerServicePrepared(object sender, System.EventArgs e)
        {
            // Preparation shows the three buttons, resets the position and seek bar, and shows the
            // track length, for example 125,000 ms as 02:05.
            m_playToggleButton.SetImageDrawable(m_playButtonDrawable);
            m_playToggleButton.Visibility = ViewStates.Visible;
            m_forwardToggleButton.Visibility = ViewStates.Visible;
            m_rewindToggleButton.Visibility = ViewStates.Visible;
            m_currentPosTextView.Text = "00:00";
            m_seekBar.Progress = 0;
            TimeSpan duration = TimeSpan.FromMilliseconds(m_mediaPlayerService.MediaPlayer.Duration);
            m_durationTextView.Text = string.Format("{0:00}:{1:00}", Math.Floor(duration.TotalMinutes), duration.Seconds);
        }

        // *********************************************************
        // Use the mechanism below to handle View methods that might
        // be called after the layout has been instantiated but before
        // the service is bounded, and thus sending NULL binders, etc
        // *********************************************************

        // *********************************************************

        public static void RunDefferedAlertAction()
        {
            // The list is copied and cleared on the main thread before the actions run, so an
            // action may add itself to the list again.
            if (DefferedAlertActionList.Count > 0)
            {
                // The drain is posted to the main thread, where the queued actions then run in the
                // order they were added.
                Utility.InvokeOnMainThread(() =>
                {
                    List<Action> pending = new List<Action>(DefferedAlertActionList);
                    DefferedAlertActionList.Clear();
                    foreach (Action _alert in pending)
                    {
                        _alert.Invoke();
                    }
                });
            }
        }

    }

}
