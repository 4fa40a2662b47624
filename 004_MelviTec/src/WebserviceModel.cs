/*
 * Defines plain data classes sent to and received from a web service, grouped under Request and
 * Response wrappers that hold no data themselves. The request objects carry lists of IDs, string
 * key/value pairs and quiz records, and each of them that has lists creates them empty in its
 * constructor so they can be filled at once. Apart from that list setup, the classes are only
 * auto-properties.
 */
using System;
using System.Collections.Generic;

namespace MelviTec
{
    public class WebserviceModel
    {
        public WebserviceModel()
        {

        }

        /// <summary>
        /// Both Key and Value are strings, so any number or date placed in a pair must be formatted
        /// by whoever builds it and parsed by whoever reads it.
        /// </summary>
        public class CustomKeyValuePair
        {
            public string Key { get; set; }
            public string Value { get; set; }

            public CustomKeyValuePair()
            {

            }
        }

        public class Request
        {
            public Request()
            {

            }

            public class LearningActivityContentChangeRequestObj
            {
                public int LearningActivityID { get; set; }
                /// <summary>
                /// Not nullable, so an unassigned date is DateTime.MinValue rather than absent.
                /// </summary>
                public DateTime DownloadDate { get; set; }


                public LearningActivityContentChangeRequestObj()
                {

                }
            }

            public class UserExamQuizChangeRequestObj
            {
                public List<int> UserExamIDList { get; set; }
                public List<CustomKeyValuePair> UserQuizIDAndServerModifiedDatePairList { get; set; }

                /// <summary>
                /// The lists start empty rather than null, so callers can Add to them right away
                /// and an unfilled request carries empty lists.
                /// </summary>
                public UserExamQuizChangeRequestObj()
                {
                    UserExamIDList = new List<int>();
                    UserQuizIDAndServerModifiedDatePairList = new List<CustomKeyValuePair>();
                }
            }

            public class UserExamQuizAndQuestionPostObj
            {
                public List<MobileUserExamQuiz> UserExamQuizList { get; set; }
                public List<LocalGeneratedUserExamQuizQuestion> UserExamQuizQuestionList { get; set; }
                public List<int> UserExamQuizToDeleteIDList { get; set; }

                /// <summary>
                /// Each list starts empty, so a post can fill only the lists it needs and leave the
                /// others empty.
                /// </summary>
                public UserExamQuizAndQuestionPostObj()
                {
                    UserExamQuizList = new List<MobileUserExamQuiz>();
                    UserExamQuizQuestionList = new List<LocalGeneratedUserExamQuizQuestion>();
                    UserExamQuizToDeleteIDList = new List<int>();
                }

                public class MobileUserExamQuiz
                {
                    public int MobileUserExamQuizID { get; set; }
                    public int UserExamID { get; set; }
                    public string QuizName { get; set; }
                    public bool IsLearningMode { get; set; }
                    public DateTime CreationDate { get; set; }
                    /// <summary>
                    /// These nullable members stay null until assigned, unlike CreationDate, which
                    /// defaults to DateTime.MinValue.
                    /// </summary>
                    public DateTime? CompletionDate { get; set; }
                    public double? Score { get; set; }
                    public int? MaxTimeLimitInMinutes { get; set; }
                    public DateTime? AccessCutoffDateTime { get; set; }
                    public DateTime? StartTime { get; set; }

                    /// <summary>
                    /// Null until set, so a missing server ID is kept apart from zero.
                    /// </summary>
                    public int? ServerUserExamQuizID { get; set; }


                    public MobileUserExamQuiz()
                    {

                    }
                }

                public class LocalGeneratedUserExamQuizQuestion
                {
                    public int MobileUserExamQuizQuestionID { get; set; }
                    /// <summary>
                    /// Shares its name and type with MobileUserExamQuiz.MobileUserExamQuizID, but
                    /// nothing in these classes checks that the two match.
                    /// </summary>
                    public int MobileUserExamQuizID { get; set; }
                    public int UserQuestionID { get; set; }


                    public LocalGeneratedUserExamQuizQuestion()
                    {

                    }
                }
            }

            public class ModifiedUserQuestionAndAnswerOptionRequestObj
            {
                public List<int> CurrentUserQuestionIDList { get; set; }
                public List<CustomKeyValuePair> UserExamIDLatestUserQuestionModifiedDatePairList { get; set; }

                public ModifiedUserQuestionAndAnswerOptionRequestObj()
                {
                    CurrentUserQuestionIDList = new List<int>();
                    UserExamIDLatestUserQuestionModifiedDatePairList = new List<CustomKeyValuePair>();
                }
            }

            public class GenerateUserLearningActivityMissingExamRequestObj
            {
                public int UserLearningActivityID { get; set; }
                /// <summary>
                /// Has three states: true, false, or null when left unset.
                /// </summary>
                public bool? DoGenerateLearningModeAssessmentExam { get; set; }

                public GenerateUserLearningActivityMissingExamRequestObj()
                {

                }
            }
        }

        public class Response
        {
            public Response()
            {

            }

            /// <summary>
            /// Has no properties, so an instance carries no data of its own.
            /// </summary>
            public class UserExamQuizAndQuestionResponseObj
            {
                public UserExamQuizAndQuestionResponseObj()
                {

                }
            }
        }
    }
}
