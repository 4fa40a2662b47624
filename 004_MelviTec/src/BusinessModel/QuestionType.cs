/*
 * Stores rows of tblQuestionType, each a name plus a HasCorrectAnswer flag, as objects that note
 * which of the two values were edited. Setters raise per-field flags only on real changes, IsDirty
 * reports either flag, UnsetDirtyFlag clears both, and HandleObjectChanged takes another
 * instance's values for unflagged fields. Static methods read all rows, one row by key or several
 * by key list, run caller-written SQL, and delete by key list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
    [Table("tblQuestionType")]
    public class QuestionType: DbModelBase
    {
        /// <summary>
        /// Not covered by the dirty flags.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkQuestionTypeID")]
        public int QuestionTypeID { get; set; }
        string m_questionTypeName;
        bool   m_questionTypeNameIsDirty;
        public string QuestionTypeName
        {
            get { return this.m_questionTypeName; }   
            set
            {
                if (m_questionTypeName != value) 
                { 
                    m_questionTypeName = value;
                    m_questionTypeNameIsDirty = true;
                }
            }
        }
        
        bool m_hasCorrectAnswer;
        bool m_hasCorrectAnswerIsDirty;
        public bool HasCorrectAnswer
        {
            get { return this.m_hasCorrectAnswer; }   
            set
            {
                // Assigning false when the value is already false does not flag the field.
                if (m_hasCorrectAnswer != value) 
                { 
                    m_hasCorrectAnswer = value;
                    m_hasCorrectAnswerIsDirty = true;
                }
            }
        }


        /// <summary>
        /// Needed for the SQLite library's generic reads, which construct objects themselves.
        /// </summary>
        public QuestionType()
        {
        }

        public QuestionType
            (
                    string NewQuestionTypeName ,         
    bool NewHasCorrectAnswer          
        )
        {
            // Set straight into the fields so the new object is not dirty.
            this.m_questionTypeName = NewQuestionTypeName ;         
            this.m_hasCorrectAnswer = NewHasCorrectAnswer ;          
        }


        public override int PrimaryKey
        {
            get { return QuestionTypeID; }
        }

        public override bool IsDirty
        {
            get
            {
                return m_questionTypeNameIsDirty|| m_hasCorrectAnswerIsDirty;            
            }
        }

        /// <summary>
        /// A single static tracker serves all QuestionType instances.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
        protected override ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
               m_questionTypeNameIsDirty = false;
    m_hasCorrectAnswerIsDirty = false;
        
        }       

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			QuestionType localUpdatedObject = sender as QuestionType;
			
			if (this == localUpdatedObject)
				return;	// we don't want to modify ourselves in this fashion.
			
    // Example: with QuestionTypeName edited and HasCorrectAnswer not, only HasCorrectAnswer is
    // overwritten from the sender; the direct field write keeps it unflagged.
    if (!m_questionTypeNameIsDirty)
    {
        m_questionTypeName = localUpdatedObject.QuestionTypeName;
    }
    if (!m_hasCorrectAnswerIsDirty)
    {
        m_hasCorrectAnswer = localUpdatedObject.HasCorrectAnswer;
    }
        }


        public override int Save()
        {
            return base.Save();
        }

        public static void SaveAll(List<QuestionType> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<QuestionType> GetAllQuestionTypes()
        {
            List<QuestionType> itemResults;
            lock (Repository.Locker)
            {
                // The query runs to completion inside the lock because of ToList.
                itemResults = Repository.Instance
                                .Table<QuestionType>()
                                .Select(i => i).ToList();
            }

            return itemResults;
		}	
		
        public static QuestionType GetQuestionTypeByQuestionTypeID(int QuestionTypeID) {

            lock (Repository.Locker)
            {
                // QuestionTypeID 3 gives "... where pkQuestionTypeID = 3"; no match returns null.
                string sql = string.Format("select * from tblQuestionType where pkQuestionTypeID = {0}", QuestionTypeID);
                return GetFirstQuestionTypeBySQL(sql);
            }
		}
        
        public static List<QuestionType> GetQuestionTypesByQuestionTypeIDs(List<int> QuestionTypeIDs)
        {
            // impairs performance but is safer, since null paramter results in fetching all rows in the table
            if (QuestionTypeIDs == null || QuestionTypeIDs.Count == 0) 
            {
                return new List<QuestionType>();
            }


            // Example: [1, 2] becomes "in (1,2)".
            string sql = string.Format("select * from tblQuestionType where pkQuestionTypeID in ({0})", string.Join(",", QuestionTypeIDs.ToArray()));
            return GetQuestionTypesBySQL(sql);
        }

        public static List<QuestionType> GetQuestionTypesBySQL(String sql)
        {
            List<QuestionType> itemResults;
            lock (Repository.Locker)
            {
                // The SQL is run as given and rows map onto properties by column name.
                itemResults = Repository.Instance.Query<QuestionType>(sql).ToList();
            }
            return itemResults;
        }

        public static QuestionType GetFirstQuestionTypeBySQL(String sql) 
        {
            lock (Repository.Locker)
            {
                // Re-entering Repository.Locker on the same thread is allowed; the first loaded
                // row is returned, or null for none.
                List<QuestionType> itemResults = GetQuestionTypesBySQL(sql);
                if (itemResults == null || itemResults.Count == 0) return null;

                return itemResults[0];
            }
        }

        public static void DeleteQuestionTypeByQuestionTypeIDList(List<int> aQuestionTypeIDList)
        {
            // [5] gives "IN(5)"; the IDs are joined as given.
            string sql = string.Format(@"DELETE FROM tblQuestionType WHERE pkQuestionTypeID IN({0})", string.Join(",", aQuestionTypeIDList));
            SQL.ExecuteNonQuery(sql);
        }
    }
}
