// Stand-in for the learning platform's web service: opening and downloading a course (enrolment, its content, its
// evaluation and assignments, the user's progress on it) and the pages, media and packages it links to.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace MelviTec.Server
{
    public static class ActivityRoutes
    {
        public static Dictionary<string, object> UserAssignmentData(Store aStore, List<long> aEnrolmentIDs)
        {
            List<Row> lUserAssignments = aStore.In("UserAssignment", "UserLearningActivityID", aEnrolmentIDs);
            List<Row> lUserAssignmentDocuments = aStore.In("UserAssignmentDocument", "UserAssignmentID", lUserAssignments.Select(x => (long)x.Int("UserAssignmentID")));
            List<long> lDocumentIDs = lUserAssignmentDocuments.Select(x => (long)x.Int("DocumentID"))
                .Concat(lUserAssignments.Where(x => x.NInt("FeedbackDocumentID") != null).Select(x => (long)x.Int("FeedbackDocumentID"))).ToList();
            return new Dictionary<string, object>
            {
                ["DocumentList"] = aStore.In("Document", "DocumentID", lDocumentIDs),
                ["UserAssignmentList"] = lUserAssignments,
                ["UserAssignmentDocumentList"] = lUserAssignmentDocuments,
            };
        }

        /// <summary>
        /// The user's module and section progress and SCORM tracking for a set of enrolments.
        /// </summary>
        public static Dictionary<string, object> UserProgressData(Store aStore, List<long> aEnrolmentIDs)
        {
            List<Row> lModules = aStore.In("UserLearningActivityModule", "UserLearningActivityID", aEnrolmentIDs);
            List<Row> lScormModules = aStore.In("UserSCORMModule", "UserLearningActivityID", aEnrolmentIDs);
            List<Row> lScormItems = aStore.In("UserSCORMItem", "UserSCORMModuleID", lScormModules.Select(x => (long)x.Int("UserSCORMModuleID")));
            List<long> lScormItemIDs = lScormItems.Select(x => (long)x.Int("UserSCORMItemID")).ToList();
            List<Row> lInteractions = aStore.In("UserSCORMItemInteraction", "UserSCORMItemID", lScormItemIDs);
            return new Dictionary<string, object>
            {
                ["UserLearningActivityModules"] = lModules,
                ["UserLearningActivityModuleSections"] = aStore.In("UserLearningActivityModuleSection", "UserLearningActivityModuleID", lModules.Select(x => (long)x.Int("UserLearningActivityModuleID"))),
                ["UserSCORMModules"] = lScormModules,
                ["UserSCORMItems"] = lScormItems,
                ["UserSCORMItemInteractions"] = lInteractions,
                ["UserSCORMItemObjectives"] = aStore.In("UserSCORMItemObjective", "UserSCORMItemID", lScormItemIDs),
                ["UserSCORMItemInteractionObjectives"] = aStore.In("UserSCORMItemInteractionObjective", "UserSCORMItemInteractionID", lInteractions.Select(x => (long)x.Int("UserSCORMItemInteractionID"))),
            };
        }

        public static void Map(WebApplication aApp, RouteGroupBuilder aSecure, Store aStore)
        {
            // Enrols the user: the enrolment, its module and section rows, its SCORM tracking rows (a module per
            // package, an item per SCORM item), and a user exam for each exam of the activity. An existing enrolment is kept and only given the exams it lacks.
            aSecure.MapPost("/GenerateUserLearningActivity", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                long lUserID = lBody.Long("UserID") ?? Api.UserID(aContext);
                long lActivityID = lBody.Long("LearningActivityID") ?? 0;
                bool? lDoGenerateLearningMode = lBody.Get("DoGenerateLearningModeAssessmentExam").ValueKind == JsonValueKind.Undefined || lBody.Get("DoGenerateLearningModeAssessmentExam").ValueKind == JsonValueKind.Null
                    ? (bool?)null : lBody.Flag("DoGenerateLearningModeAssessmentExam");
                if (aStore.Find("LearningActivity", lActivityID) == null || !Rules.HasAccess(aStore, lUserID, lActivityID))
                {
                    return Api.Message(false, "You do not have access to this course.");
                }
                Row lEnrolment = aStore.First("UserLearningActivity", "UserID = ? AND LearningActivityID = ?", lUserID, lActivityID);
                if (lEnrolment == null)
                {
                    string lNow = Store.Now();
                    long lEnrolmentID = aStore.Insert("UserLearningActivity", new Row
                    {
                        ["UserID"] = lUserID,
                        ["LearningActivityID"] = lActivityID,
                        ["ActivityStartTime"] = lNow,
                        ["ActivityLastVisitedTime"] = lNow,
                        ["LastModifiedDate"] = lNow,
                    });
                    foreach (Row lModule in aStore.Rows("LearningActivityModule", "LearningActivityID = ?", lActivityID))
                    {
                        long lUserModuleID = aStore.Insert("UserLearningActivityModule", new Row { ["UserLearningActivityID"] = lEnrolmentID, ["LearningActivityModuleID"] = lModule.Int("LearningActivityModuleID") });
                        foreach (Row lSection in aStore.Rows("LearningActivityModuleSection", "LearningActivityModuleID = ?", lModule.Int("LearningActivityModuleID")))
                        {
                            aStore.Insert("UserLearningActivityModuleSection", new Row { ["UserLearningActivityModuleID"] = lUserModuleID, ["LearningActivityModuleSectionID"] = lSection.Int("LearningActivityModuleSectionID") });
                        }
                    }
                    List<long> lAssetIDs = aStore.Rows("LearningActivityAsset", "LearningActivityID = ?", lActivityID).Select(x => (long)x.Int("LearningActivityAssetID")).ToList();
                    foreach (Row lScormModule in aStore.In("SCORMModule", "LearningActivityAssetID", lAssetIDs))
                    {
                        long lUserScormModuleID = aStore.Insert("UserSCORMModule", new Row { ["UserLearningActivityID"] = lEnrolmentID, ["SCORMModuleID"] = lScormModule.Int("SCORMModuleID") });
                        foreach (Row lScormItem in aStore.Rows("SCORMItem", "SCORMModuleID = ?", lScormModule.Int("SCORMModuleID")))
                        {
                            aStore.Insert("UserSCORMItem", new Row { ["UserSCORMModuleID"] = lUserScormModuleID, ["SCORMItemID"] = lScormItem.Int("SCORMItemID") });
                        }
                    }
                    lEnrolment = aStore.Find("UserLearningActivity", lEnrolmentID);
                }
                Rules.GenerateMissingUserExams(aStore, lEnrolment, lDoGenerateLearningMode);
                return Api.Message(true, "", lEnrolment.Int("UserLearningActivityID").ToString());
            });

            aSecure.MapPost("/GenerateUserLearningActivityMissingExam", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                Row lEnrolment = aStore.Find("UserLearningActivity", lBody.Long("UserLearningActivityID"));
                if (lEnrolment == null)
                {
                    return Api.Message(false, "Unknown enrolment.");
                }
                JsonElement lMode = lBody.Get("DoGenerateLearningModeAssessmentExam");
                int lCount = Rules.GenerateMissingUserExams(aStore, lEnrolment, lMode.ValueKind == JsonValueKind.True ? true : (lMode.ValueKind == JsonValueKind.False ? false : (bool?)null));
                return Api.Message(true, "", lCount.ToString());
            });

            // A free course (price below one cent for the user's membership level) is granted on request.
            aSecure.MapPost("/GenerateFreeActivityPurchase", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                long lUserID = lBody.Long("UserID") ?? Api.UserID(aContext);
                Row lActivity = aStore.Find("LearningActivity", lBody.Long("LearningActivityID"));
                Row lUser = aStore.Find("User", lUserID);
                if (lActivity == null || lUser == null)
                {
                    return Api.Message(false, "Unknown course or user.");
                }
                Row lPrice = aStore.First("LearningActivityPrice", "LearningActivityID = ? AND MembershipLevelID = ?", lActivity.Int("LearningActivityID"), lUser.Int("MembershipLevelID"));
                if ((lPrice != null ? lPrice.Double("Price") : lActivity.Double("Price")) >= 0.01)
                {
                    return Api.Message(false, "This course is not free.");
                }
                aStore.Delete("LearningActivityAccess", "UserID = ? AND LearningActivityID = ?", lUserID, lActivity.Int("LearningActivityID"));
                aStore.Insert("LearningActivityAccess", new Row { ["UserID"] = lUserID, ["LearningActivityID"] = lActivity.Int("LearningActivityID") });
                aStore.Insert("Purchase", new Row { ["PurchaseID"] = 0L, ["UserID"] = lUserID, ["LearningActivityID"] = lActivity.Int("LearningActivityID"), ["Amount"] = 0.0, ["PurchaseDate"] = Store.Now() });
                return Api.Message(true);
            });

            aSecure.MapGet("/LearningActivityPropertys", () => Api.Json(aStore.Rows("LearningActivityProperty")));

            aSecure.MapGet("/AssetPackageUrlByLearningActivityID/{aID:long}", (HttpContext aContext, long aID) =>
                Api.Json(Rules.PackageFiles(aStore, aID, false).Count == 0 ? null : Api.SiteUrl(aContext) + "Package/Activity/" + aID));

            aSecure.MapGet("/AssetCoverImagePackageUrlByLearningActivityID/{aID:long}", (HttpContext aContext, long aID) =>
                Api.Json(Rules.PackageFiles(aStore, aID, true).Count == 0 ? null : Api.SiteUrl(aContext) + "Package/ActivityCover/" + aID));

            aSecure.MapGet("/GetCompleteLearningActivityData/{aID:long}", (HttpContext aContext, long aID) =>
            {
                Row lActivity = aStore.Find("LearningActivity", aID);
                if (lActivity == null)
                {
                    return Results.NotFound();
                }
                List<Row> lModules = aStore.Rows("LearningActivityModule", "LearningActivityID = ?", aID);
                return Api.Json(new Dictionary<string, object>
                {
                    ["LearningActivity"] = Rules.LearningActivity(aStore, aContext, lActivity),
                    ["LearningActivityModules"] = lModules,
                    ["LearningActivityModuleSections"] = aStore.In("LearningActivityModuleSection", "LearningActivityModuleID", lModules.Select(x => (long)x.Int("LearningActivityModuleID"))),
                    ["LearningActivityPropertyValues"] = aStore.Rows("LearningActivityPropertyValue", "LearningActivityID = ?", aID),
                    ["ActivityOverviewInformationList"] = aStore.Rows("LearningActivityInformation", "LearningActivityID = ?", aID),
                });
            });

            aSecure.MapGet("/GetCompleteLearningActivityEvaluationData/{aID:long}", (long aID) =>
                Api.Json(EvaluationData(aStore, aStore.Rows("EvaluationQuestion", "LearningActivityID = ?", aID))));

            aSecure.MapGet("/GetCompleteAssignmentData/{aID:long}", (long aID) =>
            {
                List<Row> lAssignments = aStore.Rows("Assignment", "LearningActivityID = ?", aID);
                return Api.Json(new Dictionary<string, object>
                {
                    ["ClientAssignmentFeedbackList"] = aStore.Rows("ClientAssignmentFeedback"),
                    ["AssignmentList"] = lAssignments,
                    ["AssignmentUploadFriendlyNameList"] = aStore.In("AssignmentUploadFriendlyName", "AssignmentID", lAssignments.Select(x => (long)x.Int("AssignmentID"))),
                });
            });

            aSecure.MapGet("/LearningActivityAssetCompleteRecordsByLearningActivityID/{aID:long}", (HttpContext aContext, long aID) =>
            {
                List<Row> lAssets = aStore.Rows("LearningActivityAsset", "LearningActivityID = ?", aID);
                List<Row> lScormModules = aStore.In("SCORMModule", "LearningActivityAssetID", lAssets.Select(x => (long)x.Int("LearningActivityAssetID")));
                return Api.Json(new Dictionary<string, object>
                {
                    ["LearningActivityAssets"] = lAssets.Select(x => Rules.LearningActivityAsset(aContext, x)).ToList(),
                    ["SCORMModules"] = lScormModules,
                    ["SCORMItems"] = aStore.In("SCORMItem", "SCORMModuleID", lScormModules.Select(x => (long)x.Int("SCORMModuleID"))),
                });
            });

            aSecure.MapGet("/GetCompleteUserLearningActivityData/{aUserID:long}/{aID:long}", (long aUserID, long aID) =>
            {
                Row lEnrolment = aStore.First("UserLearningActivity", "UserID = ? AND LearningActivityID = ?", aUserID, aID);
                if (lEnrolment == null)
                {
                    return Results.NotFound();
                }
                List<long> lEnrolmentIDs = new List<long> { lEnrolment.Int("UserLearningActivityID") };
                Dictionary<string, object> lAnswer = ActivityRoutes.UserProgressData(aStore, lEnrolmentIDs);
                lAnswer["UserLearningActivity"] = lEnrolment;
                lAnswer["LearningActivityAssetViewHistories"] = aStore.In("LearningActivityAssetViewHistory", "UserLearningActivityID", lEnrolmentIDs);
                List<long> lSessionIDs = aStore.In("LiveLearningActivity", "LearningActivityID", new[] { aID })
                    .SelectMany(x => aStore.Rows("LiveLearningActivitySession", "LiveLearningActivityID = ?", x.Int("LiveLearningActivityID"))).Select(x => (long)x.Int("LiveLearningActivitySessionID")).ToList();
                lAnswer["UserLiveLearningActivitySessionRegistrations"] = aStore.In("UserLiveLearningActivitySessionRegistration", "LiveLearningActivitySessionID", lSessionIDs).Where(x => x.Int("UserID") == aUserID).ToList();
                return Api.Json(lAnswer);
            });

            aSecure.MapGet("/GetCompleteUserAssignmentData/{aUserID:long}/{aID:long}", (long aUserID, long aID) =>
                Api.Json(UserAssignmentData(aStore, aStore.Rows("UserLearningActivity", "UserID = ? AND LearningActivityID = ?", aUserID, aID).Select(x => (long)x.Int("UserLearningActivityID")).ToList())));

            aSecure.MapGet("/EvaluationResponsesByLearningActivityIDAndUserID/{aID:long}/{aUserID:long}", (long aID, long aUserID) =>
                Api.Json(aStore.In("EvaluationResponse", "UserLearningActivityID", aStore.Rows("UserLearningActivity", "UserID = ? AND LearningActivityID = ?", aUserID, aID).Select(x => (long)x.Int("UserLearningActivityID")))));

            // Media and packages, without authorization, with Content-Length, HEAD and Range.
            aApp.MapMethods("/Media/{**aPath}", new[] { "GET", "HEAD" }, (string aPath) => FileResult(aStore, aPath));
            foreach (string lHandler in new[] { "ImageHandler.ashx", "AudioHandler.ashx", "VideoHandler.ashx" })
            {
                aApp.MapMethods("/" + lHandler, new[] { "GET", "HEAD" }, (string path) => FileResult(aStore, path));
            }
            aApp.MapMethods("/Package/Activity/{aID:long}", new[] { "GET", "HEAD" }, (long aID) => Zip(Rules.PackageFiles(aStore, aID, false)));
            aApp.MapMethods("/Package/ActivityCover/{aID:long}", new[] { "GET", "HEAD" }, (long aID) => Zip(Rules.PackageFiles(aStore, aID, true)));
            aApp.MapMethods("/Package/Exam/{aExamID:long}/{aKind}", new[] { "GET", "HEAD" }, (long aExamID, string aKind) =>
                Zip(Rules.Files(aStore, ExamRoutes.QuestionMediaPaths(aStore, Rules.ExamQuestionPool(aStore, aExamID).Select(x => (long)x.Int("QuestionID")), aKind))));
            aApp.MapMethods("/Package/Questions/{aKind}", new[] { "GET", "HEAD" }, (string aKind, string ids) =>
                Zip(Rules.Files(aStore, ExamRoutes.QuestionMediaPaths(aStore, (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse), aKind))));
        }

        public static Dictionary<string, object> EvaluationData(Store aStore, List<Row> aQuestions)
        {
            List<long> lQuestionIDs = aQuestions.Select(x => (long)x.Int("EvaluationQuestionID")).ToList();
            return new Dictionary<string, object>
            {
                ["EvaluationQuestionList"] = aQuestions,
                ["EvaluationAnswerOptionList"] = aStore.In("EvaluationAnswerOption", "EvaluationQuestionID", lQuestionIDs),
                ["EvalQuestionMatrixItemXList"] = aStore.In("EvalQuestionMatrixItemX", "EvaluationQuestionID", lQuestionIDs),
                ["EvalQuestionMatrixItemYList"] = aStore.In("EvalQuestionMatrixItemY", "EvaluationQuestionID", lQuestionIDs),
                ["EvalQuestionMatrixItemList"] = aStore.In("EvalQuestionMatrixItem", "EvaluationQuestionID", lQuestionIDs),
            };
        }

        private static IResult FileResult(Store aStore, string aPath)
        {
            Row lFile = aStore.First("File", "Path = ?", aPath ?? "");
            return lFile == null ? Results.NotFound() : Results.File(Convert.FromBase64String(lFile.Str("ContentBase64")), lFile.Str("ContentType"), Path.GetFileName(aPath), enableRangeProcessing: true);
        }

        /// <summary>
        /// A zip of stored files, named as the app keeps them (flattened), built on each request.
        /// </summary>
        private static IResult Zip(Dictionary<string, byte[]> aFiles)
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                using (ZipArchive lArchive = new ZipArchive(lStream, ZipArchiveMode.Create, true))
                {
                    foreach (KeyValuePair<string, byte[]> lFile in aFiles)
                    {
                        using (Stream lEntry = lArchive.CreateEntry(lFile.Key).Open())
                        {
                            lEntry.Write(lFile.Value, 0, lFile.Value.Length);
                        }
                    }
                }
                return Results.File(lStream.ToArray(), "application/zip", "package.zip", enableRangeProcessing: true);
            }
        }
    }
}
