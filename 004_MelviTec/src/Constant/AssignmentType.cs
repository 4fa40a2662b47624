/*
 * Holds the assignment-type numbers as constants and writes a matching named row for each into the
 * store. SeedEnumTable first takes the seed lock. It then loads every stored row, renames the row
 * for each constant or appends a new entity, saves the whole list, and checks that each constant's
 * entity ended up with that constant's ID. The helper methods share two static lists that exist
 * only between BeginUpdateOrInsert and CommitUpdateOrInsert, so they must be called in that order.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
    public class AssignmentType
    {
        public const Int32 FileUpload = 1; 
        public const Int32 CheckList = 2; 
        public const Int32 Acknowledgement = 3; 
        public const Int32 Text = 4;
        public const Int32 AudioUpload = 5;
        public const Int32 ExternalApproval = 6;
        /// <summary>
        /// Every row read from the store plus any entities appended while seeding; null outside a
        /// seeding pass.
        /// </summary>
        private static List<MelviTec.BusinessModel.AssignmentType> m_AssignmentTypeList;
        /// <summary>
        /// Pairs each constant with the entity meant to carry it, in call order, so the IDs can be
        /// checked after saving.
        /// </summary>
        private static List<KeyValuePair<Int32, MelviTec.BusinessModel.AssignmentType>> m_newIDAssignmentTypeObjPairList;

		#region Seed Table

        public static void SeedEnumTable()
        {
			EnumUtility.ObtainSeedLock();
			try
			{
			
			// Must run before any UpdateOrInsert, which uses the two lists filled here.
			BeginUpdateOrInsert();
			
            UpdateOrInsert(AssignmentType.FileUpload, "File Upload");
            UpdateOrInsert(AssignmentType.CheckList, "Check List");
            UpdateOrInsert(AssignmentType.Acknowledgement, "Acknowledgement");
            UpdateOrInsert(AssignmentType.Text, "Text");
            UpdateOrInsert(AssignmentType.AudioUpload, "Audio Upload");
            UpdateOrInsert(AssignmentType.ExternalApproval, "External Approval");

            CommitUpdateOrInsert();
			
			}
			finally
			{
			// This runs even when loading or the commit throws, because it lies in a finally block.
			EnumUtility.ReleaseSeedLock();
			}
        }
	    
		static void UpdateOrInsert(Int32 NewID, string NewAssignmentTypeName)
		{
			//	Update Existing Object, otherwise create new instance of Object
			MelviTec.BusinessModel.AssignmentType usingEntity = m_AssignmentTypeList.Where((x) => x.AssignmentTypeID == NewID).FirstOrDefault();
			// The lookup only matches entities that already have the ID, and this code never sets
			// the ID of a new one, so its number comes only from saving.
			if (usingEntity == null)
			{
				usingEntity = new MelviTec.BusinessModel.AssignmentType();
				m_AssignmentTypeList.Add(usingEntity);
			}
			m_newIDAssignmentTypeObjPairList.Add(new KeyValuePair<Int32, MelviTec.BusinessModel.AssignmentType>(NewID, usingEntity));
			
			usingEntity.AssignmentTypeName = NewAssignmentTypeName;
			
			return;
		}

		static void BeginUpdateOrInsert()
		{
			m_AssignmentTypeList = MelviTec.BusinessModel.AssignmentType.GetAllAssignmentTypes();
			m_newIDAssignmentTypeObjPairList = new List<KeyValuePair<Int32, MelviTec.BusinessModel.AssignmentType>>();
			return;
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				MelviTec.BusinessModel.AssignmentType.SaveAll(m_AssignmentTypeList);

				foreach (KeyValuePair<Int32, MelviTec.BusinessModel.AssignmentType> newIDObjPair in m_newIDAssignmentTypeObjPairList)
				{
					// Example: with rows 1 to 4 stored, FileUpload through Text are found and
					// renamed, while 5 and 6 are appended; if saving gives the entity paired with
					// 6 any other ID, this throws.
					if (newIDObjPair.Key != newIDObjPair.Value.AssignmentTypeID)
					{
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_AssignmentTypeList = null;
				m_newIDAssignmentTypeObjPairList = null;
			}
		}
		#endregion
	}
}
