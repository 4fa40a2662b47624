// Stand-in for the Android platform (no Android here): TextView, EditText and Button. The text is a
// string; every change of it raises TextChanged and AfterTextChanged, as a text watcher would hear it.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        private string m_text = "";
        private Drawable[] m_compoundDrawables = new Drawable[4];
        private IOnEditorActionListener m_editorActionListener;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            m_text = attrs?.GetAttributeValue(null, "text") ?? m_text;
            string lInputType = attrs?.GetAttributeValue(null, "inputType");
            if (lInputType != null)
            {
                // The match is by substring: numberDecimal gives ClassNumber without the decimal
                // flag, numberPassword gives ClassNumber without the password variation, and phone
                // gives ClassText, unlike Android, which maps each value to its own flags.
                InputType = lInputType.Contains("number") ? InputTypes.ClassNumber : lInputType.Contains("Password") ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
            }
            if (attrs?.GetAttributeValue(null, "imeOptions") == "actionDone")
            {
                ImeOptions = ImeAction.Done;
            }
        }

        public TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Text
        {
            get { return m_text; }
            set
            {
                int lBefore = m_text.Length;
                m_text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(m_text, 0, lBefore, m_text.Length));
                // The Editable is null here, where Android passes the view's Editable text.
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(null));
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; }

        public ImeAction ImeOptions { get; set; }

        public InputTypes InputType { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public int LineHeight { get; set; }

        public IMovementMethod MovementMethod { get; set; }

        public float TextSize { get; set; } = 14;

        public Typeface Typeface { get; set; } = Typeface.Default;

        public void SetText(string text, BufferType type)
        {
            Text = text;
        }

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            Text = text?.ToString();
        }

        /// <summary>
        /// Colours are dropped in both overloads, while Android keeps and applies them.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetTextColor(ColorStateList colors)
        {
        }

        public void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
        {
            // The unit is ignored and the number stored as given, so TextSize reads back the same
            // number, whereas Android converts to pixels (14 sp at scaled density 2 reads back as
            // 28).
            TextSize = size;
        }

        public void SetTypeface(Typeface tf, [GeneratedEnum] TypefaceStyle style)
        {
            Typeface = tf;
        }

        public Drawable[] GetCompoundDrawables()
        {
            return m_compoundDrawables;
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            m_compoundDrawables = new[] { left, top, right, bottom };
        }

        public void SetHorizontallyScrolling(bool whether)
        {
        }

        public void SetLines(int lines)
        {
        }

        public void SetMaxLines(int maxLines)
        {
        }

        public void SetMaxWidth(int maxPixels)
        {
        }

        public void SetMinHeight(int minPixels)
        {
        }

        public void SetMinWidth(int minPixels)
        {
        }

        public void SetSingleLine(bool singleLine)
        {
        }

        public void SetOnEditorActionListener(IOnEditorActionListener l)
        {
            m_editorActionListener = l;
        }

        // The keyboard's action key (Done, Go ...) pressed in this field.
        public virtual void OnEditorAction([GeneratedEnum] ImeAction actionCode)
        {
            m_editorActionListener?.OnEditorAction(this, actionCode, null);
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public interface IOnEditorActionListener : IJavaObject
        {
            bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Focusable = true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
