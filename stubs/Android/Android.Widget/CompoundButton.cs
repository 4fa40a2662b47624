// Stand-in for the Android platform (no Android here): CompoundButton, CheckBox, Switch, RadioButton
// and RadioGroup. A click toggles (a radio button only checks); a checked radio button unchecks the
// others of its group; every change raises the events the app subscribes to.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface ICheckable : IJavaObject
    {
    }

    public abstract class CompoundButton : Button, ICheckable
    {
        private bool m_checked;
        private IOnCheckedChangeListener m_onCheckedChangeListener;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Checked = attrs?.GetAttributeValue(null, "checked") == "true";
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool Checked
        {
            get { return m_checked; }
            set
            {
                if (m_checked == value)
                {
                    return;
                }
                m_checked = value;
                // Both the listener and the CheckedChange event fire; in Xamarin.Android the event
                // is carried by the one listener slot, so a later SetOnCheckedChangeListener drops
                // the event's handlers and the reverse.
                m_onCheckedChangeListener?.OnCheckedChanged(this, value);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                OnCheckedChangedInternal();
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            m_onCheckedChangeListener = listener;
        }

        public void SetButtonDrawable(Drawable drawable)
        {
            ButtonDrawable = drawable;
        }

        internal Drawable ButtonDrawable { get; private set; }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        internal virtual void OnCheckedChangedInternal()
        {
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        public interface IOnCheckedChangeListener : IJavaObject
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void Toggle()
        {
            if (!Checked)
            {
                Checked = true;
            }
        }

        internal override void OnCheckedChangedInternal()
        {
            (Parent as RadioGroup)?.OnChildCheckedChanged(this);
        }
    }

    public class RadioGroup : LinearLayout
    {
        private bool m_changing;
        private IOnCheckedChangeListener m_onCheckedChangeListener;

        public RadioGroup(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs?.GetAttributeValue(null, "orientation") == null)
            {
                Orientation = Orientation.Vertical;
            }
        }

        public int CheckedRadioButtonId { get; private set; } = NoId;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            m_onCheckedChangeListener = listener;
        }

        public void Check(int id)
        {
            // Check(NoId) on a group with nothing checked returns here and raises nothing; Android
            // returns early only for an id other than -1, so it notifies again on checking -1.
            if (id == CheckedRadioButtonId)
            {
                return;
            }
            m_changing = true;
            if (CheckedRadioButtonId != NoId && FindViewById(CheckedRadioButtonId) is RadioButton lOld)
            {
                lOld.Checked = false;
            }
            if (id != NoId && FindViewById(id) is RadioButton lNew)
            {
                lNew.Checked = true;
            }
            m_changing = false;
            SetCheckedId(id);
        }

        internal override void OnChildAdded(View child)
        {
            if (child is RadioButton lButton)
            {
                if (lButton.Id == NoId)
                {
                    lButton.Id = GenerateViewId();
                }
                if (lButton.Checked)
                {
                    OnChildCheckedChanged(lButton);
                }
            }
        }

        internal void OnChildCheckedChanged(RadioButton button)
        {
            if (m_changing || !button.Checked)
            {
                return;
            }
            m_changing = true;
            foreach (RadioButton lOther in Enumerable.Range(0, ChildCount).Select(GetChildAt).OfType<RadioButton>().Where(b => b != button && b.Checked))
            {
                lOther.Checked = false;
            }
            m_changing = false;
            SetCheckedId(button.Id);
        }

        private void SetCheckedId(int id)
        {
            CheckedRadioButtonId = id;
            // As with CompoundButton, both fire here, while Xamarin.Android ties the event to this
            // same listener.
            m_onCheckedChangeListener?.OnCheckedChanged(this, id);
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs)
        {
            LayoutParams lParams = new LayoutParams(width, height);
            ReadLinearParams(lParams, attrs);
            return lParams;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }

        public interface IOnCheckedChangeListener : IJavaObject
        {
            void OnCheckedChanged(RadioGroup group, int checkedId);
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }
}
