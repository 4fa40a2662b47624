/*
 * Stores one property value of a learning activity as a row of an SQLite table, tracks which
 * fields changed since the last reset, and provides static queries, including one over a list of
 * activity ids. JSON from the main system goes through the tracked setters, with only the activity
 * reference translated by a map the caller supplies. Every instance shares one static
 * ModelChangeTracker, which it hands to DbModelBase. HandleObjectChanged copies another instance's
 * values into only the fields this one has not edited. Reads run through
 * GetLearningActivityPropertyValuesBySQL under Repository.Locker.
 */
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
 
namespace MelviTec.BusinessModel
{
    [Table("tblLearningActivityPropertyValue")]
    public class LearningActivityPropertyValue : DbModelBase
    {
        /// <summary>
        /// Each value field is paired with an IsDirty flag; its setter raises the flag only on a
        /// real change, and UnsetDirtyFlag clears all four flags.
        /// </summary>
        private int m_learningActivityID;
        private bool m_learningActivityIDIsDirty;
        private int m_learningActivityPropertyID;
        private bool m_learningActivityPropertyIDIsDirty;
        private string m_propertyValue;
        private bool m_propertyValueIsDirty;
        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        #region Constructors

        
        public LearningActivityPropertyValue()
        {
        }

        /// <summary>
        /// Assigns the backing fields directly, so a freshly built value is not dirty.
        /// </summary>
        public LearningActivityPropertyValue(int NewLearningActivityID, int NewLearningActivityPropertyID, string NewPropertyValue, int NewMainSystemID)
        {
            m_learningActivityID = NewLearningActivityID;
            m_learningActivityPropertyID = NewLearningActivityPropertyID;
            m_propertyValue = NewPropertyValue;
            m_mainSystemID = NewMainSystemID;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The auto-increment key has no dirty flag and stays out of IsDirty; it holds 0 until
        /// assigned.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("pkLearningActivityPropertyValueID")]
        public int LearningActivityPropertyValueID { get; set; }

        [Column("fkLearningActivityID")]
        public int LearningActivityID
        {
            get
            {
                return m_learningActivityID;
            }
            set
            {
                if (m_learningActivityID != value)
                {
                    m_learningActivityID = value;
                    m_learningActivityIDIsDirty = true;
                }

            }
        }

        [Column("fkLearningActivityPropertyID")]
        public int LearningActivityPropertyID
        {
            get
            {
                return m_learningActivityPropertyID;
            }
            set
            {
                if (m_learningActivityPropertyID != value)
                {
                    m_learningActivityPropertyID = value;
                    m_learningActivityPropertyIDIsDirty = true;
                }

            }
        }

        public string PropertyValue
        {
            get
            {
                return m_propertyValue;
            }
            set
            {
                // C# string != compares contents, so setting "red" over an equal "red" leaves the
                // flag unchanged, while changing null to "" counts as a change.
                if (m_propertyValue != value)
                {
                    m_propertyValue = value;
                    m_propertyValueIsDirty = true;
                }

            }
        }

        /// <summary>
        /// With no Column attribute, the column is named after the property, as the raw map queries
        /// below expect.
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
        /// Parses the text into a JObject and passes it to the overload below; malformed JSON makes
        /// JObject.Parse throw before any field is set.
        /// </summary>
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToLearningActivityIDMap)
        {
            JObject JSONObject = JObject.Parse(aJSONString);
            return UpdateDataFromJSONString(JSONObject, aMainSystemIDToLearningActivityIDMap);
        }

        /// <summary>
        /// Only LearningActivityID is translated through the map, e.g. with map {40: 7} a JSON
        /// LearningActivityID of 40 becomes 7; LearningActivityPropertyID is stored as received.
        /// The remote LearningActivityPropertyValueID becomes MainSystemID. A LearningActivityID
        /// missing from the map throws KeyNotFoundException after LearningActivityPropertyID has
        /// already been set. Because the setters are used, only changed fields turn dirty, and the
        /// method returns true whenever it completes.
        /// </summary>
        public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToLearningActivityIDMap)
        {
            var tObject = aJSONObject;
            LearningActivityPropertyID = tObject.Value<int>("LearningActivityPropertyID");
            LearningActivityID = aMainSystemIDToLearningActivityIDMap[tObject.Value<int>("LearningActivityID")];
            PropertyValue = tObject.Value<string>("PropertyValue");
            MainSystemID = tObject.Value<int>("LearningActivityPropertyValueID");

            return true;
        }

        #endregion

        #region DbModelBase


        /// <summary>
        /// Gives DbModelBase the auto-increment key as this record's identity.
        /// </summary>
        public override int PrimaryKey
        {
            get { return LearningActivityPropertyValueID; }
        }

        /// <summary>
        /// True once any of the four tracked fields has been changed through its setter since the
        /// last UnsetDirtyFlag.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return m_learningActivityIDIsDirty || m_learningActivityPropertyIDIsDirty || m_propertyValueIsDirty || m_mainSystemIDIsDirty;
            }
        }

        /// <summary>
        /// Returns the static tracker shared by every instance of this class.
        /// </summary>
        protected override ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
            m_learningActivityIDIsDirty = false;
            m_learningActivityPropertyIDIsDirty = false;
            m_propertyValueIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Syncs with another changed instance: fields not edited locally take the sender's values,
        /// and dirty ones keep their local edits. The direct field writes raise no dirty flags. A
        /// notification from this very object returns early.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            LearningActivityPropertyValue learningActivityPropertyValueSender = sender as LearningActivityPropertyValue;
            if (this == learningActivityPropertyValueSender)
            {
                return;
            }

            if (!m_learningActivityIDIsDirty)
            {
                m_learningActivityID = learningActivityPropertyValueSender.LearningActivityID;
            }
            if (!m_learningActivityPropertyIDIsDirty)
            {
                m_learningActivityPropertyID = learningActivityPropertyValueSender.LearningActivityPropertyID;
            }
            if (!m_propertyValueIsDirty)
            {
                m_propertyValue = learningActivityPropertyValueSender.PropertyValue;
            }
            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = learningActivityPropertyValueSender.MainSystemID;
            }
        }

        /// <summary>
        /// Passes straight through to DbModelBase.Save.
        /// </summary>
        public override int Save()
        {
            return base.Save();
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Static, so one tracker serves all LearningActivityPropertyValue objects.
        /// </summary>
        static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        public static void SaveAll(List<LearningActivityPropertyValue> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        /// <summary>
        /// Reads the whole table while holding the repository lock.
        /// </summary>
        public static List<LearningActivityPropertyValue> GetAllLearningActivityPropertyValues()
        {
            lock (Repository.Locker)
            {
                return (Repository.Instance.Table<LearningActivityPropertyValue>().Select(i => i).ToList());
            }
        }

        /// <summary>
        /// Returns the row with the given key, or null; the inner helpers take the same lock again
        /// on this thread, which C# locks allow.
        /// </summary>
        public static LearningActivityPropertyValue GetLearningActivityPropertyValueByLearningActivityPropertyValueID(int LearningActivityPropertyValueID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblLearningActivityPropertyValue where pkLearningActivityPropertyValueID = {0}", LearningActivityPropertyValueID);
                var obj = GetFirstLearningActivityPropertyValueBySQL(sql);
                return obj;
            }
        }
        /// <summary>
        /// Null or empty input returns an empty list without a query; otherwise e.g. [4, 9] becomes
        /// "in (4,9)".
        /// </summary>
        public static List<LearningActivityPropertyValue> GetLearningActivityPropertyValuesByLearningActivityPropertyValueIDs(List<int> LearningActivityPropertyValueIDs)
        {
            if (LearningActivityPropertyValueIDs == null || LearningActivityPropertyValueIDs.Count == 0)
                return new List<LearningActivityPropertyValue>();

            string sql = string.Format("select * from tblLearningActivityPropertyValue where pkLearningActivityPropertyValueID in ({0})", string.Join(",", LearningActivityPropertyValueIDs.ToArray()));
            var lstObj = GetLearningActivityPropertyValuesBySQL(sql);
            return lstObj;
        }
        /// <summary>
        /// This map and the next select the same two columns in opposite order, without taking
        /// Repository.Locker here.
        /// </summary>
        public static Dictionary<int, int> GetLearningActivityPropertyValueIDToMainSystemIDMap()
        {
            string aSQL = "SELECT pkLearningActivityPropertyValueID, MainSystemID FROM tblLearningActivityPropertyValue";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }
        public static Dictionary<int, int> GetMainSystemIDToLearningActivityPropertyValueIDMap()
        {
            string aSQL = "SELECT MainSystemID, pkLearningActivityPropertyValueID FROM tblLearningActivityPropertyValue";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }
        public static List<LearningActivityPropertyValue> GetLearningActivityPropertyValuesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityPropertyValue>(sql).ToList();
            }
        }
        /// <summary>
        /// Returns the first row of the result, or null when it is empty; no ordering is added
        /// here.
        /// </summary>
        public static LearningActivityPropertyValue GetFirstLearningActivityPropertyValueBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var objList = GetLearningActivityPropertyValuesBySQL(sql);
                if (objList == null || objList.Count == 0)
                {
                    return null;
                }
                return objList[0];
            }
        }

        /// <summary>
        /// Deletes the rows whose keys are listed, e.g. [2, 5] gives "IN(2,5)", and takes no
        /// repository lock here.
        /// </summary>
        public static void DeleteLearningActivityPropertyValueByLearningActivityPropertyValueIDList(List<int> aLearningActivityPropertyValueIDList)
        {
            string tSQL = string.Format("DELETE FROM tblLearningActivityPropertyValue WHERE pkLearningActivityPropertyValueID IN({0})", string.Join(",", aLearningActivityPropertyValueIDList));
            SQL.ExecuteNonQuery(tSQL);
        }
        /// <summary>
        /// Returns every value row for one property; the next method filters by activity instead.
        /// </summary>
        public static List<LearningActivityPropertyValue> GetLearningActivityPropertyValuesByLearningActivityPropertyID(int LearningActivityPropertyID)
        {
            string sql = "select * from tblLearningActivityPropertyValue where fkLearningActivityPropertyID = "+LearningActivityPropertyID.ToString();
            var objList = GetLearningActivityPropertyValuesBySQL(sql);
            return objList; 
        }
        public static List<LearningActivityPropertyValue> GetLearningActivityPropertyValuesByLearningActivityID(int LearningActivityID)
        {
            string sql = "select * from tblLearningActivityPropertyValue where fkLearningActivityID = "+LearningActivityID.ToString();
            var objList = GetLearningActivityPropertyValuesBySQL(sql);
            return objList; 
        }
        /// <summary>
        /// Returns values for several activities in one query, e.g. [1, 2] gives "IN(1,2)"; the
        /// lock is taken inside GetLearningActivityPropertyValuesBySQL.
        /// </summary>
        public static List<LearningActivityPropertyValue> GetLearningActivityPropertyValuesByLearningActivityIDList(List<int> aLearningActivityIDList)
        {
            string sql = "SELECT * FROM tblLearningActivityPropertyValue WHERE fkLearningActivityID IN(" + String.Join(",", aLearningActivityIDList) + ")";
            return GetLearningActivityPropertyValuesBySQL(sql);
        }
        #endregion
    }
}
