/*
 * Maps rows of tblUserSCORMModule to objects. Each row links a SCORM module to a user learning
 * activity and carries scores, start and completion dates, and a DoSync flag.
 * GenerateNewUserScormModule saves a new row, then creates one UserSCORMItem for each SCORMItem of
 * the module and recalculates their accessibility. MarkAsStarted and MarkAsComplete stamp UTC
 * times and save, and MarkAsComplete then passes the learning activity on to the module's
 * LearningActivityAsset. Setters raise per-field dirty flags, which IsDirty combines and
 * UnsetDirtyFlag clears, and HandleObjectChanged fills unchanged fields from another instance
 * through a tracker shared by the class. Lookups build SQL text and run it under
 * Repository.Locker, returning a list, the first match or null.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;
using Newtonsoft.Json;


namespace MelviTec.BusinessModel
{
    /*
This file is auto-generated.
Please do not directly modify the file.
"Database/CodeGenerator/templateBusinessModel.cs"
    */
    [Table("tblUserSCORMModule")]
    public class UserSCORMModule : DbModelBase
    {
        /// <summary>
        /// Each value field is paired with the flag declared right after it. The flag becomes true
        /// only through the matching setter and returns to false only in UnsetDirtyFlag.
        /// </summary>
        private int m_sCORMModuleID;
        private bool m_sCORMModuleIDIsDirty;
        private Nullable<Double> m_scoreRaw;
        private bool m_scoreRawIsDirty;
        private Nullable<Double> m_scoreMin;
        private bool m_scoreMinIsDirty;
        private Nullable<Double> m_scoreMax;
        private bool m_scoreMaxIsDirty;
        private Nullable<DateTime> m_startDate;
        private bool m_startDateIsDirty;
        private Nullable<DateTime> m_completionDate;
        private bool m_completionDateIsDirty;
        private int m_userLearningActivityID;
        private bool m_userLearningActivityIDIsDirty;
        /// <summary>
        /// GenerateNewUserScormModule and MarkAsComplete set this to true, and
        /// GetDoSyncUserSCORMModuleList selects rows on it.
        /// </summary>
        private bool m_doSync;
        private bool m_doSyncIsDirty;
        private Nullable<Int32> m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        #region UserSCORMModule GetUserSCORMModuleByUserLearningActivityIDAndSCORMModuleID
        /// <summary>
        /// LIMIT 1 keeps at most one row. If several rows pair the same learning activity and
        /// module, the query does not fix which one is returned, and null comes back when none
        /// match.
        /// </summary>
        public static UserSCORMModule GetUserSCORMModuleByUserLearningActivityIDAndSCORMModuleID(int aUserLearningActivityID, int aSCORMModuleID)
        {
            string sql =
                string.Format("SELECT * FROM tblUserSCORMModule WHERE fkUserLearningActivityID={0} AND fkSCORMModuleID={1} LIMIT 1",
                aUserLearningActivityID, aSCORMModuleID);
            return GetFirstUserSCORMModuleBySQL(sql);
        }
        #endregion

        #region UserSCORMModule GetDoSyncUserSCORMModuleList
        /// <summary>
        /// Returns every row whose DoSync is set. sqlite-net stores a bool as the integer 1 or 0,
        /// which is why the filter compares with 1.
        /// </summary>
        public static List<UserSCORMModule> GetDoSyncUserSCORMModuleList()
        {
            string sql =
                "SELECT * FROM tblUserSCORMModule WHERE DoSync=1 ";
            return GetUserSCORMModulesBySQL(sql);
        }
        #endregion

        #region UserSCORMModule GetUserSCORMModulesByUserID
        /// <summary>
        /// Reaches modules from a user through tblUserLearningActivity.fkUserID. The inner join
        /// leaves out modules whose learning activity row does not exist.
        /// </summary>
        public static List<UserSCORMModule> GetUserSCORMModulesByUserID(int aUserID)
        {
            string sql =
                string.Format(
"SELECT tblUserSCORMModule.* FROM tblUserSCORMModule INNER JOIN tblUserLearningActivity\r\n" +
"ON tblUserSCORMModule.fkUserLearningActivityID = tblUserLearningActivity.pkUserLearningActivityID\r\n" +
"WHERE tblUserLearningActivity.fkUserID = {0}",
                aUserID);
            return GetUserSCORMModulesBySQL(sql);
        }
        #endregion
        #region UserSCORMModule GetUserSCORMModulesByUserLearningActivityIDList
        /// <summary>
        /// Example: [2, 8] gives "fkUserLearningActivityID IN (2,8)". A null list makes string.Join
        /// throw ArgumentNullException.
        /// </summary>
        public static List<UserSCORMModule> GetUserSCORMModulesByUserLearningActivityIDList(List<int> aUserLearningActivityIDList)
        {
            string sql =
                string.Format("SELECT * FROM tblUserSCORMModule WHERE fkUserLearningActivityID IN ({0})",
                string.Join(",", aUserLearningActivityIDList));
            return GetUserSCORMModulesBySQL(sql);
        }
        #endregion

        #region UserSCORMModule GetUserSCORMModuleByLearningActivityAssetIDAndUserLearningActivityID
        /// <summary>
        /// Finds the user module whose SCORM module points at the given learning activity asset,
        /// limited to one user learning activity. The join goes through tblSCORMModule because the
        /// asset id is held there and not on this row.
        /// </summary>
        public static UserSCORMModule GetUserSCORMModuleByLearningActivityAssetIDAndUserLearningActivityID(int aLearningActivityAssetID, int aUserLearningActivityID)
        {
            string sql =
                string.Format(
"SELECT tblUserSCORMModule.* FROM tblUserSCORMModule INNER JOIN tblSCORMModule\r\n" +
"ON tblUserSCORMModule.fkSCORMModuleID = tblSCORMModule.pkSCORMModuleID\r\n" +
"WHERE tblSCORMModule.fkLearningActivityAssetID = {0} AND tblUserSCORMModule.fkUserLearningActivityID = {1}",
                aLearningActivityAssetID, aUserLearningActivityID);
            return GetFirstUserSCORMModuleBySQL(sql);
        }

        #endregion
        #region UserSCORMModule GetTotalTimeSpentInSeconds
        /// <summary>
        /// Loads every UserSCORMItem of the module and adds up their TotalTimeSpentInSeconds,
        /// converting each value to int before the addition. A module with no items gives 0.
        /// </summary>
        public static int GetTotalTimeSpentInSeconds(int aUserSCORMModuleID)
        {

            var userSCORMItemList = UserSCORMItem.GetUserSCORMItemsByUserSCORMModuleID(aUserSCORMModuleID);
            // Enumerable.Sum over int uses checked arithmetic. A total above Int32.MaxValue
            // therefore throws OverflowException instead of wrapping around.
            var sum = userSCORMItemList.Sum(
                x => Convert.ToInt32(x.TotalTimeSpentInSeconds)
                );

            return sum;
        }

        #endregion
        #region UserSCORMModule MarkAsComplete
        /// <summary>
        /// Order matters: this row is saved with its completion time and DoSync before the asset is
        /// touched, so MarkAssetViewedTime runs after the completion is stored.
        /// </summary>
        public void MarkAsComplete()
        {
            // The completion time is always UTC and is overwritten on each call.
            this.CompletionDate = DateTime.UtcNow;
            this.DoSync = true;
            this.Save();

            // The SCORM module, the user learning activity and the asset must all exist, because
            // each result is dereferenced in the following steps.
            var scormModule = SCORMModule.GetSCORMModuleBySCORMModuleID(this.SCORMModuleID);
            var userLearningActivity = UserLearningActivity.GetUserLearningActivityByUserLearningActivityID(
                this.UserLearningActivityID
                );
            // The asset is reached through the SCORM module's LearningActivityAssetID, which is
            // why the SCORM module is loaded first.
            var learningActivityAsset =
                LearningActivityAsset.GetLearningActivityAssetByLearningActivityAssetID(scormModule
                    .LearningActivityAssetID);
            learningActivityAsset.MarkAssetViewedTime(userLearningActivity);
        }
        #endregion
        #region UserSCORMModule MarkAsStarted
        /// <summary>
        /// StartDate is set to UTC now and saved on every call. Unlike MarkAsComplete, this method
        /// leaves DoSync as it is.
        /// </summary>
        public void MarkAsStarted()
        {
            this.StartDate = DateTime.UtcNow;
            this.Save();

            var userLearningActivity = UserLearningActivity.GetUserLearningActivityByUserLearningActivityID(
                       this.UserLearningActivityID
                        );
            // Only the first start is recorded: an activity that already has a LearningStartTime
            // is neither changed nor saved. Example: if two modules of one activity are started,
            // the activity keeps the time from the first call.
            if (!userLearningActivity.LearningStartTime.HasValue)
            {
                userLearningActivity.LearningStartTime = DateTime.UtcNow;
                userLearningActivity.Save();
            }
        }
        #endregion
        #region UserSCORMModule GenerateNewUserScormModule
        /// <summary>
        /// Builds and stores the user module, then its items, then recalculates item accessibility,
        /// and returns the saved module.
        /// </summary>
        public static UserSCORMModule GenerateNewUserScormModule(UserLearningActivity aUserLearningActivity, SCORMModule aSCORMModule)
        {
            // Scores, dates and MainSystemID start null and DoSync starts true. The constructor
            // leaves every dirty flag false.
            UserSCORMModule result = new UserSCORMModule(
                aSCORMModule.SCORMModuleID, null, null,
                null, null, null,
                aUserLearningActivity.UserLearningActivityID, true, null);
            // The items below take result.UserSCORMModuleID as their foreign key, so the module
            // has to be saved before they are built.
            result.Save();
            // When the SCORM module has no SCORMItem rows, the module is still saved, but with no
            // items.
            var scormItemList = SCORMItem.GetSCORMItemsBySCORMModuleID(aSCORMModule.SCORMModuleID);
            var userScormItemList = new List<UserSCORMItem>();
            foreach (var scormItem in scormItemList)
            {
                // Every item starts with status not attempted, entry "ab-initio", a time of 0.0 and
                // DoSync set to true. No item is created for a module that has no SCORMItem rows.
                UserSCORMItem userScormItem = new UserSCORMItem(
                    result.UserSCORMModuleID, scormItem.SCORMItemID,
                    Constant.SCORMLessonStatus.NotAttempted, "",
                    "ab-initio", null, null, null,
                    0.0, "", "", "", false,
                    true, null);
                userScormItemList.Add(userScormItem);
            }
            // All new items are stored through one SaveAll call rather than one Save for each
            // item.
            UserSCORMItem.SaveAll(userScormItemList);
            // Runs after SaveAll, so the accessibility calculation sees the newly stored items of
            // this module.
            UserSCORMItem.CalculateAndUpdateIsAccessibleByUserModuleID(result.UserSCORMModuleID);
            return result;
        }
        #endregion

        /// <summary>
        /// sqlite-net's Query&lt;T&gt; and Table&lt;T&gt; build objects from rows through this
        /// parameterless constructor.
        /// </summary>
        public UserSCORMModule() { }

        /// <summary>
        /// Writes the backing fields directly, so IsDirty is false right after construction and the
        /// key keeps its default of 0.
        /// </summary>
        public UserSCORMModule(int NewSCORMModuleID, Nullable<Double> NewScoreRaw, Nullable<Double> NewScoreMin, Nullable<Double> NewScoreMax, Nullable<DateTime> NewStartDate, Nullable<DateTime> NewCompletionDate, int NewUserLearningActivityID, bool NewDoSync, Nullable<Int32> NewMainSystemID)
        {
            m_sCORMModuleID = NewSCORMModuleID;
            m_scoreRaw = NewScoreRaw;
            m_scoreMin = NewScoreMin;
            m_scoreMax = NewScoreMax;
            m_startDate = NewStartDate;
            m_completionDate = NewCompletionDate;
            m_userLearningActivityID = NewUserLearningActivityID;
            m_doSync = NewDoSync;
            m_mainSystemID = NewMainSystemID;
        }

        /// <summary>
        /// The key has no dirty flag, so assigning it never changes IsDirty. AutoIncrement lets
        /// SQLite choose its value when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkUserSCORMModuleID")]
        public int UserSCORMModuleID { get; set; }

        /// <summary>
        /// Column maps this property onto the fk-prefixed column. Properties without the attribute,
        /// such as StartDate or DoSync, are stored under their own names.
        /// </summary>
        [Column("fkSCORMModuleID")]
        public int SCORMModuleID
        {
            get { return m_sCORMModuleID; }
            set
            {
                // Assigning the value already held leaves the flag as it was. Every setter below
                // uses the same guard, and for the nullable fields null equals null but differs
                // from any value.
                if (m_sCORMModuleID != value)
                {
                    m_sCORMModuleID = value;
                    m_sCORMModuleIDIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Hands the auto-increment key to the base class under the shared PrimaryKey name.
        /// </summary>
        public override int PrimaryKey
        {
            get
            {
                return UserSCORMModuleID;
            }
        }

        public Nullable<Double> ScoreRaw
        {
            get { return m_scoreRaw; }
            set
            {
                if (m_scoreRaw != value)
                {
                    m_scoreRaw = value;
                    m_scoreRawIsDirty = true;
                }
            }
        }

        public Nullable<Double> ScoreMin
        {
            get { return m_scoreMin; }
            set
            {
                if (m_scoreMin != value)
                {
                    m_scoreMin = value;
                    m_scoreMinIsDirty = true;
                }
            }
        }

        public Nullable<Double> ScoreMax
        {
            get { return m_scoreMax; }
            set
            {
                if (m_scoreMax != value)
                {
                    m_scoreMax = value;
                    m_scoreMaxIsDirty = true;
                }
            }
        }

        public Nullable<DateTime> StartDate
        {
            get { return m_startDate; }
            set
            {
                if (m_startDate != value)
                {
                    m_startDate = value;
                    m_startDateIsDirty = true;
                }
            }
        }

        public Nullable<DateTime> CompletionDate
        {
            get { return m_completionDate; }
            set
            {
                if (m_completionDate != value)
                {
                    m_completionDate = value;
                    m_completionDateIsDirty = true;
                }
            }
        }

        [Column("fkUserLearningActivityID")]
        public int UserLearningActivityID
        {
            get { return m_userLearningActivityID; }
            set
            {
                if (m_userLearningActivityID != value)
                {
                    m_userLearningActivityID = value;
                    m_userLearningActivityIDIsDirty = true;
                }
            }
        }

        public bool DoSync
        {
            get { return m_doSync; }
            set
            {
                if (m_doSync != value)
                {
                    m_doSync = value;
                    m_doSyncIsDirty = true;
                }
            }
        }

        public Nullable<Int32> MainSystemID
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
        /// Has the object updates
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                // Example: MarkAsStarted changes only StartDate, so this becomes true with
                // m_startDateIsDirty as the only flag set, unless other setters ran earlier.
                return (m_sCORMModuleIDIsDirty ||
                    m_scoreRawIsDirty ||
                    m_scoreMinIsDirty ||
                    m_scoreMaxIsDirty ||
                    m_startDateIsDirty ||
                    m_completionDateIsDirty ||
                    m_userLearningActivityIDIsDirty ||
                    m_doSyncIsDirty ||
                    m_mainSystemIDIsDirty);
            }
        }

        // Static consumers of this class will be sharing this object
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        /// <summary>
        /// Every instance returns the same static tracker, so all UserSCORMModule objects share one
        /// tracker, separate from UserSCORMItemObjective's.
        /// </summary>
        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        /// <summary>
        /// Sets all update related flags as cleared
        /// For internal use only
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            // Clears all nine flags without touching any value. IsDirty then stays false until a
            // setter changes something again.
            m_sCORMModuleIDIsDirty = false;
            m_scoreRawIsDirty = false;
            m_scoreMinIsDirty = false;
            m_scoreMaxIsDirty = false;
            m_startDateIsDirty = false;
            m_completionDateIsDirty = false;
            m_userLearningActivityIDIsDirty = false;
            m_doSyncIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Handler to update class values on shared update 
        /// For internal use only
        /// </summary>
        /// <param name="sender">Source Object</param>
        /// <param name="e">Event Args</param>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            // Merge rule: a field this instance changed keeps its own value, and every other field
            // takes the sender's value. Example: if this object set DoSync to true and the sender
            // holds DoSync false with a CompletionDate, this object keeps true and takes the date.
            UserSCORMModule TempObject = sender as UserSCORMModule;
            // When the change came from this very instance, nothing is copied onto itself.
            if (this == TempObject)
            {
                return;
            }

            if (!m_sCORMModuleIDIsDirty)
            {
                // The backing field is written directly, bypassing the setter, so copied values
                // raise no dirty flag.
                m_sCORMModuleID = TempObject.SCORMModuleID;
            }
            if (!m_scoreRawIsDirty)
            {
                m_scoreRaw = TempObject.ScoreRaw;
            }
            if (!m_scoreMinIsDirty)
            {
                m_scoreMin = TempObject.ScoreMin;
            }
            if (!m_scoreMaxIsDirty)
            {
                m_scoreMax = TempObject.ScoreMax;
            }
            if (!m_startDateIsDirty)
            {
                m_startDate = TempObject.StartDate;
            }
            if (!m_completionDateIsDirty)
            {
                m_completionDate = TempObject.CompletionDate;
            }
            if (!m_userLearningActivityIDIsDirty)
            {
                m_userLearningActivityID = TempObject.UserLearningActivityID;
            }
            if (!m_doSyncIsDirty)
            {
                m_doSync = TempObject.DoSync;
            }
            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = TempObject.MainSystemID;
            }
        }

        /// <summary>
        /// Saves the object to DB
        /// </summary>
        public override int Save()
        {
            // Only forwards to the base class implementation.
            return base.Save();
        }

        /// <summary>
        /// Saves the list of objects to DB in a transaction
        /// </summary>
        /// <param name="modelList">The list of objects</param>
        public static void SaveAll(List<UserSCORMModule> modelList)
        {
            // Passes the whole list to DbModelBase.SaveAll in a single call instead of saving each
            // object separately.
            DbModelBase.SaveAll(modelList);
        }

        /// <summary>
        /// Gets all the UserSCORMModules
        /// </summary>
        public static List<UserSCORMModule> GetAllUserSCORMModules()
        {
            lock (Repository.Locker)
            {
                // ToList runs the query while Repository.Locker is held. A deferred query would
                // only be read after the lock had been released.
                return (from i in Repository.Instance.Table<UserSCORMModule>() select i).ToList();
            }
        }
        /// <summary>
        /// Gets the UserSCORMModule from the DB.
        /// </summary>
        /// <param name="UserSCORMModuleID">The object unique identifier in application DB</param>
        /// <returns>UserSCORMModule</returns>
        public static UserSCORMModule GetUserSCORMModuleByUserSCORMModuleID(int UserSCORMModuleID)
        {
            lock (Repository.Locker)
            {
                // Example: 12 gives "select * from tblUserSCORMModule where pkUserSCORMModuleID =
                // 12". The method returns null when no row has that key.
                string sql = string.Format("select * from {0} where {1} = {2}",
                "tblUserSCORMModule", "pkUserSCORMModuleID", UserSCORMModuleID);

                return GetFirstUserSCORMModuleBySQL(sql);
            }
        }
        /// <summary>
        /// Gets all the UserSCORMModules based on the list of UserSCORMModuleIDs input
        /// </summary>
        /// <param name="UserSCORMModuleIDs">The list of object unique identifiers in application DB</param>
        /// <returns>List of UserSCORMModule</returns>
        public static List<UserSCORMModule> GetUserSCORMModulesByUserSCORMModuleIDs(List<int> UserSCORMModuleIDs)
        {
            // A null or empty list returns a new empty list without touching the database.
            if (UserSCORMModuleIDs == null || UserSCORMModuleIDs.Count == 0)
            {
                return new List<UserSCORMModule>();
            }
            // Example: ids [3, 9] give "select * from tblUserSCORMModule where pkUserSCORMModuleID
            // in (3,9)".
            string sql = string.Format("select * from {0} where {1} in ({2})",
            "tblUserSCORMModule", "pkUserSCORMModuleID", string.Join(",", UserSCORMModuleIDs.ToArray()));

            return GetUserSCORMModulesBySQL(sql);
        }

        /// <summary>
        /// Gets the dictionary with UserSCORMModuleID as Key and MainSystemID as value for all UserSCORMModules 
        /// </summary>
        /// <returns>The dictionary of a list of tuples UserSCORMModuleID to MainSystemID of all the UserSCORMModules </returns>
        public static Dictionary<int, int> GetUserSCORMModuleIDToMainSystemIDMap()
        {
            // Selects the key first and MainSystemID second. The reverse map below differs only in
            // that column order.
            string sql = "SELECT pkUserSCORMModuleID, MainSystemID FROM tblUserSCORMModule";

            return SQL.ExecuteIntIntDictionary(sql);
        }

        /// <summary>
        /// Gets the dictionary with MainSystemID as Key and UserSCORMModuleID as value for all UserSCORMModules 
        /// </summary>
        /// <returns>The dictionary of a list of tuples MainSystemID to UserSCORMModuleID of all the UserSCORMModules </returns>
        public static Dictionary<int, int> GetMainSystemIDToUserSCORMModuleIDMap()
        {
            string sql = "SELECT MainSystemID, pkUserSCORMModuleID FROM tblUserSCORMModule";

            return SQL.ExecuteIntIntDictionary(sql);
        }

        /// <summary>
        /// Gets the list of UserSCORMModules based on the SQL filter
        /// </summary>
        /// <param name="sql">The SQL filter</param>
        /// <returns>The list of UserSCORMModules </returns>
        public static List<UserSCORMModule> GetUserSCORMModulesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // The list queries of this class end here. Queries that take Repository.Locker run
                // one at a time against Repository.Instance.
                return Repository.Instance.Query<UserSCORMModule>(sql).ToList();
            }
        }
        /// <summary>
        /// Gets the UserSCORMModule based on the sql filter
        /// </summary>
        /// <param name="sql">The SQL filter</param>
        /// <returns>First UserSCORMModule in the object list</returns>
        public static UserSCORMModule GetFirstUserSCORMModuleBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // Repository.Locker is already held and is taken again inside
                // GetUserSCORMModulesBySQL. C# locks are reentrant for the thread that owns them,
                // so this does not block.
                var objectList = GetUserSCORMModulesBySQL(sql);
                // Returns null when there are no rows. When there are several, only the first in
                // query order is returned.
                return objectList == null || objectList.Count == 0 ? null : objectList[0];
            }

        }
        /// <summary>
        /// Deletes all the UserSCORMModules for the list of UserSCORMModuleIDs passed 
        /// </summary>
        /// <param name="aUserSCORMModuleIDList ">The list of UserSCORMModuleIDs to be deleted</param>
        public static void DeleteUserSCORMModuleByUserSCORMModuleIDList(List<int> aUserSCORMModuleIDList)
        {
            // Example: [5, 6] becomes "DELETE FROM tblUserSCORMModule WHERE pkUserSCORMModuleID
            // IN(5,6)". The statement goes to SQL.ExecuteNonQuery, and this method takes no lock
            // itself.
            string sql = string.Format("DELETE FROM tblUserSCORMModule WHERE pkUserSCORMModuleID IN({0})", string.Join(",", aUserSCORMModuleIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<UserSCORMModule> GetUserSCORMModulesByUserLearningActivityID(int UserLearningActivityID)
        {
            // Unlike GetUserSCORMModulesByUserLearningActivityIDList, this takes a single id and
            // appends it straight onto the statement.
            string sql = "select * from tblUserSCORMModule where fkUserLearningActivityID = " + UserLearningActivityID;
            return GetUserSCORMModulesBySQL(sql);
        }

        public static List<UserSCORMModule> GetUserSCORMModulesBySCORMModuleID(int SCORMModuleID)
        {
            // Returns every user module row for one SCORM module, across all user learning
            // activities.
            string sql = "select * from tblUserSCORMModule where fkSCORMModuleID = " + SCORMModuleID;
            return GetUserSCORMModulesBySQL(sql);
        }

    }
}
