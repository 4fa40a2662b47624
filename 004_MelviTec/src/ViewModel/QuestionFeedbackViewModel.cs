/*
 * Backs a modal where a user reports a problem with one exam question. The constructor loads the
 * user and the question by ID and builds five feedback options in a fixed order. The view sets
 * FeedbackSelectedIndex as a position in that list and, for the option that needs free text, also
 * sets UserTextResponse. HandleSubmitFeedbackButtonClicked checks those two values and maps the
 * chosen option to a fixed English message. It sends the message on a background task behind a
 * progress dialog, then either raises CloseModalRequested and shows a success alert, or shows a
 * failure alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelviTec.BusinessModel;
namespace MelviTec.ViewModel
{
    public class QuestionFeedbackViewModel
    {
        /// <summary>
        /// Each value tags one FeedbackOption, and the switch in HandleSubmitFeedbackButtonClicked
        /// maps each value to the message that is sent.
        /// </summary>
        public enum QuestionFeedbackOption { MissingImage, DuplicatedAnswerOption, ConfusingQuestion, WrongAnswer, Other };

        /// <summary>
        /// Pairs an enum value with its localized display text and a flag saying whether the user
        /// must also type a response.
        /// </summary>
        public class FeedbackOption
        {
            public string FeedbackText { get; set; }

            public QuestionFeedbackOption FeedbackEnum { get; set; }

            /// <summary>
            /// When true, DoShowUserTextResponseInput becomes true for this option, and submitting
            /// is refused while UserTextResponse is null, empty or whitespace.
            /// </summary>
            public bool DoRequireTextResponse { get; set; }

            public FeedbackOption(QuestionFeedbackOption aFeedbackEnum, string aFeedbackText, bool aDoRequireTextResponse)
            {
                FeedbackEnum = aFeedbackEnum;
                FeedbackText = aFeedbackText;
                DoRequireTextResponse = aDoRequireTextResponse;
            }
        }

        #region event

        /// <summary>
        /// Raised only after a successful submission, just before the success alert is shown;
        /// validation errors and send failures never raise it.
        /// </summary>
        public event EventHandler CloseModalRequested;

        #endregion

        #region colors

        public string NavBarColor
        {
            get
            {
                return "#E6E6E6";
            }
        }

        public string ExamQuestionFeedbackBackgroundColor
        {
            get
            {
                return "#EDEDED";
            }
        }

        public string SubmitFeedbackButtonBackgroundColor
        {
            get
            {
                return "#86C24C";
            }
        }

        #endregion

        #region properties

        public User User { get; private set; }

        public Question Question { get; private set; }

        #endregion

        public string BtnCloseTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Close;
            }
        }

        /// <summary>
        /// A field, so its initializer runs once when the object is built; unlike NavItem, it keeps
        /// the text of the language active at that moment.
        /// </summary>
        public string ModalTitle = LanguageManager.LocalizedWord.Feedback;

        public string NavItem
        {
            get
            {
                return LanguageManager.LocalizedWord.Feedback;
            }
        }

        public string CloseButtonTitle
        {
            get { return LanguageManager.LocalizedWord.Close; }
        }

        /// <summary>
        /// FeedbackSelectedIndex refers to positions in this list. The constructor's Add order
        /// fixes them: 0 MissingImage, 1 DuplicatedAnswerOption, 2 ConfusingQuestion, 3
        /// WrongAnswer, 4 Other.
        /// </summary>
        public List<FeedbackOption> FeedbackOptionList { get; private set; }

        public string QuestionHasMissingImage
        {
            get { return LanguageManager.LocalizedWord.QuestionHasMissingImage; }
        }

        public string QuestionHasDuplicatedAnswerOption
        {
            get { return LanguageManager.LocalizedWord.QuestionHasDuplicatedAnswerOption; }
        }

        public string QuestionIsConfusing
        {
            get { return LanguageManager.LocalizedWord.QuestionIsConfusing; }
        }

        public string CorrectAnswerIsWrong
        {
            get { return LanguageManager.LocalizedWord.CorrectAnswerWrong; }
        }

        public string Other
        {
            get { return LanguageManager.LocalizedWord.Other; }
        }

        public string TheQuestionHasMissingImage
        {
            get { return LanguageManager.LocalizedInstruction.TheQuestionHasMissingImage; }
        }

        public string TheQuestionHasDuplicatedAnswerOption
        {
            get { return LanguageManager.LocalizedInstruction.TheQuestionDuplicateAnswerOption; }
        }

        public string TheQuestionIsConfusing
        {
            get { return LanguageManager.LocalizedInstruction.TheQuestionConfusing; }
        }

        public string TheCorrectAnswerIsWrong
        {
            get { return LanguageManager.LocalizedInstruction.TheCorrectAnswerWrong; }
        }

        public string QuestionHeaderTitle
        {
            get { return LanguageManager.LocalizedWord.QuestionIssue; }
        }

        public string BtnSubmitFeedbackTitle
        {
            get { return LanguageManager.LocalizedWord.Submit; }
        }

        public string UserTextResponse { get; set; }

        public string LblOtherFeedbackHeaderTitle
        {
            get { return LanguageManager.LocalizedWord.EnterFeedback; }
        }

        /// <summary>
        /// Null means nothing is chosen, and submitting then shows an alert. A value must be 0 to 4
        /// because it indexes FeedbackOptionList directly; any other value makes the list indexer
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public int? FeedbackSelectedIndex { get; set; }

        #region computed properties

        /// <summary>
        /// Resolves the index into the list, so an index of 4 returns the Other option; it returns
        /// null while nothing is selected.
        /// </summary>
        public FeedbackOption SelectedFeedbackOption
        {
            get
            {
                if (FeedbackSelectedIndex.HasValue)
                {
                    return FeedbackOptionList[FeedbackSelectedIndex.Value];
                }

                return null;
            }
        }

        /// <summary>
        /// Of the options the constructor builds, only Other has DoRequireTextResponse set, so only
        /// selecting index 4 makes this true.
        /// </summary>
        public bool DoShowUserTextResponseInput
        {
            get
            {
                return SelectedFeedbackOption != null && SelectedFeedbackOption.DoRequireTextResponse;
            }
        }

        public int CurrentlySelectedRow { get; private set; }

        #endregion

        /// <summary>
        /// Both lookups run synchronously in the constructor; the order of the Add calls below
        /// fixes the indices that the view uses.
        /// </summary>
        public QuestionFeedbackViewModel(int aQuestionID, int aUserID)
        {
            User = User.GetUserByUserID(aUserID);
            Question = Question.GetQuestionByQuestionID(aQuestionID);

            FeedbackOptionList = new List<FeedbackOption>();

            FeedbackOption _option;

            _option = new FeedbackOption(QuestionFeedbackOption.MissingImage, LanguageManager.LocalizedWord.QuestionHasMissingImage, false);
            FeedbackOptionList.Add(_option);


            _option = new FeedbackOption(QuestionFeedbackOption.DuplicatedAnswerOption, LanguageManager.LocalizedWord.QuestionHasDuplicatedAnswerOption, false);
            FeedbackOptionList.Add(_option);

            _option = new FeedbackOption(QuestionFeedbackOption.ConfusingQuestion, LanguageManager.LocalizedWord.QuestionIsConfusing, false);
            FeedbackOptionList.Add(_option);

            _option = new FeedbackOption(QuestionFeedbackOption.WrongAnswer, LanguageManager.LocalizedWord.CorrectAnswerWrong, false);
            FeedbackOptionList.Add(_option);

            // This is the only option built with true, making it the only one that requires a
            // typed response.
            _option = new FeedbackOption(QuestionFeedbackOption.Other, LanguageManager.LocalizedWord.Other, true);
            FeedbackOptionList.Add(_option);

            CurrentlySelectedRow = -1;
        }


        /// <summary>
        /// Being async void, it returns to its caller at the first await and cannot be awaited; the
        /// dialogs and the event come later, once the background work completes.
        /// </summary>
        public async void HandleSubmitFeedbackButtonClicked()
        {
            bool _isSuccessful = true;
            string _feedbackMessage = "";

            // With no selection, the method alerts and stops before any dialog or network work
            // begins.
            if (!FeedbackSelectedIndex.HasValue)
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.FeedbackRequired, LanguageManager.LocalizedInstruction.PleaseSelectQuestionIssueBeforeSubmitting, LanguageManager.LocalizedButton.OK);
                return;
            }

            FeedbackOption _option = FeedbackOptionList[FeedbackSelectedIndex.Value];

            // Only options that require text are checked here; a response of spaces alone counts
            // as empty.
            if (_option.DoRequireTextResponse && string.IsNullOrWhiteSpace(UserTextResponse))
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.FeedbackRequired, LanguageManager.LocalizedInstruction.PleaseEnterFeedbackBeforeSubmitting, LanguageManager.LocalizedButton.OK);
                return;
            }

            // The message sent is fixed English text, not the localized FeedbackText. For Other,
            // the user's text is appended, so a response of "Image too small" yields "Others -
            // Image too small".
            switch (_option.FeedbackEnum)
            {
                case QuestionFeedbackOption.MissingImage:
                    _feedbackMessage = "Question has missing image";
                    break;

                case QuestionFeedbackOption.DuplicatedAnswerOption:
                    _feedbackMessage = "Question has duplicated answer option";
                    break;

                case QuestionFeedbackOption.ConfusingQuestion:
                    _feedbackMessage = "Question is confusing";
                    break;

                case QuestionFeedbackOption.WrongAnswer:
                    _feedbackMessage = "Correct answer is wrong";
                    break;

                case QuestionFeedbackOption.Other:
                    _feedbackMessage = "Others - " + UserTextResponse;
                    break;
            }

            // The background task catches its own exceptions, so the line after the await always
            // runs and this dialog is always dismissed.
            DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.SendingFeedback);

            // Runs on the thread pool. _isSuccessful is captured by the lambda, written inside it
            // and read after the await.
            await Task.Run(async () =>
            {
                try
                {
                    // In kiosk mode, a user without a MainSystemID is first retrieved or created
                    // remotely. If that fails, the early return leaves _isSuccessful false and
                    // skips the submission.
                    if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
                    {
                        if (!User.MainSystemID.HasValue)
                        {
                            _isSuccessful = await SyncManager.RetrieveOrCreateKioskEventUser(User, true);
                            if (!_isSuccessful)
                            {
                                return;
                            }
                        }
                    }

                    // If MainSystemID is still null here, as can happen outside kiosk mode, .Value
                    // throws InvalidOperationException, and the catch below turns it into a
                    // failure.
                    await WebserviceHelper.SubmitQuestionFeedback(_feedbackMessage, Question.MainSystemID, User.MainSystemID.Value);
                }
                catch (Exception e)
                {
                    // Any exception from the lookup or the submission is logged and reported to
                    // the user as a sending failure.
                    AppLogger.Error(e.ToString());
                    _isSuccessful = false;
                }
            });

            DialogUtility.DismissProgressDialog();

            if (_isSuccessful)
            {
                // The null check keeps the method from throwing when no handler is attached; the
                // alert is still shown.
                if (CloseModalRequested != null)
                {
                    CloseModalRequested(this, EventArgs.Empty);
                }

                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.FeedbackSent, LanguageManager.LocalizedInstruction.FeedbackSent, LanguageManager.LocalizedButton.OK);
            }
            else
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SendingFailed, LanguageManager.LocalizedInstruction.CannotSendFeedback, LanguageManager.LocalizedButton.OK);
            }
        }
    }
}
