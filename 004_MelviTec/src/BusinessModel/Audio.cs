/*
 * Audio is a SQLite-mapped record for table tblAudio that ties an audio file, and an optional icon
 * image, to a question through QuestionID, keeping local file paths and download URLs for both.
 * Each property setter raises its own dirty flag only when the value really changes. IsDirty reads
 * those flags, UnsetDirtyFlag clears them, and HandleObjectChanged copies another Audio's values
 * into the fields that have no pending edits. A single static change tracker, shared by every
 * Audio, is handed to the base class through ModelChangeManager. Static helpers build SQL strings
 * and run them under Repository.Locker, UpdateDataFromJSONString fills the record from a JSON
 * object after checking the local files exist, and DeleteRecordAndFile removes the files before
 * the row.
 */
using System;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace MelviTec.BusinessModel
{
    /// <summary>
    /// The raw SQL strings below name this table and its columns (pkAudioID, fkQuestionID,
    /// MainSystemID) directly, so renaming a column here means editing those strings too.
    /// </summary>
    [Table("tblAudio")]
    public class Audio : DbModelBase
    {
        
        /// <summary>
        /// SQLite assigns this local row key on insert; it is separate from MainSystemID, which
        /// holds the AudioID taken from the JSON.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Column("pkAudioID")]
        public int AudioID { get; set; }

        private int m_questionID;
        /// <summary>
        /// Only this property and AudioID get explicit column names; the others keep their property
        /// names as columns, which is what the MainSystemID query further down relies on.
        /// </summary>
        [Column("fkQuestionID")]
        public int QuestionID {
            
            get
            { 
                return m_questionID;
            }
            set
            {
                // Assigning an equal value leaves the flag alone, so rewriting unchanged data, as
                // UpdateDataFromJSONString does, does not make the object dirty.
                if (m_questionID != value)
                {
                    m_questionID = value;
                    m_questionIDIsDirty = true;
                }
            } 
        }
        
        /// <summary>
        /// The dirty flags are private fields, so SQLite-net does not map them to columns; they
        /// live only in memory.
        /// </summary>
        private bool m_questionIDIsDirty;

        private string m_title;
        public string Title {
            
            get
            { 
                return m_title;
            }
            set
            {
                if (m_title != value)
                {
                    m_title = value;
                    m_titleIsDirty = true;
                }
            } 
        }
        
        private bool m_titleIsDirty;

        private string m_caption;
        public string Caption {
            
            get
            { 
                return m_caption;
            }
            set
            {
                if (m_caption != value)
                {
                    m_caption = value;
                    m_captionIsDirty = true;
                }
            } 
        }
        
        private bool m_captionIsDirty;

        /// <summary>
        /// Holds a path relative to the app, under AppConfig.AssetFolderRelativePath;
        /// FileUtility.GetAbsoluteFilePath resolves it before any file check or delete.
        /// </summary>
        private string m_filePath;
        public string FilePath {
            
            get
            { 
                return m_filePath;
            }
            set
            {
                if (m_filePath != value)
                {
                    m_filePath = value;
                    m_filePathIsDirty = true;
                }
            } 
        }
        
        private bool m_filePathIsDirty;

        private string m_downloadURL;
        public string DownloadURL {
            
            get
            { 
                return m_downloadURL;
            }
            set
            {
                if (m_downloadURL != value)
                {
                    m_downloadURL = value;
                    m_downloadURLIsDirty = true;
                }
            } 
        }
        
        private bool m_downloadURLIsDirty;

        /// <summary>
        /// Set to an empty string when the JSON has no icon or the icon file is missing;
        /// DeleteRecordAndFile skips an empty path.
        /// </summary>
        private string m_iconImageFilePath;
        public string IconImageFilePath {
            
            get
            { 
                return m_iconImageFilePath;
            }
            set
            {
                if (m_iconImageFilePath != value)
                {
                    m_iconImageFilePath = value;
                    m_iconImageFilePathIsDirty = true;
                }
            } 
        }
        
        private bool m_iconImageFilePathIsDirty;

        private string m_iconImageDownloadURL;
        public string IconImageDownloadURL {
            
            get
            { 
                return m_iconImageDownloadURL;
            }
            set
            {
                if (m_iconImageDownloadURL != value)
                {
                    m_iconImageDownloadURL = value;
                    m_iconImageDownloadURLIsDirty = true;
                }
            } 
        }
        
        private bool m_iconImageDownloadURLIsDirty;

        private bool m_showInQuestion;
        public bool ShowInQuestion {
            
            get
            { 
                return m_showInQuestion;
            }
            set
            {
                if (m_showInQuestion != value)
                {
                    m_showInQuestion = value;
                    m_showInQuestionIsDirty = true;
                }
            } 
        }
        
        private bool m_showInQuestionIsDirty;

        private bool m_showInCommentary;
        public bool ShowInCommentary {
            
            get
            { 
                return m_showInCommentary;
            }
            set
            {
                if (m_showInCommentary != value)
                {
                    m_showInCommentary = value;
                    m_showInCommentaryIsDirty = true;
                }
            } 
        }
        
        private bool m_showInCommentaryIsDirty;

        /// <summary>
        /// Holds the AudioID from the JSON record, not the local AudioID; log messages and the two
        /// ID maps use it.
        /// </summary>
        private int m_mainSystemID;
        public int MainSystemID {
            
            get
            { 
                return m_mainSystemID;
            }
            set
            {
                if (m_mainSystemID != value)
                {
                    m_mainSystemID = value;
                    m_mainSystemIDIsDirty = true;
                }
            } 
        }
        
        private bool m_mainSystemIDIsDirty;

        
        
        
        // PK
        public override int PrimaryKey { get { return AudioID; } }

        // Constructor
        public Audio()
        {
        }

        /// <summary>
        /// Writes the backing fields directly instead of going through the setters, so no dirty
        /// flag is raised and a new object reports IsDirty false until a property changes.
        /// </summary>
        public Audio(int NewQuestionID, string NewTitle, string NewCaption, string NewFilePath, string NewDownloadURL, string NewIconImageFilePath, string NewIconImageDownloadURL, bool NewShowInQuestion, bool NewShowInCommentary, int NewMainSystemID)
        {
            this.m_questionID = NewQuestionID;
            this.m_title = NewTitle;
            this.m_caption = NewCaption;
            this.m_filePath = NewFilePath;
            this.m_downloadURL = NewDownloadURL;
            this.m_iconImageFilePath = NewIconImageFilePath;
            this.m_iconImageDownloadURL = NewIconImageDownloadURL;
            this.m_showInQuestion = NewShowInQuestion;
            this.m_showInCommentary = NewShowInCommentary;
            this.m_mainSystemID = NewMainSystemID;
        }

        /// <summary>
        /// Static, so one tracker is shared by every Audio instance rather than each object holding
        /// its own.
        /// </summary>
        static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();

        /// <summary>
        /// True when any of the ten fields has changed since the last UnsetDirtyFlag; a new field
        /// needs its flag added here, in UnsetDirtyFlag and in HandleObjectChanged.
        /// </summary>
        public override bool IsDirty
        {
            get { return
                m_questionIDIsDirty || m_titleIsDirty || m_captionIsDirty || m_filePathIsDirty || m_downloadURLIsDirty || m_iconImageFilePathIsDirty || m_iconImageDownloadURLIsDirty || m_showInQuestionIsDirty || m_showInCommentaryIsDirty || m_mainSystemIDIsDirty;
            }
        }

        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return (m_objectChangeTracker);
            }
        }
        /// <summary>
        /// Clears all ten flags at once.
        /// </summary>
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
        /// Lets another Audio's values flow into this one while keeping local edits. A field is
        /// overwritten only when its flag is clear. The write goes to the backing field, so the
        /// copy raises no new dirty flag.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var theObject = sender as Audio;
            // Reference comparison through object, so an event raised by this very instance is
            // ignored.
            if ((object)this == theObject)
            {
                // No Need to process our own object;
                return;
            }
            if (!m_questionIDIsDirty)
            {
                m_questionID = theObject.QuestionID;
            }
            if (!m_titleIsDirty)
            {
                m_title = theObject.Title;
            }
            if (!m_captionIsDirty)
            {
                m_caption = theObject.Caption;
            }
            if (!m_filePathIsDirty)
            {
                m_filePath = theObject.FilePath;
            }
            if (!m_downloadURLIsDirty)
            {
                m_downloadURL = theObject.DownloadURL;
            }
            if (!m_iconImageFilePathIsDirty)
            {
                m_iconImageFilePath = theObject.IconImageFilePath;
            }
            if (!m_iconImageDownloadURLIsDirty)
            {
                m_iconImageDownloadURL = theObject.IconImageDownloadURL;
            }
            if (!m_showInQuestionIsDirty)
            {
                m_showInQuestion = theObject.ShowInQuestion;
            }
            if (!m_showInCommentaryIsDirty)
            {
                m_showInCommentary = theObject.ShowInCommentary;
            }
            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = theObject.MainSystemID;
            }
        }

        public override int Save()
        {

            // Delegates to the base save and passes its return value through unchanged.
            var retVal = base.Save();
            return retVal;


        }
        
        public static void SaveAll(List<Audio> modelList)
        {
            // Forwards the typed list to the base class's static SaveAll.
            DbModelBase.SaveAll(modelList);
        }

        /// <SUMMARY>
        /// Get all objects from the Database
        /// <RETURNS>Full List of Objects</RETURNS>
        /// </SUMMARY>
        public static List<Audio> GetAllAudios()
        {
            // Every query holds Repository.Locker, so calls from different threads run on the
            // shared repository one at a time.
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<Audio>().Select(i => i).ToList();
            }
        }
        /// <SUMMARY>
        /// Get one Audio by the table PK
        /// <PARAM name="AudioID">The AudioID of the Audio</PARAM>
        /// <RETURNS>Business Object</RETURNS>
        /// </SUMMARY>        
        public static Audio GetAudioByAudioID(int AudioID)
        {
            lock (Repository.Locker)
            {
                // AudioID is an int, so it is formatted as a plain numeric literal, e.g. 12 gives
                // "where pkAudioID = 12".
                string sql = string.Format("select * from tblAudio where pkAudioID = {0}", AudioID);
                // GetFirstAudioBySQL takes the same lock again; C# locks are reentrant for the
                // thread that already holds them, so this nesting does not deadlock.
                return GetFirstAudioBySQL(sql);
            }
        }


        /// <SUMMARY>
        /// Get Audios by a list of table PKs
        /// <PARAM name="AudioIDs">list of AudioIDs</PARAM>
        /// <RETURNS>List of Business Objects</RETURNS>
        /// </SUMMARY>        
        public static List<Audio> GetAudiosByAudioIDs(List<int> AudioIDs)
        {
            // outputs empty list (hence no issue with provide null)
            if (AudioIDs == null || AudioIDs.Count == 0)
                return new List<Audio>();
            // For IDs [3, 7] this builds "in (3,7)"; the lock is taken inside GetAudiosBySQL, not
            // here.
            string sql = string.Format("select * from tblAudio where pkAudioID in ({0})", String.Join(",", AudioIDs.ToArray()));
            return GetAudiosBySQL(sql);
        }

        public static Dictionary<int, int> GetAudioIDToMainSystemIDMap()
        {
            // The two map methods differ only in the order of the selected columns, which decides
            // which ID comes first in each row handed to SQL.ExecuteIntIntDictionary.
            var sql = "SELECT pkAudioID, MainSystemID FROM tblAudio";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToAudioIDMap()
        {
            var sql = "SELECT MainSystemID, pkAudioID FROM tblAudio";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        /// <SUMMARY>
        /// Gets a List of Objects from the Database
        /// <PARAM name="sql">The SQL query, that must be a Select on this Object table</PARAM>
        /// <RETURNS>List of Business Objects</RETURNS>
        /// </SUMMARY>        		
        public static List<Audio> GetAudiosBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // ToList reads all rows while the lock is still held, so no query runs after it is
                // released.
                return Repository.Instance.Query<Audio>(sql).ToList();
            }
        }


        /// <SUMMARY>
        /// Gets a single record from the Database by using the provided sql.
        /// <PARAM name="sql">The SQL query, that must be a Select on this Object table</PARAM>
        /// <RETURNS>Business Object</RETURNS>
        /// </SUMMARY>        		
        public static Audio GetFirstAudioBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // There is no ORDER BY, so the row returned is the first one in whatever order
                // SQLite gives back; with no rows the method returns null.
                var firstItem = GetAudiosBySQL(sql);
                if (firstItem == null || firstItem.Count == 0)
                {
                    return null;
                }
                return firstItem[0];
            }
        }

        /// <SUMMARY>
        /// Delete the Audios from the Database by their PK
        /// <PARAM name="aAudioIDList">The list AudioIDs</PARAM>
        /// </SUMMARY>        		
        public static void DeleteAudioByAudioIDList(List<int> aAudioIDList)
        {
            // For [4, 9] this builds "IN(4,9)"; it runs through SQL.ExecuteNonQuery and does not
            // take Repository.Locker here.
            var sql = string.Format("DELETE FROM tblAudio WHERE pkAudioID IN({0})", string.Join(",", aAudioIDList));
            SQL.ExecuteNonQuery(sql);
        }


        /// <SUMMARY>
        /// Get the Audios of a Question
        /// <PARAM name="QuestionID">The QuestionID of the Audio</PARAM>
        /// <RETURNS>List of Business Objects</RETURNS>
        /// </SUMMARY>        
        public static List<Audio> GetAudiosByQuestionID(int QuestionID)
        {
            // Filters on the local question key stored in fkQuestionID, the value
            // UpdateDataFromJSONString gets from its map.
            var sql = "select * from tblAudio where fkQuestionID = " + QuestionID.ToString();
            return GetAudiosBySQL(sql);
        }

        
        /// <summary>
        /// Update Audio from JSON String.  Return true if the data are updated; return false if it cannot be updated.
        /// </summary>
        public Boolean UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToQuestionIDMap)
        {
            // JObject.Parse throws on malformed JSON before any field is touched.
            JObject jsonObject = JObject.Parse(aJSONString);
            return UpdateDataFromJSONString(jsonObject, aMainSystemIDToQuestionIDMap);
        }
        public Boolean UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToQuestionIDMap)
        {
            // Audio FilePath from JSON
            string relativeFilePath = aJSONObject.Value<string>("RelativeFilePath");
            // Each run of slashes or backslashes becomes a single underscore, so the relative path
            // turns into one flat file name under the asset folder, e.g. "a/b\\c.mp3" gives
            // "a_b_c.mp3" and "a//b.mp3" gives "a_b.mp3".
            string filePath = Path.Combine(AppConfig.AssetFolderRelativePath, Regex.Replace(relativeFilePath, @"[/\\]+", "_"));
            // The URL keeps the original relative path, with its separators, as the path query
            // value.
            string downloadURL = string.Format(AppConfig.BaseSiteURL + "AudioHandler.ashx?path={0}", relativeFilePath);

            // Verify local Audio File existing
            var absoluteFilePath = FileUtility.GetAbsoluteFilePath(filePath);
            // This check runs before any property is set, so a false return here leaves the object
            // unchanged; the logged ID is the current MainSystemID, which is only set from the
            // JSON at the end.
            if (!File.Exists(absoluteFilePath))
            {
                AppAuditHelper.Error("File for audio ID " + this.MainSystemID + " did not exist");
                AppLogger.Error("File for audio ID " + this.MainSystemID + " did not exist", nameof(UpdateDataFromJSONString));
                return false;
            }

            // Turns the JSON QuestionID into the local question ID; the dictionary indexer throws
            // KeyNotFoundException for an ID that is not in the map, and this happens before any
            // other field is assigned.
            QuestionID = aMainSystemIDToQuestionIDMap[aJSONObject.Value<int>("QuestionID")];
            Title = aJSONObject.Value<string>("Title");
            Caption = aJSONObject.Value<string>("Caption");
            FilePath = filePath;
            DownloadURL = downloadURL;
            ShowInQuestion= aJSONObject.Value<bool>("ShowInQuestion");
            ShowInCommentary = aJSONObject.Value<bool>("ShowInCommentary");

            // Icon Image from JSON
            string relativeIconImageFilePath = aJSONObject.Value<string>("IconImageFilePath");
            // The icon is optional: a missing or empty IconImageFilePath takes the else branch and
            // clears both icon fields.
            if (!string.IsNullOrEmpty(relativeIconImageFilePath))
            {
                string iconImageFilePath = Path.Combine(AppConfig.AssetFolderRelativePath, Regex.Replace(relativeIconImageFilePath, @"[/\\]+", "_"));
                string iconImageDownloadURL = string.Format(AppConfig.BaseSiteURL + "ImageHandler.ashx?path={0}", relativeIconImageFilePath);

                // Both icon fields are set before the file check, so on failure the data fields
                // set above and IconImageDownloadURL keep their new values, only IconImageFilePath
                // is cleared, and MainSystemID is not updated.
                IconImageFilePath = iconImageFilePath;
                IconImageDownloadURL = iconImageDownloadURL;

                // Verify local Icon Image File existing
                var absoluteIconImageFilePath = FileUtility.GetAbsoluteFilePath(iconImageFilePath);
                if (!File.Exists(absoluteIconImageFilePath))
                {
                    IconImageFilePath = "";  // Since the file does not exist, and we do not what to show any broken image
                    AppAuditHelper.Error("Icon file for audio ID " + this.MainSystemID + " did not exist");
                    AppLogger.Error("Icon file for audio ID " + this.MainSystemID + " did not exist", nameof(UpdateDataFromJSONString));
                    return false;
                }
            }
            else
            {
                // Clears any icon left from an earlier update, so a record whose icon was removed
                // upstream stops pointing at it.
                IconImageFilePath = "";
                IconImageDownloadURL = "";
            }

            // set this object's MainSystemID to be AudioID from JSON
            MainSystemID = aJSONObject.Value<int>("AudioID");

            // Reached only when the audio file exists and the icon file, if one is given, exists
            // too.
            return true;
        }  // The end of UpdateDataFromJSONString

        public bool DeleteRecordAndFile()
        {
            // One try covers the file deletions and the row deletion; any exception is logged and
            // turned into false. The files are deleted first, so if Delete throws they are already
            // gone while the row remains.
            try
            {
                if (!string.IsNullOrEmpty(FilePath))
                {
                    var absoluteFilePath = FileUtility.GetAbsoluteFilePath(this.FilePath);
                    // A file that is already missing is skipped, so a record whose file has gone
                    // can still be deleted.
                    if (File.Exists(absoluteFilePath))
                    {
                        File.Delete(absoluteFilePath);
                    }
                }

                // Skipped when the icon path is empty, which UpdateDataFromJSONString sets when
                // there is no icon or the icon is missing.
                if (!string.IsNullOrEmpty(IconImageFilePath))
                {
                    var absoluteIconImageFilePath = FileUtility.GetAbsoluteFilePath(this.IconImageFilePath);
                    if (File.Exists(absoluteIconImageFilePath))
                    {
                        File.Delete(absoluteIconImageFilePath);
                    }
                }

                // Delete from Database
                this.Delete();
            }
            catch (Exception e)
            {
                AppLogger.Error("Error on deleting audio record/file with ID " + this.MainSystemID + ", error:" + e.ToString(), nameof(DeleteRecordAndFile));
                return false;
            }
            return true;
        }    // The end of DeleteRecordAndFile
    }  // The end of Audio
} // The end of name space MelviTec.BusinessModel
