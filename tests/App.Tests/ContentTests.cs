using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Opening a course and its content, run as a user runs them: download, legal info, the course's parts, its
    /// documents in their viewers, the progress that reaches another device, the downloads kept, and the gates.
    /// </summary>
    public class ContentTests : IClassFixture<ServerFixture>
    {
        private static readonly string[] s_alice = { "type loginForm_ETUsername alice", "type loginForm_ETPassword alice-pass", "tap loginForm_BtnLogin", "wait 3", "tap okBtn" };

        private static readonly string[] s_bob = { "type loginForm_ETUsername bob", "type loginForm_ETPassword bob-pass", "tap loginForm_BtnLogin", "wait 3", "tap okBtn" };

        private readonly ServerFixture m_server;

        public ContentTests(ServerFixture aServer)
        {
            m_server = aServer;
        }

        // The screens printed after the given command's answer.
        private static string After(string aScreens, string aAnswer)
        {
            int lAt = aScreens.IndexOf(aAnswer + "\n", StringComparison.Ordinal);
            Assert.True(lAt >= 0, "no \"" + aAnswer + "\" in:\n" + aScreens);
            return aScreens.Substring(lAt + aAnswer.Length);
        }

        // The first screen printed after the given command's answer.
        private static string ScreenAfter(string aScreens, string aAnswer)
        {
            string lRest = After(aScreens, aAnswer);
            int lStart = lRest.IndexOf("activity ", StringComparison.Ordinal);
            int lEnd = lRest.IndexOf("\nactivity ", lStart + 1, StringComparison.Ordinal);
            return lEnd < 0 ? lRest.Substring(lStart) : lRest.Substring(lStart, lEnd - lStart);
        }

        [Fact]
        public void ACourseDownloadsShowsItsLegalInfoAndOpensItsPartsAndDocuments()
        {
            string lData = AppRun.NewFolder();
            string lScreens = AppRun.Host(m_server, lData, s_alice.Concat(new[]
            {
                "tap \"Cardiac Basics\"", "wait 5", "screen", "tap accept_btn", "wait 2", "screen",
                "tap \"Overview\"", "screen", "back",
                "tap \"Course Modules\"", "screen", "tap \"Anatomy\"", "tap \"Chambers\"", "screen", "tap \"Heart chambers handout\"", "screen", "back", "back",
                "tap \"Valves\"", "tap \"Valve diagram\"", "screen", "back", "back", "back",
                "tap \"Conduction\"", "tap \"Learning Material\"", "tap \"Conduction summary\"", "screen",
            }).ToArray());

            string lLegal = ScreenAfter(lScreens, "tapped \"Cardiac Basics\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityLegalInfoView", lLegal);
            Assert.Contains("<h3>Author</h3> </div><div class=\"contentDiv\"><p>Dr. C. Heart</p>", lLegal);
            Assert.Contains("Button accept_btn \"Accept and Continue\"", lLegal);
            string lDetail = ScreenAfter(lScreens, "tapped accept_btn");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityDetailView", lDetail);
            Assert.Contains("activity_title_tv \"Overview\"", lDetail);
            Assert.Contains("activity_title_tv#2 \"Course Modules\"", lDetail);
            string lOverview = ScreenAfter(lScreens, "tapped \"Overview\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityOverviewView", lOverview);
            Assert.Contains("<h3>Overview</h3>A first tour of the heart's structure and its electrical system.", lOverview);
            string lModules = ScreenAfter(lScreens, "tapped \"Course Modules\"");
            Assert.Contains("module_title_tv \"Anatomy\"", lModules);
            Assert.Contains("module_title_tv#2 \"Conduction\"", lModules);
            Assert.Contains("document_title_tv \"Heart chambers handout\"", ScreenAfter(lScreens, "tapped \"Chambers\""));

            // The PDF opens in the viewer page of the app's assets, given the downloaded file.
            string lPdf = ScreenAfter(lScreens, "tapped \"Heart chambers handout\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.PDFWebView", lPdf);
            Match lViewer = Regex.Match(lPdf, "page \"file:///android_asset/(.*)\\?file=(.*)\"");
            Assert.True(lViewer.Success, lPdf);
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Assets", lViewer.Groups[1].Value)));
            Assert.StartsWith(Path.Combine(lData, "Library"), lViewer.Groups[2].Value);
            Assert.StartsWith("%PDF", File.ReadAllText(lViewer.Groups[2].Value));

            Assert.StartsWith("activity MelviTec.DroidXCore.ImageModalView", ScreenAfter(lScreens, "tapped \"Valve diagram\""));
            string lPage = ScreenAfter(lScreens, "tapped \"Conduction summary\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.GenericWebView", lPage);
            Assert.Contains("WebView - page \"" + m_server.Url + "Media/Courses/1/conduction.html\"", lPage);
        }
    }
}
