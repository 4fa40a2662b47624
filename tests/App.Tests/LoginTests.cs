using System.IO;
using System.Linq;
using SQLite;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The start and the login job, run as a user runs them: the server, then the app in the host with typed commands.
    /// </summary>
    public class LoginTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture m_server;

        public LoginTests(ServerFixture aServer)
        {
            m_server = aServer;
        }

        [Fact]
        public void StartShowsLoginViewAndASecondStartFindsTheDatabase()
        {
            string lData = AppRun.NewFolder();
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
            string lAfterLogin = lScreens.Substring(lScreens.IndexOf("tapped okBtn"));
            Assert.Contains("activity MelviTec.DroidXCore.ActivityCourseListView", lAfterLogin);
            Assert.Contains("course_title_tv \"Cardiac Basics\"", lAfterLogin);
            Assert.Contains("\"ECG Rhythm Assessment\"", lAfterLogin);
            Assert.Contains("\"Cardiology Bundle\"", lAfterLogin);
            // The login sent the install's push token: the server keeps it in the device's row.
            using var lDevice = new SQLiteConnection(Path.Combine(lData, "Library", "Learning.db3"));
            using var lStore = new SQLiteConnection(m_server.Database);
            Assert.NotEmpty(lStore.ExecuteScalar<string>("SELECT PushNotificationToken FROM Device WHERE DeviceGuid = ? AND UserID = 1",
                lDevice.ExecuteScalar<string>("SELECT DeviceGuid FROM tblApplicationState")));
        }

        [Fact]
        public void WrongPasswordShowsTheAlertAndKeepsNoLogin()
        {
            string lData = AppRun.NewFolder();
            string lScreens = AppRun.Host(m_server, lData, "type loginForm_ETUsername alice", "type loginForm_ETPassword wrong", "tap loginForm_BtnLogin", "screen");
            string lAfterLogin = lScreens.Substring(lScreens.IndexOf("tapped loginForm_BtnLogin"));
            Assert.Contains("dialog \"Login Failed\" \"Could not verify your user name and password.\"", lAfterLogin);
            Assert.Contains("activity MelviTec.DroidXCore.LoginView", lAfterLogin);
            Assert.StartsWith("activity MelviTec.DroidXCore.LoginView", AppRun.Host(m_server, lData));
        }

        [Fact]
        public void APersistedLoginRestartsOnTheCourseListUntilLogOff()
        {
            string lData = AppRun.NewFolder();
            AppRun.Host(m_server, lData, AppRun.Login("alice"));
            string lRestart = AppRun.Host(m_server, lData, "screen", "menu home", "menu action_logoff", "screen");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityCourseListView", lRestart);
            Assert.Contains("toast \"Sync Successful\"", lRestart);
            Assert.Contains("\"Cardiac Basics\"", lRestart);
            Assert.Contains("activity MelviTec.DroidXCore.LoginView", lRestart.Substring(lRestart.IndexOf("chose action_logoff")));
            Assert.StartsWith("activity MelviTec.DroidXCore.LoginView", AppRun.Host(m_server, lData));
        }
    }
}
