/*
 * Maps rows of tblLearningActivitySearchTag, each linking a learning activity to a search criteria
 * option and carrying a MainSystemID, and offers static reads, saves and deletes over that table.
 * Setters raise per-field dirty flags that the IsDirty, UnsetDirtyFlag and HandleObjectChanged
 * overrides expose to DbModelBase. Row reads go through GetLearningActivitySearchTagsBySQL under
 * Repository.Locker. Two queries also return int-to-int maps between local primary keys and
 * MainSystemID values. A join query narrows tags to a single user's activities through
 * tblUserLearningActivity.
 */
namespace MelviTec.BusinessModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using SQLite;

    [Table("tblLearningActivitySearchTag")]
    public class LearningActivitySearchTag : DbModelBase
    {
		private int m_learningActivityID;
		private bool m_learningActivityIDIsDirty;
		private int m_searchCriteriaOptionID;
		private bool m_searchCriteriaOptionIDIsDirty;

		/// <summary>
		/// Selects tag rows for the option whose activity also has a tblUserLearningActivity row
		/// for the user, then keeps only each row's LearningActivityID.
		/// </summary>
		public static List<int> GetLearningActivityIDListBySearchCriteriaOptionIDAndUserID(int aSearchCriteriaOptionID, int aUserID)
		{
			string sql = string.Format("SELECT tblLearningActivitySearchTag.* FROM tblLearningActivitySearchTag INNER JOIN tblUserLearningActivity \n" +
			"            ON tblLearningActivitySearchTag.fkLearningActivityID = tblUserLearningActivity.fkLearningActivityID \n" +
			"WHERE tblLearningActivitySearchTag.fkSearchCriteriaOptionID = {0} \n" +
			"AND tblUserLearningActivity.fkUserID = {1}",
				aSearchCriteriaOptionID, aUserID);
			var resultList = GetLearningActivitySearchTagsBySQL(sql);
			// No Distinct is applied, so an activity that matches through two join rows appears
			// twice in the result.
			var learningActivityIDList = resultList.Select(x => x.LearningActivityID).ToList();
			return learningActivityIDList;
		}
		
		[PrimaryKey, AutoIncrement, Column("pkLearningActivitySearchTagID")]
        public int LearningActivitySearchTagID { get; set; }
        [Column("fkLearningActivityID")]
        public int LearningActivityID 
		{
            get { return m_learningActivityID; }
            set
            {
                if (m_learningActivityID != value)
                {
                    m_learningActivityID = value;
                    m_learningActivityIDIsDirty = true;
                }
            }
        }
        [Column("fkSearchCriteriaOptionID")]
        public int SearchCriteriaOptionID 
		{
            get { return m_searchCriteriaOptionID; }
            set
            {
                if (m_searchCriteriaOptionID != value)
                {
                    m_searchCriteriaOptionID = value;
                    m_searchCriteriaOptionIDIsDirty = true;
                }
            }
        }
        /// <summary>
        /// This property has no Column attribute, so sqlite-net maps it by its own name, which is
        /// the MainSystemID column named in the map queries below.
        /// </summary>
        private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty;
        public int MainSystemID 
		{
            get { return m_mainSystemID; }
            set
            {
                if (m_mainSystemID != value)
                {
                    m_mainSystemID = value;
                    m_mainSystemIDIsDirty = true;
                }
            }
        }

        public LearningActivitySearchTag()
        {
        }

		/// <summary>
		/// Fills the backing fields directly, so a new tag starts with IsDirty false.
		/// </summary>
		public LearningActivitySearchTag(int NewLearningActivityID, int NewSearchCriteriaOptionID, int NewMainSystemID)
		{
			m_learningActivityID = NewLearningActivityID;
			m_searchCriteriaOptionID = NewSearchCriteriaOptionID;
			m_mainSystemID = NewMainSystemID;
         }

		public override int PrimaryKey { get { return this.LearningActivitySearchTagID; } }
        /// <summary>
        /// True if any of the three fields has been changed through its setter since the last
        /// UnsetDirtyFlag call.
        /// </summary>
        public override bool IsDirty { get { return m_learningActivityIDIsDirty || m_searchCriteriaOptionIDIsDirty || m_mainSystemIDIsDirty; } }
        protected override ModelChangeTracker ModelChangeManager { get { return m_objectChangeTracker; } }

        protected override void UnsetDirtyFlag()
        {
            m_learningActivityIDIsDirty = false;
            m_searchCriteriaOptionIDIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Returns at once when the sender is this object; otherwise copies each field whose dirty
        /// flag is clear, keeping local unsaved values, and leaves the primary key untouched.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var changedObject = sender as LearningActivitySearchTag;

            if (this == changedObject)
            {
                return;
            }

            if (!m_learningActivityIDIsDirty)
            {
                m_learningActivityID = changedObject.LearningActivityID;
            }
            if (!m_searchCriteriaOptionIDIsDirty)
            {
                m_searchCriteriaOptionID = changedObject.SearchCriteriaOptionID;
            }
            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = changedObject.MainSystemID;
            }
        }
        public override int Save() { return base.Save(); }
        public static void SaveAll(List<LearningActivitySearchTag> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<LearningActivitySearchTag> GetAllLearningActivitySearchTags()
        {
            lock (Repository.Locker)
            {
                // Reads the whole table into a list while holding Repository.Locker.
                return Repository.Instance.Table<LearningActivitySearchTag>().Select(i => i).ToList();
            }
        }
        /// <summary>
        /// Static, so every tag instance returns this same tracker from ModelChangeManager.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        public static LearningActivitySearchTag GetLearningActivitySearchTagByLearningActivitySearchTagID(int LearningActivitySearchTagID)
        {
            lock (Repository.Locker)
            {
                // Gives null when no row has this key, through
                // GetFirstLearningActivitySearchTagBySQL.
                string sql = string.Format("select * from tblLearningActivitySearchTag where pkLearningActivitySearchTagID = {0}", LearningActivitySearchTagID);
                return GetFirstLearningActivitySearchTagBySQL(sql);
            }
        }
        public static List<LearningActivitySearchTag> GetLearningActivitySearchTagsByLearningActivitySearchTagIDs(List<int> LearningActivitySearchTagIDs)
        {
            // Returns an empty list for null or no IDs, so no query with an empty IN list is
            // built.
            if (LearningActivitySearchTagIDs == null || LearningActivitySearchTagIDs.Count == 0)
                return new List<LearningActivitySearchTag>();

            // The IDs are comma-joined, so [2, 9] yields "in (2,9)".
            string sql = string.Format("select * from tblLearningActivitySearchTag where pkLearningActivitySearchTagID in ({0})", string.Join(",", LearningActivitySearchTagIDs.ToArray()));
            return GetLearningActivitySearchTagsBySQL(sql);
        }
        /// <summary>
        /// Selects the primary key first and MainSystemID second, the reverse of the next method;
        /// that column order is the only difference between the two maps.
        /// </summary>
        public static Dictionary<int, int> GetLearningActivitySearchTagIDToMainSystemIDMap()
        {
            var sql = "SELECT pkLearningActivitySearchTagID, MainSystemID FROM tblLearningActivitySearchTag";
            return SQL.ExecuteIntIntDictionary(sql);
        }
        /// <summary>
        /// Same rows as the map above with the two columns swapped, so MainSystemID comes first.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemIDToLearningActivitySearchTagIDMap()
        {
            var sql = "SELECT MainSystemID, pkLearningActivitySearchTagID FROM tblLearningActivitySearchTag";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static List<LearningActivitySearchTag> GetLearningActivitySearchTagsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivitySearchTag>(sql).ToList();
            }
        }
        public static LearningActivitySearchTag GetFirstLearningActivitySearchTagBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // Re-entering Repository.Locker inside the list query does not block, because C#
                // locks are re-entrant on the same thread.
                var list = GetLearningActivitySearchTagsBySQL(sql);

                // An empty result gives null; otherwise the first row in query order is returned.
                if (list == null || list.Count == 0)
                    return null;

                return list[0];
            }
        }

        public static void DeleteLearningActivitySearchTagByLearningActivitySearchTagIDList(List<int> aLearningActivitySearchTagIDList)
        {
            // Comma-joins the IDs into one DELETE, so [6, 11] gives "IN(6,11)", executed through
            // SQL.ExecuteNonQuery with no Repository.Locker taken here.
            var deleteSql = string.Format("DELETE FROM tblLearningActivitySearchTag WHERE pkLearningActivitySearchTagID IN({0})", string.Join(",", aLearningActivitySearchTagIDList));
            SQL.ExecuteNonQuery(deleteSql);
        }

// Table Relationship Section

        public static List<LearningActivitySearchTag> GetLearningActivitySearchTagsBySearchCriteriaOptionID(int SearchCriteriaOptionID)
        {
            // Returns every tag row that uses the given search criteria option.
            string sql = "select * from tblLearningActivitySearchTag where fkSearchCriteriaOptionID = " + SearchCriteriaOptionID.ToString();
            return GetLearningActivitySearchTagsBySQL(sql);
        }
        public static List<LearningActivitySearchTag> GetLearningActivitySearchTagsByLearningActivityID(int LearningActivityID)
        {
            // Returns every tag row attached to the given activity.
            string sql = "select * from tblLearningActivitySearchTag where fkLearningActivityID = " + LearningActivityID.ToString();
            return GetLearningActivitySearchTagsBySQL(sql);
        }
    }
}
