/*
 * Represents a row of tblUserLearningActivityStatus whose single editable field, StatusName,
 * carries its own dirty flag, plus static helpers to load, save and delete such rows. Reads go
 * through Repository.Instance while holding Repository.Locker, and the id-based lookups reduce to
 * SQL text handled by GetUserLearningActivityStatussBySQL. The flag set by the setter is what
 * IsDirty reports, what UnsetDirtyFlag resets, and what HandleObjectChanged checks before taking a
 * value from another instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	///<summary>
	///Current status of user on a learning activity/assessment
	///</summary>
	[Table("tblUserLearningActivityStatus")]
	public class UserLearningActivityStatus : DbModelBase
	{
		/// <summary>
		/// One tracker per type, shared by every instance because the field is static; the base
		/// class reaches it through ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
		[PrimaryKey, AutoIncrement, Column("pkUserLearningActivityStatusID")]
		public int UserLearningActivityStatusID { get; set; }

		private string m_statusName;
		private bool m_statusNameIsDirty;
		public string StatusName
		{
			get { return m_statusName; }
			set
			{
				// Comparing first means reassigning an equal string, or null to null, does not set
				// the dirty flag.
				if (m_statusName != value)
				{
					m_statusName = value;
					m_statusNameIsDirty = true;
				}
			}
		}		
		
		public UserLearningActivityStatus() { }
		public UserLearningActivityStatus(string NewStatusName)
		{
			// Sets the field without the property, leaving the new object clean.
			m_statusName = NewStatusName;
		}
		public override int PrimaryKey
		{
			// Reads the auto-increment key, which is the int default 0 on an object that has not
			// had it assigned.
			get { return this.UserLearningActivityStatusID; }
		}
		public override bool IsDirty
		{
			get { return m_statusNameIsDirty; }
		}
		/// <summary>
		/// Gets the model change manager.
		/// </summary>
		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}
		/// <summary>
		/// Handles unsetting the dirty flags.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_statusNameIsDirty = false;
		}
		/// <summary>
		/// Handles the object changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			UserLearningActivityStatus anotherObject = sender as UserLearningActivityStatus;
			if (this == anotherObject)
			{
				return;
			}
			// Only when StatusName has no pending local edit is it refreshed from the changed
			// object.
			if (!m_statusNameIsDirty) { m_statusName = anotherObject.StatusName; }
		}

		public override int Save()
		{
			return base.Save();
		}
		
		public static void SaveAll(List<UserLearningActivityStatus> modelList)
		{
			SaveAll<UserLearningActivityStatus>(modelList);
		}
		
		public static List<UserLearningActivityStatus> GetAllUserLearningActivityStatuss()
		{
			lock (Repository.Locker)
			{
				// ToList runs the query and fills the list before the lock is released, so no
				// deferred read happens outside Locker.
				return Repository.Instance.Table<UserLearningActivityStatus>().Select(i => i).ToList();
			}
		}
		
		public static UserLearningActivityStatus GetUserLearningActivityStatusByUserLearningActivityStatusID(int UserLearningActivityStatusID)
		{
			lock (Repository.Locker)
			{
				string sql = string.Format("select * from tblUserLearningActivityStatus where pkUserLearningActivityStatusID = {0}", UserLearningActivityStatusID);
				// Returns null when no row has this id, as GetFirstUserLearningActivityStatusBySQL
				// yields null for an empty result.
				return GetFirstUserLearningActivityStatusBySQL(sql);
			}
		}
		
		public static List<UserLearningActivityStatus> GetUserLearningActivityStatussByUserLearningActivityStatusIDs(List<int> UserLearningActivityStatusIDs)
		{
			if (UserLearningActivityStatusIDs == null || UserLearningActivityStatusIDs.Count == 0)
				return new List<UserLearningActivityStatus>();
			// The ids are joined with commas, e.g. [2, 5, 9] gives "in (2,5,9)".
			string sql = string.Format("select * from tblUserLearningActivityStatus where pkUserLearningActivityStatusID in ({0})", string.Join(",", UserLearningActivityStatusIDs.ToArray()));
			return GetUserLearningActivityStatussBySQL(sql);
		}
		
		public static List<UserLearningActivityStatus> GetUserLearningActivityStatussBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				var result = Repository.Instance.Query<UserLearningActivityStatus>(sql);
				return result.ToList();
			}
		}
		
		public static UserLearningActivityStatus GetFirstUserLearningActivityStatusBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				var result = GetUserLearningActivityStatussBySQL(sql);
				if ((result == null) || (result.Count == 0)) return null;
				return result[0];
			}
		}
		
		public static void DeleteUserLearningActivityStatusByUserLearningActivityStatusIDList(List<int> aUserLearningActivityStatusIDList)
		{
			// Runs the delete through SQL.ExecuteNonQuery without taking Repository.Locker here.
			string sql = string.Format("DELETE FROM tblUserLearningActivityStatus WHERE pkUserLearningActivityStatusID IN({0})", string.Join(",", aUserLearningActivityStatusIDList));
			SQL.ExecuteNonQuery(sql);
		}
	}
}
