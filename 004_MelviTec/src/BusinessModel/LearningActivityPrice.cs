/*
 * Stores the price of one learning activity for one membership level as a row of an SQLite table,
 * with per-field change tracking and static queries. Setters mark a field dirty only on a real
 * change, IsDirty combines those flags, and UnsetDirtyFlag clears them. A static
 * ModelChangeTracker shared by all instances is handed to DbModelBase. HandleObjectChanged copies
 * another instance's values into only the fields this one has not edited. Reads run through
 * GetLearningActivityPricesBySQL under Repository.Locker, including a join that selects prices by
 * a user's membership level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 
using SQLite;

namespace MelviTec.BusinessModel
{
    [Table("tblLearningActivityPrice")]
    public class LearningActivityPrice : DbModelBase
    {
        /// <summary>
        /// Each value field has a matching IsDirty flag; its setter raises the flag on a real
        /// change, and UnsetDirtyFlag clears it.
        /// </summary>
        private int m_learningActivityID;
        private bool m_learningActivityIDIsDirty;
        private int m_membershipLevelID;
        private bool m_membershipLevelIDIsDirty;
        private double m_price;
        private bool m_priceIsDirty;
        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        #region Constructors

        
        public LearningActivityPrice()
        {
        }

        /// <summary>
        /// Writes the backing fields directly, so the new object starts with IsDirty false.
        /// </summary>
        public LearningActivityPrice(int NewLearningActivityID, int NewMembershipLevelID, double NewPrice, int NewMainSystemID)
        {
            m_learningActivityID = NewLearningActivityID;
            m_membershipLevelID = NewMembershipLevelID;
            m_price = NewPrice;
            m_mainSystemID = NewMainSystemID;
        }

        #endregion

        #region Properties

        /// <summary>
        /// No dirty flag backs the key, so assigning it does not count toward IsDirty.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("pkLearningActivityPriceID")]
        public int LearningActivityPriceID { get; set; }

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

        [Column("fkMembershipLevelID")]
        public int MembershipLevelID
        {
            get
            {
                return m_membershipLevelID;
            }
            set
            {
                if (m_membershipLevelID != value)
                {
                    m_membershipLevelID = value;
                    m_membershipLevelIDIsDirty = true;
                }

            }
        }

        /// <summary>
        /// Price is a double compared with !=, so setting 9.5 over 9.5 leaves the flag unchanged,
        /// while setting 9.50001 over 9.5 marks the price dirty.
        /// </summary>
        public double Price
        {
            get
            {
                return m_price;
            }
            set
            {
                if (m_price != value)
                {
                    m_price = value;
                    m_priceIsDirty = true;
                }

            }
        }

        /// <summary>
        /// With no Column attribute, the column is named after the property, matching the
        /// MainSystemID used in the raw SQL below.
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
        #endregion

        #region DbModelBase


        public override int PrimaryKey
        {
            get { return LearningActivityPriceID; }
        }

        /// <summary>
        /// True once any of the four fields has been changed through its setter since the last
        /// UnsetDirtyFlag.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return m_learningActivityIDIsDirty || m_membershipLevelIDIsDirty || m_priceIsDirty || m_mainSystemIDIsDirty;
            }
        }

        /// <summary>
        /// Every instance returns the one static tracker.
        /// </summary>
        protected override ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
            m_learningActivityIDIsDirty = false;
            m_membershipLevelIDIsDirty = false;
            m_priceIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Syncs with another changed price: fields this instance has not dirtied take the sender's
        /// values, and dirty ones keep their local edits. Writing the fields directly leaves the
        /// dirty flags as they were. A notification from this same object returns early.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            LearningActivityPrice learningActivityPriceSender = sender as LearningActivityPrice;
            if (this == learningActivityPriceSender)
            {
                return;
            }

            if (!m_learningActivityIDIsDirty)
            {
                m_learningActivityID = learningActivityPriceSender.LearningActivityID;
            }
            if (!m_membershipLevelIDIsDirty)
            {
                m_membershipLevelID = learningActivityPriceSender.MembershipLevelID;
            }
            if (!m_priceIsDirty)
            {
                m_price = learningActivityPriceSender.Price;
            }
            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = learningActivityPriceSender.MainSystemID;
            }
        }

        /// <summary>
        /// Only defers to DbModelBase.Save and returns its result.
        /// </summary>
        public override int Save()
        {
            return base.Save();
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Static, so the tracker is shared by every LearningActivityPrice.
        /// </summary>
        static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        public static void SaveAll(List<LearningActivityPrice> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<LearningActivityPrice> GetAllLearningActivityPrices()
        {
            lock (Repository.Locker)
            {
                return (Repository.Instance.Table<LearningActivityPrice>().Select(i => i).ToList());
            }
        }

        /// <summary>
        /// Returns null when no row has that key; the helper calls re-enter the same lock on the
        /// same thread.
        /// </summary>
        public static LearningActivityPrice GetLearningActivityPriceByLearningActivityPriceID(int LearningActivityPriceID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblLearningActivityPrice where pkLearningActivityPriceID = {0}", LearningActivityPriceID);
                var obj = GetFirstLearningActivityPriceBySQL(sql);
                return obj;
            }
        }
        /// <summary>
        /// Null or empty input skips the query and returns an empty list; otherwise e.g. [4, 9]
        /// becomes "in (4,9)".
        /// </summary>
        public static List<LearningActivityPrice> GetLearningActivityPricesByLearningActivityPriceIDs(List<int> LearningActivityPriceIDs)
        {
            if (LearningActivityPriceIDs == null || LearningActivityPriceIDs.Count == 0)
                return new List<LearningActivityPrice>();

            string sql = string.Format("select * from tblLearningActivityPrice where pkLearningActivityPriceID in ({0})", string.Join(",", LearningActivityPriceIDs.ToArray()));
            var lstObj = GetLearningActivityPricesBySQL(sql);
            return lstObj;
        }
        public static Dictionary<int, int> GetLearningActivityPriceIDToMainSystemIDMap()
        {
            string aSQL = "SELECT pkLearningActivityPriceID, MainSystemID FROM tblLearningActivityPrice";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }
        /// <summary>
        /// Selects the same two columns as the map above, in the opposite order; neither map takes
        /// Repository.Locker here.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemIDToLearningActivityPriceIDMap()
        {
            string aSQL = "SELECT MainSystemID, pkLearningActivityPriceID FROM tblLearningActivityPrice";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }
        public static List<LearningActivityPrice> GetLearningActivityPricesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityPrice>(sql).ToList();
            }
        }
        /// <summary>
        /// Returns the first row of the result, or null for an empty result; no ordering is added
        /// here.
        /// </summary>
        public static LearningActivityPrice GetFirstLearningActivityPriceBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var objList = GetLearningActivityPricesBySQL(sql);
                if (objList == null || objList.Count == 0)
                {
                    return null;
                }
                return objList[0];
            }
        }

        /// <summary>
        /// Removes the rows whose keys are listed, e.g. [2, 5] gives "IN(2,5)", without taking the
        /// repository lock here.
        /// </summary>
        public static void DeleteLearningActivityPriceByLearningActivityPriceIDList(List<int> aLearningActivityPriceIDList)
        {
            string tSQL = string.Format("DELETE FROM tblLearningActivityPrice WHERE pkLearningActivityPriceID IN({0})", string.Join(",", aLearningActivityPriceIDList));
            SQL.ExecuteNonQuery(tSQL);
        }
        public static List<LearningActivityPrice> GetLearningActivityPricesByMembershipLevelID(int MembershipLevelID)
        {
            string sql = "select * from tblLearningActivityPrice where fkMembershipLevelID = "+MembershipLevelID.ToString();
            var objList = GetLearningActivityPricesBySQL(sql);
            return objList; 
        }
        public static List<LearningActivityPrice> GetLearningActivityPricesByLearningActivityID(int LearningActivityID)
        {
            string sql = "select * from tblLearningActivityPrice where fkLearningActivityID = "+LearningActivityID.ToString();
            var objList = GetLearningActivityPricesBySQL(sql);
            return objList; 
        }
        /// <summary>
        /// The inner join keeps only price rows whose membership level equals the one stored on the
        /// user row with that pkUserID, e.g. a user on level 2 gets every row with
        /// fkMembershipLevelID 2. An unknown user id yields an empty list.
        /// </summary>
        public static List<LearningActivityPrice> GetLearningActivityPricesByUserID(int aUserID)
        {
          string tSQL = string.Format(@"SELECT tblLearningActivityPrice.* FROM tblLearningActivityPrice INNER JOIN tblUser 
            ON tblLearningActivityPrice.fkMembershipLevelID = tblUser.fkMembershipLevelID WHERE tblUser.pkUserID = {0}", aUserID);
          return GetLearningActivityPricesBySQL(tSQL);
        }
        #endregion
    }
}
