/*
 * Maps rows of tblFavoriteLearningActivity, each marking a learning activity as a favorite of a
 * user, onto DbModelBase objects. Two flags, DoSyncForAddition and DoSyncForDeletion, mark rows
 * that GetDoSyncToServerFavoriteLearningActivities selects for sending to a server. Each of the
 * four mapped setters raises its own dirty flag only on a real change. IsDirty, UnsetDirtyFlag and
 * HandleObjectChanged use those flags, and a static change tracker is shared by all instances.
 * Lookups build SQL strings and run them through GetFavoriteLearningActivitysBySQL under
 * Repository.Locker.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;

namespace MelviTec.BusinessModel
{
    [Table("tblFavoriteLearningActivity")]
    public class FavoriteLearningActivity : DbModelBase
    {

        /// <summary>
        /// One tracker for every instance of this class, exposed through ModelChangeManager.
        /// </summary>
        private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();


        /// <summary>
        /// Each backing field pairs with a flag that only its setter raises; the flags feed IsDirty
        /// and guard the copy in HandleObjectChanged.
        /// </summary>
        private  int m_userID;
        private bool m_userIDIsDirty;
        private  int m_learningActivityID;
        private bool m_learningActivityIDIsDirty;
        private  bool m_doSyncForDeletion;
        private bool m_doSyncForDeletionIsDirty;
        private  bool m_doSyncForAddition;
        private bool m_doSyncForAdditionIsDirty;


        /// <summary>
        /// User 5 with activity 42 gives "5_42"; the same pair always gives the same key, so it can
        /// index favorites in a dictionary.
        /// </summary>
        public static string GenerateUniqueUserFavoriteActivityPairKey(int aUserID, int aLearningActivityID)
        {
            return string.Format("{0}_{1}", aUserID, aLearningActivityID);
        }//func

        public string UniqueUserFavoriteActivityPairKey
        {
            get
            {
                // Reads the current property values, so the key changes whenever UserID or
                // LearningActivityID changes.
                return GenerateUniqueUserFavoriteActivityPairKey(UserID, LearningActivityID);
            }
        }//func

        public static List<FavoriteLearningActivity> GetDoSyncToServerFavoriteLearningActivities()
        {
            // sqlite-net stores bool properties as integers, so "=1" matches true. A row is
            // returned when either flag is set.
            string sql = "SELECT * FROM tblFavoriteLearningActivity WHERE DoSyncForDeletion=1 OR DoSyncForAddition=1";
            return GetFavoriteLearningActivitysBySQL(sql);
        }//func

        /// <summary>
        /// Returns the first row for the user and activity pair, or null when that pair has no row.
        /// </summary>
        public static FavoriteLearningActivity GetFavoriteLearningActivityByUserIDAndLearningActivityID(int aUserID, int aLearningActivityID)
        {
            string sql = string.Format("SELECT * FROM tblFavoriteLearningActivity WHERE fkUserID={0} AND fkLearningActivityID={1}", aUserID, aLearningActivityID);
            return GetFirstFavoriteLearningActivityBySQL(sql);
        }//func


        /// <summary>
        /// Auto-incremented by SQLite and left out of dirty tracking.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkFavoriteLearningActivityID")]
        public int FavoriteLearningActivityID { get; set; }

        [Column("fkUserID")]
        public int UserID 
        {
            get { return m_userID; }
            set
            {
                if (m_userID != value)
                {
                    m_userID  = value;
                    m_userIDIsDirty = true;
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
                    m_learningActivityID  = value;
                    m_learningActivityIDIsDirty = true;
                 }
            }
        }

        
       /// <summary>
       /// No Column attribute, so the column is named DoSyncForDeletion, which is the name the sync
       /// query filters on.
       /// </summary>
       public bool DoSyncForDeletion 
        {
            get { return m_doSyncForDeletion; }
            set
            {
                if (m_doSyncForDeletion != value)
                {
                    m_doSyncForDeletion  = value;
                    m_doSyncForDeletionIsDirty = true;
                 }
            }
        }

        
       /// <summary>
       /// Also unattributed, so it maps to the DoSyncForAddition column used by the sync query.
       /// </summary>
       public bool DoSyncForAddition 
        {
            get { return m_doSyncForAddition; }
            set
            {
                if (m_doSyncForAddition != value)
                {
                    m_doSyncForAddition  = value;
                    m_doSyncForAdditionIsDirty = true;
                 }
            }
        }

        

        public FavoriteLearningActivity()
        {
        }
        
        /// <summary>
        /// Fills the fields directly, so the object starts clean, with IsDirty false.
        /// </summary>
        public FavoriteLearningActivity(int NewUserID, int NewLearningActivityID, bool NewDoSyncForDeletion, bool NewDoSyncForAddition)
        {
        m_userID  = NewUserID;
        m_learningActivityID  = NewLearningActivityID;
        m_doSyncForDeletion  = NewDoSyncForDeletion;
        m_doSyncForAddition  = NewDoSyncForAddition;
        }

        public override int PrimaryKey
        {
            get { return this.FavoriteLearningActivityID; }
        }

        public override bool IsDirty
        {
            get { return m_userIDIsDirty || m_learningActivityIDIsDirty || m_doSyncForDeletionIsDirty || m_doSyncForAdditionIsDirty; }
        }

        protected override DbModelBase.ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
            m_userIDIsDirty = false;
            m_learningActivityIDIsDirty = false;
            m_doSyncForDeletionIsDirty = false;
            m_doSyncForAdditionIsDirty = false;
        }

        /// <summary>
        /// Skips when the sender is this instance. Otherwise it copies the sender's value into each
        /// field whose flag is clear, leaving edited fields as they are. No flags are raised by
        /// these writes.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            FavoriteLearningActivity senderAsType = sender as FavoriteLearningActivity;

            if (this == senderAsType)
            {
                return;
            }

            if (!m_userIDIsDirty) {
                m_userID = senderAsType.UserID;
            }
            if (!m_learningActivityIDIsDirty) {
                m_learningActivityID = senderAsType.LearningActivityID;
            }
            if (!m_doSyncForDeletionIsDirty) {
                m_doSyncForDeletion = senderAsType.DoSyncForDeletion;
            }
            if (!m_doSyncForAdditionIsDirty) {
                m_doSyncForAddition = senderAsType.DoSyncForAddition;
            }
        }

        public override int Save()
        {
            int theReturn = base.Save();
            return theReturn;
        }

        

        public static void SaveAll(List<FavoriteLearningActivity> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<FavoriteLearningActivity> GetAllFavoriteLearningActivitys()
        {
            lock (Repository.Locker)
            {
                // ToList is called inside the lock, so the table is read while the lock is held.
                return Repository.Instance.Table<FavoriteLearningActivity>().Select(i => i).ToList();
            }
        }

        public static FavoriteLearningActivity GetFavoriteLearningActivityByFavoriteLearningActivityID(int FavoriteLearningActivityID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblFavoriteLearningActivity where pkFavoriteLearningActivityID = {0}", FavoriteLearningActivityID);
                return GetFirstFavoriteLearningActivityBySQL(sql);
            }
        }

        public static List<FavoriteLearningActivity> GetFavoriteLearningActivitysByFavoriteLearningActivityIDs(List<int> FavoriteLearningActivityIDs)
        {
            // Returns an empty list for a null or empty ID list and skips the database.
            if (FavoriteLearningActivityIDs == null || FavoriteLearningActivityIDs.Count == 0) return new List<FavoriteLearningActivity>();

            string sql = string.Format("select * from tblFavoriteLearningActivity where pkFavoriteLearningActivityID in ({0})", string.Join(",", FavoriteLearningActivityIDs.ToArray()));
            return GetFavoriteLearningActivitysBySQL(sql);
        }

        public static List<FavoriteLearningActivity> GetFavoriteLearningActivitysBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<FavoriteLearningActivity>(sql).ToList();
            }
        }
        
        /// <summary>
        /// Re-enters Repository.Locker through GetFavoriteLearningActivitysBySQL, which is allowed
        /// on the same thread. Returns the first row, or null when there are no rows.
        /// </summary>
        public static FavoriteLearningActivity GetFirstFavoriteLearningActivityBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<FavoriteLearningActivity> theList = GetFavoriteLearningActivitysBySQL(sql);
                if (theList == null || theList.Count == 0)
                {
                    return null;
                }
                else
                {
                    return theList[0];
                }
            }
        }
        
        public static void DeleteFavoriteLearningActivityByFavoriteLearningActivityIDList(List<int> aFavoriteLearningActivityIDList)
        {
            // Issued through SQL.ExecuteNonQuery, with no lock taken in this method. For example,
            // IDs [3, 8] delete rows 3 and 8.
            string sql = string.Format("DELETE FROM tblFavoriteLearningActivity WHERE pkFavoriteLearningActivityID IN({0})", string.Join(",", aFavoriteLearningActivityIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<FavoriteLearningActivity> GetFavoriteLearningActivitysByLearningActivityID(int LearningActivityID)
        {
            // Concatenates the integer into the SQL, so activity 42 gives "fkLearningActivityID =
            // 42".
            string sql = "select * from tblFavoriteLearningActivity where fkLearningActivityID = " + LearningActivityID;
            return GetFavoriteLearningActivitysBySQL(sql);
        }

        public static List<FavoriteLearningActivity> GetFavoriteLearningActivitysByUserID(int UserID)
        {
            // Returns every favorite row of one user, or an empty list when the user has none.
            string sql = "select * from tblFavoriteLearningActivity where fkUserID = " + UserID;
            return GetFavoriteLearningActivitysBySQL(sql);
        }

    }
}
