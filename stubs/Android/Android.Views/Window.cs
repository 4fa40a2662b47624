// Stand-in for the Android platform (no Android here): an activity's window. Its decor is a
// FrameLayout with the framework id "content" that holds the content view; the window is shown from
// the activity's first resume until it is destroyed, and its layout passes fill the adapter views.
using System.Linq;
using Android.App;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public abstract class Window : Java.Lang.Object
    {
        internal Window(Activity activity)
        {
            Decor = new FrameLayout(activity) { Id = Android.Resource.Id.Content, AttachedWindow = this };
        }

        internal FrameLayout Decor { get; }

        internal Android.OS.Binder Token { get; } = new Android.OS.Binder();

        internal View FocusedView { get; set; }

        // The soft keyboard is up: typing into a field shows it, the back key or the app hides it.
        internal bool IsSoftInputShown { get; set; }

        internal bool TraversalScheduled { get; set; }

        internal WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        internal void AttachToDisplay()
        {
            if (!Decor.IsAttachedToWindow)
            {
                Decor.DispatchAttachedToWindow();
            }
            ActivityThread.ScheduleTraversal(this);
        }

        internal void DetachFromDisplay()
        {
            Decor.DispatchDetachedFromWindow();
        }

        internal void PerformTraversal()
        {
            if (!Decor.IsAttachedToWindow)
            {
                return;
            }
            for (int lPass = 0; lPass < 10; lPass++)
            {
                bool lChanged = false;
                foreach (View lView in Decor.Descendants().ToList())
                {
                    lChanged |= lView.OnLayoutPass();
                }
                if (!lChanged)
                {
                    break;
                }
            }
            foreach (View lView in Decor.Descendants().ToList())
            {
                lView.DispatchGlobalLayout();
            }
        }
    }

    internal sealed class PhoneWindow : Window
    {
        internal PhoneWindow(Activity activity) : base(activity)
        {
        }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.SetToDefaults();
        }
    }

    public class ContextThemeWrapper : Android.Content.ContextWrapper
    {
        public ContextThemeWrapper(Android.Content.Context baseContext) : base(baseContext)
        {
        }

        internal int ThemeResId { get; private set; }

        public void SetTheme(int resid)
        {
            ThemeResId = resid;
        }
    }
}
