/*
 * Runs the app in the host against the shared test server and checks what its printed screens and
 * both stores hold after each user journey. Each test types a command list through AppRun.Host,
 * then slices the returned text with After and ScreenAfter, which find a command's printed answer
 * and the screen that follows it. The server's SQLite store is opened directly to check what
 * reached it, and the device's data folder is searched for files that were downloaded or deleted.
 * All tests of the class share one server and its store through the class fixture, and each test
 * uses its own fresh data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SQLite;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Opening a course and its content, run as a user runs them: download, legal info, the course's parts, its
    /// documents in their viewers, the progress that reaches another device, the downloads kept, and the gates.
    /// </summary>
    public class ContentTests : IClassFixture<ServerFixture>
    {
        // What the SCORM viewer page sends when its lesson reports passed with a full score, an objective passed and an
        // interaction on that objective.
        private const string s_scormPassed = "{\"action\":\"CommitScoApiData\",\"scoId\":1,\"apiData\":{\"cmi\":{\"core\":{\"lesson_location\":\"\",\"lesson_status\":\"passed\","
            + "\"score\":{\"raw\":\"100\",\"min\":\"\",\"max\":\"\"},\"exit\":\"\",\"session_time\":\"0000:00:30\"},\"suspend_data\":\"\",\"comments\":\"\","
            + "\"objectives\":{\"0\":{\"id\":\"rhythm\",\"status\":\"passed\"}},\"interactions\":{\"0\":{\"id\":\"q1\",\"objectives\":{\"0\":{\"id\":\"rhythm\"}}}}}}}";

        /// <summary>
        /// xUnit hands the same fixture to every test of this class, so rows that one test writes
        /// to the server store stay there for the others.
        /// </summary>
        private readonly ServerFixture m_server;

        public ContentTests(ServerFixture aServer)
        {
            m_server = aServer;
        }

        // The screens printed after the given command's answer.
        private static string After(string aScreens, string aAnswer)
        {
            // Only the first occurrence counts, so a command typed more than once, such as back,
            // matches its first answer unless the caller passes a longer pattern or cuts the text
            // first.
            int lAt = aScreens.IndexOf(aAnswer + "\n", StringComparison.Ordinal);
            // The message carries the whole transcript, so a failure shows what the app printed
            // instead.
            Assert.True(lAt >= 0, "no \"" + aAnswer + "\" in:\n" + aScreens);
            // The cut keeps the newline after the answer: for "tapped okBtn\nactivity X" the
            // result is "\nactivity X".
            return aScreens.Substring(lAt + aAnswer.Length);
        }

        // The first screen printed after the given command's answer.
        private static string ScreenAfter(string aScreens, string aAnswer)
        {
            string lRest = After(aScreens, aAnswer);
            // Skips status lines such as idle or toasts until the next printed screen header.
            int lStart = lRest.IndexOf("activity ", StringComparison.Ordinal);
            // Searching from lStart + 1 keeps the screen from matching its own header.
            int lEnd = lRest.IndexOf("\nactivity ", lStart + 1, StringComparison.Ordinal);
            // If no later header follows, the rest of the transcript is this screen.
            return lEnd < 0 ? lRest.Substring(lStart) : lRest.Substring(lStart, lEnd - lStart);
        }

        [Fact]
        public void ACourseDownloadsShowsItsLegalInfoAndOpensItsPartsAndDocuments()
        {
            // A fresh folder makes the device start empty, so the course must be downloaded during
            // this run.
            string lData = AppRun.NewFolder();
            // The wait after the course tap gives the download time to finish before the screen is
            // printed, and each back returns one level up the module tree before the next branch
            // is opened. The final pull to refresh is the sync that sends the section view to the
            // server.
            string lScreens = AppRun.Host(m_server, lData, AppRun.Login("alice").Concat(new[]
            {
                "tap \"Cardiac Basics\"", "wait 5", "screen", "tap accept_btn", "wait 2", "screen",
                "tap \"Overview\"", "screen", "back",
                "tap \"Course Modules\"", "screen", "tap \"Anatomy\"", "tap \"Chambers\"", "screen", "tap \"Heart chambers handout\"", "screen", "back", "back",
                "tap \"Valves\"", "tap \"Valve diagram\"", "screen", "back", "back", "back",
                "tap \"Conduction\"", "tap \"Learning Material\"", "tap \"Conduction summary\"", "screen", "back", "back",
                "tap \"Pacemaker cells\"", "back", "screen", "back", "back", "tap activitydetail_swiperefresh", "wait 3",
            }).ToArray());

            // The first screen after the course tap is the legal info, which comes before the
            // course detail.
            string lLegal = ScreenAfter(lScreens, "tapped \"Cardiac Basics\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityLegalInfoView", lLegal);
            // In .NET, '.' does not match a newline, so the author and duration must appear on the
            // WebView's single printed line.
            Assert.Matches("WebView legalinfo_webview page \".*Author.*Dr. C. Heart.*Duration.*45 minutes", lLegal);
            Assert.Contains("Button accept_btn \"Accept and Continue\"", lLegal);
            string lDetail = ScreenAfter(lScreens, "tapped accept_btn");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityDetailView", lDetail);
            Assert.Contains("activity_title_tv \"Overview\"", lDetail);
            // The #2 suffix picks the second row that has the same view id on the screen.
            Assert.Contains("activity_title_tv#2 \"Course Modules\"", lDetail);
            string lOverview = ScreenAfter(lScreens, "tapped \"Overview\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityOverviewView", lOverview);
            Assert.Matches("WebView activityOverviewContentWV page \".*Overview.*A first tour of the heart's structure and its electrical system.", lOverview);
            string lModules = ScreenAfter(lScreens, "tapped \"Course Modules\"");
            Assert.Contains("module_title_tv \"Anatomy\"", lModules);
            Assert.Contains("module_title_tv#2 \"Conduction\"", lModules);
            // No screen command follows the Anatomy tap, so the first screen after the Chambers
            // tap lists that section's documents.
            Assert.Contains("document_title_tv \"Heart chambers handout\"", ScreenAfter(lScreens, "tapped \"Chambers\""));

            // The PDF opens in the viewer page of the app's assets, given the downloaded file.
            string lPdf = ScreenAfter(lScreens, "tapped \"Heart chambers handout\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.PDFWebView", lPdf);
            // Group 1 is the viewer's path inside the assets, and group 2 is the file passed in
            // its query string.
            Match lViewer = Regex.Match(lPdf, "page \"file:///android_asset/(.*)\\?file=(.*)\"");
            Assert.True(lViewer.Success, lPdf);
            // The viewer page must exist in the assets copied beside the test's build output.
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Assets", lViewer.Groups[1].Value)));
            // The PDF must lie in the device's Library folder, which shows that it was downloaded
            // rather than fetched from a URL.
            Assert.StartsWith(Path.Combine(lData, "Library"), lViewer.Groups[2].Value);
            // %PDF is the header every PDF file starts with, so this checks that the downloaded
            // content is real.
            Assert.StartsWith("%PDF", File.ReadAllText(lViewer.Groups[2].Value));

            Assert.StartsWith("activity MelviTec.DroidXCore.ImageModalView", ScreenAfter(lScreens, "tapped \"Valve diagram\""));
            string lPage = ScreenAfter(lScreens, "tapped \"Conduction summary\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.GenericWebView", lPage);
            // This page is loaded from the server's media URL and is not read from a local copy.
            Assert.Matches("WebView \\S+ page \"" + m_server.Url + "Media/Courses/1/conduction.html\"", lPage);
            // The section's text is read once shown, and the view reaches the server on the next sync.
            Assert.Matches("image \"icon_checkmark\"\n.*module_title_tv#2 \"Pacemaker cells\"", ScreenAfter(lScreens, "tapped \"Pacemaker cells\""));
            // Exactly one row means a single record of the section view on the server, and it
            // arrived through the pull to refresh that ends the commands.
            using var lStore = new SQLiteConnection(m_server.Database);
            Assert.Equal(1, lStore.ExecuteScalar<long>("SELECT COUNT(*) FROM LearningActivityAssetViewHistory h JOIN UserLearningActivity u ON u.UserLearningActivityID = h.UserLearningActivityID"
                + " WHERE u.UserID = 1 AND h.LearningActivityAssetID = 3"));
        }

        [Fact]
        public void ADownloadLeftForTheHomeScreenIsNotifiedAndTheCourseOpensOnReturnOrFromTheNotification()
        {
            // The home key comes as soon as the download screen shows (the tap answered at once, " &").
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice",
                "tap \"Cardiac Basics\" &", "home", "wait 3", "screen", "launcher", "screen", "back", "home", "notification 1", "screen", "back", "screen"));

            // The download ends in the background: its notification is posted.
            Assert.Contains("\nhome screen\nnotification 1 \"Cardiac Basics\" \"Your course has been downloaded.\"\n", After(lScreens, "pressed home"));
            // Back from the launcher, the download screen opens the course it held back.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityLegalInfoView", ScreenAfter(lScreens, "tapped the launcher icon"));
            // The notification's tap opens the course over the course list, and the notification is gone.
            string lFromNotification = ScreenAfter(lScreens, "tapped notification 1");
            // Opened from the notification, the course screen no longer lists that notification.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityLegalInfoView", lFromNotification);
            Assert.DoesNotContain("notification 1", lFromNotification);
            // The transcript is cut at the last back, because After would otherwise match the
            // first back of the run. This checks that the final back lands on the course list.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityCourseListView", ScreenAfter(lScreens.Substring(lScreens.LastIndexOf("pressed back")), "pressed back"));
        }

        [Fact]
        public void MediaFilesAndScormOpenInTheirViewersAndTheViewsAndProgressReachAnotherDevice()
        {
            // The folder is kept so that the unpacked SCORM files can be searched later.
            string lData = AppRun.NewFolder();
            // The transcript holds the stream dialog, each media and document viewer, and a posted
            // SCORM commit followed by a close. It ends with the list's pull to refresh, which
            // sends the views and the SCORM data to the server.
            string lScreens = AppRun.Host(m_server, lData, AppRun.Login("alice").Concat(new[]
            {
                "tap \"Heart Sounds and Rhythms\"", "screen", "press Stream", "wait 3", "screen",
                "tap \"Normal sinus rhythm\"", "screen", "tap playicon_iv", "screen", "back", "back", "tap \"Heart sounds S1 and S2\"", "screen", "tap \"icon_multimedia_circle_play\"", "back",
                "tap \"Pacing demonstration\"", "screen", "back", "tap \"Rhythm strip worksheet\"", "wait 1", "screen",
                "tap \"Rhythm reference card\"", "wait 1", "screen", "back",
                "tap \"Strip archive\"", "screen", "press OK", "tap \"Rhythm drill\"", "wait 2", "screen",
                "call scormBridge.postMessage " + s_scormPassed, "wait 1", "call scormBridge.postMessage {\"action\":\"CloseViewer\"}", "wait 2", "screen",
                "back", "tap activitylist_swiperefresh", "wait 3",
            }).ToArray());

            // The course offers to stream its media or download all 40 MB.
            Assert.Contains("dialog \"Download Option\" \"Download or stream Heart Sounds and Rhythms?\"", After(lScreens, "tapped \"Heart Sounds and Rhythms\""));
            // Seven items are unstarted before anything is opened, and this count is compared with
            // the other device's count below.
            Assert.Contains("SegmentItem - \"Not Started (7)\"", ScreenAfter(lScreens, "pressed Stream"));
            string lVideo = ScreenAfter(lScreens, "tapped \"Normal sinus rhythm\"");
            // A video first opens a detail page; the play icon then opens the modal player.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityDocumentDetailView", lVideo);
            Assert.Contains("document_caption_tv \"A P wave before every QRS, at 60 to 100 beats per minute.\"", lVideo);
            Assert.StartsWith("activity MelviTec.DroidXCore.VideoModalView", ScreenAfter(lScreens, "tapped playicon_iv"));
            string lAudio = ScreenAfter(lScreens, "tapped \"Heart sounds S1 and S2\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityDocumentDetailView", lAudio);
            Assert.Contains("OasisAudioView audioplayer_oavPlayer", lAudio);
            // This item skips the detail page and opens straight into the modal player.
            Assert.StartsWith("activity MelviTec.DroidXCore.VideoModalView", ScreenAfter(lScreens, "tapped \"Pacing demonstration\""));
            // The worksheet is fetched and goes to the device's viewer for its type; a zip is refused.
            Assert.Matches("intent android.intent.action.VIEW \"content://[^\"]*\\.docx\" \"application/vnd.openxmlformats-officedocument.wordprocessingml.document\"",
                After(lScreens, "tapped \"Rhythm strip worksheet\""));
            // A PDF that is not on the device is fetched for the viewer.
            string lPdfScreen = ScreenAfter(lScreens, "tapped \"Rhythm reference card\"");
            // The capture is the local path of the fetched PDF handed to the viewer.
            Match lPdf = Regex.Match(lPdfScreen, "page \"file:///android_asset/PdfWebView/web/viewer.html\\?file=(.*)\"");
            // Both checks sit in one assert so that a failure prints the screen.
            Assert.True(lPdfScreen.StartsWith("activity MelviTec.DroidXCore.PDFWebView") && lPdf.Success, lPdfScreen);
            // The fetched file is read from disk to confirm that it is a real PDF.
            Assert.StartsWith("%PDF", File.ReadAllText(lPdf.Groups[1].Value));
            // The OK typed next closes this dialog before the SCORM item is tapped.
            Assert.Contains("dialog \"Zip Download Not Supported\"", After(lScreens, "tapped \"Strip archive\""));
            // The SCORM package is fetched and unpacked, and the viewer page of the app's local web server shows it; the
            // page's commit of a passed lesson completes it.
            string lScorm = ScreenAfter(lScreens, "tapped \"Rhythm drill\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ScormViewer", lScorm);
            // The viewer is served by the app's own local web server, not by the test server.
            Assert.Contains("page \"http://127.0.0.1:8080/scorm/ScormViewer.html\"", lScorm);
            // The viewer page must exist in the assets copied beside the test's build output.
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Assets", "MainBundle", "WebPartResources", "ScormViewer.html")));
            // An index.html anywhere under the data folder shows that the package was unpacked.
            Assert.NotEmpty(Directory.GetFiles(lData, "index.html", SearchOption.AllDirectories));
            // The call answer is joined with idle so that the match lands where the viewer has
            // settled. The optional #n suffix allows the status row to carry a numbered id.
            Assert.Matches("document_title_tv#6 \"Rhythm drill\"\n.*document_viewstatus_tv(#\\d)? \"Completed\"", ScreenAfter(lScreens, "called scormBridge.postMessage\nidle"));

            // The time the audio played counts as its engagement time; the list's pull to refresh took it to the server.
            using (var lStore = new SQLiteConnection(m_server.Database))
            {
                // The check is above zero rather than a fixed value, because the seconds played
                // depend on the run's timing.
                Assert.True(lStore.ExecuteScalar<long>("SELECT EngagementTimeInSeconds FROM LearningActivityAssetViewHistory WHERE LearningActivityAssetID = 8") > 0);
                // The lesson's objective, with its id and status, and the interaction's objective went along.
                Assert.Equal("rhythm 1", lStore.ExecuteScalar<string>("SELECT ObjectiveIdentifier || ' ' || CAST(SCORMLessonStatusID AS INTEGER) FROM UserSCORMItemObjective"));
                // ExecuteScalar returns the first row's first column, and the interaction's
                // objective must carry the same id as the lesson's objective.
                Assert.Equal("rhythm", lStore.ExecuteScalar<string>("SELECT ObjectiveIdentifier FROM UserSCORMItemInteractionObjective"));
            }

            // After a sync (the list's pull to refresh) another device of the same user gets the views from the server;
            // completing the course there reaches the first.
            string lOther = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice").Concat(new[] { "tap \"Heart Sounds and Rhythms\"", "press Stream", "wait 3", "screen", "tap markAsCompleted_btn", "wait 3", "screen" }).ToArray());
            // The unstarted count drops from 7 on the first device to 1 here, on a device with a
            // fresh folder, so the views came from the server.
            string lList = ScreenAfter(lOther, "pressed Stream");
            Assert.Contains("SegmentItem - \"Not Started (1)\"", lList);
            // Listened is the audio item's status, which shows that the view history kept each
            // item's type.
            Assert.Contains("document_viewstatus_tv#2 \"Listened\"", lList);
            Assert.Matches("document_title_tv#6 \"Rhythm drill\"\n.*document_viewstatus_tv(#\\d)? \"Completed\"", lList);
            // Marking the course complete on this device is confirmed by a dialog.
            Assert.Contains("dialog \"Completed\"", After(lOther, "tapped markAsCompleted_btn"));
            // A third run with another fresh folder sees the completion only through the server.
            string lFirst = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice").Append("screen").ToArray());
            // The three wildcard lines skip the rows that are printed between a course's title and
            // its progress.
            Assert.Matches("course_title_tv(#\\d)? \"Heart Sounds and Rhythms\"\n.*\n.*\n.*course_progress_tv(#\\d)? \"1 of 1 completed\"", After(lFirst, "tapped okBtn"));
        }

        [Fact]
        public void ABundleOpensItsCoursesAndSettingsDeleteADownloadedOne()
        {
            // The folder is kept so that the deleted download can be checked for on disk.
            string lData = AppRun.NewFolder();
            string lScreens = AppRun.Host(m_server, lData, AppRun.Login("alice").Concat(new[]
            {
                "tap \"Cardiology Bundle\"", "wait 3", "screen", "tap \"Heart Failure Update\"", "wait 3", "screen", "back", "back",
                "menu home", "menu action_settings", "tap managedownload_btn", "screen", "swipe \"Heart Failure Update\" left", "screen",
            }).ToArray());

            string lBundle = ScreenAfter(lScreens, "tapped \"Cardiology Bundle\"");
            // A bundle opens a list of child courses instead of the course detail.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityChildContentListView", lBundle);
            Assert.Contains("course_title_tv \"Heart Failure Update\"", lBundle);
            Assert.Contains("course_title_tv#2 \"Patient Safety Refresher\"", lBundle);
            // A child course opens on its modules like a standalone course, and this opening
            // download is what appears in the settings list.
            Assert.Contains("module_title_tv \"Guidelines\"", ScreenAfter(lScreens, "tapped \"Heart Failure Update\""));
            string lDownloads = ScreenAfter(lScreens, "tapped managedownload_btn");
            Assert.StartsWith("activity MelviTec.DroidXCore.DownloadedActivityView", lDownloads);
            // The course downloaded from inside the bundle is listed on its own.
            Assert.Contains("course_title_tv \"Heart Failure Update\"", lDownloads);
            // After the left swipe the list has no course left.
            Assert.DoesNotContain("course_title_tv", ScreenAfter(lScreens, "swiped \"Heart Failure Update\" left"));
            // The delete removes the course's file from the data folder as well as from the list.
            Assert.Empty(Directory.GetFiles(lData, "Courses_4_guideline.pdf", SearchOption.AllDirectories));
        }

        [Fact]
        public void GatesKeepCoursesClosed()
        {
            // Each gated course answers with a dialog, and the OK after it closes that dialog
            // before the next tap.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("bob").Concat(new[]
            {
                "tap \"Legacy Rhythm Simulator\"", "screen", "press OK", "tap \"Retired Protocols\"", "screen", "press OK",
                "tap \"Coming Soon: Pacing\"", "screen", "press OK", "tap \"Cardiology Bundle\"", "screen", "press OK", "wait 1", "screen",
            }).ToArray());

            // This gate rejects the course for the app's version.
            Assert.Contains("dialog \"Some selected courses are not compatible with this version\" \"Legacy Rhythm Simulator is not compatible with this version of the app.\"",
                After(lScreens, "tapped \"Legacy Rhythm Simulator\""));
            // These gates are date based: one course has expired and another is not yet available.
            Assert.Contains("dialog \"Access Restricted\" \"This course expired on Jan 1, 2024\"", After(lScreens, "tapped \"Retired Protocols\""));
            Assert.Contains("dialog \"Access Restricted\" \"Available on Jan 1, 2099\"", After(lScreens, "tapped \"Coming Soon: Pacing\""));
            // ELMETOR sells nothing in the app: a course bob has not bought stays closed, and the list stays.
            Assert.Contains("dialog \"Purchase Required\" \"A purchase is required.\"", After(lScreens, "tapped \"Cardiology Bundle\""));
            // In the commands only the last OK is followed by a wait, so joining idle makes the
            // match land at the end of the run.
            string lLast = After(lScreens, "pressed OK\nidle");
            // Status lines are skipped to reach the first screen, which must still be the course
            // list.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityCourseListView", lLast.Substring(lLast.IndexOf("activity ")));
            // No dialog is left open once the purchase prompt is dismissed.
            Assert.DoesNotContain("dialog", lLast);
        }

        [Fact]
        public void APrerequisiteOpensTheCourseItWaitsOnAndFinishingThatUnlocksTheNextPart()
        {
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice").Concat(new[]
            {
                "tap \"Arrhythmia Pathway\"", "wait 3", "screen", "tap \"Before you start\"", "screen",
                "tap \"Arrhythmia Pathway - Recognition\"", "wait 3", "screen", "back", "wait 1", "back", "wait 1", "screen", "back", "wait 1", "screen",
                "tap \"Arrhythmia Pathway\"", "wait 1", "tap \"Management\"", "wait 3", "back", "wait 1", "back", "wait 1", "screen", "back", "wait 3",
                "launcher", "tap \"Rhythm Pathway\"", "wait 3", "tap \"Before you start\"", "tap \"Rhythm Pathway - Orientation\"", "wait 3", "back", "wait 1", "screen",
            }).ToArray());

            // The first screen after the pathway tap shows its parts, with the third one locked.
            string lParts = ScreenAfter(lScreens, "tapped \"Arrhythmia Pathway\"");
            // The two wildcard lines skip the rows between the part's title and its action.
            Assert.Matches("activity_title_tv#3 \"Management\"\n.*\n.*activity_action_tv#3 \"Locked\"", lParts);
            string lPrerequisite = ScreenAfter(lScreens, "tapped \"Before you start\"");
            // The part's prerequisite opens a dedicated view that links the course it waits on.
            Assert.StartsWith("activity MelviTec.DroidXCore.PrerequisiteDetailView", lPrerequisite);
            Assert.Contains("\"Finish the recognition part first.\"", lPrerequisite);
            // The linked course is unstarted here because it has not been opened yet.
            Assert.Matches("\"Arrhythmia Pathway - Recognition\"\n.*\"0% Completed\"", lPrerequisite);
            // Tapping the linked course downloads and opens it, and its first document's text is
            // shown.
            Assert.Contains("document_content_tv \"A QRS under 120 ms is narrow: the rhythm starts above the ventricles.\"", ScreenAfter(lScreens, "tapped \"Arrhythmia Pathway - Recognition\""));
            // The first place where two backs are each followed by idle is the return after
            // viewing the linked course, where Management has unlocked to Start.
            Assert.Matches("activity_title_tv#3 \"Management\"\n.*\n.*activity_action_tv#3 \"Start\"", ScreenAfter(lScreens, "pressed back\nidle\npressed back\nidle"));
            // The pathway has two parts: it is completed only once both are.
            string lOnePart = lScreens.Substring(0, lScreens.IndexOf("tapped \"Management\""));
            Assert.Matches("course_title_tv(#\\d)? \"Arrhythmia Pathway\"\n.*\n.*\n.*course_progress_tv(#\\d)? \"1 of 2 completed\"\n.*course_status_tv(#\\d)? \"Continue\"",
                lOnePart.Substring(lOnePart.LastIndexOf("activity ")));
            // After the second part is finished, the list shows two of two and Review in place of
            // Continue.
            Assert.Matches("course_title_tv(#\\d)? \"Arrhythmia Pathway\"\n.*\n.*\n.*course_progress_tv(#\\d)? \"2 of 2 completed\"\n.*course_status_tv(#\\d)? \"Review\"",
                ScreenAfter(lScreens, "tapped \"Management\""));
            using var lStore = new SQLiteConnection(m_server.Database);
            // Exactly one row has a completion time, so finishing both parts stamped the pathway's
            // completion once on the server.
            Assert.Equal(1, lStore.ExecuteScalar<long>("SELECT COUNT(*) FROM UserLearningActivity WHERE UserID = 1 AND LearningActivityID = 10 AND ActivityCompletionTime IS NOT NULL"));
            // A prerequisite without content, once downloaded, shows no progress on the screen it was opened from.
            Assert.Matches("\"Rhythm Pathway - Orientation\"\n.*\"0% Completed\"", ScreenAfter(lScreens, "tapped \"Rhythm Pathway - Orientation\"\nidle\npressed back"));
        }

        [Fact]
        public void ATimePrerequisiteOfADayOrMoreShowsAllItsHours()
        {
            // dave's pacing pathway asks for 1500 minutes in its first part before its second opens.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("dave", "tap \"Pacing Pathway\"", "wait 3", "tap \"Before you start\"", "screen"));

            // The screen checked is the prerequisite view of the pathway's locked part.
            string lPrerequisite = ScreenAfter(lScreens, "tapped \"Before you start\"");
            // 1500 minutes divided by 60 gives 25, so the requirement shows as 25h and does not
            // wrap into days.
            Assert.Contains("\"Requires 25h\"", lPrerequisite);
            // The " +" accepts any run of spaces between the hours and the word Remaining.
            Assert.Matches("\"25h +Remaining\"", lPrerequisite);
        }
    }
}
