/*
 * Filter choices for the course catalog and the question list, plus tutorial codes. Only
 * TutorialCode fixes its numeric values, at 1 to 5.
 */
namespace MelviTec.Constant
{
	public enum CourseCatalogFilterType
	{
		AllCourse,
		NotStarted,
		InProgress,
		Completed,
	}

	public enum QuestionListFilterType
	{
		AllQuestions,
		BookmarkedQuestion, 
		Answered,
		Unanswered,
		CorrectAnswer,
		IncorrectAnswer
	}

	public enum TutorialCode 
	{
		QuestionInterfaceTutorial = 1, 
		ExamSubmissionTutorial = 2, 
		ExamReportTutorial = 3,
		LocalAssetDeleteTutorial = 4,
		SwipeQuestionTutorial = 5
	}
}
