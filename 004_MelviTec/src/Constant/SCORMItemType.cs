/*
 * Declares the three SCORM item type numbers and seeds a named row for each. While the seed lock
 * is held, the stored rows are loaded, each constant's row is renamed or appended, and the list is
 * saved and checked. CommitUpdateOrInsert throws when an entity's ID does not equal its constant.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
    public class SCORMItemType
    {
        public const Int32 Organization = 1;
        public const Int32 Aggregation = 2;
        public const Int32 SCO = 3;
        /// <summary>
        /// Loaded and appended entities for the current pass; null otherwise.
        /// </summary>
        private static List<MelviTec.BusinessModel.SCORMItemType> m_SCORMItemTypeList;
        /// <summary>
        /// Records which ID each updated or appended entity is expected to carry after saving.
        /// </summary>
        private static List<KeyValuePair<Int32, MelviTec.BusinessModel.SCORMItemType>> m_newIDSCORMItemTypeObjPairList;

		#region Seed Table

        public static void SeedEnumTable()
        {
			EnumUtility.ObtainSeedLock();
			try
			{
			
			// Must precede the UpdateOrInsert calls, which read and extend the lists set up here.
			BeginUpdateOrInsert();
			
            UpdateOrInsert(SCORMItemType.Organization, "Organization");
            UpdateOrInsert(SCORMItemType.Aggregation, "Aggregation");
            UpdateOrInsert(SCORMItemType.SCO, "SCO");

            CommitUpdateOrInsert();
			
			}
			finally
			{
			// This runs whatever the outcome, so the lock is always released.
			EnumUtility.ReleaseSeedLock();
			}
        }
	    
		static void UpdateOrInsert(Int32 NewID, string NewItemType)
		{
			//	Update Existing Object, otherwise create new instance of Object
			MelviTec.BusinessModel.SCORMItemType usingEntity = m_SCORMItemTypeList.Where((x) => x.SCORMItemTypeID == NewID).FirstOrDefault();
			// Example: against an empty table all three constants miss, so three entities are
			// appended in the order Organization, Aggregation, SCO.
			if (usingEntity == null)
			{
				usingEntity = new MelviTec.BusinessModel.SCORMItemType();
				m_SCORMItemTypeList.Add(usingEntity);
			}
			m_newIDSCORMItemTypeObjPairList.Add(new KeyValuePair<Int32, MelviTec.BusinessModel.SCORMItemType>(NewID, usingEntity));
			
			usingEntity.ItemType = NewItemType;
			
			return;
		}

		static void BeginUpdateOrInsert()
		{
			m_SCORMItemTypeList = MelviTec.BusinessModel.SCORMItemType.GetAllSCORMItemTypes();
			m_newIDSCORMItemTypeObjPairList = new List<KeyValuePair<Int32, MelviTec.BusinessModel.SCORMItemType>>();
			return;
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				// The check that follows runs only after this call returns.
				MelviTec.BusinessModel.SCORMItemType.SaveAll(m_SCORMItemTypeList);

				foreach (KeyValuePair<Int32, MelviTec.BusinessModel.SCORMItemType> newIDObjPair in m_newIDSCORMItemTypeObjPairList)
				{
					if (newIDObjPair.Key != newIDObjPair.Value.SCORMItemTypeID)
					{
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				// Cleared in the finally block, so the lists are dropped even when the save or the
				// check throws.
				m_SCORMItemTypeList = null;
				m_newIDSCORMItemTypeObjPairList = null;
			}
		}
		#endregion
	}
}
