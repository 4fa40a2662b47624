/*
 * Builds the message center's lists for the logged-in user: every message, the unread ones and the
 * unexpired ones. A message counts as read when a UserMobileAppMessage record exists for it and
 * the user. The constructor sets CurrentUser before it calls ReloadData, because ReloadData reads
 * CurrentUser.UserID. HandleMessageRead writes a viewed record and then opens the message, but the
 * lists stay as they are until ReloadData is called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	public class MessageCenterViewModel
    {
        public string Title { get; private set; }
        public List<MobileAppMessage> MobileAppMessageList { get; private set; }
        public List<MobileAppMessage> UnreadMobileAppMessageList { get; private set; }

        public List<UserMobileAppMessage> UserMobileAppMessageList { get; private set; }
        public List<int> ReadedUserMobileAppMessageIDList { get; private set; }
        public User CurrentUser { get; private set; }


        public MessageCenterViewModel()
        {
            Title = LanguageManager.LocalizedWord.MessageCenter;

            CurrentUser = AppSession.LoggedInUser;
            ReloadData();
        }

        public void ReloadData()
        {
            MobileAppMessageList = MobileAppMessage.GetAllMobileAppMessages();
            UserMobileAppMessageList = UserMobileAppMessage.GetUserMobileAppMessagesByUserID(CurrentUser.UserID);
            // IDs of messages that already have a record for this user, whatever their ViewedDate
            // holds.
            ReadedUserMobileAppMessageIDList = UserMobileAppMessageList.Select(x => x.MobileAppMessageID).ToList();

            // This is taken from the full list before expired messages are removed in the next
            // step, so expired messages can appear in it.
            UnreadMobileAppMessageList = MobileAppMessageList.Where(x => !ReadedUserMobileAppMessageIDList.Contains(x.MobileAppMessageID)).ToList();
            // A message with no expiry date is kept; one whose UTC expiry is already past is
            // dropped.
            MobileAppMessageList = MobileAppMessageList.Where(x => !x.ExpiryDate.HasValue || (x.ExpiryDate.HasValue && x.ExpiryDate.Value >= DateTime.UtcNow)).ToList();
        }

        public void HandleMessageRead(MobileAppMessage aMobileAppMessage)
        {
            // Reuses the user's existing record for this message when there is one, so reading it
            // again updates that record and does not add a second one.
            UserMobileAppMessage userMobileAppMessage = UserMobileAppMessageList.Where(x => x.MobileAppMessageID == aMobileAppMessage.MobileAppMessageID).FirstOrDefault();
            if (userMobileAppMessage == null)
            {
                userMobileAppMessage = new UserMobileAppMessage();
                userMobileAppMessage.MobileAppMessageID = aMobileAppMessage.MobileAppMessageID;
                userMobileAppMessage.UserID = CurrentUser.UserID;
            }

            // The timestamp is set on both new and existing records, so ViewedDate holds the
            // latest viewing.
            userMobileAppMessage.ViewedDate = DateTime.UtcNow;
            userMobileAppMessage.Save();

            NavigationUtility.NavigateToMessageAppModalView(aMobileAppMessage);
        }
    }
}
