/*
 * Maps rows of tblEvalQuestionMatrixItemY to objects through sqlite-net and tracks unsaved edits
 * field by field. Each setter raises its own flag only when the value really changes. IsDirty ORs
 * the flags, UnsetDirtyFlag clears them, and HandleObjectChanged copies another instance's values
 * into only the fields this one has not edited. All instances share one static change tracker,
 * which DbModelBase reaches through ModelChangeManager. Static helpers build SQL from integer IDs
 * and run it under Repository.Locker, and the JSON import turns main-system question IDs into
 * local ones through a map the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MelviTec.BusinessModel {
	[Table("tblEvalQuestionMatrixItemY")]
	public class EvalQuestionMatrixItemY:DbModelBase
	{
		/// <summary>
		/// Static, so every instance of this type shares this single tracker; the base class
		/// reaches it only through ModelChangeManager.
		/// </summary>
		private static DbModelBase.ModelChangeTracker m_objectChangeTracker =  new DbModelBase.ModelChangeTracker();
		
		#region Constructors
		
		public EvalQuestionMatrixItemY() 
		{
		}
		
		/// <summary>
		/// Writes the backing fields directly, so a new object starts with IsDirty false even
		/// though every field holds a value.
		/// </summary>
		public EvalQuestionMatrixItemY(int NewEvaluationQuestionID, string NewItemText, int NewSequence, bool NewDoAllowMultipleSelection, int NewMainSystemID)
		{			
			m_evaluationQuestionID  = NewEvaluationQuestionID;
			m_itemText  = NewItemText;
			m_sequence  = NewSequence;
			m_doAllowMultipleSelection  = NewDoAllowMultipleSelection;
			m_mainSystemID  = NewMainSystemID;
		}
	
		#endregion
		
		#region externally modifiable database fields
		
		private int m_evaluationQuestionID;
		private bool m_evaluationQuestionIDIsDirty = false;
		
		private string m_itemText;
		private bool m_itemTextIsDirty = false;
		
		private int m_sequence;
		private bool m_sequenceIsDirty = false;
		
		private bool m_doAllowMultipleSelection;
		private bool m_doAllowMultipleSelectionIsDirty = false;
		
		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;
		
		public  bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToEvalQuestionIDMap)
		{
			JObject lDataObject = JObject.Parse(aJSONString);

			return UpdateDataFromJSONString(lDataObject, aMainSystemIDToEvalQuestionIDMap);
		}

		/// <summary>
		/// EvaluationQuestionID arrives as a main-system ID and is swapped for the local one: with
		/// the map {17: 4} and JSON EvaluationQuestionID 17, the property becomes 4. If the key is
		/// missing, the dictionary indexer throws KeyNotFoundException before any field changes.
		/// MainSystemID is not read from the JSON and keeps its value. The result is always true.
		/// </summary>
		public  bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToEvalQuestionIDMap)
		{
			EvaluationQuestionID = aMainSystemIDToEvalQuestionIDMap[aJSONObject.Value<int>("EvaluationQuestionID")];
			ItemText = aJSONObject.Value<string>("ItemText");
			Sequence = aJSONObject.Value<int>("Sequence");
			DoAllowMultipleSelection = aJSONObject.Value<bool>("DoAllowMultipleSelection");

			return true;
		}

		/// <summary>
		/// Returns the statements for the caller to run in list order: responses first, reached
		/// through matrix items whose fkEvalQuestionMatrixItemYID is in the list, then the rows
		/// themselves. IDs [3, 5] become "IN (3,5)", and an empty list joins to "IN ()". Nothing
		/// runs here.
		/// </summary>
		public static List<string> GetCascadeDeleteSQL(List<int> aEvalQuestionMatrixItemYIDList)
		{
			List<string> lCascadeDeleteSQLList = new List<string>();

			lCascadeDeleteSQLList.Add(string.Format( "DELETE FROM tblEvaluationResponse WHERE fkEvalQuestionMatrixItemID IN (SELECT pkEvalQuestionMatrixItemID FROM tblEvalQuestionMatrixItem WHERE fkEvalQuestionMatrixItemYID IN ({0}))", string.Join(",",aEvalQuestionMatrixItemYIDList)));
			lCascadeDeleteSQLList.Add(string.Format("DELETE FROM tblEvalQuestionMatrixItemY WHERE pkEvalQuestionMatrixItemYID IN ({0})", string.Join(",", aEvalQuestionMatrixItemYIDList)));

			return lCascadeDeleteSQLList;
		}

		public  List<string> GetCascadeDeleteSQL()
		{
			return GetCascadeDeleteSQL(new List<int>() { EvalQuestionMatrixItemYID });
		}

		public static List<EvalQuestionMatrixItemY> GetEvalQuestionMatrixItemYListByEvaluationQuestionIDList(List<int> aEvaluationQuestionIDList)
		{
			string lSQLQuery = string.Format("SELECT * FROM tblEvalQuestionMatrixItemY WHERE fkEvaluationQuestionID IN({0})", string.Join(",", aEvaluationQuestionIDList));

			return GetEvalQuestionMatrixItemYsBySQL( lSQLQuery );
		}

		
		#endregion
		
		
		#region Database properties
		#region identity database properties
		
		/// <summary>
		/// sqlite-net fills this on insert; it is not dirty-tracked, so changing it alone leaves
		/// IsDirty false.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkEvalQuestionMatrixItemYID")]
		public int EvalQuestionMatrixItemYID { get; set; }
		
		#endregion
		
		#region methodic database properties
		
		[Column("fkEvaluationQuestionID")]
		public int EvaluationQuestionID
		{
			get
			{
				return m_evaluationQuestionID;
			}
			set
			{
				// The comparison keeps the flag off when the same value is assigned again, so
				// loading unchanged data does not mark the object dirty.
				if (m_evaluationQuestionID != value)
				{
					m_evaluationQuestionID = value;
					m_evaluationQuestionIDIsDirty = true;
				}
			}
		}
		
		
		/// <summary>
		/// With no Column attribute, sqlite-net maps ItemText, Sequence, DoAllowMultipleSelection
		/// and MainSystemID to columns named after the properties, and the MainSystemID queries
		/// below use that name.
		/// </summary>
		public string ItemText
		{
			get
			{
				return m_itemText;
			}
			set
			{
				if (m_itemText != value)
				{
					m_itemText = value;
					m_itemTextIsDirty = true;
				}
			}
		}
		
		
		public int Sequence
		{
			get
			{
				return m_sequence;
			}
			set
			{
				if (m_sequence != value)
				{
					m_sequence = value;
					m_sequenceIsDirty = true;
				}
			}
		}
		
		
		public bool DoAllowMultipleSelection
		{
			get
			{
				return m_doAllowMultipleSelection;
			}
			set
			{
				if (m_doAllowMultipleSelection != value)
				{
					m_doAllowMultipleSelection = value;
					m_doAllowMultipleSelectionIsDirty = true;
				}
			}
		}
		
		
		public int MainSystemID
		{
			get
			{
				return m_mainSystemID;
			}
			set
			{
				if (m_mainSystemID != value)
				{
					m_mainSystemID = value;
					m_mainSystemIDIsDirty = true;
				}
			}
		}
		#endregion
		#endregion


		#region Main data accessors

		public override int PrimaryKey {get{ return EvalQuestionMatrixItemYID;}}
		

		/// <summary>
		/// True if any tracked field has changed since construction or the last UnsetDirtyFlag; the
		/// primary key is not part of this check.
		/// </summary>
		public override bool IsDirty
		{
			get
			{
				return
					m_evaluationQuestionIDIsDirty ||
					m_itemTextIsDirty ||
					m_sequenceIsDirty ||
					m_doAllowMultipleSelectionIsDirty ||
					m_mainSystemIDIsDirty;
			}
		}

		protected override ModelChangeTracker ModelChangeManager { get { return m_objectChangeTracker; }}
		
		/// <summary>
		/// Clears all five flags together, after which HandleObjectChanged may overwrite every
		/// field again.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_evaluationQuestionIDIsDirty = false;
			m_itemTextIsDirty = false;
			m_sequenceIsDirty = false;
			m_doAllowMultipleSelectionIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}
		#endregion
		
		
		
		#region change sync
		
		/// <summary>
		/// An instance told about itself returns early. Fields with pending local edits are
		/// skipped, and the rest take the sender's values through their backing fields, so the sync
		/// itself never raises a dirty flag.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			EvalQuestionMatrixItemY lSenderObject = sender as EvalQuestionMatrixItemY;
			
			if(this == lSenderObject)
			{
				return;
			}

            if (!m_evaluationQuestionIDIsDirty)
            {
                m_evaluationQuestionID  = lSenderObject.EvaluationQuestionID;
            }

            if (!m_itemTextIsDirty)
            {
                m_itemText  = lSenderObject.ItemText;
            }

            if (!m_sequenceIsDirty)
            {
                m_sequence  = lSenderObject.Sequence;
            }

            if (!m_doAllowMultipleSelectionIsDirty)
            {
                m_doAllowMultipleSelection  = lSenderObject.DoAllowMultipleSelection;
            }

            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID  = lSenderObject.MainSystemID;
            }

		}
		
		#endregion

        #region "Save methods"

		public override int Save()
		{
			return base.Save();
		}
        public static void SaveAll(List<EvalQuestionMatrixItemY> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        #endregion

		#region Static data access  methods

		
		public static List<EvalQuestionMatrixItemY> GetAllEvalQuestionMatrixItemYs()
		{
			lock(Repository.Locker)
			{
				return Repository.Instance.Table<EvalQuestionMatrixItemY>().Select((i)=>i).ToList();
			}
		}



		public static EvalQuestionMatrixItemY GetEvalQuestionMatrixItemYByEvalQuestionMatrixItemYID(int EvalQuestionMatrixItemYID)
		{
			// The lock is taken again inside the helper methods; a C# lock can be re-entered by
			// the same thread, so this nesting does not block.
			lock(Repository.Locker)
			{
				string lSQLQuery = string.Format("select * from tblEvalQuestionMatrixItemY where pkEvalQuestionMatrixItemYID = {0}", EvalQuestionMatrixItemYID);

				return GetFirstEvalQuestionMatrixItemYBySQL(lSQLQuery );
			}
		}

		public static List<EvalQuestionMatrixItemY> GetEvalQuestionMatrixItemYsByEvalQuestionMatrixItemYIDs(List<int> EvalQuestionMatrixItemYIDs)
		{
			// A null or empty list returns an empty list without querying, which also means the IN
			// clause below never ends up empty.
			if(EvalQuestionMatrixItemYIDs == null || EvalQuestionMatrixItemYIDs.Count == 0)
			{
				return new List<EvalQuestionMatrixItemY>();
			}

			string lSQLQuery = string.Format("select * from tblEvalQuestionMatrixItemY where pkEvalQuestionMatrixItemYID in ({0})", string.Join(",", EvalQuestionMatrixItemYIDs.ToArray()));

			return GetEvalQuestionMatrixItemYsBySQL(lSQLQuery);
		}

		/// <summary>
		/// The column order sets the direction: here the local key comes first and MainSystemID
		/// second, and the next method swaps them.
		/// </summary>
		public static Dictionary<int, int> GetEvalQuestionMatrixItemYIDToMainSystemIDMap()
		{
			string lSQLStatement = "SELECT pkEvalQuestionMatrixItemYID, MainSystemID FROM tblEvalQuestionMatrixItemY";

			return SQL.ExecuteIntIntDictionary( lSQLStatement );
		}

		public static Dictionary<int, int> GetMainSystemIDToEvalQuestionMatrixItemYIDMap()
		{
			string lSQLStatement = "SELECT MainSystemID, pkEvalQuestionMatrixItemYID FROM tblEvalQuestionMatrixItemY";

			return SQL.ExecuteIntIntDictionary( lSQLStatement );
		}

		public static List<EvalQuestionMatrixItemY> GetEvalQuestionMatrixItemYsBySQL(string sql)
		{
			lock(Repository.Locker)
			{
                return Repository.Instance.Query<EvalQuestionMatrixItemY>(sql).ToList();
			}
		}

		/// <summary>
		/// Returns null when no row matches; when several match, only the first in query order is
		/// returned.
		/// </summary>
		public static EvalQuestionMatrixItemY GetFirstEvalQuestionMatrixItemYBySQL(string sql)
		{
            lock (Repository.Locker)
            {
                List<EvalQuestionMatrixItemY> lEvalQuestionMatrixItemYs = GetEvalQuestionMatrixItemYsBySQL(sql);

                if (lEvalQuestionMatrixItemYs == null || lEvalQuestionMatrixItemYs.Count == 0)
                {
                    return null;
                }

                return lEvalQuestionMatrixItemYs[0];
            }
		}

		/// <summary>
		/// Deletes only the matrix-Y rows; linked responses are removed only by running the
		/// statements from GetCascadeDeleteSQL.
		/// </summary>
		public static void DeleteEvalQuestionMatrixItemYByEvalQuestionMatrixItemYIDList(List<int> aEvalQuestionMatrixItemYIDList)
		{
			string lSQLStatement = string.Format("DELETE FROM tblEvalQuestionMatrixItemY WHERE pkEvalQuestionMatrixItemYID IN({0})", string.Join(",", aEvalQuestionMatrixItemYIDList));

			SQL.ExecuteNonQuery( lSQLStatement );
		}

		public static List<EvalQuestionMatrixItemY> GetEvalQuestionMatrixItemYsByEvaluationQuestionID(int EvaluationQuestionID)
		{
            string lQuery = "select * from tblEvalQuestionMatrixItemY where fkEvaluationQuestionID = " + EvaluationQuestionID;

            return GetEvalQuestionMatrixItemYsBySQL(lQuery);
		}

		public static EvalQuestionMatrixItemY GetEvalQuestionMatrixItemYByMainSystemID(int TargetMainSystemID)
		{
			string lQuery = "select * from tblEvalQuestionMatrixItemY where MainSystemID = " + TargetMainSystemID;

			return  GetFirstEvalQuestionMatrixItemYBySQL (lQuery);
		}

		#endregion
		
	}
	
	
	
}
