/*
 * Maps rows of tblDocumentType and reads the whole table. The name setter raises a dirty flag that
 * IsDirty reports and UnsetDirtyFlag clears. HandleObjectChanged takes another instance's name
 * only while that flag is down, and every instance hands the base class one shared static change
 * tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Lookup table of document types, seeded by Constant.DocumentType.
	/// </summary>
	[Table("tblDocumentType")]
	public class DocumentType : DbModelBase
	{
		/// <summary>
		/// Static, so every DocumentType instance returns this same tracker through
		/// ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		#region Model properties

		[PrimaryKey, AutoIncrement, Column("pkDocumentTypeID")]
		public int DocumentTypeID { get; set; }

		private string m_documentTypeName = "";
		private bool m_documentTypeNameIsDirty = false;

		public string DocumentTypeName
		{
			get { return m_documentTypeName; }
			set
			{
				// An equal value leaves the flag down, so setting "Form" over "Form" keeps IsDirty
				// false.
				if (m_documentTypeName != value)
				{
					m_documentTypeName = value;
					m_documentTypeNameIsDirty = true;
				}
			}
		}

		#endregion // Model properties

		#region Inherited DbModelBase Methods

		public override int PrimaryKey { get { return DocumentTypeID; } }

		public override bool IsDirty
		{
			get { return
					m_documentTypeNameIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			m_documentTypeNameIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as DocumentType;

			if (this == obj)
			{
				return;
			}

			if (!m_documentTypeNameIsDirty)
			{
				// Writes the field rather than the property, so taking another copy's name does
				// not raise the dirty flag.
				m_documentTypeName = obj.DocumentTypeName;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<DocumentType> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<DocumentType> GetAllDocumentTypes()
		{
			lock (Repository.Locker)
			{
				// ToList runs inside the lock, so the rows are read while Repository.Locker is
				// held and not later, when the caller enumerates.
				return Repository.Instance.Table<DocumentType>().ToList();
			}
		}

		#endregion
	}
}
