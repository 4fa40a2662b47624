/*
 * Holds rows of tblProgram as objects that remember which of their four editable fields (code,
 * name, logo path, MainSystemID) were changed. The setters flag real changes, IsDirty combines the
 * flags, UnsetDirtyFlag clears them, and HandleObjectChanged takes another instance's values into
 * fields still unflagged. Static helpers read, map and delete by building SQL text around integer
 * IDs; single-row lookups, including the one by MainSystemID, end in GetFirstProgramBySQL and
 * return null on no match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
    [Table("tblProgram")]
    public class Program: DbModelBase
    {
        /// <summary>
        /// ProgramID is not tracked, so IsDirty ignores changes to it.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkProgramID")]
        public int ProgramID { get; set; }
        string m_programCode;
        bool   m_programCodeIsDirty;
        public string ProgramCode
        {
            get { return this.m_programCode; }   
            set
            {
                // Example: ProgramCode null set to "P1" raises the flag; setting "P1" again
                // changes nothing.
                if (m_programCode != value) 
                { 
                    m_programCode = value;
                    m_programCodeIsDirty = true;
                }
            }
        }
        
        string m_programName;
        bool   m_programNameIsDirty;
        public string ProgramName
        {
            get { return this.m_programName; }   
            set
            {
                if (m_programName != value) 
                { 
                    m_programName = value;
                    m_programNameIsDirty = true;
                }
            }
        }
        
        string m_logoImagePath;
        bool   m_logoImagePathIsDirty;
        public string LogoImagePath
        {
            get { return this.m_logoImagePath; }   
            set
            {
                if (m_logoImagePath != value) 
                { 
                    m_logoImagePath = value;
                    m_logoImagePathIsDirty = true;
                }
            }
        }

        int m_mainSystemID;
        bool m_mainSystemIDIsDirty;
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
        /// Used by the SQLite library when it creates objects for queried rows.
        /// </summary>
        public Program()
        {
        }

        public Program
            (
                    string NewProgramCode ,         
    string NewProgramName ,         
    string NewLogoImagePath ,         
    int NewMainSystemID          
        )
        {
            // Direct field writes keep all four flags down on a freshly built Program.
            this.m_programCode = NewProgramCode ;         
            this.m_programName = NewProgramName ;         
            this.m_logoImagePath = NewLogoImagePath ;         
            this.m_mainSystemID = NewMainSystemID ;          
        }


        public override int PrimaryKey
        {
            get { return ProgramID; }
        }

        public override bool IsDirty
        {
            get
            {
                // Short-circuits on the first raised flag.
                return m_programCodeIsDirty|| m_programNameIsDirty|| m_logoImagePathIsDirty|| m_mainSystemIDIsDirty;            
            }
        }

        /// <summary>
        /// Static per class: all Program objects share it, separate from the trackers of the other
        /// model classes.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
        protected override ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        protected override void UnsetDirtyFlag()
        {
               // Afterwards IsDirty is false until a setter changes a value again.
               m_programCodeIsDirty = false;
    m_programNameIsDirty = false;
    m_logoImagePathIsDirty = false;
    m_mainSystemIDIsDirty = false;
        
        }       

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			Program localUpdatedObject = sender as Program;
			
			if (this == localUpdatedObject)
				return;	// we don't want to modify ourselves in this fashion.
			
    // Each field keeps its own edit: with ProgramName flagged and the rest clean, only ProgramName
    // keeps its local value and the other three take the sender's.
    if (!m_programCodeIsDirty)
    {
        m_programCode = localUpdatedObject.ProgramCode;
    }
    if (!m_programNameIsDirty)
    {
        m_programName = localUpdatedObject.ProgramName;
    }
    if (!m_logoImagePathIsDirty)
    {
        m_logoImagePath = localUpdatedObject.LogoImagePath;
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

        public static void SaveAll(List<Program> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<Program> GetAllPrograms()
        {
            List<Program> itemResults;
            lock (Repository.Locker)
            {
                // ToList inside the lock makes the whole read happen while Repository.Locker is
                // held.
                itemResults = Repository.Instance
                                .Table<Program>()
                                .Select(i => i).ToList();
            }

            return itemResults;
		}	
		
        public static Program GetProgramByProgramID(int ProgramID) {

            lock (Repository.Locker)
            {
                // ProgramID 5 gives "select * from tblProgram where pkProgramID = 5".
                string sql = string.Format("select * from tblProgram where pkProgramID = {0}", ProgramID);
                return GetFirstProgramBySQL(sql);
            }
		}
        public static List<Program> GetProgramsByProgramIDs(List<int> ProgramIDs)
        {
            // impairs performance but is safer, since null paramter results in fetching all rows in the table
            if (ProgramIDs == null || ProgramIDs.Count == 0) 
            {
                return new List<Program>();
            }


            // Reached only for non-empty lists; [2, 7] becomes "in (2,7)".
            string sql = string.Format("select * from tblProgram where pkProgramID in ({0})", string.Join(",", ProgramIDs.ToArray()));
            return GetProgramsBySQL(sql);
        }

        public static Dictionary<int, int> GetProgramIDToMainSystemIDMap()
        {
            // Column order decides the direction of the map; the method below swaps the two
            // columns.
            string sql = "SELECT pkProgramID, MainSystemID FROM tblProgram";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToProgramIDMap()
        {
            string sql = "SELECT MainSystemID, pkProgramID FROM tblProgram";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static List<Program> GetProgramsBySQL(String sql)
        {
            List<Program> itemResults;
            lock (Repository.Locker)
            {
                // Rows are mapped to Program by column name, so the SQL must return the table's
                // own column names.
                itemResults = Repository.Instance.Query<Program>(sql).ToList();
            }
            return itemResults;
        }

        public static Program GetFirstProgramBySQL(String sql) 
        {
            lock (Repository.Locker)
            {
                // GetProgramsBySQL locks Repository.Locker again; the nested lock succeeds because
                // this thread already holds it.
                List<Program> itemResults = GetProgramsBySQL(sql);
                if (itemResults == null || itemResults.Count == 0) return null;

                return itemResults[0];
            }
        }

        public static void DeleteProgramByProgramIDList(List<int> aProgramIDList)
        {
            // Example: [10, 11] gives "IN(10,11)".
            string sql = string.Format(@"DELETE FROM tblProgram WHERE pkProgramID IN({0})", string.Join(",", aProgramIDList));
            SQL.ExecuteNonQuery(sql);
        }
		
        public static Program GetProgramByMainSystemID(int TargetMainSystemID) {
            // MainSystemID 40 gives "... where MainSystemID = 40"; if several rows share it, only
            // the first returned is kept.
            string sql = "select * from tblProgram where MainSystemID = " + TargetMainSystemID.ToString();
            return GetFirstProgramBySQL(sql);
        }

    }
}
