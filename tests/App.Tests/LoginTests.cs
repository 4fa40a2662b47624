/*
 * Checks the start and login flow by running the app in the host against the shared server, then
 * reads both the printed screens and the SQLite stores of the device and the server. Runs that
 * reuse a data folder show what a start keeps from the one before it. A When step posts a profile
 * form as a browser would, between typed commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using SQLite;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The start and the login job, run as a user runs them: the server, then the app in the host with typed commands.
    /// </summary>
    public class LoginTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// xUnit gives every test of this class the same fixture, so the server store is shared
        /// across the tests.
        /// </summary>
        private readonly ServerFixture m_server;

        public LoginTests(ServerFixture aServer)
        {
            m_server = aServer;
        }

        [Fact]
        public void StartShowsLoginViewAndASecondStartFindsTheDatabase()
        {
            string lData = AppRun.NewFolder();
            // Two runs on one folder: the second run finds the database that the first one
            // created, and it still opens on login because no login was made.
            foreach (string lScreen in new[] { AppRun.Host(m_server, lData), AppRun.Host(m_server, lData) })
            {
                Assert.StartsWith("activity MelviTec.DroidXCore.LoginView", lScreen);
                Assert.Contains("EditText loginForm_ETUsername hint \"Username\"", lScreen);
                Assert.Contains("EditText loginForm_ETPassword hint \"Password\"", lScreen);
                Assert.Contains("Button loginForm_BtnLogin \"Login\"", lScreen);
                Assert.True(File.Exists(Path.Combine(lData, "Library", "Learning.db3")));
            }
        }

        [Fact]
        public void GoodCredentialsReachTheCourseList()
        {
            string lData = AppRun.NewFolder();
            string lScreens = AppRun.Host(m_server, lData, AppRun.Login("alice").Append("screen").ToArray());
            // The cut starts at the pop-up close, so the checks see only what came after the
            // login.
            string lAfterLogin = lScreens.Substring(lScreens.IndexOf("tapped okBtn"));
            Assert.Contains("activity MelviTec.DroidXCore.ActivityCourseListView", lAfterLogin);
            Assert.Contains("course_title_tv \"Cardiac Basics\"", lAfterLogin);
            Assert.Contains("\"ECG Rhythm Assessment\"", lAfterLogin);
            Assert.Contains("\"Cardiology Bundle\"", lAfterLogin);
            // The login sent the install's push token: the server keeps it in the device's row.
            using var lDevice = new SQLiteConnection(Path.Combine(lData, "Library", "Learning.db3"));
            using var lStore = new SQLiteConnection(m_server.Database);
            // The app's device GUID is read from its local store and used to find the server's
            // device row, whose push token must not be empty.
            Assert.NotEmpty(lStore.ExecuteScalar<string>("SELECT PushNotificationToken FROM Device WHERE DeviceGuid = ? AND UserID = 1",
                lDevice.ExecuteScalar<string>("SELECT DeviceGuid FROM tblApplicationState")));
        }

        [Fact]
        public void APendingProfilePageOpensAfterLoginUntilItsFormIsSent()
        {
            // petra's seeded page, and a second one the platform asks for after it.
            string lFirst = m_server.Url + "Public/UpdateProfile.aspx?Key=7c41e2", lSecond = m_server.Url + "Public/UpdateProfile.aspx?Key=9d03b8";
            using var lStore = new SQLiteConnection(m_server.Database);
            // A second pending page is added for the user whose row the form later updates, so the
            // login meets two pages in turn.
            lStore.Execute("INSERT INTO UserInterceptPage (UserID, PageKey) VALUES (?, ?)", 12, "9d03b8");
            var lAnswers = new List<string>();
            using var lBrowser = new HttpClient();
            // Each step waits until the screen shows the page, then posts the form and blocks on
            // the reply. The reply is stored in lAnswers in the order the steps run.
            Func<string, object> lSendForm = aPage => AppRun.When("page \"" + aPage + "\"", () => lAnswers.Add(lBrowser.PostAsync(aPage,
                new FormUrlEncodedContent(new Dictionary<string, string> { ["UserName"] = "Petra Page", ["UserEmail"] = "petra.page@example.org" })).Result.Content.ReadAsStringAsync().Result));

            // The commands are typed out without the Login helper, so the profile pages are
            // handled between the login tap and the final okBtn.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), "type loginForm_ETUsername petra", "type loginForm_ETPassword petra-pass", "tap loginForm_BtnLogin", "wait 3", "screen",
                lSendForm(lFirst), "call interceptComplete.postMessage {\"returnValue\":\"Next\"}", "wait 3", "screen",
                lSendForm(lSecond), "call interceptComplete.postMessage {\"returnValue\":\"Success\"}", "wait 3", "tap okBtn", "screen");

            // The whole screen header is matched, including its two-space indent, so the first
            // page must load in this view's WebView.
            Assert.Contains("activity MelviTec.DroidXCore.UpdateUserInfoView \"UpdateUserInfoView\"\n  FrameLayout android:Content\n  Toolbar toolbar \"Update Your Info\"\n  WebView purchase_webview page \"" + lFirst + "\"", lScreens);
            // The first page's answer has the app ask again, and the second page loads in its place.
            Assert.Contains("interceptComplete.postMessage(\"{\\u0022returnValue\\u0022:\\u0022Next\\u0022", lAnswers[0]);
            // The search starts at the first call, so the second page has to load after the first
            // page's answer.
            Assert.Contains("page \"" + lSecond + "\"", lScreens.Substring(lScreens.IndexOf("called interceptComplete.postMessage")));
            Assert.Contains("\\u0022Success\\u0022", lAnswers[1]);
            string lHome = lScreens.Substring(lScreens.IndexOf("tapped okBtn"));
            Assert.Contains("activity MelviTec.DroidXCore.ActivityCourseListView", lHome);
            Assert.Contains("course_title_tv \"Cardiac Basics\"", lHome);
            // None of the user's pages is left without a completion date.
            Assert.Equal(0, lStore.ExecuteScalar<long>("SELECT COUNT(*) FROM UserInterceptPage WHERE UserID = 12 AND CompletedDate IS NULL"));
            // The posted email reached the user's row on the server.
            Assert.Equal("petra.page@example.org", lStore.ExecuteScalar<string>("SELECT UserEmail FROM User WHERE UserID = 12"));
            // Its pages done, the next login goes straight home.
            string lNextLogin = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("petra", "screen"));
            // With both pages completed, the next login opens no profile view.
            Assert.DoesNotContain("UpdateUserInfoView", lNextLogin);
            Assert.Contains("course_title_tv \"Cardiac Basics\"", lNextLogin.Substring(lNextLogin.IndexOf("tapped okBtn")));
        }

        [Fact]
        public void WrongPasswordShowsTheAlertAndKeepsNoLogin()
        {
            string lData = AppRun.NewFolder();
            // The screen is taken right after the tap, with no wait.
            string lScreens = AppRun.Host(m_server, lData, "type loginForm_ETUsername alice", "type loginForm_ETPassword wrong", "tap loginForm_BtnLogin", "screen");
            // The checks start at the tap, because the login view was already shown before it.
            string lAfterLogin = lScreens.Substring(lScreens.IndexOf("tapped loginForm_BtnLogin"));
            Assert.Contains("dialog \"Login Failed\" \"Could not verify your user name and password.\"", lAfterLogin);
            Assert.Contains("activity MelviTec.DroidXCore.LoginView", lAfterLogin);
            // A new start with the same folder opens on login again, so the failed attempt saved
            // no session.
            Assert.StartsWith("activity MelviTec.DroidXCore.LoginView", AppRun.Host(m_server, lData));
        }

        [Fact]
        public void APersistedLoginRestartsOnTheCourseListUntilLogOff()
        {
            string lData = AppRun.NewFolder();
            // The first run only logs in, leaving its session in the folder.
            AppRun.Host(m_server, lData, AppRun.Login("alice"));
            string lRestart = AppRun.Host(m_server, lData, "screen", "menu home", "menu action_logoff", "screen");
            // The restart skips the login and opens on the course list.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityCourseListView", lRestart);
            // On that start the app syncs with the server and reports it in a toast.
            Assert.Contains("toast \"Sync Successful\"", lRestart);
            Assert.Contains("\"Cardiac Basics\"", lRestart);
            // The log-off is checked after the menu choice, which returns to the login view.
            Assert.Contains("activity MelviTec.DroidXCore.LoginView", lRestart.Substring(lRestart.IndexOf("chose action_logoff")));
            // A third start with the same folder shows that the log-off cleared the saved session.
            Assert.StartsWith("activity MelviTec.DroidXCore.LoginView", AppRun.Host(m_server, lData));
        }
    }
}
