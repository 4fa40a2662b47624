/*
 * Stores one document or media attachment of a question series as a row in the SQLite table
 * tblQuestionSeriesDocument, and keeps a dirty flag for each mapped field.
 * UpdateDataFromJSONString fills a record from main-system JSON, turns remote series IDs into
 * local ones and remote paths into local relative paths. Save and SaveAll hand records to
 * DbModelBase. The static query methods load records through Repository.Instance while holding
 * Repository.Locker. Every instance shares one static ModelChangeTracker. When HandleObjectChanged
 * is told that another instance changed, it copies that instance's values into each field this one
 * has not changed itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Properties that have no Column attribute map to columns named after the property, for
	/// example Title and MainSystemID.
	/// </summary>
	[Table("tblQuestionSeriesDocument")]
	public class QuestionSeriesDocument : DbModelBase
	{
		#region Public Properties

        /// <summary>
        /// This is the local auto-increment key, and it is the value PrimaryKey returns. It has no
        /// dirty flag, so it never counts toward IsDirty.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkQuestionSeriesDocumentID")]
        public int QuestionSeriesDocumentID
        {
            get;
            set;
        }

        /// <summary>
        /// A setter marks its field dirty only when the value really changes. Assigning the value
        /// the field already holds leaves the flag clear, and every property below works the same
        /// way.
        /// </summary>
        [Column("fkQuestionSeriesID")]
        public int QuestionSeriesID
        {
            get
            {
                return m_questionSeriesID;
            }
            set
            {
                if (this.m_questionSeriesID != value)
                {
                    this.m_questionSeriesID = value;
                    m_questionSeriesIDIsDirty = true;
                }
            }
        }

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                if (this.m_title != value)
                {
                    this.m_title = value;
                    m_titleIsDirty = true;
                }
            }
        }

        public int DisplayOrder
        {
            get
            {
                return m_displayOrder;
            }
            set
            {
                if (this.m_displayOrder != value)
                {
                    this.m_displayOrder = value;
                    m_displayOrderIsDirty = true;
                }
            }
        }

        public string DocumentPath
        {
            get
            {
                return m_documentPath;
            }
            set
            {
                if (this.m_documentPath != value)
                {
                    this.m_documentPath = value;
                    m_documentPathIsDirty = true;
                }
            }
        }

        public string DocumentDownloadURL
        {
            get
            {
                return m_documentDownloadURL;
            }
            set
            {
                if (this.m_documentDownloadURL != value)
                {
                    this.m_documentDownloadURL = value;
                    m_documentDownloadURLIsDirty = true;
                }
            }
        }

        public string CoverPath
        {
            get
            {
                return m_coverPath;
            }
            set
            {
                if (this.m_coverPath != value)
                {
                    this.m_coverPath = value;
                    m_coverPathIsDirty = true;
                }
            }
        }

        public string CoverDownloadURL
        {
            get
            {
                return m_coverDownloadURL;
            }
            set
            {
                if (this.m_coverDownloadURL != value)
                {
                    this.m_coverDownloadURL = value;
                    m_coverDownloadURLIsDirty = true;
                }
            }
        }

        public bool IsImage
        {
            get
            {
                return m_isImage;
            }
            set
            {
                if (this.m_isImage != value)
                {
                    this.m_isImage = value;
                    m_isImageIsDirty = true;
                }
            }
        }

        public bool IsVideo
        {
            get
            {
                return m_isVideo;
            }
            set
            {
                if (this.m_isVideo != value)
                {
                    this.m_isVideo = value;
                    m_isVideoIsDirty = true;
                }
            }
        }

        public bool IsAudio
        {
            get
            {
                return m_isAudio;
            }
            set
            {
                if (this.m_isAudio != value)
                {
                    this.m_isAudio = value;
                    m_isAudioIsDirty = true;
                }
            }
        }

        /// <summary>
        /// The nullable comparison treats null and a number as different, so changing 5.0 to null
        /// sets the flag, while null to null does not.
        /// </summary>
        public Double? Duration
        {
            get
            {
                return m_duration;
            }
            set
            {
                if (this.m_duration != value)
                {
                    this.m_duration = value;
                    m_durationIsDirty = true;
                }
            }
        }

        /// <summary>
        /// This holds the ID the record has in the main system, read from the JSON key
        /// QuestionSeriesDocumentID. It is separate from the local key.
        /// </summary>
        public int MainSystemID
        {
            get
            {
                return m_mainSystemID;
            }
            set
            {
                if (this.m_mainSystemID != value)
                {
                    this.m_mainSystemID = value;
                    m_mainSystemIDIsDirty = true;
                }
            }
        }

		#endregion

		#region Constructors

		/// <summary>
		/// SQLite-net builds objects through this parameterless constructor when Query and Table
		/// materialize rows.
		/// </summary>
		public QuestionSeriesDocument()
		{

		}

		/// <summary>
		/// The values go straight into the backing fields and skip the setters, so a new object
		/// reports IsDirty as false until a property changes.
		/// </summary>
		public QuestionSeriesDocument(int NewQuestionSeriesID, String NewTitle, int NewDisplayOrder, String NewDocumentPath, String NewDocumentDownloadURL, String NewCoverPath, String NewCoverDownloadURL, Boolean NewIsImage, Boolean NewIsVideo, Boolean NewIsAudio, Double? NewDuration, int NewMainSystemID)
		{
			m_questionSeriesID = NewQuestionSeriesID;
			m_title = NewTitle;
			m_displayOrder = NewDisplayOrder;
			m_documentPath = NewDocumentPath;
			m_documentDownloadURL = NewDocumentDownloadURL;
			m_coverPath = NewCoverPath;
			m_coverDownloadURL = NewCoverDownloadURL;
			m_isImage = NewIsImage;
			m_isVideo = NewIsVideo;
			m_isAudio = NewIsAudio;
			m_duration = NewDuration;
			m_mainSystemID = NewMainSystemID;
		}

		#endregion

		public bool UpdateDataFromJSONString(String aJSONString, Dictionary<int, int> aMainSystemIDToQuestionSeriesIDMap)
		{
			// JObject.Parse throws on malformed JSON before any field is touched.
			var jsonData = JObject.Parse(aJSONString);
			return UpdateDataFromJSONString(jsonData, aMainSystemIDToQuestionSeriesIDMap);
		}

		/// <summary>
		/// Every assignment goes through the property setters, so only values that differ from the
		/// current ones get flagged dirty. The method always returns true, and failures show up as
		/// exceptions.
		/// </summary>
		public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToQuestionSeriesIDMap)
		{
			var jsonData = aJSONObject;
			this.MainSystemID = jsonData.Value<int>("QuestionSeriesDocumentID");
			// Turns the main-system series ID into the local one, so JSON QuestionSeriesID 42 with
			// the map {42 → 7} sets QuestionSeriesID to 7. An ID that is not in the map makes the
			// dictionary indexer throw KeyNotFoundException.
			this.QuestionSeriesID = aMainSystemIDToQuestionSeriesIDMap[jsonData.Value<int>("QuestionSeriesID")];
			this.Title = jsonData.Value<String>("Title");
			this.DisplayOrder = jsonData.Value<int>("DisplayOrder");
			this.DocumentDownloadURL = jsonData.Value<String>("DocumentDownloadURL");
			var path = jsonData.Value<String>("DocumentPath");
			// A null or empty remote path is stored as an empty string, never null.
			if (!String.IsNullOrEmpty(path))
			{
				this.DocumentPath = FileUtility.ConvertRemotePathToLocalRelativePath(path);
			}
			else
			{
				this.DocumentPath = "";
			}
			this.CoverDownloadURL = jsonData.Value<String>("CoverDownloadURL");
			var coverPath = jsonData.Value<String>("CoverPath");
			if (!String.IsNullOrEmpty(coverPath))
			{
				this.CoverPath = FileUtility.ConvertRemotePathToLocalRelativePath(coverPath);
			}
			else
			{
				this.CoverPath = "";
			}
			this.IsImage = jsonData.Value<bool>("IsImage");
			this.IsVideo = jsonData.Value<bool>("IsVideo");
			this.IsAudio = jsonData.Value<bool>("IsAudio");
			// Duration is read as a string so that an absent or empty value becomes null instead
			// of failing conversion. It is parsed with the invariant culture, so a dot is always
			// the decimal separator.
			var duration = jsonData.Value<String>("Duration");
			if (!String.IsNullOrEmpty(duration))
			{
				// For example, "90.5" gives 90.5, while a non-numeric string throws
				// FormatException.
				this.Duration = double.Parse(duration, CultureInfo.InvariantCulture);
			}
			else
			{
				this.Duration = null;
			}
			return true;
		}

		/// <summary>
		/// Turns the stored relative path into an absolute one and checks that the file exists on
		/// disk. A missing file is written to both the audit log and the app log, and the method
		/// returns false.
		/// </summary>
		public bool VerifyDocumentDataIntegrity()
		{
			var documentFilePath = FileUtility.GetAbsoluteFilePath(this.DocumentPath);
			if (!File.Exists(documentFilePath))
			{
				AppAuditHelper.Error("File for series document ID " + this.MainSystemID + " did not exist");
				AppLogger.Error("File for series document ID " + this.MainSystemID + " did not exist");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs the same existence check and logging as VerifyDocumentDataIntegrity, but on
		/// CoverPath.
		/// </summary>
		public bool VerifyCoverDataIntegrity()
		{
			var coverFilePath = FileUtility.GetAbsoluteFilePath(this.CoverPath);
			if (!File.Exists(coverFilePath))
			{
				AppAuditHelper.Error("File for series document ID " + this.MainSystemID + " did not exist");
				AppLogger.Error("File for series document ID " + this.MainSystemID + " did not exist");
				return false;
			}
			return true;
		}

        /// <summary>
        /// Joins document to series, series to question, and question to exam question, filtered by
        /// exam. Without DISTINCT, a series that has several questions in the exam returns its
        /// documents once for each of those questions.
        /// </summary>
        public static List<QuestionSeriesDocument> GetQuestionSeriesDocumentsByExamID(int aTargetExamID)
        {
            var sqlStatement = 
@"SELECT tblQuestionSeriesDocument.* FROM tblQuestionSeriesDocument INNER JOIN tblQuestionSeries
 ON tblQuestionSeriesDocument.fkQuestionSeriesID = tblQuestionSeries.pkQuestionSeriesID INNER JOIN tblQuestion
 ON tblQuestionSeries.pkQuestionSeriesID = tblQuestion.fkQuestionSeriesID INNER JOIN tblExamQuestion
 ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID
 WHERE tblExamQuestion.fkExamID=" + aTargetExamID;
            return GetQuestionSeriesDocumentsBySQL(sqlStatement);
        }

        public static List<QuestionSeriesDocument> GetQuestionSeriesDocumentsByQuestionSeriesIDs(List<int> aQuestionSeriesIDList)
        {
            // The IDs become a comma-separated IN list, so [3, 5] gives "IN(3,5)".
            var sqlStatement = String.Format("SELECT * FROM tblQuestionSeriesDocument WHERE fkQuestionSeriesID IN({0})", String.Join(",", aQuestionSeriesIDList));
            return GetQuestionSeriesDocumentsBySQL(sqlStatement);
        }

		/// <summary>
		/// This field is static, so every instance hands the same tracker to the base class through
		/// ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		#region From DbModelBase Class

		/// <summary>
		/// Each backing field below has its own dirty flag, which the setters set and
		/// UnsetDirtyFlag clears.
		/// </summary>
		private Int32 m_questionSeriesID;
        private Boolean m_questionSeriesIDIsDirty = false;

        private String m_title;
        private Boolean m_titleIsDirty = false;

        private Int32 m_displayOrder;
        private Boolean m_displayOrderIsDirty = false;

        private String m_documentPath;
        private Boolean m_documentPathIsDirty = false;

        private String m_documentDownloadURL;
        private Boolean m_documentDownloadURLIsDirty = false;

        private String m_coverPath;
        private Boolean m_coverPathIsDirty = false;

        private String m_coverDownloadURL;
        private Boolean m_coverDownloadURLIsDirty = false;

        private Boolean m_isImage;
        private Boolean m_isImageIsDirty = false;

        private Boolean m_isVideo;
        private Boolean m_isVideoIsDirty = false;

        private Boolean m_isAudio;
        private Boolean m_isAudioIsDirty = false;

        private Double? m_duration;
        private Boolean m_durationIsDirty = false;

        private Int32 m_mainSystemID;
        private Boolean m_mainSystemIDIsDirty = false;

        public override int PrimaryKey
		{
			get
			{
				return this.QuestionSeriesDocumentID;
			}
		}

		public override Boolean IsDirty
		{
			get
			{
                // True when any of the twelve tracked fields has changed since the flags were last
                // cleared. The local key is not among them.
                return m_questionSeriesIDIsDirty || m_titleIsDirty || m_displayOrderIsDirty || m_documentPathIsDirty || m_documentDownloadURLIsDirty || m_coverPathIsDirty || m_coverDownloadURLIsDirty || m_isImageIsDirty || m_isVideoIsDirty || m_isAudioIsDirty || m_durationIsDirty || m_mainSystemIDIsDirty;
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
        /// Clears all twelve dirty flags together. After this call IsDirty is false until a setter
        /// changes a value again.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_questionSeriesIDIsDirty = false;
            m_titleIsDirty = false;
            m_displayOrderIsDirty = false;
            m_documentPathIsDirty = false;
            m_documentDownloadURLIsDirty = false;
            m_coverPathIsDirty = false;
            m_coverDownloadURLIsDirty = false;
            m_isImageIsDirty = false;
            m_isVideoIsDirty = false;
            m_isAudioIsDirty = false;
            m_durationIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

		/// <summary>
		/// Takes in another instance's values only for fields this instance has not changed, so
		/// local edits win over incoming ones. It writes to the backing fields directly, so the
		/// copied values do not become dirty.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var theForeignObject = sender as QuestionSeriesDocument;
			if (this == theForeignObject)
			{
				// A notification about this same object is ignored, because copying from itself
				// would change nothing.
				return;
			}
            if (!m_questionSeriesIDIsDirty)
            {
                m_questionSeriesID = theForeignObject.QuestionSeriesID;
            }
            if (!m_titleIsDirty)
            {
                m_title = theForeignObject.Title;
            }
            if (!m_displayOrderIsDirty)
            {
                m_displayOrder = theForeignObject.DisplayOrder;
            }
            if (!m_documentPathIsDirty)
            {
                m_documentPath = theForeignObject.DocumentPath;
            }
            if (!m_documentDownloadURLIsDirty)
            {
                m_documentDownloadURL = theForeignObject.DocumentDownloadURL;
            }
            if (!m_coverPathIsDirty)
            {
                m_coverPath = theForeignObject.CoverPath;
            }
            if (!m_coverDownloadURLIsDirty)
            {
                m_coverDownloadURL = theForeignObject.CoverDownloadURL;
            }
            if (!m_isImageIsDirty)
            {
                m_isImage = theForeignObject.IsImage;
            }
            if (!m_isVideoIsDirty)
            {
                m_isVideo = theForeignObject.IsVideo;
            }
            if (!m_isAudioIsDirty)
            {
                m_isAudio = theForeignObject.IsAudio;
            }
            if (!m_durationIsDirty)
            {
                m_duration = theForeignObject.Duration;
            }
            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = theForeignObject.MainSystemID;
            }
		}

		public override Int32 Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<QuestionSeriesDocument> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		#endregion
        #region From Repository Class

        public static List<QuestionSeriesDocument> GetAllQuestionSeriesDocuments()
        {
            // Holding Repository.Locker serializes access to the shared connection. ToList runs
            // the query before the lock is released.
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<QuestionSeriesDocument>().Select(i => i).ToList();
            }
        }

        public static QuestionSeriesDocument GetQuestionSeriesDocumentByQuestionSeriesDocumentID(int QuestionSeriesDocumentID)
        {
            // C# locks can be re-entered on the same thread, so the nested lock in
            // GetFirstQuestionSeriesDocumentBySQL does not deadlock.
            lock (Repository.Locker)
            {
                var sqlStatement = String.Format("select * from tblQuestionSeriesDocument where pkQuestionSeriesDocumentID = {0}", QuestionSeriesDocumentID);
                return GetFirstQuestionSeriesDocumentBySQL(sqlStatement);
            }
        }

        public static List<QuestionSeriesDocument> GetQuestionSeriesDocumentsByQuestionSeriesDocumentIDs(List<int> QuestionSeriesDocumentIDs)
        {
            // A null or empty list returns an empty list without running any query.
            if (QuestionSeriesDocumentIDs == null || QuestionSeriesDocumentIDs.Count == 0)
            {
                return new List<QuestionSeriesDocument>();
            }
            var sqlStatement = String.Format("select * from tblQuestionSeriesDocument where pkQuestionSeriesDocumentID in ({0})", String.Join(",", QuestionSeriesDocumentIDs.ToArray()));
            return GetQuestionSeriesDocumentsBySQL(sqlStatement);
        }

        /// <summary>
        /// Maps the local key to the main-system ID, so the row (5, 1001) gives {5: 1001}.
        /// </summary>
        public static Dictionary<int, int> GetQuestionSeriesDocumentIDToMainSystemIDMap()
        {
            var sqlStatement = "SELECT pkQuestionSeriesDocumentID, MainSystemID FROM tblQuestionSeriesDocument";
            return SQL.ExecuteIntIntDictionary(sqlStatement);
        }

        /// <summary>
        /// Maps in the opposite direction, so the row (5, 1001) gives {1001: 5}.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemIDToQuestionSeriesDocumentIDMap()
        {
            var sqlStatement = "SELECT MainSystemID, pkQuestionSeriesDocumentID FROM tblQuestionSeriesDocument";
            return SQL.ExecuteIntIntDictionary(sqlStatement);
        }

        public static List<QuestionSeriesDocument> GetQuestionSeriesDocumentsBySQL(string sql)
        {
            // Every SQL-based lookup in this class ends up here, so this is the single point where
            // those queries take the repository lock.
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<QuestionSeriesDocument>(sql).ToList();
            }
        }

        public static QuestionSeriesDocument GetFirstQuestionSeriesDocumentBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var models = GetQuestionSeriesDocumentsBySQL(sql);
                // Returns null when no row matches. When several rows match, only the first in
                // query order is returned.
                if (models == null || models.Count == 0)
                {
                    return null;
                }
                return models[0];
            }
        }

        public static void DeleteQuestionSeriesDocumentByQuestionSeriesDocumentIDList(List<int> aQuestionSeriesDocumentIDList)
        {
            // The IDs are joined the same way as in the other IN queries, so [8, 9] deletes the
            // rows with keys 8 and 9.
            var sqlStatement = String.Format("DELETE FROM tblQuestionSeriesDocument WHERE pkQuestionSeriesDocumentID IN({0})", String.Join(",", aQuestionSeriesDocumentIDList));
            SQL.ExecuteNonQuery(sqlStatement);
        }

        public static List<QuestionSeriesDocument> GetQuestionSeriesDocumentsByQuestionSeriesID(int QuestionSeriesID)
        {
            // Returns every document of one local series, in the order the query yields them.
            var sqlStatement = "select * from tblQuestionSeriesDocument where fkQuestionSeriesID = " + QuestionSeriesID;
            return GetQuestionSeriesDocumentsBySQL(sqlStatement);
        }

        public static QuestionSeriesDocument GetQuestionSeriesDocumentByMainSystemID(int TargetMainSystemID)
        {
            // When several rows share a MainSystemID, only the first one is returned.
            var sqlStatement = "select * from tblQuestionSeriesDocument where MainSystemID = " + TargetMainSystemID;
            return GetFirstQuestionSeriesDocumentBySQL(sqlStatement);
        }

        #endregion
    }
}
