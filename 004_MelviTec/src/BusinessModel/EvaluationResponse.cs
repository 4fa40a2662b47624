/*
 * Maps rows of tblEvaluationResponse to objects that track a dirty flag for each column, and
 * offers static queries that build SQL text and run it through Repository.Instance or the SQL
 * helper. Property setters raise a field's flag only when the value actually changes. IsDirty ORs
 * the flags together, and UnsetDirtyFlag clears them. HandleObjectChanged copies another
 * instance's values into every field this instance has not changed, through one static
 * ModelChangeTracker shared by all EvaluationResponse objects. The count queries use a LEFT JOIN
 * with an IS NULL test to count a user's questions that have no response row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// The table attribute binds the class to tblEvaluationResponse. Properties without a Column
	/// attribute (UserTextResponse, AnsweredDate, MainSystemID) map to columns under their own
	/// names, which is why the raw SQL below uses MainSystemID unprefixed.
	/// </summary>
	[global::SQLite.Table("tblEvaluationResponse")]
	public class EvaluationResponse : DbModelBase
	{

        #region db column aliases

        /// <summary>
        /// The database assigns this on insert. It has no dirty flag, so it takes no part in
        /// IsDirty, UnsetDirtyFlag or HandleObjectChanged.
        /// </summary>
        [PrimaryKey][AutoIncrement]
        [global::SQLite.Column("pkEvaluationResponseID")]
		public Int32 EvaluationResponseID { get; set; }

		private Int32 m_userID;
		/// <summary>
		/// Each setter in this region follows one pattern: the flag is set only when the new value
		/// differs from the old, so assigning the current value again leaves the object clean.
		/// </summary>
		private Boolean m_userIDIsDirty = false;
        [global::SQLite.Column("fkUserID")]
		public Int32 UserID { get { return m_userID; } set { if (m_userID != value) { m_userID = value; m_userIDIsDirty = true; } } }

		private Int32 m_evaluationQuestionID;
		private Boolean m_evaluationQuestionIDIsDirty = false;
        [global::SQLite.Column("fkEvaluationQuestionID")]
		public Int32 EvaluationQuestionID { get { return m_evaluationQuestionID; } set { if (m_evaluationQuestionID != value) { m_evaluationQuestionID = value; m_evaluationQuestionIDIsDirty = true; } } }

		/// <summary>
		/// The nullable column may hold NULL. The lifted != treats two nulls as equal, so assigning
		/// null over null does not mark the field dirty, while null to 5 does.
		/// </summary>
		private Int32? m_evaluationAnswerOptionID;
		private Boolean m_evaluationAnswerOptionIDIsDirty = false;
        [global::SQLite.Column("fkEvaluationAnswerOptionID")]
		public Int32? EvaluationAnswerOptionID { get { return m_evaluationAnswerOptionID; } set { if (m_evaluationAnswerOptionID != value) { m_evaluationAnswerOptionID = value; m_evaluationAnswerOptionIDIsDirty = true; } } }

		private Int32? m_evalQuestionMatrixItemID;
		private Boolean m_evalQuestionMatrixItemIDIsDirty = false;
        [global::SQLite.Column("fkEvalQuestionMatrixItemID")]
		public Int32? EvalQuestionMatrixItemID { get { return m_evalQuestionMatrixItemID; } set { if (m_evalQuestionMatrixItemID != value) { m_evalQuestionMatrixItemID = value; m_evalQuestionMatrixItemIDIsDirty = true; } } }

		/// <summary>
		/// String != compares contents, so assigning equal text held in a different string instance
		/// does not set the flag.
		/// </summary>
		private String m_userTextResponse;
		private Boolean m_userTextResponseIsDirty = false;
		public String UserTextResponse { get { return m_userTextResponse; } set { if (m_userTextResponse != value) { m_userTextResponse = value; m_userTextResponseIsDirty = true; } } }

		private DateTime m_answeredDate;
		private Boolean m_answeredDateIsDirty = false;
        public DateTime AnsweredDate { get { return m_answeredDate; } set { if (m_answeredDate != value) { m_answeredDate = value; m_answeredDateIsDirty = true; } } }

		/// <summary>
		/// Both "unsubmitted" count queries below count rows where this column is NULL, so setting
		/// a value removes the row from those counts.
		/// </summary>
		private Int32? m_mainSystemID;
		private Boolean m_mainSystemIDIsDirty = false;
        public Int32? MainSystemID { get { return m_mainSystemID; } set { if (m_mainSystemID != value) { m_mainSystemID = value; m_mainSystemIDIsDirty = true; } } }

        #endregion

        #region ctors

        /// <summary>
        /// The parameterless constructor lets Repository.Instance.Query and Table build instances
        /// from rows.
        /// </summary>
        public EvaluationResponse()
        {
        }

        /// <summary>
        /// Assigns the backing fields rather than the properties, so no dirty flag is raised and
        /// IsDirty is false right after construction.
        /// </summary>
        public EvaluationResponse(Int32 NewUserID, Int32 NewEvaluationQuestionID, Int32? NewEvaluationAnswerOptionID, Int32? NewEvalQuestionMatrixItemID, String NewUserTextResponse, DateTime NewAnsweredDate, Int32? NewMainSystemID)
        {
            m_userID = NewUserID;
            m_evaluationQuestionID = NewEvaluationQuestionID;
            m_evaluationAnswerOptionID = NewEvaluationAnswerOptionID;
            m_evalQuestionMatrixItemID = NewEvalQuestionMatrixItemID;
            m_userTextResponse = NewUserTextResponse;
            m_answeredDate = NewAnsweredDate;
            m_mainSystemID = NewMainSystemID;
        }

        #endregion

        #region raw SQL interfaces

        /// <summary>
        /// Counts required, non-instruction questions of the activity that have no response from
        /// the user. The user filter sits in the ON clause so that unmatched questions survive the
        /// LEFT JOIN with a NULL response ID. In the WHERE clause it would drop them. With 3
        /// required questions and 1 answered, 2 rows have NULL IDs and the method returns 2.
        /// </summary>
        public static int GetUnansweredActivityRequiredEvaluationQuestionCount(int aActivityID, int aUserID)
        {
            string stsql = string.Format("SELECT COUNT (*) FROM tblEvaluationQuestion LEFT JOIN tblEvaluationResponse\nON tblEvaluationQuestion.pkEvaluationQuestionID = tblEvaluationResponse.fkEvaluationQuestionID AND tblEvaluationResponse.fkUserID={0}\nWHERE tblEvaluationQuestion.fkLearningActivityID={1} AND tblEvaluationQuestion.IsInstructionOnly=0 AND tblEvaluationQuestion.IsRequired=1 AND tblEvaluationResponse.pkEvaluationResponseID IS NULL", aUserID, aActivityID);
            int answeredCount = SQL.ExecuteScalar<int>(stsql);
            return answeredCount;
        }

        /// <summary>
        /// Counts the user's responses to the activity's questions whose MainSystemID is NULL. The
        /// INNER JOIN keeps only responses whose question row exists and belongs to that activity.
        /// </summary>
        public static int GetUserExamUnsubmittedResponseCountByActivityAndUser(int aActivityID, int aUserID)
        {
            string stsql = string.Format("SELECT COUNT(*) FROM tblEvaluationResponse INNER JOIN tblEvaluationQuestion ON tblEvaluationResponse.fkEvaluationQuestionID = tblEvaluationQuestion.pkEvaluationQuestionID WHERE tblEvaluationResponse.MainSystemID IS NULL AND tblEvaluationResponse.fkUserID={0} AND tblEvaluationQuestion.fkLearningActivityID={1}", aUserID, aActivityID);
            int nCount = SQL.ExecuteScalar<int>(stsql);
            return nCount;
        }

        /// <summary>
        /// Forwards the exam's UserID and ExamID to the overload below.
        /// </summary>
        public static List<EvaluationResponse> GetUserExamEvaluationResponses(UserExam aUserExam)
        {
            return GetUserExamEvaluationResponses(aUserExam.UserID, aUserExam.ExamID);
        }

        /// <summary>
        /// Selects only response columns, joined to questions so the exam filter on the question
        /// table can apply.
        /// </summary>
        public static List<EvaluationResponse> GetUserExamEvaluationResponses(int aUserID, int aExamID)
        {
            string sql = string.Format("SELECT tblEvaluationResponse.* FROM tblEvaluationResponse INNER JOIN tblEvaluationQuestion ON tblEvaluationResponse.fkEvaluationQuestionID = tblEvaluationQuestion.pkEvaluationQuestionID WHERE tblEvaluationResponse.fkUserID={0} AND tblEvaluationQuestion.fkExamID={1}", aUserID, aExamID);
            return GetEvaluationResponsesBySQL(sql);
        }

        /// <summary>
        /// Forwards the activity's UserID and LearningActivityID to the overload below.
        /// </summary>
        public static List<EvaluationResponse> GetUserActivityEvaluationResponses(UserLearningActivity aUserActivity)
        {
            return GetUserActivityEvaluationResponses(aUserActivity.UserID, aUserActivity.LearningActivityID);
        }

        public static List<EvaluationResponse> GetUserActivityEvaluationResponses(int aUserID, int aLearningActivityID)
        {
            string sql = string.Format("SELECT tblEvaluationResponse.* FROM tblEvaluationResponse INNER JOIN tblEvaluationQuestion ON tblEvaluationResponse.fkEvaluationQuestionID = tblEvaluationQuestion.pkEvaluationQuestionID WHERE tblEvaluationResponse.fkUserID={0} AND tblEvaluationQuestion.fkLearningActivityID={1}", aUserID, aLearningActivityID);
            return GetEvaluationResponsesBySQL(sql);
        }


        /// <summary>
        /// Uses the same LEFT JOIN / IS NULL pattern as the activity count. With no IsRequired or
        /// IsInstructionOnly filter, every question of the exam that lacks the user's response is
        /// counted.
        /// </summary>
        public static int GetUserExamUnansweredQuestionCount(int aUserID, int aExamID)
        {
            string stsql = string.Format("SELECT COUNT(*) FROM tblEvaluationQuestion LEFT JOIN tblEvaluationResponse ON tblEvaluationQuestion.pkEvaluationQuestionID = tblEvaluationResponse.fkEvaluationQuestionID AND tblEvaluationResponse.fkUserID={0} WHERE tblEvaluationQuestion.fkExamID={1} AND tblEvaluationResponse.pkEvaluationResponseID IS NULL", aUserID, aExamID);
            int nAnsweredCount = SQL.ExecuteScalar<int>(stsql);
            return nAnsweredCount;
        }

        /// <summary>
        /// Exam counterpart of the activity query above: the user's responses to the exam's
        /// questions that still have a NULL MainSystemID.
        /// </summary>
        public static int GetUserExamUnsubmittedResponseCount(int aUserID, int aExamID)
        {
            string stsql = string.Format("SELECT COUNT(*) FROM tblEvaluationResponse INNER JOIN tblEvaluationQuestion ON tblEvaluationResponse.fkEvaluationQuestionID = tblEvaluationQuestion.pkEvaluationQuestionID WHERE tblEvaluationResponse.MainSystemID IS NULL AND tblEvaluationResponse.fkUserID={0} AND tblEvaluationQuestion.fkExamID={1}", aUserID, aExamID);
            int nAnsweredCount = SQL.ExecuteScalar<int>(stsql);
            return nAnsweredCount;
        }

        #endregion

        #region DbModel Primary Key Logic
        /// <summary>
        /// Exposes the autoincrement ID as the key the base class works with.
        /// </summary>
        public override int PrimaryKey
        {
            get { return EvaluationResponseID; }
        }
        #endregion

        #region DbModel Dirty Flag and Field Sync Logic

        /// <summary>
        /// Static, so every EvaluationResponse instance returns this same tracker from
        /// ModelChangeManager.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        public override bool IsDirty
        {
            get
            {
                // The trailing false lets every flag line end with ||. A newly added field needs
                // its flag here, in UnsetDirtyFlag and in HandleObjectChanged.
                return 
                m_userIDIsDirty ||
                m_evaluationQuestionIDIsDirty ||
                m_evaluationAnswerOptionIDIsDirty ||
                m_evalQuestionMatrixItemIDIsDirty ||
                m_userTextResponseIsDirty ||
                m_answeredDateIsDirty ||
                m_mainSystemIDIsDirty ||
                    false;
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
        /// Clears every flag, so IsDirty stays false until a setter changes a value.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_userIDIsDirty = false;
            m_evaluationQuestionIDIsDirty = false;
            m_evaluationAnswerOptionIDIsDirty = false;
            m_evalQuestionMatrixItemIDIsDirty = false;
            m_userTextResponseIsDirty = false;
            m_answeredDateIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }


        /// <summary>
        /// Pulls another instance's values into fields this instance has not edited, so local
        /// changes survive. Writes go to the backing fields, so the copied values do not mark this
        /// instance dirty.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            EvaluationResponse tableObject = sender as EvaluationResponse;

            // bail out if the notifier IS me. This should never happen, but it's an easy safeguard
            if (this == tableObject)
                return;

            if (!m_userIDIsDirty)
                m_userID = tableObject.UserID;

            if (!m_evaluationQuestionIDIsDirty)
                m_evaluationQuestionID = tableObject.EvaluationQuestionID;

            if (!m_evaluationAnswerOptionIDIsDirty)
                m_evaluationAnswerOptionID = tableObject.EvaluationAnswerOptionID;

            if (!m_evalQuestionMatrixItemIDIsDirty)
                m_evalQuestionMatrixItemID = tableObject.EvalQuestionMatrixItemID;

            if (!m_userTextResponseIsDirty)
                m_userTextResponse = tableObject.UserTextResponse;

            if (!m_answeredDateIsDirty)
                m_answeredDate = tableObject.AnsweredDate;

            if (!m_mainSystemIDIsDirty)
                m_mainSystemID = tableObject.MainSystemID;
        }
        #endregion

        #region saving, loading and querying

        public override int Save()
        {
            return base.Save();
        }
       public static void SaveAll(List<EvaluationResponse> modelList)
        {
            SaveAll<EvaluationResponse>(modelList);
        }

	   /// <summary>
	   /// ToList runs inside the lock, so the table is read completely before Repository.Locker is
	   /// released.
	   /// </summary>
	   public static List<EvaluationResponse> GetAllEvaluationResponses()
	   {
           lock (Repository.Locker)
           {
               return Repository.Instance.Table<EvaluationResponse>().Select(i => i).ToList();
           }
	   }

       /// <summary>
       /// Returns null when no row has this ID. The inner call takes Repository.Locker again on the
       /// same thread, which C# lock allows without blocking.
       /// </summary>
       public static EvaluationResponse GetEvaluationResponseByEvaluationResponseID(int EvaluationResponseID)
       {
			lock (Repository.Locker)
			{
                string sql = string.Format("select * from tblEvaluationResponse where pkEvaluationResponseID = {0}", EvaluationResponseID);

                EvaluationResponse returnVal = GetFirstEvaluationResponseBySQL(sql);
                return returnVal;
			}
       }

       /// <summary>
       /// A null or empty list returns an empty list without querying. For [3, 7] the clause
       /// becomes "in (3,7)".
       /// </summary>
       public static List<EvaluationResponse> GetEvaluationResponsesByEvaluationResponseIDs(List<int> EvaluationResponseIDs)
       {
           if (null == EvaluationResponseIDs || 0 == EvaluationResponseIDs.Count)
               return new List<EvaluationResponse>();
           
           string sql = string.Format("select * from tblEvaluationResponse where pkEvaluationResponseID in ({0})", string.Join(",", EvaluationResponseIDs.ToArray()));

           return GetEvaluationResponsesBySQL(sql);
       }

        /// <summary>
        /// Selects the ID pair of every row in the table, with no filter. The first selected column
        /// is the response ID, the second is MainSystemID.
        /// </summary>
        public static Dictionary<Int32, Int32> GetEvaluationResponseIDToMainSystemIDMap()
        {
            string sql = "SELECT pkEvaluationResponseID, MainSystemID FROM tblEvaluationResponse";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        /// <summary>
        /// Same pair as above with the column order reversed, so MainSystemID comes first.
        /// </summary>
        public static Dictionary<Int32, Int32> GetMainSystemIDToEvaluationResponseIDMap()
        {
            string sql = "SELECT MainSystemID, pkEvaluationResponseID FROM tblEvaluationResponse";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        /// <summary>
        /// Every list query in this class ends here. Holding Repository.Locker during Query and
        /// ToList keeps concurrent readers from using the repository connection at the same time.
        /// </summary>
        public static List<EvaluationResponse> GetEvaluationResponsesBySQL(string sql)
		{   
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<EvaluationResponse>(sql).ToList();
			}
		}

       /// <summary>
       /// Returns null rather than throwing when the query yields no rows. Callers must check for
       /// null before using the result.
       /// </summary>
       public static EvaluationResponse GetFirstEvaluationResponseBySQL(string sql)
       {
            lock (Repository.Locker)
            {
                List<EvaluationResponse> EvaluationResponseList = GetEvaluationResponsesBySQL(sql);
                if (null == EvaluationResponseList || 0==EvaluationResponseList.Count)
                    return null;
                return EvaluationResponseList[0];
            }
       }

        /// <summary>
        /// Builds the IN list from the IDs, so [4, 9] gives "IN(4,9)". The statement runs through
        /// SQL.ExecuteNonQuery without taking Repository.Locker here.
        /// </summary>
        public static void DeleteEvaluationResponseByEvaluationResponseIDList(List<int> aEvaluationResponseIDList)
        {
            string sql = string.Format("DELETE FROM tblEvaluationResponse WHERE pkEvaluationResponseID IN({0})", string.Join(",", aEvaluationResponseIDList));
            SQL.ExecuteNonQuery(sql);
        }
        /// <summary>
        /// Each lookup from here down appends the integer key to an equality filter on one
        /// foreign-key column and returns every matching row.
        /// </summary>
        public static List<MelviTec.BusinessModel.EvaluationResponse> GetEvaluationResponsesByEvalQuestionMatrixItemID(int EvalQuestionMatrixItemID)
        {
            string sql = "select * from tblEvaluationResponse where fkEvalQuestionMatrixItemID = " + EvalQuestionMatrixItemID.ToString();
            return GetEvaluationResponsesBySQL(sql);
        }
	   public static List<MelviTec.BusinessModel.EvaluationResponse> GetEvaluationResponsesByEvaluationAnswerOptionID(int EvaluationAnswerOptionID)
	   {
		   string sql = "select * from tblEvaluationResponse where fkEvaluationAnswerOptionID = " + EvaluationAnswerOptionID.ToString();
           return GetEvaluationResponsesBySQL(sql);
	   }
	   public static List<MelviTec.BusinessModel.EvaluationResponse> GetEvaluationResponsesByEvaluationQuestionID(int EvaluationQuestionID)
	   {
		   string sql = "select * from tblEvaluationResponse where fkEvaluationQuestionID = " + EvaluationQuestionID.ToString();
           return GetEvaluationResponsesBySQL(sql);
	   }
	   public static List<MelviTec.BusinessModel.EvaluationResponse> GetEvaluationResponsesByUserID(int UserID)
	   {
		   string sql = "select * from tblEvaluationResponse where fkUserID = " + UserID.ToString();
           return GetEvaluationResponsesBySQL(sql);
	   }
        #endregion


    }
}
