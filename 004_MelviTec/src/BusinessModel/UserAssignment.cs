using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
    /// <summary>
    /// Maps to tblUserAssignment. Each settable column keeps a private dirty flag so that
    /// HandleObjectChanged can pull in values from another saved copy of the same record without
    /// overwriting fields changed here.
    /// </summary>
    [Table("tblUserAssignment")]
    public class UserAssignment : DbModelBase
    {
        /// <summary>
        /// Gets the user assignments by user ID.
        /// </summary>
        /// <param name="aUserID">A user identifier.</param>
        /// <returns>The user assignments of the user.</returns>
        public static List<UserAssignment> GetUserAssignmentsByUserID(int aUserID)
        {
            // Only assignments whose learning activity belongs to aUserID are returned; the ID is
            // an int, so putting it straight into the text cannot change the shape of the
            // statement.
            var lSQL = $"SELECT tblUserAssignment.* FROM tblUserAssignment INNER JOIN tblUserLearningActivity\nON tblUserAssignment.fkUserLearningActivityID = tblUserLearningActivity.pkUserLearningActivityID\nWHERE tblUserLearningActivity.fkUserID = {aUserID}";

            return GetUserAssignmentsBySQL(lSQL);
        }


        /// <summary>
        /// Gets the user assignments by user learning activity ID.
        /// </summary>
        /// <param name="aUserLearningActivityIDList">A user learning activity ID list.</param>
        /// <returns>
        /// The user assignments by user learning activity ID.
        /// </returns>
        public static List<UserAssignment> GetUserAssignmentsByUserLearningActivityIDList(List<int> aUserLearningActivityIDList)
        {
            // An empty list leaves "IN ()" in the statement, unlike
            // GetUserAssignmentsByUserAssignmentIDs, which returns an empty list before querying.
            var lSQL = $"SELECT * FROM tblUserAssignment WHERE fkUserLearningActivityID IN ({string.Join(",", aUserLearningActivityIDList)})";
            return GetUserAssignmentsBySQL(lSQL);
        }


        /// <summary>
        /// Gets the do sync user assignment list.
        /// </summary>
        /// <returns>
        /// The do sync user assignment list.
        /// </returns>
        public static List<UserAssignment> GetDoSyncUserAssignmentList()
        {
            // DoSync is stored as 1 for true, so this selects the rows waiting to be sent to the
            // server.
            var lSQL = "SELECT * FROM tblUserAssignment WHERE DoSync=1";
            return GetUserAssignmentsBySQL(lSQL);
        }


        /// <summary>
        /// Records the user document for server deletion.
        /// </summary>
        /// <param name="aUserAssignmentDocument">A user assignment document.</param>
        /// <param name="aDoSave">if set to <c>true</c> [a do save].</param>
        public void RecordUserDocumentForServerDeletion(UserAssignmentDocument aUserAssignmentDocument, bool aDoSave = true)
        {
            // The IDs are kept as one comma-separated string. For example, with "12" already
            // stored, removing the document with ID 40 gives "12,40", and removing the first
            // document gives just "40", with no leading comma.
            if (!string.IsNullOrEmpty(DeletedUserAssignmentDocumentMainSystemIDs))
            {
                // MainSystemID.Value throws when the document has no server ID, so only documents
                // that the server already knows can be recorded here. Recording the same document
                // twice adds its ID twice.
                DeletedUserAssignmentDocumentMainSystemIDs += $",{aUserAssignmentDocument.MainSystemID.Value}";
            }
            else
            {
                DeletedUserAssignmentDocumentMainSystemIDs  = aUserAssignmentDocument.MainSystemID.Value.ToString();
            }

            // Setting DoSync marks the dirty flag only if it was false before; either way the
            // record goes to the next sync with the pending deletions.
            DoSync = true;

            // Pass false to batch several deletions and save once, for example through SaveAll.
            if (aDoSave)
            {
                Save();
            }
        }


        /// <summary>
        /// Each value has a matching IsDirty flag. The flag is set only when a setter changes the
        /// value, and is cleared only by UnsetDirtyFlag.
        /// </summary>
        private int m_userLearningActivityID;
        private bool m_userLearningActivityIDIsDirty;
        private int m_assignmentID;
        private bool m_assignmentIDIsDirty;
        private int? m_clientAssignmentFeedbackID;
        private bool m_clientAssignmentFeedbackIDIsDirty;
        private System.DateTime? m_submissionDate;
        private bool m_submissionDateIsDirty;
        private System.DateTime? m_passedDate;
        private bool m_passedDateIsDirty;
        private System.DateTime? m_failedDate;
        private bool m_failedDateIsDirty;
        private double? m_score;
        private bool m_scoreIsDirty;
        private string m_notesByUser;
        private bool m_notesByUserIsDirty;
        private string m_notesForUser;
        private bool m_notesForUserIsDirty;
        private bool m_hasAcknowledged;
        private bool m_hasAcknowledgedIsDirty;
        private int? m_feedbackDocumentID;
        private bool m_feedbackDocumentIDIsDirty;
        private System.DateTime? m_feedbackViewedDate;
        private bool m_feedbackViewedDateIsDirty;
        private bool m_doSync;
        private bool m_doSyncIsDirty;
        private string m_deletedUserAssignmentDocumentMainSystemIDs;
        private bool m_deletedUserAssignmentDocumentMainSystemIDsIsDirty;
        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        /// <summary>
        /// The key is assigned by SQLite on insert and has no dirty flag, so changing it never
        /// makes IsDirty true.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkUserAssignmentID")]
        public int UserAssignmentID { get; set; }

        [Column("fkUserLearningActivityID")]
        public int UserLearningActivityID
        {
            get => m_userLearningActivityID;
            set
            {
                // Assigning the same value does not mark the field dirty, so a copy of the record
                // that was not really edited keeps taking updates from other copies.
                if(m_userLearningActivityID != value)
                {
                    m_userLearningActivityID = value;
                    m_userLearningActivityIDIsDirty = true;
                }
            }
        }

        [Column("fkAssignmentID")]
        public int AssignmentID
        {
            get => m_assignmentID;
            set
            {
                if(m_assignmentID != value)
                {
                    m_assignmentID = value;
                    m_assignmentIDIsDirty = true;
                }
            }
        }

        [Column("fkClientAssignmentFeedbackID")]
        public int? ClientAssignmentFeedbackID
        {
            get => m_clientAssignmentFeedbackID;
            set
            {
                if(m_clientAssignmentFeedbackID != value)
                {
                    m_clientAssignmentFeedbackID = value;
                    m_clientAssignmentFeedbackIDIsDirty = true;
                }
            }
        }

        /// <summary>
        /// There is no Column attribute, so the column name is the property name.
        /// </summary>
        public System.DateTime? SubmissionDate
        {
            get => m_submissionDate;
            set
            {
                if(m_submissionDate != value)
                {
                    m_submissionDate = value;
                    m_submissionDateIsDirty = true;
                }
            }
        }

        public System.DateTime? PassedDate
        {
            get => m_passedDate;
            set
            {
                if(m_passedDate != value)
                {
                    m_passedDate = value;
                    m_passedDateIsDirty = true;
                }
            }
        }

        public System.DateTime? FailedDate
        {
            get => m_failedDate;
            set
            {
                if(m_failedDate != value)
                {
                    m_failedDate = value;
                    m_failedDateIsDirty = true;
                }
            }
        }

        public double? Score
        {
            get => m_score;
            set
            {
                if(m_score != value)
                {
                    m_score = value;
                    m_scoreIsDirty = true;
                }
            }
        }

        public string NotesByUser
        {
            get => m_notesByUser;
            set
            {
                if(m_notesByUser != value)
                {
                    m_notesByUser = value;
                    m_notesByUserIsDirty = true;
                }
            }
        }

        public string NotesForUser
        {
            get => m_notesForUser;
            set
            {
                if(m_notesForUser != value)
                {
                    m_notesForUser = value;
                    m_notesForUserIsDirty = true;
                }
            }
        }

        public bool HasAcknowledged
        {
            get => m_hasAcknowledged;
            set
            {
                if(m_hasAcknowledged != value)
                {
                    m_hasAcknowledged = value;
                    m_hasAcknowledgedIsDirty = true;
                }
            }
        }

        [Column("fkFeedbackDocumentID")]
        public int? FeedbackDocumentID
        {
            get => m_feedbackDocumentID;
            set
            {
                if(m_feedbackDocumentID != value)
                {
                    m_feedbackDocumentID = value;
                    m_feedbackDocumentIDIsDirty = true;
                }
            }
        }

        public System.DateTime? FeedbackViewedDate
        {
            get => m_feedbackViewedDate;
            set
            {
                if(m_feedbackViewedDate != value)
                {
                    m_feedbackViewedDate = value;
                    m_feedbackViewedDateIsDirty = true;
                }
            }
        }

        public bool DoSync
        {
            get => m_doSync;
            set
            {
                if(m_doSync != value)
                {
                    m_doSync = value;
                    m_doSyncIsDirty = true;
                }
            }
        }

        public string DeletedUserAssignmentDocumentMainSystemIDs
        {
            get => m_deletedUserAssignmentDocumentMainSystemIDs;
            set
            {
                if(m_deletedUserAssignmentDocumentMainSystemIDs != value)
                {
                    m_deletedUserAssignmentDocumentMainSystemIDs = value;
                    m_deletedUserAssignmentDocumentMainSystemIDsIsDirty = true;
                }
            }
        }

        public int MainSystemID
        {
            get => m_mainSystemID;
            set
            {
                if(m_mainSystemID != value)
                {
                    m_mainSystemID = value;
                    m_mainSystemIDIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserAssignment"/> class.
        /// </summary>
        public UserAssignment()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="UserAssignment"/> class.
        /// </summary>
        /// <param name="NewUserLearningActivityID">The new user learning activity identifier.</param>
        /// <param name="NewAssignmentID">The new assignment identifier.</param>
        /// <param name="NewClientAssignmentFeedbackID">The new client assignment feedback identifier.</param>
        /// <param name="NewSubmissionDate">The new submission date.</param>
        /// <param name="NewPassedDate">The new passed date.</param>
        /// <param name="NewFailedDate">The new failed date.</param>
        /// <param name="NewScore">The new score.</param>
        /// <param name="NewNotesByUser">The new notes by user.</param>
        /// <param name="NewNotesForUser">The new notes for user.</param>
        /// <param name="NewHasAcknowledged">if set to <c>true</c> [new has acknowledged].</param>
        /// <param name="NewFeedbackDocumentID">The new feedback document identifier.</param>
        /// <param name="NewFeedbackViewedDate">The new feedback viewed date.</param>
        /// <param name="NewDoSync">if set to <c>true</c> [new do sync].</param>
        /// <param name="NewDeletedUserAssignmentDocumentMainSystemIDs">The new deleted user assignment document main system IDs.</param>
        /// <param name="NewMainSystemID">The new main system identifier.</param>
        public UserAssignment(int NewUserLearningActivityID, int NewAssignmentID, int? NewClientAssignmentFeedbackID, System.DateTime? NewSubmissionDate, System.DateTime? NewPassedDate, System.DateTime? NewFailedDate, double? NewScore, string NewNotesByUser, string NewNotesForUser, bool NewHasAcknowledged, int? NewFeedbackDocumentID, System.DateTime? NewFeedbackViewedDate, bool NewDoSync, string NewDeletedUserAssignmentDocumentMainSystemIDs, int NewMainSystemID)
        {
            // The constructor writes the backing fields directly, so a new instance starts with no
            // dirty flags and IsDirty is false until a setter changes a value.
            m_userLearningActivityID = NewUserLearningActivityID;
            m_assignmentID = NewAssignmentID;
            m_clientAssignmentFeedbackID = NewClientAssignmentFeedbackID;
            m_submissionDate = NewSubmissionDate;
            m_passedDate = NewPassedDate;
            m_failedDate = NewFailedDate;
            m_score = NewScore;
            m_notesByUser = NewNotesByUser;
            m_notesForUser = NewNotesForUser;
            m_hasAcknowledged = NewHasAcknowledged;
            m_feedbackDocumentID = NewFeedbackDocumentID;
            m_feedbackViewedDate = NewFeedbackViewedDate;
            m_doSync = NewDoSync;
            m_deletedUserAssignmentDocumentMainSystemIDs = NewDeletedUserAssignmentDocumentMainSystemIDs;
            m_mainSystemID = NewMainSystemID;
        }

        /// <summary>
        /// This is the identity shared with the base class; copies of the same row share this
        /// value.
        /// </summary>
        public override int PrimaryKey => UserAssignmentID;

        /// <summary>
        /// True when any mapped field except UserAssignmentID has changed since creation, load or
        /// the last UnsetDirtyFlag.
        /// </summary>
        public override bool IsDirty =>
               m_userLearningActivityIDIsDirty ||
               m_assignmentIDIsDirty ||
               m_clientAssignmentFeedbackIDIsDirty ||
               m_submissionDateIsDirty ||
               m_passedDateIsDirty ||
               m_failedDateIsDirty ||
               m_scoreIsDirty ||
               m_notesByUserIsDirty ||
               m_notesForUserIsDirty ||
               m_hasAcknowledgedIsDirty ||
               m_feedbackDocumentIDIsDirty ||
               m_feedbackViewedDateIsDirty ||
               m_doSyncIsDirty ||
               m_deletedUserAssignmentDocumentMainSystemIDsIsDirty ||
               m_mainSystemIDIsDirty
                ;

        /// <summary>
        /// One tracker is shared by every UserAssignment instance, since it is static; the base
        /// class uses it to relay change notices between copies.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
        protected override ModelChangeTracker ModelChangeManager => m_objectChangeTracker;


        /// <summary>
        /// Every flag that IsDirty reads must be cleared here. A flag left out would keep IsDirty
        /// true and would stop that field from taking updates from other copies.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_userLearningActivityIDIsDirty = false;
            m_assignmentIDIsDirty = false;
            m_clientAssignmentFeedbackIDIsDirty = false;
            m_submissionDateIsDirty = false;
            m_passedDateIsDirty = false;
            m_failedDateIsDirty = false;
            m_scoreIsDirty = false;
            m_notesByUserIsDirty = false;
            m_notesForUserIsDirty = false;
            m_hasAcknowledgedIsDirty = false;
            m_feedbackDocumentIDIsDirty = false;
            m_feedbackViewedDateIsDirty = false;
            m_doSyncIsDirty = false;
            m_deletedUserAssignmentDocumentMainSystemIDsIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Fields are copied only where this copy has no unsaved edit, so local changes win over
        /// the copy that raised the event. The backing fields are written directly so that no dirty
        /// flags are raised.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, System.EventArgs e)
        {
            var lModel = sender as UserAssignment;
            // The copy that raised the change is also notified; returning here avoids copying onto
            // itself. A sender that is not a UserAssignment would make lModel null, and the reads
            // below would then fail.
            if (this == lModel)
            {
                return;
            }

            if (!m_userLearningActivityIDIsDirty)
            {
                m_userLearningActivityID = lModel.UserLearningActivityID;
            }

            if (!m_assignmentIDIsDirty)
            {
                m_assignmentID = lModel.AssignmentID;
            }

            if (!m_clientAssignmentFeedbackIDIsDirty)
            {
                m_clientAssignmentFeedbackID = lModel.ClientAssignmentFeedbackID;
            }

            if (!m_submissionDateIsDirty)
            {
                m_submissionDate = lModel.SubmissionDate;
            }

            if (!m_passedDateIsDirty)
            {
                m_passedDate = lModel.PassedDate;
            }

            if (!m_failedDateIsDirty)
            {
                m_failedDate = lModel.FailedDate;
            }

            if (!m_scoreIsDirty)
            {
                m_score = lModel.Score;
            }

            if (!m_notesByUserIsDirty)
            {
                m_notesByUser = lModel.NotesByUser;
            }

            if (!m_notesForUserIsDirty)
            {
                m_notesForUser = lModel.NotesForUser;
            }

            if (!m_hasAcknowledgedIsDirty)
            {
                m_hasAcknowledged = lModel.HasAcknowledged;
            }

            if (!m_feedbackDocumentIDIsDirty)
            {
                m_feedbackDocumentID = lModel.FeedbackDocumentID;
            }

            if (!m_feedbackViewedDateIsDirty)
            {
                m_feedbackViewedDate = lModel.FeedbackViewedDate;
            }

            if (!m_doSyncIsDirty)
            {
                m_doSync = lModel.DoSync;
            }

            if (!m_deletedUserAssignmentDocumentMainSystemIDsIsDirty)
            {
                m_deletedUserAssignmentDocumentMainSystemIDs = lModel.DeletedUserAssignmentDocumentMainSystemIDs;
            }

            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = lModel.MainSystemID;
            }

        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <returns>An int.</returns>
        public override int Save()
        {
            // This override only passes the call on to the base save.
            return base.Save();
        }


        /// <summary>
        /// Saves the list of UserAssignments.
        /// </summary>
        /// <param name="modelList">A list of all the UserAssignments to save.</param>
        public static void SaveAll(List<UserAssignment> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<UserAssignment> GetAllUserAssignments()
        {
            // All database access in this class goes through Repository.Locker so that callers on
            // different threads do not use the connection at the same time.
            lock(Repository.Locker)
            {
                return Repository.Instance.Table<UserAssignment>().Select(i=>i).ToList();
            }
        }

        /// <summary>
        /// Gets the specified UserAssignment by UserAssignmentID.
        /// </summary>
        /// <param name="UserAssignmentID">The UserAssignmentID of the UserAssignment to retreive.</param>
        /// <returns>A single UserAssignment with the specified UserAssignmentID.</returns>
        public static UserAssignment GetUserAssignmentByUserAssignmentID(int UserAssignmentID)
        {
            lock(Repository.Locker)
            {
                // GetFirstUserAssignmentBySQL takes the same lock again; the C# lock statement
                // allows the same thread to enter it more than once.
                string lSql = "select * from tblUserAssignment where pkUserAssignmentID = " + UserAssignmentID.ToString();
                return GetFirstUserAssignmentBySQL(lSql);
            }
        }


        /// <summary>
        /// Gets the user assignments by user assignment IDs.
        /// </summary>
        /// <param name="UserAssignmentIDs">The user assignment IDs.</param>
        /// <returns>
        /// The user assignments by user assignment IDs.
        /// </returns>
        public static List<UserAssignment> GetUserAssignmentsByUserAssignmentIDs(List<int> UserAssignmentIDs)
        {
            // The empty check keeps "IN ()" out of the statement and makes both null and empty
            // input return an empty list.
            if(UserAssignmentIDs == null ||UserAssignmentIDs.Count == 0)
            {
                return new List<UserAssignment>();
            }

            string lSql = $"select * from tblUserAssignment where pkUserAssignmentID in ({string.Join(",", UserAssignmentIDs.ToArray())})";
            return GetUserAssignmentsBySQL(lSql);
        }

        public static Dictionary<int, int> GetUserAssignmentIDToMainSystemIDMap()
        {
            // MainSystemID is an int here, so every row is expected to hold a value.
            var lSQL = "SELECT pkUserAssignmentID, MainSystemID FROM tblUserAssignment";
            return lSQL.ExecuteIntIntDictionary();
        }
        /// <summary>
        /// If two rows share a MainSystemID, the key repeats in the result; how that is handled
        /// depends on ExecuteIntIntDictionary.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemIDToUserAssignmentIDMap()
        {
            var lSQL = "SELECT MainSystemID, pkUserAssignmentID FROM tblUserAssignment";
            return lSQL.ExecuteIntIntDictionary();
        }
        /// <summary>
        /// Gets a list of UserAssignments specified by the given SQL.
        /// </summary>
        /// <param name="sql">A SQL statement used to restrict/order the UserAssignments</param>
        /// <returns>A list of UserAssignments as specified by the sql parameter.</returns>
        public static List<UserAssignment> GetUserAssignmentsBySQL(string sql)
        {
            lock(Repository.Locker)
            {
                // The list is built inside the lock so that the whole result is read before
                // another caller can use the connection.
                return Repository.Instance.Query<UserAssignment>(sql).ToList();
            }
        }


        /// <summary>
        /// Gets the first UserAssignment from a list of UserAssignments specified by the given SQL.
        /// </summary>
        /// <param name="sql">A SQL statement used to restrict/order the UserAssignments</param>
        /// <returns>Returns the first UserAssignment specified by the sql parameter.</returns>
        public static UserAssignment GetFirstUserAssignmentBySQL(string sql)
        {
            lock(Repository.Locker)
            {
                List<UserAssignment> lList = GetUserAssignmentsBySQL(sql);

                // An empty result gives null, not an exception, so callers must check for null.
                if (lList == null || lList.Count == 0)
                {
                    return null;
                }

                return lList[0];
            }
        }

        public static void DeleteUserAssignmentByUserAssignmentIDList(List<int> aUserAssignmentIDList)
        {
            // Nothing is done here about this assignment's document rows in
            // tblUserAssignmentDocument, and the lock is not taken. An empty list leaves "IN()" in
            // the statement.
            var lSQL = $"DELETE FROM tblUserAssignment WHERE pkUserAssignmentID IN({string.Join(",", aUserAssignmentIDList)})";
            lSQL.ExecuteNonQuery();
        }
        /// <summary>
        /// Gets the specified UserAssignment by FeedbackDocumentID.
        /// </summary>
        /// <param name="FeedbackDocumentID">The FeedbackDocumentID of the UserAssignment to retreive.</param>
        /// <returns>The UserAssignment(s) with the specified FeedbackDocumentID.</returns>
        public static List<UserAssignment> GetUserAssignmentsByFeedbackDocumentID(int FeedbackDocumentID)
        {
            string lSql = "select * from tblUserAssignment where fkFeedbackDocumentID = " + FeedbackDocumentID.ToString();
            return GetUserAssignmentsBySQL(lSql);
        }

        /// <summary>
        /// Gets the specified UserAssignment by ClientAssignmentFeedbackID.
        /// </summary>
        /// <param name="ClientAssignmentFeedbackID">The ClientAssignmentFeedbackID of the UserAssignment to retreive.</param>
        /// <returns>The UserAssignment(s) with the specified ClientAssignmentFeedbackID.</returns>
        public static List<UserAssignment> GetUserAssignmentsByClientAssignmentFeedbackID(int ClientAssignmentFeedbackID)
        {
            string lSql = "select * from tblUserAssignment where fkClientAssignmentFeedbackID = " + ClientAssignmentFeedbackID.ToString();
            return GetUserAssignmentsBySQL(lSql);
        }

        /// <summary>
        /// Gets the specified UserAssignment by AssignmentID.
        /// </summary>
        /// <param name="AssignmentID">The AssignmentID of the UserAssignment to retreive.</param>
        /// <returns>The UserAssignment(s) with the specified AssignmentID.</returns>
        public static List<UserAssignment> GetUserAssignmentsByAssignmentID(int AssignmentID)
        {
            string lSql = "select * from tblUserAssignment where fkAssignmentID = " + AssignmentID.ToString();
            return GetUserAssignmentsBySQL(lSql);
        }

        /// <summary>
        /// Gets the specified UserAssignment by UserLearningActivityID.
        /// </summary>
        /// <param name="UserLearningActivityID">The UserLearningActivityID of the UserAssignment to retreive.</param>
        /// <returns>The UserAssignment(s) with the specified UserLearningActivityID.</returns>
        public static List<UserAssignment> GetUserAssignmentsByUserLearningActivityID(int UserLearningActivityID)
        {
            string lSql = "select * from tblUserAssignment where fkUserLearningActivityID = " + UserLearningActivityID.ToString();
            return GetUserAssignmentsBySQL(lSql);
        }
    }
}
