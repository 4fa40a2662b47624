using SQLite;
using System.Collections.Generic;
using System;
using System.Linq;

namespace MelviTec.BusinessModel
{
	// To be a database model, you must inherit from DbModelBase and name the table in the Table attribute.
	[Table("tblSCORMLessonStatus")]
	public class SCORMLessonStatus : DbModelBase
	{
		// One object changer manager per model type, shared across all instances.
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		// Instance property to easily get property from any model class.
		protected override ModelChangeTracker ModelChangeManager
		{
			// One static tracker is shared by every SCORMLessonStatus instance.
			get
			{
				return m_objectChangeTracker;
			}
		}

		[PrimaryKey, AutoIncrement, Column("pkSCORMLessonStatusID")]
		public int SCORMLessonStatusID { get; set; }
		private string m_statusName;
		private bool m_statusNameIsDirty = false;
		public string StatusName
		{
			get
			{
				return m_statusName;
			}
			set
			{
				// The dirty flag is set only when the value actually changes.
				if (m_statusName != value)
				{
					m_statusName = value;
					m_statusNameIsDirty = true;
				}
   			}
		}

		public SCORMLessonStatus ()
		{
		}
		/// <summary>
		/// Sets the field directly so the new model starts clean.
		/// </summary>
		public SCORMLessonStatus(string NewStatusName)
		{
			m_statusName = NewStatusName;
		}

		public override int PrimaryKey
		{
			get
			{
				// Stays 0 until the row is inserted and sqlite-net fills in the auto-increment
				// key.
				return SCORMLessonStatusID;
			}
		}

		public override bool IsDirty
		{
			get
			{
				return m_statusNameIsDirty;
			}
		}
			
		protected override void UnsetDirtyFlag()
		{
			m_statusNameIsDirty = false;
		}

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			SCORMLessonStatus tSender = sender as SCORMLessonStatus;
			// Skip notifications this instance raised itself.
			if (this == tSender)
			{
				return;
			}

			// A status name edited locally and not yet saved is kept. Otherwise the sender's value
			// is copied without marking the field dirty.
			if (!m_statusNameIsDirty)
			{
				m_statusName = tSender.StatusName;
			}

		}
		
		// You can generally just call base.Save(), but override it if you want something fancy.  
		public override int Save()
		{
			return base.Save();
		}
		// Saves all models in the given list to the database.
		public static void SaveAll(List<SCORMLessonStatus> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		
		// Attempts to return all models.  
		public static List<SCORMLessonStatus> GetAllSCORMLessonStatuss()
		{
			lock (Repository.Locker)
			{
				// The table is read into a list inside the lock.
				return Enumerable.Select(Repository.Instance.Table<SCORMLessonStatus>(), i => i).ToList();
			} 
		}
		
		// Attempts to find an model by primary key
		public static SCORMLessonStatus GetSCORMLessonStatusBySCORMLessonStatusID(int SCORMLessonStatusID)
		{
			lock (Repository.Locker)
			{
				string sql = string.Format ("select * from tblSCORMLessonStatus where pkSCORMLessonStatusID = {0}", SCORMLessonStatusID);
				return GetFirstSCORMLessonStatusBySQL (sql);
			} 
		}
		
		// Returns a list of all models with the given primary keys.
		public static List<SCORMLessonStatus> GetSCORMLessonStatussBySCORMLessonStatusIDs(List<int> SCORMLessonStatusIDs)
		{
			// Null or empty input returns an empty list before any SQL is built.
			if (SCORMLessonStatusIDs == null || SCORMLessonStatusIDs.Count == 0)
			{
				return new List<SCORMLessonStatus>();
			}

			// For example, IDs [1, 4, 9] give "in (1,4,9)".
			string sql = string.Format ("select * from tblSCORMLessonStatus where pkSCORMLessonStatusID in ({0})", string.Join (",", SCORMLessonStatusIDs.ToArray ()));
			return GetSCORMLessonStatussBySQL(sql);
		}
		
		// This is the generic import method, it returns the models from the result of the passed in sql.
		public static List<SCORMLessonStatus> GetSCORMLessonStatussBySQL(string  sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<SCORMLessonStatus>(sql).ToList();
			} 
		}
		
		// This gets only the first model from the SQL query.
		public static SCORMLessonStatus GetFirstSCORMLessonStatusBySQL(string  sql)
		{
			// The lock is re-entrant, so the nested call to GetSCORMLessonStatussBySQL can take it
			// again.
			lock (Repository.Locker)
			{
				List<SCORMLessonStatus> modelList = GetSCORMLessonStatussBySQL (sql); 
				// Returns null when the query matches no row.
				if (modelList == null || modelList.Count == 0)
				{
					return null;
				}
			
				return modelList[0];
			}
		}
		
		// This deletes all records from tblSCORMLessonStatus that have primary keys in the passed in list.
		public static void DeleteSCORMLessonStatusBySCORMLessonStatusIDList(List<int> aSCORMLessonStatusIDList)
		{
			string sql = string.Format ("DELETE FROM tblSCORMLessonStatus WHERE pkSCORMLessonStatusID IN({0})", string.Join (",",aSCORMLessonStatusIDList));
			SQL.ExecuteNonQuery (sql);
		}
	}
	
}
