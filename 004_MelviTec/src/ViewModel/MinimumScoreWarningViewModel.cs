/*
 * Picks how a failed exam can be reset, shows the matching localized instruction and button title,
 * and starts that reset when the button is pressed. The constructor picks the mode: exam type 3
 * becomes a post-test reset request ahead of the FailedExamFullReset flag, and otherwise that flag
 * chooses between a full reset and an incorrect-answer reset. The button handler first checks the
 * network connection, then sends the chosen mode to one of three background actions. Only the
 * request mode shows progress and reports its result to the user.
 */
using System;
using System.Threading.Tasks;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class MinimumScoreWarningViewModel
    {
        public enum ResetMode
        {
            IncorrectAnswerReset = 0,
            AllAnswerReset = 1,
            FellowPostTestResetRequest = 2
        }
        public UserExam SelectedUserExam { get; private set; }
        public Exam SelectedExam { get; private set; }
        public string Title { get; private set; }
        public string InstructionText { get; private set; }
        public string ResetButtonTitle { get; private set; }
        public ResetMode CurrentExamResetMode { get; private set; }

        public MinimumScoreWarningViewModel(UserExam aSelectedUserExam, Exam aSelectedExam)
        {
            Title = LanguageManager.LocalizedWord.ScoreRequirement;

            SelectedUserExam = aSelectedUserExam;
            SelectedExam = aSelectedExam;
            if(SelectedExam.ExamTypeID == 3)
            {
                CurrentExamResetMode = ResetMode.FellowPostTestResetRequest;
            }
            else if(SelectedExam.FailedExamFullReset)
            {
                CurrentExamResetMode = ResetMode.AllAnswerReset;
            }
            else
            {
                CurrentExamResetMode = ResetMode.IncorrectAnswerReset;
            }

            LoadViewModelData();
        }

        /// <summary>
        /// Runs from the constructor once the mode is set, and fills InstructionText and
        /// ResetButtonTitle to match that mode.
        /// </summary>
        private void LoadViewModelData()
        {
            
            switch(CurrentExamResetMode)
            {
                case ResetMode.AllAnswerReset: 
                    // "{0:0.##}" prints the passing score with at most two decimals (70 gives
                    // "70", 72.456 gives "72.46"). "{0:p}" multiplies the score by 100 and adds a
                    // percent sign, so 0.65 shows as about "65.00 %", depending on culture. A
                    // literal backslash-n in the localized text becomes a real line break.
                    InstructionText = LanguageManager.LocalizedInstruction.ResetAnswer(SelectedExam.ExamName, String.Format("{0:0.##}", SelectedExam.MinimumPassingScore), String.Format("{0:p}", SelectedUserExam.CalculateUserExamScore())).Replace("\\n", "\n");
                    ResetButtonTitle = LanguageManager.LocalizedWord.ResetAnswers;
                    break;
                case ResetMode.IncorrectAnswerReset: 
                    InstructionText = LanguageManager.LocalizedInstruction.ResetIncorrectAnswer(SelectedExam.ExamName, String.Format("{0:0.##}", SelectedExam.MinimumPassingScore), String.Format("{0:p}", SelectedUserExam.CalculateUserExamScore())).Replace("\\n", "\n");
                    ResetButtonTitle = LanguageManager.LocalizedWord.ResetIncorrectAnswers;
                    break;
                case ResetMode.FellowPostTestResetRequest: 
                    InstructionText = LanguageManager.LocalizedInstruction.RequestReset(SelectedExam.ExamName, String.Format("{0:0.##}", SelectedExam.MinimumPassingScore), String.Format("{0:p}", SelectedUserExam.CalculateUserExamScore())).Replace("\\n", "\n");
                    ResetButtonTitle = LanguageManager.LocalizedWord.RequestAnswerReset;
                    break;
                default: throw new Exception("Unrecognized Exam Reset Mode");
            }
        }

        public void HandleResetButtonClicked()
        {
            // With no connection, only an alert is shown and no reset is started, whatever the
            // mode.
            if(!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ConnectionRequired, LanguageManager.LocalizedInstruction.ConnectInternetToSubmitIncorrectAnswerResetRequest, LanguageManager.LocalizedButton.OK);
            }
            else
            {
                switch (CurrentExamResetMode)
                {
                    case ResetMode.AllAnswerReset:
                        ResetAllAnswer();
                        break;
                    case ResetMode.IncorrectAnswerReset:
                        ResetIncorrectAnswer();
                        break;
                    case ResetMode.FellowPostTestResetRequest:
                        SendPostTestResetRequest();
                        break;
                    default: throw new Exception("Unrecognized Exam Reset Mode");
                }
            }
        }


        private void ResetIncorrectAnswer()
        {
            // The call is not awaited, so the handler returns at once, and any failure in the
            // reset never reaches the caller or the user.
            Task.Run(async delegate
            {
                await ActivityHelper.ResetIncorrectUserExamQuestion(SelectedUserExam);
            });
        }

        private void ResetAllAnswer()
        {
            Task.Run(async delegate
            {
                // The user record is looked up inside the background task, from the exam's UserID,
                // because the full reset needs it.
                User user = User.GetUserByUserID(SelectedUserExam.UserID);
                await ActivityHelper.ResetAllUserExamQuestion(SelectedUserExam, user, true);
            });
        }

        private void SendPostTestResetRequest()
        {
            // Shown on the calling thread before the background work starts, and dismissed inside
            // the task once the outcome is known.
            DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.SendingRequest);

            Task.Run(async delegate
            {

                bool success = true;

                try
                {
                    // MainSystemID.Value throws if the exam has no main-system ID, and that
                    // failure is caught below as an unsent request.
                    string response = await WebserviceHelper.SubmitPostTestExamResetRequest(SelectedUserExam.MainSystemID.Value);


                    // ToUpper makes the check case-insensitive, so "true" and "True" both count as
                    // success; any other text is a failure.
                    if (response.ToUpper() == "TRUE")
                    {
                        success = true;
                    }
                    else
                    {
                        success = false;
                    }
                }

                catch (Exception ex)
                {
                    AppLogger.Warn(ex.ToString());
                    success = false;
                }

                // Runs after both the success path and the catch, so the progress dialog is closed
                // in every case.
                DialogUtility.DismissProgressDialog();

                if (success)
                {
                    // On success the warning screen is closed first, then the confirmation alert
                    // is shown.
                    NavigationUtility.DismissCurrentController(true, null);
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.RequestSubmitted, LanguageManager.LocalizedInstruction.ResetRequestSubmitted, LanguageManager.LocalizedButton.OK);
                }
                else
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.RequestNotSent, LanguageManager.LocalizedInstruction.ResetIncorrectAnswerRequestNotSent, LanguageManager.LocalizedButton.OK);
                }
            });
        }
    }
}
