/*
 * Loads, queries, saves and deletes rows of tblSearchCriteria through the shared Repository and
 * SQL helpers, and recomputes each criteria's CurrentUserCourseCount from its options'
 * learning-activity tags. UpdateCourseCount gets one criteria-to-count map from
 * GetUserSearchCriteriaIDActivityCountMap, writes each count through the property setter, and
 * hands the list to SaveAll. Each data property keeps its own dirty flag: setters raise it only on
 * a real change, IsDirty reports any raised flag, and UnsetDirtyFlag clears them all.
 * HandleObjectChanged copies values from another instance into fields this one has not changed.
 * Reads that go through the Repository run inside a lock on Repository.Locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;


namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Represents a record for the tblSearchCriteria table
	/// </summary>
    [SQLite.Table("tblSearchCriteria")]
	public class SearchCriteria : DbModelBase
	{
		#region Public Business Logics

        /// <summary>
        /// Recomputes CurrentUserCourseCount for the given criteria, or for every row in the table
        /// when no list is passed, and saves them. An empty list updates nothing, but the count
        /// query still runs.
        /// </summary>
        public static void UpdateCourseCount(int? aUserID = null, List<SearchCriteria> aTargetSearchCriteriaList = null)
        {
            List<SearchCriteria> targetSearchCriteriaList;
            // A supplied list is updated in place, so the caller's objects carry the new counts
            // after the call.
            if (aTargetSearchCriteriaList != null)
            {
                targetSearchCriteriaList = aTargetSearchCriteriaList;
            }
            else
            {
                targetSearchCriteriaList = SearchCriteria.GetAllSearchCriterias();
            }

            // With a user ID, the counts are distinct learning activities that user has access to.
            // Without one, they are distinct learning activities tagged under each criteria.
            Dictionary<int, int> userSearchCriteriaIDActivityCountMap = GetUserSearchCriteriaIDActivityCountMap(aUserID);
            foreach (SearchCriteria targetSearchCriteria in targetSearchCriteriaList)
            {
                // A criteria with no row in the map (for example one whose options tag no
                // activity) gets 0 rather than keeping its previous count.
                if (userSearchCriteriaIDActivityCountMap.ContainsKey(targetSearchCriteria.SearchCriteriaID))
                {
                    targetSearchCriteria.CurrentUserCourseCount = userSearchCriteriaIDActivityCountMap[targetSearchCriteria.SearchCriteriaID];
                }
                else
                {
                    targetSearchCriteria.CurrentUserCourseCount = 0;
                }
            }

            // The setter raises the dirty flag only when a count actually changed, so unchanged
            // criteria reach SaveAll with IsDirty still false.
            SearchCriteria.SaveAll(targetSearchCriteriaList);
        }

        /// <summary>
        /// Returns criteria ID to activity count, built from the query's two columns. In the user
        /// query the LEFT JOIN keeps every tag row, but COUNT(DISTINCT) skips the NULL access IDs.
        /// So a criteria whose tagged activities the user cannot reach still returns a row with
        /// count 0. Example: activities 7 and 8 tagged under criteria 3, user has access to 7 only,
        /// giving 3 → 1.
        /// </summary>
        public static Dictionary<int, int> GetUserSearchCriteriaIDActivityCountMap(int? aUserID = null)
        {
            string sql = "";
            if (aUserID.HasValue)
            {
                sql = String.Format(@"SELECT tblSearchCriteriaOption.fkSearchCriteriaID, COUNT(DISTINCT tblLearningActivityAccess.fkLearningActivityID) 
FROM tblLearningActivitySearchTag INNER JOIN tblSearchCriteriaOption
ON tblLearningActivitySearchTag.fkSearchCriteriaOptionID = tblSearchCriteriaOption.pkSearchCriteriaOptionID LEFT JOIN tblLearningActivityAccess
ON tblLearningActivitySearchTag.fkLearningActivityID = tblLearningActivityAccess.fkLearningActivityID AND tblLearningActivityAccess.fkUserID={0}
GROUP BY tblSearchCriteriaOption.fkSearchCriteriaID", aUserID);
            }
            else
            {
                // COUNT here is DISTINCT. Example: one activity tagged with options 5 and 6 of
                // the same criteria adds 1 to that criteria.
                sql = @"SELECT tblSearchCriteriaOption.fkSearchCriteriaID, COUNT(DISTINCT tblLearningActivitySearchTag.fkLearningActivityID) 
FROM tblLearningActivitySearchTag INNER JOIN tblSearchCriteriaOption
ON tblLearningActivitySearchTag.fkSearchCriteriaOptionID = tblSearchCriteriaOption.pkSearchCriteriaOptionID
GROUP BY tblSearchCriteriaOption.fkSearchCriteriaID";
            }
            return SQL.ExecuteIntIntDictionary(sql);
        }

		#endregion

		#region Public Properties

		/// <summary>
		/// Each backing field has a matching IsDirty flag. The setters and the constructor write
		/// the field, but only the setters raise the flag.
		/// </summary>
		private string m_criteriaName; private bool m_criteriaNameIsDirty = false;
		private int m_displayOrder; private bool m_displayOrderIsDirty = false;
		private int m_currentUserCourseCount; private bool m_currentUserCourseCountIsDirty = false;
		private int m_mainSystemID; private bool m_mainSystemIDIsDirty = false;

        /// <summary>
        /// The key is a plain auto-property, so assigning it never affects IsDirty.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        [SQLite.Column("pkSearchCriteriaID")]
		public int SearchCriteriaID { get; set; } = 0;		
		public string CriteriaName
        {
            get
            {   
                return m_criteriaName;
            }
            set
            {
				// The comparison prevents assigning an equal value from marking the record dirty.
				if (m_criteriaName != value)
				{
					m_criteriaName = value;
					m_criteriaNameIsDirty = true;
				}
            }
        }
		public int DisplayOrder
        {
            get
            {   
                return m_displayOrder;
            }
            set
            {
				if (m_displayOrder != value)
				{
					m_displayOrder = value;
					m_displayOrderIsDirty = true;
				}
            }
        }
		public int CurrentUserCourseCount
        {
            get
            {   
                return m_currentUserCourseCount;
            }
            set
            {
				if (m_currentUserCourseCount != value)
				{
					m_currentUserCourseCount = value;
					m_currentUserCourseCountIsDirty = true;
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
		public SearchCriteria()
		{
		}

        /// <summary>
        /// Writes the backing fields directly, so a newly built object starts with IsDirty false
        /// even though every value was given.
        /// </summary>
        public SearchCriteria(String NewCriteriaName, int NewDisplayOrder, int NewCurrentUserCourseCount, int NewMainSystemID)
        {
			m_criteriaName = NewCriteriaName;
			m_displayOrder = NewDisplayOrder;
			m_currentUserCourseCount = NewCurrentUserCourseCount;
			m_mainSystemID = NewMainSystemID;
        }
		#endregion
		
		#region Framework: Object Tracker and Utility

        public override int PrimaryKey
        {
            get
            {
                return this.SearchCriteriaID;
            }
        }
        
		/// <summary>
		/// Static, so one tracker is shared by every SearchCriteria instance and returned by
		/// ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// True when any one of the four tracked properties has changed since construction or the
		/// last UnsetDirtyFlag.
		/// </summary>
		public override bool IsDirty
        {
            get
            {
				return (
                    m_criteriaNameIsDirty || 
                    m_displayOrderIsDirty || 
                    m_currentUserCourseCountIsDirty || 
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
			m_criteriaNameIsDirty = false;
			m_displayOrderIsDirty = false;
			m_currentUserCourseCountIsDirty = false;
			m_mainSystemIDIsDirty = false;
        }
        
        /// <summary>
        /// Copies only fields whose dirty flag is down, so local unsaved edits win over the
        /// incoming values. The flags themselves are left unchanged.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var newData = sender as SearchCriteria;
            // Skips the case where this object raised the change itself.
            if (this == newData)
                return;

        	if (!m_criteriaNameIsDirty)
				m_criteriaName = newData.CriteriaName;
        	if (!m_displayOrderIsDirty)
				m_displayOrder = newData.DisplayOrder;
        	if (!m_currentUserCourseCountIsDirty)
				m_currentUserCourseCount = newData.CurrentUserCourseCount;
        	if (!m_mainSystemIDIsDirty)
				m_mainSystemID = newData.MainSystemID;
        }

        public override int Save()
        {            
            return base.Save();
        }

        public static void SaveAll(List<SearchCriteria> modelList)
        {
            // use the base's method
            DbModelBase.SaveAll(modelList);

        }
        #endregion

		#region Class specific Static Methods
		
        /// <summary>
        /// Reads the whole table under the repository lock and materialises it with ToList before
        /// the lock is released.
        /// </summary>
        public static List<SearchCriteria> GetAllSearchCriterias()
        {
            lock(Repository.Locker)
            {
            	return (Repository.Instance.Table<SearchCriteria>().Select(i => i).ToList());
            }
        }

        /// <summary>
        /// Returns null when no row has that key.
        /// </summary>
        public static SearchCriteria GetSearchCriteriaBySearchCriteriaID(int SearchCriteriaID)
        {
            lock (Repository.Locker)
            {
            	String sql = String.Format("select * from tblSearchCriteria where pkSearchCriteriaID = {0}", SearchCriteriaID);
		        SearchCriteria item = SearchCriteria.GetFirstSearchCriteriaBySQL(sql);
				return item;
            }
        }
		
        public static List<SearchCriteria> GetSearchCriteriasBySearchCriteriaIDs(List<int> SearchCriteriaIDs)
        {
            // A null or empty ID list returns an empty list without querying. Otherwise the IDs
            // are joined into a comma-separated IN list.
            if (SearchCriteriaIDs == null || SearchCriteriaIDs.Count == 0)
                return new List<SearchCriteria>();
        	String sql = String.Format("select * from tblSearchCriteria where pkSearchCriteriaID in ({0})", String.Join(",", SearchCriteriaIDs.ToArray()));
		    return SearchCriteria.GetSearchCriteriasBySQL(sql);
		}
		
		/// <summary>
		/// The key is the primary key and the value is MainSystemID.
		/// GetMainSystemIDToSearchCriteriaIDMap selects the same pair in the opposite order.
		/// </summary>
		public static Dictionary<int,int> GetSearchCriteriaIDToMainSystemIDMap()
		{
		    string sql = "SELECT pkSearchCriteriaID, MainSystemID FROM tblSearchCriteria";
            return SQL.ExecuteIntIntDictionary(sql);
		}

		public static Dictionary<int,int> GetMainSystemIDToSearchCriteriaIDMap()
		{
		    string sql = "SELECT MainSystemID, pkSearchCriteriaID FROM tblSearchCriteria";
            return SQL.ExecuteIntIntDictionary(sql);
		}

        public static List<SearchCriteria> GetSearchCriteriasBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<SearchCriteria>(sql).ToList();
            }
        }
        /// <summary>
        /// Runs the full query and returns the first row, or null when the result is empty. The
        /// nested lock in GetSearchCriteriasBySQL re-enters the same monitor.
        /// </summary>
        public static SearchCriteria GetFirstSearchCriteriaBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var result = SearchCriteria.GetSearchCriteriasBySQL(sql);
                if (result == null || result.Count == 0)
                    return null;
                else
                    return result[0];
            }
        }

        /// <summary>
        /// Deletes by key through SQL.ExecuteNonQuery, outside the repository lock. Objects already
        /// loaded in memory are not touched.
        /// </summary>
        public static void DeleteSearchCriteriaBySearchCriteriaIDList(List<int> aSearchCriteriaIDList)
        {
            string sql = String.Format("DELETE FROM tblSearchCriteria WHERE pkSearchCriteriaID IN({0})", String.Join(",", aSearchCriteriaIDList));
            SQL.ExecuteNonQuery(sql);
        }
		#endregion
	}
}
