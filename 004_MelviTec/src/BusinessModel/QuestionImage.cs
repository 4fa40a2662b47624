/*
 * Maps rows of tblQuestionImage, each linking a question to an image with a title and two show
 * flags, and offers static queries over that table. Each tracked setter raises its own dirty flag
 * only when the value really changes. IsDirty ORs those flags and UnsetDirtyFlag clears them all.
 * HandleObjectChanged copies another instance's values into fields that carry no unsaved edit.
 * UpdateDataFromJSONString fills an object from a server record, turning server question and image
 * IDs into local keys through maps the caller supplies. Reads by SQL text go through
 * GetQuestionImagesBySQL, which holds Repository.Locker around the sqlite-net query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Newtonsoft.Json.Linq;

namespace MelviTec.BusinessModel
{
    [Table("tblQuestionImage")]
    public class QuestionImage : DbModelBase
    {
        /// <summary>
        /// One tracker for the whole class, shared by every QuestionImage instance and handed to
        /// the base class through ModelChangeManager.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        int m_questionID;
        bool m_questionIDIsDirty;

        int m_imageID;
        bool m_imageIDIsDirty;

        string m_title;
        bool m_titleIsDirty;

        bool m_showInQuestion;
        bool m_showInQuestionIsDirty;

        bool m_showInCommentary;
        bool m_showInCommentaryIsDirty;

        int m_mainSystemID;
        bool m_mainSystemIDIsDirty;

        /// <summary>
        /// Reads Title as an integer; any Title that int.TryParse rejects, such as null or "Fig.
        /// 3", leaves the out value at 0.
        /// </summary>
        private int SortIndex
        {
            get
            {
                int aIndex = 0;
                int.TryParse(Title, out aIndex);
                return aIndex;
            }
        }
        /// <summary>
        /// Zero-pads SortIndex to three digits so the strings sort in the same order as the
        /// numbers: Title "7" gives "007", "42" gives "042", "123" gives "123", and an unparsable
        /// Title gives "000". Values of 1000 or more come back unpadded.
        /// </summary>
        public string SortIndexString
        {
            get
            {
                if (SortIndex < 10)
                {
                    return "00" + SortIndex.ToString();
                }
                else if (SortIndex >= 10 && SortIndex < 100)
                {
                    return "0" + SortIndex.ToString();
                }
                else
                {
                    return SortIndex.ToString();
                }
            }
        }

        /// <summary>
        /// Fills this object from one server JSON record. QuestionID and ImageID in the record are
        /// server IDs, and each is looked up in its map to get a local key. A server ID absent from
        /// its map makes the Dictionary indexer throw KeyNotFoundException, so fields after that
        /// point stay unchanged. FigureTitle becomes Title and QuestionImageMapID becomes
        /// MainSystemID. Every assignment goes through a setter and so marks changed fields dirty.
        /// Returns true on every path that does not throw.
        /// </summary>
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToQuestionIDMap, Dictionary<int, int> aMainSystemIDToImageIDMap)
        {
            JObject aShowImageObject = JObject.Parse(aJSONString);
            QuestionID = aMainSystemIDToQuestionIDMap[aShowImageObject.Value<int>("QuestionID")];
            ImageID = aMainSystemIDToImageIDMap[aShowImageObject.Value<int>("ImageID")];
            Title = aShowImageObject.Value<string>("FigureTitle");
            ShowInQuestion = aShowImageObject.Value<bool>("ShowInQuestion");
            ShowInCommentary = aShowImageObject.Value<bool>("ShowInCommentary");
            MainSystemID = aShowImageObject.Value<int>("QuestionImageMapID");
            return true;
        }

        public static List<QuestionImage> GetQuestionImagesByQuestionIDList(List<int> aQuestionIDList)
        {
            // Joins the IDs with commas into an IN list; for example [3, 5, 8] becomes IN(3,5,8).
            String aSQL = String.Format("SELECT * FROM tblQuestionImage WHERE fkQuestionID IN({0})", String.Join(",", aQuestionIDList));
            return GetQuestionImagesBySQL(aSQL);
        }

        /// <summary>
        /// Local auto-increment key. It has no dirty flag, so changing it alone leaves IsDirty
        /// false, and PrimaryKey returns it.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkQuestionImageID")]
        public int QuestionImageID { get; set; }

        [Column("fkQuestionID")]
        public int QuestionID
        {
            get
            {
                return m_questionID;
            }
            set
            {
                // Assigning an equal value leaves the flag untouched, so IsDirty only reports real
                // changes; every tracked setter below follows the same pattern.
                if (m_questionID != value)
                {
                    m_questionID = value;
                    m_questionIDIsDirty = true;
                }
            }
        }

        [Column("fkImageID")]
        public int ImageID
        {
            get
            {
                return m_imageID;
            }
            set
            {
                if (m_imageID != value)
                {
                    m_imageID = value;
                    m_imageIDIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Carries no Column attribute, so sqlite-net maps it to a column of the same name; the two
        /// show flags and MainSystemID are mapped the same way.
        /// </summary>
        public string Title
        {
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

        public bool ShowInQuestion
        {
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

        public bool ShowInCommentary
        {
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

        public int MainSystemID
        {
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

        public QuestionImage() { }

        /// <summary>
        /// Writes the backing fields directly and bypasses the setters, so a newly built object
        /// starts with every dirty flag false and QuestionImageID at 0.
        /// </summary>
        public QuestionImage(Int32 NewQuestionID, Int32 NewImageID, String NewTitle, Boolean NewShowInQuestion, Boolean NewShowInCommentary, Int32 NewMainSystemID)
        {
            m_questionID = NewQuestionID;
            m_imageID = NewImageID;
            m_title = NewTitle;
            m_showInQuestion = NewShowInQuestion;
            m_showInCommentary = NewShowInCommentary;
            m_mainSystemID = NewMainSystemID;
        }

        #region DbModelBase Implementation

        public override int PrimaryKey { get { return QuestionImageID; } }

        /// <summary>
        /// True when any of the six tracked properties has changed since construction or since the
        /// last UnsetDirtyFlag call.
        /// </summary>
        public override bool IsDirty { get { return m_questionIDIsDirty || m_imageIDIsDirty || m_titleIsDirty || m_showInQuestionIsDirty || m_showInCommentaryIsDirty || m_mainSystemIDIsDirty; } }

        protected override ModelChangeTracker ModelChangeManager { get { return m_objectChangeTracker; } }

        protected override void UnsetDirtyFlag()
        {
            m_questionIDIsDirty = false;
            m_imageIDIsDirty = false;
            m_titleIsDirty = false;
            m_showInQuestionIsDirty = false;
            m_showInCommentaryIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            // An instance receiving its own change is left alone, because copying onto itself
            // would change nothing.
            if (this == (sender as QuestionImage)) { return; }

            QuestionImage aQuestionImage = sender as QuestionImage;
            // Only fields without a pending local edit take the sender's value, so unsaved edits
            // here win over the sender's values. The fields are written directly, so this copy
            // raises no dirty flag.
            if (!m_questionIDIsDirty) { m_questionID = aQuestionImage.QuestionID; }
            if (!m_imageIDIsDirty) { m_imageID = aQuestionImage.ImageID; }
            if (!m_titleIsDirty) { m_title = aQuestionImage.Title; }
            if (!m_showInQuestionIsDirty) { m_showInQuestion = aQuestionImage.ShowInQuestion; }
            if (!m_showInCommentaryIsDirty) { m_showInCommentary = aQuestionImage.ShowInCommentary; }
            if (!m_mainSystemIDIsDirty) { m_mainSystemID = aQuestionImage.MainSystemID; }
        }

        public override int Save() { return base.Save(); }
        public static void SaveAll(List<QuestionImage> modelList) { DbModelBase.SaveAll(modelList); }

        #endregion

        #region Session Repository

        public static List<QuestionImage> GetAllQuestionImages()
        {
            lock (Repository.Locker)
            {
                // Select(i => i) is an identity projection; ToList runs the query and returns
                // every row of the table.
                return Repository.Instance.Table<QuestionImage>().Select(i => i).ToList();
            }
        }

        /// <summary>
        /// Bring a QuestionImage object specified by the PK, QuestionImageID
        /// </summary>
        /// <param name="QuestionImageID">Primary key (pk) for the object to retrieve</param>
        /// <returns>QuestionImage object mapped from the retrieved row</returns>
        public static QuestionImage GetQuestionImageByQuestionImageID(int QuestionImageID)
        {
            // Takes Repository.Locker before GetFirstQuestionImageBySQL takes it again; a C# lock
            // is re-entrant on the same thread, so the nested lock does not block.
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblQuestionImage where pkQuestionImageID = {0}", QuestionImageID);
                return GetFirstQuestionImageBySQL(sql);
            }
        }

        /// <summary>
        /// Bring a list of QuestionImage objects specified by a list of PKs, QuestionImageIDs
        /// </summary>
        /// <param name="QuestionImageIDs">List of primary keys (pk) for the objects to retrieve</param>
        /// <returns>List of QuestionImage objects mapped from the retrieved rows</returns>
        public static List<QuestionImage> GetQuestionImagesByQuestionImageIDs(List<int> QuestionImageIDs)
        {
            // A null or empty list returns an empty list without touching the database.
            if (QuestionImageIDs == null || QuestionImageIDs.Count == 0)
            {
                return new List<QuestionImage>();
            }
            string sql = string.Format("select * from tblQuestionImage where pkQuestionImageID in ({0})", string.Join(",", QuestionImageIDs.ToArray()));
            return GetQuestionImagesBySQL(sql);
        }

        public static Dictionary<int, int> GetQuestionImageIDToMainSystemIDMap()
        {
            // Selects the local key first and MainSystemID second for each row;
            // GetMainSystemIDToQuestionImageIDMap below lists the same two columns in reverse
            // order.
            String aSQL = "SELECT pkQuestionImageID, MainSystemID FROM tblQuestionImage";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }

        public static Dictionary<int, int> GetMainSystemIDToQuestionImageIDMap()
        {
            String aSQL = "SELECT MainSystemID, pkQuestionImageID FROM tblQuestionImage";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }

        /// <summary>
        /// Bring a list of QuestionImage objects from a custom SQL statement
        /// </summary>
        /// <param name="sql">Custom SQL to run</param>
        /// <returns>List of QuestionImage objects mapped from retrieved rows</returns>
        public static List<QuestionImage> GetQuestionImagesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // sqlite-net builds one QuestionImage per returned row, matching columns to
                // properties by column name.
                return Repository.Instance.Query<QuestionImage>(sql).ToList();
            }
        }

        public static QuestionImage GetFirstQuestionImageBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<QuestionImage> aMatchingObjectList = GetQuestionImagesBySQL(sql);
                // Returns null when nothing matches; with several matches, the first row in query
                // order is returned.
                if (aMatchingObjectList == null || aMatchingObjectList.Count == 0) { return null; }
                else { return aMatchingObjectList[0]; }
            }
        }

		public static void DeleteQuestionImageByQuestionImageIDList(List<int> aQuestionImageIDList)
		{
			String aSQL = String.Format("DELETE FROM tblQuestionImage WHERE pkQuestionImageID IN({0})", String.Join(",", aQuestionImageIDList));
            // Removes only tblQuestionImage rows; the linked question and image rows are not
            // touched by this statement.
            SQL.ExecuteNonQuery(aSQL);
		}

        /// <summary>
		/// Return a list of QuestionImages objects with the specified Image ID; returns an empty list if there is no match
		/// </summary>
		public static List<QuestionImage> GetQuestionImagesByImageID(int ImageID)
		{
			// An ImageID with no links yields an empty list, not null, because the result comes
			// straight from ToList.
			string aSQL = "select * from tblQuestionImage where fkImageID = " + ImageID;
			return GetQuestionImagesBySQL(aSQL);
		}

        /// <summary>
        /// Return a list of QuestionImages objects with the specified Question ID; returns an empty list if there is not match
        /// </summary>
		public static List<QuestionImage> GetQuestionImagesByQuestionID(int QuestionID)
		{
			string aSQL = "select * from tblQuestionImage where fkQuestionID = " + QuestionID;
			return GetQuestionImagesBySQL(aSQL);
		}
		#endregion
	}
}
