/*
 * Maps rows of tblUserSCORMItemInteractionObjective, each linking an interaction row to an
 * objective identifier and index, to objects that track changes field by field. Four setters raise
 * dirty flags only on a real change, IsDirty ORs them and UnsetDirtyFlag clears them. Static
 * finders compose SQL text and pass it to GetUserSCORMItemInteractionObjectivesBySQL, which reads
 * under Repository.Locker. HandleObjectChanged pulls values from another instance into fields not
 * changed locally, and one static change tracker is shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace MelviTec.BusinessModel
{
    /// <summary>
    /// Binds the class to tblUserSCORMItemInteractionObjective. Properties without a Column
    /// attribute, such as ObjectiveIdentifier and MainSystemID, map to columns of the same name.
    /// </summary>
    [SQLite.Table("tblUserSCORMItemInteractionObjective")]
    public class UserSCORMItemInteractionObjective : DbModelBase
    {
        #region " Backing Fields "
        /// <summary>
        /// Each flag starts false and only its setter raises it; the constructor and
        /// HandleObjectChanged assign fields directly.
        /// </summary>
        private int m_userSCORMItemInteractionID;
        private bool m_userSCORMItemInteractionIDIsDirty = false; //Flag indicates if this property has been updated after loading.
        private string m_objectiveIdentifier;
        private bool m_objectiveIdentifierIsDirty = false; //Flag indicates if this property has been updated after loading.
        private int m_interactionObjectiveIndex;
        private bool m_interactionObjectiveIndexIsDirty = false; //Flag indicates if this property has been updated after loading.
        private int? m_mainSystemID;
        private bool m_mainSystemIDIsDirty = false; //Flag indicates if this property has been updated after loading.
        #endregion

        #region " Alternate Key Static Methods "


        /// <summary>
        /// Joins objective to interaction to item to module and keeps rows whose module has the
        /// given learning activity. Objectives whose interaction, item or module row is missing
        /// drop out of the inner joins.
        /// </summary>
        public static List<UserSCORMItemInteractionObjective> GetUserSCORMItemInteractionObjectivesByUserLearningActivityID(int aUserLearningActivityID)
        {
            string vSQL =
                string.Format("SELECT tblUserSCORMItemInteractionObjective.* FROM tblUserSCORMItemInteractionObjective INNER JOIN tblUserSCORMItemInteraction\n" +
                "ON tblUserSCORMItemInteractionObjective.fkUserSCORMItemInteractionID = tblUserSCORMItemInteraction.pkUserSCORMItemInteractionID INNER JOIN tblUserSCORMItem\n" +
                "ON tblUserSCORMItemInteraction.fkUserSCORMItemID = tblUserSCORMItem.pkUserSCORMItemID INNER JOIN tblUserSCORMModule\n" +
                "ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID\n" +
                "WHERE tblUserSCORMModule.fkUserLearningActivityID={0}", aUserLearningActivityID);
            return GetUserSCORMItemInteractionObjectivesBySQL(vSQL);

        }



        /// <summary>
        /// Extends the chain one more step to tblUserLearningActivity and filters on its fkUserID,
        /// giving every objective recorded for that user across all activities.
        /// </summary>
        public static List<UserSCORMItemInteractionObjective> GetUserSCORMItemInteractionObjectivesByUserID(int aUserID)
        {
            string vSQL =
               string.Format("SELECT tblUserSCORMItemInteractionObjective.* FROM tblUserSCORMItemInteractionObjective INNER JOIN tblUserSCORMItemInteraction\n" +
               "ON tblUserSCORMItemInteractionObjective.fkUserSCORMItemInteractionID = tblUserSCORMItemInteraction.pkUserSCORMItemInteractionID INNER JOIN tblUserSCORMItem\n" +
               "ON tblUserSCORMItemInteraction.fkUserSCORMItemID = tblUserSCORMItem.pkUserSCORMItemID INNER JOIN tblUserSCORMModule\n" +
               "ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID INNER JOIN tblUserLearningActivity\n" +
               "ON tblUserSCORMModule.fkUserLearningActivityID = tblUserLearningActivity.pkUserLearningActivityID\n" +
               "WHERE tblUserLearningActivity.fkUserID={0}", aUserID);
            return GetUserSCORMItemInteractionObjectivesBySQL(vSQL);

        }

        /// <summary>
        /// One join is enough because the item ID is stored on the interaction row. Item IDs [4, 6]
        /// give IN (4,6), returning the objectives of every interaction of those items.
        /// </summary>
        public static List<UserSCORMItemInteractionObjective> GetUserSCORMItemInteractionObjectiveByUserSCORMItemIDList(List<int> aUserSCORMItemIDList)
        {
            string vSQL =
                "SELECT tblUserSCORMItemInteractionObjective.* FROM tblUserSCORMItemInteractionObjective INNER JOIN tblUserSCORMItemInteraction\n" +
                "ON tblUserSCORMItemInteractionObjective.fkUserSCORMItemInteractionID =  tblUserSCORMItemInteraction.pkUserSCORMItemInteractionID\n" +
                "WHERE  tblUserSCORMItemInteraction.fkUserSCORMItemID IN (" + string.Join(",", aUserSCORMItemIDList) + ")";
            return GetUserSCORMItemInteractionObjectivesBySQL(vSQL);
        }
        #endregion

        #region " Primary Key "
        /// <summary>
        /// Auto-incremented key assigned by sqlite-net on insert; it is 0 until then, and
        /// PrimaryKey returns it.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.Column("pkUserSCORMItemInteractionObjectiveID")]
        public int UserSCORMItemInteractionObjectiveID { get; set; }

        #endregion

        #region " Foreign Key "
        /// <summary>
        /// Mapped to fkUserSCORMItemInteractionID, the column that
        /// GetUserSCORMItemInteractionObjectivesByUserSCORMItemInteractionID filters on.
        /// </summary>
        [SQLite.Column("fkUserSCORMItemInteractionID")]
        public int UserSCORMItemInteractionID
        {
            get { return m_userSCORMItemInteractionID; }
            set
            {
                // Assigning the current value again leaves the flag untouched, so only a real
                // change makes IsDirty true.
                if (m_userSCORMItemInteractionID != value)
                {
                    m_userSCORMItemInteractionID = value;
                    m_userSCORMItemInteractionIDIsDirty = true;

                }
            }
        }
        #endregion


        #region " Public Properties"


        public string ObjectiveIdentifier
        {
            get { return m_objectiveIdentifier; }
            set
            {
                if (m_objectiveIdentifier != value)
                {
                    m_objectiveIdentifier = value;
                    m_objectiveIdentifierIsDirty = true;

                }
            }
        }



        public int InteractionObjectiveIndex
        {
            get { return m_interactionObjectiveIndex; }
            set
            {
                if (m_interactionObjectiveIndex != value)
                {
                    m_interactionObjectiveIndex = value;
                    m_interactionObjectiveIndexIsDirty = true;

                }
            }
        }



        public int? MainSystemID
        {
            get { return m_mainSystemID; }
            set
            {
                // The int? comparison is lifted: null to null counts as equal, and null to 12 or
                // 12 to null counts as a change.
                if (m_mainSystemID != value)
                {
                    m_mainSystemID = value;
                    m_mainSystemIDIsDirty = true;

                }
            }
        }
        #endregion



        #region " CTOR "
        public UserSCORMItemInteractionObjective()
        {

        }

        /// <summary>
        /// Sets fields directly, so the new object starts with IsDirty false. Its key is not
        /// assigned and stays 0.
        /// </summary>
        public UserSCORMItemInteractionObjective(int NewUserSCORMItemInteractionID, string NewObjectiveIdentifier, int NewInteractionObjectiveIndex, int? NewMainSystemID)
        {


            m_userSCORMItemInteractionID = NewUserSCORMItemInteractionID;
            m_objectiveIdentifier = NewObjectiveIdentifier;
            m_interactionObjectiveIndex = NewInteractionObjectiveIndex;
            m_mainSystemID = NewMainSystemID;
        }
        #endregion


        #region " Lineage "
        /// <summary>
        /// Static, and a separate field from the interaction class's tracker, so all objective
        /// instances share this one.
        /// </summary>
        static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();
        #endregion

        #region " DbModelBase Members "

        public override int PrimaryKey
        {
            get { return this.UserSCORMItemInteractionObjectiveID; }
        }

        public override bool IsDirty
        {
            get
            {
                // True if any of the four flags is set. Setting a field back to its earlier value
                // does not clear its flag.
                return this.m_userSCORMItemInteractionIDIsDirty || m_objectiveIdentifierIsDirty || m_interactionObjectiveIndexIsDirty || m_mainSystemIDIsDirty;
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
            m_userSCORMItemInteractionIDIsDirty = false;
            m_objectiveIdentifierIsDirty = false;
            m_interactionObjectiveIndexIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Copies each field from sender unless this instance changed it. For example, with
        /// ObjectiveIdentifier edited locally and a sender whose index is 3, only
        /// InteractionObjectiveIndex becomes 3. No flags are touched.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, System.EventArgs e)
        {
            //Save a reference to the object that is underneath us in the lineage. (A Parent)
            UserSCORMItemInteractionObjective objChildObj = sender as UserSCORMItemInteractionObjective;

            //Do not change the properties if we are called from ourselves (Dependancy issue).
            if (this == objChildObj)
                return;

            if (!m_userSCORMItemInteractionIDIsDirty)
            {
                m_userSCORMItemInteractionID = objChildObj.UserSCORMItemInteractionID;
            }

            if (!m_objectiveIdentifierIsDirty)
            {
                m_objectiveIdentifier = objChildObj.ObjectiveIdentifier;
            }

            if (!m_interactionObjectiveIndexIsDirty)
            {
                m_interactionObjectiveIndex = objChildObj.InteractionObjectiveIndex;
            }

            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = objChildObj.MainSystemID;
            }
        }



        /// <summary>
        /// Delegates to DbModelBase.Save and returns its result unchanged.
        /// </summary>
        public override int Save()
        {
            return base.Save();
        }

        #endregion
        #region " DB Interaction Static CRUD Methods "

        public static void SaveAll(List<UserSCORMItemInteractionObjective> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<UserSCORMItemInteractionObjective> GetAllUserSCORMItemInteractionObjectives()
        {
            // ToList forces the read while Repository.Locker is held, instead of deferring it to
            // the caller's enumeration.
            lock (Repository.Locker) { return Repository.Instance.Table<UserSCORMItemInteractionObjective>().Select(i => i).ToList(); }
        }

        public static UserSCORMItemInteractionObjective GetUserSCORMItemInteractionObjectiveByUserSCORMItemInteractionObjectiveID(int UserSCORMItemInteractionObjectiveID)
        {
            // The lock is re-entrant, so GetFirstUserSCORMItemInteractionObjectiveBySQL and
            // GetUserSCORMItemInteractionObjectivesBySQL take it again on this thread without
            // blocking.
            lock (Repository.Locker)
            {
                string vSQL = String.Format("select * from tblUserSCORMItemInteractionObjective where pkUserSCORMItemInteractionObjectiveID = {0}", UserSCORMItemInteractionObjectiveID);
                return GetFirstUserSCORMItemInteractionObjectiveBySQL(vSQL);
            }
        }

        public static List<UserSCORMItemInteractionObjective> GetUserSCORMItemInteractionObjectivesByUserSCORMItemInteractionObjectiveIDs(List<int> UserSCORMItemInteractionObjectiveIDs)
        {
            // Null or empty input returns a new empty list and skips the database.
            if (UserSCORMItemInteractionObjectiveIDs == null || UserSCORMItemInteractionObjectiveIDs.Count == 0)
            {
                return new List<UserSCORMItemInteractionObjective>(); //Return an empty list.
            }
            else
            {
                string vSQL = String.Format("select * from tblUserSCORMItemInteractionObjective where pkUserSCORMItemInteractionObjectiveID in ({0})", String.Join<int>(",", UserSCORMItemInteractionObjectiveIDs.ToArray()));
                return GetUserSCORMItemInteractionObjectivesBySQL(vSQL);
            }
        }

        /// <summary>
        /// Same select as the reverse map below with the two columns swapped;
        /// SQL.ExecuteIntIntDictionary turns the result into the dictionary.
        /// </summary>
        public static Dictionary<int, int> GetUserSCORMItemInteractionObjectiveIDToMainSystemIDMap()
        {
            string vSQL = "SELECT pkUserSCORMItemInteractionObjectiveID, MainSystemID FROM tblUserSCORMItemInteractionObjective";
            return SQL.ExecuteIntIntDictionary(vSQL);
        }

        public static Dictionary<int, int> GetMainSystemIDToUserSCORMItemInteractionObjectiveIDMap()
        {
            string vSQL = "SELECT MainSystemID, pkUserSCORMItemInteractionObjectiveID FROM tblUserSCORMItemInteractionObjective";
            return SQL.ExecuteIntIntDictionary(vSQL);
        }

        public static List<UserSCORMItemInteractionObjective> GetUserSCORMItemInteractionObjectivesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // Every finder in this class reaches the database through this call.
                return Repository.Instance.Query<UserSCORMItemInteractionObjective>(sql).ToList();
            }
        }

        public static UserSCORMItemInteractionObjective GetFirstUserSCORMItemInteractionObjectiveBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // Takes the first element in database return order, since there is no ORDER BY,
                // and returns null when nothing matches.
                List<UserSCORMItemInteractionObjective> vList = GetUserSCORMItemInteractionObjectivesBySQL(sql);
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
        public static void DeleteUserSCORMItemInteractionObjectiveByUserSCORMItemInteractionObjectiveIDList(List<int> aUserSCORMItemInteractionObjectiveIDList)
        {
            // Runs the DELETE directly through SQL.ExecuteNonQuery, and instances already loaded
            // for those IDs are left as they are. The list [2, 5] becomes IN(2,5).
            string vSQL = string.Format("DELETE FROM tblUserSCORMItemInteractionObjective WHERE pkUserSCORMItemInteractionObjectiveID IN({0})",
                    string.Join(",", aUserSCORMItemInteractionObjectiveIDList));
            SQL.ExecuteNonQuery(vSQL);
        }


        /// <summary>
        /// Get all records for by UserSCORMItemInteractionID
        /// </summary>
        /// <param name="UserSCORMItemInteractionID"></param>
        /// <remarks></remarks>
        public static List<UserSCORMItemInteractionObjective> GetUserSCORMItemInteractionObjectivesByUserSCORMItemInteractionID(int UserSCORMItemInteractionID)
        {
            // Appends the ID to the SQL text and returns all objectives of that one interaction.
            string vSQL = "select * from tblUserSCORMItemInteractionObjective where fkUserSCORMItemInteractionID = " + UserSCORMItemInteractionID;
            return GetUserSCORMItemInteractionObjectivesBySQL(vSQL);
        }

        #endregion
    }

}
