/*
 * Maps rows of tblSCORMModule to objects with per-field dirty tracking and a ModelChangeTracker
 * shared by all instances, and adds lookups keyed by learning-activity asset.
 * UpdateDataFromJSONString fills an instance from a server JSON object, translating the server's
 * asset ID into the local one through a map the caller supplies and rewriting the package folder
 * path under the local asset folder. It only sets properties, so a Save call has to follow before
 * anything reaches the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using MelviTec;
using System.Text.RegularExpressions;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Properties without a Column attribute use their own names as column names, following
	/// sqlite-net's default.
	/// </summary>
	[Table("tblSCORMModule")]
	public class SCORMModule : DbModelBase
	{
		//Initialize the ObjectChangeTracker (which is shared among all instances of this object class)
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// Assigned by SQLite on insert; it has no dirty flag and is never written by the JSON
		/// update.
		/// </summary>
		[PrimaryKey]
		[AutoIncrement]
		[Column("pkSCORMModuleID")]
		public int SCORMModuleID { get; set; }

		/// <summary>
		/// Each field below pairs a value with a flag that its setter raises only when the value
		/// really changes.
		/// </summary>
		private int m_learningActivityAssetID;
		private bool m_learningActivityAssetIDIsDirty;
		[Column("fkLearningActivityAssetID")]
		public int LearningActivityAssetID
		{
			get { return m_learningActivityAssetID; }
			set
			{
				if (m_learningActivityAssetID != value)
				{
					m_learningActivityAssetID = value;
					m_learningActivityAssetIDIsDirty = true;
				}
			}
		}
				
		private string m_moduleTitle;
		private bool m_moduleTitleIsDirty;
		public string ModuleTitle
		{
			get { return m_moduleTitle; }
			set
			{
				if (m_moduleTitle != value)
				{
					m_moduleTitle = value;
					m_moduleTitleIsDirty = true;
				}
			}
		}
				
		private string m_relativePackageFolderPath;
		private bool m_relativePackageFolderPathIsDirty;
		public string RelativePackageFolderPath
		{
			get { return m_relativePackageFolderPath; }
			set
			{
				if (m_relativePackageFolderPath != value)
				{
					m_relativePackageFolderPath = value;
					m_relativePackageFolderPathIsDirty = true;
				}
			}
		}
				
		private bool m_isThinPackage;
		private bool m_isThinPackageIsDirty;
		public bool IsThinPackage
		{
			get { return m_isThinPackage; }
			set
			{
				if (m_isThinPackage != value)
				{
					m_isThinPackage = value;
					m_isThinPackageIsDirty = true;
				}
			}
		}
				
		private bool m_requiresExitButtonFromLMS;
		private bool m_requiresExitButtonFromLMSIsDirty;
		public bool RequiresExitButtonFromLMS
		{
			get { return m_requiresExitButtonFromLMS; }
			set
			{
				if (m_requiresExitButtonFromLMS != value)
				{
					m_requiresExitButtonFromLMS = value;
					m_requiresExitButtonFromLMSIsDirty = true;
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
		public SCORMModule()
		{
		}
		
		//Constructor that takes all of the object's fields as parameters. Id field is excluded because it is autoincrement and will be set by the DBMS on insert. Any date fields must be the last parameter fields.
		public SCORMModule(int NewLearningActivityAssetID, string NewModuleTitle, string NewRelativePackageFolderPath, bool NewIsThinPackage, bool NewRequiresExitButtonFromLMS, int NewMainSystemID)
		{
			// Bypasses the setters, so a module built with this constructor starts with IsDirty
			// false.
			m_learningActivityAssetID = NewLearningActivityAssetID;
			m_moduleTitle = NewModuleTitle;
			m_relativePackageFolderPath = NewRelativePackageFolderPath;
			m_isThinPackage = NewIsThinPackage;
			m_requiresExitButtonFromLMS = NewRequiresExitButtonFromLMS;
			m_mainSystemID = NewMainSystemID;
		}
	
		//Override PrimaryKey property
		public override int PrimaryKey
		{
			// Returns the auto-increment key, which is 0 until it is set.
			get { return SCORMModuleID; }
		}

		//Override IsDirty property
		public override bool IsDirty
		{
			get {
				// Six flags are ORed; the key has none, so a change to SCORMModuleID alone leaves
				// the module clean.
				return 
				m_learningActivityAssetIDIsDirty || 
				m_moduleTitleIsDirty || 
				m_relativePackageFolderPathIsDirty || 
				m_isThinPackageIsDirty || 
				m_requiresExitButtonFromLMSIsDirty || 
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
			// Clears all six flags without touching any value.
			m_learningActivityAssetIDIsDirty = false;
			m_moduleTitleIsDirty = false;
			m_relativePackageFolderPathIsDirty = false;
			m_isThinPackageIsDirty = false;
			m_requiresExitButtonFromLMSIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		//Override HandleObjectChanged
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			// A notification that carries this same instance is ignored, since there is nothing to
			// merge.
			SCORMModule tempModel = sender as SCORMModule;
			if (this == tempModel) return;

			// Copies the sender's value only into fields not edited locally, so a local edit to
			// ModuleTitle survives a notification that changes the asset ID.
			if (!m_learningActivityAssetIDIsDirty) m_learningActivityAssetID = tempModel.LearningActivityAssetID;
			if (!m_moduleTitleIsDirty) m_moduleTitle = tempModel.ModuleTitle;
			if (!m_relativePackageFolderPathIsDirty) m_relativePackageFolderPath = tempModel.RelativePackageFolderPath;
			if (!m_isThinPackageIsDirty) m_isThinPackage = tempModel.IsThinPackage;
			if (!m_requiresExitButtonFromLMSIsDirty) m_requiresExitButtonFromLMS = tempModel.RequiresExitButtonFromLMS;
			if (!m_mainSystemIDIsDirty) m_mainSystemID = tempModel.MainSystemID;
		}

		//Save object to the database
		public override int Save()
		{
			return base.Save();
		}
        
		//Save objects in the list to the database
		public static void SaveAll(List<SCORMModule> modelList)
		{
			// Passes the whole list to the base class in a single call.
			DbModelBase.SaveAll(modelList);
		}
        
		/**************************************STATIC METHODS*************************************/
		//Get all objects from the database
		public static List<SCORMModule> GetAllSCORMModules()
		{
			lock (Repository.Locker)
			{
				// Reads the full table under Repository.Locker; the identity Select only turns the
				// result into a List.
				return Repository.Instance.Table<SCORMModule>().Select(i => i).ToList();
			}
		}

		//Get object by its internal ID field value
		public static SCORMModule GetSCORMModuleBySCORMModuleID(int SCORMModuleID)
		{
			lock (Repository.Locker)
			{
				// Nested locking of Repository.Locker on the same thread is allowed because
				// Monitor locks are reentrant; the result is the first row or null.
				string sql = string.Format("select * from tblSCORMModule where pkSCORMModuleID = {0}", SCORMModuleID);
				return GetFirstSCORMModuleBySQL(sql);
			}
		}

		//Get object by its internal ID field value
		public static List<SCORMModule> GetSCORMModulesBySCORMModuleIDs(List<int> SCORMModuleIDs)
		{
			// Null or empty input returns an empty list without querying.
			if(SCORMModuleIDs == null || SCORMModuleIDs.Count == 0) return new List<SCORMModule>();

			// For IDs 2 and 5 the query ends in "in (2,5)".
			string sql = string.Format("select * from tblSCORMModule where pkSCORMModuleID in ({0})", string.Join(",", SCORMModuleIDs.ToArray()));

			return GetSCORMModulesBySQL(sql);
		}
	
		//Get a dictionary of the SCORMModuleID to the MainSystemID from model objects in the repository
		public static Dictionary<int, int> GetSCORMModuleIDToMainSystemIDMap()
		{
			// Local key in the first column, MainSystemID in the second.
			string sql = "SELECT pkSCORMModuleID, MainSystemID FROM tblSCORMModule";

			return SQL.ExecuteIntIntDictionary(sql);
		}

		//Get a dictionary of the MainSystemID to the SCORMModuleID from model objects in the repository
		public static Dictionary<int, int> GetMainSystemIDToSCORMModuleIDMap()
		{
			// Reverses the column order so MainSystemID comes first.
			string sql = "SELECT MainSystemID, pkSCORMModuleID FROM tblSCORMModule";

			return SQL.ExecuteIntIntDictionary(sql);
		}

		//Get objects using custom sql query
		public static List<SCORMModule> GetSCORMModulesBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				// sqlite-net matches result columns to mapped properties by name to build each
				// module.
				return Repository.Instance.Query<SCORMModule>(sql).ToList<SCORMModule>();
			}
		}
		
		//Get first object found with custom sql query
		public static SCORMModule GetFirstSCORMModuleBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				// Loads all matching rows and keeps the first, returning null when there are none.
				List<SCORMModule> modelList = GetSCORMModulesBySQL(sql);
				if (modelList == null || modelList.Count == 0) return null;
				return modelList[0];
			}
		}

		//SCORMModule By SCORMModuleID List
		public static void DeleteSCORMModuleBySCORMModuleIDList(List<int> aSCORMModuleIDList)
		{
			// IDs are comma-joined into the IN list, so 2 and 5 give "IN(2,5)"; this runs through
			// the SQL helper.
			string sql = string.Format("DELETE FROM tblSCORMModule WHERE pkSCORMModuleID IN({0})", string.Join(",", aSCORMModuleIDList));
			SQL.ExecuteNonQuery(sql);
		}
		
        /// <summary>
        /// Returns the modules of every asset that belongs to the given learning activity, reached
        /// through one join.
        /// </summary>
        public static List<SCORMModule> GetItemListByLearningActivityID(int aLearningActivityID)
        {
            // Only tblSCORMModule columns are selected, so only module properties get filled.
            string sql = string.Format("SELECT tblSCORMModule.* FROM tblSCORMModule INNER JOIN tblLearningActivityAsset\n" +
                "ON tblSCORMModule.fkLearningActivityAssetID = tblLearningActivityAsset.pkLearningActivityAssetID\n" +
                "WHERE tblLearningActivityAsset.fkLearningActivityID={0}", aLearningActivityID);

            return GetSCORMModulesBySQL(sql);

        }       

        public static SCORMModule GetScormModuleByLearningActivityAssetID(int aLearningActivityAssetID)
        {
            // Returns the first module row for that asset, or null when the asset has none.
            string sql = string.Format("SELECT * FROM tblSCORMModule WHERE fkLearningActivityAssetID={0}", aLearningActivityAssetID);

            return GetFirstSCORMModuleBySQL(sql);
        }

        public static List<SCORMModule> GetScormModulesByLearningActivityAssetIDList(List<int> aLearningActivityAssetIDList)
        {
            // The asset IDs are comma-joined into the IN list, so 4 and 9 give "IN(4,9)".
            string sql = "SELECT * FROM tblSCORMModule WHERE fkLearningActivityAssetID IN(" + string.Join(",",aLearningActivityAssetIDList) + ")";

            return GetSCORMModulesBySQL(sql);
        }

        public static Dictionary<int, int> GetLearningActivityAssetIDToSCORMModuleIDMap()
        {
            // Keys are asset IDs from the first selected column, and values are module IDs from
            // the second.
            string sql = "SELECT fkLearningActivityAssetID, pkSCORMModuleID FROM tblSCORMModule";

            return SQL.ExecuteIntIntDictionary(sql);

        }


        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToLearningActivityAssetIDMap)
        {
            // JObject.Parse throws on text that is not a JSON object, before any property is
            // changed.
            JObject serverSCORMPackageJSON = JObject.Parse(aJSONString);

            return UpdateDataFromJSONString(serverSCORMPackageJSON, aMainSystemIDToLearningActivityAssetIDMap);
        }

        public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToLearningActivityAssetIDMap)
        {
            JObject serverSCORMPackageJSON = aJSONObject;

            // The server's SCORMModuleID becomes MainSystemID; the local SCORMModuleID key is left
            // as it is.
            this.MainSystemID = serverSCORMPackageJSON.Value<int>("SCORMModuleID");

            // The server's asset ID is translated through the map; a server ID missing from it
            // makes the Dictionary indexer throw KeyNotFoundException after MainSystemID has
            // already been set.
            this.LearningActivityAssetID = aMainSystemIDToLearningActivityAssetIDMap[serverSCORMPackageJSON.Value<int>("LearningActivityAssetID")];
            this.ModuleTitle = serverSCORMPackageJSON.Value<string>("ModuleTitle");

            // The path from the server is kept only as input to the rewrite below.
            string oldRelativePackageFolderPath = serverSCORMPackageJSON.Value<string>("RelativePackageFolderPath");
            // Each run of forward or back slashes becomes one underscore, flattening the server
            // path into a single folder name: "courses//intro\v2" becomes "courses_intro_v2",
            // which is then combined with AppConfig.AssetFolderRelativePath.
            string newRelativePackageFolderPath = Path.Combine( AppConfig.AssetFolderRelativePath, Regex.Replace(oldRelativePackageFolderPath, "[\\/\\\\]+", "_"));
            this.RelativePackageFolderPath = newRelativePackageFolderPath;

            // Every assignment here goes through a setter, so only values that differ from the
            // current ones raise dirty flags.
            this.IsThinPackage = serverSCORMPackageJSON.Value<bool>("IsThinPackage");
            this.RequiresExitButtonFromLMS = serverSCORMPackageJSON.Value<bool>("RequiresExitButtonFromLMS");
            
             
            // The result is true on every path that completes; any failure above ends the method
            // with an exception instead.
            return true;
        }
	}//End SCORMModule Class
}
