/*
 * Stores tblShadowExam rows, each linking a shadowed exam ID to a shadowing exam ID, and offers
 * the same load, query, save and delete helpers as the other models. Its extra logic is a static
 * cache mapping each shadowed exam to the list of exams shadowing it. The cache is built lazily
 * from the full table on first read of ExamIDToShadowingExamIDListMap. It is rebuilt only when
 * GenerateExamIDToShadowingExamIDListMapCache is called, so rows saved or deleted afterwards are
 * not reflected until then. Property setters raise per-field dirty flags that IsDirty,
 * UnsetDirtyFlag and HandleObjectChanged use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;


namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Represents a record for the tblShadowExam table
	/// </summary>
    [SQLite.Table("tblShadowExam")]
	public class ShadowExam : DbModelBase
	{
		#region Public Business Logics
/// <summary>
/// Null until first built. After that it keeps the last snapshot for the life of the process.
/// </summary>
static Dictionary<int, List<int>> m_examIDToShadowingExamIDListMap = null;

		public static Dictionary<int, List<int>> ExamIDToShadowingExamIDListMap
		{
			get
			{
				// Builds the cache only on the first read. Later reads return the same dictionary
				// object.
				if (m_examIDToShadowingExamIDListMap == null)
				{
					ShadowExam.GenerateExamIDToShadowingExamIDListMapCache();
				}
				return m_examIDToShadowingExamIDListMap;
			}
		}
		
		/// <summary>
		/// Groups every row by shadowed exam and collects the shadowing IDs in table order.
		/// Example: rows (10, 20), (10, 21), (11, 20) give {10: [20, 21], 11: [20]}. Duplicate rows
		/// produce duplicate list entries. Exams that nothing shadows have no key, and an empty
		/// table yields an empty dictionary.
		/// </summary>
		public static void GenerateExamIDToShadowingExamIDListMapCache()
		{
			List<ShadowExam> allShadowExamList = ShadowExam.GetAllShadowExams();

			m_examIDToShadowingExamIDListMap =	allShadowExamList
												.GroupBy(x => x.ShadowedExamID, x => x.ShadowingExamID)
												.Select(y => new { ShadowedExamID = y.Key, ShadowingExamIDList = y.ToList() })
												.ToDictionary(x => x.ShadowedExamID, x => x.ShadowingExamIDList);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// These backing fields are written directly by the constructor. Only the setters raise
		/// their flags.
		/// </summary>
		private int m_shadowedExamID; private bool m_shadowedExamIDIsDirty = false;
		private int m_shadowingExamID; private bool m_shadowingExamIDIsDirty = false;
		private DateTime m_lastModifiedDate; private bool m_lastModifiedDateIsDirty = false;
		private int m_mainSystemID; private bool m_mainSystemIDIsDirty = false;

        /// <summary>
        /// ShadowExamID is not dirty-tracked. The two link properties map to fkShadowedExamID and
        /// fkShadowingExamID.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        [SQLite.Column("pkShadowExamID")]
		public int ShadowExamID { get; set; } = 0;		
        [SQLite.Column("fkShadowedExamID")]
		public int ShadowedExamID
        {
            get
            {   
                return m_shadowedExamID;
            }
            set
            {
				if (m_shadowedExamID != value)
				{
					m_shadowedExamID = value;
					m_shadowedExamIDIsDirty = true;
				}
            }
        }
        [SQLite.Column("fkShadowingExamID")]
		public int ShadowingExamID
        {
            get
            {   
                return m_shadowingExamID;
            }
            set
            {
				if (m_shadowingExamID != value)
				{
					m_shadowingExamID = value;
					m_shadowingExamIDIsDirty = true;
				}
            }
        }
		public DateTime LastModifiedDate
        {
            get
            {   
                return m_lastModifiedDate;
            }
            set
            {
				// DateTime comparison uses full tick precision, so any difference in time, however
				// small, marks the record dirty.
				if (m_lastModifiedDate != value)
				{
					m_lastModifiedDate = value;
					m_lastModifiedDateIsDirty = true;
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
				if (m_mainSystemID != value)
				{
					m_mainSystemID = value;
					m_mainSystemIDIsDirty = true;
				}
            }
        }
		#endregion
		
		#region Constructors
		public ShadowExam()
		{
		}

        /// <summary>
        /// Leaves all flags false even though every value is set, so a fresh object reports IsDirty
        /// false.
        /// </summary>
        public ShadowExam(int NewShadowedExamID, int NewShadowingExamID, DateTime NewLastModifiedDate, int NewMainSystemID)
        {
			m_shadowedExamID = NewShadowedExamID;
			m_shadowingExamID = NewShadowingExamID;
			m_lastModifiedDate = NewLastModifiedDate;
			m_mainSystemID = NewMainSystemID;
        }
		#endregion
		
		#region Framework: Object Tracker and Utility

        public override int PrimaryKey
        {
            get
            {
                return this.ShadowExamID;
            }
        }
        
		/// <summary>
		/// Shared by every ShadowExam instance and separate from the trackers of other model
		/// classes.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		public override bool IsDirty
        {
            get
            {
				return (
                    m_shadowedExamIDIsDirty || 
                    m_shadowingExamIDIsDirty || 
                    m_lastModifiedDateIsDirty || 
                    m_mainSystemIDIsDirty);
            }
        }

        #endregion

		#region Class specific Methods

        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        protected override void UnsetDirtyFlag()
        {
			m_shadowedExamIDIsDirty = false;
			m_shadowingExamIDIsDirty = false;
			m_lastModifiedDateIsDirty = false;
			m_mainSystemIDIsDirty = false;
        }
        
        /// <summary>
        /// Overwrites only the fields this object has not changed, so unsaved local edits survive
        /// an update pushed from another instance.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var newData = sender as ShadowExam;
            if (this == newData)
                return;

        	if (!m_shadowedExamIDIsDirty)
				m_shadowedExamID = newData.ShadowedExamID;
        	if (!m_shadowingExamIDIsDirty)
				m_shadowingExamID = newData.ShadowingExamID;
        	if (!m_lastModifiedDateIsDirty)
				m_lastModifiedDate = newData.LastModifiedDate;
        	if (!m_mainSystemIDIsDirty)
				m_mainSystemID = newData.MainSystemID;
        }

        public override int Save()
        {            
            return base.Save();
        }

        public static void SaveAll(List<ShadowExam> modelList)
        {
            // use the base's method
            DbModelBase.SaveAll(modelList);

        }
        #endregion

		#region Class specific Static Methods
		
        /// <summary>
        /// Also serves as the source for the shadowing cache, reading the whole table under the
        /// repository lock.
        /// </summary>
        public static List<ShadowExam> GetAllShadowExams()
        {
            lock(Repository.Locker)
            {
            	return (Repository.Instance.Table<ShadowExam>().Select(i => i).ToList());
            }
        }

        /// <summary>
        /// Returns null when no row has the given key.
        /// </summary>
        public static ShadowExam GetShadowExamByShadowExamID(int ShadowExamID)
        {
            lock (Repository.Locker)
            {
            	String sql = String.Format("select * from tblShadowExam where pkShadowExamID = {0}", ShadowExamID);
		        ShadowExam item = ShadowExam.GetFirstShadowExamBySQL(sql);
				return item;
            }
        }
		
        public static List<ShadowExam> GetShadowExamsByShadowExamIDs(List<int> ShadowExamIDs)
        {
            // Avoids querying when there are no IDs, returning a fresh empty list instead.
            if (ShadowExamIDs == null || ShadowExamIDs.Count == 0)
                return new List<ShadowExam>();
        	String sql = String.Format("select * from tblShadowExam where pkShadowExamID in ({0})", String.Join(",", ShadowExamIDs.ToArray()));
		    return ShadowExam.GetShadowExamsBySQL(sql);
		}
		
		public static Dictionary<int,int> GetShadowExamIDToMainSystemIDMap()
		{
		    string sql = "SELECT pkShadowExamID, MainSystemID FROM tblShadowExam";
            return SQL.ExecuteIntIntDictionary(sql);
		}

		public static Dictionary<int,int> GetMainSystemIDToShadowExamIDMap()
		{
		    string sql = "SELECT MainSystemID, pkShadowExamID FROM tblShadowExam";
            return SQL.ExecuteIntIntDictionary(sql);
		}

        public static List<ShadowExam> GetShadowExamsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<ShadowExam>(sql).ToList();
            }
        }
        /// <summary>
        /// Returns the first matching row or null. The inner call takes the same re-entrant lock
        /// again.
        /// </summary>
        public static ShadowExam GetFirstShadowExamBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var result = ShadowExam.GetShadowExamsBySQL(sql);
                if (result == null || result.Count == 0)
                    return null;
                else
                    return result[0];
            }
        }

        /// <summary>
        /// Deletes rows by key without refreshing the shadowing cache.
        /// </summary>
        public static void DeleteShadowExamByShadowExamIDList(List<int> aShadowExamIDList)
        {
            string sql = String.Format("DELETE FROM tblShadowExam WHERE pkShadowExamID IN({0})", String.Join(",", aShadowExamIDList));
            SQL.ExecuteNonQuery(sql);
        }
		
        /// <summary>
        /// Selects the rows where the given exam does the shadowing. GetShadowExamsByShadowedExamID
        /// selects rows by the opposite column.
        /// </summary>
        public static List<ShadowExam> GetShadowExamsByShadowingExamID(int ShadowingExamID)
        {
        	String sql = "select * from tblShadowExam where fkShadowingExamID = " + ShadowingExamID.ToString();
			return ShadowExam.GetShadowExamsBySQL(sql);
        }
		
        public static List<ShadowExam> GetShadowExamsByShadowedExamID(int ShadowedExamID)
        {
        	String sql = "select * from tblShadowExam where fkShadowedExamID = " + ShadowedExamID.ToString();
			return ShadowExam.GetShadowExamsBySQL(sql);
        }
		#endregion
	}
}
