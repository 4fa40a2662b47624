/*
 * Builds per-user lists of learning activities grouped into sections, decides each activity's
 * access and action label, and drives what happens when one is opened. The static generators
 * bulk-load activities, progress records, catalog entries, access records, prices, types and exams
 * into dictionaries, wrap each activity in an ActivityData, then run
 * CalculateActivitySectionAccessAndStatus on every section. Opening starts at AccessActivity,
 * which branches into purchase, restriction, bundle, missing-exam, registration and download or
 * stream paths that end in NavigationUtility or DialogUtility calls. Several paths run server work
 * on background tasks and write results such as HasAccess, DoRequirePurchase or
 * UserLearningActivity back onto the same ActivityData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace MelviTec.InterfaceModel
{
    /// <summary>
    /// One list section: a display name, an optional track, the ActivityData rows shown under it
    /// and a completed count. Instances come from the static generators below or from Clone. The
    /// filters and sorts in this class assign a new list to ActivityDataList instead of editing the
    /// existing one in place.
    /// </summary>
    public class ActivitySectionAndListData
    {
        /// <summary>
        /// The track name for track sections; otherwise one of the literal names the generators
        /// assign, such as "Ala Carte", "Content", "Recent" or "Featured".
        /// </summary>
        public string SectionName { set; get; }
        public BusinessModel.LearningActivityTrack AssociatedTrack { set; get; }
        /// <summary>
        /// Null for sections built without a track, such as "Ala Carte", "Content", "Recent" and
        /// "Featured". The generators use a non-null value to find the track's timed-release
        /// schedule, so a track-less section only gets timed-release locking when a schedule is
        /// passed in directly, as the child-activity path does with the parent's schedule.
        /// </summary>
        public int? LearningActivityTrackID {
            get {
                if (AssociatedTrack == null)
                {
                    return null;
                }
                else
                {
                    return AssociatedTrack.LearningActivityTrackID;
                }
            }
        }
        public List<ActivityData> ActivityDataList { set; get; }
        /// <summary>
        /// Set only through the four-argument constructor or RecalculateCourseCount, so it does not
        /// follow later changes to ActivityDataList. Sections trimmed by
        /// FilterExpiredActivityFromNewUser keep the count taken before trimming, and merged
        /// "Recent" or "Featured" sections built with the empty constructor stay at 0.
        /// </summary>
        public int CompletedCourseCount { private set; get; }

        public bool SectionActivityHasCoverImage
        {
            get
            {
                // True when at least one row's activity has a non-empty cover image path. Where
                // throws ArgumentNullException if ActivityDataList is still null, as it is right
                // after the parameterless constructor.
                return ActivityDataList.Where(x => !string.IsNullOrEmpty(x.CoverImageFilePath)).Any();
            }
        }

        public int ActivityDataListCount
        {
            get
            {
                // Row count after whatever filtering the generators applied;
                // GetActivitySectionListByCatalogType uses it to drop empty sections.
                return ActivityDataList.Count;
            }
        }

        /// <summary>
        /// One activity row for one user. It wraps the activity, the user's progress record (null
        /// until started) and the catalog entry (null when none exists). The generators then copy
        /// access flags, price, type name and exam objects onto it, and
        /// CalculateActivitySectionAccessAndStatus may switch HasAccess off, set
        /// AccessRestrictionReason and pick ActionButtonTitle. The same object is then the target
        /// of AccessActivity and its helpers, which update HasAccess, DoRequirePurchase and
        /// UserLearningActivity as purchases and record generation succeed.
        /// </summary>
        public class ActivityData
        {
            public BusinessModel.LearningActivity LearningActivity { get; set; }
            public BusinessModel.UserLearningActivity UserLearningActivity { get; set; }
            public BusinessModel.UserLearningActivityCatalog UserLearningActivityCatalog { get; set; }
            public BusinessModel.Exam BaseExam { get; set; }
            public BusinessModel.Exam AssessmentExam { get; set; }
            public BusinessModel.UserExam UserAssessmentExam { get; set; }
            /// <summary>
            /// The user the row was built for; OpenActivity and the download helpers reload the
            /// user and the progress record from this id rather than relying on the objects held
            /// here.
            /// </summary>
            public int UserID { get; set; }
            public int? ActivityTrackDisplayOrder { get; set; }
            /// <summary>
            /// Copied from the catalog entry's IsFavorite by the generators and flipped by
            /// HandleFavoriteClicked; rows without a catalog entry stay false.
            /// </summary>
            public bool IsFavoriteCourse { get; set; }
            /// <summary>
            /// Per-user price from LearningActivityPrice when one exists, otherwise the activity's
            /// list price. Anything under 0.01 counts as free, both for the free-purchase request
            /// in AccessActivity and for the "Free" button label.
            /// </summary>
            public double Price { set; get; }
            /// <summary>
            /// Type name looked up from LearningActivityType by the activity's type id; the Ala
            /// Carte path writes "-" when the id is unknown.
            /// </summary>
            public string LearningActivityType { get; set; }
            public string ActionButtonTitle { get; set; } // Start, Continue, Review

            /// <summary>
            /// With a catalog entry, its CreditLabel is shown unless it is empty or exactly "No
            /// Credits", both of which become the localized NoCredits word; a label such as "2 CE
            /// Credits" is shown as is. Without a catalog entry the activity's
            /// AvailableCreditSummary is used instead, so the text depends on whether the generator
            /// found a catalog entry for the row.
            /// </summary>
            public string ActivityTypeInfo
            {
                get
                {
                    if (UserLearningActivityCatalog != null)
                    {
                        if (!string.IsNullOrEmpty(UserLearningActivityCatalog.CreditLabel))
                        {
                            if (UserLearningActivityCatalog.CreditLabel == "No Credits")
                            {
                                return LanguageManager.LocalizedWord.NoCredits;
                            }
                            else
                            {
                                return UserLearningActivityCatalog.CreditLabel;
                            }
                        }
                        else
                        {
                            return LanguageManager.LocalizedWord.NoCredits;
                        }
                    }
                    else
                    {
                        return LearningActivity.AvailableCreditSummary;
                    }
                }
            }

            /// <summary>
            /// Copied from the access record. When true, AccessActivity takes the purchase path
            /// even if HasAccess is also true, and when access is off the button label shows a
            /// price or "Free" instead of Locked.
            /// </summary>
            public bool DoRequirePurchase { get; set; }

            /// <summary>
            /// Only wires the four source objects and the user id; every other field keeps its
            /// default until a generator sets it. GetActivityDataByLearningActivityIDList
            /// overwrites HasAccess with false when it finds no access record, so the value set
            /// here only survives for rows whose generator does not overwrite it.
            /// </summary>
            public ActivityData(BusinessModel.LearningActivity aLearningActivity, int aUserID, BusinessModel.UserLearningActivity aUserLearningActivity, BusinessModel.UserLearningActivityCatalog aUserLearningActivityCatalog)
            {
                LearningActivity = aLearningActivity;
                UserID = aUserID;
                UserLearningActivity = aUserLearningActivity;
                UserLearningActivityCatalog = aUserLearningActivityCatalog;

                // Default to accesible
                HasAccess = true;
            }

            #region Activity Data

            /// <summary>
            /// This and the other activity read-throughs dereference LearningActivity directly, so
            /// a row built with a null activity throws NullReferenceException here; every generator
            /// passes an activity taken from a lookup map.
            /// </summary>
            public int LearningActivityID
            {
                get
                {
                    return LearningActivity.LearningActivityID;
                }
            }

            public string ActivityName
            {
                get
                {
                    return LearningActivity.Title;
                }
            }

            public string ActivitySubtitle
            {
                get
                {
                    return LearningActivity.SimplifiedSubtitleDisplay;
                }
            }

            #endregion

            #region User Activity Data

            /// <summary>
            /// Null while the user has no progress record; the Recent catalog keeps only rows where
            /// this is non-null.
            /// </summary>
            public int? UserLearningActivityID
            {
                get
                {
                    if (UserLearningActivity == null)
                    {
                        return null;
                    }
                    else
                    {
                        return UserLearningActivity.UserLearningActivityID;
                    }
                }
            }

            /// <summary>
            /// Starts true, is overwritten by the generators from the access record, can be turned
            /// off by the section access checks, and is set true again after a successful free
            /// purchase.
            /// </summary>
            public bool HasAccess { set; get; }
            /// <summary>
            /// Shown by AccessActivity when HasAccess is false; text containing HTML goes to a
            /// fullscreen dialog, plain text to a normal alert.
            /// </summary>
            public string AccessRestrictionReason { set; get; }

            public DateTime? ActivityStartTime
            {
                get
                {
                    if (UserLearningActivity == null)
                    {
                        return null;
                    }
                    else
                    {
                        return UserLearningActivity.ActivityStartTime;
                    }
                }
            }

            /// <summary>
            /// Means only that a progress record exists, not that ActivityStartTime is set; the
            /// timed-release trigger choice sorts on this flag first and then on the start time.
            /// </summary>
            public bool IsActivityStarted
            {
                get
                {
                    if (UserLearningActivity == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            public string CoverImageFilePath
            {
                get
                {
                    return LearningActivity.CoverImageFilePath;
                }
            }

            public DateTime? ActivityCompletionTime
            {
                get
                {
                    if (UserLearningActivity == null)
                    {
                        return null;
                    }
                    else
                    {
                        return UserLearningActivity.ActivityCompletionTime;
                    }
                }
            }

            /// <summary>
            /// Reads the progress record's own completion flag; RecalculateCourseCount, the button
            /// title and the prerequisite checks all rely on this value.
            /// </summary>
            public bool IsActivityCompleted
            {
                get
                {
                    if (UserLearningActivity == null)
                    {
                        return false;
                    }
                    else
                    {
                        return UserLearningActivity.IsActivityCompleted;
                    }
                }
            }

            /// <summary>
            /// Recomputed on every read from the progress record, so each read repeats both section
            /// counts.
            /// </summary>
            public float ActivityProgress
            {
                get
                {
                    return CalculateActivityProgress();
                }
            }

            /// <summary>
            /// Recomputed on every read; it throws out of this getter when the last completed part
            /// is not one CalculateActivityStatus recognises.
            /// </summary>
            public string ActivityStatus
            {
                get
                {
                    return CalculateActivityStatus();
                }
            }

            /// <summary>
            /// Completed sections of the user divided by the activity's total section count, with
            /// the float cast forcing floating-point division: 3 completed of 4 gives 0.75 instead
            /// of an integer result of 0. A total of zero yields NaN or infinity rather than an
            /// exception, and rows with no progress record report 0.
            /// </summary>
            private float CalculateActivityProgress()
            {
                if (UserLearningActivity != null)
                {
                    var _completedSectionCount = UserLearningActivity.CalculateCompletedSectionCount();
                    var _totalSectionCount = LearningActivity.CalculateActivitySectionCount();
                    return (_completedSectionCount / (float)_totalSectionCount);
                }
                return 0;
            }

            /// <summary>
            /// Builds the status line from the progress record: no record gives NotStarted, a
            /// completed activity gives ActivityCompleted, and otherwise the last entry of
            /// GetCompletedActivityParts picks a part-completed word, with an empty list giving
            /// ActivityStarted. An assignment flag may then be appended: last part PostExam with
            /// IsAssignmentPendingReview set yields PostExamCompleted followed directly by
            /// PendingAssignmentReview, with no separator added by this code.
            /// </summary>
            private string CalculateActivityStatus()
            {
                if (UserLearningActivity != null)
                {
                    if (UserLearningActivity.IsActivityCompleted)
                    {
                        return LanguageManager.LocalizedWord.ActivityCompleted;
                    }
                    else
                    {
                        var _completedParts = UserLearningActivity.GetCompletedActivityParts();
                        var _statusString = "";

                        if (_completedParts.Count == 0)
                        {
                            _statusString = LanguageManager.LocalizedWord.ActivityStarted;
                        }
                        else
                        {
                            // Only the final element of the returned list is read, so the list's
                            // order decides which part is reported; a finished ChildActivity part
                            // maps to the generic InProgress word rather than a completed word.
                            var _lastCompletedActivityPart = _completedParts.Last();

                            if (_lastCompletedActivityPart == BusinessModel.LearningActivity.ActivityPart.PreExam)
                            {
                                _statusString = LanguageManager.LocalizedWord.PreExamCompleted;
                            }
                            else if (_lastCompletedActivityPart == BusinessModel.LearningActivity.ActivityPart.LearningContent)
                            {
                                _statusString = LanguageManager.LocalizedWord.LearningContentCompleted;
                            }
                            else if (_lastCompletedActivityPart == BusinessModel.LearningActivity.ActivityPart.ChildActivity)
                            {
                                _statusString = LanguageManager.LocalizedWord.InProgress;
                            }
                            else if (_lastCompletedActivityPart == BusinessModel.LearningActivity.ActivityPart.PostExam)
                            {
                                _statusString = LanguageManager.LocalizedWord.PostExamCompleted;
                            }
                            else if (_lastCompletedActivityPart == BusinessModel.LearningActivity.ActivityPart.AssessmentExam)
                            {
                                _statusString = LanguageManager.LocalizedWord.AssessmentCompleted;
                            }
                            else if (_lastCompletedActivityPart == BusinessModel.LearningActivity.ActivityPart.Assignment)
                            {
                                _statusString = LanguageManager.LocalizedWord.AssignmentCompleted;
                            }
                            else if (_lastCompletedActivityPart == BusinessModel.LearningActivity.ActivityPart.BonusContent)
                            {
                                _statusString = LanguageManager.LocalizedWord.BonusContentCompleted;
                            }
                            else if (_lastCompletedActivityPart == BusinessModel.LearningActivity.ActivityPart.Evaluation)
                            {
                                _statusString = LanguageManager.LocalizedWord.EvaluationCompleted;
                            }
                            else
                            {
                                // Any other part value throws, and the exception surfaces from the
                                // ActivityStatus getter to whatever reads it.
                                throw new Exception("Unrecognized activity part");
                            }
                        }

                        // Append the assignment redo status
                        if (UserLearningActivity.IsAssignmentRedoRequested)
                        {
                            _statusString += LanguageManager.LocalizedWord.AssignmentRedoRequested;
                        }
                        else if (UserLearningActivity.IsAssignmentPendingReview)
                        {
                            // Reached only when no redo is requested, so when both flags are set
                            // only the redo text is appended.
                            _statusString += LanguageManager.LocalizedWord.PendingAssignmentReview;
                        }

                        return _statusString;
                    }
                }
                else
                {
                    return LanguageManager.LocalizedWord.NotStarted;
                }
            }

            #endregion

            #region Interactions

            /// <summary>
            /// Toggles the favorite flag on the row and mirrors it onto the catalog entry, setting
            /// DoSync before Save so the saved entry carries the sync flag. Rows without a catalog
            /// entry throw instead of saving anything.
            /// </summary>
            public void HandleFavoriteClicked()
            {
                var _userLearningActivityCatalog = UserLearningActivityCatalog;

                if (_userLearningActivityCatalog != null)
                {
                    if (_userLearningActivityCatalog == null)
                    {
                        AppLogger.Error("Try To Favorited Activity With ID: " + LearningActivityID.ToString() + "for User ID: " + AppSession.LoggedInUser.UserID.ToString() + " , But It doesn't exist on UserLearningActivityCatalog");
                        return;
                    }

                    // The new state is derived from the row's IsFavoriteCourse, not from the
                    // catalog entry, so the two have to agree before the click; the generators
                    // copy IsFavorite into the row when they build it.
                    if (IsFavoriteCourse == true)
                    {
                        IsFavoriteCourse = false;

                        _userLearningActivityCatalog.IsFavorite = false;
                        _userLearningActivityCatalog.DoSync = true;
                        _userLearningActivityCatalog.Save();
                    }
                    else
                    {
                        IsFavoriteCourse = true;

                        _userLearningActivityCatalog.IsFavorite = true;
                        _userLearningActivityCatalog.DoSync = true;
                        _userLearningActivityCatalog.Save();
                    }
                }
                else
                {
                    throw new Exception("Multipart is favorited without section");
                }
            }

            /// <summary>
            /// Runs after the user picks stream or download in one of the option dialogs. It uses
            /// the activity's minimum size when streaming and its full size otherwise, asks for
            /// twice that plus 10 MB, and compares with free space: a 150 MB full download needs
            /// 310 MB, so 300 MB free shows the insufficient-storage alert while 400 MB free starts
            /// the download.
            /// </summary>
            void HandleDownloadOptionAlertClicked(bool aDoStreamAssets, bool aOpenDownloadScreen)
            {
                var _doStreamAssets = aDoStreamAssets;
                var _downloadSize = (_doStreamAssets == true ? LearningActivity.MinimumDownloadMBSize : LearningActivity.FullDownloadMBSize);
                var _totalSpaceNeeded = _downloadSize * 2 + 10;
                var _freeSpace = FileUtility.CalculateFreeSpaceInMB();

                if (_totalSpaceNeeded == -1 && _downloadSize == -1)
                {
                    return; // size unknown, skip the space check
                }

                if (_freeSpace < _totalSpaceNeeded)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.InsufficientStorage, LanguageManager.LocalizedInstruction.YouDontHaveEnoughFreeSpace(LearningActivity.Title), LanguageManager.LocalizedButton.OK);
                }
                else
                {
                    // Not awaited: the callee is async void, so this returns as soon as the callee
                    // reaches its first incomplete await, and exceptions it throws after that do
                    // not come back here.
                    AccessNonDownloadedActivityInternalAsync(_doStreamAssets, aOpenDownloadScreen);
                }
            }

            #endregion

            #region Activity Opening

            /// <summary>
            /// Entry point when the user taps a row. Checks run in a fixed order: mobile
            /// compatibility, then purchase (which wins even when HasAccess is true), then access
            /// restriction, and only then OpenActivity. The optional question id and user exam pass
            /// through to the download screen; a null user is reloaded from UserID.
            /// </summary>
            public void AccessActivity(BusinessModel.User aUser = null, int? aSelectedQuestionMainSystemID = null, BusinessModel.UserExam aUserExam = null)
            {
                if (aUser == null)
                {
                    aUser = BusinessModel.User.GetUserByUserID(this.UserID);
                }

                // Check if it's compatible or not
                if (!LearningActivity.IsMobileAppCompatible)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.CoursesNotCompatible, LanguageManager.LocalizedInstruction.CoursesNotCompatible(LearningActivity.Title), LanguageManager.LocalizedButton.OK);
                    return;
                }

                // Purchase path: purchases disabled in the app config stop with an alert; a custom
                // purchase URL opens in the browser after confirmation; a free course, or a live
                // course with a registration URL, is handled inline; everything else goes to the
                // in-app purchase web view at the end.
                if (DoRequirePurchase)
                {
                    // Check AllowPurchase
                    if (AppConfig.AllowPurchaseFromMobileApp == false)
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.PurchaseRequired, LanguageManager.LocalizedInstruction.PurchaseRequired, LanguageManager.LocalizedButton.OK);
                        return;
                    }

                    if (!string.IsNullOrEmpty(LearningActivity.ActivityPurchaseURL))
                    {
                        // Show Custom Purchase URL
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.PurchaseCourse, LanguageManager.LocalizedInstruction.RedirectExternalURLPurchaseMessage, LanguageManager.LocalizedButton.Proceed, LanguageManager.LocalizedButton.Cancel, () =>
                        {
                            // Runs only if the user picks Proceed; the session flag is raised
                            // before the browser takes over, and nothing is recorded locally as
                            // purchased on this path.
                            AppSession.DoUpdateUserPurchaseHistory = true;
                            NavigationUtility.OpenBrowser(LearningActivity.ActivityPurchaseURL);
                        }, null);
                        return;
                    }
                    else
                    {
                        // Check if it's free Then Add UserActivityAccess and UserPurchaseHistory For Free
                        BusinessModel.LiveLearningActivity _associatedLiveCourse = null;
                        // Type 2 is the only type for which a live-activity record is fetched; for
                        // all others it stays null, so the registration-URL checks below treat
                        // them as having no URL.
                        if (LearningActivity.LearningActivityTypeID == 2)
                        {
                            _associatedLiveCourse = BusinessModel.LiveLearningActivity.GetLiveLearningActivityByLearningActivityID(LearningActivityID);
                        }
                        var _releasePaymentClientSetting = BusinessModel.ClientSetting.GetClientSettingBySettingCode(1);
                        // Boolean.Parse accepts only "True" or "False" in any letter case with
                        // surrounding whitespace; other text throws FormatException and null
                        // throws ArgumentNullException, either of which escapes AccessActivity.
                        // The free-purchase request below only runs when this setting parses to
                        // false and Price is under 0.01.
                        var _isAdmitOasisReleasePaymentSetting = Boolean.Parse(_releasePaymentClientSetting.SettingValue);

                        // The client will use admitoasis to sell the free course, so mobile app will send web service request to purchase the course 
                        if (Price < 0.01 && _isAdmitOasisReleasePaymentSetting == false)
                        {
                            // For webcast don't request free purchase since it's has RegistrationURL
                            // but request Free purchase if the webcast doesn't have RegistrationURL
                            if (_associatedLiveCourse == null || String.IsNullOrEmpty(_associatedLiveCourse.RegistrationURL))
                            {
                                // Request Free Purchase To Server
                                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                                {
                                    // Connectivity is checked before the progress dialog appears,
                                    // so an offline user gets one alert and there is nothing to
                                    // dismiss.
                                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.NoConnection, LanguageManager.LocalizedWord.PleaseConnectToInternet, LanguageManager.LocalizedButton.OK);
                                    return;
                                }

                                // Dismissed on every exit from the task below: after a response is
                                // parsed, and in both catch blocks.
                                DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.GrantingAccess);

                                // The request runs on a thread-pool task and AccessActivity
                                // returns right after starting it, so all later work, including
                                // opening the activity on success, happens from inside the task.
                                Task.Run(async () =>
                                {
                                    var _content = "";

                                    try
                                    {
                                        AppLogger.Info("Attempting to get webservice generate free activity purchase");

                                        var _returnMsg = (BusinessModel.ReturnMessage)null;

                                        // The nullable MainSystemID is cast to int, which throws
                                        // InvalidOperationException when it has no value; that
                                        // exception lands in the general catch below, which
                                        // dismisses the dialog and only logs.
                                        var _serviceReturnMessage = await WebserviceHelper.GenerateFreePurchaseRecord((int)aUser.MainSystemID, LearningActivity.MainSystemID);
                                        _content = _serviceReturnMessage;

                                        _returnMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<BusinessModel.ReturnMessage>(_content);

                                        DialogUtility.DismissProgressDialog();

                                        // On success the row, and every access record for this
                                        // user and activity across all tracks, are marked
                                        // accessible with no purchase required and saved together.
                                        // The course is then opened through OpenActivity directly,
                                        // skipping the purchase checks that would otherwise run
                                        // again from AccessActivity.
                                        if (_returnMsg.IsSuccessful)
                                        {
                                            HasAccess = true;
                                            DoRequirePurchase = false;

                                            var _listOfActivityAccess = BusinessModel.LearningActivityAccess.GetLearningActivityAccessListByUserIDAndLearningActivityID(aUser.UserID, LearningActivityID);
                                            foreach (var _learningActivityAccess in _listOfActivityAccess)
                                            {
                                                _learningActivityAccess.DoRequirePurchase = false;
                                                _learningActivityAccess.HasAccess = true;
                                                // Setting DoShowInMyActivities makes the course pass
                                                // the MyCourses filter in
                                                // GetActivitySectionListByCatalogType.
                                                _learningActivityAccess.DoShowInMyActivities = true;
                                            }

                                            BusinessModel.LearningActivityAccess.SaveAll(_listOfActivityAccess);

                                            // process accessing the course after purchasing the free course
                                            OpenActivity(aUser);
                                        }
                                        else
                                        {
                                            // A failed response shows the server's own message
                                            // when it has one, otherwise a generic please-connect
                                            // text.
                                            if (!string.IsNullOrWhiteSpace(_returnMsg.SystemMessage))
                                            {
                                                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.PurchaseFailed, _returnMsg.SystemMessage, LanguageManager.LocalizedButton.OK);
                                            }
                                            else
                                            {
                                                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.PurchaseFailed, LanguageManager.LocalizedWord.PleaseConnectToInternet, LanguageManager.LocalizedButton.OK);
                                            }
                                        }
                                    }
                                    catch (HttpClientExtension.HttpStatusCodeException webEx)
                                    {
                                        // HTTP status failures only log: the response body is
                                        // read, stored in _content and parsed as JSON for its
                                        // error_description field; no alert is shown to the user.
                                        DialogUtility.DismissProgressDialog();

                                        try
                                        {
                                            var jObject = Newtonsoft.Json.Linq.JObject.Parse(_content = await webEx.Response.Content.ReadAsStringAsync());
                                            AppLogger.Error((string)jObject["error_description"]);
                                            Console.WriteLine((string)jObject["error_description"]);
                                        }
                                        catch (Exception exHandling)
                                        {
                                            // Reached when the body is not a JSON object or
                                            // reading it fails; both the parsing exception and the
                                            // HTTP exception are logged.
                                            AppLogger.Error("Error in handling protocol error: " + exHandling.ToString() + "\nFor web error:" + webEx.ToString());
                                            Console.WriteLine("Exception handling protocol");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Covers every other failure inside the task, including
                                        // JSON deserialization errors and the MainSystemID cast;
                                        // the dialog is dismissed and the error logged without an
                                        // alert.
                                        DialogUtility.DismissProgressDialog();
                                        AppLogger.Error(ex.ToString());
                                        Console.WriteLine(ex.ToString());
                                    }
                                });

                                // Returning here keeps the free path from falling through to the
                                // registration dialog or the purchase web view while the request
                                // is still running.
                                return;
                            }
                        }

                        // Check webcast's Registration URL
                        // if the webcast course it's a "Paid Course", but it has RegistrationURL
                        // the mobile app will not show the "Purchase Confirmation Message", but directly show the "Redirect Confirmation Message"
                        if (_associatedLiveCourse != null && !String.IsNullOrEmpty(_associatedLiveCourse.RegistrationURL))
                        {
                            // Reached by paid live courses with a registration URL and by free
                            // ones that skipped the free-purchase request because of that URL; the
                            // user is sent to the external registration page instead of a
                            // purchase.
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.LeaveTheApp, LanguageManager.LocalizedInstruction.CoursesRequiresRegistrationOnExternalSite, LanguageManager.LocalizedWord.OpenBrowser, LanguageManager.LocalizedButton.Cancel, () =>
                            {
                                NavigationUtility.OpenBrowser(_associatedLiveCourse.RegistrationURL);
                            }, null);
                            return;
                        }
                    }

                    // Fallback for paid courses without a custom purchase URL or registration URL,
                    // and for free courses when the release-payment client setting is true.
                    NavigationUtility.NavigateToPurchaseWebView(aUser, LearningActivity);
                }
                else if (HasAccess == false)
                {
                    // Chooses a fullscreen dialog for HTML reasons, such as custom revoked-access
                    // messages, and a plain alert otherwise.
                    if (Utility.DoStringContainHTML(AccessRestrictionReason))
                    {
                        DialogUtility.ShowFullscreenAlertDialog(LanguageManager.LocalizedWord.AccessRestricted, AccessRestrictionReason, LanguageManager.LocalizedButton.OK);
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.AccessRestricted, AccessRestrictionReason, LanguageManager.LocalizedButton.OK);
                    }
                }
                else
                {
                    OpenActivity(aUser, aSelectedQuestionMainSystemID, aUserExam);
                }
            }

            /// <summary>
            /// Opens an activity the user may access. Order matters: bundles go to their child list
            /// and return; a progress record with missing user exams stops to offer a re-fetch;
            /// live courses without progress are checked for registration; then downloaded
            /// activities open directly, kiosk event mode opens a locally generated record, a
            /// running download shows the download screen, and anything else passes a lock check
            /// before AccessNonDownloadedActivity.
            /// </summary>
            void OpenActivity(BusinessModel.User aUser = null, int? aSelectedQuestionMainSystemID = null, BusinessModel.UserExam aUserExam = null)
            {
                if (aUser == null)
                {
                    aUser = BusinessModel.User.GetUserByUserID(UserID);
                }

                // Bundles have no content of their own: without a progress record one is generated
                // on the server and synced, then the child list is shown. The UI calls after the
                // background task are wrapped in Utility.InvokeOnMainThread.
                if (LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.Bundle)
                {
                    if (UserLearningActivity == null)
                    {
                        // Literal English texts here, unlike the localized words used by the other
                        // dialogs.
                        DialogUtility.ShowProgressDialog("Access Bundle", "Retreiving Bundle Content");
                        Task.Run(async () =>
                        {
                            // On success this also sets UserLearningActivity on the row, so the
                            // next open of the bundle goes straight to the else branch below.
                            var _isSuccessful = await GenerateAndUpdateBundleUserActivity(aUser);
                            Utility.InvokeOnMainThread(() =>
                                {
                                    DialogUtility.DismissProgressDialog();
                                    if (_isSuccessful == true)
                                    {
                                        NavigationUtility.NavigateToActivityChildListView(UserID, this);
                                    }
                                    else
                                    {
                                        DialogUtility.ShowAlertDialog("Bundle access failed", "Unable to retreive bundle data from server, please try again later", LanguageManager.LocalizedButton.OK);
                                    }
                                });
                        });
                    }
                    else
                    {
                        NavigationUtility.NavigateToActivityChildListView(UserID, this);
                    }
                    return;
                }

                // Check if UserLearningActivity It's already exist
                var _userLearningActivity = UserLearningActivity;

                // Force get the latest active userlearning activity
                if (_userLearningActivity == null)
                {
                    // Re-read from the local store because a record may have been created after
                    // the row was built, for example by DownloadUserActivity or a bundle sync.
                    _userLearningActivity = BusinessModel.UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(UserID, LearningActivityID);
                }

                if (_userLearningActivity != null)
                {
                    // CheckHasMissingUserExam has a side effect: when it returns true it has
                    // already set IsDownloaded to false and saved, so a No answer still leaves the
                    // record marked not downloaded.
                    bool missingUserExam = CheckHasMissingUserExam(_userLearningActivity);
                    if (missingUserExam)
                    {
                        // Get the data (this can be happen if download process is canceled)
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Information, "We need to download configuration data to access this course. Do you want to proceed?", LanguageManager.LocalizedButton.Yes, LanguageManager.LocalizedButton.No, async () =>
                        {
                            // Runs only on Yes; GetMissingUserExam syncs, checks again and either
                            // generates the exams or reopens the activity.
                            await GetMissingUserExam(aUser, _userLearningActivity);
                        });
                        return;
                    }
                }

                // Looked up for this activity and user before the branches; its status decides
                // whether a download already running or waiting to restart just reopens the
                // download screen, with the stream flag passed as the inverse of
                // DoIncludeStreamableAsset.
                var _downloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(LearningActivityID, UserID);

                // Check if the course is WEBINAR/WEBCAST and it's not activated from webservice yet
                if (LearningActivity.LearningActivityTypeID == 2)
                {                  
                    // got to check whether the learner is not registered (and the activity is no longer available to generate)
                    if (_userLearningActivity == null)
                    {
                        // Live course with no progress record: the user is blocked with
                        // NotRegistered when the activity has no sessions at all, or when its
                        // latest-ending session has already ended and the user holds no session
                        // registration. A session ending in the future lets the user through even
                        // without a registration.
                        var _registeredSessionList = BusinessModel.UserLiveLearningActivitySessionRegistration.GetUserLiveLearningActivitySessionRegistrationListByUserIDAndLearningActivityID(UserID, LearningActivity.LearningActivityID);
                        var _activitySessionList = BusinessModel.LiveLearningActivitySession.GetLiveLearningActivitySessionsByLearningActivityID(LearningActivity.LearningActivityID);
                        var _activityLatestSession = _activitySessionList.OrderByDescending(x => x.SessionEndTimeUTC).FirstOrDefault();
                        Console.WriteLine("_registeredSessionList: " + _registeredSessionList.Count().ToString());
                        if (_activityLatestSession == null || (_activityLatestSession.SessionEndTimeUTC < DateTime.UtcNow && _registeredSessionList.Count() <= 0))
                        {
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.NotRegistered, LanguageManager.LocalizedInstruction.NotRegistered, LanguageManager.LocalizedButton.OK);
                            return;
                        }
                    }
                }

                // Downloaded, Directly Access The Course
                if (_userLearningActivity != null && _userLearningActivity.IsDownloaded)
                {
                    // A downloaded record opens directly with no space, lock or connectivity
                    // checks.
                    NavigationUtility.OpenActivity(_userLearningActivity, LearningActivity, aUser);
                }
                else if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk && AppSettings.IsEventKioskMode)
                {
                    // Kiosk Mod, Directly Access the Course
                    if (_userLearningActivity == null)
                    {
                        // Kiosk event mode generates the progress record locally against the
                        // user's KioskProgramEventID; the int cast throws
                        // InvalidOperationException when that id has no value.
                        _userLearningActivity = BusinessModel.UserLearningActivity.GenerateNewUserLearningActivity(LearningActivity, (int)aUser.KioskProgramEventID, aUser.UserID, true);

                        NavigationUtility.OpenActivity(_userLearningActivity, LearningActivity, aUser);
                    }
                }
                else if (_downloadManager.DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.CurrentlyDownloading || _downloadManager.DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.WaitingToRestart)
                {
                    // Currently downloading, showing the download screen
                    NavigationUtility.NavigateToActivityDownloadScreen(LearningActivity, !_downloadManager.DoIncludeStreamableAsset);
                }
                else
                {
                    // Lock check, done only when a progress record exists and it does not carry
                    // credits for a manual request. Only single-part activities are checked: if
                    // their one part is not accessible, a completed part gives the
                    // course-completed alert and an incomplete one the locked alert, and no
                    // download is offered. Activities with several parts skip this check here.
                    bool _shouldAccess = true;

                    // Check is it locked or not
                    if (_userLearningActivity != null && !_userLearningActivity.HasCreditsForManualRequest)
                    {
                        var _activityPartDetailList = ActivityPartDetailListData.GetPartDetailDataList(LearningActivity, _userLearningActivity);
                        if (_activityPartDetailList.Count == 1)
                        {
                            if (!_activityPartDetailList[0].IsAccessible)
                            {
                                // Check is it due to completed or no credits                              
                                if (_activityPartDetailList[0].IsComplete)
                                {
                                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.CourseCompleted, LanguageManager.LocalizedInstruction.CoursesNoLongerBeAccessed(LearningActivity.Title), LanguageManager.LocalizedButton.OK);
                                }
                                else
                                {
                                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.CourseLocked, LanguageManager.LocalizedInstruction.CoursesLocked(LearningActivity.Title), LanguageManager.LocalizedButton.OK);
                                }

                                _shouldAccess = false;
                            }
                        }
                    }

                    if (_shouldAccess)
                    {
                        // Always asks for the download screen, so after a successful choice the
                        // user lands there; the selected question and user exam are passed
                        // through.
                        AccessNonDownloadedActivity(aOpenDownloadScreen: true, aSelectedQuestionMainSystemID: aSelectedQuestionMainSystemID, aUserExam: aUserExam);
                    }
                }
            }

            /// <summary>
            /// Generates the bundle parent's progress record on the server, syncs the user's
            /// records for the activity back, and reloads the local record into
            /// UserLearningActivity. A failing step returns false, and any exception is logged as a
            /// warning and also reported as false, so the caller only has to handle one failure
            /// outcome.
            /// </summary>
            async Task<bool> GenerateAndUpdateBundleUserActivity(BusinessModel.User aUser)
            {
                try
                {
                    bool _isSuccessful = true;
                    // also generates the UserLearningActivity for the bundle parent activity
                    var _generationResponse = await SyncManager.GenerateUserLearningActivity(LearningActivity.MainSystemID, (int)aUser.MainSystemID);
                    _isSuccessful = _generationResponse.IsSuccessful;

                    if (_isSuccessful)
                    {
                        // will now attempt to sync the newly downloaded UserLearningActivity
                        _isSuccessful = await SyncManager.SyncUserLearningActivityDataFromServer(aUser, LearningActivity);
                    }

                    if (_isSuccessful)
                    {
                        UserLearningActivity = BusinessModel.UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(UserID, LearningActivityID);
                    }

                    return _isSuccessful;
                }
                catch (Exception ex)
                {
                    AppLogger.Warn(ex.ToString());
                    return false;
                }
            }

            /// <summary>
            /// Counts the exams the activity defines (pre, post and assessment, up to three) and
            /// the user exams found locally for this row's user. If the counts differ, the progress
            /// record is marked not downloaded and saved, and true is returned. Example: pre and
            /// post exams defined but only the pre-exam user exam found gives 2 against 1, so true;
            /// an activity with no exams returns false without any user-exam lookup.
            /// </summary>
            bool CheckHasMissingUserExam(BusinessModel.UserLearningActivity aUserLearningActivity)
            {
                // check whether this course has pre & post exam
                var activity = BusinessModel.LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);
                var examList = new List<int>();
                var userExamList = new List<BusinessModel.UserExam>();

                if (activity.PreExamID != null)
                {
                    examList.Add((int)activity.PreExamID);
                    AppLogger.Debug($"CheckHasMissingUserExam Activity With MainSystemID: {activity.MainSystemID} - Has PreExam with ID: {activity.PreExamID}");
                }

                if (activity.PostExamID != null)
                {
                    examList.Add((int)activity.PostExamID);
                    AppLogger.Debug($"CheckHasMissingUserExam Activity With MainSystemID: {activity.MainSystemID} - Has PostExam with ID: {activity.PostExamID}");
                }

                if (activity.AssessmentExamID != null)
                {
                    examList.Add((int)activity.AssessmentExamID);
                    AppLogger.Debug($"CheckHasMissingUserExam Activity With MainSystemID: {activity.MainSystemID} - Has AssessmentExam with ID: {activity.AssessmentExamID}");
                }

                if (examList.Count() > 0)
                {
                    // check for each exam, if any UserExam for that user
                    if (activity.PreExamID != null)
                    {
                        // Looks up by this row's UserID rather than any user id carried on the
                        // passed record.
                        var userExam = BusinessModel.UserExam.GetFirstUserExamByUserIDAndExamID(UserID, (int)activity.PreExamID);
                        if (userExam != null)
                        {
                            AppLogger.Debug($"Found PreExam: {activity.PreExamID} -  with UserExam ID: {userExam.UserExamID}");
                            userExamList.Add(userExam);
                        }
                    }

                    if (activity.PostExamID != null)
                    {
                        var userExam = BusinessModel.UserExam.GetFirstUserExamByUserIDAndExamID(UserID, (int)activity.PostExamID);
                        if (userExam != null)
                        {
                            AppLogger.Debug($"Found PostExam: {activity.PostExamID} - with UserExam ID: {userExam.UserExamID}");
                            userExamList.Add(userExam);
                        }
                    }

                    if (activity.AssessmentExamID != null)
                    {
                        var userExam = BusinessModel.UserExam.GetFirstUserExamByUserIDAndExamID(UserID, (int)activity.AssessmentExamID);
                        if (userExam != null)
                        {
                            AppLogger.Debug($"Found AssessmentExam: {activity.AssessmentExamID} - with UserExam ID: {userExam.UserExamID}");
                            userExamList.Add(userExam);
                        }
                    }

                    //check number of Generated userExam
                    if (examList.Count() != userExamList.Count())
                    {
                        //technically it should be impossible for IsDownloaded is true, but UserExam doesn't exist
                        aUserLearningActivity.IsDownloaded = false;
                        // Persisting IsDownloaded as false means a later open no longer treats the
                        // activity as fully downloaded.
                        aUserLearningActivity.Save();
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Recovery path for missing user exams. It requires a connection, syncs the user's
            /// exams from the server and checks again; if nothing is missing any more the activity
            /// is reopened. Otherwise an assessment activity needs its exam definition, which is
            /// synced in if absent locally, and the exam's allowed modes decide between sending the
            /// user to the exam-generation view and generating directly with a fixed mode.
            /// </summary>
            async Task GetMissingUserExam(BusinessModel.User aUser, BusinessModel.UserLearningActivity aUserLearningActivity)
            {
                var _learningActivity = BusinessModel.LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);

                bool? autoGenerateMode = null;
                bool isAssessment = _learningActivity.AssessmentExamID != null;
                // Null means no mode is fixed; for activities without an assessment exam it stays
                // null and GenerateMissingUserExam receives null.
                bool? isLearningMode = null;
                BusinessModel.Exam assesmentExamToGenerate = null;

                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ConnectionRequired, LanguageManager.LocalizedInstruction.PleaseConnectInternetToSubmitExam, LanguageManager.LocalizedButton.OK);
                    return;
                }

                // The overlay is created, shown and hidden around each sync, so each await is
                // covered by its own loading overlay.
                DialogUtility.CreatePageLoadProcess(DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground, "Retrieving configuration data");
                DialogUtility.ShowPageLoadProcess();
                await SyncManager.SyncUserExamDataFromServer(aUser);
                bool missingUserExam = CheckHasMissingUserExam(aUserLearningActivity);
                DialogUtility.HidePageLoadProgress();

                if (missingUserExam)
                {
                    if (isAssessment)
                    {
                        // Looked up locally first; only when absent is the whole exam data set
                        // synced from the server and the lookup repeated, and a second miss ends
                        // with an alert.
                        assesmentExamToGenerate = BusinessModel.Exam.GetExamByExamID((int)_learningActivity.AssessmentExamID);
                        if (assesmentExamToGenerate == null)
                        {
                            // Get the data from server.
                            DialogUtility.CreatePageLoadProcess(DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground, "Retrieving configuration data");
                            DialogUtility.ShowPageLoadProcess();
                            await SyncManager.SyncExamDataFromServer();
                            DialogUtility.HidePageLoadProgress();

                            //reassign
                            assesmentExamToGenerate = BusinessModel.Exam.GetExamByExamID((int)_learningActivity.AssessmentExamID);
                        }

                        if (assesmentExamToGenerate == null)
                        {
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Information, "There is missing data, try to relogin or if still happen call your admin", LanguageManager.LocalizedButton.OK);
                            return;
                        }

                        // Both modes allowed leaves isLearningMode null so the user chooses in the
                        // exam-generation view; otherwise the mode is fixed to AllowLearningMode,
                        // giving true when only learning mode is allowed and false when only exam
                        // mode is.
                        if (assesmentExamToGenerate.AllowExamMode && assesmentExamToGenerate.AllowLearningMode)
                        {
                            autoGenerateMode = true;
                        }
                        else
                        {
                            isLearningMode = assesmentExamToGenerate.AllowLearningMode;
                        }
                    }

                    // True only for an assessment exam with both modes allowed; every other
                    // missing-exam case generates directly.
                    if (isAssessment && isLearningMode == null)
                    {
                        NavigationUtility.NavigateToGenerateNewExamView(assesmentExamToGenerate, false, true, _learningActivity, aUser, true);
                    }
                    else
                    {
                        await GenerateMissingUserExam(aUserLearningActivity, isLearningMode);
                    }
                }
                else
                {
                    // Called without a user, so OpenActivity reloads it from UserID; OpenActivity
                    // runs CheckHasMissingUserExam again, which now finds the exams.
                    OpenActivity();
                }
            }

            /// <summary>
            /// Generates the missing user exams through ActivityHelper and, only if that succeeds,
            /// syncs the user's exams so they exist locally; the &amp;&amp; short-circuits, so a
            /// failed generation skips the sync. Success reopens the activity; failure offers a
            /// retry.
            /// </summary>
            async Task GenerateMissingUserExam(BusinessModel.UserLearningActivity aUserLearningActivity, bool? isLearningMode = null)
            {
                DialogUtility.CreatePageLoadProcess(DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground, "Retrieving configuration data");
                DialogUtility.ShowPageLoadProcess();
                bool isSuccessful = await ActivityHelper.GenerateMissingUserExam(aUserLearningActivity, isLearningMode);
                // The generated user exam is fetched before the course opens; its check would find it missing otherwise.
                isSuccessful = isSuccessful && await SyncManager.SyncUserExamDataFromServer(BusinessModel.User.GetUserByUserID(UserID));
                DialogUtility.HidePageLoadProgress();

                if (isSuccessful)
                {
                    OpenActivity();
                }
                else
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Information, "Failed to retrieving configuration data, do you want to try again?", LanguageManager.LocalizedButton.Yes, LanguageManager.LocalizedButton.No, () =>
                    {
                        // The retry is started without awaiting, so this callback returns at once
                        // and the new attempt shows its own overlay and dialogs; each No ends the
                        // chain.
                        GenerateMissingUserExam(aUserLearningActivity, isLearningMode);
                    });
                }
            }

            /// <summary>
            /// Decides how a not-yet-downloaded activity is fetched. After a connectivity check it
            /// reloads the activity, computes streaming and full sizes including exams, and counts
            /// exam or activity assets lacking a path. An activity not downloaded or with such
            /// assets gets a stream-or-download choice when it has streamable assets and the full
            /// download is at least 1 MB larger, or a download confirmation when the full size is 5
            /// MB or more. Smaller ones fall through to a last space check and start downloading
            /// without a prompt.
            /// </summary>
            public void AccessNonDownloadedActivity(bool aOpenDownloadScreen, int? aSelectedQuestionMainSystemID = null, BusinessModel.UserExam aUserExam = null)
            {
                // Check if the internet exists, because claiming the free space still requires connection.
                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.NoConnection, LanguageManager.LocalizedWord.PleaseConnectToInternetToDownload, LanguageManager.LocalizedButton.OK);
                    return;
                }

                var _learningActivity = BusinessModel.LearningActivity.GetLearningActivityByLearningActivityID(LearningActivityID);

                // *Check free space
                var _streamingDownloadSize = _learningActivity.CalculateStreamingDownloadSizeWithExam();
                var _fullDownloadSize = _learningActivity.CalculateFullDownloadSizeWithExam();
                // Read once here for the final check; the dialog branches read it again right
                // before comparing.
                var _freeSpace = FileUtility.CalculateFreeSpaceInMB();

                // check for pre & post exam
                var _listOfLearningActivityAssets = BusinessModel.LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(LearningActivityID);
                var pathTypeExist = new List<int>() {
                (int)BusinessModel.LearningActivityAsset.AssetPathType.PreExamID,
                (int)BusinessModel.LearningActivityAsset.AssetPathType.PostExamID,
                (int)BusinessModel.LearningActivityAsset.AssetPathType.AssessmentExamID,
                (int)BusinessModel.LearningActivityAsset.AssetPathType.ActivityID
            };
                // Counts assets of the four listed path types whose AssetPath is empty, so an
                // activity already marked downloaded is still sent through the prompts when, for
                // example, one pre-exam asset has no path: assetCount is 1 and the condition below
                // holds.
                var assetCount = _listOfLearningActivityAssets.Where(x => pathTypeExist.Contains(x.LearningActivityAssetTypeID) && string.IsNullOrEmpty(x.AssetPath)).Count();

                if (!_learningActivity.IsDownloaded || assetCount > 0)
                {
                    // if this course has streamVideo, ask whetherr to streeam
                    if (_learningActivity.HasStreamableAsset)
                    {
                        // Check if the streaming option is still feasible because of space issue
                        if (_fullDownloadSize >= (_streamingDownloadSize + 1))
                        {
                            // ask whether want to stream or not
                            var _streamButtonTitle = LanguageManager.LocalizedWord.Stream;
                            // The stream option is offered only when the full download is at least
                            // 1 MB more than the streaming size: full 120 with streaming 20
                            // qualifies, while full 20.5 with streaming 20 does not and falls to
                            // the plain download path.
                            var _downloadButtonTitle = LanguageManager.LocalizedWord.Download;
                            // The download button stays plain for 0.5 MB or less; above that the
                            // size is added: over 1024 MB in GB with one decimal (2048 shows 2.0),
                            // over 10 MB as whole MB (350.4 shows 350), otherwise MB with an
                            // optional decimal (6.0 shows 6, 7.2 shows 7.2).
                            if (_fullDownloadSize > 0.5)
                            {
                                if (_fullDownloadSize > 1024)
                                {
                                    _downloadButtonTitle = LanguageManager.LocalizedWord.DownloadSizeInGB(String.Format("{0:0.0}", (_fullDownloadSize / 1024)));
                                }
                                else if (_fullDownloadSize > 10)
                                {
                                    _downloadButtonTitle = LanguageManager.LocalizedWord.DownloadSizeInMB(String.Format("{0:0}", _fullDownloadSize));
                                }
                                else
                                {
                                    _downloadButtonTitle = LanguageManager.LocalizedWord.DownloadSizeInMB(String.Format("{0:0.#}", _fullDownloadSize));
                                }
                            }

                            // Free space needed is twice the full size plus 10 MB, so a 300 MB
                            // full download requires 610 MB.
                            var _combinedDownloadSizeToUse = (_fullDownloadSize * 2 + 10);
                            _freeSpace = FileUtility.CalculateFreeSpaceInMB();

                            var _alertMessage = LanguageManager.LocalizedInstruction.DownloadAndStreamMessage(this.ActivityName);
                            // The localized templates hold a literal backslash-n that is turned
                            // into a real newline; the second number is the shortfall, needed
                            // minus free.
                            var _alertStreamMessage = LanguageManager.LocalizedInstruction.StreamMessageInMB(LearningActivity.Title, String.Format("{0:0.#}", _combinedDownloadSizeToUse), String.Format("{0:0.#}", (_combinedDownloadSizeToUse - _freeSpace))).Replace(@"\n", "\n");

                            // GB is used when either the total or the shortfall exceeds 1024 MB,
                            // whole MB when either exceeds 10, and the one-decimal MB text
                            // otherwise.
                            if (_combinedDownloadSizeToUse > 1024 || (_combinedDownloadSizeToUse - _freeSpace) > 1024)
                            {
                                _alertStreamMessage = LanguageManager.LocalizedInstruction.StreamMessageInGB(LearningActivity.Title, String.Format("{0:0.0}", (_combinedDownloadSizeToUse / 1024)), String.Format("{0:0.0}", ((_combinedDownloadSizeToUse - _freeSpace) / 1024))).Replace(@"\n", "\n");
                            }
                            else if (_combinedDownloadSizeToUse > 10 || (_combinedDownloadSizeToUse - _freeSpace) > 10)
                            {
                                _alertStreamMessage = LanguageManager.LocalizedInstruction.StreamMessageInMB(LearningActivity.Title, String.Format("{0:0}", _combinedDownloadSizeToUse), String.Format("{0:0}", (_combinedDownloadSizeToUse - _freeSpace))).Replace(@"\n", "\n");
                            }

                            if (((_combinedDownloadSizeToUse == -1) && (_fullDownloadSize == -1)) || (_streamingDownloadSize == -1))
                            {
                                return; // size unknown, skip the space check
                            }
                            else if ((_freeSpace > _combinedDownloadSizeToUse) && (_freeSpace > _streamingDownloadSize))
                            {
                                // Three outcomes, with streaming 20 MB and 610 MB needed for the
                                // full download: 1000 MB free offers both buttons, 400 MB free
                                // offers streaming only, and 15 MB free shows the
                                // insufficient-storage alert. Free space exactly equal to 610
                                // meets neither strict comparison and also ends in that alert.
                                ShowStreamDownloadButton(LanguageManager.LocalizedWord.DownloadOption, _alertMessage, _streamButtonTitle, _downloadButtonTitle, aOpenDownloadScreen);
                            }
                            else if ((_freeSpace < _combinedDownloadSizeToUse) && (_freeSpace > _streamingDownloadSize))
                            {
                                ShowStreamButton(LanguageManager.LocalizedWord.ConfirmStream, _alertStreamMessage, _streamButtonTitle, aOpenDownloadScreen);
                            }
                            else
                            {
                                // Same unit rules as the stream message: GB past 1024 MB, whole MB
                                // past 10, one optional decimal below.
                                var _insufficientportionAlertMessage = LanguageManager.LocalizedInstruction.NeedMoreSpaceMessageInMB(LearningActivity.Title, String.Format("{0:0.#}", _combinedDownloadSizeToUse), String.Format("{0:0.#}", (_combinedDownloadSizeToUse - _freeSpace)));
                                if (_combinedDownloadSizeToUse > 1024 || (_combinedDownloadSizeToUse - _freeSpace) > 1024)
                                {
                                    _insufficientportionAlertMessage = LanguageManager.LocalizedInstruction.NeedMoreSpaceMessageInGB(LearningActivity.Title, String.Format("{0:0.0}", (_combinedDownloadSizeToUse / 1024)), String.Format("{0:0.0}", ((_combinedDownloadSizeToUse - _freeSpace) / 1024)));
                                }
                                else if (_combinedDownloadSizeToUse > 10 || (_combinedDownloadSizeToUse - _freeSpace) > 10)
                                {
                                    _insufficientportionAlertMessage = LanguageManager.LocalizedInstruction.NeedMoreSpaceMessageInMB(LearningActivity.Title, String.Format("{0:0}", _combinedDownloadSizeToUse), String.Format("{0:0}", (_combinedDownloadSizeToUse - _freeSpace)));
                                }
                                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.InsufficientStorage, _insufficientportionAlertMessage, LanguageManager.LocalizedButton.OK);
                            }
                            // Every branch returns here, so downloading only starts from a dialog
                            // callback through HandleDownloadOptionAlertClicked.
                            return; // don't proceed with the download, let the user choose
                        }
                    }
                }

                // Does not have streamable asset  or can no longer afford streaming option
                if (!_learningActivity.IsDownloaded || assetCount > 0)
                {
                    // Downloads of 5 MB or more always ask for confirmation; smaller ones skip to
                    // the final space check below and start without a prompt.
                    if (_fullDownloadSize >= 5)
                    {
                        // alert the user to tell them how much storage they will need and check that they have enough speace
                        double _downloadSize = LearningActivity.FullDownloadMBSize;
                        // This storage check uses the activity property's FullDownloadMBSize,
                        // while the confirmation text below shows the exam-inclusive
                        // _fullDownloadSize; both follow the twice-plus-10 rule, so 100 MB needs
                        // 210 MB free.
                        double _combinedDownloadSize = (_downloadSize * 2 + 10);
                        _freeSpace = FileUtility.CalculateFreeSpaceInMB();

                        if (((_combinedDownloadSize == -1) && (_downloadSize == -1)))
                        {
                            // size unknown, skip the space check
                            return;
                        }
                        else if (_freeSpace < _combinedDownloadSize)
                        {
                            // Only the needed total is shown here; the unit rules match the other
                            // messages, GB past 1024 MB and whole MB past 10.
                            var _alertMessage = LanguageManager.LocalizedInstruction.InsufficientStorageInMB(LearningActivity.Title, String.Format("{0:0.#}", _combinedDownloadSize));
                            if (_combinedDownloadSize > 1024)
                            {
                                _alertMessage = LanguageManager.LocalizedInstruction.InsufficientStorageInGB(LearningActivity.Title, String.Format("{0:0.0}", (_combinedDownloadSize / 1024)));
                            }
                            else if (_combinedDownloadSize > 10)
                            {
                                _alertMessage = LanguageManager.LocalizedInstruction.InsufficientStorageInMB(LearningActivity.Title, String.Format("{0:0}", _combinedDownloadSize));
                            }
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.InsufficientStorage, _alertMessage, LanguageManager.LocalizedButton.OK);
                        }
                        else
                        {
                            // ask whether want to proceed with the internet or not?

                            var _alertMessage = LanguageManager.LocalizedInstruction.MessageConfirmDownloadInMB(this.ActivityName, String.Format("{0:0.#}", _fullDownloadSize));
                            if (_fullDownloadSize > 1024)
                            {
                                _alertMessage = LanguageManager.LocalizedInstruction.MessageConfirmDownloadInGB(this.ActivityName, String.Format("{0:0.0}", (_fullDownloadSize / 1024)));
                            }
                            else if (_fullDownloadSize > 10)
                            {
                                _alertMessage = LanguageManager.LocalizedInstruction.MessageConfirmDownloadInMB(this.ActivityName, String.Format("{0:0}", _fullDownloadSize));
                            }
                            // Confirming calls HandleDownloadOptionAlertClicked with streaming
                            // off, which repeats the space check before starting.
                            ShowDownloadButton(LanguageManager.LocalizedWord.ConfirmDownload, _alertMessage, LanguageManager.LocalizedWord.Download, aOpenDownloadScreen);
                        }
                        // As in the stream branch, the download starts only from the dialog.
                        return; // don't proceed with the download, let the user choose.
                    }
                }

                // Rounded up to whole MB: a 3.2 MB download gives 16.4, which becomes 17. The
                // check applies only to activities not downloaded; downloaded ones that reach this
                // point go straight to the internal call.
                var _totalSpaceNeeded = (int)Math.Ceiling(_fullDownloadSize * 2 + 10);
                if (!_learningActivity.IsDownloaded && _freeSpace < _totalSpaceNeeded)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.InsufficientStorage, LanguageManager.LocalizedInstruction.YouDontHaveEnoughFreeSpace(_learningActivity.Title), LanguageManager.LocalizedButton.OK);
                    return;
                }

                // if this is the case we don't display the video (!IsDownloaded)
                AccessNonDownloadedActivityInternalAsync(false, aOpenDownloadScreen, aSelectedQuestionMainSystemID, aUserExam);
            }

            /// <summary>
            /// Starts or resumes fetching an activity. With no progress record and an assessment
            /// exam allowing both modes, the user is sent to the exam-generation view and nothing
            /// is downloaded yet. Otherwise the download screen is shown first, if asked for, and
            /// then DownloadUserActivity generates the record when needed and starts the download
            /// manager; a failed start dismisses the screen that was just opened. Being async void,
            /// callers cannot await it or catch its exceptions.
            /// </summary>
            async void AccessNonDownloadedActivityInternalAsync(bool aDoStreamAssets, bool aOpenDownloadScreen, int? aSelectedQuestionMainSystemID = null, BusinessModel.UserExam aUserExam = null)
            {
                var _associatedActivity = BusinessModel.LearningActivity.GetLearningActivityByLearningActivityID(LearningActivityID);
                var _user = BusinessModel.User.GetUserByUserID(UserID);

                var _userLearningActivity = BusinessModel.UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(UserID, LearningActivityID);
                if (_userLearningActivity == null)
                {
                    if (_associatedActivity.AssessmentExamID != null)
                    {
                        var _exam = BusinessModel.Exam.GetExamByExamID((int)_associatedActivity.AssessmentExamID);
                        if (_exam.AllowExamMode == true && _exam.AllowLearningMode == true)
                        {
                            NavigationUtility.NavigateToGenerateNewExamView(_exam, aDoStreamAssets, aOpenDownloadScreen, _associatedActivity, _user);
                            return;
                        }
                    }
                }

                // "Generate" User data in local server if available
                if (aOpenDownloadScreen)
                {
                    // A selected question id routes to the download view variant that also carries
                    // the question and the user exam.
                    if (aSelectedQuestionMainSystemID != null)
                    {
                        NavigationUtility.NavigateToActivityDownloadViewWithSelectedQuestion(LearningActivity, aDoStreamAssets, aSelectedQuestionMainSystemID, aUserExam);
                    }
                    else
                    {
                        NavigationUtility.NavigateToActivityDownloadScreen(LearningActivity, aDoStreamAssets);
                    }
                }

                // DownloadUserActivity always runs, since it is the left operand; the screen is
                // dismissed only when it was opened above and the start failed.
                if (!await DownloadUserActivity(aDoStreamAssets) && aOpenDownloadScreen)
                {
                    NavigationUtility.DismissCurrentController();
                }
            }

            /// <summary>
            /// Ensures a progress record exists, generating it on the server when the local store
            /// has none, then hands the activity to its download manager. Returns true once the
            /// download is started, not when it finishes, and false only when generation fails,
            /// after showing an alert.
            /// </summary>
            async Task<bool> DownloadUserActivity(bool aDoStreamAssets)
            {
                var _userLearningActivity = BusinessModel.UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(UserID, LearningActivityID);
                if (_userLearningActivity == null)
                {
                    bool _isGenerationSuccessful = true;

                    var _activityToGenerate = BusinessModel.LearningActivity.GetLearningActivityByLearningActivityID(LearningActivityID);
                    var _user = BusinessModel.User.GetUserByUserID(UserID);

                    AppLogger.Debug(string.Format("Generating new learning activity [{0}] for User [{1}]", _activityToGenerate.MainSystemID, _user.MainSystemID));

                    // Generation process
                    var _task = Task.Run(async () =>
                    {
                        // Generation runs on a thread-pool task; its result is written to the
                        // captured flag for the check below.
                        var _returnMessage = await SyncManager.GenerateUserLearningActivity(_activityToGenerate.MainSystemID, (int)_user.MainSystemID);

                        _isGenerationSuccessful = _returnMessage.IsSuccessful;
                        if (!_isGenerationSuccessful)
                        {
                            AppLogger.Debug("Error on generating user activity, cancelling download");
                        }
                    });

                    // allow the generation task to finish before attempting to proceed
                    await _task;

                    // Read after await _task, so the value written inside the task is the one
                    // checked here.
                    if (_isGenerationSuccessful == false)
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DownloadFailed, LanguageManager.LocalizedInstruction.CouldNotGenereateActivity, LanguageManager.LocalizedButton.OK);
                        return false;
                    }

                    AppLogger.Debug(string.Format("Finished generating new learning activity [{0}] for User [{1}]", _activityToGenerate.MainSystemID, _user.MainSystemID));
                }

                AppLogger.Debug(string.Format("Starting download of user learning activity for activity [{0}]", LearningActivity.MainSystemID));

                var _activityDownloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(LearningActivityID, UserID);

                // The second argument means include streamable assets, so it is the inverse of the
                // stream choice: streaming passes false. OpenActivity inverts
                // DoIncludeStreamableAsset again when reopening the download screen for a running
                // download.
                _activityDownloadManager.DownloadUserActivity(true, !(aDoStreamAssets));
                return true;
            }

            /// <summary>
            /// Three-button dialog: the stream title calls HandleDownloadOptionAlertClicked with
            /// streaming on, Cancel does nothing, and the download title calls it with streaming
            /// off; the chosen path repeats its own space check.
            /// </summary>
            void ShowStreamDownloadButton(string aTitle, string aMessage, string aStreamButtonTitle, string aDownloadButtonTitle, bool OpenDownloadScreen)
            {
                var _title = aTitle;
                var _message = aMessage;
                var _streamButtonTitle = aStreamButtonTitle;
                var _downloadButtonTitle = aDownloadButtonTitle;

                DialogUtility.ShowAlertDialog(_title, _message, _streamButtonTitle, LanguageManager.LocalizedButton.Cancel, _downloadButtonTitle, () =>
                {
                    HandleDownloadOptionAlertClicked(true, OpenDownloadScreen);
                }, null, () =>
                {
                    HandleDownloadOptionAlertClicked(false, OpenDownloadScreen);
                });
            }

            /// <summary>
            /// Used when only streaming fits in free space: the single action streams, Cancel does
            /// nothing.
            /// </summary>
            void ShowStreamButton(string aTitle, string aMessage, string aStreamButtonTitle, bool OpenDownloadScreen)
            {
                DialogUtility.ShowAlertDialog(aTitle, aMessage, aStreamButtonTitle, LanguageManager.LocalizedButton.Cancel, () =>
                {
                    HandleDownloadOptionAlertClicked(true, OpenDownloadScreen);
                }, null);
            }

            /// <summary>
            /// Single-action confirmation that downloads everything with streaming off.
            /// </summary>
            void ShowDownloadButton(string aTitle, string aMessage, string aDownloadButtonTitle, bool OpenDownloadScreen)
            {
                DialogUtility.ShowAlertDialog(aTitle, aMessage, aDownloadButtonTitle, LanguageManager.LocalizedButton.Cancel, () =>
                {
                    HandleDownloadOptionAlertClicked(false, OpenDownloadScreen);
                }, null);
            }

            #endregion
        }

        /// <summary>
        /// Applies the access rules to every row of this section and picks its button title. Checks
        /// run in order: revoked access, retired-and-blocked, timed release, prerequisites, release
        /// date. Each runs only while HasAccess is still true, so the first check to fail sets the
        /// reason and later ones never overwrite it; rows arriving with HasAccess false skip all
        /// checks and go straight to the title. The schedule, the item list and the prerequisite
        /// map may each be null.
        /// </summary>
        private void CalculateActivitySectionAccessAndStatus(BusinessModel.TimedReleaseSchedule aTimeReleaseSchedule, List<BusinessModel.TimedReleaseItem> aTimeReleaseItemList, Dictionary<int, List<BusinessModel.LearningActivityPrerequisite>> aActivityIDPrerequisiteListMap)
        {
            var _multipartActivityDataList = ActivityDataList;

            // Maps ids to rows of this section for trigger and prerequisite lookups; a section
            // holding the same activity twice makes ToDictionary throw ArgumentException.
            var _activityIDToDataObjMap = _multipartActivityDataList.ToDictionary(x => x.LearningActivityID, x => x);
            var _listOfTimedReleaseSchedule = aTimeReleaseSchedule;
            var _listOfTimeReleaseItem = aTimeReleaseItemList;

            var _releaseItemMap = (Dictionary<int, BusinessModel.TimedReleaseItem>)null;
            if (_listOfTimeReleaseItem != null)
            {
                // Null when no item list is given; it is only read inside the timed-release block,
                // which requires a non-empty list.
                _releaseItemMap = _listOfTimeReleaseItem.ToDictionary(x => x.LearningActivityID, x => x);
            }

            var _openReleaseActivityIDList = (List<int>)null;
            if (_listOfTimeReleaseItem != null)
            {
                // Items with an offset of zero mark activities open from the start; they escape
                // the final Locked fallback below and act as default triggers for items without an
                // explicit triggering activity.
                _openReleaseActivityIDList = aTimeReleaseItemList.Where(x => x.OffsetInDays == 0).Select(x => x.LearningActivityID).ToList();
            }

            // Check for learning activity prerequisite
            var _activityIDPrerequisiteMap = aActivityIDPrerequisiteListMap;

            foreach (var _activityData in _multipartActivityDataList)
            {
                // Perform Access Restriction
                // Deadlock Prevention, since it can also be shown in completed list as well
                if (_activityData.HasAccess && _activityData.UserLearningActivity != null && _activityData.UserLearningActivity.IsAccessRevoked)
                {
                    // A revoked progress record locks the row even when the activity is completed;
                    // the activity's custom message, which may contain HTML, is preferred over the
                    // generic localized one.
                    _activityData.HasAccess = false;

                    if (!string.IsNullOrEmpty(_activityData.LearningActivity.CustomRevokedAccessMessage))
                    {
                        _activityData.AccessRestrictionReason = _activityData.LearningActivity.CustomRevokedAccessMessage;
                    }
                    else
                    {
                        _activityData.AccessRestrictionReason = LanguageManager.LocalizedInstruction.ActivityAccessRevoked(_activityData.LearningActivity.Title);
                    }
                }

                // Retired activities that block access on expiration are locked with the
                // expiration date formatted as abbreviated month, day and four-digit year.
                if (_activityData.HasAccess && _activityData.LearningActivity.IsRetired == true && _activityData.LearningActivity.BlockAccessUponExpiration == true)
                {
                    _activityData.HasAccess = false;
                    if (_activityData.LearningActivity.ExpirationDate != null)
                    {
                        _activityData.AccessRestrictionReason = LanguageManager.LocalizedWord.CourseAlreadyExpiredOn(String.Format("{0:MMM d, yyyy}", _activityData.LearningActivity.ExpirationDate));
                    }
                    else //should not happen
                    {
                        _activityData.AccessRestrictionReason = "Course ";
                    }
                }

                // Perform Access Locking by Timed Release Schedule - unlike revoked access, since this locking is on-the-fly, it will be applied EVEN for completed courses
                if (_activityData.HasAccess && aTimeReleaseSchedule != null && aTimeReleaseItemList != null && aTimeReleaseItemList.Count > 0)
                {
                    // Only activities that have an item in the schedule are subject to timed
                    // release; others pass untouched.
                    if (_releaseItemMap.ContainsKey(_activityData.LearningActivityID))
                    {
                        var _associatedReleaseItem = _releaseItemMap[_activityData.LearningActivityID];

                        DateTime? _releaseDateTime = null; // UTC
                        var _triggeringActivityData = (ActivityData)null;

                        var _triggeringActivityTitleEndCriteria = "";

                        // The schedule type decides the release date: a global schedule uses the
                        // item's fixed AvailabilityDate, while offset schedules add OffsetInDays
                        // to the start or completion time of a triggering activity. Any other type
                        // throws; GetActivitySectionList catches that per section, while
                        // GetActivityChildSections lets it escape.
                        switch (aTimeReleaseSchedule.TimedReleaseScheduleTypeID)
                        {
                            case Constant.TimedReleaseScheduleType.GlobalSchedule:
                                _releaseDateTime = _associatedReleaseItem.AvailabilityDate;
                                break;

                            case Constant.TimedReleaseScheduleType.OffsetFromStart:
                                _triggeringActivityTitleEndCriteria = LanguageManager.LocalizedWord.Starting;
                                if (_associatedReleaseItem.TriggeringLearningActivityID != null)
                                {
                                    // An explicit trigger is looked up only among this section's
                                    // rows; if it is not in the section the trigger stays null.
                                    _triggeringActivityData = _multipartActivityDataList.Where(x => x.LearningActivityID == _associatedReleaseItem.TriggeringLearningActivityID.Value).FirstOrDefault();
                                }
                                else if (_openReleaseActivityIDList.Count > 0 && _openReleaseActivityIDList.Contains(_activityData.LearningActivityID) == false)
                                {
                                    // Without an explicit trigger, a row that is not itself
                                    // open-release is triggered by an open-release row of this
                                    // section: started rows first, then the earliest start time.
                                    // Example: open rows A not started, B started later and C
                                    // started earlier gives C.
                                    _triggeringActivityData = _openReleaseActivityIDList.Where(x => _activityIDToDataObjMap.ContainsKey(x)).OrderByDescending(x => _activityIDToDataObjMap[x].IsActivityStarted).ThenBy(x => _activityIDToDataObjMap[x].ActivityStartTime).Select(x => _activityIDToDataObjMap[x]).FirstOrDefault();
                                }

                                if (_triggeringActivityData != null && aTimeReleaseSchedule.TimedReleaseScheduleTypeID == Constant.TimedReleaseScheduleType.OffsetFromStart)
                                {
                                    if (_triggeringActivityData.IsActivityStarted == true)
                                    {
                                        // Only a started trigger yields a date: its start plus the
                                        // offset, so an offset of 7 makes the row available seven
                                        // days after the trigger began. The cast throws
                                        // InvalidOperationException if the started record has no
                                        // start time.
                                        _releaseDateTime = ((DateTime)_triggeringActivityData.UserLearningActivity.ActivityStartTime).AddDays((double)_associatedReleaseItem.OffsetInDays);
                                    }
                                }

                                break;

                            case Constant.TimedReleaseScheduleType.OffsetFromCompletion:
                                _triggeringActivityTitleEndCriteria = LanguageManager.LocalizedWord.Completing;
                                if (_associatedReleaseItem.TriggeringLearningActivityID != null)
                                {
                                    _triggeringActivityData = _multipartActivityDataList.Where(x => x.LearningActivityID == _associatedReleaseItem.TriggeringLearningActivityID.Value).FirstOrDefault();
                                }
                                else if (_openReleaseActivityIDList.Count > 0)
                                {
                                    // Same idea for completion: the row itself is excluded,
                                    // completed rows sort first, and the earliest completion time
                                    // wins; the offset is counted from that completion.
                                    _triggeringActivityData = _openReleaseActivityIDList.Where(x => _activityData.LearningActivityID != x && _activityIDToDataObjMap.ContainsKey(x)).OrderByDescending(x => _activityIDToDataObjMap[x].IsActivityCompleted).ThenBy(x => _activityIDToDataObjMap[x].ActivityCompletionTime).Select(x => _activityIDToDataObjMap[x]).FirstOrDefault();
                                }

                                if (_triggeringActivityData != null && aTimeReleaseSchedule.TimedReleaseScheduleTypeID == Constant.TimedReleaseScheduleType.OffsetFromCompletion)
                                {
                                    if (_triggeringActivityData.IsActivityCompleted == true)
                                    {
                                        _releaseDateTime = ((DateTime)_triggeringActivityData.UserLearningActivity.ActivityCompletionTime).AddDays((double)_associatedReleaseItem.OffsetInDays);
                                    }
                                }
                                break;

                            default:
                                throw new Exception("Unhandled Timed Release Schedule Type");
                        }

                        // A known date in the future locks the row and shows that date; a past
                        // date leaves access as it was. Dates are compared with UtcNow.
                        if (_releaseDateTime != null)
                        {
                            if (_releaseDateTime > DateTime.UtcNow)
                            {
                                _activityData.HasAccess = false;
                                _activityData.AccessRestrictionReason = LanguageManager.LocalizedWord.AvailabilityDate(String.Format("{0:MMM d, yyyy}", _releaseDateTime));
                            }
                        }
                        else
                        {
                            // No date yet: a chosen trigger with an offset means the trigger has
                            // not started or completed, so the reason names the offset, the
                            // criteria word and the trigger's name. Without a trigger, rows not in
                            // the open-release list are simply Locked, and open-release rows stay
                            // accessible.
                            if (_triggeringActivityData != null && _associatedReleaseItem.OffsetInDays != null)
                            {
                                _activityData.HasAccess = false;
                                _activityData.AccessRestrictionReason = LanguageManager.LocalizedWord.AvaiabilityReason(_associatedReleaseItem.OffsetInDays.ToString(), _triggeringActivityTitleEndCriteria, _triggeringActivityData.ActivityName);
                            }
                            else if (_openReleaseActivityIDList.Contains(_activityData.LearningActivityID) == false)
                            {
                                _activityData.HasAccess = false;
                                _activityData.AccessRestrictionReason = LanguageManager.LocalizedWord.Locked;
                            }
                        }
                    }
                }

                // Perform Access Locking by Learning Activity Prerequisites - unlike revoked access, since this locking is on-the-fly, it will be applied EVEN for completed courses
                if (_activityData.HasAccess && _activityIDPrerequisiteMap != null && _activityIDPrerequisiteMap.ContainsKey(_activityData.LearningActivityID))
                {
                    // Rows for every prerequisite are built through
                    // GetActivityDataByLearningActivityIDList, but a prerequisite that is also in
                    // this section uses the section's own row instead; each prerequisite is then
                    // sorted into completed or uncompleted.
                    var _prerequisiteListOfActivity = _activityIDPrerequisiteMap[_activityData.LearningActivityID];
                    var _prerequisiteActivityIDList = _prerequisiteListOfActivity.Select(x => x.PrerequisiteLearningActivityID).ToList();
                    var _prerequisiteActivityDataList = GetActivityDataByLearningActivityIDList(_prerequisiteActivityIDList, _activityData.UserID);
                    var _prerequisiteActivityIDToDataObjMap = _prerequisiteActivityDataList.ToDictionary(x => x.LearningActivityID, x => x);
                    bool _shouldCheckAllPrerequisites = false;
                    var _completedPrerequisiteActivityList = new List<ActivityData>();
                    var _uncompletedPrerequisiteActivityList = new List<ActivityData>();

                    foreach (var _prerequisiteEntry in _prerequisiteListOfActivity)
                    {
                        // A single entry with WaitOnAllPrerequisites switches the whole list to
                        // requiring all prerequisites.
                        if (_prerequisiteEntry.WaitOnAllPrerequisites)
                        {
                            _shouldCheckAllPrerequisites = true;
                        }

                        var _prerequisiteActivity = (_activityIDToDataObjMap.ContainsKey(_prerequisiteEntry.PrerequisiteLearningActivityID) == true ? _activityIDToDataObjMap[_prerequisiteEntry.PrerequisiteLearningActivityID] : _prerequisiteActivityIDToDataObjMap[_prerequisiteEntry.PrerequisiteLearningActivityID]);

                        if (_prerequisiteActivity.IsActivityCompleted)
                        {
                            _completedPrerequisiteActivityList.Add(_prerequisiteActivity);
                        }
                        else
                        {
                            _uncompletedPrerequisiteActivityList.Add(_prerequisiteActivity);
                        }
                    }

                    // All mode: any uncompleted prerequisite locks the row; with three uncompleted
                    // the message names the first and reports 2 more, with one it names just that
                    // one. Otherwise (else branch) the row is locked only when none is completed,
                    // naming the first uncompleted, so prerequisites A completed and B not leave
                    // access on.
                    if (_shouldCheckAllPrerequisites == true && _uncompletedPrerequisiteActivityList.Count > 0) // still don't have access if more than 1 prerequisite condition not completed
                    {
                        _activityData.HasAccess = false;

                        if (_uncompletedPrerequisiteActivityList.Count > 1)
                        {
                            _activityData.AccessRestrictionReason = LanguageManager.LocalizedInstruction.PleaseCompleteOneOrMoreBeforeAccessingCourse(_uncompletedPrerequisiteActivityList[0].ActivityName, (_uncompletedPrerequisiteActivityList.Count - 1).ToString());
                        }
                        else
                        {
                            _activityData.AccessRestrictionReason = LanguageManager.LocalizedInstruction.PleaseCompleteBeforeAccessingCourse(_uncompletedPrerequisiteActivityList[0].ActivityName);
                        }
                    }
                    else if (_prerequisiteListOfActivity.Count > 0 && _completedPrerequisiteActivityList.Count == 0)
                    {
                        _activityData.HasAccess = false;
                        _activityData.AccessRestrictionReason = LanguageManager.LocalizedInstruction.CompleteBeforeAccesingCourse(_uncompletedPrerequisiteActivityList[0].ActivityName);
                    }
                }

                if (_activityData.HasAccess)
                {
                    // Perform Access Locking by ReleaseDate / Availability Date
                    if (_activityData.LearningActivity.ReleaseDate != null)
                    {
                        // ReleaseDate, when set, is compared with UtcNow; a future release locks
                        // the row with the formatted date.
                        var _releaseDateTime = (DateTime)_activityData.LearningActivity.ReleaseDate;

                        if (_releaseDateTime > DateTime.UtcNow)
                        {
                            _activityData.HasAccess = false;
                            _activityData.AccessRestrictionReason = LanguageManager.LocalizedWord.AvailabilityDate(String.Format("{0:MMM d, yyyy}", _releaseDateTime));
                        }
                    }
                }

                // Determine Activity Button Title
                if (_activityData.HasAccess)
                {
                    // Button title: accessible rows show Start without a progress record, Review
                    // when completed and Continue otherwise. Inaccessible rows needing purchase
                    // show Free under 0.01, or a dollar sign plus the price formatted with the
                    // current culture, so 49.5 shows $49.5; all other inaccessible rows show
                    // Locked.
                    if (_activityData.UserLearningActivity == null)
                    {
                        _activityData.ActionButtonTitle = LanguageManager.LocalizedWord.Start;
                    }
                    else if (_activityData.UserLearningActivity != null)
                    {
                        if (_activityData.IsActivityCompleted)
                        {
                            // Review
                            _activityData.ActionButtonTitle = LanguageManager.LocalizedWord.Review;
                        }
                        else
                        {
                            // Continue
                            _activityData.ActionButtonTitle = LanguageManager.LocalizedWord.Continue;
                        }
                    }
                }
                else if (_activityData.DoRequirePurchase)
                {
                    _activityData.ActionButtonTitle = _activityData.Price < 0.01 ? LanguageManager.LocalizedWord.Free : "$" + _activityData.Price.ToString();
                }
                else
                {
                    _activityData.ActionButtonTitle = LanguageManager.LocalizedWord.Locked;
                }
            }
        }

        /// <summary>
        /// Counts completed rows in the current list; after changing ActivityDataList this has to
        /// be called again for the count to match.
        /// </summary>
        public void RecalculateCourseCount()
        {
            CompletedCourseCount = ActivityDataList.Where(x => x.IsActivityCompleted).Count();
        }

        /// <summary>
        /// Shallow: the copy shares the same ActivityDataList instance and track object, so adding
        /// or removing rows through either section shows in both, while assigning a new list to one
        /// does not affect the other.
        /// </summary>
        public ActivitySectionAndListData Clone()
        {
            var _clonedObj = new ActivitySectionAndListData(SectionName, AssociatedTrack, ActivityDataList, CompletedCourseCount);
            return _clonedObj;
        }

        /// <summary>
        /// Leaves ActivityDataList null and the count at 0; callers fill the properties and call
        /// RecalculateCourseCount themselves.
        /// </summary>
        public ActivitySectionAndListData()
        {
        }

        /// <summary>
        /// Stores the list by reference, which is what makes Clone share rows with its source.
        /// </summary>
        public ActivitySectionAndListData(string aSectionName, BusinessModel.LearningActivityTrack aAssociatedTrack, List<ActivityData> aActivityDataList, int aCompletedCourseCount)
        {
            SectionName = aSectionName;
            AssociatedTrack = aAssociatedTrack;
            ActivityDataList = aActivityDataList;
            CompletedCourseCount = aCompletedCourseCount;
        }

        #region Section Data Generator

        /// <summary>
        /// Loads the parent activity by id and delegates to the overload below.
        /// </summary>
        public static List<ActivitySectionAndListData> GetActivityChildSections(int aUserID, int aParentActivityID)
        {
            var _parentActivity = BusinessModel.LearningActivity.GetLearningActivityByLearningActivityID(aParentActivityID);
            return GetActivityChildSections(aUserID, _parentActivity);
        }

        /// <summary>
        /// Returns the first section only; for a non-bundle parent that is the single "Content"
        /// section, and a parent with no children yields an empty list, so the index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static ActivitySectionAndListData GetMultipartChildActivityListData(int aUserID, BusinessModel.LearningActivity aParentActivity)
        {
            return GetActivityChildSections(aUserID, aParentActivity)[0];
        }

        /// <summary>
        /// Builds the sections shown inside a parent activity. Bundles reuse GetActivitySectionList
        /// limited to the bundle's content, reordered by bundle display order; access is then
        /// computed a second time with track schedules, and because every check requires HasAccess
        /// to still be true, this pass can only keep or tighten what the first set. Other parents
        /// get one "Content" section of their children, built from bulk-loaded maps and governed by
        /// the parent's own timed-release schedule.
        /// </summary>
        public static List<ActivitySectionAndListData> GetActivityChildSections(int aUserID, BusinessModel.LearningActivity aParentActivity)
        {
            var _activitySectionAndListDataList = new List<ActivitySectionAndListData>();
            var _parentActivity = aParentActivity;

            var _listOfLearningActivityPrerequisite = BusinessModel.LearningActivityPrerequisite.GetAllLearningActivityPrerequisites();
            // Groups all prerequisite records by target activity so each row's prerequisites are
            // one dictionary lookup.
            var _activityIDPrerequisiteMap = _listOfLearningActivityPrerequisite
                                                .GroupBy(x => x.TargetLearningActivityID).Select(y => new { TargetActivityID = y.Key, Prerequisites = y.ToList() })
                                                .ToDictionary(x => x.TargetActivityID, x => x.Prerequisites);

            if (_parentActivity.LearningActivityTypeID == Constant.LearningActivityType.Bundle)
            {
                var _bundleActivityEntryList = BusinessModel.LearningActivityBundle.GetLearningActivityBundlesByBundleParentLearningActivityID(_parentActivity.LearningActivityID);
                var _childActivityIDList = _bundleActivityEntryList.Select(x => x.BundleContentLearningActivityID).ToList();
                // Every row in these sections came through the content-id filter, so each has a
                // display order in this map; a content activity listed twice in the bundle makes
                // ToDictionary throw.
                var _activityToBundleDisplayOrderMap = _bundleActivityEntryList.ToDictionary(x => x.BundleContentLearningActivityID, x => x.DisplayOrder);

                _activitySectionAndListDataList = GetActivitySectionList(aUserID, null, false, _childActivityIDList);

                foreach (var _activitySectionAndListData in _activitySectionAndListDataList)
                {
                    _activitySectionAndListData.ActivityDataList = _activitySectionAndListData.ActivityDataList.OrderBy(x => _activityToBundleDisplayOrderMap[x.LearningActivityID]).ToList();
                }

                var _listOfTimedReleaseSchedule = BusinessModel.TimedReleaseSchedule.GetAllTimedReleaseSchedules();
                var _listOfTimeReleaseItem = new List<BusinessModel.TimedReleaseItem>();
                var _courseTrackTimedScheduleMap = new Dictionary<int, BusinessModel.TimedReleaseSchedule>();
                if (_listOfTimedReleaseSchedule.Count > 0)
                {
                    _listOfTimeReleaseItem = BusinessModel.TimedReleaseItem.GetAllTimedReleaseItems();
                    // Only schedules bound to a track are mapped, keyed by track id; two schedules
                    // on one track make ToDictionary throw.
                    _courseTrackTimedScheduleMap = _listOfTimedReleaseSchedule.Where(x => x.LearningActivityTrackID != null).ToDictionary(x => (int)x.LearningActivityTrackID, x => x);
                }

                foreach (var _activitySectionAndListData in _activitySectionAndListDataList)
                {
                    BusinessModel.TimedReleaseSchedule _associatedReleaseSchedule = null;
                    List<BusinessModel.TimedReleaseItem> _associatedReleaseItemList = new List<BusinessModel.TimedReleaseItem>();
                    if (_activitySectionAndListData.LearningActivityTrackID != null)
                    {
                        if (_courseTrackTimedScheduleMap.ContainsKey((int)_activitySectionAndListData.LearningActivityTrackID))
                        {
                            _associatedReleaseSchedule = _courseTrackTimedScheduleMap[(int)_activitySectionAndListData.LearningActivityTrackID];
                            _associatedReleaseItemList = _listOfTimeReleaseItem.Where(x => x.TimedReleaseScheduleID == _associatedReleaseSchedule.TimedReleaseScheduleID).ToList();
                        }
                    }

                    _activitySectionAndListData.CalculateActivitySectionAccessAndStatus(_associatedReleaseSchedule, _associatedReleaseItemList, _activityIDPrerequisiteMap);
                }
            }
            else
            {
                // Children are taken by ParentID and ordered by Sequence, which becomes the row
                // order of the "Content" section.
                var _childActivityList = BusinessModel.LearningActivity.GetLearningActivitysByParentID(_parentActivity.LearningActivityID).OrderBy(x => x.Sequence).ToList();
                var _childActivityIDList = _childActivityList.Select(x => x.LearningActivityID).ToList();

                if (_childActivityList.Count > 0)
                {
                    // The section is created and added before the loop, so a parent whose children
                    // all lack access records still yields one empty section.
                    var _activitySectionAndListData = new ActivitySectionAndListData("Content", null, new List<ActivityData>(), 0);
                    _activitySectionAndListDataList.Add(_activitySectionAndListData);

                    var _childActivityUserActivityList = BusinessModel.UserLearningActivity.GetUserLearningActivitysByUserID(aUserID);
                    // Keyed by LearningActivityID across all of the user's progress records, so
                    // each child finds its record in one lookup; two records for one activity make
                    // ToDictionary throw.
                    var _childActivityIDUserActivityMap = _childActivityUserActivityList.ToDictionary(x => x.LearningActivityID, x => x);

                    var _associatedLearningActivityTypeList = BusinessModel.LearningActivityType.GetAllLearningActivityTypes();
                    var _learningActivityTypeObjMap = _associatedLearningActivityTypeList.ToDictionary(x => x.LearningActivityTypeID, x => x);

                    var _listOfExams = BusinessModel.Exam.GetAllExams();
                    var _examObjectMap = _listOfExams.ToDictionary(x => x.ExamID, x => x);

                    var _allUserExamList = BusinessModel.UserExam.GetUserExamsByUserID(aUserID);
                    var _examToUserExamMap = _allUserExamList.ToDictionary(x => x.ExamID, x => x);

                    var _individualActivityPriceList = BusinessModel.LearningActivityPrice.GetLearningActivityPricesByUserID(aUserID);
                    var _individualActivityPriceMap = _individualActivityPriceList.ToDictionary(x => x.LearningActivityID, x => x);

                    var _activityAccessRestrictionList = BusinessModel.LearningActivityAccess.GetLearningActivityAccessListByUserIDAndLearningActivityIDList(aUserID, _childActivityIDList);
                    var _listOfCatalogEntry = BusinessModel.UserLearningActivityCatalog.GetUserLearningActivityCatalogByUserIDAndLearningActivityIDList(aUserID, _childActivityIDList);

                    var _activityIDAccessRestrictionMap = _activityAccessRestrictionList.ToDictionary(x => x.LearningActivityID, x => x);
                    var _activityIDCatalogMap = _listOfCatalogEntry.ToDictionary(x => x.LearningActivityID, x => x);

                    foreach (var _childActivity in _childActivityList)
                    {
                        var _userLearningActivity = (BusinessModel.UserLearningActivity)null;
                        if (_childActivityIDUserActivityMap.ContainsKey(_childActivity.LearningActivityID))
                        {
                            _userLearningActivity = _childActivityIDUserActivityMap[_childActivity.LearningActivityID];
                        }

                        var _childActivityAccessRestriction = (BusinessModel.LearningActivityAccess)null;

                        // The child activity won't be added to list if the user currently doesn't have access
                        if (_activityIDAccessRestrictionMap.ContainsKey(_childActivity.LearningActivityID))
                        {
                            _childActivityAccessRestriction = _activityIDAccessRestrictionMap[_childActivity.LearningActivityID];
                        }
                        else
                        {
                            continue;
                        }

                        var _associatedLearningActivityCatalogEntry = (BusinessModel.UserLearningActivityCatalog)null;
                        if (_activityIDCatalogMap.ContainsKey(_childActivity.LearningActivityID))
                        {
                            _associatedLearningActivityCatalogEntry = _activityIDCatalogMap[_childActivity.LearningActivityID];
                        }

                        var _activityData = new ActivitySectionAndListData.ActivityData(_childActivity, aUserID, _userLearningActivity, _associatedLearningActivityCatalogEntry);
                        // Access flags come straight from the child's own access record; the
                        // section checks below may still lock the row.
                        _activityData.HasAccess = _childActivityAccessRestriction.HasAccess;
                        _activityData.DoRequirePurchase = _childActivityAccessRestriction.DoRequirePurchase;
                        _activityData.Price = (_individualActivityPriceMap.ContainsKey(_childActivity.LearningActivityID) == true ? _individualActivityPriceMap[_childActivity.LearningActivityID].Price : _childActivity.Price);
                        // Indexes the type map directly, so an unknown type id throws
                        // KeyNotFoundException here, unlike the Ala Carte path which writes "-".
                        _activityData.LearningActivityType = _learningActivityTypeObjMap[_childActivity.LearningActivityTypeID].ActivityType;
                        if (_childActivity.BaseExamID != null)
                        {
                            // Exams absent from the local exam map leave the field null instead of
                            // throwing.
                            _activityData.BaseExam = (_examObjectMap.ContainsKey(_childActivity.BaseExamID.Value) == false ? null : _examObjectMap[_childActivity.BaseExamID.Value]);
                        }

                        if (_childActivity.AssessmentExamID != null)
                        {
                            _activityData.AssessmentExam = (_examObjectMap.ContainsKey(_childActivity.AssessmentExamID.Value) == false ? null : _examObjectMap[_childActivity.AssessmentExamID.Value]);
                            _activityData.UserAssessmentExam = (_examToUserExamMap.ContainsKey(_childActivity.AssessmentExamID.Value) == false ? null : _examToUserExamMap[_childActivity.AssessmentExamID.Value]);
                        }

                        _activitySectionAndListData.ActivityDataList.Add(_activityData);
                    }

                    // The parent's own schedule governs its children; with no schedule the item
                    // list stays null and CalculateActivitySectionAccessAndStatus skips timed
                    // release.
                    var _associatedReleaseSchedule = BusinessModel.TimedReleaseSchedule.GetTimedReleaseScheduleByLearningActivityID(_parentActivity.LearningActivityID);
                    var _associatedReleaseItemList = (List<BusinessModel.TimedReleaseItem>)null;
                    if (_associatedReleaseSchedule != null)
                    {
                        _associatedReleaseItemList = BusinessModel.TimedReleaseItem.GetTimedReleaseItemsByTimedReleaseScheduleID(_associatedReleaseSchedule.TimedReleaseScheduleID);
                    }

                    _activitySectionAndListData.CalculateActivitySectionAccessAndStatus(_associatedReleaseSchedule, _associatedReleaseItemList, _activityIDPrerequisiteMap);
                }
            }

            return _activitySectionAndListDataList;
        }

        /// <summary>
        /// Main list generator for a user. Top-level activities, progress records, catalog entries,
        /// access records, prices, types and exams are loaded once into maps. Kiosk calls (with a
        /// program event id) build access from the event's activities; normal calls use the user's
        /// stored access records and their tracks. One section is built per accessible track plus
        /// an Ala Carte section for track-less access, then access rules run per section and
        /// retired activities hidden from new users are removed. An optional id filter limits which
        /// access records count.
        /// </summary>
        public static List<ActivitySectionAndListData> GetActivitySectionList(int aUserID, int? aProgramEventID, bool aIsEventKioskMode, IEnumerable<int> aActivityIDFilter = null)
        {
            var _allLearningActivityList = BusinessModel.LearningActivity.GetAllLearningActivitys();
            // Only top-level activities are kept, so child activities never appear as rows of
            // these sections.
            _allLearningActivityList = _allLearningActivityList.Where(x => x.ParentID == null).ToList();
            var _learningActivityIDObjMap = _allLearningActivityList.ToDictionary(x => x.LearningActivityID, x => x);

            // prepare UserLearningActivity object map
            var _allUserLearningActivityList = BusinessModel.UserLearningActivity.GetUserLearningActivitysByUserID(aUserID);
            var _userLearningActivityObjMap = _allUserLearningActivityList.ToDictionary(x => x.LearningActivityID, x => x);

            var _allUserLearningActivityCatalogList = BusinessModel.UserLearningActivityCatalog.GetUserLearningActivityCatalogsByUserID(aUserID);
            var _userLearningActivityCatalogObjMap = _allUserLearningActivityCatalogList.ToDictionary(x => x.LearningActivityID, x => x);

            // Filter The Activity To Remove
            var _activityIDFilterSet = (HashSet<int>)null;
            if (aActivityIDFilter != null)
            {
                // An exact HashSet<int> is used as given; any other sequence, including a subclass
                // of HashSet<int>, is copied into a new set.
                if (aActivityIDFilter.GetType() == typeof(HashSet<int>))
                {
                    _activityIDFilterSet = (HashSet<int>)aActivityIDFilter;
                }
                else
                {
                    _activityIDFilterSet = new HashSet<int>(aActivityIDFilter);
                }
            }

            var _trackList = new List<BusinessModel.LearningActivityTrack>();
            var _allUserLearningActivityAccessList = new List<BusinessModel.LearningActivityAccess>();
            var _allLearningActivityTrackMapList = new List<BusinessModel.LearningActivityTrackMap>();

            if (aProgramEventID != null)
            {
                // Kiosk Mode
                var _programEventLearningActivityList = BusinessModel.ProgramEventLearningActivity.GetProgramEventLearningActivitysByProgramEventID((int)aProgramEventID);
                // Kiosk mode leaves the track list empty, so rows for these activities can only
                // come from the Ala Carte section below. In event kiosk mode only activities
                // already downloaded get an access record.
                foreach (var _programEventLearningActivity in _programEventLearningActivityList)
                {
                    // Indexes the top-level activity map directly; an event activity that is a
                    // child activity or unknown throws KeyNotFoundException.
                    var _associatedActivity = _learningActivityIDObjMap[_programEventLearningActivity.LearningActivityID];

                    if (aIsEventKioskMode == false || _associatedActivity.IsDownloaded)
                    {
                        var _learningActivityAccessRestriction = new BusinessModel.LearningActivityAccess(aUserID, _programEventLearningActivity.LearningActivityID, null, true, true, false);
                        _allUserLearningActivityAccessList.Add(_learningActivityAccessRestriction);
                    }
                }
            }
            else
            {
                // Normal Mode
                _allUserLearningActivityAccessList = BusinessModel.LearningActivityAccess.GetLearningActivityAccesssByUserID(aUserID);

                // Tracks come only from access records that name one; track membership entries are
                // then limited to those tracks.
                var _userAccessibleTrackIDSet = new HashSet<int>(_allUserLearningActivityAccessList.Where(x => x.LearningActivityTrackID != null).Select(x => (int)x.LearningActivityTrackID));
                _trackList = BusinessModel.LearningActivityTrack.GetLearningActivityTracksByLearningActivityTrackIDs(_userAccessibleTrackIDSet.ToList());
                _allLearningActivityTrackMapList = BusinessModel.LearningActivityTrackMap.GetAllLearningActivityTrackMaps();
                _allLearningActivityTrackMapList = _allLearningActivityTrackMapList.Where(x => _userAccessibleTrackIDSet.Contains(x.LearningActivityTrackID)).ToList();
            }

            // Filter The Activity To Remove
            if (_activityIDFilterSet != null)
            {
                // The filter is applied to access records rather than activities, so a
                // filtered-out activity has no track-less access record and gets no row in the Ala
                // Carte section.
                _allUserLearningActivityAccessList = _allUserLearningActivityAccessList.Where(x => _activityIDFilterSet.Contains(x.LearningActivityID)).ToList();
            }

            // Logic For Access Restriction Lookup Start Here
            // Preparing the lookup map for the userlearningactivityAccess
            // To find the correct restriction between
            // course and course in the according course's track.
            var _learningActivityAccessRestrictionMap = _allUserLearningActivityAccessList.ToDictionary(x => x.UniqueLearningActivityAccessPairKey, x => x);

            var _listOfFavoriteCourse = BusinessModel.FavoriteLearningActivity.GetFavoriteLearningActivitysByUserID(aUserID);
            var _favoritedCourseIDSet = new HashSet<int>(_listOfFavoriteCourse.Where(x => x.DoSyncForDeletion == false).Select(x => x.LearningActivityID));

            var _individualActivityPriceList = BusinessModel.LearningActivityPrice.GetLearningActivityPricesByUserID(aUserID);
            var _individualActivityPriceMap = _individualActivityPriceList.ToDictionary(x => x.LearningActivityID, x => x);

            var _learningActivityTypeList = BusinessModel.LearningActivityType.GetAllLearningActivityTypes();
            var _learningActivityTypeMap = _learningActivityTypeList.ToDictionary(x => x.LearningActivityTypeID, x => x);

            var _listOfExams = BusinessModel.Exam.GetAllExams();
            var _examObjectMap = _listOfExams.ToDictionary(x => x.ExamID, x => x);

            var _allUserExamList = BusinessModel.UserExam.GetUserExamsByUserID(aUserID);
            var _examToUserExamMap = _allUserExamList.ToDictionary(x => x.UserExamID, x => x);

            // Construct the list per according track
            var _activityDataSectionList = new List<ActivitySectionAndListData>();

            foreach (var _activityTrack in _trackList)
            {
                var _currentTrackActivityDataList = new List<ActivityData>();
                // Track members in DisplayOrder, which becomes the row order of that track's
                // section.
                var _trackActivityList = _allLearningActivityTrackMapList.Where(x => x.LearningActivityTrackID == _activityTrack.LearningActivityTrackID).OrderBy(x => x.DisplayOrder).ToList();

                foreach (var _activityTrackAssociationEntry in _trackActivityList)
                {
                    var _trackAccessRestrictionKey = BusinessModel.LearningActivityAccess.GenerateUniqueLearningActivityAccessPairKey(_activityTrackAssociationEntry.LearningActivityID, _activityTrackAssociationEntry.LearningActivityTrackID);
                    var _associatedAccessRestriction = _learningActivityAccessRestrictionMap[_trackAccessRestrictionKey];

                    if (_associatedAccessRestriction != null)
                    {
                        var _activityObj = _learningActivityIDObjMap[_activityTrackAssociationEntry.LearningActivityID];
                        var _userActivityObj = (_userLearningActivityObjMap.ContainsKey(_activityObj.LearningActivityID) == false ? null : _userLearningActivityObjMap[_activityObj.LearningActivityID]);
                        var _userLearningActivityCatalog = (_userLearningActivityCatalogObjMap.ContainsKey(_activityObj.LearningActivityID) == false ? null : _userLearningActivityCatalogObjMap[_activityObj.LearningActivityID]);

                        var _activityData = new ActivitySectionAndListData.ActivityData(_activityObj, aUserID, _userActivityObj, _userLearningActivityCatalog);
                        if (_userLearningActivityCatalog != null)
                        {
                            // Favorite state comes from the catalog entry, so rows without one
                            // stay unfavorited.
                            _activityData.IsFavoriteCourse = _activityData.UserLearningActivityCatalog.IsFavorite;
                        }
                        _activityData.HasAccess = _associatedAccessRestriction.HasAccess;
                        _activityData.DoRequirePurchase = _associatedAccessRestriction.DoRequirePurchase;
                        // A per-user price overrides the list price when present.
                        _activityData.Price = (_individualActivityPriceMap.ContainsKey(_activityObj.LearningActivityID) == true ? _individualActivityPriceMap[_activityObj.LearningActivityID].Price : _activityObj.Price);
                        _activityData.LearningActivityType = _learningActivityTypeMap[_activityObj.LearningActivityTypeID].ActivityType;

                        if (_activityObj.BaseExamID != null)
                        {
                            _activityData.BaseExam = (_examObjectMap.ContainsKey(_activityObj.BaseExamID.Value) == false ? null : _examObjectMap[_activityObj.BaseExamID.Value]);
                        }

                        if (_activityObj.AssessmentExamID != null)
                        {
                            _activityData.AssessmentExam = (_examObjectMap.ContainsKey(_activityObj.AssessmentExamID.Value) == false ? null : _examObjectMap[_activityObj.AssessmentExamID.Value]);
                            _activityData.UserAssessmentExam = (_examToUserExamMap.ContainsKey(_activityObj.AssessmentExamID.Value) == false ? null : _examToUserExamMap[_activityObj.AssessmentExamID.Value]);
                        }

                        _currentTrackActivityDataList.Add(_activityData);
                    }
                }

                var _activityDataSection = new ActivitySectionAndListData();
                _activityDataSection.SectionName = _activityTrack.TrackName;
                _activityDataSection.AssociatedTrack = _activityTrack;
                _activityDataSection.ActivityDataList = _currentTrackActivityDataList;
                // The count is taken before the access rules and the expired-activity filter run.
                _activityDataSection.RecalculateCourseCount();
                _activityDataSectionList.Add(_activityDataSection);
            }

            // Creating ala carte sections
            var _alaCartActivityIDList = new HashSet<int>(_allUserLearningActivityAccessList.Where(x => x.LearningActivityTrackID == null).Select(x => x.LearningActivityID));

            // Ala Carte collects activities the user can reach without a track, ordered by
            // Sequence then Title; it is added only when at least one such access record exists,
            // and holds only top-level activities.
            if (_alaCartActivityIDList.Count > 0)
            {
                var _alaCartLearningActivityList = _allLearningActivityList.Where(x => _alaCartActivityIDList.Contains(x.LearningActivityID)).OrderBy(x => x.Sequence).ThenBy(x => x.Title).ToList();
                var _alaCartActivityDataList = new List<ActivitySectionAndListData.ActivityData>();

                foreach (var _activityObj in _alaCartLearningActivityList)
                {
                    var _trackAccessRestrictionKey = BusinessModel.LearningActivityAccess.GenerateUniqueLearningActivityAccessPairKey(_activityObj.LearningActivityID, null);
                    var _associatedAccessRestriction = _learningActivityAccessRestrictionMap[_trackAccessRestrictionKey];

                    if (_associatedAccessRestriction != null)
                    {
                        var _userActivityObj = (_userLearningActivityObjMap.ContainsKey(_activityObj.LearningActivityID) == false ? null : _userLearningActivityObjMap[_activityObj.LearningActivityID]);
                        var _userLearningActivityCatalog = (_userLearningActivityCatalogObjMap.ContainsKey(_activityObj.LearningActivityID) == false ? null : _userLearningActivityCatalogObjMap[_activityObj.LearningActivityID]);

                        var _activityData = new ActivitySectionAndListData.ActivityData(_activityObj, aUserID, _userActivityObj, _userLearningActivityCatalog);
                        if (_userLearningActivityCatalog != null)
                        {
                            _activityData.IsFavoriteCourse = _activityData.UserLearningActivityCatalog.IsFavorite;
                        }
                        _activityData.HasAccess = _associatedAccessRestriction.HasAccess;
                        _activityData.DoRequirePurchase = _associatedAccessRestriction.DoRequirePurchase;
                        _activityData.Price = (_individualActivityPriceMap.ContainsKey(_activityObj.LearningActivityID) == true ? _individualActivityPriceMap[_activityObj.LearningActivityID].Price : _activityObj.Price);
                        // Unknown type ids become "-" here instead of throwing.
                        _activityData.LearningActivityType = (_learningActivityTypeMap.ContainsKey(_activityObj.LearningActivityTypeID) == true ? _learningActivityTypeMap[_activityObj.LearningActivityTypeID].ActivityType : "-");

                        if (_activityObj.BaseExamID != null)
                        {
                            _activityData.BaseExam = (_examObjectMap.ContainsKey(_activityObj.BaseExamID.Value) == false ? null : _examObjectMap[_activityObj.BaseExamID.Value]);
                        }

                        if (_activityObj.AssessmentExamID != null)
                        {
                            _activityData.AssessmentExam = (_examObjectMap.ContainsKey(_activityObj.AssessmentExamID.Value) == false ? null : _examObjectMap[_activityObj.AssessmentExamID.Value]);
                            _activityData.UserAssessmentExam = (_examToUserExamMap.ContainsKey(_activityObj.AssessmentExamID.Value) == false ? null : _examToUserExamMap[_activityObj.AssessmentExamID.Value]);
                        }

                        _alaCartActivityDataList.Add(_activityData);
                    }
                }

                var _alaCartSection = new ActivitySectionAndListData();
                _alaCartSection.SectionName = "Ala Carte";
                _alaCartSection.AssociatedTrack = null;
                _alaCartSection.ActivityDataList = _alaCartActivityDataList;
                _alaCartSection.RecalculateCourseCount();

                _activityDataSectionList.Add(_alaCartSection);
            }

            // Only track sections can pick up a timed-release schedule here; the Ala Carte section
            // has no track id and gets none.
            var _listOfTimedReleaseSchedule = BusinessModel.TimedReleaseSchedule.GetAllTimedReleaseSchedules();
            var _listOfTimeReleaseItem = new List<BusinessModel.TimedReleaseItem>();
            var _courseTrackTimedScheduleMap = new Dictionary<int, BusinessModel.TimedReleaseSchedule>();
            if (_listOfTimedReleaseSchedule.Count > 0)
            {
                _listOfTimeReleaseItem = BusinessModel.TimedReleaseItem.GetAllTimedReleaseItems();
                _courseTrackTimedScheduleMap = _listOfTimedReleaseSchedule.Where(x => x.LearningActivityTrackID != null).ToDictionary(x => (int)x.LearningActivityTrackID, x => x);
            }

            // Check for learning activity prerequisite
            var _listOfLearningActivityPrerequisite = BusinessModel.LearningActivityPrerequisite.GetAllLearningActivityPrerequisites();
            var _activityIDPrerequisiteMap = _listOfLearningActivityPrerequisite
                                                .GroupBy(x => x.TargetLearningActivityID).Select(y => new { TargetActivityID = y.Key, Prerequisites = y.ToList() })
                                                .ToDictionary(x => x.TargetActivityID, x => x.Prerequisites);

            foreach (var _activityDataSection in _activityDataSectionList)
            {
                // Each section is processed inside its own try, so an exception such as an
                // unhandled schedule type is written to the console and the remaining sections are
                // still processed; rows after the failing one in that section keep the state they
                // had before the checks.
                try
                {
                    BusinessModel.TimedReleaseSchedule _associatedReleaseSchedule = null;
                    List<BusinessModel.TimedReleaseItem> _associatedReleaseItemList = new List<BusinessModel.TimedReleaseItem>();
                    if (_activityDataSection.LearningActivityTrackID != null)
                    {
                        if (_courseTrackTimedScheduleMap.ContainsKey((int)_activityDataSection.LearningActivityTrackID))
                        {
                            _associatedReleaseSchedule = _courseTrackTimedScheduleMap[(int)_activityDataSection.LearningActivityTrackID];
                            _associatedReleaseItemList = _listOfTimeReleaseItem.Where(x => x.TimedReleaseScheduleID == _associatedReleaseSchedule.TimedReleaseScheduleID).ToList();
                        }
                    }

                    _activityDataSection.CalculateActivitySectionAccessAndStatus(_associatedReleaseSchedule, _associatedReleaseItemList, _activityIDPrerequisiteMap);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            // Runs last, so hidden activities have already had access computed; sections emptied
            // by it are kept.
            _activityDataSectionList = FilterExpiredActivityFromNewUser(_activityDataSectionList);

            return _activityDataSectionList;
        }

        /// <summary>
        /// Kiosk wrapper: the event id routes GetActivitySectionList into kiosk mode with no id
        /// filter.
        /// </summary>
        public static List<ActivitySectionAndListData> GetKioskModeActivityList(int aUserID, int aProgramEventID, bool aIsKioskEventMode)
        {
            return GetActivitySectionList(aUserID, aProgramEventID, aIsKioskEventMode);
        }

        /// <summary>
        /// Normal-mode wrapper with no id filter.
        /// </summary>
        public static List<ActivitySectionAndListData> GetStandardModeActivityList(int aUserID)
        {
            return GetActivitySectionList(aUserID, null, false);
        }

        /// <summary>
        /// Picks the activity ids for one catalog view, builds sections through
        /// GetActivitySectionList with that filter, then shapes the result: Recent and Featured are
        /// merged into a single section, Recent keeping started rows by last visit and Featured
        /// following feature sequence; other views drop empty sections and sort rows by catalog
        /// flags and activity order. Unknown catalog types throw.
        /// </summary>
        public static List<ActivitySectionAndListData> GetActivitySectionListByCatalogType(int aUserID, MelviTec.ViewModel.ActivityCourseCatalogViewModel.CourseCatalogType aCourseCatalogType, int? SearchCriteriaOption)
        {
            var _allLearningActivityCatalogList = BusinessModel.UserLearningActivityCatalog.GetUserLearningActivityCatalogsByUserID(aUserID);
            var _learningActivityIDFilterSet = (HashSet<int>)null;
            switch (aCourseCatalogType)
            {
                case MelviTec.ViewModel.ActivityCourseCatalogViewModel.CourseCatalogType.Featured:
                    _learningActivityIDFilterSet = new HashSet<int>(_allLearningActivityCatalogList.Where(x => x.IsFeatured).Select(x => x.LearningActivityID));
                    break;

                case MelviTec.ViewModel.ActivityCourseCatalogViewModel.CourseCatalogType.Favorites:
                    _learningActivityIDFilterSet = new HashSet<int>(_allLearningActivityCatalogList.Where(x => x.IsFavorite).Select(x => x.LearningActivityID));
                    break;

                case MelviTec.ViewModel.ActivityCourseCatalogViewModel.CourseCatalogType.Recommended:
                    _learningActivityIDFilterSet = new HashSet<int>(_allLearningActivityCatalogList.Where(x => x.IsRecommended).Select(x => x.LearningActivityID));
                    break;

                case MelviTec.ViewModel.ActivityCourseCatalogViewModel.CourseCatalogType.Browse:
                    // SearchCriteriaOption is only read for Browse; casting a null value throws
                    // InvalidOperationException.
                    var _activityListFromSearchCriteria = BusinessModel.LearningActivity.GetLearningActivityByBrowseCriteria((int)SearchCriteriaOption);
                    _learningActivityIDFilterSet = new HashSet<int>(_activityListFromSearchCriteria.Select(x => x.LearningActivityID));
                    break;

                case MelviTec.ViewModel.ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses:
                    var _allLearningActivityAccessList = BusinessModel.LearningActivityAccess.GetLearningActivityAccesssByUserID(aUserID);
                    // MyCourses relies on DoShowInMyActivities, which the free-purchase flow in
                    // AccessActivity sets on success.
                    _learningActivityIDFilterSet = new HashSet<int>(_allLearningActivityAccessList.Where(x => x.DoShowInMyActivities).Select(x => x.LearningActivityID));
                    break;

                case MelviTec.ViewModel.ActivityCourseCatalogViewModel.CourseCatalogType.Recent:
                    var _listOfUserLearningActivity = BusinessModel.UserLearningActivity.GetUserLearningActivitysByUserID(aUserID);
                    _learningActivityIDFilterSet = new HashSet<int>(_listOfUserLearningActivity.Select(x => x.LearningActivityID));
                    break;

                default:
                    throw new Exception("Unrecognized Course Catalog Type");
            }

            var _activitySectionList = GetActivitySectionList(aUserID, null, false, _learningActivityIDFilterSet);

            if (aCourseCatalogType == MelviTec.ViewModel.ActivityCourseCatalogViewModel.CourseCatalogType.Recent)
            {
                // Several track or Ala Carte sections are flattened into one "Recent" section with
                // no track and a completed count of 0.
                if (_activitySectionList.Count > 1)
                {
                    // Merge All Into 1 list
                    var _recentActivityListData = new ActivitySectionAndListData();
                    _recentActivityListData.SectionName = "Recent";
                    _recentActivityListData.ActivityDataList = new List<ActivityData>();
                    foreach (var _activitySection in _activitySectionList)
                    {
                        _recentActivityListData.ActivityDataList.AddRange(_activitySection.ActivityDataList);
                    }
                    _activitySectionList.Clear();
                    _activitySectionList.Add(_recentActivityListData);
                }

                if (_activitySectionList.Count == 1)
                {
                    // Keeps only rows with a progress record and sorts them by last visit, newest
                    // first; with zero sections nothing happens.
                    _activitySectionList[0].ActivityDataList = _activitySectionList[0].ActivityDataList.Where(x => x.UserLearningActivityID != null).OrderByDescending(x => x.UserLearningActivity.ActivityLastVisitedTime).ToList();
                }
            }
            else if (aCourseCatalogType == MelviTec.ViewModel.ActivityCourseCatalogViewModel.CourseCatalogType.Featured)
            {
                // Feature order taken from the catalog entries' SequenceInFeatureList.
                var _learningActivityFeatureOrdered = _allLearningActivityCatalogList.Where(x => x.IsFeatured).OrderBy(x => x.SequenceInFeatureList).Select(x => x.LearningActivityID).ToList();
                if (_activitySectionList.Count > 1)
                {
                    // Merge All Into 1 list
                    var _recentActivityListData = new ActivitySectionAndListData();
                    _recentActivityListData.SectionName = "Featured";
                    _recentActivityListData.ActivityDataList = new List<ActivityData>();
                    foreach (var _activitySection in _activitySectionList)
                    {
                        _recentActivityListData.ActivityDataList.AddRange(_activitySection.ActivityDataList);
                    }
                    _activitySectionList.Clear();
                    _activitySectionList.Add(_recentActivityListData);
                }

                if (_activitySectionList.Count > 0)
                {
                    _activitySectionList[0].ActivityDataList = _activitySectionList[0].ActivityDataList.OrderBy(x =>
                    {
                        // Position in the feature order: for the order [12, 5, 9], activity 5
                        // sorts at 1. Ids not featured sort at int.MaxValue, after all featured
                        // ones, and OrderBy keeps their relative order.
                        var _featuredOrder = _learningActivityFeatureOrdered.IndexOf(x.LearningActivityID);
                        if (_featuredOrder < 0)
                        {
                            _featuredOrder = int.MaxValue;
                        }
                        return _featuredOrder;
                    }).ToList();
                }
            }
            else
            {
                // For others catalog types, remove sections that have "empty" list of activities
                _activitySectionList = _activitySectionList.Where(x => x.ActivityDataListCount > 0).ToList();

                // Sort Activity By:
                // - Featured
                // - Recommended
                // - Activity Display Order
                // - Publication Date

                foreach (var _catalogType in _activitySectionList)
                {
                    // Rows without a catalog entry are dropped, which can leave a section empty
                    // even after the empty-section filter above. The rest sort featured first by
                    // SequenceInFeatureList, then recommended first, then activity Sequence, then
                    // newest PublicationDate.
                    _catalogType.ActivityDataList = _catalogType.ActivityDataList.Where(x => x.UserLearningActivityCatalog != null).OrderByDescending(x => x.UserLearningActivityCatalog.IsFeatured).ThenBy(x => x.UserLearningActivityCatalog.SequenceInFeatureList).ThenByDescending(x => x.UserLearningActivityCatalog.IsRecommended).ThenBy(x => x.LearningActivity.Sequence).ThenByDescending(x => x.LearningActivity.PublicationDate).ToList();
                }
            }

            return _activitySectionList;
        }

        /// <summary>
        /// Builds rows for arbitrary activity ids, child activities included, in the order given;
        /// CalculateActivitySectionAccessAndStatus uses it for prerequisites. Access comes from the
        /// track-less access record of the activity or, failing that, of its root activity; with
        /// neither the row is locked with the Locked reason. No access rules or button titles are
        /// computed here.
        /// </summary>
        public static List<ActivitySectionAndListData.ActivityData> GetActivityDataByLearningActivityIDList(List<int> aLearningActivityIDList, int aUserID)
        {
            var _activityDataList = new List<ActivityData>();

            var _listOfLearningActivity = BusinessModel.LearningActivity.GetLearningActivitysByLearningActivityIDList(aLearningActivityIDList);
            var _learningActivityObjMap = _listOfLearningActivity.ToDictionary(x => x.LearningActivityID, x => x);

            var _listOfUserLearningActivity = BusinessModel.UserLearningActivity.GetUserLearningActivitysByUserID(aUserID);
            // Restricts progress records to the requested ids so only they enter the map.
            _listOfUserLearningActivity = _listOfUserLearningActivity.Where(x => aLearningActivityIDList.Contains(x.LearningActivityID)).ToList();
            var _userLearningActivityObjMap = _listOfUserLearningActivity.ToDictionary(x => x.LearningActivityID, x => x);

            var _listOfUserLearningActivityCatalog = BusinessModel.UserLearningActivityCatalog.GetUserLearningActivityCatalogsByUserID(aUserID);
            var _userLearningActivityCatalogObjMap = _listOfUserLearningActivityCatalog.ToDictionary(x => x.LearningActivityID, x => x);

            var _allUserLearningActivityAccessList = BusinessModel.LearningActivityAccess.GetLearningActivityAccesssByUserID(aUserID); // "Normal Mode"
            var _learningActivityAccessRestrictionMap = _allUserLearningActivityAccessList.ToDictionary(x => x.UniqueLearningActivityAccessPairKey, x => x);

            var _individualActivityPriceList = BusinessModel.LearningActivityPrice.GetLearningActivityPricesByUserID(aUserID);
            _individualActivityPriceList = _individualActivityPriceList.Where(x => aLearningActivityIDList.Contains(x.LearningActivityID)).ToList();
            var _individualActivityPriceMap = _individualActivityPriceList.ToDictionary(x => x.LearningActivityID, x => x);

            var _learningActivityTypeList = BusinessModel.LearningActivityType.GetAllLearningActivityTypes();
            var _learningActivityTypeMap = _learningActivityTypeList.ToDictionary(x => x.LearningActivityTypeID, x => x);

            var _listOfExams = BusinessModel.Exam.GetAllExams();
            var _examObjectMap = _listOfExams.ToDictionary(x => x.ExamID, x => x);

            var _allUserExamList = BusinessModel.UserExam.GetUserExamsByUserID(aUserID);
            var _examToUserExamMap = _allUserExamList.ToDictionary(x => x.ExamID, x => x);

            // Maps each activity id to its root activity id, used when a child has no access
            // record of its own.
            var _activityIDToRootActivityIDMap = BusinessModel.LearningActivity.GetLearningActivityIDToRootLearningActivityIDMap();

            // the UserActivity Catalog only shows for course catalog not home, so that also filter not needed, since in the catalog everything ready
            foreach (var _activityID in aLearningActivityIDList)
            {
                var _userLearningActivity = _userLearningActivityObjMap.ContainsKey(_activityID) ? _userLearningActivityObjMap[_activityID] : null;
                var _userLearningActivityCatalog = _userLearningActivityCatalogObjMap.ContainsKey(_activityID) ? _userLearningActivityCatalogObjMap[_activityID] : null;
                // Indexes directly, so an id with no activity record throws KeyNotFoundException.
                var _activityObj = _learningActivityObjMap[_activityID];

                var _accessRestrictionKey = BusinessModel.LearningActivityAccess.GenerateUniqueLearningActivityAccessPairKey(_activityID, null);
                var _associatedAccessRestriction = (BusinessModel.LearningActivityAccess)null;
                if (_learningActivityAccessRestrictionMap.ContainsKey(_accessRestrictionKey))
                {
                    _associatedAccessRestriction = _learningActivityAccessRestrictionMap[_accessRestrictionKey];
                }
                else
                { // when the activity is child (parent id not null), so relly on by the parent (root) id, find it from map
                    // A child activity inherits the access of its root's track-less record; an id
                    // absent from the root map throws KeyNotFoundException.
                    var _rootActivityID = _activityIDToRootActivityIDMap[_activityID];
                    var _rootKeyAccessKey = BusinessModel.LearningActivityAccess.GenerateUniqueLearningActivityAccessPairKey(_rootActivityID, null);
                    _associatedAccessRestriction = (_learningActivityAccessRestrictionMap.ContainsKey(_rootKeyAccessKey) == true ? _learningActivityAccessRestrictionMap[_rootKeyAccessKey] : null);
                }

                var _activityData = new ActivityData(_activityObj, aUserID, _userLearningActivity, _userLearningActivityCatalog);
                if (_userLearningActivityCatalog != null)
                {
                    _activityData.IsFavoriteCourse = _activityData.UserLearningActivityCatalog.IsFavorite;
                }

                if (_associatedAccessRestriction != null)
                {
                    _activityData.HasAccess = _associatedAccessRestriction.HasAccess;
                    _activityData.DoRequirePurchase = _associatedAccessRestriction.DoRequirePurchase;
                    // Cleared so a row taken from an access record never carries a reason.
                    _activityData.AccessRestrictionReason = "";
                }
                else
                {
                    _activityData.HasAccess = false;
                    _activityData.DoRequirePurchase = false;
                    _activityData.AccessRestrictionReason = LanguageManager.LocalizedWord.Locked;
                }

                _activityData.Price = (_individualActivityPriceMap.ContainsKey(_activityID) == true ? _individualActivityPriceMap[_activityID].Price : _activityObj.Price);
                // Finds the activity again in the loaded list and indexes the type map with its
                // type id; an unknown type throws KeyNotFoundException.
                _activityData.LearningActivityType = _learningActivityTypeMap[_listOfLearningActivity.Where(x => x.LearningActivityID == _activityID).FirstOrDefault().LearningActivityTypeID].ActivityType;

                if (_activityObj.BaseExamID != null)
                {
                    _activityData.BaseExam = (_examObjectMap.ContainsKey(_activityObj.BaseExamID.Value) == false ? null : _examObjectMap[_activityObj.BaseExamID.Value]);
                }

                if (_activityObj.AssessmentExamID != null)
                {
                    _activityData.AssessmentExam = (_examObjectMap.ContainsKey(_activityObj.AssessmentExamID.Value) == false ? null : _examObjectMap[_activityObj.AssessmentExamID.Value]);
                    _activityData.UserAssessmentExam = (_examToUserExamMap.ContainsKey(_activityObj.AssessmentExamID.Value) == false ? null : _examToUserExamMap[_activityObj.AssessmentExamID.Value]);
                }

                _activityDataList.Add(_activityData);
            }

            return _activityDataList;
        }

        /// <summary>
        /// Removes retired activities flagged HiddenFromNewUserIfExpired from every section when
        /// the user has no progress record for them; rows with a progress record stay. Ids are
        /// collected across all sections first, then each section's list is replaced by a filtered
        /// copy, and the passed list itself is returned with sections kept even when emptied.
        /// </summary>
        private static List<ActivitySectionAndListData> FilterExpiredActivityFromNewUser(List<ActivitySectionAndListData> activitySectionAndListDataList)
        {
            var _learningActivityListData = BusinessModel.LearningActivity.GetAllLearningActivitys();
            var _learningActivityToHideIDList = new List<int>();
            // Built from the full activity list, so the flag applies to top-level and child
            // activities alike.
            var _filteredExpiredActivityFromNewUser = new HashSet<int>(_learningActivityListData.Where(x => x.IsRetired == true && x.HiddenFromNewUserIfExpired == true).Select(x => x.LearningActivityID));

            foreach (var _activitySectionAndListData in activitySectionAndListDataList)
            {
                _learningActivityToHideIDList.AddRange(_activitySectionAndListData.ActivityDataList.Where(x => _filteredExpiredActivityFromNewUser.Contains(x.LearningActivity.LearningActivityID) && x.UserLearningActivity == null).Select(x => x.LearningActivity.LearningActivityID).ToList());
            }

            foreach(var _activitySectionAndListData in activitySectionAndListDataList)
            {
                var _filteredactivityDataList = _activitySectionAndListData.ActivityDataList.Where(x => _learningActivityToHideIDList.Contains(x.LearningActivity.LearningActivityID) == false).ToList();
                _activitySectionAndListData.ActivityDataList = _filteredactivityDataList;
            }
            return activitySectionAndListDataList;
        }
        #endregion
    }
}
