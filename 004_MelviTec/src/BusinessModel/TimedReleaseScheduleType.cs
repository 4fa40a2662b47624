using SQLite;
using System.Collections.Generic;
using System;
using System.Linq;

namespace MelviTec.BusinessModel
{
	// To be a database model, you must inherit from DbModelBase and name the table in the Table attribute.
	[Table("tblTimedReleaseScheduleType")]
	public class TimedReleaseScheduleType : DbModelBase
	{
		// One object changer manager per model type, shared across all instances.
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		// Instance property to easily get property from any model class.
		protected override ModelChangeTracker ModelChangeManager
		{
			// A single static tracker serves every TimedReleaseScheduleType instance.
			get
			{
				return m_objectChangeTracker;
			}
		}

		[PrimaryKey, AutoIncrement, Column("pkTimedReleaseScheduleTypeID")]
		public int TimedReleaseScheduleTypeID { get; set; }
		private string m_scheduleTypeName;
		private bool m_scheduleTypeNameIsDirty = false;
		public string ScheduleTypeName
		{
			get
			{
				return m_scheduleTypeName;
			}
			set
			{
				// The dirty flag is raised only when the value actually changes, so re-setting the
				// same name is not an edit.
				if (m_scheduleTypeName != value)
				{
					m_scheduleTypeName = value;
					m_scheduleTypeNameIsDirty = true;
				}
   			}
		}

		public TimedReleaseScheduleType ()
		{
		}
		/// <summary>
		/// Bypasses the setter, so a model built with a name does not count as dirty.
		/// </summary>
		public TimedReleaseScheduleType(string NewScheduleTypeName)
		{
			m_scheduleTypeName = NewScheduleTypeName;
		}

		public override int PrimaryKey
		{
			get
			{
				// Stays 0 before insert; sqlite-net assigns it afterwards.
				return TimedReleaseScheduleTypeID;
			}
		}

		public override bool IsDirty
		{
			get
			{
				return m_scheduleTypeNameIsDirty;
			}
		}
			
		protected override void UnsetDirtyFlag()
		{
			m_scheduleTypeNameIsDirty = false;
		}

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			TimedReleaseScheduleType tSender = sender as TimedReleaseScheduleType;
			// Changes raised by this same instance are ignored.
			if (this == tSender)
			{
				return;
			}

			// A pending local edit is never overwritten. A clean field takes the sender's value
			// and remains clean.
			if (!m_scheduleTypeNameIsDirty)
			{
				m_scheduleTypeName = tSender.ScheduleTypeName;
			}

		}
		
		// You can generally just call base.Save(), but override it if you want something fancy.  
		public override int Save()
		{
			return base.Save();
		}
		// Saves all models in the given list to the database.
		public static void SaveAll(List<TimedReleaseScheduleType> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		
		// Attempts to return all models.  
		public static List<TimedReleaseScheduleType> GetAllTimedReleaseScheduleTypes()
		{
			lock (Repository.Locker)
			{
				// All rows are read into a list before the lock is released.
				return Enumerable.Select(Repository.Instance.Table<TimedReleaseScheduleType>(), i => i).ToList();
			} 
		}
		
		// Attempts to find an model by primary key
		public static TimedReleaseScheduleType GetTimedReleaseScheduleTypeByTimedReleaseScheduleTypeID(int TimedReleaseScheduleTypeID)
		{
			lock (Repository.Locker)
			{
				string sql = string.Format ("select * from tblTimedReleaseScheduleType where pkTimedReleaseScheduleTypeID = {0}", TimedReleaseScheduleTypeID);
				return GetFirstTimedReleaseScheduleTypeBySQL (sql);
			} 
		}
		
		// Returns a list of all models with the given primary keys.
		public static List<TimedReleaseScheduleType> GetTimedReleaseScheduleTypesByTimedReleaseScheduleTypeIDs(List<int> TimedReleaseScheduleTypeIDs)
		{
			// Null or empty input returns an empty list and runs no SQL.
			if (TimedReleaseScheduleTypeIDs == null || TimedReleaseScheduleTypeIDs.Count == 0)
			{
				return new List<TimedReleaseScheduleType>();
			}

			// For example, IDs [10, 12] give "in (10,12)".
			string sql = string.Format ("select * from tblTimedReleaseScheduleType where pkTimedReleaseScheduleTypeID in ({0})", string.Join (",", TimedReleaseScheduleTypeIDs.ToArray ()));
			return GetTimedReleaseScheduleTypesBySQL(sql);
		}
		
		// This is the generic import method, it returns the models from the result of the passed in sql.
		public static List<TimedReleaseScheduleType> GetTimedReleaseScheduleTypesBySQL(string  sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<TimedReleaseScheduleType>(sql).ToList();
			} 
		}
		
		// This gets only the first model from the SQL query.
		public static TimedReleaseScheduleType GetFirstTimedReleaseScheduleTypeBySQL(string  sql)
		{
			// The re-entrant lock lets the nested query call acquire it again.
			lock (Repository.Locker)
			{
				List<TimedReleaseScheduleType> modelList = GetTimedReleaseScheduleTypesBySQL (sql); 
				// When nothing matches the key, the caller receives null.
				if (modelList == null || modelList.Count == 0)
				{
					return null;
				}
			
				return modelList[0];
			}
		}
		
		// This deletes all records from tblTimedReleaseScheduleType that have primary keys in the passed in list.
		public static void DeleteTimedReleaseScheduleTypeByTimedReleaseScheduleTypeIDList(List<int> aTimedReleaseScheduleTypeIDList)
		{
			string sql = string.Format ("DELETE FROM tblTimedReleaseScheduleType WHERE pkTimedReleaseScheduleTypeID IN({0})", string.Join (",",aTimedReleaseScheduleTypeIDList));
			SQL.ExecuteNonQuery (sql);
		}
	}
	
}
