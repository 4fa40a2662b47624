using SQLite;
using System.Collections.Generic;
using System;
using System.Linq;

namespace MelviTec.BusinessModel
{
	// To be a database model, you must inherit from DbModelBase and name the table in the Table attribute.
	[Table("tblSCORMItemType")]
	public class SCORMItemType : DbModelBase
	{
		// One object changer manager per model type, shared across all instances.
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		// Instance property to easily get property from any model class.
		protected override ModelChangeTracker ModelChangeManager
		{
			// Every instance of this type returns the same static tracker.
			get
			{
				return m_objectChangeTracker;
			}
		}

		[PrimaryKey, AutoIncrement, Column("pkSCORMItemTypeID")]
		public int SCORMItemTypeID { get; set; }
		private string m_itemType;
		private bool m_itemTypeIsDirty = false;
		public string ItemType
		{
			get
			{
				return m_itemType;
			}
			set
			{
				// Only a real change sets the dirty flag, so assigning the same value does not
				// count as an edit.
				if (m_itemType != value)
				{
					m_itemType = value;
					m_itemTypeIsDirty = true;
				}
   			}
		}

		public SCORMItemType ()
		{
		}
		/// <summary>
		/// Assigns the field directly, so the new model is not dirty.
		/// </summary>
		public SCORMItemType(string NewItemType)
		{
			m_itemType = NewItemType;
		}

		public override int PrimaryKey
		{
			get
			{
				// Stays 0 until an insert assigns the auto-increment key.
				return SCORMItemTypeID;
			}
		}

		public override bool IsDirty
		{
			get
			{
				return m_itemTypeIsDirty;
			}
		}
			
		protected override void UnsetDirtyFlag()
		{
			m_itemTypeIsDirty = false;
		}

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			SCORMItemType tSender = sender as SCORMItemType;
			// Ignore notifications raised by this instance.
			if (this == tSender)
			{
				return;
			}

			// Take the sender's value only if this copy has no unsaved edit of its own.
			if (!m_itemTypeIsDirty)
			{
				m_itemType = tSender.ItemType;
			}

		}
		
		// You can generally just call base.Save(), but override it if you want something fancy.  
		public override int Save()
		{
			return base.Save();
		}
		// Saves all models in the given list to the database.
		public static void SaveAll(List<SCORMItemType> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		
		// Attempts to return all models.  
		public static List<SCORMItemType> GetAllSCORMItemTypes()
		{
			lock (Repository.Locker)
			{
				// The result list is filled while the lock is still held.
				return Enumerable.Select(Repository.Instance.Table<SCORMItemType>(), i => i).ToList();
			} 
		}
		
		// Attempts to find an model by primary key
		public static SCORMItemType GetSCORMItemTypeBySCORMItemTypeID(int SCORMItemTypeID)
		{
			lock (Repository.Locker)
			{
				string sql = string.Format ("select * from tblSCORMItemType where pkSCORMItemTypeID = {0}", SCORMItemTypeID);
				return GetFirstSCORMItemTypeBySQL (sql);
			} 
		}
		
		// Returns a list of all models with the given primary keys.
		public static List<SCORMItemType> GetSCORMItemTypesBySCORMItemTypeIDs(List<int> SCORMItemTypeIDs)
		{
			// Null or empty input returns an empty list and runs no query.
			if (SCORMItemTypeIDs == null || SCORMItemTypeIDs.Count == 0)
			{
				return new List<SCORMItemType>();
			}

			// For example, IDs [2, 5] give "in (2,5)".
			string sql = string.Format ("select * from tblSCORMItemType where pkSCORMItemTypeID in ({0})", string.Join (",", SCORMItemTypeIDs.ToArray ()));
			return GetSCORMItemTypesBySQL(sql);
		}
		
		// This is the generic import method, it returns the models from the result of the passed in sql.
		public static List<SCORMItemType> GetSCORMItemTypesBySQL(string  sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<SCORMItemType>(sql).ToList();
			} 
		}
		
		// This gets only the first model from the SQL query.
		public static SCORMItemType GetFirstSCORMItemTypeBySQL(string  sql)
		{
			// The lock is re-entrant, so the nested query call can take it again.
			lock (Repository.Locker)
			{
				List<SCORMItemType> modelList = GetSCORMItemTypesBySQL (sql); 
				// No matching row gives null, not an exception.
				if (modelList == null || modelList.Count == 0)
				{
					return null;
				}
			
				return modelList[0];
			}
		}
		
		// This deletes all records from tblSCORMItemType that have primary keys in the passed in list.
		public static void DeleteSCORMItemTypeBySCORMItemTypeIDList(List<int> aSCORMItemTypeIDList)
		{
			string sql = string.Format ("DELETE FROM tblSCORMItemType WHERE pkSCORMItemTypeID IN({0})", string.Join (",",aSCORMItemTypeIDList));
			SQL.ExecuteNonQuery (sql);
		}
	}
	
}
