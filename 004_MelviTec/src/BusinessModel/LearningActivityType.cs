/*
 * Maps rows of tblLearningActivityType, which carry a key and one ActivityType text, to objects
 * with change tracking on that text. Its setter raises a flag that IsDirty reports and
 * UnsetDirtyFlag clears, and HandleObjectChanged copies another instance's text only while the
 * flag is down. Static methods read the whole table, single rows or ID lists, or delete by ID
 * list, all through raw SQL; the reads hold Repository.Locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
    [Table("tblLearningActivityType")]
    public class LearningActivityType: DbModelBase
    {
        [PrimaryKey, AutoIncrement, Column("pkLearningActivityTypeID")]
        public int LearningActivityTypeID { get; set; }
        string m_activityType;
        bool   m_activityTypeIsDirty;
        public string ActivityType
        {
            get { return this.m_activityType; }   
            set
            {
                // A repeated value leaves the flag clear, so IsDirty becomes true only after a
                // real change, e.g. "Quiz" to "Video".
                if (m_activityType != value) 
                { 
                    m_activityType = value;
                    m_activityTypeIsDirty = true;
                }
            }
        }


        /// <summary>
        /// Needed by the SQLite library, which builds instances itself when reading rows.
        /// </summary>
        public LearningActivityType()
        {
        }

        public LearningActivityType
            (
                    string NewActivityType          
        )
        {
            // Bypasses the setter, so a new object is not dirty until ActivityType is changed
            // afterwards.
            this.m_activityType = NewActivityType ;          
        }


        public override int PrimaryKey
        {
            get { return LearningActivityTypeID; }
        }

        public override bool IsDirty
        {
            get
            {
                return m_activityTypeIsDirty;            
            }
        }

        /// <summary>
        /// One tracker for the whole class, shared by all instances.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
        protected override ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
               m_activityTypeIsDirty = false;
        
        }       

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			LearningActivityType localUpdatedObject = sender as LearningActivityType;
			
			if (this == localUpdatedObject)
				return;	// we don't want to modify ourselves in this fashion.
			
    // Only an unedited value is overwritten, and it is written straight to the field so the flag
    // stays down.
    if (!m_activityTypeIsDirty)
    {
        m_activityType = localUpdatedObject.ActivityType;
    }
        }


        public override int Save()
        {
            return base.Save();
        }

        public static void SaveAll(List<LearningActivityType> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<LearningActivityType> GetAllLearningActivityTypes()
        {
            List<LearningActivityType> itemResults;
            lock (Repository.Locker)
            {
                // The list is complete before the lock is released.
                itemResults = Repository.Instance
                                .Table<LearningActivityType>()
                                .Select(i => i).ToList();
            }

            return itemResults;
		}	
		
        public static LearningActivityType GetLearningActivityTypeByLearningActivityTypeID(int LearningActivityTypeID) {

            lock (Repository.Locker)
            {
                // Example: ID 2 gives "... = 2"; GetFirstLearningActivityTypeBySQL returns null
                // when no row has that key.
                string sql = string.Format("select * from tblLearningActivityType where pkLearningActivityTypeID = {0}", LearningActivityTypeID);
                return GetFirstLearningActivityTypeBySQL(sql);
            }
		}
        
        public static List<LearningActivityType> GetLearningActivityTypesByLearningActivityTypeIDs(List<int> LearningActivityTypeIDs)
        {
            // impairs performance but is safer, since null paramter results in fetching all rows in the table
            if (LearningActivityTypeIDs == null || LearningActivityTypeIDs.Count == 0) 
            {
                return new List<LearningActivityType>();
            }


            // Example: [1, 4] becomes "in (1,4)".
            string sql = string.Format("select * from tblLearningActivityType where pkLearningActivityTypeID in ({0})", string.Join(",", LearningActivityTypeIDs.ToArray()));
            return GetLearningActivityTypesBySQL(sql);
        }

        public static List<LearningActivityType> GetLearningActivityTypesBySQL(String sql)
        {
            List<LearningActivityType> itemResults;
            lock (Repository.Locker)
            {
                itemResults = Repository.Instance.Query<LearningActivityType>(sql).ToList();
            }
            return itemResults;
        }

        public static LearningActivityType GetFirstLearningActivityTypeBySQL(String sql) 
        {
            lock (Repository.Locker)
            {
                // Re-enters Repository.Locker while already holding it, which a C# lock permits on
                // one thread; only the first of the loaded rows is returned.
                List<LearningActivityType> itemResults = GetLearningActivityTypesBySQL(sql);
                if (itemResults == null || itemResults.Count == 0) return null;

                return itemResults[0];
            }
        }

        public static void DeleteLearningActivityTypeByLearningActivityTypeIDList(List<int> aLearningActivityTypeIDList)
        {
            // Rows whose keys are absent from the list are untouched; the IDs are joined with
            // commas as given.
            string sql = string.Format(@"DELETE FROM tblLearningActivityType WHERE pkLearningActivityTypeID IN({0})", string.Join(",", aLearningActivityTypeIDList));
            SQL.ExecuteNonQuery(sql);
        }
    }
}
