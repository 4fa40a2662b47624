// Stand-in for the learning platform's web service: the uploads of the app's local changes (SyncManager.
// PushAllDoSyncData: answers, quizzes, SCORM tracking, documents, assignments, asset views, progress, favourites,
// evaluations), exam submission, resets and report, feedback, credit requests, and the log, audit and database
// uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace MelviTec.Server
{
    public static class UploadRoutes
    {
        public static void Map(RouteGroupBuilder aOpen, RouteGroupBuilder aSecure, Store aStore)
        {
            // The responses replace the user's earlier ones for the same exam or enrolment, and complete it.
            aSecure.MapPost("/SubmitEvaluationResponse", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                long? lUserExamID = lBody.Long("UserExamID");
                long? lEnrolmentID = lUserExamID.HasValue ? null : lBody.Long("UserLearningActivityID");
                Row lOwner = lUserExamID.HasValue ? aStore.Find("UserExam", lUserExamID) : aStore.Find("UserLearningActivity", lEnrolmentID);
                if (lOwner == null)
                {
                    return Results.BadRequest();
                }
                aStore.Delete("EvaluationResponse", lUserExamID.HasValue ? "UserExamID = ?" : "UserLearningActivityID = ?", lUserExamID ?? lEnrolmentID);
                foreach (JsonElement lResponse in lBody.Items("ResponseData"))
                {
                    aStore.Insert("EvaluationResponse", new Row
                    {
                        ["UserID"] = lOwner.Int("UserID"),
                        ["UserExamID"] = lUserExamID,
                        ["UserLearningActivityID"] = lEnrolmentID,
                        ["EvaluationQuestionID"] = lResponse.Long("EvaluationQuestionID"),
                        ["EvaluationAnswerOptionID"] = lResponse.Long("EvaluationAnswerOptionID"),
                        ["EvalQuestionMatrixItemID"] = lResponse.Long("EvalQuestionMatrixItemID"),
                        ["UserTextResponse"] = lResponse.Text("UserTextResponse") ?? "",
                        ["DateEntered"] = lResponse.Date("AnsweredDate") ?? Store.Now(),
                    });
                }
                if (lEnrolmentID.HasValue)
                {
                    aStore.Update("UserLearningActivity", lEnrolmentID.Value, new Row { ["IsEvaluationCompleted"] = true });
                    Rules.UpdateUserActivityStatus(aStore, lEnrolmentID.Value);
                }
                return Api.Message(true);
            });

            aSecure.MapGet("/EvaluationResponsesByExamIDAndUserID/{aExamID:long}/{aUserID:long}", (long aExamID, long aUserID) =>
                Api.Json(aStore.In("EvaluationResponse", "UserExamID", aStore.Rows("UserExam", "UserID = ? AND ExamID = ?", aUserID, aExamID).Select(x => (long)x.Int("UserExamMapID")))));

            // The device's answers: the selected options of each user question, scored against the correct
            // options, and the exam flags and local resets.
            aSecure.MapPost("/SyncUserExamData", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                string lNow = Store.Now();
                foreach (JsonElement lUserExam in lBody.Items("UserExamList"))
                {
                    Row lStored = aStore.Find("UserExam", lUserExam.Long("MainSystemID"));
                    if (lStored == null)
                    {
                        continue;
                    }
                    aStore.Update("UserExam", lStored.Int("UserExamMapID"), new Row
                    {
                        ["HasReadDisclosure"] = lUserExam.Flag("HasReadDisclosure") || lStored.Bool("HasReadDisclosure"),
                        ["HasReadPrivacyPolicy"] = lUserExam.Flag("HasReadPrivacyPolicy") || lStored.Bool("HasReadPrivacyPolicy"),
                        ["ExamStartTime"] = lUserExam.Date("ExamStartTime") ?? lStored["ExamStartTime"],
                        ["AccessCutoffDateTime"] = lUserExam.Date("AccessCutoffDateTime") ?? lStored["AccessCutoffDateTime"],
                        ["ExamResetCount"] = lStored.Int("ExamResetCount") + (int)(lUserExam.Long("UnsyncedResetCount") ?? 0),
                        ["LastModifiedDate"] = lNow,
                    });
                }
                foreach (JsonElement lPair in lBody.Items("ResetUserQuestionIDSequencePair"))
                {
                    aStore.Update("UserQuestion", lPair.Long("Key") ?? 0, new Row { ["Sequence"] = lPair.Long("Value"), ["LastModifiedDate"] = lNow });
                }
                foreach (JsonElement lPair in lBody.Items("ResetUserAnswerOptionIDSequencePair"))
                {
                    aStore.Update("UserAnswerOption", lPair.Long("Key") ?? 0, new Row { ["Sequence"] = lPair.Long("Value") });
                }
                foreach (JsonElement lAnswer in lBody.Items("UserQuestionAnswerPairList"))
                {
                    Row lUserQuestion = aStore.Find("UserQuestion", lAnswer.Long("UserQuestionMainSystemID"));
                    if (lUserQuestion == null)
                    {
                        continue;
                    }
                    HashSet<long> lSelected = new HashSet<long>(lAnswer.Items("SelectedAnswerOptionMainSystemIDs").Select(x => x.Long() ?? 0));
                    foreach (Row lOption in aStore.Rows("UserAnswerOption", "UserQuestionID = ?", lUserQuestion.Int("UserQuestionID")))
                    {
                        aStore.Update("UserAnswerOption", lOption.Int("UserAnswerOptionID"), new Row { ["IsSelected"] = lSelected.Contains(lOption.Int("AnswerOptionID")) });
                    }
                    HashSet<long> lCorrect = new HashSet<long>(aStore.Rows("AnswerOption", "QuestionID = ? AND IsCorrect = 1", lUserQuestion.Int("QuestionID")).Select(x => (long)x.Int("AnswerOptionID")));
                    aStore.Update("UserQuestion", lUserQuestion.Int("UserQuestionID"), new Row
                    {
                        ["AnsweredDateTime"] = lSelected.Count > 0 ? lAnswer.Date("AnsweredDateTime") ?? lNow : null,
                        ["AnswerResetDate"] = lAnswer.Date("AnswerResetDate"),
                        ["HasAnswered"] = lSelected.Count > 0,
                        ["HasAnsweredCorrectly"] = lSelected.Count > 0 && lSelected.SetEquals(lCorrect),
                        ["SecondsSpent"] = lAnswer.Long("SecondsSpent") ?? 0,
                        ["IsBookmarked"] = lAnswer.Flag("UserQuestionIsBookmarked"),
                        ["UserNotes"] = lAnswer.Text("UserQuestionNotes") ?? "",
                        ["LastModifiedDate"] = lNow,
                    });
                }
                return Api.Message(true);
            });

            aSecure.MapPost("/SyncUserExamQuizAndQuestionData", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                string lNow = Store.Now();
                List<object> lQuizIDs = new List<object>();
                List<object> lQuizDates = new List<object>();
                List<object> lQuestionIDs = new List<object>();
                Dictionary<long, long> lMobileToServerQuizID = new Dictionary<long, long>();
                foreach (JsonElement lQuiz in lBody.Items("UserExamQuizList"))
                {
                    Row lValues = new Row
                    {
                        ["UserExamID"] = lQuiz.Long("UserExamID"),
                        ["QuizName"] = lQuiz.Text("QuizName") ?? "",
                        ["IsLearningMode"] = lQuiz.Flag("IsLearningMode"),
                        ["CreationDateInUTC"] = lQuiz.Date("CreationDate"),
                        ["CompletionDateInUTC"] = lQuiz.Date("CompletionDate"),
                        ["Score"] = lQuiz.Get("Score").ValueKind == JsonValueKind.Number ? lQuiz.Get("Score").GetDouble() : (double?)null,
                        ["MaxTimeLimitInMinutes"] = lQuiz.Long("MaxTimeLimitInMinutes"),
                        ["AccessCutoffDateTimeInUTC"] = lQuiz.Date("AccessCutoffDateTime"),
                        ["StartTimeInUTC"] = lQuiz.Date("StartTime"),
                        ["LastModifiedDateInUTC"] = lNow,
                    };
                    long? lServerID = lQuiz.Long("ServerUserExamQuizID");
                    if (lServerID.HasValue && aStore.Find("UserExamQuiz", lServerID) != null)
                    {
                        aStore.Update("UserExamQuiz", lServerID.Value, lValues);
                    }
                    else
                    {
                        lServerID = aStore.Insert("UserExamQuiz", lValues);
                    }
                    long lMobileID = lQuiz.Long("MobileUserExamQuizID") ?? 0;
                    lMobileToServerQuizID[lMobileID] = lServerID.Value;
                    lQuizIDs.Add(new Dictionary<string, object> { ["key"] = lMobileID, ["value"] = lServerID.Value });
                    lQuizDates.Add(new Dictionary<string, object> { ["key"] = lMobileID, ["value"] = lNow });
                }
                foreach (JsonElement lQuestion in lBody.Items("UserExamQuizQuestionList"))
                {
                    if (lMobileToServerQuizID.TryGetValue(lQuestion.Long("MobileUserExamQuizID") ?? 0, out long lQuizID))
                    {
                        long lID = aStore.Insert("UserExamQuizQuestion", new Row { ["UserExamQuizID"] = lQuizID, ["UserQuestionID"] = lQuestion.Long("UserQuestionID") });
                        lQuestionIDs.Add(new Dictionary<string, object> { ["key"] = lQuestion.Long("MobileUserExamQuizQuestionID"), ["value"] = lID });
                    }
                }
                foreach (JsonElement lDeletedID in lBody.Items("UserExamQuizToDeleteIDList"))
                {
                    aStore.Delete("UserExamQuizQuestion", "UserExamQuizID = ?", lDeletedID.Long() ?? 0);
                    aStore.Delete("UserExamQuiz", "UserExamQuizID = ?", lDeletedID.Long() ?? 0);
                }
                return Api.Json(new Dictionary<string, object>
                {
                    ["MobileAndServerUserExamQuizIDPairList"] = lQuizIDs,
                    ["MobileUserExamQuizIDAndLastModifiedDatePairList"] = lQuizDates,
                    ["MobileAndServerUserExamQuizQuestionIDPairList"] = lQuestionIDs,
                });
            });

            // The SCORM tracking tree, stored as sent, each level keyed to its parent's server id.
            aSecure.MapPost("/SyncUserLearningActivityScormData", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                Dictionary<long, long> lModules = StoreTree(aStore, lBody.Items("UserSCORMModuleList"), "UserSCORMModule", "UserScormModule", null, null, null);
                Dictionary<long, long> lItems = StoreTree(aStore, lBody.Items("UserSCORMItemList"), "UserSCORMItem", "UserScormItem", "UserScormModule", "UserSCORMModule", lModules);
                Dictionary<long, long> lInteractions = StoreTree(aStore, lBody.Items("UserScormItemInteractionList"), "UserSCORMItemInteraction", "UserSCORMItemInteraction", "UserSCORMItem", "UserSCORMItem", lItems);
                Dictionary<long, long> lObjectives = StoreTree(aStore, lBody.Items("UserScormItemObjectiveList"), "UserSCORMItemObjective", "UserSCORMItemObjective", "UserSCORMItem", "UserSCORMItem", lItems);
                Dictionary<long, long> lInteractionObjectives = StoreTree(aStore, lBody.Items("UserScormItemInteractionObjectiveList"), "UserSCORMItemInteractionObjective", "UserSCORMItemInteractionObjective", "UserSCORMItemInteraction", "UserSCORMItemInteraction", lInteractions);
                return Api.Json(new Dictionary<string, object>
                {
                    ["MobileToServerUserSCORMModuleIDMap"] = Pairs(lModules),
                    ["MobileToServerUserSCORMItemIDMap"] = Pairs(lItems),
                    ["MobileToServerUserSCORMInteractionIDMap"] = Pairs(lInteractions),
                    ["MobileToServerUserSCORMObjectiveIDMap"] = Pairs(lObjectives),
                    ["MobileToServerUserSCORMInteractionObjectiveIDMap"] = Pairs(lInteractionObjectives),
                    ["IsSuccessful"] = true,
                    ["SystemMessage"] = "",
                });
            });

            // A recorded assignment file: kept with the other stored files, answered with its id and path.
            aSecure.MapPost("/UploadDocumentFile/{aDocumentTypeID:int}/{aDocumentName}/{aFileName}", async (HttpContext aContext, int aDocumentTypeID, string aDocumentName, string aFileName, double? duration) =>
            {
                using (MemoryStream lContent = new MemoryStream())
                {
                    await aContext.Request.Body.CopyToAsync(lContent);
                    long lDocumentID = aStore.Insert("Document", new Row
                    {
                        ["DocumentID"] = 0L,
                        ["DocumentTypeID"] = aDocumentTypeID,
                        ["DocumentName"] = aDocumentName,
                        ["Tag"] = "",
                        ["RelativeFilePath"] = "",
                        ["FileSize"] = lContent.Length,
                        ["DocumentDuration"] = duration,
                    });
                    string lPath = $"Documents/{lDocumentID}/{Path.GetFileName(aFileName)}";
                    aStore.Update("Document", lDocumentID, new Row { ["RelativeFilePath"] = lPath });
                    aStore.Insert("File", new Row { ["Path"] = lPath, ["ContentBase64"] = Convert.ToBase64String(lContent.ToArray()) });
                    return Api.Json(new { DocumentID = lDocumentID, RelativeFilePath = lPath });
                }
            });

            aSecure.MapGet("/DocumentFile/{aDocumentID:long}", (long aDocumentID) =>
            {
                Row lDocument = aStore.Find("Document", aDocumentID);
                Row lFile = lDocument == null ? null : aStore.First("File", "Path = ?", lDocument.Str("RelativeFilePath"));
                return lFile == null ? Results.NotFound() : Results.File(Convert.FromBase64String(lFile.Str("ContentBase64")), "application/octet-stream");
            });

            // Submissions of assignments; an auto-complete assignment passes on submission, and the enrolment's
            // assignments are complete once every required one has passed.
            aSecure.MapPost("/SyncUserLearningActivityUserAssignments", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                HashSet<long> lEnrolmentIDs = new HashSet<long>();
                foreach (JsonElement lUserAssignment in lBody.Items("UserAssignmentList"))
                {
                    long lID = lUserAssignment.Long("UserAssignmentID") ?? 0;
                    Row lAssignment = aStore.Find("Assignment", lUserAssignment.Long("AssignmentID"));
                    string lSubmissionDate = lUserAssignment.Date("SubmissionDate");
                    Row lValues = new Row
                    {
                        ["UserAssignmentID"] = lID,
                        ["UserLearningActivityID"] = lUserAssignment.Long("UserLearningActivityID"),
                        ["AssignmentID"] = lUserAssignment.Long("AssignmentID"),
                        ["SubmissionDate"] = lSubmissionDate,
                        ["PassedDate"] = lUserAssignment.Date("PassedDate") ?? (lSubmissionDate != null && lAssignment != null && lAssignment.Bool("IsAutoComplete") ? Store.Now() : null),
                        ["FailedDate"] = lUserAssignment.Date("FailedDate"),
                        ["FeedbackViewedDate"] = lUserAssignment.Date("FeedbackViewedDate"),
                        ["Score"] = lUserAssignment.Get("Score").ValueKind == JsonValueKind.Number ? lUserAssignment.Get("Score").GetDouble() : (double?)null,
                        ["NotesByUser"] = lUserAssignment.Text("NotesByUser") ?? "",
                        ["NotesForUser"] = lUserAssignment.Text("NotesForUser") ?? "",
                        ["HasAcknowledged"] = lUserAssignment.Flag("HasAcknowledged"),
                        ["ClientAssignmentFeedbackID"] = null,
                        ["FeedbackDocumentID"] = null,
                    };
                    if (aStore.Find("UserAssignment", lID) != null)
                    {
                        aStore.Update("UserAssignment", lID, lValues.Without("UserAssignmentID", "ClientAssignmentFeedbackID", "FeedbackDocumentID"));
                    }
                    else
                    {
                        aStore.Insert("UserAssignment", lValues);
                    }
                    foreach (string lDeletedID in (lUserAssignment.Text("UserAssignmentDocumentToDeleteIDList") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    {
                        aStore.Delete("UserAssignmentDocument", "UserAssignmentDocumentID = ? AND UserAssignmentID = ?", long.Parse(lDeletedID), lID);
                    }
                    lEnrolmentIDs.Add(lValues.Int("UserLearningActivityID"));
                }
                List<object> lDocumentMap = new List<object>();
                foreach (JsonElement lDocument in lBody.Items("UserAssignmentDocumentList").Where(x => x.Long("ServerUserAssignmentDocumentID") == null))
                {
                    long lID = aStore.Insert("UserAssignmentDocument", new Row
                    {
                        ["UserAssignmentDocumentID"] = 0L,
                        ["DocumentID"] = lDocument.Long("DocumentID"),
                        ["UserAssignmentID"] = lDocument.Long("UserAssignmentID"),
                        ["FriendlyNameID"] = lDocument.Long("FriendlyNameID"),
                        ["Sequence"] = lDocument.Long("Sequence") ?? 0,
                    });
                    lDocumentMap.Add(new { Key = lDocument.Long("MobileUserAssignmentDocumentID"), Value = lID });
                }
                foreach (long lEnrolmentID in lEnrolmentIDs)
                {
                    Row lEnrolment = aStore.Find("UserLearningActivity", lEnrolmentID);
                    if (lEnrolment != null)
                    {
                        List<Row> lUserAssignments = aStore.Rows("UserAssignment", "UserLearningActivityID = ?", lEnrolmentID);
                        bool lIsComplete = aStore.Rows("Assignment", "LearningActivityID = ? AND IsRequired = 1", lEnrolment.Int("LearningActivityID"))
                            .All(x => lUserAssignments.Any(y => y.Int("AssignmentID") == x.Int("AssignmentID") && y.Str("PassedDate") != ""));
                        aStore.Update("UserLearningActivity", lEnrolmentID, new Row
                        {
                            ["IsAssignmentCompleted"] = lIsComplete,
                            ["IsAssignmentPendingReview"] = lUserAssignments.Any(x => x.Str("SubmissionDate") != "" && x.Str("PassedDate") == "" && x.Str("FailedDate") == ""),
                        });
                        Rules.UpdateUserActivityStatus(aStore, lEnrolmentID);
                    }
                }
                return Api.Json(new { MobileToServerUserAssignmentDocumentIDMap = lDocumentMap });
            });

            // View and engagement times per asset; the enrolment's time spent is their sum.
            aSecure.MapPost("/SyncActivityAssetViewHistoryData", async (HttpContext aContext) =>
            {
                HashSet<long> lEnrolmentIDs = new HashSet<long>();
                foreach (JsonElement lView in (await Api.Body(aContext)).Items())
                {
                    long lEnrolmentID = lView.Long("UserLearningActivityID") ?? 0;
                    Row lValues = new Row
                    {
                        ["UserLearningActivityID"] = lEnrolmentID,
                        ["LearningActivityAssetID"] = lView.Long("LearningActivityAssetID"),
                        ["LastViewedTime"] = lView.Date("LastViewedTime"),
                        ["ElapsedTimeInSeconds"] = lView.Long("ElapsedTimeInSeconds"),
                        ["EngagementTimeInSeconds"] = lView.Long("EngagementTimeInSeconds"),
                    };
                    Row lStored = aStore.First("LearningActivityAssetViewHistory", "UserLearningActivityID = ? AND LearningActivityAssetID = ?", lEnrolmentID, lValues["LearningActivityAssetID"]);
                    if (lStored == null)
                    {
                        aStore.Insert("LearningActivityAssetViewHistory", lValues);
                    }
                    else
                    {
                        aStore.Update("LearningActivityAssetViewHistory", lStored.Int("LearningActivityAssetViewHistoryID"), lValues);
                    }
                    lEnrolmentIDs.Add(lEnrolmentID);
                }
                foreach (long lEnrolmentID in lEnrolmentIDs)
                {
                    aStore.Update("UserLearningActivity", lEnrolmentID, new Row
                    {
                        ["TimeSpentInSeconds"] = aStore.Rows("LearningActivityAssetViewHistory", "UserLearningActivityID = ?", lEnrolmentID).Sum(x => x.Int("EngagementTimeInSeconds")),
                    });
                }
                return Api.Message(true);
            });

            // The device's progress times; status and progress are then computed here.
            aSecure.MapPost("/SyncUserLearningActivityAndModuleData", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                foreach (JsonElement lActivity in lBody.Items("UserActivityList"))
                {
                    long lEnrolmentID = lActivity.Long("UserLearningActivityID") ?? 0;
                    if (aStore.Find("UserLearningActivity", lEnrolmentID) == null)
                    {
                        continue;
                    }
                    aStore.Update("UserLearningActivity", lEnrolmentID, new Row
                    {
                        ["ActivityStartTime"] = lActivity.Date("ActivityStartTime"),
                        ["ActivityCompletionTime"] = lActivity.Date("ActivityCompletionTime"),
                        ["LearningStartTime"] = lActivity.Date("LearningStartTime"),
                        ["LearningCompletionTime"] = lActivity.Date("LearningCompletionTime"),
                        ["PreExamStartTime"] = lActivity.Date("PreExamStartTime"),
                        ["PreExamCompletionTime"] = lActivity.Date("PreExamCompletionTime"),
                        ["PostExamStartTime"] = lActivity.Date("PostExamStartTime"),
                        ["PostExamCompleteTime"] = lActivity.Date("PostExamCompletionTime"),
                        ["ActivityLastVisitedTime"] = lActivity.Date("ActivityLastVisitedTime"),
                    });
                    Rules.UpdateUserActivityStatus(aStore, lEnrolmentID);
                }
                foreach ((string lList, string lTable) in new[] { ("UserActivityModuleList", "UserLearningActivityModule"), ("UserActivityModuleSectionList", "UserLearningActivityModuleSection") })
                {
                    foreach (JsonElement lModule in lBody.Items(lList))
                    {
                        aStore.Update(lTable, lModule.Long(lTable + "ID") ?? 0, new Row { ["StartTime"] = lModule.Date("StartTime"), ["CompletionTime"] = lModule.Date("CompletionTime") });
                    }
                }
                return Api.Message(true);
            });

            aSecure.MapPost("/SyncUserActivityCatalogData", async (HttpContext aContext) =>
            {
                foreach (JsonElement lFavorite in (await Api.Body(aContext)).Items())
                {
                    long lUserID = lFavorite.Long("UserID") ?? 0;
                    long lActivityID = lFavorite.Long("ActivityID") ?? 0;
                    Row lStored = aStore.First("UserLearningActivityCatalog", "UserID = ? AND LearningActivityID = ?", lUserID, lActivityID);
                    if (lStored == null)
                    {
                        aStore.Insert("UserLearningActivityCatalog", new Row { ["UserID"] = lUserID, ["LearningActivityID"] = lActivityID, ["IsFavorite"] = lFavorite.Flag("IsFavorite") });
                    }
                    else
                    {
                        aStore.Update("UserLearningActivityCatalog", lStored.Int("UserLearningActivityCatalogID"), new Row { ["IsFavorite"] = lFavorite.Flag("IsFavorite") });
                    }
                }
                return Api.Message(true);
            });

            aSecure.MapPost("/SubmitUserExam", async (HttpContext aContext) => { return Submit(aStore, (await Api.Body(aContext)).Long() ?? 0); });

            aSecure.MapPost("/ResetAllUserExamAnswers", async (HttpContext aContext) => { return Reset(aStore, (await Api.Body(aContext)).Long() ?? 0, false); });

            aSecure.MapPost("/ResetUserExamIncorrectAnswers", async (HttpContext aContext) => { return Reset(aStore, (await Api.Body(aContext)).Long() ?? 0, true); });

            aSecure.MapPost("/SubmitPostTestIncorrectAnswerResetRequest", async (HttpContext aContext) =>
            {
                Row lUserExam = aStore.Find("UserExam", (await Api.Body(aContext)).Long());
                if (lUserExam == null)
                {
                    return Results.Text("false");
                }
                aStore.Insert("ResetRequest", new Row { ["ResetRequestID"] = 0L, ["UserExamID"] = lUserExam.Int("UserExamMapID"), ["UserID"] = Api.UserID(aContext), ["RequestDate"] = Store.Now() });
                return Results.Text("true");
            });

            // Per question category: this user's correct and answered counts against those of everyone who took
            // the same exam.
            aSecure.MapGet("/ParticipantReportByUserExamID/{aUserExamID:long}", (long aUserExamID) =>
            {
                Row lUserExam = aStore.Find("UserExam", aUserExamID);
                if (lUserExam == null)
                {
                    return Results.NotFound();
                }
                List<long> lClassUserExamIDs = aStore.Rows("UserExam", "ExamID = ?", lUserExam.Int("ExamID")).Select(x => (long)x.Int("UserExamMapID")).ToList();
                List<Row> lAnswered = aStore.In("UserQuestion", "UserExamMapID", lClassUserExamIDs).Where(x => x.Bool("HasAnswered")).ToList();
                Dictionary<long, Row> lQuestions = aStore.In("Question", "QuestionID", lAnswered.Select(x => (long)x.Int("QuestionID"))).ToDictionary(x => (long)x.Int("QuestionID"));
                List<object> lReport = new List<object>();
                foreach (Row lCategory in aStore.Rows("Category"))
                {
                    List<Row> lAll = lAnswered.Where(x => lQuestions[x.Int("QuestionID")].Int("CategoryID") == lCategory.Int("CategoryID")).ToList();
                    List<Row> lMine = lAll.Where(x => x.Int("UserExamMapID") == aUserExamID).ToList();
                    if (lMine.Count == 0)
                    {
                        continue;
                    }
                    lReport.Add(new
                    {
                        CategoryID = lCategory.Int("CategoryID"),
                        CategoryName = lCategory.Str("CategoryName"),
                        DisplayOrder = lCategory.Int("DisplayOrder"),
                        AnsweredCorrectlyCount = lMine.Count(x => x.Bool("HasAnsweredCorrectly")),
                        UserAnswersCount = lMine.Count,
                        CorrectAnswerPctIndex = (double)lMine.Count(x => x.Bool("HasAnsweredCorrectly")) / lMine.Count,
                        OverallAnsweredCorrectlyCount = lAll.Count(x => x.Bool("HasAnsweredCorrectly")),
                        OverallAnswersCount = lAll.Count,
                        OverallCorrectAnswerPctIndex = (double)lAll.Count(x => x.Bool("HasAnsweredCorrectly")) / lAll.Count,
                    });
                }
                return Api.Json(lReport);
            });

            aSecure.MapPost("/SubmitQuestionFeedback", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                aStore.Insert("Feedback", new Row { ["FeedbackID"] = 0L, ["UserID"] = lBody.Long("UserID") ?? Api.UserID(aContext), ["QuestionID"] = lBody.Long("QuestionID"),
                    ["Message"] = lBody.Text("Message") ?? "", ["OriginPlatform"] = lBody.Text("OriginPlatform") ?? "", ["DateEntered"] = Store.Now() });
                return Api.Message(true);
            });

            aSecure.MapPost("/SubmitMobileAppFeedbackMessage", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                aStore.Insert("Feedback", new Row { ["FeedbackID"] = 0L, ["UserID"] = lBody.Long("UserID") ?? Api.UserID(aContext), ["QuestionID"] = null,
                    ["Message"] = lBody.Text("Message") ?? "", ["OriginPlatform"] = "", ["DateEntered"] = Store.Now() });
                return Api.Message(true);
            });

            aSecure.MapGet("/GetUserLearningActivityCreditInfo/{aUserLearningActivityID:long}", (long aUserLearningActivityID) =>
            {
                Row lEnrolment = aStore.Find("UserLearningActivity", aUserLearningActivityID);
                return lEnrolment == null ? Results.NotFound() : Api.Json(CreditInfo(aStore, lEnrolment));
            });

            aSecure.MapPost("/SubmitUserLearningActivityCredit", async (HttpContext aContext) => { return SubmitCredit(aStore, await Api.Body(aContext)); });

            aSecure.MapPost("/SubmitUserExamCredit", async (HttpContext aContext) => { return SubmitCredit(aStore, await Api.Body(aContext)); });

            aOpen.MapPost("/UploadAppAuditLogs", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                foreach (JsonElement lLog in lBody.Items("AppLogList"))
                {
                    aStore.Insert("AppLog", new Row { ["AppLogID"] = 0L, ["DeviceGuid"] = lBody.Text("DeviceGuid") ?? "", ["UserID"] = lLog.Long("UserID"), ["LogDate"] = lLog.Text("LogDate"),
                        ["LogDescription"] = lLog.Text("LogDescription") ?? "", ["IsError"] = lLog.Flag("IsError"), ["IsDeviceInDebugMode"] = lLog.Flag("IsDeviceInDebugMode") });
                }
                return Api.Message(true);
            });

            aOpen.MapPost("/UploadAppLogFiles", async (HttpContext aContext) => { return SaveUpload(aStore, await Api.Body(aContext), "Logs"); });

            aOpen.MapPost("/UploadAppDatabaseFile", async (HttpContext aContext) => { return SaveUpload(aStore, await Api.Body(aContext), "Databases"); });
        }

        /// <summary>
        /// Scores a user exam from its stored answers: the share of questions whose selected options are exactly
        /// the correct ones, against the exam's pass mark. A failing score with resets left is refused
        /// ([Failed Minimum Score]) so the user can retry; with none left the exam is submitted as failed.
        /// </summary>
        public static IResult Submit(Store aStore, long aUserExamID)
        {
            Row lUserExam = aStore.Find("UserExam", aUserExamID);
            if (lUserExam == null)
            {
                return Api.Message(false, "The exam was not found.");
            }
            Row lExam = aStore.Find("Exam", lUserExam.Int("ExamID"));
            List<Row> lUserQuestions = aStore.Rows("UserQuestion", "UserExamMapID = ?", aUserExamID);
            int lAnswered = lUserQuestions.Count(x => x.Bool("HasAnswered"));
            if (lUserExam.Bool("IsSubmitted"))
            {
                return Api.Message(false, "[Exam Not Submittable] The exam has already been submitted.");
            }
            if (lAnswered < (lExam.NInt("RequiredQuestionCount") ?? lUserQuestions.Count) || (lExam.Date("EndDate") != null && lExam.Date("EndDate") < DateTime.UtcNow))
            {
                return Api.Message(false, $"[Exam Not Submittable] {lAnswered} of {lUserQuestions.Count} questions are answered.");
            }
            if (aStore.Count("EvaluationQuestion", "ExamID = ? AND IsRequired = 1", lExam.Int("ExamID")) > 0 && aStore.Count("EvaluationResponse", "UserExamID = ?", aUserExamID) == 0)
            {
                return Api.Message(false, "[Evaluation Required] Please complete the evaluation before submitting.");
            }

            double lScore = lUserQuestions.Count == 0 ? 0 : Math.Round(100.0 * lUserQuestions.Count(x => x.Bool("HasAnsweredCorrectly")) / lUserQuestions.Count, 2);
            bool lIsPassed = lScore >= lExam.Double("MinimumPassingScore");
            bool lHasResetLeft = lExam.NInt("MaxExamReset") == null || lUserExam.Int("ExamResetCount") < lExam.Int("MaxExamReset");
            Row lValues = new Row
            {
                ["OriginalScore"] = lUserExam["OriginalScore"] ?? lScore,
                ["HighestScore"] = Math.Max(lScore, lUserExam.NInt("HighestScore") == null ? 0 : lUserExam.Double("HighestScore")),
                ["LastModifiedDate"] = Store.Now(),
            };
            if (!lIsPassed && lHasResetLeft && !lUserExam.Bool("IsInteractiveMode"))
            {
                aStore.Update("UserExam", aUserExamID, lValues);
                return Api.Message(false, $"[Failed Minimum Score] Your score of {lScore}% is below the passing score of {lExam.Double("MinimumPassingScore")}%.");
            }
            lValues["IsSubmitted"] = true;
            lValues["SubmissionDate"] = Store.Now();
            lValues["UserExamStatusID"] = lIsPassed ? Rules.c_userExamStatusPassed : Rules.c_userExamStatusFailed;
            aStore.Update("UserExam", aUserExamID, lValues);

            Row lEnrolment = aStore.Find("UserLearningActivity", lUserExam.NInt("UserLearningActivityID"));
            if (lEnrolment != null)
            {
                Row lActivity = aStore.Find("LearningActivity", lEnrolment.Int("LearningActivityID"));
                Row lEnrolmentValues = new Row();
                if (lActivity.NInt("PreExamID") == lExam.Int("ExamID"))
                {
                    lEnrolmentValues["PreExamCompletionTime"] = Store.Now();
                }
                if (lActivity.NInt("PostExamID") == lExam.Int("ExamID"))
                {
                    lEnrolmentValues["PostExamCompleteTime"] = Store.Now();
                }
                if (lActivity.NInt("AssessmentExamID") == lExam.Int("ExamID"))
                {
                    lEnrolmentValues["IsAssessmentExamCompleted"] = true;
                }
                aStore.Update("UserLearningActivity", lEnrolment.Int("UserLearningActivityID"), lEnrolmentValues);
                Rules.UpdateUserActivityStatus(aStore, lEnrolment.Int("UserLearningActivityID"));
                if (lIsPassed && aStore.Count("CreditType", "LearningActivityID = ?", lActivity.Int("LearningActivityID")) > 0)
                {
                    aStore.Update("UserExam", aUserExamID, new Row { ["IsCreditAvailableForManualRequest"] = true });
                    return Api.Message(true, "[Request Credit]", JsonSerializer.Serialize(CreditInfo(aStore, aStore.Find("UserLearningActivity", lEnrolment.Int("UserLearningActivityID")))));
                }
            }
            return lIsPassed ? Api.Message(true, $"You passed with a score of {lScore}%.")
                : Api.Message(true, $"[Exam Failed] Your score of {lScore}% is below the passing score of {lExam.Double("MinimumPassingScore")}%.");
        }

        /// <summary>
        /// Clears all answers, or only the wrong ones, and counts the reset. Before submission (a failing score
        /// refused) the exam's MaxExamReset limits the resets; once the exam is submitted (failed with no resets
        /// left), only AllowResetPostSubmission decides.
        /// </summary>
        private static IResult Reset(Store aStore, long aUserExamID, bool aIsIncorrectOnly)
        {
            Row lUserExam = aStore.Find("UserExam", aUserExamID);
            if (lUserExam == null)
            {
                return Api.Message(false, "The exam was not found.");
            }
            Row lExam = aStore.Find("Exam", lUserExam.Int("ExamID"));
            if (!lUserExam.Bool("IsSubmitted") && lExam.NInt("MaxExamReset") != null && lUserExam.Int("ExamResetCount") >= lExam.Int("MaxExamReset"))
            {
                return Api.Message(false, "No resets are left for this exam.");
            }
            if (lUserExam.Bool("IsSubmitted") && !lExam.Bool("AllowResetPostSubmission"))
            {
                return Api.Message(false, "This exam can't be reset once submitted.");
            }
            string lNow = Store.Now();
            foreach (Row lUserQuestion in aStore.Rows("UserQuestion", "UserExamMapID = ?", aUserExamID).Where(x => !aIsIncorrectOnly || !x.Bool("HasAnsweredCorrectly")))
            {
                aStore.Update("UserQuestion", lUserQuestion.Int("UserQuestionID"), new Row
                {
                    ["AnsweredDateTime"] = null, ["HasAnswered"] = false, ["HasAnsweredCorrectly"] = false, ["AnswerResetDate"] = lNow, ["LastModifiedDate"] = lNow,
                });
                foreach (Row lOption in aStore.Rows("UserAnswerOption", "UserQuestionID = ?", lUserQuestion.Int("UserQuestionID")))
                {
                    aStore.Update("UserAnswerOption", lOption.Int("UserAnswerOptionID"), new Row { ["IsSelected"] = false });
                }
            }
            aStore.Update("UserExam", aUserExamID, new Row
            {
                ["ExamResetCount"] = lUserExam.Int("ExamResetCount") + 1,
                ["IsSubmitted"] = false,
                ["SubmissionDate"] = null,
                ["UserExamStatusID"] = Rules.c_userExamStatusInProgress,
                ["LastModifiedDate"] = lNow,
            });
            return Api.Message(true);
        }

        private static Dictionary<string, object> CreditInfo(Store aStore, Row aEnrolment)
        {
            List<object> lInfo = new List<object>();
            foreach (Row lType in aStore.Rows("CreditType", "LearningActivityID = ?", aEnrolment.Int("LearningActivityID")))
            {
                Row lRequest = aStore.First("CreditRequest", "UserLearningActivityID = ? AND CreditTypeID = ?", aEnrolment.Int("UserLearningActivityID"), lType.Int("CreditTypeID"));
                lInfo.Add(new Dictionary<string, object>
                {
                    ["CreditTypeID"] = lType.Int("CreditTypeID"),
                    ["CreditTypeName"] = lType.Str("CreditTypeName"),
                    ["MaxCreditAllowed"] = lType.Double("MaxCreditAllowed"),
                    ["AllowWaiveCredit"] = lType.Bool("AllowWaiveCredit"),
                    ["HasRequestedCredit"] = lRequest != null && !lRequest.Bool("IsWaived"),
                    ["HasWaivedCredit"] = lRequest != null && lRequest.Bool("IsWaived"),
                    ["RequestedCreditAmount"] = lRequest?["RequestedCreditAmount"],
                    ["RequiredDataFieldList"] = aStore.Rows("CustomField", "CreditTypeID = ?", lType.Int("CreditTypeID")),
                    ["AdditionalInfoInstruction"] = lType.Str("AdditionalInfoInstruction"),
                });
            }
            return new Dictionary<string, object> { ["CreditInfoList"] = lInfo };
        }

        /// <summary>
        /// A credit request (0 waives it), checked against the credit type's maximum; the course must be complete
        /// or the exam passed.
        /// </summary>
        private static IResult SubmitCredit(Store aStore, JsonElement aBody)
        {
            Row lUserExam = aStore.Find("UserExam", aBody.Long("UserExamID"));
            Row lEnrolment = aStore.Find("UserLearningActivity", aBody.Long("UserLearningActivityID") ?? lUserExam?.NInt("UserLearningActivityID"));
            JsonElement lPair = aBody.Get("CreditTypeIDRequestedAmountPair");
            Row lType = aStore.Find("CreditType", lPair.Long("Key"));
            double lAmount = lPair.Get("Value").ValueKind == JsonValueKind.Number ? lPair.Get("Value").GetDouble() : 0;
            if (lEnrolment == null || lType == null || lType.Int("LearningActivityID") != lEnrolment.Int("LearningActivityID"))
            {
                return Api.Message(false, "This credit can't be requested for this course.");
            }
            bool lIsEligible = lUserExam != null ? lUserExam.Int("UserExamStatusID") == Rules.c_userExamStatusPassed : lEnrolment.Int("UserLearningActivityStatusID") == Rules.c_userActivityStatusCompleted;
            if (!lIsEligible)
            {
                return Api.Message(false, "Credit can be requested once the course is complete.");
            }
            if (lAmount < 0 || lAmount > lType.Double("MaxCreditAllowed") || (lAmount == 0 && !lType.Bool("AllowWaiveCredit")))
            {
                return Api.Message(false, $"The amount must be between 0 and {lType.Double("MaxCreditAllowed")}.");
            }
            aStore.Delete("CreditRequest", "UserLearningActivityID = ? AND CreditTypeID = ?", lEnrolment.Int("UserLearningActivityID"), lType.Int("CreditTypeID"));
            aStore.Insert("CreditRequest", new Row
            {
                ["UserID"] = lEnrolment.Int("UserID"),
                ["CreditTypeID"] = lType.Int("CreditTypeID"),
                ["UserLearningActivityID"] = lEnrolment.Int("UserLearningActivityID"),
                ["UserExamID"] = lUserExam?.Int("UserExamMapID"),
                ["RequestedCreditAmount"] = lAmount,
                ["IsWaived"] = lAmount == 0,
                ["RequestDate"] = Store.Now(),
                ["CustomFieldValues"] = aBody.Get("CustomFieldIDValuePairList").ValueKind == JsonValueKind.Array ? aBody.Get("CustomFieldIDValuePairList").GetRawText() : "[]",
            });
            aStore.Update("UserLearningActivity", lEnrolment.Int("UserLearningActivityID"), new Row { ["CreditStatus"] = lAmount == 0 ? "Waived" : "Requested", ["HasCreditsForManualRequest"] = false });
            return Api.Message(true, lAmount == 0 ? "The credit was waived." : $"{lAmount} {lType.Str("CreditTypeName")} credit requested.");
        }

        /// <summary>
        /// A log or database file the app uploads as base64, written under Uploads/&lt;kind&gt;/&lt;device&gt;/.
        /// </summary>
        private static IResult SaveUpload(Store aStore, JsonElement aBody, string aKind)
        {
            string lFolder = Path.Combine(aStore.FileFolder, aKind, Path.GetFileName(aBody.Text("DeviceGuid") ?? "unknown"));
            Directory.CreateDirectory(lFolder);
            string lName = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "_" + Path.GetFileName(aBody.Text("FileName") ?? "upload");
            File.WriteAllBytes(Path.Combine(lFolder, lName), Convert.FromBase64String(aBody.Text("Base64LogFileData") ?? ""));
            return Api.Message(true);
        }

        /// <summary>
        /// Stores one level of the SCORM tracking tree: each record keeps its server id when it has one, gets a
        /// new one otherwise, and is tied to its parent through the parent's mobile-to-server map.
        /// </summary>
        private static Dictionary<long, long> StoreTree(Store aStore, IEnumerable<JsonElement> aRecords, string aTable, string aIDName, string aParentIDName, string aParentTable, Dictionary<long, long> aParentMap)
        {
            Dictionary<long, long> lMap = new Dictionary<long, long>();
            foreach (JsonElement lRecord in aRecords)
            {
                Row lValues = new Row();
                foreach (JsonProperty lProperty in lRecord.EnumerateObject().Where(x => !x.Name.StartsWith("Server") && !x.Name.StartsWith("Mobile")))
                {
                    // The app sends the SCORM module and item as ScormModuleID and ScormItemID.
                    lValues[lProperty.Name.Replace("Scorm", "SCORM")] = Store.ToValue(lProperty.Value);
                }
                if (aParentIDName != null)
                {
                    long? lParentID = lRecord.Long("Server" + aParentIDName + "ID");
                    if (lParentID == null && aParentMap.TryGetValue(lRecord.Long("Mobile" + aParentIDName + "ID") ?? 0, out long lMappedID))
                    {
                        lParentID = lMappedID;
                    }
                    lValues[aParentTable + "ID"] = lParentID;
                }
                else
                {
                    lValues["UserLearningActivityID"] = lRecord.Long("ServerUserLearningActivityID");
                }
                long? lServerID = lRecord.Long("Server" + aIDName + "ID");
                if (lServerID.HasValue && aStore.Find(aTable, lServerID) != null)
                {
                    aStore.Update(aTable, lServerID.Value, lValues);
                }
                else
                {
                    lServerID = aStore.Insert(aTable, lValues);
                }
                lMap[lRecord.Long("Mobile" + aIDName + "ID") ?? 0] = lServerID.Value;
            }
            return lMap;
        }

        private static List<object> Pairs(Dictionary<long, long> aMap)
        {
            return aMap.Select(x => (object)new { Key = x.Key, Value = x.Value }).ToList();
        }
    }
}
