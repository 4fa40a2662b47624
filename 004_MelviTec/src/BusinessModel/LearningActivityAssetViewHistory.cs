/*
 * Maps one row of tblLearningActivityAssetViewHistory, holding view timing and completion for one
 * pairing of a user learning activity and an asset, to an object whose setters record a dirty flag
 * for each field. Most static lookups build SQL text from integer IDs and pass it to
 * GetLearningActivityAssetViewHistorysBySQL, which runs it on Repository.Instance while holding
 * Repository.Locker; single-row lookups go through GetFirstLearningActivityAssetViewHistoryBySQL,
 * which returns the first row or null. CalculateAndUpdateHasFinishedStatus derives HasFinished
 * from the linked asset and, for SCORM assets, the user's SCORM module. Saving is passed to
 * DbModelBase, and HandleObjectChanged copies another instance's values into fields this instance
 * has not changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;

using SQLite;
using Newtonsoft.Json;


namespace MelviTec.BusinessModel
{
    [Table("tblLearningActivityAssetViewHistory")]
    public partial class LearningActivityAssetViewHistory : DbModelBase
    {
        /// <summary>
        /// Static, so one tracker serves every instance of this class; ModelChangeManager hands it
        /// to the base class.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        /// <summary>
        /// A plain auto-property with no dirty flag, so it stays 0 on a new object until the key is
        /// set and is not part of IsDirty.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkLearningActivityAssetViewHistoryID")]
        public int LearningActivityAssetViewHistoryID { get; set; }

        /// <summary>
        /// Each mapped value has a backing field and a paired IsDirty flag; the flag is what
        /// IsDirty, UnsetDirtyFlag and HandleObjectChanged read.
        /// </summary>
        private int m_userLearningActivityID;
        private bool m_userLearningActivityIDIsDirty;

        [Column("fkUserLearningActivityID")]
        public int UserLearningActivityID
        {
            get { return m_userLearningActivityID; }
            set 
            {
                // The comparison means assigning the value already held leaves the flag untouched,
                // so recomputing an unchanged value does not make the object dirty.
                if (m_userLearningActivityID != value)
                {
                    m_userLearningActivityID = value;
                    m_userLearningActivityIDIsDirty = true;
                }
            }
        }

        private int m_learningActivityAssetID;
        private bool m_learningActivityAssetIDIsDirty;

        [Column("fkLearningActivityAssetID")]
        public int LearningActivityAssetID
        {
            get { return m_learningActivityAssetID; }
            set 
            {
                if (m_learningActivityAssetID != value)
                {
                    m_learningActivityAssetID = value;
                    m_learningActivityAssetIDIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Besides its own use, a non-null value is what marks the row finished when the asset has
        /// no Duration and is not SCORM.
        /// </summary>
        private DateTime? m_lastViewedTime;
        private bool m_lastViewedTimeIsDirty;

        public DateTime? LastViewedTime
        {
            get { return m_lastViewedTime; }
            set 
            {
                if (m_lastViewedTime != value)
                {
                    m_lastViewedTime = value;
                    m_lastViewedTimeIsDirty = true;
                }
            }
        }

        private bool m_hasFinished;
        private bool m_hasFinishedIsDirty;

        public bool HasFinished
        {
            get { return m_hasFinished; }
            set 
            {
                if (m_hasFinished != value)
                {
                    m_hasFinished = value;
                    m_hasFinishedIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Nullable; a null value makes the duration rule in CalculateAndUpdateHasFinishedStatus
        /// give false no matter what the asset's Duration is.
        /// </summary>
        private int? m_elapsedTimeInSeconds;
        private bool m_elapsedTimeInSecondsIsDirty;

        public int? ElapsedTimeInSeconds
        {
            get { return m_elapsedTimeInSeconds; }
            set 
            {
                if (m_elapsedTimeInSeconds != value)
                {
                    m_elapsedTimeInSeconds = value;
                    m_elapsedTimeInSecondsIsDirty = true;
                }
            }
        }

        private int? m_engagementTimeInSeconds;
        private bool m_engagementTimeInSecondsIsDirty;

        public int? EngagementTimeInSeconds
        {
            get { return m_engagementTimeInSeconds; }
            set 
            {
                if (m_engagementTimeInSeconds != value)
                {
                    m_engagementTimeInSeconds = value;
                    m_engagementTimeInSecondsIsDirty = true;
                }
            }
        }

        private bool m_doSync;
        private bool m_doSyncIsDirty;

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

        /// <summary>
        /// Nullable here, unlike the non-nullable MainSystemID on LearningActivityBundle; this is
        /// the column the two ID maps below read.
        /// </summary>
        private int? m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        public int? MainSystemID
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
        /// Puts both IDs into the WHERE clause and returns the first matching row, or null when no
        /// row matches.
        /// </summary>
        public static LearningActivityAssetViewHistory GetItemByUserLearningActivityIDAndLearningActivityAssetID(int aUserLearningActivityID, int aLearningActivityAssetID)
        {
            var sql = string.Format(@"SELECT * FROM tblLearningActivityAssetViewHistory WHERE fkUserLearningActivityID={0} AND fkLearningActivityAssetID={1}",
                                                                    aUserLearningActivityID, aLearningActivityAssetID);

            return LearningActivityAssetViewHistory.GetFirstLearningActivityAssetViewHistoryBySQL(sql);
        }

        public static List<LearningActivityAssetViewHistory> GetItemByUserLearningActivityIDAndLearningActivityAssetIDList(int aUserLearningActivityID, List<int> aLearningActivityAssetIDList)
        {
            // The asset IDs are joined with commas into the IN list, so [4, 9] becomes IN(4,9) and
            // one query fetches the rows for every listed asset under the same user learning
            // activity.
            var sql = string.Format(@"SELECT * FROM tblLearningActivityAssetViewHistory WHERE fkUserLearningActivityID={0} AND 
            fkLearningActivityAssetID IN({1})",
                                                                    aUserLearningActivityID, string.Join(",", aLearningActivityAssetIDList.ToArray()));

            return LearningActivityAssetViewHistory.GetLearningActivityAssetViewHistorysBySQL(sql);
        }

        public static List<LearningActivityAssetViewHistory> GetLearningActivityAssetViewHistorysByUserLearningActivityIDList(List<int> aUserLearningActivityIDList)
        {
            // Same comma-joined IN list as above, but matching on the user learning activity ID
            // alone.
            var sql = @"SELECT * FROM tblLearningActivityAssetViewHistory 
            WHERE fkUserLearningActivityID IN(" + string.Join(",", aUserLearningActivityIDList.ToArray()) + ")";

            return LearningActivityAssetViewHistory.GetLearningActivityAssetViewHistorysBySQL(sql);
        }

        public LearningActivityAssetViewHistory() {}

        /// <summary>
        /// Assigns the backing fields directly, bypassing the setters, so a newly constructed
        /// object reports IsDirty as false.
        /// </summary>
        public LearningActivityAssetViewHistory(Int32 NewUserLearningActivityID, Int32 NewLearningActivityAssetID, DateTime? NewLastViewedTime, Boolean NewHasFinished, Int32? NewElapsedTimeInSeconds, Int32? NewEngagementTimeInSeconds, Boolean NewDoSync, Int32? NewMainSystemID)
        {
            m_userLearningActivityID = NewUserLearningActivityID;
            m_learningActivityAssetID = NewLearningActivityAssetID;
            m_lastViewedTime = NewLastViewedTime;
            m_hasFinished = NewHasFinished;
            m_elapsedTimeInSeconds = NewElapsedTimeInSeconds;
            m_engagementTimeInSeconds = NewEngagementTimeInSeconds;
            m_doSync = NewDoSync;
            m_mainSystemID = NewMainSystemID;
        }

        /// <summary>
        /// Calculates the value of HasFinished and updates the object.
        ///
        /// If the associated LearningActivityAsset has a Duration value, HasFinished
        /// will be true if ElapsedTimeInSeconds is set and is >= the floor of the
        /// Duration minus 2% of the Duration (at most 30 seconds). Loading the
        /// associated asset takes a database call, so if the caller already has the
        /// asset, it can pass it in and save the call.
        ///
        /// Otherwise if the LearningActivityAssetType of the Asset is 
        /// Constant.LearningActivityAssetType.SCORM then it checks for CompletionDate on 
        /// the UserSCORMModule, and HasFinished will be true
        /// if the CompletionDate is not null.
        ///
        /// Otherwise HasFinished will be true if LastViewedTime is set.
        /// 
        /// </summary>
        public void CalculateAndUpdateHasFinishedStatus(LearningActivityAsset aAssociatedAsset = null, UserSCORMModule aAssociatedUserScormModule = null)
        {
            // A passed-in asset is used as given; only when the argument is null is the asset
            // loaded by this row's LearningActivityAssetID.
            var associatedAsset = aAssociatedAsset != null ? aAssociatedAsset : LearningActivityAsset.GetLearningActivityAssetByLearningActivityAssetID(this.LearningActivityAssetID);

            // The branches are checked in order, so an asset with a Duration uses the time rule
            // even if its type is SCORM.
            if (associatedAsset.Duration != null)
            {
                // Two percent of the Duration; for a Duration of 600 this gives 12.
                double timeOffsetInSeconds = associatedAsset.Duration.Value * (0.02);
                // Caps the offset, so a Duration of 2000 gives 30 rather than 40.
                timeOffsetInSeconds = (timeOffsetInSeconds < 30) ? timeOffsetInSeconds : 30;
                // Floors the reduced Duration: 600 - 12 = 588 needs ElapsedTimeInSeconds >= 588,
                // and 90 - 1.8 = 88.2 floors to 88; a null ElapsedTimeInSeconds always gives
                // false.
                this.HasFinished =  (this.ElapsedTimeInSeconds.HasValue) ? this.ElapsedTimeInSeconds.Value >= Math.Floor(associatedAsset.Duration.Value - timeOffsetInSeconds) : false;
            }
            else if (associatedAsset.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.SCORM)
            {
                // A passed-in SCORM module is used as given and skips the lookup below.
                var associatedUserScormModule = aAssociatedUserScormModule;
                if (associatedUserScormModule == null)
                {
                    // Looks the module up by the asset's ID together with this row's
                    // UserLearningActivityID.
                    associatedUserScormModule = UserSCORMModule.GetUserSCORMModuleByLearningActivityAssetIDAndUserLearningActivityID(associatedAsset.LearningActivityAssetID, this.UserLearningActivityID);
                }
                // Finished exactly when the module has a CompletionDate.
                this.HasFinished = associatedUserScormModule.CompletionDate != null;
            }
            else
            {
                // Fallback for assets with no Duration that are not SCORM: any recorded view
                // counts as finished.
                this.HasFinished = this.LastViewedTime != null;
            }
        }

        /// <summary>
        /// Exposes the database key to DbModelBase under a common name.
        /// </summary>
        public override int PrimaryKey
        {
            get { return LearningActivityAssetViewHistoryID; }
        }

        /// <summary>
        /// True when any mapped field changed through its setter since the flags were last cleared;
        /// LearningActivityAssetViewHistoryID has no flag and does not count.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return
                    m_userLearningActivityIDIsDirty ||
                    m_learningActivityAssetIDIsDirty ||
                    m_lastViewedTimeIsDirty ||
                    m_hasFinishedIsDirty ||
                    m_elapsedTimeInSecondsIsDirty ||
                    m_engagementTimeInSecondsIsDirty ||
                    m_doSyncIsDirty ||
                    m_mainSystemIDIsDirty ||
                    false;
            }
        }

        /// <summary>
        /// Returns the per-class static tracker, so every instance of this class shares the same
        /// one.
        /// </summary>
        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        /// <summary>
        /// Clears every field flag, so IsDirty reads false until a setter changes a value again.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_userLearningActivityIDIsDirty = false;
            m_learningActivityAssetIDIsDirty = false;
            m_lastViewedTimeIsDirty = false;
            m_hasFinishedIsDirty = false;
            m_elapsedTimeInSecondsIsDirty = false;
            m_engagementTimeInSecondsIsDirty = false;
            m_doSyncIsDirty = false;
            m_mainSystemIDIsDirty = false;
            
        }

        /// <summary>
        /// Merges another instance's values into this one while keeping this instance's unsaved
        /// edits.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var modelObjectSent = sender as BusinessModel.LearningActivityAssetViewHistory;
            // Nothing to copy when the sender is this very instance.
            if (this == modelObjectSent)
                return;

            // Each field is copied only when its flag is clear; the copy writes the backing field,
            // so the flag stays clear and IsDirty does not change.
            if (!m_userLearningActivityIDIsDirty)
                m_userLearningActivityID = modelObjectSent.UserLearningActivityID;

            if (!m_learningActivityAssetIDIsDirty)
                m_learningActivityAssetID = modelObjectSent.LearningActivityAssetID;

            if (!m_lastViewedTimeIsDirty)
                m_lastViewedTime = modelObjectSent.LastViewedTime;

            if (!m_hasFinishedIsDirty)
                m_hasFinished = modelObjectSent.HasFinished;

            if (!m_elapsedTimeInSecondsIsDirty)
                m_elapsedTimeInSeconds = modelObjectSent.ElapsedTimeInSeconds;

            if (!m_engagementTimeInSecondsIsDirty)
                m_engagementTimeInSeconds = modelObjectSent.EngagementTimeInSeconds;

            if (!m_doSyncIsDirty)
                m_doSync = modelObjectSent.DoSync;

            if (!m_mainSystemIDIsDirty)
                m_mainSystemID = modelObjectSent.MainSystemID;

        }

        /// <summary>
        /// Adds nothing to the base save; the result is whatever DbModelBase.Save returns.
        /// </summary>
        public override int Save()
        {

          return base.Save();
        }

        /// <summary>
        /// Typed entry point that passes the list on to DbModelBase.SaveAll.
        /// </summary>
        public static void SaveAll(List<LearningActivityAssetViewHistory> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<BusinessModel.LearningActivityAssetViewHistory> GetAllLearningActivityAssetViewHistorys()
        {
            lock (Repository.Locker)
            {
                // ToList runs the deferred query here, so the whole table is read while the lock
                // is still held.
                return (from i in Repository.Instance.Table<LearningActivityAssetViewHistory>() select i).ToList();
            }
        }

        public static BusinessModel.LearningActivityAssetViewHistory GetLearningActivityAssetViewHistoryByLearningActivityAssetViewHistoryID(int LearningActivityAssetViewHistoryID)
        {
            // The key is formatted into the WHERE clause and the first row or null is returned.
            lock (Repository.Locker)
            {
                var sql = string.Format(@"select * from tblLearningActivityAssetViewHistory where pkLearningActivityAssetViewHistoryID = {0}", LearningActivityAssetViewHistoryID);
                return LearningActivityAssetViewHistory.GetFirstLearningActivityAssetViewHistoryBySQL(sql);
            }
        }

        public static List<BusinessModel.LearningActivityAssetViewHistory> GetLearningActivityAssetViewHistorysByLearningActivityAssetViewHistoryIDs(List<int> LearningActivityAssetViewHistoryIDs)
        {
            // A null or empty ID list returns an empty list without querying, which also avoids
            // building an empty IN list.
            if (LearningActivityAssetViewHistoryIDs == null || LearningActivityAssetViewHistoryIDs.Count == 0)
            {
                return new List<LearningActivityAssetViewHistory>();
            }

            var sql = string.Format(@"select * from tblLearningActivityAssetViewHistory where pkLearningActivityAssetViewHistoryID in ({0})", string.Join(",", LearningActivityAssetViewHistoryIDs.ToArray()));
            return LearningActivityAssetViewHistory.GetLearningActivityAssetViewHistorysBySQL(sql);
        }

        /// <summary>
        /// Selects the local key first and MainSystemID second; the next method selects the same
        /// two columns in the reverse order.
        /// </summary>
        public static Dictionary<int, int> GetLearningActivityAssetViewHistoryIDToMainSystemIDMap()
        {
            string sql = "SELECT pkLearningActivityAssetViewHistoryID, MainSystemID FROM tblLearningActivityAssetViewHistory";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToLearningActivityAssetViewHistoryIDMap()
        {
            string sql = "SELECT MainSystemID, pkLearningActivityAssetViewHistoryID FROM tblLearningActivityAssetViewHistory";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static List<BusinessModel.LearningActivityAssetViewHistory> GetLearningActivityAssetViewHistorysBySQL(string sql)
        {
            // Every SQL-text query of this class passes through here, so they all run under
            // Repository.Locker.
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivityAssetViewHistory>(sql).ToList();
            }
        }

        public static BusinessModel.LearningActivityAssetViewHistory GetFirstLearningActivityAssetViewHistoryBySQL(string sql)
        {
            // This lock nests around the one taken in GetLearningActivityAssetViewHistorysBySQL;
            // C# locks are re-entrant on the same thread, so the nested call does not block.
            lock (Repository.Locker)
            {
                var list = GetLearningActivityAssetViewHistorysBySQL(sql);
                // An empty result gives null, so callers must check for it.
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

        public static void DeleteLearningActivityAssetViewHistoryByLearningActivityAssetViewHistoryIDList(List<int> aLearningActivityAssetViewHistoryIDList)
        {
            // string.Join over the list gives the same comma list as the ToArray form, so IDs 3
            // and 7 produce IN(3,7); matching rows are deleted by SQL.ExecuteNonQuery without
            // loading objects.
            var sql = string.Format(@"DELETE FROM tblLearningActivityAssetViewHistory WHERE pkLearningActivityAssetViewHistoryID IN({0})"
                , string.Join(",", aLearningActivityAssetViewHistoryIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<LearningActivityAssetViewHistory> GetLearningActivityAssetViewHistorysByLearningActivityAssetID(Int32 LearningActivityAssetID)
        {
            // The integer ID is appended to the SQL text; all matching rows are returned in the
            // order the database yields them.
            var sql = "select * from tblLearningActivityAssetViewHistory where fkLearningActivityAssetID = " + LearningActivityAssetID.ToString();
            return GetLearningActivityAssetViewHistorysBySQL(sql);
        }

        public static List<LearningActivityAssetViewHistory> GetLearningActivityAssetViewHistorysByUserLearningActivityID(Int32 UserLearningActivityID)
        {
            var sql = "select * from tblLearningActivityAssetViewHistory where fkUserLearningActivityID = " + UserLearningActivityID.ToString();
            return GetLearningActivityAssetViewHistorysBySQL(sql);
        }


    }

}
