using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Records that a user has seen a tutorial (a row of tblTutorial), so it is not shown again.
	/// </summary>
	[Table("tblUserTutorial")]
	public class UserTutorial : DbModelBase
	{
		/// <summary>
		/// Shared by all instances so a save of one copy can refresh other in-memory copies of the
		/// same row.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// Tutorial codes (tblTutorial.TutorialCode) of the question screen's tutorials.
		/// </summary>
		public enum TutorialCodeE
		{
			Toolbar = Constant.TutorialCode.QuestionInterfaceTutorial,
			GestureSubmitAnswer = Constant.TutorialCode.SwipeQuestionTutorial
		}

		#region Model properties

		[PrimaryKey, AutoIncrement, Column("pkUserTutorialID")]
		public int UserTutorialID { get; set; }

		private int m_userID;
		private bool m_userIDIsDirty = false;

		[Column("fkUserID")]
		public int UserID
		{
			get { return m_userID; }
			set
			{
				if (m_userID != value)
				{
					m_userID = value;
					m_userIDIsDirty = true;
				}
			}
		}

		private int m_tutorialID;
		private bool m_tutorialIDIsDirty = false;

		[Column("fkTutorialID")]
		public int TutorialID
		{
			get { return m_tutorialID; }
			set
			{
				if (m_tutorialID != value)
				{
					m_tutorialID = value;
					m_tutorialIDIsDirty = true;
				}
			}
		}

		#endregion // Model properties

		#region Inherited DbModelBase Methods

		public override int PrimaryKey { get { return UserTutorialID; } }

		public override bool IsDirty
		{
			get { return
					m_userIDIsDirty
					|| m_tutorialIDIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			m_userIDIsDirty = false;
			m_tutorialIDIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as UserTutorial;

			if (this == obj)
			{
				return;
			}

			if (!m_userIDIsDirty)
			{
				m_userID = obj.UserID;
			}

			if (!m_tutorialIDIsDirty)
			{
				m_tutorialID = obj.TutorialID;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		public override int Save()
		{
			return base.Save();
		}

		/// <summary>
		/// Runs a SELECT on tblUserTutorial; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<UserTutorial> GetUserTutorialsBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<UserTutorial>(sql, args);
			}
		}

		public static UserTutorial GetUserTutorialByUserIDAndTutorialID(int aUserID, int aTutorialID)
		{
			return GetUserTutorialsBySQL("SELECT * FROM tblUserTutorial WHERE fkUserID = ? AND fkTutorialID = ?", aUserID, aTutorialID).FirstOrDefault();
		}

		public static UserTutorial GetUserTutorialByUserIDAndTutorialCode(int aUserID, int aTutorialCode)
		{
			return GetUserTutorialsBySQL("SELECT tblUserTutorial.* FROM tblUserTutorial INNER JOIN tblTutorial ON tblUserTutorial.fkTutorialID = tblTutorial.pkTutorialID WHERE tblUserTutorial.fkUserID = ? AND tblTutorial.TutorialCode = ?", aUserID, aTutorialCode).FirstOrDefault();
		}

		#endregion
	}
}
