/*
 * Defines the three question-generation rule IDs and keeps the stored rule rows in step with them.
 * Under the shared seed lock, the stored rules are loaded, each ID's row is found or created and
 * named, and then everything is saved and the IDs are checked. Both static lists exist only during
 * that sequence and are reset to null afterwards, so calling UpdateOrInsert outside it throws on
 * the null list.
 */
namespace MelviTec.Constant
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class ExamQuestionGenerationRule
	{
		public const int Static = 1;
		public const int DynamicPooling = 2;
		public const int WeightedDynamic = 3;

		static List<MelviTec.BusinessModel.ExamQuestionGenerationRule> m_ExamQuestionGenerationRuleList;
		/// <summary>
		/// Pairs each seeded constant with the row it was written to, so the commit can compare the
		/// row's final ID against that constant.
		/// </summary>
		static List<KeyValuePair<int, MelviTec.BusinessModel.ExamQuestionGenerationRule>> m_newIDExamQuestionGenerationRuleObjPairList;

		public static void SeedEnumTable()
		{
			EnumUtility.ObtainSeedLock();
			try
			{
			BeginUpdateOrInsert();
			UpdateOrInsert(Static, "Static");
			UpdateOrInsert(DynamicPooling, "DynamicPooling");
			UpdateOrInsert(WeightedDynamic, "WeightedDynamic");
			CommitUpdateOrInsert();
			}
			finally
			{
			EnumUtility.ReleaseSeedLock();
			}
		}

		static void UpdateOrInsert(int NewID, string NewRuleName)
		{
			MelviTec.BusinessModel.ExamQuestionGenerationRule Cur_ExamQuestionGenerationRule =
			(
				from x in m_ExamQuestionGenerationRuleList
				where 
				x.ExamQuestionGenerationRuleID == NewID
				select x
			).FirstOrDefault();

			if (Cur_ExamQuestionGenerationRule == null)
			{
				// The new row gets no ID here. After saving it must report exactly its paired
				// constant: if only rows 1 and 2 exist, the new WeightedDynamic row must come back
				// as 3.
				Cur_ExamQuestionGenerationRule = new MelviTec.BusinessModel.ExamQuestionGenerationRule();
				m_ExamQuestionGenerationRuleList.Add(Cur_ExamQuestionGenerationRule);
			}
			m_newIDExamQuestionGenerationRuleObjPairList.Add(new KeyValuePair<int, MelviTec.BusinessModel.ExamQuestionGenerationRule>(NewID, Cur_ExamQuestionGenerationRule));

			Cur_ExamQuestionGenerationRule.RuleName = NewRuleName;
		}

		static void BeginUpdateOrInsert()
		{
			m_ExamQuestionGenerationRuleList = MelviTec.BusinessModel.ExamQuestionGenerationRule.GetAllExamQuestionGenerationRules();
			m_newIDExamQuestionGenerationRuleObjPairList = new List<KeyValuePair<int, MelviTec.BusinessModel.ExamQuestionGenerationRule>>();
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				MelviTec.BusinessModel.ExamQuestionGenerationRule.SaveAll(m_ExamQuestionGenerationRuleList);

				foreach (KeyValuePair<int, MelviTec.BusinessModel.ExamQuestionGenerationRule> Cur_KeyValuePair in m_newIDExamQuestionGenerationRuleObjPairList)
				{
					if (Cur_KeyValuePair.Key != Cur_KeyValuePair.Value.ExamQuestionGenerationRuleID)
					{
						// A mismatch throws after SaveAll has already run, and the finally block
						// still clears both lists.
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_ExamQuestionGenerationRuleList = null;
				m_newIDExamQuestionGenerationRuleObjPairList = null;
			}
		}
	}
}
