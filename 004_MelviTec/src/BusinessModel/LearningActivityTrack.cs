/*
 * Maps rows of tblLearningActivityTrack to objects through the SQLite attributes and tracks which
 * of the four editable fields have changed since the flags were last cleared. Each setter raises
 * its own flag only when the new value differs, IsDirty ORs the flags, and UnsetDirtyFlag lowers
 * them together. HandleObjectChanged copies values from another instance into fields this one has
 * not edited, so local edits survive. The static query methods build SQL from integer IDs and run
 * reads while holding Repository.Locker; single-row lookups go through
 * GetFirstLearningActivityTrackBySQL, which returns null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
    [Table("tblLearningActivityTrack")]
    public class LearningActivityTrack: DbModelBase
    {
        /// <summary>
        /// The key has no dirty flag, so changing it alone leaves IsDirty false.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkLearningActivityTrackID")]
        public int LearningActivityTrackID { get; set; }
        string m_trackName;
        bool   m_trackNameIsDirty;
        public string TrackName
        {
            get { return this.m_trackName; }   
            set
            {
                // Setting the same text again, e.g. "Intro" to "Intro", leaves the flag clear;
                // string != compares contents, and null versus any text counts as a change.
                if (m_trackName != value) 
                { 
                    m_trackName = value;
                    m_trackNameIsDirty = true;
                }
            }
        }
        
        bool m_isPublished;
        bool m_isPublishedIsDirty;
        public bool IsPublished
        {
            get { return this.m_isPublished; }   
            set
            {
                if (m_isPublished != value) 
                { 
                    m_isPublished = value;
                    m_isPublishedIsDirty = true;
                }
            }
        }
        
        int m_displayOrder;
        bool m_displayOrderIsDirty;
        public int DisplayOrder
        {
            get { return this.m_displayOrder; }   
            set
            {
                if (m_displayOrder != value) 
                { 
                    m_displayOrder = value;
                    m_displayOrderIsDirty = true;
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
        /// Parameterless constructor required by the SQLite library's generic reads
        /// (Table&lt;T&gt;, Query&lt;T&gt;), which create instances before filling them.
        /// </summary>
        public LearningActivityTrack()
        {
        }

        public LearningActivityTrack
            (
                    string NewTrackName ,         
    bool NewIsPublished ,         
    int NewDisplayOrder ,         
    int NewMainSystemID          
        )
        {
            // Assigns the fields directly instead of through the setters, so a newly built object
            // starts with IsDirty false.
            this.m_trackName = NewTrackName ;         
            this.m_isPublished = NewIsPublished ;         
            this.m_displayOrder = NewDisplayOrder ;         
            this.m_mainSystemID = NewMainSystemID ;          
        }


        public override int PrimaryKey
        {
            get { return LearningActivityTrackID; }
        }

        public override bool IsDirty
        {
            get
            {
                // True as soon as any one field has been changed through its setter.
                return m_trackNameIsDirty|| m_isPublishedIsDirty|| m_displayOrderIsDirty|| m_mainSystemIDIsDirty;            
            }
        }

        /// <summary>
        /// Static, so every LearningActivityTrack instance shares this one tracker.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
        protected override ModelChangeTracker ModelChangeManager
        {
            get { return m_objectChangeTracker; }
        }

        /// <summary>
        /// Lowers all four flags together; a new tracked field needs its flag cleared here as well
        /// as checked in IsDirty and HandleObjectChanged.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
               m_trackNameIsDirty = false;
    m_isPublishedIsDirty = false;
    m_displayOrderIsDirty = false;
    m_mainSystemIDIsDirty = false;
        
        }       

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			LearningActivityTrack localUpdatedObject = sender as LearningActivityTrack;
			
			if (this == localUpdatedObject)
				return;	// we don't want to modify ourselves in this fashion.
			
    // Writes to the fields, not the setters, so copied values mark nothing dirty. Example: if this
    // object has TrackName edited to "A" and the sender holds "B" with DisplayOrder 3, TrackName
    // stays "A" while DisplayOrder becomes 3.
    if (!m_trackNameIsDirty)
    {
        m_trackName = localUpdatedObject.TrackName;
    }
    if (!m_isPublishedIsDirty)
    {
        m_isPublished = localUpdatedObject.IsPublished;
    }
    if (!m_displayOrderIsDirty)
    {
        m_displayOrder = localUpdatedObject.DisplayOrder;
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

        public static void SaveAll(List<LearningActivityTrack> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<LearningActivityTrack> GetAllLearningActivityTracks()
        {
            List<LearningActivityTrack> itemResults;
            lock (Repository.Locker)
            {
                // ToList runs the query while the lock is still held; Select(i => i) leaves the
                // rows unchanged.
                itemResults = Repository.Instance
                                .Table<LearningActivityTrack>()
                                .Select(i => i).ToList();
            }

            return itemResults;
		}	
		
        public static LearningActivityTrack GetLearningActivityTrackByLearningActivityTrackID(int LearningActivityTrackID) {

            lock (Repository.Locker)
            {
                // Example: ID 12 yields "... where pkLearningActivityTrackID = 12";
                // GetFirstLearningActivityTrackBySQL takes the same lock again, which C# allows on
                // the same thread.
                string sql = string.Format("select * from tblLearningActivityTrack where pkLearningActivityTrackID = {0}", LearningActivityTrackID);
                return GetFirstLearningActivityTrackBySQL(sql);
            }
		}
        
        public static List<LearningActivityTrack> GetLearningActivityTracksByLearningActivityTrackIDs(List<int> LearningActivityTrackIDs)
        {
            // impairs performance but is safer, since null paramter results in fetching all rows in the table
            if (LearningActivityTrackIDs == null || LearningActivityTrackIDs.Count == 0) 
            {
                return new List<LearningActivityTrack>();
            }


            // IDs [3, 5, 3] become "in (3,5,3)"; the repeated 3 still returns that row once.
            string sql = string.Format("select * from tblLearningActivityTrack where pkLearningActivityTrackID in ({0})", string.Join(",", LearningActivityTrackIDs.ToArray()));
            return GetLearningActivityTracksBySQL(sql);
        }

        public static Dictionary<int, int> GetLearningActivityTrackIDToMainSystemIDMap()
        {
            // Both map methods read the same two columns and differ only in their order;
            // MainSystemID has no Column attribute, so its column carries the property name.
            string sql = "SELECT pkLearningActivityTrackID, MainSystemID FROM tblLearningActivityTrack";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToLearningActivityTrackIDMap()
        {
            string sql = "SELECT MainSystemID, pkLearningActivityTrackID FROM tblLearningActivityTrack";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static List<LearningActivityTrack> GetLearningActivityTracksBySQL(String sql)
        {
            List<LearningActivityTrack> itemResults;
            lock (Repository.Locker)
            {
                // The query's column names must match the mapped names (pkLearningActivityTrackID
                // for the key, property names otherwise) for values to land in the properties.
                itemResults = Repository.Instance.Query<LearningActivityTrack>(sql).ToList();
            }
            return itemResults;
        }

        public static LearningActivityTrack GetFirstLearningActivityTrackBySQL(String sql) 
        {
            lock (Repository.Locker)
            {
                // All matching rows are loaded and only the first is kept, in whatever order the
                // SQL returns them.
                List<LearningActivityTrack> itemResults = GetLearningActivityTracksBySQL(sql);
                if (itemResults == null || itemResults.Count == 0) return null;

                return itemResults[0];
            }
        }

        public static void DeleteLearningActivityTrackByLearningActivityTrackIDList(List<int> aLearningActivityTrackIDList)
        {
            // The list is joined as given, e.g. [4, 9] gives "IN(4,9)".
            string sql = string.Format(@"DELETE FROM tblLearningActivityTrack WHERE pkLearningActivityTrackID IN({0})", string.Join(",", aLearningActivityTrackIDList));
            SQL.ExecuteNonQuery(sql);
        }
    }
}
