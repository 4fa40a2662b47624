/*
 * Loads, queries, saves and deletes rows of tblSearchCriteriaOption, where each option belongs to
 * a criteria through fkSearchCriteriaID. It also recomputes each option's CurrentUserCourseCount
 * from learning-activity tags. UpdateCourseCount gets one option-to-count map from
 * GetUserSearchCriteriaOptionIDActivityCountMap, writes the counts through the setters, and hands
 * the list to SaveAll. Every data property, including the parent criteria ID, has a dirty flag
 * that only the setters raise. IsDirty reads these flags, UnsetDirtyFlag clears them, and
 * HandleObjectChanged copies another instance's values into fields that are not dirty. Repository
 * reads are serialised by a lock on Repository.Locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;


namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Represents a record for the tblSearchCriteriaOption table
	/// </summary>
    [SQLite.Table("tblSearchCriteriaOption")]
	public class SearchCriteriaOption : DbModelBase
	{
		#region Public Business Logics

        /// <summary>
        /// Sets CurrentUserCourseCount on the given options, or on every option in the table when
        /// the list is null, then saves them. The caller's list is changed in place. An empty list
        /// changes nothing, but the count query is still run.
        /// </summary>
        public static void UpdateCourseCount(int? aUserID = null, List<SearchCriteriaOption> aTargetSearchCriteriaOptionList = null)
        {
            List<SearchCriteriaOption> targetSearchCriteriaOptionList;
            if (aTargetSearchCriteriaOptionList != null)
            {
                targetSearchCriteriaOptionList = aTargetSearchCriteriaOptionList;
            }
            else
            {
                targetSearchCriteriaOptionList = SearchCriteriaOption.GetAllSearchCriteriaOptions();
            }

            Dictionary<int, int> userSearchCriteriaOptionIDActivityCountMap = SearchCriteriaOption.GetUserSearchCriteriaOptionIDActivityCountMap(aUserID);
            foreach (SearchCriteriaOption targetSearchCriteriaOption in targetSearchCriteriaOptionList)
            {
                // Options without a row in the map get 0, so counts from an earlier run or a
                // different user never linger.
                if (userSearchCriteriaOptionIDActivityCountMap.ContainsKey(targetSearchCriteriaOption.SearchCriteriaOptionID))
                {
                    targetSearchCriteriaOption.CurrentUserCourseCount = userSearchCriteriaOptionIDActivityCountMap[targetSearchCriteriaOption.SearchCriteriaOptionID];
                }
                else
                {
                    targetSearchCriteriaOption.CurrentUserCourseCount = 0;
                }
            }

            // Options whose count did not change keep IsDirty false, because the setter compares
            // before flagging.
            SearchCriteriaOption.SaveAll(targetSearchCriteriaOptionList);
        }

        /// <summary>
        /// Returns option ID to activity count, built from the two selected columns. With a user
        /// ID, tag rows LEFT JOIN that user's access rows, and COUNT(DISTINCT) ignores the NULLs
        /// from unmatched ones. Example: option 12 tags activities 4, 5 and 6, and the user has
        /// access to 4 and 6, giving 12 → 2. An option tagged only on inaccessible activities still
        /// appears with 0.
        /// </summary>
        public static Dictionary<int, int> GetUserSearchCriteriaOptionIDActivityCountMap(int? aUserID = null)
        {
            string sql = "";
            if (aUserID.HasValue)
            {
                sql = String.Format(@"SELECT tblSearchCriteriaOption.pkSearchCriteriaOptionID, COUNT(DISTINCT tblLearningActivityAccess.fkLearningActivityID) 
FROM tblLearningActivitySearchTag INNER JOIN tblSearchCriteriaOption
ON tblLearningActivitySearchTag.fkSearchCriteriaOptionID = tblSearchCriteriaOption.pkSearchCriteriaOptionID LEFT JOIN tblLearningActivityAccess
ON tblLearningActivitySearchTag.fkLearningActivityID = tblLearningActivityAccess.fkLearningActivityID AND tblLearningActivityAccess.fkUserID={0}
GROUP BY tblSearchCriteriaOption.pkSearchCriteriaOptionID", aUserID);
            }
            else
            {
                // Unlike the user query and the criteria-level query, this COUNT is not DISTINCT.
                // It counts tag rows for the option, so an activity contributes once for each tag
                // row it has with that option.
                sql = @"SELECT tblSearchCriteriaOption.pkSearchCriteriaOptionID, COUNT(tblLearningActivitySearchTag.fkLearningActivityID) 
FROM tblLearningActivitySearchTag INNER JOIN tblSearchCriteriaOption
ON tblLearningActivitySearchTag.fkSearchCriteriaOptionID = tblSearchCriteriaOption.pkSearchCriteriaOptionID
GROUP BY tblSearchCriteriaOption.pkSearchCriteriaOptionID";
            }
            return SQL.ExecuteIntIntDictionary(sql);
        }

		#endregion

		#region Public Properties

		/// <summary>
		/// The constructor writes these backing fields directly, while the setters also raise the
		/// matching flag.
		/// </summary>
		private int m_searchCriteriaID; private bool m_searchCriteriaIDIsDirty = false;
		private string m_optionName; private bool m_optionNameIsDirty = false;
		private int m_displayOrder; private bool m_displayOrderIsDirty = false;
		private int m_currentUserCourseCount; private bool m_currentUserCourseCountIsDirty = false;
		private int m_mainSystemID; private bool m_mainSystemIDIsDirty = false;

        /// <summary>
        /// The key is an auto-property outside dirty tracking. The other mapped names come from the
        /// Column attributes, for example SearchCriteriaID maps to fkSearchCriteriaID.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        [SQLite.Column("pkSearchCriteriaOptionID")]
		public int SearchCriteriaOptionID { get; set; } = 0;		
        [SQLite.Column("fkSearchCriteriaID")]
		public int SearchCriteriaID
        {
            get
            {   
                return m_searchCriteriaID;
            }
            set
            {
				// Reassigning the same parent ID leaves the record clean. Any different value
				// marks it dirty, including moving the option to another criteria.
				if (m_searchCriteriaID != value)
				{
					m_searchCriteriaID = value;
					m_searchCriteriaIDIsDirty = true;
				}
            }
        }
		public string OptionName
        {
            get
            {   
                return m_optionName;
            }
            set
            {
				if (m_optionName != value)
				{
					m_optionName = value;
					m_optionNameIsDirty = true;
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
		public SearchCriteriaOption()
		{
		}

        /// <summary>
        /// Bypasses the setters, so the new object reports IsDirty false until a property is
        /// assigned.
        /// </summary>
        public SearchCriteriaOption(int NewSearchCriteriaID, String NewOptionName, int NewDisplayOrder, int NewCurrentUserCourseCount, int NewMainSystemID)
        {
			m_searchCriteriaID = NewSearchCriteriaID;
			m_optionName = NewOptionName;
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
                return this.SearchCriteriaOptionID;
            }
        }
        
		/// <summary>
		/// A single static tracker serves all SearchCriteriaOption instances through
		/// ModelChangeManager. It is separate from the SearchCriteria tracker.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// True when any of the five tracked properties has been changed through its setter since
		/// the last UnsetDirtyFlag.
		/// </summary>
		public override bool IsDirty
        {
            get
            {
				return (
                    m_searchCriteriaIDIsDirty || 
                    m_optionNameIsDirty || 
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
			m_searchCriteriaIDIsDirty = false;
			m_optionNameIsDirty = false;
			m_displayOrderIsDirty = false;
			m_currentUserCourseCountIsDirty = false;
			m_mainSystemIDIsDirty = false;
        }
        
        /// <summary>
        /// Merges values from another instance of the same record. A field this object has modified
        /// locally keeps its own value, and every clean field takes the sender's value.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var newData = sender as SearchCriteriaOption;
            // Returns early when this object is itself the sender.
            if (this == newData)
                return;

        	if (!m_searchCriteriaIDIsDirty)
				m_searchCriteriaID = newData.SearchCriteriaID;
        	if (!m_optionNameIsDirty)
				m_optionName = newData.OptionName;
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

        public static void SaveAll(List<SearchCriteriaOption> modelList)
        {
            // use the base's method
            DbModelBase.SaveAll(modelList);

        }
        #endregion

		#region Class specific Static Methods
		
        /// <summary>
        /// Reads the full table inside the repository lock and copies it to a list before
        /// returning.
        /// </summary>
        public static List<SearchCriteriaOption> GetAllSearchCriteriaOptions()
        {
            lock(Repository.Locker)
            {
            	return (Repository.Instance.Table<SearchCriteriaOption>().Select(i => i).ToList());
            }
        }

        /// <summary>
        /// Yields null when the key is not found.
        /// </summary>
        public static SearchCriteriaOption GetSearchCriteriaOptionBySearchCriteriaOptionID(int SearchCriteriaOptionID)
        {
            lock (Repository.Locker)
            {
            	String sql = String.Format("select * from tblSearchCriteriaOption where pkSearchCriteriaOptionID = {0}", SearchCriteriaOptionID);
		        SearchCriteriaOption item = SearchCriteriaOption.GetFirstSearchCriteriaOptionBySQL(sql);
				return item;
            }
        }
		
        public static List<SearchCriteriaOption> GetSearchCriteriaOptionsBySearchCriteriaOptionIDs(List<int> SearchCriteriaOptionIDs)
        {
            // Returns an empty list for a null or empty ID list instead of building an empty IN
            // clause.
            if (SearchCriteriaOptionIDs == null || SearchCriteriaOptionIDs.Count == 0)
                return new List<SearchCriteriaOption>();
        	String sql = String.Format("select * from tblSearchCriteriaOption where pkSearchCriteriaOptionID in ({0})", String.Join(",", SearchCriteriaOptionIDs.ToArray()));
		    return SearchCriteriaOption.GetSearchCriteriaOptionsBySQL(sql);
		}
		
		public static Dictionary<int,int> GetSearchCriteriaOptionIDToMainSystemIDMap()
		{
		    string sql = "SELECT pkSearchCriteriaOptionID, MainSystemID FROM tblSearchCriteriaOption";
            return SQL.ExecuteIntIntDictionary(sql);
		}

		public static Dictionary<int,int> GetMainSystemIDToSearchCriteriaOptionIDMap()
		{
		    string sql = "SELECT MainSystemID, pkSearchCriteriaOptionID FROM tblSearchCriteriaOption";
            return SQL.ExecuteIntIntDictionary(sql);
		}

        public static List<SearchCriteriaOption> GetSearchCriteriaOptionsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<SearchCriteriaOption>(sql).ToList();
            }
        }
        /// <summary>
        /// Returns the first row of the query result, or null if there is none. Taking
        /// Repository.Locker again inside GetSearchCriteriaOptionsBySQL is allowed because the lock
        /// is re-entrant.
        /// </summary>
        public static SearchCriteriaOption GetFirstSearchCriteriaOptionBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var result = SearchCriteriaOption.GetSearchCriteriaOptionsBySQL(sql);
                if (result == null || result.Count == 0)
                    return null;
                else
                    return result[0];
            }
        }

        /// <summary>
        /// The delete goes straight to SQL.ExecuteNonQuery without taking the repository lock.
        /// </summary>
        public static void DeleteSearchCriteriaOptionBySearchCriteriaOptionIDList(List<int> aSearchCriteriaOptionIDList)
        {
            string sql = String.Format("DELETE FROM tblSearchCriteriaOption WHERE pkSearchCriteriaOptionID IN({0})", String.Join(",", aSearchCriteriaOptionIDList));
            SQL.ExecuteNonQuery(sql);
        }
		
        /// <summary>
        /// Lists every option whose fkSearchCriteriaID equals the given criteria ID, in whatever
        /// order the database returns them.
        /// </summary>
        public static List<SearchCriteriaOption> GetSearchCriteriaOptionsBySearchCriteriaID(int SearchCriteriaID)
        {
        	String sql = "select * from tblSearchCriteriaOption where fkSearchCriteriaID = " + SearchCriteriaID.ToString();
			return SearchCriteriaOption.GetSearchCriteriaOptionsBySQL(sql);
        }
		#endregion
	}
}
