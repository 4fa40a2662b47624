/*
 * Supplies list rows for the message center. The row count comes from the view model's message
 * list, and each row shows a message's text with a read or unread status. A message counts as read
 * when UserMobileAppMessageList holds an entry with the same MobileAppMessageID, and that entry's
 * ViewedDate is then shown.
 */
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using System;
using System.Linq;
using Android.Graphics;

namespace MelviTec.DroidXCore
{
    public class MessageListAdapter : BaseAdapter
    {
        private MessageCenterFragment m_messageCenterFragment;
        MessageCenterViewModel m_viewModel;

        public class MessageCellViewHolder : Java.Lang.Object
        {
            public TextView messageTitleTV { get; set; }
            public TextView messageStatusTV { get; set; }
            public ImageView messageIconIV { get; set; }

        }

        public MessageListAdapter(MessageCenterFragment aMessageCenterFragment) 
        {
            m_messageCenterFragment = aMessageCenterFragment;
            // The fragment's ViewModel is read once here, so it has to be assigned before the
            // adapter is built, and a later replacement of the fragment's view model is not seen.
            m_viewModel = m_messageCenterFragment.ViewModel;
        }

        public override int Count
        {
            get
            {
                return m_viewModel.MobileAppMessageList.Count;
            }
        }

        /// <summary>
        /// No item object is exposed; rows are drawn straight from the view model in updateView.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused when one is offered; otherwise MessageCell is inflated with
            // attachToRoot false, because the ListView adds the row itself.
            View view = convertView ?? m_messageCenterFragment.Activity.LayoutInflater.Inflate(Resource.Layout.MessageCell, parent, false);
            MessageCellViewHolder holder = new MessageCellViewHolder();
            holder.messageTitleTV = view.FindViewById<TextView>(Resource.Id.messageTitleTV);
            holder.messageStatusTV = view.FindViewById<TextView>(Resource.Id.messageStatusTV);
            holder.messageIconIV = view.FindViewById<ImageView>(Resource.Id.messageIconIV);

            updateView(position, holder);
            return view;
        }

        public void updateView(int position, MessageCellViewHolder holder)
        {
            MobileAppMessage _currentMobileAppMessage = m_viewModel.MobileAppMessageList[position];
            // FirstOrDefault yields null when the message has no user record, which selects the
            // Unread branch below.
            UserMobileAppMessage _currentUserMobileAppMessage = m_viewModel.UserMobileAppMessageList.Where(x => x.MobileAppMessageID == _currentMobileAppMessage.MobileAppMessageID).FirstOrDefault();

            holder.messageTitleTV.Text = _currentMobileAppMessage.Message;
            if (_currentUserMobileAppMessage != null)
            {
                holder.messageStatusTV.SetTypeface(holder.messageStatusTV.Typeface, TypefaceStyle.Normal);
                // The format gives the abbreviated month, the day without a leading zero, the year
                // and a 12-hour time with an AM/PM marker, all in the current culture.
                holder.messageStatusTV.Text = "Read on " + _currentUserMobileAppMessage.ViewedDate.ToString("MMM d, yyyy h:mm tt");
            }
            else
            {
                holder.messageStatusTV.SetTypeface(holder.messageStatusTV.Typeface, TypefaceStyle.Bold);
                holder.messageStatusTV.Text = "Unread";
            }
        }
    }
}
