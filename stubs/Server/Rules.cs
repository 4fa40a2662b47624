// Stand-in for the learning platform's web service: how stored rows are answered (computed counts, URLs, scores)
// and the rules the service applies to a user's enrolments and exams.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace MelviTec.Server
{
    public static class Rules
    {
        public const int c_userExamStatusInProgress = 1;
        public const int c_userExamStatusPassed = 2;
        public const int c_userExamStatusFailed = 3;
        public const int c_userActivityStatusStarted = 1;
        public const int c_userActivityStatusCompleted = 2;
        public const int c_userActivityStatusFailed = 4;
        public const int c_activityTypeBundle = 8;
        public const int c_assetTypeHTML = 9;

        /// <summary>
        /// A seeded text starting with ~/ is relative to this server's own address.
        /// </summary>
        public static string Expand(HttpContext aContext, string aText)
        {
            return aText != null && aText.StartsWith("~/") ? Api.SiteUrl(aContext) + aText.Substring(2) : aText;
        }

        public static string MediaUrl(HttpContext aContext, string aRelativePath)
        {
            return string.IsNullOrEmpty(aRelativePath) ? "" : Api.SiteUrl(aContext) + "Media/" + string.Join("/", aRelativePath.Split('/').Select(Uri.EscapeDataString));
        }

        /// <summary>
        /// The local file name the app gives a server path: each run of slashes becomes one underscore.
        /// </summary>
        public static string FlattenPath(string aRelativePath)
        {
            return System.Text.RegularExpressions.Regex.Replace(aRelativePath, "[/\\\\]+", "_");
        }

        /// <summary>
        /// The questions a user exam draws from: the exam's enabled question map.
        /// </summary>
        public static List<Row> ExamQuestionPool(Store aStore, long aExamID)
        {
            List<long> lQuestionIDs = aStore.Rows("ExamQuestionMap", "ExamID = ? AND IsEnabled = 1", aExamID).Select(x => (long)x.Int("QuestionID")).ToList();
            return aStore.In("Question", "QuestionID", lQuestionIDs);
        }

        public static Row Exam(Store aStore, Row aExam)
        {
            Row lExam = new Row(aExam);
            if (lExam.Int("TotalQuestionCount") == 0)
            {
                lExam["TotalQuestionCount"] = ExamQuestionPool(aStore, lExam.Int("ExamID")).Count;
            }
            return lExam;
        }

        /// <summary>
        /// A catalogue entry with its counts taken from the stored modules, assets, evaluation, assignments,
        /// bundle contents and child courses, and its cover's download address.
        /// </summary>
        public static Row LearningActivity(Store aStore, HttpContext aContext, Row aActivity)
        {
            Row lActivity = new Row(aActivity);
            long lID = lActivity.Int("LearningActivityID");
            List<Row> lAssets = aStore.Rows("LearningActivityAsset", "LearningActivityID = ?", lID);
            lActivity["ModuleCount"] = aStore.Count("LearningActivityModule", "LearningActivityID = ?", lID);
            lActivity["Phase1LearningAssetCount"] = lAssets.Count(x => x.Bool("IsInPhase1"));
            lActivity["Phase2LearningAssetCount"] = lAssets.Count(x => x.Bool("IsInPhase2"));
            lActivity["EvaluationQuestionCount"] = aStore.Count("EvaluationQuestion", "LearningActivityID = ?", lID);
            lActivity["AssignmentCount"] = aStore.Count("Assignment", "LearningActivityID = ?", lID);
            lActivity["ChildActivityCount"] = aStore.Count("LearningActivityBundle", "BundleParentID = ?", lID) + aStore.Count("LearningActivity", "ParentID = ?", lID);
            lActivity["CoverImageDownloadURL"] = MediaUrl(aContext, lActivity.Str("CoverImageRelativePath"));
            // The sizes are the package's unless the catalogue states them (a course with media to stream).
            if (lActivity.Double("FullDownloadMBSize") == 0)
            {
                double lSize = PackageFiles(aStore, lID, false).Sum(x => (double)x.Value.Length) / (1024 * 1024);
                lActivity["FullDownloadMBSize"] = Math.Round(lSize, 4);
                lActivity["MinimumDownloadMBSize"] = Math.Round(lSize, 4);
            }
            return lActivity;
        }

        public static Row LearningActivityAsset(HttpContext aContext, Row aAsset)
        {
            Row lAsset = new Row(aAsset);
            if (lAsset.Str("AssetDownloadFullURL") == "")
            {
                lAsset["AssetDownloadFullURL"] = MediaUrl(aContext, lAsset.Str("AssetPath"));
            }
            if (lAsset.Str("AssetCoverDownloadFullURL") == "")
            {
                lAsset["AssetCoverDownloadFullURL"] = MediaUrl(aContext, lAsset.Str("IconImageFilePath"));
            }
            // An HTML asset is a page the app opens at its address.
            if (lAsset.Int("LearningActivityAssetTypeID") == c_assetTypeHTML && !lAsset.Str("AssetPath").StartsWith("http"))
            {
                lAsset["AssetPath"] = lAsset["AssetDownloadFullURL"];
            }
            return lAsset;
        }

        /// <summary>
        /// A user exam with its progress counted from the stored user questions (it is completed when every
        /// question is answered, submitted or not). IsInteractiveMode is the learning mode flag, also given as
        /// IsLearningMode.
        /// </summary>
        public static Row UserExam(Store aStore, Row aUserExam)
        {
            Row lUserExam = new Row(aUserExam);
            List<Row> lUserQuestions = aStore.Rows("UserQuestion", "UserExamMapID = ?", lUserExam.Int("UserExamMapID"));
            lUserExam["UserExamID"] = lUserExam.Int("UserExamMapID");
            lUserExam["IsCompleted"] = lUserQuestions.Count > 0 && lUserQuestions.All(x => x.Bool("HasAnswered"));
            lUserExam["IsLearningMode"] = lUserExam.Bool("IsInteractiveMode");
            lUserExam["TotalQuestionCount"] = lUserQuestions.Count;
            lUserExam["AnsweredQuestionCount"] = lUserQuestions.Count(x => x.Bool("HasAnswered"));
            lUserExam["CorrectQuestionCount"] = lUserQuestions.Count(x => x.Bool("HasAnsweredCorrectly"));
            Row lExam = aStore.Find("Exam", lUserExam.Int("ExamID"));
            lUserExam["MaxExamReset"] = lExam?["MaxExamReset"];
            lUserExam["RemainingExamResetCount"] = lExam?.NInt("MaxExamReset") == null ? null : (object)Math.Max(0, lExam.Int("MaxExamReset") - lUserExam.Int("ExamResetCount"));
            return lUserExam;
        }

        /// <summary>
        /// A user question with its modification date also under the name the app keeps it as.
        /// </summary>
        public static Row UserQuestion(Row aUserQuestion)
        {
            Row lUserQuestion = new Row(aUserQuestion);
            lUserQuestion["ServerLastModifiedDate"] = lUserQuestion["LastModifiedDate"];
            return lUserQuestion;
        }

        /// <summary>
        /// The files an activity's package holds, by their flattened names: each asset's file and icon, or only
        /// the icons for the cover package.
        /// </summary>
        public static Dictionary<string, byte[]> PackageFiles(Store aStore, long aLearningActivityID, bool aIsCoverOnly)
        {
            List<string> lPaths = new List<string>();
            foreach (Row lAsset in aStore.Rows("LearningActivityAsset", "LearningActivityID = ?", aLearningActivityID))
            {
                if (!aIsCoverOnly && lAsset.Str("AssetPath") != "" && !lAsset.Str("AssetPath").StartsWith("http"))
                {
                    lPaths.Add(lAsset.Str("AssetPath"));
                }
                if (lAsset.Str("IconImageFilePath") != "")
                {
                    lPaths.Add(lAsset.Str("IconImageFilePath"));
                }
            }
            return Files(aStore, lPaths);
        }

        public static Dictionary<string, byte[]> Files(Store aStore, IEnumerable<string> aPaths)
        {
            Dictionary<string, byte[]> lFiles = new Dictionary<string, byte[]>();
            foreach (string lPath in aPaths.Distinct())
            {
                Row lFile = aStore.First("File", "Path = ?", lPath);
                if (lFile != null)
                {
                    lFiles[FlattenPath(lPath)] = Convert.FromBase64String(lFile.Str("ContentBase64"));
                }
            }
            return lFiles;
        }

        /// <summary>
        /// What the user may open: the stored access rows, the contents of a bundle the user has access to, and
        /// every activity the user is enrolled in.
        /// </summary>
        public static List<Row> UserAccess(Store aStore, long aUserID)
        {
            Dictionary<long, Row> lAccess = new Dictionary<long, Row>();
            foreach (Row lRow in aStore.Rows("LearningActivityAccess", "UserID = ?", aUserID))
            {
                lAccess[lRow.Int("LearningActivityID")] = Access(lRow.Int("LearningActivityID"), lRow.NInt("LearningActivityTrackID"), lRow.Bool("DoShowInMyActivities"), lRow.Bool("HasAccess"), lRow.Bool("DoRequirePurchase"));
            }
            foreach (Row lBundle in aStore.Rows("LearningActivityBundle"))
            {
                if (lAccess.TryGetValue(lBundle.Int("BundleParentID"), out Row lParent) && lParent.Bool("HasAccess") && !lAccess.ContainsKey(lBundle.Int("BundleContentID")))
                {
                    lAccess[lBundle.Int("BundleContentID")] = Access(lBundle.Int("BundleContentID"), null, false, true, false);
                }
            }
            foreach (Row lEnrolment in aStore.Rows("UserLearningActivity", "UserID = ?", aUserID))
            {
                long lActivityID = lEnrolment.Int("LearningActivityID");
                if (!lAccess.ContainsKey(lActivityID) || !lAccess[lActivityID].Bool("HasAccess"))
                {
                    lAccess[lActivityID] = Access(lActivityID, null, true, !lEnrolment.Bool("IsAccessRevoked"), false);
                }
            }
            return lAccess.Values.ToList();
        }

        private static Row Access(long aLearningActivityID, int? aTrackID, bool aDoShowInMyActivities, bool aHasAccess, bool aDoRequirePurchase)
        {
            return new Row
            {
                ["LearningActivityID"] = aLearningActivityID,
                ["LearningActivityTrackID"] = aTrackID,
                ["DoShowInMyActivities"] = aDoShowInMyActivities,
                ["HasAccess"] = aHasAccess,
                ["DoRequirePurchase"] = aDoRequirePurchase,
            };
        }

        public static bool HasAccess(Store aStore, long aUserID, long aLearningActivityID)
        {
            return UserAccess(aStore, aUserID).Any(x => x.Int("LearningActivityID") == aLearningActivityID && x.Bool("HasAccess"));
        }

        /// <summary>
        /// The user's copy of an exam: questions drawn from the exam's pool (each category's required number
        /// first, then up to the exam's question count; all of them for a static exam), shuffled when the exam
        /// says so, each with its answer options.
        /// </summary>
        public static long GenerateUserExam(Store aStore, long aUserID, Row aExam, long? aUserLearningActivityID, bool aIsLearningMode)
        {
            Random lRandom = new Random();
            bool lDoRandomize = aExam.Bool("RandomizeQuestions");
            List<Row> lPool = ExamQuestionPool(aStore, aExam.Int("ExamID"));
            List<Row> lDrawn = new List<Row>();
            if (aExam.Int("ExamQuestionGenerationRuleID") == 1)
            {
                lDrawn.AddRange(lPool);
            }
            else
            {
                List<Row> lShuffledPool = lPool.OrderBy(x => lRandom.Next()).ToList();
                foreach (Row lRequired in aStore.Rows("ExamCategoryRequiredQuestionCount", "ExamID = ?", aExam.Int("ExamID")))
                {
                    lDrawn.AddRange(lShuffledPool.Where(x => x.Int("CategoryID") == lRequired.Int("CategoryID")).Take(lRequired.Int("NumberOfRequiredQuestion")));
                }
                int lTotal = aExam.Int("TotalQuestionCount") > 0 ? aExam.Int("TotalQuestionCount") : lPool.Count;
                lDrawn.AddRange(lShuffledPool.Where(x => !lDrawn.Contains(x)).Take(Math.Max(0, lTotal - lDrawn.Count)));
                lDrawn = lPool.Where(x => lDrawn.Contains(x)).ToList();
            }
            if (lDoRandomize)
            {
                lDrawn = lDrawn.OrderBy(x => lRandom.Next()).ToList();
            }

            string lNow = Store.Now();
            long lUserExamID = aStore.Insert("UserExam", new Row
            {
                ["UserID"] = aUserID,
                ["ExamID"] = aExam.Int("ExamID"),
                ["UserLearningActivityID"] = aUserLearningActivityID,
                ["IsInteractiveMode"] = aIsLearningMode,
                ["MaxTimeLimitInMinutes"] = aExam.NInt("MaxTimeLimitInMinutes"),
                ["UserExamCreditDescription"] = aExam.Str("ExamCreditDescription"),
                ["LastModifiedDate"] = lNow,
            });
            for (int lIndex = 0; lIndex < lDrawn.Count; lIndex++)
            {
                long lUserQuestionID = aStore.Insert("UserQuestion", new Row
                {
                    ["UserExamMapID"] = lUserExamID,
                    ["QuestionID"] = lDrawn[lIndex].Int("QuestionID"),
                    ["Sequence"] = lIndex + 1,
                    ["LastModifiedDate"] = lNow,
                });
                List<Row> lOptions = aStore.Rows("AnswerOption", "QuestionID = ?", lDrawn[lIndex].Int("QuestionID")).OrderBy(x => x.Int("DefaultSequence")).ToList();
                if (lDoRandomize && !lDrawn[lIndex].Bool("FixedAnswerOptionSequence"))
                {
                    lOptions = lOptions.OrderBy(x => lRandom.Next()).ToList();
                }
                for (int lOption = 0; lOption < lOptions.Count; lOption++)
                {
                    aStore.Insert("UserAnswerOption", new Row { ["UserQuestionID"] = lUserQuestionID, ["AnswerOptionID"] = lOptions[lOption].Int("AnswerOptionID"), ["Sequence"] = lOption + 1 });
                }
            }
            return lUserExamID;
        }

        /// <summary>
        /// Creates the user exams an enrolment lacks, one for each of its activity's pre, post and assessment
        /// exams. The assessment exam is in learning mode when asked for, or when the exam allows that mode only.
        /// </summary>
        public static int GenerateMissingUserExams(Store aStore, Row aEnrolment, bool? aDoGenerateLearningModeAssessmentExam)
        {
            Row lActivity = aStore.Find("LearningActivity", aEnrolment.Int("LearningActivityID"));
            int lCount = 0;
            foreach (string lKey in new[] { "PreExamID", "PostExamID", "AssessmentExamID" })
            {
                Row lExam = aStore.Find("Exam", lActivity.NInt(lKey));
                if (lExam == null || aStore.Count("UserExam", "UserLearningActivityID = ? AND ExamID = ?", aEnrolment.Int("UserLearningActivityID"), lExam.Int("ExamID")) > 0)
                {
                    continue;
                }
                bool lIsLearningMode = lKey == "AssessmentExamID"
                    && (aDoGenerateLearningModeAssessmentExam ?? (lExam.Bool("AllowLearningMode") && !lExam.Bool("AllowExamMode")));
                GenerateUserExam(aStore, aEnrolment.Int("UserID"), lExam, aEnrolment.Int("UserLearningActivityID"), lIsLearningMode);
                lCount++;
            }
            return lCount;
        }

        /// <summary>
        /// Recomputes an enrolment's progress (the share of its parts done: learning, pre and post exam,
        /// assessment, evaluation, bundle contents) and its status; it completes when every part is done.
        /// </summary>
        public static void UpdateUserActivityStatus(Store aStore, long aUserLearningActivityID)
        {
            Row lEnrolment = aStore.Find("UserLearningActivity", aUserLearningActivityID);
            if (lEnrolment == null)
            {
                return;
            }
            Row lActivity = aStore.Find("LearningActivity", lEnrolment.Int("LearningActivityID"));
            List<bool> lParts = new List<bool>();
            if (aStore.Count("LearningActivityAsset", "LearningActivityID = ?", lActivity.Int("LearningActivityID")) > 0)
            {
                lParts.Add(lEnrolment.Str("LearningCompletionTime") != "");
            }
            if (lActivity.NInt("PreExamID") != null)
            {
                lParts.Add(lEnrolment.Str("PreExamCompletionTime") != "");
            }
            if (lActivity.NInt("PostExamID") != null)
            {
                lParts.Add(lEnrolment.Str("PostExamCompleteTime") != "");
            }
            if (lActivity.NInt("AssessmentExamID") != null)
            {
                lParts.Add(lEnrolment.Bool("IsAssessmentExamCompleted"));
            }
            if (aStore.Count("EvaluationQuestion", "LearningActivityID = ?", lActivity.Int("LearningActivityID")) > 0)
            {
                lParts.Add(lEnrolment.Bool("IsEvaluationCompleted"));
            }
            int lChildCount = 0;
            if (lActivity.Int("LearningActivityTypeID") == c_activityTypeBundle)
            {
                List<long> lChildIDs = aStore.Rows("LearningActivityBundle", "BundleParentID = ?", lActivity.Int("LearningActivityID")).Select(x => (long)x.Int("BundleContentID")).ToList();
                lChildCount = aStore.In("UserLearningActivity", "LearningActivityID", lChildIDs).Count(x => x.Int("UserID") == lEnrolment.Int("UserID") && x.Int("UserLearningActivityStatusID") == c_userActivityStatusCompleted);
                lParts.AddRange(lChildIDs.Select((x, i) => i < lChildCount));
            }
            bool lIsComplete = lEnrolment.Str("ActivityCompletionTime") != "" || (lParts.Count > 0 && lParts.All(x => x));
            bool lIsFailed = aStore.Count("UserExam", "UserLearningActivityID = ? AND UserExamStatusID = ?", aUserLearningActivityID, c_userExamStatusFailed) > 0;
            aStore.Update("UserLearningActivity", aUserLearningActivityID, new Row
            {
                ["Progress"] = lIsComplete ? 1.0 : (lParts.Count == 0 ? 0.0 : (double)lParts.Count(x => x) / lParts.Count),
                ["ChildActivityCompletionCount"] = lChildCount,
                ["UserLearningActivityStatusID"] = lIsFailed ? c_userActivityStatusFailed : (lIsComplete ? c_userActivityStatusCompleted : c_userActivityStatusStarted),
                ["ActivityCompletionTime"] = lIsComplete ? (lEnrolment.Str("ActivityCompletionTime") != "" ? lEnrolment["ActivityCompletionTime"] : Store.Now()) : null,
                ["HasCreditsForManualRequest"] = lIsComplete && aStore.Count("CreditType", "LearningActivityID = ?", lActivity.Int("LearningActivityID")) > 0,
                ["LastModifiedDate"] = Store.Now(),
            });
            // A completed bundle content counts toward the bundles holding it.
            foreach (Row lBundle in aStore.Rows("LearningActivityBundle", "BundleContentID = ?", lActivity.Int("LearningActivityID")))
            {
                Row lParent = aStore.First("UserLearningActivity", "UserID = ? AND LearningActivityID = ?", lEnrolment.Int("UserID"), lBundle.Int("BundleParentID"));
                if (lParent != null)
                {
                    UpdateUserActivityStatus(aStore, lParent.Int("UserLearningActivityID"));
                }
            }
        }
    }
}
