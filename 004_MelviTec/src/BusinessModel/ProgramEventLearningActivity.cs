/*
 * Represents rows of tblProgramEventLearningActivity, each holding the foreign-key columns
 * fkProgramEventID and fkLearningActivityID plus a MainSystemID. The three setters flag real
 * changes, IsDirty reports whether any flag is up, UnsetDirtyFlag lowers them, and
 * HandleObjectChanged fills unflagged fields from another instance. Static methods query by key,
 * key list, either foreign key or MainSystemID, build key maps and delete by key list; the
 * foreign-key lookups return every matching row, while the key and MainSystemID lookups return
 * only the first row or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
    [Table("tblProgramEventLearningActivity")]
    public class ProgramEventLearningActivity: DbModelBase
    {
        /// <summary>
        /// Only the three properties below are tracked; this key is not.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkProgramEventLearningActivityID")]
        public int ProgramEventLearningActivityID { get; set; }
        int m_programEventID;
        bool   m_programEventIDIsDirty;
        /// <summary>
        /// The property is stored in column fkProgramEventID, which is the name the SQL in this
        /// class must use.
        /// </summary>
        [Column("fkProgramEventID")]
        public int ProgramEventID
        {
            get { return this.m_programEventID; }   
            set
            {
                // Example: setting 7 over 7 leaves the flag down; 7 to 8 raises it.
                if (m_programEventID != value) 
                { 
                    m_programEventID = value;
                    m_programEventIDIsDirty = true;
                }
            }
        }
        
        int m_learningActivityID;
        bool   m_learningActivityIDIsDirty;
        /// <summary>
        /// Stored as fkLearningActivityID; GetProgramEventLearningActivitysByLearningActivityID
        /// filters on this column name.
        /// </summary>
        [Column("fkLearningActivityID")]
        public int LearningActivityID
        {
            get { return this.m_learningActivityID; }   
            set
            {
                if (m_learningActivityID != value) 
                { 
                    m_learningActivityID = value;
                    m_learningActivityIDIsDirty = true;
                }
            }
        }

        int m_mainSystemID;
        bool m_mainSystemIDIsDirty;
        /// <summary>
        /// Without a Column attribute the column is named MainSystemID, matching the SQL in the map
        /// and lookup methods.
        /// </summary>
        public int MainSystemID
        {
            get { return this.m_mainSystemID; }   
            set
            {
                if (m_mainSystemID != value) 
                { 
                    m_mainSystemID = value;
                    m_mainSystemIDIsDirty = true;
                }
            }
        }


        /// <summary>
        /// Lets the SQLite library create instances when it reads rows.
        /// </summary>
        public ProgramEventLearningActivity()
        {
        }

        public ProgramEventLearningActivity
            (
                    int NewProgramEventID ,         
    int NewLearningActivityID ,         
    int NewMainSystemID          
        )
        {
            // Fields are set directly, so a new object starts clean.
            this.m_programEventID = NewProgramEventID ;         
            this.m_learningActivityID = NewLearningActivityID ;         
            this.m_mainSystemID = NewMainSystemID ;          
        }


        public override int PrimaryKey
        {
            get { return ProgramEventLearningActivityID; }
        }

        public override bool IsDirty
        {
            get
            {
                return m_programEventIDIsDirty|| m_learningActivityIDIsDirty|| m_mainSystemIDIsDirty;            
            }
        }

        /// <summary>
        /// Shared by every instance of this class because it is static.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
        protected override ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
               // Lowers all three flags; any new tracked field needs its flag cleared here too.
               m_programEventIDIsDirty = false;
    m_learningActivityIDIsDirty = false;
    m_mainSystemIDIsDirty = false;
        
        }       

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			ProgramEventLearningActivity localUpdatedObject = sender as ProgramEventLearningActivity;
			
			if (this == localUpdatedObject)
				return;	// we don't want to modify ourselves in this fashion.
			
    // Unflagged fields take the sender's value without going through the setters, e.g. with only
    // LearningActivityID edited locally, ProgramEventID and MainSystemID are replaced and
    // LearningActivityID is kept.
    if (!m_programEventIDIsDirty)
    {
        m_programEventID = localUpdatedObject.ProgramEventID;
    }
    if (!m_learningActivityIDIsDirty)
    {
        m_learningActivityID = localUpdatedObject.LearningActivityID;
    }
    if (!m_mainSystemIDIsDirty)
    {
        m_mainSystemID = localUpdatedObject.MainSystemID;
    }
        }


        public override int Save()
        {
            return base.Save();
        }

        public static void SaveAll(List<ProgramEventLearningActivity> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<ProgramEventLearningActivity> GetAllProgramEventLearningActivitys()
        {
            List<ProgramEventLearningActivity> itemResults;
            lock (Repository.Locker)
            {
                // The complete table is read into a list while Repository.Locker is held.
                itemResults = Repository.Instance
                                .Table<ProgramEventLearningActivity>()
                                .Select(i => i).ToList();
            }

            return itemResults;
		}	
		
        public static ProgramEventLearningActivity GetProgramEventLearningActivityByProgramEventLearningActivityID(int ProgramEventLearningActivityID) {

            lock (Repository.Locker)
            {
                // Returns null if no row has this key.
                string sql = string.Format("select * from tblProgramEventLearningActivity where pkProgramEventLearningActivityID = {0}", ProgramEventLearningActivityID);
                return GetFirstProgramEventLearningActivityBySQL(sql);
            }
		}
        
        public static List<ProgramEventLearningActivity> GetProgramEventLearningActivitysByProgramEventLearningActivityIDs(List<int> ProgramEventLearningActivityIDs)
        {
            // impairs performance but is safer, since null paramter results in fetching all rows in the table
            if (ProgramEventLearningActivityIDs == null || ProgramEventLearningActivityIDs.Count == 0) 
            {
                return new List<ProgramEventLearningActivity>();
            }


            // Example: [6, 6, 9] yields "in (6,6,9)", returning rows 6 and 9 once each.
            string sql = string.Format("select * from tblProgramEventLearningActivity where pkProgramEventLearningActivityID in ({0})", string.Join(",", ProgramEventLearningActivityIDs.ToArray()));
            return GetProgramEventLearningActivitysBySQL(sql);
        }

        public static Dictionary<int, int> GetProgramEventLearningActivityIDToMainSystemIDMap()
        {
            // Key first, MainSystemID second; the next method reads them in the opposite order.
            string sql = "SELECT pkProgramEventLearningActivityID, MainSystemID FROM tblProgramEventLearningActivity";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToProgramEventLearningActivityIDMap()
        {
            string sql = "SELECT MainSystemID, pkProgramEventLearningActivityID FROM tblProgramEventLearningActivity";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static List<ProgramEventLearningActivity> GetProgramEventLearningActivitysBySQL(String sql)
        {
            List<ProgramEventLearningActivity> itemResults;
            lock (Repository.Locker)
            {
                // The raw SQL must select this table's column names for the mapping to fill the
                // properties.
                itemResults = Repository.Instance.Query<ProgramEventLearningActivity>(sql).ToList();
            }
            return itemResults;
        }

        public static ProgramEventLearningActivity GetFirstProgramEventLearningActivityBySQL(String sql) 
        {
            lock (Repository.Locker)
            {
                // The same thread re-enters Repository.Locker, so the nested lock does not block;
                // an empty result gives null.
                List<ProgramEventLearningActivity> itemResults = GetProgramEventLearningActivitysBySQL(sql);
                if (itemResults == null || itemResults.Count == 0) return null;

                return itemResults[0];
            }
        }

        public static void DeleteProgramEventLearningActivityByProgramEventLearningActivityIDList(List<int> aProgramEventLearningActivityIDList)
        {
            // Example: [20, 21] gives "IN(20,21)".
            string sql = string.Format(@"DELETE FROM tblProgramEventLearningActivity WHERE pkProgramEventLearningActivityID IN({0})", string.Join(",", aProgramEventLearningActivityIDList));
            SQL.ExecuteNonQuery(sql);
        }
		
        public static List<ProgramEventLearningActivity> GetProgramEventLearningActivitysByLearningActivityID(int LearningActivityID) {
            // Returns every row for that fkLearningActivityID, or an empty list.
            string sql = "select * from tblProgramEventLearningActivity where fkLearningActivityID = " + LearningActivityID.ToString();
            return GetProgramEventLearningActivitysBySQL(sql);
        }
		
        public static List<ProgramEventLearningActivity> GetProgramEventLearningActivitysByProgramEventID(int ProgramEventID) {
            // Same pattern on fkProgramEventID: one event ID may match many rows, and all are
            // returned.
            string sql = "select * from tblProgramEventLearningActivity where fkProgramEventID = " + ProgramEventID.ToString();
            return GetProgramEventLearningActivitysBySQL(sql);
        }
		
        public static ProgramEventLearningActivity GetProgramEventLearningActivityByMainSystemID(int TargetMainSystemID) {
            // Returns the first row with that MainSystemID, or null.
            string sql = "select * from tblProgramEventLearningActivity where MainSystemID = " + TargetMainSystemID.ToString();
            return GetFirstProgramEventLearningActivityBySQL(sql);
        }

    }
}
