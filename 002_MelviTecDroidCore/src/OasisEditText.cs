/*
 * An EditText set to three top-aligned lines with the evaluation border drawable, which raises
 * BackKeyPressed when the Back key is released. All three constructors store the context and run
 * the same setup.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace MelviTec.DroidCore
{
    public class OasisEditText : EditText
    {
        Context m_context;

        public event EventHandler BackKeyPressed;

        public OasisEditText(Context context) : base(context)
        {
            m_context = context;
            Initialize();
        }

        public OasisEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            m_context = context;
            Initialize();
        }

        public OasisEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            m_context = context;
            Initialize();
        }

        private void Initialize() {

            this.SetLines(3);
            this.SetMaxLines(3);
            this.Background = m_context.GetDrawable(Resource.Drawable.border_edittext_evaluation);

            this.Gravity = Android.Views.GravityFlags.Top;
        }

        /// <summary>
        /// Key events reach this method before the input method handles them, so a Back release is
        /// seen even while the keyboard is open. The event fires only on key-up, so one press
        /// raises it once. The base call still runs, so the normal Back handling continues.
        /// </summary>
        public override bool OnKeyPreIme(Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            if (e.KeyCode == Android.Views.Keycode.Back && e.Action == Android.Views.KeyEventActions.Up)
            {
                if (BackKeyPressed != null)
                    BackKeyPressed(this, EventArgs.Empty);

            }
            return base.OnKeyPreIme(keyCode, e);
        }
    }
}
