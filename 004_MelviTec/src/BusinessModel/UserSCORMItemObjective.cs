/*
 * Maps rows of tblUserSCORMItemObjective to objects that track which fields have changed, and
 * offers static queries that load, look up, map and delete those rows. Each setter except the
 * key's raises its field's dirty flag only when the new value differs. IsDirty combines those
 * flags and UnsetDirtyFlag clears them. HandleObjectChanged fills every field this instance has
 * not changed itself with another instance's values, using one ModelChangeTracker held statically
 * for the class. Most row queries build SQL text and pass it to GetUserSCORMItemObjectivesBySQL,
 * which runs it under Repository.Locker, while the join queries reach objectives from a learning
 * activity or a user through item and module rows.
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
    [Table("tblUserSCORMItemObjective")]
    public class UserSCORMItemObjective : DbModelBase
    {
        /// <summary>
        /// Each value field is paired with the flag declared right after it. The flag becomes true
        /// only through the matching setter and returns to false only in UnsetDirtyFlag.
        /// </summary>
        private int m_userSCORMItemID;
        private bool m_userSCORMItemIDIsDirty;
        private string m_objectiveIdentifier;
        private bool m_objectiveIdentifierIsDirty;
        private int m_objectiveIndex;
        private bool m_objectiveIndexIsDirty;
        private Nullable<Double> m_scoreRaw;
        private bool m_scoreRawIsDirty;
        private Nullable<Double> m_scoreMin;
        private bool m_scoreMinIsDirty;
        private Nullable<Double> m_scoreMax;
        private bool m_scoreMaxIsDirty;
        private int m_sCORMLessonStatusID;
        private bool m_sCORMLessonStatusIDIsDirty;
        private Nullable<Int32> m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        #region Custom Methods
        /// <summary>
        /// Collects the objectives of every item in every module that belongs to one user learning
        /// activity, following objective to item to module by their key columns. The inner joins
        /// drop an objective whose item or module row does not exist.
        /// </summary>
        public static List<UserSCORMItemObjective> GetUserSCORMItemObjectivesByUserLearningActivityID(int aUserLearningActivityID)
        {
            string sql = string.Format("SELECT tblUserSCORMItemObjective.* FROM tblUserSCORMItemObjective INNER JOIN tblUserSCORMItem\n" +
"ON  tblUserSCORMItemObjective.fkUserSCORMItemID = tblUserSCORMItem.pkUserSCORMItemID INNER JOIN tblUserSCORMModule\n" +
"ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID\n" +
"WHERE tblUserSCORMModule.fkUserLearningActivityID={0}", aUserLearningActivityID);

            return GetUserSCORMItemObjectivesBySQL(sql);
        }
        /// <summary>
        /// Adds one more join, through tblUserLearningActivity, so the result covers the objectives
        /// of all learning activities whose fkUserID matches. Rows that break anywhere along the
        /// chain are left out by the inner joins.
        /// </summary>
        public static List<UserSCORMItemObjective> GetUserSCORMItemObjectivesByUserID(int aUserID)
        {
            string sql = string.Format("SELECT  tblUserSCORMItemObjective.* FROM tblUserSCORMItemObjective INNER JOIN tblUserSCORMItem\n" +
"ON  tblUserSCORMItemObjective.fkUserSCORMItemID = tblUserSCORMItem.pkUserSCORMItemID INNER JOIN tblUserSCORMModule\n" +
"ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID INNER JOIN tblUserLearningActivity\n" +
"ON tblUserSCORMModule.fkUserLearningActivityID = tblUserLearningActivity.pkUserLearningActivityID\n" +
"WHERE tblUserLearningActivity.fkUserID={0}", aUserID);

            return GetUserSCORMItemObjectivesBySQL(sql);
        }
        /// <summary>
        /// Example: ids 4 and 7 become "fkUserSCORMItemID IN (4,7)", which returns the objectives
        /// of both items in one query. A null list makes string.Join throw ArgumentNullException.
        /// </summary>
        public static List<UserSCORMItemObjective> GetUserSCORMItemObjectiveByUserSCORMItemIDList(List<int> aUserSCORMItemIDList)
        {
            string sql =
                string.Format("SELECT * FROM  tblUserSCORMItemObjective WHERE fkUserSCORMItemID IN ({0})",
                string.Join(",", aUserSCORMItemIDList));

            return GetUserSCORMItemObjectivesBySQL(sql);
        }
        #endregion 

        /// <summary>
        /// The key has no dirty flag, so assigning it never changes IsDirty. AutoIncrement lets
        /// SQLite choose its value when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkUserSCORMItemObjectiveID")]
        public int UserSCORMItemObjectiveID { get; set; }

        /// <summary>
        /// Column maps this property onto the fk-prefixed column. Properties without a Column
        /// attribute, such as ObjectiveIdentifier or ScoreRaw, are stored under their own names.
        /// </summary>
        [Column("fkUserSCORMItemID")]
        public int UserSCORMItemID
        {
            get { return m_userSCORMItemID; }
            set
            {
                // Assigning the value already held leaves the flag as it was. Every setter below
                // uses the same guard, and for the nullable fields null equals null but differs
                // from any number.
                if (m_userSCORMItemID != value)
                {
                    m_userSCORMItemID = value;
                    m_userSCORMItemIDIsDirty = true;
                }
            }
        }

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

        public int ObjectiveIndex
        {
            get { return m_objectiveIndex; }
            set
            {
                if (m_objectiveIndex != value)
                {
                    m_objectiveIndex = value;
                    m_objectiveIndexIsDirty = true;
                }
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

        [Column("fkSCORMLessonStatusID")]
        public int SCORMLessonStatusID
        {
            get { return m_sCORMLessonStatusID; }
            set
            {
                if (m_sCORMLessonStatusID != value)
                {
                    m_sCORMLessonStatusID = value;
                    m_sCORMLessonStatusIDIsDirty = true;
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
        /// sqlite-net's Query&lt;T&gt; and Table&lt;T&gt; build objects from rows through this
        /// parameterless constructor.
        /// </summary>
        public UserSCORMItemObjective() { }

        /// <summary>
        /// Writes the backing fields directly rather than through the setters. A newly built object
        /// therefore reports IsDirty false even though every value was supplied, and its key keeps
        /// its default of 0.
        /// </summary>
        public UserSCORMItemObjective(int NewUserSCORMItemID, string NewObjectiveIdentifier, int NewObjectiveIndex, Nullable<Double> NewScoreRaw, Nullable<Double> NewScoreMin, Nullable<Double> NewScoreMax, int NewSCORMLessonStatusID, Nullable<Int32> NewMainSystemID)
        {
            m_userSCORMItemID = NewUserSCORMItemID;
            m_objectiveIdentifier = NewObjectiveIdentifier;
            m_objectiveIndex = NewObjectiveIndex;
            m_scoreRaw = NewScoreRaw;
            m_scoreMin = NewScoreMin;
            m_scoreMax = NewScoreMax;
            m_sCORMLessonStatusID = NewSCORMLessonStatusID;
            m_mainSystemID = NewMainSystemID;
        }

        /// <summary>
        /// Hands the auto-increment key to the base class under the shared PrimaryKey name.
        /// </summary>
        public override int PrimaryKey
        {
            get
            {
                return UserSCORMItemObjectiveID;
            }
        }

        /// <summary>
        /// Has the object updates
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                // True as soon as any single field was set to a new value. Example: changing only
                // ScoreRaw from null to 80 makes this true while the other seven flags stay false.
                return (m_userSCORMItemIDIsDirty ||
                    m_objectiveIdentifierIsDirty ||
                    m_objectiveIndexIsDirty ||
                    m_scoreRawIsDirty ||
                    m_scoreMinIsDirty ||
                    m_scoreMaxIsDirty ||
                    m_sCORMLessonStatusIDIsDirty ||
                    m_mainSystemIDIsDirty);
            }
        }

        // Static consumers of this class will be sharing this object
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        /// <summary>
        /// Every instance returns the same static tracker, so all objects of this class share one
        /// tracker. UserSCORMModule declares a separate tracker of its own.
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
            // Clears all eight flags without touching any value. IsDirty then stays false until a
            // setter changes something again.
            m_userSCORMItemIDIsDirty = false;
            m_objectiveIdentifierIsDirty = false;
            m_objectiveIndexIsDirty = false;
            m_scoreRawIsDirty = false;
            m_scoreMinIsDirty = false;
            m_scoreMaxIsDirty = false;
            m_sCORMLessonStatusIDIsDirty = false;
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
            // takes the sender's value. Example: if this object set ScoreRaw to 50 and the sender
            // holds ScoreRaw 70 and ScoreMax 100, this object keeps 50 and takes ScoreMax 100.
            UserSCORMItemObjective TempObject = sender as UserSCORMItemObjective;
            // When the change came from this very instance, nothing is copied onto itself.
            if (this == TempObject)
            {
                return;
            }

            if (!m_userSCORMItemIDIsDirty)
            {
                // The backing field is written directly, bypassing the setter, so copied values
                // raise no dirty flag and IsDirty still reflects only this object's own edits.
                m_userSCORMItemID = TempObject.UserSCORMItemID;
            }
            if (!m_objectiveIdentifierIsDirty)
            {
                m_objectiveIdentifier = TempObject.ObjectiveIdentifier;
            }
            if (!m_objectiveIndexIsDirty)
            {
                m_objectiveIndex = TempObject.ObjectiveIndex;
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
            if (!m_sCORMLessonStatusIDIsDirty)
            {
                m_sCORMLessonStatusID = TempObject.SCORMLessonStatusID;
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
        public static void SaveAll(List<UserSCORMItemObjective> modelList)
        {
            // Passes the whole list to DbModelBase.SaveAll in a single call instead of saving each
            // object separately.
            DbModelBase.SaveAll(modelList);
        }

        /// <summary>
        /// Gets all the UserSCORMItemObjectives
        /// </summary>
        public static List<UserSCORMItemObjective> GetAllUserSCORMItemObjectives()
        {
            // ToList runs the query while Repository.Locker is held. A deferred query returned
            // from here would only be read after the lock had been released.
            lock (Repository.Locker)
            {
                return (from i in Repository.Instance.Table<UserSCORMItemObjective>() select i).ToList();
            }
        }
        /// <summary>
        /// Gets the UserSCORMItemObjective from the DB.
        /// </summary>
        /// <param name="UserSCORMItemObjectiveID">The object unique identifier in application DB</param>
        /// <returns>UserSCORMItemObjective</returns>
        public static UserSCORMItemObjective GetUserSCORMItemObjectiveByUserSCORMItemObjectiveID(int UserSCORMItemObjectiveID)
        {
            lock (Repository.Locker)
            {
                // The int key is formatted into the statement. Example: 12 gives "select * from
                // tblUserSCORMItemObjective where pkUserSCORMItemObjectiveID = 12", and the method
                // returns null when no row has that key.
                string sql = string.Format("select * from {0} where {1} = {2}",
                "tblUserSCORMItemObjective", "pkUserSCORMItemObjectiveID", UserSCORMItemObjectiveID);

                return GetFirstUserSCORMItemObjectiveBySQL(sql);
            }
        }
        /// <summary>
        /// Gets all the UserSCORMItemObjectives based on the list of UserSCORMItemObjectiveIDs input
        /// </summary>
        /// <param name="UserSCORMItemObjectiveIDs">The list of object unique identifiers in application DB</param>
        /// <returns>List of UserSCORMItemObjective</returns>
        public static List<UserSCORMItemObjective> GetUserSCORMItemObjectivesByUserSCORMItemObjectiveIDs(List<int> UserSCORMItemObjectiveIDs)
        {
            // A null or empty list returns a new empty list without touching the database.
            if (UserSCORMItemObjectiveIDs == null || UserSCORMItemObjectiveIDs.Count == 0)
            {
                return new List<UserSCORMItemObjective>();
            }
            // Example: ids [3, 9] give "select * from tblUserSCORMItemObjective where
            // pkUserSCORMItemObjectiveID in (3,9)".
            string sql = string.Format("select * from {0} where {1} in ({2})",
            "tblUserSCORMItemObjective", "pkUserSCORMItemObjectiveID", string.Join(",", UserSCORMItemObjectiveIDs.ToArray()));

            return GetUserSCORMItemObjectivesBySQL(sql);
        }

        /// <summary>
        /// Gets the dictionary with UserSCORMItemObjectiveID as Key and MainSystemID as value for all UserSCORMItemObjectives 
        /// </summary>
        /// <returns>The dictionary of a list of tuples UserSCORMItemObjectiveID to MainSystemID of all the UserSCORMItemObjectives </returns>
        public static Dictionary<int, int> GetUserSCORMItemObjectiveIDToMainSystemIDMap()
        {
            // Selects the key first and MainSystemID second. The reverse map below differs only in
            // that column order.
            string sql = "SELECT pkUserSCORMItemObjectiveID, MainSystemID FROM tblUserSCORMItemObjective";

            return SQL.ExecuteIntIntDictionary(sql);
        }

        /// <summary>
        /// Gets the dictionary with MainSystemID as Key and UserSCORMItemObjectiveID as value for all UserSCORMItemObjectives 
        /// </summary>
        /// <returns>The dictionary of a list of tuples MainSystemID to UserSCORMItemObjectiveID of all the UserSCORMItemObjectives </returns>
        public static Dictionary<int, int> GetMainSystemIDToUserSCORMItemObjectiveIDMap()
        {
            string sql = "SELECT MainSystemID, pkUserSCORMItemObjectiveID FROM tblUserSCORMItemObjective";

            return SQL.ExecuteIntIntDictionary(sql);
        }

        /// <summary>
        /// Gets the list of UserSCORMItemObjectives based on the SQL filter
        /// </summary>
        /// <param name="sql">The SQL filter</param>
        /// <returns>The list of UserSCORMItemObjectives </returns>
        public static List<UserSCORMItemObjective> GetUserSCORMItemObjectivesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // The list queries of this class end here. Queries that take Repository.Locker run
                // one at a time against Repository.Instance.
                return Repository.Instance.Query<UserSCORMItemObjective>(sql).ToList();
            }
        }
        /// <summary>
        /// Gets the UserSCORMItemObjective based on the sql filter
        /// </summary>
        /// <param name="sql">The SQL filter</param>
        /// <returns>First UserSCORMItemObjective in the object list</returns>
        public static UserSCORMItemObjective GetFirstUserSCORMItemObjectiveBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // Repository.Locker is already held here and is taken again inside
                // GetUserSCORMItemObjectivesBySQL. C# locks are reentrant for the thread that owns
                // them, so the nested lock does not block.
                var objectList = GetUserSCORMItemObjectivesBySQL(sql);
                // Returns null when there are no rows. When there are several, only the first in
                // query order is returned and the rest are dropped.
                return objectList == null || objectList.Count == 0 ? null : objectList[0];
            }

        }
        /// <summary>
        /// Deletes all the UserSCORMItemObjectives for the list of UserSCORMItemObjectiveIDs passed 
        /// </summary>
        /// <param name="aUserSCORMItemObjectiveIDList ">The list of UserSCORMItemObjectiveIDs to be deleted</param>
        public static void DeleteUserSCORMItemObjectiveByUserSCORMItemObjectiveIDList(List<int> aUserSCORMItemObjectiveIDList)
        {
            // Example: [5, 6] becomes "DELETE FROM tblUserSCORMItemObjective WHERE
            // pkUserSCORMItemObjectiveID IN(5,6)". The statement goes to SQL.ExecuteNonQuery, and
            // this method takes no lock itself.
            string sql = string.Format("DELETE FROM tblUserSCORMItemObjective WHERE pkUserSCORMItemObjectiveID IN({0})", string.Join(",", aUserSCORMItemObjectiveIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<UserSCORMItemObjective> GetUserSCORMItemObjectivesBySCORMLessonStatusID(int SCORMLessonStatusID)
        {
            // The int status id is appended straight onto the statement text. Objectives with any
            // other status are not returned.
            string sql = "select * from tblUserSCORMItemObjective where fkSCORMLessonStatusID = " + SCORMLessonStatusID;
            return GetUserSCORMItemObjectivesBySQL(sql);
        }

        public static List<UserSCORMItemObjective> GetUserSCORMItemObjectivesByUserSCORMItemID(int UserSCORMItemID)
        {
            // Returns every objective of one item, in the order the database yields them.
            string sql = "select * from tblUserSCORMItemObjective where fkUserSCORMItemID = " + UserSCORMItemID;
            return GetUserSCORMItemObjectivesBySQL(sql);
        }

    }
}
