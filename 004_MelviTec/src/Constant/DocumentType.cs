/*
 * Defines the document-type numbers and brings the stored type rows in line with them. Under the
 * seed lock, BeginUpdateOrInsert loads the rows. UpdateOrInsert renames or appends one entity per
 * constant, and CommitUpdateOrInsert saves the list and confirms that each entity carries its
 * constant's ID. The static lists these calls share are nulled afterwards, even on failure.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
    public class DocumentType
    {
        public const Int32 Video = 1;
        public const Int32 Image = 2;
        public const Int32 Audio = 3;
        public const Int32 PDF = 4;
        public const Int32 URL = 5;
        public const Int32 Other = 6;
        /// <summary>
        /// Loaded rows stay in this list even when no constant matches them, so SaveAll receives
        /// them with their names unchanged.
        /// </summary>
        private static List<MelviTec.BusinessModel.DocumentType> m_DocumentTypeList;
        private static List<KeyValuePair<Int32, MelviTec.BusinessModel.DocumentType>> m_newIDDocumentTypeObjPairList;

		#region Seed Table

        public static void SeedEnumTable()
        {
			EnumUtility.ObtainSeedLock();
			try
			{
			
			BeginUpdateOrInsert();
			
            UpdateOrInsert(DocumentType.Video, "Video");
            UpdateOrInsert(DocumentType.Image, "Image");
            UpdateOrInsert(DocumentType.Audio, "Audio");
            UpdateOrInsert(DocumentType.PDF, "PDF");
            UpdateOrInsert(DocumentType.URL, "URL");
            UpdateOrInsert(DocumentType.Other, "Other");

            CommitUpdateOrInsert();
			
			}
			finally
			{
				// This release runs even when loading, saving or the check throws.
				EnumUtility.ReleaseSeedLock();
			}
        }
	    
		static void UpdateOrInsert(Int32 NewID, string NewDocumentTypeName)
		{
			//	Update Existing Object, otherwise create new instance of Object
			MelviTec.BusinessModel.DocumentType usingEntity = m_DocumentTypeList.Where((x) => x.DocumentTypeID == NewID).FirstOrDefault();
			// If two stored rows share an ID, FirstOrDefault returns the first, and only that one
			// is renamed.
			if (usingEntity == null)
			{
				usingEntity = new MelviTec.BusinessModel.DocumentType();
				m_DocumentTypeList.Add(usingEntity);
			}
			m_newIDDocumentTypeObjPairList.Add(new KeyValuePair<Int32, MelviTec.BusinessModel.DocumentType>(NewID, usingEntity));
			
			// The name is set on both paths, so a stored row whose name differs is overwritten
			// with this text.
			usingEntity.DocumentTypeName = NewDocumentTypeName;
			
			return;
		}

		static void BeginUpdateOrInsert()
		{
			m_DocumentTypeList = MelviTec.BusinessModel.DocumentType.GetAllDocumentTypes();
			m_newIDDocumentTypeObjPairList = new List<KeyValuePair<Int32, MelviTec.BusinessModel.DocumentType>>();
			return;
		}

		static void CommitUpdateOrInsert()
		{
			try
			{
				// The ID check below runs only once SaveAll has returned, so it reports a mismatch
				// after saving rather than before it.
				MelviTec.BusinessModel.DocumentType.SaveAll(m_DocumentTypeList);

				foreach (KeyValuePair<Int32, MelviTec.BusinessModel.DocumentType> newIDObjPair in m_newIDDocumentTypeObjPairList)
				{
					if (newIDObjPair.Key != newIDObjPair.Value.DocumentTypeID)
					{
						throw new Exception("The new value was not sequentially added!");
					}
				}
			}
			finally
			{
				// With both lists null, calling UpdateOrInsert without a fresh BeginUpdateOrInsert
				// throws a NullReferenceException instead of reusing stale entities.
				m_DocumentTypeList = null;
				m_newIDDocumentTypeObjPairList = null;
			}
		}
		#endregion
	}
}
