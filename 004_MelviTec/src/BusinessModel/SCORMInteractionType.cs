using SQLite;
using System.Collections.Generic;
using System;
using System.Linq;

namespace MelviTec.BusinessModel
{
	// To be a database model, you must inherit from DbModelBase and name the table in the Table attribute.
	[Table("tblSCORMInteractionType")]
	public class SCORMInteractionType : DbModelBase
	{
		// One object changer manager per model type, shared across all instances.
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		// Instance property to easily get property from any model class.
		protected override ModelChangeTracker ModelChangeManager
		{
			// Every instance of this type returns the same static tracker, so changes are shared
			// across all SCORMInteractionType objects.
			get
			{
				return m_objectChangeTracker;
			}
		}

		[PrimaryKey, AutoIncrement, Column("pkSCORMInteractionTypeID")]
		public int SCORMInteractionTypeID { get; set; }
		private string m_interactionType;
		private bool m_interactionTypeIsDirty = false;
		public string InteractionType
		{
			get
			{
				return m_interactionType;
			}
			set
			{
				// Only a real change marks the field dirty; assigning the current value leaves
				// IsDirty false.
				if (m_interactionType != value)
				{
					m_interactionType = value;
					m_interactionTypeIsDirty = true;
				}
   			}
		}

		public SCORMInteractionType ()
		{
		}
		/// <summary>
		/// Writes the field directly, so a newly built model does not start out dirty.
		/// </summary>
		public SCORMInteractionType(string NewInteractionType)
		{
			m_interactionType = NewInteractionType;
		}

		public override int PrimaryKey
		{
			get
			{
				// Stays 0 until sqlite-net assigns the auto-increment key on insert.
				return SCORMInteractionTypeID;
			}
		}

		public override bool IsDirty
		{
			get
			{
				return m_interactionTypeIsDirty;
			}
		}
			
		protected override void UnsetDirtyFlag()
		{
			m_interactionTypeIsDirty = false;
		}

		/// <summary>
		/// Syncs this copy with another instance that reported a change.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			SCORMInteractionType tSender = sender as SCORMInteractionType;
			// The instance that raised the change already holds the new value.
			if (this == tSender)
			{
				return;
			}

			// Unsaved local edits win; only a clean field takes the sender's value. Writing the
			// field directly keeps it clean.
			if (!m_interactionTypeIsDirty)
			{
				m_interactionType = tSender.InteractionType;
			}

		}
		
		// You can generally just call base.Save(), but override it if you want something fancy.  
		public override int Save()
		{
			return base.Save();
		}
		// Saves all models in the given list to the database.
		public static void SaveAll(List<SCORMInteractionType> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		
		// Attempts to return all models.  
		public static List<SCORMInteractionType> GetAllSCORMInteractionTypes()
		{
			lock (Repository.Locker)
			{
				// The table query is read into a list while the lock is held, so no reading
				// happens after the lock is released.
				return Enumerable.Select(Repository.Instance.Table<SCORMInteractionType>(), i => i).ToList();
			} 
		}
		
		// Attempts to find an model by primary key
		public static SCORMInteractionType GetSCORMInteractionTypeBySCORMInteractionTypeID(int SCORMInteractionTypeID)
		{
			lock (Repository.Locker)
			{
				string sql = string.Format ("select * from tblSCORMInteractionType where pkSCORMInteractionTypeID = {0}", SCORMInteractionTypeID);
				return GetFirstSCORMInteractionTypeBySQL (sql);
			} 
		}
		
		// Returns a list of all models with the given primary keys.
		public static List<SCORMInteractionType> GetSCORMInteractionTypesBySCORMInteractionTypeIDs(List<int> SCORMInteractionTypeIDs)
		{
			// Null or empty input returns an empty list without touching the database.
			if (SCORMInteractionTypeIDs == null || SCORMInteractionTypeIDs.Count == 0)
			{
				return new List<SCORMInteractionType>();
			}

			// For example, IDs [3, 7] give "in (3,7)". A repeated ID still returns its row only
			// once.
			string sql = string.Format ("select * from tblSCORMInteractionType where pkSCORMInteractionTypeID in ({0})", string.Join (",", SCORMInteractionTypeIDs.ToArray ()));
			return GetSCORMInteractionTypesBySQL(sql);
		}
		
		// This is the generic import method, it returns the models from the result of the passed in sql.
		public static List<SCORMInteractionType> GetSCORMInteractionTypesBySQL(string  sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<SCORMInteractionType>(sql).ToList();
			} 
		}
		
		// This gets only the first model from the SQL query.
		public static SCORMInteractionType GetFirstSCORMInteractionTypeBySQL(string  sql)
		{
			// Monitor locks are re-entrant, so taking the lock again inside the nested query call
			// does not deadlock.
			lock (Repository.Locker)
			{
				List<SCORMInteractionType> modelList = GetSCORMInteractionTypesBySQL (sql); 
				// Returns null when no row matches.
				if (modelList == null || modelList.Count == 0)
				{
					return null;
				}
			
				return modelList[0];
			}
		}
		
		// This deletes all records from tblSCORMInteractionType that have primary keys in the passed in list.
		public static void DeleteSCORMInteractionTypeBySCORMInteractionTypeIDList(List<int> aSCORMInteractionTypeIDList)
		{
			string sql = string.Format ("DELETE FROM tblSCORMInteractionType WHERE pkSCORMInteractionTypeID IN({0})", string.Join (",",aSCORMInteractionTypeIDList));
			SQL.ExecuteNonQuery (sql);
		}
	}
	
}
