// Stand-in for the Android platform (no Android here): ProgressBar and SeekBar. A horizontal bar's
// progress drawable is a layer list (background, secondary progress, progress), as on Android.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ProgressBar : View
    {
        private int m_progress;

        public ProgressBar(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            // Every bar gets a three-layer list of empty color drawables, whatever its style,
            // whereas Android gives a non-horizontal (spinner) bar no progress drawable.
            ProgressDrawable = new LayerDrawable(new Drawable[] { new ColorDrawable(), new ColorDrawable(), new ColorDrawable() });
        }

        public bool Indeterminate { get; set; }

        public int Max { get; set; } = 100;

        public int Progress
        {
            get { return m_progress; }
            set { SetProgress(value, false); }
        }

        public Drawable ProgressDrawable { get; set; }

        public void SetProgress(int progress, bool animate)
        {
            SetProgress(progress, animate, false);
        }

        internal void SetProgress(int progress, bool animate, bool fromUser)
        {
            // The value is stored and reported on every call, so SeekBar raises ProgressChanged
            // even when the value is unchanged or the bar is indeterminate; Android skips both
            // cases.
            m_progress = Math.Max(0, Math.Min(progress, Max));
            OnProgressSet(fromUser);
        }

        internal virtual void OnProgressSet(bool fromUser)
        {
        }
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The thumb is dropped here, while Android stores and draws it.
        /// </summary>
        public void SetThumb(Drawable thumb)
        {
        }
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context, null)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;

        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        internal override void OnProgressSet(bool fromUser)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
        }

        // A user dragging the thumb to a value.
        internal void Drag(int progress)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            SetProgress(progress, false, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }

            public int Progress { get; }

            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }
    }
}
