// Stand-in for the Android platform (no Android here): MediaPlayer. There is no sound device: the
// player keeps its state (source, prepared, playing, position) and plays nothing.
using System;
using Android.Runtime;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        private IOnPreparedListener m_preparedListener;

        public int CurrentPosition { get; private set; }

        public int Duration
        {
            // Always zero here; Android gives the media's length in milliseconds.
            get { return 0; }
        }

        public bool IsPlaying { get; private set; }

        public bool Looping { get; set; }

        internal string DataSource { get; private set; }

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public void SetDataSource(string path)
        {
            DataSource = path;
        }

        // On return the player is ready; the prepared listeners hear of it after the current message.
        public void Prepare()
        {
            if (DataSource == null)
            {
                throw new Java.Lang.IllegalStateException("No data source set.");
            }
            Android.OS.Looper.MainLooper.Post(() =>
            {
                m_preparedListener?.OnPrepared(this);
                Prepared?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Start()
        {
            // The position never advances while playing; it changes only through SeekTo or Reset.
            IsPlaying = true;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void SeekTo(int value)
        {
            CurrentPosition = value;
        }

        public void Reset()
        {
            IsPlaying = false;
            DataSource = null;
            CurrentPosition = 0;
        }

        public void Release()
        {
            Reset();
        }

        public void SetVolume(float leftVolume, float rightVolume)
        {
        }

        public void SetOnPreparedListener(IOnPreparedListener listener)
        {
            m_preparedListener = listener;
        }

        /// <summary>
        /// The listener is dropped and Completion is never raised, so playback never reports an
        /// end.
        /// </summary>
        public void SetOnCompletionListener(IOnCompletionListener listener)
        {
        }

        public void SetOnErrorListener(IOnErrorListener listener)
        {
        }

        public void SetOnInfoListener(IOnInfoListener listener)
        {
        }

        public interface IOnCompletionListener : IJavaObject
        {
            void OnCompletion(MediaPlayer mp);
        }

        public interface IOnErrorListener : IJavaObject
        {
            bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra);
        }

        public interface IOnInfoListener : IJavaObject
        {
            bool OnInfo(MediaPlayer mp, [GeneratedEnum] MediaInfo what, int extra);
        }

        public interface IOnPreparedListener : IJavaObject
        {
            void OnPrepared(MediaPlayer mp);
        }
    }

    public enum MediaError
    {
        ServerDied = 100,
        TimedOut = -110,
        Timeout = -110,
        Unsupported = -1010,
    }

    public enum MediaInfo
    {
        VideoRenderingStart = 3,
        BufferingStart = 701,
        BufferingEnd = 702,
    }
}
