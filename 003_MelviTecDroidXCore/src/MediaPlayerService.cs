/*
 * Runs the app's audio playback inside an Android service. Clients bind through
 * MediaPlayerServiceConnection, take the service from MediaPlayerServiceBinder, set MediaUrl and
 * then call Play, Pause, Stop, Forward, Rewind or MoveToLastDuration. The service holds one
 * MediaPlayer, which initMediaPlayer creates and wires to its callbacks, and it reports
 * preparation, completion and status changes through static events. Audio focus is requested in
 * Play and abandoned in Pause and on completion, while a nested phone-state listener pauses
 * playback on a ring and resumes it on idle. DetachedFromWindow releases the player and
 * AttachedToWindow rebuilds it from the stored URL.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using MelviTec.BusinessModel;
using Android.Telephony;

namespace MelviTec.DroidXCore
{
    [Service(Label = "MediaPlayerService")]
    [IntentFilter(new[] { "${applicationId}.MediaPlayerService" })]
    [BroadcastReceiver]
    [IntentFilter(new[] { Android.Content.Intent.ActionMediaButton })]
    public class MediaPlayerService : Service, MediaPlayer.IOnInfoListener, MediaPlayer.IOnErrorListener, AudioManager.IOnAudioFocusChangeListener
    {
        // m_CurrentAudioStatus starts as None and moves away from it only through Play, Pause or a
        // buffering info callback.
        public enum PlaybackStatus
        {
            None,
            Playing,
            Paused,
            Buffering,
        }

        public class PlaybackStatusChangedEventArgs : EventArgs
        {
            public MediaPlayerService.PlaybackStatus NewStatus { get; set; }

            public PlaybackStatusChangedEventArgs(MediaPlayerService.PlaybackStatus aNewStatus)
            {
                NewStatus = aNewStatus;
            }
        }

        #region Class Variables

        // Created on the first OnBind and handed back on every later bind, so all clients reach
        // the same service instance.
        private MediaPlayerServiceBinder m_binder;
        private MediaPlayer m_mediaPlayer;
        private bool m_isCurrentlyPlaying;
        // Set only by the Prepared callback and cleared by a new MediaUrl, Stop, focus Loss,
        // DetachedFromWindow and Dispose; Play calls Prepare only while it is false.
        private bool m_isPrepared;
        private string m_mediaUrl;
        private string m_assetTitle;
        private AudioManager m_audioManager;
        private AudioAttributes m_playbackAttributes;
        private AudioFocusRequestClass m_focusRequest;

        private bool m_onGoingCall = false;
        private OasisPhoneStateListener m_phoneStateListener;
        private TelephonyManager m_telephonyManager;

        #endregion

        #region Object Lifetime and Events

        public MediaPlayer MediaPlayer
        {
            get { return m_mediaPlayer; }
        }

        public bool IsCurrentlyPlaying
        {
            get { return m_isCurrentlyPlaying; }
        }

        public bool IsPrepared
        {
            get { return m_isPrepared; }
        }

        public string MediaUrl
        {
            get { return m_mediaUrl; }
            // Reset returns the player to its idle state, which MediaPlayer requires before a new
            // SetDataSource. Prepare is the blocking variant, so the setter returns once the
            // source is loaded or it throws. A null or empty URL leaves the player reset with no
            // source. The setter dereferences m_mediaPlayer, so OnStartCommand, AttachedToWindow
            // or Play must already have created it.
            set
            {
                m_mediaUrl = value;
                m_isPrepared = false;
                m_isCurrentlyPlaying = false;
                m_mediaPlayer.Reset();

                if (!String.IsNullOrEmpty(m_mediaUrl))
                {
                    m_mediaPlayer.SetDataSource(m_mediaUrl);
                    m_mediaPlayer.Prepare();
                }
            }
        }

        public string AssetTitle
        {
            get { return m_assetTitle; }
            set { m_assetTitle = value; }
        }

        // Static, so one subscription receives callbacks from whichever service instance is
        // running, and subscribers stay attached until they remove themselves.
        public static event EventHandler<EventArgs> MediaPlayerPrepared;
        public static event EventHandler<EventArgs> MediaPlayerCompletion;

        // The player is created only when none exists, so repeated start commands keep the current
        // one. NotSticky means Android does not recreate the service on its own after killing it.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (m_mediaPlayer == null)
            {
                initMediaPlayer();
            }

            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            if (m_binder == null)
            {
                m_binder = new MediaPlayerServiceBinder(this);
            }

            return m_binder;
        }

        // Builds a new MediaPlayer and attaches its callbacks plus the call-state listener. It
        // sets no data source, so callers that need one add it afterwards.
        private void initMediaPlayer()
        {

            m_mediaPlayer = new MediaPlayer();
            m_mediaPlayer.Completion += (sender, e) =>
                {
                    // Rewinding to zero makes the next Start play from the beginning. Because
                    // OnError returns false, this same handler also runs after a playback error.
                    m_mediaPlayer.SeekTo(0);

                    if (MediaPlayerService.MediaPlayerCompletion != null)
                    {
                        MediaPlayerService.MediaPlayerCompletion(this, EventArgs.Empty);
                    }

                    // Remove audio focus as we are done playing
                    RemoveAudioFocus();
                };
            m_mediaPlayer.Prepared += (sender, e) =>
                {
                    m_isPrepared = true;
                    m_mediaPlayer.SetVolume(1, 1);
                    if (MediaPlayerService.MediaPlayerPrepared != null)
                    {
                        MediaPlayerService.MediaPlayerPrepared(this, EventArgs.Empty);
                    }
                };
            m_mediaPlayer.SetOnInfoListener(this);
            m_mediaPlayer.SetOnErrorListener(this);
            // The phone events are static, so removing before adding keeps exactly one handler per
            // event when initMediaPlayer runs again after a focus Loss or a detach.
            OasisPhoneStateListener.PhoneStateRinging -= HandlePhoneStateRinging;
            OasisPhoneStateListener.PhoneStateRinging += HandlePhoneStateRinging;

            OasisPhoneStateListener.PhoneStateIdle -= HandlePhoneStateIdle;
            OasisPhoneStateListener.PhoneStateIdle += HandlePhoneStateIdle;

            CallStateListener();
        }

        private MediaPlayerService.PlaybackStatus m_CurrentAudioStatus;
        public MediaPlayerService.PlaybackStatus CurrentAudioStatus
        {
            get
            {
                return m_CurrentAudioStatus;
            }
            set
            {
                // Raised only on an actual change: calling Play twice raises PlaybackStatusChanged
                // once, while a Buffering then Playing pair from OnInfo raises it twice.
                if (m_CurrentAudioStatus != value)
                {
                    m_CurrentAudioStatus = value;
                    if (MediaPlayerService.PlaybackStatusChanged != null)
                    {
                        MediaPlayerService.PlaybackStatusChanged(this, new MediaPlayerService.PlaybackStatusChangedEventArgs(m_CurrentAudioStatus));
                    }
                }
            }
        }

        public static event EventHandler<MediaPlayerService.PlaybackStatusChangedEventArgs> PlaybackStatusChanged;

        // Returning true tells MediaPlayer the info was handled; codes other than buffering start
        // and end leave the status unchanged.
        public bool OnInfo(MediaPlayer mp, [GeneratedEnum] MediaInfo what, int extra)
        {
            switch (what)
            {
                case MediaInfo.BufferingStart:
                    CurrentAudioStatus = MediaPlayerService.PlaybackStatus.Buffering;
                    break;
                case MediaInfo.BufferingEnd:
                    CurrentAudioStatus = MediaPlayerService.PlaybackStatus.Playing;
                    break;

            }
            return true;
        }

        public bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra)
        {
            Console.WriteLine("MediaPlayerService Error mp: " + mp);
            Console.WriteLine("MediaPlayerService Error what: " + what.ToString());
            Console.WriteLine("MediaPlayerService Error extra: " + extra.ToString());
            switch (what)
            {
                case MediaError.Unsupported:
                    // -1010 MEDIA_ERROR_UNSUPPORTED
                    // Bitstream is not conforming to the related coding standard or file spec.
                    Logger.Warn("MediaPlayerService Error Unsupported");
                    break;
                case MediaError.TimedOut:
                    // -110 MEDIA_ERROR_TIMED_OUT
                    // Some operation takes too long to complete, usually more than 3-5 seconds.
                    Logger.Warn("MediaPlayerService Error Timeout");
                    break;
                case MediaError.ServerDied:
                    // 100 MEDIA_ERROR_SERVER_DIED
                    // Media server died. In this case, the application must release the MediaPlayer object and instantiate a new one.
                    Logger.Error("MediaPlayerService Error Server Died");
                    break;
            }
            // Returning false makes MediaPlayer invoke its completion callback, so every error
            // also rewinds to zero, raises MediaPlayerCompletion and abandons audio focus.
            return false;
        }

        public void OnAudioFocusChange([GeneratedEnum] AudioFocus focusChange)
        {
            switch (focusChange)
            {
                case AudioFocus.Gain:
                    // With no player, initMediaPlayer builds one without a data source and nothing
                    // is started. With an existing player, Start resumes it only if it is not
                    // already playing. In both cases volume goes back to full, undoing a 0.1 duck.
                    if (m_mediaPlayer == null)
                        initMediaPlayer();
                    else if (!m_mediaPlayer.IsPlaying)
                        m_mediaPlayer.Start();

                    // Restore Volume
                    m_mediaPlayer.SetVolume(1.0f, 1.0f);
                    break;
                // After Loss the player is null, so Stop, Forward and Rewind would fail until
                // Play, Gain or AttachedToWindow recreates it.
                case AudioFocus.Loss: // Lost focus for an unbounded amount of time: stop playback and release media player
                    if (m_mediaPlayer != null && m_mediaPlayer.IsPlaying)
                    {
                        m_mediaPlayer.Stop();
                        m_mediaPlayer.Release();
                        m_mediaPlayer = null;
                        m_isPrepared = false;
                    }
                    break;
                // Only the player is paused here; m_isCurrentlyPlaying and CurrentAudioStatus keep
                // their playing values, and a later Gain calls Start directly.
                case AudioFocus.LossTransient: // Lost focus for a short time, but we have to stop playback. We don't release the media player because playback is likely to resume
                    if (m_mediaPlayer != null && m_mediaPlayer.IsPlaying)
                        m_mediaPlayer.Pause();
                    break;
                case AudioFocus.LossTransientCanDuck: // Lost focus for a short time, but it's ok to keep playing
                                                      // at an attenuated level
                    if (m_mediaPlayer != null && m_mediaPlayer.IsPlaying)
                        m_mediaPlayer.SetVolume(0.1f, 0.1f);
                    break;
            }
        }

        // Fetches the audio manager and rebuilds the attributes on each call, then asks for
        // permanent focus. On Android 8.0 (API 26) and later the request object is kept in
        // m_focusRequest so RemoveAudioFocus can abandon that same request. On that path true
        // comes back only when focus is granted at once, so a delayed grant returns false. Play
        // does not read the result.
        private bool RequestAudioFocus()
        {
            m_audioManager = (AudioManager)GetSystemService(Context.AudioService);
            m_playbackAttributes = new AudioAttributes.Builder()
                .SetUsage(AudioUsageKind.Media)
                .SetContentType(AudioContentType.Unknown)
                .Build();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                m_focusRequest = new AudioFocusRequestClass.Builder(AudioFocus.Gain)
                    .SetAudioAttributes(m_playbackAttributes)
                    .SetAcceptsDelayedFocusGain(true)
                    .SetOnAudioFocusChangeListener(this)
                    .Build();
                AudioFocusRequest res = m_audioManager.RequestAudioFocus(m_focusRequest);

                if (AudioFocusRequest.Granted == res)
                    return true;
            }
            else
            {
                // On older versions the service itself is the focus listener and the outcome is
                // not checked, so this branch always returns true.
                AudioFocusRequest result = m_audioManager.RequestAudioFocus(this, Stream.Music, AudioFocus.Gain);

                return true;
            }
            return false;
        }

        // Returns true without doing anything when focus was never requested, because only
        // RequestAudioFocus assigns m_audioManager. Otherwise it reports whether the abandon call
        // came back Granted, using the same API-level split as the request.
        private bool RemoveAudioFocus()
        {
            if (m_audioManager == null)
                return true;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                return AudioFocusRequest.Granted == m_audioManager.AbandonAudioFocusRequest(m_focusRequest);
            }
            else
            {
                return AudioFocusRequest.Granted == m_audioManager.AbandonAudioFocus(this);
            }
        }

        // Each call creates a new OasisPhoneStateListener and registers it for call-state changes;
        // the listener forwards rings and idle states to the service through its static events.
        private void CallStateListener()
        {
            m_telephonyManager = (TelephonyManager)GetSystemService(Context.TelephonyService);
            m_phoneStateListener = new OasisPhoneStateListener();
            m_telephonyManager.Listen(m_phoneStateListener, PhoneStateListenerFlags.CallState);
        }


        // Releases the player but keeps m_mediaUrl so AttachedToWindow can reload the same source.
        // Removing the static handlers and re-registering the listener with None stops call-state
        // callbacks until initMediaPlayer runs again.
        public void DetachedFromWindow()
        {
            Console.WriteLine("MediaPlayerService OnDetachedFromWindow: DetachedFromWindow != null: " + (m_mediaPlayer != null) + " - " + m_mediaUrl);
            m_isPrepared = false;
            m_isCurrentlyPlaying = false;
            // release is being used on purpose to have the media player object recreated when the screen is back active
            if (m_mediaPlayer != null)
            {
                m_mediaPlayer.Release();
                m_mediaPlayer = null;
            }
            OasisPhoneStateListener.PhoneStateRinging -= HandlePhoneStateRinging;
            OasisPhoneStateListener.PhoneStateIdle -= HandlePhoneStateIdle;
            if (m_phoneStateListener != null)
            {
                m_telephonyManager.Listen(m_phoneStateListener, PhoneStateListenerFlags.None);
            }
        }

        // Acts only when the player was released: it recreates the player and prepares the stored
        // URL synchronously, while a player that still exists is left as it is.
        public void AttachedToWindow()
        {
            Console.WriteLine("MediaPlayerService AttachedToWindow");
            // create the object again
            if (m_mediaPlayer == null)
            {
                initMediaPlayer();
                if (!String.IsNullOrEmpty(m_mediaUrl))
                {
                    m_mediaPlayer.SetDataSource(m_mediaUrl);

                    m_mediaPlayer.Prepare();
                }
            }
        }

        // Releases the native player, then disposes its managed wrapper, leaving m_mediaPlayer
        // null so Play or AttachedToWindow builds a new one.
        public void Dispose()
        {
            Console.WriteLine("OasisAudioView Dispose: m_mediaPlayer != null  - " + MediaPlayer);
            m_isPrepared = false;
            if (m_mediaPlayer != null)
            {
                m_mediaPlayer.Release();
                m_mediaPlayer.Dispose();
                m_mediaPlayer = null;
            }
        }

        public void MoveToLastDuration(int aLastDuration)
        {
            // The argument is in seconds and SeekTo takes milliseconds, so 90 becomes 90000. The
            // call goes through the MediaPlayer property, so the player must exist.
            MediaPlayer.SeekTo((int)TimeSpan.FromSeconds((double)aLastDuration).TotalMilliseconds);
        }

        #endregion

        #region Functions

        // A missing player is rebuilt and given m_mediaUrl again. An unprepared one is prepared
        // synchronously before focus is requested and Start is issued.
        public void Play()
        {
            if (m_mediaPlayer == null)
            {
                initMediaPlayer();
                m_mediaPlayer.SetDataSource(m_mediaUrl);
            }

            if (!m_isPrepared)
            {
                m_mediaPlayer.Prepare();
            }

            // Gain audio focus to actually play the media
            RequestAudioFocus();

            // Start is posted to the main thread, while the playing flag and the Playing status
            // are set straight away, before Start has necessarily run.
            Utility.InvokeOnMainThread(() =>
            {
                m_mediaPlayer.Start();
            });
            m_isCurrentlyPlaying = true;
            CurrentAudioStatus = MediaPlayerService.PlaybackStatus.Playing;
            Console.WriteLine(Application.ApplicationContext.PackageName + ".ApplicationIdTest");

            Console.WriteLine(Android.App.Application.Context.PackageName + ".ApplicationIdTestAppDelegateBase");
        }

        public void Pause()
        {
            // remove playing audio focus so it can be gained by other services like phone call
            RemoveAudioFocus();

            // The null check sits inside the lambda because the player can be released, for
            // example by a focus Loss, before the posted action runs.
            Utility.InvokeOnMainThread(() =>
            {
                if (m_mediaPlayer != null)
                    m_mediaPlayer.Pause();
            });
            m_isCurrentlyPlaying = false;
            CurrentAudioStatus = MediaPlayerService.PlaybackStatus.Paused;
        }

        public void Stop()
        {
            // A stopped MediaPlayer has to be prepared again before it can start, and clearing
            // m_isPrepared makes Play do that. CurrentAudioStatus is not changed here.
            m_isPrepared = false;
            m_isCurrentlyPlaying = false;
            m_mediaPlayer.Stop();
        }

        public void Forward()
        {
            // Forward and Rewind both move 10000 ms, ten seconds, from the current position.
            m_mediaPlayer.SeekTo(m_mediaPlayer.CurrentPosition + 10000);
        }

        public void Rewind()
        {
            m_mediaPlayer.SeekTo(m_mediaPlayer.CurrentPosition - 10000);
        }

        private void HandleMediaSessionOnPlay(object sender, EventArgs e)
        {
            Play();
        }

        private void HandleMediaSessionOnPause(object sender, EventArgs e)
        {
            Pause();
        }

        // The flag is set only while playback is running, so Idle resumes playback only after a
        // ring that actually paused it.
        private void HandlePhoneStateRinging(object sender, EventArgs e)
        {
            if (m_mediaPlayer != null && m_isCurrentlyPlaying)
            {
                Pause();
                m_onGoingCall = true;
            }
        }

        // Resumes only when the ringing handler paused playback, then clears the flag so later
        // idle states do nothing.
        private void HandlePhoneStateIdle(object sender, EventArgs e)
        {
            if (m_onGoingCall)
            {
                Play();
                m_onGoingCall = false;
            }
        }

        #endregion

        /// <summary>
        /// Phone state listener.
        /// </summary>
        private class OasisPhoneStateListener : PhoneStateListener
        {
            public static event EventHandler<EventArgs> PhoneStateRinging;
            public static event EventHandler<EventArgs> PhoneStateIdle;

            /// <summary>
            /// Only Ringing and Idle are forwarded. Answering a call (Offhook) raises nothing, so
            /// playback stays paused until the call ends and Idle arrives.
            /// </summary>
            public override void OnCallStateChanged([GeneratedEnum] CallState state, string phoneNumber)
            {
                base.OnCallStateChanged(state, phoneNumber);

                switch (state)
                {
                    case CallState.Ringing:
                        if (PhoneStateRinging != null)
                        {
                            PhoneStateRinging(this, EventArgs.Empty);
                        }
                        break;
                    case CallState.Idle:
                        if (PhoneStateIdle != null)
                        {
                            PhoneStateIdle(this, EventArgs.Empty);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Handed to clients from OnBind. It wraps the service object directly, so a client that casts
    /// the binder back can call the service's methods.
    /// </summary>
    public class MediaPlayerServiceBinder : Binder
    {
        readonly MediaPlayerService service;

        public MediaPlayerServiceBinder(MediaPlayerService service)
        {
            this.service = service;
        }

        public MediaPlayerService GetMediaPlayerService()
        {
            Console.WriteLine("service: " + service);
            return service;
        }
    }


    public class MediaPlayerServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public MediaPlayerServiceBinder Binder { get; private set; }
        public bool IsConnected { get; private set; }

        public class ServiceBinderConnectedEventArgs : EventArgs
        {
            public MediaPlayerServiceBinder BinderConnected { get; set; }

            public ServiceBinderConnectedEventArgs(MediaPlayerServiceBinder aBinderConnected)
            {
                BinderConnected = aBinderConnected;
            }
        }
        public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

        #region Functions

        /// <summary>
        /// The cast yields null when the binder is not a MediaPlayerServiceBinder, which leaves
        /// IsConnected false and ServiceBinderConnected unraised.
        /// </summary>
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            Binder = service as MediaPlayerServiceBinder;
            IsConnected = (Binder != null);

            if (IsConnected && ServiceBinderConnected != null)
            {
                ServiceBinderConnected(this, new ServiceBinderConnectedEventArgs(Binder));
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            Binder = null;
            IsConnected = false;
        }

        /// <summary>
        /// Starting the service before binding leads Android to call OnStartCommand, which creates
        /// the player, and keeps the service started after the binding is gone. AutoCreate lets the
        /// bind itself create the service if needed.
        /// </summary>
        public void BindService()
        {
            Intent audioServiceIntent = new Intent(Application.Context, typeof(MediaPlayerService));
            Application.Context.StartService(audioServiceIntent);
            Application.Context.BindService(audioServiceIntent, this, Bind.AutoCreate);
        }

        public void UnbindService()
        {
            // Android rejects unbinding a connection that is not registered, so the call is made
            // only while connected.
            if (IsConnected)
            {
                Application.Context.UnbindService(this);
                IsConnected = false;
            }
            else
            {
                AppLogger.Debug("MediaPlayerServiceConnection - Service already unbinded, skipping unbinding");
            }
        }
        #endregion
    }
}
