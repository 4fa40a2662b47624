using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using SQLite;
using MelviTec.BusinessModel;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Defines a class that follows DbModelBase patterns.
	/// </summary>
	[Table("tblTimedReleaseItem")]
	public class TimedReleaseItem : DbModelBase
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="T:TimedReleaseItem"/> class.
		/// </summary>
		public TimedReleaseItem()
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="T:TimedReleaseItem"/> class using parameters.
		/// </summary>
		/// <param name="NewTimedReleaseScheduleID">The new TimedReleaseScheduleID value.</param>
		/// <param name="NewLearningActivityID">The new LearningActivityID value.</param>
		/// <param name="NewAvailabilityDate">The new AvailabilityDate value.</param>
		/// <param name="NewTriggeringLearningActivityID">The new TriggeringLearningActivityID value.</param>
		/// <param name="NewOffsetInDays">The new OffsetInDays value.</param>
		/// <param name="NewMainSystemID">The new MainSystemID value.</param>
		public TimedReleaseItem(int NewTimedReleaseScheduleID, int NewLearningActivityID, DateTime? NewAvailabilityDate, int? NewTriggeringLearningActivityID, int? NewOffsetInDays, int NewMainSystemID)
		{
			// Fields are assigned directly, not through the properties, so a freshly constructed
			// item reports IsDirty as false until a property is changed.
			m_timedReleaseScheduleID = NewTimedReleaseScheduleID;
			m_learningActivityID = NewLearningActivityID;
			m_availabilityDate = NewAvailabilityDate;
			m_triggeringLearningActivityID = NewTriggeringLearningActivityID;
			m_offsetInDays = NewOffsetInDays;
			m_mainSystemID = NewMainSystemID;
		}
		#endregion // Constructors

		#region Model Properties
		/// <summary>
		/// Gets or sets the TimedReleaseItemID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "pkTimedReleaseItemID" column in the "tblTimedReleaseItem" table.</remarks>
		[PrimaryKey, AutoIncrement]
		[Column("pkTimedReleaseItemID")]
		public int TimedReleaseItemID { get; set; }
		
		/// <summary>
		/// Every mapped field is paired with a dirty flag that only its setter raises; IsDirty and
		/// HandleObjectChanged both depend on that pairing.
		/// </summary>
		private int m_timedReleaseScheduleID;
		private bool m_timedReleaseScheduleIDIsDirty = false;
		/// <summary>
		/// Gets or sets the TimedReleaseScheduleID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "fkTimedReleaseScheduleID" column in the "tblTimedReleaseItem" table.</remarks>
		[Column("fkTimedReleaseScheduleID")]
		public int TimedReleaseScheduleID
		{
			get { return m_timedReleaseScheduleID; }
			set 
			{
				// Assigning the value a field already holds leaves its flag alone, so setting an
				// unchanged value does not make the item need saving.
				if (m_timedReleaseScheduleID != value)
				{
					m_timedReleaseScheduleID = value;
					m_timedReleaseScheduleIDIsDirty = true;
				}
			}
		}
		
		private int m_learningActivityID;
		private bool m_learningActivityIDIsDirty = false;
		/// <summary>
		/// Gets or sets the LearningActivityID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "fkLearningActivityID" column in the "tblTimedReleaseItem" table.</remarks>
		[Column("fkLearningActivityID")]
		public int LearningActivityID
		{
			get { return m_learningActivityID; }
			set 
			{
				if (m_learningActivityID != value)
				{
					m_learningActivityID = value;
					m_learningActivityIDIsDirty = true;
				}
			}
		}
		
		/// <summary>
		/// Carries no Column attribute, so sqlite-net maps it to a column of the same name;
		/// renaming the property would also rename the column it reads and writes.
		/// </summary>
		private DateTime? m_availabilityDate;
		private bool m_availabilityDateIsDirty = false;
		/// <summary>
		/// Gets or sets the AvailabilityDate
		/// </summary>
		/// <Value>The value must be able to convert to DateTime.</Value>
		/// <remarks>This property corresponds to the "AvailabilityDate" column in the "tblTimedReleaseItem" table.</remarks>
		public DateTime? AvailabilityDate
		{
			get { return m_availabilityDate; }
			set 
			{
				if (m_availabilityDate != value)
				{
					m_availabilityDate = value;
					m_availabilityDateIsDirty = true;
				}
			}
		}
		
		private int? m_triggeringLearningActivityID;
		private bool m_triggeringLearningActivityIDIsDirty = false;
		/// <summary>
		/// Gets or sets the TriggeringLearningActivityID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "fkTriggeringLearningActivityID" column in the "tblTimedReleaseItem" table.</remarks>
		[Column("fkTriggeringLearningActivityID")]
		public int? TriggeringLearningActivityID
		{
			get { return m_triggeringLearningActivityID; }
			set 
			{
				if (m_triggeringLearningActivityID != value)
				{
					m_triggeringLearningActivityID = value;
					m_triggeringLearningActivityIDIsDirty = true;
				}
			}
		}
		
		/// <summary>
		/// Like AvailabilityDate, the column name here comes from the property name, so a rename
		/// moves the mapping.
		/// </summary>
		private int? m_offsetInDays;
		private bool m_offsetInDaysIsDirty = false;
		/// <summary>
		/// Gets or sets the OffsetInDays
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "OffsetInDays" column in the "tblTimedReleaseItem" table.</remarks>
		public int? OffsetInDays
		{
			get { return m_offsetInDays; }
			set 
			{
				if (m_offsetInDays != value)
				{
					m_offsetInDays = value;
					m_offsetInDaysIsDirty = true;
				}
			}
		}
		
		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;
		/// <summary>
		/// Gets or sets the MainSystemID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "MainSystemID" column in the "tblTimedReleaseItem" table.</remarks>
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
		
		#endregion // Model Properties

		#region DbModelBase Members
		/// <summary>
		/// Gets the primary key for this instance. For newly instantiated objects,
		/// this will be zero.
		/// </summary>
		/// <value>The primary key of this record.</value>
		public override int PrimaryKey
		{
			// Stays zero until the row has been inserted and the AutoIncrement key is assigned, so
			// zero marks an item that has never been saved.
			get { return TimedReleaseItemID; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance needs to be saved to the database.
		/// </summary>
		/// <value>A boolean value indicating if this instance needs to be saved or not.</value>
		public override bool IsDirty
		{
			get 
			{
				// A new dirty field must be added here and in UnsetDirtyFlag, or changes to it
				// will not cause a save and its flag will never clear.
				return m_timedReleaseScheduleIDIsDirty || m_learningActivityIDIsDirty || m_availabilityDateIsDirty || m_triggeringLearningActivityIDIsDirty || m_offsetInDaysIsDirty || m_mainSystemIDIsDirty;
			}
		}

		/// <summary>
		/// Gets the model change manager.
		/// </summary>
		/// <value>The model change manager.</value>
		protected override ModelChangeTracker ModelChangeManager
		{
			get
			{
				return m_objectChangeTracker;
			}
		}
		
		/// <summary>
		/// Unsets the dirty flag for every field in this instance.
		/// </summary>
		/// <remarks>This method is invoked after this object is saved.</remarks>
		protected override void UnsetDirtyFlag()
		{
			// Runs after a save, so later changes from other instances can flow into this one
			// again through HandleObjectChanged.
			m_timedReleaseScheduleIDIsDirty = false;
			m_learningActivityIDIsDirty = false;
			m_availabilityDateIsDirty = false;
			m_triggeringLearningActivityIDIsDirty = false;
			m_offsetInDaysIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}
		
		/// <summary>
		/// Handles when the another instance objects has changed.
		/// </summary>
		/// <param name="sender">The object whose state was persisted.</param>
		/// <param name="e">Additional arguments to this event.</param>
		/// <remarks>If this instance is different from the instance that was changed,
		/// this instance is updated with the state of the foreign instance as long as
		/// this instance has not been modified since it's read from the SQLite database file.</remarks>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			// Only the fields whose flags are clear are copied, so local edits that have not been
			// saved win over a change saved elsewhere.
			TimedReleaseItem instance = sender as TimedReleaseItem;
			// The `as` cast gives null for a sender of another type, and that null is then
			// dereferenced below.
			if (this == instance)
			{
				return;
			}
			
			if (!m_timedReleaseScheduleIDIsDirty)
			{
				m_timedReleaseScheduleID = instance.TimedReleaseScheduleID;
			}
			if (!m_learningActivityIDIsDirty)
			{
				m_learningActivityID = instance.LearningActivityID;
			}
			if (!m_availabilityDateIsDirty)
			{
				m_availabilityDate = instance.AvailabilityDate;
			}
			if (!m_triggeringLearningActivityIDIsDirty)
			{
				m_triggeringLearningActivityID = instance.TriggeringLearningActivityID;
			}
			if (!m_offsetInDaysIsDirty)
			{
				m_offsetInDays = instance.OffsetInDays;
			}
			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = instance.MainSystemID;
			}
		}

		/// <summary>
		/// Saves this instance to the SQLite database file.
		/// </summary>
		/// <returns>An integer result code.</returns>
		public override int Save()
		{
			return base.Save();
		}
		#endregion //DbModelBase Members

		#region Other Public Members
		/// <summary>
		/// Saves all the TimedReleaseItem objects in the provided list 
		/// </summary>
		/// <param name="modelList">The list to save</param>
		public static void SaveAll(List<TimedReleaseItem> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		#endregion

		#region Other Private Members
		/// <summary>
		/// Static, so every TimedReleaseItem instance shares one tracker; that sharing is what lets
		/// a save on one instance reach the others.
		/// </summary>
		private static readonly ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
		#endregion

		#region Static Repository Members
		public static List<TimedReleaseItem> GetAllTimedReleaseItems()
		{
			lock(Repository.Locker)
			{
				// Materialised with ToList while the lock is held, so the query does not run after
				// the lock is released.
				return Repository.Instance.Table<TimedReleaseItem>().Select(i => i).ToList();
			}
		}

		public static TimedReleaseItem GetTimedReleaseItemByTimedReleaseItemID(int TimedReleaseItemID)
		{
			lock(Repository.Locker)
			{
				// The integer key is written straight into the SQL text; a key that matches
				// nothing gives null rather than an exception.
				string sql = string.Format("select * from tblTimedReleaseItem where pkTimedReleaseItemID = {0}", TimedReleaseItemID);				
				return GetFirstTimedReleaseItemBySQL(sql); 
			}
		}

		public static List<TimedReleaseItem> GetTimedReleaseItemsByTimedReleaseItemIDs(List<int> TimedReleaseItemIDs)
		{
			// Returns early because an empty list would produce the invalid SQL "in ()".
			if (TimedReleaseItemIDs == null || TimedReleaseItemIDs.Count == 0)
				return new List<TimedReleaseItem>();
			// Example: IDs 3, 7 and 9 produce "in (3,7,9)". Duplicate IDs do no harm, and the
			// order of the results does not follow the list.
			string sql = string.Format("select * from tblTimedReleaseItem where pkTimedReleaseItemID in ({0})", string.Join(",", TimedReleaseItemIDs.ToArray()));
			return GetTimedReleaseItemsBySQL(sql);
		}

		/// <summary>
		/// Gives local key to MainSystemID. If several rows share one MainSystemID, the reverse map
		/// below cannot hold them all.
		/// </summary>
		public static Dictionary<int, int> GetTimedReleaseItemIDToMainSystemIDMap()
		{
			string sql = "SELECT pkTimedReleaseItemID, MainSystemID FROM tblTimedReleaseItem";
			return SQL.ExecuteIntIntDictionary(sql);
		}

		public static Dictionary<int, int> GetMainSystemIDToTimedReleaseItemIDMap()
		{
			string sql = "SELECT MainSystemID, pkTimedReleaseItemID FROM tblTimedReleaseItem";
			return SQL.ExecuteIntIntDictionary(sql);
		}

		public static List<TimedReleaseItem> GetTimedReleaseItemsBySQL(string sql)
		{
			lock(Repository.Locker)
			{
				return Repository.Instance.Query<TimedReleaseItem>(sql).ToList();    
			}
		}
		
		public static TimedReleaseItem GetFirstTimedReleaseItemBySQL(string sql)
		{
			// Repository.Locker is taken again inside GetTimedReleaseItemsBySQL; this nesting
			// works only while that lock allows re-entry, which C# lock on one object does.
			lock (Repository.Locker)
			{
				var results = GetTimedReleaseItemsBySQL(sql);
				if ( results == null || results.Count == 0 ) return null;
				return results[0];
			}
		}
		
		public static void DeleteTimedReleaseItemByTimedReleaseItemIDList(List<int> aTimedReleaseItemIDList)
		{
			// Has no empty-list check; an empty or null list yields "IN()" or a failed Join.
			string sql = string.Format("DELETE FROM tblTimedReleaseItem WHERE pkTimedReleaseItemID IN({0})",string.Join(",", aTimedReleaseItemIDList));
			SQL.ExecuteNonQuery(sql);
		}
		
		public static List<TimedReleaseItem> GetTimedReleaseItemsByTriggeringLearningActivityID(int TriggeringLearningActivityID)
		{
			// Rows whose trigger column is NULL, such as items released on a fixed date, are never
			// matched by this equality test.
			string sql = "select * from tblTimedReleaseItem where fkTriggeringLearningActivityID = " + TriggeringLearningActivityID.ToString();
			return GetTimedReleaseItemsBySQL(sql);
		}
		
		public static List<TimedReleaseItem> GetTimedReleaseItemsByLearningActivityID(int LearningActivityID)
		{
			string sql = "select * from tblTimedReleaseItem where fkLearningActivityID = " + LearningActivityID.ToString();
			return GetTimedReleaseItemsBySQL(sql);
		}
		
		public static List<TimedReleaseItem> GetTimedReleaseItemsByTimedReleaseScheduleID(int TimedReleaseScheduleID)
		{
			string sql = "select * from tblTimedReleaseItem where fkTimedReleaseScheduleID = " + TimedReleaseScheduleID.ToString();
			return GetTimedReleaseItemsBySQL(sql);
		}
		#endregion // Static Repository Members
	}
}
