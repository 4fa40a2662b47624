// Stand-in for the AndroidX AppCompat library of the Android platform (no Android here): AlertDialog
// and its Builder, on the platform's plain dialog.
using System;
using Android.App;
using Android.Content;

namespace AndroidX.AppCompat.App
{
    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context)
        {
        }
    }

    public class AlertDialog : AppCompatDialog
    {
        protected internal AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog m_dialog;

            public Builder(Context context)
            {
                m_dialog = new AlertDialog(context);
            }

            public AlertDialog Create()
            {
                // Each call returns the same dialog made in the constructor, whereas Android
                // builds a new dialog on every Create.
                return m_dialog;
            }

            public Builder SetTitle(string title)
            {
                m_dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                m_dialog.SetMessage(message);
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.Items = items;
                m_dialog.ItemsHandler = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.SetButton(Dialog.ButtonPositive, text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.SetButton(Dialog.ButtonNegative, text, handler);
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.SetButton(Dialog.ButtonNeutral, text, handler);
                return this;
            }
        }
    }
}
