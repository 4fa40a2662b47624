/*
 * Supplies localized text and colors for a contact form and sends the user's message. HandleSubmit
 * rejects blank input with an alert, then shows a progress dialog and runs the upload on a
 * background task. In kiosk mode it first makes sure the logged-in user has a server-side ID. A
 * continuation on the caller's synchronization context closes the dialog and shows the outcome.
 */
using System;
using System.Threading.Tasks;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	public class ContactUsViewModel
	{
		private const string c_BackgroundColor = "#EDEDED";
		private const string c_SeparatorLineBackgroundColor = "#E6E6E6";
		private const string c_btnSubmitBackgroundColor = "#86C24C";

		public string Title { get; private set; }
		public string ContactUsPrompt { get; private set; }
		public string Submit { get; private set; }

		public string BackgroundColor { get; private set; }
		public string SeparatorLineBackgroundColor { get; private set; }
		public string BtnSubmitBackgroundColor { get; private set; }

		public ContactUsViewModel()
		{
			this.Title = LanguageManager.LocalizedWord.ContactUs;
			this.ContactUsPrompt = LanguageManager.LocalizedInstruction.WeWelcomeYourComments;
			this.Submit = LanguageManager.LocalizedWord.Submit;
			this.BackgroundColor = c_BackgroundColor;
			this.SeparatorLineBackgroundColor = c_SeparatorLineBackgroundColor;
			this.BtnSubmitBackgroundColor = c_btnSubmitBackgroundColor;
		}

		public void HandleSubmit(string aFeedbackMessage)
		{
			if (string.IsNullOrWhiteSpace(aFeedbackMessage))
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.MessageRequired, LanguageManager.LocalizedInstruction.PleaseEnterYourMessage, LanguageManager.LocalizedButton.OK);
				return;
			}

			// A message that starts with this exact phrase throws instead of being sent.
			if (aFeedbackMessage.StartsWith("Crash and burn baby!"))
			{
				throw new Exception("Intentionally generated exception with message " + aFeedbackMessage);
			}

			// The flag is captured by both the background lambda and the continuation; the
			// continuation reads it only after the lambda has finished.
			bool _isSuccessful = true;
			DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.PleaseWait);
			// StartNew with an async lambda returns a nested task. Unwrap makes the continuation
			// wait for the whole submission rather than just the first await.
			Task.Factory.StartNew(async () =>
			{
				try
				{
					if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
					{
						if (!AppSession.LoggedInUser.MainSystemID.HasValue)
						{
							_isSuccessful = await SyncManager.RetrieveOrCreateKioskEventUser(AppSession.LoggedInUser, true);
							if (!_isSuccessful)
							{
								return;
							}
						}
					}

					// A null MainSystemID makes .Value throw; that exception, like any other here,
					// is logged and reported as a failed send.
					await WebserviceHelper.SubmitGeneralFeedbackMessage(aFeedbackMessage, AppSession.LoggedInUser.MainSystemID.Value);
				}
				catch (Exception ex)
				{
					AppLogger.Error(ex.ToString());
					_isSuccessful = false;
				}
			}).Unwrap().ContinueWith(task1 =>
			{
				// Runs on the synchronization context captured when HandleSubmit was called, so
				// the dialogs are shown from that context.
				DialogUtility.DismissProgressDialog();
				if (_isSuccessful)
				{
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.MessageSent, LanguageManager.LocalizedInstruction.YourMessageHasBeenSent, LanguageManager.LocalizedButton.OK);
				}
				else
				{
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SendingFailed, LanguageManager.LocalizedInstruction.CannotSendTheMessage, LanguageManager.LocalizedButton.OK);
				}
			}, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
		}
	}
}
