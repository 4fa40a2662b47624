/*
 * Runs the app through the host for the home list, its drawer and the login screen. The tests
 * check the screens the host answers with, the server's database through Count, and the device's
 * database file under the data folder's Library. Its After cuts differently from ExamTests.After:
 * from just after an answer text up to the next activity line after the first one, so the result
 * holds one whole screen. The two tests that change server settings or delete server rows make a
 * ServerFixture of their own, and the others share the class fixture's. Several tests run the host
 * again on the same data folder.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The home course list and its drawer (favourites, filter, sort, search, settings, support, messages, developer
    /// tools), the login screen's web pages, the version checks and the crash report, run as a user runs them.
    /// </summary>
    public class HomeTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture m_server;

        public HomeTests(ServerFixture aServer)
        {
            m_server = aServer;
        }

        // The screen shown after the given answer line of the host.
        private static string After(string aScreens, string aAnswer)
        {
            // The search is ordinal, and the answer need not be a whole line: "tapped \"Completed"
            // matches the start of a longer tap echo.
            int lAt = aScreens.IndexOf(aAnswer, StringComparison.Ordinal);
            Assert.True(lAt >= 0, "the host did not answer " + aAnswer + " in:\n" + aScreens);
            string lRest = aScreens.Substring(lAt + aAnswer.Length);
            // The search starts one past the first "activity ", so that screen's own line, with or
            // without its newline, is never the cut. For "\nactivity A\n  View v\nactivity B", the
            // first "activity " is at 1, and the search from 2 finds "\nactivity B", leaving
            // "\nactivity A\n  View v". With no activity line, the search from 0 finds nothing and
            // all the rest is returned.
            int lNext = lRest.IndexOf("\nactivity ", lRest.IndexOf("activity ", StringComparison.Ordinal) + 1, StringComparison.Ordinal);
            return lNext < 0 ? lRest : lRest.Substring(0, lNext);
        }

        /// <summary>
        /// Each call opens its own connection to the server's database file and runs one scalar
        /// query with ? parameters, so it sees what the server has written by then.
        /// </summary>
        private long Count(string aSql, params object[] aArgs)
        {
            using var lStore = new SQLiteConnection(m_server.Database);
            return lStore.ExecuteScalar<long>(aSql, aArgs);
        }

        [Fact]
        public void AHeartMakesAFavouriteThatTheDrawerListsAndLeavingTheAppSyncs()
        {
            // The heart on the second course, then the drawer's Favorites and My Courses lists,
            // then back on the first screen and a three-second wait.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice", "tap favorite_course_iv#2", "menu home", "screen",
                "menu action_favorites", "screen", "menu home", "menu action_myactivities", "screen", "back", "wait 3"));

            // ELMETOR's home is the course list with its drawer: the catalog screens stay closed (DoCourseCatalog).
            Assert.DoesNotContain("ActivityCourseCatalogView", lScreens);
            Assert.Contains("menu action_favorites \"Favorites\"", After(lScreens, "chose home"));
            string lFavourites = After(lScreens, "chose action_favorites");
            Assert.Contains("Toolbar toolbar \"Favorites\"", lFavourites);
            Assert.Contains("course_title_tv \"ECG Rhythm Assessment\"", lFavourites);
            Assert.DoesNotContain("Cardiac Basics", lFavourites);
            Assert.DoesNotContain("menu 99 \"Filter\"", lFavourites);
            string lMyCourses = After(lScreens, "chose action_myactivities");
            Assert.Contains("course_title_tv \"Cardiac Basics\"", lMyCourses);
            Assert.Contains("menu 99 \"Filter\"", lMyCourses);
            // Leaving the app (back on its first screen) pushes the marked row.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM UserLearningActivityCatalog WHERE UserID = 1 AND LearningActivityID = 2 AND IsFavorite = 1"));
            // No other course is marked as a favourite for this user.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM UserLearningActivityCatalog WHERE UserID = 1 AND LearningActivityID <> 2 AND IsFavorite = 1"));
        }

        [Fact]
        public void ACatalogRowTheServerDropsIsDeletedAtTheNextSync()
        {
            // Rows are deleted from this server's database, not from the shared one's.
            using var lServer = new ServerFixture();
            string lData = AppRun.NewFolder();
            // First run: log in and wait for the first sync to fill the local catalogue.
            AppRun.Host(lServer, lData, AppRun.Login("alice", "wait 3"));
            using (var lStore = new SQLiteConnection(lServer.Database))
            {
                // The platform takes Heart Sounds and Rhythms (6) away from alice, with its catalogue row.
                lStore.Execute("DELETE FROM LearningActivityAccess WHERE UserID = 1 AND LearningActivityID = 6");
                lStore.Execute("DELETE FROM UserLearningActivityCatalog WHERE UserID = 1 AND LearningActivityID = 6");
            }
            // Second run on the same data folder, still logged in: Sync Data from the settings.
            AppRun.Host(lServer, lData, "menu home", "menu action_settings", "tap syncdata_btn", "wait 3");

            using var lDatabase = new SQLiteConnection(Path.Combine(lData, "Library", "Learning.db3"));
            // The local tables are read straight from Learning.db3, and the query takes the local
            // activity's MainSystemID as the server's activity id.
            Assert.Equal(0, lDatabase.ExecuteScalar<long>("SELECT COUNT(*) FROM tblUserLearningActivityCatalog WHERE fkLearningActivityID IN (SELECT pkLearningActivityID FROM tblLearningActivity WHERE MainSystemID = 6)"));
            Assert.Equal(13, lDatabase.ExecuteScalar<long>("SELECT COUNT(*) FROM tblUserLearningActivityCatalog"));
        }

        [Fact]
        public void SortFilterAndSearchReorderAndNarrowTheList()
        {
            // carol has started the ECG assessment, not Cardiac Basics. A search starts after a 500 ms pause in the
            // typing, longer than the host's wait for quiet: two waits outlast it.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("carol", "screen", "menu Sort", "press Name", "screen",
                "menu Filter", "screen", "tap \"Completed\\n 0 of 2 Courses\"", "screen", "menu Filter", "tap \"In Progress\\n 1 of 2 Courses\"", "screen",
                "type activitylist_searchview card", "wait 1", "wait 1", "screen", "type activitylist_searchview ecg", "wait 1", "wait 1", "screen"));

            // The okBtn tap comes from the login steps, and the list after it is in its first
            // order, last visited first, where the started course leads.
            string lLastVisitedFirst = After(lScreens, "tapped okBtn");
            Assert.True(lLastVisitedFirst.IndexOf("\"ECG Rhythm Assessment\"") < lLastVisitedFirst.IndexOf("\"Cardiac Basics\""), lLastVisitedFirst);
            string lByName = After(lScreens, "pressed Name");
            // Sorted by name, Cardiac Basics comes before ECG Rhythm Assessment.
            Assert.True(lByName.IndexOf("\"Cardiac Basics\"") < lByName.IndexOf("\"ECG Rhythm Assessment\""), lByName);
            string lFilter = After(lScreens, "chose Filter");
            Assert.Contains("activity MelviTec.DroidXCore.ActivityFilterCourseView", lFilter);
            // Of the two courses, one is not started, one is in progress and none is completed, so
            // the Completed filter leaves an empty list.
            Assert.Contains("\"Not Started\\n 1 of 2 Courses\"", lFilter);
            Assert.Contains("no_course_tv \"You do not have access to any course.\"", After(lScreens, "tapped \"Completed"));
            // After the empty filter the list shows again.
            string lInProgress = After(lScreens, "tapped \"In Progress");
            Assert.Contains("activity MelviTec.DroidXCore.ActivityCourseListView", lInProgress);
            Assert.Contains("course_title_tv \"ECG Rhythm Assessment\"", lInProgress);
            Assert.DoesNotContain("Cardiac Basics", lInProgress);
            // The search looks in the filtered list.
            Assert.Contains("search_instruction_tv \"No Course Found\"", After(lScreens, "typed into activitylist_searchview"));
            // The last search, for ecg, finds the one course the filter kept, while the search for
            // card found nothing because Cardiac Basics was filtered out.
            string lFound = lScreens.Substring(lScreens.LastIndexOf("typed into activitylist_searchview"));
            Assert.Contains("RecyclerView search_result_rv", lFound);
            Assert.Contains("course_title_tv \"ECG Rhythm Assessment\"", lFound);
        }

        [Fact]
        public void SettingsSyncNowUploadLogsAndKeepLanguageTextSizeAndLoginChoices()
        {
            string lData = AppRun.NewFolder();
            // The run takes the heart, the settings as first shown, Sync Data, Upload Log, and
            // Manage Download with its dialog answered. It then chooses larger text, switches Keep
            // Me Logged In off and chooses Spanish. Last come Support and the settings again.
            string lScreens = AppRun.Host(m_server, lData, AppRun.Login("bob", "tap favorite_course_iv#2", "menu home", "menu action_settings", "screen",
                "tap syncdata_btn", "wait 3", "tap uploadlog_btn", "wait 3", "tap managedownload_btn", "screen", "press positive",
                "tap \"buttonimage_textsize_larger\"", "tap keeplogin", "tap changeLanguage_btn", "type languageListNP Spanish", "tap selectLanguageBtn",
                "menu home", "menu action_support", "screen", "menu home", "menu action_settings", "screen"));

            string lSettings = After(lScreens, "chose action_settings");
            // The first settings screen shows the defaults: normal text size, with Keep Me Logged
            // In on.
            Assert.Contains("SegmentItem - image \"buttonimage_textsize_normal\" checked", lSettings);
            Assert.Contains("Switch keeplogin \"Keep Me Logged In\" checked", lSettings);
            Assert.Contains("dialog \"Not Available\"", After(lScreens, "tapped managedownload_btn"));
            // Sync Data pushed the heart before the app was left.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM UserLearningActivityCatalog WHERE UserID = 2 AND LearningActivityID = 2 AND IsFavorite = 1"));
            // Spanish is chosen before Support opens: its screens read the Spanish language file.
            string lSupport = After(lScreens, "chose action_support");
            Assert.Contains("Toolbar toolbar \"Asistencia\"", lSupport);
            // The device id is read as the 36 characters after its Spanish label, and it names the
            // server's upload folder for this device's logs.
            string lDevice = lSupport.Substring(lSupport.IndexOf("ID del dispositivo ") + "ID del dispositivo ".Length, 36);
            // The Uploads folder sits beside the server's database file.
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(m_server.Database), "Uploads", "Logs", lDevice)));

            // The chosen text size is kept (the settings show it when opened again).
            lSettings = lScreens.Substring(lScreens.LastIndexOf("chose action_settings"));
            Assert.Contains("SegmentItem - image \"buttonimage_textsize_larger\" checked", lSettings);
            Assert.DoesNotContain("\"buttonimage_textsize_normal\" checked", lSettings);
            Assert.Contains("Button changeLanguage_btn \"Cambiar idioma\"", lSettings);

            // Keep Me Logged In is off: the next start asks for the login, in the chosen language.
            string lRestart = AppRun.Host(m_server, lData);
            Assert.StartsWith("activity MelviTec.DroidXCore.LoginView", lRestart);
            // The language chosen in the first run is still selected on the login screen.
            Assert.Contains("language_name_tv \"Spanish\"", lRestart);
            Assert.Contains("Button loginForm_BtnLogin \"Iniciar sesión\"", lRestart);
        }

        [Fact]
        public void ResetAppLogsOffAndEmptiesTheDatabase()
        {
            string lData = AppRun.NewFolder();
            // Reset App is tapped from the settings and given three seconds.
            string lScreens = AppRun.Host(m_server, lData, AppRun.Login("alice", "menu home", "menu action_settings", "tap resetApp_btn", "wait 3", "screen"));

            Assert.Contains("activity MelviTec.DroidXCore.LoginView", After(lScreens, "tapped resetApp_btn"));
            // A second run on the same data folder also starts at the login screen.
            Assert.StartsWith("activity MelviTec.DroidXCore.LoginView", AppRun.Host(m_server, lData));
            using var lDatabase = new SQLiteConnection(Path.Combine(lData, "Library", "Learning.db3"));
            // The local database file is still there, but its users and activities are empty.
            Assert.Equal(0, lDatabase.ExecuteScalar<long>("SELECT COUNT(*) FROM tblUser"));
            Assert.Equal(0, lDatabase.ExecuteScalar<long>("SELECT COUNT(*) FROM tblLearningActivity"));
        }

        [Fact]
        public void MessagesPopUpUnreadAndTheMessageCenterReopensThem()
        {
            // The login is typed here instead of through AppRun.Login, so the unread message's
            // pop-up is on screen at the first screen step, and okBtn closes it.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), "type loginForm_ETUsername alice", "type loginForm_ETPassword alice-pass",
                "tap loginForm_BtnLogin", "wait 3", "screen", "tap okBtn", "menu home", "menu action_messageCenter", "screen", "tap messageTitleTV", "screen");

            // The first screen after the first "idle" answer is the pop-up.
            string lPopUp = After(lScreens, "idle");
            Assert.Contains("activity MelviTec.DroidXCore.MessageAppModalView", lPopUp);
            Assert.Contains("messageStatusTV \"Welcome! New cardiology courses are available.\"", lPopUp);
            string lCenter = After(lScreens, "chose action_messageCenter");
            Assert.Contains("messageTitleTV \"Welcome! New cardiology courses are available.\"", lCenter);
            // Once the pop-up has been closed, the message center lists the message as read, with
            // when.
            Assert.Contains("messageStatusTV \"Read on ", lCenter);
            string lReopened = After(lScreens, "tapped messageTitleTV");
            Assert.Contains("activity MelviTec.DroidXCore.MessageAppModalView", lReopened);
            Assert.Contains("messageStatusTV \"Welcome! New cardiology courses are available.\"", lReopened);
        }

        [Fact]
        public void SupportSendsFeedbackSevenVersionTapsOpenDeveloperToolsAndACrashIsReported()
        {
            // Seven taps on the version text, built with Enumerable.Repeat.
            string[] lSevenTaps = Enumerable.Repeat("tap version_tv", 7).ToArray();
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice", new[] { "menu home", "menu action_support", "tap submit_btn", "screen", "press positive",
                "type feedback_et Please add a pacing course.", "tap submit_btn", "screen", "press positive" }
                .Concat(lSevenTaps).Concat(new[] { "screen", "tap showLog_btn", "screen", "tap close_btn", "tap exitScreen_btn",
                "type feedback_et Crash and burn baby!", "tap submit_btn", "screen" }).ToArray()));

            // The first submit is made with the field empty.
            Assert.Contains("dialog \"Message Required\" \"Please enter your message.\"", After(lScreens, "tapped submit_btn"));
            // The first typing into feedback_et is the message sent, so the answer to it holds the
            // Message Sent dialog.
            Assert.Contains("dialog \"Message Sent\" \"Your message has been sent.\"", After(lScreens, "typed into feedback_et"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Feedback WHERE UserID = 1 AND Message = ?", "Please add a pacing course."));
            // LastIndexOf takes the seventh version tap, which opens the developer tools.
            Assert.Contains("activity MelviTec.DroidXCore.DeveloperToolsView", lScreens.Substring(lScreens.LastIndexOf("tapped version_tv")));
            string lLog = After(lScreens, "tapped showLog_btn");
            Assert.Contains("activity MelviTec.DroidXCore.DebugLogFileView", lLog);
            Assert.Contains("App version 2.7.2 launched.", lLog);
            // The crash ends the app after its report reached the server: the error, the log files and the database.
            Assert.DoesNotContain("activity", lScreens.Substring(lScreens.LastIndexOf("typed into feedback_et")));
            // The server's error log holds the exception message with the typed text in it.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM AppLog WHERE IsError = 1 AND LogDescription LIKE ?", "%Intentionally generated exception with message Crash and burn baby!%"));
            // Here the support screen is in English, and the 36 characters after "Device ID " name
            // the server's upload folder for this device's database.
            string lDevice = lScreens.Substring(lScreens.IndexOf("Device ID ") + "Device ID ".Length, 36);
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(m_server.Database), "Uploads", "Databases", lDevice)));
        }

        [Fact]
        public void ForgotPasswordAndCreateAccountOpenTheServersPages()
        {
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), "tap loginForm_TVForgotPassword", "screen", "back", "tap loginForm_CreateAccountBtn", "screen");

            // Both pages are the server's public pages, asked for with MobileApp=1 and the app's
            // language, en-US on a new device.
            Assert.Contains("page \"" + m_server.Url + "Public/PasswordRecovery.aspx?MobileApp=1&Language=en-US\"", After(lScreens, "tapped loginForm_TVForgotPassword"));
            Assert.Contains("page \"" + m_server.Url + "Public/Registration.aspx?MobileApp=1&Language=en-US\"", After(lScreens, "tapped loginForm_CreateAccountBtn"));
        }

        [Fact]
        public void TheServersVersionSettingsOfferAnUpgradeOrBlockTheApp()
        {
            // The system settings of this server are changed below, not those of the shared one.
            using var lServer = new ServerFixture();
            using (var lStore = new SQLiteConnection(lServer.Database))
            {
                // With a newer latest version, the app offers the upgrade, and the login screen
                // still shows under the dialog.
                lStore.Execute("UPDATE SystemSetting SET SettingValue = ? WHERE SettingName = ?", "2.8", "AndroidLatestAppVersion");
            }
            string lUpgrade = AppRun.Host(lServer, AppRun.NewFolder(), "wait 3", "screen", "press Upgrade", "screen");
            Assert.Contains("dialog \"Upgrade Available\"", lUpgrade);
            Assert.Contains("activity MelviTec.DroidXCore.LoginView", After(lUpgrade, "idle"));
            // Upgrade opens the download page the server names.
            Assert.Contains("intent android.intent.action.VIEW \"" + lServer.Url + "Public/AppDownload.aspx\"", After(lUpgrade, "pressed Upgrade"));

            using (var lStore = new SQLiteConnection(lServer.Database))
            {
                // The latest version stays at 2.8 as well; with the last supported version also at
                // 2.8, the app is blocked instead of offered the upgrade.
                lStore.Execute("UPDATE SystemSetting SET SettingValue = ? WHERE SettingName = ?", "2.8", "AndroidLastSupportedAppVersion");
            }
            string lBlocked = AppRun.Host(lServer, AppRun.NewFolder(), "wait 3", "screen", "tap upgrade_btn", "screen");
            // After matches "idle" without its newline, so the screen text starts with
            // "\nactivity".
            Assert.StartsWith("\nactivity MelviTec.DroidXCore.UnSupportVersionView", After(lBlocked, "idle"));
            Assert.Contains("unsupported_title \"Unsupported Version\"", lBlocked);
            Assert.DoesNotContain("Upgrade Available", lBlocked);
            // Upgrade Now opens the download page the server names.
            Assert.Contains("intent android.intent.action.VIEW \"" + lServer.Url + "Public/AppDownload.aspx\"", After(lBlocked, "tapped upgrade_btn"));
        }
    }
}
