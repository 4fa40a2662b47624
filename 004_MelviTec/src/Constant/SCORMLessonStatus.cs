/*
 * Sets the SCORM lesson status numbers 1 to 6 and keeps a named row for each in the store.
 * SeedEnumTable works under the seed lock: BeginUpdateOrInsert reads the stored statuses, and
 * UpdateOrInsert reuses or appends an entity per constant. CommitUpdateOrInsert saves the list and
 * confirms that every entity carries the ID it was paired with. The static lists link these steps
 * and are set back to null once the commit ends.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
    public class SCORMLessonStatus
    {
        public const Int32 Passed = 1;
        public const Int32 Completed = 2;
        public const Int32 Failed = 3;
        public const Int32 Incomplete = 4;
        public const Int32 Browsed = 5;
        public const Int32 NotAttempted = 6;
        /// <summary>
        /// The loaded statuses plus any appended ones, all passed to SaveAll together.
        /// </summary>
        private static List<MelviTec.BusinessModel.SCORMLessonStatus> m_SCORMLessonStatusList;
        /// <summary>
        /// One pair per constant, added whether the entity was found or created.
        /// </summary>
        private static List<KeyValuePair<Int32, MelviTec.BusinessModel.SCORMLessonStatus>> m_newIDSCORMLessonStatusObjPairList;

		#region Seed Table

        public static void SeedEnumTable()
        {
			EnumUtility.ObtainSeedLock();
			try
			{
			
			// Loads the rows through GetAllSCORMLessonStatuss before any lookup can run.
			BeginUpdateOrInsert();
			
            UpdateOrInsert(SCORMLessonStatus.Passed, "Passed");
            UpdateOrInsert(SCORMLessonStatus.Completed, "Completed");
            UpdateOrInsert(SCORMLessonStatus.Failed, "Failed");
            UpdateOrInsert(SCORMLessonStatus.Incomplete, "Incomplete");
            UpdateOrInsert(SCORMLessonStatus.Browsed, "Browsed");
            // NotAttempted is stored as "Not Attempted"; the name saved is this text, not the
            // identifier.
            UpdateOrInsert(SCORMLessonStatus.NotAttempted, "Not Attempted");

            CommitUpdateOrInsert();
			
			}
			finally
			{
			// Released even if loading, saving or the ID check throws.
			EnumUtility.ReleaseSeedLock();
			}
        }
	    
		static void UpdateOrInsert(Int32 NewID, string NewStatusName)
		{
			//	Update Existing Object, otherwise create new instance of Object
			MelviTec.BusinessModel.SCORMLessonStatus usingEntity = m_SCORMLessonStatusList.Where((x) => x.SCORMLessonStatusID == NewID).FirstOrDefault();
			// A null result means no stored row has this ID, so a fresh entity is created with its
			// ID left for saving to fill.
			if (usingEntity == null)
			{
				usingEntity = new MelviTec.BusinessModel.SCORMLessonStatus();
				m_SCORMLessonStatusList.Add(usingEntity);
			}
			m_newIDSCORMLessonStatusObjPairList.Add(new KeyValuePair<Int32, MelviTec.BusinessModel.SCORMLessonStatus>(NewID, usingEntity));
			
			usingEntity.StatusName = NewStatusName;
			
			return;
		}

		static void BeginUpdateOrInsert()
		{
			m_SCORMLessonStatusList = MelviTec.BusinessModel.SCORMLessonStatus.GetAllSCORMLessonStatuss();
			m_newIDSCORMLessonStatusObjPairList = new List<KeyValuePair<Int32, MelviTec.BusinessModel.SCORMLessonStatus>>();
			return;
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				// Stored rows that match no constant are saved here unchanged.
				MelviTec.BusinessModel.SCORMLessonStatus.SaveAll(m_SCORMLessonStatusList);

				foreach (KeyValuePair<Int32, MelviTec.BusinessModel.SCORMLessonStatus> newIDObjPair in m_newIDSCORMLessonStatusObjPairList)
				{
					// Example: with statuses 1 to 5 stored and NotAttempted appended, the check
					// passes only if saving gives that entity ID 6.
					if (newIDObjPair.Key != newIDObjPair.Value.SCORMLessonStatusID)
					{
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_SCORMLessonStatusList = null;
				m_newIDSCORMLessonStatusObjPairList = null;
			}
		}
		#endregion 
	}
}
