/*
 * Holds the timed-release schedule type numbers and keeps a named row for each in the store. With
 * the seed lock held, BeginUpdateOrInsert reads every row, and UpdateOrInsert renames the row
 * holding each constant's ID or appends a new entity. CommitUpdateOrInsert then saves the full
 * list and throws if any entity's resulting ID differs from its constant. Shared static lists tie
 * the steps together and are nulled at the end of every commit.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
    public class TimedReleaseScheduleType
    {
        public const Int32 GlobalSchedule = 1;
        public const Int32 OffsetFromStart = 2;
        public const Int32 OffsetFromCompletion = 3;
        /// <summary>
        /// The current pass's entities, the stored ones first and any appended ones after them.
        /// </summary>
        private static List<MelviTec.BusinessModel.TimedReleaseScheduleType> m_TimedReleaseScheduleTypeList;
        /// <summary>
        /// Checked after saving; each pair holds the constant and the entity that should carry it.
        /// </summary>
        private static List<KeyValuePair<Int32, MelviTec.BusinessModel.TimedReleaseScheduleType>> m_newIDTimedReleaseScheduleTypeObjPairList;

		#region Seed Table

        public static void SeedEnumTable()
        {
			EnumUtility.ObtainSeedLock();
			try
			{
			
			// Loads the rows; this must come after taking the lock and before the three
			// UpdateOrInsert calls.
			BeginUpdateOrInsert();
			
            UpdateOrInsert(TimedReleaseScheduleType.GlobalSchedule, "Global Schedule");
            UpdateOrInsert(TimedReleaseScheduleType.OffsetFromStart, "Offset From Start");
            UpdateOrInsert(TimedReleaseScheduleType.OffsetFromCompletion, "Offset From Completion");

            CommitUpdateOrInsert();
			
			}
			finally
			{
				// This release runs even if the commit throws.
				EnumUtility.ReleaseSeedLock();
			}
        }
	    
		static void UpdateOrInsert(Int32 NewID, string NewScheduleTypeName)
		{
			//	Update Existing Object, otherwise create new instance of Object
			MelviTec.BusinessModel.TimedReleaseScheduleType usingEntity = m_TimedReleaseScheduleTypeList.Where((x) => x.TimedReleaseScheduleTypeID == NewID).FirstOrDefault();
			// Example: if the table holds only GlobalSchedule (1), the other two calls miss, and
			// OffsetFromStart and OffsetFromCompletion are appended in that order.
			if (usingEntity == null)
			{
				usingEntity = new MelviTec.BusinessModel.TimedReleaseScheduleType();
				m_TimedReleaseScheduleTypeList.Add(usingEntity);
			}
			m_newIDTimedReleaseScheduleTypeObjPairList.Add(new KeyValuePair<Int32, MelviTec.BusinessModel.TimedReleaseScheduleType>(NewID, usingEntity));
			
			// Runs for found and new entities alike, so any differing stored name is replaced.
			usingEntity.ScheduleTypeName = NewScheduleTypeName;
			
			return;
		}

		static void BeginUpdateOrInsert()
		{
			m_TimedReleaseScheduleTypeList = MelviTec.BusinessModel.TimedReleaseScheduleType.GetAllTimedReleaseScheduleTypes();
			m_newIDTimedReleaseScheduleTypeObjPairList = new List<KeyValuePair<Int32, MelviTec.BusinessModel.TimedReleaseScheduleType>>();
			return;
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				// New entities have no ID until this save, which is why the comparison follows it.
				MelviTec.BusinessModel.TimedReleaseScheduleType.SaveAll(m_TimedReleaseScheduleTypeList);

				foreach (KeyValuePair<Int32, MelviTec.BusinessModel.TimedReleaseScheduleType> newIDObjPair in m_newIDTimedReleaseScheduleTypeObjPairList)
				{
					// Example: if OffsetFromCompletion is saved as 4, Key 3 differs from it and
					// the exception ends seeding.
					if (newIDObjPair.Key != newIDObjPair.Value.TimedReleaseScheduleTypeID)
					{
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_TimedReleaseScheduleTypeList = null;
				m_newIDTimedReleaseScheduleTypeObjPairList = null;
			}
		}
		#endregion
	}
}
