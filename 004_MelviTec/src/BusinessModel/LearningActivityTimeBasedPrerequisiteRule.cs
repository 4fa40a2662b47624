/*
 * Maps rows of tblLearningActivityTimeBasedPrerequisiteRule to objects that record which fields
 * were edited, and adds static helpers that load, key-map and delete those rows. Each property
 * setter raises its own dirty flag only when the value really changes. IsDirty combines those
 * flags and UnsetDirtyFlag clears them, both as DbModelBase overrides. Every instance shares one
 * static ModelChangeTracker, and HandleObjectChanged copies another instance's values into the
 * fields this one has not edited. UpdateDataFromJSONString fills the object from JSON, converting
 * the target activity id through a map the caller supplies.
 */
namespace MelviTec.BusinessModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SQLite;
    using Newtonsoft.Json.Linq;

    [Table("tblLearningActivityTimeBasedPrerequisiteRule")]
    public class LearningActivityTimeBasedPrerequisiteRule : DbModelBase
    {
        /// <summary>
        /// Static, so the whole class shares one tracker, handed to the base class through
        /// ModelChangeManager.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        /// <summary>
        /// Each value field has an IsDirty partner that only its property setter raises; IsDirty
        /// reads these flags and UnsetDirtyFlag resets them.
        /// </summary>
        private int m_targetLearningActivityID;
        private bool m_targetLearningActivityIDIsDirty;
        private bool m_waitOnAllPrerequisites;
        private bool m_waitOnAllPrerequisitesIsDirty;
        private int m_totalEngagementTimeRequiredInMinutes;
        private bool m_totalEngagementTimeRequiredInMinutesIsDirty;
        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;


        /// <summary>
        /// The auto-incremented key has no dirty flag, so changing only this id never makes IsDirty
        /// true.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkLearningActivityTimeBasedPrerequisiteRuleID")]
        public int LearningActivityTimeBasedPrerequisiteRuleID { get; set; }
        [Column("fkTargetLearningActivityID")]
        public int TargetLearningActivityID
        { 
            get { return m_targetLearningActivityID; }
            // Re-assigning the value already held leaves the flag alone, so setting the same id
            // twice does not mark the object dirty.
            set
            {
                if (m_targetLearningActivityID != value)
                {
                    m_targetLearningActivityID = value;
                    m_targetLearningActivityIDIsDirty = true;
                }
            }
        }
        /// <summary>
        /// This property has no Column attribute, so sqlite-net stores it under its property name.
        /// </summary>
        public bool WaitOnAllPrerequisites
        { 
            get { return m_waitOnAllPrerequisites; }
            set
            {
                if (m_waitOnAllPrerequisites != value)
                {
                    m_waitOnAllPrerequisites = value;
                    m_waitOnAllPrerequisitesIsDirty = true;
                }
            }
        }
        public int TotalEngagementTimeRequiredInMinutes
        { 
            get { return m_totalEngagementTimeRequiredInMinutes; }
            set
            {
                if (m_totalEngagementTimeRequiredInMinutes != value)
                {
                    m_totalEngagementTimeRequiredInMinutes = value;
                    m_totalEngagementTimeRequiredInMinutesIsDirty = true;
                }
            }
        }
        /// <summary>
        /// Holds the rule's id as it came in the JSON (see UpdateDataFromJSONString), which the map
        /// queries below pair with the local key.
        /// </summary>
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


        public LearningActivityTimeBasedPrerequisiteRule()
        {
        }

        /// <summary>
        /// Writes the backing fields directly instead of going through the setters, so a newly
        /// built rule starts with IsDirty false.
        /// </summary>
        public LearningActivityTimeBasedPrerequisiteRule(int NewTargetLearningActivityID, bool NewWaitOnAllPrerequisites, int NewTotalEngagementTimeRequiredInMinutes, int NewMainSystemID)
        {
            this.m_targetLearningActivityID = NewTargetLearningActivityID;
            this.m_waitOnAllPrerequisites = NewWaitOnAllPrerequisites;
            this.m_totalEngagementTimeRequiredInMinutes = NewTotalEngagementTimeRequiredInMinutes;
            this.m_mainSystemID = NewMainSystemID;
        }

        /// <summary>
        /// JObject.Parse throws on malformed text; the parsed object is then handled by the
        /// overload below.
        /// </summary>
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToActivityIDMap)
        {
            JObject JSONObject = JObject.Parse(aJSONString);

            return UpdateDataFromJSONString(JSONObject, aMainSystemIDToActivityIDMap);
        }
        /// <summary>
        /// Assigns through the setters, so only fields whose value differs become dirty.
        /// </summary>
        public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToActivityIDMap)
        {
            JObject JSONObject = aJSONObject;

            // The JSON carries the target's id from the other system, and the dictionary indexer
            // throws KeyNotFoundException if that id is absent. For example, JSON 42 with map {42:
            // 7} sets TargetLearningActivityID to 7.
            this.TargetLearningActivityID = aMainSystemIDToActivityIDMap[JSONObject.Value<int>("TargetLearningActivityID")];
            this.TotalEngagementTimeRequiredInMinutes = JSONObject.Value<int>("TotalEngagementTimeRequiredInMinutes");
            this.WaitOnAllPrerequisites = JSONObject.Value<bool>("WaitOnAllPrerequisites");

            // The incoming rule's own id is stored as MainSystemID; the local primary key is left
            // as the database assigned it.
            this.MainSystemID = JSONObject.Value<int>("LearningActivityTimeBasedPrerequisiteRuleID");

            // Returns true whenever it gets this far; parse or lookup failures leave the method as
            // exceptions instead.
            return true;
        }


        public override int PrimaryKey
        {
            get
            {
                return this.LearningActivityTimeBasedPrerequisiteRuleID;
            }
        }
        /// <summary>
        /// True once any of the four tracked fields has changed since construction or the last
        /// UnsetDirtyFlag.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return this.m_targetLearningActivityIDIsDirty ||
                    this.m_waitOnAllPrerequisitesIsDirty ||
                    this.m_totalEngagementTimeRequiredInMinutesIsDirty ||
                    this.m_mainSystemIDIsDirty;
            }
        }

        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        /// <summary>
        /// Clears all four flags together. Afterwards every field can again be overwritten by
        /// HandleObjectChanged.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            this.m_targetLearningActivityIDIsDirty = false;
            this.m_waitOnAllPrerequisitesIsDirty = false;
            this.m_totalEngagementTimeRequiredInMinutesIsDirty = false;
            this.m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Merges a change from another instance: only fields this object has not edited are
        /// overwritten, so local unsaved edits win. It writes the backing fields directly, so the
        /// merge itself raises no flags.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            LearningActivityTimeBasedPrerequisiteRule senderAsThisClass = sender as LearningActivityTimeBasedPrerequisiteRule;

            // A change raised by this same object has nothing new to copy.
            if (this == senderAsThisClass) { return; }

            if (!m_targetLearningActivityIDIsDirty) { this.m_targetLearningActivityID = senderAsThisClass.TargetLearningActivityID; }
            if (!m_waitOnAllPrerequisitesIsDirty) { this.m_waitOnAllPrerequisites = senderAsThisClass.WaitOnAllPrerequisites; }
            if (!m_totalEngagementTimeRequiredInMinutesIsDirty) { this.m_totalEngagementTimeRequiredInMinutes = senderAsThisClass.TotalEngagementTimeRequiredInMinutes; }
            if (!m_mainSystemIDIsDirty) { this.m_mainSystemID = senderAsThisClass.MainSystemID; }
        }


        /// <summary>
        /// Adds nothing to base.Save and returns its result unchanged.
        /// </summary>
        public override int Save()
        {
            return base.Save();
        }

        /// <summary>
        /// The new modifier hides the base's static SaveAll so callers can pass a typed list, which
        /// is forwarded as is.
        /// </summary>
        public new static void SaveAll(List<LearningActivityTimeBasedPrerequisiteRule> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }


        /// <summary>
        /// Loads the whole table while holding Repository.Locker; Select(i =&gt; i) passes each row
        /// through unchanged before ToList.
        /// </summary>
        public static List<LearningActivityTimeBasedPrerequisiteRule> GetAllLearningActivityTimeBasedPrerequisiteRules()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<LearningActivityTimeBasedPrerequisiteRule>().Select(i => i).ToList();
            }
        }
        public static LearningActivityTimeBasedPrerequisiteRule GetLearningActivityTimeBasedPrerequisiteRuleByLearningActivityTimeBasedPrerequisiteRuleID(int LearningActivityTimeBasedPrerequisiteRuleID)
        {
            lock (Repository.Locker)
            {
                // The id is an int, so it formats as a bare number, for example 12 gives "... =
                // 12". GetFirst... takes the same lock again on this thread, which C# lock allows.
                string SQLString = string.Format("select * from tblLearningActivityTimeBasedPrerequisiteRule where pkLearningActivityTimeBasedPrerequisiteRuleID = {0}", LearningActivityTimeBasedPrerequisiteRuleID);

                return GetFirstLearningActivityTimeBasedPrerequisiteRuleBySQL(SQLString);
            }
        }
        public static List<LearningActivityTimeBasedPrerequisiteRule> GetLearningActivityTimeBasedPrerequisiteRulesByLearningActivityTimeBasedPrerequisiteRuleIDs(List<int> LearningActivityTimeBasedPrerequisiteRuleIDs)
        {
            // A null or empty list returns a new empty list and runs no query.
            if (LearningActivityTimeBasedPrerequisiteRuleIDs == null || LearningActivityTimeBasedPrerequisiteRuleIDs.Count == 0) { return new List<LearningActivityTimeBasedPrerequisiteRule>(); }

            // For example, ids [3, 5, 8] produce "in (3,5,8)".
            string SQLString = string.Format("select * from tblLearningActivityTimeBasedPrerequisiteRule where pkLearningActivityTimeBasedPrerequisiteRuleID in ({0})", string.Join(",", LearningActivityTimeBasedPrerequisiteRuleIDs.ToArray()));

            return GetLearningActivityTimeBasedPrerequisiteRulesBySQL(SQLString);
        }
        /// <summary>
        /// Keys are local primary keys and values are MainSystemID; the next method returns the
        /// same pairs the other way round. Both run through the SQL helper, not Repository.Locker.
        /// </summary>
        public static Dictionary<int, int> GetLearningActivityTimeBasedPrerequisiteRuleIDToMainSystemIDMap()
        {
            string SQLString = string.Format("SELECT pkLearningActivityTimeBasedPrerequisiteRuleID, MainSystemID FROM tblLearningActivityTimeBasedPrerequisiteRule");

            return SQL.ExecuteIntIntDictionary(SQLString);
        }
        public static Dictionary<int, int> GetMainSystemIDToLearningActivityTimeBasedPrerequisiteRuleIDMap()
        {
            string SQLString = string.Format("SELECT MainSystemID, pkLearningActivityTimeBasedPrerequisiteRuleID FROM tblLearningActivityTimeBasedPrerequisiteRule");

            return SQL.ExecuteIntIntDictionary(SQLString);
        }
        /// <summary>
        /// The other row queries funnel through here. It holds Repository.Locker until the results
        /// have been copied into a list.
        /// </summary>
        public static List<LearningActivityTimeBasedPrerequisiteRule> GetLearningActivityTimeBasedPrerequisiteRulesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityTimeBasedPrerequisiteRule>(sql).ToList();
            }
        }
        /// <summary>
        /// Returns null when the query finds no row, otherwise the first row in the order the query
        /// returns them.
        /// </summary>
        public static LearningActivityTimeBasedPrerequisiteRule GetFirstLearningActivityTimeBasedPrerequisiteRuleBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<LearningActivityTimeBasedPrerequisiteRule> List = GetLearningActivityTimeBasedPrerequisiteRulesBySQL(sql);

                if (List == null || List.Count == 0) { return null; }

                return List[0];
            }
        }
        public static void DeleteLearningActivityTimeBasedPrerequisiteRuleByLearningActivityTimeBasedPrerequisiteRuleIDList(List<int> aLearningActivityTimeBasedPrerequisiteRuleIDList)
        {
            // Removes every listed primary key in one statement, with the ids comma-joined as in
            // the IN queries above.
            string SQLString = string.Format("DELETE FROM tblLearningActivityTimeBasedPrerequisiteRule WHERE pkLearningActivityTimeBasedPrerequisiteRuleID IN({0})", string.Join(",", aLearningActivityTimeBasedPrerequisiteRuleIDList));

            SQL.ExecuteNonQuery(SQLString);
        }

        /// <summary>
        /// Returns every rule whose target is the given learning activity, as a list that may be
        /// empty.
        /// </summary>
        public static List<LearningActivityTimeBasedPrerequisiteRule> GetLearningActivityTimeBasedPrerequisiteRulesByTargetLearningActivityID(int TargetLearningActivityID)
        {
            string SQLString = "select * from tblLearningActivityTimeBasedPrerequisiteRule where fkTargetLearningActivityID = " + TargetLearningActivityID.ToString();

            return GetLearningActivityTimeBasedPrerequisiteRulesBySQL(SQLString);
        }
    }
}
