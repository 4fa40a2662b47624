/*
 * Maps rows of tblAssignmentUploadFriendlyName, each linked to one Assignment through
 * fkAssignmentID, with per-column change tracking. Setters set dirty flags only on real changes,
 * IsDirty ORs them and UnsetDirtyFlag clears them. HandleObjectChanged copies fields from another
 * changed instance into every field not edited locally. Static helpers load rows by key, by
 * assignment, or by learning activity through a join with tblAssignment. Every list query goes
 * through GetAssignmentUploadFriendlyNamesBySQL, which holds Repository.Locker.
 */
using System.Collections.Generic;
using System;
using System.Linq;
namespace MelviTec.BusinessModel
{
	[SQLite.Table("tblAssignmentUploadFriendlyName")]
	public class AssignmentUploadFriendlyName : DbModelBase
	{
		#region Member Variables
		
		/// <summary>
		/// Each column keeps a value and a flag. Only the setters set the flag.
		/// </summary>
		private int m_assignmentID;
		private bool m_assignmentIDIsDirty;		
		
		private int m_sequence;
		private bool m_sequenceIsDirty;		
		
		private string m_friendlyName;
		private bool m_friendlyNameIsDirty;		
		
		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty;				
		
		/// <summary>
		/// Static, so all instances of this class share one tracker.
		/// </summary>
		private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();
		#endregion
		#region Member Properties
		
        /// <summary>
        /// The key property has no flag, so it is left out of IsDirty.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.Column("pkAssignmentUploadFriendlyNameID")]
		public int AssignmentUploadFriendlyNameID
		{
			get;
			set; 	
		}		
		
        /// <summary>
        /// Raw SQL must use the column name fkAssignmentID, not the property name.
        /// </summary>
        [SQLite.Column("fkAssignmentID")]
		public int AssignmentID
		{
			get
			{
				return m_assignmentID;
			}
			set
			{
				if(m_assignmentID != value)
				{
					m_assignmentID = value;
					m_assignmentIDIsDirty = true;
				}
			}
		}		
		
		public int Sequence
		{
			get
			{
				return m_sequence;
			}
			set
			{
				if(m_sequence != value)
				{
					m_sequence = value;
					m_sequenceIsDirty = true;
				}
			}
		}		
		
		public string FriendlyName
		{
			get
			{
				return m_friendlyName;
			}
			set
			{
				if(m_friendlyName != value)
				{
					m_friendlyName = value;
					m_friendlyNameIsDirty = true;
				}
			}
		}		
		
		public int MainSystemID
		{
			get
			{
				return m_mainSystemID;
			}
			set
			{
				if(m_mainSystemID != value)
				{
					m_mainSystemID = value;
					m_mainSystemIDIsDirty = true;
				}
			}
		}				
		#endregion
		#region Constructors
		public AssignmentUploadFriendlyName()
		{
			// Dummy Constructor
		}
		
		/// <summary>
		/// Fills the fields without going through the setters, so the object starts clean.
		/// </summary>
		public AssignmentUploadFriendlyName(int NewAssignmentID, int NewSequence, string NewFriendlyName, int NewMainSystemID)
		{
			m_assignmentID = NewAssignmentID;
			m_sequence = NewSequence;
			m_friendlyName = NewFriendlyName;
			m_mainSystemID = NewMainSystemID;
		}
		#endregion
		#region Object Implementation Overrides
		
		public override int PrimaryKey
		{
			get
			{
				return AssignmentUploadFriendlyNameID;
			}
		}
		
		public override bool IsDirty
		{
			get
			{
				// True if any of the four column flags is set.
				return m_assignmentIDIsDirty ||
				m_sequenceIsDirty ||
				m_friendlyNameIsDirty ||
				m_mainSystemIDIsDirty;
			}
		}		
		
		protected override DbModelBase.ModelChangeTracker ModelChangeManager
		{
			get
			{
				return m_objectChangeTracker;
			}
		}
		
		protected override void UnsetDirtyFlag()
		{
			m_assignmentIDIsDirty = false;
			m_sequenceIsDirty = false;
			m_friendlyNameIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}		
		
		/// <summary>
		/// Ignores its own events. For each column, the incoming value is taken only when there is
		/// no local unsaved edit. For example, with Sequence edited here, a change from another
		/// instance updates FriendlyName but keeps the local Sequence.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			AssignmentUploadFriendlyName changedObject = sender as AssignmentUploadFriendlyName;			
			if (this == changedObject)
			{
				return;
			}			
			
			if (!m_assignmentIDIsDirty)
			{
				m_assignmentID = changedObject.AssignmentID;
			}
			
			if (!m_sequenceIsDirty)
			{
				m_sequence = changedObject.Sequence;
			}
			
			if (!m_friendlyNameIsDirty)
			{
				m_friendlyName = changedObject.FriendlyName;
			}
			
			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = changedObject.MainSystemID;
			}
		}
		#endregion
		#region Parent Overrides
		public override int Save()
		{
			return base.Save();
		}
		
		public static void SaveAll(List<AssignmentUploadFriendlyName> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		#endregion
#region Static Methods

		public static List<AssignmentUploadFriendlyName> GetAllAssignmentUploadFriendlyNames()
        {			
			lock (MelviTec.BusinessModel.Repository.Locker)
			{
                return Repository.Instance.Table<AssignmentUploadFriendlyName>().Select(i => i).ToList();
			}			
		}		
		public static AssignmentUploadFriendlyName GetAssignmentUploadFriendlyNameByAssignmentUploadFriendlyNameID(int AssignmentUploadFriendlyNameID)
        {
			lock (MelviTec.BusinessModel.Repository.Locker)
			{
                var sql = string.Format("select * from tblAssignmentUploadFriendlyName where pkAssignmentUploadFriendlyNameID = {0}", AssignmentUploadFriendlyNameID);
                return GetFirstAssignmentUploadFriendlyNameBySQL(sql);
			}			
		}		
		public static List<AssignmentUploadFriendlyName> GetAssignmentUploadFriendlyNamesByAssignmentUploadFriendlyNameIDs(List<int> AssignmentUploadFriendlyNameIDs)
        {
            // A null or empty list returns an empty list and runs no query.
            if (AssignmentUploadFriendlyNameIDs == null || AssignmentUploadFriendlyNameIDs.Count == 0)
            {
                return new List<AssignmentUploadFriendlyName>();
            }

			var sql = string.Format("select * from tblAssignmentUploadFriendlyName where pkAssignmentUploadFriendlyNameID in ({0})", String.Join(",", AssignmentUploadFriendlyNameIDs.ToArray()));
            return GetAssignmentUploadFriendlyNamesBySQL(sql);
		}

        /// <summary>
        /// Builds a map from each row's key to its MainSystemID. This method does not take
        /// Repository.Locker.
        /// </summary>
        public static Dictionary<int, int> GetAssignmentUploadFriendlyNameIDToMainSystemIDMap()
        {
            string sql = "SELECT pkAssignmentUploadFriendlyNameID, MainSystemID FROM tblAssignmentUploadFriendlyName";
            return SQL.ExecuteIntIntDictionary(sql);
        }		
        
        /// <summary>
        /// The reverse map, keyed by MainSystemID.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemIDToAssignmentUploadFriendlyNameIDMap()
        {
            string sql = "SELECT MainSystemID, pkAssignmentUploadFriendlyNameID FROM tblAssignmentUploadFriendlyName";
            return SQL.ExecuteIntIntDictionary(sql);
		}		

		/// <summary>
		/// All list lookups here funnel through this method. The SQL must return this table's
		/// columns so that sqlite-net can map them.
		/// </summary>
		public static List<AssignmentUploadFriendlyName> GetAssignmentUploadFriendlyNamesBySQL(string sql)
		{
			lock (MelviTec.BusinessModel.Repository.Locker)
            {
                return Repository.Instance.Query<AssignmentUploadFriendlyName>(sql).ToList();
            }
		}

		/// <summary>
		/// Returns null when no row matches, and otherwise the first row.
		/// </summary>
		public static AssignmentUploadFriendlyName GetFirstAssignmentUploadFriendlyNameBySQL(string sql)
		{
            lock (Repository.Locker)
			{
				List<AssignmentUploadFriendlyName> modelList = GetAssignmentUploadFriendlyNamesBySQL(sql);
                if (modelList == null || modelList.Count == 0)
                {
                    return null;
                }
                return modelList[0];
            }
        }

		/// <summary>
		/// Deletes every listed key in one statement through SQL.
		/// </summary>
		public static void DeleteAssignmentUploadFriendlyNameByAssignmentUploadFriendlyNameIDList(List<int> aAssignmentUploadFriendlyNameIDList)
        {
            var sql = string.Format("DELETE FROM tblAssignmentUploadFriendlyName WHERE pkAssignmentUploadFriendlyNameID IN({0})", String.Join(",", aAssignmentUploadFriendlyNameIDList));
            SQL.ExecuteNonQuery(sql);
        }
#endregion
		// FK
		public static List<AssignmentUploadFriendlyName> GetAssignmentUploadFriendlyNamesByAssignmentID(int AssignmentID)
		{
            // Returns an empty list when the assignment has no friendly names.
            var sql = "select * from tblAssignmentUploadFriendlyName where fkAssignmentID = " + AssignmentID;
            return GetAssignmentUploadFriendlyNamesBySQL(sql);
		}	
		
		public static List<AssignmentUploadFriendlyName> GetAssignmentUploadFriendlyNameListByLearningActivityID(int aLearningActivityID)
		{
            // Selecting only tblAssignmentUploadFriendlyName.* keeps the columns mappable to this
            // class. For example, if learning activity 7 owns assignments 10 and 11, the query
            // returns every row whose fkAssignmentID is 10 or 11. Because this is an inner join, a
            // row whose fkAssignmentID matches no assignment is never returned.
            var sql = string.Format(@"SELECT tblAssignmentUploadFriendlyName.* FROM tblAssignmentUploadFriendlyName INNER JOIN tblAssignment
ON tblAssignmentUploadFriendlyName.fkAssignmentID = tblAssignment.pkAssignmentID
WHERE tblAssignment.fkLearningActivityID={0}", aLearningActivityID);
            return GetAssignmentUploadFriendlyNamesBySQL(sql);
		}
	
	}
}
