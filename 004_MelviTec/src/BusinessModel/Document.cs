/*
 * Maps rows of tblDocument to objects with per-field dirty tracking and ties each record to its
 * file on disk. Each row describes a stored file by type, name, tag, relative path, size, optional
 * duration and optional MainSystemID. The class methods at the top gather documents linked to user
 * assignments in two ways: as an assignment's feedback document, or through the
 * tblUserAssignmentDocument link table. They run one query per kind of link and concatenate the
 * results. The instance methods remove the file at its resolved absolute path and, if asked, the
 * record as well. The remaining members follow the model pattern: setters that flag only real
 * changes, HandleObjectChanged copying into unedited fields, and SQL helpers run under
 * Repository.Locker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviTec.Constant;
using SQLite;

namespace MelviTec.BusinessModel
{
	[Table("tblDocument")]
	public class Document : DbModelBase
	{
		#region Class Methods
		/// <summary>
		/// Runs two queries for one user, both reaching the user through
		/// tblUserLearningActivity.fkUserID. The first finds documents used as an assignment's
		/// feedback document; the second finds documents attached through
		/// tblUserAssignmentDocument.
		/// </summary>
		public static List<Document> GetUserAssignmentBackingDocumentsByUserID (int aUserID)
		{
			List<Document> ret_list = new List<Document> ();

			string sql = string.Format (@"SELECT tblDocument.* FROM tblUserAssignment INNER JOIN tblDocument
ON tblUserAssignment.fkFeedbackDocumentID = tblDocument.pkDocumentID INNER JOIN tblUserLearningActivity
ON tblUserAssignment.fkUserLearningActivityID = tblUserLearningActivity.pkUserLearningActivityID
WHERE tblUserLearningActivity.fkUserID={0}", aUserID);
			List<Document> query_Feedback_List = GetDocumentsBySQL (sql);

			sql = string.Format (@"SELECT tblDocument.* FROM tblUserAssignmentDocument INNER JOIN tblUserAssignment
ON tblUserAssignmentDocument.fkUserAssignmentID = tblUserAssignment.pkUserAssignmentID INNER JOIN tblDocument
ON tblUserAssignmentDocument.fkDocumentID = tblDocument.pkDocumentID INNER JOIN tblUserLearningActivity
ON tblUserAssignment.fkUserLearningActivityID = tblUserLearningActivity.pkUserLearningActivityID
WHERE tblUserLearningActivity.fkUserID={0}", aUserID);
			List<Document> query_AssignmentDocument_List = GetDocumentsBySQL (sql);

			// Feedback documents come first and attached documents after, with no duplicate
			// removal, so a document found by both queries appears twice.
			ret_list.AddRange (query_Feedback_List);
			ret_list.AddRange (query_AssignmentDocument_List);

			return ret_list;
		}

		/// <summary>
		/// Wraps the single ID in a one-element list and reuses the list version.
		/// </summary>
		public static List<Document> GetUserAssignmentBackingDocumentsByUserLearningActivityID (int aUserLearningActivityID)
		{
			return GetUserAssignmentBackingDocumentsByUserLearningActivityIDList (new List<int> { aUserLearningActivityID });
		}

		/// <summary>
		/// Runs the same two queries as the by-user method but filters on
		/// tblUserAssignment.fkUserLearningActivityID directly, so no join to
		/// tblUserLearningActivity is needed.
		/// </summary>
		public static List<Document> GetUserAssignmentBackingDocumentsByUserLearningActivityIDList (List<int> aUserLearningActivityIDList)
		{
			List<Document> ret_list = new List<Document> ();

			// IDs [5, 8] become "5,8" and are placed inside IN(...) in both queries.
			string id_list_string = string.Join(",", aUserLearningActivityIDList);

			string sql = "SELECT tblDocument.* FROM tblUserAssignment INNER JOIN tblDocument\n"
				+ "ON tblUserAssignment.fkFeedbackDocumentID = tblDocument.pkDocumentID \n"
				+ "WHERE tblUserAssignment.fkUserLearningActivityID IN(" + id_list_string + ")";
			List<Document> query_Feedback_List = GetDocumentsBySQL(sql);

			sql = "SELECT tblDocument.* FROM tblUserAssignmentDocument INNER JOIN tblUserAssignment\n"
				+ "ON tblUserAssignmentDocument.fkUserAssignmentID = tblUserAssignment.pkUserAssignmentID INNER JOIN tblDocument\n"
				+ "ON tblUserAssignmentDocument.fkDocumentID = tblDocument.pkDocumentID \n"
				+ "WHERE tblUserAssignment.fkUserLearningActivityID IN(" + id_list_string + ")";
			List<Document> query_AssignmentDocument_List = GetDocumentsBySQL(sql);

			// Same ordering as the by-user method: feedback documents first, attachments second,
			// and duplicates are kept.
			ret_list.AddRange (query_Feedback_List);
			ret_list.AddRange (query_AssignmentDocument_List);

			return ret_list;
		}

		/// <summary>
		/// Returns attached assignment documents whose MainSystemID is NULL. Documents linked only
		/// through fkFeedbackDocumentID are not included.
		/// </summary>
		public static List<Document> GetLocalGeneratedUserAssignmentBackingDocumentList()
		{
			string sql = @"SELECT tblDocument.* FROM tblUserAssignmentDocument INNER JOIN tblDocument
ON tblUserAssignmentDocument.fkDocumentID = tblDocument.pkDocumentID
WHERE tblDocument.MainSystemID IS NULL";

			return GetDocumentsBySQL(sql);
		}
		#endregion


		public void DeleteFile()
		{
			// RelativeFilePath is turned into an absolute path by FileUtility before any file
			// check.
			string absoluteFilePath = FileUtility.GetAbsoluteFilePath (RelativeFilePath);

			// Deletes only when the file exists, so a file that is already gone does not cause an
			// error here.
			if (System.IO.File.Exists (absoluteFilePath)) {
				System.IO.File.Delete (absoluteFilePath);
			}
		}

		/// <summary>
		/// The file is deleted first and the record second, so if File.Delete throws, Delete is
		/// never reached and the record still points at the path.
		/// </summary>
		public void DeleteRecordAndFile ()
		{
			DeleteFile ();
			Delete ();
		}

		#region Member Variable
		private int m_documentTypeID;
		private bool m_documentTypeIDIsDirty;

		private string m_documentName;
		private bool m_documentNameIsDirty;

		private string m_tag;
		private bool m_tagIsDirty;

		private string m_relativeFilePath;
		private bool m_relativeFilePathIsDirty;

		private int m_fileSize;
		private bool m_fileSizeIsDirty;

		/// <summary>
		/// Nullable fields: these columns can hold NULL, and
		/// GetLocalGeneratedUserAssignmentBackingDocumentList selects rows where MainSystemID is
		/// NULL.
		/// </summary>
		private double? m_documentDuration;
		private bool m_documentDurationIsDirty;

		private int? m_mainSystemID;
		private bool m_mainSystemIDIsDirty;
		#endregion

		#region Constructors
		public Document()
		{
		}

		/// <summary>
		/// Assigns the fields directly, so a new object starts with IsDirty false.
		/// </summary>
		public Document
		(
			int NewDocumentTypeID,
			string NewDocumentName,
			string NewTag,
			string NewRelativeFilePath,
			int NewFileSize,
			double? NewDocumentDuration,
			int? NewMainSystemID
		)
		{
			m_documentTypeID = NewDocumentTypeID;
			m_documentName = NewDocumentName;
			m_tag = NewTag;
			m_relativeFilePath = NewRelativeFilePath;
			m_fileSize = NewFileSize;
			m_documentDuration = NewDocumentDuration;
			m_mainSystemID = NewMainSystemID;
		}
		#endregion

		#region Attribute
		[PrimaryKey, AutoIncrement, Column ("pkDocumentID")]
		public int DocumentID { get; set; }

		/// <summary>
		/// Property DocumentTypeID is stored in column fkDocumentTypeID, the column
		/// GetDocumentsByDocumentTypeID filters on.
		/// </summary>
		[Column("fkDocumentTypeID")]
		public int DocumentTypeID {
			get {
				return m_documentTypeID;
			}
			set {
				if (m_documentTypeID != value) {
					m_documentTypeID = value;
					m_documentTypeIDIsDirty = true;
				}
			}
		}

		public string DocumentName {
			get {
				return m_documentName;
			}
			set {
				if (m_documentName != value) {
					m_documentName = value;
					m_documentNameIsDirty = true;
				}
			}
		}
		public string Tag {
			get {
				return m_tag;
			}
			set {
				if (m_tag != value) {
					m_tag = value;
					m_tagIsDirty = true;
				}
			}
		}
		public string RelativeFilePath {
			get {
				return m_relativeFilePath;
			}
			set {
				if (m_relativeFilePath != value) {
					m_relativeFilePath = value;
					m_relativeFilePathIsDirty = true;
				}
			}
		}
		public int FileSize {
			get {
				return m_fileSize;
			}
			set {
				if (m_fileSize != value) {
					m_fileSize = value;
					m_fileSizeIsDirty = true;
				}
			}
		}
		public double? DocumentDuration {
			get {
				return m_documentDuration;
			}
			set {
				// Lifted nullable comparison: null over null counts as equal and leaves the flag
				// down, while null to 2.5 or 2.5 to null marks the duration dirty.
				if (m_documentDuration != value) {
					m_documentDuration = value;
					m_documentDurationIsDirty = true;
				}
			}
		}
		public int? MainSystemID {
			get {
				return m_mainSystemID;
			}
			set {
				// Same nullable rule: assigning a value to a row whose MainSystemID is null marks
				// it dirty.
				if (m_mainSystemID != value) {
					m_mainSystemID = value;
					m_mainSystemIDIsDirty = true;
				}
			}
		}

		[Ignore]
		public override int PrimaryKey {
			get { return DocumentID; }
		}

		[Ignore]
		public override bool IsDirty {
			get {
				return (
					m_documentTypeIDIsDirty
					|| m_documentNameIsDirty
					|| m_tagIsDirty
					|| m_relativeFilePathIsDirty
					|| m_fileSizeIsDirty
					|| m_documentDurationIsDirty
					|| m_mainSystemIDIsDirty
				);
			}
		}

		/// <summary>
		/// Static, so one tracker is shared by all Document instances and handed to the base class
		/// through ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
		[Ignore]
		protected override ModelChangeTracker ModelChangeManager {
			get {
				return m_objectChangeTracker;
			}
		}

		protected override void UnsetDirtyFlag()
		{
			m_documentTypeIDIsDirty = false;
			m_documentNameIsDirty = false;
			m_tagIsDirty = false;
			m_relativeFilePathIsDirty = false;
			m_fileSizeIsDirty = false;
			m_documentDurationIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Returns when this object is the sender; otherwise every field without a pending local
		/// edit takes the sender's value. For example, a locally renamed document keeps its
		/// DocumentName but picks up the sender's RelativeFilePath and FileSize.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			Document anObjectWithEventTriggered = sender as Document;
			if (this == anObjectWithEventTriggered) {
				return;
			}

			// Direct field writes keep the refreshed values from raising dirty flags.
			if (!m_documentTypeIDIsDirty) {
				m_documentTypeID = anObjectWithEventTriggered.DocumentTypeID;
			}
			if (!m_documentNameIsDirty) {
				m_documentName = anObjectWithEventTriggered.DocumentName;
			}
			if (!m_tagIsDirty) {
				m_tag = anObjectWithEventTriggered.Tag;
			}
			if (!m_relativeFilePathIsDirty) {
				m_relativeFilePath = anObjectWithEventTriggered.RelativeFilePath;
			}
			if (!m_fileSizeIsDirty) {
				m_fileSize = anObjectWithEventTriggered.FileSize;
			}
			if (!m_documentDurationIsDirty) {
				m_documentDuration = anObjectWithEventTriggered.DocumentDuration;
			}
			if (!m_mainSystemIDIsDirty) {
				m_mainSystemID = anObjectWithEventTriggered.MainSystemID;
			}
		}

		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<Document> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<Document> GetAllDocuments()
		{
			lock (Repository.Locker) {
				// Whole-table read under Repository.Locker; Select(i => i) is an identity
				// projection.
				return Repository.Instance.Table<Document>().Select(i => i).ToList();
			}
		}

		public static Document GetDocumentByDocumentID(int DocumentID)
		{
			lock (Repository.Locker) {
				// The integer ID is formatted into the query, and null comes back when no row has
				// that key.
				string sql = string.Format("select * from tblDocument where pkDocumentID = {0}", DocumentID);
				return GetFirstDocumentBySQL(sql);
			}
		}

		public static List<Document> GetDocumentsByDocumentIDs(List<int> DocumentIDs)
		{
			// A null or empty list returns an empty result without querying; otherwise IDs [3, 7]
			// become "in (3,7)".
			if (DocumentIDs == null || DocumentIDs.Count == 0) {
				return new List<Document>();
			}

			string sql = string.Format("select * from tblDocument where pkDocumentID in ({0})", string.Join(",", DocumentIDs.ToArray()));
			return GetDocumentsBySQL(sql);
		}

		public static Dictionary<int, int> GetDocumentIDToMainSystemIDMap()
		{
			// MainSystemID is nullable on this model; the two columns are passed to
			// ExecuteIntIntDictionary in this order.
			string sql = "SELECT pkDocumentID, MainSystemID FROM tblDocument";
			return SQL.ExecuteIntIntDictionary(sql);
		}

		public static Dictionary<int, int> GetMainSystemIDToDocumentIDMap()
		{
			// Same columns as GetDocumentIDToMainSystemIDMap, selected in swapped order.
			string sql = "SELECT MainSystemID, pkDocumentID FROM tblDocument";
			return SQL.ExecuteIntIntDictionary(sql);
		}

		public static List<Document> GetDocumentsBySQL(string sql)
		{
			// Every Document query here, including the assignment lookups above, materialises its
			// rows with ToList while holding the lock.
			lock (Repository.Locker) {
				return Repository.Instance.Query<Document>(sql).ToList();
			}
		}

		public static Document GetFirstDocumentBySQL(string sql)
		{
			// The lock is re-entered inside GetDocumentsBySQL, which C# allows on the same thread;
			// only the first row is returned, or null.
			lock (Repository.Locker) {
				List<Document> Documents = GetDocumentsBySQL(sql);

				if (Documents == null || Documents.Count == 0) {
					return null;
				}

				return Documents[0];
			}
		}

		public static void DeleteDocumentByDocumentIDList(List<int> aDocumentIDList)
		{
			// Removes only database rows; the files on disk are left alone, unlike
			// DeleteRecordAndFile. IDs [4, 9] become IN(4,9).
			string sql = string.Format("DELETE FROM tblDocument WHERE pkDocumentID IN({0})", string.Join(",", aDocumentIDList));
			SQL.ExecuteNonQuery(sql);
		}

		public static List<Document> GetDocumentsByDocumentTypeID(int DocumentTypeID)
		{
			// The type ID is an int appended as digits, so 2 gives "fkDocumentTypeID = 2"; every
			// matching row is returned, possibly none.
			string sql = "select * from tblDocument where fkDocumentTypeID = " + DocumentTypeID.ToString();
			return GetDocumentsBySQL(sql);
		}
		#endregion
	}
}
