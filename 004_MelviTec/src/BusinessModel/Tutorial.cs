using SQLite;
using System.Collections.Generic;
using System;
using System.Linq;

namespace MelviTec.BusinessModel
{
	// To be a database model, you must inherit from DbModelBase and name the table in the Table attribute.
	[Table("tblTutorial")]
	public class Tutorial : DbModelBase
	{
		// One object changer manager per model type, shared across all instances.
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		// Instance property to easily get property from any model class.
		protected override ModelChangeTracker ModelChangeManager
		{
			// Every Tutorial instance shares this one static tracker.
			get
			{
				return m_objectChangeTracker;
			}
		}

		[PrimaryKey, AutoIncrement, Column("pkTutorialID")]
		public int TutorialID { get; set; }
		private int m_tutorialCode;
		private bool m_tutorialCodeIsDirty = false;
		public int TutorialCode
		{
			get
			{
				return m_tutorialCode;
			}
			set
			{
				// Only a value that differs sets the code's dirty flag.
				if (m_tutorialCode != value)
				{
					m_tutorialCode = value;
					m_tutorialCodeIsDirty = true;
				}
   			}
		}
		private string m_description;
		private bool m_descriptionIsDirty = false;
		public string Description
		{
			get
			{
				return m_description;
			}
			set
			{
				// Only a description that differs sets its dirty flag.
				if (m_description != value)
				{
					m_description = value;
					m_descriptionIsDirty = true;
				}
   			}
		}

		public Tutorial ()
		{
		}
		/// <summary>
		/// Fields are written directly, so the new model starts with neither flag set.
		/// </summary>
		public Tutorial(int NewTutorialCode,string NewDescription)
		{
			m_tutorialCode = NewTutorialCode;
			m_description = NewDescription;
		}

		public override int PrimaryKey
		{
			get
			{
				// Stays 0 until the insert assigns the auto-increment key.
				return TutorialID;
			}
		}

		public override bool IsDirty
		{
			get
			{
				// A change to either field makes the whole model dirty.
				return m_tutorialCodeIsDirty || m_descriptionIsDirty;
			}
		}
			
		/// <summary>
		/// Both flags must be cleared together; otherwise IsDirty stays true.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_tutorialCodeIsDirty = false;
			m_descriptionIsDirty = false;
		}

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			Tutorial tSender = sender as Tutorial;
			if (this == tSender)
			{
				return;
			}

			// Each field is merged on its own. A locally edited code is kept while a clean
			// description is still refreshed, and the reverse also holds.
			if (!m_tutorialCodeIsDirty)
			{
				m_tutorialCode = tSender.TutorialCode;
			}
			if (!m_descriptionIsDirty)
			{
				m_description = tSender.Description;
			}

		}
		
		// You can generally just call base.Save(), but override it if you want something fancy.  
		public override int Save()
		{
			return base.Save();
		}
		// Saves all models in the given list to the database.
		public static void SaveAll(List<Tutorial> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		
		// Attempts to return all models.  
		public static List<Tutorial> GetAllTutorials()
		{
			lock (Repository.Locker)
			{
				// Rows are read into a list while the lock is held.
				return Enumerable.Select(Repository.Instance.Table<Tutorial>(), i => i).ToList();
			} 
		}
		
		// Attempts to find an model by primary key
		public static Tutorial GetTutorialByTutorialID(int TutorialID)
		{
			lock (Repository.Locker)
			{
				string sql = string.Format ("select * from tblTutorial where pkTutorialID = {0}", TutorialID);
				return GetFirstTutorialBySQL (sql);
			} 
		}
		
		// Returns a list of all models with the given primary keys.
		public static List<Tutorial> GetTutorialsByTutorialIDs(List<int> TutorialIDs)
		{
			// Null or empty input returns an empty list without a query.
			if (TutorialIDs == null || TutorialIDs.Count == 0)
			{
				return new List<Tutorial>();
			}

			// For example, IDs [3, 7] give "in (3,7)".
			string sql = string.Format ("select * from tblTutorial where pkTutorialID in ({0})", string.Join (",", TutorialIDs.ToArray ()));
			return GetTutorialsBySQL(sql);
		}
		
		// This is the generic import method, it returns the models from the result of the passed in sql.
		public static List<Tutorial> GetTutorialsBySQL(string  sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<Tutorial>(sql).ToList();
			} 
		}
		
		// This gets only the first model from the SQL query.
		public static Tutorial GetFirstTutorialBySQL(string  sql)
		{
			lock (Repository.Locker)
			{
				List<Tutorial> modelList = GetTutorialsBySQL (sql); 
				// Returns null when no row matches.
				if (modelList == null || modelList.Count == 0)
				{
					return null;
				}
			
				return modelList[0];
			}
		}
		
		// This deletes all records from tblTutorial that have primary keys in the passed in list.
		public static void DeleteTutorialByTutorialIDList(List<int> aTutorialIDList)
		{
			string sql = string.Format ("DELETE FROM tblTutorial WHERE pkTutorialID IN({0})", string.Join (",",aTutorialIDList));
			SQL.ExecuteNonQuery (sql);
		}
		/// <summary>
		/// Looks up by the TutorialCode column, not the key. If several rows share a code, the
		/// first row returned is used, and null is returned when there is none.
		/// </summary>
		public static Tutorial GetTutorialByTutorialCode(int TargetTutorialCode)
		{
			string sqlSelect = "select * from tblTutorial where TutorialCode = " + TargetTutorialCode.ToString ();
			return GetFirstTutorialBySQL (sqlSelect);
		}
	}
	
}
