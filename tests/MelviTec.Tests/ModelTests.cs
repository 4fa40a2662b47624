/*
 * Checks the business models against a fresh database built the way the app builds it. Each test
 * saves models, reads them back through the model lookups and asserts on the stored rows. Exam
 * tests start from CreateDownloadedExam, which feeds server-shaped exam records through
 * SyncManager. Answers are recorded through Answer, the same way the question screen records them.
 * UserExam progress is recomputed by UpdateUserExamProgress after the answers are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelviTec.BusinessModel;
using MelviTec.ViewModel;

using Newtonsoft.Json.Linq;

using Xunit;

namespace MelviTec.Tests
{
    /// <summary>
    /// The business models on a database set up as the app sets it up: saving through DbModelBase,
    /// and a user's exam attempt built from the server's exam data.
    /// </summary>
    [Collection(DatabaseCollection.Name)]
    public class ModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty database.
        /// The new database must be in place before HandleDatabaseSetup runs, or setup would run
        /// against the previous test's database.
        /// </summary>
        public ModelTests(DatabaseFixture aFixture)
        {
            aFixture.UseNewDatabase();
            AppDelegateBase.Instance.HandleDatabaseSetup();
        }

        [Fact]
        public void SavedModelIsReadBackAndASaveOfOneCopyUpdatesTheOthers()
        {
            // MainSystemID 41 is the key that the second lookup below uses to find this same row.
            User lUser = new User { LoginName = "anna", UserName = "Anna", MainSystemID = 41, LastLoginDate = DateTime.UtcNow };
            // A model that has never been saved counts as dirty.
            Assert.True(lUser.IsDirty);
            lUser.Save();
            // Saving gives the model its database key, and the save clears the dirty flag.
            Assert.NotEqual(0, lUser.UserID);
            Assert.False(lUser.IsDirty);

            // The lookups by UserID and by MainSystemID each return a copy of the same row, read
            // back clean.
            User lFirstCopy = User.GetUserByUserID(lUser.UserID);
            User lSecondCopy = User.GetUserByMainSystemID(41);
            Assert.False(lFirstCopy.IsDirty);
            Assert.Equal("Anna", lFirstCopy.UserName);

            // The second copy has an unsaved edit of its own, which the first copy's save keeps.
            lSecondCopy.EmailAddress = "anna@example.org";
            lFirstCopy.UserName = "Anna B";
            lFirstCopy.Save();
            // The first copy's save has reached both the second copy and the original lUser
            // object. The second copy's own unsaved field is left unchanged.
            Assert.Equal("Anna B", lSecondCopy.UserName);
            Assert.Equal("Anna B", lUser.UserName);
            Assert.Equal("anna@example.org", lSecondCopy.EmailAddress);

            // Saving the second copy pushes its email address back to the first copy, the same way
            // in the other direction.
            lSecondCopy.Save();
            Assert.Equal("anna@example.org", lFirstCopy.EmailAddress);
            User lStored = User.GetUserByUserID(lUser.UserID);
            Assert.Equal("Anna B", lStored.UserName);
            Assert.Equal("anna@example.org", lStored.EmailAddress);
            // All of these saves updated the one row, and none of them inserted a new one.
            Assert.Single(User.GetAllUsers());
        }

        [Fact]
        public void AnswersOfAUserExamGiveItsProgressCountsAndScore()
        {
            // Four questions with three options each; option 0 of each question is the correct
            // one.
            Exam lExam = CreateDownloadedExam(4);
            User lUser = new User { LoginName = "ben", LastLoginDate = DateTime.UtcNow };
            lUser.Save();

            UserExam lUserExam = UserExam.GenerateNewUserExam(lExam, lUser.UserID, false, true);
            List<UserQuestion> lUserQuestionList = UserQuestion.GetUserQuestionsByUserExamID(lUserExam.UserExamID).OrderBy(x => x.Sequence).ToList();
            // The exam data sets RandomizeQuestions to false, and the sequences are expected to
            // come out in order from 1 to 4.
            Assert.Equal(new[] { 1, 2, 3, 4 }, lUserQuestionList.Select(x => x.Sequence));
            Assert.Equal(4, lUserExam.TotalQuestionCount);
            // Each question gets one detail row for each of its three answer options.
            Assert.All(lUserQuestionList, x => Assert.Equal(3, UserAnswerOptionDetail.GetUserAnswerOptionDetailListByUserQuestionID(x.UserQuestionID).Count));

            // Two correct answers and one wrong one, as the question screen records them.
            Answer(lUserQuestionList[0], true);
            Answer(lUserQuestionList[1], false);
            Answer(lUserQuestionList[2], true);
            // Progress is recomputed from the saved answers, and saveNow stores it so that the
            // read below sees the counts.
            lUserExam.UpdateUserExamProgress(saveNow: true);

            UserExam lStored = UserExam.GetUserExamByUserExamID(lUserExam.UserExamID);
            Assert.Equal(4, lStored.TotalQuestionCount);
            Assert.Equal(3, lStored.AnsweredQuestionCount);
            Assert.Equal(2, lStored.CorrectQuestionCount);
            Assert.False(lStored.IsCompleted);
            Assert.False(lStored.DoGradeExam);
            // The score divides by all questions, not by the answered ones: 2 correct out of 4
            // gives 0.5, not 2 out of 3.
            Assert.Equal(0.5f, lStored.CalculateUserExamScore());

            Answer(lUserQuestionList[3], true);
            lUserExam.UpdateUserExamProgress(saveNow: true);
            // lStored was read before this update, yet it shows the new state, because the update
            // reaches the other copies.
            Assert.True(lStored.IsCompleted);
            // Examination mode grades only once the attempt is submitted.
            Assert.False(lStored.DoGradeExam);
            // Three correct out of four questions gives 0.75.
            Assert.Equal(0.75f, lStored.CalculateUserExamScore());

            // The reset clears the answers, and it counts one reset that has not been synced yet.
            lUserExam.ResetUserAnswers();
            lStored = UserExam.GetUserExamByUserExamID(lUserExam.UserExamID);
            Assert.Equal(0, lStored.AnsweredQuestionCount);
            Assert.False(lStored.IsCompleted);
            Assert.Equal(1, lStored.UnsyncedResetCount);
            Assert.Equal(0f, lStored.CalculateUserExamScore());
            // No option is left selected after the reset.
            Assert.DoesNotContain(UserAnswerOption.GetUserAnswerOptionsByUserExamID(lUserExam.UserExamID), x => x.IsSelected);
        }

        [Fact]
        public void CascadeDeleteOfAUserRemovesItsExamAttempts()
        {
            Exam lExam = CreateDownloadedExam(2);
            User lUser = new User { LoginName = "cara", LastLoginDate = DateTime.UtcNow };
            lUser.Save();
            UserExam lUserExam = UserExam.GenerateNewUserExam(lExam, lUser.UserID, true, true);
            // This saves a selection, so the cascade also has answer rows to remove.
            Answer(UserQuestion.GetUserQuestionsByUserExamID(lUserExam.UserExamID)[0], true);

            lUser.CascadeDelete();

            Assert.Null(User.GetUserByUserID(lUser.UserID));
            Assert.Null(UserExam.GetUserExamByUserExamID(lUserExam.UserExamID));
            Assert.Empty(UserQuestion.GetAllUserQuestions());
            Assert.Empty(UserAnswerOption.GetAllUserAnswerOptions());
            // The downloaded exam is not part of the user's data and stays in place.
            Assert.Single(Exam.GetAllExams());
        }

        [Fact]
        public void AnAnswerOptionWithoutTextIsStored()
        {
            // One question, server QuestionID 601, already has the three downloaded options 910 to
            // 912.
            CreateDownloadedExam(1);
            Question lQuestion = Question.GetAllQuestions().Single();

            // An image-only answer, as the server sends it: no text.
            AnswerOption lAnswerOption = new AnswerOption();
            // The dictionary maps the server QuestionID 601 to the local QuestionID, so the option
            // is linked to the stored question.
            Assert.True(lAnswerOption.UpdateDataFromJSONString(new JObject
            {
                ["AnswerOptionID"] = 990, ["QuestionID"] = 601, ["Text"] = null, ["DefaultSequence"] = 3, ["IsCorrect"] = false,
            }, new Dictionary<int, int> { [601] = lQuestion.QuestionID }));
            lAnswerOption.Save();

            // Four options: the three downloaded ones plus the one without text.
            Assert.Equal(4, AnswerOption.GetAnswerOptionsByQuestionID(lQuestion.QuestionID).Count);
        }

        [Fact]
        public void AnInstructorFeedbackWithoutAnImageIsStoredWithTheAssignmentData()
        {
            // One feedback record with a null image, and empty assignment lists.
            string lJson = "{\"ClientAssignmentFeedbackList\":[{\"ClientAssignmentFeedbackID\":7,\"Feedback\":\"Well done\",\"IsFail\":false,\"IsPass\":true,"
                + "\"RequireRedo\":false,\"FeedbackImage\":null,\"DisplayOrder\":1}],\"AssignmentList\":[],\"AssignmentUploadFriendlyNameList\":[]}";

            // The LearningActivity passed in is new and unsaved.
            Assert.True(SyncManager.ProcessActivityLearningAssignmentCompleteRecord(lJson, new LearningActivity()));

            ClientAssignmentFeedback lFeedback = Assert.Single(ClientAssignmentFeedback.GetAllClientAssignmentFeedbacks());
            Assert.Equal("Well done", lFeedback.Feedback);
            // The null image from the server is stored as an empty string.
            Assert.Equal("", lFeedback.FeedbackImage);
        }

        [Fact]
        public void ANewUserScormModuleStartsItsItemsNotAttempted()
        {
            // A course with one SCORM package of one SCO, and the user's record of the course.
            LearningActivity lActivity = new LearningActivity { Title = "Rhythm drill", Subtitle = "", ActivityPurchaseURL = "", AvailableCreditSummary = "", CreditRequestInstruction = "",
                CustomPostAssignmentSubmissionMessage = "", CustomBonusContentMessage = "", CustomCompletionMessage = "", CustomRevokedAccessMessage = "",
                CoverImageFilePath = "", CoverImageDownloadURL = "", PrerequisiteName = "", PrerequisiteDescription = "", LearningActivityTypeID = 1 };
            lActivity.Save();
            SCORMModule lModule = new SCORMModule { ModuleTitle = "Rhythm drill", RelativePackageFolderPath = "Scorm", MainSystemID = 1 };
            lModule.Save();
            // The SCO item has an empty prerequisite formula, so nothing blocks access to it.
            new SCORMItem { SCORMItemTypeID = Constant.SCORMItemType.SCO, SCORMModuleID = lModule.SCORMModuleID, ItemIdentifier = "drill", ItemTitle = "Rhythm drill", RelativeFilePath = "index.html", PrerequisiteFormula = "" }.Save();
            User lUser = new User { LoginName = "dina", LastLoginDate = DateTime.UtcNow };
            lUser.Save();
            UserLearningActivity lUserActivity = new UserLearningActivity { UserID = lUser.UserID, LearningActivityID = lActivity.LearningActivityID, UserLearningActivityStatusID = 1, CreditStatus = "", ExternalUrl = "" };
            lUserActivity.Save();

            // This builds the user's module record and one user item for the package's single SCO
            // item.
            UserSCORMModule lUserModule = UserSCORMModule.GenerateNewUserScormModule(lUserActivity, lModule);

            UserSCORMItem lUserItem = Assert.Single(UserSCORMItem.GetUserSCORMItemsByUserSCORMModuleID(lUserModule.UserSCORMModuleID));
            Assert.Equal(Constant.SCORMLessonStatus.NotAttempted, lUserItem.SCORMLessonStatusID);
            Assert.Equal("ab-initio", lUserItem.EntryMode);
            Assert.True(lUserItem.IsAccessible);
        }

        [Fact]
        public void OpeningACoursePartWithoutAnEventStartsTheUsersCourseRecord()
        {
            User lUser = new User { LoginName = "dina", LastLoginDate = DateTime.UtcNow };
            lUser.Save();
            // Work done inside AccessPart reads the logged-in user, so it is set here and cleared
            // in the finally block.
            AppSession.LoggedInUser = lUser;
            LearningActivity lCourse = new LearningActivity
            {
                LearningActivityTypeID = 1, Title = "Hand Hygiene", Subtitle = "", ActivityPurchaseURL = "", AvailableCreditSummary = "",
                CreditRequestInstruction = "", CustomPostAssignmentSubmissionMessage = "", CustomBonusContentMessage = "", CustomCompletionMessage = "",
                CustomRevokedAccessMessage = "", CoverImageFilePath = "", CoverImageDownloadURL = "", PrerequisiteName = "", PrerequisiteDescription = "", MainSystemID = 300,
            };
            lCourse.Save();

            // The course list outside kiosk mode has no event; the user opens the course's module.
            CourseListViewModel.ActivityListData lRow = new CourseListViewModel.ActivityListData(new CourseListViewModel(lUser.UserID, null)) { LearningActivityID = lCourse.LearningActivityID };
            try
            {
                new CourseListViewModel.ActivityPartData(CourseListViewModel.ActivityPartData.ActivityPartType.CourseModule, lRow).AccessPart();
            }
            finally
            {
                // The next test's new database has no such user for its audit rows.
                AppSession.LoggedInUser = null;
            }

            // AccessPart created the user's course record: it has no event and has a start time.
            UserLearningActivity lStored = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(lUser.UserID, lCourse.LearningActivityID);
            Assert.Null(lStored.ProgramEventID);
            Assert.NotNull(lStored.LearningStartTime);
        }

        /// <summary>
        /// Selects the first (correct) or the second (wrong) option of the question and saves the
        /// answer the way ExamQuestionDetailViewModel does.
        /// </summary>
        private static void Answer(UserQuestion aUserQuestion, bool aCorrectly)
        {
            List<UserAnswerOptionDetail> lDetailList = UserAnswerOptionDetail.GetUserAnswerOptionDetailListByUserQuestionID(aUserQuestion.UserQuestionID);
            // The first detail whose IsCorrect matches is taken. With CreateDownloadedExam, true
            // picks option 0 and false picks the first of the two wrong options.
            UserAnswerOptionDetail lSelected = lDetailList.First(x => x.IsCorrect == aCorrectly);

            List<UserAnswerOption> lUserAnswerOptionList = UserAnswerOption.GetUserAnswerOptionsByUserQuestionID(aUserQuestion.UserQuestionID);
            foreach (UserAnswerOption lUserAnswerOption in lUserAnswerOptionList)
            {
                // Exactly one option ends up selected and the rest are cleared, so answering again
                // replaces the earlier choice.
                lUserAnswerOption.IsSelected = lUserAnswerOption.UserAnswerOptionID == lSelected.UserAnswerOptionID;
            }
            UserAnswerOption.SaveAll(lUserAnswerOptionList);

            aUserQuestion.AnsweredDateTime = DateTime.UtcNow;
            aUserQuestion.HasAnswered = true;
            aUserQuestion.HasAnsweredCorrectly = lSelected.IsCorrect;
            // DoSync marks the answered question for upload.
            aUserQuestion.DoSync = true;
            aUserQuestion.Save();
        }

        /// <summary>
        /// An exam with its questions and three answer options each (the first one correct), read
        /// from server records as the exam sync and the exam download read them.
        /// </summary>
        private static Exam CreateDownloadedExam(int aQuestionCount)
        {
            // The exam type and the category must be stored first: the exam refers to the local
            // ExamTypeID, and the questions refer to category 700 by its MainSystemID.
            ExamType lExamType = new ExamType { ExamTypeName = "Assessment" };
            lExamType.Save();
            Category lCategory = new Category { CategoryName = "Cardiology", ExpandedCategoryName = "Cardiology", MainSystemID = 700 };
            lCategory.Save();

            Exam lExam = new Exam();
            lExam.UpdateDataFromJSONObject(new JObject
            {
                ["ExamID"] = 500, ["ExamName"] = "Board review", ["ExamTypeID"] = lExamType.ExamTypeID,
                ["ExamQuestionGenerationRuleID"] = 1, ["RandomizeQuestions"] = false, ["AllowExamMode"] = true,
                ["MinimumPassingScore"] = 70.0, ["LastModifiedDate"] = new DateTime(2024, 5, 1),
            });
            // The exam is marked downloaded before its question data is processed.
            lExam.IsDownloaded = true;
            lExam.Save();

            // Server IDs follow fixed patterns: questions are 600+i, map rows 800+i and options
            // 900+10i+k. For i = 2 the options are 920, 921 and 922, and only 920 is correct.
            JObject lExamData = new JObject
            {
                ["QuestionSeriesList"] = new JArray(),
                ["QuestionList"] = new JArray(Enumerable.Range(1, aQuestionCount).Select(i => new JObject
                {
                    ["QuestionID"] = 600 + i, ["Stem"] = "Question " + i, ["LeadIn"] = "", ["Commentary"] = "", ["Reference"] = "",
                    ["QuestionTypeID"] = Constant.QuestionType.MultipleChoice4Answers, ["CategoryID"] = 700, ["QuestionSeriesID"] = null,
                    ["FixedAnswerOptionSequence"] = true, ["RemediationField1"] = "", ["RemediationField2"] = "",
                    ["LastModifiedDate"] = new DateTime(2024, 5, 1),
                })),
                ["ExamQuestionMap"] = new JArray(Enumerable.Range(1, aQuestionCount).Select(i => new JObject
                {
                    ["ExamQuestionMapID"] = 800 + i, ["ExamID"] = 500, ["QuestionID"] = 600 + i, ["IsEnabled"] = true,
                })),
                ["AnswerOptionList"] = new JArray(Enumerable.Range(1, aQuestionCount).SelectMany(i => Enumerable.Range(0, 3).Select(k => new JObject
                {
                    ["AnswerOptionID"] = 900 + 10 * i + k, ["QuestionID"] = 600 + i, ["Text"] = "Option " + k, ["DefaultSequence"] = k, ["IsCorrect"] = k == 0,
                }))),
                ["QuestionImageMap"] = new JArray(),
            };
            // The JSON is processed as the download would process it; a true result means the
            // records were stored.
            Assert.True(SyncManager.ProcessDownloadedExamBaseData(lExamData.ToString(), lExam));

            return lExam;
        }
    }
}
