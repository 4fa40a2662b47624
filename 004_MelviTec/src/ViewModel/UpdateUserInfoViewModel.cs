/*
 * Backs a web page that asks the user to update their info, loaded from an intercept URL. The page
 * sends a JSON message to HandleScriptMessage. If its returnValue is "Success", the current screen
 * closes, and when the screen was opened right after login the app goes on to the logged-in user's
 * home screen. Any other value calls RefreshInterceptPage, which asks SyncManager for the pending
 * intercept URL on a background task and hands it to subscribers through NewInterceptURLEvent.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;
using Unity;

namespace MelviTec.ViewModel
{
    public class UpdateUserInfoViewModel
    {
        public string Title { get; private set; }

        public string InterceptURL { get; private set; }

        public User CurrentUser { get; private set; }

        public bool AfterLogin { get; private set; }

        public string LoadingPageBackgroundColor { get; private set; }

        public string LoadingLabelFontColor { get; private set; }

        public string LoadingLabelText => LanguageManager.LocalizedWord.LoadingData;

        const string c_loadingPageBackgroundColor = "#CC2E92B3";
        const string c_loadingLabelFontColor = "#FFFFFF";

        /// <summary>
        /// Raised from inside Task.Run with a null sender, so handlers run on that background
        /// thread.
        /// </summary>
        public event EventHandler<NewInterceptURLEventArgs> NewInterceptURLEvent;

        public class NewInterceptURLEventArgs : EventArgs
        {
            public string NewInterceptURL { get; set; }

            public NewInterceptURLEventArgs(string aNewInterceptURL)
            {
                this.NewInterceptURL = aNewInterceptURL;
            }
        }

        public LocalWebServer.WebServer Webserver { get; private set; }

        public UpdateUserInfoViewModel(
            User aUser, string aIntercepUpdateUserDataURL,
            bool afterLogin)
        {
            this.Title = LanguageManager.LocalizedWord.UpdateYourInfo;
            this.InterceptURL = aIntercepUpdateUserDataURL;
            this.CurrentUser = aUser;
            this.AfterLogin = afterLogin;
            this.LoadingPageBackgroundColor = c_loadingPageBackgroundColor;
            this.LoadingLabelFontColor = c_loadingLabelFontColor;
        }

        public void HandleScriptMessage(JObject aRequestJson)
        {
            string action = aRequestJson.Value<string>("returnValue");

            // The comparison is exact and case-sensitive, and a missing returnValue gives null, so
            // both of those cases take the refresh branch.
            if (action == "Success")
            {
                NavigationUtility.DismissCurrentController();
                if (this.AfterLogin)
                {
                    NavigationUtility.NavigateToLoggedInUserHomeScreen(AppSession.LoggedInUser);
                }
            }
            else 
            {
                RefreshInterceptPage();
            }
        }

        public async Task RefreshInterceptPage()
        {
            await Task.Run(async () =>
            {
                try
                {
                    // Starts empty so subscribers still get the event, with an empty URL, when the
                    // sync call reports failure.
                    string _interceptUpdateUserDataURL = "";
                        
                    var interceptUpdateUserDataURL = await SyncManager.GetPendingUserInterceptUrl();
                    if (interceptUpdateUserDataURL.IsSuccessful)
                    {
                        _interceptUpdateUserDataURL = interceptUpdateUserDataURL.ReturnValue;
                    }
                    if (NewInterceptURLEvent != null)
                        NewInterceptURLEvent(null, new NewInterceptURLEventArgs(_interceptUpdateUserDataURL));
                }
                catch (Exception ex)
                {
                    // Exceptions from the sync call or from an event handler are logged and
                    // swallowed, so the returned task completes normally.
                    AppLogger.Error(ex.ToString());
                }
            });
        }
    }
}
