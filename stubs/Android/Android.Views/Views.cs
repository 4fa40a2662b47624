// Stand-in for the Android platform (no Android here): the smaller Android.Views types the app uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> m_listeners = new List<IOnGlobalLayoutListener>();

        internal ViewTreeObserver()
        {
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            m_listeners.Add(listener);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim)
        {
            m_listeners.Remove(victim);
        }

        internal void DispatchOnGlobalLayout()
        {
            foreach (IOnGlobalLayoutListener lListener in m_listeners.ToList())
            {
                lListener.OnGlobalLayout();
            }
        }

        public interface IOnGlobalLayoutListener : IJavaObject
        {
            void OnGlobalLayout();
        }
    }

    // Nothing is drawn, so an animation sets its end values at once and its end action runs after
    // its duration.
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View m_view;
        private readonly List<Action> m_changes = new List<Action>();
        private long m_duration = 300;
        private Java.Lang.IRunnable m_endAction;
        private bool m_cancelled;

        internal ViewPropertyAnimator(View view)
        {
            m_view = view;
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            m_changes.Add(() => m_view.Alpha = value);
            return this;
        }

        public ViewPropertyAnimator RotationY(float value)
        {
            m_changes.Add(() => m_view.RotationY = value);
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration)
        {
            m_duration = duration;
            return this;
        }

        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable)
        {
            m_endAction = runnable;
            return this;
        }

        public ViewPropertyAnimator WithLayer()
        {
            return this;
        }

        public void Start()
        {
            m_changes.ForEach(c => c());
            Looper.MainLooper.Post(() =>
            {
                if (!m_cancelled)
                {
                    m_endAction?.Run();
                }
            }, m_duration);
        }

        public void Cancel()
        {
            // Since Start has already set the end values, cancelling here only keeps the end
            // action from running, unlike Android, which stops the property at its current value
            // partway through.
            m_cancelled = true;
        }
    }

    public class SurfaceView : View
    {
        public SurfaceView(Android.Content.Context context) : base(context)
        {
        }

        public void SetZOrderOnTop(bool onTop)
        {
        }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 0x1,
        Left = 0x3,
        Right = 0x5,
        FillHorizontal = 0x7,
        CenterVertical = 0x10,
        Center = 0x11,
        Top = 0x30,
        Bottom = 0x50,
        Start = 0x800003,
    }

    public enum Keycode
    {
        Back = 4,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000),
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum ShowAsAction
    {
        IfRoom = 1,
        Always = 2,
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 0x2,
        AdjustResize = 0x10,
        AdjustPan = 0x20,
    }

    public enum TextAlignment
    {
        Gravity = 1,
        TextStart = 2,
        Center = 4,
        ViewStart = 5,
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
    }
}
