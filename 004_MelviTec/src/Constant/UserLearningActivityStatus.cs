/*
 * Declares the six learning activity status IDs and seeds matching rows into the stored status
 * table. Inside the seed lock, the stored statuses are loaded into a static list and each constant
 * is matched by ID or added as a new row, with its name set. The list is then saved in one call,
 * and each row's resulting ID is compared with the constant it was meant for. The static lists are
 * nulled in every case once the commit ends.
 */
namespace MelviTec.Constant
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class UserLearningActivityStatus
	{
		public const int Started = 1;
		public const int Completed = 2;
		public const int Expired = 3;
		public const int Failed = 4;
		public const int PastDue = 5;
		public const int LateCompletion = 6;

		static List<MelviTec.BusinessModel.UserLearningActivityStatus> m_UserLearningActivityStatusList;
		static List<KeyValuePair<int, MelviTec.BusinessModel.UserLearningActivityStatus>> m_newIDUserLearningActivityStatusObjPairList;

		public static void SeedEnumTable()
		{
			EnumUtility.ObtainSeedLock();
			try
			{
				BeginUpdateOrInsert();
				UpdateOrInsert(Started, "Started");
				UpdateOrInsert(Completed, "Completed");
				UpdateOrInsert(Expired, "Expired");
				UpdateOrInsert(Failed, "Failed");
				UpdateOrInsert(PastDue, "Past Due");
				UpdateOrInsert(LateCompletion, "Late Completion");
				CommitUpdateOrInsert();
			}
			finally
			{
				EnumUtility.ReleaseSeedLock();
			}
		}

		static void UpdateOrInsert(int NewID, string NewStatusName)
		{
			MelviTec.BusinessModel.UserLearningActivityStatus Cur_UserLearningActivityStatus =
			(
				from x in m_UserLearningActivityStatusList
				where 
				x.UserLearningActivityStatusID == NewID
				select x
			).FirstOrDefault();

			// Existing rows are reused and renamed, e.g. a stored row 5 with any other name is set
			// back to "Past Due". Only IDs missing from the loaded list produce new objects.
			if (Cur_UserLearningActivityStatus == null)
			{
				Cur_UserLearningActivityStatus = new MelviTec.BusinessModel.UserLearningActivityStatus();
				m_UserLearningActivityStatusList.Add(Cur_UserLearningActivityStatus);
			}
			// Recorded for every ID, not just new ones, so existing rows are checked too.
			m_newIDUserLearningActivityStatusObjPairList.Add(new KeyValuePair<int, MelviTec.BusinessModel.UserLearningActivityStatus>(NewID, Cur_UserLearningActivityStatus));

			Cur_UserLearningActivityStatus.StatusName = NewStatusName;
		}

		static void BeginUpdateOrInsert()
		{
			m_UserLearningActivityStatusList = MelviTec.BusinessModel.UserLearningActivityStatus.GetAllUserLearningActivityStatuss();
			m_newIDUserLearningActivityStatusObjPairList = new List<KeyValuePair<int, MelviTec.BusinessModel.UserLearningActivityStatus>>();
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				MelviTec.BusinessModel.UserLearningActivityStatus.SaveAll(m_UserLearningActivityStatusList);

				foreach (KeyValuePair<int, MelviTec.BusinessModel.UserLearningActivityStatus> Cur_KeyValuePair in m_newIDUserLearningActivityStatusObjPairList)
				{
					if (Cur_KeyValuePair.Key != Cur_KeyValuePair.Value.UserLearningActivityStatusID)
					{
						// Fires when a new row did not receive its constant, e.g. LateCompletion
						// added after rows 1 to 5 but saved as something other than 6.
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_UserLearningActivityStatusList = null;
				m_newIDUserLearningActivityStatusObjPairList = null;
			}
		}
	}
}
