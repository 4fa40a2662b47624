/*
 * Maps the tblLearningActivityAccess table to an access record that links a user to a learning
 * activity and, optionally, a track, with display, access and purchase flags. Each mapped field
 * has its own dirty flag, raised only by a setter that changes the value, and IsDirty combines all
 * six. Instances share one static change tracker, and HandleObjectChanged copies fields from
 * another changed instance into this one wherever this one holds no unsaved edit. Static helpers
 * build SQL text and read rows through GetLearningActivityAccesssBySQL, which queries the
 * repository under Repository.Locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;

namespace MelviTec.BusinessModel
{
    [Table("tblLearningActivityAccess")]
    public class LearningActivityAccess : DbModelBase
    {
        #region Properties
        /// <summary>
        /// Filled in by SQLite on insert, and returned by PrimaryKey for the base class.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column ("pkLearningActivityAccessID")]
        public int LearningActivityAccessID { get; set; }

        private int m_userID;
        /// <summary>
        /// Set only when the setter receives a different value, so assigning the same UserID twice
        /// leaves IsDirty unchanged.
        /// </summary>
        private bool m_userIDIsDirty;
        [Column ("fkUserID")]
        public int UserID
        {
            get
            {
                return m_userID;
            }
            set
            {
                if (m_userID != value)
                {
                    m_userID = value;
                    m_userIDIsDirty = true;
                }
            }
        }
        
        private int m_learningActivityID;
        private bool m_learningActivityIDIsDirty;
        [Column ("fkLearningActivityID")]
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
        
        /// <summary>
        /// Nullable because an access row may belong to an activity with no track, and the pair key
        /// drops the track part when this is null.
        /// </summary>
        private int? m_learningActivityTrackID;
        private bool m_learningActivityTrackIDIsDirty;
        [Column ("fkLearningActivityTrackID")]
        public int? LearningActivityTrackID
        {
            get
            {
                return m_learningActivityTrackID;
            }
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
        /// This and the next two flags have no Column attribute, so sqlite-net maps them under
        /// their property names.
        /// </summary>
        private bool m_doShowInMyActivities;
        private bool m_doShowInMyActivitiesIsDirty;
        public bool DoShowInMyActivities
        {
            get
            {
                return m_doShowInMyActivities;
            }
            set
            {
                if (m_doShowInMyActivities != value)
                {
                    m_doShowInMyActivities = value;
                    m_doShowInMyActivitiesIsDirty = true;
                }
            }
        }

        private bool m_hasAccess;
        private bool m_hasAccessIsDirty;
        public bool HasAccess
        {
            get
            {
                return m_hasAccess;
            }
            set
            {
                if (m_hasAccess != value)
                {
                    m_hasAccess = value;
                    m_hasAccessIsDirty = true;
                }
            }
        }

        private bool m_doRequirePurchase;
        private bool m_doRequirePurchaseIsDirty;
        public bool DoRequirePurchase
        {
            get
            {
                return m_doRequirePurchase;
            }
            set
            {
                if (m_doRequirePurchase != value)
                {
                    m_doRequirePurchase = value;
                    m_doRequirePurchaseIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Builds a key from the activity ID and the optional track ID, e.g. activity 12 with track
        /// 3 gives "12_3" and activity 12 with no track gives "12".
        /// </summary>
        public static string GenerateUniqueLearningActivityAccessPairKey(int aLearningActivityID, int? aLearningTrackID)
        {
            if (aLearningTrackID != null)
            {
                return $"{aLearningActivityID}_{aLearningTrackID.Value}";
            }
            else
            {
                return $"{aLearningActivityID}";
            }
        }

        /// <summary>
        /// Computed from the current field values on each read and not stored, so it changes as
        /// soon as either ID is set.
        /// </summary>
        public string UniqueLearningActivityAccessPairKey => GenerateUniqueLearningActivityAccessPairKey(LearningActivityID, LearningActivityTrackID);

        /// <summary>
        /// Both IDs are formatted into the SQL text, and the query runs through
        /// GetLearningActivityAccesssBySQL under the repository lock.
        /// </summary>
        public static List<LearningActivityAccess> GetLearningActivityAccessListByUserIDAndLearningActivityID(int aUserID, int aLearningActivityID)
        {
            string sql = $@"SELECT tblLearningActivityAccess.* FROM tblLearningActivityAccess 
WHERE tblLearningActivityAccess.fkUserID = {aUserID} AND tblLearningActivityAccess.fkLearningActivityID = {aLearningActivityID}";

            return GetLearningActivityAccesssBySQL(sql);
        }
        
        /// <summary>
        /// The activity IDs are joined with commas into the IN clause, e.g. [4, 7] gives "IN
        /// (4,7)".
        /// </summary>
        public static List<LearningActivityAccess> GetLearningActivityAccessListByUserIDAndLearningActivityIDList(int aUserID, IEnumerable<int> aLearningActivityIDList)
        {
            string sql = $@"SELECT tblLearningActivityAccess.* FROM tblLearningActivityAccess 
WHERE tblLearningActivityAccess.fkUserID = {aUserID} AND tblLearningActivityAccess.fkLearningActivityID IN ({String.Join(",",aLearningActivityIDList)})";

            return GetLearningActivityAccesssBySQL(sql);
        }

        #endregion

        #region Ctors
        public LearningActivityAccess() 
        { 
        }

        /// <summary>
        /// Writes the backing fields directly and skips the setters, so no dirty flag is raised and
        /// IsDirty reads false on a new object.
        /// </summary>
        public LearningActivityAccess(int NewUserID, int NewLearningActivityID, int? NewLearningActivityTrackID, bool NewDoShowInMyActivities, bool NewHasAccess, bool NewDoRequirePurchase)
        {
            m_userID = NewUserID;
            m_learningActivityID = NewLearningActivityID;
            m_learningActivityTrackID = NewLearningActivityTrackID;
            m_doShowInMyActivities = NewDoShowInMyActivities;
            m_hasAccess = NewHasAccess;
            m_doRequirePurchase = NewDoRequirePurchase;
        }
        #endregion

        #region DbModelBase
        
        public override int PrimaryKey
        {
            get
            {
                return LearningActivityAccessID;
            }
        }

        /// <summary>
        /// True once any mapped property has been changed through its setter since the flags were
        /// last cleared.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return m_userIDIsDirty || m_learningActivityIDIsDirty || m_learningActivityTrackIDIsDirty || m_doShowInMyActivitiesIsDirty || m_hasAccessIsDirty || m_doRequirePurchaseIsDirty;
            }
        }

        /// <summary>
        /// Static, so every LearningActivityAccess instance returns this one tracker from
        /// ModelChangeManager.
        /// </summary>
        static private ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        /// <summary>
        /// Clears all six flags together, so IsDirty reads false again until a setter changes a
        /// value.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_userIDIsDirty = false;
            m_learningActivityIDIsDirty = false;
            m_learningActivityTrackIDIsDirty = false;
            m_doShowInMyActivitiesIsDirty = false;
            m_hasAccessIsDirty = false;
            m_doRequirePurchaseIsDirty = false;
        }

        /// <summary>
        /// Another instance of this type has changed, so its values are copied into this one, but a
        /// field whose flag shows a local edit keeps that edit.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            LearningActivityAccess obj = sender as LearningActivityAccess;
            // Returns early when the change came from this instance, whose fields already hold the
            // new values.
            if (this == obj)
                return;

            // The copy writes the backing field and skips the setter, so no dirty flag is raised
            // here.
            if (!m_userIDIsDirty)
                m_userID = obj.UserID;
            if (!m_learningActivityIDIsDirty)
                m_learningActivityID = obj.LearningActivityID;
            if (!m_learningActivityTrackIDIsDirty)
                m_learningActivityTrackID = obj.LearningActivityTrackID;
            if (!m_doShowInMyActivitiesIsDirty)
                m_doShowInMyActivities = obj.DoShowInMyActivities;
            if (!m_hasAccessIsDirty)
                m_hasAccess = obj.HasAccess;
            if (!m_doRequirePurchaseIsDirty)
                m_doRequirePurchase = obj.DoRequirePurchase;
        }

        public override int Save()
        {
            return base.Save();
        }

        public static void SaveAll(List<LearningActivityAccess> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        /// <summary>
        /// Reads every row of the table under the repository lock and returns them as a new list.
        /// </summary>
        public static List<LearningActivityAccess> GetAllLearningActivityAccesss()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<LearningActivityAccess>().Select ( i => i ).ToList ();
            }
        }

        /// <summary>
        /// Returns null when no row has the given key, since GetFirstLearningActivityAccessBySQL
        /// does so on an empty result.
        /// </summary>
        public static LearningActivityAccess GetLearningActivityAccessByLearningActivityAccessID(int LearningActivityAccessID)
        {
            lock (Repository.Locker)
            {
                string sql = $"select * from tblLearningActivityAccess where pkLearningActivityAccessID = {LearningActivityAccessID}";

                var items = GetFirstLearningActivityAccessBySQL(sql);

                return items;
            }
        }

        public static List<LearningActivityAccess> GetLearningActivityAccesssByLearningActivityAccessIDs(List<int> LearningActivityAccessIDs)
        {
            // A null or empty ID list returns a new empty list and sends no query.
            if (LearningActivityAccessIDs == null || LearningActivityAccessIDs.Count == 0)
            {
                return new List<LearningActivityAccess>();
            }

            // IDs are joined with commas, e.g. [1, 2, 5] gives "in (1,2,5)".
            string sql = $"select * from tblLearningActivityAccess where pkLearningActivityAccessID in ({string.Join (",", LearningActivityAccessIDs.ToArray ())})";

            var items = GetLearningActivityAccesssBySQL(sql);
            return items;
        }

        /// <summary>
        /// Every SQL-based reader in this class goes through here, and it holds Repository.Locker
        /// while the query runs and the result is copied to a list.
        /// </summary>
        public static List<LearningActivityAccess> GetLearningActivityAccesssBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var items = Repository.Instance.Query<LearningActivityAccess>(sql);
                return items.ToList();
            }
        }

        /// <summary>
        /// Takes the same lock again around the call below, which a C# lock allows on the same
        /// thread.
        /// </summary>
        public static LearningActivityAccess GetFirstLearningActivityAccessBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List <LearningActivityAccess> items = GetLearningActivityAccesssBySQL(sql);
                // Treats a null or empty result as no match and returns null; otherwise only the
                // first row is returned.
                if (items == null || items.Count == 0)
                {
                    return null;
                }

                return items[0];
            }
        }

        /// <summary>
        /// Builds a DELETE for all listed primary keys and runs it through SQL.ExecuteNonQuery,
        /// with no lock taken in this method.
        /// </summary>
        public static void DeleteLearningActivityAccessByLearningActivityAccessIDList(List<int> aLearningActivityAccessIDList)
        {
            string sql = $"DELETE FROM tblLearningActivityAccess WHERE pkLearningActivityAccessID IN({String.Join(",", aLearningActivityAccessIDList)})";
            SQL.ExecuteNonQuery(sql);
        }

        public static List<LearningActivityAccess> GetLearningActivityAccesssByLearningActivityID(int LearningActivityID)
        {
            // The ID is joined to the query by string concatenation, and every row for that
            // activity is returned, whatever its user or track.
            string sql = "select * from tblLearningActivityAccess where fkLearningActivityID = " + LearningActivityID;

            var items = GetLearningActivityAccesssBySQL(sql);
            return items;
        }

        public static List<LearningActivityAccess> GetLearningActivityAccesssByUserID(int UserID)
        {
            // Returns every access row for the user across all activities and tracks.
            string sql = "select * from tblLearningActivityAccess where fkUserID = " + UserID;

            var items = GetLearningActivityAccesssBySQL(sql);
            return items;
        }
        #endregion
    }
}
