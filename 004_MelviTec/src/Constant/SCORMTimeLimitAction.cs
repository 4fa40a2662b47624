/*
 * Defines the four SCORM time-limit action numbers and seeds a row named for each. Under the seed
 * lock, all stored rows are loaded and each constant's row is renamed or appended as a new entity.
 * The whole list is then saved, and the code checks that each entity's ID equals its constant. The
 * two static lists carry this state between the steps and exist only during a pass.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
    public class SCORMTimeLimitAction
    {
        public const Int32 ExitMessage = 1;
        public const Int32 ExitNoMessage = 2;
        public const Int32 ContinueMessage = 3;
        public const Int32 ContinueNoMessage = 4;
        /// <summary>
        /// Loaded rows plus new entities; null before BeginUpdateOrInsert and after
        /// CommitUpdateOrInsert.
        /// </summary>
        private static List<MelviTec.BusinessModel.SCORMTimeLimitAction> m_SCORMTimeLimitActionList;
        /// <summary>
        /// Keeps, for each call, the ID the constant demands alongside the entity chosen for it.
        /// </summary>
        private static List<KeyValuePair<Int32, MelviTec.BusinessModel.SCORMTimeLimitAction>> m_newIDSCORMTimeLimitActionObjPairList;

		#region Seed Table

        public static void SeedEnumTable()
        {
			EnumUtility.ObtainSeedLock();
			try
			{
			
			// Without this load the lists are null and the first UpdateOrInsert throws.
			BeginUpdateOrInsert();
			
            // Each name joins an exit-or-continue choice and a message choice with a comma, and it
            // is stored exactly as written.
            UpdateOrInsert(SCORMTimeLimitAction.ExitMessage, "Exit,Message");
            UpdateOrInsert(SCORMTimeLimitAction.ExitNoMessage, "Exit,No Message");
            UpdateOrInsert(SCORMTimeLimitAction.ContinueMessage, "Continue,Message");
            UpdateOrInsert(SCORMTimeLimitAction.ContinueNoMessage, "Continue,No Message");

            CommitUpdateOrInsert();
			
			}
			finally
			{
				// This runs even if the commit throws, since it is in a finally block.
				EnumUtility.ReleaseSeedLock();
			}
        }
	    
		static void UpdateOrInsert(Int32 NewID, string NewActionName)
		{
			//	Update Existing Object, otherwise create new instance of Object
			MelviTec.BusinessModel.SCORMTimeLimitAction usingEntity = m_SCORMTimeLimitActionList.Where((x) => x.SCORMTimeLimitActionID == NewID).FirstOrDefault();
			// Example: if only ExitMessage (1) is stored, it is renamed, and the other three are
			// appended and get IDs only on saving.
			if (usingEntity == null)
			{
				usingEntity = new MelviTec.BusinessModel.SCORMTimeLimitAction();
				m_SCORMTimeLimitActionList.Add(usingEntity);
			}
			m_newIDSCORMTimeLimitActionObjPairList.Add(new KeyValuePair<Int32, MelviTec.BusinessModel.SCORMTimeLimitAction>(NewID, usingEntity));
			
			// Assigned after the pair is recorded, on the same entity object the pair refers to.
			usingEntity.ActionName = NewActionName;
			
			return;
		}

		static void BeginUpdateOrInsert()
		{
			m_SCORMTimeLimitActionList = MelviTec.BusinessModel.SCORMTimeLimitAction.GetAllSCORMTimeLimitActions();
			m_newIDSCORMTimeLimitActionObjPairList = new List<KeyValuePair<Int32, MelviTec.BusinessModel.SCORMTimeLimitAction>>();
			return;
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				MelviTec.BusinessModel.SCORMTimeLimitAction.SaveAll(m_SCORMTimeLimitActionList);

				foreach (KeyValuePair<Int32, MelviTec.BusinessModel.SCORMTimeLimitAction> newIDObjPair in m_newIDSCORMTimeLimitActionObjPairList)
				{
					// Reached only after SaveAll has returned, so a mismatch is raised once the
					// save has run.
					if (newIDObjPair.Key != newIDObjPair.Value.SCORMTimeLimitActionID)
					{
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				// The finally block nulls these even when the check throws, ending the pass either
				// way.
				m_SCORMTimeLimitActionList = null;
				m_newIDSCORMTimeLimitActionObjPairList = null;
			}
		}
		#endregion
	}
}
