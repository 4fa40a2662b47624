/*
 * Maps rows of tblEvalQuestionMatrixItem onto SQLite objects and tracks which columns have
 * changed. Each row links one evaluation question to one X item and one Y item. A setter raises a
 * column's dirty flag only when the value actually changes. IsDirty reads those flags and
 * UnsetDirtyFlag clears them, and HandleObjectChanged copies a sibling's values into columns this
 * instance has not edited. Static helpers build SQL text and pass it through
 * GetEvalQuestionMatrixItemsBySQL under Repository.Locker, while the JSON method turns incoming
 * keys into local keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	[Table( "tblEvalQuestionMatrixItem" )]
	public class EvalQuestionMatrixItem : DbModelBase
	{
		#region Private Data

		/// <summary>
		/// Static, so every instance of this class shares one tracker, and ModelChangeManager hands
		/// that tracker to the base class.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// Each column value has its own IsDirty flag, which turns on when a setter stores a
		/// different value and stays on until UnsetDirtyFlag runs.
		/// </summary>
		private int m_evaluationQuestionID;
		private bool m_evaluationQuestionIDIsDirty;
		private int m_evalQuestionMatrixItemXID;
		private bool m_evalQuestionMatrixItemXIDIsDirty;
		private int m_evalQuestionMatrixItemYID;
		private bool m_evalQuestionMatrixItemYIDIsDirty;
		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty;

		#endregion

		#region JSON Methods

		public bool UpdateDataFromJSONString( string aJSONString, Dictionary<int, int> aMainSystemIDToEvalQuestionIDMap, Dictionary<int, int> aMainSystemIDToEvalQuestionMatrixItemXIDMap, Dictionary<int, int> aMainSystemIDToEvalQuestionMatrixItemYIDMap )
		{
			var vJSONObject = JObject.Parse( aJSONString );
			return UpdateDataFromJSONString( vJSONObject, aMainSystemIDToEvalQuestionIDMap, aMainSystemIDToEvalQuestionMatrixItemXIDMap, aMainSystemIDToEvalQuestionMatrixItemYIDMap );
		}
		/// <summary>
		/// The JSON carries foreign keys as MainSystemIDs, and each map turns one of them into a
		/// local primary key. For example, EvaluationQuestionID 42 in the JSON with a map entry
		/// 42→7 sets EvaluationQuestionID to 7. A key missing from its map makes the Dictionary
		/// indexer throw KeyNotFoundException, and any assignments made before it stay in place.
		/// MainSystemID is not read here, and the method returns true whenever it does not throw.
		/// </summary>
		public bool UpdateDataFromJSONString( JObject aJSONObject, Dictionary<int, int> aMainSystemIDToEvalQuestionIDMap, Dictionary<int, int> aMainSystemIDToEvalQuestionMatrixItemXIDMap, Dictionary<int, int> aMainSystemIDToEvalQuestionMatrixItemYIDMap )
		{
			var vJSONObject = aJSONObject;
			EvaluationQuestionID = aMainSystemIDToEvalQuestionIDMap[vJSONObject.Value<int>("EvaluationQuestionID")];
			EvalQuestionMatrixItemXID = aMainSystemIDToEvalQuestionMatrixItemXIDMap[vJSONObject.Value<int>("EvalQuestionMatrixItemXID")];
			EvalQuestionMatrixItemYID = aMainSystemIDToEvalQuestionMatrixItemYIDMap[vJSONObject.Value<int>("EvalQuestionMatrixItemYID")];
			return true;
		}

		#endregion

		#region CascadeDelete methods

		/// <summary>
		/// The statements are meant to run in list order: responses that point at the items go
		/// first, then the items themselves, so no response is left pointing at a deleted item. The
		/// IDs are joined with commas, so [3, 8] gives "IN (3,8)", and an empty list gives an empty
		/// IN list.
		/// </summary>
		public static List<string> GetCascadeDeleteSQL( List<int> aEvalQuestionMatrixItemIDList )
		{
			List<string> vList = new List<string>();

			// From the treeview, this is it's child by primary key:
			// EvaluationResponse 

			vList.Add( string.Format( "DELETE FROM tblEvaluationResponse WHERE fkEvalQuestionMatrixItemID IN ({0})", string.Join( ",", aEvalQuestionMatrixItemIDList ) ) );

			// Delete itself.
			// This is the primary object we are presently deleting.
			vList.Add( string.Format( "DELETE FROM tblEvalQuestionMatrixItem WHERE pkEvalQuestionMatrixItemID IN ({0})", string.Join( ",", aEvalQuestionMatrixItemIDList ) ) );

			return vList;
		}
		public List<string> GetCascadeDeleteSQL()
		{
			var vEvalQuestionMatrixItemIDList = new List<int>(); ;
			vEvalQuestionMatrixItemIDList.Add( this.EvalQuestionMatrixItemID );
			return GetCascadeDeleteSQL( vEvalQuestionMatrixItemIDList );
		}

		#endregion

		/// <summary>
		/// The settable properties that correlate to columns in the database table.
		/// </summary>
		#region TableColumn Properties

		[PrimaryKey, AutoIncrement, Column( "pkEvalQuestionMatrixItemID" )]
		public int EvalQuestionMatrixItemID { get; set; }

		/// <summary>
		/// Each setter compares before it assigns, so writing back the current value (5 over 5)
		/// leaves the dirty flag off.
		/// </summary>
		[Column( "fkEvaluationQuestionID" )]
		public int EvaluationQuestionID
		{
			get { return m_evaluationQuestionID; }
			set
			{
				if (m_evaluationQuestionID != value)
				{
					m_evaluationQuestionID = value;
					m_evaluationQuestionIDIsDirty = true;
				}
			}
		}

		[Column( "fkEvalQuestionMatrixItemXID" )]
		public int EvalQuestionMatrixItemXID
		{
			get { return m_evalQuestionMatrixItemXID; }
			set
			{
				if (m_evalQuestionMatrixItemXID != value)
				{
					m_evalQuestionMatrixItemXID = value;
					m_evalQuestionMatrixItemXIDIsDirty = true;
				}
			}
		}

		[Column( "fkEvalQuestionMatrixItemYID" )]
		public int EvalQuestionMatrixItemYID
		{
			get { return m_evalQuestionMatrixItemYID; }
			set
			{
				if (m_evalQuestionMatrixItemYID != value)
				{
					m_evalQuestionMatrixItemYID = value;
					m_evalQuestionMatrixItemYIDIsDirty = true;
				}
			}
		}

		/// <summary>
		/// With no Column attribute, the SQLite mapping uses the property name as the column name,
		/// and the raw MainSystemID queries below depend on that name.
		/// </summary>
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

		#endregion

		/// <summary>
		/// The constructors set the private data.
		/// </summary>
		#region Constructors
		public EvalQuestionMatrixItem()
		{
		}

		/// <summary>
		/// Writes the fields directly instead of going through the setters, so a new object starts
		/// with every flag off and IsDirty false.
		/// </summary>
		public EvalQuestionMatrixItem( int NewEvaluationQuestionID, int NewEvalQuestionMatrixItemXID, int NewEvalQuestionMatrixItemYID, int NewMainSystemID )
		{
			this.m_evaluationQuestionID = NewEvaluationQuestionID;
			this.m_evalQuestionMatrixItemXID = NewEvalQuestionMatrixItemXID;
			this.m_evalQuestionMatrixItemYID = NewEvalQuestionMatrixItemYID;
			this.m_mainSystemID = NewMainSystemID;
		}
		#endregion

		#region ChangeTracking

		public override int PrimaryKey
		{
			get { return EvalQuestionMatrixItemID; }
		}

		/// <summary>
		/// True if any column has changed since construction or since the last UnsetDirtyFlag call.
		/// </summary>
		public override bool IsDirty
		{
			get
			{
				return
					m_evaluationQuestionIDIsDirty ||
					m_evalQuestionMatrixItemXIDIsDirty ||
					m_evalQuestionMatrixItemYIDIsDirty ||
					m_mainSystemIDIsDirty;
			}
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			m_evaluationQuestionIDIsDirty = false;
			m_evalQuestionMatrixItemXIDIsDirty = false;
			m_evalQuestionMatrixItemYIDIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Expects another instance of this class; the as cast and ReferenceEquals check stop an
		/// instance from copying itself. A column is copied only when this instance has not edited
		/// it, so unsaved local changes win. The copy writes fields directly, so it raises no
		/// flags.
		/// </summary>
		protected override void HandleObjectChanged( DbModelBase sender, EventArgs e )
		{
			var c = sender as EvalQuestionMatrixItem;
			if (object.ReferenceEquals( this, c ))
				return;
			// do not update this object with itself.
			if (false == m_evaluationQuestionIDIsDirty)
				m_evaluationQuestionID = c.EvaluationQuestionID;

			if (false == m_evalQuestionMatrixItemXIDIsDirty)
				m_evalQuestionMatrixItemXID = c.EvalQuestionMatrixItemXID;

			if (false == m_evalQuestionMatrixItemYIDIsDirty)
				m_evalQuestionMatrixItemYID = c.EvalQuestionMatrixItemYID;

			if (false == m_mainSystemIDIsDirty)
				m_mainSystemID = c.MainSystemID;

		}

		#endregion	

		#region Save

		/// <summary>
		/// Saves the modified version of this object to the  database.
		/// 
		/// If no properties were changed on this object, then nothing gets saved.
		/// 
		/// </summary>
		public override int Save()
		{
			return base.Save();
		}

		/// <summary>
		/// Saves a set of EvalQuestionMatrixItem model objects in a single transaction.
		/// </summary>
		/// <param name="modelList">The list of models to save.</param>
		public static void SaveAll( List<EvalQuestionMatrixItem> modelList )
		{
			DbModelBase.SaveAll( modelList );
		}
		#endregion

		#region Get Methods

		public static List<EvalQuestionMatrixItem> GetAllEvalQuestionMatrixItems()
		{
			// Each read takes Repository.Locker, so only one thread at a time uses the shared
			// Repository.Instance connection.
			lock (Repository.Locker)
			{
				var query =
					from i in Repository.Instance.Table<EvalQuestionMatrixItem>()
					select i;
				return query.ToList();
			}
        }
        public static EvalQuestionMatrixItem GetEvalQuestionMatrixItemByEvalQuestionMatrixItemID( int EvalQuestionMatrixItemID )
        {
        	lock (Repository.Locker)
            {
                var vSQL = string.Format( "select * from tblEvalQuestionMatrixItem where pkEvalQuestionMatrixItemID = {0}", EvalQuestionMatrixItemID );
                return GetFirstEvalQuestionMatrixItemBySQL( vSQL );
            }
		}
		
        /// <summary>
        /// Null or empty input returns an empty list without running a query, so no empty IN clause
        /// is ever sent.
        /// </summary>
        public static List<EvalQuestionMatrixItem> GetEvalQuestionMatrixItemsByEvalQuestionMatrixItemIDs( List<int> EvalQuestionMatrixItemIDs )
        {
            if (EvalQuestionMatrixItemIDs == null || EvalQuestionMatrixItemIDs.Count == 0)
            {
                return new List<EvalQuestionMatrixItem>();
            }

            var vSQL = string.Format( "select * from tblEvalQuestionMatrixItem where pkEvalQuestionMatrixItemID in ({0})", String.Join( ",", EvalQuestionMatrixItemIDs.ToArray() ) );
            return GetEvalQuestionMatrixItemsBySQL( vSQL );
		}


        /// <summary>
        /// This method and the next select the same two columns in opposite order, giving a map
        /// from local key to MainSystemID and a map back. UpdateDataFromJSONString takes maps of
        /// the second kind.
        /// </summary>
        public static Dictionary<int, int> GetEvalQuestionMatrixItemIDToMainSystemIDMap()
        {
            string vSQLString = "SELECT pkEvalQuestionMatrixItemID, MainSystemID FROM tblEvalQuestionMatrixItem";
            return SQL.ExecuteIntIntDictionary( vSQLString );
        }
        public static Dictionary<int, int> GetMainSystemIDToEvalQuestionMatrixItemIDMap()
        {
            string vSQLString = "SELECT MainSystemID, pkEvalQuestionMatrixItemID FROM tblEvalQuestionMatrixItem";
            return SQL.ExecuteIntIntDictionary( vSQLString );
        }

        public static List<EvalQuestionMatrixItem> GetEvalQuestionMatrixItemsBySQL( string sql )
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<EvalQuestionMatrixItem>( sql ).ToList();
            }
        }

        /// <summary>
        /// GetEvalQuestionMatrixItemsBySQL takes Repository.Locker again on the same thread; C#
        /// locks are reentrant, so the nested lock does not block. Returns null when no row
        /// matches, otherwise the first row.
        /// </summary>
        public static EvalQuestionMatrixItem GetFirstEvalQuestionMatrixItemBySQL( string sql )
		{
			lock (Repository.Locker)
			{
			    List<EvalQuestionMatrixItem> vList = GetEvalQuestionMatrixItemsBySQL( sql );
				if (vList == null || vList.Count == 0)
					return null;
				return vList[0];
			}
		}


        /// <summary>
        /// Deletes only this table's rows; unlike GetCascadeDeleteSQL, it leaves the dependent
        /// tblEvaluationResponse rows in place.
        /// </summary>
        public static void DeleteEvalQuestionMatrixItemByEvalQuestionMatrixItemIDList( List<int> aEvalQuestionMatrixItemIDList )
        {
            string vSQLString = string.Format( "DELETE FROM tblEvalQuestionMatrixItem WHERE pkEvalQuestionMatrixItemID IN({0})", string.Join( ",", aEvalQuestionMatrixItemIDList ) );
            SQL.ExecuteNonQuery( vSQLString );
        }

		#endregion

		#region Foreign Key Methods

        public static List<EvalQuestionMatrixItem> GetEvalQuestionMatrixItemsByEvalQuestionMatrixItemYID( int EvalQuestionMatrixItemYID )
        {
            var vSQL = @"select * from tblEvalQuestionMatrixItem where fkEvalQuestionMatrixItemYID = " + EvalQuestionMatrixItemYID;
            return GetEvalQuestionMatrixItemsBySQL( vSQL );
        }

        public static List<EvalQuestionMatrixItem> GetEvalQuestionMatrixItemsByEvalQuestionMatrixItemXID( int EvalQuestionMatrixItemXID )
        {
            var vSQL = @"select * from tblEvalQuestionMatrixItem where fkEvalQuestionMatrixItemXID = " + EvalQuestionMatrixItemXID;
            return GetEvalQuestionMatrixItemsBySQL( vSQL );
        }

        public static List<EvalQuestionMatrixItem> GetEvalQuestionMatrixItemListByEvaluationQuestionIDList( List<int> aEvaluationQuestionIDList )
        {
            string vSQLString = string.Format( "SELECT * FROM tblEvalQuestionMatrixItem WHERE fkEvaluationQuestionID IN({0})", string.Join( ",", aEvaluationQuestionIDList ) );
            return GetEvalQuestionMatrixItemsBySQL( vSQLString );
        }

        public static List<EvalQuestionMatrixItem> GetEvalQuestionMatrixItemsByEvaluationQuestionID( int EvaluationQuestionID )
        {
            var vSQL = @"select * from tblEvalQuestionMatrixItem where fkEvaluationQuestionID = " + EvaluationQuestionID;
            return GetEvalQuestionMatrixItemsBySQL( vSQL );
        }

		#endregion

		#region Populate From Tables

		/// <summary>
		/// MainSystemID is not a key, so if several rows share it only the first one returned comes
		/// back, and null if there is none.
		/// </summary>
		public static EvalQuestionMatrixItem GetEvalQuestionMatrixItemByMainSystemID( int TargetMainSystemID)
		{
			var vSQLString = @"select * from tblEvalQuestionMatrixItem where MainSystemID = " + TargetMainSystemID;

			return GetFirstEvalQuestionMatrixItemBySQL( vSQLString );
		}
		#endregion
	}
}
