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
        /// A catalogue entry with its counts taken from the stored modules, assets, evaluation, assignments and
        /// bundle contents, and its cover's download address.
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
            lActivity["ChildActivityCount"] = aStore.Count("LearningActivityBundle", "BundleParentID = ?", lID);
            lActivity["CoverImageDownloadURL"] = MediaUrl(aContext, lActivity.Str("CoverImageRelativePath"));
            double lSize = PackageFiles(aStore, lID, false).Sum(x => (double)x.Value.Length) / (1024 * 1024);
            lActivity["FullDownloadMBSize"] = Math.Round(lSize, 3);
            lActivity["MinimumDownloadMBSize"] = Math.Round(lSize, 3);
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
            return lAsset;
        }

        /// <summary>
        /// A user exam with its progress counted from the stored user questions. IsInteractiveMode is the learning
        /// mode flag, also given as IsLearningMode.
        /// </summary>
        public static Row UserExam(Store aStore, Row aUserExam)
        {
            Row lUserExam = new Row(aUserExam);
            List<Row> lUserQuestions = aStore.Rows("UserQuestion", "UserExamMapID = ?", lUserExam.Int("UserExamMapID"));
            lUserExam["UserExamID"] = lUserExam.Int("UserExamMapID");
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
    }
}
