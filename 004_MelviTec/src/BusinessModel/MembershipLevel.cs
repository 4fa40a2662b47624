/*
 * Maps rows of tblMembershipLevel, each a level name plus a MainSystemID, to objects with
 * per-column dirty tracking and static query helpers. Setters raise a column's flag only when its
 * value changes, IsDirty ORs the two flags, and UnsetDirtyFlag clears them. HandleObjectChanged
 * copies another instance's values into the columns this one has not changed. Reads through
 * Repository.Instance take Repository.Locker.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;

namespace MelviTec.BusinessModel
{
    [SQLite.Table("tblMembershipLevel")]
    public class MembershipLevel : DbModelBase
    {

        /// <summary>
        /// Static, so every MembershipLevel shares one tracker, which ModelChangeManager returns to
        /// the base class.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        private string m_levelName;
        private bool m_levelNameIsDirty;

        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;


        /// <summary>
        /// Runs the same query as GetMainSystemIDToMembershipLevelIDMap, so both return a map from
        /// MainSystemID to local key.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemToMembershipLevelIDMap()
        {
            string query = "SELECT MainSystemID, pkMembershipLevelID FROM tblMembershipLevel";
            return SQL.ExecuteIntIntDictionary(query);
        }

        #region Properties

        /// <summary>
        /// Local auto-increment key; no constructor sets it, and with no dirty flag it never
        /// affects IsDirty.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.Column(("pkMembershipLevelID"))]
        public int MembershipLevelID { get; set; }

        public string LevelName
        {
            get { return m_levelName; }
            set
            {
                // Only a different string marks the column dirty; assigning an equal value leaves
                // IsDirty as it was.
                if (m_levelName != value)
                {
                    m_levelName = value;
                    m_levelNameIsDirty = true;
                }
            }
        }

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

        #endregion

        public MembershipLevel()
        {
        }

        /// <summary>
        /// Assigns the backing fields directly, so the new object starts with IsDirty false and key
        /// 0.
        /// </summary>
        public MembershipLevel
        (
        string NewLevelName, 
        int NewMainSystemID)
        {
            m_levelName = NewLevelName;
            m_mainSystemID = NewMainSystemID;
        }

        public override int PrimaryKey
        {
            get { return MembershipLevelID; }
        }

        public override bool IsDirty
        {
            get
            {
                return
                    m_levelNameIsDirty ||
                    m_mainSystemIDIsDirty;
            }
        }

        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        protected override void UnsetDirtyFlag()
        {
            m_levelNameIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Columns changed on this instance keep their value, and the rest take the sender's. The
        /// values are written to the fields, so the merge raises no flag. When the sender is this
        /// object, the method returns at once.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            MembershipLevel MembershipLevelModel = sender as MembershipLevel;

            if (this == MembershipLevelModel)
            {
                return;
            }

            if (!m_levelNameIsDirty) { m_levelName = MembershipLevelModel.LevelName; }
            if (!m_mainSystemIDIsDirty) { m_mainSystemID = MembershipLevelModel.MainSystemID; }
        }

        public override int Save()
        {
            return (base.Save());
        }

        public static void SaveAll(List<MembershipLevel> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<MembershipLevel> GetAllMembershipLevels()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<MembershipLevel>().Select(i => i).ToList();
            }
        }

        public static MembershipLevel GetMembershipLevelByMembershipLevelID(int MembershipLevelID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblMembershipLevel where pkMembershipLevelID = {0}", MembershipLevelID);

                return GetFirstMembershipLevelBySQL(sql);
            }
        }

        /// <summary>
        /// Null or empty input returns an empty list without a query; [2, 6] becomes in (2,6).
        /// </summary>
        public static List<MembershipLevel> GetMembershipLevelsByMembershipLevelIDs(List<int> MembershipLevelIDs)
        {
            if (MembershipLevelIDs == null || MembershipLevelIDs.Count == 0) { return new List<MembershipLevel>(); }

            string sql = string.Format("select * from tblMembershipLevel where pkMembershipLevelID in ({0})", string.Join(",", MembershipLevelIDs.ToArray()));

            return GetMembershipLevelsBySQL(sql);
        }

        public static Dictionary<int, int> GetMembershipLevelIDToMainSystemIDMap()
        {
            string query = "SELECT pkMembershipLevelID, MainSystemID FROM tblMembershipLevel";
            return SQL.ExecuteIntIntDictionary(query);
        }

        public static Dictionary<int, int> GetMainSystemIDToMembershipLevelIDMap()
        {
            string query = "SELECT MainSystemID, pkMembershipLevelID FROM tblMembershipLevel";
            return SQL.ExecuteIntIntDictionary(query);
        }

        public static List<MembershipLevel> GetMembershipLevelsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<MembershipLevel>(sql).ToList();
            }
        }

        /// <summary>
        /// Returns the first row, or null when the query returns none; the inner call takes the
        /// same lock again on the same thread, which C# allows.
        /// </summary>
        public static MembershipLevel GetFirstMembershipLevelBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var results = GetMembershipLevelsBySQL(sql);

                if (results == null || results.Count == 0)
                {
                    return null;
                }

                return results[0];
            }
        }

        /// <summary>
        /// Deletes every listed key with one IN statement built from the joined IDs.
        /// </summary>
        public static void DeleteMembershipLevelByMembershipLevelIDList(List<int> aMembershipLevelIDList)
        {
            string sql = string.Format("DELETE FROM tblMembershipLevel WHERE pkMembershipLevelID IN({0})", string.Join(",", aMembershipLevelIDList));

            SQL.ExecuteNonQuery(sql);
        }

    }
}
