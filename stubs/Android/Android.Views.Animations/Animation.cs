// Stand-in for the Android platform (no Android here): view animations and the other small view
// helpers. Nothing is drawn: a started animation ends after its duration (unless it repeats forever).
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        private bool m_cancelled;

        public long Duration { get; set; }

        public bool FillAfter { get; set; }

        public int RepeatCount { get; set; }

        public RepeatMode RepeatMode { get; set; }

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        internal void Start(View view)
        {
            m_cancelled = false;
            if (RepeatCount == Infinite)
            {
                return;
            }
            Looper.MainLooper.Post(() =>
            {
                if (!m_cancelled)
                {
                    AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
                }
            }, Duration * (RepeatCount + 1));
        }

        internal void Cancel()
        {
            m_cancelled = true;
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
        }
    }

    public class ScaleAnimation : Animation
    {
        public ScaleAnimation(float fromX, float toX, float fromY, float toY)
        {
        }
    }

    // An animation resource is run as a fade of its duration (the app loads only a fade-in).
    public class AnimationUtils : Java.Lang.Object
    {
        public static Animation LoadAnimation(Context context, int id)
        {
            return new AlphaAnimation(0, 1) { Duration = 300 };
        }
    }

    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }
}

namespace Android.Views.InputMethods
{
    // The soft keyboard is a window's flag (see ActivityThread.Type and PressBack); hiding it always succeeds.
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, [GeneratedEnum] HideSoftInputFlags flags)
        {
            Android.App.ActivityThread.HideSoftInput(windowToken);
            return windowToken != null;
        }
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0x0,
        ImplicitOnly = 0x1,
        NotAlways = 0x2,
    }

    public enum ImeAction
    {
        Unspecified = 0,
        Done = 6,
    }
}

namespace Android.Animation
{
    public class LayoutTransition : Java.Lang.Object
    {
    }
}
