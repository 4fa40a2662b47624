/*
 * Maps rows of tblLearningActivityAsset to objects through sqlite-net. Each column has its own
 * dirty flag, so only a setter that changes a value marks the object as modified. The static
 * lookups build SQL text, and the ID and foreign-key lookups run it under Repository.Locker
 * through GetLearningActivityAssetsBySQL. A static change tracker is shared by every instance, and
 * HandleObjectChanged copies a sender's values into the fields this instance has not edited.
 * Deletion runs in layers: CascadeDelete removes the dependent SCORM and view-history rows, then
 * DeleteAssetRecordAndFile removes files, folders, a SCORM module row when one with a folder path
 * is found, and finally the asset row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Newtonsoft.Json;
using System.IO;

namespace MelviTec.BusinessModel
{
	[Table("tblLearningActivityAsset")]
	public class LearningActivityAsset : DbModelBase
	{
		/// <summary>
		/// One tracker serves the whole type: every LearningActivityAsset instance returns this
		/// same object from ModelChangeManager. An instance field would give each object its own
		/// tracker instead.
		/// </summary>
		private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();

		/// <summary>
		/// Asset type IDs of the assets that hold a downloaded exam or activity package. The pre,
		/// post and assessment exams are Exam assets; an activity package has no asset type in this
		/// client's table, so ActivityID is 0, which no row ID takes.
		/// </summary>
		public enum AssetPathType
		{
			/// <summary>
			/// The three exam members share one value, so they compare equal and any of them
			/// matches an Exam asset type. Converting that value back to a name cannot tell them
			/// apart.
			/// </summary>
			PreExamID = Constant.LearningActivityAssetType.Exam,
			PostExamID = Constant.LearningActivityAssetType.Exam,
			AssessmentExamID = Constant.LearningActivityAssetType.Exam,
			ActivityID = 0
		}

		/// <summary>
		/// Asset type IDs as the document list names them. They are the IDs that
		/// ActivityDetailViewModel.ActivityDocumentListItemClicked handles the same way (PDF 1, image
		/// 2, video 3, web link 4, download 5, text 7, web pages 9 and 11, SCORM 10).
		/// </summary>
		public enum EnumiLearningActivityAssetType
		{
			/// <summary>
			/// The values are not contiguous: 6 and 8 have no member, so casting those IDs gives an
			/// unnamed enum value rather than an error.
			/// </summary>
			PDF = 1,
			Image = 2,
			Video = 3,
			WebLink = 4,
			Document = 5,
			Text = 7,
			WebBased = 9,
			SCORM = 10,
			EPub = 11
		}

		#region Database Columns

		/// <summary>
		/// Each column has a backing field and a matching IsDirty flag. The setters raise the
		/// flags, IsDirty reads them all, UnsetDirtyFlag clears them, and HandleObjectChanged
		/// checks them, so adding a column means updating all four places.
		/// </summary>
		private int                 m_learningActivityAssetTypeID;
		private bool                m_learningActivityAssetTypeIDIsDirty;
		private int                 m_learningActivityID;
		private bool                m_learningActivityIDIsDirty;
		private int?                m_learningActivityModuleID;
		private bool                m_learningActivityModuleIDIsDirty;
		private int?                m_learningActivityModuleSectionID;
		private bool                m_learningActivityModuleSectionIDIsDirty;
		private int?				m_parentLearningActivityAssetID;
		private bool				m_parentLearningActivityAssetIDIsDirty;
		private string              m_assetName;
		private bool                m_assetNameIsDirty;
		private string              m_assetPath;
		private bool                m_assetPathIsDirty;
		private string              m_assetDownloadURL;
		private bool                m_assetDownloadURLIsDirty;
		private string              m_iconImageFilePath;
		private bool                m_iconImageFilePathIsDirty;
		private string              m_iconImageDownloadURL;
		private bool                m_iconImageDownloadURLIsDirty;
		private int                 m_sequence;
		private bool                m_sequenceIsDirty;
		private string              m_assetContent;
		private bool                m_assetContentIsDirty;
		private string              m_caption;
		private bool                m_captionIsDirty;
		private double?             m_duration;
		private bool                m_durationIsDirty;
		private bool                m_isInPhase1;
		private bool                m_isInPhase1IsDirty;
		private bool                m_isInPhase2;
		private bool                m_isInPhase2IsDirty;
		private bool                m_allowSkipping;
		private bool                m_allowSkippingIsDirty;
		private int					m_mainSystemID;
		private bool                m_mainSystemIDIsDirty;

		/// <summary>
		/// The key has no dirty flag, so assigning it never changes IsDirty. AutoIncrement lets
		/// SQLite choose the value on insert.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkLearningActivityAssetID")]
		public int LearningActivityAssetID { get; set; }

		[Column("fkLearningActivityAssetTypeID")]
		public int LearningActivityAssetTypeID
		{
			get { return m_learningActivityAssetTypeID; }
			set
			{
				// The flag is raised only when the value actually differs. For example, setting 5
				// over 5 keeps the flag clear, while setting 5 over 6 raises it, and a later
				// change back to 6 leaves it raised.
				if (m_learningActivityAssetTypeID != value)
				{
					m_learningActivityAssetTypeID = value;
					m_learningActivityAssetTypeIDIsDirty = true;
				}
			}
		}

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

		[Column("fkLearningActivityModuleID")]
		public int? LearningActivityModuleID
		{
			get { return m_learningActivityModuleID; }
			set
			{
				if (m_learningActivityModuleID != value)
				{
					m_learningActivityModuleID = value;
					m_learningActivityModuleIDIsDirty = true;
				}
			}
		}

		[Column("fkLearningActivityModuleSectionID")]
		public int? LearningActivityModuleSectionID
		{
			get { return m_learningActivityModuleSectionID; }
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
		/// This property and the ones after it carry no Column attribute, so sqlite-net maps each
		/// to a column with the property's own name. That is why the raw SQL below names
		/// MainSystemID directly.
		/// </summary>
		public int? ParentLearningActivityAssetID
		{
			get { return m_parentLearningActivityAssetID; }
			set
			{
				if (m_parentLearningActivityAssetID != value)
				{
					m_parentLearningActivityAssetID = value;
					m_parentLearningActivityAssetIDIsDirty = true;
				}
			}
		}

		public string AssetName
		{
			get { return m_assetName; }
			set
			{
				// Strings compare by content here, so assigning an equal string held in a
				// different instance does not mark the name dirty.
				if (m_assetName != value)
				{
					m_assetName = value;
					m_assetNameIsDirty = true;
				}
			}
		}

		public string AssetPath
		{
			get { return m_assetPath; }
			set
			{
				if (m_assetPath != value)
				{
					m_assetPath = value;
					m_assetPathIsDirty = true;
				}
			}
		}

		public string AssetDownloadURL
		{
			get { return m_assetDownloadURL; }
			set
			{
				if (m_assetDownloadURL != value)
				{
					m_assetDownloadURL = value;
					m_assetDownloadURLIsDirty = true;
				}
			}
		}

		public string IconImageFilePath
		{
			get { return m_iconImageFilePath; }
			set
			{
				if (m_iconImageFilePath != value)
				{
					m_iconImageFilePath = value;
					m_iconImageFilePathIsDirty = true;
				}
			}
		}

		public string IconImageDownloadURL
		{
			get { return m_iconImageDownloadURL; }
			set
			{
				if (m_iconImageDownloadURL != value)
				{
					m_iconImageDownloadURL = value;
					m_iconImageDownloadURLIsDirty = true;
				}
			}
		}

		public int Sequence
		{
			get { return m_sequence; }
			set
			{
				if (m_sequence != value)
				{
					m_sequence = value;
					m_sequenceIsDirty = true;
				}
			}
		}

		public string AssetContent
		{
			get { return m_assetContent; }
			set
			{
				if (m_assetContent != value)
				{
					m_assetContent = value;
					m_assetContentIsDirty = true;
				}
			}
		}

		public string Caption
		{
			get { return m_caption; }
			set
			{
				if (m_caption != value)
				{
					m_caption = value;
					m_captionIsDirty = true;
				}
			}
		}

		public double? Duration
		{
			get { return m_duration; }
			set
			{
				// Null and a number compare unequal, so changing between null and 0 marks the
				// duration dirty.
				if (m_duration != value)
				{
					m_duration = value;
					m_durationIsDirty = true;
				}
			}
		}

		public bool IsInPhase1
		{
			get { return m_isInPhase1; }
			set
			{
				if (m_isInPhase1 != value)
				{
					m_isInPhase1 = value;
					m_isInPhase1IsDirty = true;
				}
			}
		}

		public bool IsInPhase2
		{
			get { return m_isInPhase2; }
			set
			{
				if (m_isInPhase2 != value)
				{
					m_isInPhase2 = value;
					m_isInPhase2IsDirty = true;
				}
			}
		}


		public bool AllowSkipping
		{
			get { return m_allowSkipping; }
			set
			{
				if (m_allowSkipping != value)
				{
					m_allowSkipping = value;
					m_allowSkippingIsDirty = true;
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

		/// <summary>
		/// sqlite-net needs a parameterless constructor to build objects from query rows. It sets
		/// no values and no flags.
		/// </summary>
		public LearningActivityAsset()
		{
		}

		/// <summary>
		/// Writes the backing fields directly instead of going through the setters. The new object
		/// therefore reports IsDirty false even though every column has a value, and
		/// LearningActivityAssetID stays 0 until it is saved.
		/// </summary>
		public LearningActivityAsset(int NewLearningActivityAssetTypeID, int NewLearningActivityID, int? NewLearningActivityModuleID, int? NewLearningActivityModuleSectionID, int? NewParentLearningActivityAssetID, string NewAssetName, string NewAssetPath, string NewAssetDownloadURL, string NewIconImageFilePath, string NewIconImageDownloadURL, int NewSequence, string NewAssetContent, string NewCaption, double? NewDuration, bool NewIsInPhase1, bool NewIsInPhase2, bool NewAllowSkipping, int NewMainSystemID)
		{
			m_learningActivityAssetTypeID = NewLearningActivityAssetTypeID;
			m_learningActivityID = NewLearningActivityID;
			m_learningActivityModuleID = NewLearningActivityModuleID;
			m_learningActivityModuleSectionID = NewLearningActivityModuleSectionID;
			m_parentLearningActivityAssetID = NewParentLearningActivityAssetID;
			m_assetName = NewAssetName;
			m_assetPath = NewAssetPath;
			m_assetDownloadURL = NewAssetDownloadURL;
			m_iconImageFilePath = NewIconImageFilePath;
			m_iconImageDownloadURL = NewIconImageDownloadURL;
			m_sequence = NewSequence;
			m_assetContent = NewAssetContent;
			m_caption = NewCaption;
			m_duration = NewDuration;
			m_isInPhase1 = NewIsInPhase1;
			m_isInPhase2 = NewIsInPhase2;
			m_allowSkipping = NewAllowSkipping;
			m_mainSystemID = NewMainSystemID;
		}

		/// <summary>
		/// Exposes the autoincrement key to DbModelBase under a common name.
		/// </summary>
		public override int PrimaryKey
		{
			get { return LearningActivityAssetID; }
		}

		public override bool IsDirty
		{
			get
			{
				// True when any one per-column flag is set. Every flag must appear here, or an
				// edit to that column alone would leave IsDirty false.
				return m_learningActivityAssetTypeIDIsDirty ||
					m_learningActivityIDIsDirty ||
					m_learningActivityModuleIDIsDirty ||
					m_learningActivityModuleSectionIDIsDirty ||
					m_parentLearningActivityAssetIDIsDirty ||
					m_assetNameIsDirty ||
					m_assetPathIsDirty ||
					m_assetDownloadURLIsDirty ||
					m_iconImageFilePathIsDirty ||
					m_iconImageDownloadURLIsDirty ||
					m_sequenceIsDirty ||
					m_assetContentIsDirty ||
					m_captionIsDirty ||
					m_durationIsDirty ||
					m_isInPhase1IsDirty ||
					m_isInPhase2IsDirty ||
					m_allowSkippingIsDirty ||
					m_mainSystemIDIsDirty;
			}
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			// Resets every flag the setters can raise, returning the object to the clean state
			// without touching any values.
			m_learningActivityAssetTypeIDIsDirty = false;
			m_learningActivityIDIsDirty = false;
			m_learningActivityModuleIDIsDirty = false;
			m_learningActivityModuleSectionIDIsDirty = false;
			m_parentLearningActivityAssetIDIsDirty = false;
			m_assetNameIsDirty = false;
			m_assetPathIsDirty = false;
			m_assetDownloadURLIsDirty = false;
			m_iconImageFilePathIsDirty = false;
			m_iconImageDownloadURLIsDirty = false;
			m_sequenceIsDirty = false;
			m_assetContentIsDirty = false;
			m_captionIsDirty = false;
			m_durationIsDirty = false;
			m_isInPhase1IsDirty = false;
			m_isInPhase2IsDirty = false;
			m_allowSkippingIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Merges a sender's values column by column, copying only where the local flag is clear,
		/// so pending local edits win. For example, if this object changed AssetName but not
		/// Sequence, it keeps its own AssetName and takes the sender's Sequence.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as LearningActivityAsset;
			// A sender that is this same object has nothing to merge.
			if (this == obj)
				return;

			// Assigns the fields directly rather than through the setters, so merged values raise
			// no dirty flags.
			if (!m_learningActivityAssetTypeIDIsDirty)
				m_learningActivityAssetTypeID = obj.LearningActivityAssetTypeID;
			if (!m_learningActivityIDIsDirty)
				m_learningActivityID = obj.LearningActivityID;
			if (!m_learningActivityModuleIDIsDirty)
				m_learningActivityModuleID = obj.LearningActivityModuleID;
			if (!m_learningActivityModuleSectionIDIsDirty)
				m_learningActivityModuleSectionID = obj.LearningActivityModuleSectionID;
			if (!m_parentLearningActivityAssetIDIsDirty)
				m_parentLearningActivityAssetID = obj.ParentLearningActivityAssetID;
			if (!m_assetNameIsDirty)
				m_assetName = obj.AssetName;
			if (!m_assetPathIsDirty)
				m_assetPath = obj.AssetPath;
			if (!m_assetDownloadURLIsDirty)
				m_assetDownloadURL = obj.AssetDownloadURL;
			if (!m_iconImageFilePathIsDirty)
				m_iconImageFilePath = obj.IconImageFilePath;
			if (!m_iconImageDownloadURLIsDirty)
				m_iconImageDownloadURL = obj.IconImageDownloadURL;
			if (!m_sequenceIsDirty)
				m_sequence = obj.Sequence;
			if (!m_assetContentIsDirty)
				m_assetContent = obj.AssetContent;
			if (!m_captionIsDirty)
				m_caption = obj.Caption;
			if (!m_durationIsDirty)
				m_duration = obj.Duration;
			if (!m_isInPhase1IsDirty)
				m_isInPhase1 = obj.IsInPhase1;
			if (!m_isInPhase2IsDirty)
				m_isInPhase2 = obj.IsInPhase2;
			if (!m_allowSkippingIsDirty)
				m_allowSkipping = obj.AllowSkipping;
			if (!m_mainSystemIDIsDirty)
				m_mainSystemID = obj.MainSystemID;
		}

		/// <summary>
		/// Delegates to DbModelBase.Save and adds no behaviour of its own.
		/// </summary>
		public override int Save()
		{
			return base.Save();
		}

		/// <summary>
		/// Typed entry point that hands the list to the base-class batch save.
		/// </summary>
		public static void SaveAll(List<LearningActivityAsset> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		#endregion IDbModel implementation


		public static List<LearningActivityAsset> GetAllLearningActivityAssets()
		{
			lock (Repository.Locker)
			{
				// Loads the whole table. ToList runs the sqlite-net Table<T> query while the lock
				// is held, so the read does not overlap with other code that takes
				// Repository.Locker.
				return (from i in Repository.Instance.Table<LearningActivityAsset>() select i).ToList();
			}
		}

		public static LearningActivityAsset GetLearningActivityAssetByLearningActivityAssetID(int LearningActivityAssetID)
		{
			lock (Repository.Locker)
			{
				// ID 42 gives "... where pkLearningActivityAssetID = 42". The method returns the
				// first row, or null when none matches. GetFirst and
				// GetLearningActivityAssetsBySQL take the same lock again, which a C# lock allows
				// on the same thread.
				string sql = string.Format("select * from tblLearningActivityAsset where pkLearningActivityAssetID = {0}", LearningActivityAssetID);
				return GetFirstLearningActivityAssetBySQL(sql);
			}
		}

		public static List<LearningActivityAsset> GetLearningActivityAssetsByLearningActivityAssetIDs(List<int> LearningActivityAssetIDs)
		{
			// A null or empty list returns an empty list before any SQL is built, so no "in ()"
			// clause is ever produced.
			if (LearningActivityAssetIDs == null || LearningActivityAssetIDs.Count == 0)
				return new List<LearningActivityAsset>();

			// The IDs [3, 7] become "in (3,7)".
			string sql = string.Format("select * from tblLearningActivityAsset where pkLearningActivityAssetID in ({0})", string.Join(",", LearningActivityAssetIDs.ToArray()));
			return GetLearningActivityAssetsBySQL(sql);
		}

		public static Dictionary<int, int> GetLearningActivityAssetIDToMainSystemIDMap()
		{
			// The column order in the SELECT follows the map's name, with the asset key first. The
			// reverse map below swaps the two columns.
			string sql = "SELECT pkLearningActivityAssetID, MainSystemID FROM tblLearningActivityAsset";

			return SQL.ExecuteIntIntDictionary(sql);
		}
        
        public static Dictionary<int, int> GetMainSystemIDToLearningActivityAssetIDMap()
        {
            // Rows that share a MainSystemID cannot all appear, because a dictionary holds each
            // key only once.
            string sql = "SELECT MainSystemID, pkLearningActivityAssetID FROM tblLearningActivityAsset";

            return SQL.ExecuteIntIntDictionary(sql);
        }

        /// <summary>
        /// The ID, ID-list and foreign-key lookups in this class end here. The rows are read into a
        /// list while the lock is held.
        /// </summary>
        public static List<LearningActivityAsset> GetLearningActivityAssetsBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<LearningActivityAsset>(sql).ToList();
			}
		}

		public static LearningActivityAsset GetFirstLearningActivityAssetBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				// Runs the whole query and keeps only the first row, or returns null when the
				// result is empty. Which row comes first is whatever SQLite returns, since the SQL
				// has no ORDER BY.
				var modelList = GetLearningActivityAssetsBySQL(sql);
				if (modelList == null || modelList.Count == 0)
					return null;
				else
					return modelList[0];
			}
		}

		public static void DeleteLearningActivityAssetByLearningActivityAssetIDList(List<int> aLearningActivityAssetIDList)
		{
			// string.Join over the ints gives, for example, "IN(3,7)". Only the asset rows are
			// removed: no files and no dependent rows, unlike DeleteAssetRecordAndFile and
			// CascadeDelete.
			string sql = string.Format("DELETE FROM tblLearningActivityAsset WHERE pkLearningActivityAssetID IN({0})", string.Join(",", aLearningActivityAssetIDList));
			SQL.ExecuteNonQuery(sql);
		}

		public static List<LearningActivityAsset> GetLearningActivityAssetsByLearningActivityModuleSectionID(int LearningActivityModuleSectionID)
		{
			// The integer is appended straight into the text, so section 12 gives "... = 12".
			string sql = "select * from tblLearningActivityAsset where fkLearningActivityModuleSectionID = " + LearningActivityModuleSectionID;
			return GetLearningActivityAssetsBySQL(sql);
		}

		public static List<LearningActivityAsset> GetLearningActivityAssetsByLearningActivityModuleID(int LearningActivityModuleID)
		{
			string sql = "select * from tblLearningActivityAsset where fkLearningActivityModuleID = " + LearningActivityModuleID;
			return GetLearningActivityAssetsBySQL(sql);
		}

		public static List<LearningActivityAsset> GetLearningActivityAssetsByLearningActivityID(int LearningActivityID)
		{
			string sql = "select * from tblLearningActivityAsset where fkLearningActivityID = " + LearningActivityID;
			return GetLearningActivityAssetsBySQL(sql);
		}

		public static List<LearningActivityAsset> GetLearningActivityAssetsByLearningActivityAssetTypeID(int LearningActivityAssetTypeID)
		{
			// Filters on the type key; for example, passing
			// Constant.LearningActivityAssetType.SCORM gathers every SCORM asset.
			string sql = "select * from tblLearningActivityAsset where fkLearningActivityAssetTypeID = " + LearningActivityAssetTypeID;
			return GetLearningActivityAssetsBySQL(sql);
		}

		#region Businness Logic
		public static int GetLearningActivityAssetCountByLearningActivityID(int aLearningActivityID)
		{
			string sql = "SELECT COUNT(*) FROM tblLearningActivityAsset WHERE fkLearningActivityID=" + aLearningActivityID;
			// Counts in SQL instead of loading rows. COUNT(*) yields 0 when no asset belongs to
			// the activity, and ExecuteScalar<int> reads that single value.
			return SQL.ExecuteScalar<int>(sql);
		}

		public static int GetLearningActivityAssetCountByLearningActivityModuleID(int aLearningActivityModuleID)
		{
			string sql = "SELECT COUNT(*) FROM tblLearningActivityAsset WHERE fkLearningActivityModuleID=" + aLearningActivityModuleID;
			return SQL.ExecuteScalar<int>(sql);
		}

		public static int GetLearningActivityAssetCountByLearningActivityModuleSectionID(int aLearningActivityModuleSectionID)
		{
			string sql = "SELECT COUNT(*) FROM tblLearningActivityAsset WHERE fkLearningActivityModuleSectionID=" + aLearningActivityModuleSectionID;
			return SQL.ExecuteScalar<int>(sql);
		}

		public static List<LearningActivityAsset> GetLearningActivityAssetsByLearningActivityIDList(List<int> aLearningActivityIDList)
		{
			// Fetches the assets of several activities in one query: [1, 2] gives "IN (1,2)".
			string sql = string.Format("SELECT * FROM tblLearningActivityAsset WHERE fkLearningActivityID IN ({0})", string.Join(",", aLearningActivityIDList));
			return GetLearningActivityAssetsBySQL(sql);
		}

        public void MarkAssetViewedTime(UserLearningActivity aTargetUserLearningActivity)
        {
            // Hands this asset to the given UserLearningActivity, which does the recording; this
            // method does nothing else.
            aTargetUserLearningActivity.MarkAssetViewedTime(this);
        }

        /// <summary>
        /// Removes what this asset owns on disk and in the database, then removes the asset row.
        /// The stored paths are relative and are resolved by FileUtility.GetAbsoluteFilePath. A
        /// caller that already holds the SCORM module can pass it in to skip the lookup.
        /// </summary>
        public void DeleteAssetRecordAndFile(SCORMModule aAssociatedScormModule = null)
        {
            // Get all necessary paths
            List<string> FilePathList = new List<string>();
            if (!string.IsNullOrEmpty(AssetPath)) { FilePathList.Add(AssetPath); }
            if (!string.IsNullOrEmpty(IconImageFilePath)) { FilePathList.Add(IconImageFilePath); }
            // A SCORM asset also owns an unpacked package folder. The module row is deleted here,
            // before any file work, and only when the module has a folder path; a module without
            // one is neither listed nor deleted.
            if (LearningActivityAssetTypeID == Constant.LearningActivityAssetType.SCORM)
            {
                SCORMModule module = aAssociatedScormModule ?? SCORMModule.GetScormModuleByLearningActivityAssetID(LearningActivityAssetID);
                if (module != null && !string.IsNullOrEmpty(module.RelativePackageFolderPath))
                {
                    FilePathList.Add(module.RelativePackageFolderPath);
                    module.Delete();
                }
            }

            // Delete file or folder ignoring if it doesn't exist
            foreach (string filePath in FilePathList)
            {
                // A path may name a file or a folder. FileInfo.Exists is false for a directory, so
                // the else branch catches the SCORM folder, and a path that names neither is
                // passed over.
                String absolutePath = FileUtility.GetAbsoluteFilePath(filePath);
                FileInfo fileInfo = new FileInfo(absolutePath);
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
                else
                {
                    DirectoryInfo folderInfo = new DirectoryInfo(absolutePath);
                    if (folderInfo.Exists)
                    {
                        folderInfo.Delete(true); // Delete SCORM folder recursively.
                    }
                }
            }

            // The asset row is removed last, after the files. An exception from a file or folder
            // deletion leaves the method before this line, so the row stays in place.
            Delete();
        }

        /// <summary>
        /// Cascade Deleting the selected learning Activity asset
        /// </summary>
        public void CascadeDelete()
        {
           
            // Child rows are deleted before the rows that their subqueries join through. If
            // tblUserSCORMItem or tblUserSCORMModule rows went first, the interaction and
            // objective subqueries would match nothing and leave their rows behind, so keep this
            // order when adding tables. For asset 42, every statement filters on
            // fkLearningActivityAssetID = 42.
            List<string> sqlList = new List<string>();

            //Delete From LearningActivityViewHistory
            sqlList.Add(string.Format(
                "DELETE FROM tblLearningActivityAssetViewHistory WHERE fkLearningActivityAssetID={0}", LearningActivityAssetID));

            //Delete from tblUserSCORMItemInteractionObjective
            sqlList.Add(string.Format("DELETE FROM tblUserSCORMItemInteractionObjective WHERE fkUserSCORMItemInteractionID IN\n" +
                                        "(SELECT pkUserSCORMItemInteractionID FROM tblUserSCORMItemInteraction INNER JOIN tblUserSCORMItem\n" +
                                        "ON  tblUserSCORMItemInteraction.fkUserSCORMItemID = tblUserSCORMItem.pkUserSCORMItemID INNER JOIN tblUserSCORMModule\n" +
                                        "ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID INNER JOIN tblSCORMModule\n" +
                                        "ON tblUserSCORMModule.fkSCORMModuleID = tblSCORMModule.pkSCORMModuleID WHERE tblSCORMModule.fkLearningActivityAssetID = {0})"
                , LearningActivityAssetID));

            //Delete from tblUserSCORMItemInteraction
            sqlList.Add(string.Format("DELETE FROM tblUserSCORMItemInteraction WHERE fkUserSCORMItemID IN\n" +
                                      "(SELECT pkUserSCORMItemID FROM tblUserSCORMItem INNER JOIN tblUserSCORMModule\n" +
                                      "ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID INNER JOIN tblSCORMModule\n" +
                                      "ON tblUserSCORMModule.fkSCORMModuleID = tblSCORMModule.pkSCORMModuleID WHERE tblSCORMModule.fkLearningActivityAssetID={0})"
                , LearningActivityAssetID));

            //Delete from tblUserSCORMItemObjective
            sqlList.Add(string.Format("DELETE FROM tblUserSCORMItemObjective WHERE fkUserSCORMItemID IN\n" +
                                      "(SELECT pkUserSCORMItemID FROM tblUserSCORMItem INNER JOIN tblUserSCORMModule\n" +
                                      "ON tblUserSCORMItem.fkUserSCORMModuleID = tblUserSCORMModule.pkUserSCORMModuleID INNER JOIN tblSCORMModule\n" +
                                      "ON tblUserSCORMModule.fkSCORMModuleID = tblSCORMModule.pkSCORMModuleID WHERE tblSCORMModule.fkLearningActivityAssetID={0})"
                , LearningActivityAssetID));

            //Delete from tblUserSCORMItem
            sqlList.Add(string.Format("DELETE FROM tblUserSCORMItem WHERE fkUserSCORMModuleID IN\n" +
                                     "(SELECT pkUserSCORMModuleID FROM tblUserSCORMModule INNER JOIN tblSCORMModule\n" +
                                    "ON tblUserSCORMModule.fkSCORMModuleID = tblSCORMModule.pkSCORMModuleID WHERE tblSCORMModule.fkLearningActivityAssetID={0})"
              , LearningActivityAssetID));

            //Delete from tblUserSCORMModule
            sqlList.Add(string.Format("DELETE FROM tblUserSCORMModule WHERE fkSCORMModuleID IN\n" +
                                    "(SELECT pkSCORMModuleID FROM tblSCORMModule WHERE tblSCORMModule.fkLearningActivityAssetID={0})"
           , LearningActivityAssetID));
            
            //Delete from tblSCORMItem
            sqlList.Add(string.Format("DELETE FROM tblSCORMItem WHERE fkSCORMModuleID IN\n" +
                                    "(SELECT pkSCORMModuleID FROM tblSCORMModule WHERE fkLearningActivityAssetID={0})"
           , LearningActivityAssetID));
           
            // Runs the collected statements through SQL.Execute. tblSCORMModule is not in the
            // list; its row is left to DeleteAssetRecordAndFile.
            SQL.Execute(sqlList);

            // Finishes with the file and row removal. No module is passed, so the SCORM module is
            // looked up again by this asset's key.
            DeleteAssetRecordAndFile();
        }
        #endregion
    }
}
