/*
 * Maps one row of tblUserExamStatus to an object that tracks whether StatusName has been edited,
 * and offers static helpers that read, save and delete these rows through the shared Repository.
 * Each lookup either queries the table directly or builds SQL text and passes it to
 * GetUserExamStatussBySQL, which runs it under Repository.Locker and copies the rows into a list.
 * The setter raises the dirty flag and UnsetDirtyFlag clears it. HandleObjectChanged uses that
 * flag to decide whether StatusName may be overwritten from another instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	///<summary>
	///Contains the User status for an exam/assessment
	///</summary>
	[Table("tblUserExamStatus")]
	public class UserExamStatus : DbModelBase
	{
		/// <summary>
		/// Static, so one tracker is shared by all UserExamStatus instances and handed to the base
		/// class through ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
		[PrimaryKey, AutoIncrement, Column("pkUserExamStatusID")]
		public int UserExamStatusID { get; set; }

		private string m_statusName;
		private bool m_statusNameIsDirty;
		public string StatusName
		{
			get { return m_statusName; }
			set
			{
				// Assigning the value already held leaves the flag alone, so only a real change
				// marks the object dirty.
				if (m_statusName != value)
				{
					m_statusName = value;
					m_statusNameIsDirty = true;
				}
			}
		}		
		
		public UserExamStatus() { }
		public UserExamStatus(string NewStatusName)
		{
			// Writes the backing field directly, so an object built here starts with IsDirty
			// false.
			m_statusName = NewStatusName;
		}
		public override int PrimaryKey
		{
			get { return this.UserExamStatusID; }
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
			UserExamStatus anotherObject = sender as UserExamStatus;
			if (this == anotherObject)
			{
				return;
			}
			// A locally edited value is kept until its flag is cleared; only an untouched
			// StatusName takes the other object's value.
			if (!m_statusNameIsDirty) { m_statusName = anotherObject.StatusName; }
		}

		public override int Save()
		{
			return base.Save();
		}
		
		public static void SaveAll(List<UserExamStatus> modelList)
		{
			SaveAll<UserExamStatus>(modelList);
		}
		
		public static List<UserExamStatus> GetAllUserExamStatuss()
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<UserExamStatus>().Select(i => i).ToList();
			}
		}
		
		public static UserExamStatus GetUserExamStatusByUserExamStatusID(int UserExamStatusID)
		{
			lock (Repository.Locker)
			{
				string sql = string.Format("select * from tblUserExamStatus where pkUserExamStatusID = {0}", UserExamStatusID);
				// The helper takes Repository.Locker again; a C# lock can be re-entered by the
				// thread that holds it, so this nesting does not block.
				return GetFirstUserExamStatusBySQL(sql);
			}
		}
		
		public static List<UserExamStatus> GetUserExamStatussByUserExamStatusIDs(List<int> UserExamStatusIDs)
		{
			if (UserExamStatusIDs == null || UserExamStatusIDs.Count == 0)
				return new List<UserExamStatus>();
			// For ids [3, 7] the clause becomes "in (3,7)"; empty and null lists were returned as
			// an empty result above.
			string sql = string.Format("select * from tblUserExamStatus where pkUserExamStatusID in ({0})", string.Join(",", UserExamStatusIDs.ToArray()));
			return GetUserExamStatussBySQL(sql);
		}
		
		public static List<UserExamStatus> GetUserExamStatussBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				var result = Repository.Instance.Query<UserExamStatus>(sql);
				return result.ToList();
			}
		}
		
		public static UserExamStatus GetFirstUserExamStatusBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				var result = GetUserExamStatussBySQL(sql);
				if ((result == null) || (result.Count == 0)) return null;
				return result[0];
			}
		}
		
		public static void DeleteUserExamStatusByUserExamStatusIDList(List<int> aUserExamStatusIDList)
		{
			string sql = string.Format("DELETE FROM tblUserExamStatus WHERE pkUserExamStatusID IN({0})", string.Join(",", aUserExamStatusIDList));
			SQL.ExecuteNonQuery(sql);
		}
	}
}
