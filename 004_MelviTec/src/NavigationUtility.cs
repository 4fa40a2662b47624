using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using MelviTec.InterfaceModel;
using MelviTec.ViewModel;

namespace MelviTec
{
    /// <summary>
    /// Navigation utility class to allow auto navigation / call APIs based on context / state
    /// </summary>
    public class NavigationUtility
    {
        /// <summary>
        /// Resolved once when the class is first used, and every static member forwards to this one
        /// instance. INavigationUtility must be registered in the container before any member of
        /// NavigationUtility is touched; otherwise the static initializer throws and the type stays
        /// unusable for the rest of the process.
        /// </summary>
        private static INavigationUtility m_navUtilityInterface = UnityDependencyInjector.Container.Resolve<INavigationUtility>();

        public static void NavigateToLoginScreen(bool aRemoveCurrentControllerFromHistory, bool aSetAsRoot)
        {
            m_navUtilityInterface.NavigateToLoginScreen(aRemoveCurrentControllerFromHistory, aSetAsRoot);
        }

        public static void PresentSSOLoginScreen()
        {
            m_navUtilityInterface.PresentSSOLoginScreen();
        }

        /// <summary>
        /// Simple enum to return whether we should go to track list / course list on login successful
        /// </summary>
        public enum HomeScreenType
        {
            TrackList,
            ActivityList,
            CourseCatalog
        }

        /// <summary>
        /// Platform specific navigation implementation
        /// </summary>
        public interface INavigationUtility
        {
            void DismissCurrentController(bool aAnimated, Action aCompletionHandler);
            void LoadFlyoutMenuNavigationElements(User aUser);
            void Logout();
            void NavigateToActivityChildListView(int aUserID, ActivitySectionAndListData.ActivityData aParentActivityData);
            void NavigateToActivityCourseCatalogScreen(User aUser, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityCourseListScreen(User aUser, ActivityCourseCatalogViewModel.CourseCatalogType aCatalogType, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityCourseListScreen(User aUser, int SearchCriteriaOptionID, ActivityCourseCatalogViewModel.CourseCatalogType aCatalogType, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityCourseListScreen(User aUser, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityDetailScreen(UserLearningActivity aUserLearningActivity, bool aNavigateToExistingControllerInstance = false);
            void NavigateToActivityDocumentDetailScreen(LearningActivityAsset AssetToDisplay, UserLearningActivity ManagedUserLearningActivity, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityDocumentListScreen(LearningActivity aTargetActivity, User aUser, ActivityDocumentListViewModel.ContentType aContentType, bool aIsAnimated, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityDocumentListScreen(LearningActivity aTargetActivity, User aUser, int? aTargetModuleID, int? aTargetModuleSectionID, ActivityDocumentListViewModel.ContentType aContentType, bool aIsAnimated, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityDownloadedAssetListView();
            void NavigateToActivityDownloadScreen(LearningActivity aLearningActivity, bool aDoStreamAssets, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityExamSubmissionScreen(UserExam _associatedUserExam, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityLegalInfoScreen(UserLearningActivity aTargetUserActivity, bool aIsAnimated, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityListScreen(User aUser, int? aLearningActivityTrackID, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityTrackSelectionScreen(User aUser, bool aRemoveCurrentControllerFromHistory);
            void NavigateToAssessmentActivityDetailScreen(UserLearningActivity aUserLearningActivity, bool aNavigateToExistingControllerInstance = false);
            void NavigateToAssignmentScreen(UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null);
            void NavigateToBrowseCourseCriteriaView(User User, bool aRemoveCurrentControllerFromHistory);
            void NavigateToBrowseCourseCriteriaView(User User, int SearchCriteria, bool aRemoveCurrentControllerFromHistory);
            void NavigateToContactUsView(bool aRemoveCurrentControllerFromHistory);
            void NavigateToCreditRequestView(UserLearningActivity aUserLearningActivity);
            void NavigateToCreditRequestView(UserExam aUserExam);
            void NavigateToDebugLogFileView(bool aRemoveCurrentControllerFromHistory);
            void NavigateToDeveloperToolsView(bool aRemoveCurrentControllerFromHistory);
            void NavigateToEvaluationIntroScreen(UserLearningActivity aTargetUserActivity, bool aAnimated, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null);
            void NavigateToEvaluationIntroScreen(UserExam aUserExam, bool aAnimated, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null);
            void NavigateToEvaluationScreen(UserLearningActivity aTargetUserActivity, bool aAnimated, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null);
            void NavigateToEvaluationScreen(UserExam aUserExam, bool aAnimated, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null);
            void NavigateToExamAssetListView(bool aRemoveCurrentControllerFromHistory);
            void NavigateToExamDetailView(int SelectedExamID, bool aRemoveCurrentControllerFromHistory, bool aNavigateToExistingControllerInstance = false);
            void NavigateToExamQuestionDetail_iPhoneScreen(ExamQuestionDetailViewModel aViewModel, bool? aRemoveCurrentControllerFromHistory = false);
            void NavigateToExamQuestionList_iPhoneScreen(UserExam aUserExam, UserExamQuiz aUserQuiz, Category aCategoryFilter = null, bool? aRemoveCurrentControllerFromHistory = false);
            void NavigateToGenerateNewExamView(Exam aExam, bool aDoStreamAssets, bool aOpenDownloadScreen, LearningActivity aLearningActivity, User aUser, bool aGenerateMissingExamOnly = false);
            void NavigateToImageAssetView(LearningActivityAsset aSelectedData, User aUser, bool aRemoveCurrentControllerFromHistory);
            void NavigateToImageModalView(int aDisplayIndex, List<KeyValuePair<string, string>> aImageRelativePathAndTitlePairList, bool aRemoveCurrentControllerFromHistory);
            void NavigateToImageModalView(LearningActivityAsset aSelectedData, UserLearningActivity aManagedUserLearningActivity, bool aRemoveCurrentControllerFromHistory);
            void NavigateToIntroductionView(bool aRemoveCurrentControllerFromHistory);
            void NavigateToLearningActivityOverviewScreen(UserLearningActivity aTargetUserActivity);
            void NavigateToKioskSettingView(ProgramEvent aProgramEvent, bool aRemoveCurrentControllerFromHistory);
            void NavigateToLoginScreen(bool aRemoveCurrentControllerFromHistory, bool aSetAsRoot);
            void PresentSSOLoginScreen();
            void NavigateToMinimumScoreWarningScreen(UserExam aUserExam, Exam aExam);
            void NavigateToModuleListView(UserLearningActivity aUserLearningActivity, LearningActivityModule aLearningActivityModule, bool aRemoveCurrentControllerFromHistory);
            void NavigateToPDFWebView(LearningActivityAsset aSelectedData, User aUser, bool aRemoveCurrentControllerFromHistory);
            void NavigateToPurchaseWebView(User aUser, LearningActivity aLearningActivity, bool aRemoveCurrentControllerFromHistory);
            void NavigateToQuestionSplitScreen(UserExam aUserExam, UserExamQuiz aUserQuiz, Category aCategoryFilter = null, int? aSelectedUserQuestionID = default(int?), bool? isAssessment = false, bool? aRemoveCurrentControllerFromHistory = false);
            void NavigateToReportView(UserExam aUserExam);
            void NavigateToSettingScreen(bool aRemoveCurrentControllerFromHistory);
            void NavigateToSupportScreen(bool aRemoveCurrentControllerFromHistory);
            void NavigateToVideoModalView(LearningActivityAsset aSelectedData, UserLearningActivity aManagedUserLearningActivity, bool aRemoveCurrentControllerFromHistory);
            void NavigateToVideoModalView(string aVideoPath);
            void PresentSCORMViewerScreen(UserLearningActivity aUserLearningActivity, SCORMModule aScormModule);
            void NavigateToActivityCourseListFilterView(List<ActivitySectionAndListData> aActivitySectionAndListData, bool aRemoveCurrentControllerFromHistory);
            void NavigateToActivityCourseListFilterView(List<ActivitySectionAndListData> aActivitySectionAndListData, CourseCatalogFilterType aFilterType, int aRequestCode, bool aRemoveCurrentControllerFromHistory);
            void NavigateToGenericWebView(string aTitle, string aWebUrl, bool aDoSupportCloseFromJavascript);
            void PerformErrorHandlingNavigation();
            void NavigateToCreateQuizView(int aExamID);
            void NavigateToUserExamQuizList(int aUserExamID, bool aRemoveCurrentControllerFromHistory);
            void OpenBrowser(string aWebUrl);
            void NavigateToPrerequisiteDetailView(LearningActivity aTargetLearningActivity, int aUserID, bool aRemoveCurrentControllerFromHistory);
            void NavigateToUpdateUserDataView(User aUser, string aInterceptUpdateUserDataURL, bool aRemoveCurrentControllerFromHistory, bool afterLogin = true);
            void DismissQuestionScreen();
            void NavigateToDownloadableAssetDetailView(LearningActivityAsset aSelectedAsset, UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory);
            void NavigateToErrorView();
            void NavigateToReleaseQuestionFromPushNotification(UserLearningActivity aUserLearningActivity, UserExam aUserExam, int aSelectedUserQuestionID);
            void NavigateToActivityDownloadViewWithSelectedQuestion(LearningActivity aLearningActivity, bool aDoStreamAssets, int? aSelectedUserQuestionMainSystemID, UserExam aUserExam = null);
            void NavigateToHomeScreen();
            void NavigateToTimeReleaseExamDownloadView(int aUserExamMainSystemID, int aSelectedUserQuestionMainSystemID, Exam aExam = null, UserExam aUserExam = null);
            void NavigateToMessageAppModalView(bool aDisplayAllUnreadMessage);
            void NavigateToMessageAppModalView(MobileAppMessage aSelectedMobileAppMessage);
        }

        /// <summary>
        /// Navigate to the activity list screen for the given user
        /// </summary>
        /// <param name="aUser">User login object</param>
        /// <param name="aLearningActivityTrackID">Track ID to filter courses by (pass null to use no filter)</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityListScreen(User aUser, int? aLearningActivityTrackID, bool aRemoveCurrentControllerFromHistory = false)
        {
            m_navUtilityInterface.NavigateToActivityListScreen(aUser, aLearningActivityTrackID, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the learning activity track selection screen
        /// </summary>
        /// <param name="aUser">User login object</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityTrackSelectionScreen(User aUser, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToActivityTrackSelectionScreen(aUser, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the learning activity course catalog screen
        /// </summary>
        /// <param name="aUser">User login object</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityCourseCatalogScreen(User aUser, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToActivityCourseCatalogScreen(aUser, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the learning activity course list screen
        /// </summary>
        /// <param name="aUser">User login object</param>
      	/// <param name="aCatalogType">Course Catalog type</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityCourseListScreen(User aUser, ActivityCourseCatalogViewModel.CourseCatalogType aCatalogType, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToActivityCourseListScreen(aUser, aCatalogType, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates user to Course List depend on available search by options
        /// </summary>
        /// <param name="aUser"></param>
        /// <param name="aRemoveCurrentControllerFromHistor"></param>
        public static void NavigateToActivityCourseListScreen(User aUser, bool aRemoveCurrentControllerFromHistor)
        {
            m_navUtilityInterface.NavigateToActivityCourseListScreen(aUser, aRemoveCurrentControllerFromHistor);
        }


        /// <summary>
        /// Get whether the given user should go to the track list on his home screen or straight to the activity list on his home screen
        /// </summary>
        /// <param name="aUser">End user to examine</param>
        /// <returns>User's pre-defined home screen type</returns>
        public static HomeScreenType GetUserHomeScreenType(User aUser)
        {
            List<LearningActivityAccess> accessTypes = LearningActivityAccess.GetLearningActivityAccesssByUserID(aUser.UserID);
            // Counts distinct non-null track IDs across the user's access rows. For example, rows
            // with track IDs 3, 3, 7 and one null give a count of 2, and hasNoneTrack is true.
            int uniqueAccessTrackCount = accessTypes.Where(x => x.LearningActivityTrackID != null).Select(x => x.LearningActivityTrackID.Value).Distinct().Count();
            bool hasNoneTrack = accessTypes.Where(x => x.LearningActivityTrackID == null).Any();
            // True for two or more distinct tracks, or for one track plus at least one untracked
            // access. With tracks {3} and a null row it is true. With tracks {3} alone, or no rows
            // at all, it is false.
            bool moreThanOneTrackOrOneTrackAndNonTrack = uniqueAccessTrackCount > 1 || (uniqueAccessTrackCount == 1 && hasNoneTrack);

            // When the course catalog is enabled, it wins regardless of the track counts computed
            // above.
            if (!AppConfig.DoCourseCatalog)
            {
                if(moreThanOneTrackOrOneTrackAndNonTrack)
                    return HomeScreenType.TrackList;
                else
                    return HomeScreenType.ActivityList;
            }
            // Reached only when DoCourseCatalog is true.
            return HomeScreenType.CourseCatalog;
        }

        /// <summary>
        /// Navigate to the user's 'Home screen' i.e. the screen directly after login
        /// </summary>
        /// <param name="aUser">User for which the login was executed</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToUserHomeScreen(User aUser, bool aRemoveCurrentControllerFromHistory)
        {
            // The default branch can only be reached if HomeScreenType gains a value that is not
            // handled here.
            switch (GetUserHomeScreenType(aUser))
            {
                case HomeScreenType.TrackList:
                    NavigateToActivityTrackSelectionScreen(aUser, aRemoveCurrentControllerFromHistory);
                    break;
                case HomeScreenType.ActivityList:
                    // A null track ID means the activity list is not filtered by track.
                    NavigateToActivityListScreen(aUser, null, aRemoveCurrentControllerFromHistory);
                    break;
                case HomeScreenType.CourseCatalog:
                    NavigateToActivityCourseCatalogScreen(aUser, aRemoveCurrentControllerFromHistory);
                    break;
                default:
                    throw new Exception("Unrecognized home screen type");
            }
        }

        /// <summary>
        /// Navigates the user to the given activity part
        /// </summary>
        /// <param name="aUserLearningActivity">Target user activity to navigate to</param>
        /// <param name="aActivityPartDetail">Target activity part to navigate to</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Remove controller from navigation history?</param>
        public static void NavigateToLearningActivityPart(UserLearningActivity aUserLearningActivity, ActivityPartDetailListData aActivityPartDetail, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null)
        {
            // Execute navigation based on part type
            switch (aActivityPartDetail.PartType)
            {
                case LearningActivity.ActivityPart.Overview:
                    NavigateToActivityOverview(aUserLearningActivity, aRemoveCurrentControllerFromHistory, aControllerContext);
                    break;

                case LearningActivity.ActivityPart.PreExam:
                    NavigateToPreExam(aUserLearningActivity, aRemoveCurrentControllerFromHistory);
                    break;

                case LearningActivity.ActivityPart.LearningContent:
                    {
                        // Activities with modules open the module list with no preselected module,
                        // whatever the content flag says.
                        if (aActivityPartDetail.ParentActivity.HasModules)
                        {
                            NavigateToModuleListView(aUserLearningActivity, null, false);
                        }
                        else
                        {
                            NavigateToLearningContent(aUserLearningActivity, aRemoveCurrentControllerFromHistory, aControllerContext);
                        }
                        break;
                    }

                case LearningActivity.ActivityPart.PostExam:
                    NavigateToPostExam(aUserLearningActivity, aRemoveCurrentControllerFromHistory, aControllerContext);
                    break;

                case LearningActivity.ActivityPart.AssessmentExam:
                    NavigateToAssessmentExam(aUserLearningActivity, aRemoveCurrentControllerFromHistory);
                    break;

                case LearningActivity.ActivityPart.Assignment:
                    NavigateToAssignmentScreen(aUserLearningActivity, aRemoveCurrentControllerFromHistory, aControllerContext);
                    break;

                case LearningActivity.ActivityPart.BonusContent:
                    NavigateToBonusContent(aUserLearningActivity, aRemoveCurrentControllerFromHistory, aControllerContext);
                    break;

                case LearningActivity.ActivityPart.Evaluation:
                    {
                        // Completeness rules: an activity that is not completed counts as an
                        // incomplete evaluation. A completed activity whose status is not Complete
                        // counts as complete. A Complete status counts as incomplete only while
                        // required evaluation questions are still unanswered, for example 2
                        // unanswered gives incomplete and 0 gives complete.
                        bool evaluationIsComplete = true;
                        if (aUserLearningActivity.IsActivityCompleted)
                        {
                            if (aUserLearningActivity.UserLearningActivityStatusID == (int)BusinessModel.UserLearningActivity.UserLearningActivityStatus.Complete)
                            {
                                if (EvaluationResponse.GetUnansweredActivityRequiredEvaluationQuestionCount(aUserLearningActivity.LearningActivityID, aUserLearningActivity.UserID) > 0)
                                {
                                    evaluationIsComplete = false;
                                }
                                else
                                {
                                    evaluationIsComplete = true;
                                }
                            }
                            else
                            {
                                evaluationIsComplete = true;
                            }
                        }
                        else
                        {
                            evaluationIsComplete = false;
                        }

                        // A complete evaluation only shows a dialog and never navigates.
                        if (evaluationIsComplete)
                        {
                            DialogUtility.ShowAlertDialog("Evaluation Completed", "You have completed this evaluation", "Ok");
                        }
                        else
                        {
                            // Goes through the public intro method, which re-checks completeness
                            // and also checks for unsubmitted responses.
                            NavigateToEvaluationIntroScreen(aUserLearningActivity, true, aRemoveCurrentControllerFromHistory, aControllerContext);
                        }
                        break;
                    }
                case LearningActivity.ActivityPart.ChildActivity:
                    {
                        // The navigation for a child activity is decided by the child's own data,
                        // not here.
                        aActivityPartDetail.PartChildActivityData.AccessActivity();
                        break;
                    }
                case LearningActivity.ActivityPart.ChildActivityPrerequisite:
                    {
                        // A prerequisite entry opens the prerequisite detail for the child
                        // activity, keyed by the parent's user.
                        NavigateToPrerequisiteDetailView(aActivityPartDetail.PartChildActivityData.LearningActivity, aUserLearningActivity.UserID, aRemoveCurrentControllerFromHistory);
                        break;
                    }

                default:
                    // Any part type not listed above is rejected with an exception.
                    throw new Exception("Unhandled ActivityPart");
            }

        }

        /// <summary>
        /// Navigates the user to the assessment exam associated with the given user learning activity
        /// </summary>
        /// <param name="aUserLearningActivity">Target user activity to navigate to</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Remove controller from navigation history?</param>
        private static void NavigateToAssessmentExam(UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null)
        {
            // Precondition: the activity must have an AssessmentExamID. Calling .Value on a null
            // ID throws InvalidOperationException.
            var learningActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);
            Exam associatedExam = Exam.GetExamByExamID(learningActivity.AssessmentExamID.Value);
            // Assumes a user exam already exists, since it is read without a null check.
            UserExam associatedUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(aUserLearningActivity.UserID, learningActivity.AssessmentExamID.Value);

            // Only a completed, unsubmitted exam goes to submission. Not-started, in-progress and
            // already-submitted exams all reopen the question screen.
            if (associatedUserExam.IsCompleted && !associatedUserExam.IsSubmitted)
            {
                // Jump directly to the submission screen
                m_navUtilityInterface.NavigateToActivityExamSubmissionScreen(associatedUserExam, aRemoveCurrentControllerFromHistory);
            }
            else
                NavigateToExamQuestionScreen(associatedUserExam, null, null, default(int?), false, false);
        }

        /// <summary>
        /// Navigates the user to the learning activity overview screen for the given user learning activity
        /// </summary>
        /// <param name="aUserLearningActivity">Target user learning activity to display overview for</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        private static void NavigateToActivityOverview(UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null)
        {
            m_navUtilityInterface.NavigateToLearningActivityOverviewScreen(aUserLearningActivity);
        }

        /// <summary>
        /// Navigates the user to the pre exam system attached to the given user learning activity
        /// </summary>
        /// <param name="aUserLearningActivity">Target user activity to navigate to</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Remove controller from navigation history?</param>
        private static void NavigateToPreExam(UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory)
        {
            var learningActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);
            // Precondition: PreExamID must be set, or .Value throws.
            Exam preExam = Exam.GetExamByExamID(learningActivity.PreExamID.Value);
            UserExam associatedUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(aUserLearningActivity.UserID, learningActivity.PreExamID.Value);

            // Submission is checked before the start time is stamped, so opening an already
            // submitted pre exam never records a start.
            if (associatedUserExam.IsSubmitted)
            {
                DialogUtility.ShowAlertDialog("Already Submitted", string.Format("You have submitted the {0} and no further action is available", "Pre-Test"), "Ok");
            }
            else
            {
                // The start time is written only on the first entry and is never overwritten by
                // later visits.
                if (aUserLearningActivity.PreExamStartTime == null)
                {
                    aUserLearningActivity.PreExamStartTime = DateTime.UtcNow;
                    aUserLearningActivity.DoSync = true;
                    aUserLearningActivity.Save();
                    // Flagged for sync only after the local save, and only when the start time
                    // actually changed.
                    ThreadSafeSyncMarker.UserActivity.SetRequireSync(aUserLearningActivity.UserLearningActivityID);
                }

                // The exam is submitted-false here, so a completed exam can only still be awaiting
                // submission.
                if (associatedUserExam.IsCompleted) //Is completed, but not submitted - so go to submission view
                {
                    NavigateToActivityExamSubmissionScreen(associatedUserExam, aRemoveCurrentControllerFromHistory);
                }
                else
                {
                    // Phone and tablet routing, and marking the exam started, happen inside
                    // NavigateToExamQuestionScreen.
                    NavigateToExamQuestionScreen(associatedUserExam, null, null, default(int?), false, false);
                }
            }
        }

        /// <summary>
        /// Navigates the user to the learning content section of the given user activity
        /// </summary>
        /// <param name="aUserLearningActivity">Target activity to navigate to</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Remove controller from navigation history?</param>
        private static void NavigateToLearningContent(UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null)
        {
            // The learning start time is stamped once, on the first open of the content.
            if (aUserLearningActivity.LearningStartTime == null)
            {
                aUserLearningActivity.LearningStartTime = DateTime.UtcNow;
                aUserLearningActivity.DoSync = true;
                aUserLearningActivity.Save(); 
                ThreadSafeSyncMarker.UserActivity.SetRequireSync(aUserLearningActivity.UserLearningActivityID);
            }

            LearningActivity activityToDisplay = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);

            User user = User.GetUserByUserID(aUserLearningActivity.UserID);
            // Always opens the LearningContent list with animation.
            m_navUtilityInterface.NavigateToActivityDocumentListScreen(activityToDisplay, user, ActivityDocumentListViewModel.ContentType.LearningContent, true, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the post exam section of the given user learning activity
        /// </summary>
        /// <param name="aUserLearningActivity">Target user learning activity to navigate to</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Remove controller from navigation history?</param>
        private static void NavigateToPostExam(UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null)
        {
            var learningActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);
            // Precondition: PostExamID must be set, or .Value throws.
            Exam postExam = Exam.GetExamByExamID(learningActivity.PostExamID.Value);
            UserExam associatedUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(aUserLearningActivity.UserID, learningActivity.PostExamID.Value);

            // Unlike the pre exam, the start time is stamped before any submitted check, so any
            // entry records it once.
            if (aUserLearningActivity.PostExamStartTime == null)
            {
                aUserLearningActivity.PostExamStartTime = DateTime.UtcNow;
                aUserLearningActivity.DoSync = true;
                aUserLearningActivity.Save();
                ThreadSafeSyncMarker.UserActivity.SetRequireSync(aUserLearningActivity.UserLearningActivityID);
            }

            // A submitted post exam is not blocked here and reopens the question screen.
            if (associatedUserExam.IsCompleted && !associatedUserExam.IsSubmitted)
            {
                //Is completed, but not submitted - so go to submission view
                NavigateToActivityExamSubmissionScreen(associatedUserExam, aRemoveCurrentControllerFromHistory);
            }
            else
            {
                NavigateToExamQuestionScreen(associatedUserExam, null, null, default(int?), false, false);
            }
        }


        /// <summary>
        /// Navigates the user to the assignment screen for the given user activity
        /// </summary>
        /// <param name="aUserLearningActivity">User learning activity to search for assignment using</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        private static void NavigateToAssignmentScreen(UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null)
        {
            m_navUtilityInterface.NavigateToAssignmentScreen(aUserLearningActivity, aRemoveCurrentControllerFromHistory, aControllerContext);
        }


        /// <summary>
        /// Navigates the user to the bonus content section of the given user activity
        /// </summary>
        /// <param name="aUserLearningActivity">Target activity to navigate to</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Remove controller from navigation history?</param>
        private static void NavigateToBonusContent(UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory, object aControllerContext = null)
        {
            LearningActivity activityToDisplay = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);
            User user = User.GetUserByUserID(aUserLearningActivity.UserID);
            // Same as learning content, but with no start time recorded.
            m_navUtilityInterface.NavigateToActivityDocumentListScreen(activityToDisplay, user, ActivityDocumentListViewModel.ContentType.BonusContent, true, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the login screen
        /// </summary>
        /// <param name="aDoRevokeServiceAuth">Flag whether to also run the OAuth token revokation web service call</param>
        public static void Logout(bool aDoRevokeServiceAuth)
        {
            //Clear cache and logout of system
            AppSession.ClearSession();
            // The session and the stored login name are cleared before the platform logout runs,
            // so the screens it shows no longer see the old user.
            AppSettings.LoggedInLoginName = null;
            m_navUtilityInterface.Logout();

            // Revocation is attempted only when asked for and when a token is stored.
            if (aDoRevokeServiceAuth && !string.IsNullOrEmpty(AppSettings.ServiceAccessToken))
            {
                //If we need to revoke service access as well, run it in a new task so its non-blocking
                Task.Run(async () =>
                {
                    // Pending sync data is pushed first, and the token is revoked only when the
                    // push reports success.
                    bool didPush = await SyncManager.PushAllDoSyncData();

                    if (didPush)
                    {
                        await AuthManager.RevokeToken();
                    }
                    else
                    {
                        // When the push fails, revocation is skipped and the token is left in
                        // place.
                        AppLogger.Info("Cancelling token revoke as we cant push sync data");
                    }
                });
            }
        }

        /// <summary>
        /// Navigates the user to the activity asset download screen
        /// </summary>
        /// <param name="aLearningActivity">Target activity to show download screen for</param>
        /// <param name="aDoStreamAssets">Stream assets after a download check?</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityDownloadScreen(LearningActivity aLearningActivity, bool aDoStreamAssets, bool aRemoveCurrentControllerFromHistory = false)
        {
            m_navUtilityInterface.NavigateToActivityDownloadScreen(aLearningActivity, aDoStreamAssets, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the legal information screen
        /// </summary>
        /// <param name="aTargetUserActivity">Target user activity to display legal info for</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityLegalInfoScreen(UserLearningActivity aTargetUserActivity, bool aIsAnimated, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToActivityLegalInfoScreen(aTargetUserActivity, aIsAnimated, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the exam summary screen for the given user exam
        /// </summary>
        /// <param name="_associatedUserExam">Target user exam to navigate to</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityExamSubmissionScreen(UserExam _associatedUserExam, bool aRemoveCurrentControllerFromHistory)
        {
            // If the exam is the assessment exam of some activity, the assessment detail screen is
            // shown instead of the plain submission screen.
            LearningActivity learningActivity = LearningActivity.GetFirstLearningActivityByAssessmentExamID(_associatedUserExam.ExamID);

            if (learningActivity != null)
            {
                var userLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(_associatedUserExam.UserID, learningActivity.LearningActivityID);
                // Assumes the user has a learning activity record for that activity.
                m_navUtilityInterface.NavigateToAssessmentActivityDetailScreen(userLearningActivity, aRemoveCurrentControllerFromHistory);
            }
            else
            {
                m_navUtilityInterface.NavigateToActivityExamSubmissionScreen(_associatedUserExam, aRemoveCurrentControllerFromHistory);
            }
        }

        /// <summary>
        /// Navigates the user to the exam question screen for the given user exam
        /// </summary>
        /// <param name="aUserExam">Target user exam to navigate to question screen for</param>
        /// <param name="aUserQuiz">(Optional): UserQuiz used for quiz exam type. If null non-quiz flow is used</param>
        /// <param name="aCategoryFilter">(Optional): Category to filter questions by</param>
        /// <param name="aSelectedUserQuestionID">(Optional): Question to select by default</param>
        
        public static void NavigateToExamQuestionScreen(UserExam aUserExam, UserExamQuiz aUserQuiz, Category aCategoryFilter = null, int? aSelectedUserQuestionID = default(int?), bool? isAssessment = false, bool? aRemoveCurrentControllerFromHistory = false)
        {
            // The exam or quiz is marked started before navigation, so it stays marked even if
            // navigation then throws.
            if (aUserQuiz != null)
                aUserQuiz.MarkUserExamQuizStarted();
            else
                aUserExam.MarkUserExamAsStarted();

            // Phones use separate list and detail screens. Other idioms use a split screen that
            // receives the selected question and assessment flag directly.
            if (Utility.GetUserInterfaceIdiomIsPhone())
            { 
                //Deep link to specific question detail via push notification?
                if (aSelectedUserQuestionID != null)
                {
                    // avoid messing the previous Quiz code, set aSelectedUserQuestionList to false, it searches a Question by UserQestionID not by UserQestion.
                    ExamQuestionListViewModel exam = new ExamQuestionListViewModel(aUserExam, aUserQuiz, aCategoryFilter, QuestionListFilterType.AllQuestions, aSelectedUserQuestionID, false);
                    ExamQuestionDetailViewModel viewModel = new ExamQuestionDetailViewModel(exam);
                    NavigateToExamQuestionDetail_iPhoneScreen(viewModel, aRemoveCurrentControllerFromHistory);
                }
                else
                {
                    // isAssessment is not passed on the phone list path.
                    m_navUtilityInterface.NavigateToExamQuestionList_iPhoneScreen(aUserExam, aUserQuiz, aCategoryFilter, aRemoveCurrentControllerFromHistory);
                }
            }
            else
            {
                m_navUtilityInterface.NavigateToQuestionSplitScreen(aUserExam, aUserQuiz, aCategoryFilter, aSelectedUserQuestionID, isAssessment, aRemoveCurrentControllerFromHistory);
            }
        }

        /// <summary>
        /// Navigate to iPhone specific exam question detail view
        /// </summary>
        /// <param name="aViewModel"></param>
        /// <param name="aRemoveCurrentControllerFromHistory"></param>
        public static void NavigateToExamQuestionDetail_iPhoneScreen(ExamQuestionDetailViewModel aViewModel, bool? aRemoveCurrentControllerFromHistory = false)
        {
            // Guards against being called on a non-phone idiom. This throws instead of falling
            // back to another screen.
            if (Utility.GetUserInterfaceIdiomIsPhone())
            {
                m_navUtilityInterface.NavigateToExamQuestionDetail_iPhoneScreen(aViewModel, aRemoveCurrentControllerFromHistory);
            }
            else
            {
                throw new Exception("Cannot navigate to iPhone specific screen from iPad");
            }
        }

        /// <summary>
        /// Navigates the user to the minimum score warning screen
        /// </summary>
        /// <param name="aUserExam">User Exam attached to the warning</param>
        /// <param name="aExam">Exam attached to the warning</param>
        public static void NavigateToMinimumScoreWarningScreen(UserExam aUserExam, Exam aExam)
        {
            m_navUtilityInterface.NavigateToMinimumScoreWarningScreen(aUserExam, aExam);
        }

        /// <summary> 
        /// Navigates the user to the document screen
        /// </summary>
        /// <param name="aTargetActivity">Target activity to navigate to</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Remove controller from navigation history?</param>
        public static void NavigateToActivityDocumentListScreen(LearningActivity aTargetActivity, User aUser, ActivityDocumentListViewModel.ContentType aContentType, bool aIsAnimated, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToActivityDocumentListScreen(aTargetActivity, aUser, aContentType, aIsAnimated, aRemoveCurrentControllerFromHistory);
        }

        /// <summary> 
        /// Navigates the user to the document screen
        /// </summary>
        /// <param name="aTargetActivity">Target activity to navigate to</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Remove controller from navigation history?</param>
        public static void NavigateToActivityDocumentListScreen(LearningActivity aTargetActivity, User aUser, int? aTargetModuleID, int? aTargetModuleSectionID, ActivityDocumentListViewModel.ContentType aContentType, bool aIsAnimated, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToActivityDocumentListScreen(aTargetActivity, aUser, aTargetModuleID, aTargetModuleSectionID, aContentType, aIsAnimated, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to the activity detail screen for the given activity and user attached to the given event
        /// </summary>
        /// <param name="aUserLearningActivity">User activity being attempted</param>
        /// <param name="aLearningActivity">[Optional] If specified then the learning activity for which the activity is based off generated earlier before</param>
        public static void NavigateToActivityDetailScreen(UserLearningActivity aUserLearningActivity, LearningActivity aLearningActivity = null, bool aNavigateToExistingControllerInstance = false)
        {
            //Get Activity
            if (aLearningActivity == null)
                aLearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);

            //If activity type is Assessment, NavigateToActivityAssessmentExamPart
            //Override the activity type when we're attempting a non-admin-defined exam, as the exam type then overrides the activity type
            //(As the admin has no control over that exam type)
            if (aLearningActivity.LearningActivityTypeID == (int)LearningActivity.LearningActivityType.Assessment)
                m_navUtilityInterface.NavigateToAssessmentActivityDetailScreen(aUserLearningActivity, aNavigateToExistingControllerInstance);
            else
                m_navUtilityInterface.NavigateToActivityDetailScreen(aUserLearningActivity, aNavigateToExistingControllerInstance);
        }

        /// <summary>
        /// Navigate to the home screen of the logged in user
        /// </summary>
        public static void NavigateToLoggedInUserHomeScreen(User aUser)
        {
            // Same track counting as GetUserHomeScreenType. For example, tracks {3, 7} give 2
            // distinct tracks, which leads to track selection. Unlike that method, this one also
            // checks the application mode and loads the flyout menu.
            List<LearningActivityAccess> accessTypes = LearningActivityAccess.GetLearningActivityAccesssByUserID(aUser.UserID);
            int uniqueAccessTrackCount = accessTypes.Where(x => x.LearningActivityTrackID != null).Select(x => x.LearningActivityTrackID.Value).Distinct().Count();
            bool hasNoneTrack = accessTypes.Where(x => x.LearningActivityTrackID == null).Any();
            bool moreThanOneTrackOrOneTrackAndNonTrack = uniqueAccessTrackCount > 1 || (uniqueAccessTrackCount == 1 && hasNoneTrack);

            // Only the online learning modes are supported here. Any other mode throws before any
            // navigation or menu loading happens.
            if(AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearning || AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
            {
                if (!AppConfig.DoCourseCatalog)
                {
                    if (moreThanOneTrackOrOneTrackAndNonTrack)
                    {
                        AppLogger.Info("Open Track Selection Screen");
                        // The flyout menu is not loaded on this path, unlike the two paths below.
                        NavigateToActivityTrackSelectionScreen(aUser, true);
                    }
                    else
                    {
                        AppLogger.Info("Open Activity List Screen");
                        // The flyout menu elements are loaded before the list screen is pushed.
                        LoadFlyoutMenuNavigationElements(aUser);
                        // add navigation to course list screen
                        NavigateToActivityCourseListScreen(aUser, true);
                    }
                }
                else
                {
                    AppLogger.Info("Open Course Catalog Screen");
                    // The flyout menu elements are loaded before the catalog screen is pushed.
                    LoadFlyoutMenuNavigationElements(aUser);
                    NavigateToActivityCourseCatalogScreen(aUser, true);
                }
            }
            else
            {
                throw new Exception("Unrecognized Self Assessment Mode");
            }
        }

        /// <summary>
        /// Dismisses the current modal controller.
        /// </summary>
        /// <param name="aAnimated">Animated display?</param>
        /// <param name="aCompletionHandler">Optional callback to run after finishing</param>
        public static void DismissCurrentController(bool aAnimated = true, Action aCompletionHandler = null)
        {
            m_navUtilityInterface.DismissCurrentController(aAnimated, aCompletionHandler);
        }

        public static void NavigateToEvaluationIntroScreen(UserLearningActivity aTargetUserActivity, bool aAnimated, bool aRemoveCurrentControllerFromHistory = false, object aControllerContext = null)
        {
            bool evaluationIsComplete = true;
            if (aTargetUserActivity.IsActivityCompleted)
            {
                if (aTargetUserActivity.UserLearningActivityStatusID == (int)BusinessModel.UserLearningActivity.UserLearningActivityStatus.Complete)
                {
                    if (EvaluationResponse.GetUnansweredActivityRequiredEvaluationQuestionCount(aTargetUserActivity.LearningActivityID, aTargetUserActivity.UserID) > 0)
                    {
                        evaluationIsComplete = false;
                    }
                    else
                    {
                        evaluationIsComplete = true;
                    }
                }
                else
                {
                    evaluationIsComplete = true;
                }
            }
            else
            {
                evaluationIsComplete = false;
            }
            // Even a complete evaluation opens the intro while unsubmitted responses remain. The
            // "already submitted" dialog appears only when complete and the unsubmitted count is 0
            // or less.
            if (evaluationIsComplete && EvaluationResponse.GetUserExamUnsubmittedResponseCountByActivityAndUser(aTargetUserActivity.LearningActivityID, aTargetUserActivity.UserID) <= 0)
            {
                DialogUtility.ShowAlertDialog("Evaluation Already Submitted", "You have submitted the evaluation and no further action is available", "Ok");
            }
            else
            {
                // A null context is always passed on to the platform navigator.
                m_navUtilityInterface.NavigateToEvaluationIntroScreen(aTargetUserActivity, aAnimated, aRemoveCurrentControllerFromHistory, null);
            }
        }
        public static void NavigateToEvaluationIntroScreen(UserExam aUserExam, bool aAnimated, bool aRemoveCurrentControllerFromHistory = false, object aControllerContext = null)
        {
            // For an exam-based evaluation, completion alone decides the outcome. No
            // unsubmitted-response check is made.
            if (!aUserExam.IsCompleted)
            {
                m_navUtilityInterface.NavigateToEvaluationIntroScreen(aUserExam, aAnimated, aRemoveCurrentControllerFromHistory, null);
            }
            else
            {
                DialogUtility.ShowAlertDialog("Evaluation Already Submitted", "You have submitted the evaluation and no further action is available", "Ok");
            }
        }

        public static void NavigateToEvaluationScreen(UserLearningActivity aTargetUserActivity, bool aAnimated, bool aRemoveCurrentControllerFromHistory = false, object aControllerContext = null)
        {      
            m_navUtilityInterface.NavigateToEvaluationScreen(aTargetUserActivity, aAnimated, aRemoveCurrentControllerFromHistory, null);
        }
        public static void NavigateToEvaluationScreen(UserExam aUserExam, bool aAnimated, bool aRemoveCurrentControllerFromHistory = false, object aControllerContext = null)
        {
            m_navUtilityInterface.NavigateToEvaluationScreen(aUserExam, aAnimated, aRemoveCurrentControllerFromHistory, null);
        }

        /// <summary>
        /// Presents the SCORM viewer screen specifically designed for online learning platform
        /// </summary>
        /// <param name="aUserLearningActivity">Target user activity to run scorm for</param>
        public static void PresentSCORMViewerScreen(UserLearningActivity aUserLearningActivity, SCORMModule aScormModule)
        {
            m_navUtilityInterface.PresentSCORMViewerScreen(aUserLearningActivity, aScormModule);
        }

        /// <summary>
        /// Navigate to document detail screen for the given asset intended for Content Asset Document viewer
        /// </summary>
        /// <param name="AssetToDisplay">LearningActivityAsset object intended to display</param>
        /// <param name="ManagedUserLearningActivity">UserLearningActivity object</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityDocumentDetailScreen(LearningActivityAsset AssetToDisplay, UserLearningActivity ManagedUserLearningActivity, bool aRemoveCurrentControllerFromHistory = false)
        {
            m_navUtilityInterface.NavigateToActivityDocumentDetailScreen(AssetToDisplay, ManagedUserLearningActivity, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to settings screen
        /// </summary>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToSettingScreen(bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToSettingScreen(aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to support screen
        /// </summary>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToSupportScreen(bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToSupportScreen(aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to Exam Asset content screen
        /// </summary>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToExamAssetListView(bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToExamAssetListView(aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to the downloaded activity asset list screen
        /// </summary>
        public static void NavigateToActivityDownloadedAssetListView()
        {
            m_navUtilityInterface.NavigateToActivityDownloadedAssetListView();
        }

        /// <summary>
        /// Navigate to the introduction screen
        /// </summary>
        public static void NavigateToIntroductionView(bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToIntroductionView(aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        ///  Navigate to Exam detail screen
        /// </summary>
        /// <param name="SelectedExamID">Selected ExamID</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        /// <param name="aNavigateToExistingControllerInstance">Flag to navigate to the same instance of controller we're on (e.g. for iPhone static exam part screens which we loaded once and we'd like to re-use)</param>
        public static void NavigateToExamDetailView(int SelectedExamID, bool aRemoveCurrentControllerFromHistory, bool aNavigateToExistingControllerInstance = false)
        {
            m_navUtilityInterface.NavigateToExamDetailView(SelectedExamID, aRemoveCurrentControllerFromHistory, aNavigateToExistingControllerInstance);
        }

        /// <summary>
        /// Navigate to developer log file screen
        /// </summary>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToDebugLogFileView(bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToDebugLogFileView(aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to developer tools screen
        /// </summary>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToDeveloperToolsView(bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToDeveloperToolsView(aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to Kiosk Setting screen
        /// </summary>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToKioskSettingView(ProgramEvent aProgramEvent, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToKioskSettingView(aProgramEvent, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to Contact us screen
        /// </summary>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToContactUsView(bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToContactUsView(aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the Browse Course Criteria View
        /// </summary>
        /// <param name="aUser">User login object</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToBrowseCourseCriteriaView(User User, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToBrowseCourseCriteriaView(User, aRemoveCurrentControllerFromHistory);
        }


        /// <summary>
        /// Navigates the user to the Browse Course Criteria View with SearchCroteria
        /// </summary>
        /// <param name="aUser">User login object</param>
        /// <param name="SearchCriteriaID">SearchCriteriaIDID</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToBrowseCourseCriteriaView(User User, int SearchCriteriaID, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToBrowseCourseCriteriaView(User, SearchCriteriaID, aRemoveCurrentControllerFromHistory);
        }


        /// <summary>
        /// Navigates the user to the learning activity course list screen
        /// </summary>
        /// <param name="aUser">User login object</param>
        /// <param name="SearchCriteriaOptionID">SearchCriteriaOptionID</param>
        /// <param name="aCatalogType">Course Catalog Type</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityCourseListScreen(User aUser, int SearchCriteriaOptionID, ActivityCourseCatalogViewModel.CourseCatalogType aCatalogType, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToActivityCourseListScreen(aUser, SearchCriteriaOptionID, aCatalogType, aRemoveCurrentControllerFromHistory);
        }


        /// <summary>
        /// Navigates the user to the learning activity course list filter screen
        /// </summary>
        /// <param name="aActivitySectionAndListData">List of Activity Section and List Data</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToActivityCourseListFilterView(List<ActivitySectionAndListData> aActivitySectionAndListData, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToActivityCourseListFilterView(aActivitySectionAndListData, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the learning activity course list filter screen as Modal
        /// </summary>
        /// <param name="aActivitySectionAndListData">List of Activity Section and List Data</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void PresentActivityCourseListFilterView(List<ActivitySectionAndListData> aActivitySectionAndListData, CourseCatalogFilterType aFilterType, int aRequestCode, bool aRemoveCurrentControllerFromHistory)
        {
            // Uses the interface overload that takes a filter type and request code. Only the
            // method name marks this as the modal presentation.
            m_navUtilityInterface.NavigateToActivityCourseListFilterView(aActivitySectionAndListData, aFilterType, aRequestCode, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to the webview for purchase an activity
        /// </summary>
        /// <param name="aUser">Selected User</param>
        /// <param name="aLearningActivity">Selected Learning Activity</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToPurchaseWebView(User aUser, LearningActivity aLearningActivity, bool aRemoveCurrentControllerFromHistory = false)
        {
            m_navUtilityInterface.NavigateToPurchaseWebView(aUser, aLearningActivity, aRemoveCurrentControllerFromHistory);
        }


        /// <summary>
        /// Navigate to download detail webview for the given asset
        /// </summary>
        /// <param name="aSelectedData"></param>
        /// <param name="aUser"></param>
        public static void NavigateToPDFWebView(LearningActivityAsset aSelectedData, User aUser, bool aRemoveCurrentControllerFromHistory = false)
        {
            m_navUtilityInterface.NavigateToPDFWebView(aSelectedData, aUser, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to image asset detail view
        /// </summary>
        /// <param name="aSelectedData"></param>
        /// <param name="aUser"></param>
        public static void NavigateToImageAssetView(LearningActivityAsset aSelectedData, User aUser, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToImageAssetView(aSelectedData, aUser, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the image modal view
        /// </summary>
        /// <param name="aImageRelativePathAndTitlePairList">List of image path and title</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToImageModalView(int aDisplayIndex, List<KeyValuePair<string, string>> aImageRelativePathAndTitlePairList, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToImageModalView(aDisplayIndex, aImageRelativePathAndTitlePairList, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the image modal view
        /// </summary>
        /// <param name="aSelectedData">LearningActivityAsset selected</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToImageModalView(LearningActivityAsset aSelectedData, UserLearningActivity aManagedUserLearningActivity, bool aRemoveCurrentControllerFromHistory = false)
        {
            m_navUtilityInterface.NavigateToImageModalView(aSelectedData, aManagedUserLearningActivity, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the video modal view
        /// </summary>
        /// <param name="aSelectedData">LearningActivityAsset object intented to display</param>
        /// <param name="aManagedUserLearningActivity">UserLearningActivity object</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToVideoModalView(LearningActivityAsset aSelectedData, UserLearningActivity aManagedUserLearningActivity, bool aRemoveCurrentControllerFromHistory = false)
        {
            m_navUtilityInterface.NavigateToVideoModalView(aSelectedData, aManagedUserLearningActivity, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the video modal view
        /// </summary>
        /// <param name="aVideoPath">Video path</param>
        public static void NavigateToVideoModalView(string aVideoPath)
        {
            m_navUtilityInterface.NavigateToVideoModalView(aVideoPath);
        }

        /// <summary>
        /// Navigates the user to the activity child list screen
        /// </summary>
        /// <param name="aUserID">User ID for which to filter all activities by</param>
        /// <param name="aParentActivityData">Parent activity data to view child activities of</param>
        public static void NavigateToActivityChildListView(int aUserID, ActivitySectionAndListData.ActivityData aParentActivityData)
        {
            m_navUtilityInterface.NavigateToActivityChildListView(aUserID, aParentActivityData);
        }

        /// <summary>
        /// Iterate the current flyout navigation element present and load the datas according to its Identifier
        /// </summary>
        /// <param name="aUser">User login session</param>
        public static void LoadFlyoutMenuNavigationElements(User aUser)
        {
            m_navUtilityInterface.LoadFlyoutMenuNavigationElements(aUser);
        }

        /// <summary>
        /// Navigates the user to relating module List view screen
        /// </summary>
        /// <param name="aLearningActivityModule">LearningActivity objects</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToModuleListView(UserLearningActivity aUserLearningActivity, LearningActivityModule aLearningActivityModule, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToModuleListView(aUserLearningActivity, aLearningActivityModule, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigates the user to the manual credit request form view
        /// </summary>
        /// <param name="aUserLearningActivity">UserLearningActivity object</param>
        public static void NavigateToCreditRequestView(UserLearningActivity aUserLearningActivity)
        {
            m_navUtilityInterface.NavigateToCreditRequestView(aUserLearningActivity);
        }

        /// <summary>
        /// Navigates the user to the manual credit request form view
        /// </summary>
        /// <param name="aUserExam">UserExam object</param>
        public static void NavigateToCreditRequestView(UserExam aUserExam)
        {
            m_navUtilityInterface.NavigateToCreditRequestView(aUserExam);
        }

        /// <summary>
        /// Navigates the user to the report view screen depend on completion status
        /// </summary>
        /// <param name="aUserExam">UserExam object</param>
        public static void NavigateToReportView(UserExam aUserExam)
        {
            m_navUtilityInterface.NavigateToReportView(aUserExam);
        }

        /// <summary>
        ///Navigate to new generated exam with new questions ignoring already generated
        /// </summary>
        /// <param name="aExam">Exam object</param>
        /// <param name="aDoStreamAssets">If download required asssets before navigation</param>
        /// <param name="aOpenDownloadScreen">Indicator to open Download Screen</param>
        /// <param name="aLearningActivity">LearningActivity object</param>
        /// <param name="aUser">Login User</param>
        public static void NavigateToGenerateNewExamView(Exam aExam, bool aDoStreamAssets, bool aOpenDownloadScreen, LearningActivity aLearningActivity, User aUser, bool aGenerateMissingExamOnly = false)
        {
            m_navUtilityInterface.NavigateToGenerateNewExamView(aExam, aDoStreamAssets, aOpenDownloadScreen, aLearningActivity, aUser, aGenerateMissingExamOnly);
        }

        /// <summary>
        /// Open generic webview that is not dependent on any business object
        /// </summary>
        /// <param name="aWebUrl"></param>
        /// <param name="aDoSupportCloseFromJavascript">Flag whether the close function can be run from javascript</param>
        public static void NavigateToGenericWebView(string aTitle, string aWebUrl, bool aDoSupportCloseFromJavascript = false)
        {
            m_navUtilityInterface.NavigateToGenericWebView(aTitle, aWebUrl, aDoSupportCloseFromJavascript);
        }

        /// <summary>
        /// Perform navigation due to error e.g. login expired sessions
        /// </summary>
        public static void PerformErrorHandlingNavigation()
        {
            m_navUtilityInterface.PerformErrorHandlingNavigation();
        }

        /// <summary>
        /// Navigate to quiz creation screen based on the selected ExamID
        /// </summary>
        /// <param name="aExamID"></param>
        public static void NavigateToCreateQuizView(int aExamID)
        {
            m_navUtilityInterface.NavigateToCreateQuizView(aExamID);
        }

        /// <summary>
        /// Navigate to the quiz list screen of the selected UserExamID
        /// </summary>
        /// <param name="aUserExamID"></param>
        public static void NavigateToUserExamQuizList(int aUserExamID, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToUserExamQuizList(aUserExamID, aRemoveCurrentControllerFromHistory);
        }

        public static void OpenActivity(UserLearningActivity aUserLearningActivity, LearningActivity aActivity = null, User aUser = null, bool aRemoveControllerFromHistory = false, bool aIsAnimated = true)
        {
            // Passing aActivity or aUser skips the database lookup for each of them. Otherwise
            // both are loaded from aUserLearningActivity's IDs.
            var activity = (aActivity != null) ? aActivity : LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID);
            var user = aUser != null ? aUser : User.GetUserByUserID(aUserLearningActivity.UserID);

            // Any sign of earlier progress (a pre or post exam start time, or at least one
            // completed part) marks the legal info as read, so returning users are not sent back
            // to the legal screen. This runs before the save below, so the flag is persisted along
            // with the visit time.
            if (aUserLearningActivity.PreExamStartTime != null || aUserLearningActivity.PostExamStartTime != null || aUserLearningActivity.GetCompletedActivityParts(activity).Count > 0)
                aUserLearningActivity.HasReadLegalInfo = true;

            // The visit is stamped, saved locally and flagged for sync before any navigation is
            // tried. Because this sits outside the try block, a failure here propagates to the
            // caller instead of showing the "Incompatible course" dialog.
            aUserLearningActivity.ActivityLastVisitedTime = DateTime.UtcNow;
            aUserLearningActivity.DoSync = true;
            aUserLearningActivity.Save();
            // Set after Save so the sync marker refers to a record that already carries DoSync and
            // the new visit time.
            ThreadSafeSyncMarker.UserActivity.SetRequireSync(aUserLearningActivity.UserLearningActivityID);

            //Check for activity text contents, assume the legal info is not null exist if the condition is true.
            int activityPropertyCount = SQL.ExecuteScalar<int>("SELECT COUNT(*) FROM tblLearningActivityPropertyValue WHERE fkLearningActivityID=? AND PropertyValue!=''", aUserLearningActivity.LearningActivityID);         

            // Only navigation is guarded. Any exception from the branches below is logged and
            // replaced by a generic dialog, so callers never see it.
            try
            {
                //For activities having content or sensitive elements, inform a user with the legal information first. 
                if (!aUserLearningActivity.HasReadLegalInfo && activityPropertyCount > 0)
                {
                    // Legal info takes priority over every activity type, including external and
                    // assessment courses.
                    NavigateToActivityLegalInfoScreen(aUserLearningActivity, aIsAnimated, aRemoveControllerFromHistory);
                }
                else if (activity.LearningActivityTypeID == (int)LearningActivity.LearningActivityType.Assessment || activity.LearningActivityTypeID == (int)LearningActivity.LearningActivityType.SelfAssessment) //Self-assessment
                {
                    Exam associatedExamPlan = null;
                    // An exam plan is looked up only for Assessment activities that have an
                    // AssessmentExamID. SelfAssessment activities always leave this null and so
                    // always end in the standard detail screen further down.
                    if (activity.LearningActivityTypeID == (int)LearningActivity.LearningActivityType.Assessment && activity.AssessmentExamID != null)
                        associatedExamPlan = Exam.GetExamByExamID(activity.AssessmentExamID.Value);

                    // A practice rule that is null (HasValue false) matches neither practice
                    // branch, and the activity falls through to the standard detail screen.
                    if (associatedExamPlan != null && associatedExamPlan.IsPracticeExam && associatedExamPlan.PracticeExamGenerationRule_UserDefined.HasValue && associatedExamPlan.PracticeExamGenerationRule_UserDefined.Value == true)
                    {
                        //Practice Exam -> User Defined, get first UserExam mem or new UserExam memory
                        var associatedUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(user.UserID, associatedExamPlan.ExamID);
                        var associatedUserExamQuizList = UserExamQuiz.GetUserExamQuizsByUserExamID(associatedUserExam.UserExamID);
                        // Soft-deleted quizzes are excluded, so a user whose quizzes were all
                        // deleted is treated as having none and is sent to quiz creation again.
                        var existingUserQuizList = associatedUserExamQuizList.Where(x => x.IsDeleted == false).ToList(); // don't add Pools to this record, because we need only
                                                                                                                        // records that are not obsolete
                        if (associatedExamPlan.PracticeExamGenerationRule_MaxPracticeCount == 1)
                        {
                            // Generate 1 Quiz and then go directly to that Quiz
                            if (existingUserQuizList.Count > 0)
                            {
                                //Quizzes already exist, open up the first one
                                OpenExamQuizQuestionScreen(associatedUserExam, existingUserQuizList.First());
                            }
                            else
                            {
                                //No Quzzies present yet, open creation screen for first quiz
                                NavigateToCreateQuizView(associatedExamPlan.ExamID);
                            }
                        }
                        else
                        {
                            //Generate as many possible quizzes
                            if (existingUserQuizList.Count > 0)
                            {
                                //Quizzes already exist, open up list
                                NavigateToUserExamQuizList(associatedUserExam.UserExamID, false);
                            }
                            else
                            {
                                //No Quzzies present yet, open creation screen for first quiz
                                NavigateToCreateQuizView(associatedExamPlan.ExamID);
                            }
                        }
                    } 
                    else if (associatedExamPlan != null && associatedExamPlan.IsPracticeExam && associatedExamPlan.PracticeExamGenerationRule_UserDefined.HasValue && associatedExamPlan.PracticeExamGenerationRule_UserDefined.Value == false)
                    {
                        //Practice Exam -> Admin Defined, get first UserExam mem or new UserExam memory
                        var associatedUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(user.UserID, associatedExamPlan.ExamID);
                        // Same lookup as in the user-defined branch. Here, though, an
                        // admin-defined quiz can be generated on the spot instead of sending the
                        // user to a creation screen.
                        var associatedUserExamQuizList = UserExamQuiz.GetUserExamQuizsByUserExamID(associatedUserExam.UserExamID);
                        var existingUserQuizList = associatedUserExamQuizList.Where(x => x.IsDeleted == false).ToList(); // don't add Pools to this record, because we need only
                                                                                                                        // records that are not obsolete
                        if (associatedExamPlan.PracticeExamGenerationRule_MaxPracticeCount == 1)
                        {
                            // With a single allowed practice and no live quiz yet, one quiz is
                            // generated and opened immediately. Once created, later visits reuse
                            // the first live quiz.
                            if (existingUserQuizList.Count == 0)
                            {
                                UserExamQuiz newUserQuiz = UserExamQuiz.GenerateAdminDefinedUserExamQuiz(associatedUserExam.UserExamID);
                                OpenExamQuizQuestionScreen(associatedUserExam, newUserQuiz);
                            }
                            else
                            {
                                OpenExamQuizQuestionScreen(associatedUserExam, existingUserQuizList.First());
                            }
                        }
                        else
                        {
                            // With more than one allowed practice, the list is shown even when it
                            // is empty.
                            NavigateToUserExamQuizList(associatedUserExam.UserExamID, false);
                        }
                    }
                    else
                    {
                        //Go through the standard process of starting up the SelfAssessment, either a basic or exam attached typr depend on the learning activity type ID
                        NavigateToActivityDetailScreen(aUserLearningActivity, activity);
                    }
                }

                else if (activity.LearningActivityTypeID == (int)LearningActivity.LearningActivityType.External && !string.IsNullOrEmpty(aUserLearningActivity.ExternalUrl)) //Online Course
                {
                    //check user for network availability
                    if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                        DialogUtility.ShowAlertDialog("No Connection", "Please connect to the internet to open the course", "OK");
                    else
                        DialogUtility.ShowAlertDialog("Leave the App?", "The course you are try to access requires you to leave the app and access the course via a browser.  Do you want to leave the app and open a browser to access it?", "Open Browser", "Cancel", () => { OpenBrowser(aUserLearningActivity.ExternalUrl); });
                }
                else //Everything else is considered a standard LearningActivity
                {
                    //If Learning Activity has only one section, open the doc list right away, otherwise open the activity overview screen to let the user choose.
                    int activitySectionCount = activity.CalculateActivitySectionCount();

                    // if there is only one section and does not have an overview
                    if (activitySectionCount == 1 && !activity.HasActivityOverview && !aUserLearningActivity.HasCreditsForManualRequest && activity.LearningActivityTypeID != (int)LearningActivity.LearningActivityType.Evaluation)
                    {
                        // Indexes the first entry of the part list. If the list is empty, this
                        // throws inside the try block and ends in the "Incompatible course"
                        // dialog.
                        var activityPartDetail = ActivityPartDetailListData.GetPartDetailDataList(activity, aUserLearningActivity)[0];

                        // Accessibility is checked before completion, so a part that is both
                        // accessible and complete still opens.
                        if (activityPartDetail.IsAccessible)
                        {
                            // open the Part right away
                            NavigateToLearningActivityPart(aUserLearningActivity, activityPartDetail, aRemoveControllerFromHistory);
                        }
                        else if (activityPartDetail.IsComplete)
                        {
                            DialogUtility.ShowAlertDialog("Course Completed", "The course " + activity.Title + " is complete and can no longer be accessed", "Ok");
                        }
                        else
                        {
                            DialogUtility.ShowAlertDialog("Course Locked", "The course " + activity.Title + " is currently locked", "Ok");
                        }
                    }
                    else
                    {
                        // The activity already loaded above is passed on, so the detail method
                        // does not query for it again.
                        NavigateToActivityDetailScreen(aUserLearningActivity, activity);
                    }
                }
            }
            catch(Exception ex)
            {
                // Uses activity, which is resolved before the try block, so the log line itself
                // does not depend on the failed navigation.
                AppLogger.Error(string.Format(
                    "Error When Navigate MainSystemLearningActivityID: {0} - MainSystemUserLearningActivityID {1}, with exception:{2}",
                    activity.MainSystemID,
                    aUserLearningActivity.MainSystemID,
                    ex.ToString()));

                DialogUtility.ShowAlertDialog("Incompatible course", "Currently this course cannot be accessed from this device, please access it from the website", "Close");
            }
        }

        /// <summary>
        /// Open exam question screen from UserExam and UserQuiz
        /// </summary>
        /// <param name="aUserExam"></param>
        /// <param name="aUserQuiz"></param>
        public static void OpenExamQuizQuestionScreen(UserExam aUserExam, UserExamQuiz aUserQuiz)
        {
            // Opens with no category filter, no preselected question, non-assessment, and history
            // kept.
            NavigateToExamQuestionScreen(aUserExam, aUserQuiz, null, default(int?), false, false);
        }

        /// <summary>
        /// Open a given URL in a web browser
        /// </summary>
        /// <param name="aWebUrl">Url for the page to load</param>
        public static void OpenBrowser(string aWebUrl)
        {
            m_navUtilityInterface.OpenBrowser(aWebUrl);
        }

        /// <summary>
        /// Navigate to Prerequisite Detail screen
        /// </summary>
        /// <param name="aTargetLearningActivity">Target Leraning Activity</param>
        /// <param name="aUserID">User ID</param>
        /// <param name="aRemoveCurrentControllerFromHistory">Flag to remove current screen from navigation history</param>
        public static void NavigateToPrerequisiteDetailView(LearningActivity aTargetLearningActivity, int aUserID, bool aRemoveCurrentControllerFromHistory)
        {
            m_navUtilityInterface.NavigateToPrerequisiteDetailView(aTargetLearningActivity, aUserID, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to Update User Data screen
        /// </summary>
        /// <param name="aUser">Login User</param>
        /// <param name="aInterceptUpdateUserDataURL">Target Update User Data screen</param>
        public static void NavigateToUpdateUserDataView(User aUser, string aInterceptUpdateUserDataURL, bool aRemoveCurrentControllerFromHistory, bool afterLogin = true)
        {
            m_navUtilityInterface.NavigateToUpdateUserDataView(aUser, aInterceptUpdateUserDataURL, aRemoveCurrentControllerFromHistory, afterLogin);
        }

        /// <summary>
        /// Dismiss question screen 
        /// </summary>
        public static void DismissQuestionScreen()
        {
            m_navUtilityInterface.DismissQuestionScreen();
        }

        /// <summary>
        /// Navigate to the downloadable asset detail
        /// </summary>
        /// <param name="aSelectedAsset"></param>
        /// <param name="aUserLearningActivity"></param>
        public static void NavigateToDownloadableAssetDetailView(LearningActivityAsset aSelectedAsset, UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory = false)
        {
            m_navUtilityInterface.NavigateToDownloadableAssetDetailView(aSelectedAsset, aUserLearningActivity, aRemoveCurrentControllerFromHistory);
        }

        /// <summary>
        /// Navigate to an error page
        /// </summary>
        public static void NavigateToErrorView()
        {
            m_navUtilityInterface.NavigateToErrorView();
        }

        /// <summary>
        /// Deep link to release a specific question from push notification
        /// </summary>
        /// <param name="aUserLearningActivity"></param>
        /// <param name="aUserExam"></param>
        /// <param name="aSelectedUserQuestionID"></param>
        public static void NavigateToReleaseQuestionFromPushNotification(UserLearningActivity aUserLearningActivity, UserExam aUserExam, int aSelectedUserQuestionID)
        {
            m_navUtilityInterface.NavigateToReleaseQuestionFromPushNotification(aUserLearningActivity, aUserExam, aSelectedUserQuestionID);
        }

        /// <summary>
        /// Navigate to download page and open the selected question automatically 
        /// </summary>
        /// <param name="aLearningActivity"></param>
        /// <param name="aDoStreamAssets"></param>
        /// <param name="aSelectedUserQuestionID"></param>
        /// <param name="aUserExam"></param>
        public static void NavigateToActivityDownloadViewWithSelectedQuestion(LearningActivity aLearningActivity, bool aDoStreamAssets, int? aSelectedUserQuestionID, UserExam aUserExam = null)
        {
            m_navUtilityInterface.NavigateToActivityDownloadViewWithSelectedQuestion(aLearningActivity, aDoStreamAssets, aSelectedUserQuestionID, aUserExam);
        }

        /// <summary>
        /// Navigate to Home Screen
        /// </summary>
        public static void NavigateToHomeScreen()
        {
            m_navUtilityInterface.NavigateToHomeScreen();
        }



        /// <summary>
        /// Navigate user to download page, directly with the selected question, Timed release question case
        /// </summary>
        /// <param name="aUserExamMainSystemID"></param>
        /// <param name="aSelectedUserQuestionMainSystemID"></param>
        /// <param name="aUserExam"></param>
        public static void NavigateToTimeReleaseExamDownloadView(int aUserExamMainSystemID, int aSelectedUserQuestionMainSystemID, Exam aExam = null, UserExam aUserExam = null)
        {
            m_navUtilityInterface.NavigateToTimeReleaseExamDownloadView(aUserExamMainSystemID, aSelectedUserQuestionMainSystemID, aExam, aUserExam);
        }

        /// <summary>
        /// Navigate user to message app modal view, a merge of all unread message that order by time
        /// </summary>
        /// <param name="aDisplayAllUnreadMessage"></param>
        public static void NavigateToMessageAppModalView(bool aDisplayAllUnreadMessage)
        {
            m_navUtilityInterface.NavigateToMessageAppModalView(aDisplayAllUnreadMessage);
        }


        /// <summary>
        /// Navigate user to message app modal view, that only show selected message
        /// </summary>
        /// <param name="aSelectedMobileAppMessage"></param>
        public static void NavigateToMessageAppModalView(MobileAppMessage aSelectedMobileAppMessage)
        {
            m_navUtilityInterface.NavigateToMessageAppModalView(aSelectedMobileAppMessage);
        }
    }
}
