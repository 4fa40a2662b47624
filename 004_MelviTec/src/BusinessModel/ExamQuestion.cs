/*
 * Maps rows of tblExamQuestion, each linking an exam to a question with an enabled flag and a
 * MainSystemID, onto DbModelBase objects. Rows can be filled from a JSON object, with server IDs
 * translated to local exam and question IDs through caller-supplied maps. Each of the four mapped
 * setters raises a per-field dirty flag on a real change. IsDirty, UnsetDirtyFlag and
 * HandleObjectChanged work on those flags, and all instances share one static change tracker.
 * Readers build SQL and go through GetExamQuestionsBySQL under Repository.Locker, while the two
 * map methods return ID pairs through SQL.ExecuteIntIntDictionary.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MelviTec.BusinessModel
{
    [Table("tblExamQuestion")]
    public class ExamQuestion : DbModelBase
    {

        /// <summary>
        /// Shared by every ExamQuestion instance and returned through ModelChangeManager.
        /// </summary>
        private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();


        /// <summary>
        /// Each field's flag is raised only by its setter and drives IsDirty and the field-by-field
        /// copy in HandleObjectChanged.
        /// </summary>
        private  int m_examID;
        private bool m_examIDIsDirty;
        private  int m_questionID;
        private bool m_questionIDIsDirty;
        private  bool m_isEnabled;
        private bool m_isEnabledIsDirty;
        private  int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        /// <summary>
        /// Assigns through the setters, so only values that differ from the current ones become
        /// dirty. For example, with a map {501: 7} and JSON "ExamID": 501, ExamID becomes 7.
        /// </summary>
        public bool UpdateDataFromJSONObject(JObject aExamQuestionJsonObj, Dictionary<int, int> aMainSystemIDToExamIDMap, Dictionary<int, int> aMainSystemIDToQuestionIDMap)
        {
            JObject item = aExamQuestionJsonObj;

            MainSystemID = item.Value<int>("ExamQuestionMapID");
            // The dictionary indexer throws KeyNotFoundException for an ID missing from a map.
            // MainSystemID is set before this point, so it keeps its new value when that happens.
            ExamID = aMainSystemIDToExamIDMap[item.Value<int>("ExamID")];
            QuestionID = aMainSystemIDToQuestionIDMap[item.Value<int>("QuestionID")];
            IsEnabled = item.Value<bool>("IsEnabled");

            // Every path that gets here returns true; failures surface only as exceptions.
            return true;
        }//func

        public static List<ExamQuestion> GetExamQuestionsByQuestionIDs(List<int> QuestionIDs)
        {
            // A null or empty list returns an empty list without a query.
            if (QuestionIDs == null || QuestionIDs.Count == 0) return new List<ExamQuestion>();

            string sql = string.Format("SELECT * FROM tblExamQuestion WHERE fkQuestionID IN({0})", string.Join(",", QuestionIDs));
            return GetExamQuestionsBySQL(sql);
        }//func


        /// <summary>
        /// Auto-incremented by SQLite and not tracked by any dirty flag.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkExamQuestionID")]
        public int ExamQuestionID { get; set; }

        [Column("fkExamID")]
        public int ExamID 
        {
            get { return m_examID; }
            set
            {
                if (m_examID != value)
                {
                    m_examID  = value;
                    m_examIDIsDirty = true;
                 }
            }
        }

        [Column("fkQuestionID")]
        public int QuestionID 
        {
            get { return m_questionID; }
            set
            {
                if (m_questionID != value)
                {
                    m_questionID  = value;
                    m_questionIDIsDirty = true;
                 }
            }
        }

        
       /// <summary>
       /// No Column attribute, so sqlite-net uses the property name as the column name.
       /// </summary>
       public bool IsEnabled 
        {
            get { return m_isEnabled; }
            set
            {
                if (m_isEnabled != value)
                {
                    m_isEnabled  = value;
                    m_isEnabledIsDirty = true;
                 }
            }
        }

        /// <summary>
        /// UpdateDataFromJSONObject fills this from the JSON "ExamQuestionMapID" value, and the two
        /// map methods below read it back out.
        /// </summary>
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
        

        

        public ExamQuestion()
        {
        }

        /// <summary>
        /// Sets the fields directly, so the new object starts with IsDirty false.
        /// </summary>
        public ExamQuestion(int NewExamID, int NewQuestionID, bool NewIsEnabled, int NewMainSystemID)
        {
            m_examID = NewExamID;
            m_questionID = NewQuestionID;
            m_isEnabled = NewIsEnabled;
            m_mainSystemID = NewMainSystemID;
        }

        public override int PrimaryKey
        {
            get { return this.ExamQuestionID; }
        }

        public override bool IsDirty
        {
            get { return m_examIDIsDirty || m_questionIDIsDirty || m_isEnabledIsDirty || m_mainSystemIDIsDirty; }
        }

        protected override DbModelBase.ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
            m_examIDIsDirty = false;
            m_questionIDIsDirty = false;
            m_isEnabledIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Does nothing when the sender is this instance. Otherwise it overwrites only the fields
        /// without a raised flag, so pending local edits survive. The writes bypass the setters, so
        /// no flags are raised.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            ExamQuestion senderAsType = sender as ExamQuestion;

            if (this == senderAsType)
            {
                return;
            }

            if (!m_examIDIsDirty) {
                m_examID = senderAsType.ExamID;
            }
            if (!m_questionIDIsDirty) {
                m_questionID = senderAsType.QuestionID;
            }
            if (!m_isEnabledIsDirty) {
                m_isEnabled = senderAsType.IsEnabled;
            }
            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = senderAsType.MainSystemID;
            }
        }

        public override int Save()
        {
            int theReturn = base.Save();
            return theReturn;
        }

        

        public static void SaveAll(List<ExamQuestion> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<ExamQuestion> GetAllExamQuestions()
        {
            lock (Repository.Locker)
            {
                // The query runs inside the lock because ToList enumerates it there.
                return Repository.Instance.Table<ExamQuestion>().Select(i => i).ToList();
            }
        }

        public static ExamQuestion GetExamQuestionByExamQuestionID(int ExamQuestionID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblExamQuestion where pkExamQuestionID = {0}", ExamQuestionID);
                return GetFirstExamQuestionBySQL(sql);
            }
        }

        public static List<ExamQuestion> GetExamQuestionsByExamQuestionIDs(List<int> ExamQuestionIDs)
        {
            if (ExamQuestionIDs == null || ExamQuestionIDs.Count == 0) return new List<ExamQuestion>();

            string sql = string.Format("select * from tblExamQuestion where pkExamQuestionID in ({0})", string.Join(",", ExamQuestionIDs.ToArray()));
            return GetExamQuestionsBySQL(sql);
        }

        public static Dictionary<int, int> GetExamQuestionIDToMainSystemIDMap()
        {
            // Selects the local ID first and MainSystemID second;
            // GetMainSystemIDToExamQuestionIDMap differs only in swapping that column order.
            string sql = string.Format("SELECT pkExamQuestionID, MainSystemID FROM tblExamQuestion");

            return SQL.ExecuteIntIntDictionary(sql);
        }//func

        

        public static Dictionary<int, int> GetMainSystemIDToExamQuestionIDMap()
        {
            string sql = string.Format("SELECT MainSystemID, pkExamQuestionID FROM tblExamQuestion");

            return SQL.ExecuteIntIntDictionary(sql);
        }//func


        public static List<ExamQuestion> GetExamQuestionsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<ExamQuestion>(sql).ToList();
            }
        }
        
        /// <summary>
        /// Takes the same lock that GetExamQuestionsBySQL takes again; the lock is reentrant on one
        /// thread. The method returns the first row, or null when there are none.
        /// </summary>
        public static ExamQuestion GetFirstExamQuestionBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<ExamQuestion> theList = GetExamQuestionsBySQL(sql);
                if (theList == null || theList.Count == 0)
                {
                    return null;
                }
                else
                {
                    return theList[0];
                }
            }
        }
        
        public static void DeleteExamQuestionByExamQuestionIDList(List<int> aExamQuestionIDList)
        {
            // Runs through SQL.ExecuteNonQuery without taking Repository.Locker here.
            string sql = string.Format("DELETE FROM tblExamQuestion WHERE pkExamQuestionID IN({0})", string.Join(",", aExamQuestionIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<ExamQuestion> GetExamQuestionsByQuestionID(int QuestionID)
        {
            // The ID is appended as text, for example "fkQuestionID = 31".
            string sql = "select * from tblExamQuestion where fkQuestionID = " + QuestionID;
            return GetExamQuestionsBySQL(sql);
        }

        public static List<ExamQuestion> GetExamQuestionsByExamID(int ExamID)
        {
            string sql = "select * from tblExamQuestion where fkExamID = " + ExamID;
            return GetExamQuestionsBySQL(sql);
        }

    }
}
