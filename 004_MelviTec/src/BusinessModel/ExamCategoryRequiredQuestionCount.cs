/*
 * Maps rows of tblExamCategoryRequiredQuestionCount onto objects derived from DbModelBase, where
 * each row pairs an exam ID and a category ID with a required question count. The ExamID,
 * CategoryID and NumberOfRequiredQuestion setters each raise their own dirty flag, but only when
 * the value actually changes. IsDirty combines those flags and UnsetDirtyFlag clears them.
 * HandleObjectChanged copies another instance's values into every field that is not dirty. Every
 * static reader builds a SQL string and passes it to GetExamCategoryRequiredQuestionCountsBySQL,
 * which queries Repository.Instance while holding Repository.Locker.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;

namespace MelviTec.BusinessModel
{
    [Table("tblExamCategoryRequiredQuestionCount")]
    public class ExamCategoryRequiredQuestionCount : DbModelBase
    {

        /// <summary>
        /// Static, so every instance of this class returns this same tracker through
        /// ModelChangeManager.
        /// </summary>
        private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();

        /// <summary>
        /// Each backing field has a companion flag that only its property setter raises; the flags
        /// decide IsDirty and which fields HandleObjectChanged may overwrite.
        /// </summary>
        private  int m_examID;
        private bool m_examIDIsDirty;
        private  int m_categoryID;
        private bool m_categoryIDIsDirty;
        private  int m_numberOfRequiredQuestion;
        private bool m_numberOfRequiredQuestionIsDirty;

        public static List<ExamCategoryRequiredQuestionCount> GetExamCategoryRequiredQuestionCountListByExamIDList(List<int> aExamIDList)
        {
            // The IDs are joined with commas, so [4, 7] gives "IN (4,7)". Unlike the primary-key
            // list lookup further down, there is no early return for a null or empty list here.
            string sql = string.Format("SELECT * FROM tblExamCategoryRequiredQuestionCount WHERE fkExamID IN ({0})", string.Join(",", aExamIDList));
            return GetExamCategoryRequiredQuestionCountsBySQL(sql);
            
        }//func

        public string UniqueKey
        { 
            get 
            {
                // For ExamID 12 and CategoryID 3 this yields "12_3", so two objects with the same
                // exam and category share one key.
                return GenerateUniqueKey(this.ExamID, CategoryID);
            }
        }//fucn

        /// <summary>
        /// Built only from the two IDs, so callers can make the key for a pair without loading a
        /// row.
        /// </summary>
        public static string GenerateUniqueKey(int aExamID, int aCategoryID)
        {
            return string.Format("{0}_{1}", aExamID, aCategoryID);
        }//func


        /// <summary>
        /// SQLite assigns this value on insert. It has no dirty flag, so changing it alone never
        /// makes IsDirty true.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkExamCategoryRequiredQuestionCountID")]
        public int ExamCategoryRequiredQuestionCountID { get; set; }

        [Column("fkExamID")]
        public int  ExamID 
        {
            get { return m_examID; }
            set
            {
                // Assigning the value it already holds leaves the flag untouched, so repeated
                // writes of equal data keep IsDirty false.
                if (m_examID != value)
                {
                    m_examID  = value;
                    m_examIDIsDirty = true;
                 }
            }
        }

        [Column("fkCategoryID")]
        public int CategoryID 
        {
            get { return m_categoryID; }
            set
            {
                if (m_categoryID != value)
                {
                    m_categoryID  = value;
                    m_categoryIDIsDirty = true;
                 }
            }
        }

        
       /// <summary>
       /// Has no Column attribute, so sqlite-net maps it to a column with the property's own name.
       /// </summary>
       public int NumberOfRequiredQuestion 
        {
            get { return m_numberOfRequiredQuestion; }
            set
            {
                if (m_numberOfRequiredQuestion != value)
                {
                    m_numberOfRequiredQuestion  = value;
                    m_numberOfRequiredQuestionIsDirty = true;
                 }
            }
        }

        public ExamCategoryRequiredQuestionCount()
        {
        }
        
        /// <summary>
        /// Writes the fields directly instead of through the setters, so a freshly built object
        /// reports IsDirty as false.
        /// </summary>
        public ExamCategoryRequiredQuestionCount(int NewExamID, int NewCategoryID, int NewNumberOfRequiredQuestion)
        {
        m_examID  = NewExamID;
        m_categoryID  = NewCategoryID;
        m_numberOfRequiredQuestion  = NewNumberOfRequiredQuestion;
        }

        public override int PrimaryKey
        {
            get { return this.ExamCategoryRequiredQuestionCountID; }
        }

        public override bool IsDirty
        {
            get { return m_examIDIsDirty || m_categoryIDIsDirty || m_numberOfRequiredQuestionIsDirty; }
        }

        protected override DbModelBase.ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
            m_examIDIsDirty = false;
            m_categoryIDIsDirty = false;
            m_numberOfRequiredQuestionIsDirty = false;
        }

        /// <summary>
        /// Returns early when the sender is this same instance. Otherwise it copies each field
        /// whose flag is clear, so unsaved local edits win over the sender's values. The copies
        /// bypass the setters and raise no flags.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            ExamCategoryRequiredQuestionCount senderAsType = sender as ExamCategoryRequiredQuestionCount;

            if (this == senderAsType)
            {
                return;
            }

            if (!m_examIDIsDirty) {
                m_examID = senderAsType.ExamID;
            }
            if (!m_categoryIDIsDirty) {
                m_categoryID = senderAsType.CategoryID;
            }
            if (!m_numberOfRequiredQuestionIsDirty) {
                m_numberOfRequiredQuestion = senderAsType.NumberOfRequiredQuestion;
            }
        }

        public override int Save()
        {
            int theReturn = base.Save();
            return theReturn;
        }

        

        public static void SaveAll(List<ExamCategoryRequiredQuestionCount> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<ExamCategoryRequiredQuestionCount> GetAllExamCategoryRequiredQuestionCounts()
        {
            lock (Repository.Locker)
            {
                // ToList runs inside the lock, so the whole table read completes while
                // Repository.Locker is held.
                return Repository.Instance.Table<ExamCategoryRequiredQuestionCount>().Select(i => i).ToList();
            }
        }

        public static ExamCategoryRequiredQuestionCount GetExamCategoryRequiredQuestionCountByExamCategoryRequiredQuestionCountID(int ExamCategoryRequiredQuestionCountID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblExamCategoryRequiredQuestionCount where pkExamCategoryRequiredQuestionCountID = {0}", ExamCategoryRequiredQuestionCountID);
                return GetFirstExamCategoryRequiredQuestionCountBySQL(sql);
            }
        }

        public static List<ExamCategoryRequiredQuestionCount> GetExamCategoryRequiredQuestionCountsByExamCategoryRequiredQuestionCountIDs(List<int> ExamCategoryRequiredQuestionCountIDs)
        {
            // A null or empty list returns a new empty list without touching the database.
            if (ExamCategoryRequiredQuestionCountIDs == null || ExamCategoryRequiredQuestionCountIDs.Count == 0) return new List<ExamCategoryRequiredQuestionCount>();

            string sql = string.Format("select * from tblExamCategoryRequiredQuestionCount where pkExamCategoryRequiredQuestionCountID in ({0})", string.Join(",", ExamCategoryRequiredQuestionCountIDs.ToArray()));
            return GetExamCategoryRequiredQuestionCountsBySQL(sql);
        }

        public static List<ExamCategoryRequiredQuestionCount> GetExamCategoryRequiredQuestionCountsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<ExamCategoryRequiredQuestionCount>(sql).ToList();
            }
        }
        
        public static ExamCategoryRequiredQuestionCount GetFirstExamCategoryRequiredQuestionCountBySQL(string sql)
        {
            // The lock is reentrant on the same thread, so the nested lock taken in
            // GetExamCategoryRequiredQuestionCountsBySQL does not block. The method returns the
            // first row, or null when there are no rows.
            lock (Repository.Locker)
            {
                List<ExamCategoryRequiredQuestionCount> theList = GetExamCategoryRequiredQuestionCountsBySQL(sql);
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
        
        public static void DeleteExamCategoryRequiredQuestionCountByExamCategoryRequiredQuestionCountIDList(List<int> aExamCategoryRequiredQuestionCountIDList)
        {
            // This call runs outside Repository.Locker. For example, IDs [2, 9] delete rows 2 and
            // 9.
            string sql = string.Format("DELETE FROM tblExamCategoryRequiredQuestionCount WHERE pkExamCategoryRequiredQuestionCountID IN({0})", string.Join(",", aExamCategoryRequiredQuestionCountIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<ExamCategoryRequiredQuestionCount> GetExamCategoryRequiredQuestionCountsByCategoryID(int CategoryID)
        {
            // The integer is concatenated into the SQL text, so fkCategoryID 5 gives "fkCategoryID
            // = 5".
            string sql = "select * from tblExamCategoryRequiredQuestionCount where fkCategoryID = " + CategoryID;
            return GetExamCategoryRequiredQuestionCountsBySQL(sql);
        }

        public static List<ExamCategoryRequiredQuestionCount> GetExamCategoryRequiredQuestionCountsByExamID(int ExamID)
        {
            string sql = "select * from tblExamCategoryRequiredQuestionCount where fkExamID = " + ExamID;
            return GetExamCategoryRequiredQuestionCountsBySQL(sql);
        }

    }
}
