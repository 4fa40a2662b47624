// Stand-in for the Android platform (no Android here): Android.App.Dialog and the framework dialogs
// the app uses. Nothing is drawn: a shown dialog is recorded by the platform with its title, message,
// buttons and items, and a press on a button runs the button's handler and closes the dialog.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;
        public const int ButtonNeutral = -3;

        private readonly SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> m_buttons = new SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        public Dialog(Context context)
        {
            Context = context;
            while (context is ContextWrapper lWrapper && !(context is Activity))
            {
                context = lWrapper.BaseContext;
            }
            OwnerActivity = context as Activity;
        }

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        public event EventHandler DismissEvent;

        internal Activity OwnerActivity { get; }

        internal bool Cancelable { get; private set; } = true;

        internal string Title { get; private set; }

        internal string Message { get; set; }

        internal string[] Items { get; set; }

        internal EventHandler<DialogClickEventArgs> ItemsHandler { get; set; }

        // The buttons by "which" (positive -1, negative -2, neutral -3) with their texts.
        internal IEnumerable<KeyValuePair<int, string>> Buttons
        {
            get
            {
                foreach (KeyValuePair<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> lButton in m_buttons)
                {
                    yield return new KeyValuePair<int, string>(lButton.Key, lButton.Value.Key);
                }
            }
        }

        public void Show()
        {
            IsShowing = true;
            ActivityThread.ShowDialog(this);
        }

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            ActivityThread.RemoveDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Here cancelling only dismisses. Android also runs the dialog's cancel listener first.
        /// </summary>
        public void Cancel()
        {
            Dismiss();
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        /// <summary>
        /// An empty body in this stub. On Android a touch outside a cancelable dialog cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            m_buttons[which] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
        }

        // A tap on a button ("which") or on an item (its index): the handler runs, the dialog closes.
        internal virtual void Press(int which)
        {
            if (which >= 0 && Items != null)
            {
                ItemsHandler?.Invoke(this, new DialogClickEventArgs(which));
            }
            else if (m_buttons.TryGetValue(which, out KeyValuePair<string, EventHandler<DialogClickEventArgs>> lButton))
            {
                lButton.Value?.Invoke(this, new DialogClickEventArgs(which));
            }
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message)
        {
            Message = message;
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }
    }

    // A date dialog: Done (the positive button) reports the picker's date.
    public class DatePickerDialog : AlertDialog
    {
        private readonly IOnDateSetListener m_listener;

        public DatePickerDialog(Context context) : this(context, null, DateTime.Today.Year, DateTime.Today.Month - 1, DateTime.Today.Day)
        {
        }

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            m_listener = listener;
            DatePicker = new DatePicker(context) { DateTime = new DateTime(year, monthOfYear + 1, dayOfMonth) };
            // The button texts are fixed English strings here. Android takes them from its
            // localized resources.
            SetButton(ButtonPositive, "Done", null);
            SetButton(ButtonNegative, "Cancel", null);
        }

        public DatePicker DatePicker { get; }

        public event EventHandler<DateSetEventArgs> DateSet;

        internal override void Press(int which)
        {
            if (which == ButtonPositive)
            {
                DateTime lDate = DatePicker.DateTime;
                m_listener?.OnDateSet(DatePicker, lDate.Year, lDate.Month - 1, lDate.Day);
                DateSet?.Invoke(this, new DateSetEventArgs(lDate));
            }
            base.Press(which);
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }

        public interface IOnDateSetListener : IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }
}
