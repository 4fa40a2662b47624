// Stand-in for the Android platform (no Android here): SearchView, NumberPicker, DatePicker and
// Toast. A shown toast is recorded by the platform for the host to read.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class SearchView : LinearLayout
    {
        private IOnQueryTextListener m_queryTextListener;

        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Query { get; private set; } = "";

        internal string QueryHint { get; private set; }

        public void SetQueryHint(string hint)
        {
            QueryHint = hint;
        }

        public void SetOnQueryTextListener(IOnQueryTextListener listener)
        {
            m_queryTextListener = listener;
        }

        // The query field's focus changes are the search view's.
        public void SetOnQueryTextFocusChangeListener(IOnFocusChangeListener listener)
        {
            OnFocusChangeListener = listener;
        }

        // Sets the query text (as typing it would) and, with submit, submits it.
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            // The change callback fires even when the text is unchanged, and submit fires even for
            // an empty query, whereas Android skips both cases.
            m_queryTextListener?.OnQueryTextChange(Query);
            if (submit)
            {
                m_queryTextListener?.OnQueryTextSubmit(Query);
            }
        }

        public interface IOnQueryTextListener : IJavaObject
        {
            bool OnQueryTextChange(string newText);

            bool OnQueryTextSubmit(string query);
        }
    }

    public class NumberPicker : LinearLayout
    {
        private IOnValueChangeListener m_valueChangeListener;

        public NumberPicker(Context context) : base(context)
        {
        }

        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public int Value { get; set; }

        public bool WrapSelectorWheel { get; set; }

        internal string[] DisplayedValues { get; private set; }

        public void SetDisplayedValues(string[] displayedValues)
        {
            DisplayedValues = displayedValues;
        }

        public void SetOnValueChangedListener(IOnValueChangeListener onValueChangedListener)
        {
            m_valueChangeListener = onValueChangedListener;
        }

        // A user turning the wheel to a value.
        internal void Pick(int value)
        {
            int lOld = Value;
            // WrapSelectorWheel is ignored and the value is clamped: with MinValue 0 and MaxValue
            // 9, picking 11 gives 9, where Android with wrapping on gives 1.
            Value = Math.Max(MinValue, Math.Min(value, MaxValue));
            if (lOld != Value)
            {
                m_valueChangeListener?.OnValueChange(this, lOld, Value);
            }
        }

        public interface IOnValueChangeListener : IJavaObject
        {
            void OnValueChange(NumberPicker picker, int oldVal, int newVal);
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public DateTime DateTime { get; set; }
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        internal string Text { get; }

        internal ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, [GeneratedEnum] ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public void Show()
        {
            Android.App.ActivityThread.ShowToast(this);
        }

        public void Cancel()
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }
}
