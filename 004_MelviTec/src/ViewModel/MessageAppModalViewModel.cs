using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	/// <summary>
	/// Shows mobile app messages one at a time: either every unread one of the logged-in user, or
	/// one message picked in the message center. The view saves a UserMobileAppMessage with the
	/// viewed date for each message it shows, so a viewed message is no longer unread.
	/// </summary>
	public class MessageAppModalViewModel
	{
		public string MessageTitle { get; private set; }
		public string BtnOKBackgroundColor { get; private set; }
		public bool DisplayAllUnreadMessage { get; private set; }
		public int CurrentMessageIndex { get; private set; }

		public List<MobileAppMessage> UnreadMobileAppMessageList { get; private set; }
		public List<UserMobileAppMessage> UserMobileAppMessageList { get; private set; }
		public User CurrentUser { get; private set; }

		/// <summary>
		/// Holds the messages that DisplayUnreadMobileMessages counts: no viewed record for this
		/// user and not expired.
		/// </summary>
		public MessageAppModalViewModel(bool aDisplayAllUnreadMessage)
		{
			LoadUserData();
			MessageTitle = LanguageManager.LocalizedWord.NewMessage;
			DisplayAllUnreadMessage = aDisplayAllUnreadMessage;

			List<int> lReadMobileAppMessageIDList = UserMobileAppMessageList.Select(x => x.MobileAppMessageID).ToList();
			UnreadMobileAppMessageList = MobileAppMessage.GetAllMobileAppMessages().Where(x => !lReadMobileAppMessageIDList.Contains(x.MobileAppMessageID) &&
			                                                                                   (x.ExpiryDate == null || x.ExpiryDate.Value >= DateTime.UtcNow)).ToList();
		}

		/// <summary>
		/// Holds only the message picked in the message center.
		/// </summary>
		public MessageAppModalViewModel(MobileAppMessage aSelectedMobileAppMessage)
		{
			LoadUserData();
			MessageTitle = LanguageManager.LocalizedWord.MessageCenter;
			DisplayAllUnreadMessage = false;
			UnreadMobileAppMessageList = new List<MobileAppMessage>() { aSelectedMobileAppMessage };
		}

		private void LoadUserData()
		{
			CurrentUser = AppSession.LoggedInUser;
			UserMobileAppMessageList = UserMobileAppMessage.GetUserMobileAppMessagesByUserID(CurrentUser.UserID);
			BtnOKBackgroundColor = AppConfig.LoginTheme.LoginButtonBackgroundColor;
			CurrentMessageIndex = 0;
		}

		public void AddCurrentMessgeIndex()
		{
			CurrentMessageIndex++;
		}

		public void HandleMessageAppModalDismissed()
		{
			AppLogger.Info(string.Format("User {0} viewed {1} mobile app message(s)", CurrentUser.UserID, CurrentMessageIndex));
		}
	}
}
