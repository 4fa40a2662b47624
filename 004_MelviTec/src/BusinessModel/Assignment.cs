/*
 * Maps rows of the SQLite table tblAssignment to Assignment objects that record which of their
 * columns have changed, and provides static helpers to load, map and delete rows. Each property
 * setter sets its own dirty flag only when the new value differs from the stored one. IsDirty
 * combines those flags, and UnsetDirtyFlag clears them for the DbModelBase machinery. All
 * instances share one static ModelChangeTracker, and HandleObjectChanged copies values from
 * another changed Assignment into every field this instance has not modified itself. The read
 * helpers take Repository.Locker around repository access, while the ID-map and delete helpers
 * call SQL directly without taking that lock.
 */
using System.Collections.Generic;
using System;
using System.Linq;
namespace MelviTec.BusinessModel
{
	/// <summary>
	/// The hand-written SQL below uses the literal name tblAssignment and the pk/fk column names
	/// from the Column attributes, so renaming a table or column here means editing those strings
	/// too.
	/// </summary>
	[SQLite.Table("tblAssignment")]
	public class Assignment : DbModelBase
	{
		#region Member Variables
		
		/// <summary>
		/// Every persisted property has a backing field and an IsDirty flag. Only the property
		/// setters set the flag, so values written by the constructor or by HandleObjectChanged
		/// leave it false.
		/// </summary>
		private string m_assignmentTitle;
		private bool m_assignmentTitleIsDirty;		
		
		private int m_assignmentTypeID;
		private bool m_assignmentTypeIDIsDirty;		
		
		private int m_learningActivityID;
		private bool m_learningActivityIDIsDirty;		
		
		/// <summary>
		/// Nullable fields map columns that may hold NULL, and their setters treat null as a
		/// distinct value.
		/// </summary>
		private Int32? m_learningActivityModuleID;
		private bool m_learningActivityModuleIDIsDirty;		
		
		private int m_displayOrder;
		private bool m_displayOrderIsDirty;		
		
		private string m_assignmentInstruction;
		private bool m_assignmentInstructionIsDirty;		
		
		private DateTime? m_availableDate;
		private bool m_availableDateIsDirty;		
		
		private DateTime? m_dueDate;
		private bool m_dueDateIsDirty;		
		
		private Int32? m_daysDueFromStart;
		private bool m_daysDueFromStartIsDirty;		
		
		private bool m_isRequired;
		private bool m_isRequiredIsDirty;		
		
		private bool m_isAutoComplete;
		private bool m_isAutoCompleteIsDirty;		
		
		private bool m_isScored;
		private bool m_isScoredIsDirty;		
		
		private Int32? m_numOfFileToUploaded;
		private bool m_numOfFileToUploadedIsDirty;		
		
		private string m_yesMessage;
		private bool m_yesMessageIsDirty;		
		
		private string m_noMessage;
		private bool m_noMessageIsDirty;		
		
		private bool m_requireAcknowledgement;
		private bool m_requireAcknowledgementIsDirty;		
		
		private string m_acceptableUploadFileExtensions;
		private bool m_acceptableUploadFileExtensionsIsDirty;		
		
		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty;				
		
		/// <summary>
		/// Static, so this one tracker is shared by every Assignment instance. ModelChangeManager
		/// returns it to the base class.
		/// </summary>
		private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();
		#endregion
		#region Member Properties
		
        /// <summary>
        /// A plain auto-property with no dirty flag, so assigning it never makes IsDirty true. A
        /// new row gets its value from SQLite's autoincrement.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.Column("pkAssignmentID")]
		public int AssignmentID
		{
			get;
			set; 	
		}		
		
		/// <summary>
		/// Without a Column attribute, sqlite-net maps this property to a column of the same name.
		/// String != compares contents, so assigning an equal string does not mark the field dirty.
		/// </summary>
		public string AssignmentTitle
		{
			get
			{
				return m_assignmentTitle;
			}
			set
			{
				if(m_assignmentTitle != value)
				{
					m_assignmentTitle = value;
					m_assignmentTitleIsDirty = true;
				}
			}
		}		
		
        /// <summary>
        /// The property name and the column name differ here, so raw SQL must filter on
        /// fkAssignmentTypeID, as the FK lookups at the end of the class do.
        /// </summary>
        [SQLite.Column("fkAssignmentTypeID")]
		public int AssignmentTypeID
		{
			get
			{
				return m_assignmentTypeID;
			}
			set
			{
				if(m_assignmentTypeID != value)
				{
					m_assignmentTypeID = value;
					m_assignmentTypeIDIsDirty = true;
				}
			}
		}		
		
        [SQLite.Column("fkLearningActivityID")]
		public int LearningActivityID
		{
			get
			{
				return m_learningActivityID;
			}
			set
			{
				if(m_learningActivityID != value)
				{
					m_learningActivityID = value;
					m_learningActivityIDIsDirty = true;
				}
			}
		}		
		
        [SQLite.Column("fkLearningActivityModuleID")]
		public Int32? LearningActivityModuleID
		{
			get
			{
				return m_learningActivityModuleID;
			}
			set
			{
				// The setter checks null first. Old null and new 5 gives oldIsNull != newIsNull,
				// so the field becomes dirty. Old 5 and new 5 passes the null check but 5 != 5 is
				// false, so nothing changes. Old null and new null is never dirty.
				bool oldIsNull = m_learningActivityModuleID == null;
                bool newIsNull = value == null;
                if (oldIsNull != newIsNull || (!oldIsNull && m_learningActivityModuleID != value))
				{
					m_learningActivityModuleID = value;
					m_learningActivityModuleIDIsDirty = true;
				}
			}
		}		
		
		public int DisplayOrder
		{
			get
			{
				return m_displayOrder;
			}
			set
			{
				if(m_displayOrder != value)
				{
					m_displayOrder = value;
					m_displayOrderIsDirty = true;
				}
			}
		}		
		
		public string AssignmentInstruction
		{
			get
			{
				return m_assignmentInstruction;
			}
			set
			{
				if(m_assignmentInstruction != value)
				{
					m_assignmentInstruction = value;
					m_assignmentInstructionIsDirty = true;
				}
			}
		}		
		
		public DateTime? AvailableDate
		{
			get
			{
				return m_availableDate;
			}
			set
			{
				// The lifted != on DateTime? treats two nulls as equal and null against a date as
				// different, so clearing a date marks it dirty.
				if(m_availableDate != value)
				{
					m_availableDate = value;
					m_availableDateIsDirty = true;
				}
			}
		}		
		
		public DateTime? DueDate
		{
			get
			{
				return m_dueDate;
			}
			set
			{
				if(m_dueDate != value)
				{
					m_dueDate = value;
					m_dueDateIsDirty = true;
				}
			}
		}		
		
		public Int32? DaysDueFromStart
		{
			get
			{
				return m_daysDueFromStart;
			}
			set
			{
				bool oldIsNull = m_daysDueFromStart == null;
                bool newIsNull = value == null;
                if (oldIsNull != newIsNull || (!oldIsNull && m_daysDueFromStart != value))
				{
					m_daysDueFromStart = value;
					m_daysDueFromStartIsDirty = true;
				}
			}
		}		
		
		public bool IsRequired
		{
			get
			{
				return m_isRequired;
			}
			set
			{
				if(m_isRequired != value)
				{
					m_isRequired = value;
					m_isRequiredIsDirty = true;
				}
			}
		}		
		
		public bool IsAutoComplete
		{
			get
			{
				return m_isAutoComplete;
			}
			set
			{
				if(m_isAutoComplete != value)
				{
					m_isAutoComplete = value;
					m_isAutoCompleteIsDirty = true;
				}
			}
		}		
		
		public bool IsScored
		{
			get
			{
				return m_isScored;
			}
			set
			{
				if(m_isScored != value)
				{
					m_isScored = value;
					m_isScoredIsDirty = true;
				}
			}
		}		
		
		public Int32? NumOfFileToUploaded
		{
			get
			{
				return m_numOfFileToUploaded;
			}
			set
			{
				bool oldIsNull = m_numOfFileToUploaded == null;
                bool newIsNull = value == null;
                if (oldIsNull != newIsNull || (!oldIsNull && m_numOfFileToUploaded != value))
				{
					m_numOfFileToUploaded = value;
					m_numOfFileToUploadedIsDirty = true;
				}
			}
		}		
		
		public string YesMessage
		{
			get
			{
				return m_yesMessage;
			}
			set
			{
				if(m_yesMessage != value)
				{
					m_yesMessage = value;
					m_yesMessageIsDirty = true;
				}
			}
		}		
		
		public string NoMessage
		{
			get
			{
				return m_noMessage;
			}
			set
			{
				if(m_noMessage != value)
				{
					m_noMessage = value;
					m_noMessageIsDirty = true;
				}
			}
		}		
		
		public bool RequireAcknowledgement
		{
			get
			{
				return m_requireAcknowledgement;
			}
			set
			{
				if(m_requireAcknowledgement != value)
				{
					m_requireAcknowledgement = value;
					m_requireAcknowledgementIsDirty = true;
				}
			}
		}		
		
		public string AcceptableUploadFileExtensions
		{
			get
			{
				return m_acceptableUploadFileExtensions;
			}
			set
			{
				if(m_acceptableUploadFileExtensions != value)
				{
					m_acceptableUploadFileExtensions = value;
					m_acceptableUploadFileExtensionsIsDirty = true;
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
				if(m_mainSystemID != value)
				{
					m_mainSystemID = value;
					m_mainSystemIDIsDirty = true;
				}
			}
		}				
		#endregion
		#region Constructors
		/// <summary>
		/// sqlite-net needs a parameterless constructor to build objects for Table&lt;T&gt;() and
		/// Query&lt;T&gt;(). Objects built this way start with every field at its default and
		/// nothing dirty.
		/// </summary>
		public Assignment()
		{
			// Dummy Constructor
		}
		
		/// <summary>
		/// Writes the backing fields directly, not through the setters. A freshly built object
		/// therefore reports IsDirty false and keeps AssignmentID at 0 until it is saved.
		/// </summary>
		public Assignment(string NewAssignmentTitle, int NewAssignmentTypeID, int NewLearningActivityID, Int32? NewLearningActivityModuleID, int NewDisplayOrder, string NewAssignmentInstruction, DateTime? NewAvailableDate, DateTime? NewDueDate, Int32? NewDaysDueFromStart, bool NewIsRequired, bool NewIsAutoComplete, bool NewIsScored, Int32? NewNumOfFileToUploaded, string NewYesMessage, string NewNoMessage, bool NewRequireAcknowledgement, string NewAcceptableUploadFileExtensions, int NewMainSystemID)
		{
			m_assignmentTitle = NewAssignmentTitle;
			m_assignmentTypeID = NewAssignmentTypeID;
			m_learningActivityID = NewLearningActivityID;
			m_learningActivityModuleID = NewLearningActivityModuleID;
			m_displayOrder = NewDisplayOrder;
			m_assignmentInstruction = NewAssignmentInstruction;
			m_availableDate = NewAvailableDate;
			m_dueDate = NewDueDate;
			m_daysDueFromStart = NewDaysDueFromStart;
			m_isRequired = NewIsRequired;
			m_isAutoComplete = NewIsAutoComplete;
			m_isScored = NewIsScored;
			m_numOfFileToUploaded = NewNumOfFileToUploaded;
			m_yesMessage = NewYesMessage;
			m_noMessage = NewNoMessage;
			m_requireAcknowledgement = NewRequireAcknowledgement;
			m_acceptableUploadFileExtensions = NewAcceptableUploadFileExtensions;
			m_mainSystemID = NewMainSystemID;
		}
		#endregion
		#region Object Implementation Overrides
		
		/// <summary>
		/// Exposes AssignmentID to DbModelBase as the row key.
		/// </summary>
		public override int PrimaryKey
		{
			get
			{
				return AssignmentID;
			}
		}
		
		/// <summary>
		/// True if any one of the 18 column flags is set. AssignmentID is not part of the check.
		/// </summary>
		public override bool IsDirty
		{
			get
			{
				return m_assignmentTitleIsDirty ||
				m_assignmentTypeIDIsDirty ||
				m_learningActivityIDIsDirty ||
				m_learningActivityModuleIDIsDirty ||
				m_displayOrderIsDirty ||
				m_assignmentInstructionIsDirty ||
				m_availableDateIsDirty ||
				m_dueDateIsDirty ||
				m_daysDueFromStartIsDirty ||
				m_isRequiredIsDirty ||
				m_isAutoCompleteIsDirty ||
				m_isScoredIsDirty ||
				m_numOfFileToUploadedIsDirty ||
				m_yesMessageIsDirty ||
				m_noMessageIsDirty ||
				m_requireAcknowledgementIsDirty ||
				m_acceptableUploadFileExtensionsIsDirty ||
				m_mainSystemIDIsDirty;
			}
		}		
		
		protected override DbModelBase.ModelChangeTracker ModelChangeManager
		{
			get
			{
				return m_objectChangeTracker;
			}
		}
		
		/// <summary>
		/// Resets only the flags and leaves every value as it is.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_assignmentTitleIsDirty = false;
			m_assignmentTypeIDIsDirty = false;
			m_learningActivityIDIsDirty = false;
			m_learningActivityModuleIDIsDirty = false;
			m_displayOrderIsDirty = false;
			m_assignmentInstructionIsDirty = false;
			m_availableDateIsDirty = false;
			m_dueDateIsDirty = false;
			m_daysDueFromStartIsDirty = false;
			m_isRequiredIsDirty = false;
			m_isAutoCompleteIsDirty = false;
			m_isScoredIsDirty = false;
			m_numOfFileToUploadedIsDirty = false;
			m_yesMessageIsDirty = false;
			m_noMessageIsDirty = false;
			m_requireAcknowledgementIsDirty = false;
			m_acceptableUploadFileExtensionsIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}		
		
		/// <summary>
		/// Receives a change to another Assignment through the shared tracker. An event raised by
		/// this same instance is ignored, because its values are already current.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			Assignment changedObject = sender as Assignment;			
			if (this == changedObject)
			{
				return;
			}			
			
			// Each field is copied only when its flag is clear, so unsaved local edits win. For
			// example, if the title was edited here and another instance changes both the title
			// and the due date, only the due date is taken over. Writes go to the fields directly,
			// so no flag becomes set.
			if (!m_assignmentTitleIsDirty)
			{
				m_assignmentTitle = changedObject.AssignmentTitle;
			}
			
			if (!m_assignmentTypeIDIsDirty)
			{
				m_assignmentTypeID = changedObject.AssignmentTypeID;
			}
			
			if (!m_learningActivityIDIsDirty)
			{
				m_learningActivityID = changedObject.LearningActivityID;
			}
			
			if (!m_learningActivityModuleIDIsDirty)
			{
				m_learningActivityModuleID = changedObject.LearningActivityModuleID;
			}
			
			if (!m_displayOrderIsDirty)
			{
				m_displayOrder = changedObject.DisplayOrder;
			}
			
			if (!m_assignmentInstructionIsDirty)
			{
				m_assignmentInstruction = changedObject.AssignmentInstruction;
			}
			
			if (!m_availableDateIsDirty)
			{
				m_availableDate = changedObject.AvailableDate;
			}
			
			if (!m_dueDateIsDirty)
			{
				m_dueDate = changedObject.DueDate;
			}
			
			if (!m_daysDueFromStartIsDirty)
			{
				m_daysDueFromStart = changedObject.DaysDueFromStart;
			}
			
			if (!m_isRequiredIsDirty)
			{
				m_isRequired = changedObject.IsRequired;
			}
			
			if (!m_isAutoCompleteIsDirty)
			{
				m_isAutoComplete = changedObject.IsAutoComplete;
			}
			
			if (!m_isScoredIsDirty)
			{
				m_isScored = changedObject.IsScored;
			}
			
			if (!m_numOfFileToUploadedIsDirty)
			{
				m_numOfFileToUploaded = changedObject.NumOfFileToUploaded;
			}
			
			if (!m_yesMessageIsDirty)
			{
				m_yesMessage = changedObject.YesMessage;
			}
			
			if (!m_noMessageIsDirty)
			{
				m_noMessage = changedObject.NoMessage;
			}
			
			if (!m_requireAcknowledgementIsDirty)
			{
				m_requireAcknowledgement = changedObject.RequireAcknowledgement;
			}
			
			if (!m_acceptableUploadFileExtensionsIsDirty)
			{
				m_acceptableUploadFileExtensions = changedObject.AcceptableUploadFileExtensions;
			}
			
			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = changedObject.MainSystemID;
			}
		}
		#endregion
		#region Parent Overrides
		/// <summary>
		/// Adds nothing to the base save and returns whatever base.Save returns.
		/// </summary>
		public override int Save()
		{
			return base.Save();
		}
		
		/// <summary>
		/// Passes the typed list on to the base batch save.
		/// </summary>
		public static void SaveAll(List<Assignment> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		#endregion
#region Static Methods

		/// <summary>
		/// ToList runs inside the lock, so the whole table is read while Repository.Locker is held.
		/// </summary>
		public static List<Assignment> GetAllAssignments()
        {			
			lock (MelviTec.BusinessModel.Repository.Locker)
			{
                return Repository.Instance.Table<Assignment>().Select(i => i).ToList();
			}			
		}		
		/// <summary>
		/// GetFirstAssignmentBySQL locks Repository.Locker again. C# locks are re-entrant on the
		/// same thread, so this nesting does not block.
		/// </summary>
		public static Assignment GetAssignmentByAssignmentID(int AssignmentID)
        {
			lock (MelviTec.BusinessModel.Repository.Locker)
			{
                var sql = string.Format("select * from tblAssignment where pkAssignmentID = {0}", AssignmentID);
                return GetFirstAssignmentBySQL(sql);
			}			
		}		
		public static List<Assignment> GetAssignmentsByAssignmentIDs(List<int> AssignmentIDs)
        {
            // A null or empty list returns an empty list without running a query. An empty IN list
            // is never sent.
            if (AssignmentIDs == null || AssignmentIDs.Count == 0)
            {
                return new List<Assignment>();
            }

			// IDs [4, 9] give "in (4,9)". Rows come back in SQLite's order, not the order of the
			// list.
			var sql = string.Format("select * from tblAssignment where pkAssignmentID in ({0})", String.Join(",", AssignmentIDs.ToArray()));
            return GetAssignmentsBySQL(sql);
		}

        /// <summary>
        /// Reads two integer columns per row into a map keyed by pkAssignmentID.
        /// </summary>
        public static Dictionary<int, int> GetAssignmentIDToMainSystemIDMap()
        {
            string sql = "SELECT pkAssignmentID, MainSystemID FROM tblAssignment";
            return SQL.ExecuteIntIntDictionary(sql);
        }		
        
        /// <summary>
        /// The same pair as above with the columns swapped, so MainSystemID values become the keys.
        /// </summary>
        public static Dictionary<int, int> GetMainSystemIDToAssignmentIDMap()
        {
            string sql = "SELECT MainSystemID, pkAssignmentID FROM tblAssignment";
            return SQL.ExecuteIntIntDictionary(sql);
		}		

		/// <summary>
		/// Every list lookup in this class ends here. The SQL must return tblAssignment columns so
		/// that sqlite-net can match them to properties by column name.
		/// </summary>
		public static List<Assignment> GetAssignmentsBySQL(string sql)
		{
			lock (MelviTec.BusinessModel.Repository.Locker)
            {
                return Repository.Instance.Query<Assignment>(sql).ToList();
            }
		}

		/// <summary>
		/// Returns null when no row matches. When several rows match, only the first in result
		/// order is returned.
		/// </summary>
		public static Assignment GetFirstAssignmentBySQL(string sql)
		{
            lock (Repository.Locker)
			{
				List<Assignment> modelList = GetAssignmentsBySQL(sql);
                if (modelList == null || modelList.Count == 0)
                {
                    return null;
                }
                return modelList[0];
            }
        }

		/// <summary>
		/// Removes all listed rows in one statement. IDs [3, 5] become "IN(3,5)".
		/// </summary>
		public static void DeleteAssignmentByAssignmentIDList(List<int> aAssignmentIDList)
        {
            var sql = string.Format("DELETE FROM tblAssignment WHERE pkAssignmentID IN({0})", String.Join(",", aAssignmentIDList));
            SQL.ExecuteNonQuery(sql);
        }
#endregion
		// FK
		public static List<Assignment> GetAssignmentsByLearningActivityModuleID(int LearningActivityModuleID)
		{
            // Returns an empty list when no assignment references the given module.
            var sql = "select * from tblAssignment where fkLearningActivityModuleID = " + LearningActivityModuleID;
            return GetAssignmentsBySQL(sql);
		}
		// FK
		public static List<Assignment> GetAssignmentsByLearningActivityID(int LearningActivityID)
		{
            var sql = "select * from tblAssignment where fkLearningActivityID = " + LearningActivityID;
            return GetAssignmentsBySQL(sql);
		}
		// FK
		public static List<Assignment> GetAssignmentsByAssignmentTypeID(int AssignmentTypeID)
		{
            var sql = "select * from tblAssignment where fkAssignmentTypeID = " + AssignmentTypeID;
            return GetAssignmentsBySQL(sql);
		}
	
	
	}
}
