// Stand-in for the Android platform (no Android here): VideoView and MediaController. There is no
// screen or decoder: a video set on the view is reported prepared, and nothing plays.
using System;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;

namespace Android.Widget
{
    public class VideoView : SurfaceView
    {
        private MediaPlayer.IOnPreparedListener m_preparedListener;

        public VideoView(Context context) : base(context)
        {
        }

        public int CurrentPosition { get; private set; }

        public int Duration
        {
            // This is always 0 here, whereas Android gives the media's length once it is prepared
            // and -1 before.
            get { return 0; }
        }

        internal string VideoPath { get; private set; }

        internal bool IsPlaying { get; private set; }

        public event EventHandler Prepared;

        /// <summary>
        /// Never raised in this stub; Android raises it when playback reaches the end.
        /// </summary>
        public event EventHandler Completion;

        public void SetVideoPath(string path)
        {
            VideoPath = path;
            Looper.MainLooper.Post(() =>
            {
                m_preparedListener?.OnPrepared(new MediaPlayer());
                Prepared?.Invoke(this, EventArgs.Empty);
            });
        }

        public void SetVideoURI(Android.Net.Uri uri)
        {
            SetVideoPath(uri.ToString());
        }

        public void SetMediaController(MediaController controller)
        {
        }

        public void SetOnInfoListener(MediaPlayer.IOnInfoListener l)
        {
        }

        public void SetOnPreparedListener(MediaPlayer.IOnPreparedListener l)
        {
            m_preparedListener = l;
        }

        public void SeekTo(int msec)
        {
            CurrentPosition = msec;
        }

        public virtual void Start()
        {
            IsPlaying = true;
        }

        public virtual void Pause()
        {
            IsPlaying = false;
        }
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context)
        {
        }

        public void SetAnchorView(View view)
        {
        }
    }
}
