// Stand-in for the learning platform's web service: the exam content calls (questions, answer options, media
// records and their packages), the user's copy of an exam, and the time release of a user's question.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace MelviTec.Server
{
    public static class ExamRoutes
    {
        /// <summary>
        /// The records that come with a set of questions: their series, answer options, image maps and media.
        /// </summary>
        public static Dictionary<string, object> QuestionData(Store aStore, HttpContext aContext, List<Row> aQuestions)
        {
            List<long> lQuestionIDs = aQuestions.Select(x => (long)x.Int("QuestionID")).ToList();
            List<long> lSeriesIDs = aQuestions.Where(x => x.NInt("QuestionSeriesID") != null).Select(x => (long)x.Int("QuestionSeriesID")).ToList();
            List<Row> lImageMaps = aStore.In("QuestionImageMap", "QuestionID", lQuestionIDs);
            return new Dictionary<string, object>
            {
                ["QuestionSeriesList"] = aStore.In("QuestionSeries", "QuestionSeriesID", lSeriesIDs),
                ["QuestionSeriesDocumentList"] = aStore.In("QuestionSeriesDocument", "QuestionSeriesID", lSeriesIDs).Select(x => SeriesDocument(aContext, x)).ToList(),
                ["QuestionList"] = aQuestions,
                ["AnswerOptionList"] = aStore.In("AnswerOption", "QuestionID", lQuestionIDs),
                ["QuestionImageMap"] = lImageMaps,
                ["ImageList"] = aStore.In("Image", "ImageID", lImageMaps.Select(x => (long)x.Int("ImageID"))),
                ["VideoList"] = aStore.In("Video", "QuestionID", lQuestionIDs),
                ["AudioList"] = aStore.In("Audio", "QuestionID", lQuestionIDs),
            };
        }

        /// <summary>
        /// The media files of a set of questions by kind (Image, Video, Audio, SeriesDocument, or All).
        /// </summary>
        public static List<string> QuestionMediaPaths(Store aStore, IEnumerable<long> aQuestionIDs, string aKind)
        {
            List<long> lQuestionIDs = aQuestionIDs.ToList();
            List<string> lPaths = new List<string>();
            if (aKind == "Image" || aKind == "All")
            {
                List<long> lImageIDs = aStore.In("QuestionImageMap", "QuestionID", lQuestionIDs).Select(x => (long)x.Int("ImageID")).ToList();
                lPaths.AddRange(aStore.In("Image", "ImageID", lImageIDs).Select(x => x.Str("RelativeFilePath")));
                lPaths.AddRange(aStore.In("AnswerOption", "QuestionID", lQuestionIDs).Select(x => x.Str("ImageFilePath")));
            }
            foreach (string lTable in new[] { "Video", "Audio" }.Where(x => aKind == x || aKind == "All"))
            {
                foreach (Row lMedia in aStore.In(lTable, "QuestionID", lQuestionIDs))
                {
                    lPaths.Add(lMedia.Str("RelativeFilePath"));
                    lPaths.Add(lMedia.Str("IconImageFilePath"));
                }
            }
            if (aKind == "SeriesDocument" || aKind == "All")
            {
                List<long> lSeriesIDs = aStore.In("Question", "QuestionID", lQuestionIDs).Where(x => x.NInt("QuestionSeriesID") != null).Select(x => (long)x.Int("QuestionSeriesID")).ToList();
                foreach (Row lDocument in aStore.In("QuestionSeriesDocument", "QuestionSeriesID", lSeriesIDs))
                {
                    lPaths.Add(lDocument.Str("DocumentPath"));
                    lPaths.Add(lDocument.Str("CoverPath"));
                }
            }
            return lPaths.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
        }

        /// <summary>
        /// The address of a zip of the questions' media, or null when they have none.
        /// </summary>
        public static string QuestionMediaPackageUrl(Store aStore, HttpContext aContext, List<Row> aQuestions)
        {
            List<long> lQuestionIDs = aQuestions.Select(x => (long)x.Int("QuestionID")).ToList();
            return Rules.Files(aStore, QuestionMediaPaths(aStore, lQuestionIDs, "All")).Count == 0 ? null
                : Api.SiteUrl(aContext) + "Package/Questions/All?ids=" + string.Join(",", lQuestionIDs);
        }

        private static Row SeriesDocument(HttpContext aContext, Row aDocument)
        {
            Row lDocument = new Row(aDocument);
            lDocument["DocumentDownloadURL"] = Rules.MediaUrl(aContext, lDocument.Str("DocumentPath"));
            lDocument["CoverDownloadURL"] = Rules.MediaUrl(aContext, lDocument.Str("CoverPath"));
            return lDocument;
        }

        public static void Map(WebApplication aApp, RouteGroupBuilder aSecure, Store aStore)
        {
            // The platform releases a time-released question (as it does on its date): it opens now, and the answer is the data of
            // the push notification that tells the user's devices (Firebase is not here to send it).
            aApp.MapPost("/TimeRelease/{aUserQuestionID:long}", (long aUserQuestionID) =>
            {
                Row lUserQuestion = aStore.Find("UserQuestion", aUserQuestionID);
                Row lUserExam = lUserQuestion == null ? null : aStore.Find("UserExam", lUserQuestion.Int("UserExamMapID"));
                if (lUserExam == null)
                {
                    return Results.NotFound();
                }
                string lNow = Store.Now();
                aStore.Update("UserQuestion", aUserQuestionID, new Row { ["AvailableStartDate"] = lNow, ["LastModifiedDate"] = lNow });
                return Api.Json(new Dictionary<string, object>
                {
                    ["pn-type"] = "time-release",
                    ["examID"] = lUserExam.Int("ExamID").ToString(),
                    ["userexamID"] = lUserExam.Int("UserExamMapID").ToString(),
                    ["userquestionID"] = aUserQuestionID.ToString(),
                });
            });

            foreach ((string lRoute, string lKind) in new[] { ("QuestionSeriesDocumentPackageUrlByExamID", "SeriesDocument"), ("ImagePackageUrlByExamID", "Image"), ("VideoPackageUrlByExamID", "Video"), ("AudioPackageUrlByExamID", "Audio") })
            {
                aSecure.MapGet("/" + lRoute + "/{aExamID:long}", (HttpContext aContext, long aExamID) =>
                {
                    List<long> lQuestionIDs = Rules.ExamQuestionPool(aStore, aExamID).Select(x => (long)x.Int("QuestionID")).ToList();
                    return Api.Json(Rules.Files(aStore, QuestionMediaPaths(aStore, lQuestionIDs, lKind)).Count == 0 ? null : Api.SiteUrl(aContext) + "Package/Exam/" + aExamID + "/" + lKind);
                });
            }

            aSecure.MapGet("/GetCompleteExamQuestionData/{aExamID:long}", (HttpContext aContext, long aExamID) =>
            {
                Dictionary<string, object> lAnswer = QuestionData(aStore, aContext, Rules.ExamQuestionPool(aStore, aExamID));
                lAnswer["ExamQuestionMap"] = aStore.Rows("ExamQuestionMap", "ExamID = ?", aExamID);
                return Api.Json(lAnswer);
            });

            aSecure.MapGet("/GetCompleteExamEvaluationData/{aExamID:long}", (long aExamID) =>
                Api.Json(ActivityRoutes.EvaluationData(aStore, aStore.Rows("EvaluationQuestion", "ExamID = ?", aExamID))));

            aSecure.MapGet("/QuestionSeriesDocumentsByExamID/{aExamID:long}", (HttpContext aContext, long aExamID) =>
                Api.Json(QuestionData(aStore, aContext, Rules.ExamQuestionPool(aStore, aExamID))["QuestionSeriesDocumentList"]));
            aSecure.MapGet("/ImagesByExamID/{aExamID:long}", (HttpContext aContext, long aExamID) =>
                Api.Json(QuestionData(aStore, aContext, Rules.ExamQuestionPool(aStore, aExamID))["ImageList"]));
            aSecure.MapGet("/VideosByExamID/{aExamID:long}", (HttpContext aContext, long aExamID) =>
                Api.Json(QuestionData(aStore, aContext, Rules.ExamQuestionPool(aStore, aExamID))["VideoList"]));
            aSecure.MapGet("/AudiosByExamID/{aExamID:long}", (HttpContext aContext, long aExamID) =>
                Api.Json(QuestionData(aStore, aContext, Rules.ExamQuestionPool(aStore, aExamID))["AudioList"]));

            // The user's latest copy of the exam with its questions, answer options and quizzes.
            aSecure.MapGet("/GetCompleteUserExamData/{aUserID:long}/{aExamID:long}", (long aUserID, long aExamID) =>
            {
                Row lUserExam = aStore.Rows("UserExam", "UserID = ? AND ExamID = ?", aUserID, aExamID).LastOrDefault();
                if (lUserExam == null)
                {
                    return Results.NotFound();
                }
                List<Row> lUserQuestions = aStore.Rows("UserQuestion", "UserExamMapID = ?", lUserExam.Int("UserExamMapID"));
                List<Row> lQuizzes = aStore.Rows("UserExamQuiz", "UserExamID = ?", lUserExam.Int("UserExamMapID"));
                return Api.Json(new Dictionary<string, object>
                {
                    ["UserExamAndProgress"] = Rules.UserExam(aStore, lUserExam),
                    ["UserQuestionList"] = lUserQuestions.Select(Rules.UserQuestion).ToList(),
                    ["UserAnswerOptionList"] = aStore.In("UserAnswerOption", "UserQuestionID", lUserQuestions.Select(x => (long)x.Int("UserQuestionID"))),
                    ["UserExamQuizList"] = lQuizzes,
                    ["UserExamQuizQuestionList"] = aStore.In("UserExamQuizQuestion", "UserExamQuizID", lQuizzes.Select(x => (long)x.Int("UserExamQuizID"))),
                });
            });

            aSecure.MapGet("/GetUserExamAndActivityInfoData/{aUserExamID:long}", (HttpContext aContext, long aUserExamID) =>
            {
                Row lUserExam = aStore.Find("UserExam", aUserExamID);
                if (lUserExam == null)
                {
                    return Results.NotFound();
                }
                Row lEnrolment = aStore.Find("UserLearningActivity", lUserExam.NInt("UserLearningActivityID"));
                Row lActivity = lEnrolment == null ? null : aStore.Find("LearningActivity", lEnrolment.Int("LearningActivityID"));
                return Api.Json(new Dictionary<string, object>
                {
                    ["Exam"] = Rules.Exam(aStore, aStore.Find("Exam", lUserExam.Int("ExamID"))),
                    ["LearningActivity"] = lActivity == null ? null : Rules.LearningActivity(aStore, aContext, lActivity),
                    ["UserActivity"] = lEnrolment,
                    ["UserExamAndProgress"] = Rules.UserExam(aStore, lUserExam),
                });
            });
        }
    }
}
