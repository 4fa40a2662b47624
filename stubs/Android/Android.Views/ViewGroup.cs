// Stand-in for the Android platform (no Android here): Android.Views.ViewGroup and its layout
// parameters. Children are kept in order; a child added to a tree in a shown window is attached to
// the window and the window gets a layout pass.
using System.Collections.Generic;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> m_children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public int ChildCount
        {
            get { return m_children.Count; }
        }

        public LayoutTransition LayoutTransition { get; set; }

        public void AddView(View child)
        {
            AddView(child, m_children.Count);
        }

        public void AddView(View child, int index)
        {
            AddView(child, index, child.LayoutParameters ?? GenerateLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent, null));
        }

        public void AddView(View child, LayoutParams @params)
        {
            AddView(child, m_children.Count, @params);
        }

        internal void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.LayoutParameters = @params;
            m_children.Insert(index, child);
            child.Parent = this;
            OnChildAdded(child);
            if (IsAttachedToWindow)
            {
                child.DispatchAttachedToWindow();
                Android.App.ActivityThread.ScheduleTraversal(Window);
            }
        }

        internal virtual void OnChildAdded(View child)
        {
        }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < m_children.Count ? m_children[index] : null;
        }

        public int IndexOfChild(View child)
        {
            return m_children.IndexOf(child);
        }

        public void RemoveView(View view)
        {
            if (m_children.Remove(view))
            {
                view.Parent = null;
                // No layout pass is scheduled after a removal in this stub, although adding a
                // child schedules one, unlike Android, which requests a new layout when a child is
                // removed.
                view.DispatchDetachedFromWindow();
            }
        }

        public void RemoveAllViews()
        {
            foreach (View lChild in m_children.ToList())
            {
                RemoveView(lChild);
            }
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        public void SetClipChildren(bool clipChildren)
        {
        }

        public void SetClipToPadding(bool clipToPadding)
        {
        }

        // The layout parameters of this kind of group for a child of the given size (and XML).
        internal virtual LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs)
        {
            return new LayoutParams(width, height);
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (View lChild in m_children.ToList())
            {
                lChild.DispatchAttachedToWindow();
            }
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (View lChild in m_children.ToList())
            {
                lChild.DispatchDetachedFromWindow();
            }
            base.DispatchDetachedFromWindow();
        }

        internal override IEnumerable<View> Descendants()
        {
            yield return this;
            foreach (View lChild in m_children.ToList())
            {
                foreach (View lView in lChild.Descendants())
                {
                    yield return lView;
                }
            }
        }

        internal override IEnumerable<View> ShownDescendants()
        {
            if (Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return this;
            foreach (View lChild in ShownChildren())
            {
                foreach (View lView in lChild.ShownDescendants())
                {
                    yield return lView;
                }
            }
        }

        // The children a user can see (a pager shows only its current page).
        internal virtual IEnumerable<View> ShownChildren()
        {
            return m_children.ToList();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }
}
