/*
 * Maps rows of tblQuestionSeries, a titled group of questions sharing a stem, and provides static
 * queries over that table and its links through tblQuestion and tblExamQuestion. Tracked setters
 * raise a per-field dirty flag only on a real change. IsDirty ORs the four flags, UnsetDirtyFlag
 * clears them, and HandleObjectChanged copies another instance's values into fields without
 * unsaved edits. UpdateDataFromJSONString fills an object from a server record and stores the
 * server's series ID in MainSystemID, while QuestionSeriesID stays the local auto-increment key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Newtonsoft.Json.Linq;

namespace MelviTec.BusinessModel
{
    [Table("tblQuestionSeries")]
    public class QuestionSeries : DbModelBase
    {
        /// <summary>
        /// Shared by all QuestionSeries instances and exposed to the base class through
        /// ModelChangeManager; it is a separate object from the tracker QuestionImage holds.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();


        String m_questionSeriesTitle;
        bool m_questionSeriesTitleIsDirty;

        String m_stem;
        bool m_stemIsDirty;

        DateTime m_lastModifiedDate;
        bool m_lastModifiedDateIsDirty;


        int m_mainSystemID;
        bool m_mainSystemIDIsDirty;

        /// <summary>
        /// Parses the text and hands the resulting JObject to the overload below, so both entry
        /// points set fields the same way. Malformed JSON makes JObject.Parse throw before any
        /// field changes.
        /// </summary>
        public bool UpdateDataFromJSONString(String aJSONString)
        {
            JObject aQuestionSeriesObject = JObject.Parse(aJSONString);
            return UpdateDataFromJSONString(aQuestionSeriesObject);
        }

        public bool UpdateDataFromJSONString(JObject aJSONObject)
        {
            JObject aQuestionSeriesObject = aJSONObject;
            // The server's QuestionSeriesID goes to MainSystemID, not to the local key
            // QuestionSeriesID, which this method never sets.
            MainSystemID = aQuestionSeriesObject.Value<int>("QuestionSeriesID");
            QuestionSeriesTitle = aQuestionSeriesObject.Value<string>("QuestionSeriesTitle");

            Stem = aQuestionSeriesObject.Value<string>("Stem");
            // Goes through the setter, so an unchanged timestamp leaves its flag down; the method
            // returns true on every path that does not throw.
            LastModifiedDate = aQuestionSeriesObject.Value<DateTime>("LastModifiedDate");
            return true;
        }

        public static List<QuestionSeries> GetQuestionSeriesByExamID(int aTargetExamID)
        {
            // Walks from series to questions to exam-question links and keeps the series whose
            // questions belong to the exam. DISTINCT collapses repeats, so an exam holding
            // questions 1 and 2 of series 4 returns series 4 once. The \r pieces only separate the
            // SQL clauses.
            String aSQL = ("SELECT DISTINCT tblQuestionSeries.* FROM tblQuestionSeries INNER JOIN tblQuestion" +
            "\r ON tblQuestionSeries.pkQuestionSeriesID = tblQuestion.fkQuestionSeriesID INNER JOIN tblExamQuestion" +
            "\r ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID" +
            "\r WHERE tblExamQuestion.fkExamID=" + aTargetExamID);
            return GetQuestionSeriessBySQL(aSQL);
        }


        /// <summary>
        /// Runs the same query as GetMainSystemIDToQuestionSeriesIDMap, with MainSystemID selected
        /// first and the local key second.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemToQuestionSeriesIDMap()
        {
            String aSQL = "SELECT MainSystemID, pkQuestionSeriesID FROM tblQuestionSeries";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }

        /// <summary>
        /// Counts tblQuestion rows that point at this series' local key. On an object not yet
        /// saved, QuestionSeriesID is still 0, so the count covers rows whose fkQuestionSeriesID is
        /// 0.
        /// </summary>
        public int GetSeriesQuestionCount()
        {
            String aSQL = "SELECT COUNT(*) FROM tblQuestion WHERE fkQuestionSeriesID=" + QuestionSeriesID;
            return SQL.ExecuteScalar<int>(aSQL);
        }
        /// <summary>
        /// No dirty flag: setting the key alone leaves IsDirty false, and PrimaryKey returns it.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkQuestionSeriesID")]
        public int QuestionSeriesID { get; set; }

        public String QuestionSeriesTitle
        {
            get
            {
                return m_questionSeriesTitle;
            }
            set
            {
                if (m_questionSeriesTitle != value)
                {
                    m_questionSeriesTitle = value;
                    m_questionSeriesTitleIsDirty = true;
                }
            }
        }

        public String Stem
        {
            get
            {
                return m_stem;
            }
            set
            {
                if (m_stem != value)
                {
                    m_stem = value;
                    m_stemIsDirty = true;
                }
            }
        }

        public DateTime LastModifiedDate
        {
            get
            {
                return m_lastModifiedDate;
            }
            set
            {
                // DateTime inequality compares ticks only, so a value that differs only in Kind
                // counts as equal and is neither stored nor marked dirty.
                if (m_lastModifiedDate != value)
                {
                    m_lastModifiedDate = value;
                    m_lastModifiedDateIsDirty = true;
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

        public QuestionSeries() { }

        /// <summary>
        /// Sets the backing fields directly, so the new object starts with no dirty flags and
        /// QuestionSeriesID at 0.
        /// </summary>
        public QuestionSeries(String NewQuestionSeriesTitle, String NewStem, DateTime NewLastModifiedDate, Int32 NewMainSystemID)
        {
            m_questionSeriesTitle = NewQuestionSeriesTitle;
            m_stem = NewStem;
            m_lastModifiedDate = NewLastModifiedDate;
            m_mainSystemID = NewMainSystemID;
        }

        #region DbModelBase Implementation

        public override int PrimaryKey { get { return QuestionSeriesID; } }

        /// <summary>
        /// True when any of the four tracked properties has changed since construction or since the
        /// last UnsetDirtyFlag call.
        /// </summary>
        public override bool IsDirty { get { return m_questionSeriesTitleIsDirty || m_stemIsDirty || m_lastModifiedDateIsDirty || m_mainSystemIDIsDirty; } }

        protected override ModelChangeTracker ModelChangeManager { get { return m_objectChangeTracker; } }

        protected override void UnsetDirtyFlag()
        {
            m_questionSeriesTitleIsDirty = false;
            m_stemIsDirty = false;
            m_lastModifiedDateIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            // An instance receiving its own change returns at once, because copying onto itself
            // would change nothing.
            if (this == (sender as QuestionSeries)) { return; }

            QuestionSeries aQuestionSeries = sender as QuestionSeries;
            // Only fields without a pending local edit take the sender's values, and they are
            // written directly, so this copy raises no flag.
            if (!m_questionSeriesTitleIsDirty) { m_questionSeriesTitle = aQuestionSeries.QuestionSeriesTitle; }
            if (!m_stemIsDirty) { m_stem = aQuestionSeries.Stem; }
            if (!m_lastModifiedDateIsDirty) { m_lastModifiedDate = aQuestionSeries.LastModifiedDate; }
            if (!m_mainSystemIDIsDirty) { m_mainSystemID = aQuestionSeries.MainSystemID; }
        }

        public override int Save() { return base.Save(); }
        public static void SaveAll(List<QuestionSeries> modelList) { DbModelBase.SaveAll(modelList); }

        #endregion

        #region Session Repository

        public static List<QuestionSeries> GetAllQuestionSeriess()
        {
            lock (Repository.Locker)
            {
                // An identity Select followed by ToList loads every row of the table.
                return Repository.Instance.Table<QuestionSeries>().Select(i => i).ToList();
            }
        }

        /// <summary>
        /// Bring a QuestionSeries object specified by the PK, QuestionSeriesID
        /// </summary>
        /// <param name="QuestionSeriesID">Primary key (pk) for the object to retrieve</param>
        /// <returns>QuestionSeries object mapped from the retrieved row</returns>
        public static QuestionSeries GetQuestionSeriesByQuestionSeriesID(int QuestionSeriesID)
        {
            // The lock is taken here and again inside GetFirstQuestionSeriesBySQL; C# locks are
            // re-entrant on the same thread, so this does not deadlock.
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblQuestionSeries where pkQuestionSeriesID = {0}", QuestionSeriesID);
                return GetFirstQuestionSeriesBySQL(sql);
            }
        }

        /// <summary>
        /// Bring a list of QuestionSeries objects specified by a list of PKs, QuestionSeriesIDs
        /// </summary>
        /// <param name="QuestionSeriesIDs">List of primary keys (pk) for the objects to retrieve</param>
        /// <returns>List of QuestionSeries objects mapped from the retrieved rows</returns>
        public static List<QuestionSeries> GetQuestionSeriessByQuestionSeriesIDs(List<int> QuestionSeriesIDs)
        {
            // A null or empty list returns an empty list without running a query.
            if (QuestionSeriesIDs == null || QuestionSeriesIDs.Count == 0)
            {
                return new List<QuestionSeries>();
            }
            string sql = string.Format("select * from tblQuestionSeries where pkQuestionSeriesID in ({0})", string.Join(",", QuestionSeriesIDs.ToArray()));
            return GetQuestionSeriessBySQL(sql);
        }

        public static Dictionary<int, int> GetQuestionSeriesIDToMainSystemIDMap()
        {
            String aSQL = "SELECT pkQuestionSeriesID, MainSystemID FROM tblQuestionSeries";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }

        public static Dictionary<int, int> GetMainSystemIDToQuestionSeriesIDMap()
        {
            String aSQL = "SELECT MainSystemID, pkQuestionSeriesID FROM tblQuestionSeries";
            return SQL.ExecuteIntIntDictionary(aSQL);
        }

        /// <summary>
        /// Bring a list of QuestionSeries objects from a custom SQL statement
        /// </summary>
        /// <param name="sql">Custom SQL to run</param>
        /// <returns>List of QuestionSeries objects mapped from retrieved rows</returns>
        public static List<QuestionSeries> GetQuestionSeriessBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // sqlite-net matches columns to properties by name; properties without a Column
                // attribute, such as Stem and LastModifiedDate, use their own names.
                return Repository.Instance.Query<QuestionSeries>(sql).ToList();
            }
        }

        public static QuestionSeries GetFirstQuestionSeriesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<QuestionSeries> aMatchingObjectList = GetQuestionSeriessBySQL(sql);
                // Returns null when nothing matches, otherwise the first row in query order.
                if (aMatchingObjectList == null || aMatchingObjectList.Count == 0) { return null; }
                else { return aMatchingObjectList[0]; }
            }
        }

		public static void DeleteQuestionSeriesByQuestionSeriesIDList(List<int> aQuestionSeriesIDList)
		{
			String aSQL = String.Format("DELETE FROM tblQuestionSeries WHERE pkQuestionSeriesID IN({0})", String.Join(",", aQuestionSeriesIDList));
            // Deletes series rows only; tblQuestion rows that still reference them are not changed
            // by this statement.
            SQL.ExecuteNonQuery(aSQL);
		}

        public static QuestionSeries GetQuestionSeriesByMainSystemID(int TargetMainSystemID)
        {
            // Yields the first row stored with that server ID, or null when there is none.
            String aSQL = "select * from tblQuestionSeries where MainSystemID = " + TargetMainSystemID;
            return GetFirstQuestionSeriesBySQL(aSQL);
        }
        #endregion
    }
}
