/*
 * Drives the screen where a user picks examination mode or learning mode for a new exam, then
 * generates and downloads the matching user learning activity. The constructors fill in localized
 * titles and the two mode descriptions, and take a description from client settings when that
 * setting holds text. GenerateExamClicked asks the user to confirm, and a Yes leads to
 * GenerateExam. GenerateExam closes this screen, can open the download screen, and awaits
 * DownloadUserActivity. That method creates a missing user activity, or fills in missing exams,
 * before handing off to the per-activity download manager, and it relies on the user and activity
 * that only the widest constructor sets.
 */
using System;
using System.Threading.Tasks;

namespace MelviTec.ViewModel
{
    public class GenerateNewExamViewModel
    {
        public string Title { get; private set; }

        public string ExaminationModeButtonTitle { get; private set; }
        public string LearningModeButtonTitle { get; private set; }

        public string ExaminationModeHeaderTitle { get; private set; }
        public string LearningModeHeaderTitle { get; private set; }

        public string ExaminationModeDescription { get; private set; }
        public string LearningModeDescription { get; private set; }

        public BusinessModel.Exam TargetExam { get; private set; }
        public BusinessModel.LearningActivity LearningActivity { get; private set; }
        public BusinessModel.User CurrentUser { get; private set; }
        /// <summary>
        /// Passed negated as the second argument to the download manager's DownloadUserActivity
        /// call.
        /// </summary>
        public bool DoStreamAssets { get; private set; }
        /// <summary>
        /// When true, GenerateExam opens the activity download screen before the download starts,
        /// and closes it again if the download never starts.
        /// </summary>
        public bool OpenDownloadScreen { get; private set; }

        /// <summary>
        /// When true, DownloadUserActivity never creates a new user activity; it only fills in
        /// missing exams on the existing one before downloading.
        /// </summary>
        public bool GenerateMissingExamOnly { get; private set; }

        /// <summary>
        /// Static so the int constructor can call it inside its this(...) initializer, where
        /// instance members cannot yet be used.
        /// </summary>
        private static BusinessModel.Exam GetExamByExamID(int aExamID)
        {
            // Get exam
            return BusinessModel.Exam.GetExamByExamID(aExamID);
        }

        /// <summary>
        /// Sets only TargetExam and display text; LearningActivity and CurrentUser stay null and
        /// the flags stay false unless the widest constructor runs afterwards.
        /// </summary>
        public GenerateNewExamViewModel(BusinessModel.Exam aExam)
        {
            this.TargetExam = aExam;
            this.Title = LanguageManager.LocalizedWord.NewExam;

            this.ExaminationModeButtonTitle = LanguageManager.LocalizedWord.StartExaminationMode;
            this.LearningModeButtonTitle = LanguageManager.LocalizedWord.StartLearningMode;

            // ToUpper uses the current culture, so the header casing follows the device language.
            this.ExaminationModeHeaderTitle = LanguageManager.LocalizedWord.ExaminationMode.ToUpper();
            this.LearningModeHeaderTitle = LanguageManager.LocalizedWord.LearningMode.ToUpper();

            // Each setting is looked up by its code, and a null or empty SettingValue falls back
            // to the built-in localized explanation.
            var examinationExplanationObject = BusinessModel.ClientSetting
                .GetClientSettingBySettingCode((int)Constant.ClientSetting.ClientSettingCode.WebTextExaminationModeInstruction);
            var learningExplanationObject = BusinessModel.ClientSetting
                .GetClientSettingBySettingCode((int)Constant.ClientSetting.ClientSettingCode.WebTextLearningModeInstruction);

            if (!string.IsNullOrEmpty(examinationExplanationObject.SettingValue))
            {
                this.ExaminationModeDescription = examinationExplanationObject.SettingValue;
            }
            else
            {
                this.ExaminationModeDescription = LanguageManager.LocalizedInstruction.ExamModeExplanation;
            }

            if (!string.IsNullOrEmpty(learningExplanationObject.SettingValue))
            {
                this.LearningModeDescription = learningExplanationObject.SettingValue;
            }
            else
            {
                this.LearningModeDescription = LanguageManager.LocalizedInstruction.LearningModeExplanation;
            }
        }

        /// <summary>
        /// Loads the exam by its ID and then runs exactly the same initialisation as the Exam
        /// constructor.
        /// </summary>
        public GenerateNewExamViewModel(int aExamID)
            : this(GetExamByExamID(aExamID))
        {

        }

        /// <summary>
        /// This is the only constructor that supplies the user and learning activity, which
        /// DownloadUserActivity dereferences, so a screen that generates an exam must be built
        /// through it.
        /// </summary>
        public GenerateNewExamViewModel(BusinessModel.Exam aExam, bool aDoStreamAssets, bool aOpenDownloadScreen, BusinessModel.LearningActivity aLearningActivity, BusinessModel.User aUser, bool aGenerateMissingExamOnly = false) 
            : this(aExam)
        {
            // Learning Activity Data
            this.DoStreamAssets = aDoStreamAssets;
            this.OpenDownloadScreen = aOpenDownloadScreen;
            this.LearningActivity = aLearningActivity;
            this.CurrentUser = aUser;

            this.GenerateMissingExamOnly = aGenerateMissingExamOnly;
        }

        /// <summary>
        /// The progress value is a fraction shown as a percentage with one decimal, e.g. 0.425
        /// reads as 42.5 %. Literal backslash-n sequences in the localized text become real line
        /// breaks, and the dialog is shown again with an empty title on each update.
        /// </summary>
        public void DownloadExamImageProgressUpdated(float aDownloadProgressPct)
        {
            DialogUtility.ShowProgressDialog("",
                                            LanguageManager.LocalizedWord.DownloadExamInput(String.Format("{0:p1}", aDownloadProgressPct)).Replace("\\n", "\n"));
        }

        /// <summary>
        /// Examination mode gets the exam confirmation text and any other value gets the learning
        /// text; Yes runs GenerateExam with the same type, and No closes the dialog without doing
        /// anything.
        /// </summary>
        public void GenerateExamClicked(GenerateExamType aGenerateExamType)
        {
            string messageText = "";
            if (aGenerateExamType == GenerateExamType.ExaminationMode)
            {
                messageText = LanguageManager.LocalizedInstruction.ExamModeConfirmation;
            }
            else
            {
                messageText = LanguageManager.LocalizedInstruction.LearningModeConfirmation;
            }

            DialogUtility.ShowAlertDialog(Title,
                                               messageText,
                                               LanguageManager.LocalizedButton.Yes, LanguageManager.LocalizedButton.No,
                                               delegate
                                               {
                                                   this.GenerateExam(aGenerateExamType);
                                               },
                                               delegate
                                               {
                                                   return;
                                               }
                                              );
        }

        /// <summary>
        /// Being async void, callers cannot await it. The current screen is dismissed first so that
        /// the download screen, when requested, is pushed on top and stays visible while generation
        /// runs.
        /// </summary>
        public async void GenerateExam(GenerateExamType aGenerateExamType)
        {
            NavigationUtility.DismissCurrentController(false, null);

            if (OpenDownloadScreen)
            {
                NavigationUtility.NavigateToActivityDownloadScreen(this.LearningActivity, this.DoStreamAssets, true);
            }

            bool isStartingDownload;
            // Learning mode passes true for the learning-mode assessment exam flag, and
            // examination mode passes false; otherwise the two calls are identical.
            if (aGenerateExamType == GenerateExamType.LearningMode)
            {
                isStartingDownload = await DownloadUserActivity(DoStreamAssets, true);
            }
            else
            {
                isStartingDownload = await DownloadUserActivity(DoStreamAssets, false);

            }

            // The download did not start, so close the download screen again
            if (OpenDownloadScreen && !isStartingDownload)
            {
                NavigationUtility.DismissCurrentController(true, null);
            }

            Console.Write("Download User Exam: " + isStartingDownload);
        }

        /// <summary>
        /// There are three paths. With no user activity and GenerateMissingExamOnly false, a new
        /// one is generated through SyncManager. With GenerateMissingExamOnly true, missing exams
        /// are added to the existing one. With an existing activity and the flag false, it goes
        /// straight to the download. A generation failure shows an alert and returns false;
        /// otherwise the method returns true as soon as the download has been started, not when it
        /// finishes.
        /// </summary>
        private async Task<bool> DownloadUserActivity(bool aDoStreamAssets, bool DoGenerateLearningModeAssessmentExam)
        {
            // If there's no user learning activity generated on the system
            // then we need to generate one
            var generatedUserLearningActivity = BusinessModel.UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(CurrentUser.UserID, LearningActivity.LearningActivityID);

            if (generatedUserLearningActivity == null && !GenerateMissingExamOnly)
            {
                // The flag starts true and is only cleared inside the task. It is read after the
                // task is awaited, so the result is already set by then.
                bool _isGenerationSuccessful = true;
                var _activityToGenerate = BusinessModel.LearningActivity.GetLearningActivityByLearningActivityID(LearningActivity.LearningActivityID);
                var _user = CurrentUser;

                AppLogger.Debug($"Generating new learning activity [{_activityToGenerate.MainSystemID}] for User [{_user.MainSystemID.Value}]");

                // Generate the learning activity
                var generateNewLearningActivityTask = Task.Run(async () =>
                {
                    // Generation is addressed by the activity's and user's MainSystemID values
                    // rather than by the local IDs.
                    var generationSyncResult = await SyncManager.GenerateUserLearningActivity(_activityToGenerate.MainSystemID, _user.MainSystemID.Value, DoGenerateLearningModeAssessmentExam);
                    _isGenerationSuccessful = generationSyncResult.IsSuccessful;

                    if(!_isGenerationSuccessful)
                    {
                        AppLogger.Debug("Error on generating user activity, cancelling download");
                    }
                });

                // Wait until the task is finished!
                await generateNewLearningActivityTask;

                if(!_isGenerationSuccessful)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DownloadFailed,
                                              LanguageManager.LocalizedInstruction.CouldNotGenereateActivity,
                                              LanguageManager.LocalizedButton.OK);

                    return false;
                }

                AppLogger.Debug($"Finished generating new learning activity [{_activityToGenerate.MainSystemID}] for User [{_user.MainSystemID.Value}]");
            }
            else if(GenerateMissingExamOnly)
            {
                bool _isGenerationSuccessful = true;
                // Re-reads the existing user activity so that the helper can fill in the exams it
                // lacks.
                var _currentUserLearningActivity = BusinessModel.UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(this.CurrentUser.UserID, LearningActivity.LearningActivityID);

                // Generate the learning activity                
                var generateNewLearningActivityTask = Task.Run(async () =>
                {                    
                    _isGenerationSuccessful = await ActivityHelper.GenerateMissingUserExam(_currentUserLearningActivity, DoGenerateLearningModeAssessmentExam);
                });

                // Wait until the task is finished!
                await generateNewLearningActivityTask;

                if (!_isGenerationSuccessful)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DownloadFailed,
                                              LanguageManager.LocalizedInstruction.CouldNotGenereateActivity,
                                              LanguageManager.LocalizedButton.OK);

                    return false;
                }

                AppLogger.Debug($"Finished generating new learning activity [{LearningActivity.MainSystemID}] for User [{CurrentUser.MainSystemID.Value}]");
            }

            AppLogger.Debug($"Starting download of user learning activity for activity [{LearningActivity.MainSystemID}]");

            // The manager is fetched per activity and user. Its DownloadUserActivity call is not
            // awaited, so this method returns right after starting it.
            var userLearningActivityDownloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(LearningActivity.LearningActivityID, CurrentUser.UserID);
            userLearningActivityDownloadManager.DownloadUserActivity(true, !aDoStreamAssets);

            return true;
        }

        /// <summary>
        /// The mode the user picked; it selects the confirmation text and the learning-mode
        /// assessment flag passed on to generation.
        /// </summary>
        public enum GenerateExamType
        {
            ExaminationMode,
            LearningMode
        }

        public enum GenerateExamInterfaceSection
        {
            ExaminationModeExamInfo,
            LearningModeExamInfo,
            GenerateExamButtons,
        }

    }
}
