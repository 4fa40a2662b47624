/*
 * Lists the SCORM interaction type numbers and makes sure the store holds a named row for each.
 * Inside the seed lock, BeginUpdateOrInsert reads all rows, and each UpdateOrInsert finds the row
 * with its constant's ID or appends a new entity, then sets its name. CommitUpdateOrInsert saves
 * the list and throws if any paired entity's ID differs from its constant. The shared static lists
 * make the calls order-dependent and meaningful only within one pass.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
    public class SCORMInteractionType
    {
        public const Int32 TrueFalse = 1;
        public const Int32 Choice = 2;
        public const Int32 FillIn = 3;
        public const Int32 Matching = 4;
        public const Int32 Performance = 5;
        public const Int32 Sequencing = 6;
        public const Int32 Likert = 7;
        public const Int32 Numeric = 8;
        /// <summary>
        /// Null except between BeginUpdateOrInsert and the end of CommitUpdateOrInsert.
        /// </summary>
        private static List<MelviTec.BusinessModel.SCORMInteractionType> m_SCORMInteractionTypeList;
        /// <summary>
        /// Lets the commit check each constant against the entity it was given, whether found or
        /// newly created.
        /// </summary>
        private static List<KeyValuePair<Int32, MelviTec.BusinessModel.SCORMInteractionType>> m_newIDSCORMInteractionTypeObjPairList;

		#region Seed Table

        public static void SeedEnumTable()
        {
			EnumUtility.ObtainSeedLock();
			try
			{
			
			// Refreshes both lists from the store so that a pass never works on entities from an
			// earlier one.
			BeginUpdateOrInsert();
			
            UpdateOrInsert(SCORMInteractionType.TrueFalse, "True False");
            UpdateOrInsert(SCORMInteractionType.Choice, "Choice");
            UpdateOrInsert(SCORMInteractionType.FillIn, "Fill In");
            UpdateOrInsert(SCORMInteractionType.Matching, "Matching");
            UpdateOrInsert(SCORMInteractionType.Performance, "Performance");
            UpdateOrInsert(SCORMInteractionType.Sequencing, "Sequencing");
            UpdateOrInsert(SCORMInteractionType.Likert, "Likert");
            UpdateOrInsert(SCORMInteractionType.Numeric, "Numeric");

            CommitUpdateOrInsert();
			
			}
			finally
			{
				// This release runs even if the commit throws, because it is in a finally block.
				EnumUtility.ReleaseSeedLock();
			}
        }
	    
		static void UpdateOrInsert(Int32 NewID, string NewInteractionType)
		{
			//	Update Existing Object, otherwise create new instance of Object
			MelviTec.BusinessModel.SCORMInteractionType usingEntity = m_SCORMInteractionTypeList.Where((x) => x.SCORMInteractionTypeID == NewID).FirstOrDefault();
			// No match means the store has no row with this ID yet; the new entity is added to the
			// list so SaveAll will store it.
			if (usingEntity == null)
			{
				usingEntity = new MelviTec.BusinessModel.SCORMInteractionType();
				m_SCORMInteractionTypeList.Add(usingEntity);
			}
			m_newIDSCORMInteractionTypeObjPairList.Add(new KeyValuePair<Int32, MelviTec.BusinessModel.SCORMInteractionType>(NewID, usingEntity));
			
			// Existing rows whose names already match are still assigned, so the name in the store
			// always ends up as this text.
			usingEntity.InteractionType = NewInteractionType;
			
			return;
		}

		static void BeginUpdateOrInsert()
		{
			m_SCORMInteractionTypeList = MelviTec.BusinessModel.SCORMInteractionType.GetAllSCORMInteractionTypes();
			m_newIDSCORMInteractionTypeObjPairList = new List<KeyValuePair<Int32, MelviTec.BusinessModel.SCORMInteractionType>>();
			return;
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				// A new entity receives its ID only through this save, since UpdateOrInsert never
				// assigns one.
				MelviTec.BusinessModel.SCORMInteractionType.SaveAll(m_SCORMInteractionTypeList);

				foreach (KeyValuePair<Int32, MelviTec.BusinessModel.SCORMInteractionType> newIDObjPair in m_newIDSCORMInteractionTypeObjPairList)
				{
					// Example: Numeric is paired with 8; if saving gives its entity 9, the IDs
					// differ and the exception ends seeding.
					if (newIDObjPair.Key != newIDObjPair.Value.SCORMInteractionTypeID)
					{
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_SCORMInteractionTypeList = null;
				m_newIDSCORMInteractionTypeObjPairList = null;
			}
		}
		#endregion
	}
}
