/*
 * Holds the data for a modal in which a learner reports a problem with an exam question. The
 * constructor looks up the user and the question by ID through static lookups and copies fixed
 * colour constants into read-only properties. Every text property reads the localized word each
 * time it is accessed, so labels follow whatever language the LanguageManager holds at that
 * moment.
 */
using System;
using MelviTec.BusinessModel;
using MelviTec.Constant;

namespace MelviTec.ViewModel
{
	public class ExamQuestionFeedbackModalViewModel
	{
		/// <summary>
		/// Five issue kinds a report can name, declared in the same order as the label properties
		/// below.
		/// </summary>
		public enum QuestionFeedbackOption
		{
			MissingImage,
			DuplicatedAnswerOption,
			ConfusingQuestion,
			WrongAnswer,
			Other
		};

		/// <summary>
		/// Fixed colours; the constructor copies each into its matching public property.
		/// </summary>
		private const string c_ModalOverlayBackgroundColor = "#BF666666";
		private const string c_ModalContentBackgroundColor = "#C7C7C7";
		private const string c_ExamQuestionFeedbackBackgroundColor = "#EDEDED";
		private const string c_BtnSubmitFeedbackBackgroundColor = "#86C24B";

		public User User { get; private set; }
		public Question Question { get; private set; }

		public string ModalTitle { get { return LanguageManager.LocalizedWord.Feedback; } }

		public string ModalOverlayBackgroundColor { get; private set; }
		public string ModalContentBackgroundColor { get; private set; }
		public string ExamQuestionFeedbackBackgroundColor { get; private set; }
		public string BtnSubmitFeedbackBackgroundColor { get; private set; }

		public string BtnCloseTitle { get { return LanguageManager.LocalizedWord.Close; } }

		public string QuestionHasMissingImage { get { return LanguageManager.LocalizedWord.QuestionHasMissingImage; } }
		public string QuestionHasDuplicatedAnswerOption { get { return LanguageManager.LocalizedWord.QuestionHasDuplicatedAnswerOption; } }
		public string QuestionIsConfusing { get { return LanguageManager.LocalizedWord.QuestionIsConfusing; } }
		public string CorrectAnswerIsWrong { get { return LanguageManager.LocalizedWord.CorrectAnswerWrong; } }
		public string Other { get { return LanguageManager.LocalizedWord.Other; } }

		/// <summary>
		/// Two leading spaces plus the upper-cased word, so a localized value "Question issue"
		/// gives "  QUESTION ISSUE".
		/// </summary>
		public string QuestionHeaderText { get { return "  " + LanguageManager.LocalizedWord.QuestionIssue.ToUpper(); } }
		public string OtherFeedbackHeaderText { get { return "  " + LanguageManager.LocalizedWord.EnterFeedback.ToUpper(); } }

		/// <summary>
		/// The question ID comes first and the user ID second; the lookup results are stored
		/// exactly as they are returned.
		/// </summary>
		public ExamQuestionFeedbackModalViewModel(int aQuestionID, int aUserID)
		{
			User = User.GetUserByUserID(aUserID);
			Question = Question.GetQuestionByQuestionID(aQuestionID);
			ModalContentBackgroundColor = c_ModalContentBackgroundColor;
			ModalOverlayBackgroundColor = c_ModalOverlayBackgroundColor;
			ExamQuestionFeedbackBackgroundColor = c_ExamQuestionFeedbackBackgroundColor;
			BtnSubmitFeedbackBackgroundColor = c_BtnSubmitFeedbackBackgroundColor;
		}
	}
}
