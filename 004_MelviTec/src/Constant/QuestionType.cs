/*
 * Holds the eight question type IDs and writes matching rows, with names and a correct-answer
 * flag, to the stored question type table. SeedEnumTable takes the seed lock and loads every
 * stored type into a static list. It then upserts each ID in turn, saves the whole list, and
 * confirms that each row ended with its intended ID. The lock is released and the static lists are
 * nulled even when saving or the check throws.
 */
using System.Collections.Generic;
using System;
using System.Linq;
namespace MelviTec.Constant
{
    public class QuestionType
    {
        public const int MultipleChoice5Answers = 1;
        public const int MultipleChoice4Answers = 2;
        public const int TrueFalse = 3;
        public const int ECGCoding = 4;
        public const int EchoCoding = 5;
		public const int MultipleChoiceXAnswers = 6;
		public const int AngioCoding = 7;
		public const int MultipleSelectXAnswers = 8;

        static List<MelviTec.BusinessModel.QuestionType> m_questionTypeList;
        static List<KeyValuePair<int, MelviTec.BusinessModel.QuestionType>> m_newIDQuestionTypeObjPairList;

        public static void SeedEnumTable()
        {
            EnumUtility.ObtainSeedLock();
            try
            {
            BeginUpdateOrInsert();
            // HasCorrectAnswer is true for the choice-based and true-false types and false only
            // for the ECG, Echo and Angio coding types. It is rewritten on every run, like the
            // name.
            UpdateOrInsert(MultipleChoice5Answers, "Multiple Choice 5-Answers", true);
            UpdateOrInsert(MultipleChoice4Answers, "Multiple Choice 4-Answers", true);
            UpdateOrInsert(TrueFalse, "True-False", true);
            UpdateOrInsert(ECGCoding, "ECG Coding", false);
            UpdateOrInsert(EchoCoding, "Echo Coding", false);
			UpdateOrInsert(MultipleChoiceXAnswers, "Multiple Choice X-Answers", true);
			UpdateOrInsert(AngioCoding, "Angio Coding", false);
			UpdateOrInsert(MultipleSelectXAnswers, "Multiple Select X-Answers", true);
			CommitUpdateOrInsert();
            }
            finally
            {
			EnumUtility.ReleaseSeedLock();
            }
        }

        /// <summary>
        /// Looks up the row by ID in the loaded list. An existing row keeps its ID but has both
        /// fields overwritten; a missing one is appended as a new object. Calling twice with the
        /// same ID reuses the object from the first call.
        /// </summary>
        static void UpdateOrInsert(int NewID, string NewQuestionTypeName, bool NewHasCorrectAnswer)
        {
			MelviTec.BusinessModel.QuestionType Cur_QuestionType =
			(
				from x in m_questionTypeList
				where
				x.QuestionTypeID == NewID
				select x
			).FirstOrDefault();

			if (Cur_QuestionType == null)
			{
				Cur_QuestionType = new MelviTec.BusinessModel.QuestionType();
				m_questionTypeList.Add(Cur_QuestionType);
			}
			// The expected ID is recorded now because a new object has no ID until it is saved.
			m_newIDQuestionTypeObjPairList.Add(new KeyValuePair<int, MelviTec.BusinessModel.QuestionType>(NewID, Cur_QuestionType));

			Cur_QuestionType.QuestionTypeName = NewQuestionTypeName;
            Cur_QuestionType.HasCorrectAnswer = NewHasCorrectAnswer;

        }

        static void BeginUpdateOrInsert()
        {
			m_questionTypeList = MelviTec.BusinessModel.QuestionType.GetAllQuestionTypes();
            m_newIDQuestionTypeObjPairList = new List<KeyValuePair<int, MelviTec.BusinessModel.QuestionType>>();
        }

        static void CommitUpdateOrInsert()
        {
			try
			{
				MelviTec.BusinessModel.QuestionType.SaveAll(m_questionTypeList);

				foreach (KeyValuePair<int, MelviTec.BusinessModel.QuestionType> Cur_KeyValuePair in m_newIDQuestionTypeObjPairList)
				{
					if (Cur_KeyValuePair.Key != Cur_KeyValuePair.Value.QuestionTypeID)
					{
						// Thrown when saving gave a new row an ID other than its constant, e.g.
						// type 8 added while rows up to 7 exist but it comes back as 9. By then
						// the rows are already saved.
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_questionTypeList = null;
				m_newIDQuestionTypeObjPairList = null;
			}
        }
    }
}
