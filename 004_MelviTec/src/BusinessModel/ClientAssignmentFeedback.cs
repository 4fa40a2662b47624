/*
 * Maps rows of tblClientAssignmentFeedback to objects whose setters record, field by field, which
 * values were changed in memory, and provides static helpers that read, save and delete those rows
 * through Repository and SQL. Each stored property has a backing field and a matching IsDirty
 * flag. Setters raise the flag only on a real change, IsDirty ORs all the flags together, and
 * UnsetDirtyFlag lowers them. HandleObjectChanged uses the same flags to pull another instance's
 * values into only the fields this instance has not edited. The query helpers build SQL text and
 * pass it to GetClientAssignmentFeedbacksBySQL, which holds Repository.Locker while it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.Constant;
using SQLite;

namespace MelviTec.BusinessModel
{
	[Table ("tblClientAssignmentFeedback")]
	public class ClientAssignmentFeedback : DbModelBase
	{
		/// <summary>
		/// Each stored value pairs a backing field with a dirty flag, and only the property setter
		/// sets that flag to true.
		/// </summary>
		private string m_feedback;
		private bool m_feedbackIsDirty;

		private bool m_isFail;
		private bool m_isFailIsDirty;

		private bool m_isPass;
		private bool m_isPassIsDirty;

		private bool m_requireRedo;
		private bool m_requireRedoIsDirty;

		private string m_feedbackImage;
		private bool m_feedbackImageIsDirty;

		private int m_displayOrder;
		private bool m_displayOrderIsDirty;

		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty;

		
		public ClientAssignmentFeedback ()
		{
		}

		/// <summary>
		/// Writes the backing fields directly, so a newly built object reports IsDirty as false
		/// even though every value was supplied.
		/// </summary>
		public ClientAssignmentFeedback (
			string	NewFeedback,
			bool	NewIsFail,
			bool	NewIsPass,
			bool	NewRequireRedo,
			string	NewFeedbackImage,
			int	NewDisplayOrder,
			int	NewMainSystemID)
		{
			m_feedback = NewFeedback;
			m_isFail = NewIsFail;
			m_isPass = NewIsPass;
			m_requireRedo = NewRequireRedo;
			m_feedbackImage = NewFeedbackImage;
			m_displayOrder = NewDisplayOrder;
			m_mainSystemID = NewMainSystemID;
		}

		/// <summary>
		/// Auto-increment key column pkClientAssignmentFeedbackID; it has no dirty flag, so
		/// changing only this ID leaves IsDirty false.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column ("pkClientAssignmentFeedbackID")]
		public int ClientAssignmentFeedbackID { get; set; }
		public string Feedback {
			get {
				return m_feedback;
			}
			set {
				// Strings compare by value, so assigning "ok" over an existing "ok" leaves the
				// flag down.
				if (m_feedback != value) {
					m_feedback = value;
					m_feedbackIsDirty = true;
				}
			}
		}
		public bool IsFail {
			get {
				return m_isFail;
			}
			set {
				if (m_isFail != value) {
					m_isFail = value;
					m_isFailIsDirty = true;
				}
			}
		}
		public bool IsPass {
			get {
				return m_isPass;
			}
			set {
				if (m_isPass != value) {
					m_isPass = value;
					m_isPassIsDirty = true;
				}
			}
		}
		public bool RequireRedo {
			get {
				return m_requireRedo;
			}
			set {
				if (m_requireRedo != value) {
					m_requireRedo = value;
					m_requireRedoIsDirty = true;
				}
			}
		}
		public string FeedbackImage {
			get {
				return m_feedbackImage;
			}
			set {
				if (m_feedbackImage != value) {
					m_feedbackImage = value;
					m_feedbackImageIsDirty = true;
				}
			}
		}
		public int DisplayOrder {
			get {
				return m_displayOrder;
			}
			set {
				if (m_displayOrder != value) {
					m_displayOrder = value;
					m_displayOrderIsDirty = true;
				}
			}
		}
		public int MainSystemID {
			get {
				return m_mainSystemID;
			}
			set {
				if (m_mainSystemID != value) {
					m_mainSystemID = value;
					m_mainSystemIDIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Exposes the auto-increment key under the base-class name; [Ignore] keeps it from being
		/// mapped as a second column.
		/// </summary>
		[Ignore]
		public override int PrimaryKey {
			get { return ClientAssignmentFeedbackID; }
		}

		
		/// <summary>
		/// True once any setter has changed a value since the last UnsetDirtyFlag; [Ignore] keeps
		/// it out of the table.
		/// </summary>
		[Ignore]
		public override bool IsDirty {
			get {
				return (
					m_feedbackIsDirty 
					||	m_isFailIsDirty 
					||	m_isPassIsDirty 
					||	m_requireRedoIsDirty 
					||	m_feedbackImageIsDirty 
					||	m_displayOrderIsDirty 
					||	m_mainSystemIDIsDirty 
				);
			}
		}

		/// <summary>
		/// Static, so one tracker is shared by every ClientAssignmentFeedback instance and handed
		/// to the base class through ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker ();
		[Ignore]
		protected override ModelChangeTracker ModelChangeManager {
			get {
				return m_objectChangeTracker;
			}
		}
		
		/// <summary>
		/// Lowers all seven flags, so afterwards IsDirty is false and HandleObjectChanged will
		/// again overwrite every field.
		/// </summary>
		protected override void UnsetDirtyFlag ()
		{
			m_feedbackIsDirty = false;
			m_isFailIsDirty = false;
			m_isPassIsDirty = false;
			m_requireRedoIsDirty = false;
			m_feedbackImageIsDirty = false;
			m_displayOrderIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}
		
		/// <summary>
		/// Returns when this object is itself the sender; otherwise each field takes the sender's
		/// value unless this instance edited it. For example, if only Feedback was set locally,
		/// IsPass, DisplayOrder and the rest are refreshed while Feedback keeps the local text.
		/// </summary>
		protected override void HandleObjectChanged (DbModelBase sender, EventArgs e)
		{
			ClientAssignmentFeedback anObjectWithEventTriggered = sender as ClientAssignmentFeedback;
			if (this == anObjectWithEventTriggered) {
				return;
			}
			
			// Writes to the field rather than the property, so the copied values do not raise
			// dirty flags.
			if (!m_feedbackIsDirty) {
				m_feedback = anObjectWithEventTriggered.Feedback;
			}
			if (!m_isFailIsDirty) {
				m_isFail = anObjectWithEventTriggered.IsFail;
			}
			if (!m_isPassIsDirty) {
				m_isPass = anObjectWithEventTriggered.IsPass;
			}
			if (!m_requireRedoIsDirty) {
				m_requireRedo = anObjectWithEventTriggered.RequireRedo;
			}
			if (!m_feedbackImageIsDirty) {
				m_feedbackImage = anObjectWithEventTriggered.FeedbackImage;
			}
			if (!m_displayOrderIsDirty) {
				m_displayOrder = anObjectWithEventTriggered.DisplayOrder;
			}
			if (!m_mainSystemIDIsDirty) {
				m_mainSystemID = anObjectWithEventTriggered.MainSystemID;
			}
		}
		
		public override int Save ()
		{
			return base.Save ();
		}
		
		public static void SaveAll (List<ClientAssignmentFeedback> modelList)
		{
			DbModelBase.SaveAll (modelList);
		}

		/// <summary>
		/// Reads the whole table while holding Repository.Locker; Select(i =&gt; i) is an identity
		/// projection before ToList.
		/// </summary>
		public static List<ClientAssignmentFeedback> GetAllClientAssignmentFeedbacks()
		{
			lock (Repository.Locker) {
				return Repository.Instance.Table<ClientAssignmentFeedback> ().Select (i => i).ToList ();
			}
		}
		
		public static ClientAssignmentFeedback GetClientAssignmentFeedbackByClientAssignmentFeedbackID(int ClientAssignmentFeedbackID)
		{
			lock (Repository.Locker) {
				// The integer ID is formatted straight into the query, and an ID with no row
				// yields null.
				string sql = string.Format("select * from tblClientAssignmentFeedback where pkClientAssignmentFeedbackID = {0}", ClientAssignmentFeedbackID);
				return GetFirstClientAssignmentFeedbackBySQL(sql);
			}
		}
		
		public static List<ClientAssignmentFeedback> GetClientAssignmentFeedbacksByClientAssignmentFeedbackIDs(List<int> ClientAssignmentFeedbackIDs)
		{
			// Returns an empty list without querying when the list is null or empty; otherwise IDs
			// [3, 7] become "in (3,7)".
			if (ClientAssignmentFeedbackIDs == null || ClientAssignmentFeedbackIDs.Count == 0) {
				return new List<ClientAssignmentFeedback> ();
			}
			
			string sql = string.Format("select * from tblClientAssignmentFeedback where pkClientAssignmentFeedbackID in ({0})", string.Join(",", ClientAssignmentFeedbackIDs.ToArray()));
			return GetClientAssignmentFeedbacksBySQL (sql);
		}
		
		public static Dictionary<int, int> GetClientAssignmentFeedbackIDToMainSystemIDMap()
		{
			// Selects the same two columns as GetMainSystemIDToClientAssignmentFeedbackIDMap but
			// in swapped order, and that order is what ExecuteIntIntDictionary receives.
			string sql = "SELECT pkClientAssignmentFeedbackID, MainSystemID FROM tblClientAssignmentFeedback";
			return SQL.ExecuteIntIntDictionary (sql);
		}
		
		public static Dictionary<int, int> GetMainSystemIDToClientAssignmentFeedbackIDMap()
		{
			string sql = "SELECT MainSystemID, pkClientAssignmentFeedbackID FROM tblClientAssignmentFeedback";
			return SQL.ExecuteIntIntDictionary (sql);
		}
		
		/// <summary>
		/// Every list and single-row lookup in this class ends up here, and ToList materialises the
		/// rows while the lock is still held.
		/// </summary>
		public static List<ClientAssignmentFeedback> GetClientAssignmentFeedbacksBySQL(string sql)
		{
			lock (Repository.Locker) {
				return Repository.Instance.Query<ClientAssignmentFeedback> (sql).ToList ();
			}
		}
		
		/// <summary>
		/// Locker is taken again inside GetClientAssignmentFeedbacksBySQL, and C# lock is
		/// re-entrant on the same thread, so the nesting does not block. Only the first row is
		/// returned, or null when nothing matches.
		/// </summary>
		public static ClientAssignmentFeedback GetFirstClientAssignmentFeedbackBySQL(string sql)
		{
			lock (Repository.Locker) {
				List<ClientAssignmentFeedback> ClientAssignmentFeedbacks = GetClientAssignmentFeedbacksBySQL(sql);

				if (ClientAssignmentFeedbacks == null || ClientAssignmentFeedbacks.Count == 0) {
					return null;
				}

				return ClientAssignmentFeedbacks[0];
			}
		}

		public static void DeleteClientAssignmentFeedbackByClientAssignmentFeedbackIDList(List<int> aClientAssignmentFeedbackIDList)
		{
			// IDs are joined with commas, so [4, 9] produces IN(4,9); no lock is taken here.
			string sql = string.Format("DELETE FROM tblClientAssignmentFeedback WHERE pkClientAssignmentFeedbackID IN({0})", string.Join(",", aClientAssignmentFeedbackIDList));
			SQL.ExecuteNonQuery (sql);
		}
	}
}
