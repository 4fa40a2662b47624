/*
 * Handles the message sent after a successful single sign-on. It stores the login name and service
 * tokens in settings, clears the session, closes the current screen and shows a loading overlay
 * while the user's login sync runs. Three one-shot timers, built in the constructor, start one
 * another in sequence to change the overlay text during a long sync, and all three are stopped
 * once the sync and the intercept-URL lookup finish. A static event tells listeners to stop and
 * then resume view dimming around that work. The outcome picks the next screen: an intercept URL
 * first, then the home screen, otherwise a failure alert.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	public class SSOLoginViewModel
	{
        #region Static Properties
		public static event EventHandler<PreventViewDimChangedEventArgs> PreventViewDimChanged;
		#endregion

        #region View Properties

		public string SSOLoginUrl 
		{
			get
			{
				return AppConfig.SSOLoginURL;
			}
		}

		public string SSOLogoutUrl 
		{
			get
			{
				return AppConfig.SSOLogoutURL;
			}
		}

		#endregion

        #region Get/Set Properties

		#endregion

        #region Constructors and Overriders

		public SSOLoginViewModel()
		{
            // The timers form a chain. The first fires 5 s after start and starts the second,
            // which fires 5 s later and starts the third, which fires 10 s after that. The text
            // therefore changes at 5, 10 and 20 s, so a 12 s sync shows only the first two changes
            // before all the timers are stopped.
            m_fistMesageTimer = new System.Timers.Timer(5000);
            m_fistMesageTimer.Elapsed += (sender1, e1) =>
            {
                Console.WriteLine("m_fistMesageTimer");
                DialogUtility.ChangeLoadingText(LanguageManager.LocalizedWord.RetrievingProgressSynchronization);
                m_secondMesageTimer.Start();
            };
            // With AutoReset false, each timer fires once per Start, so the chain moves forward
            // instead of repeating.
            m_fistMesageTimer.AutoReset = false;

            m_secondMesageTimer = new System.Timers.Timer(5000);
            m_secondMesageTimer.Elapsed += (sender1, e1) => 
            {
                Console.WriteLine("m_secondMesageTimer");
                DialogUtility.ChangeLoadingText(LanguageManager.LocalizedWord.EncryptingPersonalInformation);
                m_thirdTimer.Start();
            };
            m_secondMesageTimer.AutoReset = false;

            m_thirdTimer = new System.Timers.Timer(10000);
            m_thirdTimer.Elapsed += (sender1, e1) =>
            {
                Console.WriteLine("m_thirdTimer");
                DialogUtility.ChangeLoadingText(LanguageManager.LocalizedWord.PreparingContent);
            };
            m_thirdTimer.AutoReset = false;
		}

        #endregion

        #region Private Properties

		private System.Timers.Timer m_fistMesageTimer;
        private System.Timers.Timer m_secondMesageTimer;
        private System.Timers.Timer m_thirdTimer;
		#endregion

        #region Events

		#endregion

        #region Public Methods

        public async Task HandleLoginSuccessScriptMessage(JObject aMessageJson)
		{
			var lLoginName = aMessageJson.Value<string>("loginName");
			var lAccessToken = aMessageJson.Value<string>("accessToken");
			var lRefreshToken = aMessageJson.Value<string>("refreshToken");
			var lExpiryInSeconds = aMessageJson.Value<int>("expiryInSeconds");

			AppSettings.LoggedInLoginName = lLoginName;
			AppSettings.ServiceAccessToken = lAccessToken;
			AppSettings.ServiceRefreshToken = lRefreshToken;
			// The expiry is kept as an absolute UTC time: an expiryInSeconds of 3600 read now
			// gives one hour from this moment.
			AppSettings.ServiceAccessTokenExpiryDate = DateTime.UtcNow.AddSeconds(lExpiryInSeconds);

			AppSession.ClearSession();

			NavigationUtility.DismissCurrentController();

            #region Debug For PreventViewDim
            // Started before the sync. The Stop calls below end whichever timer in the chain is
            // still pending.
            m_fistMesageTimer.Start();
            #endregion

            if (!AppConfig.DoCourseCatalog)
            {
                DialogUtility.CreatePageLoadProcess(DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground,
                                                LanguageManager.LocalizedWord.RetrievingLatestData);
            }
            else
            {
                DialogUtility.CreatePageLoadProcess(DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground,
                                                LanguageManager.LocalizedWord.RetrievingLatestCatalog);
            }
			DialogUtility.ShowPageLoadProcess();

            // Raised with true before the sync so listeners keep the view from dimming while it
            // runs. The matching false is raised after the intercept lookup.
            if (PreventViewDimChanged != null)
            {
                PreventViewDimChanged(this, new PreventViewDimChangedEventArgs(true));
                Console.WriteLine("#LoginView PreventViewDimChanged(this, new PreventViewDimChangedEventArgs(false));");
            }
			var _isUserLoginSyncSuccessful = await SyncManager.PerformUserLoginSync(lLoginName);
			var _interceptUpdateUserDataURL = "";
			var lInterceptUpdateUserDataURLResult = await SyncManager.GetPendingUserInterceptUrl();
			if (lInterceptUpdateUserDataURLResult.IsSuccessful)
			{
				_interceptUpdateUserDataURL = lInterceptUpdateUserDataURLResult.ReturnValue;
			}

			PreventViewDimChanged?.Invoke(this, new PreventViewDimChangedEventArgs(false));

            m_fistMesageTimer.Stop();
            m_secondMesageTimer.Stop();
            m_thirdTimer.Stop();
            DialogUtility.HidePageLoadProgress();

			// An intercept URL takes priority even when the sync failed. Only without one does the
			// sync result choose between the home screen and the alert, and on failure the stored
			// login name is cleared.
			if (!string.IsNullOrEmpty(_interceptUpdateUserDataURL))
			{
				NavigationUtility.NavigateToUpdateUserDataView(AppSession.LoggedInUser, _interceptUpdateUserDataURL, true, true);
                AppLogger.Info("Open NavigateToUpdateUserData View");
			}
			else if (_isUserLoginSyncSuccessful)
			{
				NavigationUtility.NavigateToLoggedInUserHomeScreen(AppSession.LoggedInUser);
			}
			else
			{
				AppSettings.LoggedInLoginName = null;
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.FailedToRetrieveData,
				                              LanguageManager.LocalizedInstruction.CannotRetriveDataFromServer,
				                              aOkButton: LanguageManager.LocalizedButton.OK);
			}
		}

		#endregion

        #region Private Methods

		#endregion

        #region Event Handlers

		#endregion

        #region Event Args

		public class PreventViewDimChangedEventArgs : EventArgs
		{
			public bool PreventDim { get; set; }

			public PreventViewDimChangedEventArgs(bool aPreventDim)
			{
				PreventDim = aPreventDim;
			}
		}
		#endregion
	}
}
