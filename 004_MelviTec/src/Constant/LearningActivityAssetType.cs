/*
 * Defines twelve learning-activity asset-type numbers and seeds a row with a display name for
 * each. The steps run in a fixed order. The seed lock is taken, BeginUpdateOrInsert loads all
 * stored rows, and twelve UpdateOrInsert calls rename or append entities. CommitUpdateOrInsert
 * then saves them and verifies the IDs, and the lock is released in the finally block. The two
 * static lists carry this state between the steps and are valid only during one pass.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
    public class LearningActivityAssetType
    {
        public const Int32 PDF = 1;
        public const Int32 Image = 2;
        public const Int32 Video = 3;
        public const Int32 Audio = 4;
        public const Int32 DownloadableFile = 5;
        public const Int32 Quiz = 6;
        public const Int32 Text = 7;
        public const Int32 Slides = 8;
        public const Int32 HTML = 9;
        public const Int32 SCORM = 10;
        public const Int32 Link = 11;
        public const Int32 Exam = 12;
        /// <summary>
        /// Loaded rows plus appended entities; this whole list, not only the changed rows, goes to
        /// SaveAll.
        /// </summary>
        private static List<MelviTec.BusinessModel.LearningActivityAssetType> m_LearningActivityAssetTypeList;
        /// <summary>
        /// One entry per UpdateOrInsert call, holding the ID the constant expects and the entity
        /// that should end up with it.
        /// </summary>
        private static List<KeyValuePair<Int32, MelviTec.BusinessModel.LearningActivityAssetType>> m_newIDLearningActivityAssetTypeObjPairList;

		#region Seed Table

        public static void SeedEnumTable()
        {
			EnumUtility.ObtainSeedLock();
			try
			{
			
			// Loads the stored rows; without this the UpdateOrInsert calls below hit null lists.
			BeginUpdateOrInsert();
			
            // New entities are appended in call order and get their ID only from SaveAll, so the
            // check afterwards throws unless each one ends up with the constant passed here.
            UpdateOrInsert(LearningActivityAssetType.PDF, "PDF");
            UpdateOrInsert(LearningActivityAssetType.Image, "Image");
            UpdateOrInsert(LearningActivityAssetType.Video, "Video");
            UpdateOrInsert(LearningActivityAssetType.Audio, "Audio");
            UpdateOrInsert(LearningActivityAssetType.DownloadableFile, "Downloadable File");
            UpdateOrInsert(LearningActivityAssetType.Quiz, "Quiz");
            UpdateOrInsert(LearningActivityAssetType.Text, "Text");
            UpdateOrInsert(LearningActivityAssetType.Slides, "Slides");
            UpdateOrInsert(LearningActivityAssetType.HTML, "HTML");
            UpdateOrInsert(LearningActivityAssetType.SCORM, "SCORM");
            UpdateOrInsert(LearningActivityAssetType.Link, "Link");
            UpdateOrInsert(LearningActivityAssetType.Exam, "Exam");

            CommitUpdateOrInsert();
			}
			finally
			{
			// This is in a finally block, so it also runs when seeding throws.
			EnumUtility.ReleaseSeedLock();
			}
        }
	    
		static void UpdateOrInsert(Int32 NewID, string NewAssetTypeName)
		{
			//	Update Existing Object, otherwise create new instance of Object
			MelviTec.BusinessModel.LearningActivityAssetType usingEntity = m_LearningActivityAssetTypeList.Where((x) => x.LearningActivityAssetTypeID == NewID).FirstOrDefault();
			// Example: if rows 1 to 10 exist, Link (11) and Exam (12) find no match, so two
			// entities are appended after the ten loaded ones.
			if (usingEntity == null)
			{
				usingEntity = new MelviTec.BusinessModel.LearningActivityAssetType();
				m_LearningActivityAssetTypeList.Add(usingEntity);
			}
			m_newIDLearningActivityAssetTypeObjPairList.Add(new KeyValuePair<Int32, MelviTec.BusinessModel.LearningActivityAssetType>(NewID, usingEntity));
			
			// Set on both the found and the new entity, so every constant's row carries exactly
			// this name after saving.
			usingEntity.AssetTypeName = NewAssetTypeName;
			
			return;
		}

		static void BeginUpdateOrInsert()
		{
			m_LearningActivityAssetTypeList = MelviTec.BusinessModel.LearningActivityAssetType.GetAllLearningActivityAssetTypes();
			m_newIDLearningActivityAssetTypeObjPairList = new List<KeyValuePair<Int32, MelviTec.BusinessModel.LearningActivityAssetType>>();
			return;
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				MelviTec.BusinessModel.LearningActivityAssetType.SaveAll(m_LearningActivityAssetTypeList);

				foreach (KeyValuePair<Int32, MelviTec.BusinessModel.LearningActivityAssetType> newIDObjPair in m_newIDLearningActivityAssetTypeObjPairList)
				{
					// Example: if Exam's entity is saved with ID 13, Key 12 differs from it and
					// the exception stops the seed.
					if (newIDObjPair.Key != newIDObjPair.Value.LearningActivityAssetTypeID)
					{
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				m_LearningActivityAssetTypeList = null;
				m_newIDLearningActivityAssetTypeObjPairList = null;
			}
		}
		#endregion
	}
}
