// Stand-in for the learning platform's web service: the calls of the app's login bootstrap and its scheduled data
// sync (SyncManager.PerformUserLoginSync and PerformScheduledDataSync): settings, membership levels, the user,
// device statistics, exams, categories, the catalogue, messages, the user's courses, access and exams, and the
// change checks run once something is downloaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace MelviTec.Server
{
    public static class SyncRoutes
    {
        public static void Map(RouteGroupBuilder aOpen, RouteGroupBuilder aSecure, Store aStore)
        {
            aOpen.MapGet("/NASystemSettingBySettingName/{aName}", (HttpContext aContext, string aName) =>
            {
                Row lSetting = aStore.First("SystemSetting", "SettingName = ?", aName);
                return lSetting == null ? Results.NotFound() : Api.Json(new { SettingValue = Rules.Expand(aContext, lSetting.Str("SettingValue")) });
            });

            aOpen.MapGet("/NAConfigurationByConfigName/{aName}", (HttpContext aContext, string aName) =>
            {
                Row lConfiguration = aStore.First("Configuration", "ConfigName = ?", aName);
                return lConfiguration == null ? Results.NotFound() : Api.Json(new { ConfigValue = Rules.Expand(aContext, lConfiguration.Str("ConfigValue")) });
            });

            aSecure.MapGet("/CurrentClientAllMembershipLevels", () => Api.Json(aStore.Rows("MembershipLevel")));

            aSecure.MapGet("/UserByLoginName/{aLoginName}", (string aLoginName) =>
            {
                Row lUser = aStore.First("User", "LoginName = ? COLLATE NOCASE", aLoginName);
                return lUser == null ? Results.NotFound() : Api.Json(lUser.Without("PasswordHash"));
            });

            aSecure.MapPost("/UploadMobileAppStatistic", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                Row lDevice = new Row
                {
                    ["DeviceGuid"] = lBody.Text("DeviceGuid") ?? "",
                    ["UserID"] = lBody.Long("UserID") ?? Api.UserID(aContext),
                    ["LastLoginDate"] = lBody.Date("LastLoginDate"),
                    ["AppVersion"] = lBody.Text("AppVersion") ?? "",
                    ["PushNotificationToken"] = lBody.Text("PushNotificationToken") ?? "",
                    ["DeviceInformation"] = lBody.Text("DeviceInformation") ?? "",
                    ["IsAndroidDevice"] = lBody.Flag("IsAndroidDevice"),
                    ["IsIOSDevice"] = lBody.Flag("IsIOSDevice"),
                };
                Row lExisting = aStore.First("Device", "DeviceGuid = ?", lDevice.Str("DeviceGuid"));
                if (lExisting == null)
                {
                    aStore.Insert("Device", lDevice);
                }
                else
                {
                    aStore.Update("Device", lExisting.Int("DeviceID"), lDevice);
                }
                aStore.Update("User", lDevice.Int("UserID"), new Row { ["LastLoginDate"] = lDevice["LastLoginDate"] ?? Store.Now() });
                return Api.Message(true);
            });

            // The user's first profile page not yet sent (PageRoutes' UpdateProfile.aspx), or null.
            aSecure.MapGet("/PendingUserInterceptUrl/{aUserID:long}", (HttpContext aContext, long aUserID) =>
            {
                Row lPage = aStore.First("UserInterceptPage", "UserID = ? AND CompletedDate IS NULL", aUserID);
                return Api.Json(lPage == null ? null : Rules.Expand(aContext, "~/Public/UpdateProfile.aspx?Key=" + lPage.Str("PageKey")));
            });

            // The exams the device lacks or holds at an older modification date.
            aSecure.MapPost("/ModifiedPublishedAndExpiredExams", async (HttpContext aContext) =>
            {
                Dictionary<long, DateTime?> lKnown = new Dictionary<long, DateTime?>();
                foreach (JsonElement lPair in (await Api.Body(aContext)).Items())
                {
                    lKnown[lPair.Long("Key") ?? 0] = Store.ParseDate(lPair.Text("Value"));
                }
                List<Row> lExams = aStore.Rows("Exam")
                    .Where(x => !lKnown.ContainsKey(x.Int("ExamID")) || lKnown[x.Int("ExamID")] == null || x.Date("LastModifiedDate") > lKnown[x.Int("ExamID")])
                    .Select(x => Rules.Exam(aStore, x)).ToList();
                return Api.Json(lExams);
            });

            aSecure.MapGet("/ExamTypes", () => Api.Json(aStore.Rows("ExamType")));

            aSecure.MapGet("/AllCategories", () => Api.Json(aStore.Rows("Category")));

            aSecure.MapPost("/ExamCategoryRequiredQuestionCountByExamIDList", async (HttpContext aContext) =>
            {
                List<long> lExamIDs = (await Api.Body(aContext)).Items().Select(x => x.Long() ?? 0).ToList();
                return Api.Json(aStore.In("ExamCategoryRequiredQuestionCount", "ExamID", lExamIDs));
            });

            aSecure.MapGet("/ClientShadowExams", () => Api.Json(aStore.Rows("ShadowExam")));

            aSecure.MapGet("/LearningActivityListData", (HttpContext aContext) => Api.Json(new Dictionary<string, object>
            {
                ["LearningActivityList"] = aStore.Rows("LearningActivity").Select(x => Rules.LearningActivity(aStore, aContext, x)).ToList(),
                ["LiveLearningActivityList"] = aStore.Rows("LiveLearningActivity"),
                ["LiveLearningActivitySessionList"] = aStore.Rows("LiveLearningActivitySession"),
                ["LearningActivityTrackList"] = aStore.Rows("LearningActivityTrack"),
                ["LearningActivityTrackMapList"] = aStore.Rows("LearningActivityTrackMap"),
                ["LearningActivityPriceList"] = aStore.Rows("LearningActivityPrice"),
                ["LearningActivityPrerequisiteList"] = aStore.Rows("LearningActivityPrerequisite"),
                ["LearningActivityTimePrerequisiteRuleList"] = aStore.Rows("LearningActivityTimeBasedPrerequisiteRule"),
                ["LearningActivityTimePrerequisiteList"] = aStore.Rows("LearningActivityTimeBasedPrerequisite"),
                ["TimedReleaseScheduleList"] = aStore.Rows("TimedReleaseSchedule"),
                ["TimedReleaseItemList"] = aStore.Rows("TimedReleaseItem"),
                ["SearchCriteriaList"] = aStore.Rows("SearchCriteria"),
                ["SearchCriteriaOptionList"] = aStore.Rows("SearchCriteriaOption"),
                ["LearningActivitySearchTagList"] = aStore.Rows("LearningActivitySearchTag"),
                ["LearningActivityBundleList"] = aStore.Rows("LearningActivityBundle"),
            }));

            aSecure.MapGet("/CurrentClientActiveMobileAppMessage", () =>
                Api.Json(aStore.Rows("MobileAppMessage", "ExpirationDate IS NULL OR ExpirationDate > ?", Store.Now())));

            // Purchases are made on the web site only (the app has AllowPurchaseFromMobileApp off): nothing to
            // reconcile beyond the stored access.
            aSecure.MapGet("/UpdateUserPurchaseHistory/{aUserID:long}", (long aUserID) =>
                aStore.Find("User", aUserID) == null ? Api.Message(false, "Unknown user") : Api.Message(true));

            aSecure.MapPost("/GetLocalDataServerIntegrityRecords", async (HttpContext aContext) =>
            {
                List<long> lUserIDs = aStore.In("User", "UserID", (await Api.Body(aContext)).Items().Select(x => x.Long() ?? 0)).Select(x => (long)x.Int("UserID")).ToList();
                return Api.Json(new Dictionary<string, object>
                {
                    ["UserIDList"] = lUserIDs,
                    ["UserLearningActivityIDList"] = aStore.In("UserLearningActivity", "UserID", lUserIDs).Select(x => x.Int("UserLearningActivityID")).ToList(),
                    ["UserExamIDList"] = aStore.In("UserExam", "UserID", lUserIDs).Select(x => x.Int("UserExamMapID")).ToList(),
                });
            });

            // The user's course list: enrolments, live session registrations, access and catalogue flags. Each course
            // the user has access to has its catalogue row (the app keeps the favourite mark there), made plain when
            // first asked for.
            aSecure.MapGet("/UserLearningActivityAndAccessWithCatalogByUserID/{aUserID:long}", (long aUserID) =>
            {
                List<Row> lAccess = Rules.UserAccess(aStore, aUserID);
                foreach (Row lCourse in lAccess.Where(x => aStore.First("UserLearningActivityCatalog", "UserID = ? AND LearningActivityID = ?", aUserID, x.Int("LearningActivityID")) == null))
                {
                    aStore.Insert("UserLearningActivityCatalog", new Row { ["UserID"] = aUserID, ["LearningActivityID"] = (long)lCourse.Int("LearningActivityID") });
                }
                return Api.Json(new Dictionary<string, object>
                {
                    ["UserActivityList"] = aStore.Rows("UserLearningActivity", "UserID = ?", aUserID),
                    ["UserLiveLearningActivitySessionRegistrationList"] = aStore.Rows("UserLiveLearningActivitySessionRegistration", "UserID = ?", aUserID),
                    ["UserActivityAccessList"] = lAccess,
                    ["UserActivityCatalogList"] = aStore.Rows("UserLearningActivityCatalog", "UserID = ?", aUserID),
                });
            });

            aSecure.MapGet("/GetUserLearningActivityData/{aUserID:long}/{aLearningActivityID:long}", (long aUserID, long aLearningActivityID) =>
            {
                Row lEnrolment = aStore.First("UserLearningActivity", "UserID = ? AND LearningActivityID = ?", aUserID, aLearningActivityID);
                return lEnrolment == null ? Results.NotFound() : Api.Json(lEnrolment);
            });

            aSecure.MapGet("/UserExamsAndProgressByUserID/{aUserID:long}", (long aUserID) =>
                Api.Json(aStore.Rows("UserExam", "UserID = ?", aUserID).Select(x => Rules.UserExam(aStore, x)).ToList()));

            // Quizzes of the listed user exams that the device lacks or holds at an older date, and the listed
            // quizzes that no longer exist.
            aSecure.MapPost("/ModifiedUserExamQuizAndQuestions", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                Dictionary<long, DateTime?> lKnown = new Dictionary<long, DateTime?>();
                foreach (JsonElement lPair in lBody.Items("UserQuizIDAndServerModifiedDatePairList"))
                {
                    lKnown[lPair.Long("Key") ?? 0] = Store.ParseDate(lPair.Text("Value"));
                }
                List<Row> lQuizzes = aStore.In("UserExamQuiz", "UserExamID", lBody.Items("UserExamIDList").Select(x => x.Long() ?? 0));
                List<Row> lChanged = lQuizzes.Where(x => !lKnown.ContainsKey(x.Int("UserExamQuizID")) || lKnown[x.Int("UserExamQuizID")] == null
                    || x.Date("LastModifiedDateInUTC") > lKnown[x.Int("UserExamQuizID")]).ToList();
                return Api.Json(new Dictionary<string, object>
                {
                    ["UserExamQuizList"] = lChanged,
                    ["UserExamQuizQuestionList"] = aStore.In("UserExamQuizQuestion", "UserExamQuizID", lChanged.Select(x => (long)x.Int("UserExamQuizID"))),
                    ["DeletedUserExamQuizIDList"] = lKnown.Keys.Where(x => !lQuizzes.Any(y => y.Int("UserExamQuizID") == x)).ToList(),
                });
            });

            // Questions of downloaded exams changed after the device's latest, mappings the device lacks, and the
            // device's mappings that were removed.
            aSecure.MapPost("/ModifiedExamQuestionAndMappings", async (HttpContext aContext) =>
            {
                List<Row> lQuestions = new List<Row>();
                List<Row> lMappings = new List<Row>();
                List<long> lRemovedMappingIDs = new List<long>();
                foreach (JsonElement lExamData in (await Api.Body(aContext)).Items("ExamDataList"))
                {
                    long lExamID = lExamData.Long("ExamID") ?? 0;
                    DateTime? lLatest = Store.ParseDate(lExamData.Text("LatestQuestionModifiedDate"));
                    HashSet<long> lKnownMappingIDs = new HashSet<long>(lExamData.Items("ExamQuestionMapIDs").Select(x => x.Long() ?? 0));
                    List<Row> lExamMappings = aStore.Rows("ExamQuestionMap", "ExamID = ?", lExamID);
                    List<Row> lNewMappings = lExamMappings.Where(x => !lKnownMappingIDs.Contains(x.Int("ExamQuestionMapID"))).ToList();
                    lMappings.AddRange(lNewMappings);
                    lRemovedMappingIDs.AddRange(lKnownMappingIDs.Where(x => !lExamMappings.Any(y => y.Int("ExamQuestionMapID") == x)));
                    lQuestions.AddRange(aStore.In("Question", "QuestionID", lExamMappings.Select(x => (long)x.Int("QuestionID")))
                        .Where(x => lLatest == null || x.Date("LastModifiedDate") > lLatest || lNewMappings.Any(y => y.Int("QuestionID") == x.Int("QuestionID"))));
                }
                lQuestions = lQuestions.GroupBy(x => x.Int("QuestionID")).Select(x => x.First()).ToList();
                Dictionary<string, object> lAnswer = ExamRoutes.QuestionData(aStore, aContext, lQuestions);
                return Api.Json(new Dictionary<string, object>
                {
                    ["AssetPackageURL"] = ExamRoutes.QuestionMediaPackageUrl(aStore, aContext, lQuestions),
                    ["ModifiedQuestionSeriesList"] = lAnswer["QuestionSeriesList"],
                    ["ModifiedSeriesDocumentList"] = lAnswer["QuestionSeriesDocumentList"],
                    ["ModifiedQuestionList"] = lAnswer["QuestionList"],
                    ["ModifiedExamQuestionList"] = lMappings,
                    ["AnswerOptionList"] = lAnswer["AnswerOptionList"],
                    ["QuestionImageMapList"] = lAnswer["QuestionImageMap"],
                    ["ImageList"] = lAnswer["ImageList"],
                    ["VideoList"] = lAnswer["VideoList"],
                    ["AudioList"] = lAnswer["AudioList"],
                    ["CodingSectionGroupList"] = new List<Row>(),
                    ["CodingAnswerKeyList"] = new List<Row>(),
                    ["RemovedQuestionMappingIDList"] = lRemovedMappingIDs,
                });
            });

            // The downloaded activities whose content changed after their download date.
            aSecure.MapPost("/GetLearningActivityContentChanges", async (HttpContext aContext) =>
            {
                List<Dictionary<string, object>> lChanges = new List<Dictionary<string, object>>();
                foreach (JsonElement lRequest in (await Api.Body(aContext)).Items())
                {
                    Row lActivity = aStore.Find("LearningActivity", lRequest.Long("LearningActivityID"));
                    DateTime? lDownloadDate = Store.ParseDate(lRequest.Text("DownloadDate"));
                    if (lActivity != null && (lDownloadDate == null || lActivity.Date("LastModifiedDate") > lDownloadDate))
                    {
                        long lID = lActivity.Int("LearningActivityID");
                        List<Row> lModules = aStore.Rows("LearningActivityModule", "LearningActivityID = ?", lID);
                        lChanges.Add(new Dictionary<string, object>
                        {
                            ["LearningActivityID"] = lID,
                            ["LearningAssetList"] = aStore.Rows("LearningActivityAsset", "LearningActivityID = ?", lID).Select(x => Rules.LearningActivityAsset(aContext, x)).ToList(),
                            ["LearningModuleIDList"] = lModules.Select(x => x.Int("LearningActivityModuleID")).ToList(),
                            ["LearningModuleSectionIDList"] = aStore.In("LearningActivityModuleSection", "LearningActivityModuleID", lModules.Select(x => (long)x.Int("LearningActivityModuleID"))).Select(x => x.Int("LearningActivityModuleSectionID")).ToList(),
                            ["LearningActivityPropertyValueList"] = aStore.Rows("LearningActivityPropertyValue", "LearningActivityID = ?", lID),
                            ["ActivityOverviewInformationList"] = aStore.Rows("LearningActivityInformation", "LearningActivityID = ?", lID),
                        });
                    }
                }
                return Api.Json(lChanges);
            });

            aSecure.MapPost("/CompleteUserLearningActivityProgressData", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                List<long> lEnrolmentIDs = aStore.In("UserLearningActivity", "UserLearningActivityID", lBody.Items("UserLearningActivityIDList").Select(x => x.Long() ?? 0))
                    .Select(x => (long)x.Int("UserLearningActivityID")).ToList();
                Dictionary<string, object> lAnswer = new Dictionary<string, object>
                {
                    ["UpdatedUserLearningActivityIDs"] = lEnrolmentIDs,
                    ["UserAssignmentData"] = ActivityRoutes.UserAssignmentData(aStore, lEnrolmentIDs),
                    ["LearningActivityAssetViewHistories"] = aStore.In("LearningActivityAssetViewHistory", "UserLearningActivityID", lEnrolmentIDs),
                };
                foreach (KeyValuePair<string, object> lPair in ActivityRoutes.UserProgressData(aStore, lEnrolmentIDs))
                {
                    lAnswer[lPair.Key] = lPair.Value;
                }
                return Api.Json(lAnswer);
            });

            // Per user exam: its user questions changed after the device's latest or missing on the device, their
            // answer options, and the device's user questions that no longer exist.
            aSecure.MapPost("/ModifiedUserQuestionAndAnswerOptions", async (HttpContext aContext) =>
            {
                JsonElement lBody = await Api.Body(aContext);
                HashSet<long> lCurrentIDs = new HashSet<long>(lBody.Items("CurrentUserQuestionIDList").Select(x => x.Long() ?? 0));
                List<Row> lChanged = new List<Row>();
                foreach (JsonElement lPair in lBody.Items("UserExamIDLatestUserQuestionModifiedDatePairList"))
                {
                    DateTime? lLatest = Store.ParseDate(lPair.Text("Value"));
                    lChanged.AddRange(aStore.Rows("UserQuestion", "UserExamMapID = ?", lPair.Long("Key") ?? 0)
                        .Where(x => !lCurrentIDs.Contains(x.Int("UserQuestionID")) || lLatest == null || x.Date("LastModifiedDate") > lLatest));
                }
                HashSet<long> lExistingIDs = new HashSet<long>(aStore.In("UserQuestion", "UserQuestionID", lCurrentIDs).Select(x => (long)x.Int("UserQuestionID")));
                return Api.Json(new Dictionary<string, object>
                {
                    ["ModifiedUserQuestionList"] = lChanged.Select(Rules.UserQuestion).ToList(),
                    ["ModifiedUserAnswerOptionList"] = aStore.In("UserAnswerOption", "UserQuestionID", lChanged.Select(x => (long)x.Int("UserQuestionID"))),
                    ["RemovedUserQuestionIDList"] = lCurrentIDs.Where(x => !lExistingIDs.Contains(x)).ToList(),
                });
            });
        }
    }
}
