/*
 * Maps tblEvaluationAnswerOption rows to objects through sqlite-net, with the same per-field dirty
 * tracking as EvalQuestionMatrixItemY. Each setter flags a field only on a real change, IsDirty
 * ORs the flags, UnsetDirtyFlag clears them, and HandleObjectChanged fills non-dirty fields from
 * another instance that shares this type's static tracker. The JSON import sets the main-system ID
 * directly and turns the parent question's main-system ID into the local one. The filtered
 * queries, by ID, question, exam or learning activity, all go through
 * GetEvaluationAnswerOptionsBySQL under Repository.Locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
    [Table("tblEvaluationAnswerOption")]
    public class EvaluationAnswerOption : DbModelBase
    {
        /// <summary>
        /// This class declares its own static field, so it has one tracker, separate from
        /// EvalQuestionMatrixItemY's, which is returned to the base class by ModelChangeManager.
        /// </summary>
        private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();

        #region Constructors

        public EvaluationAnswerOption()
        {
        }

        /// <summary>
        /// The parameter order differs from the matrix-Y constructor: text comes first and the
        /// question ID fourth. It assigns backing fields, so the new object is not dirty.
        /// </summary>
        public EvaluationAnswerOption(string NewAnswerOptionText, int NewSequence, bool NewDoRequireUserTextResponse, int NewEvaluationQuestionID, int NewMainSystemID)
        {
            m_answerOptionText = NewAnswerOptionText;
            m_sequence = NewSequence;
            m_doRequireUserTextResponse = NewDoRequireUserTextResponse;
            m_evaluationQuestionID = NewEvaluationQuestionID;
            m_mainSystemID = NewMainSystemID;
        }

        #endregion


        #region externally modifiable database fields


        /// <summary>
        /// Each field has a flag that only its property setter raises and only UnsetDirtyFlag
        /// lowers.
        /// </summary>
        private string m_answerOptionText;
        private bool m_answerOptionTextIsDirty = false;


        private int m_sequence;
        private bool m_sequenceIsDirty = false;


        private bool m_doRequireUserTextResponse;
        private bool m_doRequireUserTextResponseIsDirty = false;


        private int m_evaluationQuestionID;
        private bool m_evaluationQuestionIDIsDirty = false;


        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty = false;

        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToEvaluationQuestionIDMap)
		{
			JObject lDataObject = JObject.Parse(aJSONString);

			return UpdateDataFromJSONString(lDataObject, aMainSystemIDToEvaluationQuestionIDMap);
		}

		/// <summary>
		/// The JSON names differ from the properties: EvaluationAnswerOptionID feeds MainSystemID,
		/// and RequireUserTextResponse feeds DoRequireUserTextResponse. For example,
		/// {EvaluationAnswerOptionID: 40, EvaluationQuestionID: 17} with the map {17: 4} sets
		/// MainSystemID to 40 and EvaluationQuestionID to 4. MainSystemID is assigned first, so if
		/// the question ID is missing from the map, the KeyNotFoundException leaves MainSystemID
		/// already changed and dirty. The result is always true.
		/// </summary>
		public  bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToEvaluationQuestionIDMap)
		{
			MainSystemID = aJSONObject.Value<int>("EvaluationAnswerOptionID");
			EvaluationQuestionID = aMainSystemIDToEvaluationQuestionIDMap[aJSONObject.Value<int>("EvaluationQuestionID")];
			AnswerOptionText = aJSONObject.Value<string>("AnswerOptionText");
			DoRequireUserTextResponse = aJSONObject.Value<bool>("RequireUserTextResponse");
			Sequence = aJSONObject.Value<int>("Sequence");

			return true;
		}

		/// <summary>
		/// Responses that point at the options come before the options in the list, and the caller
		/// runs them in that order. [8] becomes "IN (8)", and an empty list yields "IN ()". Nothing
		/// runs here.
		/// </summary>
		public static List<string> GetCascadeDeleteSQL(List<int> aEvalAnswerOptionIDList)
		{
			List<string> lCascadeDeleteSQLList = new List<string>();

			lCascadeDeleteSQLList.Add(string.Format("DELETE FROM tblEvaluationResponse WHERE fkEvaluationAnswerOptionID IN ({0})", string.Join(",", aEvalAnswerOptionIDList)));
			lCascadeDeleteSQLList.Add(string.Format("DELETE FROM tblEvaluationAnswerOption WHERE pkEvaluationAnswerOptionID IN ({0})", string.Join(",", aEvalAnswerOptionIDList)));

			return lCascadeDeleteSQLList;
		}

		/// <summary>
		/// Builds the cascade for this one option from its own primary key.
		/// </summary>
		public  List<string> GetCascadeDeleteSQL()
		{
			return GetCascadeDeleteSQL(new List<int>() { EvaluationAnswerOptionID });
		}
		/// <summary>
		/// The inner join keeps only options whose question belongs to the exam, and
		/// tblEvaluationAnswerOption.* keeps question columns out of the rows that sqlite-net maps
		/// onto this type.
		/// </summary>
		public static List<EvaluationAnswerOption> GetEvaluationAnswerOptionsByExamID(int aExamID)
		{
			return GetEvaluationAnswerOptionsBySQL(string.Format("SELECT tblEvaluationAnswerOption.* FROM tblEvaluationAnswerOption INNER JOIN tblEvaluationQuestion ON tblEvaluationAnswerOption.fkEvaluationQuestionID = tblEvaluationQuestion.pkEvaluationQuestionID WHERE tblEvaluationQuestion.fkExamID={0}", aExamID));
		}

		/// <summary>
		/// Uses the same join as the exam query but filters on the question's fkLearningActivityID
		/// instead.
		/// </summary>
		public static List<EvaluationAnswerOption> GetEvaluationAnswerOptionsByLearningActivityID(int aLearningActivityID)
		{
			return GetEvaluationAnswerOptionsBySQL(string.Format("SELECT tblEvaluationAnswerOption.* FROM tblEvaluationAnswerOption INNER JOIN tblEvaluationQuestion ON tblEvaluationAnswerOption.fkEvaluationQuestionID = tblEvaluationQuestion.pkEvaluationQuestionID WHERE tblEvaluationQuestion.fkLearningActivityID={0}", aLearningActivityID));
		}
        #endregion


        #region Database properties
        #region identity database properties

        /// <summary>
        /// sqlite-net fills this on insert; it is left out of dirty tracking, so PrimaryKey
        /// reflects it without affecting IsDirty.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkEvaluationAnswerOptionID")]
        public int EvaluationAnswerOptionID { get; set; }

        #endregion

        #region methodic database properties


        /// <summary>
        /// With no Column attribute, sqlite-net uses the property name as the column name, as it
        /// does for Sequence, DoRequireUserTextResponse and MainSystemID.
        /// </summary>
        public string AnswerOptionText
        {
            get
            {
                return m_answerOptionText;
            }
            set
            {
                // Assigning an equal value leaves the flag unchanged; string != compares by
                // content, not by reference.
                if (m_answerOptionText != value)
                {
                    m_answerOptionText = value;
                    m_answerOptionTextIsDirty = true;
                }
            }
        }


        public int Sequence
        {
            get
            {
                return m_sequence;
            }
            set
            {
                if (m_sequence != value)
                {
                    m_sequence = value;
                    m_sequenceIsDirty = true;
                }
            }
        }


        public bool DoRequireUserTextResponse
        {
            get
            {
                return m_doRequireUserTextResponse;
            }
            set
            {
                if (m_doRequireUserTextResponse != value)
                {
                    m_doRequireUserTextResponse = value;
                    m_doRequireUserTextResponseIsDirty = true;
                }
            }
        }


        /// <summary>
        /// Maps to fkEvaluationQuestionID, the column that the exam, learning-activity and question
        /// queries join or filter on.
        /// </summary>
        [Column("fkEvaluationQuestionID")]
        public int EvaluationQuestionID
        {
            get
            {
                return m_evaluationQuestionID;
            }
            set
            {
                if (m_evaluationQuestionID != value)
                {
                    m_evaluationQuestionID = value;
                    m_evaluationQuestionIDIsDirty = true;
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
        #endregion
        #endregion


        #region Main data accessors

        public override int PrimaryKey { get { return EvaluationAnswerOptionID; } }


        /// <summary>
        /// Any one changed field makes the whole object dirty; EvaluationAnswerOptionID is not part
        /// of this check.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return
                    m_answerOptionTextIsDirty ||
                    m_sequenceIsDirty ||
                    m_doRequireUserTextResponseIsDirty ||
                    m_evaluationQuestionIDIsDirty ||
                    m_mainSystemIDIsDirty;
            }
        }

        protected override ModelChangeTracker ModelChangeManager { get { return m_objectChangeTracker; } }

        /// <summary>
        /// Resets every flag at once, after which HandleObjectChanged may overwrite any field.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_answerOptionTextIsDirty = false;
            m_sequenceIsDirty = false;
            m_doRequireUserTextResponseIsDirty = false;
            m_evaluationQuestionIDIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }
        #endregion



        #region change sync

        /// <summary>
        /// Self-notification returns early, and each field is copied only when it has no pending
        /// local edit. Writing fields instead of properties leaves the flags as they were, so
        /// synced values do not count as edits. For example, with only Sequence edited locally,
        /// this instance takes the sender's text, flag, question ID and MainSystemID but keeps its
        /// own Sequence.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            EvaluationAnswerOption lSenderObject = sender as EvaluationAnswerOption;

            if (this == lSenderObject)
            {
                return;
            }

            if (!m_answerOptionTextIsDirty)
            {
                m_answerOptionText = lSenderObject.AnswerOptionText;
            }

            if (!m_sequenceIsDirty)
            {
                m_sequence = lSenderObject.Sequence;
            }

            if (!m_doRequireUserTextResponseIsDirty)
            {
                m_doRequireUserTextResponse = lSenderObject.DoRequireUserTextResponse;
            }

            if (!m_evaluationQuestionIDIsDirty)
            {
                m_evaluationQuestionID = lSenderObject.EvaluationQuestionID;
            }

            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = lSenderObject.MainSystemID;
            }

        }

        #endregion

        #region "Save methods"

        public override int Save()
        {
            return base.Save();
        }
        public static void SaveAll(List<EvaluationAnswerOption> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        #endregion

        #region Static data access  methods


        public static List<EvaluationAnswerOption> GetAllEvaluationAnswerOptions()
        {
            // Reads the whole table through sqlite-net's Table query instead of raw SQL, under the
            // same lock as the other readers.
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<EvaluationAnswerOption>().Select((i) => i).ToList();
            }
        }



        public static EvaluationAnswerOption GetEvaluationAnswerOptionByEvaluationAnswerOptionID(int EvaluationAnswerOptionID)
        {
            // The lock is taken here and again in the helpers; C# locks can be re-entered on the
            // same thread, so the nesting does not deadlock.
            lock (Repository.Locker)
            {
                string lSQLQuery = string.Format("select * from tblEvaluationAnswerOption where pkEvaluationAnswerOptionID = {0}", EvaluationAnswerOptionID);

                return GetFirstEvaluationAnswerOptionBySQL(lSQLQuery);
            }
        }

        public static List<EvaluationAnswerOption> GetEvaluationAnswerOptionsByEvaluationAnswerOptionIDs(List<int> EvaluationAnswerOptionIDs)
        {
            // A null or empty list returns an empty list with no query, so the IN clause always
            // holds at least one ID.
            if (EvaluationAnswerOptionIDs == null || EvaluationAnswerOptionIDs.Count == 0)
            {
                return new List<EvaluationAnswerOption>();
            }

            string lSQLQuery = string.Format("select * from tblEvaluationAnswerOption where pkEvaluationAnswerOptionID in ({0})", string.Join(",", EvaluationAnswerOptionIDs.ToArray()));

            return GetEvaluationAnswerOptionsBySQL(lSQLQuery);
        }

        /// <summary>
        /// Reads pairs of local key and MainSystemID; the next method selects the same columns in
        /// reverse order.
        /// </summary>
        public static Dictionary<int, int> GetEvaluationAnswerOptionIDToMainSystemIDMap()
        {
            string lSQLStatement = "SELECT pkEvaluationAnswerOptionID, MainSystemID FROM tblEvaluationAnswerOption";

            return SQL.ExecuteIntIntDictionary(lSQLStatement);
        }

        public static Dictionary<int, int> GetMainSystemIDToEvaluationAnswerOptionIDMap()
        {
            string lSQLStatement = "SELECT MainSystemID, pkEvaluationAnswerOptionID FROM tblEvaluationAnswerOption";

            return SQL.ExecuteIntIntDictionary(lSQLStatement);
        }

        public static List<EvaluationAnswerOption> GetEvaluationAnswerOptionsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<EvaluationAnswerOption>(sql).ToList();
            }
        }

        /// <summary>
        /// Returns null when no row matches; otherwise it returns the first row in query order and
        /// ignores the rest.
        /// </summary>
        public static EvaluationAnswerOption GetFirstEvaluationAnswerOptionBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<EvaluationAnswerOption> lEvaluationAnswerOptions = GetEvaluationAnswerOptionsBySQL(sql);

                if (lEvaluationAnswerOptions == null || lEvaluationAnswerOptions.Count == 0)
                {
                    return null;
                }

                return lEvaluationAnswerOptions[0];
            }
        }

        /// <summary>
        /// Removes only option rows; linked responses are removed only by running the statements
        /// from GetCascadeDeleteSQL.
        /// </summary>
        public static void DeleteEvaluationAnswerOptionByEvaluationAnswerOptionIDList(List<int> aEvaluationAnswerOptionIDList)
        {
            string lSQLStatement = string.Format("DELETE FROM tblEvaluationAnswerOption WHERE pkEvaluationAnswerOptionID IN({0})", string.Join(",", aEvaluationAnswerOptionIDList));

            SQL.ExecuteNonQuery(lSQLStatement);
        }

        public static List<EvaluationAnswerOption> GetEvaluationAnswerOptionsByEvaluationQuestionID(int EvaluationQuestionID)
        {
            string lQuery = "select * from tblEvaluationAnswerOption where fkEvaluationQuestionID = " + EvaluationQuestionID;
            return GetEvaluationAnswerOptionsBySQL(lQuery);
        }

        /// <summary>
        /// The integer is appended to the SQL text, and if several rows share the MainSystemID, the
        /// first one returned wins.
        /// </summary>
        public static EvaluationAnswerOption GetEvaluationAnswerOptionByMainSystemID(int TargetMainSystemID)
        {
            string lQuery = "select * from tblEvaluationAnswerOption where MainSystemID = " + TargetMainSystemID;

            return GetFirstEvaluationAnswerOptionBySQL(lQuery);
        }

        #endregion

    }
}
