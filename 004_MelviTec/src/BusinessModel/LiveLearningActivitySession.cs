/*
 * Maps one row of tblLiveLearningActivitySession to an object, tracks which of its columns have
 * changed, and offers static helpers that load, map and delete these rows through SQL. Each public
 * setter writes its backing field and raises that column's dirty flag only when the value really
 * changes. IsDirty ORs the flags and UnsetDirtyFlag clears them. UpdateDataFromJSONString fills
 * the object through the setters, so imported values count as changes. HandleObjectChanged copies
 * another instance's values into the columns this instance has not changed. Reads through
 * Repository.Instance take Repository.Locker, and the single-row lookups take it again through the
 * list query on the same thread.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Linq;

namespace MelviTec.BusinessModel
{
    /// <summary>
    /// Stored in tblLiveLearningActivitySession; the hand-written SQL below names this table and
    /// its pk and fk columns directly, so renaming a column means changing those strings too.
    /// </summary>
    [SQLite.Table("tblLiveLearningActivitySession")]
    public class LiveLearningActivitySession : DbModelBase
    {

        /// <summary>
        /// Static, so every instance of this class shares one tracker, which ModelChangeManager
        /// hands to the base class.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        /// <summary>
        /// Each column has a backing field plus an IsDirty flag; the flag becomes true only through
        /// the property setter, and neither constructor sets it.
        /// </summary>
        private int m_liveLearningActivityID;
        private bool m_liveLearningActivityIDIsDirty;

        private string m_liveEventLocation;
        private bool m_liveEventLocationIsDirty;

        private DateTime m_sessionStartTimeUTC;
        private bool m_sessionStartTimeUTCIsDirty;

        private double m_sessionStartTimeOffset;
        private bool m_sessionStartTimeOffsetIsDirty;

        private DateTime m_sessionEndTimeUTC;
        private bool m_sessionEndTimeUTCIsDirty;

        private double m_sessionEndTimeOffset;
        private bool m_sessionEndTimeOffsetIsDirty;

        private string m_timezoneCode;
        private bool m_timezoneCodeIsDirty;

        private string m_liveEventURL;
        private bool m_liveEventURLIsDirty;

        private string m_onlineMeetingID;
        private bool m_onlineMeetingIDIsDirty;

        private string m_onlineMeetingCallInNumber;
        private bool m_onlineMeetingCallInNumberIsDirty;

        private string m_onlineMeetingCallInAccessCode;
        private bool m_onlineMeetingCallInAccessCodeIsDirty;

        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;


        /// <summary>
        /// Parses the text into a JObject and passes it to the overload below; malformed JSON
        /// throws from JObject.Parse before any property is touched.
        /// </summary>
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToLiveLearningActivityIDMap)
        {
            JObject items = JObject.Parse(aJSONString);

            return UpdateDataFromJSONString(items, aMainSystemIDToLiveLearningActivityIDMap);
        }


        /// <summary>
        /// Copies one JSON record into this object through the property setters, so each field
        /// whose value differs gets its dirty flag. The record's own LiveLearningActivitySessionID
        /// goes into MainSystemID, not into the local primary key, which stays as it was. Returns
        /// true whenever it completes; a parse or lookup failure throws and leaves the fields
        /// assigned before it already changed.
        /// </summary>
        public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToLiveLearningActivityIDMap)
        {
            var liveLearningActivitySessionItem = aJSONObject;



            MainSystemID = liveLearningActivitySessionItem.Value<int>("LiveLearningActivitySessionID");
            // Translates the incoming parent ID to the local parent key: with a map of {40: 3} and
            // a JSON LiveLearningActivityID of 40, the property becomes 3. A parent ID absent from
            // the map throws KeyNotFoundException, so the parents must be imported and mapped
            // first.
            LiveLearningActivityID = aMainSystemIDToLiveLearningActivityIDMap[liveLearningActivitySessionItem.Value<int>("LiveLearningActivityID")];
            LiveEventLocation = liveLearningActivitySessionItem.Value<string>("LiveEventLocation");
            // The times arrive as strings and go through DateTime.Parse, which reads them with the
            // current culture and throws FormatException on text it cannot read.
            SessionStartTimeUTC = DateTime.Parse(liveLearningActivitySessionItem.Value<string>("SessionStartTimeUTC"));
            SessionStartTimeOffset = liveLearningActivitySessionItem.Value<double>("SessionStartTimeOffset");
            SessionEndTimeUTC = DateTime.Parse(liveLearningActivitySessionItem.Value<string>("SessionEndTimeUTC"));
            SessionEndTimeOffset = liveLearningActivitySessionItem.Value<double>("SessionEndTimeOffset");
            TimezoneCode = liveLearningActivitySessionItem.Value<string>("TimezoneCode");
            LiveEventURL = liveLearningActivitySessionItem.Value<string>("LiveEventURL");
            OnlineMeetingID = liveLearningActivitySessionItem.Value<string>("OnlineMeetingID");
            OnlineMeetingCallInNumber = liveLearningActivitySessionItem.Value<string>("OnlineMeetingCallInNumber");
            OnlineMeetingCallInAccessCode = liveLearningActivitySessionItem.Value<string>("OnlineMeetingCallInAccessCode");


            return true;
        }

        /// <summary>
        /// Finds sessions one level further up than
        /// GetLiveLearningActivitySessionsByLiveLearningActivityID by joining to
        /// tblLiveLearningActivity and filtering on its fkLearningActivityID. For an argument of 12
        /// the clause reads tblLiveLearningActivity.fkLearningActivityID = 12. Only the session
        /// columns are selected, so the rows map onto this class.
        /// </summary>
        public static List<LiveLearningActivitySession> GetLiveLearningActivitySessionsByLearningActivityID(int aLearningActivityID)
        {
            string sql = string.Format(@"SELECT tblLiveLearningActivitySession.* FROM tblLiveLearningActivitySession INNER JOIN tblLiveLearningActivity
ON tblLiveLearningActivitySession.fkLiveLearningActivityID = tblLiveLearningActivity.pkLiveLearningActivityID
WHERE tblLiveLearningActivity.fkLearningActivityID = {0}", aLearningActivityID);

            return GetLiveLearningActivitySessionsBySQL(sql);
        }


        /// <summary>
        /// Auto-incremented local key; neither constructor nor the JSON import sets it, and it has
        /// no dirty flag, so it never affects IsDirty.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.Column(("pkLiveLearningActivitySessionID"))]
        public int LiveLearningActivitySessionID { get; set; }

        [SQLite.Column(("fkLiveLearningActivityID"))]
        public int LiveLearningActivityID
        {
            get { return m_liveLearningActivityID; }
            set
            {
                // Writing the same value leaves the flag alone, so IsDirty reports only real
                // changes.
                if (m_liveLearningActivityID != value)
                {
                    m_liveLearningActivityID = value;
                    m_liveLearningActivityIDIsDirty = true;
                }
            }
        }

        public string LiveEventLocation
        {
            get { return m_liveEventLocation; }
            set
            {
                // Strings compare by content, so assigning an equal string is not a change, while
                // going from null to an empty string is.
                if (m_liveEventLocation != value)
                {
                    m_liveEventLocation = value;
                    m_liveEventLocationIsDirty = true;
                }
            }
        }

        public DateTime SessionStartTimeUTC
        {
            get { return m_sessionStartTimeUTC; }
            set
            {
                // DateTime equality compares ticks only, so a value that differs only in Kind does
                // not mark the column dirty.
                if (m_sessionStartTimeUTC != value)
                {
                    m_sessionStartTimeUTC = value;
                    m_sessionStartTimeUTCIsDirty = true;
                }
            }
        }

        public double SessionStartTimeOffset
        {
            get { return m_sessionStartTimeOffset; }
            set
            {
                // NaN never equals itself, so assigning NaN marks the column dirty every time.
                if (m_sessionStartTimeOffset != value)
                {
                    m_sessionStartTimeOffset = value;
                    m_sessionStartTimeOffsetIsDirty = true;
                }
            }
        }

        public DateTime SessionEndTimeUTC
        {
            get { return m_sessionEndTimeUTC; }
            set
            {
                if (m_sessionEndTimeUTC != value)
                {
                    m_sessionEndTimeUTC = value;
                    m_sessionEndTimeUTCIsDirty = true;
                }
            }
        }

        public double SessionEndTimeOffset
        {
            get { return m_sessionEndTimeOffset; }
            set
            {
                if (m_sessionEndTimeOffset != value)
                {
                    m_sessionEndTimeOffset = value;
                    m_sessionEndTimeOffsetIsDirty = true;
                }
            }
        }

        public string TimezoneCode
        {
            get { return m_timezoneCode; }
            set
            {
                if (m_timezoneCode != value)
                {
                    m_timezoneCode = value;
                    m_timezoneCodeIsDirty = true;
                }
            }
        }

        public string LiveEventURL
        {
            get { return m_liveEventURL; }
            set
            {
                if (m_liveEventURL != value)
                {
                    m_liveEventURL = value;
                    m_liveEventURLIsDirty = true;
                }
            }
        }

        public string OnlineMeetingID
        {
            get { return m_onlineMeetingID; }
            set
            {
                if (m_onlineMeetingID != value)
                {
                    m_onlineMeetingID = value;
                    m_onlineMeetingIDIsDirty = true;
                }
            }
        }

        public string OnlineMeetingCallInNumber
        {
            get { return m_onlineMeetingCallInNumber; }
            set
            {
                if (m_onlineMeetingCallInNumber != value)
                {
                    m_onlineMeetingCallInNumber = value;
                    m_onlineMeetingCallInNumberIsDirty = true;
                }
            }
        }

        public string OnlineMeetingCallInAccessCode
        {
            get { return m_onlineMeetingCallInAccessCode; }
            set
            {
                if (m_onlineMeetingCallInAccessCode != value)
                {
                    m_onlineMeetingCallInAccessCode = value;
                    m_onlineMeetingCallInAccessCodeIsDirty = true;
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


        public LiveLearningActivitySession()
        {
        }

        /// <summary>
        /// Writes the backing fields directly instead of going through the setters, so a newly
        /// built object starts with every dirty flag false; its primary key stays 0.
        /// </summary>
        public LiveLearningActivitySession
        (
        int NewLiveLearningActivityID, 
        string NewLiveEventLocation, 
        DateTime NewSessionStartTimeUTC, 
        double NewSessionStartTimeOffset, 
        DateTime NewSessionEndTimeUTC, 
        double NewSessionEndTimeOffset, 
        string NewTimezoneCode, 
        string NewLiveEventURL, 
        string NewOnlineMeetingID, 
        string NewOnlineMeetingCallInNumber, 
        string NewOnlineMeetingCallInAccessCode, 
        int NewMainSystemID)
        {
            m_liveLearningActivityID = NewLiveLearningActivityID;
            m_liveEventLocation = NewLiveEventLocation;
            m_sessionStartTimeUTC = NewSessionStartTimeUTC;
            m_sessionStartTimeOffset = NewSessionStartTimeOffset;
            m_sessionEndTimeUTC = NewSessionEndTimeUTC;
            m_sessionEndTimeOffset = NewSessionEndTimeOffset;
            m_timezoneCode = NewTimezoneCode;
            m_liveEventURL = NewLiveEventURL;
            m_onlineMeetingID = NewOnlineMeetingID;
            m_onlineMeetingCallInNumber = NewOnlineMeetingCallInNumber;
            m_onlineMeetingCallInAccessCode = NewOnlineMeetingCallInAccessCode;
            m_mainSystemID = NewMainSystemID;
        }

        /// <summary>
        /// Exposes the auto-incremented key to the base class under a common name.
        /// </summary>
        public override int PrimaryKey
        {
            get { return LiveLearningActivitySessionID; }
        }

        /// <summary>
        /// True as soon as any column has changed through its setter since the flags were last
        /// cleared; the primary key is not part of the check.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return
                    m_liveLearningActivityIDIsDirty ||
                    m_liveEventLocationIsDirty ||
                    m_sessionStartTimeUTCIsDirty ||
                    m_sessionStartTimeOffsetIsDirty ||
                    m_sessionEndTimeUTCIsDirty ||
                    m_sessionEndTimeOffsetIsDirty ||
                    m_timezoneCodeIsDirty ||
                    m_liveEventURLIsDirty ||
                    m_onlineMeetingIDIsDirty ||
                    m_onlineMeetingCallInNumberIsDirty ||
                    m_onlineMeetingCallInAccessCodeIsDirty ||
                    m_mainSystemIDIsDirty;
            }
        }

        /// <summary>
        /// Returns the static tracker, so the base class sees the same tracker for every instance
        /// of this class.
        /// </summary>
        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        /// <summary>
        /// Clears all twelve flags together, after which IsDirty reads false until a setter records
        /// a new change.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_liveLearningActivityIDIsDirty = false;
            m_liveEventLocationIsDirty = false;
            m_sessionStartTimeUTCIsDirty = false;
            m_sessionStartTimeOffsetIsDirty = false;
            m_sessionEndTimeUTCIsDirty = false;
            m_sessionEndTimeOffsetIsDirty = false;
            m_timezoneCodeIsDirty = false;
            m_liveEventURLIsDirty = false;
            m_onlineMeetingIDIsDirty = false;
            m_onlineMeetingCallInNumberIsDirty = false;
            m_onlineMeetingCallInAccessCodeIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Merges another instance's values into this one. A column this instance has changed keeps
        /// its own value, and every other column takes the sender's. The values go straight into
        /// the backing fields, so the merge itself marks nothing dirty.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            LiveLearningActivitySession LiveLearningActivitySessionModel = sender as LiveLearningActivitySession;

            // A notification whose sender is this same object has nothing to merge.
            if (this == LiveLearningActivitySessionModel)
            {
                return;
            }

            if (!m_liveLearningActivityIDIsDirty) { m_liveLearningActivityID = LiveLearningActivitySessionModel.LiveLearningActivityID; }
            if (!m_liveEventLocationIsDirty) { m_liveEventLocation = LiveLearningActivitySessionModel.LiveEventLocation; }
            if (!m_sessionStartTimeUTCIsDirty) { m_sessionStartTimeUTC = LiveLearningActivitySessionModel.SessionStartTimeUTC; }
            if (!m_sessionStartTimeOffsetIsDirty) { m_sessionStartTimeOffset = LiveLearningActivitySessionModel.SessionStartTimeOffset; }
            if (!m_sessionEndTimeUTCIsDirty) { m_sessionEndTimeUTC = LiveLearningActivitySessionModel.SessionEndTimeUTC; }
            if (!m_sessionEndTimeOffsetIsDirty) { m_sessionEndTimeOffset = LiveLearningActivitySessionModel.SessionEndTimeOffset; }
            if (!m_timezoneCodeIsDirty) { m_timezoneCode = LiveLearningActivitySessionModel.TimezoneCode; }
            if (!m_liveEventURLIsDirty) { m_liveEventURL = LiveLearningActivitySessionModel.LiveEventURL; }
            if (!m_onlineMeetingIDIsDirty) { m_onlineMeetingID = LiveLearningActivitySessionModel.OnlineMeetingID; }
            if (!m_onlineMeetingCallInNumberIsDirty) { m_onlineMeetingCallInNumber = LiveLearningActivitySessionModel.OnlineMeetingCallInNumber; }
            if (!m_onlineMeetingCallInAccessCodeIsDirty) { m_onlineMeetingCallInAccessCode = LiveLearningActivitySessionModel.OnlineMeetingCallInAccessCode; }
            if (!m_mainSystemIDIsDirty) { m_mainSystemID = LiveLearningActivitySessionModel.MainSystemID; }
        }

        public override int Save()
        {
            return (base.Save());
        }

        public static void SaveAll(List<LiveLearningActivitySession> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        /// <summary>
        /// Reads the whole table under Repository.Locker; the identity Select only turns the table
        /// query into a list.
        /// </summary>
        public static List<LiveLearningActivitySession> GetAllLiveLearningActivitySessions()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<LiveLearningActivitySession>().Select(i => i).ToList();
            }
        }

        /// <summary>
        /// Returns the row with that key, or null when there is none. The lock is taken again
        /// inside GetFirst and GetBySQL on the same object and thread, which C# locks allow.
        /// </summary>
        public static LiveLearningActivitySession GetLiveLearningActivitySessionByLiveLearningActivitySessionID(int LiveLearningActivitySessionID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblLiveLearningActivitySession where pkLiveLearningActivitySessionID = {0}", LiveLearningActivitySessionID);

                return GetFirstLiveLearningActivitySessionBySQL(sql);
            }
        }

        /// <summary>
        /// Null or empty input returns an empty list without querying; otherwise the IDs are joined
        /// into an IN list, so [3, 7, 9] gives in (3,7,9).
        /// </summary>
        public static List<LiveLearningActivitySession> GetLiveLearningActivitySessionsByLiveLearningActivitySessionIDs(List<int> LiveLearningActivitySessionIDs)
        {
            if (LiveLearningActivitySessionIDs == null || LiveLearningActivitySessionIDs.Count == 0) { return new List<LiveLearningActivitySession>(); }

            string sql = string.Format("select * from tblLiveLearningActivitySession where pkLiveLearningActivitySessionID in ({0})", string.Join(",", LiveLearningActivitySessionIDs.ToArray()));

            return GetLiveLearningActivitySessionsBySQL(sql);
        }

        /// <summary>
        /// Reads each row's local key together with its MainSystemID through
        /// SQL.ExecuteIntIntDictionary.
        /// </summary>
        public static Dictionary<int, int> GetLiveLearningActivitySessionIDToMainSystemIDMap()
        {
            string query = "SELECT pkLiveLearningActivitySessionID, MainSystemID FROM tblLiveLearningActivitySession";
            return SQL.ExecuteIntIntDictionary(query);
        }

        /// <summary>
        /// Selects the same two columns as the map above in reverse order, going from MainSystemID
        /// to local key, which is the direction of the parent map that UpdateDataFromJSONString
        /// takes.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemIDToLiveLearningActivitySessionIDMap()
        {
            string query = "SELECT MainSystemID, pkLiveLearningActivitySessionID FROM tblLiveLearningActivitySession";
            return SQL.ExecuteIntIntDictionary(query);
        }

        /// <summary>
        /// Runs the caller's SQL under Repository.Locker, and ToList reads every row before the
        /// lock is released. Rows are mapped onto this class by column name, so the query must
        /// return tblLiveLearningActivitySession columns.
        /// </summary>
        public static List<LiveLearningActivitySession> GetLiveLearningActivitySessionsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LiveLearningActivitySession>(sql).ToList();
            }
        }

        /// <summary>
        /// Returns the first row, or null when the query returns none; every matching row is still
        /// loaded before the first is taken.
        /// </summary>
        public static LiveLearningActivitySession GetFirstLiveLearningActivitySessionBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var results = GetLiveLearningActivitySessionsBySQL(sql);

                if (results == null || results.Count == 0)
                {
                    return null;
                }

                return results[0];
            }
        }

        /// <summary>
        /// Joins the IDs into one DELETE ... IN statement, so [4, 5] removes the rows with keys 4
        /// and 5 in a single call.
        /// </summary>
        public static void DeleteLiveLearningActivitySessionByLiveLearningActivitySessionIDList(List<int> aLiveLearningActivitySessionIDList)
        {
            string sql = string.Format("DELETE FROM tblLiveLearningActivitySession WHERE pkLiveLearningActivitySessionID IN({0})", string.Join(",", aLiveLearningActivitySessionIDList));

            SQL.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Filters directly on the session's own fkLiveLearningActivityID, unlike the join-based
        /// lookup by learning activity above.
        /// </summary>
        public static List<LiveLearningActivitySession> GetLiveLearningActivitySessionsByLiveLearningActivityID(int LiveLearningActivityID)
        {
            string sql = "select * from tblLiveLearningActivitySession where fkLiveLearningActivityID = " + LiveLearningActivityID.ToString();

            return GetLiveLearningActivitySessionsBySQL(sql);
        }
    }
}
