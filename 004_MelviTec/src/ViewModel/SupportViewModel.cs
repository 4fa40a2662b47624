/*
 * Backs the support screen with localized labels, fixed colours and the device ID read from the
 * first application-state row. Submitting first validates the text and shows a progress dialog. A
 * background task then makes sure a kiosk user has a server ID, converts newlines to HTML breaks
 * and sends the feedback. A continuation on the caller's context dismisses the dialog and shows
 * success or failure based on a flag the task sets.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	public class SupportViewModel
	{
		const string c_BackgroundColor = "#EDEDED";
		const string c_BorderColor = "#BFBFBF";
		const string c_SeparatorLineBackgroundColor = "#E6E6E6";
		const string c_btnSubmitBackgroundColor = "#86C24C";

		public string Title { get; private set; }
		public string SupportText { get; private set; }
		public string SupportPrompt { get; private set; }
		public string Submit { get; private set; }
		public string BtnSubmitBackgroundColor { get; private set; }
		public string SeparatorLineBackgroundColor { get; private set; }
		public string BackgroundColor { get; private set; }
		public string BorderColor { get; private set; }

		public string VersionText { get { return LanguageManager.LocalizedWord.Version + " "; } }

		public string DeviceIDText { get { return LanguageManager.LocalizedWord.DeviceID + " "; } }

		public string DeviceID { get; private set; }

		public SupportViewModel()
		{
            Title = LanguageManager.LocalizedWord.Support;
            SupportText = AppConfig.SupportViewText;
			SupportPrompt = LanguageManager.LocalizedInstruction.WeWelcomeYourComments;
			Submit = LanguageManager.LocalizedWord.Submit;
			BackgroundColor = c_BackgroundColor;
			SeparatorLineBackgroundColor = c_SeparatorLineBackgroundColor;
			BtnSubmitBackgroundColor = c_btnSubmitBackgroundColor;

			// The device ID comes from the first row returned by this query over the
			// application-state table.
			var lApplicationState = ApplicationState.GetFirstApplicationStateBySQL("select * from tblApplicationState");
			DeviceID = lApplicationState.DeviceGuid;
		}

        public void HandleSubmit(string aFeedbackMessage)
        {
			if (String.IsNullOrWhiteSpace(aFeedbackMessage))
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.MessageRequired, 
				                              LanguageManager.LocalizedInstruction.PleaseEnterYourMessage, 
				                              aOkButton: LanguageManager.LocalizedButton.OK);
                return;
			}

            // Feedback that starts with this fixed phrase throws on purpose from the handler,
            // before any network work.
            if (aFeedbackMessage.StartsWith("Crash and burn baby!"))
            {
                throw new Exception("Intentionally generated exception with message " + aFeedbackMessage);
            }

			var _isSuccessful = true;
			DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.PleaseWait);
			// StartNew with an async lambda returns a task of a task. Unwrap makes the
			// continuation wait for the whole async body rather than only up to its first await.
			System.Threading.Tasks.Task.Factory.StartNew(async () =>
			{
				try
				{
					if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
					{
						// The feedback call needs the user's MainSystemID, so a kiosk user without
						// one is first fetched or created on the server. If that fails, the flag
						// is false and the body returns without sending.
						if (!AppSession.LoggedInUser.MainSystemID.HasValue)
						{
							_isSuccessful = await SyncManager.RetrieveOrCreateKioskEventUser(AppSession.LoggedInUser, true);
						    if (!_isSuccessful)
						    {
						        return;
						    }
						}
					}

                    // Where Environment.NewLine is a line feed, a message of Hi, a newline and
                    // Thanks becomes Hi<br />Thanks.
                    aFeedbackMessage = aFeedbackMessage.Replace(Environment.NewLine, "<br />");
					await WebserviceHelper.SubmitGeneralFeedbackMessage(aFeedbackMessage, AppSession.LoggedInUser.MainSystemID.Value);
				}
                catch (Exception ex)
				{
                    AppLogger.Error(ex.ToString());
                    _isSuccessful = false;
				}

			}).Unwrap().ContinueWith(task1 =>
			{
				DialogUtility.DismissProgressDialog();

				if (_isSuccessful)
				{
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.MessageSent, 
					                              LanguageManager.LocalizedInstruction.YourMessageHasBeenSent, 
					                              aOkButton: LanguageManager.LocalizedButton.OK);
				}
				else
				{
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SendingFailed, 
					LanguageManager.LocalizedInstruction.CannotSendTheMessage,
					                              aOkButton: LanguageManager.LocalizedButton.OK);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
