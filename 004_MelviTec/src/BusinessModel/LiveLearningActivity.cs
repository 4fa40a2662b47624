/*
 * Maps rows of tblLiveLearningActivity, which tie a learning activity to a registration URL
 * string, to objects that record which fields were edited, plus static helpers that read, key-map
 * and delete rows. Setters raise a field's dirty flag only on a real change. IsDirty and
 * UnsetDirtyFlag expose and reset those flags for DbModelBase. A static ModelChangeTracker is
 * shared by all instances, and HandleObjectChanged copies a changed instance's values into fields
 * not edited here. Lookups by activity come in two forms: one returns the first matching row, the
 * other the full list.
 */
namespace MelviTec.BusinessModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SQLite;

    [Table("tblLiveLearningActivity")]
    public class LiveLearningActivity : DbModelBase
    {
        /// <summary>
        /// One tracker for the whole class, returned by ModelChangeManager.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        private int m_learningActivityID;
        private bool m_learningActivityIDIsDirty;
        /// <summary>
        /// The URL's string is stored as given and never checked here.
        /// </summary>
        private string m_registrationURL;
        private bool m_registrationURLIsDirty;
        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;


        [PrimaryKey, AutoIncrement, Column("pkLiveLearningActivityID")]
        public int LiveLearningActivityID { get; set; }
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
        public string RegistrationURL
        { 
            get { return m_registrationURL; }
            set
            {
                // String != compares contents, so assigning an equal string leaves the flag down;
                // null and an empty string count as different.
                if (m_registrationURL != value)
                {
                    m_registrationURL = value;
                    m_registrationURLIsDirty = true;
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


        public LiveLearningActivity()
        {
        }

        /// <summary>
        /// Sets the backing fields directly, so construction leaves IsDirty false.
        /// </summary>
        public LiveLearningActivity(int NewLearningActivityID, string NewRegistrationURL, int NewMainSystemID)
        {
            this.m_learningActivityID = NewLearningActivityID;
            this.m_registrationURL = NewRegistrationURL;
            this.m_mainSystemID = NewMainSystemID;
        }


        /// <summary>
        /// Returns the first live row for the activity, or null when none exists, through
        /// GetFirstLiveLearningActivityBySQL.
        /// </summary>
        public static LiveLearningActivity GetLiveLearningActivityByLearningActivityID(int learningActivityID)
        {
            return GetFirstLiveLearningActivityBySQL("SELECT * FROM tblLiveLearningActivity WHERE fkLearningActivityID = " + learningActivityID.ToString());
        }

        public override int PrimaryKey
        {
            get
            {
                return this.LiveLearningActivityID;
            }
        }
        /// <summary>
        /// Only three fields are tracked here; changing the primary key alone does not count.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return this.m_learningActivityIDIsDirty ||
                    this.m_registrationURLIsDirty ||
                    this.m_mainSystemIDIsDirty;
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
        /// Clears the three flags together so the next merge may overwrite every field.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            this.m_learningActivityIDIsDirty = false;
            this.m_registrationURLIsDirty = false;
            this.m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Fields edited here keep their values, and the rest take the sender's values. Writing
        /// backing fields keeps the merge from raising flags.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            LiveLearningActivity senderAsThisClass = sender as LiveLearningActivity;

            // No copy is needed when the change came from this object.
            if (this == senderAsThisClass) { return; }

            if (!m_learningActivityIDIsDirty) { this.m_learningActivityID = senderAsThisClass.LearningActivityID; }
            // The sender's URL reference is taken as is.
            if (!m_registrationURLIsDirty) { this.m_registrationURL = senderAsThisClass.RegistrationURL; }
            if (!m_mainSystemIDIsDirty) { this.m_mainSystemID = senderAsThisClass.MainSystemID; }
        }


        public override int Save()
        {
            return base.Save();
        }

        /// <summary>
        /// Hides the base's static SaveAll for a typed list and forwards it unchanged.
        /// </summary>
        public new static void SaveAll(List<LiveLearningActivity> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }


        /// <summary>
        /// Loads the whole table under Repository.Locker through an identity Select.
        /// </summary>
        public static List<LiveLearningActivity> GetAllLiveLearningActivitys()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<LiveLearningActivity>().Select(i => i).ToList();
            }
        }
        public static LiveLearningActivity GetLiveLearningActivityByLiveLearningActivityID(int LiveLearningActivityID)
        {
            lock (Repository.Locker)
            {
                // The int id formats as a bare number; GetFirst... re-enters the same lock on this
                // thread.
                string SQLString = string.Format("select * from tblLiveLearningActivity where pkLiveLearningActivityID = {0}", LiveLearningActivityID);

                return GetFirstLiveLearningActivityBySQL(SQLString);
            }
        }
        public static List<LiveLearningActivity> GetLiveLearningActivitysByLiveLearningActivityIDs(List<int> LiveLearningActivityIDs)
        {
            // Null or empty input returns an empty list and skips the query.
            if (LiveLearningActivityIDs == null || LiveLearningActivityIDs.Count == 0) { return new List<LiveLearningActivity>(); }

            // For example, ids [4, 6] produce "in (4,6)".
            string SQLString = string.Format("select * from tblLiveLearningActivity where pkLiveLearningActivityID in ({0})", string.Join(",", LiveLearningActivityIDs.ToArray()));

            return GetLiveLearningActivitysBySQL(SQLString);
        }
        /// <summary>
        /// Local key mapped to MainSystemID; the next method swaps key and value.
        /// </summary>
        public static Dictionary<int, int> GetLiveLearningActivityIDToMainSystemIDMap()
        {
            string SQLString = string.Format("SELECT pkLiveLearningActivityID, MainSystemID FROM tblLiveLearningActivity");

            return SQL.ExecuteIntIntDictionary(SQLString);
        }
        public static Dictionary<int, int> GetMainSystemIDToLiveLearningActivityIDMap()
        {
            string SQLString = string.Format("SELECT MainSystemID, pkLiveLearningActivityID FROM tblLiveLearningActivity");

            return SQL.ExecuteIntIntDictionary(SQLString);
        }
        /// <summary>
        /// The row queries end here and hold Repository.Locker until the rows are listed.
        /// </summary>
        public static List<LiveLearningActivity> GetLiveLearningActivitysBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<LiveLearningActivity>(sql).ToList();
            }
        }
        public static LiveLearningActivity GetFirstLiveLearningActivityBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<LiveLearningActivity> List = GetLiveLearningActivitysBySQL(sql);

                // An empty result gives null, otherwise the first row.
                if (List == null || List.Count == 0) { return null; }

                return List[0];
            }
        }
        public static void DeleteLiveLearningActivityByLiveLearningActivityIDList(List<int> aLiveLearningActivityIDList)
        {
            // Removes all listed keys in one statement, ids comma-joined.
            string SQLString = string.Format("DELETE FROM tblLiveLearningActivity WHERE pkLiveLearningActivityID IN({0})", string.Join(",", aLiveLearningActivityIDList));

            SQL.ExecuteNonQuery(SQLString);
        }

        /// <summary>
        /// Unlike GetLiveLearningActivityByLearningActivityID, this returns every matching row, not
        /// just the first.
        /// </summary>
        public static List<LiveLearningActivity> GetLiveLearningActivitysByLearningActivityID(int LearningActivityID)
        {
            string SQLString = "select * from tblLiveLearningActivity where fkLearningActivityID = " + LearningActivityID.ToString();

            return GetLiveLearningActivitysBySQL(SQLString);
        }

    }
}
