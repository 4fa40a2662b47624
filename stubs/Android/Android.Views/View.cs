// Stand-in for the Android platform (no Android here): Android.Views.View. A view holds its state and
// raises the events the app subscribes to (a click from PerformClick, focus changes, attachment to
// the window); nothing is measured or drawn. A view made from layout XML reads its id and visibility
// in its (Context, IAttributeSet) constructor, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private static int s_nextGeneratedId = 1;
        private ViewTreeObserver m_viewTreeObserver;
        private IOnClickListener m_onClickListener;
        private IOnTouchListener m_onTouchListener;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            string lId = attrs?.GetAttributeValue(null, "id");
            if (lId != null)
            {
                Id = Android.Content.Res.ResourceTable.IdOfReference(lId);
            }
            string lVisibility = attrs?.GetAttributeValue(null, "visibility");
            if (lVisibility != null)
            {
                Visibility = Enum.Parse<ViewStates>(lVisibility, true);
            }
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; }

        public Resources Resources
        {
            get { return Context.Resources; }
        }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Activated { get; set; }

        public bool Selected { get; set; }

        public bool Clickable { get; set; }

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public bool ClipToOutline { get; set; }

        public bool HorizontalScrollBarEnabled { get; set; } = true;

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public float Alpha { get; set; } = 1;

        public float Elevation { get; set; }

        public float Rotation { get; set; }

        public float RotationY { get; set; }

        public float TranslationZ { get; set; }

        public Android.Views.Animations.Animation Animation { get; set; }

        public Drawable Background { get; set; }

        public ColorStateList BackgroundTintList { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public int PaddingTop { get; private set; }

        public int PaddingBottom { get; private set; }

        // No layout is done, so a view has no size, but for a height its layout parameters fix.
        public int Width
        {
            get { return 0; }
        }

        public int Height
        {
            get { return LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : 0; }
        }

        public IViewParent Parent { get; internal set; }

        public bool IsAttachedToWindow { get; private set; }

        public IBinder WindowToken
        {
            get { return IsAttachedToWindow ? Window?.Token : null; }
        }

        public ViewTreeObserver ViewTreeObserver
        {
            get { return m_viewTreeObserver ?? (m_viewTreeObserver = new ViewTreeObserver()); }
        }

        public IOnFocusChangeListener OnFocusChangeListener { get; set; }

        public bool HasFocus
        {
            get { return FindFocus() != null; }
        }

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<ViewAttachedToWindowEventArgs> ViewAttachedToWindow;

        public event EventHandler<ViewDetachedFromWindowEventArgs> ViewDetachedFromWindow;

        // The window of the activity whose view tree holds this view, if any.
        internal Window Window
        {
            get { return Root().AttachedWindow; }
        }

        internal Window AttachedWindow { get; set; }

        public static int GenerateViewId()
        {
            // The first id given here is 2 and ids never wrap, unlike Android, which starts at 1
            // and wraps back to 1 before reaching the range of resource ids.
            return System.Threading.Interlocked.Increment(ref s_nextGeneratedId);
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            m_onClickListener = l;
            Clickable = true;
        }

        public void SetOnTouchListener(IOnTouchListener l)
        {
            m_onTouchListener = l;
        }

        // A tap: the click listener and the Click handlers run; true when there was one.
        public virtual bool PerformClick()
        {
            bool lHandled = m_onClickListener != null || Click != null;
            m_onClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return lHandled;
        }

        internal bool HasClickHandler
        {
            get { return m_onClickListener != null || Click != null; }
        }

        public bool RequestFocus()
        {
            Window lWindow = Window;
            // Focusable is not checked in this stub, so any visible view in a window takes focus,
            // unlike Android, which refuses focus to a view that is not focusable.
            if (lWindow == null || Visibility != ViewStates.Visible)
            {
                return false;
            }
            View lOld = lWindow.FocusedView;
            if (lOld != this)
            {
                lWindow.FocusedView = this;
                lOld?.DispatchFocusChanged(false);
                DispatchFocusChanged(true);
            }
            return true;
        }

        public void ClearFocus()
        {
            Window lWindow = Window;
            if (lWindow != null && lWindow.FocusedView == this)
            {
                lWindow.FocusedView = null;
                DispatchFocusChanged(false);
            }
        }

        public View FindFocus()
        {
            View lFocused = Window?.FocusedView;
            return lFocused != null && lFocused.Descends(this) ? lFocused : null;
        }

        private void DispatchFocusChanged(bool hasFocus)
        {
            OnFocusChangeListener?.OnFocusChange(this, hasFocus);
            FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id)
        {
            return id == NoId ? null : Descendants().FirstOrDefault(v => v.Id == id);
        }

        public View FindViewWithTag(Java.Lang.Object tag)
        {
            return tag == null ? null : Descendants().FirstOrDefault(v => tag.Equals(v.Tag));
        }

        public ViewPropertyAnimator Animate()
        {
            return new ViewPropertyAnimator(this);
        }

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
            Animation = animation;
            animation.Start(this);
        }

        public void ClearAnimation()
        {
            Animation?.Cancel();
            Animation = null;
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetBackgroundDrawable(Drawable d)
        {
            Background = d;
        }

        public void SetBackgroundResource(int resid)
        {
            Background = Resources.GetDrawable(resid, null);
        }

        public void SetLayoutParams(ViewGroup.LayoutParams @params)
        {
            LayoutParameters = @params;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            // The left and right padding are dropped in this stub, unlike Android, which keeps all
            // four sides.
            PaddingTop = top;
            PaddingBottom = bottom;
        }

        public void SetMinimumHeight(int minHeight)
        {
        }

        public void SetMinimumWidth(int minWidth)
        {
        }

        public void SetForegroundGravity(GravityFlags gravity)
        {
        }

        public void SetWillNotDraw(bool willNotDraw)
        {
        }

        public void Invalidate()
        {
        }

        public void DestroyDrawingCache()
        {
        }

        public void RequestLayout()
        {
            Android.App.ActivityThread.ScheduleTraversal(Window);
        }

        public void GetLocationInWindow(int[] outLocation)
        {
            // The location is always (0, 0) in this stub, since nothing is laid out, unlike
            // Android, which gives the view's position in its window after layout.
            outLocation[0] = 0;
            outLocation[1] = 0;
        }

        public void GetLocationOnScreen(int[] outLocation)
        {
            GetLocationInWindow(outLocation);
        }

        public float GetX()
        {
            // Always 0 in this stub, unlike Android, which returns the view's left edge plus its
            // horizontal translation; the same holds for the vertical position below.
            return 0;
        }

        public float GetY()
        {
            return 0;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (m_onTouchListener != null && m_onTouchListener.OnTouch(this, e))
            {
                return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // This stub returns false even for a clickable view, unlike Android, whose default
            // handling consumes touches on a clickable view and performs the click when the finger
            // lifts.
            return false;
        }

        public virtual bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        internal virtual void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow)
            {
                return;
            }
            IsAttachedToWindow = true;
            OnAttachedToWindow();
            ViewAttachedToWindow?.Invoke(this, new ViewAttachedToWindowEventArgs(this));
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            if (!IsAttachedToWindow)
            {
                return;
            }
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
            ViewDetachedFromWindow?.Invoke(this, new ViewDetachedFromWindowEventArgs(this));
        }

        // One step of a layout pass; true when it changed the view tree (adapter views fill here).
        internal virtual bool OnLayoutPass()
        {
            return false;
        }

        internal void DispatchGlobalLayout()
        {
            m_viewTreeObserver?.DispatchOnGlobalLayout();
        }

        internal View Root()
        {
            View lView = this;
            while (lView.Parent is View lParent)
            {
                lView = lParent;
            }
            return lView;
        }

        internal bool Descends(View ancestor)
        {
            for (View lView = this; lView != null; lView = lView.Parent as View)
            {
                if (lView == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        // This view and all views below it, depth first.
        internal virtual IEnumerable<View> Descendants()
        {
            yield return this;
        }

        // The views a user sees: visible ones whose parents are visible, depth first.
        internal virtual IEnumerable<View> ShownDescendants()
        {
            if (Visibility == ViewStates.Visible)
            {
                yield return this;
            }
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnFocusChangeListener : IJavaObject
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class ViewAttachedToWindowEventArgs : EventArgs
        {
            public ViewAttachedToWindowEventArgs(View attachedView)
            {
                AttachedView = attachedView;
            }

            public View AttachedView { get; }
        }

        public class ViewDetachedFromWindowEventArgs : EventArgs
        {
            public ViewDetachedFromWindowEventArgs(View detachedView)
            {
                DetachedView = detachedView;
            }

            public View DetachedView { get; }
        }

        public static class MeasureSpec
        {
            private const int ModeMask = 0x3 << 30;

            public static int GetSize(int measureSpec)
            {
                return measureSpec & ~ModeMask;
            }

            public static int MakeMeasureSpec(int size, [GeneratedEnum] MeasureSpecMode mode)
            {
                return (size & ~ModeMask) | ((int)mode & ModeMask);
            }
        }
    }
}
