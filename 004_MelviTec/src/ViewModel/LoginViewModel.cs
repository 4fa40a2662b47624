using System;
using System.Threading.Tasks;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	/// <summary>
	/// The password login behind LoginView: gets a service token for the typed credentials, runs
	/// the login sync and opens the home screen. Every failure ends in an alert, never a throw.
	/// </summary>
	public class LoginViewModel
	{
        #region Static Properties
		public static event EventHandler<PreventViewDimChangedEventArgs> PreventViewDimChanged;
		#endregion

        #region View Properties

		/// <summary>
		/// The SSO button replaces the password form when the app config names an SSO login page.
		/// </summary>
		public bool DoSingleSignOnLogin
		{
			get
			{
				return !string.IsNullOrWhiteSpace(AppConfig.SSOLoginURL);
			}
		}

		/// <summary>
		/// The server's PasswordRecoveryUrl client setting. Null or empty hides the link.
		/// </summary>
		public string PasswordRecoveryUrl
		{
			get
			{
				return m_passwordRecoveryUrl;
			}
			private set
			{
				if (m_passwordRecoveryUrl != value)
				{
					m_passwordRecoveryUrl = value;
					PasswordRecoveryUrlChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		#endregion

        #region Constructors and Overriders

		/// <summary>
		/// Starts with the stored setting, then asks the server for the current one.
		/// </summary>
		public LoginViewModel()
		{
			m_passwordRecoveryUrl = ClientSetting.GetClientSettingBySettingCode((int)Constant.ClientSetting.ClientSettingCode.PasswordRecoveryUrl)?.SettingValue;
			RefreshPasswordRecoveryUrl();
		}

        #endregion

        #region Private Properties

		private string m_passwordRecoveryUrl;

		#endregion

        #region Events

		public event EventHandler PasswordRecoveryUrlChanged;

		#endregion

        #region Public Methods

		/// <summary>
		/// Authenticates with the OAuth password grant, stores the login name, runs the login sync
		/// and routes to the next screen the same way as the SSO login.
		/// </summary>
		public async Task ProcessLogin(string aUserName, string aPassword)
		{
			if (string.IsNullOrWhiteSpace(aUserName) || string.IsNullOrEmpty(aPassword))
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.CredentialRequired,
				                              LanguageManager.LocalizedInstruction.PleaseEnterYourCredential,
				                              LanguageManager.LocalizedButton.OK);
				return;
			}

			DialogUtility.CreatePageLoadProcess(DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground,
			                                    LanguageManager.LocalizedWord.Authenticating);
			DialogUtility.ShowPageLoadProcess();
			PreventViewDimChanged?.Invoke(this, new PreventViewDimChangedEventArgs(true));

			var lAuthResult = await AuthManager.AuthenticateUser(aUserName, aPassword);
			if (lAuthResult.AuthResultStatus != AuthManager.AuthResultCode.Successful)
			{
				PreventViewDimChanged?.Invoke(this, new PreventViewDimChangedEventArgs(false));
				DialogUtility.HidePageLoadProgress();
				ShowAuthenticationFailedAlert(lAuthResult.AuthResultStatus);
				return;
			}

			AppSettings.LoggedInLoginName = aUserName;
			// The session is cleared after the new login is stored so the sync below loads the
			// newly logged-in user.
			AppSession.ClearSession();

			DialogUtility.ChangeLoadingText(AppConfig.DoCourseCatalog ? LanguageManager.LocalizedWord.RetrievingLatestCatalog
			                                                          : LanguageManager.LocalizedWord.RetrievingLatestData);

			var lIsUserLoginSyncSuccessful = await SyncManager.PerformUserLoginSync(aUserName);
			var lInterceptUpdateUserDataURL = "";
			var lInterceptUpdateUserDataURLResult = await SyncManager.GetPendingUserInterceptUrl();
			if (lInterceptUpdateUserDataURLResult.IsSuccessful)
			{
				lInterceptUpdateUserDataURL = lInterceptUpdateUserDataURLResult.ReturnValue;
			}

			PreventViewDimChanged?.Invoke(this, new PreventViewDimChangedEventArgs(false));
			DialogUtility.HidePageLoadProgress();

			if (!string.IsNullOrEmpty(lInterceptUpdateUserDataURL))
			{
				NavigationUtility.NavigateToUpdateUserDataView(AppSession.LoggedInUser, lInterceptUpdateUserDataURL, true, true);
			}
			else if (lIsUserLoginSyncSuccessful)
			{
				NavigationUtility.NavigateToLoggedInUserHomeScreen(AppSession.LoggedInUser);
			}
			else
			{
				AppSettings.LoggedInLoginName = null;
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.FailedToRetrieveData,
				                              LanguageManager.LocalizedInstruction.CannotRetriveDataFromServer,
				                              LanguageManager.LocalizedButton.OK);
			}
		}

		#endregion

        #region Private Methods

		/// <summary>
		/// A rejected password (invalid_grant) and a server that cannot be reached get their own
		/// texts; any other failure is reported as a failed authentication.
		/// </summary>
		private void ShowAuthenticationFailedAlert(AuthManager.AuthResultCode aAuthResultCode)
		{
			if (aAuthResultCode == AuthManager.AuthResultCode.NotAuthenticated)
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.LoginFailed,
				                              LanguageManager.LocalizedInstruction.CouldNotVerifyCredential,
				                              LanguageManager.LocalizedButton.OK);
			}
			else if (aAuthResultCode == AuthManager.AuthResultCode.ServerUnreachable)
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ServiceUnavaiable,
				                              LanguageManager.LocalizedInstruction.PleaseConnectInternetToLogin,
				                              LanguageManager.LocalizedButton.OK);
			}
			else
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.LoginFailed,
				                              LanguageManager.LocalizedInstruction.FailureInAuthenticating,
				                              LanguageManager.LocalizedButton.OK);
			}
		}

		/// <summary>
		/// Reads the setting from the server; a failed read keeps the stored value. Storing it is the
		/// client-setting sync's part, which may be writing the same row at this moment.
		/// </summary>
		private async void RefreshPasswordRecoveryUrl()
		{
			var lSettingCode = Constant.ClientSetting.ClientSettingCode.PasswordRecoveryUrl;
			var lSetting = ClientSetting.GetClientSettingBySettingCode((int)lSettingCode)
			               ?? new ClientSetting((int)lSettingCode, Constant.ClientSetting.GetClientSettingNameBySettingCode(lSettingCode), string.Empty);
			if (await SyncManager.UpdateClientSettingFromServer(lSetting))
			{
				PasswordRecoveryUrl = lSetting.SettingValue;
			}
		}

		#endregion

        #region Event Args

		/// <summary>
		/// The same arguments as the SSO login's, under this view model's name for the views that
		/// handle the two events apart.
		/// </summary>
		public class PreventViewDimChangedEventArgs : SSOLoginViewModel.PreventViewDimChangedEventArgs
		{
			public PreventViewDimChangedEventArgs(bool aPreventDim) : base(aPreventDim)
			{
			}
		}
		#endregion
	}
}
