/*
 * Fixes the five user exam status IDs and makes the stored status table match them. SeedEnumTable
 * holds the seed lock while it loads all stored statuses, finds or adds the row for each constant
 * and sets its display name, then saves and checks that every row carries its constant as ID. Both
 * static lists are cleared in a finally block, so the helpers work only inside this sequence.
 */
namespace MelviTec.Constant
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class UserExamStatus
	{
		public const int InProgress = 1;
		public const int Passed = 2;
		public const int Failed = 3;
		public const int MakeUp = 4;
		public const int Skipped = 5;

		static List<MelviTec.BusinessModel.UserExamStatus> m_UserExamStatusList;
		static List<KeyValuePair<int, MelviTec.BusinessModel.UserExamStatus>> m_newIDUserExamStatusObjPairList;

		public static void SeedEnumTable()
		{
			EnumUtility.ObtainSeedLock();
			try
			{
				BeginUpdateOrInsert();
				UpdateOrInsert(InProgress, "In Progress");
				UpdateOrInsert(Passed, "Passed");
				UpdateOrInsert(Failed, "Failed");
				UpdateOrInsert(MakeUp, "Make Up");
				UpdateOrInsert(Skipped, "Skipped");
				CommitUpdateOrInsert();
			}
			finally
			{
				EnumUtility.ReleaseSeedLock();
			}
		}

		static void UpdateOrInsert(int NewID, string NewStatusName)
		{
			MelviTec.BusinessModel.UserExamStatus Cur_UserExamStatus =
			(
				from x in m_UserExamStatusList
				where 
				x.UserExamStatusID == NewID
				select x
			).FirstOrDefault();

			// New rows are appended without an ID; CommitUpdateOrInsert depends on saving to
			// assign it.
			if (Cur_UserExamStatus == null)
			{
				Cur_UserExamStatus = new MelviTec.BusinessModel.UserExamStatus();
				m_UserExamStatusList.Add(Cur_UserExamStatus);
			}
			m_newIDUserExamStatusObjPairList.Add(new KeyValuePair<int, MelviTec.BusinessModel.UserExamStatus>(NewID, Cur_UserExamStatus));

			Cur_UserExamStatus.StatusName = NewStatusName;
		}

		static void BeginUpdateOrInsert()
		{
			m_UserExamStatusList = MelviTec.BusinessModel.UserExamStatus.GetAllUserExamStatuss();
			m_newIDUserExamStatusObjPairList = new List<KeyValuePair<int, MelviTec.BusinessModel.UserExamStatus>>();
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				MelviTec.BusinessModel.UserExamStatus.SaveAll(m_UserExamStatusList);

				foreach (KeyValuePair<int, MelviTec.BusinessModel.UserExamStatus> Cur_KeyValuePair in m_newIDUserExamStatusObjPairList)
				{
					// E.g. if rows 1 to 4 exist and Skipped is new, saving must give it ID 5,
					// otherwise this throws.
					if (Cur_KeyValuePair.Key != Cur_KeyValuePair.Value.UserExamStatusID)
					{
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_UserExamStatusList = null;
				m_newIDUserExamStatusObjPairList = null;
			}
		}
	}
}
