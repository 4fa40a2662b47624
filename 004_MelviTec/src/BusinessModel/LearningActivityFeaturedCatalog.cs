/*
 * Maps one row of tblLearningActivityFeaturedCatalog, which pairs a user with a learning activity
 * at a Sequence position, to an object whose setters track per-field dirty flags. A pair key built
 * from the user and activity IDs gives a single string to identify a pairing, and static lookups
 * run SQL text on Repository.Instance under Repository.Locker. IsDirty, UnsetDirtyFlag and
 * HandleObjectChanged share the flags, and saving is passed to DbModelBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using SQLite;
using Newtonsoft.Json;


namespace MelviTec.BusinessModel
{
    [Table("tblLearningActivityFeaturedCatalog")]
    public partial class LearningActivityFeaturedCatalog : DbModelBase
    {
        /// <summary>
        /// Static, so one tracker serves every instance of this class through ModelChangeManager.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        /// <summary>
        /// Auto-property with no dirty flag; it is the key DbModelBase sees through PrimaryKey and
        /// is not part of IsDirty.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkLearningActivityFeaturedCatalogID")]
        public int LearningActivityFeaturedCatalogID { get; set; }

        /// <summary>
        /// Backing field and flag pair; the setter below sets the flag only when the value changes.
        /// </summary>
        private int m_learningActivityID;
        private bool m_learningActivityIDIsDirty;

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

        private int m_userID;
        private bool m_userIDIsDirty;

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

        /// <summary>
        /// Has no Column attribute, so its column name is the property name.
        /// </summary>
        private int m_sequence;
        private bool m_sequenceIsDirty;

        public int Sequence
        {
            get { return m_sequence; }
            set 
            {
                if (m_sequence != value)
                {
                    m_sequence = value;
                    m_sequenceIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Joins the two IDs with an underscore: user 12 and activity 345 give "12_345", and the
        /// separator keeps (1, 23) as "1_23" apart from (12, 3) as "12_3".
        /// </summary>
        public static string GenerateUniqueLearningActivityFeaturedCatalogPairKey(int aUserID, int aLearningActivityID)
        {
            return $"{aUserID}_{aLearningActivityID}";
        }

        /// <summary>
        /// Computed on each read from the current UserID and LearningActivityID, so it follows any
        /// later change to either.
        /// </summary>
        public string UniqueLearningActivityFeaturedCatalogPairKey
        {
            get
            {
                return LearningActivityFeaturedCatalog.GenerateUniqueLearningActivityFeaturedCatalogPairKey(this.UserID,
                                                                                                         this.LearningActivityID);
            }
        }

        public LearningActivityFeaturedCatalog() {}

        /// <summary>
        /// Sets the backing fields directly, so a new object starts with IsDirty false.
        /// </summary>
        public LearningActivityFeaturedCatalog(Int32 NewLearningActivityID, Int32 NewUserID, Int32 NewSequence)
        {
            m_learningActivityID = NewLearningActivityID;
            m_userID = NewUserID;
            m_sequence = NewSequence;
        }

        public override int PrimaryKey
        {
            get { return LearningActivityFeaturedCatalogID; }
        }

        /// <summary>
        /// True when any of the three flagged fields changed since the flags were last cleared.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return
                    m_learningActivityIDIsDirty ||
                    m_userIDIsDirty ||
                    m_sequenceIsDirty ||
                    false;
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
        /// Clears all three flags, so IsDirty reads false until a setter changes a value again.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_learningActivityIDIsDirty = false;
            m_userIDIsDirty = false;
            m_sequenceIsDirty = false;
            
        }

        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var modelObjectSent = sender as BusinessModel.LearningActivityFeaturedCatalog;
            // Skips merging when the sender is this same instance.
            if (this == modelObjectSent)
                return;

            // Only fields without unsaved local edits take the sender's values, and the copy
            // leaves their flags clear.
            if (!m_learningActivityIDIsDirty)
                m_learningActivityID = modelObjectSent.LearningActivityID;

            if (!m_userIDIsDirty)
                m_userID = modelObjectSent.UserID;

            if (!m_sequenceIsDirty)
                m_sequence = modelObjectSent.Sequence;

        }

        /// <summary>
        /// Returns the result of DbModelBase.Save unchanged.
        /// </summary>
        public override int Save()
        {

          return base.Save();
        }

        /// <summary>
        /// Typed wrapper over DbModelBase.SaveAll.
        /// </summary>
        public static void SaveAll(List<LearningActivityFeaturedCatalog> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<BusinessModel.LearningActivityFeaturedCatalog> GetAllLearningActivityFeaturedCatalogs()
        {
            lock (Repository.Locker)
            {
                // ToList reads the table inside the lock, because the query is only run when it is
                // enumerated.
                return (from i in Repository.Instance.Table<LearningActivityFeaturedCatalog>() select i).ToList();
            }
        }

        public static BusinessModel.LearningActivityFeaturedCatalog GetLearningActivityFeaturedCatalogByLearningActivityFeaturedCatalogID(int LearningActivityFeaturedCatalogID)
        {
            lock (Repository.Locker)
            {
                var sql = string.Format(@"select * from tblLearningActivityFeaturedCatalog where pkLearningActivityFeaturedCatalogID = {0}", LearningActivityFeaturedCatalogID);
                return LearningActivityFeaturedCatalog.GetFirstLearningActivityFeaturedCatalogBySQL(sql);
            }
        }

        public static List<BusinessModel.LearningActivityFeaturedCatalog> GetLearningActivityFeaturedCatalogsByLearningActivityFeaturedCatalogIDs(List<int> LearningActivityFeaturedCatalogIDs)
        {
            // A null or empty ID list short-circuits to an empty result with no query.
            if (LearningActivityFeaturedCatalogIDs == null || LearningActivityFeaturedCatalogIDs.Count == 0)
            {
                return new List<LearningActivityFeaturedCatalog>();
            }

            var sql = string.Format(@"select * from tblLearningActivityFeaturedCatalog where pkLearningActivityFeaturedCatalogID in ({0})", string.Join(",", LearningActivityFeaturedCatalogIDs.ToArray()));
            return LearningActivityFeaturedCatalog.GetLearningActivityFeaturedCatalogsBySQL(sql);
        }

        public static List<BusinessModel.LearningActivityFeaturedCatalog> GetLearningActivityFeaturedCatalogsBySQL(string sql)
        {
            // All SQL-text queries of this class run here under Repository.Locker.
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityFeaturedCatalog>(sql).ToList();
            }
        }

        public static BusinessModel.LearningActivityFeaturedCatalog GetFirstLearningActivityFeaturedCatalogBySQL(string sql)
        {
            // Re-enters the same lock as GetLearningActivityFeaturedCatalogsBySQL, which is
            // allowed on the same thread.
            lock (Repository.Locker)
            {
                var list = GetLearningActivityFeaturedCatalogsBySQL(sql);
                // No rows yields null.
                if (list == null || list.Count == 0)
                {
                    return null;
                }
                else
                {
                    return list[0];
                }
            }
        }

        public static void DeleteLearningActivityFeaturedCatalogByLearningActivityFeaturedCatalogIDList(List<int> aLearningActivityFeaturedCatalogIDList)
        {
            // Comma-joins the IDs into the IN list, so [5, 6] gives IN(5,6), and deletes the rows
            // without loading them.
            var sql = string.Format(@"DELETE FROM tblLearningActivityFeaturedCatalog WHERE pkLearningActivityFeaturedCatalogID IN({0})"
                , string.Join(",", aLearningActivityFeaturedCatalogIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<LearningActivityFeaturedCatalog> GetLearningActivityFeaturedCatalogsByUserID(Int32 UserID)
        {
            // Returns every featured entry for the user, in no order set by the SQL; callers
            // wanting Sequence order must sort the result.
            var sql = "select * from tblLearningActivityFeaturedCatalog where fkUserID = " + UserID.ToString();
            return GetLearningActivityFeaturedCatalogsBySQL(sql);
        }

        public static List<LearningActivityFeaturedCatalog> GetLearningActivityFeaturedCatalogsByLearningActivityID(Int32 LearningActivityID)
        {
            // Returns every user's entry for the given learning activity.
            var sql = "select * from tblLearningActivityFeaturedCatalog where fkLearningActivityID = " + LearningActivityID.ToString();
            return GetLearningActivityFeaturedCatalogsBySQL(sql);
        }


    }

}
