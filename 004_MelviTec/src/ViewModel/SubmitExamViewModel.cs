using System;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	/// <summary>
	/// Submits a pre-test (exam type 6) or post-test (type 7) and decides where the user goes next;
	/// any other type throws in the constructor.
	/// </summary>
	public class SubmitExamViewModel
	{
		private Exam m_associatedExam;
		public Exam AssociatedExam
		{
			get
			{
				return m_associatedExam;
			}
		}

		private UserExam m_associatedUserExam;
		public UserExam AssociatedUserExam
		{
			get
			{
				return m_associatedUserExam;
			}
		}

		private LearningActivity m_associatedLearningActivity;
		public LearningActivity AssociatedLearningActivity
		{
			get
			{
				return m_associatedLearningActivity;
			}
		}

		private UserLearningActivity m_associatedUserLearningActivity;

		public string ViewTitle { get; private set;}
		public string HeaderText { get; private set; }
		public string InstructionText { get; private set; }

		public ContinueNavigation CompletionNavigation{get;private set;}

        public SubmitExamViewModel(int userID, int examID)
		{
			m_associatedExam = Exam.GetExamByExamID(examID);
			m_associatedUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(userID, examID);

			if (m_associatedExam.ExamTypeID == ExamType.PreTest)
			{
				m_associatedLearningActivity = LearningActivity.GetFirstLearningActivityByPreExamID(m_associatedExam.ExamID);
				// Assumes a learning activity and user exam exist for this exam; a missing one
				// throws a null reference here.
				m_associatedUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(m_associatedUserExam.UserID, m_associatedLearningActivity.LearningActivityID);
			}
			else if (m_associatedExam.ExamTypeID == ExamType.PostTest)
			{
				m_associatedLearningActivity = LearningActivity.GetFirstLearningActivityByPostExamID(m_associatedExam.ExamID);
				m_associatedUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(m_associatedUserExam.UserID, m_associatedLearningActivity.LearningActivityID);
			}
			else
			{
				throw new Exception("Unexpected Exam Type encountered on the SubmitExamViewModel for exam with MainSystemID " + m_associatedExam.MainSystemID);
			}

			var lExamType = "";
			if (m_associatedExam.ExamTypeID == ExamType.PreTest)
			{
			    lExamType = "Pre-Test";
			}
			else if (m_associatedExam.ExamTypeID == ExamType.PostTest)
			{
                lExamType = "Post-Test";
			}

			ViewTitle = "Submission";
			HeaderText = "Submit " + lExamType;
			InstructionText = string.Format("You have finished {0} for {1}.  You can submit the {0} now, or review your answers before submitting", lExamType, m_associatedLearningActivity.Title);
		}


		public ReturnMessage SubmitExam()
		{
                return SubmitExamOffline();
		}

		private ReturnMessage SubmitExamOffline()
		{
			var lReturnMessage = new ReturnMessage(true);

			//Save information into database
			m_associatedUserExam.IsSubmitted = true;
			m_associatedUserExam.SubmissionDate = DateTime.UtcNow;
			m_associatedUserExam.DoSync = true;
            // The score is computed after the submission fields are set, before saving.
            float _scoreResult = m_associatedUserExam.CalculateUserExamScore();

			//Set the score of the user exam to the highest if it is higher than before
			if (m_associatedUserExam.OriginalScore == null)
            {
				m_associatedUserExam.OriginalScore = _scoreResult;
            }
			// The highest score only rises; a lower retake leaves it unchanged.
			if (m_associatedUserExam.HighestScore == null || 
			    _scoreResult > m_associatedUserExam.HighestScore)
            {
                m_associatedUserExam.HighestScore = _scoreResult;
            }

			m_associatedUserExam.Save();
			// Marking for sync after saving lets the sync pick up the stored submission.
			ThreadSafeSyncMarker.UserExam.SetRequireSync(m_associatedUserExam.UserExamID);

			if (m_associatedExam.ExamTypeID == ExamType.PreTest)
			{
				m_associatedUserLearningActivity.PreExamCompletionTime = DateTime.UtcNow;
				m_associatedUserLearningActivity.DoSync = true;
				m_associatedUserLearningActivity.Save();
				ThreadSafeSyncMarker.UserActivity.SetRequireSync(m_associatedUserLearningActivity.UserLearningActivityID);

				//This message will be shown in the dialog in the method that directs the app to go back to the course module
				lReturnMessage.SystemMessage = "Please continue to view learning materials";
				CompletionNavigation = ContinueNavigation.CourseModule;
			}
			else if (m_associatedExam.ExamTypeID == ExamType.PostTest)
			{
				// The evaluation count decides both whether the activity completes now and which
				// screen follows.
				var lEvaluationQuestionCount = EvaluationQuestion.GetLearningActivityEvaluationQuestionCount(m_associatedUserLearningActivity.LearningActivityID);

				//If there are no editable questions for this user, then the user is deemed to have completed the activity
				//since he is forced to complete the post exam to see the assets
				if (lEvaluationQuestionCount == 0 && !m_associatedUserLearningActivity.IsActivityCompleted)
				{
					m_associatedUserLearningActivity.ActivityCompletionTime = DateTime.UtcNow;
				    m_associatedUserLearningActivity.IsActivityCompleted = true;
				}

				m_associatedUserLearningActivity.PostExamCompletionTime = DateTime.UtcNow;
				m_associatedUserLearningActivity.DoSync = true;
				m_associatedUserLearningActivity.Save();
				ThreadSafeSyncMarker.UserActivity.SetRequireSync(m_associatedUserLearningActivity.UserLearningActivityID);

				//Dependent on if the activity has pre or post evaluation question,
				//the app will direct the user to different pages, these messages
				//will be shown in the dialog in the method that directs
				//the app to go back to the correct page
				if (lEvaluationQuestionCount > 0)
				{
                    lReturnMessage.SystemMessage = "Please continue to fill in the activity evaluation to continue";
	                CompletionNavigation = ContinueNavigation.Evaluation;
				}
				else
				{
					lReturnMessage.SystemMessage = "Congratulations! You have finished this activity!";
	                CompletionNavigation = ContinueNavigation.CourseList;
				}

			}

			return lReturnMessage;
		}

		/// <summary>
		/// Records the first time the course module is opened; later calls leave it unchanged.
		/// </summary>
		public void StartCourseModule()
		{
			if (m_associatedUserLearningActivity.LearningStartTime == null)
			{
				m_associatedUserLearningActivity.LearningStartTime = DateTime.UtcNow;
				m_associatedUserLearningActivity.Save();
			}
		}

		public enum ContinueNavigation
		{
			CourseList,
			CourseModule,
			Evaluation
		}
	}
}
