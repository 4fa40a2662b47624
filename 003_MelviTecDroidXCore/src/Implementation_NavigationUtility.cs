/*
 * Turns navigation requests into Android activity changes relative to
 * AppDelegateBase.CurrentActivity: starting a screen, finishing the current one, or building a
 * whole back stack. Nearly every method first raises
 * Implementation_DialogUtility.IsPerformingNavigation and then hands a lambda to
 * PerformNavigationAction. That helper runs the lambda on the main thread, or, while the app is
 * backgrounded, parks it in a static slot until ExecuteDefferedNavigation is called. The lambdas
 * mostly pass screen parameters by writing them onto the shared AndroidStateActivity.Instance just
 * before StartActivity, so those writes happen only when the lambda actually runs. The nested
 * SSOLogoutHelper performs SSO logout in an offscreen WebView.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using MelviTec.InterfaceModel;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;
using Android.Net;
using Android.Runtime;
using Android.Webkit;
using AndroidX.Core.App;
using Android.Util;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Implementation NavigationUtility for Android.
    /// </summary>
    public class Implementation_NavigationUtility : NavigationUtility.INavigationUtility
    {
        /// <summary>
        /// This field stores the method action, which will be executed during app activation.
        /// </summary>
        static System.Action DefferedNavigationAction { get; set; }

        public Implementation_NavigationUtility()
        {
        }

        /// <summary>
        /// Raises the shared flag on Implementation_DialogUtility. Within this class it is raised
        /// before each navigation lambda is queued. It is lowered again only by
        /// MarkAsFinishedPerformingNavigation, on the early return in
        /// NavigateToAssessmentActivityDetailScreen.
        /// </summary>
        void MarkAsPerformingNavigation()
        {
            Implementation_DialogUtility.IsPerformingNavigation = true;
        }

        /// <summary>
        /// Lowers the same flag. It is used when a request turns out to need no navigation at all,
        /// so the flag does not stay raised for a move that never happens.
        /// </summary>
        void MarkAsFinishedPerformingNavigation()
        {
            Implementation_DialogUtility.IsPerformingNavigation = false;
        }

        /// <summary>
        /// Execute Navigation Action.
        /// NOTE: If the App in Background, the action will not started and will deffered for later execution.
        /// </summary>
        /// <param name="action">Action to Execute.</param>
        void PerformNavigationAction(System.Action action)
        {
            /* If the App is backgrounded, store the action for later execution.
             * NOTE: The flag should be initialized in DialogUtility.
             */
            if (MelviTec.AppDelegateBase.Instance.AppIsBackgrounded)
            {
                // The flag is raised here as well, so a parked action is marked as pending
                // navigation whatever the caller did before calling this helper.
                Implementation_DialogUtility.IsPerformingNavigation = true;
                // Only one action is held. A second request made while the app is still
                // backgrounded replaces the first, so on resume only the latest navigation runs.
                // The lambda reads AppDelegateBase.CurrentActivity and writes
                // AndroidStateActivity.Instance only when it executes, so it acts on whichever
                // activity is current at resume time.
                DefferedNavigationAction = action;
                // Returning here postpones the request instead of dropping it. In the foreground
                // case the action is instead marshalled onto the UI thread, so the activity calls
                // inside the lambdas run there.
                return;
            }

            // If the app is NOT backgrounded, immediately call the actions.
            Utility.InvokeOnMainThread(action);
        }

        /// <summary>
        /// Determines if there is still postponed action for execution.
        /// </summary>
        /// <returns><c>true</c>, if current navigation is deffered, <c>false</c> otherwise.</returns>
        public static bool HasDefferedNavigation()
        {
            // True while an action parked by PerformNavigationAction has not yet been handed on by
            // ExecuteDefferedNavigation.
            return DefferedNavigationAction != null;
        }

        /// <summary>
        /// Execute any deffered action for navigation.
        /// </summary>
        public static void ExecuteDefferedNavigation()
        {
            // With nothing parked this does nothing. Otherwise the action is passed to
            // InvokeOnMainThread and the slot is emptied straight after, so a later call does not
            // run it a second time.
            if (DefferedNavigationAction != null)
            {
                Utility.InvokeOnMainThread(DefferedNavigationAction);
                DefferedNavigationAction = null;
            }
        }

        /// <summary>
        /// Closes the current screen. aCompletionHandler may be null.
        /// </summary>
        public void DismissCurrentController(bool aAnimated, Action aCompletionHandler)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                // Finish is read from whichever activity is current when the lambda runs and pops
                // it off the back stack, returning to the activity beneath it.
                AppDelegateBase.CurrentActivity.Finish();
                // Finish only requests closure, so the handler is invoked right away in the same
                // lambda, before the activity has actually been destroyed. A null handler is
                // simply skipped.
                if (aCompletionHandler != null)
                {
                    aCompletionHandler();
                }
            });
        }

        public void LoadFlyoutMenuNavigationElements(User aUser)
        {
        }

        public void Logout()
        {
            // Logout goes through the same deferral path, so a logout requested while backgrounded
            // clears the session only after the app comes back.
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                // The SSO web logout starts only when a logout URL is configured. WebView loading
                // is asynchronous, so the local steps below continue without waiting for the
                // server to answer.
                if (!String.IsNullOrEmpty(AppConfig.SSOLogoutURL))
                {
                    SSOLogoutHelper.Instance.LogoutFromSSO();
                }

                // The stored login name is cleared in every application mode, kiosk included.
                AppSettings.LoggedInLoginName = null;

                // In kiosk mode the current screen is left alone and only the session
                // data above is cleared. In every other mode a fresh login task replaces the whole
                // back stack.
                if (AppConfig.CurrentApplicationMode != AppConfig.ApplicationMode.OnlineLearningKiosk)
                {
                    Intent launchLoginView = null;
                    launchLoginView = new Intent(AppDelegateBase.CurrentActivity, typeof(LoginView));
                    // NewTask together with ClearTask removes every activity of the existing task.
                    // LoginView becomes the only screen, and Back cannot return to a signed-in
                    // screen.
                    launchLoginView.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    AppDelegateBase.CurrentActivity.StartActivity(launchLoginView);
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToActivityChildListView(int aUserID, ActivitySectionAndListData.ActivityData aParentActivityData)
        {
            // The child list gets both the user ID and the parent activity data. Other navigations
            // that write the same shared properties overwrite them.
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityChildContentListView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityChildContentListView));

                // Values must be on the shared instance before StartActivity, because that
                // instance, not the intent, carries them to the new screen.
                AndroidStateActivity.Instance.UserID = aUserID;
                AndroidStateActivity.Instance.ActivityData = aParentActivityData;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityChildContentListView);
            });
        }

        public void NavigateToActivityCourseCatalogScreen(User aUser, bool aRemoveCurrentControllerFromHistory)
        {
            // aRemoveCurrentControllerFromHistory decides whether the calling screen survives
            // underneath the catalog.
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityCourseCatalogView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseCatalogView));
                // ClearTop: if a catalog screen is already in the task, the activities above it
                // are finished. The catalog then ends up on top without a duplicate entry being
                // stacked over the old one.
                launchActivityCourseCatalogView.AddFlags(ActivityFlags.ClearTop);

                // aUser must not be null; only its UserID is handed over.
                AndroidStateActivity.Instance.UserID = aUser.UserID;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityCourseCatalogView);

                // The current activity is finished after the start call only on request. Back from
                // the new screen then skips it; this same pattern recurs in most methods below.
                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToActivityCourseListScreen(User aUser, ActivityCourseCatalogViewModel.CourseCatalogType aCatalogType, bool aRemoveCurrentControllerFromHistory)
        {
            // Three overloads open the same course list and differ only in which shared properties
            // they write before starting it.
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityCourseListView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));

                AndroidStateActivity.Instance.UserID = aUser.UserID;
                // This overload writes UserID and CourseCatalogType. SearchCriteriaOptionID on the
                // shared instance keeps whatever value it already held.
                AndroidStateActivity.Instance.CourseCatalogType = aCatalogType;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityCourseListView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToActivityCourseListScreen(User aUser, int SearchCriteriaOptionID, ActivityCourseCatalogViewModel.CourseCatalogType aCatalogType, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityCourseListView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));

                AndroidStateActivity.Instance.UserID = aUser.UserID;
                // This overload writes all three properties, adding the search-criteria option to
                // the catalog type and user.
                AndroidStateActivity.Instance.SearchCriteriaOptionID = SearchCriteriaOptionID;
                AndroidStateActivity.Instance.CourseCatalogType = aCatalogType;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityCourseListView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToActivityCourseListScreen(User aUser, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityCourseListView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));

                // Only UserID is written here; CourseCatalogType and SearchCriteriaOptionID keep
                // their previous values on the shared instance.
                AndroidStateActivity.Instance.UserID = aUser.UserID;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityCourseListView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToActivityDetailScreen(UserLearningActivity aUserLearningActivity, bool aNavigateToExistingControllerInstance = false)
        {
            // aNavigateToExistingControllerInstance defaults to false, so by default a new detail
            // screen is pushed on top.
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityDetailView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityDetailView));

                if (aNavigateToExistingControllerInstance)
                {
                    // ClearTop is added only when the caller wants an existing detail screen in
                    // the task reached again. The activities above it are then finished instead of
                    // stacking another detail screen.
                    launchActivityDetailView.AddFlags(ActivityFlags.ClearTop);
                }

                AndroidStateActivity.Instance.UserLearningActivity = aUserLearningActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityDetailView);
            });
        }

        public void NavigateToActivityDocumentDetailScreen(LearningActivityAsset AssetToDisplay, UserLearningActivity ManagedUserLearningActivity, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityDocumentDetailView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityDocumentDetailView));
                // ReorderToFront moves an existing document detail screen in the task to the top
                // without finishing the activities that were above it. If none exists, a new one
                // is started.
                launchActivityDocumentDetailView.AddFlags(ActivityFlags.ReorderToFront);

                AndroidStateActivity.Instance.LearningActivityAsset = AssetToDisplay;
                // The asset and the user activity are both written, so the detail screen's inputs
                // are replaced as a pair.
                AndroidStateActivity.Instance.UserLearningActivity = ManagedUserLearningActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityDocumentDetailView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToActivityDocumentListScreen(LearningActivity aTargetActivity, User aUser, ActivityDocumentListViewModel.ContentType aContentType, bool aIsAnimated, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityDocumentListView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityDocumentListView));
                // Same ReorderToFront behaviour as the document detail screen: an existing list in
                // the task is brought forward rather than duplicated.
                launchActivityDocumentListView.AddFlags(ActivityFlags.ReorderToFront);

                AndroidStateActivity.Instance.LearningActivity = aTargetActivity;
                AndroidStateActivity.Instance.User = aUser;
                AndroidStateActivity.Instance.ContentType = aContentType;

				AppDelegateBase.CurrentActivity.StartActivity(launchActivityDocumentListView);

				if (aRemoveCurrentControllerFromHistory)
				{
					AppDelegateBase.CurrentActivity.Finish();
				}
            });
        }

        public void NavigateToActivityDocumentListScreen(LearningActivity aTargetActivity, User aUser, int? aTargetModuleID, int? aTargetModuleSectionID, ActivityDocumentListViewModel.ContentType aContentType, bool aIsAnimated, bool aRemoveCurrentControllerFromHistory)
        {
            // This overload additionally targets a module and a section within the learning
            // activity.
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityDocumentListView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityDocumentListView));
                launchActivityDocumentListView.AddFlags(ActivityFlags.ReorderToFront);

                AndroidStateActivity.Instance.LearningActivity = aTargetActivity;
                AndroidStateActivity.Instance.User = aUser;
                AndroidStateActivity.Instance.ContentType = aContentType;
                // The nullable module and section IDs are written even when null, replacing any
                // earlier target stored on the shared instance.
                AndroidStateActivity.Instance.TargetModuleID = aTargetModuleID;
                AndroidStateActivity.Instance.TargetModuleSectionID = aTargetModuleSectionID;

				AppDelegateBase.CurrentActivity.StartActivity(launchActivityDocumentListView);

				if (aRemoveCurrentControllerFromHistory)
				{
					AppDelegateBase.CurrentActivity.Finish();
				}
            });
        }

        public void NavigateToActivityDownloadedAssetListView()
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                // No parameters are written to the shared instance for this screen; it is simply
                // pushed on top.
                Intent launchDownloadedActivityView = new Intent(AppDelegateBase.CurrentActivity, typeof(DownloadedActivityView));

                AppDelegateBase.CurrentActivity.StartActivity(launchDownloadedActivityView);
            });
        }

        public void NavigateToActivityDownloadScreen(LearningActivity aLearningActivity, bool aDoStreamAssets, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityDownloadView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityDownloadView));
                // An existing download screen in the task is brought forward via ReorderToFront.
                // Its inputs on the shared instance are replaced by the two writes below.
                launchActivityDownloadView.AddFlags(ActivityFlags.ReorderToFront);

                AndroidStateActivity.Instance.LearningActivity = aLearningActivity;
                AndroidStateActivity.Instance.DoStreamAssets = aDoStreamAssets;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityDownloadView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToActivityExamSubmissionScreen(UserExam _associatedUserExam, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                // The exam submission screen receives only the UserExam; the current screen is
                // finished afterwards only when requested.
                Intent launchActivityExamSubmissionView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityExamSubmissionView));

                AndroidStateActivity.Instance.UserExam = _associatedUserExam;
                
                AppDelegateBase.CurrentActivity.StartActivity(launchActivityExamSubmissionView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToActivityLegalInfoScreen(UserLearningActivity aTargetUserActivity, bool aIsAnimated, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityLegalInfoView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityLegalInfoView));

                // The legal info screen is handed the user's learning activity through the shared
                // instance.
                AndroidStateActivity.Instance.UserLearningActivity = aTargetUserActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityLegalInfoView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToActivityListScreen(User aUser, int? aLearningActivityTrackID, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            System.Console.WriteLine("NavigationUtility Android NavigateToActivityListScreen");
        }

        public void NavigateToActivityTrackSelectionScreen(User aUser, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            System.Console.WriteLine("NavigationUtility Android NavigateToActivityTrackSelectionScreen");
        }

        public void NavigateToAssessmentActivityDetailScreen(UserLearningActivity aUserLearningActivity, bool aNavigateToExistingControllerInstance = false)
        {
            // The flag is raised before the check below so that the early return has something to
            // lower.
            MarkAsPerformingNavigation();

            // This check runs at call time, not when a deferred lambda executes. If the assessment
            // detail screen is already current and the caller asked for the existing instance,
            // nothing needs to move, so the flag is lowered and no action is queued.
            if (AppDelegateBase.CurrentActivity.GetType() == typeof(ActivityAssessmentDetailView) && aNavigateToExistingControllerInstance)
            {
                MarkAsFinishedPerformingNavigation();
                return;
            }
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityDetailView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityAssessmentDetailView));

                AndroidStateActivity.Instance.UserLearningActivity = aUserLearningActivity;

                if (aNavigateToExistingControllerInstance)
                {
                    // Reached when another screen is current. ClearTop returns to an assessment
                    // detail screen lower in the task, finishing the screens above it.
                    launchActivityDetailView.AddFlags(ActivityFlags.ClearTop);
                }

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityDetailView);
            });
        }

        public void NavigateToAssignmentScreen(UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory, Object aControllerContext = null)
        {
            MarkAsPerformingNavigation();
            System.Console.WriteLine("NavigationUtility Android NavigateToAssignmentScreen");
        }

		public void NavigateToBrowseCourseCriteriaView(User User, bool aRemoveCurrentControllerFromHistory)
		{
			MarkAsPerformingNavigation();
            // Opens course browsing for the given user. This overload leaves SearchCriteria on the
            // shared instance unchanged.
            PerformNavigationAction(() =>
            {
                Intent launchActivityBrowseCourse = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseBrowseView));

                AndroidStateActivity.Instance.User = User;
                AppDelegateBase.CurrentActivity.StartActivity(launchActivityBrowseCourse);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
		}

		public void NavigateToBrowseCourseCriteriaView(User User, int SearchCriteria, bool aRemoveCurrentControllerFromHistory)
		{
			MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchActivityBrowseCourse = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseBrowseView));

                AndroidStateActivity.Instance.User = User;
                // This overload additionally writes SearchCriteria before the browse screen
                // starts.
                AndroidStateActivity.Instance.SearchCriteria = SearchCriteria;
                AppDelegateBase.CurrentActivity.StartActivity(launchActivityBrowseCourse);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
		}

        public void NavigateToContactUsView(bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            System.Console.WriteLine("NavigationUtility Android NavigateToContactUsView");
        }

		public void NavigateToCreditRequestView(UserLearningActivity aUserLearningActivity)
		{
			MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchRequestCreditView = new Intent(AppDelegateBase.CurrentActivity, typeof(RequestCreditView));
				// Only the learning-activity overload uses ClearTop. The UserExam overload below
				// always pushes a new request-credit screen on top.
				launchRequestCreditView.AddFlags(ActivityFlags.ClearTop);

                AndroidStateActivity.Instance.UserLearningActivity = aUserLearningActivity;
                AppDelegateBase.CurrentActivity.StartActivity(launchRequestCreditView);
			});
		}
        
        public void NavigateToCreditRequestView(UserExam aUserExam)
		{
			MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchRequestCreditView = new Intent(AppDelegateBase.CurrentActivity, typeof(RequestCreditView));

                // This overload writes UserExam but leaves UserLearningActivity on the shared
                // instance as it was.
                AndroidStateActivity.Instance.UserExam = aUserExam;

                AppDelegateBase.CurrentActivity.StartActivity(launchRequestCreditView);
            });
		}
        
        public void NavigateToDebugLogFileView(bool aRemoveCurrentControllerFromHistory)
        {
			MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchDebugLogFileView = new Intent(AppDelegateBase.CurrentActivity, typeof(DebugLogFileView));

                // A fresh DebugLogFileViewModel is created on each navigation, so each visit gets
                // its own view model rather than one from an earlier visit.
                AndroidStateActivity.Instance.DebugLogFileViewModel = new DebugLogFileViewModel();

                AppDelegateBase.CurrentActivity.StartActivity(launchDebugLogFileView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

		public void NavigateToDeveloperToolsView(bool aRemoveCurrentControllerFromHistory)
		{
			MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityDeveloperToolsView = new Intent(AppDelegateBase.CurrentActivity, typeof(DeveloperToolsView));

                // Same pattern for the developer tools screen: a new DeveloperToolsViewModel per
                // navigation.
                AndroidStateActivity.Instance.DeveloperToolsViewModel = new DeveloperToolsViewModel();

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityDeveloperToolsView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
		}

        public void NavigateToEvaluationIntroScreen(UserLearningActivity aTargetUserActivity, bool aAnimated, bool aRemoveCurrentControllerFromHistory, Object aControllerContext = null)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchEvaluationIntroView = new Intent(AppDelegateBase.CurrentActivity, typeof(EvaluationIntroView));

                // The intro screen is given either a UserLearningActivity (this overload) or a
                // UserExam (next overload). The property the overload does not write is left
                // untouched on the shared instance.
                AndroidStateActivity.Instance.UserLearningActivity = aTargetUserActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchEvaluationIntroView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToEvaluationIntroScreen(UserExam aUserExam, bool aAnimated, bool aRemoveCurrentControllerFromHistory, Object aControllerContext = null)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchEvaluationIntroView = new Intent(AppDelegateBase.CurrentActivity, typeof(EvaluationIntroView));

                // Counterpart of the overload above: only UserExam is written, and
                // UserLearningActivity keeps its previous value.
                AndroidStateActivity.Instance.UserExam = aUserExam;

                AppDelegateBase.CurrentActivity.StartActivity(launchEvaluationIntroView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToEvaluationScreen(UserLearningActivity aTargetUserActivity, bool aAnimated, bool aRemoveCurrentControllerFromHistory, Object aControllerContext = null)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchEvaluationView = new Intent(AppDelegateBase.CurrentActivity, typeof(EvaluationView));

                // As with the intro screen, the evaluation screen overloads write either
                // UserLearningActivity or UserExam, never both.
                AndroidStateActivity.Instance.UserLearningActivity = aTargetUserActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchEvaluationView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToEvaluationScreen(UserExam aUserExam, bool aAnimated, bool aRemoveCurrentControllerFromHistory, Object aControllerContext = null)
        {
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchEvaluationView = new Intent(AppDelegateBase.CurrentActivity, typeof(EvaluationView));

                // Only UserExam is written for this evaluation overload.
                AndroidStateActivity.Instance.UserExam = aUserExam;

                AppDelegateBase.CurrentActivity.StartActivity(launchEvaluationView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }
        
        public void NavigateToExamAssetListView(bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            System.Console.WriteLine("NavigationUtility Android NavigateToExamAssetListView");
        }

        public void NavigateToExamDetailView(int SelectedExamID, bool aRemoveCurrentControllerFromHistory, bool aNavigateToExistingControllerInstance = false)
        {
            MarkAsPerformingNavigation();
        }

        public void NavigateToExamQuestionDetail_iPhoneScreen(ExamQuestionDetailViewModel aViewModel, bool? aRemoveCurrentControllerFromHistory = false)
        {
            MarkAsPerformingNavigation();

            this.PerformNavigationAction(() =>
            {
                // The detail view model arrives ready-made from the caller and is stored before
                // the intent is built.
                AndroidStateActivity.Instance.ExamQuestionDetailViewModel = aViewModel;

                Intent launchExamQuestionDetailView_Phone = new Intent(AppDelegateBase.CurrentActivity, typeof(ExamQuestionDetailActivity_Phone));
                // ClearTop returns to an existing phone question detail screen in the task instead
                // of stacking another.
                launchExamQuestionDetailView_Phone.AddFlags(ActivityFlags.ClearTop);
                // Started for a result under
                // ActivityForResultRequestCode.ExamQuestionDetailActivity_Phone, so the current
                // activity receives the outcome in its activity-result callback. On phones,
                // DismissQuestionScreen sets an Ok result carrying the aftersubmit extra.
                AppDelegateBase.CurrentActivity.StartActivityForResult(launchExamQuestionDetailView_Phone, ActivityForResultRequestCode.ExamQuestionDetailActivity_Phone);

                // The flag is a nullable bool; null is treated the same as false.
                if (aRemoveCurrentControllerFromHistory.HasValue && aRemoveCurrentControllerFromHistory.Value)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToExamQuestionList_iPhoneScreen(UserExam aUserExam, UserExamQuiz aUserQuiz, Category aCategoryFilter = null, bool? aRemoveCurrentControllerFromHistory = false)
        {
            MarkAsPerformingNavigation();

            this.PerformNavigationAction(() =>
            {
                // The list view model is built inside the lambda, so a deferred call constructs it
                // only when the app returns to the foreground. aCategoryFilter may be null.
                AndroidStateActivity.Instance.ExamQuestionListViewModel = new ExamQuestionListViewModel(aUserExam, aUserQuiz, aCategoryFilter);

                Intent launchExamQuestionListView_Phone = new Intent(AppDelegateBase.CurrentActivity, typeof(ExamQuestionListActivity_Phone));
                launchExamQuestionListView_Phone.AddFlags(ActivityFlags.ClearTop);
                AppDelegateBase.CurrentActivity.StartActivity(launchExamQuestionListView_Phone);

                if (aRemoveCurrentControllerFromHistory.HasValue && aRemoveCurrentControllerFromHistory.Value)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToGenerateNewExamView(Exam aExam, bool aDoStreamAssets, bool aOpenDownloadScreen, LearningActivity aLearningActivity, User aUser, bool aGenerateMissingExamOnly = false)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchGenerateNewExamView = new Intent(AppDelegateBase.CurrentActivity, typeof(GenerateNewExamView));

                // All six values are written on every call, including GenerateMissingExamOnly with
                // its default of false, so none of these properties carries over from an earlier
                // exam generation.
                AndroidStateActivity.Instance.Exam = aExam;
                AndroidStateActivity.Instance.DoStreamAssets = aDoStreamAssets;
                AndroidStateActivity.Instance.OpenDownloadScreen = aOpenDownloadScreen;
                AndroidStateActivity.Instance.LearningActivity = aLearningActivity;
                AndroidStateActivity.Instance.User = aUser;
                AndroidStateActivity.Instance.GenerateMissingExamOnly = aGenerateMissingExamOnly;

                AppDelegateBase.CurrentActivity.StartActivity(launchGenerateNewExamView);
            });
        }

        public void NavigateToImageAssetView(LearningActivityAsset aSelectedData, User aUser, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchImageAssetView = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageAssetView));

                // The image asset screen receives the selected asset and the user.
                AndroidStateActivity.Instance.LearningActivityAsset = aSelectedData;
                AndroidStateActivity.Instance.User = aUser;

                AppDelegateBase.CurrentActivity.StartActivity(launchImageAssetView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToImageModalView(int aDisplayIndex, List<KeyValuePair<string, string>> aImageRelativePathAndTitlePairList, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchImageModalView = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));

                // This overload supplies a position and a list of path-and-title pairs. The
                // overload below supplies a single asset and its user activity instead, and
                // neither clears the other's properties.
                AndroidStateActivity.Instance.DisplayIndex = aDisplayIndex;
                AndroidStateActivity.Instance.ImageRelativePathAndTitlePairList = aImageRelativePathAndTitlePairList;

                AppDelegateBase.CurrentActivity.StartActivity(launchImageModalView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToImageModalView(LearningActivityAsset aSelectedData, UserLearningActivity aManagedUserLearningActivity, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchImageModalView = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));

                // Single-asset variant of the image modal; DisplayIndex and the pair list on the
                // shared instance are left as they were.
                AndroidStateActivity.Instance.LearningActivityAsset = aSelectedData;
                AndroidStateActivity.Instance.UserLearningActivity = aManagedUserLearningActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchImageModalView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToIntroductionView(bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            System.Console.WriteLine("NavigationUtility Android NavigateToIntroductionView");
        }

        public void NavigateToKioskSettingView(ProgramEvent aProgramEvent, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            System.Console.WriteLine("NavigationUtility Android NavigateToKioskSettingView");
        }

        public void NavigateToLoginScreen(bool aRemoveCurrentControllerFromHistory, bool aSetAsRoot)
        {
            // aSetAsRoot alone decides both the task flags and whether the current activity is
            // finished.
            MarkAsPerformingNavigation();

            PerformNavigationAction(() =>
            {
                Intent launchLoginView = new Intent(AppDelegateBase.CurrentActivity, typeof(LoginView));
                // NoAnimation on the intent and OverridePendingTransition(0, 0) on the current
                // activity both request no transition animation for this switch.
                launchLoginView.AddFlags(ActivityFlags.NoAnimation);

                if (aSetAsRoot)
                {
                    // With aSetAsRoot the existing task is cleared and LoginView becomes its root.
                    // Without it, the login screen is pushed above the current screen.
                    launchLoginView.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                }

                AppDelegateBase.CurrentActivity.OverridePendingTransition(0, 0);

                AppDelegateBase.CurrentActivity.StartActivity(launchLoginView);

                if (aSetAsRoot)
                {
                    // The current activity is finished only in the root case; otherwise it stays
                    // beneath the login screen.
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        /// <summary>
        /// Present SSO Login Web View.
        /// </summary>
        public void PresentSSOLoginScreen()
        {
            MarkAsPerformingNavigation();

            PerformNavigationAction(() =>
            {
                // Same no-animation treatment as the login screen, but the SSO web view is always
                // pushed on top, and the current activity stays in the back stack.
                Intent launchSSOLoginWebView = new Intent(AppDelegateBase.CurrentActivity, typeof(SSOLoginWebView));
                launchSSOLoginWebView.AddFlags(ActivityFlags.NoAnimation);

                AppDelegateBase.CurrentActivity.OverridePendingTransition(0, 0);

                AppDelegateBase.CurrentActivity.StartActivity(launchSSOLoginWebView);
            });
        }

        public void NavigateToMinimumScoreWarningScreen(UserExam aUserExam, Exam aExam)
        {
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchMinimumScoreWarningView = new Intent(AppDelegateBase.CurrentActivity, typeof(MinimumScoreWarningView));

                // The warning screen receives both the user's exam and the exam definition.
                AndroidStateActivity.Instance.UserExam = aUserExam;
                AndroidStateActivity.Instance.Exam = aExam;

                AppDelegateBase.CurrentActivity.StartActivity(launchMinimumScoreWarningView);
            });
        }

        public void NavigateToModuleListView(UserLearningActivity aUserLearningActivity, LearningActivityModule aLearningActivityModule, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchActivityModulesListView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityModulesListView));

                // The module list gets the user activity and the module to show through the shared
                // instance.
                AndroidStateActivity.Instance.UserLearningActivity = aUserLearningActivity;
                AndroidStateActivity.Instance.LearningActivityModule = aLearningActivityModule;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityModulesListView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToPDFWebView(LearningActivityAsset aSelectedData, User aUser, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchActivityPDFWebView = new Intent(AppDelegateBase.CurrentActivity, typeof(PDFWebView));

                // The PDF web view receives the asset and the user through the shared instance.
                AndroidStateActivity.Instance.LearningActivityAsset = aSelectedData;
                AndroidStateActivity.Instance.User = aUser;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityPDFWebView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToPurchaseWebView(User aUser, LearningActivity aLearningActivity, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityPurchaseWebView = new Intent(AppDelegateBase.CurrentActivity, typeof(PurchaseWebView));

                // The purchase web view receives the user and the learning activity being
                // purchased.
                AndroidStateActivity.Instance.User = aUser;
                AndroidStateActivity.Instance.LearningActivity = aLearningActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityPurchaseWebView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToQuestionSplitScreen(UserExam aUserExam, UserExamQuiz aUserQuiz, Category aCategoryFilter = null, int? aSelectedUserQuestionID = null, bool? isAssessment = false, bool? aRemoveCurrentControllerFromHistory = false)
        {
            MarkAsPerformingNavigation();

            this.PerformNavigationAction(() =>
            {
                // The tablet split screen always uses the AllQuestions filter. It passes the
                // optional selected question ID (null allowed) and isAssessment straight into the
                // list view model.
                AndroidStateActivity.Instance.ExamQuestionListViewModel = new ExamQuestionListViewModel(aUserExam, aUserQuiz, aCategoryFilter, Constant.QuestionListFilterType.AllQuestions, aSelectedUserQuestionID, isAssessment);

                Intent launchActivityQuestionListView_iPad = new Intent(AppDelegateBase.CurrentActivity, typeof(ExamQuestionSplitActivity_Tablet));
                // ClearTop returns to an existing split screen in the task instead of stacking a
                // second one.
                launchActivityQuestionListView_iPad.AddFlags(ActivityFlags.ClearTop);
                AppDelegateBase.CurrentActivity.StartActivity(launchActivityQuestionListView_iPad);

                if (aRemoveCurrentControllerFromHistory.HasValue && aRemoveCurrentControllerFromHistory.Value)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToReportView(UserExam aUserExam)
		{            
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchExamReportView = new Intent(AppDelegateBase.CurrentActivity, typeof(ExamReportView));

                // The report screen receives only the UserExam.
                AndroidStateActivity.Instance.UserExam = aUserExam;

                AppDelegateBase.CurrentActivity.StartActivity(launchExamReportView);
            });
		}

        public void NavigateToSettingScreen(bool aRemoveCurrentControllerFromHistory)
        {
			MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                // Settings, support and the downloaded-asset list take no parameters; only the
                // finish-current choice varies.
                Intent launchActivitySettingsView = new Intent(AppDelegateBase.CurrentActivity, typeof(SettingView));

                AppDelegateBase.CurrentActivity.StartActivity(launchActivitySettingsView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToSupportScreen(bool aRemoveCurrentControllerFromHistory)
        {
			MarkAsPerformingNavigation();
			PerformNavigationAction(() =>
            {
                Intent launchActivitySupportView = new Intent(AppDelegateBase.CurrentActivity, typeof(SupportView));

                AppDelegateBase.CurrentActivity.StartActivity(launchActivitySupportView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToVideoModalView(LearningActivityAsset aSelectedData, UserLearningActivity aManagedUserLearningActivity, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                Intent launchVideoModalView = new Intent(AppDelegateBase.CurrentActivity, typeof(VideoModalView));
                // ReorderToFront brings an existing video modal in the task forward rather than
                // creating another instance.
                launchVideoModalView.AddFlags(ActivityFlags.ReorderToFront);

                AndroidStateActivity.Instance.LearningActivityAsset = aSelectedData;
                AndroidStateActivity.Instance.UserLearningActivity = aManagedUserLearningActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchVideoModalView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToVideoModalView(string aVideoPath)
        {
            MarkAsPerformingNavigation();
            System.Console.WriteLine("NavigationUtility Android NavigateToVideoModalView");
        }

        public void PresentSCORMViewerScreen(UserLearningActivity aUserLearningActivity, SCORMModule aScormModule)
        {
            // Thin packages are not opened in the app. In that branch the navigation flag is not
            // raised and no action is queued; only a dialog is shown.
            if (!aScormModule.IsThinPackage)
            {
                MarkAsPerformingNavigation();

                PerformNavigationAction(() =>
                {
                    Intent launchScormViewer = new Intent(AppDelegateBase.CurrentActivity, typeof(ScormViewer));
                    // An existing SCORM viewer in the task is brought forward via ReorderToFront
                    // and receives the new user activity and module through the shared instance.
                    launchScormViewer.AddFlags(ActivityFlags.ReorderToFront);

                    AndroidStateActivity.Instance.UserLearningActivity = aUserLearningActivity;
                    AndroidStateActivity.Instance.SCORMModule = aScormModule;

                    AppDelegateBase.CurrentActivity.StartActivity(launchScormViewer);
                });
            }
            else
            {
                // The positive button opens the configured base site URL through
                // NavigationUtility.OpenBrowser. The negative button has no action attached.
                DialogUtility.ShowAlertDialog(
                    aTitle: "Asset Not Compatible",
                    aMessage: "This asset cannot be viewed on your mobile device, please log on to the website to view this asset instead.",
                    aPositiveButtonTitle: "Go To Website",
                    aNegativeButtonTitle: "Close",
                    aPositiveAction: () =>
                    {
                        NavigationUtility.OpenBrowser(AppConfig.BaseSiteURL);
                    },
                    aNegativeAction: null
                );
            }
        }

        public void NavigateToActivityCourseListFilterView(List<ActivitySectionAndListData> aActivitySectionAndListData, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityCourseFilterView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityFilterCourseView));

                // Opens the course filter screen with the section list. This overload leaves
                // CourseCatalogFilterType on the shared instance unchanged.
                AndroidStateActivity.Instance.ListActivitySectionAndListData = aActivitySectionAndListData;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityCourseFilterView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

		public void NavigateToActivityCourseListFilterView(List<ActivitySectionAndListData> aActivitySectionAndListData, Constant.CourseCatalogFilterType aFilterType, int aRequestCode, bool aRemoveCurrentControllerFromHistory)
		{
			MarkAsPerformingNavigation();
			this.PerformNavigationAction(() =>
			{
				Intent launchActivityCourseFilterView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityFilterCourseView));

				AndroidStateActivity.Instance.ListActivitySectionAndListData = aActivitySectionAndListData;
				AndroidStateActivity.Instance.CourseCatalogFilterType = aFilterType;

				// This overload starts the filter screen for a result under the caller-chosen
				// aRequestCode. The current activity therefore has to recognise that code in its
				// activity-result callback.
				AppDelegateBase.CurrentActivity.StartActivityForResult(launchActivityCourseFilterView, aRequestCode);

				if (aRemoveCurrentControllerFromHistory)
				{
					AppDelegateBase.CurrentActivity.Finish();
				}
			});
		}

		public void PerformErrorHandlingNavigation()
        {
            // No flag is raised here directly; the nested DismissCurrentController raises it.
            System.Console.WriteLine("NavigationUtility Android PerformErrorHandlingNavigation");

            // The work is posted to the main thread first and then queued again by
            // PerformNavigationAction inside DismissCurrentController. If the app is backgrounded
            // at that moment, the finish is deferred.
            Utility.InvokeOnMainThread(() =>
            {
                System.Console.WriteLine("PerformErrorHandlingNavigation");
                this.DismissCurrentController(false, null);
            });
        }        

        public void NavigateToCreateQuizView(int aExamID)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchCreateQuizView = new Intent(AppDelegateBase.CurrentActivity, typeof(CreateQuizView));
                // An existing quiz-creation screen is brought forward via ReorderToFront and
                // receives the exam ID.
                launchCreateQuizView.AddFlags(ActivityFlags.ReorderToFront);

                AndroidStateActivity.Instance.ExamID = aExamID;

                AppDelegateBase.CurrentActivity.StartActivity(launchCreateQuizView);
            });
        }

        public void NavigateToUserExamQuizList(int aUserExamID, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchQuizListView = new Intent(AppDelegateBase.CurrentActivity, typeof(QuizListView));

                // The quiz list is identified by the user exam ID alone.
                AndroidStateActivity.Instance.UserExamID = aUserExamID;

                AppDelegateBase.CurrentActivity.StartActivity(launchQuizListView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void DismissQuestionScreen()
        {
            MarkAsPerformingNavigation();

            this.PerformNavigationAction(() =>
            {
                // On phones the question screen closes itself with Result.Ok and an aftersubmit
                // extra set to true. The activity that started it with StartActivityForResult
                // receives this data in its activity-result callback.
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {//android does not have any delegate :(                    
                    Intent data = new Intent();
                    data.PutExtra("aftersubmit", true);
                    AppDelegateBase.CurrentActivity.SetResult(Result.Ok, data);
                    AppDelegateBase.CurrentActivity.Finish();
                }
                else
                {
                    // On tablets, DismissCurrentController runs from inside an already-running
                    // navigation lambda. It raises the flag again and goes through
                    // PerformNavigationAction, which re-checks the background state before
                    // finishing.
                    this.DismissCurrentController(true, null);
                }
            });
        }

        public void OpenBrowser(string aWebUrl)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                var uri = Android.Net.Uri.Parse(aWebUrl);
                // ACTION_VIEW lets Android pick the app that handles the URI. If no installed app
                // can handle it, StartActivity throws ActivityNotFoundException.
                var intent = new Intent(Intent.ActionView, uri);

                AppDelegateBase.CurrentActivity.StartActivity(intent);
            });
        }

        public void NavigateToPrerequisiteDetailView(LearningActivity aTargetLearningActivity, int aUserID, bool aRemoveCurrentControllerFromHistory)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchPrerequisiteDetailView = new Intent(AppDelegateBase.CurrentActivity, typeof(PrerequisiteDetailView));
                // ReorderToFront brings an existing prerequisite detail screen forward. It
                // receives the target learning activity and the user ID.
                launchPrerequisiteDetailView.AddFlags(ActivityFlags.ReorderToFront);

                AndroidStateActivity.Instance.LearningActivity = aTargetLearningActivity;
                AndroidStateActivity.Instance.UserID = aUserID;

                AppDelegateBase.CurrentActivity.StartActivity(launchPrerequisiteDetailView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
        }

        public void NavigateToUpdateUserDataView(User aUser, string aInterceptUpdateUserDataURL, bool aRemoveCurrentControllerFromHistory, Boolean afterLogin = true)
		{            
			MarkAsPerformingNavigation();

			PerformNavigationAction(() =>
			{
				Intent launchViewUserInfoView = new Intent(AppDelegateBase.CurrentActivity, typeof(UpdateUserInfoView));

                AndroidStateActivity.Instance.User = aUser;
                AndroidStateActivity.Instance.InterceptUpdateUserDataURL = aInterceptUpdateUserDataURL;
                // afterLogin defaults to true, so callers that omit it store true on the shared
                // instance.
                AndroidStateActivity.Instance.AfterLogin = afterLogin;

				AppDelegateBase.CurrentActivity.StartActivity(launchViewUserInfoView);

				if (aRemoveCurrentControllerFromHistory)
				{
					AppDelegateBase.CurrentActivity.Finish();
				}
			});
		}

        public void NavigateToDownloadableAssetDetailView(LearningActivityAsset aSelectedAsset, UserLearningActivity aUserLearningActivity, bool aRemoveCurrentControllerFromHistory)
		{
            MarkAsPerformingNavigation();

            PerformNavigationAction(() =>
            {
                Intent launchActivityDownloadableAssetDetailView = new Intent(AppDelegateBase.CurrentActivity, typeof(DownloadableAssetDetailView));

                // The downloadable asset detail screen receives the asset and the user activity as
                // a pair.
                AndroidStateActivity.Instance.LearningActivityAsset = aSelectedAsset;
                AndroidStateActivity.Instance.UserLearningActivity = aUserLearningActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityDownloadableAssetDetailView);

                if (aRemoveCurrentControllerFromHistory)
                {
                    AppDelegateBase.CurrentActivity.Finish();
                }
            });
		}

		public void NavigateToErrorView()
		{
			MarkAsPerformingNavigation();

			PerformNavigationAction(() =>
			{
				Intent launchActivity = new Intent(AppDelegateBase.CurrentActivity, typeof(NavigateErrorView));
				// ClearTask with NewTask empties the whole task, so the error screen becomes its
				// only activity, and the previous current activity is finished as well.
				launchActivity.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask | ActivityFlags.ClearTop);

				AppDelegateBase.CurrentActivity.StartActivity(launchActivity);
				AppDelegateBase.CurrentActivity.Finish();
			});
		}

        public void NavigateToReleaseQuestionFromPushNotification(UserLearningActivity aUserLearningActivity, UserExam aUserExam, int aSelectedUserQuestionID)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                // A logged-in user is required: its UserID is read directly below for the base
                // screens of the stack.
                User user = AppSession.LoggedInUser;
                // Logs the previous value of IsFromNotification before it is overwritten with
                // true.
                System.Console.WriteLine("AndroidStateActivity.Instance.IsFromNotification: " + AndroidStateActivity.Instance.IsFromNotification.ToString());
                AndroidStateActivity.Instance.IsFromNotification = true;

                // TaskStackBuilder collects intents in order, and StartActivities launches them
                // together with the last intent on top. Back then walks down through the list and
                // catalog screens added first.
                var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(AppDelegateBase.CurrentActivity);

                // Without a course catalog the stack starts at the course list. With one, the
                // catalog comes first and a course list sits above it.
                if (!AppConfig.DoCourseCatalog)
                {
                    //create intent to list view
                    Intent listViewIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));
                    AndroidStateActivity.Instance.UserID = user.UserID;
                    stackBuilder.AddNextIntent(listViewIntent);
                }
                else
                {
                    //create intent to course catalog                    
                    Intent courseCatalogViewIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseCatalogView));
                    // Every write to the shared instance happens before StartActivities, so all
                    // activities in the built stack see the final values. UserID is written
                    // repeatedly with the same value, and CourseCatalogType is set once for the
                    // whole stack.
                    AndroidStateActivity.Instance.UserID = user.UserID;
                    stackBuilder.AddNextIntent(courseCatalogViewIntent);

                    Intent courseCatalogInterestIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));
                    AndroidStateActivity.Instance.UserID = user.UserID;
                    // The catalog type is set to MyCourses so the list that sits under the catalog
                    // in the stack opens on that category.
                    AndroidStateActivity.Instance.CourseCatalogType = ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses;
                    stackBuilder.AddNextIntent(courseCatalogInterestIntent);
                }

                //create intent to detail view
                Intent activityIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityAssessmentDetailView));

                // The assessment detail screen in the stack receives the learning activity named
                // by the notification.
                AndroidStateActivity.Instance.UserLearningActivity = aUserLearningActivity;

                stackBuilder.AddNextIntent(activityIntent);

                // The exam is marked as started before the question screen is built, so aUserExam
                // must not be null.
                aUserExam.MarkUserExamAsStarted();

                // The top of the stack depends on the device idiom. Phones get the single-question
                // detail screen with isAssessment false; tablets get the split screen with it
                // true. Both use the AllQuestions filter with no quiz or category and preselect
                // aSelectedUserQuestionID.
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    //create intent to question detail activity               
                    ExamQuestionDetailViewModel viewModel = new ExamQuestionDetailViewModel(new ExamQuestionListViewModel(aUserExam, null, null, Constant.QuestionListFilterType.AllQuestions, aSelectedUserQuestionID, false));

                    AndroidStateActivity.Instance.ExamQuestionDetailViewModel = viewModel;

                    Intent questionDetailActivityIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ExamQuestionDetailActivity_Phone));

                    stackBuilder.AddNextIntent(questionDetailActivityIntent);
                }
                else
                {
                    AndroidStateActivity.Instance.ExamQuestionListViewModel = new ExamQuestionListViewModel(aUserExam, null, null, Constant.QuestionListFilterType.AllQuestions, aSelectedUserQuestionID, true);

                    Intent questionDetailActivityIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ExamQuestionSplitActivity_Tablet));

                    stackBuilder.AddNextIntent(questionDetailActivityIntent);
                }

                // Launches the whole built stack at once; nothing is started until this call.
                stackBuilder.StartActivities();

            });
        }

        /// <summary>
        /// Displays the Activity Downlaod screen via push notification.
        /// </summary>
        public void NavigateToActivityDownloadViewWithSelectedQuestion(LearningActivity aLearningActivity, bool aDoStreamAssets, int? aSelectedUserQuestionMainSystemID = null, UserExam aUserExam = null)
        {
            // Entry point used for push notifications; it opens the download screen with an
            // optional preselected question and exam.
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityDownloadView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityDownloadView));
                launchActivityDownloadView.AddFlags(ActivityFlags.ReorderToFront);

                AndroidStateActivity.Instance.LearningActivity = aLearningActivity;
                AndroidStateActivity.Instance.DoStreamAssets = aDoStreamAssets;
                // The nullable question ID and the optional UserExam are written even when null,
                // so a call without them clears any earlier selection on the shared instance.
                AndroidStateActivity.Instance.SelectedUserQuestionMainSystemID = aSelectedUserQuestionMainSystemID;
                AndroidStateActivity.Instance.UserExam = aUserExam;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityDownloadView);
            });
        }

        /// <summary>
        /// Displays the first Screen in Android via Push Notification.
        /// </summary>
        public void NavigateToHomeScreen()
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                User user = AppSession.LoggedInUser;
       
                // Builds a one-entry stack, either the course list or the catalog depending on
                // AppConfig.DoCourseCatalog. Unlike the other notification entry points, no
                // further screen is placed above it.
                AndroidStateActivity.Instance.IsFromNotification = true;

                var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(AppDelegateBase.CurrentActivity);

                if (!AppConfig.DoCourseCatalog)
                {
                    //create intent to list view
                    Intent listViewIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));
                    // A logged-in user is required here too, since its UserID is read directly.
                    AndroidStateActivity.Instance.UserID = user.UserID;
                    stackBuilder.AddNextIntent(listViewIntent);
                }
                else
                {
                    //create intent to course catalog                    
                    Intent courseCatalogViewIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseCatalogView));
                    AndroidStateActivity.Instance.UserID = user.UserID;
                    stackBuilder.AddNextIntent(courseCatalogViewIntent);
                }

                stackBuilder.StartActivities();               
            });
        }

        /// <summary>
        /// Displays the TimeRelease Exam Download Screen via Push Notification.
        /// </summary>
        public void NavigateToTimeReleaseExamDownloadView(int aUserExamMainSystemID, int aSelectedQuestionMainSystemID, Exam aExam = null, UserExam aUserExam = null)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                User user = AppSession.LoggedInUser;

                // Uses the same base stack as the release-question path, topped by
                // NotificationDetailView instead of the question screens.
                AndroidStateActivity.Instance.IsFromNotification = true;

                var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(AppDelegateBase.CurrentActivity);

                if (!AppConfig.DoCourseCatalog)
                {
                    //create intent to list view
                    Intent listViewIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));
                    AndroidStateActivity.Instance.UserID = user.UserID;
                    stackBuilder.AddNextIntent(listViewIntent);
                }
                else
                {
                    //create intent to course catalog                    
                    Intent courseCatalogViewIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseCatalogView));
                    AndroidStateActivity.Instance.UserID = user.UserID;
                    stackBuilder.AddNextIntent(courseCatalogViewIntent);

                    Intent courseCatalogInterestIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));
                    AndroidStateActivity.Instance.UserID = user.UserID;
                    AndroidStateActivity.Instance.CourseCatalogType = ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses;
                    stackBuilder.AddNextIntent(courseCatalogInterestIntent);
                }
                                              
                Intent activityIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(NotificationDetailView));
                activityIntent.AddFlags(ActivityFlags.ReorderToFront);

                // aExam and aUserExam default to null and are written as such, replacing any
                // earlier Exam and UserExam on the shared instance.
                AndroidStateActivity.Instance.UserExamMainSystemID = aUserExamMainSystemID;
                AndroidStateActivity.Instance.SelectedUserQuestionMainSystemID = aSelectedQuestionMainSystemID;
                AndroidStateActivity.Instance.Exam = aExam;
                AndroidStateActivity.Instance.UserExam = aUserExam;

                stackBuilder.AddNextIntent(activityIntent);

                stackBuilder.StartActivities();            
            });
        }

        /// <summary>
        /// Displays the Modal Message Screen in Android.
        /// </summary>
        /// <param name="aDisplayAllUnreadMessage">If set to <c>true</c> a display all unread message.</param>
        public void NavigateToMessageAppModalView(bool aDisplayAllUnreadMessage)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent intent = new Intent(AppDelegateBase.CurrentActivity, typeof(MessageAppModalView));

                // The two MessageAppModalView overloads each write only their own property: this
                // one DisplayAllUnreadMessage, the next one SelectedMobileAppMessage. The property
                // not written is left as it was.
                AndroidStateActivity.Instance.DisplayAllUnreadMessage = aDisplayAllUnreadMessage;

                AppDelegateBase.CurrentActivity.StartActivity(intent);
            });
        }

        public void NavigateToMessageAppModalView(MobileAppMessage aSelectedMobileAppMessage)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent intent = new Intent(AppDelegateBase.CurrentActivity, typeof(MessageAppModalView));

                AndroidStateActivity.Instance.SelectedMobileAppMessage = aSelectedMobileAppMessage;

                AppDelegateBase.CurrentActivity.StartActivity(intent);
            });
        }

        public void NavigateToLearningActivityOverviewScreen(UserLearningActivity aTargetUserActivity)
        {
            MarkAsPerformingNavigation();
            this.PerformNavigationAction(() =>
            {
                Intent launchActivityDetailView = new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityOverviewView));

                // The overview screen receives the user's learning activity through the shared
                // instance.
                AndroidStateActivity.Instance.UserLearningActivity = aTargetUserActivity;

                AppDelegateBase.CurrentActivity.StartActivity(launchActivityDetailView);
            });
        }

        public void NavigateToGenericWebView(string aTitle, string aWebUrl, bool aDoSupportCloseFromJavascript)
        {
            MarkAsPerformingNavigation();
            PerformNavigationAction(() =>
            {
                var intent = new Intent(AppDelegateBase.CurrentActivity, typeof(GenericWebView));
                // Unlike most screens here, the generic web view receives its settings as Intent
                // extras under DoSupportCloseFromJavascript, TargetUrl and Title, so the receiving
                // activity must read exactly these key names.
                intent.PutExtra("DoSupportCloseFromJavascript", aDoSupportCloseFromJavascript);
                intent.PutExtra("TargetUrl", aWebUrl);
                intent.PutExtra("Title", aTitle);

                AppDelegateBase.CurrentActivity.StartActivity(intent);
            });
        }

        /// <summary>
        /// Request codes for StartActivityForResult calls made in this class. A result handler
        /// compares the returned code with this constant to know the finished activity was the
        /// phone question detail screen.
        /// </summary>
        public class ActivityForResultRequestCode
        {
            public const int ExamQuestionDetailActivity_Phone = 99;
        }

        #region SSOLogoutHelper Class

        /// <summary>
        /// Performs SSO logout by loading the configured logout URL in a WebView that is not
        /// attached to any layout here.
        /// </summary>
        private class SSOLogoutHelper
        {
            /// <summary>
            /// The static field holds the logout WebView from its creation until a page finishes
            /// loading, which keeps it reachable while the request is in flight.
            /// </summary>
            private static WebView m_logoutWebView = null;

            private static SSOLogoutHelper m_instance = null;

            public class SSOLogoutWebViewClient : WebViewClient
            {
                /// <summary>
                /// Loads each redirect or link inside the same WebView, so the logout flow does not
                /// hand off to an external app. Returning false leaves handling of the URL to the
                /// WebView itself.
                /// </summary>
                public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
                {
                    view.LoadUrl(request.Url.ToString());
                    return false;
                }

                public override void OnPageFinished(WebView view, string url)
                {
                    base.OnPageFinished(view, url);
                    // Dropping the static reference once a page has finished lets the WebView be
                    // released.
                    SSOLogoutHelper.m_logoutWebView = null;
                }
            }

            public static SSOLogoutHelper Instance
            {
                get
                {
                    // Creates the single helper lazily on first access and returns the same
                    // instance afterwards.
                    if (m_instance == null)
                    {
                        m_instance = new SSOLogoutHelper();
                    }
                    return m_instance;
                }
            }

            public void LogoutFromSSO()
            {
                // Each call replaces any WebView still held from an earlier logout. The new one
                // uses the current activity as its context.
                m_logoutWebView = new WebView(AppDelegateBase.CurrentActivity);
                m_logoutWebView.SetWebViewClient(new SSOLogoutWebViewClient());
                // AppConfig.SSOLogoutURL must be set; Logout checks that it is not null or empty
                // before calling this.
                m_logoutWebView.LoadUrl(AppConfig.SSOLogoutURL);
            }
        }

        #endregion
    }
}
