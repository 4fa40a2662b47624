/*
 * Maps one row of tblProgramEvent to an object through the sqlite-net attributes and tracks which
 * columns were changed in memory. Each property setter stores a new value only when it differs
 * from the current one, then raises that property's dirty flag. IsDirty ORs the flags and
 * UnsetDirtyFlag clears them. HandleObjectChanged merges another instance's values into fields
 * that are not dirty, using one change tracker that all instances share through
 * ModelChangeManager. Static helpers read and delete rows with SQL built from their arguments,
 * taking Repository.Locker around the queries that go through Repository.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Model to represent a ProgramEvent record in the tblProgramEvent table.
	/// </summary>
	[Table("tblProgramEvent")]
	public class ProgramEvent : DbModelBase
	{
        /// <summary>
        /// Static, so one tracker serves every ProgramEvent instance, and ModelChangeManager hands
        /// this same object to the base class.
        /// </summary>
        private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();
        /// <summary>
        /// Each column has a backing field and a flag. The flag turns true on the first set that
        /// changes the value and stays true, even if the value is later set back, until
        /// UnsetDirtyFlag runs.
        /// </summary>
        private int m_programID;
        /// <summary>
        /// IsDirty flag for the class property.
        /// </summary>
        private bool m_programIDIsDirty = false;
        private string m_eventName;
        /// <summary>
        /// IsDirty flag for the class property.
        /// </summary>
        private bool m_eventNameIsDirty = false;
        private string m_accessCode;
        /// <summary>
        /// IsDirty flag for the class property.
        /// </summary>
        private bool m_accessCodeIsDirty = false;
        private DateTime m_eventStartDate;
        /// <summary>
        /// IsDirty flag for the class property.
        /// </summary>
        private bool m_eventStartDateIsDirty = false;
        private DateTime m_eventEndDate;
        /// <summary>
        /// IsDirty flag for the class property.
        /// </summary>
        private bool m_eventEndDateIsDirty = false;
        private int m_badgeDigitCount;
        /// <summary>
        /// IsDirty flag for the class property.
        /// </summary>
        private bool m_badgeDigitCountIsDirty = false;
        private bool m_isRetired;
        /// <summary>
        /// IsDirty flag for the class property.
        /// </summary>
        private bool m_isRetiredIsDirty = false;
        private string m_coverImageFilePath;
        /// <summary>
        /// IsDirty flag for the class property.
        /// </summary>
        private bool m_coverImageFilePathIsDirty = false;
        private int m_mainSystemID;
        /// <summary>
        /// IsDirty flag for the class property.
        /// </summary>
        private bool m_mainSystemIDIsDirty = false;
        /// <summary>
        /// Returns true if this is an ongoing event.
        /// </summary>
        public bool IsOngoingEvent
        {
            get
            {
                // Both ends are inclusive and are compared against today at midnight, including
                // any time of day stored in the dates. For example, a start two days ago and an
                // end of today at midnight counts as ongoing, but a start of today with a later
                // time of day does not.
                if (EventStartDate <= DateTime.Today && EventEndDate >= DateTime.Today)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// PrimaryKey is PrimaryKey, this is pkProgramEventID in db.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkProgramEventID")]
        public int ProgramEventID { get; set; }
        /// <summary>
        /// FK for ProgramID
        /// </summary>
        [Column("fkProgramID")]
        public int ProgramID
        {
            get
            {
                return m_programID;
            }
            set
            {
                // Assigning the value already held leaves the flag alone, so repeated identical
                // assignments don't make the record dirty.
                if (m_programID != value)
                {
                    m_programID = value;
                    m_programIDIsDirty = true;
                }

            }
        }
        /// <summary>
        /// The name of the event.
        /// </summary>
        public string EventName
        {
            get
            {
                return m_eventName;
            }
            set
            {
                // String != compares contents, so an equal string from another instance does not
                // mark the field dirty, and null replacing null is no change.
                if (m_eventName != value)
                {
                    m_eventName = value;
                    m_eventNameIsDirty = true;
                }

            }
        }
        /// <summary>
        /// The event access code.
        /// </summary>
        public string AccessCode
        {
            get
            {
                return m_accessCode;
            }
            set
            {
                if (m_accessCode != value)
                {
                    m_accessCode = value;
                    m_accessCodeIsDirty = true;
                }

            }
        }
        /// <summary>
        /// The event start date.
        /// </summary>
        public DateTime EventStartDate
        {
            get
            {
                return m_eventStartDate;
            }
            set
            {
                // DateTime equality compares ticks only, so the same instant with a different Kind
                // is treated as unchanged and does not raise the flag.
                if (m_eventStartDate != value)
                {
                    m_eventStartDate = value;
                    m_eventStartDateIsDirty = true;
                }

            }
        }
        /// <summary>
        /// The end date for the event.
        /// </summary>
        public DateTime EventEndDate
        {
            get
            {
                return m_eventEndDate;
            }
            set
            {
                if (m_eventEndDate != value)
                {
                    m_eventEndDate = value;
                    m_eventEndDateIsDirty = true;
                }

            }
        }
        /// <summary>
        /// The number of valid expected digits in registration badge
        /// </summary>
        public int BadgeDigitCount
        {
            get
            {
                return m_badgeDigitCount;
            }
            set
            {
                if (m_badgeDigitCount != value)
                {
                    m_badgeDigitCount = value;
                    m_badgeDigitCountIsDirty = true;
                }

            }
        }
        /// <summary>
        /// True to indicate that this event is retired.
        /// </summary>
        public bool IsRetired
        {
            get
            {
                return m_isRetired;
            }
            set
            {
                if (m_isRetired != value)
                {
                    m_isRetired = value;
                    m_isRetiredIsDirty = true;
                }

            }
        }
        /// <summary>
        /// The cover image file path for the selected event
        /// </summary>
        public string CoverImageFilePath
        {
            get
            {
                return m_coverImageFilePath;
            }
            set
            {
                if (m_coverImageFilePath != value)
                {
                    m_coverImageFilePath = value;
                    m_coverImageFilePathIsDirty = true;
                }

            }
        }
        /// <summary>
        /// The main system id that associated to the event as home page.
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
        #region Constructors
        /// <summary>
        /// Constructor For ProgramEvent.
        /// </summary>
        public ProgramEvent()
        { }
        /// <summary>
		///Constructor for ProgramEvent 
		/// </summary>
		public ProgramEvent(int NewProgramID, 
                    string NewEventName, 
                    string NewAccessCode, 
                    DateTime NewEventStartDate, 
                    DateTime NewEventEndDate, 
                    int NewBadgeDigitCount,
                    bool NewIsRetired,
                    string NewCoverImageFilePath,
                    int NewMainSystemID)
		{
            // Writes the backing fields directly and bypasses the setters, so a freshly built
            // object reports IsDirty as false until a property is changed.
            m_programID = NewProgramID;
            m_eventName = NewEventName;
            m_accessCode = NewAccessCode;
            m_eventStartDate = NewEventStartDate;
            m_eventEndDate = NewEventEndDate;
            m_badgeDigitCount = NewBadgeDigitCount;
            m_isRetired = NewIsRetired;
            m_coverImageFilePath = NewCoverImageFilePath;
            m_mainSystemID = NewMainSystemID;
        }
        #endregion

        #region public overrides

        /// <summary>
        /// PrimaryKey is ProgramEventID.
        /// </summary>
        public override int PrimaryKey
        {
            get
            {
                // ProgramEventID is the auto-increment key. As an int it is 0 until a value is
                // assigned.
                return this.ProgramEventID;
            }
        }

        public override bool IsDirty
        {
            get
            {
                // True as soon as any single column has changed. For example, changing only
                // BadgeDigitCount makes this true.
                return
                    m_programIDIsDirty ||
                    m_eventNameIsDirty ||
                    m_accessCodeIsDirty ||
                    m_eventStartDateIsDirty ||
                    m_eventEndDateIsDirty ||
                    m_badgeDigitCountIsDirty ||
                    m_isRetiredIsDirty ||
                    m_coverImageFilePathIsDirty ||
                    m_mainSystemIDIsDirty;
            }
        }

        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }
        protected override void UnsetDirtyFlag()
        {
            // Every flag that IsDirty reads must be reset here, otherwise an object would still
            // report dirty after being cleared.
            m_programIDIsDirty = false; 
            m_eventNameIsDirty = false; 
            m_accessCodeIsDirty = false; 
            m_eventStartDateIsDirty = false; 
            m_eventEndDateIsDirty = false; 
            m_badgeDigitCountIsDirty = false; 
            m_isRetiredIsDirty = false; 
            m_coverImageFilePathIsDirty = false; 
            m_mainSystemIDIsDirty = false; 
        }
        /// <summary>
        /// This function copies the sender's values into the properties that are not dirty.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            //Exit if same object
            var objSender = sender as ProgramEvent;
            // Reference comparison, so an instance notified of its own change skips the merge.
            if (this == objSender) return;

            // Fields are written directly, so the copied values leave the dirty flags false. For
            // example, if only EventName is dirty here and the sender changed EventName and
            // AccessCode, only AccessCode is copied and the local EventName edit is kept.
            if (!m_programIDIsDirty) { m_programID = objSender.ProgramID; }
            if (!m_eventNameIsDirty) { m_eventName = objSender.EventName; }
            if (!m_accessCodeIsDirty) { m_accessCode = objSender.AccessCode; }
            if (!m_eventStartDateIsDirty) { m_eventStartDate = objSender.EventStartDate; }
            if (!m_eventEndDateIsDirty) { m_eventEndDate = objSender.EventEndDate; }
            if (!m_badgeDigitCountIsDirty) { m_badgeDigitCount = objSender.BadgeDigitCount; }
            if (!m_isRetiredIsDirty) { m_isRetired = objSender.IsRetired; }
            if (!m_coverImageFilePathIsDirty) { m_coverImageFilePath = objSender.CoverImageFilePath; }
            if (!m_mainSystemIDIsDirty) { m_mainSystemID = objSender.MainSystemID; }
        }
        #endregion

        public override int Save()
        {
            // Delegates to the base implementation; the integer result comes from there.
            return base.Save();
        }
        public static void SaveAll(List<ProgramEvent> modelList)
        {
            // Passes the typed list to the base class's static SaveAll.
            DbModelBase.SaveAll(modelList);
        }

        public static List<ProgramEvent> GetAllProgramEvents()
        {
            lock (Repository.Locker)
            {
                // Table<T>() builds a lazy query, and ToList runs it inside the lock, so rows are
                // read while Repository.Locker is held. The Select returns each row unchanged.
                return Repository.Instance.Table<ProgramEvent>()
                          .Select(i => i)
                          .ToList();
            }
        }

        public static ProgramEvent GetProgramEventByProgramEventID(int ProgramEventID)
        {
            lock (Repository.Locker)
            {
                //SQL statement
                var sql = $"select * from tblProgramEvent where pkProgramEventID = {ProgramEventID}";
                // GetFirstProgramEventBySQL locks Repository.Locker again on the same thread. C#
                // lock is reentrant, so this nesting does not block.
                return GetFirstProgramEventBySQL(sql);
            }
        }

        public static List<ProgramEvent> GetProgramEventsByProgramEventIDs(List<int> ProgramEventIDs)
        {
            // A null or empty list returns a new empty list without touching the database.
            if (ProgramEventIDs == null || ProgramEventIDs.Count == 0)
            {
                return new List<ProgramEvent>();
            }

            // The IDs are joined with commas, so [3, 7] gives "... where pkProgramEventID in
            // (3,7)". No lock is taken here because GetProgramEventsBySQL takes it.
            var sql = $"select * from tblProgramEvent where pkProgramEventID in ({string.Join(",",ProgramEventIDs.ToArray())})";
            return GetProgramEventsBySQL(sql);
        }

        public static Dictionary<int, int> GetProgramEventIDToMainSystemIDMap()
        {
            // Selects the same two columns as GetMainSystemIDToProgramEventIDMap in the opposite
            // order, so the two maps are keyed from opposite sides.
            var sql = "SELECT pkProgramEventID, MainSystemID FROM tblProgramEvent";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToProgramEventIDMap()
        {
            var sql = "SELECT MainSystemID, pkProgramEventID FROM tblProgramEvent";
            return SQL.ExecuteIntIntDictionary(sql);
        }
        /// <summary>
        /// This functions get matching records
        /// </summary>
        public static List<ProgramEvent> GetProgramEventsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // sqlite-net fills each ProgramEvent by matching result column names to mapped
                // columns, so pkProgramEventID and fkProgramID land in ProgramEventID and
                // ProgramID through their Column attributes.
                return Repository.Instance.Query<ProgramEvent>(sql).ToList();
            }
        }
        /// <summary>
        /// This functions get first matching record
        /// Similiar to FirstOrdefault in Linq
        /// </summary>
        public static ProgramEvent GetFirstProgramEventBySQL(string sql)
        {
            // Returns null when the list is null or empty, otherwise the first row in the order
            // the query produced.
            lock (Repository.Locker)
            {
                //Get List
                var results = GetProgramEventsBySQL(sql);

                //Return first 
                return results == null || results.Count == 0
                            ? null
                            : results[0];
            }
        }

        public static void DeleteProgramEventByProgramEventIDList(List<int> aProgramEventIDList)
        {
            // The IDs are joined with commas, so [4, 9] gives "DELETE FROM tblProgramEvent WHERE
            // pkProgramEventID IN(4,9)". It runs through SQL.ExecuteNonQuery without taking
            // Repository.Locker in this method.
            var sql = "DELETE FROM tblProgramEvent WHERE pkProgramEventID IN(" + string.Join(",", aProgramEventIDList) + ")";
            SQL.ExecuteNonQuery(sql);
        }
        public static List<ProgramEvent> GetProgramEventsByProgramID(int ProgramID)
        {
            // Returns every event of the program with no filter on IsRetired, so retired events
            // are included.
            var sql = "select * from tblProgramEvent where fkProgramID = " + ProgramID;
            return GetProgramEventsBySQL(sql);
        }

        public static ProgramEvent GetProgramEventByMainSystemID(int TargetMainSystemID)
        {
            var sql = "select * from tblProgramEvent where MainSystemID = " + TargetMainSystemID;
            // Only the first matching row is returned, or null when none match. If several rows
            // share a MainSystemID, which one comes back depends on the query's row order.
            return GetFirstProgramEventBySQL(sql);
        }
    }
}
