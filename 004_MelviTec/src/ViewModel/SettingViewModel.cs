/*
 * Backs the settings screen by exposing localized titles and fixed colour strings and handling its
 * buttons. Download management opens only when downloaded activities exist, and reset writes an
 * audit entry and then resets the app. Log upload and data sync both require a connection, show a
 * progress dialog, and run the server work on a pool thread. Afterwards they dismiss the dialog
 * and show an alert only on failure. The result flags are captured locals that the background work
 * writes and the follow-up code reads.
 */
using System;
using System.Threading.Tasks;
using MelviTec.BusinessModel;
using Plugin.Connectivity;

namespace MelviTec.ViewModel
{
    public class SettingViewModel
    {
        const string c_BackgroundColor = "#EDEDED";
        const string c_BorderColor = "#BFBFBF";
        const string c_IslandSeparatorBackgroundColor = "#E6E6E6";
        const string c_ManageLocalAssetButtonColor = "#006EEA";

		public string Title { get { return LanguageManager.LocalizedWord.Settings; } }
        public string BackgroundColor { get; private set; }
        public string BorderColor { get; private set; }
        public string IslandSeparatorBackgroundColor { get; private set; }
        public string ManageLocalAssetButtonColor { get; private set; }

		public string PersistentLoginPrompt { get { return LanguageManager.LocalizedWord.KeepMeLoggedIn; } }

		public string ManageLocalAssetButtonTitle { get { return LanguageManager.LocalizedWord.ManageDownloads; } }

		public string SyncDataButtonTitle { get { return LanguageManager.LocalizedWord.SyncData; } }

		public string PushLogsButtonTitle { get { return LanguageManager.LocalizedWord.UploadLogs; } }

		public string ResetAppButtonTitle { get { return LanguageManager.LocalizedWord.ResetApp; } }

		public string SelectLanguageButtonTitle { get { return LanguageManager.LocalizedWord.ChangeLanguage; } }

        public SettingViewModel ()
        {
            // The colours are copied from the constants once here. Their setters are private, so
            // they stay fixed for the life of the instance.
            BackgroundColor = c_BackgroundColor;
            BorderColor = c_BorderColor;
            IslandSeparatorBackgroundColor = c_IslandSeparatorBackgroundColor;
            ManageLocalAssetButtonColor = c_ManageLocalAssetButtonColor;
        }

        public void HandleManageLocalAssetClicked(object sender, EventArgs e)
        {
            var lDownloadedLearningActivityList = LearningActivity.GetIsDownloadedLearningActivityList();
			// With no downloaded activities, an alert is shown instead of opening an empty list.
			if (lDownloadedLearningActivityList.Count > 0)
			{
                NavigationUtility.NavigateToActivityDownloadedAssetListView();
			}
			else
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.NotAvailable, 
				                              LanguageManager.LocalizedInstruction.NoDownloadedItems, 
				                              aOkButton: LanguageManager.LocalizedButton.OK);
			}
        }

		public void HandleSelectLanguageClicked(object sender, EventArgs e)
        {
        }

        public void HandleResetAppClicked(object sender, EventArgs e)
        {
			// Logged at error level before the reset, so the reset is recorded in the audit log.
			AppAuditHelper.Error("User Reset App From Setting, recreated a new database");

			AppDelegateBase.Instance.ResetApp();
        }

        public void HandleBtnPushAppLogClicked(object sender, EventArgs e)
		{
            // Without a connection, the alert is shown and no progress dialog is opened, so there
            // is nothing to dismiss.
            if (!CrossConnectivity.Current.IsConnected)
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ConnectionRequired,
                                              LanguageManager.LocalizedInstruction.InternetConnectionIsRequired,
                                              aOkButton: LanguageManager.LocalizedButton.OK);
                return;
            }

            
			DialogUtility.ShowProgressDialog(LanguageManager.LocalizedWord.SettingView, LanguageManager.LocalizedWord.PushingLogs);
			var _pushResult = false;

            // This runs on a pool thread, so the dismiss and alert in the finally block are
            // posted to the main thread.
            Task.Run(async () => 
			{
				try
				{
					var _appAuditLogPushed = await SyncManager.PushAppAuditLogToServer(true);

					// The log files are pushed only when the audit log push succeeded, because &&
					// skips the second call otherwise. If either push fails, the result stays
					// false.
					if (_appAuditLogPushed && SyncManager.PushAppLogFilesToServer())
					{
						_pushResult = true;
						// Returning from inside try still runs the finally block, so the dialog is
						// dismissed on success too.
						return;
					}

					_pushResult = false;
				}
                catch (Exception ex)
				{
                    AppLogger.Error(ex.ToString());
                    _pushResult = false;
				}
				finally
				{
					// Every outcome, including an exception, reaches this block, so the progress
					// dialog is dismissed in all cases.
					Utility.InvokeOnMainThread(() =>
					{
						DialogUtility.DismissProgressDialog();

						if (!_pushResult)
						{
							DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.UploadLogs,
											  LanguageManager.LocalizedInstruction.TheUploadCannotBeCompleted,
											  aOkButton: LanguageManager.LocalizedButton.OK);
						}
					});
				}
            });
		}

        public void HandleBtnSyncDataClicked(object sender, EventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ConnectionRequired,
                                              LanguageManager.LocalizedInstruction.InternetConnectionIsRequired,
                                              aOkButton: LanguageManager.LocalizedButton.OK);
                return;
            }

			DialogUtility.ShowProgressDialog(LanguageManager.LocalizedWord.SettingView, LanguageManager.LocalizedWord.Syncing);

            // Starts as true and is set to false only by a failed sync result or an exception,
            // which is what triggers the alert.
            bool _syncSuccessful = true;
			Task.Run(async () => 
			{
				try
				{
					_syncSuccessful = await SyncManager.PerformScheduledDataSync(AppSession.LoggedInUser, aForceSync: true);
				}
                catch (Exception ex)
				{
                    AppLogger.Warn(ex.ToString());
                    _syncSuccessful = false;
				}
			}).ContinueWith(task1 =>
			{
				DialogUtility.DismissProgressDialog();

				if (!_syncSuccessful)
				{
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SyncFailed,
					                              LanguageManager.LocalizedInstruction.TheSyncProcessCannotBeCompleted,
					                              aOkButton: LanguageManager.LocalizedButton.OK);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
        }
	}
}
