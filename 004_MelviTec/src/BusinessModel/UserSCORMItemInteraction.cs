/*
 * Maps each row of tblUserSCORMItemInteraction to an object whose column properties record, field
 * by field, whether a setter changed them. Static finders build SQL text and pass it to
 * GetUserSCORMItemInteractionsBySQL, which runs it under Repository.Locker and returns a list.
 * Setters raise a dirty flag only when the new value differs, IsDirty ORs all eleven flags, and
 * UnsetDirtyFlag clears them. HandleObjectChanged copies fields from another instance of the same
 * type but keeps any field this instance has marked dirty. All instances share one static change
 * tracker, which the base class reaches through ModelChangeManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace MelviTec.BusinessModel
{
    /// <summary>
    /// The Table attribute binds the class to tblUserSCORMItemInteraction. Properties with no
    /// Column attribute are mapped by sqlite-net to columns of the same name, which the
    /// MainSystemID map queries below rely on.
    /// </summary>
    [SQLite.Table("tblUserSCORMItemInteraction")]
    public class UserSCORMItemInteraction : DbModelBase
    {
        #region " Backing Fields "
        /// <summary>
        /// Each backing field is paired with an IsDirty flag that starts false. Only the matching
        /// setter sets it to true; the full constructor and HandleObjectChanged write the field
        /// directly and leave the flag as it was.
        /// </summary>
        private int m_userSCORMItemID;
        private bool m_userSCORMItemIDIsDirty = false; //Flag indicates if this property has been updated after loading.
        private string m_interactionIdentifier;
        private bool m_interactionIdentifierIsDirty = false; //Flag indicates if this property has been updated after loading.
        private int m_interactionIndex;
        private bool m_interactionIndexIsDirty = false; //Flag indicates if this property has been updated after loading.
        private DateTime m_completedDate;
        private bool m_completedDateIsDirty = false; //Flag indicates if this property has been updated after loading.
        private int m_sCORMInteractionTypeID;
        private bool m_sCORMInteractionTypeIDIsDirty = false; //Flag indicates if this property has been updated after loading.
        private string m_responsePattern;
        private bool m_responsePatternIsDirty = false; //Flag indicates if this property has been updated after loading.
        private double? m_weighting;
        private bool m_weightingIsDirty = false; //Flag indicates if this property has been updated after loading.
        private string m_studentResponse;
        private bool m_studentResponseIsDirty = false; //Flag indicates if this property has been updated after loading.
        private string m_result;
        private bool m_resultIsDirty = false; //Flag indicates if this property has been updated after loading.
        private double? m_latencyInSeconds;
        private bool m_latencyInSecondsIsDirty = false; //Flag indicates if this property has been updated after loading.
        private int? m_mainSystemID;
        private bool m_mainSystemIDIsDirty = false; //Flag indicates if this property has been updated after loading.
        #endregion

        #region " Alternate Key Static Methods "


        /// <summary>
        /// Walks interaction to item to module by their key columns and keeps rows whose module
        /// belongs to the given learning activity. Only interaction columns are selected, giving
        /// one object per matching interaction. Interactions whose item or module row is absent
        /// drop out of the inner joins.
        /// </summary>
        public static List<UserSCORMItemInteraction> GetUserSCORMItemInteractionsByUserLearningActivityID(int aUserLearningActivityID)
        {
            string vSQL = string.Format("SELECT tblUserSCORMItemInteraction.* FROM tblUserSCORMItemInteraction INNER JOIN tblUserSCORMItem\n" +
                "ON tblUserSCORMItemInteraction.fkUserSCORMItemID = tblUserSCORMItem.pkUserSCORMItemID INNER JOIN tblUserSCORMModule\n" +
                "ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID\n" +
                "WHERE tblUserSCORMModule.fkUserLearningActivityID={0}", aUserLearningActivityID);
            return GetUserSCORMItemInteractionsBySQL(vSQL);
        }


        /// <summary>
        /// Adds one more join to tblUserLearningActivity so the filter is on that activity's user.
        /// For user 5 it returns every interaction under any activity with fkUserID=5.
        /// </summary>
        public static List<UserSCORMItemInteraction> GetUserSCORMItemInteractionsByUserID(int aUserID)
        {
            string vSQL = string.Format("SELECT tblUserSCORMItemInteraction.* FROM tblUserSCORMItemInteraction INNER JOIN tblUserSCORMItem\n" +
                "ON tblUserSCORMItemInteraction.fkUserSCORMItemID = tblUserSCORMItem.pkUserSCORMItemID INNER JOIN tblUserSCORMModule\n" +
                "ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID INNER JOIN tblUserLearningActivity\n" +
                "ON tblUserSCORMModule.fkUserLearningActivityID =  tblUserLearningActivity.pkUserLearningActivityID\n" +
                "WHERE tblUserLearningActivity.fkUserID={0}", aUserID);
            return GetUserSCORMItemInteractionsBySQL(vSQL);
        }

        /// <summary>
        /// The ID list is joined with commas, so [3, 7, 9] becomes IN (3,7,9).
        /// </summary>
        public static List<UserSCORMItemInteraction> GetUserSCORMInteractionsByUserSCORMItemIDList(List<int> aUserSCORMItemIDList)
        {
            string vSQL = string.Format("SELECT * FROM tblUserSCORMItemInteraction WHERE fkUserSCORMItemID IN ({0})",
                string.Join(",", aUserSCORMItemIDList));
            return GetUserSCORMItemInteractionsBySQL(vSQL);

        }
        #endregion

        #region " Primary Key "
        /// <summary>
        /// sqlite-net assigns this on insert because of AutoIncrement. Before that it holds the int
        /// default 0, and PrimaryKey returns it unchanged.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.Column("pkUserSCORMItemInteractionID")]
        public int UserSCORMItemInteractionID { get; set; }

        #endregion

        #region " Foreign Key "
        [SQLite.Column("fkUserSCORMItemID")]
        public int UserSCORMItemID
        {
            get { return m_userSCORMItemID; }
            set
            {
                // The equality check keeps a repeated assignment from marking the field dirty, so
                // setting the same ID twice leaves IsDirty as it was.
                if (m_userSCORMItemID != value)
                {
                    m_userSCORMItemID = value;
                    m_userSCORMItemIDIsDirty = true;

                }
            }
        }
        #endregion


        #region " Public Properties"


        public string InteractionIdentifier
        {
            get { return m_interactionIdentifier; }
            set
            {
                // String != compares contents, so assigning an equal but distinct string instance
                // does not mark the field dirty, while changing null to "" does.
                if (m_interactionIdentifier != value)
                {
                    m_interactionIdentifier = value;
                    m_interactionIdentifierIsDirty = true;

                }
            }
        }



        public int InteractionIndex
        {
            get { return m_interactionIndex; }
            set
            {
                if (m_interactionIndex != value)
                {
                    m_interactionIndex = value;
                    m_interactionIndexIsDirty = true;

                }
            }
        }



        public DateTime CompletedDate
        {
            get { return m_completedDate; }
            set
            {
                // DateTime equality compares ticks only, so a value that differs only in Kind
                // counts as unchanged.
                if (m_completedDate != value)
                {
                    m_completedDate = value;
                    m_completedDateIsDirty = true;

                }
            }
        }

        /// <summary>
        /// Mapped to fkSCORMInteractionTypeID, the column that
        /// GetUserSCORMItemInteractionsBySCORMInteractionTypeID filters on.
        /// </summary>
        [SQLite.Column("fkSCORMInteractionTypeID")]
        public int SCORMInteractionTypeID
        {
            get { return m_sCORMInteractionTypeID; }
            set
            {
                if (m_sCORMInteractionTypeID != value)
                {
                    m_sCORMInteractionTypeID = value;
                    m_sCORMInteractionTypeIDIsDirty = true;

                }
            }
        }



        public string ResponsePattern
        {
            get { return m_responsePattern; }
            set
            {
                if (m_responsePattern != value)
                {
                    m_responsePattern = value;
                    m_responsePatternIsDirty = true;

                }
            }
        }



        public double? Weighting
        {
            get { return m_weighting; }
            set
            {
                // The comparison on double? is lifted: null to null is equal and leaves the flag
                // alone, while null to 0.5 or 0.5 to null counts as a change.
                if (m_weighting != value)
                {
                    m_weighting = value;
                    m_weightingIsDirty = true;

                }
            }
        }



        public string StudentResponse
        {
            get { return m_studentResponse; }
            set
            {
                if (m_studentResponse != value)
                {
                    m_studentResponse = value;
                    m_studentResponseIsDirty = true;

                }
            }
        }



        public string Result
        {
            get { return m_result; }
            set
            {
                if (m_result != value)
                {
                    m_result = value;
                    m_resultIsDirty = true;

                }
            }
        }



        public double? LatencyInSeconds
        {
            get { return m_latencyInSeconds; }
            set
            {
                if (m_latencyInSeconds != value)
                {
                    m_latencyInSeconds = value;
                    m_latencyInSecondsIsDirty = true;

                }
            }
        }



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
        #endregion



        #region " CTOR "
        public UserSCORMItemInteraction()
        {

        }

        /// <summary>
        /// Writes the backing fields directly instead of going through the setters, so an object
        /// built here reports IsDirty false until a property is set afterwards.
        /// UserSCORMItemInteractionID is not assigned and stays 0.
        /// </summary>
        public UserSCORMItemInteraction(int NewUserSCORMItemID, string NewInteractionIdentifier, int NewInteractionIndex, DateTime NewCompletedDate, int NewSCORMInteractionTypeID, string NewResponsePattern, double? NewWeighting, string NewStudentResponse, string NewResult, double? NewLatencyInSeconds, int? NewMainSystemID)
        {


            m_userSCORMItemID = NewUserSCORMItemID;
            m_interactionIdentifier = NewInteractionIdentifier;
            m_interactionIndex = NewInteractionIndex;
            m_completedDate = NewCompletedDate;
            m_sCORMInteractionTypeID = NewSCORMInteractionTypeID;
            m_responsePattern = NewResponsePattern;
            m_weighting = NewWeighting;
            m_studentResponse = NewStudentResponse;
            m_result = NewResult;
            m_latencyInSeconds = NewLatencyInSeconds;
            m_mainSystemID = NewMainSystemID;
        }
        #endregion


        #region " Lineage "
        /// <summary>
        /// Static, so every UserSCORMItemInteraction shares this one tracker; the base class gets
        /// it via ModelChangeManager.
        /// </summary>
        static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();
        #endregion

        #region " DbModelBase Members "

        public override int PrimaryKey
        {
            get { return this.UserSCORMItemInteractionID; }
        }

        public override bool IsDirty
        {
            get
            {
                // True when any one of the eleven flags is set. It never compares against stored
                // values, so setting a field and then setting it back still leaves the object
                // dirty.
                return this.m_userSCORMItemIDIsDirty || m_interactionIdentifierIsDirty || m_interactionIndexIsDirty || m_completedDateIsDirty || m_sCORMInteractionTypeIDIsDirty || m_responsePatternIsDirty || m_weightingIsDirty || m_studentResponseIsDirty || m_resultIsDirty || m_latencyInSecondsIsDirty || m_mainSystemIDIsDirty;
            }
        }


        protected override DbModelBase.ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        /// <summary>
        /// Sets the dirty flag to false for all public properties.
        /// WILL NOT CHANGE THE STATE OF THE PARENT OR THE CHANGE TRACKER STATE.
        /// ONLY TRACKED BY SET OVERRIDE OF PROPERTIES.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_userSCORMItemIDIsDirty = false;
            m_interactionIdentifierIsDirty = false;
            m_interactionIndexIsDirty = false;
            m_completedDateIsDirty = false;
            m_sCORMInteractionTypeIDIsDirty = false;
            m_responsePatternIsDirty = false;
            m_weightingIsDirty = false;
            m_studentResponseIsDirty = false;
            m_resultIsDirty = false;
            m_latencyInSecondsIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Refreshes this instance from another instance while keeping local edits: each field is
        /// overwritten from sender only if its own flag is false. Example: if this object changed
        /// Result but not Weighting, a sender with Result "x" and Weighting 2 updates only
        /// Weighting, to 2. Fields are written directly, so no flag changes here.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, System.EventArgs e)
        {
            //Save a reference to the object that is underneath us in the lineage. (A Parent)
            UserSCORMItemInteraction objChildObj = sender as UserSCORMItemInteraction;

            //Do not change the properties if we are called from ourselves (Dependancy issue).
            if (this == objChildObj)
                return;

            if (!m_userSCORMItemIDIsDirty)
            {
                m_userSCORMItemID = objChildObj.UserSCORMItemID;
            }

            if (!m_interactionIdentifierIsDirty)
            {
                m_interactionIdentifier = objChildObj.InteractionIdentifier;
            }

            if (!m_interactionIndexIsDirty)
            {
                m_interactionIndex = objChildObj.InteractionIndex;
            }

            if (!m_completedDateIsDirty)
            {
                m_completedDate = objChildObj.CompletedDate;
            }

            if (!m_sCORMInteractionTypeIDIsDirty)
            {
                m_sCORMInteractionTypeID = objChildObj.SCORMInteractionTypeID;
            }

            if (!m_responsePatternIsDirty)
            {
                m_responsePattern = objChildObj.ResponsePattern;
            }

            if (!m_weightingIsDirty)
            {
                m_weighting = objChildObj.Weighting;
            }

            if (!m_studentResponseIsDirty)
            {
                m_studentResponse = objChildObj.StudentResponse;
            }

            if (!m_resultIsDirty)
            {
                m_result = objChildObj.Result;
            }

            if (!m_latencyInSecondsIsDirty)
            {
                m_latencyInSeconds = objChildObj.LatencyInSeconds;
            }

            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = objChildObj.MainSystemID;
            }
        }



        /// <summary>
        /// Delegates to DbModelBase.Save and returns its int result unchanged.
        /// </summary>
        public override int Save()
        {
            return base.Save();
        }

        #endregion
        #region " DB Interaction Static CRUD Methods "

        /// <summary>
        /// Passes the typed list to the base class's static SaveAll.
        /// </summary>
        public static void SaveAll(List<UserSCORMItemInteraction> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<UserSCORMItemInteraction> GetAllUserSCORMItemInteractions()
        {
            // ToList runs inside the lock, so the table is read while Repository.Locker is held
            // and not later, when the caller enumerates.
            lock (Repository.Locker) { return Repository.Instance.Table<UserSCORMItemInteraction>().Select(i => i).ToList(); }
        }

        public static UserSCORMItemInteraction GetUserSCORMItemInteractionByUserSCORMItemInteractionID(int UserSCORMItemInteractionID)
        {
            // C# lock is re-entrant for the same thread, so taking Locker here and again in
            // GetFirstUserSCORMItemInteractionBySQL and GetUserSCORMItemInteractionsBySQL does not
            // block.
            lock (Repository.Locker)
            {
                string vSQL = String.Format("select * from tblUserSCORMItemInteraction where pkUserSCORMItemInteractionID = {0}", UserSCORMItemInteractionID);
                return GetFirstUserSCORMItemInteractionBySQL(vSQL);
            }
        }

        public static List<UserSCORMItemInteraction> GetUserSCORMItemInteractionsByUserSCORMItemInteractionIDs(List<int> UserSCORMItemInteractionIDs)
        {
            // A null or empty list returns a new empty list without touching the database, so an
            // empty IN () clause is never built here.
            if (UserSCORMItemInteractionIDs == null || UserSCORMItemInteractionIDs.Count == 0)
            {
                return new List<UserSCORMItemInteraction>(); //Return an empty list.
            }
            else
            {
                string vSQL = String.Format("select * from tblUserSCORMItemInteraction where pkUserSCORMItemInteractionID in ({0})", String.Join<int>(",", UserSCORMItemInteractionIDs.ToArray()));
                return GetUserSCORMItemInteractionsBySQL(vSQL);
            }
        }

        /// <summary>
        /// Both map methods run the same select with the two columns in opposite order, and
        /// SQL.ExecuteIntIntDictionary builds the dictionary from the result.
        /// </summary>
        public static Dictionary<int, int> GetUserSCORMItemInteractionIDToMainSystemIDMap()
        {
            string vSQL = "SELECT pkUserSCORMItemInteractionID, MainSystemID FROM tblUserSCORMItemInteraction";
            return SQL.ExecuteIntIntDictionary(vSQL);
        }

        public static Dictionary<int, int> GetMainSystemIDToUserSCORMItemInteractionIDMap()
        {
            string vSQL = "SELECT MainSystemID, pkUserSCORMItemInteractionID FROM tblUserSCORMItemInteraction";
            return SQL.ExecuteIntIntDictionary(vSQL);
        }

        public static List<UserSCORMItemInteraction> GetUserSCORMItemInteractionsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // Query fills one object per row through sqlite-net's column mapping. Every finder
                // in this class ends up here.
                return Repository.Instance.Query<UserSCORMItemInteraction>(sql).ToList();
            }
        }

        public static UserSCORMItemInteraction GetFirstUserSCORMItemInteractionBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // Runs the full query and takes the first element. With no ORDER BY, the row
                // picked follows the database's return order, and a query that matches nothing
                // returns null.
                List<UserSCORMItemInteraction> vList = GetUserSCORMItemInteractionsBySQL(sql);
                if (vList == null || vList.Count == 0)
                {
                    return null;
                }
                else
                {
                    return vList[0];
                }
            }
        }


        //DOES NOT SAVE OR TRACK THE CURRENT CHANGE.
        public static void DeleteUserSCORMItemInteractionByUserSCORMItemInteractionIDList(List<int> aUserSCORMItemInteractionIDList)
        {
            // Runs the DELETE directly through SQL.ExecuteNonQuery, and instances already loaded
            // for these IDs keep their values. The list [5, 8] becomes IN(5,8).
            string vSQL = string.Format("DELETE FROM tblUserSCORMItemInteraction WHERE pkUserSCORMItemInteractionID IN({0})",
                    string.Join(",", aUserSCORMItemInteractionIDList));
            SQL.ExecuteNonQuery(vSQL);
        }


        /// <summary>
        /// Get all records for by SCORMInteractionTypeID
        /// </summary>
        /// <param name="SCORMInteractionTypeID"></param>
        /// <remarks></remarks>
        public static List<UserSCORMItemInteraction> GetUserSCORMItemInteractionsBySCORMInteractionTypeID(int SCORMInteractionTypeID)
        {
            // The int parameter is appended to the SQL text, so the filter is
            // fkSCORMInteractionTypeID equal to that number.
            string vSQL = "select * from tblUserSCORMItemInteraction where fkSCORMInteractionTypeID = " + SCORMInteractionTypeID;
            return GetUserSCORMItemInteractionsBySQL(vSQL);
        }

        public static List<UserSCORMItemInteraction> GetUserSCORMItemInteractionsByUserSCORMItemID(int UserSCORMItemID)
        {
            // Returns all interactions of one item, matching on fkUserSCORMItemID.
            string vSQL = "select * from tblUserSCORMItemInteraction where fkUserSCORMItemID = " + UserSCORMItemID;
            return GetUserSCORMItemInteractionsBySQL(vSQL);
        }

        #endregion
    }
}
