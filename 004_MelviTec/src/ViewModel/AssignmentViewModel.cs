/*
 * Holds the UserLearningActivity for an assignment view, either passed in or looked up as the
 * first match for a user and activity. ConstructViewModel has an empty body.
 */
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	public class AssignmentViewModel
	{
		public UserLearningActivity UserLearningActivity { get; private set; }

		public AssignmentViewModel()
		{
		}

		public AssignmentViewModel(int userID, int learningActivityID)
		{
			this.UserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(userID, learningActivityID);
			ConstructViewModel();
		}

		public AssignmentViewModel(UserLearningActivity aUserLearningActivity)
		{
			this.UserLearningActivity = aUserLearningActivity;
			ConstructViewModel();
		}

		void ConstructViewModel()
		{
		}
	}
}
