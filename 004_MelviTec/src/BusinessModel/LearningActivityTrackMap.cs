/*
 * Maps rows of tblLearningActivityTrackMap, each linking a learning activity to a track with a
 * display order, to objects that record edits field by field, plus static helpers that read,
 * key-map and delete rows. Setters raise a per-field dirty flag only when the value really
 * changes, and IsDirty and UnsetDirtyFlag read and clear those flags for DbModelBase. Instances
 * share one static ModelChangeTracker, and HandleObjectChanged folds another instance's values
 * into fields not edited locally. Row lookups by id or foreign key go through
 * GetLearningActivityTrackMapsBySQL, which holds Repository.Locker while it queries.
 */
namespace MelviTec.BusinessModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SQLite;

    [Table("tblLearningActivityTrackMap")]
    public class LearningActivityTrackMap : DbModelBase
    {
        /// <summary>
        /// Static, so every track-map instance reports the same tracker through ModelChangeManager.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        /// <summary>
        /// Each value field is paired with a flag that its setter raises and that UnsetDirtyFlag
        /// clears.
        /// </summary>
        private int m_learningActivityID;
        private bool m_learningActivityIDIsDirty;
        private int m_learningActivityTrackID;
        private bool m_learningActivityTrackIDIsDirty;
        private int m_displayOrder;
        private bool m_displayOrderIsDirty;
        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;


        /// <summary>
        /// The key has no dirty flag and is not part of IsDirty.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkLearningActivityTrackMapID")]
        public int LearningActivityTrackMapID { get; set; }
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
        [Column("fkLearningActivityTrackID")]
        public int LearningActivityTrackID
        { 
            get { return m_learningActivityTrackID; }
            // A flag is raised only when the new id differs from the stored one.
            set
            {
                if (m_learningActivityTrackID != value)
                {
                    m_learningActivityTrackID = value;
                    m_learningActivityTrackIDIsDirty = true;
                }
            }
        }
        /// <summary>
        /// Stored under its property name, since no Column attribute renames it.
        /// </summary>
        public int DisplayOrder
        { 
            get { return m_displayOrder; }
            set
            {
                if (m_displayOrder != value)
                {
                    m_displayOrder = value;
                    m_displayOrderIsDirty = true;
                }
            }
        }
        /// <summary>
        /// Holds the other system's id for this link; the two map queries pair it with the local
        /// key.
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


        public LearningActivityTrackMap()
        {
        }

        /// <summary>
        /// Fills the backing fields without the setters, so the new object is not dirty.
        /// </summary>
        public LearningActivityTrackMap(int NewLearningActivityID, int NewLearningActivityTrackID, int NewDisplayOrder, int NewMainSystemID)
        {
            this.m_learningActivityID = NewLearningActivityID;
            this.m_learningActivityTrackID = NewLearningActivityTrackID;
            this.m_displayOrder = NewDisplayOrder;
            this.m_mainSystemID = NewMainSystemID;
        }


        public override int PrimaryKey
        {
            get
            {
                return this.LearningActivityTrackMapID;
            }
        }
        /// <summary>
        /// True if the activity, track, display order or MainSystemID has changed since
        /// construction or the last UnsetDirtyFlag.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return this.m_learningActivityIDIsDirty ||
                    this.m_learningActivityTrackIDIsDirty ||
                    this.m_displayOrderIsDirty ||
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
        /// Resets all four flags in one step, so a later merge can overwrite any field.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            this.m_learningActivityIDIsDirty = false;
            this.m_learningActivityTrackIDIsDirty = false;
            this.m_displayOrderIsDirty = false;
            this.m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Copies another instance's values only into fields this object has left unedited, keeping
        /// local edits. It assigns the backing fields, so no flag is raised by the merge.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            LearningActivityTrackMap senderAsThisClass = sender as LearningActivityTrackMap;

            // Nothing to merge when this object is itself the sender.
            if (this == senderAsThisClass) { return; }

            if (!m_learningActivityIDIsDirty) { this.m_learningActivityID = senderAsThisClass.LearningActivityID; }
            if (!m_learningActivityTrackIDIsDirty) { this.m_learningActivityTrackID = senderAsThisClass.LearningActivityTrackID; }
            if (!m_displayOrderIsDirty) { this.m_displayOrder = senderAsThisClass.DisplayOrder; }
            if (!m_mainSystemIDIsDirty) { this.m_mainSystemID = senderAsThisClass.MainSystemID; }
        }


        public override int Save()
        {
            return base.Save();
        }

        /// <summary>
        /// Hides the base's static SaveAll to accept a typed list and forwards it unchanged.
        /// </summary>
        public new static void SaveAll(List<LearningActivityTrackMap> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }


        /// <summary>
        /// Reads every row under Repository.Locker; the Select is an identity projection.
        /// </summary>
        public static List<LearningActivityTrackMap> GetAllLearningActivityTrackMaps()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<LearningActivityTrackMap>().Select(i => i).ToList();
            }
        }
        public static LearningActivityTrackMap GetLearningActivityTrackMapByLearningActivityTrackMapID(int LearningActivityTrackMapID)
        {
            lock (Repository.Locker)
            {
                // The lock is taken here and again inside GetFirst...; C# lock lets the same
                // thread re-enter.
                string SQLString = string.Format("select * from tblLearningActivityTrackMap where pkLearningActivityTrackMapID = {0}", LearningActivityTrackMapID);

                return GetFirstLearningActivityTrackMapBySQL(SQLString);
            }
        }
        public static List<LearningActivityTrackMap> GetLearningActivityTrackMapsByLearningActivityTrackMapIDs(List<int> LearningActivityTrackMapIDs)
        {
            // Null or empty input returns an empty list without touching the database.
            if (LearningActivityTrackMapIDs == null || LearningActivityTrackMapIDs.Count == 0) { return new List<LearningActivityTrackMap>(); }

            // For example, ids [2, 9] give "in (2,9)".
            string SQLString = string.Format("select * from tblLearningActivityTrackMap where pkLearningActivityTrackMapID in ({0})", string.Join(",", LearningActivityTrackMapIDs.ToArray()));

            return GetLearningActivityTrackMapsBySQL(SQLString);
        }
        /// <summary>
        /// Local primary key mapped to MainSystemID; the next method builds the reverse pairing
        /// from the same two columns.
        /// </summary>
        public static Dictionary<int, int> GetLearningActivityTrackMapIDToMainSystemIDMap()
        {
            string SQLString = string.Format("SELECT pkLearningActivityTrackMapID, MainSystemID FROM tblLearningActivityTrackMap");

            return SQL.ExecuteIntIntDictionary(SQLString);
        }
        public static Dictionary<int, int> GetMainSystemIDToLearningActivityTrackMapIDMap()
        {
            string SQLString = string.Format("SELECT MainSystemID, pkLearningActivityTrackMapID FROM tblLearningActivityTrackMap");

            return SQL.ExecuteIntIntDictionary(SQLString);
        }
        /// <summary>
        /// Holds Repository.Locker until the query result is copied into a list.
        /// </summary>
        public static List<LearningActivityTrackMap> GetLearningActivityTrackMapsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityTrackMap>(sql).ToList();
            }
        }
        public static LearningActivityTrackMap GetFirstLearningActivityTrackMapBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<LearningActivityTrackMap> List = GetLearningActivityTrackMapsBySQL(sql);

                // No matching row gives null; otherwise the first row returned is used.
                if (List == null || List.Count == 0) { return null; }

                return List[0];
            }
        }
        public static void DeleteLearningActivityTrackMapByLearningActivityTrackMapIDList(List<int> aLearningActivityTrackMapIDList)
        {
            // Deletes all listed keys in one statement, with the ids comma-joined.
            string SQLString = string.Format("DELETE FROM tblLearningActivityTrackMap WHERE pkLearningActivityTrackMapID IN({0})", string.Join(",", aLearningActivityTrackMapIDList));

            SQL.ExecuteNonQuery(SQLString);
        }

        /// <summary>
        /// Returns the activities placed on one track; ordering by DisplayOrder is left to the
        /// caller.
        /// </summary>
        public static List<LearningActivityTrackMap> GetLearningActivityTrackMapsByLearningActivityTrackID(int LearningActivityTrackID)
        {
            string SQLString = "select * from tblLearningActivityTrackMap where fkLearningActivityTrackID = " + LearningActivityTrackID.ToString();

            return GetLearningActivityTrackMapsBySQL(SQLString);
        }
        /// <summary>
        /// Returns every track link for one learning activity.
        /// </summary>
        public static List<LearningActivityTrackMap> GetLearningActivityTrackMapsByLearningActivityID(int LearningActivityID)
        {
            string SQLString = "select * from tblLearningActivityTrackMap where fkLearningActivityID = " + LearningActivityID.ToString();

            return GetLearningActivityTrackMapsBySQL(SQLString);
        }
    }
}
