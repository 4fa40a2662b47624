/*
 * Drives the app through the host with scripted actions and checks the text the host answers with.
 * Each test builds a list of action strings, and AppRun.Host runs them against a ServerFixture and
 * a data folder and returns the screens as one string. After cuts out what followed one answer
 * line, and Shows matches one view on it. ExamTests covers an assessment's start, review,
 * feedback, submission and report, a time-released question opened by a push, and the
 * minimum-score refusal with its resets. EvaluationAndQuizTests covers a course evaluation with
 * its credit claim, a practice quiz, a timed post-test and the tablet layout. Some tests run the
 * host twice on one data folder, so the second run starts from what the first left on the device.
 */
using System.Linq;
using System.Text.RegularExpressions;
using SQLite;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The assessment course, run as a user runs it: start, answer, submit, the report; a failing score
    /// refused until the resets run out, then the failed exam reset.
    /// </summary>
    public class ExamTests : IClassFixture<ServerFixture>
    {
        // The rhythm questions' options as the question screen shows them (A is right for 1 and 5, B for 2 and 3, C for 4).
        private static readonly string[] s_rightAnswers = { "tap \"A. Atrial flutter with 2:1 block\"", "tap \"B. Atrial fibrillation\"", "tap \"B. Mobitz I\"", "tap \"C. Left anterior descending artery\"", "tap \"A. Inferior\"" };
        /// <summary>
        /// Wrong answers to questions 1, 2 and 3 in that order. Followed by s_rightAnswers.Skip(3),
        /// they answer two of the five questions right, the 40% the refusal test expects.
        /// </summary>
        private static readonly string[] s_threeWrongAnswers = { "tap \"B. Sinus tachycardia\"", "tap \"A. Multifocal atrial tachycardia\"", "tap \"A. First-degree block\"" };

        /// <summary>
        /// The class fixture's server, which xUnit gives to every test of the class; the push test
        /// that opens a question creates a server of its own instead.
        /// </summary>
        private readonly ServerFixture m_server;

        public ExamTests(ServerFixture aServer)
        {
            m_server = aServer;
        }

        // The screen lists a view of that type (named by an id, a generated id's number or "-") reading so.
        internal static void Shows(string aScreen, string aView, string aShown)
        {
            // The pattern is two spaces, the view type, one non-space token, a space and the
            // escaped text. So "TextView" with "\"Claimed\"" matches "  TextView - \"Claimed\"".
            // aView goes in unescaped and is read as regex text. The shown text is matched
            // literally, and anything may follow it on the line unless aShown ends in a newline.
            Assert.Matches(new Regex("  " + aView + " \\S+ " + Regex.Escape(aShown)), aScreen);
        }

        // What the host answered after the first line that reads aMarker, up to its answer to the next action.
        internal static string After(string aScreens, string aMarker)
        {
            // The marker is searched with its newline, so "tapped \"Question 1\"" cannot match
            // "tapped \"Question 10\"". Only the first occurrence is used, so tests pass a
            // Substring of the screens to reach a later one.
            int lIndex = aScreens.IndexOf(aMarker + "\n");
            Assert.True(lIndex >= 0, "no \"" + aMarker + "\" in:\n" + aScreens);
            // Adding one skips the marker's newline, so the result begins with the answer's first
            // line, for example "activity ...".
            string lAfter = aScreens.Substring(lIndex + aMarker.Length + 1);
            // The answer ends where the next action's echo begins: at the earliest of the five
            // echo prefixes, each with its leading newline. If none follows, DefaultIfEmpty makes
            // the end the text's length and all the rest is returned. For "tapped X\nactivity A\n
            // Button b\ntapped Y\n" and the marker "tapped X", the result is "activity A\n  Button
            // b".
            int lNext = new[] { "\ntapped ", "\npressed ", "\nchose ", "\ntyped ", "\nswiped " }.Select(x => lAfter.IndexOf(x)).Where(x => x >= 0).DefaultIfEmpty(lAfter.Length).Min();
            return lAfter.Substring(0, lNext);
        }

        [Fact]
        public void AnAssessmentIsTakenSubmittedAndReported()
        {
            // One run covers the course and its legal screen, the question list left by its back
            // arrow, question 1 and its strip image, and the feedback form, submitted first with
            // no reason and then with Other and a note. Then come all five right answers, with a
            // bookmark taken after the first, the review, the submission, the Bookmarks list, the
            // report, and a review after submitting.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice").Concat(new[]
            {
                "tap \"ECG Rhythm Assessment\"", "tap accept_btn", "tap \"Got It\"", "screen",
                "tap \"button_image_start\"", "screen", "tap \"abc_ic_ab_back_material\"", "screen", "tap \"button_image_start\"", "tap \"Question 1\"", "screen",
                "tap \"Questions_flutter-strip\"", "screen", "back",
                "menu Feedback", "tap \"Submit\"", "screen", "press OK", "tap \"Other\"", "type \"\" The strip is small", "back", "tap \"Submit\"", "screen", "press OK",
                s_rightAnswers[0], "menu Bookmark",
            }).Concat(s_rightAnswers.Skip(1)).Concat(new[]
            {
                "tap \"Got It\"", "tap \"button_image_review\"", "screen", "tap \"Question 1\"", "screen", "back", "back",
                "tap \"button_image_submit\"", "screen", "press OK", "tap \"Bookmarks\"", "screen", "tap \"button_image_report\"", "screen",
                "back", "tap \"button_image_review\"", "screen",
            }).ToArray());

            // "Got It" is tapped again before the review; this first match is the one after
            // accept_btn, on the course's detail screen.
            string lDetail = After(lScreens, "tapped \"Got It\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityAssessmentDetailView", lDetail);
            Assert.Contains("TextView detail_value_tv \"Answered 0 of 5 Questions\"", lDetail);
            Assert.StartsWith("activity MelviTec.DroidXCore.ExamQuestionListActivity_Phone", After(lScreens, "tapped \"button_image_start\""));
            // The list's back arrow leads back to the course.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityAssessmentDetailView", After(lScreens, "tapped \"abc_ic_ab_back_material\""));
            // The first Question 1 tap is the one from the question list before any answer; the
            // taps in the review come later.
            string lQuestion = After(lScreens, "tapped \"Question 1\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ExamQuestionDetailActivity_Phone", lQuestion);
            Assert.Contains("page \"What is the rhythm?\"", lQuestion);
            // Besides its answers, the question lists the fourth option, which no answer in this
            // run taps.
            Shows(lQuestion, "TextView", "\"D. Ventricular tachycardia\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ImageModalView", After(lScreens, "tapped \"Questions_flutter-strip\""));
            // Submit with no reason picked asks for one.
            Assert.Contains("dialog \"Feedback Required\" \"Please select the question issue before submitting.\"", After(lScreens, "tapped \"Submit\""));
            // Cutting the text at the Other tap makes After find the second Submit, the one made
            // after a reason was picked and a note typed.
            Assert.Contains("dialog \"Feedback Sent\"", After(lScreens.Substring(lScreens.IndexOf("tapped \"Other\"")), "tapped \"Submit\""));
            // Examination mode marks nothing before the exam is submitted, and marks the answers after.
            string lReview = lScreens.Substring(lScreens.IndexOf("tapped \"button_image_review\""));
            // The review list and question 1 opened from it, both before submission, are joined
            // and checked together; lReview starts at the first review, so this Question 1 tap is
            // the review's.
            string lUnsubmitted = After(lReview, "tapped \"button_image_review\"") + After(lReview, "tapped \"Question 1\"");
            Assert.DoesNotContain("icon_yes", lUnsubmitted);
            Assert.DoesNotContain("Commentary", lUnsubmitted);
            // The last review tap follows the submission, so its screens carry the answer marks.
            Assert.Contains("image \"icon_yes\"", lScreens.Substring(lScreens.LastIndexOf("tapped \"button_image_review\"")));
            string lSubmitted = After(lScreens, "tapped \"button_image_submit\"");
            // Five right answers of five give 100%.
            Assert.Contains("dialog \"Exam submitted successfully\" \"You passed with a score of 100%.\"", lSubmitted);
            Assert.Contains("TextView detail_value_tv \"Answered Correctly 5 of 5 Questions\"", lSubmitted);
            // The bookmark was taken after the first answer was tapped, and the list is expected
            // to hold Question 2.
            Assert.Contains("TextView assessment_title_tv \"Question 2\"", After(lScreens, "tapped \"Bookmarks\""));
            string lReport = After(lScreens, "tapped \"button_image_report\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ExamReportView", lReport);
            Assert.Contains("TextView yourscore_tv \"Your Score\"", lReport);
            Assert.Contains("TextView category_tv#2 \"Arrhythmias\"", lReport);
            // The pattern accepts a point or a comma before the zeros, and an optional space
            // before the percent sign, so either decimal separator passes. The second category's
            // three questions were all answered right.
            Assert.Matches("participant_statistic_tv#2 \"You got 3 of 3 questions correct and your score is 100[.,]0+ ?% out of 100%\"", lReport);

            // carol's started assessment has no user exam yet: one question, and the exam generated for it opens.
            string lCarol = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("carol", "tap \"ECG Rhythm Assessment\"", "screen", "press Yes", "wait 3", "screen",
                "tap accept_btn", "tap \"Got It\"", "screen"));
            // With a fresh data folder, the course tap first asks to download configuration data;
            // Yes and a three-second wait get past it.
            Assert.Contains("dialog \"Information\" \"We need to download configuration data", After(lCarol, "tapped \"ECG Rhythm Assessment\""));
            string lOpened = After(lCarol, "pressed Yes");
            Assert.Contains("activity MelviTec.DroidXCore.ActivityLegalInfoView", lOpened);
            // Once the download ends and the legal screen opens, no dialog is left on it.
            Assert.DoesNotContain("dialog", lOpened);
            Assert.Contains("TextView detail_value_tv \"Answered 0 of 5 Questions\"", After(lCarol, "tapped \"Got It\""));
        }

        // The server releases a user's time-released question: the push command with the data its devices are sent.
        private static string Release(ServerFixture aServer, int aUserQuestionID)
        {
            // Both the response and its body are awaited with .Result, so the push line is
            // complete before the host is started with it.
            using var lClient = new System.Net.Http.HttpClient();
            // The POST has no body; the user question id is the last segment of the TimeRelease
            // path.
            string lData = lClient.PostAsync(aServer.Url + "TimeRelease/" + aUserQuestionID, null).Result.Content.ReadAsStringAsync().Result;
            // Each property of the returned JSON object becomes name=value, read with GetString,
            // so each value has to be a JSON string. The pairs are joined by spaces after "push ".
            // The host takes the line as an action and answers with "opened the " plus the line,
            // which the push tests use as their marker.
            return "push " + string.Join(" ", System.Text.Json.JsonDocument.Parse(lData).RootElement.EnumerateObject().Select(x => x.Name + "=" + x.Value.GetString()));
        }

        [Fact]
        public void APushOpensTheQuestionItReleasedInADownloadedExamOverItsCourse()
        {
            // This server and data folder are used by both host runs of the test; the release
            // below changes this server, not the shared one.
            using var lServer = new ServerFixture();
            string lData = AppRun.NewFolder();
            // First run: the course's exam is downloaded, and question 2 is still locked until its
            // release date.
            string lLocked = AppRun.Host(lServer, lData, AppRun.Login("dave", "tap \"Weekly Rhythm Challenge\"", "tap \"Got It\"", "tap \"button_image_start\"", "tap \"Question 2\"", "screen"));
            Shows(After(lLocked, "tapped \"Question 2\""), "TextView", "\"This question is available on Jan 5, 2099.\"");

            // The release unlocks user question 2 on the server and returns the data the device is
            // pushed.
            string lPush = Release(lServer, 2);
            // Second run on the same data folder: home puts the app in the background before the
            // push is opened. The two backs then lead from the question to the course, and from
            // the course to the course list.
            string lScreens = AppRun.Host(lServer, lData, "home", lPush, "screen", "back", "screen", "back", "screen");
            string lQuestion = After(lScreens, "opened the " + lPush);
            Assert.StartsWith("activity MelviTec.DroidXCore.ExamQuestionDetailActivity_Phone", lQuestion);
            Assert.Contains("page \"Which wall is affected?\"", lQuestion);
            Shows(lQuestion, "TextView", "\"A. Inferior\"");
            // Under it, the exam's course and the course list.
            Assert.Contains("activity_title_iv \"Weekly Rhythm Challenge\"", After(lScreens, "pressed back"));
            // LastIndexOf finds the second back; skipping its echo and newline leaves the screen
            // that starts right after it.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityCourseListView", lScreens.Substring(lScreens.LastIndexOf("pressed back") + "pressed back\n".Length));
        }

        [Fact]
        public void APushForAnExamNotDownloadedOffersItsDownloadThenOpensTheReleasedQuestion()
        {
            // The release is made before this device logs in, so the exam it names has not been
            // downloaded yet.
            string lPush = Release(m_server, 2);
            // The unread-message pop-up is left open: the push replaces the whole task.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), "type loginForm_ETUsername dave", "type loginForm_ETPassword dave-pass", "tap loginForm_BtnLogin", "wait 3", "screen", "home", lPush, "screen", "tap downloadBtn", "wait 3", "screen");

            Assert.Contains("messageTitleTV \"New Message\"", After(lScreens, "tapped loginForm_BtnLogin"));
            Assert.DoesNotContain("Uh-oh", lScreens);
            // The push opens an offer to download the exam's course, and its download button leads
            // straight to the released question.
            string lOffer = After(lScreens, "opened the " + lPush);
            Assert.StartsWith("activity MelviTec.DroidXCore.NotificationDetailView", lOffer);
            Assert.Contains("Toolbar toolbar \"Download Course\"", lOffer);
            Assert.Contains("TextView activityTitleTV \"Weekly Rhythm Challenge\"", lOffer);
            string lQuestion = After(lScreens, "tapped downloadBtn");
            Assert.Contains("activity MelviTec.DroidXCore.ExamQuestionDetailActivity_Phone", lQuestion);
            Assert.Contains("page \"Which wall is affected?\"", lQuestion);
        }

        [Fact]
        public void AFailingScoreIsRefusedUntilTheResetsRunOutThenTheFailedExamResets()
        {
            // Question 1 is tapped from the list, and questions 1 to 3 are then answered wrongly
            // again, each time after a reset.
            string[] lAnswerWrongAgain = new[] { "tap \"Question 1\"" }.Concat(s_threeWrongAnswers).ToArray();
            string lData = AppRun.NewFolder();
            // First run: three wrong answers and two right ones, 2 of 5 or 40%, below the passing
            // score of 60 the refusal names.
            string lRefused = After(AppRun.Host(m_server, lData, AppRun.Login("bob").Concat(new[]
            {
                "tap \"ECG Rhythm Assessment\"", "tap accept_btn", "tap \"Got It\"", "tap \"button_image_start\"", "tap \"Question 1\"",
            }).Concat(s_threeWrongAnswers).Concat(s_rightAnswers.Skip(3)).Concat(new[] { "tap \"Got It\"", "tap \"button_image_submit\"", "screen" }).ToArray()),
                "tapped \"button_image_submit\"");
            // A second start: the refused exam is still complete (all answered), so Submit is enabled.
            string lScreens = AppRun.Host(m_server, lData, new[]
            {
                "tap \"ECG Rhythm Assessment\"", "screen", "tap \"button_image_submit\"", "tap reset_btn", "screen", "press OK",
            }.Concat(lAnswerWrongAgain).Concat(new[] { "tap \"button_image_submit\"", "tap reset_btn", "press OK" }).Concat(lAnswerWrongAgain).Concat(new[]
            {
                "tap \"button_image_submit\"", "screen", "press OK", "tap \"button_image_reset\"", "screen",
            }).ToArray());

            // In the first run, the submission led to the refusal screen.
            Assert.StartsWith("activity MelviTec.DroidXCore.MinimumScoreWarningView", lRefused);
            Assert.Contains("is 40.000%; the passing score is 60.", lRefused);
            // The trailing newline in the expected text means nothing, not even checked, follows
            // the submit item's image on its line.
            Shows(After(lScreens, "tapped \"ECG Rhythm Assessment\""), "SegmentItem", "image \"button_image_submit\"\n");
            // This is the first reset_btn tap. The refusal screen offers the reset, which leads
            // back to the question list.
            string lReset = After(lScreens, "tapped reset_btn");
            Assert.StartsWith("activity MelviTec.DroidXCore.ExamQuestionListActivity_Phone", lReset);
            Assert.Contains("dialog \"Reset Successful\"", lReset);
            // After two resets from the refusal screen, the third failing submission is reported
            // as failed, with no refusal screen.
            string lFailed = lScreens.Substring(lScreens.LastIndexOf("tapped \"button_image_submit\""));
            Assert.Contains("dialog \"Exam Failed\" \"You did not pass this exam.\"", lFailed);
            Assert.DoesNotContain("MinimumScoreWarningView", lFailed);
            // Resetting the failed exam brings the Start item back on the course.
            string lResetAfterFailing = After(lScreens, "tapped \"button_image_reset\"");
            Assert.Contains("dialog \"Reset Successful\"", lResetAfterFailing);
            Shows(lResetAfterFailing, "SegmentItem", "image \"button_image_start\"");
        }
    }

    /// <summary>
    /// A course's evaluation and the credit claimed after it, practice quizzes built in the wizard, a
    /// post-test submitted from its summary screen, and the assessment's questions on a tablet.
    /// </summary>
    public class EvaluationAndQuizTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture m_server;

        public EvaluationAndQuizTests(ServerFixture aServer)
        {
            m_server = aServer;
        }

        [Fact]
        public void ACourseEvaluationIsFilledInAndTheCreditClaimed()
        {
            // The run opens the course's first activity and its module and returns. Then comes the
            // evaluation: its intro, and a form answered in part with a choice, a note, the seek
            // bar at 3 and the date picker confirmed with Done. The form is left with back and
            // reopened before Submit. After a pull to refresh, the credit claim is made with one
            // tap on the left chevron before Claim.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice").Concat(new[]
            {
                "tap \"Patient Safety Refresher\"", "tap activity_title_tv", "tap module_title_tv", "back", "back",
                "tap activity_title_tv#2", "screen", "tap gotoEvaluation_btn", "screen", "tap \"Very useful\"", "type edittext_answer More case studies", "back", "type SeekBar 3",
                "tap date_edittext_answer", "press Done", "press Cancel", "back", "back", "tap activity_title_tv#2", "tap gotoEvaluation_btn",
                "tap submitEvaluation_btn", "screen", "press OK", "tap activitydetail_swiperefresh", "wait 3", "screen",
                "tap activity_creditclaim_btn", "screen", "tap \"icon_chevron_left\"", "tap \"Claim\"", "screen",
            }).ToArray());

            // This After is the local function at the end of the method, bound to this run's
            // screens.
            string lIntro = After("tapped activity_title_tv#2");
            Assert.StartsWith("activity MelviTec.DroidXCore.EvaluationIntroView", lIntro);
            Assert.Contains("Button gotoEvaluation_btn \"Get Started\"", lIntro);
            string lForm = After("tapped gotoEvaluation_btn");
            Assert.StartsWith("activity MelviTec.DroidXCore.EvaluationView", lForm);
            Assert.Contains("TextView instructure_question_tv#2 \"Question 2 (Optional)\"", lForm);
            // The required date, answered before leaving the form, still counts when it is opened again.
            Assert.Contains("dialog \"Evaluation Submitted\" \"Your response has been recorded.\"", After("tapped submitEvaluation_btn"));
            // The connection is opened on the server's database and stays open for both queries
            // below.
            using var lStore = new SQLiteConnection(m_server.Database);
            // The matrix row's seek bar at 3 of 3 is its third column, "Good" (matrix item 3).
            Assert.Equal(3, lStore.ExecuteScalar<long>("SELECT EvalQuestionMatrixItemID FROM EvaluationResponse WHERE EvaluationQuestionID = 3"));
            // The server's completion (and the credit it offers) reaches the course on its next sync.
            Assert.Contains("Button activity_creditclaim_btn \"Claim Credit\"", After("tapped activitydetail_swiperefresh"));
            string lCredit = After("tapped activity_creditclaim_btn");
            Assert.StartsWith("activity MelviTec.DroidXCore.RequestCreditView", lCredit);
            // The maximum is 0.5 credits; the claim made after one tap on the left chevron is
            // expected at 0.25, on screen and in the server's credit request of type 2.
            ExamTests.Shows(lCredit, "TextView", "\"Maximum 0.5 credits\"");
            string lClaimed = After("tapped \"Claim\"");
            ExamTests.Shows(lClaimed, "TextView", "\"Claimed\"");
            ExamTests.Shows(lClaimed, "TextView", "\"0.25\"");
            Assert.Equal(0.25, lStore.ExecuteScalar<double>("SELECT RequestedCreditAmount FROM CreditRequest WHERE CreditTypeID = 2"));
            Assert.Contains("dialog \"Request Successful\"", lClaimed);

            // The local function is declared after its uses, which C# allows; it captures
            // lScreens, so the calls above pass only the marker.
            string After(string aMarker)
            {
                return ExamTests.After(lScreens, aMarker);
            }
        }

        [Fact]
        public void APracticeQuizIsBuiltInLearningModeAnsweredListedAndDiscarded()
        {
            // Learning mode is confirmed. The wizard then sets the mode, category and question
            // count, sets a 1:30 time limit and switches it off, and goes back three pages and
            // forward three. It sets the limit again, generates the quiz, and answers and checks
            // question 1. Last come a swipe each way, leaving the quiz, the quiz list and deleting
            // the quiz.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice").Concat(new[]
            {
                "tap \"ECG Practice\"", "screen", "tap learning_btn", "press Yes", "screen",
                "tap \"Study Mode\"", "tap nexticon_iv", "tap \"Cardiology\"", "tap nexticon_iv", "tap nexticon_iv", "type \"5\" 12345678901", "screen", "tap nexticon_iv", "screen",
                "tap \"Set Time Limit\"", "type NumberPicker 1", "type NumberPicker#2 30", "tap \"No Time Limit\"",
                "tap previcon_iv", "tap previcon_iv", "tap previcon_iv", "tap nexticon_iv", "tap nexticon_iv", "tap nexticon_iv", "tap \"Set Time Limit\"", "screen", "tap nexticon_iv", "screen",
                "tap generatequiz_btn", "tap \"Question 1\"", "tap \"A. Atrial flutter with 2:1 block\"", "tap \"Check Answer\"", "screen",
                "swipe \"A. Atrial flutter with 2:1 block\" left", "screen", "swipe \"B. Atrial fibrillation\" right", "screen", "back", "back",
                "tap \"ECG Practice\"", "screen", "tap quiz_title_tv", "menu Delete", "press Yes", "screen",
            }).ToArray());

            string lModes = ExamTests.After(lScreens, "tapped \"ECG Practice\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.GenerateNewExamView", lModes);
            Assert.Contains("Button learning_btn \"Start Learning Mode\"", lModes);
            Assert.StartsWith("activity MelviTec.DroidXCore.CreateQuizView", ExamTests.After(lScreens, "pressed Yes"));
            // A count too large for a number is taken down to the questions available.
            ExamTests.Shows(ExamTests.After(lScreens, "typed into \"5\""), "EditText", "\"5\"");
            // The text is cut at the typing, so the first nexticon tap after it, the one that
            // leads to the timer page, is found.
            string lTimer = ExamTests.After(lScreens.Substring(lScreens.IndexOf("typed into \"5\"")), "tapped nexticon_iv");
            ExamTests.Shows(lTimer, "TextView", "\"Set Timer Option\"");
            ExamTests.Shows(lTimer, "SegmentItem", "\"No Time Limit\" checked");
            // The limit switched off, the page rebuilt and the limit on again: the pickers show the time kept.
            string lTimeKept = ExamTests.After(lScreens.Substring(lScreens.LastIndexOf("tapped \"Set Time Limit\"")), "tapped \"Set Time Limit\"");
            ExamTests.Shows(lTimeKept, "NumberPicker", "\"1\"");
            ExamTests.Shows(lTimeKept, "NumberPicker", "\"30\"");
            // The last nexticon tap leads to the summary. The quiz is named after its category
            // with a number, and a limit of 1 hour and 30 minutes shows as 90 minutes.
            string lReview = ExamTests.After(lScreens.Substring(lScreens.LastIndexOf("tapped nexticon_iv")), "tapped nexticon_iv");
            ExamTests.Shows(lReview, "EditText", "\"Cardiology - 1\"");
            ExamTests.Shows(lReview, "TextView", "\"Study Mode\"");
            ExamTests.Shows(lReview, "TextView", "\"90 Minutes\"");
            string lChecked = ExamTests.After(lScreens, "tapped \"Check Answer\"");
            ExamTests.Shows(lChecked, "SegmentItem", "\"Commentary\" checked");
            ExamTests.Shows(lChecked, "TextView", "\"Flutter waves at 300/min with 2:1 block give a ventricular rate of 150.\"");
            // The quiz's 1 h 30 min limit counts down.
            ExamTests.Shows(lChecked, "TextView", "\"1:29:");
            // A swipe to the left brings the next question, one to the right the previous.
            string lNext = ExamTests.After(lScreens, "swiped \"A. Atrial flutter with 2:1 block\" left");
            // The quiz has five questions, the count the field was brought down to.
            Assert.Contains("Toolbar toolbar \"2 of 5", lNext);
            Assert.Contains("page \"An irregularly irregular rhythm with no discernible P waves.\"", lNext);
            Assert.Contains("Toolbar toolbar \"1 of 5", ExamTests.After(lScreens, "swiped \"B. Atrial fibrillation\" right"));
            // The second tap on the course opens the quiz list, where the first tap showed the
            // mode screen; StartsWith ties the list to that tap's echo.
            string lList = lScreens.Substring(lScreens.LastIndexOf("tapped \"ECG Practice\""));
            Assert.StartsWith("tapped \"ECG Practice\"\nactivity MelviTec.DroidXCore.QuizListView", lList);
            Assert.Contains("TextView quiz_title_tv \"Cardiology - 1\"", lList);
            // Only question 1 was answered and checked, so 1 of 5 are completed.
            Assert.Contains("TextView quiz_progress_tv \"1 of 5 completed\"", lList);
            // The last Yes confirms the deletion; the first one confirmed learning mode.
            string lDiscarded = lScreens.Substring(lScreens.LastIndexOf("pressed Yes"));
            Assert.Contains("TextView nocourse_tv \"You don't have any practice quiz right now.\"", lDiscarded);
            Assert.Contains("TextView createquizguide_tv \"Create a new practice quiz here.\"", lDiscarded);
        }

        [Fact]
        public void ATimedPostTestCountsDownAndIsSubmittedFromItsSummary()
        {
            // The post-test has two questions, each answered once; answering the second opens the
            // submission summary.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), AppRun.Login("alice").Concat(new[]
            {
                "tap \"Conduction Check\"", "tap \"Question 1\"", "screen", "tap \"B. Mobitz I\"", "tap \"A. Right coronary artery\"", "screen", "tap submit_btn", "screen",
            }).ToArray());

            // 30 minutes from the start, counting down.
            string lQuestion = ExamTests.After(lScreens, "tapped \"Question 1\"");
            // The match stops after the minutes, so any seconds of a 30-minute limit just started
            // will pass.
            ExamTests.Shows(lQuestion, "TextView", "\"29:");
            ExamTests.Shows(lQuestion, "TextView", "\"2 Questions Remaining\"");

            string lSummary = ExamTests.After(lScreens, "tapped \"A. Right coronary artery\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityExamSubmissionView", lSummary);
            Assert.Contains("TextView submissiontext_tv \"Submit the Post-Test for Conduction Check.\"", lSummary);
            string lSubmitted = ExamTests.After(lScreens, "tapped submit_btn");
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityDetailView", lSubmitted);
            // The two answers given score 50%, and the submission returns to the course's detail
            // screen.
            Assert.Contains("dialog \"Exam submitted successfully\" \"You passed with a score of 50%.\"", lSubmitted);
        }

        [Fact]
        public void OnATabletTheQuestionsAreListedBesideTheQuestionAndAnsweredThere()
        {
            // The true argument is the only change to the Host call from the phone tests, and the
            // split activity asserted below is the tablet layout.
            string lScreens = AppRun.Host(m_server, AppRun.NewFolder(), true, AppRun.Login("alice").Concat(new[]
            {
                "tap \"ECG Rhythm Assessment\"", "tap accept_btn", "tap \"Got It\"", "tap \"button_image_start\"", "screen", "tap \"Question 2\"", "tap \"B. Atrial fibrillation\"", "back", "screen",
                "tap \"button_image_continue\"", "tap \"abc_ic_ab_back_material\"", "screen",
                "tap \"button_image_continue\"", "tap \"Question 1\"", "tap \"A. Atrial flutter with 2:1 block\"", "tap \"Question 3\"", "tap \"B. Mobitz I\"", "tap \"C. Left anterior descending artery\"", "tap \"A. Inferior\"",
                "tap \"Got It\"", "tap \"button_image_submit\"", "press OK", "tap \"button_image_report\"", "screen",
            }).ToArray());

            // Question 2 is answered first and left with back, so the course counts one answer.
            // Then come Continue, the toolbar's back arrow and Continue again. After that question
            // 1 is answered, and questions 3 to 5, with one tap on Question 3 before their three
            // answers, and last the submission and the report.
            string lSplit = ExamTests.After(lScreens, "tapped \"button_image_start\"");
            Assert.StartsWith("activity MelviTec.DroidXCore.ExamQuestionSplitActivity_Tablet", lSplit);
            // The question list beside the page reaches Question 5, while question 1's page is
            // shown.
            ExamTests.Shows(lSplit, "TextView", "\"Question 5\"");
            Assert.Contains("page \"What is the rhythm?\"", lSplit);
            Assert.Contains("TextView detail_value_tv \"Answered 1 of 5 Questions\"", ExamTests.After(lScreens, "pressed back"));
            // The question toolbar's back arrow leaves the questions too.
            Assert.StartsWith("activity MelviTec.DroidXCore.ActivityAssessmentDetailView", ExamTests.After(lScreens, "tapped \"abc_ic_ab_back_material\""));
            // The report shows every category on a tablet too.
            Assert.Contains("TextView category_tv#3 \"Ischemia\"", ExamTests.After(lScreens, "tapped \"button_image_report\""));
        }
    }
}
