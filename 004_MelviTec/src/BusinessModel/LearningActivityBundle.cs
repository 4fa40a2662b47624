/*
 * Maps one row of tblLearningActivityBundle, which links a parent learning activity to a content
 * learning activity with a display order and a MainSystemID, to an object whose setters set a
 * dirty flag only when a value actually changes. Static lookups build SQL text from integer IDs
 * and run it on Repository.Instance under Repository.Locker, with single-row lookups returning the
 * first row or null. IsDirty, UnsetDirtyFlag and HandleObjectChanged all work from the same
 * per-field flags, and saving is passed to DbModelBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using SQLite;
using Newtonsoft.Json;


namespace MelviTec.BusinessModel
{
    [Table("tblLearningActivityBundle")]
    public partial class LearningActivityBundle : DbModelBase
    {
        /// <summary>
        /// Static, so one tracker serves every LearningActivityBundle instance; ModelChangeManager
        /// returns it.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        /// <summary>
        /// Auto-property without a dirty flag; it is the key DbModelBase sees through PrimaryKey
        /// and does not count toward IsDirty.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkLearningActivityBundleID")]
        public int LearningActivityBundleID { get; set; }

        /// <summary>
        /// The parent side of the link; both this and the content ID below map to columns named by
        /// their Column attributes.
        /// </summary>
        private int m_bundleParentLearningActivityID;
        private bool m_bundleParentLearningActivityIDIsDirty;

        [Column("fkBundleParentLearningActivityID")]
        public int BundleParentLearningActivityID
        {
            get { return m_bundleParentLearningActivityID; }
            set 
            {
                // Only a real change sets the flag, so assigning the same ID again leaves the
                // object clean.
                if (m_bundleParentLearningActivityID != value)
                {
                    m_bundleParentLearningActivityID = value;
                    m_bundleParentLearningActivityIDIsDirty = true;
                }
            }
        }

        private int m_bundleContentLearningActivityID;
        private bool m_bundleContentLearningActivityIDIsDirty;

        [Column("fkBundleContentLearningActivityID")]
        public int BundleContentLearningActivityID
        {
            get { return m_bundleContentLearningActivityID; }
            set 
            {
                if (m_bundleContentLearningActivityID != value)
                {
                    m_bundleContentLearningActivityID = value;
                    m_bundleContentLearningActivityIDIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Has no Column attribute, so its column name is the property name, which is why the SQL
        /// below can sort on DisplayOrder directly.
        /// </summary>
        private int m_displayOrder;
        private bool m_displayOrderIsDirty;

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
        /// Non-nullable here, unlike the nullable MainSystemID on LearningActivityAssetViewHistory.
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

      /// <summary>
      /// Sorts by DisplayOrder descending, so a bundle with order 5 comes before one with 2;
      /// GetLearningActivityBundlesByBundleParentLearningActivityID matches on the same column but
      /// has no ORDER BY.
      /// </summary>
      public static List<LearningActivityBundle> GetLearningActivityBundleByParentLearningActivityID(int aParentLearningActivityID)
      {
        var sql = string.Format(
            @"SELECT tblLearningActivityBundle.* FROM tblLearningActivityBundle WHERE tblLearningActivityBundle.fkBundleParentLearningActivityID = {0} 
            ORDER BY tblLearningActivityBundle.DisplayOrder DESC"
            , aParentLearningActivityID);
        return LearningActivityBundle.GetLearningActivityBundlesBySQL(sql);
      }

        public LearningActivityBundle() {}

        /// <summary>
        /// Writes the backing fields directly, so IsDirty is false right after construction.
        /// </summary>
        public LearningActivityBundle(Int32 NewBundleParentLearningActivityID, Int32 NewBundleContentLearningActivityID, Int32 NewDisplayOrder, Int32 NewMainSystemID)
        {
            m_bundleParentLearningActivityID = NewBundleParentLearningActivityID;
            m_bundleContentLearningActivityID = NewBundleContentLearningActivityID;
            m_displayOrder = NewDisplayOrder;
            m_mainSystemID = NewMainSystemID;
        }

        public override int PrimaryKey
        {
            get { return LearningActivityBundleID; }
        }

        /// <summary>
        /// True when any of the four flagged fields changed through its setter since the flags were
        /// last cleared.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return
                    m_bundleParentLearningActivityIDIsDirty ||
                    m_bundleContentLearningActivityIDIsDirty ||
                    m_displayOrderIsDirty ||
                    m_mainSystemIDIsDirty ||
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
        /// Resets all four flags, so IsDirty reads false until the next changing assignment.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_bundleParentLearningActivityIDIsDirty = false;
            m_bundleContentLearningActivityIDIsDirty = false;
            m_displayOrderIsDirty = false;
            m_mainSystemIDIsDirty = false;
            
        }

        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var modelObjectSent = sender as BusinessModel.LearningActivityBundle;
            // An instance never merges its own values.
            if (this == modelObjectSent)
                return;

            // Fields with unsaved local edits keep their values; the rest take the sender's values
            // without setting any flag.
            if (!m_bundleParentLearningActivityIDIsDirty)
                m_bundleParentLearningActivityID = modelObjectSent.BundleParentLearningActivityID;

            if (!m_bundleContentLearningActivityIDIsDirty)
                m_bundleContentLearningActivityID = modelObjectSent.BundleContentLearningActivityID;

            if (!m_displayOrderIsDirty)
                m_displayOrder = modelObjectSent.DisplayOrder;

            if (!m_mainSystemIDIsDirty)
                m_mainSystemID = modelObjectSent.MainSystemID;

        }

        /// <summary>
        /// Returns the result of DbModelBase.Save unchanged.
        /// </summary>
        public override int Save()
        {

          return base.Save();
        }

        /// <summary>
        /// Typed wrapper that hands the list to DbModelBase.SaveAll.
        /// </summary>
        public static void SaveAll(List<LearningActivityBundle> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<BusinessModel.LearningActivityBundle> GetAllLearningActivityBundles()
        {
            lock (Repository.Locker)
            {
                // ToList runs the query inside the lock, so the whole table is read while
                // Repository.Locker is held.
                return (from i in Repository.Instance.Table<LearningActivityBundle>() select i).ToList();
            }
        }

        public static BusinessModel.LearningActivityBundle GetLearningActivityBundleByLearningActivityBundleID(int LearningActivityBundleID)
        {
            lock (Repository.Locker)
            {
                // The ID goes into the WHERE clause, and the result is the first row or null.
                var sql = string.Format(@"select * from tblLearningActivityBundle where pkLearningActivityBundleID = {0}", LearningActivityBundleID);
                return LearningActivityBundle.GetFirstLearningActivityBundleBySQL(sql);
            }
        }

        public static List<BusinessModel.LearningActivityBundle> GetLearningActivityBundlesByLearningActivityBundleIDs(List<int> LearningActivityBundleIDs)
        {
            // A null or empty list returns an empty list without touching the database.
            if (LearningActivityBundleIDs == null || LearningActivityBundleIDs.Count == 0)
            {
                return new List<LearningActivityBundle>();
            }

            var sql = string.Format(@"select * from tblLearningActivityBundle where pkLearningActivityBundleID in ({0})", string.Join(",", LearningActivityBundleIDs.ToArray()));
            return LearningActivityBundle.GetLearningActivityBundlesBySQL(sql);
        }

        /// <summary>
        /// Local key first, MainSystemID second; the following method reverses the column order.
        /// </summary>
        public static Dictionary<int, int> GetLearningActivityBundleIDToMainSystemIDMap()
        {
            string sql = "SELECT pkLearningActivityBundleID, MainSystemID FROM tblLearningActivityBundle";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToLearningActivityBundleIDMap()
        {
            string sql = "SELECT MainSystemID, pkLearningActivityBundleID FROM tblLearningActivityBundle";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static List<BusinessModel.LearningActivityBundle> GetLearningActivityBundlesBySQL(string sql)
        {
            // Every SQL-text query in this class runs through here under Repository.Locker.
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityBundle>(sql).ToList();
            }
        }

        public static BusinessModel.LearningActivityBundle GetFirstLearningActivityBundleBySQL(string sql)
        {
            // Re-enters the lock taken inside GetLearningActivityBundlesBySQL on the same thread,
            // which C# locks allow without blocking.
            lock (Repository.Locker)
            {
                var list = GetLearningActivityBundlesBySQL(sql);
                // No rows gives null rather than an exception.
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

        public static void DeleteLearningActivityBundleByLearningActivityBundleIDList(List<int> aLearningActivityBundleIDList)
        {
            // The IDs are comma-joined, so [2, 8] gives IN(2,8), and the rows are deleted in one
            // statement without being loaded.
            var sql = string.Format(@"DELETE FROM tblLearningActivityBundle WHERE pkLearningActivityBundleID IN({0})"
                , string.Join(",", aLearningActivityBundleIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<LearningActivityBundle> GetLearningActivityBundlesByBundleContentLearningActivityID(Int32 BundleContentLearningActivityID)
        {
            // Returns every bundle whose content side is the given activity, in no order set by
            // the SQL.
            var sql = "select * from tblLearningActivityBundle where fkBundleContentLearningActivityID = " + BundleContentLearningActivityID.ToString();
            return GetLearningActivityBundlesBySQL(sql);
        }

        public static List<LearningActivityBundle> GetLearningActivityBundlesByBundleParentLearningActivityID(Int32 BundleParentLearningActivityID)
        {
            // Same filter column as GetLearningActivityBundleByParentLearningActivityID but
            // without the DisplayOrder sort.
            var sql = "select * from tblLearningActivityBundle where fkBundleParentLearningActivityID = " + BundleParentLearningActivityID.ToString();
            return GetLearningActivityBundlesBySQL(sql);
        }


    }

}
