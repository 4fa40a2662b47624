using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// An answer option of a user question as the question screen shows it: the user's row
	/// (tblUserAnswerOption) joined with the option itself (tblAnswerOption). Read only; the
	/// selection is saved through UserAnswerOption.
	/// </summary>
	public class UserAnswerOptionDetail
	{
		public int UserAnswerOptionID { get; set; }

		public int? UserAnswerOptionMainSystemID { get; set; }

		public int UserQuestionID { get; set; }

		public int AnswerOptionID { get; set; }

		public int Sequence { get; set; }

		/// <summary>
		/// The selection on screen; starts as the saved one.
		/// </summary>
		public bool IsSelected { get; set; }

		public string AnswerText { get; set; }

		public bool IsCorrect { get; set; }

		public bool HasImage { get; set; }

		public string ImageFilePath { get; set; }

		/// <summary>
		/// The option's letter in the user's order: A for the first, B for the second, ...
		/// </summary>
		public string AnswerOptionLetter { get; private set; }

		/// <summary>
		/// The letter and the option text, as the option is labelled, e.g. "B. Aspirin".
		/// </summary>
		public string FormattedAnswerOptionTextDisplay
		{
			get
			{
				return string.IsNullOrEmpty(AnswerText) ? AnswerOptionLetter : AnswerOptionLetter + ". " + AnswerText;
			}
		}

		/// <summary>
		/// The options of a user question in the user's order.
		/// </summary>
		public static List<UserAnswerOptionDetail> GetUserAnswerOptionDetailListByUserQuestionID(int aUserQuestionID)
		{
			List<UserAnswerOptionDetail> lDetailList;
			lock (Repository.Locker)
			{
				lDetailList = Repository.Instance.Query<UserAnswerOptionDetail>(
					@"SELECT tblUserAnswerOption.pkUserAnswerOptionID AS UserAnswerOptionID, tblUserAnswerOption.MainSystemID AS UserAnswerOptionMainSystemID,
tblUserAnswerOption.fkUserQuestionID AS UserQuestionID, tblUserAnswerOption.fkAnswerOptionID AS AnswerOptionID, tblUserAnswerOption.Sequence, tblUserAnswerOption.IsSelected,
tblAnswerOption.AnswerText, tblAnswerOption.IsCorrect, tblAnswerOption.HasImage, tblAnswerOption.ImageFilePath
FROM tblUserAnswerOption INNER JOIN tblAnswerOption ON tblUserAnswerOption.fkAnswerOptionID = tblAnswerOption.pkAnswerOptionID
WHERE tblUserAnswerOption.fkUserQuestionID = ? ORDER BY tblUserAnswerOption.Sequence", aUserQuestionID);
			}

			for (int i = 0; i < lDetailList.Count; ++i)
			{
				lDetailList[i].AnswerOptionLetter = ((char)('A' + i)).ToString();
			}
			return lDetailList;
		}
	}
}
