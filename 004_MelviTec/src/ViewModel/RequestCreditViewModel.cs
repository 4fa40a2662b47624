using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace MelviTec.ViewModel
{
    /// <summary>
    ///  Represents a view model for the credit request based on user course
    /// </summary>
    public class RequestCreditViewModel
    {
        // Properties
        public UserExam UserExam { get; private set; }
        public UserLearningActivity UserLearningActivity { get; private set; }
        public LearningActivity LearningActivity { get; private set; }
        public User User { get; private set; }
        private WebserviceHelper.CreditRequestReturnObj CreditRequestData { get; set; }
        public List<WebserviceHelper.CreditRequestReturnObj.CreditInfo> CreditRequestInfoList {
            get
            {
                // Null until credit data is passed in or retrieved; callers iterating this list
                // must check HasRetrievedCreditRequestData first.
                if (CreditRequestData == null)
                    return null;
                return CreditRequestData.CreditInfoList;
            } 
        }
        public WebserviceHelper.CreditRequestReturnObj.CreditInfo CurrentRequestInfoForAdditionalInfo { get; set; }
        public bool HasRetrievedCreditRequestData
        {
            get { return (CreditRequestData != null); }
        }
        public double CreditIncrement { get; private set; }
        // Properties - Styling & Text
        public string CreditInfoHeaderText
        {
            get { return LanguageManager.LocalizedWord.CreditInfo; }
        }
        public string RequiredInfoHeaderText
        {
            get { return LanguageManager.LocalizedWord.RequiredInfo; }
        }
        public string SubmitButtonText
        {
            get { return LanguageManager.LocalizedWord.Submit; }
        }
        public string Title { get; private set; }
        public string CellBackgroundColor
        {
            get
            {
                return "#CCFFFFFF";
            }
        }
        public string InputDatePickerBackgroundColor
        {
            get
            {
                return "#CCE6E6E6";
            }
        }
        public string ButtonBackgroundColor
        {
            get
            {
                return "#0080FF";
            }
        }
        public string BackgroundColor
        {
            get
            {
                return "#FFE6E6E6";
            }
        }
        /// <summary>
        /// Creates a Credit Request ViewModel, where the current credit request info is based on the 
        /// user exam that has been completed
        /// </summary>
        /// <param name="aUserExam"></param>
        public RequestCreditViewModel(UserExam aUserExam, WebserviceHelper.CreditRequestReturnObj aCreditInfoData = null)
        {
            // Load Basic view attributes
            this.UserExam = aUserExam;
            this.UserLearningActivity = null;
            // The exam path looks up the first learning activity linked to the exam, because an
            // exam has no activity ID of its own.
            this.User = User.GetUserByUserID(aUserExam.UserID);
            var exam = Exam.GetExamByExamID(this.UserExam.ExamID);
            this.LearningActivity = LearningActivity.GetFirstLearningActivityByExam(exam);

            // Set the Credit Request View data if it is available
            this.CreditRequestData = aCreditInfoData;

            // Any credit data passed in is reused as is, with missing amounts defaulted, so
            // existing state carries over without another server call.
            LoadViewModelData();
        }
        /// <summary>
        /// Loads the applicable User and Learning Activity based on the user learning activity's UserID and
        /// LearningActivityID.
        /// </summary>
        /// <param name="aUserLearningActivity">User Learning Activity</param>
        /// <param name="aCreditInfoData">Provides the loaded CreditInfo data from an existing source.
        /// Use only when creating a new Course VM to preserve existing state (such as when switching between 
        /// course sections in a UITabBarController.</param>
        public RequestCreditViewModel(UserLearningActivity aUserLearningActivity, WebserviceHelper.CreditRequestReturnObj aCreditInfoData = null)
        {
            // Load Basic view attributes
            this.UserExam = null;
            this.UserLearningActivity = aUserLearningActivity;
            this.User = User.GetUserByUserID(aUserLearningActivity.UserID);
            this.LearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(this.UserLearningActivity.LearningActivityID);

            // Second, set the Credit Request View data if it is available
            this.CreditRequestData = aCreditInfoData;

            LoadViewModelData();
        }
        // This will contain any or all the View logic
        private void LoadViewModelData()
        {
            this.Title = LanguageManager.LocalizedWord.ClaimCredit;

            var creditIncrement = ClientSetting.GetClientSettingBySettingCode((int)Constant.ClientSetting.ClientSettingCode.AccreditationManualRequestIncrement);
            // Parse throws if the setting is missing or not a number, which makes both
            // constructors fail.
            CreditIncrement = Double.Parse(creditIncrement.SettingValue);

            // Until credit data is retrieved the list is null, so only the increment and title are
            // set.
            if (CreditRequestData != null)
            {
                // load the entered values.
                foreach (WebserviceHelper.CreditRequestReturnObj.CreditInfo aCreditInfo in this.CreditRequestInfoList)
                {
                    if (!aCreditInfo.RequestedCreditAmount.HasValue)
                    {
                        // An amount left unset defaults to the maximum, so the slider starts at
                        // the full allowance.
                        aCreditInfo.RequestedCreditAmount = aCreditInfo.MaxCreditAllowed;
                    }
                }
            }
        }
        public enum CreditRequestSection
        {
            CreditRequest = 0,
            AdditionalInfo = 1,
        }
        /// <summary>
        /// Retrieves and loads the credit request information from from the server
        /// </summary>
        /// <returns>Task<bool></returns>
        public async Task<bool> RetrieveCreditRequestInformation()
        {
            DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.RetrievingCreditInformation);

            // Exam-based credit data can only come in through the constructor; calling this for an
            // exam dismisses the progress dialog shown above and reports the failure as the catch
            // block below does.
            if (this.UserExam != null)
            {
                DialogUtility.DismissProgressDialog();
                AppLogger.Warn("The User Exam Credit Request retrieval is not yet supported");
                DialogUtility.ShowAlertDialog(
                    LanguageManager.LocalizedWord.CannotRetrieveCredit,
                    LanguageManager.LocalizedInstruction.CannotRetrieveCredit,
                    LanguageManager.LocalizedButton.OK);
                return false;
            }

            bool isPushSuccessful = false;
            try
            {
                // The push result is not checked here, so credit info is fetched even when local
                // changes failed to reach the server.
                isPushSuccessful = await SyncManager.PushAllDoSyncData();

                string creditInfoData = await WebserviceHelper.GetUserLearningActivityCreditRequestInfo((int)this.UserLearningActivity.MainSystemID);
                // Replacing the data and then reloading defaults each missing requested amount to
                // the maximum allowed.
                this.CreditRequestData = Newtonsoft.Json.JsonConvert.DeserializeObject<WebserviceHelper.CreditRequestReturnObj>(creditInfoData);
                LoadViewModelData();
                DialogUtility.DismissProgressDialog();
            }
            catch (Exception ex)
            {
                DialogUtility.DismissProgressDialog();
                AppLogger.Warn(
                    String.Format("Failure in retrieving credit info for user activity id {0} with error: {1}", this.UserLearningActivity.MainSystemID, ex.ToString()));
                DialogUtility.ShowAlertDialog(
                    LanguageManager.LocalizedWord.CannotRetrieveCredit,
                    LanguageManager.LocalizedInstruction.CannotRetrieveCredit,
                    LanguageManager.LocalizedButton.OK);
                // Every failure, whether from the push, the web call or parsing, is logged and
                // shown to the user, and the method reports false rather than throwing.
                return false;
            }
            return true;
        }
        /// <summary>
        /// This method handles changes made to the slider or number control on the user interface that updates
        /// the requested credit amounts maintained on this view model. When a view (UI) of a given type of Credit
        /// has an updated value, it is tracked here.
        /// Use this method when handling value changes on the user interface side (inside the delegate handler).
        /// </summary>
        /// <param name="aCreditTypeID">The Credit Type whose value has changed</param>
        /// <param name="aRequestedCreditAmount">The credit amount the corresponds to the update credit amount requested</param>
        public void HandleCreditInfoValueChanged(int aCreditTypeID, double aRequestedCreditAmount)
        {
            // Assumes credit data has been loaded and the credit type is in the list; otherwise
            // the assignment below throws on null.
            var creditInfoToUpdate = this.CreditRequestInfoList.Where(x => x.CreditTypeID == aCreditTypeID).FirstOrDefault();
            creditInfoToUpdate.RequestedCreditAmount = aRequestedCreditAmount;
        }
        /// <summary>
        /// This method submits a credit waiver request, a request for a credit amount of 0.
        /// The requested credit amount is restored afterwards, and the required field for
        /// this credit type must be filled in.
        /// </summary>
        /// <param name="aCreditInfoToSubmit">The corresponding credit info data to submit</param>
        public async Task SubmitCreditWaiver(WebserviceHelper.CreditRequestReturnObj.CreditInfo aCreditInfoToSubmit)
        {
            // Throws if RequestedCreditAmount has no value; LoadViewModelData fills it from
            // MaxCreditAllowed once credit data is loaded, so call this only after that.
            var _initialCredit = aCreditInfoToSubmit.RequestedCreditAmount.Value;
            aCreditInfoToSubmit.RequestedCreditAmount = 0;
            var _success = await this.SubmitCreditRequest(aCreditInfoToSubmit);
            // Runs even when the submission failed or showed an error, so the amount the user had
            // entered is always put back; only the server call sees the zero.
            aCreditInfoToSubmit.RequestedCreditAmount = _initialCredit;
        }
        /// <summary>
        /// This method submits the credit request to the web server and updates the view state based on the response.
        /// Note: When 0 is entered for a request value, the work is considered waived, and the user must enter sufficient
        /// information to perform the waiver for the portfolio reviewers.
        /// </summary>
        /// <param name="aCreditInfoToSubmit">The corresponding credit info data to submit</param>
        /// <returns>Task<bool> -- True if the credit request has been successfully submitted</returns>
        public async Task<bool> SubmitCreditRequest(WebserviceHelper.CreditRequestReturnObj.CreditInfo aCreditInfoToSubmit)
        {
            // First, validate that all the data has been entered...
            var anyRequiredFieldsNotFilled = aCreditInfoToSubmit.RequiredDataFieldList.Where(x => String.IsNullOrEmpty(x.CurrentFieldValue)).Any();
            if (anyRequiredFieldsNotFilled)
            {
                DialogUtility.ShowAlertDialog(
                    LanguageManager.LocalizedWord.FieldRequired,
                    LanguageManager.LocalizedInstruction.PleaseEnterAllRequiredInformation,
                    LanguageManager.LocalizedButton.OK);
                return false;
            }

            var _creditTypeIDAmountRequestedPair = new KeyValuePair<int, double>(
                aCreditInfoToSubmit.CreditTypeID,
                aCreditInfoToSubmit.RequestedCreditAmount.Value);
            // Field values are taken after validation, so none of them is null or empty when sent.
            var _customFieldIDValuePairList = aCreditInfoToSubmit.RequiredDataFieldList
                .Select(x => new KeyValuePair<int, string>(
                    x.CustomFieldID,
                    x.CurrentFieldValue)).ToList();

            // Next, perform the sync operation and push from the local queue.
            try
            {
                // A zero amount is treated as a waiver throughout: it picks the progress text here
                // and sets HasWaivedCredit instead of HasRequestedCredit on success.
                if (aCreditInfoToSubmit.RequestedCreditAmount == 0)
                {
                    DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.WaivingCredits);
                }
                else
                {
                    DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.SubmittingCredits);
                }

                // We need to insure that our data in the local queue is up to day while on the server before submitting to the server.
                var isPushSuccessful = await SyncManager.PushAllDoSyncData();
                if (!isPushSuccessful)
                {
                    throw new Exception("Unable to sucessfully push DoSync data");
                }

                string creditRequestRtn = null;
                // The learning activity is checked before the exam; each constructor sets only one
                // of them.
                if (this.UserLearningActivity != null)
                {
                    creditRequestRtn = await WebserviceHelper.SubmitUserLearningActivityCreditRequest(
                        (int)this.UserLearningActivity.MainSystemID,
                        _creditTypeIDAmountRequestedPair, 
                        _customFieldIDValuePairList);
                }
                else if (this.UserExam != null)
                {
                    creditRequestRtn = await WebserviceHelper.SubmitUserExamCreditRequest(
                        (int)this.UserExam.MainSystemID,
                        _creditTypeIDAmountRequestedPair,
                        _customFieldIDValuePairList);
                }
                else
                {
                    throw new Exception("User Activity or user exam must be specified");
                }

                // Determine if the request is successfully saved
                var _rtnMessage = JsonConvert.DeserializeObject<ReturnMessage>(creditRequestRtn);
                // Runs before the result is checked, so local data is re-synced after every answer
                // the server gives, accepted or rejected.
                await SyncManager.PerformPostCreditSubmissionSync(this.User);

                DialogUtility.DismissProgressDialog();
                if (_rtnMessage.IsSuccessful)
                {
                    // A negative amount falls into the waiver branch, since only values above zero
                    // count as a request.
                    if (aCreditInfoToSubmit.RequestedCreditAmount > 0)
                    {
                        aCreditInfoToSubmit.HasRequestedCredit = true;
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.RequestSuccessful,
                            LanguageManager.LocalizedInstruction.CreditRequestSubmitted,
                            LanguageManager.LocalizedButton.OK);
                    }
                    else
                    {
                        aCreditInfoToSubmit.HasWaivedCredit = true;
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.RequestSuccessful,
                            LanguageManager.LocalizedInstruction.CreditWaiverSubmitted,
                            LanguageManager.LocalizedButton.OK);
                    }

                    // Note: We only set this for the Learning Activity Request Credit at this time
                    if (this.UserLearningActivity != null)
                    {
                        // The activity stays flagged for manual request while any credit type is
                        // neither requested nor waived; once every type is handled the flag turns
                        // false.
                        this.UserLearningActivity.HasCreditsForManualRequest = this.CreditRequestInfoList.Where(
                            x => (!x.HasRequestedCredit && !x.HasWaivedCredit)).Any();

                        // Persists the flag locally; the exam path keeps no such flag.
                        this.UserLearningActivity.Save();
                    }

                    return true;
                }
                else
                {
                    // Determine the status based on the returned code and show the appropriate message.
                    if (_rtnMessage.SystemMessage == "[Credit Already Submitted]")
                    {
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.AlreadySubmitted,
                            LanguageManager.LocalizedInstruction.CreditAlreadySubmitted,
                            LanguageManager.LocalizedButton.OK);
                    }
                    else if (_rtnMessage.SystemMessage == "[Not Eligible]")
                    {
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.NotEligible,
                            LanguageManager.LocalizedInstruction.NotEligibleToReceiveCredit,
                            LanguageManager.LocalizedButton.OK);
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.RequestRejected,
                            _rtnMessage.SystemMessage,
                            LanguageManager.LocalizedButton.OK);
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                DialogUtility.DismissProgressDialog();
                AppLogger.Warn("Error on submitting credit request, error: " + ex.ToString());
                DialogUtility.ShowAlertDialog(
                    LanguageManager.LocalizedWord.SubmissionFailed,
                    LanguageManager.LocalizedInstruction.CreditRequestCannotSubmitted,
                    LanguageManager.LocalizedButton.OK);
                return false;
            }
        }
    }

}
