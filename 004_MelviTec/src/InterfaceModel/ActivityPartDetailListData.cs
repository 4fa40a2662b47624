/*
 * Builds the ordered list of rows that describe a learning activity's parts for one learner:
 * overview, pre-test, course modules, child activities with optional prerequisite rows, post-test,
 * assessment exam, assignment, bonus content and evaluation. Each row gets a progress fraction,
 * completion, failure and accessibility flags, a button action and display colours.
 * GetPartDetailDataList first fetches the learner's exams, asset view history and other records,
 * then appends parts in that fixed order. Several later parts unlock only when the rows added
 * before them are complete, so the order of the sections is part of the rules. The next-part
 * helpers search that list after a given row, and GetActivityDetailProgressList turns it into one
 * progress value per activity. When no user activity is given, rows keep constructor defaults and
 * several parts are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelviTec.BusinessModel;

namespace MelviTec.InterfaceModel
{
  /// <summary>
  /// One row of an activity's part list: which part it is, its label, progress and state flags, the
  /// action its button offers and its colours. Rows are created by the constructor with neutral
  /// defaults and then filled in by GetPartDetailDataList.
  /// </summary>
  public class ActivityPartDetailListData
  {
    #region Private Variable

    /// <summary>
    /// Hex colour strings for the progress island and bar. Blue appears only on the Overview row.
    /// Green marks passed or completed parts and is also the default bar colour. Red marks failed
    /// exams or activities. Dark grey is the island colour of parts still in progress.
    /// </summary>
    private const string c_blueIslandColor = "#2d75eb";
    private const string c_redIslandColor = "#D10000";
    private const string c_greenIslandColor = "#5DA909";
    private const string c_islandDarkGreyColor = "#616161";

    #endregion


    #region Public Static Method

    /// <summary>
    /// Returns the part rows for aActivity in display order. Each section adds its row only when
    /// the activity has that part, for example a PreExamID or a positive AssignmentCount. The
    /// per-learner fields are filled only when aUserActivity is non-null. Gating sections read
    /// _retval as it stands when they run, so a part's accessibility depends on the rows already
    /// added. Child activities may call this method again for themselves, so the recursion follows
    /// the child tree.
    /// </summary>
    public static List<ActivityPartDetailListData> GetPartDetailDataList(LearningActivity aActivity, UserLearningActivity aUserActivity)
    {
      List<ActivityPartDetailListData> _retval = new List<ActivityPartDetailListData>();

      // Reused for each row; every section assigns a new instance to it before setting any fields.
      ActivityPartDetailListData _data;

      // Stays true unless the Assignment section finds an assignment with no SubmissionDate.
      // BonusContent and Evaluation read it, so unsubmitted assignments still block them even
      // though they leave the Assignment row out of their own check.
      bool _doesPreviousActivityCompleted = true;

      #region Exam
      // Collects every exam ID the activity has so the learner's exams come back in one call; the
      // exam sections later pick their exam out of this result by ExamID.
      List<Int32> _activityExamIDList = new List<Int32>();

      if (aActivity.PreExamID.HasValue == true)
      {
        _activityExamIDList.Add(aActivity.PreExamID.Value);
        AppLogger.Debug(String.Format("Activity With MainSystemID: {0} - Has PreExam with ID: {1}", aActivity.MainSystemID, aActivity.PreExamID.Value));
      }

      if (aActivity.PostExamID.HasValue == true)
      {
        _activityExamIDList.Add(aActivity.PostExamID.Value);
        AppLogger.Debug(String.Format("Activity With MainSystemID: {0} - Has PostExam with ID: {1}", aActivity.MainSystemID, aActivity.PostExamID.Value));
      }

      if (aActivity.AssessmentExamID.HasValue == true)
      {
        _activityExamIDList.Add(aActivity.AssessmentExamID.Value);
        AppLogger.Debug(String.Format("Activity With MainSystemID: {0} - Has AssessmentExam with ID: {1}", aActivity.MainSystemID, aActivity.AssessmentExamID.Value));
      }

      // Stays empty without a user activity; the exam sections only read it inside their
      // aUserActivity checks.
      List<UserExam> _userExamList = new List<UserExam>();
      if (aUserActivity != null)
      {
        _userExamList = UserExam.GetUserExamsByExamIDListAndUserID(_activityExamIDList, aUserActivity.UserID);
      }
      #endregion

      // Assets are loaded for the whole activity; the learning content and bonus sections split
      // them later by IsInPhase1 and IsInPhase2.
      List<LearningActivityAsset> _learningActivityAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(aActivity.LearningActivityID);
      List<Int32> _learningActivityAssetIDList = _learningActivityAssetList.Select(x => x.LearningActivityAssetID).ToList();      
      // View history is loaded only for a learner; with no user activity the list stays empty, and
      // nothing reads it outside the user branches.
      List<LearningActivityAssetViewHistory> _learningActivityAssetViewHistoryList = new List<LearningActivityAssetViewHistory>();
      if(aUserActivity != null)
      {
        _learningActivityAssetViewHistoryList = LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetIDList(aUserActivity.UserLearningActivityID, _learningActivityAssetIDList);
      }
      
      // Only the count matters here: any information row makes the Overview part appear.
      List<LearningActivityInformation> _learningActivityInformationList = LearningActivityInformation.GetLearningActivityInformationsByLearningActivityID(aActivity.LearningActivityID);

      #region Activity Part Overview
      // The Overview row is always marked complete and accessible, so it never blocks the parts
      // that check earlier rows. Its button is View, with blue colours and full progress.
      if (_learningActivityInformationList.Count > 0)
      {
        _data = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.Overview, null);
        _data.PartName = LanguageManager.LocalizedWord.Overview;
        
        _data.IsComplete = true;
        _data.IsFailed = false;
        _data.Action = PartAction.View;
        _data.IsAccessible = true;
        _data.ProgressIslandColor = c_blueIslandColor;
        _data.ProgressBarColor = c_blueIslandColor;

        _data.Progress = 1;
        // PartImage is set on the Overview row alone among the rows built here.
        _data.Status = PartStatus.PartImage;

        _retval.Add(_data);
      }
      #endregion

      #region Activity Part PreExam
      // The pre-test row is added even without a learner. In that case it keeps the constructor
      // defaults: not complete, not accessible and NoAction.
      if (aActivity.PreExamID.HasValue == true)
      {
        AppLogger.Debug(String.Format("Add PreExam Part For Activity With MainSystemID: {0}", aActivity.MainSystemID));

        _data = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.PreExam, null);
        _data.PartName = "Pre-Test";

        if (aUserActivity != null)
        {
          // Finds the learner's exam record for the pre-exam among the records fetched at the top.
          UserExam _userExam = _userExamList.Where(x => x.ExamID == aActivity.PreExamID.Value).FirstOrDefault();

          _data.IsComplete = (aUserActivity.PreExamCompletionTime != null);
          _data.IsFailed = (_userExam.UserExamStatusID == Constant.UserExamStatus.Failed);
          // The pre-test is not gated by earlier rows. It is open until PreExamCompletionTime is
          // set and closed after that.
          _data.IsAccessible = !_data.IsComplete;

          // Progress is answered questions over total questions. For example, 6 of 20 gives 0.3,
          // and ProgressText shows 30 percent in the current culture's p0 percent format.
          _data.Progress = (double)_userExam.AnsweredQuestionCount / (double)_userExam.TotalQuestionCount;
          _data.ProgressText = _data.Progress.ToString("p0");

          // Passed turns the row green and Failed turns it red; any other exam status keeps the
          // in-progress look, a grey island over a green bar.
          if (_userExam.UserExamStatusID == Constant.UserExamStatus.Passed)
          {
            _data.Status = PartStatus.Success;
            _data.ProgressIslandColor = c_greenIslandColor;
            _data.ProgressBarColor = c_greenIslandColor;
          }
          else if (_userExam.UserExamStatusID == Constant.UserExamStatus.Failed)
          {
            _data.Status = PartStatus.Failed;
            _data.ProgressIslandColor = c_redIslandColor;
            _data.ProgressBarColor = c_redIslandColor;
          }
          else
          {
            _data.Status = PartStatus.Text;
            _data.ProgressIslandColor = c_islandDarkGreyColor;
            _data.ProgressBarColor = c_greenIslandColor;
          }

          // A completed pre-test offers no action, unlike later parts, which offer Review. A
          // started pre-test offers Continue and an unstarted one Start.
          if (aUserActivity.PreExamCompletionTime != null)
          {
            _data.Action = PartAction.NoAction;
          }
          else if (aUserActivity.PreExamStartTime != null)
          {
            _data.Action = PartAction.Continue;
          }
          else
          {
            _data.Action = PartAction.Start;
          }
        }

        _retval.Add(_data);
      }
      #endregion

      #region Activity Part Learning Material      
      // The course modules row appears when the activity has phase 1 assets or modules. With
      // modules but no phase 1 assets, progress stays at the default 0.
      if ((aActivity.Phase1LearningAssetCount > 0 || aActivity.HasModules))
      {
        AppLogger.Debug(String.Format("Add Learning Material Part For Activity With MainSystemID: {0}", aActivity.MainSystemID));

        _data = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.LearningContent, null);
        _data.PartName = "Course Modules";

        if (aUserActivity != null)
        {

          // IDs of the phase 1 assets, used to keep only the view history that belongs to those
          // assets.
          List<Int32> _activityAssetPhase1IDList = _learningActivityAssetList.
                                                    Where(x => x.IsInPhase1 == true).
                                                    Select(x => x.LearningActivityAssetID).ToList();

          // Keeps only finished views of phase 1 assets, so partly viewed assets add nothing to
          // progress.
          List<LearningActivityAssetViewHistory> _phase1ActivityAssetViewHistoryList = _learningActivityAssetViewHistoryList.
                                                                                        Where(x =>
                                                                                              _activityAssetPhase1IDList.Contains(x.LearningActivityAssetID) == true &&
                                                                                              x.HasFinished == true
                                                                                        ).ToList();


          // The guard leaves progress at 0 when there are no phase 1 assets. Otherwise finished
          // over total: 3 finished views of 4 phase 1 assets give 0.75.
          if (_activityAssetPhase1IDList.Count > 0)
          {
            _data.Progress = (double)_phase1ActivityAssetViewHistoryList.Count / (double)(_activityAssetPhase1IDList.Count);
          }
          _data.ProgressText = _data.Progress.ToString("p0");

          _data.IsComplete = (aUserActivity.LearningCompletionTime != null);
          _data.IsFailed = false;

          // True when any row already in _retval is incomplete. At this point only the pre-test
          // can be incomplete, since the Overview row is always complete.
          Boolean _doesPreviousActivityPartNotCompleted = _retval.Where(x => x.IsComplete == false).Any();

          _data.IsAccessible = !_doesPreviousActivityPartNotCompleted;

          // An accessible row gets Review when learning has a completion time, Continue when it
          // has only a start time, and Start otherwise; a locked row gets NoAction.
          if (_data.IsAccessible == true)
          {
            if (aUserActivity.LearningCompletionTime != null)
            {
              _data.Action = PartAction.Review;
            }
            else if (aUserActivity.LearningStartTime != null)
            {
              _data.Action = PartAction.Continue;
            }
            else
            {
              _data.Action = PartAction.Start;
            }
          }
          else
          {
            _data.Action = PartAction.NoAction;
          }

          if (aUserActivity.LearningCompletionTime != null)
          {
            _data.Status = PartStatus.Success;
            _data.ProgressIslandColor = c_greenIslandColor;
            _data.ProgressBarColor = c_greenIslandColor;
          }
          else
          {
            _data.Status = PartStatus.Text;
            _data.ProgressIslandColor = c_islandDarkGreyColor;
            _data.ProgressBarColor = c_greenIslandColor;
            // For incomplete learning this line replaces the action chosen above. An accessible
            // row shows Start whether or not LearningStartTime is set, and a locked row keeps
            // NoAction.
            _data.Action = _data.IsAccessible == true ? PartAction.Start : PartAction.NoAction;
          }
        }

        _retval.Add(_data);
      }
      #endregion
      
      #region Child Activity
      // Child rows are built only for a learner; without aUserActivity this section adds nothing.
      if (aActivity.HasChildActivity == true)
      {
        AppLogger.Debug(String.Format("Add Child Activity Part For Activity With MainSystemID: {0}", aActivity.MainSystemID));

        if (aUserActivity != null)
        {
          // Computed once before the loop from the rows added so far. It reflects the parts before
          // this section, not earlier children in the same loop.
          Boolean _doesPreviousActivityPartNotCompleted = _retval.Where(x => x.IsComplete == false).Any();

          // The child list carries per-child access, completion, purchase and price data, which
          // the loop copies onto each row.
          List<ActivitySectionAndListData.ActivityData> _childActivityList = ActivitySectionAndListData.GetMultipartChildActivityListData(aUserActivity.UserID, aActivity).ActivityDataList;

          //get cc5
          LearningActivity _cc5LearningActivity = _childActivityList.Where(x => x.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.LiveCourse).Select(x => x.LearningActivity).FirstOrDefault();
          
          // The learner's live session is found through their first registration for the first
          // LiveCourse child. It stays null when there is no such child or no registration.
          LiveLearningActivitySession _liveLearningActivitySession = null;
          if(_cc5LearningActivity != null)
          {
            UserLiveLearningActivitySessionRegistration _userLiveLearningActivitySessionRegistration = UserLiveLearningActivitySessionRegistration.GetFirstUserLiveLearningActivitySessionRegistrationByUserIDAndLearningActivityID(aUserActivity.UserID, _cc5LearningActivity.LearningActivityID);
            if(_userLiveLearningActivitySessionRegistration != null)
            {
              _liveLearningActivitySession = LiveLearningActivitySession.GetLiveLearningActivitySessionByLiveLearningActivitySessionID(_userLiveLearningActivitySessionRegistration.LiveLearningActivitySessionID);
            }
          }

          // Each child produces one ChildActivity row. When the child has a PrerequisiteName, a
          // ChildActivityPrerequisite row is added just before it.
          foreach (ActivitySectionAndListData.ActivityData _child in _childActivityList)
          {
            _data = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.ChildActivity, _child);
            // Whitespace runs are collapsed and the parent title is stripped from the front. With
            // a title of "Course A", the child name "Course A  -  Part 1" becomes "Course A - Part
            // 1", then " - Part 1", and finally "Part 1" once leading non-alphanumeric characters
            // are removed.
            _data.PartName = Regex.Replace(_child.ActivityName, @"\s+", " ");
            _data.PartSubtitle = _child.ActivitySubtitle;

            // The parent title is collapsed the same way, so the prefix check compares two
            // collapsed strings.
            string _strippedActivityTitle = Regex.Replace(aActivity.Title, @"\s+", " ");

            if (_data.PartName.StartsWith(_strippedActivityTitle))
            {
              _data.PartName = _data.PartName.Substring(_strippedActivityTitle.Length);
              _data.PartName = Regex.Replace(_data.PartName, @"^[^a-zA-Z0-9]+", "");
            }

            // True once the live session's start time has passed in UTC; false when the learner
            // has no session.
            Boolean _hasCC5LiveEvaluationActivityStarted = _liveLearningActivitySession != null && DateTime.UtcNow > _liveLearningActivitySession.SessionStartTimeUTC;

            // Reference comparison with the LiveCourse child picked above, so only that exact
            // child object counts.
            Boolean _isChildCC5 = _child.LearningActivity == _cc5LearningActivity;
            Boolean _doesChildHaveModuleOrDirectAsset = (_child.LearningActivity.HasModules == true || _child.LearningActivity.Phase1LearningAssetCount > 0);

            // Once the live session has started, a child with no modules and no phase 1 assets,
            // other than the live course itself, is made inaccessible. Children with content are
            // unaffected.
            Boolean _isChildUnlockedByCC5 = _hasCC5LiveEvaluationActivityStarted && _isChildCC5 == false && _doesChildHaveModuleOrDirectAsset == false;

            // A child is open only when every row before the child section is complete, the child
            // data grants access, and the live-session rule above does not apply.
            _data.IsAccessible = (_doesPreviousActivityPartNotCompleted == false && _child.HasAccess == true && _isChildUnlockedByCC5 == false);
            _data.IsComplete = _child.IsActivityCompleted;
            // Failure comes from the child's own learner record; a child the learner has no record
            // for is never failed.
            _data.IsFailed = _child.UserLearningActivity != null ? (_child.UserLearningActivity.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Failed) : false;
            _data.DoRequirePurchase = _child.DoRequirePurchase;
            _data.Price = _child.Price;

            // Assessment-exam children take their progress from their exam's questions; other
            // children take it from their own parts.
            if (_child.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.AssessmentExam)
            {
              UserExam _userAssessmentExam = _child.UserAssessmentExam;

              if (_userAssessmentExam == null)
              {
                _data.Progress = 0;
                _data.ProgressText = _data.Progress.ToString("p0");
              }
              else
              {
                List<UserQuestion> _userQuestionList = UserQuestion.GetUserQuestionsByUserExamID(_userAssessmentExam.UserExamID);

                Int32 answeredQuestionCount;
                Int32 totalQuestionCount;

                // For practice exams only questions that belong to the exam's quizzes count. Quiz
                // IDs lead to quiz-question links, whose UserQuestionIDs filter the exam's
                // questions. With 10 such questions and 4 answered, progress is 0.4; with none, it
                // is 0.
                if (_child.AssessmentExam.IsPracticeExam == true)
                {
                  List<UserExamQuiz> _userExamQuizList = UserExamQuiz.GetUserExamQuizsByUserExamID(_userAssessmentExam.UserExamID);

                  List<Int32> _userExamQuizIDList = _userExamQuizList.Select(x => x.UserExamQuizID).ToList();
                  List<UserExamQuizQuestion> _userExamQuizQuestionList = UserExamQuizQuestion.GetUserExamQuizQuestionsByUserExamQuizIDList(_userExamQuizIDList);

                  List<Int32> _userQuestionIDInQuizList = _userExamQuizQuestionList.Select(x => x.UserQuestionID).ToList();
                  List<UserQuestion> _userQuizQuestionList = _userQuestionList.Where(x => _userQuestionIDInQuizList.Contains(x.UserQuestionID) == true).ToList();

                  if (_userQuizQuestionList.Count > 0)
                  {
                    answeredQuestionCount = _userQuizQuestionList.Where(x => x.HasAnswered == true).Count();
                    totalQuestionCount = _userQuizQuestionList.Count();

                    _data.Progress = (float)answeredQuestionCount / (float)totalQuestionCount;
                  }
                  else
                  {
                    _data.Progress = 0;
                  }                  
                }
                else
                {
                  // Non-practice exams use the counts stored on the user exam; for example, 15
                  // answered of 20 gives 0.75.
                  answeredQuestionCount = _userAssessmentExam.AnsweredQuestionCount;
                  totalQuestionCount = _userAssessmentExam.TotalQuestionCount;

                  _data.Progress = (float)answeredQuestionCount / (float)totalQuestionCount;
                }

                _data.ProgressText = _data.Progress.ToString("p0");
              }
            }
            else
            {
              // Completed parts are counted from the child's learner record, or 0 without one.
              // Total parts are counted from the child's definition.
              Int32 _childCompletedActivityPartCount = _child.UserLearningActivity != null ? _child.UserLearningActivity.GetCompletedActivityParts(null).Count() : 0;
              Int32 _childTotalActivityPartCount = _child.LearningActivity.GetActivityParts().Count();
            
              // A child with no parts shows all or nothing, depending on whether it is complete.
              if (_childTotalActivityPartCount == 0)
              {
                _data.Progress = _data.IsComplete == true ? 1 : 0;
                _data.ProgressText = _data.Progress.ToString("p0");
              }
              else if (_childTotalActivityPartCount == 1)
              {
                // With a single part, a downloaded child builds its own part list through this
                // method and uses the first row's progress. An undownloaded child uses its stored
                // Progress, and no learner record gives 0.
                if (_child.UserLearningActivity != null && _child.UserLearningActivity.IsDownloaded == true)
                {
                  List<ActivityPartDetailListData> _childActivityDetailPartList = GetPartDetailDataList(_child.LearningActivity, _child.UserLearningActivity);
                  _data.Progress = _childActivityDetailPartList[0].Progress;
                }
                else if (_child.UserLearningActivity != null && _child.UserLearningActivity.IsDownloaded == false)
                {
                  _data.Progress = _child.UserLearningActivity.Progress;
                }
                else
                {
                  _data.Progress = 0;
                }

                _data.ProgressText = _data.Progress.ToString("p0");
              }
              else
              {
                // With several parts, progress is completed over total; for example, 2 of 5 gives
                // 0.4 and shows 40 percent.
                _data.Progress = (double)_childCompletedActivityPartCount / (double)_childTotalActivityPartCount;
                _data.ProgressText = _data.Progress.ToString("p0");
              }
            }

            // A ReleaseDate later than DateTime.UtcNow locks an otherwise accessible child and
            // shows the child's access restriction reason.
            if (_data.IsAccessible == true)
            {
              if(_child.LearningActivity.ReleaseDate.HasValue)
              {
                DateTime _releaseDate = _child.LearningActivity.ReleaseDate.Value;

                if(_releaseDate > DateTime.UtcNow)
                {
                  _data.IsAccessible = false;
                  _data.PartLockedReason = _child.AccessRestrictionReason;
                }                
              }
            }

            // Accessible children get Review when complete, and otherwise Continue or Start
            // depending on IsActivityStarted. Locked children show the purchase action if purchase
            // is required, else Locked with the restriction reason.
            if(_data.IsAccessible == true)
            {
              if (_data.IsComplete == true)
              {
                _data.Action = PartAction.Review;
              }
              else
              {
                _data.Action = _child.IsActivityStarted ? PartAction.Continue : PartAction.Start;
              }
            }
            else if(_data.DoRequirePurchase == true)
            {
              _data.Action = PartAction.RequirePurchase;
            }
            else
            {
              _data.Action = PartAction.Locked;
              _data.PartLockedReason = _child.AccessRestrictionReason;
            }

            // Status and colours follow the child's learner status. Without a learner record, the
            // constructor's in-progress look stays.
            if (_child.UserLearningActivity != null)
            {
              if (_child.UserLearningActivity.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Completed)
              {
                _data.Status = PartStatus.Success;
                _data.ProgressIslandColor = c_greenIslandColor;
                _data.ProgressBarColor = c_greenIslandColor;
              }
              else if (_child.UserLearningActivity.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Failed)
              {
                _data.Status = PartStatus.Failed;
                _data.ProgressIslandColor = c_redIslandColor;
                _data.ProgressBarColor = c_redIslandColor;
              }
              else
              {
                _data.Status = PartStatus.Text;
                _data.ProgressIslandColor = c_islandDarkGreyColor;
                _data.ProgressBarColor = c_greenIslandColor;
              }
            }

            //Populate equal precondition column
            if(String.IsNullOrEmpty(_child.LearningActivity.PrerequisiteName) == false)
            {
              // The prerequisite row shares the child's data and is always accessible. Its
              // progress is the average of the prerequisite groups computed below, and its
              // completion decides whether the child row is open.
              ActivityPartDetailListData _childPrerequisitePartData = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.ChildActivityPrerequisite, _child);

              _childPrerequisitePartData.PartName = _child.LearningActivity.PrerequisiteName;

              // The child's collapsed name is stripped from the front of the prerequisite name,
              // the same way the parent title is stripped from child names.
              string _strippedChildActivityTitle = Regex.Replace(_child.ActivityName, @"\s+", " ");

              if (_childPrerequisitePartData.PartName.StartsWith(_strippedChildActivityTitle))
              {
                _childPrerequisitePartData.PartName = _childPrerequisitePartData.PartName.Substring(_strippedChildActivityTitle.Length);
                _childPrerequisitePartData.PartName = Regex.Replace(_childPrerequisitePartData.PartName, @"^[^a-zA-Z0-9]+", "");
              }

              _childPrerequisitePartData.IsAccessible = true;

              // All of the learner's activity records are loaded for each child that has a
              // prerequisite name, so each prerequisite can be matched by LearningActivityID.
              List<UserLearningActivity> _userLearningActivityList = UserLearningActivity.GetUserLearningActivitysByUserID(_child.UserID);

              // Prerequisites are split by WaitOnAllPrerequisites. The all-of group adds one value
              // per prerequisite; the one-of group adds only its highest value.
              List<LearningActivityPrerequisite> _learningActivityPrerequisiteList = LearningActivityPrerequisite.GetLearningActivityPrerequisitesByTargetLearningActivityID(_child.LearningActivity.LearningActivityID);
              List<Int32> _prerequisiteCompleteAllIDList = _learningActivityPrerequisiteList.Where(x => x.WaitOnAllPrerequisites == true).Select(x => x.PrerequisiteLearningActivityID).ToList();
              List<Int32> _prerequisiteCompleteOneIDList = _learningActivityPrerequisiteList.Where(x => x.WaitOnAllPrerequisites == false).Select(x => x.PrerequisiteLearningActivityID).ToList();

              // Time-based rules are split the same way. Their prerequisites are loaded in one
              // call for every rule ID, then sorted into the all-of or one-of list by rule ID.
              List<LearningActivityTimeBasedPrerequisiteRule> _learningActivityTimeBasedPrerequisiteRule = LearningActivityTimeBasedPrerequisiteRule.GetLearningActivityTimeBasedPrerequisiteRulesByTargetLearningActivityID(_child.LearningActivity.LearningActivityID);
              List<Int32> _learningActivityTimeBasedPrerequisiteRuleIDAllOfList = _learningActivityTimeBasedPrerequisiteRule.Where(x => x.WaitOnAllPrerequisites == true).Select(x => x.LearningActivityTimeBasedPrerequisiteRuleID).ToList();
              List<Int32> _learningActivityTimeBasedPrerequisiteRuleIDOneOfList = _learningActivityTimeBasedPrerequisiteRule.Where(x => x.WaitOnAllPrerequisites == false).Select(x => x.LearningActivityTimeBasedPrerequisiteRuleID).ToList();
              List<Int32> _learningActivityTimeBasedPrerequisiteRuleIDList = new List<int>();
              _learningActivityTimeBasedPrerequisiteRuleIDList.AddRange(_learningActivityTimeBasedPrerequisiteRuleIDAllOfList);
              _learningActivityTimeBasedPrerequisiteRuleIDList.AddRange(_learningActivityTimeBasedPrerequisiteRuleIDOneOfList);

              List<LearningActivityTimeBasedPrerequisite> _learningActivityTimeBasedPrerequisiteList = LearningActivityTimeBasedPrerequisite.GetLearningActivityTimeBasedPrerequisitesByLearningActivityTimeBasedPrerequisiteRuleIDList(_learningActivityTimeBasedPrerequisiteRuleIDList);
              List<LearningActivityTimeBasedPrerequisite> _prerequisiteTimeBasedCompleteAllIDList = _learningActivityTimeBasedPrerequisiteList.Where(x => _learningActivityTimeBasedPrerequisiteRuleIDAllOfList.Contains(x.LearningActivityTimeBasedPrerequisiteRuleID) == true).ToList();
              List<LearningActivityTimeBasedPrerequisite> _prerequisiteTimeBasedCompleteOneIDList = _learningActivityTimeBasedPrerequisiteList.Where(x => _learningActivityTimeBasedPrerequisiteRuleIDOneOfList.Contains(x.LearningActivityTimeBasedPrerequisiteRuleID) == true).ToList();

              // Collects one value per all-of prerequisite and one maximum per non-empty one-of
              // group; the prerequisite row's progress is their average.
              List<double> _prerequisiteProgressList = new List<double>();

              //no prerequisite
              if (_prerequisiteCompleteAllIDList.Count() == 0 && _prerequisiteCompleteOneIDList.Count() == 0 && _prerequisiteTimeBasedCompleteAllIDList.Count() == 0 && _prerequisiteTimeBasedCompleteOneIDList.Count() == 0)
              {
                // With no prerequisites of any kind, the child row is completed and added here and
                // the loop moves on. No prerequisite row is added, and the accessibility computed
                // above is kept.
                _data.LearningActivity = _child.LearningActivity;
                _data.UserLearningActivity = _child.UserLearningActivity;
                _data.UserLearningActivityCatalog = _child.UserLearningActivityCatalog;
                _retval.Add(_data);
                continue;
              }

              if (_prerequisiteCompleteAllIDList.Count() > 0)
              {
                // A completed prerequisite counts as 1, an unfinished one as its stored Progress,
                // and one the learner has no record for as 0.
                foreach (Int32 _currentPrerequisiteCompleteAllID in _prerequisiteCompleteAllIDList)
                {
                  UserLearningActivity _prerequisiteUserLearningActivity = _userLearningActivityList.Where(x => x.LearningActivityID == _currentPrerequisiteCompleteAllID).FirstOrDefault();

                  if (_prerequisiteUserLearningActivity != null)
                  {
                    if (_prerequisiteUserLearningActivity.IsActivityCompleted == true)
                    {
                      _prerequisiteProgressList.Add(1);
                    }
                    else
                    {
                      _prerequisiteProgressList.Add(_prerequisiteUserLearningActivity.Progress);
                    }
                  }
                  else
                  {
                    _prerequisiteProgressList.Add(0);
                  }
                }
              }

              if (_prerequisiteCompleteOneIDList.Count() > 0)
              {
                List<double> _maxPrerequisiteProgressList = new List<double>();

                foreach (Int32 _currentPrerequisiteCompleteOneID in _prerequisiteCompleteOneIDList)
                {
                  UserLearningActivity _prerequisiteUserLearningActivity = _userLearningActivityList.Where(x => x.LearningActivityID == _currentPrerequisiteCompleteOneID).FirstOrDefault();

                  if (_prerequisiteUserLearningActivity != null)
                  {
                    if (_prerequisiteUserLearningActivity.IsActivityCompleted == true)
                    {
                      _maxPrerequisiteProgressList.Add(1);
                    }
                    else
                    {
                      _maxPrerequisiteProgressList.Add(_prerequisiteUserLearningActivity.Progress);
                    }
                  }
                  else
                  {
                    _maxPrerequisiteProgressList.Add(0);
                  }
                }

                // Only the best option counts: with one-of prerequisites at 0.2 and 0.7, the group
                // adds 0.7.
                Double _maxPrerequisiteProgress = _maxPrerequisiteProgressList.Max();
                _prerequisiteProgressList.Add(_maxPrerequisiteProgress);
              }

              if (_prerequisiteTimeBasedCompleteAllIDList.Count() > 0)
              {
                // Time-based progress is minutes spent over the rule's required minutes, capped at
                // 1. For example, 5400 seconds is 90 minutes, which against a 60-minute rule gives
                // 1.5, capped to 1. No recorded time, or no learner record, gives 0.
                foreach (LearningActivityTimeBasedPrerequisite _currentPrerequisiteTimeBaseCompleteAllID in _prerequisiteTimeBasedCompleteAllIDList)
                {
                  UserLearningActivity _prerequisiteUserLearningActivity = _userLearningActivityList.Where(x => x.LearningActivityID == _currentPrerequisiteTimeBaseCompleteAllID.LearningActivityID).FirstOrDefault();
                  LearningActivityTimeBasedPrerequisiteRule _currentLearningActivityTimeBasedPrerequisiteRule = _learningActivityTimeBasedPrerequisiteRule.Where(x => x.LearningActivityTimeBasedPrerequisiteRuleID == _currentPrerequisiteTimeBaseCompleteAllID.LearningActivityTimeBasedPrerequisiteRuleID).FirstOrDefault();

                  if (_prerequisiteUserLearningActivity != null)
                  {
                    if (_prerequisiteUserLearningActivity.TimeSpentInSeconds != null)
                    {
                      double _activityTime = TimeSpan.FromSeconds(_prerequisiteUserLearningActivity.TimeSpentInSeconds.Value).TotalMinutes;

                      double _progress = _activityTime / _currentLearningActivityTimeBasedPrerequisiteRule.TotalEngagementTimeRequiredInMinutes;

                      _prerequisiteProgressList.Add((_progress > 1) ? 1 : _progress);
                    }
                    else
                    {
                      _prerequisiteProgressList.Add(0);
                    }
                  }
                  else
                  {
                    _prerequisiteProgressList.Add(0);
                  }
                }
              }


              if (_prerequisiteTimeBasedCompleteOneIDList.Count() > 0)
              {
                List<double> _maxPrerequisiteProgressList = new List<double>();

                foreach (LearningActivityTimeBasedPrerequisite _currentPrerequisiteTimeBaseCompleteOneID in _prerequisiteTimeBasedCompleteOneIDList)
                {
                  UserLearningActivity _prerequisiteUserLearningActivity = _userLearningActivityList.Where(x => x.LearningActivityID == _currentPrerequisiteTimeBaseCompleteOneID.LearningActivityID).FirstOrDefault();
                  LearningActivityTimeBasedPrerequisiteRule _currentLearningActivityTimeBasedPrerequisiteRule = _learningActivityTimeBasedPrerequisiteRule.Where(x => x.LearningActivityTimeBasedPrerequisiteRuleID == _currentPrerequisiteTimeBaseCompleteOneID.LearningActivityTimeBasedPrerequisiteRuleID).FirstOrDefault();

                  if (_prerequisiteUserLearningActivity != null)
                  {
                    // For one-of time-based prerequisites, a learner record adds both its stored
                    // Progress and its capped time ratio as candidates. The group keeps the
                    // largest of all candidates.
                    _maxPrerequisiteProgressList.Add(_prerequisiteUserLearningActivity.Progress);

                    if (_prerequisiteUserLearningActivity.TimeSpentInSeconds != null)
                    {
                      double _activityTime = TimeSpan.FromSeconds(_prerequisiteUserLearningActivity.TimeSpentInSeconds.Value).TotalMinutes;

                      double _progress = _activityTime / _currentLearningActivityTimeBasedPrerequisiteRule.TotalEngagementTimeRequiredInMinutes;

                      _maxPrerequisiteProgressList.Add((_progress > 1) ? 1 : _progress);
                    }
                    else
                    {
                      _maxPrerequisiteProgressList.Add(0);
                    }
                  }
                  else
                  {
                    _maxPrerequisiteProgressList.Add(0);
                  }
                }

                Double _maxPrerequisiteProgress = _maxPrerequisiteProgressList.Max();
                _prerequisiteProgressList.Add(_maxPrerequisiteProgress);
              }


              // Example: all-of values 1 and 0.4 plus a one-of maximum of 0.7 average to 0.7, so
              // the prerequisite row is incomplete and shows Continue.
              Double _averagePrerequisiteProgress = _prerequisiteProgressList.Average();

              // The prerequisite row counts as complete only when the average reaches at least 1.
              _childPrerequisitePartData.IsComplete = (_averagePrerequisiteProgress >= 1);
              _childPrerequisitePartData.Progress = _averagePrerequisiteProgress;
              _childPrerequisitePartData.ProgressText = _childPrerequisitePartData.Progress.ToString("p0");
              _childPrerequisitePartData.IsFailed = false;
              _childPrerequisitePartData.PartLockedReason = "";

              // Review with green colours appears only at exactly full progress. Otherwise the row
              // offers Continue when some progress exists and Start when there is none.
              if (_childPrerequisitePartData.Progress == 1)
              {
                _childPrerequisitePartData.Action = PartAction.Review;
                _childPrerequisitePartData.Status = PartStatus.Success;
                _childPrerequisitePartData.ProgressIslandColor = c_greenIslandColor;
                _childPrerequisitePartData.ProgressBarColor = c_greenIslandColor;
              }
              else
              {
                _childPrerequisitePartData.Action = (_childPrerequisitePartData.Progress > 0 ? PartAction.Continue : PartAction.Start);
                _childPrerequisitePartData.Status = PartStatus.Text;
                _childPrerequisitePartData.ProgressIslandColor = c_islandDarkGreyColor;
                _childPrerequisitePartData.ProgressBarColor = c_greenIslandColor;
              }

              // The child row's accessibility is replaced by the prerequisite row's completion.
              // For this child, this overrides the earlier gating, release-date and purchase
              // results, and the action is chosen again below.
              _data.IsAccessible = _childPrerequisitePartData.IsComplete;

              if (_data.IsAccessible == true)
              {
                if (_data.IsComplete == true)
                {
                  _data.Action = PartAction.Review;
                }
                else
                {
                  _data.Action = _child.IsActivityStarted ? PartAction.Continue : PartAction.Start;
                }
              }
              else
              {
                _data.Action = PartAction.Locked;
                // A locked child names the prerequisite row in its localized locked reason.
                _data.PartLockedReason = LanguageManager.LocalizedInstruction.PleaseCompleteBeforeAccessingCourse(_childPrerequisitePartData.PartName);
              }

              // The prerequisite row is added before its child row, so it sits directly above the
              // child in the list.
              _retval.Add(_childPrerequisitePartData);
            }

            // The child's activity, learner record and catalog entry are kept on the row for
            // ActivityCreditInfo to read.
            _data.LearningActivity = _child.LearningActivity;
            _data.UserLearningActivity = _child.UserLearningActivity;
            _data.UserLearningActivityCatalog = _child.UserLearningActivityCatalog;

            _retval.Add(_data);
          }
          
        }

      }
      #endregion Child Activity

      #region Activity Part PostExam
      // The post-test row is added only when a learner is given, and it opens only when every row
      // before it is complete.
      if (aActivity.PostExamID.HasValue == true)
      {
        AppLogger.Debug(String.Format("Add PostExam Part For Activity With MainSystemID: {0}", aActivity.MainSystemID));

        _data = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.PostExam, null);
        _data.PartName = "Post-Test";

        if (aUserActivity != null)
        {
          UserExam _userExam = _userExamList.Where(x => x.ExamID == aActivity.PostExamID.Value).FirstOrDefault();

          _data.IsComplete = (aUserActivity.PostExamCompletionTime != null);
          _data.IsFailed = (_userExam.UserExamStatusID == Constant.UserExamStatus.Failed);
          Boolean _doesPreviousActivityPartNotCompleted = _retval.Where(x => x.IsComplete == false).Any();

          _data.IsAccessible = !_doesPreviousActivityPartNotCompleted;
          // Progress is answered questions over total questions on the learner's post-exam record.
          _data.Progress = (double)_userExam.AnsweredQuestionCount / (double)_userExam.TotalQuestionCount;
          _data.ProgressText = _data.Progress.ToString("p0");

          // An accessible post-test offers Review after completion, Continue once started, and
          // Start otherwise; a locked one offers NoAction.
          if (_data.IsAccessible == true)
          {
            if (aUserActivity.PostExamCompletionTime != null)
            {
              _data.Action = PartAction.Review;
            }
            else if (aUserActivity.PostExamStartTime != null)
            {
              _data.Action = PartAction.Continue;
            }
            else
            {
              _data.Action = PartAction.Start;
            }
          }
          else
          {
            _data.Action = PartAction.NoAction;
          }


          // Colours follow the exam status in the same way as for the pre-test.
          if (_userExam.UserExamStatusID == Constant.UserExamStatus.Passed)
          {
            _data.Status = PartStatus.Success;
            _data.ProgressIslandColor = c_greenIslandColor;
            _data.ProgressBarColor = c_greenIslandColor;
          }
          else if (_userExam.UserExamStatusID == Constant.UserExamStatus.Failed)
          {
            _data.Status = PartStatus.Failed;
            _data.ProgressIslandColor = c_redIslandColor;
            _data.ProgressBarColor = c_redIslandColor;
          }
          else
          {
            _data.Status = PartStatus.Text;
            _data.ProgressIslandColor = c_islandDarkGreyColor;
            _data.ProgressBarColor = c_greenIslandColor;
          }

          _retval.Add(_data);
        }

      }

      #endregion

      #region Activity Part AssessmentExam
      // The assessment exam row uses the learner activity's IsAssessmentExamCompleted flag both
      // for completion and for choosing Review over Start; this part has no Continue state.
      if (aActivity.AssessmentExamID.HasValue == true)
      {
        AppLogger.Debug($"Add Assessment Exam Part For Activity With MainSystemID: {aActivity.MainSystemID}");

        _data = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.AssessmentExam, null);
        _data.PartName = LanguageManager.LocalizedWord.AssessmentExam;

        if (aUserActivity != null)
        {
          UserExam _userExam = _userExamList.Where(x => x.ExamID == aActivity.AssessmentExamID.Value).FirstOrDefault();

          _data.IsComplete = aUserActivity.IsAssessmentExamCompleted;
          // Failure is read from the learner's exam record for the assessment exam.
          _data.IsFailed = (_userExam.UserExamStatusID == Constant.UserExamStatus.Failed);
          Boolean _doesPreviousActivityPartNotCompleted = _retval.Where(x => x.IsComplete == false).Any();

          _data.IsAccessible = !_doesPreviousActivityPartNotCompleted;
          _data.Progress = (double)_userExam.AnsweredQuestionCount / (double)_userExam.TotalQuestionCount;
          _data.ProgressText = _data.Progress.ToString("p0");

          if (_data.IsAccessible == true)
          {
            _data.Action = aUserActivity.IsAssessmentExamCompleted == true ? PartAction.Review : PartAction.Start;
          }
          else
          {
            _data.Action = PartAction.NoAction;
          }

          if (_userExam.UserExamStatusID == Constant.UserExamStatus.Passed)
          {
            _data.Status = PartStatus.Success;
            _data.ProgressIslandColor = c_greenIslandColor;
            _data.ProgressBarColor = c_greenIslandColor;
          }
          else if (_userExam.UserExamStatusID == Constant.UserExamStatus.Failed)
          {
            _data.Status = PartStatus.Failed;
            _data.ProgressIslandColor = c_redIslandColor;
            _data.ProgressBarColor = c_redIslandColor;
          }
          else
          {
            _data.Status = PartStatus.Text;
            _data.ProgressIslandColor = c_islandDarkGreyColor;
            _data.ProgressBarColor = c_greenIslandColor;
          }

          _retval.Add(_data);
        }
      }

      #endregion

      #region Activity Part Assignment
      // The assignment row is gated by earlier rows. Its own incomplete state does not block the
      // bonus and evaluation rows, which leave Assignment rows out of their check and use
      // _doesPreviousActivityCompleted instead.
      if (aActivity.AssignmentCount > 0)
      {
        AppLogger.Debug(String.Format("Add Assignment Part For Activity With MainSystemID: {0}", aActivity.MainSystemID));

        _data = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.Assignment, null);
        _data.PartName = LanguageManager.LocalizedWord.Assignment;

        if (aUserActivity != null)
        {
          List<UserAssignment> _userAssignmentList = UserAssignment.GetUserAssignmentsByUserLearningActivityID(aUserActivity.UserLearningActivityID);

          // True only when every assignment has a SubmissionDate; an empty assignment list also
          // gives true.
          _doesPreviousActivityCompleted = (_userAssignmentList.Where(x => x.SubmissionDate == null).Any() == false);

          Int32 _submittedUserAssignmentCount = _userAssignmentList.Where(x => x.SubmissionDate != null).Count();
          Int32 _failedUserAssignmentCount = _userAssignmentList.Where(x => x.FailedDate != null).Count();
          // Submitted over total assignments; for example, 2 of 3 gives 0.67 and shows 67 percent.
          _data.Progress = (double)_submittedUserAssignmentCount / (double)_userAssignmentList.Count();
          _data.ProgressText = _data.Progress.ToString("p0");

          _data.IsComplete = aUserActivity.IsAssignmentCompleted;
          // The row is failed when any assignment has a FailedDate.
          _data.IsFailed = _failedUserAssignmentCount > 0;

          Boolean _doesPreviousActivityPartNotCompleted = _retval.Where(x => x.IsComplete == false).Any();

          _data.IsAccessible = !_doesPreviousActivityPartNotCompleted;

          if (_data.IsAccessible == true)
          {
            if (aUserActivity.IsAssignmentCompleted == true)
            {
              _data.Action = PartAction.Review;
            }
            else if (_submittedUserAssignmentCount > 0)
            {
              _data.Action = PartAction.Continue;
            }
            else
            {
              _data.Action = PartAction.Start;
            }
          }
          else
          {
            _data.Action = PartAction.NoAction;
          }

          // A completed assignment part stays green even when an assignment has failed; in that
          // case only the status shows Failed.
          if (aUserActivity.IsAssignmentCompleted == true)
          {
            _data.Status = _failedUserAssignmentCount == 0 ? PartStatus.Success : PartStatus.Failed;
            _data.ProgressIslandColor = c_greenIslandColor;
            _data.ProgressBarColor = c_greenIslandColor;
          }
          else
          {
            _data.Status = PartStatus.Text;
            _data.ProgressIslandColor = c_islandDarkGreyColor;
            _data.ProgressBarColor = c_greenIslandColor;
                      
          }

          _retval.Add(_data);
        }
      }
      #endregion

      #region Activity Part BonusContent
      // The bonus content row covers phase 2 assets. It opens when all assignments are submitted
      // and every earlier row other than the Assignment row is complete.
      if (aActivity.Phase2LearningAssetCount > 0)
      {
        AppLogger.Debug(String.Format("Add Bonus Content Part For Activity With MainSystemID: {0}", aActivity.MainSystemID));

        _data = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.BonusContent, null);
        _data.PartName = LanguageManager.LocalizedWord.BonusContent;

        if (aUserActivity != null)
        {
          _data.IsComplete = aUserActivity.IsBonusContentCompleted;
          _data.IsFailed = false;

          Boolean _doesPreviousActivityPartNotCompleted = !_doesPreviousActivityCompleted || _retval.Where(x => x.IsComplete == false && x.PartType != LearningActivity.ActivityPart.Assignment).Any();

          _data.IsAccessible = !_doesPreviousActivityPartNotCompleted;

          List<Int32> _activityAssetPhase2IDList = _learningActivityAssetList.
                                                     Where(x => x.IsInPhase2 == true).
                                                     Select(x => x.LearningActivityAssetID).ToList();

          Int32 _totalActivityAssetPhase2 = _activityAssetPhase2IDList.Count;

          List<LearningActivityAssetViewHistory> _phase2ActivityAssetViewHistoryList = _learningActivityAssetViewHistoryList.
                                                                                        Where(x =>
                                                                                              _activityAssetPhase2IDList.Contains(x.LearningActivityAssetID) == true &&
                                                                                              x.HasFinished == true
                                                                                        ).ToList();

          Int32 _finishedActivityAssetPhase2Count = _phase2ActivityAssetViewHistoryList.Where(x => x.HasFinished == true).Count();

          // Progress stays 0 when there are no phase 2 assets; otherwise finished over total, so 1
          // finished of 4 gives 0.25.
          if (_totalActivityAssetPhase2 > 0)
          {
            _data.Progress = (double)(_finishedActivityAssetPhase2Count) / (double)(_totalActivityAssetPhase2);
          }

          _data.ProgressText = _data.Progress.ToString("p0");

          if (_data.IsAccessible == true)
          {
            if (aUserActivity.IsBonusContentCompleted == true)
            {
              _data.Action = PartAction.Review;
            }
            else if (_finishedActivityAssetPhase2Count > 0)
            {
              _data.Action = PartAction.Continue;
            }
            else
            {
              _data.Action = PartAction.Start;
            }
          }
          else
          {
            _data.Action = PartAction.NoAction;
          }

          if (aUserActivity.IsBonusContentCompleted == true)
          {
            _data.Status = PartStatus.Success;
            _data.ProgressIslandColor = c_greenIslandColor;
            _data.ProgressBarColor = c_greenIslandColor;
          }
          else
          {
            _data.Status = PartStatus.Text;
            _data.ProgressIslandColor = c_islandDarkGreyColor;
            _data.ProgressBarColor = c_greenIslandColor;
            // As in the learning section, an incomplete bonus row ends with Start when accessible
            // or NoAction when locked, replacing any Continue chosen above.
            _data.Action = _data.IsAccessible == true ? PartAction.Start : PartAction.NoAction;
          }

          _retval.Add(_data);
        }
      }
      #endregion

      #region Activity Part Evaluation
      // The evaluation row appears when the activity has evaluation questions, and it is added
      // only when a learner is given.
      if (aActivity.EvaluationQuestionCount > 0)
      {
        AppLogger.Debug(String.Format("Add Evaluation Part For Activity With MainSystemID: {0}", aActivity.MainSystemID));

        _data = new ActivityPartDetailListData(aActivity, LearningActivity.ActivityPart.Evaluation, null);
        _data.PartName = LanguageManager.LocalizedWord.Evaluation;

        if (aUserActivity != null)
        {
          // The evaluation counts as complete when the activity is complete. The exception is a
          // failed activity that still has unanswered required evaluation questions, which stays
          // incomplete.
          if(aUserActivity.IsActivityCompleted == true)
          {
            if (aUserActivity.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Failed)//check failed cc2 or cc4
            {
              if (EvaluationResponse.GetUnansweredActivityRequiredEvaluationQuestionCount(aActivity.LearningActivityID, aUserActivity.UserID) > 0)
              {
                _data.IsComplete = false;
              }
              else
              {
                _data.IsComplete = true;
              }
            }
            else
            {
              _data.IsComplete = true;
            }
          }
          else
          {
            _data.IsComplete = false;
          }
          
          _data.IsFailed = false;

          // Same gating as the bonus row: unsubmitted assignments, or any incomplete earlier row
          // other than the Assignment row, block the evaluation.
          Boolean _doesPreviousActivityPartNotCompleted = !_doesPreviousActivityCompleted || _retval.Where(x => x.IsComplete == false && x.PartType != LearningActivity.ActivityPart.Assignment).Any();

          List<LearningActivity.ActivityPart> _examActivityPartList = new List<LearningActivity.ActivityPart>{ LearningActivity.ActivityPart.AssessmentExam, LearningActivity.ActivityPart.PreExam, LearningActivity.ActivityPart.PostExam };
          // When the activity requires a passing grade, a failed pre-test, post-test or assessment
          // exam row blocks the evaluation.
          Boolean _canNotContinueToEvaluationBecauseOfExamStatus = aActivity.RequirePassingGradeForEvaluation == true && _retval.Where(x => _examActivityPartList.Contains(x.PartType) == true && x.IsFailed).Any();//check if exam failed

          // The registration is looked up for AppSession.LoggedInUser and this activity, and the
          // session is loaded only when a registration exists.
          UserLiveLearningActivitySessionRegistration _userLiveLearningActivitySessionRegistration = UserLiveLearningActivitySessionRegistration.GetFirstUserLiveLearningActivitySessionRegistrationByUserIDAndLearningActivityID(AppSession.LoggedInUser.UserID, aActivity.LearningActivityID);
          LiveLearningActivitySession _liveLearningActivitySession = null;
          if(_userLiveLearningActivitySessionRegistration != null)
          {
            _liveLearningActivitySession = LiveLearningActivitySession.GetLiveLearningActivitySessionByLiveLearningActivitySessionID(_userLiveLearningActivitySessionRegistration.LiveLearningActivitySessionID);
          }

          // The evaluation opens through either of two paths. The normal path needs earlier rows
          // complete, the evaluation not yet complete, and no blocking exam failure. The other
          // opens it once the learner's live session has ended in UTC, whatever the other
          // conditions, including for a completed evaluation.
          _data.IsAccessible = (_doesPreviousActivityPartNotCompleted == false && _data.IsComplete == false && _canNotContinueToEvaluationBecauseOfExamStatus == false) || 
                                (_userLiveLearningActivitySessionRegistration != null && _liveLearningActivitySession != null && DateTime.UtcNow >= _liveLearningActivitySession.SessionEndTimeUTC);

          if (_data.IsAccessible == true)
          {
            if (_data.IsComplete == true)
            {
              _data.Action = PartAction.Review;
            }
            else
            {
              // Continue when the learner already has evaluation responses, otherwise Start.
              _data.Action = EvaluationResponse.GetUserActivityEvaluationResponses(aUserActivity).Count() > 0 ? PartAction.Continue : PartAction.Start;
            }
          }
          else
          {
            _data.Action = PartAction.NoAction;
          }

          // Evaluation progress is all or nothing: 1 when complete, 0 otherwise.
          if (_data.IsComplete == true)
          {
            _data.Status = PartStatus.Success;
            _data.ProgressIslandColor = c_greenIslandColor;
            _data.ProgressBarColor = c_greenIslandColor;
            _data.Progress = 1;
            _data.ProgressText = _data.Progress.ToString("p0");
          }
          else
          {
            _data.Status = PartStatus.Text;
            _data.ProgressIslandColor = c_islandDarkGreyColor;
            _data.ProgressBarColor = c_greenIslandColor;
            _data.Progress = 0;
            _data.ProgressText = _data.Progress.ToString("p0");
          }

          _retval.Add(_data);
        }

      }
      #endregion

      return _retval;
    }

    /// <summary>
    /// Builds the part list and returns the first accessible row after aCurrentPartData, or the
    /// first accessible row overall when no current row is given. Returns null when no row
    /// qualifies.
    /// </summary>
    public static ActivityPartDetailListData GetNextAccessiblePartDetailData(LearningActivity aActivity, UserLearningActivity aUserActivity, ActivityPartDetailListData aCurrentPartData = null)
    {
      List<ActivityPartDetailListData> _partDataList = GetPartDetailDataList(aActivity, aUserActivity);

      return GetNextAccessiblePartDetailData(_partDataList, aCurrentPartData);
    }

    /// <summary>
    /// Finds the current row by part type. ChildActivity rows must also match the child's
    /// LearningActivityID, while other types, including prerequisite rows, match on type alone, so
    /// the first row of that type is taken. If no row matches, FindIndex gives -1 and Skip(0)
    /// searches the whole list.
    /// </summary>
    public static ActivityPartDetailListData GetNextAccessiblePartDetailData(List<ActivityPartDetailListData> aPartDataList, ActivityPartDetailListData aCurrentPartData = null)
    {
      List<ActivityPartDetailListData> _retrieveCandidateList = aPartDataList;

      if (aCurrentPartData != null)
      {
        Int32 _currentPartDataIndex = aPartDataList.FindIndex(x => x.PartType == aCurrentPartData.PartType && (x.PartType != LearningActivity.ActivityPart.ChildActivity || x.PartChildActivityData.LearningActivityID == aCurrentPartData.PartChildActivityData.LearningActivityID));
        _retrieveCandidateList = _retrieveCandidateList.Skip(_currentPartDataIndex + 1).ToList();
      }

      ActivityPartDetailListData _retval = _retrieveCandidateList.Where(x => x.IsAccessible == true).FirstOrDefault();

      return _retval;
    }


    /// <summary>
    /// Same as GetNextAccessiblePartDetailData, but returns the very next row whether or not it is
    /// accessible.
    /// </summary>
    public static ActivityPartDetailListData GetNextPartDetailData(LearningActivity aActivity, UserLearningActivity aUserActivity, ActivityPartDetailListData aCurrentPartData = null)
    {
      List<ActivityPartDetailListData> _partDataList = GetPartDetailDataList(aActivity, aUserActivity);

      return GetNextPartDetailData(_partDataList, aCurrentPartData);
    }

    /// <summary>
    /// Uses the same current-row lookup as the accessible variant and returns the row right after
    /// it, or null at the end of the list.
    /// </summary>
    public static ActivityPartDetailListData GetNextPartDetailData(List<ActivityPartDetailListData> aPartDataList, ActivityPartDetailListData aCurrentPartData = null)
    {
      List<ActivityPartDetailListData> _retrieveCandidateList = aPartDataList;

      if (aCurrentPartData != null)
      {
        Int32 _currentPartDataIndex = aPartDataList.FindIndex(x => x.PartType == aCurrentPartData.PartType && (x.PartType != LearningActivity.ActivityPart.ChildActivity || x.PartChildActivityData.LearningActivityID == aCurrentPartData.PartChildActivityData.LearningActivityID));
        _retrieveCandidateList = _retrieveCandidateList.Skip(_currentPartDataIndex + 1).ToList();
      }

      ActivityPartDetailListData _retval = _retrieveCandidateList.Select(x => x).FirstOrDefault();

      return _retval;
    }

    /// <summary>
    /// Returns one progress entry per activity, in input order. The user's records for all the
    /// activities are loaded in one call.
    /// </summary>
    public static List<ActivityDetailProgress> GetActivityDetailProgressList(List<LearningActivity> activityList, int aUserID)
    {
      List<ActivityDetailProgress> retval = new List<ActivityDetailProgress>();

      List<Int32> _learningActivityIDList = activityList.Select(x => x.LearningActivityID).ToList();

      List<UserLearningActivity> _userLearningActivityList = UserLearningActivity.GetUserLearningActivitysByLearningActivityIDListAndUserID(_learningActivityIDList, aUserID);

      foreach (LearningActivity _currentLearningActivity in activityList)
      {
        ActivityDetailProgress _activityDetailProgress = new ActivityDetailProgress();

        // An activity the user has no record for gets progress 0 and a null user activity.
        UserLearningActivity _currentUserLearningActivity = _userLearningActivityList.Where(x => x.LearningActivityID == _currentLearningActivity.LearningActivityID).FirstOrDefault();

        if (_currentUserLearningActivity != null)
        {
          _activityDetailProgress.CurrentLearningActivity = _currentLearningActivity;
          _activityDetailProgress.CurrentUserLearningActivity = _currentUserLearningActivity;

          if (_currentUserLearningActivity.IsDownloaded == true)
          {
            List<ActivityPartDetailListData> _childActivityDetailPartList = GetPartDetailDataList(_currentLearningActivity, _currentUserLearningActivity);
            // A downloaded activity's progress is the plain mean of its part progress values, so
            // every part weighs the same, and is 0 when there are no parts.
            Double _averagePartDetailProgress = _childActivityDetailPartList.Count > 0 ? _childActivityDetailPartList.Select(x => x.Progress).Average() : 0;

            _activityDetailProgress.ActivityProgress = _averagePartDetailProgress;
          }
          else
          {
            // For an activity that is not downloaded, the stored Progress on the learner record is
            // used as is.
            _activityDetailProgress.ActivityProgress = _currentUserLearningActivity.Progress;
          }
        }
        else
        {
          _activityDetailProgress.CurrentLearningActivity = _currentLearningActivity;
          _activityDetailProgress.ActivityProgress = 0;
        }

        retval.Add(_activityDetailProgress);
      }

      return retval;
    }

    #endregion

    #region Custom Internal Class

    /// <summary>
    /// Pairs an activity with the learner's record and a progress value;
    /// GetActivityDetailProgressList sets ActivityProgress on every entry it builds.
    /// </summary>
    public class ActivityDetailProgress
    {
      public LearningActivity CurrentLearningActivity { get; set; }
      public UserLearningActivity CurrentUserLearningActivity { get; set; }
      public double? ActivityProgress { get; set; }
    }

    #endregion

    #region Enum

    /// <summary>
    /// The button a row offers. NoAction hides it through HasAction, and ActionButtonTitle maps
    /// every other value to a label.
    /// </summary>
    public enum PartAction
    {
      NoAction = 0,
      Start = 1,
      Continue = 2,
      Review = 3,
      Locked = 4,
      RequirePurchase = 5,
      View = 6,
    }

    /// <summary>
    /// How a row's state is shown: Success and Failed for finished results, Text for in-progress
    /// rows, and PartImage, which only the Overview row uses here.
    /// </summary>
    public enum PartStatus
    {
      Success = 0,
      Failed = 1,
      Text = 2,
      PartImage = 3,
    }

    #endregion

    #region Public Property
    /// <summary>
    /// Set only by the constructor. The next-part lookups match rows on PartType and, for child
    /// rows, on PartChildActivityData.
    /// </summary>
    public LearningActivity.ActivityPart PartType { get; private set; }
    public LearningActivity ParentActivity { get; private set; }
    public String PartName { get; set; }
    public String PartSubtitle { get; set; }
    /// <summary>
    /// Empty unless a child row is locked by a release date, an access restriction or a
    /// prerequisite.
    /// </summary>
    public String PartLockedReason { get; set; }
    /// <summary>
    /// Null for every row except child rows and child prerequisite rows.
    /// </summary>
    public ActivitySectionAndListData.ActivityData PartChildActivityData { get; private set; }
    public Boolean IsComplete { get; set; }
    public Boolean IsFailed { get; set; }
    public Boolean IsAccessible { get; set; }
    public Boolean HasAction
    {
      get
      {
        return (Action != PartAction.NoAction);
      }
    }
    /// <summary>
    /// Localized label for the current Action. RequirePurchase shows the price with a dollar sign
    /// and two decimals, so 12.5 gives "$12.50", while a price under 0.01 shows the localized Free
    /// word. An Action value outside the enum throws.
    /// </summary>
    public String ActionButtonTitle
    {
      get
      {
        switch (Action)
        {
          case PartAction.NoAction:
            return "";
          case PartAction.Start:
            return LanguageManager.LocalizedWord.Start;
          case PartAction.Continue:
            return LanguageManager.LocalizedWord.Continue;
          case PartAction.Review:
            return LanguageManager.LocalizedWord.Review;
          case PartAction.Locked:
            return LanguageManager.LocalizedWord.Locked;
          case PartAction.RequirePurchase:
            return Price >= 0.01 ? "$" + Price.ToString("0.00") : LanguageManager.LocalizedWord.Free;
          case PartAction.View:
            return LanguageManager.LocalizedWord.View;         
          default:
            throw new Exception("Unrecognized part action for action title");
        }
      }
    }

    public PartAction Action { get; set; }
    public PartStatus Status { get; set; }

    /// <summary>
    /// A fraction where 1 means fully done; ProgressText holds the same value formatted with the p0
    /// percent format.
    /// </summary>
    public double Progress { get; set; }
    public String ProgressText { get; set; }
    public String ProgressIslandColor { get; set; }
    public String ProgressBarColor { get; set; }

    public Double Price { get; set; }
    public Boolean DoRequirePurchase { get; set; }
        
    public LearningActivity LearningActivity { get; set; }
    public UserLearningActivity UserLearningActivity { get; set; }
    public UserLearningActivityCatalog UserLearningActivityCatalog { get; set; }
    /// <summary>
    /// Credit text comes from the catalog entry first, then the learner record's credit status,
    /// then the activity's credit summary. An empty result, or the text "no credits" in any letter
    /// case, becomes the localized NoCredits word.
    /// </summary>
    public String ActivityCreditInfo
    {
      get
      {
        String _retval = "";

        if (UserLearningActivityCatalog != null)
        {
          _retval = UserLearningActivityCatalog.CreditLabel;
        }
        else if (UserLearningActivity != null)
        {
          _retval = UserLearningActivity.CreditStatus;
        }
        else
        {
          _retval = LearningActivity.AvailableCreditSummary;
        }

        if (String.IsNullOrEmpty(_retval) == true || _retval.ToLower() == "no credits")
        {
          _retval = LanguageManager.LocalizedWord.NoCredits;
        }

        return _retval;
      }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Sets the row's identity and neutral defaults: empty strings for name, subtitle and locked
    /// reason, Text status, a grey island and a green bar. Progress, the flags and Action keep
    /// their type defaults (0, false and NoAction) until a section sets them.
    /// </summary>
    public ActivityPartDetailListData(LearningActivity aParentActivity, LearningActivity.ActivityPart aPartType, ActivitySectionAndListData.ActivityData aPartChildActivityData)
    {
      ParentActivity = aParentActivity;

      PartType = aPartType;
      PartChildActivityData = aPartChildActivityData;
      PartLockedReason = "";

      Status = PartStatus.Text;
      ProgressIslandColor = c_islandDarkGreyColor;
      ProgressBarColor = c_greenIslandColor;

      PartName = "";
      PartSubtitle = "";
    }
    #endregion
  }
}
