/*
 * Maps rows of tblLearningActivityTimeBasedPrerequisite to objects, each row linking a time-based
 * prerequisite rule to a learning activity and keeping a MainSystemID, and offers static reads,
 * saves and deletes over that table. JSON input carries main-system IDs that
 * UpdateDataFromJSONString turns into local IDs through caller-supplied maps before writing them
 * through the setters. Setters raise per-field dirty flags read and cleared by the DbModelBase
 * overrides. Row queries go through GetLearningActivityTimeBasedPrerequisitesBySQL under
 * Repository.Locker, and two queries return maps between local keys and MainSystemID.
 */
namespace MelviTec.BusinessModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using SQLite;

    [Table("tblLearningActivityTimeBasedPrerequisite")]
    public class LearningActivityTimeBasedPrerequisite : DbModelBase
    {
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToActivityPrerequisiteRuleIDMap, Dictionary<int, int> aMainSystemIDToActivityIDMap)
        {
            // JObject.Parse throws a JsonReaderException on text that is not a valid JSON object,
            // so nothing is assigned in that case.
            JObject jsonObject = JObject.Parse(aJSONString);
            return UpdateDataFromJSONString(jsonObject, aMainSystemIDToActivityPrerequisiteRuleIDMap, aMainSystemIDToActivityIDMap);
        }
        /// <summary>
        /// Both maps are keyed by main-system ID and give local IDs. For input
        /// {"LearningActivityTimeBasedPrerequisiteRuleID":40, "LearningActivityID":9,
        /// "LearningActivityTimeBasedPrerequisiteID":300} with rule map {40→2} and activity map
        /// {9→5}, the object gets rule 2, activity 5 and MainSystemID 300.
        /// </summary>
        public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToActivityPrerequisiteRuleIDMap, Dictionary<int, int> aMainSystemIDToActivityIDMap)
        {
            JObject jsonObject = aJSONObject;
            // The Dictionary indexer throws KeyNotFoundException when an ID is missing from a map;
            // fields assigned before that point keep their new values.
            LearningActivityTimeBasedPrerequisiteRuleID = aMainSystemIDToActivityPrerequisiteRuleIDMap[jsonObject.Value<int>("LearningActivityTimeBasedPrerequisiteRuleID")];
            LearningActivityID = aMainSystemIDToActivityIDMap[jsonObject.Value<int>("LearningActivityID")];
            // The JSON's own prerequisite ID is kept as MainSystemID unmapped, while the local
            // primary key is left as it is.
            MainSystemID = jsonObject.Value<int>("LearningActivityTimeBasedPrerequisiteID");
            // Reaching this line always returns true; failures surface only as exceptions from the
            // steps above.
            return true;
        }

        public static List<LearningActivityTimeBasedPrerequisite> GetLearningActivityTimeBasedPrerequisitesByLearningActivityTimeBasedPrerequisiteRuleIDList(List<int> aLearningActivityTimeBasedPrerequisiteRuleIDList)
        {
            // Fetches prerequisites for several rules in one query, so [1, 4] becomes "IN (1,4)";
            // unlike the ID-list reader below it has no null or empty check.
            return GetLearningActivityTimeBasedPrerequisitesBySQL($"SELECT * FROM tblLearningActivityTimeBasedPrerequisite WHERE fkLearningActivityTimeBasedPrerequisiteRuleID IN ({string.Join(",", aLearningActivityTimeBasedPrerequisiteRuleIDList)})");
        }

		/// <summary>
		/// Each backing field has a flag that its setter raises only when the value actually
		/// changes.
		/// </summary>
		private int m_learningActivityTimeBasedPrerequisiteRuleID;
		private bool m_learningActivityTimeBasedPrerequisiteRuleIDIsDirty;
		private int m_learningActivityID;
		private bool m_learningActivityIDIsDirty;

        [PrimaryKey, AutoIncrement, Column("pkLearningActivityTimeBasedPrerequisiteID")]
        public int LearningActivityTimeBasedPrerequisiteID { get; set; }
        [Column("fkLearningActivityTimeBasedPrerequisiteRuleID")]
        public int LearningActivityTimeBasedPrerequisiteRuleID 
		{
            get { return m_learningActivityTimeBasedPrerequisiteRuleID; }
            set
            {
                if (m_learningActivityTimeBasedPrerequisiteRuleID != value)
                {
                    m_learningActivityTimeBasedPrerequisiteRuleID = value;
                    m_learningActivityTimeBasedPrerequisiteRuleIDIsDirty = true;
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
        /// <summary>
        /// MainSystemID has no Column attribute, so sqlite-net stores it under the property name,
        /// matching the MainSystemID column used in the map queries.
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

        public LearningActivityTimeBasedPrerequisite()
        {
        }

		/// <summary>
		/// Assigns backing fields directly, so a new object reports IsDirty false.
		/// </summary>
		public LearningActivityTimeBasedPrerequisite(int NewLearningActivityTimeBasedPrerequisiteRuleID, int NewLearningActivityID, int NewMainSystemID)
		{
			m_learningActivityTimeBasedPrerequisiteRuleID = NewLearningActivityTimeBasedPrerequisiteRuleID;
			m_learningActivityID = NewLearningActivityID;
			m_mainSystemID = NewMainSystemID;
         }

		public override int PrimaryKey { get { return this.LearningActivityTimeBasedPrerequisiteID; } }
        /// <summary>
        /// True when any of the rule ID, activity ID or MainSystemID has changed through its setter
        /// since the flags were last cleared.
        /// </summary>
        public override bool IsDirty { get { return m_learningActivityTimeBasedPrerequisiteRuleIDIsDirty || m_learningActivityIDIsDirty || m_mainSystemIDIsDirty; } }
        protected override ModelChangeTracker ModelChangeManager { get { return m_objectChangeTracker; } }

        protected override void UnsetDirtyFlag()
        {
            m_learningActivityTimeBasedPrerequisiteRuleIDIsDirty = false;
            m_learningActivityIDIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Returns at once when the sender is this object; otherwise copies every field whose dirty
        /// flag is clear, so edits not yet saved are kept, and writes backing fields so no flag is
        /// raised.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var changedObject = sender as LearningActivityTimeBasedPrerequisite;

            if (this == changedObject)
            {
                return;
            }

            if (!m_learningActivityTimeBasedPrerequisiteRuleIDIsDirty)
            {
                m_learningActivityTimeBasedPrerequisiteRuleID = changedObject.LearningActivityTimeBasedPrerequisiteRuleID;
            }
            if (!m_learningActivityIDIsDirty)
            {
                m_learningActivityID = changedObject.LearningActivityID;
            }
            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = changedObject.MainSystemID;
            }
        }
        public override int Save() { return base.Save(); }
        public static void SaveAll(List<LearningActivityTimeBasedPrerequisite> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<LearningActivityTimeBasedPrerequisite> GetAllLearningActivityTimeBasedPrerequisites()
        {
            lock (Repository.Locker)
            {
                // Reads every prerequisite row into memory while Repository.Locker is held.
                return Repository.Instance.Table<LearningActivityTimeBasedPrerequisite>().Select(i => i).ToList();
            }
        }
        /// <summary>
        /// Static, so ModelChangeManager hands out one tracker shared by all instances.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        public static LearningActivityTimeBasedPrerequisite GetLearningActivityTimeBasedPrerequisiteByLearningActivityTimeBasedPrerequisiteID(int LearningActivityTimeBasedPrerequisiteID)
        {
            lock (Repository.Locker)
            {
                // Yields null when no row has this key, through
                // GetFirstLearningActivityTimeBasedPrerequisiteBySQL.
                string sql = string.Format("select * from tblLearningActivityTimeBasedPrerequisite where pkLearningActivityTimeBasedPrerequisiteID = {0}", LearningActivityTimeBasedPrerequisiteID);
                return GetFirstLearningActivityTimeBasedPrerequisiteBySQL(sql);
            }
        }
        public static List<LearningActivityTimeBasedPrerequisite> GetLearningActivityTimeBasedPrerequisitesByLearningActivityTimeBasedPrerequisiteIDs(List<int> LearningActivityTimeBasedPrerequisiteIDs)
        {
            // Null or empty input returns an empty list without touching the database.
            if (LearningActivityTimeBasedPrerequisiteIDs == null || LearningActivityTimeBasedPrerequisiteIDs.Count == 0)
                return new List<LearningActivityTimeBasedPrerequisite>();

            // The IDs are comma-joined into the IN list, so [7, 12] gives "in (7,12)".
            string sql = string.Format("select * from tblLearningActivityTimeBasedPrerequisite where pkLearningActivityTimeBasedPrerequisiteID in ({0})", string.Join(",", LearningActivityTimeBasedPrerequisiteIDs.ToArray()));
            return GetLearningActivityTimeBasedPrerequisitesBySQL(sql);
        }
        public static Dictionary<int, int> GetLearningActivityTimeBasedPrerequisiteIDToMainSystemIDMap()
        {
            // Lists the primary key before MainSystemID, the opposite column order from the next
            // method.
            var sql = "SELECT pkLearningActivityTimeBasedPrerequisiteID, MainSystemID FROM tblLearningActivityTimeBasedPrerequisite";
            return SQL.ExecuteIntIntDictionary(sql);
        }
        public static Dictionary<int, int> GetMainSystemIDToLearningActivityTimeBasedPrerequisiteIDMap()
        {
            // Same table and columns as the map above, with MainSystemID first, which is the form
            // UpdateDataFromJSONString's map parameters take.
            var sql = "SELECT MainSystemID, pkLearningActivityTimeBasedPrerequisiteID FROM tblLearningActivityTimeBasedPrerequisite";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static List<LearningActivityTimeBasedPrerequisite> GetLearningActivityTimeBasedPrerequisitesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityTimeBasedPrerequisite>(sql).ToList();
            }
        }
        public static LearningActivityTimeBasedPrerequisite GetFirstLearningActivityTimeBasedPrerequisiteBySQL(string sql)
        {
            // The nested lock in the list query does not block, since C# locks are re-entrant on
            // the same thread.
            lock (Repository.Locker)
            {
                var list = GetLearningActivityTimeBasedPrerequisitesBySQL(sql);

                // No match gives null; otherwise the first row in query order is returned.
                if (list == null || list.Count == 0)
                    return null;

                return list[0];
            }
        }

        public static void DeleteLearningActivityTimeBasedPrerequisiteByLearningActivityTimeBasedPrerequisiteIDList(List<int> aLearningActivityTimeBasedPrerequisiteIDList)
        {
            // One DELETE removes all listed rows, so [8, 15] gives "IN(8,15)"; it runs through
            // SQL.ExecuteNonQuery without taking Repository.Locker here.
            var deleteSql = string.Format("DELETE FROM tblLearningActivityTimeBasedPrerequisite WHERE pkLearningActivityTimeBasedPrerequisiteID IN({0})", string.Join(",", aLearningActivityTimeBasedPrerequisiteIDList));
            SQL.ExecuteNonQuery(deleteSql);
        }

// Table Relationship Section

        public static List<LearningActivityTimeBasedPrerequisite> GetLearningActivityTimeBasedPrerequisitesByLearningActivityID(int LearningActivityID)
        {
            // Returns every prerequisite row that points at the given activity.
            string sql = "select * from tblLearningActivityTimeBasedPrerequisite where fkLearningActivityID = " + LearningActivityID.ToString();
            return GetLearningActivityTimeBasedPrerequisitesBySQL(sql);
        }
        public static List<LearningActivityTimeBasedPrerequisite> GetLearningActivityTimeBasedPrerequisitesByLearningActivityTimeBasedPrerequisiteRuleID(int LearningActivityTimeBasedPrerequisiteRuleID)
        {
            // Returns every prerequisite row that belongs to the given rule; the list-based reader
            // above does the same for several rules in one query.
            string sql = "select * from tblLearningActivityTimeBasedPrerequisite where fkLearningActivityTimeBasedPrerequisiteRuleID = " + LearningActivityTimeBasedPrerequisiteRuleID.ToString();
            return GetLearningActivityTimeBasedPrerequisitesBySQL(sql);
        }
    }
}
