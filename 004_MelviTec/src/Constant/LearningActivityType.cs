/*
 * Defines the learning-activity type numbers 1 to 9 and writes a named row for each into the
 * store. SeedEnumTable holds the seed lock while BeginUpdateOrInsert loads the existing rows.
 * UpdateOrInsert then updates or appends one entity per constant, and CommitUpdateOrInsert saves
 * the list and checks every entity's ID against its constant. Two static lists carry the state
 * between these calls and are nulled at the end.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
    public class LearningActivityType
    {
        public const Int32 On_Demand = 1;
        public const Int32 LiveCourse = 2;
        public const Int32 DocumentRepository = 3;
        public const Int32 Multi_Part = 4;
        public const Int32 External = 5;
        public const Int32 AssessmentExam = 6;
        public const Int32 ComplianceCheck = 7;

        /// <summary>
        /// Bundle and PhysicalGoods continue the same numbering at 8 and 9 and are seeded like the
        /// others.
        /// </summary>
        public const Int32 Bundle = 8;
        public const Int32 PhysicalGoods = 9;
        /// <summary>
        /// Holds the loaded and appended entities only during a seeding pass.
        /// </summary>
        private static List<MelviTec.BusinessModel.LearningActivityType> m_LearningActivityTypeList;
        /// <summary>
        /// Expected-ID and entity pairs recorded in the order of the UpdateOrInsert calls.
        /// </summary>
        private static List<KeyValuePair<Int32, MelviTec.BusinessModel.LearningActivityType>> m_newIDLearningActivityTypeObjPairList;

		#region Seed Table

        public static void SeedEnumTable()
        {
			EnumUtility.ObtainSeedLock();
			try
			{
			
			BeginUpdateOrInsert();
			
            // The stored name is the text given here, not the constant's identifier; On_Demand is
            // saved as "On-Demand".
            UpdateOrInsert(LearningActivityType.On_Demand, "On-Demand");
            UpdateOrInsert(LearningActivityType.LiveCourse, "Live Course");
            UpdateOrInsert(LearningActivityType.DocumentRepository, "Document Repository");
            UpdateOrInsert(LearningActivityType.Multi_Part, "Multi-Part");
            UpdateOrInsert(LearningActivityType.External, "External");
            UpdateOrInsert(LearningActivityType.AssessmentExam, "Assessment Exam");
            UpdateOrInsert(LearningActivityType.ComplianceCheck, "Compliance Check");
            UpdateOrInsert(LearningActivityType.Bundle, "Bundle");
            UpdateOrInsert(LearningActivityType.PhysicalGoods, "Physical Goods");

            CommitUpdateOrInsert();
			
			}
			finally
			{
			// This release runs even when the commit throws, since it is inside a finally
			// block.
			EnumUtility.ReleaseSeedLock();
			}
        }
	    
		static void UpdateOrInsert(Int32 NewID, string NewActivityType)
		{
			//	Update Existing Object, otherwise create new instance of Object
			MelviTec.BusinessModel.LearningActivityType usingEntity = m_LearningActivityTypeList.Where((x) => x.LearningActivityTypeID == NewID).FirstOrDefault();
			// A second call with the same new ID would create a second entity, because the first
			// has no ID yet for the lookup to match, and both pairs would then be checked.
			if (usingEntity == null)
			{
				usingEntity = new MelviTec.BusinessModel.LearningActivityType();
				m_LearningActivityTypeList.Add(usingEntity);
			}
			m_newIDLearningActivityTypeObjPairList.Add(new KeyValuePair<Int32, MelviTec.BusinessModel.LearningActivityType>(NewID, usingEntity));
			
			usingEntity.ActivityType = NewActivityType;
			
			return;
		}

		static void BeginUpdateOrInsert()
		{
			m_LearningActivityTypeList = MelviTec.BusinessModel.LearningActivityType.GetAllLearningActivityTypes();
			m_newIDLearningActivityTypeObjPairList = new List<KeyValuePair<Int32, MelviTec.BusinessModel.LearningActivityType>>();
			return;
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				// Saves every entity in the list, including loaded rows that no constant touched.
				MelviTec.BusinessModel.LearningActivityType.SaveAll(m_LearningActivityTypeList);

				foreach (KeyValuePair<Int32, MelviTec.BusinessModel.LearningActivityType> newIDObjPair in m_newIDLearningActivityTypeObjPairList)
				{
					if (newIDObjPair.Key != newIDObjPair.Value.LearningActivityTypeID)
					{
						// Raised when any entity's ID after saving differs from the constant it
						// was paired with; the finally block below still clears the lists.
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_LearningActivityTypeList = null;
				m_newIDLearningActivityTypeObjPairList = null;
			}
		}
		#endregion
	}
}
