using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
    /// <summary>
    /// Maps to tblUserAssignmentDocument, the link between a UserAssignment and a stored document.
    /// It uses the same dirty-flag and copy-syncing pattern as UserAssignment.
    /// </summary>
    [Table("tblUserAssignmentDocument")]
    public class UserAssignmentDocument : DbModelBase
    {
        /// <summary>
        /// Gets the user assignment documents by user ID.
        /// </summary>
        /// <param name="aUserID">A user identifier.</param>
        /// <returns>The user assignment documents of the user.</returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsByUserID(int aUserID)
        {
            // This joins through tblUserAssignment to tblUserLearningActivity, so a document is
            // returned only when its assignment and activity rows both exist.
            var lSQL = $"SELECT tblUserAssignmentDocument.* FROM tblUserAssignmentDocument INNER JOIN tblUserAssignment\nON tblUserAssignmentDocument.fkUserAssignmentID = tblUserAssignment.pkUserAssignmentID INNER JOIN tblUserLearningActivity\nON tblUserAssignment.fkUserLearningActivityID =  tblUserLearningActivity.pkUserLearningActivityID\nWHERE tblUserLearningActivity.fkUserID={aUserID}";

            return GetUserAssignmentDocumentsBySQL(lSQL);
        }


        /// <summary>
        /// Gets the user assignment documents by user learning activity ID.
        /// </summary>
        /// <param name="aUserActivityID">The user activity ID.</param>
        /// <returns>
        /// The user assignment documents by user learning activity ID.
        /// </returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsByUserLearningActivityID(int aUserActivityID)
        {
            // The space in "tblUserAssignmentDocument. *" is accepted by SQLite as the same
            // qualified wildcard, so only the document columns are read.
            var lSQL = $"SELECT tblUserAssignmentDocument. * FROM tblUserAssignmentDocument INNER JOIN tblUserAssignment\nON tblUserAssignmentDocument.fkUserAssignmentID = tblUserAssignment.pkUserAssignmentID\nWHERE tblUserAssignment.fkUserLearningActivityID = {aUserActivityID}";

            return GetUserAssignmentDocumentsBySQL(lSQL);
        }


        /// <summary>
        /// Gets the user assignment documents by user learning activity IDs.
        /// </summary>
        /// <param name="aUserActivityIDList">A user learning activity ID list.</param>
        /// <returns>The user assignment documents by user learning activity IDs.</returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsByUserLearningActivityIDList(List<int> aUserActivityIDList)
        {
            // An empty list leaves "IN ()" in the statement; callers should check for an empty
            // list before calling.
            var lSQL = $"SELECT tblUserAssignmentDocument. * FROM tblUserAssignmentDocument INNER JOIN tblUserAssignment\nON tblUserAssignmentDocument.fkUserAssignmentID = tblUserAssignment.pkUserAssignmentID\nWHERE tblUserAssignment.fkUserLearningActivityID IN ({string.Join(",", aUserActivityIDList)})";

            return GetUserAssignmentDocumentsBySQL(lSQL);
        }


        /// <summary>
        /// Gets the user assignment documents that were created locally and have no main system ID yet.
        /// </summary>
        /// <returns>
        /// The locally generated user assignment documents.
        /// </returns>
        public static List<UserAssignmentDocument> GetLocalGeneratedUserAssignmentDocumentList()
        {
            // A null MainSystemID marks a document that has not yet been sent to the server. Such
            // documents cannot be passed to RecordUserDocumentForServerDeletion, which reads
            // MainSystemID.Value.
            var lSQL = "SELECT * FROM tblUserAssignmentDocument WHERE MainSystemID IS NULL";
            return GetUserAssignmentDocumentsBySQL(lSQL);
        }


        /// <summary>
        /// Gets the user assignment documents by user assignment IDs.
        /// </summary>
        /// <param name="aUserAssignmentIDList">A user assignment ID list.</param>
        /// <returns>
        /// The user assignment documents by user assignment IDs.
        /// </returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsByUserAssignmentIDs(List<int> aUserAssignmentIDList)
        {
            // As with the other list queries, an empty list leaves "IN ()" in the statement.
            var lSQL = $"SELECT * FROM tblUserAssignmentDocument WHERE fkUserAssignmentID IN ({string.Join(",", aUserAssignmentIDList)})";
            return GetUserAssignmentDocumentsBySQL(lSQL);
        }


        /// <summary>
        /// Gets the user assignment documents by backing document IDs.
        /// </summary>
        /// <param name="aDocumentIDList">A document ID list.</param>
        /// <returns>
        /// The user assignment documents by backing document IDs.
        /// </returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsByBackingDocumentIDs(List<int> aDocumentIDList)
        {
            // This filters on fkDocumentID, the backing document, not on this table's own key.
            var lSQL = $"SELECT * FROM tblUserAssignmentDocument WHERE fkDocumentID IN ({string.Join(",", aDocumentIDList)})";
            return GetUserAssignmentDocumentsBySQL(lSQL);
        }


        private int m_userAssignmentID;
        private bool m_userAssignmentIDIsDirty;
        private int m_documentID;
        private bool m_documentIDIsDirty;
        private int m_friendlyNameID;
        private bool m_friendlyNameIDIsDirty;
        private int m_sequence;
        private bool m_sequenceIsDirty;
        /// <summary>
        /// This is nullable, unlike UserAssignment.MainSystemID; null means the server has not
        /// assigned an ID yet.
        /// </summary>
        private int? m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        [PrimaryKey, AutoIncrement, Column("pkUserAssignmentDocumentID")]
        public int UserAssignmentDocumentID { get; set; }

        [Column("fkUserAssignmentID")]
        public int UserAssignmentID
        {
            get => m_userAssignmentID;
            set
            {
                if(m_userAssignmentID != value)
                {
                    m_userAssignmentID = value;
                    m_userAssignmentIDIsDirty = true;
                }
            }
        }

        [Column("fkDocumentID")]
        public int DocumentID
        {
            get => m_documentID;
            set
            {
                if(m_documentID != value)
                {
                    m_documentID = value;
                    m_documentIDIsDirty = true;
                }
            }
        }

        [Column("fkFriendlyNameID")]
        public int FriendlyNameID
        {
            get => m_friendlyNameID;
            set
            {
                if(m_friendlyNameID != value)
                {
                    m_friendlyNameID = value;
                    m_friendlyNameIDIsDirty = true;
                }
            }
        }

        public int Sequence
        {
            get => m_sequence;
            set
            {
                if(m_sequence != value)
                {
                    m_sequence = value;
                    m_sequenceIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Assigning the server ID after upload sets the dirty flag, so the next Save stores it and
        /// the row drops out of GetLocalGeneratedUserAssignmentDocumentList.
        /// </summary>
        public int? MainSystemID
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
        /// Initializes a new instance of the <see cref="UserAssignmentDocument"/> class.
        /// </summary>
        public UserAssignmentDocument()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="UserAssignmentDocument"/> class.
        /// </summary>
        /// <param name="NewUserAssignmentID">The new user assignment identifier.</param>
        /// <param name="NewDocumentID">The new document identifier.</param>
        /// <param name="NewFriendlyNameID">The new friendly name identifier.</param>
        /// <param name="NewSequence">The new sequence.</param>
        /// <param name="NewMainSystemID">The new main system identifier.</param>
        public UserAssignmentDocument(int NewUserAssignmentID, int NewDocumentID, int NewFriendlyNameID, int NewSequence, int? NewMainSystemID)
        {
            // The backing fields are written directly, so a new instance is not dirty.
            m_userAssignmentID = NewUserAssignmentID;
            m_documentID = NewDocumentID;
            m_friendlyNameID = NewFriendlyNameID;
            m_sequence = NewSequence;
            m_mainSystemID = NewMainSystemID;
        }

        public override int PrimaryKey => UserAssignmentDocumentID;

        /// <summary>
        /// Every flag listed here must also be cleared in UnsetDirtyFlag and checked in
        /// HandleObjectChanged.
        /// </summary>
        public override bool IsDirty =>
               m_userAssignmentIDIsDirty ||
               m_documentIDIsDirty ||
               m_friendlyNameIDIsDirty ||
               m_sequenceIsDirty ||
               m_mainSystemIDIsDirty
                ;

        /// <summary>
        /// The tracker is static and separate from the one in UserAssignment, so change notices are
        /// only exchanged between UserAssignmentDocument instances.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
        protected override ModelChangeTracker ModelChangeManager => m_objectChangeTracker;


        protected override void UnsetDirtyFlag()
        {
            m_userAssignmentIDIsDirty = false;
            m_documentIDIsDirty = false;
            m_friendlyNameIDIsDirty = false;
            m_sequenceIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Only fields without a local edit take the sender's values, and the direct field writes
        /// leave the dirty flags unchanged.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, System.EventArgs e)
        {
            var lModel = sender as UserAssignmentDocument;
            // Skips the instance that raised the change. A sender of another type would make
            // lModel null.
            if (this == lModel)
            {
                return;
            }

            if (!m_userAssignmentIDIsDirty)
            {
                m_userAssignmentID = lModel.UserAssignmentID;
            }

            if (!m_documentIDIsDirty)
            {
                m_documentID = lModel.DocumentID;
            }

            if (!m_friendlyNameIDIsDirty)
            {
                m_friendlyNameID = lModel.FriendlyNameID;
            }

            if (!m_sequenceIsDirty)
            {
                m_sequence = lModel.Sequence;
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
            return base.Save();
        }


        /// <summary>
        /// Saves the list of UserAssignmentDocuments.
        /// </summary>
        /// <param name="modelList">A list of all the UserAssignmentDocuments to save.</param>
        public static void SaveAll(List<UserAssignmentDocument> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<UserAssignmentDocument> GetAllUserAssignmentDocuments()
        {
            lock(Repository.Locker)
            {
                return Repository.Instance.Table<UserAssignmentDocument>().Select(i=>i).ToList();
            }
        }

        /// <summary>
        /// Gets the specified UserAssignmentDocument by UserAssignmentDocumentID.
        /// </summary>
        /// <param name="UserAssignmentDocumentID">The UserAssignmentDocumentID of the UserAssignmentDocument to retreive.</param>
        /// <returns>A single UserAssignmentDocument with the specified UserAssignmentDocumentID.</returns>
        public static UserAssignmentDocument GetUserAssignmentDocumentByUserAssignmentDocumentID(int UserAssignmentDocumentID)
        {
            lock(Repository.Locker)
            {
                string lSql = "select * from tblUserAssignmentDocument where pkUserAssignmentDocumentID = " + UserAssignmentDocumentID.ToString();
                return GetFirstUserAssignmentDocumentBySQL(lSql);
            }
        }


        /// <summary>
        /// Gets the user assignment documents by user assignment document IDs.
        /// </summary>
        /// <param name="UserAssignmentDocumentIDs">The user assignment document IDs.</param>
        /// <returns>
        /// The user assignment documents by user assignment document IDs.
        /// </returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsByUserAssignmentDocumentIDs(List<int> UserAssignmentDocumentIDs)
        {
            if(UserAssignmentDocumentIDs == null ||UserAssignmentDocumentIDs.Count == 0)
            {
                return new List<UserAssignmentDocument>();
            }

            // Because of the check above, the IN list always has at least one ID.
            string lSql = $"select * from tblUserAssignmentDocument where pkUserAssignmentDocumentID in ({string.Join(",", UserAssignmentDocumentIDs.ToArray())})";
            return GetUserAssignmentDocumentsBySQL(lSql);
        }

        public static Dictionary<int, int> GetUserAssignmentDocumentIDToMainSystemIDMap()
        {
            // MainSystemID can be null in this table, so reading it as an int for unsynced rows
            // depends on how ExecuteIntIntDictionary handles null.
            var lSQL = "SELECT pkUserAssignmentDocumentID, MainSystemID FROM tblUserAssignmentDocument";
            return lSQL.ExecuteIntIntDictionary();
        }
        /// <summary>
        /// Unsynced rows have a null MainSystemID, so they may give a repeated or empty key; the
        /// outcome rests with ExecuteIntIntDictionary.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemIDToUserAssignmentDocumentIDMap()
        {
            var lSQL = "SELECT MainSystemID, pkUserAssignmentDocumentID FROM tblUserAssignmentDocument";
            return lSQL.ExecuteIntIntDictionary();
        }
        /// <summary>
        /// Gets a list of UserAssignmentDocuments specified by the given SQL.
        /// </summary>
        /// <param name="sql">A SQL statement used to restrict/order the UserAssignmentDocuments</param>
        /// <returns>A list of UserAssignmentDocuments as specified by the sql parameter.</returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsBySQL(string sql)
        {
            lock(Repository.Locker)
            {
                return Repository.Instance.Query<UserAssignmentDocument>(sql).ToList();
            }
        }


        /// <summary>
        /// Gets the first UserAssignmentDocument from a list of UserAssignmentDocuments specified by the given SQL.
        /// </summary>
        /// <param name="sql">A SQL statement used to restrict/order the UserAssignmentDocuments</param>
        /// <returns>Returns the first UserAssignmentDocument specified by the sql parameter.</returns>
        public static UserAssignmentDocument GetFirstUserAssignmentDocumentBySQL(string sql)
        {
            lock(Repository.Locker)
            {
                List<UserAssignmentDocument> lList = GetUserAssignmentDocumentsBySQL(sql);

                // No match gives null, not an exception.
                if (lList == null || lList.Count == 0)
                {
                    return null;
                }

                return lList[0];
            }
        }

        public static void DeleteUserAssignmentDocumentByUserAssignmentDocumentIDList(List<int> aUserAssignmentDocumentIDList)
        {
            // This removes only the local rows and does not take the lock. Removal on the server
            // is queued separately through RecordUserDocumentForServerDeletion, which should be
            // called first while MainSystemID can still be read.
            var lSQL = $"DELETE FROM tblUserAssignmentDocument WHERE pkUserAssignmentDocumentID IN({string.Join(",", aUserAssignmentDocumentIDList)})";
            lSQL.ExecuteNonQuery();
        }
        /// <summary>
        /// Gets the specified UserAssignmentDocument by FriendlyNameID.
        /// </summary>
        /// <param name="FriendlyNameID">The FriendlyNameID of the UserAssignmentDocument to retreive.</param>
        /// <returns>The UserAssignmentDocument(s) with the specified FriendlyNameID.</returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsByFriendlyNameID(int FriendlyNameID)
        {
            string lSql = "select * from tblUserAssignmentDocument where fkFriendlyNameID = " + FriendlyNameID.ToString();
            return GetUserAssignmentDocumentsBySQL(lSql);
        }

        /// <summary>
        /// Gets the specified UserAssignmentDocument by DocumentID.
        /// </summary>
        /// <param name="DocumentID">The DocumentID of the UserAssignmentDocument to retreive.</param>
        /// <returns>The UserAssignmentDocument(s) with the specified DocumentID.</returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsByDocumentID(int DocumentID)
        {
            string lSql = "select * from tblUserAssignmentDocument where fkDocumentID = " + DocumentID.ToString();
            return GetUserAssignmentDocumentsBySQL(lSql);
        }

        /// <summary>
        /// Gets the specified UserAssignmentDocument by UserAssignmentID.
        /// </summary>
        /// <param name="UserAssignmentID">The UserAssignmentID of the UserAssignmentDocument to retreive.</param>
        /// <returns>The UserAssignmentDocument(s) with the specified UserAssignmentID.</returns>
        public static List<UserAssignmentDocument> GetUserAssignmentDocumentsByUserAssignmentID(int UserAssignmentID)
        {
            string lSql = "select * from tblUserAssignmentDocument where fkUserAssignmentID = " + UserAssignmentID.ToString();
            return GetUserAssignmentDocumentsBySQL(lSql);
        }
    }
}
