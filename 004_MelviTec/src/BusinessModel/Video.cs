/*
 * Stores tblVideo rows, each tied to a question, with the same dirty-flag and merge scheme as the
 * other models. The JSON import turns the server's relative paths into local asset paths and
 * handler download URLs. It returns false when the video or its icon is not already on disk.
 * DeleteRecordAndFile removes the files first and then the row, and turns any exception into a
 * logged false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// A video of an exam question, shown with the question and/or its commentary; the video
	/// counterpart of Audio.
	/// </summary>
	[Table("tblVideo")]
	public class Video : DbModelBase
	{
		/// <summary>
		/// Static, so every Video instance gives the base class the same tracker through
		/// ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		#region Model properties

		/// <summary>
		/// Has no dirty flag and is never copied by HandleObjectChanged.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkVideoID")]
		public int VideoID { get; set; }

		private int m_questionID;
		private bool m_questionIDIsDirty = false;

		[Column("fkQuestionID")]
		public int QuestionID
		{
			get { return m_questionID; }
			set
			{
				if (m_questionID != value)
				{
					m_questionID = value;
					m_questionIDIsDirty = true;
				}
			}
		}

		/// <summary>
		/// The string fields start as "" rather than null.
		/// </summary>
		private string m_title = "";
		private bool m_titleIsDirty = false;

		public string Title
		{
			get { return m_title; }
			set
			{
				if (m_title != value)
				{
					m_title = value;
					m_titleIsDirty = true;
				}
			}
		}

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

		/// <summary>
		/// Built from AppConfig.BaseSiteURL during the import, not read directly from the JSON.
		/// </summary>
		private string m_downloadURL = "";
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

		private string m_iconImageFilePath = "";
		private bool m_iconImageFilePathIsDirty = false;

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

		private string m_iconImageDownloadURL = "";
		private bool m_iconImageDownloadURLIsDirty = false;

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

		/// <summary>
		/// ShowInQuestion and ShowInCommentary are separate flags, and both may be true.
		/// </summary>
		private bool m_showInQuestion;
		private bool m_showInQuestionIsDirty = false;

		public bool ShowInQuestion
		{
			get { return m_showInQuestion; }
			set
			{
				if (m_showInQuestion != value)
				{
					m_showInQuestion = value;
					m_showInQuestionIsDirty = true;
				}
			}
		}

		private bool m_showInCommentary;
		private bool m_showInCommentaryIsDirty = false;

		public bool ShowInCommentary
		{
			get { return m_showInCommentary; }
			set
			{
				if (m_showInCommentary != value)
				{
					m_showInCommentary = value;
					m_showInCommentaryIsDirty = true;
				}
			}
		}

		/// <summary>
		/// A non-nullable int, so it stays 0 until the import sets it.
		/// </summary>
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

		#region Inherited DbModelBase Methods

		public override int PrimaryKey { get { return VideoID; } }

		/// <summary>
		/// True when any one of the ten tracked columns has changed.
		/// </summary>
		public override bool IsDirty
		{
			get { return
					m_questionIDIsDirty
					|| m_titleIsDirty
					|| m_captionIsDirty
					|| m_filePathIsDirty
					|| m_downloadURLIsDirty
					|| m_iconImageFilePathIsDirty
					|| m_iconImageDownloadURLIsDirty
					|| m_showInQuestionIsDirty
					|| m_showInCommentaryIsDirty
					|| m_mainSystemIDIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			m_questionIDIsDirty = false;
			m_titleIsDirty = false;
			m_captionIsDirty = false;
			m_filePathIsDirty = false;
			m_downloadURLIsDirty = false;
			m_iconImageFilePathIsDirty = false;
			m_iconImageDownloadURLIsDirty = false;
			m_showInQuestionIsDirty = false;
			m_showInCommentaryIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as Video;

			// Skips the instance that raised the change, so it does not copy onto itself.
			if (this == obj)
			{
				return;
			}

			// Writes backing fields directly, so copied values stay clean and later merges can
			// still replace them.
			if (!m_questionIDIsDirty)
			{
				m_questionID = obj.QuestionID;
			}

			if (!m_titleIsDirty)
			{
				m_title = obj.Title;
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

			if (!m_iconImageFilePathIsDirty)
			{
				m_iconImageFilePath = obj.IconImageFilePath;
			}

			if (!m_iconImageDownloadURLIsDirty)
			{
				m_iconImageDownloadURL = obj.IconImageDownloadURL;
			}

			if (!m_showInQuestionIsDirty)
			{
				m_showInQuestion = obj.ShowInQuestion;
			}

			if (!m_showInCommentaryIsDirty)
			{
				m_showInCommentary = obj.ShowInCommentary;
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

		public static void SaveAll(List<Video> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<Video> GetAllVideos()
		{
			// The lock serialises use of the shared Repository.Instance connection.
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<Video>().ToList();
			}
		}

		/// <summary>
		/// Runs a SELECT on tblVideo; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<Video> GetVideosBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<Video>(sql, args);
			}
		}

		public static List<Video> GetVideosByQuestionID(int aQuestionID)
		{
			// An empty list means the question has no videos.
			return GetVideosBySQL("SELECT * FROM tblVideo WHERE fkQuestionID = ?", aQuestionID);
		}

		/// <summary>
		/// Throws on text that is not a JSON object; the caller saves.
		/// </summary>
		public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToQuestionIDMap)
		{
			return UpdateDataFromJSONString(JObject.Parse(aJSONString), aMainSystemIDToQuestionIDMap);
		}

		/// <summary>
		/// Reads the record as Audio does: VideoID (the server's ID), QuestionID (through the map),
		/// Title, Caption, ShowInQuestion, ShowInCommentary, and the server paths RelativeFilePath and
		/// IconImageFilePath, which are stored flattened into the asset folder. Returns false when the
		/// video or its icon is not in the asset folder.
		/// </summary>
		public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToQuestionIDMap)
		{
			string lRelativeFilePath = aJSONObject.Value<string>("RelativeFilePath");
			string lFilePath = FileUtility.ConvertRemotePathToLocalRelativePath(lRelativeFilePath);
			// The server path is inserted into the query string as it is. For example,
			// "videos/a.mp4" gives BaseSiteURL + "VideoHandler.ashx?path=videos/a.mp4".
			string lDownloadURL = string.Format(AppConfig.BaseSiteURL + "VideoHandler.ashx?path={0}", lRelativeFilePath);

			// Runs before any property is set, so a missing video file returns false and leaves
			// this instance unchanged.
			if (!File.Exists(FileUtility.GetAbsoluteFilePath(lFilePath)))
			{
				// The JSON's VideoID is only assigned at the end, so this message shows the
				// MainSystemID held before the import (0 for a new instance).
				AppAuditHelper.Error("File for video ID " + this.MainSystemID + " did not exist");
				AppLogger.Error("File for video ID " + this.MainSystemID + " did not exist", nameof(UpdateDataFromJSONString));
				return false;
			}

			// A QuestionID missing from the map throws KeyNotFoundException.
			QuestionID = aMainSystemIDToQuestionIDMap[aJSONObject.Value<int>("QuestionID")];
			Title = aJSONObject.Value<string>("Title") ?? "";
			Caption = aJSONObject.Value<string>("Caption") ?? "";
			FilePath = lFilePath;
			DownloadURL = lDownloadURL;
			ShowInQuestion = aJSONObject.Value<bool>("ShowInQuestion");
			ShowInCommentary = aJSONObject.Value<bool>("ShowInCommentary");

			// The icon is optional. A null or empty path sends the code to the else branch, which
			// clears both icon fields.
			string lRelativeIconImageFilePath = aJSONObject.Value<string>("IconImageFilePath");
			if (!string.IsNullOrEmpty(lRelativeIconImageFilePath))
			{
				IconImageFilePath = FileUtility.ConvertRemotePathToLocalRelativePath(lRelativeIconImageFilePath);
				IconImageDownloadURL = string.Format(AppConfig.BaseSiteURL + "ImageHandler.ashx?path={0}", lRelativeIconImageFilePath);

				// When this check fails, QuestionID, Title, Caption, FilePath, DownloadURL, both
				// Show flags and IconImageDownloadURL are already updated, IconImageFilePath is
				// reset to "", and MainSystemID keeps its old value.
				if (!File.Exists(FileUtility.GetAbsoluteFilePath(IconImageFilePath)))
				{
					IconImageFilePath = "";
					AppAuditHelper.Error("Icon file for video ID " + this.MainSystemID + " did not exist");
					AppLogger.Error("Icon file for video ID " + this.MainSystemID + " did not exist", nameof(UpdateDataFromJSONString));
					return false;
				}
			}
			else
			{
				IconImageFilePath = "";
				IconImageDownloadURL = "";
			}

			// Reached only when the video file exists and the icon, if given, exists too.
			MainSystemID = aJSONObject.Value<int>("VideoID");

			return true;
		}

		/// <summary>
		/// Removes the video and icon files, then the row. Any exception is logged and gives false.
		/// </summary>
		public bool DeleteRecordAndFile()
		{
			try
			{
				// Handles both stored paths the same way; an empty path or a file already gone is
				// skipped.
				foreach (string lFilePath in new[] { FilePath, IconImageFilePath })
				{
					if (!string.IsNullOrEmpty(lFilePath) && File.Exists(FileUtility.GetAbsoluteFilePath(lFilePath)))
					{
						File.Delete(FileUtility.GetAbsoluteFilePath(lFilePath));
					}
				}

				// The row is deleted only after the files. If deleting a file throws, the row
				// stays and the method returns false.
				this.Delete();
			}
			catch (Exception e)
			{
				AppLogger.Error("Error on deleting video record/file with ID " + this.MainSystemID + ", error:" + e.ToString(), nameof(DeleteRecordAndFile));
				return false;
			}
			// Reached only when the files and the row were deleted without an exception.
			return true;
		}

		#endregion
	}
}
