// Stand-in for the learning platform's public web pages that the app opens in its web view: password recovery,
// sign-up and the profile page asked for after login. Each answers the app's page bridge (closeMobileAppBrowser, or
// interceptComplete for the profile page) with returnValue, returnTitle and returnMessage when done.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MelviTec.Server
{
    public static class PageRoutes
    {
        public static void Map(WebApplication aApp, Store aStore)
        {
            aApp.MapGet("/Public/PasswordRecovery.aspx", () => Page("Password recovery",
                "<form method='post'><label>User name <input name='LoginName'></label> <button type='submit'>Send reset link</button></form>"));

            // A reset request is recorded for a known user; the answer is the same either way.
            aApp.MapPost("/Public/PasswordRecovery.aspx", (HttpRequest aRequest) =>
            {
                Row lUser = aStore.First("User", "LoginName = ? COLLATE NOCASE", aRequest.Form["LoginName"].ToString());
                if (lUser != null)
                {
                    aStore.Insert("PasswordResetRequest", new Row { ["PasswordResetRequestID"] = 0L, ["UserID"] = lUser.Int("UserID"), ["RequestDate"] = Store.Now() });
                }
                return Done("Success", "Password recovery", "If the account exists, a password reset has been requested for it.");
            });

            aApp.MapGet("/Public/Registration.aspx", () => Page("Sign up",
                "<form method='post'><label>User name <input name='LoginName'></label><br><label>Name <input name='UserName'></label><br>"
                + "<label>E-mail <input name='UserEmail'></label><br><label>Password <input name='Password' type='password'></label><br><button type='submit'>Sign up</button></form>"));

            // A new user at the last listed membership level (Non-Member in the seed); the user name must be free and the
            // password given.
            aApp.MapPost("/Public/Registration.aspx", (HttpRequest aRequest) =>
            {
                string lLoginName = aRequest.Form["LoginName"].ToString().Trim();
                string lPassword = aRequest.Form["Password"].ToString();
                if (lLoginName == "" || lPassword == "" || aStore.First("User", "LoginName = ? COLLATE NOCASE", lLoginName) != null)
                {
                    return Done("Failed", "Sign up", "That user name is taken or the form is incomplete.");
                }
                aStore.Insert("User", new Row
                {
                    ["LoginName"] = lLoginName,
                    ["UserName"] = aRequest.Form["UserName"].ToString(),
                    ["UserEmail"] = aRequest.Form["UserEmail"].ToString(),
                    ["MembershipLevelID"] = aStore.Rows("MembershipLevel").Count > 0 ? aStore.Rows("MembershipLevel")[^1]["MembershipLevelID"] : null,
                    ["PasswordHash"] = Store.HashPassword(lPassword),
                });
                return Done("Success", "Sign up", "Your account is ready. You can log in now.");
            });

            // A profile page pending for a user (SyncRoutes' PendingUserInterceptUrl), addressed by its key.
            aApp.MapGet("/Public/UpdateProfile.aspx", (HttpRequest aRequest) =>
            {
                Row lPage = aStore.First("UserInterceptPage", "PageKey = ? AND CompletedDate IS NULL", aRequest.Query["Key"].ToString());
                Row lUser = lPage == null ? null : aStore.Find("User", lPage.Int("UserID"));
                return lUser == null ? Results.NotFound() : Page("Update your details", $"<form method='post'><label>Name <input name='UserName' value='{WebUtility.HtmlEncode(lUser.Str("UserName"))}'></label><br>"
                    + $"<label>E-mail <input name='UserEmail' value='{WebUtility.HtmlEncode(lUser.Str("UserEmail"))}'></label><br><button type='submit'>Save</button></form>");
            });

            // The sent form updates the user and marks the page done; the app goes home on Success, or asks for the
            // user's next pending page.
            aApp.MapPost("/Public/UpdateProfile.aspx", (HttpRequest aRequest) =>
            {
                Row lPage = aStore.First("UserInterceptPage", "PageKey = ? AND CompletedDate IS NULL", aRequest.Query["Key"].ToString());
                if (lPage == null)
                {
                    return Results.NotFound();
                }
                aStore.Update("User", lPage.Int("UserID"), new Row { ["UserName"] = aRequest.Form["UserName"].ToString(), ["UserEmail"] = aRequest.Form["UserEmail"].ToString() });
                aStore.Update("UserInterceptPage", lPage.Int("UserInterceptPageID"), new Row { ["CompletedDate"] = Store.Now() });
                bool lIsLast = aStore.First("UserInterceptPage", "UserID = ? AND CompletedDate IS NULL", lPage.Int("UserID")) == null;
                return Done(lIsLast ? "Success" : "Next", "Update your details", "Your details are saved.", "interceptComplete.postMessage");
            });
        }

        private static IResult Page(string aTitle, string aBody)
        {
            return Results.Content($"<!DOCTYPE html><html><head><meta charset='utf-8'><title>{WebUtility.HtmlEncode(aTitle)}</title></head><body><h1>{WebUtility.HtmlEncode(aTitle)}</h1>{aBody}</body></html>", "text/html; charset=utf-8");
        }

        private static IResult Done(string aReturnValue, string aTitle, string aMessage, string aBridgeCall = "closeMobileAppBrowser.closeMobileAppBrowser")
        {
            string lResult = JsonSerializer.Serialize(new { returnValue = aReturnValue, returnTitle = aTitle, returnMessage = aMessage });
            return Page(aTitle, $"<p>{WebUtility.HtmlEncode(aMessage)}</p><script>if (window.{aBridgeCall.Split('.')[0]}) {{ {aBridgeCall}({JsonSerializer.Serialize(lResult)}); }}</script>");
        }
    }
}
