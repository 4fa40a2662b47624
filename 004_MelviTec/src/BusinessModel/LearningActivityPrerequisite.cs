/*
 * Stores one prerequisite link between two learning activities as a row of an SQLite table, tracks
 * which fields changed since the last reset, and provides static queries over that table. Incoming
 * JSON is read through the tracked setters, with its activity references turned into local ids by
 * a map the caller supplies, so IsDirty shows exactly what the import changed. Every instance
 * shares one static ModelChangeTracker, which it hands to DbModelBase. When another instance
 * changes, HandleObjectChanged copies that instance's values into only the fields this one has not
 * edited. Most reads hold Repository.Locker, either directly or through
 * GetLearningActivityPrerequisitesBySQL.
 */
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
 
namespace MelviTec.BusinessModel
{
    [Table("tblLearningActivityPrerequisite")]
    public class LearningActivityPrerequisite : DbModelBase
    {
        /// <summary>
        /// Each value field is paired with an IsDirty flag; a setter raises the flag only when the
        /// new value differs from the stored one, and UnsetDirtyFlag clears all four flags
        /// together.
        /// </summary>
        private int m_targetLearningActivityID;
        private bool m_targetLearningActivityIDIsDirty;
        private int m_prerequisiteLearningActivityID;
        private bool m_prerequisiteLearningActivityIDIsDirty;
        private bool m_waitOnAllPrerequisites;
        private bool m_waitOnAllPrerequisitesIsDirty;
        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        #region Constructors

        
        public LearningActivityPrerequisite()
        {
        }

        /// <summary>
        /// Assigns the backing fields directly instead of going through the setters, so a newly
        /// built object reports IsDirty as false until something is changed.
        /// </summary>
        public LearningActivityPrerequisite(int NewTargetLearningActivityID, int NewPrerequisiteLearningActivityID, bool NewWaitOnAllPrerequisites, int NewMainSystemID)
        {
            m_targetLearningActivityID = NewTargetLearningActivityID;
            m_prerequisiteLearningActivityID = NewPrerequisiteLearningActivityID;
            m_waitOnAllPrerequisites = NewWaitOnAllPrerequisites;
            m_mainSystemID = NewMainSystemID;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The auto-increment key has no dirty flag, so changing it never affects IsDirty; it holds
        /// 0 until it is assigned.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("pkLearningActivityPrerequisiteID")]
        public int LearningActivityPrerequisiteID { get; set; }

        [Column("fkTargetLearningActivityID")]
        public int TargetLearningActivityID
        {
            get
            {
                return m_targetLearningActivityID;
            }
            set
            {
                // Writing the value already held leaves the flag untouched, e.g. setting 5 over 5
                // does not mark the record dirty, while setting 6 over 5 does.
                if (m_targetLearningActivityID != value)
                {
                    m_targetLearningActivityID = value;
                    m_targetLearningActivityIDIsDirty = true;
                }

            }
        }

        [Column("fkPrerequisiteLearningActivityID")]
        public int PrerequisiteLearningActivityID
        {
            get
            {
                return m_prerequisiteLearningActivityID;
            }
            set
            {
                if (m_prerequisiteLearningActivityID != value)
                {
                    m_prerequisiteLearningActivityID = value;
                    m_prerequisiteLearningActivityIDIsDirty = true;
                }

            }
        }

        public bool WaitOnAllPrerequisites
        {
            get
            {
                return m_waitOnAllPrerequisites;
            }
            set
            {
                if (m_waitOnAllPrerequisites != value)
                {
                    m_waitOnAllPrerequisites = value;
                    m_waitOnAllPrerequisitesIsDirty = true;
                }

            }
        }

        /// <summary>
        /// With no Column attribute, the column takes the property's name, which is the name the
        /// raw map queries below select as MainSystemID.
        /// </summary>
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

        /// <summary>
        /// Parses the text into a JObject and passes it to the overload below; if the JSON is
        /// malformed, JObject.Parse throws before any field is touched.
        /// </summary>
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToActivityIDMap)
        {
            JObject JSONObject = JObject.Parse(aJSONString);
            return UpdateDataFromJSONString(JSONObject, aMainSystemIDToActivityIDMap);
        }

        /// <summary>
        /// Stores the remote record's own LearningActivityPrerequisiteID as MainSystemID and
        /// translates both activity references from main-system ids to local ids through the map,
        /// e.g. with map {17: 3} a JSON PrerequisiteLearningActivityID of 17 becomes 3. A reference
        /// missing from the map makes the indexer throw KeyNotFoundException, and MainSystemID,
        /// already set by then, keeps its new value. Values pass through the setters, so only
        /// fields that actually change become dirty; the method returns true whenever it completes.
        /// </summary>
        public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToActivityIDMap)
        {
            var tObject = aJSONObject;
            MainSystemID = tObject.Value<int>("LearningActivityPrerequisiteID");
            PrerequisiteLearningActivityID = aMainSystemIDToActivityIDMap[tObject.Value<int>("PrerequisiteLearningActivityID")];
            TargetLearningActivityID = aMainSystemIDToActivityIDMap[tObject.Value<int>("TargetLearningActivityID")];
            WaitOnAllPrerequisites = tObject.Value<bool>("WaitOnAllPrerequisites");

            return true;
        }

        #endregion

        #region DbModelBase


        /// <summary>
        /// Gives DbModelBase the auto-increment key as this record's identity.
        /// </summary>
        public override int PrimaryKey
        {
            get { return LearningActivityPrerequisiteID; }
        }

        /// <summary>
        /// True once any of the four tracked fields has been changed through its setter since the
        /// last UnsetDirtyFlag; the primary key plays no part.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return m_targetLearningActivityIDIsDirty || m_prerequisiteLearningActivityIDIsDirty || m_waitOnAllPrerequisitesIsDirty || m_mainSystemIDIsDirty;
            }
        }

        /// <summary>
        /// Returns the static tracker, so every instance of this class reports to the same object.
        /// </summary>
        protected override ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
            m_targetLearningActivityIDIsDirty = false;
            m_prerequisiteLearningActivityIDIsDirty = false;
            m_waitOnAllPrerequisitesIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Brings this instance in line with another changed one: each field not edited locally
        /// takes the sender's value, while dirty fields keep their local edits. The fields are
        /// written directly, so this sync raises no dirty flags itself. A notification from this
        /// very object returns early because there is nothing to copy.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            LearningActivityPrerequisite learningActivityPrerequisiteSender = sender as LearningActivityPrerequisite;
            if (this == learningActivityPrerequisiteSender)
            {
                return;
            }

            if (!m_targetLearningActivityIDIsDirty)
            {
                m_targetLearningActivityID = learningActivityPrerequisiteSender.TargetLearningActivityID;
            }
            if (!m_prerequisiteLearningActivityIDIsDirty)
            {
                m_prerequisiteLearningActivityID = learningActivityPrerequisiteSender.PrerequisiteLearningActivityID;
            }
            if (!m_waitOnAllPrerequisitesIsDirty)
            {
                m_waitOnAllPrerequisites = learningActivityPrerequisiteSender.WaitOnAllPrerequisites;
            }
            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = learningActivityPrerequisiteSender.MainSystemID;
            }
        }

        /// <summary>
        /// Passes straight through to DbModelBase.Save and returns its result.
        /// </summary>
        public override int Save()
        {
            return base.Save();
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Static, so a single tracker is shared by all LearningActivityPrerequisite objects.
        /// </summary>
        static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        public static void SaveAll(List<LearningActivityPrerequisite> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        /// <summary>
        /// Reads every row of the table while holding the repository lock.
        /// </summary>
        public static List<LearningActivityPrerequisite> GetAllLearningActivityPrerequisites()
        {
            lock (Repository.Locker)
            {
                return (Repository.Instance.Table<LearningActivityPrerequisite>().Select(i => i).ToList());
            }
        }

        /// <summary>
        /// Returns the row with the given key, or null when none matches. The inner helper calls
        /// take the same lock again on the same thread, which C# Monitor-based locks allow.
        /// </summary>
        public static LearningActivityPrerequisite GetLearningActivityPrerequisiteByLearningActivityPrerequisiteID(int LearningActivityPrerequisiteID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblLearningActivityPrerequisite where pkLearningActivityPrerequisiteID = {0}", LearningActivityPrerequisiteID);
                var obj = GetFirstLearningActivityPrerequisiteBySQL(sql);
                return obj;
            }
        }
        /// <summary>
        /// Null or empty input returns a new empty list without querying; otherwise the ids are
        /// joined into an IN list, e.g. [4, 9] gives "in (4,9)".
        /// </summary>
        public static List<LearningActivityPrerequisite> GetLearningActivityPrerequisitesByLearningActivityPrerequisiteIDs(List<int> LearningActivityPrerequisiteIDs)
        {
            if (LearningActivityPrerequisiteIDs == null || LearningActivityPrerequisiteIDs.Count == 0)
                return new List<LearningActivityPrerequisite>();

            string sql = string.Format("select * from tblLearningActivityPrerequisite where pkLearningActivityPrerequisiteID in ({0})", string.Join(",", LearningActivityPrerequisiteIDs.ToArray()));
            var lstObj = GetLearningActivityPrerequisitesBySQL(sql);
            return lstObj;
        }
        /// <summary>
        /// This method and the next select the same two columns in opposite order; neither takes
        /// Repository.Locker here.
        /// </summary>
        public static Dictionary<int, int> GetLearningActivityPrerequisiteIDToMainSystemIDMap()
        {
            string aSQL = "SELECT pkLearningActivityPrerequisiteID, MainSystemID FROM tblLearningActivityPrerequisite";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }
        public static Dictionary<int, int> GetMainSystemIDToLearningActivityPrerequisiteIDMap()
        {
            string aSQL = "SELECT MainSystemID, pkLearningActivityPrerequisiteID FROM tblLearningActivityPrerequisite";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }
        public static List<LearningActivityPrerequisite> GetLearningActivityPrerequisitesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityPrerequisite>(sql).ToList();
            }
        }
        /// <summary>
        /// Returns the first row of the result, or null when the result is empty; this method adds
        /// no ORDER BY, so "first" is whatever order the query yields.
        /// </summary>
        public static LearningActivityPrerequisite GetFirstLearningActivityPrerequisiteBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var objList = GetLearningActivityPrerequisitesBySQL(sql);
                if (objList == null || objList.Count == 0)
                {
                    return null;
                }
                return objList[0];
            }
        }

        /// <summary>
        /// Deletes every row whose key appears in the list, e.g. [2, 5] gives "IN(2,5)", and takes
        /// no repository lock here.
        /// </summary>
        public static void DeleteLearningActivityPrerequisiteByLearningActivityPrerequisiteIDList(List<int> aLearningActivityPrerequisiteIDList)
        {
            string tSQL = string.Format("DELETE FROM tblLearningActivityPrerequisite WHERE pkLearningActivityPrerequisiteID IN({0})", string.Join(",", aLearningActivityPrerequisiteIDList));
            SQL.ExecuteNonQuery(tSQL);
        }
        /// <summary>
        /// Returns links whose prerequisite side is the given activity; the next method queries the
        /// target side the same way.
        /// </summary>
        public static List<LearningActivityPrerequisite> GetLearningActivityPrerequisitesByPrerequisiteLearningActivityID(int PrerequisiteLearningActivityID)
        {
            string sql = "select * from tblLearningActivityPrerequisite where fkPrerequisiteLearningActivityID = "+PrerequisiteLearningActivityID.ToString();
            var objList = GetLearningActivityPrerequisitesBySQL(sql);
            return objList; 
        }
        public static List<LearningActivityPrerequisite> GetLearningActivityPrerequisitesByTargetLearningActivityID(int TargetLearningActivityID)
        {
            string sql = "select * from tblLearningActivityPrerequisite where fkTargetLearningActivityID = "+TargetLearningActivityID.ToString();
            var objList = GetLearningActivityPrerequisitesBySQL(sql);
            return objList; 
        }
        #endregion
    }
}
