/*
 * Keeps one evaluation question row of the local SQLite table tblEvaluationQuestion in sync with
 * data from a main system, and answers counting and lookup queries over it. JSON from the main
 * system is loaded through UpdateDataFromJSONString, which turns main-system exam and activity IDs
 * into local keys using maps the caller builds beforehand. Each mapped property has a private
 * dirty flag that is set only when its value actually changes; IsDirty and UnsetDirtyFlag expose
 * and clear these flags for DbModelBase. HandleObjectChanged uses the same flags to copy another
 * instance's values into every field this instance has not edited. Read queries go through
 * Repository.Instance under Repository.Locker, while counts, maps and deletes run as raw SQL
 * through the SQL helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;


namespace MelviTec.BusinessModel
{
    [Table("tblEvaluationQuestion")]
    public class EvaluationQuestion: DbModelBase
    {
        /// <summary>
        /// Parses the raw text into a JObject and hands it to the overload below, so both entry
        /// points fill the properties the same way.
        /// </summary>
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int,int> aMainSystemIDToExamIDMap, Dictionary<int,int> aMainSystemIDToLearningActivityIDMap)
        {
            JObject json = JObject.Parse(aJSONString);
            return this.UpdateDataFromJSONString(json, aMainSystemIDToExamIDMap, aMainSystemIDToLearningActivityIDMap);
        }


        /// <summary>
        /// Fills the properties from one main-system JSON record and always returns true; a failed
        /// lookup or conversion surfaces as an exception instead. The two maps must already hold
        /// every main-system exam and activity ID that can appear, because a foreign key missing
        /// from its map throws KeyNotFoundException. Every assignment goes through a property
        /// setter, so each changed value is marked dirty for the next save.
        /// </summary>
        public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToExamIDMap, Dictionary<int, int> aMainSystemIDToLearningActivityIDMap)
        {
            JObject jObject = aJSONObject;
            // The record's own EvaluationQuestionID is stored as MainSystemID, not as the local
            // primary key, which stays under SQLite's control.
            this.MainSystemID = jObject.Value<int>("EvaluationQuestionID");
            
            // Reading the key as a string first means a missing key or a null token gives null and
            // the foreign key is cleared, instead of converting an absent value to int. For
            // example, "ExamID": 12 with a map entry 12→4 stores ExamID = 4.
            if (!String.IsNullOrEmpty(jObject.Value<String>("ExamID")))
            {
                this.ExamID = aMainSystemIDToExamIDMap[jObject.Value<int>("ExamID")];
            }
            else
            {
               this.ExamID = null;
            }

            if (!String.IsNullOrEmpty(jObject.Value<String>("LearningActivityID")))
            {
                this.LearningActivityID = aMainSystemIDToLearningActivityIDMap[jObject.Value<int>("LearningActivityID")];
            }
            else
            {
                this.LearningActivityID = null;
            }

            this.Sequence = jObject.Value<int>("Sequence");

            this.QuestionTitle = jObject.Value<string>("QuestionTitle");

            // The JSON key is spelled "IsCheckBox", unlike the IsCheckbox property, so the key
            // must be kept as written.
            this.IsCheckbox = jObject.Value<Boolean>("IsCheckBox");

            this.IsRadio = jObject.Value<Boolean>("IsRadio");

            this.IsText = jObject.Value<Boolean>("IsText");

            this.IsInteger = jObject.Value<Boolean>("IsInteger");

            this.IsDate = jObject.Value<Boolean>("IsDate");

            this.IsMatrix = jObject.Value<Boolean>("IsMatrix");

            this.IsInstructionOnly = jObject.Value<Boolean>("IsInstructionOnly");

            this.IsRequired = jObject.Value<Boolean>("IsRequired");

            return true;
        }

        /// <summary>
        /// Builds three DELETE statements for the given question IDs and leaves running them to the
        /// caller. They must run in list order: responses that point at the questions' answer
        /// options first, then the answer options, then the questions themselves. That removes
        /// child rows before the rows they point at. For IDs [3, 7], each statement ends with IN
        /// (3,7).
        /// </summary>
        public static List<String> GetCascadeDeleteSQL(List<int> aEvalQuestionIDList)
        {
            List<String> theQueries = new List<string>();
            theQueries.Add(String.Format("DELETE FROM tblEvaluationResponse WHERE fkEvaluationAnswerOptionID IN (SELECT pkEvaluationAnswerOptionID FROM tblEvaluationAnswerOption WHERE fkEvaluationQuestionID IN({0}))", String.Join<int>(",", aEvalQuestionIDList)));
            theQueries.Add(String.Format("DELETE FROM tblEvaluationAnswerOption WHERE fkEvaluationQuestionID IN ({0})", String.Join<int>(",", aEvalQuestionIDList)));
            theQueries.Add(String.Format("DELETE FROM tblEvaluationQuestion WHERE pkEvaluationQuestionID IN ({0})", String.Join<int>(",", aEvalQuestionIDList)));

            return theQueries;
        }

        /// <summary>
        /// Cascade delete for this single row, keyed by its local primary key, not by MainSystemID.
        /// </summary>
        public List<String> GetCascadeDeleteSQL()
        {
            return EvaluationQuestion.GetCascadeDeleteSQL(new List<int> { this.EvaluationQuestionID });

        }
        #region Stats
        public static int GetLearningActivityEvaluationQuestionCount(int aLearningActivityID)
        {
            String theSQL = "SELECT COUNT(*) FROM tblEvaluationQuestion"
                            + " WHERE fkLearningActivityID=" + aLearningActivityID.ToString();
            return SQL.ExecuteScalar<int>(theSQL);
        }

        public static int GetExamEvaluationQuestionCount(int aExamID)
        {
            String theSQL = "SELECT COUNT(*) FROM tblEvaluationQuestion"
                            + " WHERE fkExamID=" + aExamID.ToString();
            return SQL.ExecuteScalar<int>(theSQL);
        }

        public static Dictionary<int, int> GetExamIDToEvaluationQuestionCountMap()
        {
            // The LEFT JOIN keeps every exam, and COUNT of the question key skips the NULLs that
            // the join produces. An exam with no questions therefore maps to 0 instead of being
            // left out; for example, exam 5 with two questions and exam 6 with none give {5:2,
            // 6:0}.
            String theSQL = @"SELECT tblExam.pkExamID, COUNT(tblEvaluationQuestion.pkEvaluationQuestionID) FROM tblExam LEFT JOIN tblEvaluationQuestion
 ON tblExam.pkExamID = tblEvaluationQuestion.fkExamID
 GROUP BY tblExam.pkExamID";
            return SQL.ExecuteIntIntDictionary(theSQL);
        }

        public static Dictionary<int, int> GetLearningActivityIDToEvaluationQuestionCountMap()
        {
            // Same LEFT JOIN and COUNT pattern as the exam map, so every learning activity appears
            // in the map, those without questions with a count of 0.
            String theSQL = @"SELECT tblLearningActivity.pkLearningActivityID, COUNT(tblEvaluationQuestion.pkEvaluationQuestionID) FROM tblLearningActivity LEFT JOIN tblEvaluationQuestion
 ON tblLearningActivity.pkLearningActivityID = tblEvaluationQuestion.fkLearningActivityID
 GROUP BY tblLearningActivity.pkLearningActivityID";
            return SQL.ExecuteIntIntDictionary(theSQL);
        }

        /// <summary>
        /// Counts the required questions in an activity that the given user has not yet answered.
        /// Instruction-only questions are excluded because they take no answer.
        /// </summary>
        public static int GetActivityRequiredEvaluationQuestionCount(int aActivityID, int aUserID)
        {
                Int32 count = 0;
                // The user filter sits in the ON clause, not in WHERE, so that a question with no
                // response from this user still produces a row with NULL response columns. The
                // final IS NULL test then keeps only those unanswered questions. In WHERE, the
                // user filter would discard exactly those NULL rows and the count would always be
                // 0.
                String theSQL = String.Format(@"SELECT COUNT (*) FROM tblEvaluationQuestion LEFT JOIN tblEvaluationResponse
ON tblEvaluationQuestion.pkEvaluationQuestionID = tblEvaluationResponse.fkEvaluationQuestionID AND tblEvaluationResponse.fkUserID={0}
WHERE tblEvaluationQuestion.fkLearningActivityID={1} AND tblEvaluationQuestion.IsInstructionOnly=0 AND tblEvaluationQuestion.IsRequired=1 AND tblEvaluationResponse.pkEvaluationResponseID IS NULL", aUserID, aActivityID);

                count = SQL.ExecuteScalar<Int32>(theSQL);
                return count;
        }
        #endregion
        #region Fields
        /// <summary>
        /// Local auto-increment key. It has no dirty flag, so changing it never makes IsDirty true.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkEvaluationQuestionID")]
        public int EvaluationQuestionID { get; set; }

        /// <summary>
        /// Each field below follows one pattern: a backing value, an IsDirty flag, and a setter
        /// that sets the flag only when the new value differs. Assigning an equal value leaves the
        /// object clean.
        /// </summary>
        private string m_questionTitle;
        private bool m_questionTitleIsDirty;
        public string QuestionTitle {
            get { return this.m_questionTitle; }
            set { if(this.m_questionTitle != value) {
                      this.m_questionTitle = value;
                      this.m_questionTitleIsDirty = true;
                } }
        }
        
        private int? m_examID;
        private bool m_examIDIsDirty;
        [Column("fkExamID")]
        public int? ExamID {
            get { return m_examID; }
            set { if(m_examID != value) {
                      m_examID = value;
                      m_examIDIsDirty = true;
                } }
        }
        
        private int? m_learningActivityID;
        private bool m_learningActivityIDIsDirty;
        [Column("fkLearningActivityID")]
        public int? LearningActivityID {
            get { return m_learningActivityID; }
            set { if(m_learningActivityID != value) {
                      m_learningActivityID = value;
                      m_learningActivityIDIsDirty = true;
                } }
        }
     
        private bool m_isRadio;
        private bool m_isRadioIsDirty;
        public bool IsRadio {
            get { return this.m_isRadio; }
            set { if(this.m_isRadio != value) {
                      this.m_isRadio = value;
                      this.m_isRadioIsDirty = true;
                } }
        }
        
        private bool m_isCheckbox;
        private bool m_isCheckboxIsDirty;
        public bool IsCheckbox {
            get { return this.m_isCheckbox; }
            set { if(this.m_isCheckbox != value) {
                      this.m_isCheckbox = value;
                      this.m_isCheckboxIsDirty = true;
                } }
        }

        private bool m_isText;
        private bool m_isTextIsDirty;
        public bool IsText {
            get { return this.m_isText; }
            set { if(this.m_isText != value) {
                      this.m_isText = value;
                      this.m_isTextIsDirty = true;
                } }
        }
        
        private bool m_isInteger;
        private bool m_isIntegerIsDirty;
        public bool IsInteger {
            get { return this.m_isInteger; }
            set { if(this.m_isInteger != value) {
                      this.m_isInteger = value;
                      this.m_isIntegerIsDirty = true;
                } }
        }
        
        private bool m_isDate;
        private bool m_isDateIsDirty;
        public bool IsDate {
            get { return this.m_isDate; }
            set { if(this.m_isDate != value) {
                      this.m_isDate = value;
                      this.m_isDateIsDirty = true;
                } }
        }
        
        private bool m_isMatrix;
        private bool m_isMatrixIsDirty;
        public bool IsMatrix {
            get { return this.m_isMatrix; }
            set { if(this.m_isMatrix != value) {
                      this.m_isMatrix = value;
                      this.m_isMatrixIsDirty = true;
                } }
        }
        
        private bool m_isInstructionOnly;
        private bool m_isInstructionOnlyIsDirty;
        public bool IsInstructionOnly {
            get { return this.m_isInstructionOnly; }
            set { if(this.m_isInstructionOnly != value) {
                      this.m_isInstructionOnly = value;
                      this.m_isInstructionOnlyIsDirty = true;
                } }
        }
        
        private bool m_isRequired;
        private bool m_isRequiredIsDirty;
        public bool IsRequired {
            get { return this.m_isRequired; }
            set { if(this.m_isRequired != value) {
                      this.m_isRequired = value;
                      this.m_isRequiredIsDirty = true;
                } }
        }

        private int m_sequence;
        private bool m_sequenceIsDirty;
        public int Sequence {
            get { return this.m_sequence; }
            set { if(this.m_sequence != value) {
                      this.m_sequence = value;
                      this.m_sequenceIsDirty = true;
                } }
        }

        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;
        public int MainSystemID {
            get { return this.m_mainSystemID; }
            set { if(this.m_mainSystemID != value) {
                      this.m_mainSystemID = value;
                      this.m_mainSystemIDIsDirty = true;
                } }
        }

        #endregion


        #region Constructors
        /// <summary>
        /// Parameterless constructor, so that SQLite can create instances when it reads rows.
        /// </summary>
        public EvaluationQuestion()
        {
        }

        /// <summary>
        /// Writes the backing fields directly and skips the setters. A newly built question
        /// therefore starts with every dirty flag false.
        /// </summary>
        public EvaluationQuestion(String NewQuestionTitle, Nullable<int> NewExamID, Nullable<int> NewLearningActivityID, bool NewIsRadio, bool NewIsCheckbox, bool NewIsText, bool NewIsInteger, bool NewIsDate, bool NewIsMatrix, bool NewIsInstructionOnly, bool NewIsRequired, int NewSequence, int NewMainSystemID)
        {
            this.m_questionTitle = NewQuestionTitle;
            this.m_examID = NewExamID;
            this.m_learningActivityID = NewLearningActivityID;
            this.m_isRadio = NewIsRadio;
            this.m_isCheckbox = NewIsCheckbox;
            this.m_isText = NewIsText;
            this.m_isInteger = NewIsInteger;
            this.m_isDate = NewIsDate;
            this.m_isMatrix = NewIsMatrix;
            this.m_isInstructionOnly = NewIsInstructionOnly;
            this.m_isRequired = NewIsRequired;
            this.m_sequence = NewSequence;
            this.m_mainSystemID = NewMainSystemID;
        }
        #endregion

        #region DbModelBase
        public override int PrimaryKey {
            get { return this.EvaluationQuestionID; }
        }

        /// <summary>
        /// True as soon as any tracked field has changed since the last UnsetDirtyFlag. The primary
        /// key is not part of this check.
        /// </summary>
        public override bool IsDirty
        {
            get 
            {
                return (this.m_questionTitleIsDirty || 
                     this.m_examIDIsDirty || 
                     this.m_learningActivityIDIsDirty || 
                     this.m_isRadioIsDirty || 
                     this.m_isCheckboxIsDirty || 
                     this.m_isTextIsDirty || 
                     this.m_isIntegerIsDirty || 
                     this.m_isDateIsDirty || 
                     this.m_isMatrixIsDirty || 
                     this.m_isInstructionOnlyIsDirty || 
                     this.m_isRequiredIsDirty ||
                     this.m_sequenceIsDirty ||
                     this.m_mainSystemIDIsDirty);
            }
        }

        /// <summary>
        /// One tracker is shared by every EvaluationQuestion instance because the field is static,
        /// and DbModelBase reaches it through ModelChangeManager.
        /// </summary>
        static private ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
        protected override ModelChangeTracker ModelChangeManager
        {
            get
            { 
                return EvaluationQuestion.m_objectChangeTracker;
            }
        }

        /// <summary>
        /// Clears every flag that IsDirty reads. Any new tracked field needs a line both here and
        /// in IsDirty, or it will never be reported as changed, or never cleared.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            this.m_questionTitleIsDirty = false;
            this.m_examIDIsDirty = false;
            this.m_learningActivityIDIsDirty = false;
            this.m_isRadioIsDirty = false;
            this.m_isCheckboxIsDirty = false;
            this.m_isTextIsDirty = false;
            this.m_isIntegerIsDirty = false;
            this.m_isDateIsDirty = false;
            this.m_isMatrixIsDirty = false;
            this.m_isInstructionOnlyIsDirty = false;
            this.m_isRequiredIsDirty = false;
            this.m_sequenceIsDirty = false;
            this.m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Brings this instance in line with another EvaluationQuestion that raised a change. It
        /// copies only the fields this instance has not edited, so local unsaved changes are kept.
        /// The backing fields are written directly, which leaves the dirty flags as they were.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            // An instance ignores its own change notification, because copying from itself would
            // achieve nothing.
            if (this == sender)
            {
                return;
            }
            
            EvaluationQuestion theSender = sender as EvaluationQuestion;
            if (!this.m_questionTitleIsDirty)
            {
                this.m_questionTitle = theSender.QuestionTitle;
            }
            
            if (!this.m_examIDIsDirty)
            {
                this.m_examID = theSender.ExamID;
            }
            
            if (!this.m_learningActivityIDIsDirty)
            {
                this.m_learningActivityID = theSender.LearningActivityID;
            }
            
            if (!this.m_isRadioIsDirty)
            {
                this.m_isRadio = theSender.IsRadio;
            }
            
            if (!this.m_isCheckboxIsDirty)
            {
                this.m_isCheckbox = theSender.IsCheckbox;
            }
            
            if (!this.m_isTextIsDirty)
            {
                this.m_isText = theSender.IsText;
            }
            
            if (!this.m_isIntegerIsDirty)
            {
                this.m_isInteger = theSender.IsInteger;
            }
            
            if (!this.m_isDateIsDirty)
            {
                this.m_isDate = theSender.IsDate;
            }
            
            if (!this.m_isMatrixIsDirty)
            {
                this.m_isMatrix = theSender.IsMatrix;
            }
            
            if (!this.m_isInstructionOnlyIsDirty)
            {
                this.m_isInstructionOnly = theSender.IsInstructionOnly;
            }
            
            if (!this.m_isRequiredIsDirty)
            {
                this.m_isRequired = theSender.IsRequired;
            }

            if (!this.m_sequenceIsDirty)
            {
                this.m_sequence = theSender.Sequence;
            }
            
            if (!this.m_mainSystemIDIsDirty)
            {
                this.m_mainSystemID = theSender.MainSystemID;
            }
    
        }

        /// <summary>
        /// Only passes the call on to DbModelBase.Save and returns its result unchanged.
        /// </summary>
        public override int Save()
        {
            return base.Save();
        }

        /// <summary>
        /// Typed entry point that passes the list on to DbModelBase.SaveAll.
        /// </summary>
        public static void SaveAll(List<EvaluationQuestion> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }
        #endregion

        #region SQL Queries
        public static List<EvaluationQuestion> GetAllEvaluationQuestions()
        {
            // Every read takes Repository.Locker, so only one thread at a time uses the shared
            // connection through these methods.
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<EvaluationQuestion>().Select(i => i).ToList<EvaluationQuestion>();
            }
        }

        public static EvaluationQuestion GetEvaluationQuestionByEvaluationQuestionID(int EvaluationQuestionID)
        {
            lock (Repository.Locker)
            {
                string sql = String.Format("select * from tblEvaluationQuestion where pkEvaluationQuestionID = {0}", EvaluationQuestionID);
                return GetFirstEvaluationQuestionBySQL(sql);
            }
        }

        /// <summary>
        /// A null or empty list returns an empty list at once. Without this check, the query would
        /// be built with an empty IN () clause.
        /// </summary>
        public static List<EvaluationQuestion> GetEvaluationQuestionsByEvaluationQuestionIDs(List<int> EvaluationQuestionIDs)
        {
            if (EvaluationQuestionIDs == null || EvaluationQuestionIDs.Count == 0)
            {
                return new List<EvaluationQuestion>();
            }
            // The IDs are joined into the IN list, so [1, 2, 3] becomes "pkEvaluationQuestionID in
            // (1,2,3)".
            string sql = String.Format("select * from tblEvaluationQuestion where pkEvaluationQuestionID in ({0})",
                String.Join<int>(",", EvaluationQuestionIDs.ToArray()));
            return EvaluationQuestion.GetEvaluationQuestionsBySQL(sql);
        }
        #endregion

        #region Convenience Query Methods
        /// <summary>
        /// Builds a map from local key to main-system ID, the reverse of the map that follows.
        /// </summary>
        public static Dictionary<int, int> GetEvaluationQuestionIDToMainSystemIDMap()
        {
            String theSQL = "SELECT pkEvaluationQuestionID, MainSystemID FROM tblEvaluationQuestion";
            return SQL.ExecuteIntIntDictionary(theSQL);
        }

        /// <summary>
        /// Maps main-system IDs back to local keys. This is the kind of map the sync code needs
        /// when other records refer to questions by their main-system ID.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemIDToEvaluationQuestionIDMap()
        {
            String theSQL = "SELECT MainSystemID, pkEvaluationQuestionID FROM tblEvaluationQuestion";
            return SQL.ExecuteIntIntDictionary(theSQL);
        }

        public static List<EvaluationQuestion> GetEvaluationQuestionsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<EvaluationQuestion>(sql).ToList<EvaluationQuestion>();
            }
        }

        /// <summary>
        /// Returns null when the query matches no rows, and otherwise the first row in the order
        /// the query returns. It locks and then calls GetEvaluationQuestionsBySQL, which locks
        /// again. This works because a C# lock can be entered again by the thread that already
        /// holds it.
        /// </summary>
        public static EvaluationQuestion GetFirstEvaluationQuestionBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var theResults = EvaluationQuestion.GetEvaluationQuestionsBySQL(sql);
                if (theResults == null || theResults.Count == 0)
                {
                    return null;
                }
                return theResults[0];
            }
        }

        /// <summary>
        /// Deletes only the question rows, with no cascade. Their answer options and responses stay
        /// unless GetCascadeDeleteSQL is run first.
        /// </summary>
        public static void DeleteEvaluationQuestionByEvaluationQuestionIDList(List<int> aEvaluationQuestionIDList)
        {
            String theSQL = String.Format("DELETE FROM tblEvaluationQuestion WHERE pkEvaluationQuestionID IN({0})", String.Join<int>(",", aEvaluationQuestionIDList));
            SQL.ExecuteNonQuery(theSQL);
        }

        public static List<EvaluationQuestion> GetEvaluationQuestionsByLearningActivityID(int LearningActivityID)
        {
            string sql = "select * from tblEvaluationQuestion where fkLearningActivityID = " + LearningActivityID.ToString();
            return GetEvaluationQuestionsBySQL(sql);
        }

        public static List<EvaluationQuestion> GetEvaluationQuestionsByExamID(int ExamID)
        {
            string sql = "select * from tblEvaluationQuestion where fkExamID = " + ExamID.ToString();
            return GetEvaluationQuestionsBySQL(sql);
        }

        /// <summary>
        /// Looks a question up by the ID it has in the main system and returns null when no local
        /// row carries that ID.
        /// </summary>
        public static EvaluationQuestion GetEvaluationQuestionByMainSystemID(int TargetMainSystemID)
        {
            string sql = "select * from tblEvaluationQuestion where MainSystemID = " + TargetMainSystemID.ToString();
            return GetFirstEvaluationQuestionBySQL(sql);
        }
        #endregion
    }
}
