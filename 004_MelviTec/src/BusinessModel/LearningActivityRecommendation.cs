/*
 * Maps rows of tblLearningActivityRecommendation to objects, each row pairing a user ID with a
 * learning activity ID, and offers static reads, saves and deletes over that table. Property
 * setters record which fields changed, and the IsDirty, UnsetDirtyFlag and HandleObjectChanged
 * overrides give DbModelBase access to those flags. Every read builds SQL text and runs it through
 * GetLearningActivityRecommendationsBySQL, which holds Repository.Locker while querying
 * Repository.Instance. One static ModelChangeTracker is shared by all instances.
 */
namespace MelviTec.BusinessModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using SQLite;

    [Table("tblLearningActivityRecommendation")]
    public class LearningActivityRecommendation : DbModelBase
    {
		/// <summary>
		/// Each backing field has a flag that its setter raises only when the value really changes;
		/// assigning the value already held leaves the flag clear.
		/// </summary>
		private int m_userID;
		private bool m_userIDIsDirty;
		private int m_learningActivityID;
		private bool m_learningActivityIDIsDirty;
		
		/// <summary>
		/// Joins the two IDs with an underscore, so user 12 and activity 7 give "12_7"; the
		/// separator keeps pairs such as 1/23 and 12/3 apart.
		/// </summary>
		public static string GenerateUniqueUserActivityReommendationPairKey(int aUserID, int aLearningActivityID)
        {
            return $"{aUserID}_{aLearningActivityID}";
        }

        /// <summary>
        /// Recomputed on every read from the current UserID and LearningActivityID, so it follows
        /// later edits to either ID.
        /// </summary>
        public string UniqueUserLearningActivityRecommendationPairKey
        {
            get
            {
                return GenerateUniqueUserActivityReommendationPairKey(this.UserID, this.LearningActivityID);
            }
        }

        [PrimaryKey, AutoIncrement, Column("pkLearningActivityRecommendationID")]
        public int LearningActivityRecommendationID { get; set; }
        [Column("fkUserID")]
        public int UserID 
		{
            get { return m_userID; }
            set
            {
                if (m_userID != value)
                {
                    m_userID = value;
                    m_userIDIsDirty = true;
                }
            }
        }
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

        public LearningActivityRecommendation()
        {
        }

		/// <summary>
		/// Writes the backing fields directly, so a new object starts with IsDirty false even
		/// though both IDs are set.
		/// </summary>
		public LearningActivityRecommendation(int NewUserID, int NewLearningActivityID)
		{
			m_userID = NewUserID;
			m_learningActivityID = NewLearningActivityID;
         }

		public override int PrimaryKey { get { return this.LearningActivityRecommendationID; } }
        /// <summary>
        /// True once either ID has been changed through its setter since the flags were last
        /// cleared by UnsetDirtyFlag.
        /// </summary>
        public override bool IsDirty { get { return m_userIDIsDirty || m_learningActivityIDIsDirty; } }
        protected override ModelChangeTracker ModelChangeManager { get { return m_objectChangeTracker; } }

        protected override void UnsetDirtyFlag()
        {
            m_userIDIsDirty = false;
            m_learningActivityIDIsDirty = false;
        }

        /// <summary>
        /// Returns at once when the sender is this object; otherwise copies only the fields whose
        /// dirty flag is clear, so unsaved local edits win, and it writes backing fields so no flag
        /// is raised.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var changedObject = sender as LearningActivityRecommendation;

            if (this == changedObject)
            {
                return;
            }

            if (!m_userIDIsDirty)
            {
                m_userID = changedObject.UserID;
            }
            if (!m_learningActivityIDIsDirty)
            {
                m_learningActivityID = changedObject.LearningActivityID;
            }
        }
        public override int Save() { return base.Save(); }
        public static void SaveAll(List<LearningActivityRecommendation> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<LearningActivityRecommendation> GetAllLearningActivityRecommendations()
        {
            lock (Repository.Locker)
            {
                // Loads every row of the table into memory while Repository.Locker is held.
                return Repository.Instance.Table<LearningActivityRecommendation>().Select(i => i).ToList();
            }
        }
        /// <summary>
        /// Static, so ModelChangeManager returns the same tracker for every instance of this class.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        public static LearningActivityRecommendation GetLearningActivityRecommendationByLearningActivityRecommendationID(int LearningActivityRecommendationID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblLearningActivityRecommendation where pkLearningActivityRecommendationID = {0}", LearningActivityRecommendationID);
                return GetFirstLearningActivityRecommendationBySQL(sql);
            }
        }
        public static List<LearningActivityRecommendation> GetLearningActivityRecommendationsByLearningActivityRecommendationIDs(List<int> LearningActivityRecommendationIDs)
        {
            // A null or empty list returns a new empty list without running a query.
            if (LearningActivityRecommendationIDs == null || LearningActivityRecommendationIDs.Count == 0)
                return new List<LearningActivityRecommendation>();

            // The IDs are comma-joined into the IN list, so [4, 8] becomes "in (4,8)".
            string sql = string.Format("select * from tblLearningActivityRecommendation where pkLearningActivityRecommendationID in ({0})", string.Join(",", LearningActivityRecommendationIDs.ToArray()));
            return GetLearningActivityRecommendationsBySQL(sql);
        }
        public static List<LearningActivityRecommendation> GetLearningActivityRecommendationsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityRecommendation>(sql).ToList();
            }
        }
        public static LearningActivityRecommendation GetFirstLearningActivityRecommendationBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // The lock is taken again inside GetLearningActivityRecommendationsBySQL; C# locks
                // are re-entrant on the same thread, so this does not block.
                var list = GetLearningActivityRecommendationsBySQL(sql);

                // No matching row gives null rather than an exception; otherwise the first row in
                // query order is returned.
                if (list == null || list.Count == 0)
                    return null;

                return list[0];
            }
        }

        public static void DeleteLearningActivityRecommendationByLearningActivityRecommendationIDList(List<int> aLearningActivityRecommendationIDList)
        {
            // Builds one DELETE for all IDs, so [3, 5] gives "IN(3,5)", and runs it through
            // SQL.ExecuteNonQuery without taking Repository.Locker here.
            var deleteSql = string.Format("DELETE FROM tblLearningActivityRecommendation WHERE pkLearningActivityRecommendationID IN({0})", string.Join(",", aLearningActivityRecommendationIDList));
            SQL.ExecuteNonQuery(deleteSql);
        }

// Table Relationship Section

        public static List<LearningActivityRecommendation> GetLearningActivityRecommendationsByLearningActivityID(int LearningActivityID)
        {
            // Returns every recommendation row that points at the given activity.
            string sql = "select * from tblLearningActivityRecommendation where fkLearningActivityID = " + LearningActivityID.ToString();
            return GetLearningActivityRecommendationsBySQL(sql);
        }
        public static List<LearningActivityRecommendation> GetLearningActivityRecommendationsByUserID(int UserID)
        {
            // Returns every recommendation row that belongs to the given user.
            string sql = "select * from tblLearningActivityRecommendation where fkUserID = " + UserID.ToString();
            return GetLearningActivityRecommendationsBySQL(sql);
        }
    }
}
