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
	[Table("tblTimedReleaseSchedule")]
	public class TimedReleaseSchedule : DbModelBase
	{
		/// <summary>
		/// Returns only the first schedule found; when several schedules point to one activity,
		/// which one comes back is not defined because the query has no ORDER BY.
		/// </summary>
		public static TimedReleaseSchedule GetTimedReleaseScheduleByLearningActivityID(int aLearningActivityID)
		{
			string sql = "SELECT * FROM tblTimedReleaseSchedule WHERE fkLearningActivityID = " + aLearningActivityID.ToString();
			return GetFirstTimedReleaseScheduleBySQL(sql);
		}
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="T:TimedReleaseSchedule"/> class.
		/// </summary>
		public TimedReleaseSchedule()
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="T:TimedReleaseSchedule"/> class using parameters.
		/// </summary>
		/// <param name="NewTimedReleaseScheduleTypeID">The new TimedReleaseScheduleTypeID value.</param>
		/// <param name="NewLearningActivityTrackID">The new LearningActivityTrackID value.</param>
		/// <param name="NewLearningActivityID">The new LearningActivityID value.</param>
		/// <param name="NewScheduleName">The new ScheduleName value.</param>
		/// <param name="NewMainSystemID">The new MainSystemID value.</param>
		public TimedReleaseSchedule(int NewTimedReleaseScheduleTypeID, int? NewLearningActivityTrackID, int? NewLearningActivityID, string NewScheduleName, int NewMainSystemID)
		{
			// Fields are set directly, so a newly constructed schedule is not dirty until a
			// property changes.
			m_timedReleaseScheduleTypeID = NewTimedReleaseScheduleTypeID;
			m_learningActivityTrackID = NewLearningActivityTrackID;
			m_learningActivityID = NewLearningActivityID;
			m_scheduleName = NewScheduleName;
			m_mainSystemID = NewMainSystemID;
		}
		#endregion // Constructors

		#region Model Properties
		/// <summary>
		/// Gets or sets the TimedReleaseScheduleID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "pkTimedReleaseScheduleID" column in the "tblTimedReleaseSchedule" table.</remarks>
		[PrimaryKey, AutoIncrement]
		[Column("pkTimedReleaseScheduleID")]
		public int TimedReleaseScheduleID { get; set; }
		
		/// <summary>
		/// Each mapped field has a dirty flag that only its setter raises; IsDirty, UnsetDirtyFlag
		/// and HandleObjectChanged must all list the same fields.
		/// </summary>
		private int m_timedReleaseScheduleTypeID;
		private bool m_timedReleaseScheduleTypeIDIsDirty = false;
		/// <summary>
		/// Gets or sets the TimedReleaseScheduleTypeID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "fkTimedReleaseScheduleTypeID" column in the "tblTimedReleaseSchedule" table.</remarks>
		[Column("fkTimedReleaseScheduleTypeID")]
		public int TimedReleaseScheduleTypeID
		{
			get { return m_timedReleaseScheduleTypeID; }
			set 
			{
				if (m_timedReleaseScheduleTypeID != value)
				{
					m_timedReleaseScheduleTypeID = value;
					m_timedReleaseScheduleTypeIDIsDirty = true;
				}
			}
		}
		
		private int? m_learningActivityTrackID;
		private bool m_learningActivityTrackIDIsDirty = false;
		/// <summary>
		/// Gets or sets the LearningActivityTrackID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "fkLearningActivityTrackID" column in the "tblTimedReleaseSchedule" table.</remarks>
		[Column("fkLearningActivityTrackID")]
		public int? LearningActivityTrackID
		{
			get { return m_learningActivityTrackID; }
			set 
			{
				if (m_learningActivityTrackID != value)
				{
					m_learningActivityTrackID = value;
					m_learningActivityTrackIDIsDirty = true;
				}
			}
		}
		
		private int? m_learningActivityID;
		private bool m_learningActivityIDIsDirty = false;
		/// <summary>
		/// Gets or sets the LearningActivityID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "fkLearningActivityID" column in the "tblTimedReleaseSchedule" table.</remarks>
		[Column("fkLearningActivityID")]
		public int? LearningActivityID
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
		/// Carries no Column attribute, so the column name is taken from the property name.
		/// </summary>
		private string m_scheduleName;
		private bool m_scheduleNameIsDirty = false;
		/// <summary>
		/// Gets or sets the ScheduleName
		/// </summary>
		/// <Value>The value must be a string.</Value>
		/// <remarks>This property corresponds to the "ScheduleName" column in the "tblTimedReleaseSchedule" table.</remarks>
		public string ScheduleName
		{
			get { return m_scheduleName; }
			set 
			{
				// This is ordinal string comparison; assigning null over null, or an equal string,
				// leaves the flag clear.
				if (m_scheduleName != value)
				{
					m_scheduleName = value;
					m_scheduleNameIsDirty = true;
				}
			}
		}
		
		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;
		/// <summary>
		/// Gets or sets the MainSystemID
		/// </summary>
		/// <Value>The value must be an integer.</Value>
		/// <remarks>This property corresponds to the "MainSystemID" column in the "tblTimedReleaseSchedule" table.</remarks>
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
			// Zero until the AutoIncrement insert assigns a key.
			get { return TimedReleaseScheduleID; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance needs to be saved to the database.
		/// </summary>
		/// <value>A boolean value indicating if this instance needs to be saved or not.</value>
		public override bool IsDirty
		{
			get 
			{
				// A newly added dirty flag must appear here too, or a change to that field will
				// not cause a save.
				return m_timedReleaseScheduleTypeIDIsDirty || m_learningActivityTrackIDIsDirty || m_learningActivityIDIsDirty || m_scheduleNameIsDirty || m_mainSystemIDIsDirty;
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
			m_timedReleaseScheduleTypeIDIsDirty = false;
			m_learningActivityTrackIDIsDirty = false;
			m_learningActivityIDIsDirty = false;
			m_scheduleNameIsDirty = false;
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
			// A sender of another type becomes null after the cast, and that null is then
			// dereferenced below.
			TimedReleaseSchedule instance = sender as TimedReleaseSchedule;
			if (this == instance)
			{
				return;
			}
			
			// Only fields without local unsaved edits take the other instance's values.
			if (!m_timedReleaseScheduleTypeIDIsDirty)
			{
				m_timedReleaseScheduleTypeID = instance.TimedReleaseScheduleTypeID;
			}
			if (!m_learningActivityTrackIDIsDirty)
			{
				m_learningActivityTrackID = instance.LearningActivityTrackID;
			}
			if (!m_learningActivityIDIsDirty)
			{
				m_learningActivityID = instance.LearningActivityID;
			}
			if (!m_scheduleNameIsDirty)
			{
				m_scheduleName = instance.ScheduleName;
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
		/// Saves all the TimedReleaseSchedule objects in the provided list 
		/// </summary>
		/// <param name="modelList">The list to save</param>
		public static void SaveAll(List<TimedReleaseSchedule> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		#endregion

		#region Other Private Members
		/// <summary>
		/// Shared by every TimedReleaseSchedule instance, so a change saved on one instance is
		/// passed to the others.
		/// </summary>
		private static readonly ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
		#endregion

		#region Static Repository Members
		public static List<TimedReleaseSchedule> GetAllTimedReleaseSchedules()
		{
			lock(Repository.Locker)
			{
				return Repository.Instance.Table<TimedReleaseSchedule>().Select(i => i).ToList();
			}
		}

		public static TimedReleaseSchedule GetTimedReleaseScheduleByTimedReleaseScheduleID(int TimedReleaseScheduleID)
		{
			lock(Repository.Locker)
			{
				// A missing key gives null.
				string sql = string.Format("select * from tblTimedReleaseSchedule where pkTimedReleaseScheduleID = {0}", TimedReleaseScheduleID);				
				return GetFirstTimedReleaseScheduleBySQL(sql); 
			}
		}

		public static List<TimedReleaseSchedule> GetTimedReleaseSchedulesByTimedReleaseScheduleIDs(List<int> TimedReleaseScheduleIDs)
		{
			// Returns early to avoid "in ()", which SQLite rejects.
			if (TimedReleaseScheduleIDs == null || TimedReleaseScheduleIDs.Count == 0)
				return new List<TimedReleaseSchedule>();
			// Example: IDs 1 and 4 give "in (1,4)". The order of the results is not tied to the
			// order of the list.
			string sql = string.Format("select * from tblTimedReleaseSchedule where pkTimedReleaseScheduleID in ({0})", string.Join(",", TimedReleaseScheduleIDs.ToArray()));
			return GetTimedReleaseSchedulesBySQL(sql);
		}

		public static Dictionary<int, int> GetTimedReleaseScheduleIDToMainSystemIDMap()
		{
			string sql = "SELECT pkTimedReleaseScheduleID, MainSystemID FROM tblTimedReleaseSchedule";
			return SQL.ExecuteIntIntDictionary(sql);
		}

		/// <summary>
		/// A MainSystemID that appears more than once cannot map to every local key.
		/// </summary>
		public static Dictionary<int, int> GetMainSystemIDToTimedReleaseScheduleIDMap()
		{
			string sql = "SELECT MainSystemID, pkTimedReleaseScheduleID FROM tblTimedReleaseSchedule";
			return SQL.ExecuteIntIntDictionary(sql);
		}

		public static List<TimedReleaseSchedule> GetTimedReleaseSchedulesBySQL(string sql)
		{
			lock(Repository.Locker)
			{
				return Repository.Instance.Query<TimedReleaseSchedule>(sql).ToList();    
			}
		}
		
		public static TimedReleaseSchedule GetFirstTimedReleaseScheduleBySQL(string sql)
		{
			// This is a nested, re-entrant acquisition of the same lock taken in
			// GetTimedReleaseSchedulesBySQL.
			lock (Repository.Locker)
			{
				var results = GetTimedReleaseSchedulesBySQL(sql);
				if ( results == null || results.Count == 0 ) return null;
				return results[0];
			}
		}
		
		public static void DeleteTimedReleaseScheduleByTimedReleaseScheduleIDList(List<int> aTimedReleaseScheduleIDList)
		{
			// With an empty list this becomes "IN()".
			string sql = string.Format("DELETE FROM tblTimedReleaseSchedule WHERE pkTimedReleaseScheduleID IN({0})",string.Join(",", aTimedReleaseScheduleIDList));
			SQL.ExecuteNonQuery(sql);
		}
		
		public static List<TimedReleaseSchedule> GetTimedReleaseSchedulesByLearningActivityID(int LearningActivityID)
		{
			// Schedules whose LearningActivityID is NULL, such as track-based ones, are not
			// matched here.
			string sql = "select * from tblTimedReleaseSchedule where fkLearningActivityID = " + LearningActivityID.ToString();
			return GetTimedReleaseSchedulesBySQL(sql);
		}
		
		public static List<TimedReleaseSchedule> GetTimedReleaseSchedulesByLearningActivityTrackID(int LearningActivityTrackID)
		{
			string sql = "select * from tblTimedReleaseSchedule where fkLearningActivityTrackID = " + LearningActivityTrackID.ToString();
			return GetTimedReleaseSchedulesBySQL(sql);
		}
		
		public static List<TimedReleaseSchedule> GetTimedReleaseSchedulesByTimedReleaseScheduleTypeID(int TimedReleaseScheduleTypeID)
		{
			string sql = "select * from tblTimedReleaseSchedule where fkTimedReleaseScheduleTypeID = " + TimedReleaseScheduleTypeID.ToString();
			return GetTimedReleaseSchedulesBySQL(sql);
		}
		#endregion // Static Repository Members
	}
}
