/*
 * Wraps the server steps of the learning-activity workflow: submitting a user exam, resetting all
 * or only the incorrect answers, submitting an evaluation, and asking the server to generate
 * missing exams. Most methods show a progress dialog, do the network work inside Task.Run while
 * capturing the outcome in a local, then pick alerts or navigation from it. Service replies are
 * JSON ReturnMessage objects; IsSuccessful and bracketed SystemMessage prefixes choose the branch.
 * Exam submission and both resets first push all pending local sync data and give up if that push
 * fails. Every method runs a follow-up sync once the server accepts, except missing-exam
 * generation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelviTec.BusinessModel;
using Plugin.Connectivity;
using Newtonsoft.Json;

namespace MelviTec
{
    public static class ActivityHelper
    {
        /// <summary>
        /// Raised with a null sender just before submission work begins, after the connectivity
        /// check has passed.
        /// </summary>
        public static event EventHandler<EventArgs> SubmitProgressStarted;
        /// <summary>
        /// Raised only from the OK or Later callback of the plain-success dialog in
        /// SubmitActivityUserExam; the credit-request, exam-failed, rejected and error paths never
        /// raise it.
        /// </summary>
        public static event EventHandler<EventArgs> SubmitProgressFinish;

        /// <summary>
        /// Returns true only when the server reports IsSuccessful. Being offline, a failed
        /// pre-push, a null reply, a rejection, or an exception while acting on the reply all give
        /// false. aExam is looked up from aUserExam.ExamID when null. submitFromQuestionDetail
        /// decides whether success and exam-failed close the question screen or go to the activity
        /// detail screen.
        /// </summary>
        public static async Task<bool> SubmitActivityUserExam(UserLearningActivity aUserLearningActivity, UserExam aUserExam, Exam aExam = null, bool submitFromQuestionDetail = false)
        {
            bool isConnected = CrossConnectivity.Current.IsConnected;
            // Returning here comes before any dialog or event, so SubmitProgressStarted listeners
            // see nothing.
            if (!isConnected)
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ConnectionRequired, LanguageManager.LocalizedInstruction.PleaseConnectInternetToSubmitExam, LanguageManager.LocalizedButton.OK);
                return false;
            }

            if (SubmitProgressStarted != null)
            {
                SubmitProgressStarted(null, EventArgs.Empty);
            }

            if (aExam == null)
            {
                aExam = Exam.GetExamByExamID(aUserExam.ExamID);
            }

            LearningActivity associatedLearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);

            DialogUtility.ShowProgressDialog(associatedLearningActivity.Title, LanguageManager.LocalizedWord.SubmittingExam);

            // Both locals are written inside the background lambda and read after the await. A
            // null _returnMsg afterwards means one of three things: the push failed, the service
            // call threw, or the reply deserialized to null. All of these lead to the
            // unknown-reason branch.
            string _serviceResponse = null;

            ReturnMessage _returnMsg = null;
            await Task.Run(async () =>
            {
                try
                {
                    // A failed push skips the submission call entirely and leaves _returnMsg null.
                    bool _syncSuccess = await SyncManager.PushAllDoSyncData();
                    if (_syncSuccess)
                    {
                        _serviceResponse = await WebserviceHelper.SubmitUserExam((int)aUserExam.MainSystemID);
                        _returnMsg = JsonConvert.DeserializeObject<ReturnMessage>(_serviceResponse);
                        // request a sync update
                        await SyncManager.PerformPostUserExamSubmissionSync(AppSession.LoggedInUser);
                    }
                }
                catch (Exception e)
                {
                    // An exception from the post-submission sync lands here after _returnMsg was
                    // already set, so the server's answer is still acted on below. Earlier
                    // exceptions leave it null.
                    AppLogger.Warn(e.ToString());
                }
            });

            // The dialog is dismissed on every path once the background work ends, before any
            // alert or navigation.
            DialogUtility.DismissProgressDialog();

            // Any exception while acting on the reply is logged to both logs and shown as the
            // generic could-not-submit alert. The method then returns false even though the server
            // may already have accepted the exam.
            try
            {
                if (_returnMsg != null)
                {
                    LearningActivity _learningActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);
                    if (_returnMsg.IsSuccessful)
                    {
                        AppLogger.Info(string.Format("Exam {0} (UserExam {1}) has been successfully submitted", aExam.ExamName, aUserExam.MainSystemID));
                        AppAuditHelper.Info(string.Format("Exam {0} (UserExam {1}) has been successfully submitted", aExam.ExamName, aUserExam.MainSystemID));
                        // IsAssessmentExamCompleted is set, saved locally and marked for sync only
                        // when the submitted exam is the activity's assessment exam.
                        if (_learningActivity.AssessmentExamID.HasValue)
                        {
                            if (_learningActivity.AssessmentExamID.Value == aExam.ExamID)
                            {
                                aUserLearningActivity.IsAssessmentExamCompleted = true;
                                aUserLearningActivity.Save();
                                MelviTec.ThreadSafeSyncMarker.UserActivity.SetRequireSync(aUserLearningActivity.UserLearningActivityID);                        
				            }
			            }

                        // This runs after the assessment flag is updated, so the eligibility check
                        // sees the new value.
                        bool _reachedCompletionRequirement = aUserLearningActivity.CheckActivityCompletionEligibility();
                        if (_reachedCompletionRequirement)
                        {
                            aUserLearningActivity.CompleteActivity();
                        }

                        // This is an exact match, whereas the tags below are prefix matches. The
                        // credit request view is opened with the user exam, not the activity.
                        if (_returnMsg.SystemMessage == "[Request Credit]")
                        {
                            var returnObj = JsonConvert.DeserializeObject<WebserviceHelper.CreditRequestReturnObj>(_returnMsg.ReturnValue);
                            NavigationUtility.NavigateToCreditRequestView(aUserExam);
                        }
                        else if (_returnMsg.SystemMessage.StartsWith("[Exam Failed]"))
                        {
                            // Exam-failed still counts as an accepted submission, so after this
                            // alert the method returns true.
                            if (submitFromQuestionDetail) 
                            { 
                                NavigationUtility.DismissQuestionScreen(); 
                            }
                            else 
                            { 
                                NavigationUtility.NavigateToActivityDetailScreen(aUserLearningActivity, aNavigateToExistingControllerInstance:true);
                            }

                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamFailed, LanguageManager.LocalizedInstruction.FailedThisExam, LanguageManager.LocalizedButton.OK);
                        }
                        else
                        {
                            LearningActivity associatedActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);

                            if (submitFromQuestionDetail)
                            {
                                NavigationUtility.DismissQuestionScreen();
                            } 
                            else
                            { 
                                NavigationUtility.NavigateToActivityDetailScreen(aUserLearningActivity, aNavigateToExistingControllerInstance:true); 
                            }

                            // The evaluation prompt needs three things: an assessment exam, at
                            // least one evaluation question, and a local user exam marked
                            // submitted. Otherwise the server's SystemMessage becomes the success
                            // text.
                            if (associatedActivity.AssessmentExamID.HasValue && associatedActivity.EvaluationQuestionCount > 0 && aUserExam.IsSubmitted)
                            {
                                // Literal backslash-n sequences in the localized text become real
                                // newlines. Evaluation navigates to the evaluation intro; Later
                                // raises SubmitProgressFinish.
                                DialogUtility.ShowAlertDialog(
                                    LanguageManager.LocalizedWord.ExamSubmissionSuccessful,
                                    LanguageManager.LocalizedInstruction.AnswersSubmitContinueToEvaluation.Replace("\\n", "\n"),
                                    LanguageManager.LocalizedWord.Evaluation,
                                    LanguageManager.LocalizedWord.Later,
                                    () =>
                                    {
                                        NavigationUtility.NavigateToEvaluationIntroScreen(aUserLearningActivity, true);
                                    },
                                    () => {
                                        if (SubmitProgressFinish != null)
                                        {
                                            SubmitProgressFinish(null, EventArgs.Empty);
                                        }
                                    });

                            }
                            else
                            {
                                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamSubmissionSuccessful, _returnMsg.SystemMessage, LanguageManager.LocalizedButton.OK, () =>
                                {
                                    if (SubmitProgressFinish != null)
                                    {
                                        SubmitProgressFinish(null, EventArgs.Empty);
                                    }
                                });
                            }
                        }

                        // This is reached for every IsSuccessful reply, including the
                        // credit-request and exam-failed tags.
                        return true;
                    }
                    else
                    {
                        //exam submission fail
                        if (_returnMsg.SystemMessage.StartsWith("[Failed Minimum Score]"))
                        {
                            // Rejection tags are checked by prefix in this order, and any other
                            // rejection shows SystemMessage verbatim. All of them fall through to
                            // return false.
                            NavigationUtility.NavigateToMinimumScoreWarningScreen(aUserExam, aExam);
                        }
                        else if (_returnMsg.SystemMessage.StartsWith("[Exam Not Submittable]"))
                        {
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamSubmissionFailed, LanguageManager.LocalizedInstruction.DidNotMeetExamSubmissionRequirement, LanguageManager.LocalizedButton.OK);
                        }
                        else if (_returnMsg.SystemMessage.StartsWith("[Evaluation Required]"))
                        {
                            // Here the evaluation intro receives the UserExam, whereas the success
                            // path passes the user learning activity.
                            NavigationUtility.NavigateToEvaluationIntroScreen(aUserExam, true);
                        }
                        else 
                        {
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SubmissionFailed, _returnMsg.SystemMessage, LanguageManager.LocalizedButton.OK);
                        }
                    }
                }
                else
                {
                    // Any exception that caused this was logged only as a warning inside the
                    // background task.
                    AppLogger.Error("Cannot submit exam with unknown reason");
                    AppAuditHelper.Error("Cannot submit exam with unknown reason");
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamSubmissionFailed, LanguageManager.LocalizedInstruction.CouldNotSubmitExam, LanguageManager.LocalizedButton.OK);
                }
            }
            catch (Exception e)
            {
                AppLogger.Error(e.ToString());
                AppAuditHelper.Error(e.ToString());
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamSubmissionFailed, LanguageManager.LocalizedInstruction.CouldNotSubmitExam, LanguageManager.LocalizedButton.OK);
            }

            return false;
        }

        /// <summary>
        /// Clears all answers of the user exam on the server after pushing pending sync data, then
        /// runs the post-reset sync. Returns true only when the push, the reset reply and the sync
        /// all succeed. Dismissal, navigation and the result alert happen inside the Task.Run
        /// lambda rather than after it, so they finish before the returned task completes.
        /// </summary>
        public static async Task<bool> ResetAllUserExamQuestion(UserExam aUserExam, User aUser, bool aNavigateToExamQuestionScreenAfterReset)
        {
            DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.ResettingExam);
            bool _examResetRequestSuccessful = false;

            await Task.Run(async () =>
            {
                bool _syncSuccess = await SyncManager.PushAllDoSyncData();
                if (_syncSuccess)
                {
                    try
                    {
                        string serviceResult = await WebserviceHelper.ResetAllUserExamAnswers((int)aUserExam.MainSystemID);
                        var returnMsg = JsonConvert.DeserializeObject<ReturnMessage>(serviceResult);

                        if (returnMsg != null && returnMsg.IsSuccessful)
                        {
                            // The result comes from the post-reset sync, so an accepted reset
                            // whose follow-up sync fails is reported as a failed reset.
                            _examResetRequestSuccessful = await SyncManager.PerformPostUserExamResetSync(AppSession.LoggedInUser);
                        }
                        else
                        {
                            _examResetRequestSuccessful = false;
                        }
                    }
                    catch (Exception e)
                    {
                        AppLogger.Warn(e.ToString());
                        _examResetRequestSuccessful = false;
                    }
                }
                else
                {
                    _examResetRequestSuccessful = false;
                }

                DialogUtility.DismissProgressDialog();

                if (_examResetRequestSuccessful)
                {
                    // Navigation happens before the alert. When the flag is false, only the alert
                    // appears.
                    if (aNavigateToExamQuestionScreenAfterReset)
                    {
                        NavigationUtility.NavigateToExamQuestionScreen(aUserExam, null, null, null, false);
                    }

                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ResetSuccessful, LanguageManager.LocalizedInstruction.ExamHasBeenSuccessfullyReset, LanguageManager.LocalizedButton.OK);
                }
                else
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ResetFailed, LanguageManager.LocalizedInstruction.UnableProcessReset, LanguageManager.LocalizedButton.OK);
                }
            });

            return _examResetRequestSuccessful;
        }

        /// <summary>
        /// Follows the same flow as ResetAllUserExamQuestion but calls the incorrect-answers reset
        /// service. On success it always opens the exam question screen before the success alert.
        /// </summary>
        public static async Task<bool> ResetIncorrectUserExamQuestion(UserExam aUserExam)
        {
            DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.ResettingExam);
            bool _examResetRequestSuccessful = false;

            await Task.Run(async () =>
            {
                bool _syncSuccess = await SyncManager.PushAllDoSyncData();
                if (_syncSuccess)
                {
                    try
                    {
                        string serviceResult = await WebserviceHelper.ResetUserExamIncorrectAnswers((int)aUserExam.MainSystemID);
                        var returnMsg = JsonConvert.DeserializeObject<ReturnMessage>(serviceResult);

                        if (returnMsg != null && returnMsg.IsSuccessful)
                        {
                            _examResetRequestSuccessful = await SyncManager.PerformPostUserExamResetSync(AppSession.LoggedInUser);
                        }
                        else
                        {
                            _examResetRequestSuccessful = false;
                        }
                    }
                    catch (Exception e)
                    {
                        AppLogger.Warn(e.ToString());
                        _examResetRequestSuccessful = false;
                    }
                }
                else
                {
                    _examResetRequestSuccessful = false;
                }

                DialogUtility.DismissProgressDialog();

                if (_examResetRequestSuccessful)
                {
                    NavigationUtility.NavigateToExamQuestionScreen(aUserExam, null, null, null, false);
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ResetSuccessful, LanguageManager.LocalizedInstruction.ExamHasBeenSuccessfullyReset, LanguageManager.LocalizedButton.OK);
                }
                else
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ResetFailed, LanguageManager.LocalizedInstruction.UnableProcessReset, LanguageManager.LocalizedButton.OK);
                }
            });

            return _examResetRequestSuccessful;
        }

        /// <summary>
        /// Sends the locally stored evaluation responses of a user activity, then runs the
        /// post-evaluation sync once the server accepts them. It checks no connectivity and pushes
        /// no pending data first. On success it marks the evaluation completed and saved, may
        /// complete the activity, dismisses the current controller, and offers a credit claim when
        /// eligible.
        /// </summary>
        public static async Task<bool> SubmitEvaluationOnline(UserLearningActivity aUserLearningActivity)
        {
            // Starts as true and is set to false by the catch, by a rejected submission or by a
            // failed post-submission sync.
            bool _isSuccessful = true;
            DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.SubmittingEvaluation);

            // Looked up before the task because both the post-evaluation sync and the manual
            // credit-claim check use it.
            LearningActivity _associatedActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);

            await Task.Run(async () =>
            {
                try
                {
                    List<EvaluationResponse> aEvalResponses = EvaluationResponse.GetUserActivityEvaluationResponses(aUserLearningActivity);
                    User _associatedUser = User.GetUserByUserID(aUserLearningActivity.UserID);

                    // Success needs an accepted submission, the post-submission sync and no
                    // exception being thrown.
                    string serviceResult = await WebserviceHelper.SubmitEvaluationResponse(null, aUserLearningActivity, aEvalResponses);
                    var returnMsg = JsonConvert.DeserializeObject<ReturnMessage>(serviceResult);
                    if (returnMsg != null && returnMsg.IsSuccessful)
                    {
                        _isSuccessful = await SyncManager.PerformPostEvalSubmissionSync(_associatedActivity, _associatedUser);
                    }
                    else
                    {
                        _isSuccessful = false;
                    }
                }
                catch (Exception e)
                {
                    _isSuccessful = false;
                    // Failures are logged only at debug level, and the user sees just the generic
                    // cannot-submit alert.
                    AppLogger.Debug(e.ToString());
                }
            });

            DialogUtility.DismissProgressDialog();

            if (_isSuccessful == true)
            {
                aUserLearningActivity.IsEvaluationCompleted = true;
                aUserLearningActivity.Save();

                bool _reachedCompletionRequirement = aUserLearningActivity.CheckActivityCompletionEligibility();
                if (_reachedCompletionRequirement)
                {
                    aUserLearningActivity.CompleteActivity();
                }

                // The controller is dismissed before any of the alerts below is shown.
                NavigationUtility.DismissCurrentController(true);

                bool _isAvailableForManualCreditClaim = aUserLearningActivity.CheckUserActivityManualCreditClaimEligibility(_associatedActivity);
                if (_isAvailableForManualCreditClaim)
                {
                    // With engagement-time-based credit the dialog offers only Claim Now.
                    // Otherwise it also offers Later, which runs no callback.
                    if (_associatedActivity.DoEngagementTimeBasedCredit)
                    {
                        //submit eval done, navigate to credit claim
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.EvaluationSubmitted, LanguageManager.LocalizedInstruction.EvaluationRecordedClaimCreditNow, LanguageManager.LocalizedButton.ClaimNow, () =>
                        {
                            NavigationUtility.NavigateToCreditRequestView(aUserLearningActivity);
                        });
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.EvaluationSubmitted, LanguageManager.LocalizedInstruction.EvaluationRecordedClaimCreditNowOrLater, LanguageManager.LocalizedButton.ClaimNow, LanguageManager.LocalizedWord.Later, () =>
                        {
                            NavigationUtility.NavigateToCreditRequestView(aUserLearningActivity);
                        });
                    }
                }
                else
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.EvaluationSubmitted, LanguageManager.LocalizedInstruction.ResponseSuccessfullyRecorded, LanguageManager.LocalizedButton.OK);
                }
            }
            else
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SubmissionFailed, LanguageManager.LocalizedInstruction.CannotSubmitEvaluation, LanguageManager.LocalizedButton.OK);
            }

            return _isSuccessful;
        }
    
		/// <summary>
		/// Asks the server to generate missing exams for the user activity, passing the optional
		/// learning-mode assessment flag through unchanged. Returns true only for a non-null
		/// IsSuccessful reply; exceptions are logged at debug level and give false. It shows no
		/// dialog, pushes no data and runs no sync, leaving UI and follow-up to the caller.
		/// </summary>
		public static async Task<bool> GenerateMissingUserExam(UserLearningActivity aUserLearningActivity, bool? DoGenerateLearningModeAssessmentExam = null)
		{
			bool _isSuccessful = true;

			await Task.Run(async () =>
			{
				try
				{
				    string serviceResult = await WebserviceHelper.GenerateUserLearningActivityMissingExam(aUserLearningActivity, DoGenerateLearningModeAssessmentExam);
				    var returnMsg = JsonConvert.DeserializeObject<ReturnMessage>(serviceResult);

                    if (returnMsg != null && returnMsg.IsSuccessful)
				    {
                        _isSuccessful = true;
                    } 
                    else
				    {
                        _isSuccessful = false;
                    }
				}
				catch (Exception e)
				{
					_isSuccessful = false;
					AppLogger.Debug(e.ToString());
				}
			});

			return _isSuccessful;
		}
    }
}
