/*
 * Maps rows of tblEvalQuestionMatrixItemX onto SQLite objects and tracks which columns have
 * changed. Each row belongs to one evaluation question and holds item text, a sequence number and
 * an optional answer value. Setters raise a column's flag only on a real change, and a tracker
 * shared by the class drives HandleObjectChanged. Every query goes through
 * GetEvalQuestionMatrixItemXsBySQL under Repository.Locker. The cascade delete reaches through
 * tblEvalQuestionMatrixItem to tblEvaluationResponse, because matrix items refer to X rows by
 * fkEvalQuestionMatrixItemXID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	[Table( "tblEvalQuestionMatrixItemX" )]
	public class EvalQuestionMatrixItemX : DbModelBase
	{
		#region Private Data

		/// <summary>
		/// Static, so all instances of this class share one tracker.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		private int m_evaluationQuestionID;
		private bool m_evaluationQuestionIDIsDirty;
		private string m_itemText;
		private bool m_itemTextIsDirty;
		private int m_sequence;
		private bool m_sequenceIsDirty;
		/// <summary>
		/// Nullable, so a row may have no answer value; its setter treats null versus a number as a
		/// change and null versus null as no change.
		/// </summary>
		private int? m_answerValue;
		private bool m_answerValueIsDirty;
		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty;

		#endregion

		#region JSON Methods

		public bool UpdateDataFromJSONString( string aJSONString, Dictionary<int, int> aMainSystemIDToEvalQuestionIDMap )
		{
			var vJSONObject = JObject.Parse( aJSONString );
			return UpdateDataFromJSONString( vJSONObject, aMainSystemIDToEvalQuestionIDMap );
		}
		/// <summary>
		/// Only EvaluationQuestionID goes through a map; ItemText and Sequence are taken as they
		/// are. AnswerValue is read as a string and converted to int? by
		/// Utility.ConvertToNullableInt. A question key missing from the map throws
		/// KeyNotFoundException before any other column is set, and MainSystemID is not read.
		/// </summary>
		public bool UpdateDataFromJSONString( JObject aJSONObject, Dictionary<int, int> aMainSystemIDToEvalQuestionIDMap )
		{
			var vJSONObject = aJSONObject;
			EvaluationQuestionID = aMainSystemIDToEvalQuestionIDMap[vJSONObject.Value<int>("EvaluationQuestionID")];
			ItemText = vJSONObject.Value<string>("ItemText");
			Sequence = vJSONObject.Value<int>("Sequence");
			AnswerValue = Utility.ConvertToNullableInt(vJSONObject.Value<string>("AnswerValue"));
			return true;
		}

		#endregion

		#region CascadeDelete methods

		/// <summary>
		/// The three statements must run in order. The first finds responses through a subquery on
		/// matrix items that point at these X rows, so it has to run before the second deletes
		/// those matrix items; otherwise the subquery would match nothing and the responses would
		/// remain. For input [2, 5], it removes the responses of every matrix item whose
		/// fkEvalQuestionMatrixItemXID is 2 or 5.
		/// </summary>
		public static List<string> GetCascadeDeleteSQL( List<int> aEvalQuestionMatrixItemXIDList )
		{
			List<string> vList = new List<string>();

			// From the treeview, this is it's child by primary key:
			// EvaluationResponse 

			vList.Add( string.Format( "DELETE FROM tblEvaluationResponse WHERE fkEvalQuestionMatrixItemID IN (SELECT pkEvalQuestionMatrixItemID FROM tblEvalQuestionMatrixItem WHERE fkEvalQuestionMatrixItemXID IN ({0}))", string.Join( ",", aEvalQuestionMatrixItemXIDList ) ) );

			vList.Add( string.Format( "DELETE FROM tblEvalQuestionMatrixItem WHERE fkEvalQuestionMatrixItemXID IN ({0})", string.Join( ",", aEvalQuestionMatrixItemXIDList ) ) );

			// Delete itself.
			// This is the primary object we are presently deleting.
			vList.Add( string.Format( "DELETE FROM tblEvalQuestionMatrixItemX WHERE pkEvalQuestionMatrixItemXID IN ({0})", string.Join( ",", aEvalQuestionMatrixItemXIDList ) ) );

			return vList;
		}
		/// <summary>
		/// Puts this instance's own key in a one-element list and passes it to the static overload.
		/// </summary>
		public List<string> GetCascadeDeleteSQL()
		{
			var vEvalQuestionMatrixItemXIDList = new List<int>(); ;
			vEvalQuestionMatrixItemXIDList.Add( this.EvalQuestionMatrixItemXID );
			return GetCascadeDeleteSQL( vEvalQuestionMatrixItemXIDList );
		}

		#endregion

		/// <summary>
		/// The settable properties that correlate to columns in the database table.
		/// </summary>
		#region TableColumn Properties

		[PrimaryKey, AutoIncrement, Column( "pkEvalQuestionMatrixItemXID" )]
		public int EvalQuestionMatrixItemXID { get; set; }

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

		/// <summary>
		/// String != compares by value, so assigning an equal but separate string leaves the flag
		/// off.
		/// </summary>
		public string ItemText
		{
			get { return m_itemText; }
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
			get { return m_sequence; }
			set
			{
				if (m_sequence != value)
				{
					m_sequence = value;
					m_sequenceIsDirty = true;
				}
			}
		}

		public int? AnswerValue
		{
			get { return m_answerValue; }
			set
			{
				if (m_answerValue != value)
				{
					m_answerValue = value;
					m_answerValueIsDirty = true;
				}
			}
		}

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
		public EvalQuestionMatrixItemX()
		{
		}

		/// <summary>
		/// Sets the fields directly, so a new object starts clean and Save has nothing flagged
		/// until a setter changes a value.
		/// </summary>
		public EvalQuestionMatrixItemX( int NewEvaluationQuestionID, string NewItemText, int NewSequence, int? NewAnswerValue, int NewMainSystemID )
		{
			this.m_evaluationQuestionID = NewEvaluationQuestionID;
			this.m_itemText = NewItemText;
			this.m_sequence = NewSequence;
			this.m_answerValue = NewAnswerValue;
			this.m_mainSystemID = NewMainSystemID;
		}
		#endregion

		#region ChangeTracking

		public override int PrimaryKey
		{
			get { return EvalQuestionMatrixItemXID; }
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
					m_itemTextIsDirty ||
					m_sequenceIsDirty ||
					m_answerValueIsDirty ||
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
			m_itemTextIsDirty = false;
			m_sequenceIsDirty = false;
			m_answerValueIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Copies from another instance only the columns this one has not edited, so unsaved local
		/// changes survive. Writing the fields directly keeps the copy from raising flags, and the
		/// ReferenceEquals check skips copying from itself.
		/// </summary>
		protected override void HandleObjectChanged( DbModelBase sender, EventArgs e )
		{
			var c = sender as EvalQuestionMatrixItemX;
			if (object.ReferenceEquals( this, c ))
				return;
			// do not update this object with itself.
			if (false == m_evaluationQuestionIDIsDirty)
				m_evaluationQuestionID = c.EvaluationQuestionID;

			if (false == m_itemTextIsDirty)
				m_itemText = c.ItemText;

			if (false == m_sequenceIsDirty)
				m_sequence = c.Sequence;

			if (false == m_answerValueIsDirty)
				m_answerValue = c.AnswerValue;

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
		/// Saves a set of EvalQuestionMatrixItemX model objects in a single transaction.
		/// </summary>
		/// <param name="modelList">The list of models to save.</param>
		public static void SaveAll( List<EvalQuestionMatrixItemX> modelList )
		{
			DbModelBase.SaveAll( modelList );
		}
		#endregion

		#region Get Methods

		public static List<EvalQuestionMatrixItemX> GetAllEvalQuestionMatrixItemXs()
		{
			// Serializes use of the shared Repository.Instance connection across threads.
			lock (Repository.Locker)
			{
				var query =
					from i in Repository.Instance.Table<EvalQuestionMatrixItemX>()
					select i;
				return query.ToList();
			}
        }
        public static EvalQuestionMatrixItemX GetEvalQuestionMatrixItemXByEvalQuestionMatrixItemXID( int EvalQuestionMatrixItemXID )
        {
        	lock (Repository.Locker)
            {
                var vSQL = string.Format( "select * from tblEvalQuestionMatrixItemX where pkEvalQuestionMatrixItemXID = {0}", EvalQuestionMatrixItemXID );
                return GetFirstEvalQuestionMatrixItemXBySQL( vSQL );
            }
		}
		
        /// <summary>
        /// Null or empty input returns an empty list without running a query.
        /// </summary>
        public static List<EvalQuestionMatrixItemX> GetEvalQuestionMatrixItemXsByEvalQuestionMatrixItemXIDs( List<int> EvalQuestionMatrixItemXIDs )
        {
            if (EvalQuestionMatrixItemXIDs == null || EvalQuestionMatrixItemXIDs.Count == 0)
            {
                return new List<EvalQuestionMatrixItemX>();
            }

            var vSQL = string.Format( "select * from tblEvalQuestionMatrixItemX where pkEvalQuestionMatrixItemXID in ({0})", String.Join( ",", EvalQuestionMatrixItemXIDs.ToArray() ) );
            return GetEvalQuestionMatrixItemXsBySQL( vSQL );
		}


        /// <summary>
        /// This method and the next return the local-key to MainSystemID map and the reverse; the
        /// reverse is the shape that the matrix item's JSON update uses for X keys.
        /// </summary>
        public static Dictionary<int, int> GetEvalQuestionMatrixItemXIDToMainSystemIDMap()
        {
            string vSQLString = "SELECT pkEvalQuestionMatrixItemXID, MainSystemID FROM tblEvalQuestionMatrixItemX";
            return SQL.ExecuteIntIntDictionary( vSQLString );
        }
        public static Dictionary<int, int> GetMainSystemIDToEvalQuestionMatrixItemXIDMap()
        {
            string vSQLString = "SELECT MainSystemID, pkEvalQuestionMatrixItemXID FROM tblEvalQuestionMatrixItemX";
            return SQL.ExecuteIntIntDictionary( vSQLString );
        }

        public static List<EvalQuestionMatrixItemX> GetEvalQuestionMatrixItemXsBySQL( string sql )
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<EvalQuestionMatrixItemX>( sql ).ToList();
            }
        }

        /// <summary>
        /// The nested lock inside GetEvalQuestionMatrixItemXsBySQL is reentrant on the same thread.
        /// Returns null when nothing matches, otherwise the first row.
        /// </summary>
        public static EvalQuestionMatrixItemX GetFirstEvalQuestionMatrixItemXBySQL( string sql )
		{
			lock (Repository.Locker)
			{
			    List<EvalQuestionMatrixItemX> vList = GetEvalQuestionMatrixItemXsBySQL( sql );
				if (vList == null || vList.Count == 0)
					return null;
				return vList[0];
			}
		}


        /// <summary>
        /// Removes only X rows; matrix items and responses that refer to them are not touched here.
        /// </summary>
        public static void DeleteEvalQuestionMatrixItemXByEvalQuestionMatrixItemXIDList( List<int> aEvalQuestionMatrixItemXIDList )
        {
            string vSQLString = string.Format( "DELETE FROM tblEvalQuestionMatrixItemX WHERE pkEvalQuestionMatrixItemXID IN({0})", string.Join( ",", aEvalQuestionMatrixItemXIDList ) );
            SQL.ExecuteNonQuery( vSQLString );
        }

		#endregion

		#region Foreign Key Methods

        /// <summary>
        /// Joins the list with commas without checking it first, so an empty list gives an empty IN
        /// list, whereas the by-IDs method returns early.
        /// </summary>
        public static List<EvalQuestionMatrixItemX> GetEvalQuestionMatrixItemXListByEvaluationQuestionIDList( List<int> aEvaluationQuestionIDList )
        {
            string vSQLString = string.Format( "SELECT * FROM tblEvalQuestionMatrixItemX WHERE fkEvaluationQuestionID IN({0})", string.Join( ",", aEvaluationQuestionIDList ) );
            return GetEvalQuestionMatrixItemXsBySQL( vSQLString );
        }

        public static List<EvalQuestionMatrixItemX> GetEvalQuestionMatrixItemXsByEvaluationQuestionID( int EvaluationQuestionID )
        {
            var vSQL = @"select * from tblEvalQuestionMatrixItemX where fkEvaluationQuestionID = " + EvaluationQuestionID;
            return GetEvalQuestionMatrixItemXsBySQL( vSQL );
        }

		#endregion

		#region Populate From Tables

		/// <summary>
		/// Returns the first row with this MainSystemID, or null when there is none.
		/// </summary>
		public static EvalQuestionMatrixItemX GetEvalQuestionMatrixItemXByMainSystemID( int TargetMainSystemID)
		{
			var vSQLString = @"select * from tblEvalQuestionMatrixItemX where MainSystemID = " + TargetMainSystemID;

			return GetFirstEvalQuestionMatrixItemXBySQL( vSQLString );
		}
		#endregion
	}
}
