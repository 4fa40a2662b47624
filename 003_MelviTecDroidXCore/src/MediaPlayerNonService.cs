/*
 * Wraps one Android MediaPlayer that plays a single media URL and ties it to a view's attach and
 * detach lifecycle. AttachedToWindow builds the player through InitMediaPlayer and synchronously
 * prepares any URL already set. DetachedFromWindow and Dispose release the player and null it, so
 * most other members expect it to exist. Play, Pause and buffering info update CurrentAudioStatus,
 * which raises PlaybackStatusChanged. That event and the prepared and completion events are
 * static, so subscribers hear from every instance.
 */
using System;
using Android.Media;

namespace MelviTec.DroidXCore
{
    public class MediaPlayerNonService : Java.Lang.Object, 
        MediaPlayer.IOnInfoListener,
        MediaPlayer.IOnErrorListener
    {
        /// <summary>
        /// Null until AttachedToWindow runs, and null again after DetachedFromWindow or Dispose.
        /// </summary>
        private MediaPlayer m_mediaPlayer;

        private bool m_isCurrentlyPlaying = false;
        private bool m_isPrepared = false;

        private string m_mediaUrl;
        private string m_assetTitle;

        private AudioManager m_audioManager;
        private AudioAttributes m_playbackAttributes;
        private AudioFocusRequestClass m_focusRequest;
        private PlaybackStatus m_CurrentAudioStatus;

        public MediaPlayer MediaPlayer => m_mediaPlayer;
        public bool IsCurrentlyPlaying => m_isCurrentlyPlaying;
        public bool IsPrepared => m_isPrepared;
        public string MediaUrl { 
            get
            {
                return m_mediaUrl;
            }

            set
            {
                m_mediaUrl = value;

                // The player must exist here, so set this only between AttachedToWindow and a
                // detach. Reset returns the player to idle, which is why both flags are cleared
                // before it runs.
                m_isPrepared = false;
                m_isCurrentlyPlaying = false;
               
                m_mediaPlayer.Reset();

                // A null or empty URL leaves the player reset with no data source.
                if (!String.IsNullOrEmpty(m_mediaUrl))
                {
                    m_mediaPlayer.SetDataSource(m_mediaUrl);
                    m_mediaPlayer.Prepare();
                }
            }
        }

        public string AssetTitle { 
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
        /// Creates the player and hooks its callbacks; it is called from AttachedToWindow only when
        /// no player exists.
        /// </summary>
        private void InitMediaPlayer()
        {

            m_mediaPlayer = new MediaPlayer();

            m_mediaPlayer.Completion += (sender, e) =>
            {
                // Rewinding on completion makes the next Play start from the beginning.
                m_mediaPlayer.SeekTo(0);
                MediaPlayerCompletion?.Invoke(this, EventArgs.Empty);
            };

            m_mediaPlayer.Prepared += (sender, e) =>
            {
                m_isPrepared = true;

                m_mediaPlayer.SetVolume(1.0f, 1.0f);

                MediaPlayerPrepared?.Invoke(this, EventArgs.Empty);
            };


            // This object receives info and error callbacks through OnInfo and OnError.
            m_mediaPlayer.SetOnInfoListener(this);
            m_mediaPlayer.SetOnErrorListener(this);

        }

        /// <summary>
        /// Maps buffering start and end onto CurrentAudioStatus; other info codes are ignored.
        /// Buffering end always reports Playing. Returning true marks the info as handled.
        /// </summary>
        public bool OnInfo(MediaPlayer mp, [Android.Runtime.GeneratedEnum] MediaInfo what, int extra)
        {
            switch (what)
            {
                case MediaInfo.BufferingStart:
                    {
                        CurrentAudioStatus = PlaybackStatus.Buffering;
                        break;
                    }
                case MediaInfo.BufferingEnd:
                    {
                        CurrentAudioStatus = PlaybackStatus.Playing;
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// The error is only logged. Returning false marks it unhandled, and Android then calls the
        /// completion listener, so Completion seeks to 0 and MediaPlayerCompletion fires.
        /// </summary>
        public bool OnError(MediaPlayer mp, [Android.Runtime.GeneratedEnum] MediaError what, int extra)
        {
            Console.WriteLine("MediaPlayerService Error mp: " + mp);
            Console.WriteLine("MediaPlayerService Error what: " + what.ToString());
            Console.WriteLine("MediaPlayerService Error extra: " + extra);

            switch (what)
            {
                case MediaError.Unsupported:
                    {
                        Logger.Warn("MediaPlayerService Error Unsupported");
                        break;
                    }
                case MediaError.ServerDied:
                    {
                        Logger.Error("MediaPlayerService Error Server Died");
                        break;
                    }
                case MediaError.Timeout:
                    {
                        Logger.Warn("MediaPlayerService Error Timeout");
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            return false;
        }

        /// <summary>
        /// Releases the native player but keeps m_mediaUrl, so a later AttachedToWindow can rebuild
        /// the player and prepare the same URL.
        /// </summary>
        public void DetachedFromWindow()
        {
            Console.WriteLine("MediaPlayerService OnDetachedFromWindow: DetachedFromWindow != null: " + (m_mediaPlayer != null).ToString() + " - " + m_mediaUrl);

            m_isPrepared = false;
            m_isCurrentlyPlaying = false;

            if (m_mediaPlayer != null)
            {
                m_mediaPlayer.Release();
                m_mediaPlayer = null;
            }
        }

        public void AttachedToWindow()
        {
            Console.WriteLine("MediaPlayerService AttachedToWindow");

            // Attaching again while a player exists does nothing, so a prepared player is not
            // recreated.
            if (m_mediaPlayer == null)
            {
                InitMediaPlayer();

                if (!String.IsNullOrEmpty(m_mediaUrl))
                {
                    m_mediaPlayer.SetDataSource(m_mediaUrl);
                    m_mediaPlayer.Prepare();
                }
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base Dispose and runs only when called through this
        /// type.
        /// </summary>
        public new void Dispose()
        {
            Console.WriteLine("OasisAudioView Dispose: m_mediaPlayer != null  - " + MediaPlayer?.ToString());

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
            // The argument is in seconds; for example 90 becomes 90000 ms before SeekTo.
            MediaPlayer.SeekTo(value: (int)TimeSpan.FromSeconds(aLastDuration).TotalMilliseconds);
        }

        public void Play()
        {
            // A player stopped by Stop must be prepared again before Start; this prepares it
            // synchronously on the calling thread.
            if (!IsPrepared)
                m_mediaPlayer.Prepare();

            // Start is posted to the main thread, so the flag and status below may change before
            // playback actually starts.
            Utility.InvokeOnMainThread(() => {
                m_mediaPlayer.Start();
            });

            m_isCurrentlyPlaying = true;

            CurrentAudioStatus = PlaybackStatus.Playing;

            Console.WriteLine(Android.App.Application.Context.PackageName + ".ApplicationIdTestAppDelegateBase");
        }

        public void Pause()
        {
            Utility.InvokeOnMainThread(() => {
                m_mediaPlayer.Pause();
            });

            m_isCurrentlyPlaying = false;

            CurrentAudioStatus = PlaybackStatus.Paused;
        }

        public void Stop()
        {
            // Clearing m_isPrepared makes the next Play prepare again. CurrentAudioStatus is left
            // unchanged here.
            m_isPrepared = false;
            m_isCurrentlyPlaying = false;

            m_mediaPlayer.Stop();
        }

        public void Forward()
        {
            // Skips 10 seconds (10000 ms) ahead of the current position.
            m_mediaPlayer.SeekTo(m_mediaPlayer.CurrentPosition + 10000);
        }

        public void Rewind()
        {
            // Skips 10 seconds back; at 5000 ms this passes -5000 to SeekTo.
            m_mediaPlayer.SeekTo(m_mediaPlayer.CurrentPosition - 10000);
        }

        public PlaybackStatus CurrentAudioStatus
        {
            get
            {
                return m_CurrentAudioStatus;
            }
            set
            {
                // The event fires only on a real change, so setting Playing twice raises it once.
                if (m_CurrentAudioStatus != value)
                {
                    m_CurrentAudioStatus = value;

                    PlaybackStatusChanged?.Invoke(this, new PlaybackStatusChangedEventArgs(m_CurrentAudioStatus));
                }
            }
        }

        /// <summary>
        /// Static events are shared by all instances and carry the raising instance as sender.
        /// </summary>
        public static event EventHandler<EventArgs> MediaPlayerPrepared;
        public static event EventHandler<EventArgs> MediaPlayerCompletion;

        public static event EventHandler<PlaybackStatusChangedEventArgs> PlaybackStatusChanged;

        public enum PlaybackStatus
        {
            /// <summary>
            /// None is the default status until the first change.
            /// </summary>
            None = 0,
            Playing = 1,
            Paused = 2,
            Buffering = 3
        }

        public class PlaybackStatusChangedEventArgs : EventArgs
        {
            public PlaybackStatus NewStatus { get; set; }

            public PlaybackStatusChangedEventArgs(PlaybackStatus aNewStatus)
            {
                NewStatus = aNewStatus;
            }
        }
    }
}
