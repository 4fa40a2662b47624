using SQLite;
using System.Collections.Generic;
using System;
using System.Linq;

namespace MelviTec.BusinessModel
{
	// To be a database model, you must inherit from DbModelBase and name the table in the Table attribute.
	[Table("tblSCORMTimeLimitAction")]
	public class SCORMTimeLimitAction : DbModelBase
	{
		// One object changer manager per model type, shared across all instances.
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		// Instance property to easily get property from any model class.
		protected override ModelChangeTracker ModelChangeManager
		{
			// All SCORMTimeLimitAction instances share this one static tracker.
			get
			{
				return m_objectChangeTracker;
			}
		}

		[PrimaryKey, AutoIncrement, Column("pkSCORMTimeLimitActionID")]
		public int SCORMTimeLimitActionID { get; set; }
		private string m_actionName;
		private bool m_actionNameIsDirty = false;
		public string ActionName
		{
			get
			{
				return m_actionName;
			}
			set
			{
				// Assigning an equal value leaves the dirty flag unchanged.
				if (m_actionName != value)
				{
					m_actionName = value;
					m_actionNameIsDirty = true;
				}
   			}
		}

		public SCORMTimeLimitAction ()
		{
		}
		/// <summary>
		/// Assigns the field directly, so IsDirty is false until a setter changes a value.
		/// </summary>
		public SCORMTimeLimitAction(string NewActionName)
		{
			m_actionName = NewActionName;
		}

		public override int PrimaryKey
		{
			get
			{
				// Stays 0 until the auto-increment key is assigned on insert.
				return SCORMTimeLimitActionID;
			}
		}

		public override bool IsDirty
		{
			get
			{
				return m_actionNameIsDirty;
			}
		}
			
		protected override void UnsetDirtyFlag()
		{
			m_actionNameIsDirty = false;
		}

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			SCORMTimeLimitAction tSender = sender as SCORMTimeLimitAction;
			// The notifying instance already holds the value, so there is nothing to copy.
			if (this == tSender)
			{
				return;
			}

			// Local unsaved changes take priority over the sender's value. The field is written
			// directly so it stays clean.
			if (!m_actionNameIsDirty)
			{
				m_actionName = tSender.ActionName;
			}

		}
		
		// You can generally just call base.Save(), but override it if you want something fancy.  
		public override int Save()
		{
			return base.Save();
		}
		// Saves all models in the given list to the database.
		public static void SaveAll(List<SCORMTimeLimitAction> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		
		// Attempts to return all models.  
		public static List<SCORMTimeLimitAction> GetAllSCORMTimeLimitActions()
		{
			lock (Repository.Locker)
			{
				// The list is built while the lock is held, so the table is not read outside it.
				return Enumerable.Select(Repository.Instance.Table<SCORMTimeLimitAction>(), i => i).ToList();
			} 
		}
		
		// Attempts to find an model by primary key
		public static SCORMTimeLimitAction GetSCORMTimeLimitActionBySCORMTimeLimitActionID(int SCORMTimeLimitActionID)
		{
			lock (Repository.Locker)
			{
				string sql = string.Format ("select * from tblSCORMTimeLimitAction where pkSCORMTimeLimitActionID = {0}", SCORMTimeLimitActionID);
				return GetFirstSCORMTimeLimitActionBySQL (sql);
			} 
		}
		
		// Returns a list of all models with the given primary keys.
		public static List<SCORMTimeLimitAction> GetSCORMTimeLimitActionsBySCORMTimeLimitActionIDs(List<int> SCORMTimeLimitActionIDs)
		{
			// Null or empty input returns an empty list with no database call.
			if (SCORMTimeLimitActionIDs == null || SCORMTimeLimitActionIDs.Count == 0)
			{
				return new List<SCORMTimeLimitAction>();
			}

			// For example, IDs [6, 8] give "in (6,8)".
			string sql = string.Format ("select * from tblSCORMTimeLimitAction where pkSCORMTimeLimitActionID in ({0})", string.Join (",", SCORMTimeLimitActionIDs.ToArray ()));
			return GetSCORMTimeLimitActionsBySQL(sql);
		}
		
		// This is the generic import method, it returns the models from the result of the passed in sql.
		public static List<SCORMTimeLimitAction> GetSCORMTimeLimitActionsBySQL(string  sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<SCORMTimeLimitAction>(sql).ToList();
			} 
		}
		
		// This gets only the first model from the SQL query.
		public static SCORMTimeLimitAction GetFirstSCORMTimeLimitActionBySQL(string  sql)
		{
			// Taking the re-entrant lock again inside the nested query is allowed.
			lock (Repository.Locker)
			{
				List<SCORMTimeLimitAction> modelList = GetSCORMTimeLimitActionsBySQL (sql); 
				// Null means no row matched; with several matches the first is returned.
				if (modelList == null || modelList.Count == 0)
				{
					return null;
				}
			
				return modelList[0];
			}
		}
		
		// This deletes all records from tblSCORMTimeLimitAction that have primary keys in the passed in list.
		public static void DeleteSCORMTimeLimitActionBySCORMTimeLimitActionIDList(List<int> aSCORMTimeLimitActionIDList)
		{
			string sql = string.Format ("DELETE FROM tblSCORMTimeLimitAction WHERE pkSCORMTimeLimitActionID IN({0})", string.Join (",",aSCORMTimeLimitActionIDList));
			SQL.ExecuteNonQuery (sql);
		}
	}
	
}
