/*
 * Maps rows of tblSCORMItem to objects through sqlite-net attributes, records which fields were
 * changed locally, and offers static queries that read, delete and map those rows. Each setter
 * raises a per-field dirty flag only when the value actually changes; IsDirty ORs those flags and
 * UnsetDirtyFlag clears them. One ModelChangeTracker is shared by every SCORMItem, and
 * HandleObjectChanged copies another instance's values into this one for each field that is not
 * dirty, so local edits are kept. Typed reads all pass through GetSCORMItemsBySQL under
 * Repository.Locker, while deletes and ID maps go through the SQL helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using MelviTec;
using Newtonsoft.Json.Linq;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Properties without a Column attribute map to a column of the same name, following
	/// sqlite-net's default, while the fk-prefixed names are given explicitly.
	/// </summary>
	[Table("tblSCORMItem")]
	public class SCORMItem : DbModelBase
	{
		//Initialize the ObjectChangeTracker (which is shared among all instances of this object class)
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// SQLite assigns the key on insert, and it has no dirty flag, so changing SCORMItemID
		/// never makes IsDirty true.
		/// </summary>
		[PrimaryKey]
		[AutoIncrement]
		[Column("pkSCORMItemID")]
		public int SCORMItemID { get; set; }

		/// <summary>
		/// Every persisted field below uses the same pattern: a backing field, a bool that records
		/// a local change, and a property whose setter writes both only when the new value differs.
		/// </summary>
		private int m_sCORMItemTypeID;
		private bool m_sCORMItemTypeIDIsDirty;
		[Column("fkSCORMItemTypeID")]
		public int SCORMItemTypeID
		{
			get { return m_sCORMItemTypeID; }
			set
			{
				// Assigning the current value again does nothing, so rebinding identical data
				// leaves the record clean.
				if (m_sCORMItemTypeID != value)
				{
					m_sCORMItemTypeID = value;
					m_sCORMItemTypeIDIsDirty = true;
				}
			}
		}
				
		private int m_sCORMModuleID;
		private bool m_sCORMModuleIDIsDirty;
		[Column("fkSCORMModuleID")]
		public int SCORMModuleID
		{
			get { return m_sCORMModuleID; }
			set
			{
				if (m_sCORMModuleID != value)
				{
					m_sCORMModuleID = value;
					m_sCORMModuleIDIsDirty = true;
				}
			}
		}
				
		private int? m_parentItemID;
		private bool m_parentItemIDIsDirty;
		[Column("fkParentItemID")]
		public int? ParentItemID
		{
			get { return m_parentItemID; }
			set
			{
				// Lifted comparison on int?: null to null counts as equal and stays clean, while
				// null to 5 or 5 to null marks the field dirty.
				if (m_parentItemID != value)
				{
					m_parentItemID = value;
					m_parentItemIDIsDirty = true;
				}
			}
		}
				
		private string m_itemIdentifier;
		private bool m_itemIdentifierIsDirty;
		public string ItemIdentifier
		{
			get { return m_itemIdentifier; }
			set
			{
				// String inequality compares content, not references, so an equal string from
				// another source does not mark the field dirty.
				if (m_itemIdentifier != value)
				{
					m_itemIdentifier = value;
					m_itemIdentifierIsDirty = true;
				}
			}
		}
				
		private string m_itemTitle;
		private bool m_itemTitleIsDirty;
		public string ItemTitle
		{
			get { return m_itemTitle; }
			set
			{
				if (m_itemTitle != value)
				{
					m_itemTitle = value;
					m_itemTitleIsDirty = true;
				}
			}
		}
				
		private int m_displayOrder;
		private bool m_displayOrderIsDirty;
		public int DisplayOrder
		{
			get { return m_displayOrder; }
			set
			{
				if (m_displayOrder != value)
				{
					m_displayOrder = value;
					m_displayOrderIsDirty = true;
				}
			}
		}
				
		private string m_relativeFilePath;
		private bool m_relativeFilePathIsDirty;
		public string RelativeFilePath
		{
			get { return m_relativeFilePath; }
			set
			{
				if (m_relativeFilePath != value)
				{
					m_relativeFilePath = value;
					m_relativeFilePathIsDirty = true;
				}
			}
		}
				
		private double? m_masteryScore;
		private bool m_masteryScoreIsDirty;
		public double? MasteryScore
		{
			get { return m_masteryScore; }
			set
			{
				// Nullable double comparison: NaN compares unequal even to NaN, so assigning NaN
				// marks the field dirty every time.
				if (m_masteryScore != value)
				{
					m_masteryScore = value;
					m_masteryScoreIsDirty = true;
				}
			}
		}
				
		private double? m_maxTimeAllowedInSeconds;
		private bool m_maxTimeAllowedInSecondsIsDirty;
		public double? MaxTimeAllowedInSeconds
		{
			get { return m_maxTimeAllowedInSeconds; }
			set
			{
				if (m_maxTimeAllowedInSeconds != value)
				{
					m_maxTimeAllowedInSeconds = value;
					m_maxTimeAllowedInSecondsIsDirty = true;
				}
			}
		}
				
		private int? m_sCORMTimeLimitActionID;
		private bool m_sCORMTimeLimitActionIDIsDirty;
		[Column("fkSCORMTimeLimitActionID")]
		public int? SCORMTimeLimitActionID
		{
			get { return m_sCORMTimeLimitActionID; }
			set
			{
				if (m_sCORMTimeLimitActionID != value)
				{
					m_sCORMTimeLimitActionID = value;
					m_sCORMTimeLimitActionIDIsDirty = true;
				}
			}
		}
				
		private string m_prerequisiteFormula;
		private bool m_prerequisiteFormulaIsDirty;
		public string PrerequisiteFormula
		{
			get { return m_prerequisiteFormula; }
			set
			{
				if (m_prerequisiteFormula != value)
				{
					m_prerequisiteFormula = value;
					m_prerequisiteFormulaIsDirty = true;
				}
			}
		}
				
		private bool m_isVisible;
		private bool m_isVisibleIsDirty;
		public bool IsVisible
		{
			get { return m_isVisible; }
			set
			{
				if (m_isVisible != value)
				{
					m_isVisible = value;
					m_isVisibleIsDirty = true;
				}
			}
		}
				
		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty;
		public int MainSystemID
		{
			get { return m_mainSystemID; }
			set
			{
				if (m_mainSystemID != value)
				{
					m_mainSystemID = value;
					m_mainSystemIDIsDirty = true;
				}
			}
		}
				
		
		//Default constructor
		public SCORMItem()
		{
		}
		
		//Constructor that takes all of the object's fields as parameters. Id field is excluded because it is autoincrement and will be set by the DBMS on insert. Any date fields must be the last parameter fields.
		public SCORMItem(int NewSCORMItemTypeID, int NewSCORMModuleID, int? NewParentItemID, string NewItemIdentifier, string NewItemTitle, int NewDisplayOrder, string NewRelativeFilePath, double? NewMasteryScore, double? NewMaxTimeAllowedInSeconds, int? NewSCORMTimeLimitActionID, string NewPrerequisiteFormula, bool NewIsVisible, int NewMainSystemID)
		{
			// Writes the backing fields directly and bypasses the setters, so an object built here
			// reports IsDirty as false until a property is changed.
			m_sCORMItemTypeID = NewSCORMItemTypeID;
			m_sCORMModuleID = NewSCORMModuleID;
			m_parentItemID = NewParentItemID;
			m_itemIdentifier = NewItemIdentifier;
			m_itemTitle = NewItemTitle;
			m_displayOrder = NewDisplayOrder;
			m_relativeFilePath = NewRelativeFilePath;
			m_masteryScore = NewMasteryScore;
			m_maxTimeAllowedInSeconds = NewMaxTimeAllowedInSeconds;
			m_sCORMTimeLimitActionID = NewSCORMTimeLimitActionID;
			m_prerequisiteFormula = NewPrerequisiteFormula;
			m_isVisible = NewIsVisible;
			m_mainSystemID = NewMainSystemID;
		}
	
		//Override PrimaryKey property
		public override int PrimaryKey
		{
			// Exposes the auto-increment key, which stays 0 on an object until it is set.
			get { return SCORMItemID; }
		}

		//Override IsDirty property
		public override bool IsDirty
		{
			get {
				// True once any one of the thirteen tracked fields has been changed through its
				// setter since the last UnsetDirtyFlag call.
				return 
				m_sCORMItemTypeIDIsDirty || 
				m_sCORMModuleIDIsDirty || 
				m_parentItemIDIsDirty || 
				m_itemIdentifierIsDirty || 
				m_itemTitleIsDirty || 
				m_displayOrderIsDirty || 
				m_relativeFilePathIsDirty || 
				m_masteryScoreIsDirty || 
				m_maxTimeAllowedInSecondsIsDirty || 
				m_sCORMTimeLimitActionIDIsDirty || 
				m_prerequisiteFormulaIsDirty || 
				m_isVisibleIsDirty || 
				m_mainSystemIDIsDirty;
			}
		}

		/* Override ModelChangeManager Property */
		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker;	}
		}

		//Override UnsetDirtyFlag
		protected override void UnsetDirtyFlag()
		{
			// Clears every per-field flag so later change notifications may overwrite all fields
			// again; the values themselves are kept.
			m_sCORMItemTypeIDIsDirty = false;
			m_sCORMModuleIDIsDirty = false;
			m_parentItemIDIsDirty = false;
			m_itemIdentifierIsDirty = false;
			m_itemTitleIsDirty = false;
			m_displayOrderIsDirty = false;
			m_relativeFilePathIsDirty = false;
			m_masteryScoreIsDirty = false;
			m_maxTimeAllowedInSecondsIsDirty = false;
			m_sCORMTimeLimitActionIDIsDirty = false;
			m_prerequisiteFormulaIsDirty = false;
			m_isVisibleIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		//Override HandleObjectChanged
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			// The sender is cast to SCORMItem; when it is this same instance there is nothing to
			// merge, so the handler returns.
			SCORMItem tempModel = sender as SCORMItem;
			if (this == tempModel) return;

			// Only fields without a local change take the sender's value: if ItemTitle was edited
			// here but DisplayOrder was not, a notification updates DisplayOrder and keeps the
			// local title.
			if (!m_sCORMItemTypeIDIsDirty) m_sCORMItemTypeID = tempModel.SCORMItemTypeID;
			if (!m_sCORMModuleIDIsDirty) m_sCORMModuleID = tempModel.SCORMModuleID;
			if (!m_parentItemIDIsDirty) m_parentItemID = tempModel.ParentItemID;
			if (!m_itemIdentifierIsDirty) m_itemIdentifier = tempModel.ItemIdentifier;
			if (!m_itemTitleIsDirty) m_itemTitle = tempModel.ItemTitle;
			if (!m_displayOrderIsDirty) m_displayOrder = tempModel.DisplayOrder;
			if (!m_relativeFilePathIsDirty) m_relativeFilePath = tempModel.RelativeFilePath;
			if (!m_masteryScoreIsDirty) m_masteryScore = tempModel.MasteryScore;
			if (!m_maxTimeAllowedInSecondsIsDirty) m_maxTimeAllowedInSeconds = tempModel.MaxTimeAllowedInSeconds;
			if (!m_sCORMTimeLimitActionIDIsDirty) m_sCORMTimeLimitActionID = tempModel.SCORMTimeLimitActionID;
			if (!m_prerequisiteFormulaIsDirty) m_prerequisiteFormula = tempModel.PrerequisiteFormula;
			if (!m_isVisibleIsDirty) m_isVisible = tempModel.IsVisible;
			if (!m_mainSystemIDIsDirty) m_mainSystemID = tempModel.MainSystemID;
		}

		//Save object to the database
		public override int Save()
		{
			return base.Save();
		}
        
		//Save objects in the list to the database
		public static void SaveAll(List<SCORMItem> modelList)
		{
			// Hands the whole list to the base class in one call instead of saving each item
			// separately.
			DbModelBase.SaveAll(modelList);
		}
        
		/**************************************STATIC METHODS*************************************/
		//Get all objects from the database
		public static List<SCORMItem> GetAllSCORMItems()
		{
			lock (Repository.Locker)
			{
				// Reads the full table while holding Repository.Locker; the identity Select only
				// turns the query into a List.
				return Repository.Instance.Table<SCORMItem>().Select(i => i).ToList();
			}
		}

		//Get object by its internal ID field value
		public static SCORMItem GetSCORMItemBySCORMItemID(int SCORMItemID)
		{
			lock (Repository.Locker)
			{
				// The int is formatted straight into the SQL text. Monitor locks are reentrant, so
				// taking Repository.Locker here and again inside GetFirstSCORMItemBySQL on the
				// same thread does not block.
				string sql = string.Format("select * from tblSCORMItem where pkSCORMItemID = {0}", SCORMItemID);
				return GetFirstSCORMItemBySQL(sql);
			}
		}

		//Get object by its internal ID field value
		public static List<SCORMItem> GetSCORMItemsBySCORMItemIDs(List<int> SCORMItemIDs)
		{
			// A null or empty list returns an empty result at once, so no query is sent.
			if(SCORMItemIDs == null || SCORMItemIDs.Count == 0) return new List<SCORMItem>();

			// For IDs 3 and 7 the query ends in "in (3,7)"; locking is left to GetSCORMItemsBySQL.
			string sql = string.Format("select * from tblSCORMItem where pkSCORMItemID in ({0})", string.Join(",", SCORMItemIDs.ToArray()));

			return GetSCORMItemsBySQL(sql);
		}
	
		//Get a dictionary of the SCORMItemID to the MainSystemID from model objects in the repository
		public static Dictionary<int, int> GetSCORMItemIDToMainSystemIDMap()
		{
			// Selects the local key first and MainSystemID second, the column order that
			// SQL.ExecuteIntIntDictionary receives.
			string sql = "SELECT pkSCORMItemID, MainSystemID FROM tblSCORMItem";

			return SQL.ExecuteIntIntDictionary(sql);
		}

		//Get a dictionary of the MainSystemID to the SCORMItemID from model objects in the repository
		public static Dictionary<int, int> GetMainSystemIDToSCORMItemIDMap()
		{
			// Same two columns in reverse order, so MainSystemID is read first here.
			string sql = "SELECT MainSystemID, pkSCORMItemID FROM tblSCORMItem";

			return SQL.ExecuteIntIntDictionary(sql);
		}

		//Get objects using custom sql query
		public static List<SCORMItem> GetSCORMItemsBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				// Every typed query passes through here; sqlite-net fills each object by matching
				// result column names to mapped properties.
				return Repository.Instance.Query<SCORMItem>(sql).ToList<SCORMItem>();
			}
		}
		
		//Get first object found with custom sql query
		public static SCORMItem GetFirstSCORMItemBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				// Loads every matching row and keeps the first; the query is not limited to one
				// row, so which row comes first depends on the SQL passed in.
				List<SCORMItem> modelList = GetSCORMItemsBySQL(sql);
				// An empty result yields null instead of throwing.
				if (modelList == null || modelList.Count == 0) return null;
				return modelList[0];
			}
		}

		//SCORMItem By SCORMItemID List
		public static void DeleteSCORMItemBySCORMItemIDList(List<int> aSCORMItemIDList)
		{
			// The IDs are joined with commas into the IN list, so 3 and 7 give "IN(3,7)"; this
			// statement runs through the SQL helper and does not take Repository.Locker here.
			string sql = string.Format("DELETE FROM tblSCORMItem WHERE pkSCORMItemID IN({0})", string.Join(",", aSCORMItemIDList));
			SQL.ExecuteNonQuery(sql);
		}
		
		//Gets all the SCORMItem objects from the database where the field value = the parameter value.
		public static List<SCORMItem> GetSCORMItemsBySCORMTimeLimitActionID(int SCORMTimeLimitActionID)
		{
			// The int is concatenated into the WHERE clause; rows whose fkSCORMTimeLimitActionID
			// is NULL never match an equality test.
			string sql = "select * from tblSCORMItem where fkSCORMTimeLimitActionID = " + SCORMTimeLimitActionID;
			return GetSCORMItemsBySQL(sql);
		}
		
		//Gets all the SCORMItem objects from the database where the field value = the parameter value.
		public static List<SCORMItem> GetSCORMItemsBySCORMModuleID(int SCORMModuleID)
		{
			// Returns every item of one module, in whatever order the database yields them.
			string sql = "select * from tblSCORMItem where fkSCORMModuleID = " + SCORMModuleID;
			return GetSCORMItemsBySQL(sql);
		}
		
		//Gets all the SCORMItem objects from the database where the field value = the parameter value.
		public static List<SCORMItem> GetSCORMItemsBySCORMItemTypeID(int SCORMItemTypeID)
		{
			string sql = "select * from tblSCORMItem where fkSCORMItemTypeID = " + SCORMItemTypeID;
			return GetSCORMItemsBySQL(sql);
		}
		
        /// <summary>
        /// Follows item to module to learning-activity asset, returning the items of every module
        /// attached to any asset of the given learning activity.
        /// </summary>
        public static List<SCORMItem> GetItemListByLearningActivityID(int aLearningActivityID)
        {
            // Only tblSCORMItem columns are selected, so the joined tables' columns never reach
            // the mapped objects; the newline characters only lay out the SQL text.
            string sql = string.Format("SELECT  tblSCORMItem.* FROM tblSCORMItem INNER JOIN  tblSCORMModule\n" +
                "ON tblSCORMItem.fkSCORMModuleID =  tblSCORMModule.pkSCORMModuleID INNER JOIN tblLearningActivityAsset\n" +
                "ON tblSCORMModule.fkLearningActivityAssetID = tblLearningActivityAsset.pkLearningActivityAssetID\n" +
                "WHERE tblLearningActivityAsset.fkLearningActivityID={0}", aLearningActivityID);


            
            return GetSCORMItemsBySQL(sql);
        }        
        
	}//End SCORMItem Class
}
