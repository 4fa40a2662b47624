using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// An image shown with exam questions (linked to them through tblQuestionImage). The file is
	/// kept in the asset folder; DownloadURL is where ExamAssetDownloadManager fetches it on demand.
	/// </summary>
	[Table("tblImage")]
	public class Image : DbModelBase
	{
		/// <summary>
		/// Shared by all instances so a save of one copy can refresh other in-memory copies of the
		/// same row.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		#region Model properties

		[PrimaryKey, AutoIncrement, Column("pkImageID")]
		public int ImageID { get; set; }

		private string m_caption = "";
		private bool m_captionIsDirty = false;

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

		private string m_filePath = "";
		private bool m_filePathIsDirty = false;

		public string FilePath
		{
			get { return m_filePath; }
			set
			{
				if (m_filePath != value)
				{
					m_filePath = value;
					m_filePathIsDirty = true;
				}
			}
		}

		private string m_downloadURL;
		private bool m_downloadURLIsDirty = false;

		public string DownloadURL
		{
			get { return m_downloadURL; }
			set
			{
				if (m_downloadURL != value)
				{
					m_downloadURL = value;
					m_downloadURLIsDirty = true;
				}
			}
		}

		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;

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

		#endregion // Model properties

		#region Constructor

		public Image()
		{
		}

		/// <summary>
		/// Assigns the fields directly, so the new object starts with no dirty flags.
		/// </summary>
		public Image(string NewCaption, string NewFilePath, string NewDownloadURL, int NewMainSystemID)
		{
			m_caption = NewCaption;
			m_filePath = NewFilePath;
			m_downloadURL = NewDownloadURL;
			m_mainSystemID = NewMainSystemID;
		}

		#endregion

		#region Inherited DbModelBase Methods

		public override int PrimaryKey { get { return ImageID; } }

		public override bool IsDirty
		{
			get { return
					m_captionIsDirty
					|| m_filePathIsDirty
					|| m_downloadURLIsDirty
					|| m_mainSystemIDIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			m_captionIsDirty = false;
			m_filePathIsDirty = false;
			m_downloadURLIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as Image;

			if (this == obj)
			{
				return;
			}

			if (!m_captionIsDirty)
			{
				m_caption = obj.Caption;
			}

			if (!m_filePathIsDirty)
			{
				m_filePath = obj.FilePath;
			}

			if (!m_downloadURLIsDirty)
			{
				m_downloadURL = obj.DownloadURL;
			}

			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = obj.MainSystemID;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<Image> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<Image> GetAllImages()
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<Image>().ToList();
			}
		}

		public static List<Image> GetImagesByImageIDs(List<int> aImageIDList)
		{
			return GetImagesBySQL($"SELECT * FROM tblImage WHERE pkImageID IN ({string.Join(",", aImageIDList.Select(x => "?"))})", aImageIDList.Cast<object>().ToArray());
		}

		/// <summary>
		/// Runs a SELECT on tblImage; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<Image> GetImagesBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<Image>(sql, args);
			}
		}

		public static List<Image> GetImagesByQuestionID(int aQuestionID)
		{
			return GetImagesBySQL("SELECT tblImage.* FROM tblImage INNER JOIN tblQuestionImage ON tblImage.pkImageID = tblQuestionImage.fkImageID WHERE tblQuestionImage.fkQuestionID = ?", aQuestionID);
		}

		/// <summary>
		/// Throws on text that is not a JSON object; the caller saves.
		/// </summary>
		public bool UpdateDataFromJSONString(string aJSONString)
		{
			return UpdateDataFromJSONString(JObject.Parse(aJSONString));
		}

		/// <summary>
		/// Reads ImageID (the server's ID), Caption and RelativeFilePath, the server path of the
		/// file, which is stored flattened into the asset folder; the file itself is checked with
		/// VerifyImageDataIntegrity.
		/// </summary>
		public bool UpdateDataFromJSONString(JObject aJSONObject)
		{
			MainSystemID = aJSONObject.Value<int>("ImageID");
			Caption = aJSONObject.Value<string>("Caption") ?? "";

			string lRelativeFilePath = aJSONObject.Value<string>("RelativeFilePath");
			FilePath = FileUtility.ConvertRemotePathToLocalRelativePath(lRelativeFilePath);
			DownloadURL = string.Format(AppConfig.BaseSiteURL + "ImageHandler.ashx?path={0}", lRelativeFilePath);

			return true;
		}

		/// <summary>
		/// False, with a log entry, when the image file is not in the asset folder.
		/// </summary>
		public bool VerifyImageDataIntegrity()
		{
			if (string.IsNullOrEmpty(FilePath) || !File.Exists(FileUtility.GetAbsoluteFilePath(FilePath)))
			{
				AppAuditHelper.Error("File for image ID " + MainSystemID + " did not exist");
				AppLogger.Error("File for image ID " + MainSystemID + " did not exist", nameof(VerifyImageDataIntegrity));
				return false;
			}
			return true;
		}

		#endregion
	}
}
