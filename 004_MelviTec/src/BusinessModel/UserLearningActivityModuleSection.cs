/*
 * Holds one user's progress on one learning-activity module section as a row of
 * tblUserLearningActivityModuleSection, mapped through SQLite attributes. Each stored value sits
 * behind a property with its own dirty flag, and the flags feed IsDirty, UnsetDirtyFlag and
 * HandleObjectChanged in the base class. Rows come in from the main system as JSON, with
 * main-system IDs turned into local keys through the maps the caller passes in. Completing a
 * section saves it, flags it for sync, then checks whether the parent module can be completed in
 * turn. Static finders build SQL text and run it under Repository.Locker.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	[Table("tblUserLearningActivityModuleSection")]
    public class UserLearningActivityModuleSection : DbModelBase
	{
		/// <summary>
		/// Static, so one tracker is shared by every instance of this class rather than one per
		/// object.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// Each backing field is paired with an IsDirty flag that its property setter raises; the
		/// constructor and HandleObjectChanged write the fields directly and so leave the flags
		/// untouched.
		/// </summary>
		private int m_userLearningActivityModuleID;
		private bool m_userLearningActivityModuleIDIsDirty = false;
		private int m_learningActivityModuleSectionID;
		private bool m_learningActivityModuleSectionIDIsDirty = false;
		private DateTime? m_startTime;
		private bool m_startTimeIsDirty = false;
		private bool m_isStarted;
		private bool m_isStartedIsDirty = false;
		private DateTime? m_completionTime;
		private bool m_completionTimeIsDirty = false;
		private bool m_isCompleted;
		private bool m_isCompletedIsDirty = false;
		private bool m_doSync;
		private bool m_doSyncIsDirty = false;
		private int? m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;

        /**
         * 
         * Implementation of DbModelBase, and additional methods for importing, etc.
         * 
         */
        
        public bool UpdateDataFromJSONString(JObject aJSONObj, Dictionary<int,int> aMainSystemIDToUserModuleIDMap, Dictionary<int,int> aMainSystemIDToActivityModuleSectionIDMap)
        {
            // The JSON carries main-system IDs, and the maps turn them into local keys; a
            // Dictionary indexer throws KeyNotFoundException if the parent module or section has
            // not been imported yet.
            UserLearningActivityModuleID = aMainSystemIDToUserModuleIDMap[aJSONObj.Value<int>("UserLearningActivityModuleID")];
            LearningActivityModuleSectionID = aMainSystemIDToActivityModuleSectionIDMap[aJSONObj.Value<int>("LearningActivityModuleSectionID")];

            // An empty or missing time string means the section is not started: StartTime becomes
            // null and IsStarted false, so the two always agree after import.
            var startTimeString = aJSONObj.Value<string>("StartTime");

            if (!String.IsNullOrEmpty(startTimeString))
            {            
                // DateTime.Parse reads the string with the current culture and throws
                // FormatException on text it cannot read.
                StartTime = DateTime.Parse(startTimeString);
                IsStarted = true;
            }
            else
            {
                StartTime = null;
                IsStarted = false;
            }
            
            // Completion follows the same rule as the start: a value sets IsCompleted true, no
            // value clears both. DoSync and MainSystemID are not touched by this import.
            var completedTimeString = aJSONObj.Value<string>("CompletionTime");

            if (!String.IsNullOrEmpty(completedTimeString))
            {
                CompletionTime = DateTime.Parse(completedTimeString);
                IsCompleted = true;
            }
            else
            {
                CompletionTime = null;
                IsCompleted = false;
            }

            // There is no failing path that returns false; bad input ends in an exception instead.
            return true;
        }
		
        /// <summary>
        /// Sets the completion state, saves it, flags the row for sync, then looks at the parent
        /// module. The save must come before the module check, since that check is made against
        /// stored data.
        /// </summary>
        public void CompleteModuleSection()
        {
            IsCompleted = true;
            // UtcNow is stored, unlike the imported times, whose kind depends on what
            // DateTime.Parse makes of the JSON text.
            CompletionTime = DateTime.UtcNow;
            DoSync = true;
            this.Save();

            // Uses this row's primary key, which is read after Save.
            ThreadSafeSyncMarker.UserActivityModuleSection.CheckRequireSync(this.UserLearningActivityModuleSectionID);

            // If all module sections for this module are complete, complete the module!
			var userModule = UserLearningActivityModule.GetUserLearningActivityModuleByUserLearningActivityModuleID(this.UserLearningActivityModuleID);
			// Passing false makes the module check ignore optional assets, so a module can
			// complete while skippable items are still unfinished.
			if (userModule.CheckModuleCompletionEligibility(false))
			{
				userModule.CompleteModule();
			}
        }

        /// <summary>
        /// Counts the assets this section still blocks on and returns true only when that count is
        /// zero.
        /// </summary>
        public bool CheckModuleSectionCompletionEligibility(bool includeOptionalAssetCompletion = false)
        {
            // Walks up two levels to get the user activity ID, which scopes the view history, and
            // the learning activity ID, which scopes the assets.
            var userActLaModule = UserLearningActivityModule.GetUserLearningActivityModuleByUserLearningActivityModuleID(this.UserLearningActivityModuleID);
            var userAct = UserLearningActivity.GetUserLearningActivityByUserLearningActivityID(userActLaModule.UserLearningActivityID);

            var optionalClause = "";
            // By default only assets with AllowSkipping=0 must be finished; passing true makes
            // skippable assets count as well.
            if (!includeOptionalAssetCompletion)
            {
                optionalClause = "AND tblLearningActivityAsset.AllowSkipping=0";
            }

            // Query to find assets that are required that are not yet completed
            // in the phase1 that are assigned to this module section
            string sql = String.Format(@"SELECT COUNT(tblLearningActivityAsset.pkLearningActivityAssetID) FROM tblLearningActivityAsset LEFT JOIN tblLearningActivityAssetViewHistory
 ON tblLearningActivityAsset.pkLearningActivityAssetID = tbllearningActivityAssetViewHistory.fkLearningActivityAssetID AND tblLearningActivityAssetViewHistory.fkUserLearningActivityID={0}
 WHERE tblLearningActivityAsset.fkLearningActivityID={1} AND tblLearningActivityAsset.IsInPhase1=1 {2} AND 
 tblLearningActivityAsset.fkLearningActivityModuleID = {3} AND tblLearningActivityAsset.fkLearningActivityModuleSectionID = {4} AND (tblLearningActivityAssetViewHistory.HasFinished=0 OR tblLearningActivityAssetViewHistory.pkLearningActivityAssetViewHistoryID IS NULL)", userActLaModule.UserLearningActivityID, userAct.LearningActivityID, optionalClause, userActLaModule.LearningActivityModuleID, this.LearningActivityModuleSectionID);
            // The user activity ID sits in the LEFT JOIN condition, not in WHERE, so an asset this
            // user never opened still returns a row with NULL history and is counted as
            // unfinished. Example: a section with three phase-1 non-skippable assets, two with
            // HasFinished=1 and one never viewed, gives count 1 and returns false.
            var count = SQL.ExecuteScalar<int>(sql);
            if (count == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


		/// <summary>
		/// Returns the first row for this module and section pair, or null if there is none.
		/// </summary>
		public static UserLearningActivityModuleSection GetFirstUserLearningActivityModuleSectionByUserLearningActivityModuleIDAndLearningActivityModuleSectionID(int aUserLearningActivityModuleID, int aLearningActivityModuleSectionID)
		{
			var sql = String.Format("SELECT * FROM tblUserLearningActivityModuleSection WHERE fkUserLearningActivityModuleID={0} AND fkLearningActivityModuleSectionID = {1}", aUserLearningActivityModuleID, aLearningActivityModuleSectionID);
			return GetFirstUserLearningActivityModuleSectionBySQL(sql);
		}

		/// <summary>
		/// Joins through the module table, since the section row only holds the module key and not
		/// the user activity key.
		/// </summary>
		public static List<UserLearningActivityModuleSection> GetUserLearningActivityModuleSectionsByUserLearningActivityIDList(List<int> aUserLearningActivityIDList)
		{
			var sql = @"SELECT tblUserLearningActivityModuleSection.* FROM tblUserLearningActivityModuleSection INNER JOIN tblUserLearningActivityModule
            ON tblUserLearningActivityModuleSection.fkUserLearningActivityModuleID = tblUserLearningActivityModule.pkUserLearningActivityModuleID
            WHERE tblUserLearningActivityModule.fkUserLearningActivityID IN (" + String.Join(",", aUserLearningActivityIDList) + ")";
			return GetUserLearningActivityModuleSectionsBySQL(sql);
		}

        /**
    * 
    * Primary Key & Properties
    * 
    */

		[PrimaryKey, AutoIncrement]
        [Column("pkUserLearningActivityModuleSectionID")]
        public int UserLearningActivityModuleSectionID { get; set; }

		/// <summary>
		/// The setter raises the flag only when the value really changes, so assigning the current
		/// value leaves IsDirty as it was; the setters below follow the same rule.
		/// </summary>
		[Column("fkUserLearningActivityModuleID")]
		public int UserLearningActivityModuleID
		{
			get
			{ 
				return m_userLearningActivityModuleID;
			}
			set
			{
				if (m_userLearningActivityModuleID != value)
				{
					m_userLearningActivityModuleID = value;
					m_userLearningActivityModuleIDIsDirty = true;
				}
			}
		}

		[Column("fkLearningActivityModuleSectionID")]
		public int LearningActivityModuleSectionID
		{
			get
			{ 
				return m_learningActivityModuleSectionID;
			}
			set
			{
				if (m_learningActivityModuleSectionID != value)
				{
					m_learningActivityModuleSectionID = value;
					m_learningActivityModuleSectionIDIsDirty = true;
				}
			}
		}

		/// <summary>
		/// With no Column attribute, sqlite-net maps this property to a column of the same name;
		/// the same goes for the other properties without one.
		/// </summary>
		public DateTime? StartTime
		{
			get
			{ 
				return m_startTime;
			}
			set
			{
				if (m_startTime != value)
				{
					m_startTime = value;
					m_startTimeIsDirty = true;
				}
			}
		}

		public bool IsStarted
		{
			get
			{ 
				return m_isStarted;
			}
			set
			{
				if (m_isStarted != value)
				{
					m_isStarted = value;
					m_isStartedIsDirty = true;
				}
			}
		}

		public DateTime? CompletionTime
		{
			get
			{ 
				return m_completionTime;
			}
			set
			{
				if (m_completionTime != value)
				{
					m_completionTime = value;
					m_completionTimeIsDirty = true;
				}
			}
		}

		public bool IsCompleted
		{
			get
			{ 
				return m_isCompleted;
			}
			set
			{
				if (m_isCompleted != value)
				{
					m_isCompleted = value;
					m_isCompletedIsDirty = true;
				}
			}
		}

		public bool DoSync
		{
			get
			{ 
				return m_doSync;
			}
			set
			{
				if (m_doSync != value)
				{
					m_doSync = value;
					m_doSyncIsDirty = true;
				}
			}
		}

		public int? MainSystemID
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

        /**
         * 
         * Constructors
         * 
         */
		public UserLearningActivityModuleSection()
		{

		}

		/// <summary>
		/// Writes the backing fields, not the properties, so a freshly built object reports IsDirty
		/// false.
		/// </summary>
		public UserLearningActivityModuleSection(
		                              	int NewUserLearningActivityModuleID,
                                        int NewLearningActivityModuleSectionID,
		                              	DateTime? NewStartTime,
						                bool NewIsStarted,
						                DateTime? NewCompletionTime,
						                bool NewIsCompleted,
										bool NewDoSync,
		                              	int? NewMainSystemID)
		{
			m_userLearningActivityModuleID = NewUserLearningActivityModuleID;
			m_learningActivityModuleSectionID = NewLearningActivityModuleSectionID;
			m_startTime = NewStartTime;
			m_isStarted = NewIsStarted;
			m_completionTime = NewCompletionTime;
			m_isCompleted = NewIsCompleted;
			m_doSync = NewDoSync;
			m_mainSystemID = NewMainSystemID;
		}

        /**
         * 
         * Base Class Implementation
         * 
         */

		public override int PrimaryKey
		{
			// The base class sees the auto-increment key through this property.
			get
			{
				return UserLearningActivityModuleSectionID;
			}
		}

		public override bool IsDirty
		{
			get
			{
				// True if any one of the eight column flags is set. A new stored property needs
				// its flag added here, in UnsetDirtyFlag and in HandleObjectChanged.
				return m_userLearningActivityModuleIDIsDirty || m_learningActivityModuleSectionIDIsDirty || m_startTimeIsDirty || m_isStartedIsDirty || m_completionTimeIsDirty || m_isCompletedIsDirty || m_doSyncIsDirty || m_mainSystemIDIsDirty ? true : false;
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
		/// Clears every flag, so the object reads as clean until a setter changes a value again.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_userLearningActivityModuleIDIsDirty = false;
			m_learningActivityModuleSectionIDIsDirty = false;
			m_startTimeIsDirty = false;
			m_isStartedIsDirty = false;
			m_completionTimeIsDirty = false;
			m_isCompletedIsDirty = false;
			m_doSyncIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Takes values from another instance of this class that has changed. Local edits are kept:
		/// each field is overwritten only while its own flag is clear.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var senderObj = sender as UserLearningActivityModuleSection;

			// The changed object itself needs no refresh.
			if (this == senderObj)
			{
				return;
			}

			// Example: if this object has an unsaved StartTime edit and the sender has a new
			// CompletionTime, StartTime stays local and CompletionTime is copied. Copying into the
			// backing fields keeps the flags clear.
			if (!m_userLearningActivityModuleIDIsDirty)
			{
				m_userLearningActivityModuleID = senderObj.UserLearningActivityModuleID;
			}

			if (!m_learningActivityModuleSectionIDIsDirty)
			{
				m_learningActivityModuleSectionID = senderObj.LearningActivityModuleSectionID;
			}

			if (!m_startTimeIsDirty)
			{
				m_startTime = senderObj.StartTime;
			}

			if (!m_isStartedIsDirty)
			{
				m_isStarted = senderObj.IsStarted;
			}

			if (!m_completionTimeIsDirty)
			{
				m_completionTime = senderObj.CompletionTime;
			}

			if (!m_isCompletedIsDirty)
			{
				m_isCompleted = senderObj.IsCompleted;
			}

			if (!m_doSyncIsDirty)
			{
				m_doSync = senderObj.DoSync;
			}

			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = senderObj.MainSystemID;
			}
		}
        
		/// <summary>
		/// Only hands the call on to the base save.
		/// </summary>
		public override int Save()
		{
			return base.Save();
		}

		/// <summary>
		/// Narrows the base SaveAll to a list of this type.
		/// </summary>
		public static void SaveAll(List<UserLearningActivityModuleSection> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}


        /**
         * 
         * Search methods
         * 
         */

		// Get all UserLearningActivityModuleSection items
		public static List<UserLearningActivityModuleSection> GetAllUserLearningActivityModuleSections() 
		{
			// ToList runs the deferred sqlite-net query while the lock is still held.
			lock (Repository.Locker) 
			{
				return
					(from i in Repository.Instance.Table<UserLearningActivityModuleSection>() 
						select i).ToList();
			}
		}
        
		// Get UserLearningActivityModuleSection by UserLearningActivityModuleSectionID
		public static UserLearningActivityModuleSection GetUserLearningActivityModuleSectionByUserLearningActivityModuleSectionID(int UserLearningActivityModuleSectionID) 
		{
			// The ID is formatted into the SQL text; GetFirst...BySQL gives null when no row
			// matches.
			lock (Repository.Locker) {
                string sql = string.Format("select * from tblUserLearningActivityModuleSection where pkUserLearningActivityModuleSectionID = {0}", UserLearningActivityModuleSectionID);
				return GetFirstUserLearningActivityModuleSectionBySQL(sql);
			}
		}

        // Get all UserLearningActivityModuleSection items in Multiple UserLearningActivityModuleSections Search
        public static List<UserLearningActivityModuleSection> GetUserLearningActivityModuleSectionsByUserLearningActivityModuleSectionIDs(
            List<int> UserLearningActivityModuleSectionIDs)
        {
            // A null or empty list returns an empty result without touching the database.
            if(UserLearningActivityModuleSectionIDs == null || UserLearningActivityModuleSectionIDs.Count == 0)
            {
                return new List<UserLearningActivityModuleSection>();
            }

            string sql = string.Format("select * from tblUserLearningActivityModuleSection where pkUserLearningActivityModuleSectionID in ({0})", String.Join(",", UserLearningActivityModuleSectionIDs.ToArray()));
            return GetUserLearningActivityModuleSectionsBySQL(sql);
        }
        
        // Get map of UserLearningActivityModuleSectionID to Main System ID
        public static Dictionary<int,int> GetUserLearningActivityModuleSectionIDToMainSystemIDMap()
        {
            // The column order sets the map's direction: the local key comes first and
            // MainSystemID second.
            var sql = "SELECT pkUserLearningActivityModuleSectionID, MainSystemID FROM tblUserLearningActivityModuleSection";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        // Get map of Main System ID to UserLearningActivityModuleSectionID
        public static Dictionary<int,int> GetMainSystemIDToUserLearningActivityModuleSectionIDMap()
        {
            // The reverse map, from main-system ID to local key, for resolving incoming
            // main-system references.
            var sql = "SELECT MainSystemID, pkUserLearningActivityModuleSectionID FROM tblUserLearningActivityModuleSection";
            return SQL.ExecuteIntIntDictionary(sql);
        }
        
		// Get all UserLearningActivityModuleSection items in generic SQL Search
		public static List<UserLearningActivityModuleSection> GetUserLearningActivityModuleSectionsBySQL(string sql) 
		{
			// All reads share Repository.Locker, so a query never overlaps with other work that
			// uses the same lock.
			lock (Repository.Locker) 
			{
				return
					(from i in Repository.Instance.Query<UserLearningActivityModuleSection>(sql)
						select i).ToList();
			}
		}
        
		// Get first UserLearningActivityModuleSection item by Generic SQL
		public static UserLearningActivityModuleSection GetFirstUserLearningActivityModuleSectionBySQL(string sql)
		{
			// Locking again is allowed because C# locks can be re-entered on the same thread, and
			// GetUserLearningActivityModuleSectionsBySQL takes the same lock.
			lock (Repository.Locker) {
				List<UserLearningActivityModuleSection> modelList = GetUserLearningActivityModuleSectionsBySQL(sql);
                if (modelList == null || modelList.Count == 0)
                {
                    return null;
                }

                // If the SQL matches several rows, only the first is returned, in whatever order
                // the query gives.
                return modelList[0];
			}
		}

        // Delete all UserLearningActivityModuleSection items in UserLearningActivityModuleSectionIDList
        public static void DeleteUserLearningActivityModuleSectionByUserLearningActivityModuleSectionIDList(List<int> aUserLearningActivityModuleSectionIDList)
        {
            // Deletes directly with SQL rather than through the model objects.
            string sql = string.Format("DELETE FROM tblUserLearningActivityModuleSection WHERE pkUserLearningActivityModuleSectionID IN({0})", String.Join(",", aUserLearningActivityModuleSectionIDList));
            SQL.ExecuteNonQuery(sql);
        }
        
		// Get all UserLearningActivityModuleSection items by LearningActivityModuleSectionID
		public static List<UserLearningActivityModuleSection> GetUserLearningActivityModuleSectionsByLearningActivityModuleSectionID(int LearningActivityModuleSectionID) 
		{
			// Returns every user's rows for one section definition.
			string sql = "select * from tblUserLearningActivityModuleSection where fkLearningActivityModuleSectionID = " + LearningActivityModuleSectionID.ToString();
			return GetUserLearningActivityModuleSectionsBySQL(sql);
		}
        
		// Get all UserLearningActivityModuleSection items by UserLearningActivityModuleID
		public static List<UserLearningActivityModuleSection> GetUserLearningActivityModuleSectionsByUserLearningActivityModuleID(int UserLearningActivityModuleID) 
		{
			// Returns every section row under one user module, the set the module's own completion
			// check works on.
			string sql = "select * from tblUserLearningActivityModuleSection where fkUserLearningActivityModuleID = " + UserLearningActivityModuleID.ToString();
			return GetUserLearningActivityModuleSectionsBySQL(sql);
		}
    }
}
