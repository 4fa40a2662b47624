/*
 * Stores the current UTC time as the selected question's display date in the session, or clears
 * it.
 */
using System;

namespace MelviTec
{
	public static class QuestionTimer
	{
		public static void Initialize()
		{
			AppSession.SelectedQuestionDisplayDate = DateTime.UtcNow;
		}

		public static void UpdateQuestionTimeSpent(bool aLogShortTimeLapse = false)
		{
		}

		public static void DiscardTimer()
		{
			AppSession.SelectedQuestionDisplayDate = null;
		}
	}

	
}
