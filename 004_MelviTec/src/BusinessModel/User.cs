/*
 * Stores a user as a row of tblUser, using the same pattern as the other models. Each column has a
 * backing field and a dirty flag that its setter raises only on a real change, and
 * HandleObjectChanged copies saved values into fields without unsaved edits. Rows are found by
 * local key, server ID, login name or kiosk program event, always under Repository.Locker.
 * CascadeDelete first asks each of the user's learning-activity enrolments and exam attempts for
 * its own delete statements. It then adds deletes for the other tables that hold fkUserID, an
 * update that unlinks tblAppLog, and finally the delete of the user row itself. SQL.Execute runs
 * the whole list in order in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// A user who has logged in on this device (or, in kiosk mode, a user of the kiosk's event).
	/// The server's user ID is kept in MainSystemID; users created on the device have none yet.
	/// </summary>
	[Table("tblUser")]
	public class User : DbModelBase
	{
		/// <summary>
		/// Static, so every User instance shares one tracker, and each instance passes it to the
		/// base class.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		#region Model properties

		/// <summary>
		/// This is the local key that SQLite assigns on insert. CascadeDelete puts it into its
		/// statements.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkUserID")]
		public int UserID { get; set; }

		private string m_loginName = "";
		private bool m_loginNameIsDirty = false;

		public string LoginName
		{
			get { return m_loginName; }
			set
			{
				if (m_loginName != value)
				{
					m_loginName = value;
					m_loginNameIsDirty = true;
				}
			}
		}

		private string m_password = "";
		private bool m_passwordIsDirty = false;

		public string Password
		{
			get { return m_password; }
			set
			{
				if (m_password != value)
				{
					m_password = value;
					m_passwordIsDirty = true;
				}
			}
		}

		private int? m_membershipLevelID;
		private bool m_membershipLevelIDIsDirty = false;

		[Column("fkMembershipLevelID")]
		public int? MembershipLevelID
		{
			get { return m_membershipLevelID; }
			set
			{
				if (m_membershipLevelID != value)
				{
					m_membershipLevelID = value;
					m_membershipLevelIDIsDirty = true;
				}
			}
		}

		private string m_emailAddress = "";
		private bool m_emailAddressIsDirty = false;

		public string EmailAddress
		{
			get { return m_emailAddress; }
			set
			{
				if (m_emailAddress != value)
				{
					m_emailAddress = value;
					m_emailAddressIsDirty = true;
				}
			}
		}

		private string m_userName = "";
		private bool m_userNameIsDirty = false;

		public string UserName
		{
			get { return m_userName; }
			set
			{
				if (m_userName != value)
				{
					m_userName = value;
					m_userNameIsDirty = true;
				}
			}
		}

		private string m_kioskBadgeID = "";
		private bool m_kioskBadgeIDIsDirty = false;

		public string KioskBadgeID
		{
			get { return m_kioskBadgeID; }
			set
			{
				if (m_kioskBadgeID != value)
				{
					m_kioskBadgeID = value;
					m_kioskBadgeIDIsDirty = true;
				}
			}
		}

		/// <summary>
		/// A null value never matches fkKioskProgramEventID = ?, so users without a kiosk event are
		/// never returned by GetUsersByKioskProgramEventID.
		/// </summary>
		private int? m_kioskProgramEventID;
		private bool m_kioskProgramEventIDIsDirty = false;

		[Column("fkKioskProgramEventID")]
		public int? KioskProgramEventID
		{
			get { return m_kioskProgramEventID; }
			set
			{
				if (m_kioskProgramEventID != value)
				{
					m_kioskProgramEventID = value;
					m_kioskProgramEventIDIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Nullable, because a user created on the device has no server ID. Both map methods drop
		/// rows where this column is NULL, so those users appear in neither map.
		/// </summary>
		private int? m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;

		public int? MainSystemID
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

		private DateTime m_lastLoginDate;
		private bool m_lastLoginDateIsDirty = false;

		public DateTime LastLoginDate
		{
			get { return m_lastLoginDate; }
			set
			{
				if (m_lastLoginDate != value)
				{
					m_lastLoginDate = value;
					m_lastLoginDateIsDirty = true;
				}
			}
		}

		#endregion // Model properties

		#region Inherited DbModelBase Methods

		public override int PrimaryKey { get { return UserID; } }

		/// <summary>
		/// Only these flags count as changes; UserID has no flag. A new column needs a flag here,
		/// in UnsetDirtyFlag and in HandleObjectChanged.
		/// </summary>
		public override bool IsDirty
		{
			get { return
					m_loginNameIsDirty
					|| m_passwordIsDirty
					|| m_membershipLevelIDIsDirty
					|| m_emailAddressIsDirty
					|| m_userNameIsDirty
					|| m_kioskBadgeIDIsDirty
					|| m_kioskProgramEventIDIsDirty
					|| m_mainSystemIDIsDirty
					|| m_lastLoginDateIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		/// <summary>
		/// Clears every flag, so the object reads as clean until a setter changes a value again.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_loginNameIsDirty = false;
			m_passwordIsDirty = false;
			m_membershipLevelIDIsDirty = false;
			m_emailAddressIsDirty = false;
			m_userNameIsDirty = false;
			m_kioskBadgeIDIsDirty = false;
			m_kioskProgramEventIDIsDirty = false;
			m_mainSystemIDIsDirty = false;
			m_lastLoginDateIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as User;

			// The instance that raised the change already holds these values, so there is nothing
			// to copy.
			if (this == obj)
			{
				return;
			}

			// Writing the backing field rather than the property keeps the copied values from
			// raising dirty flags. Unsaved local edits are skipped.
			if (!m_loginNameIsDirty)
			{
				m_loginName = obj.LoginName;
			}

			if (!m_passwordIsDirty)
			{
				m_password = obj.Password;
			}

			if (!m_membershipLevelIDIsDirty)
			{
				m_membershipLevelID = obj.MembershipLevelID;
			}

			if (!m_emailAddressIsDirty)
			{
				m_emailAddress = obj.EmailAddress;
			}

			if (!m_userNameIsDirty)
			{
				m_userName = obj.UserName;
			}

			if (!m_kioskBadgeIDIsDirty)
			{
				m_kioskBadgeID = obj.KioskBadgeID;
			}

			if (!m_kioskProgramEventIDIsDirty)
			{
				m_kioskProgramEventID = obj.KioskProgramEventID;
			}

			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = obj.MainSystemID;
			}

			if (!m_lastLoginDateIsDirty)
			{
				m_lastLoginDate = obj.LastLoginDate;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		/// <summary>
		/// Delegates to the base class with no additional behaviour.
		/// </summary>
		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<User> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<User> GetAllUsers()
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<User>().ToList();
			}
		}

		/// <summary>
		/// Returns null when no row has this key.
		/// </summary>
		public static User GetUserByUserID(int aUserID)
		{
			return GetUsersBySQL("SELECT * FROM tblUser WHERE pkUserID = ?", aUserID).FirstOrDefault();
		}

		public static User GetUserByMainSystemID(int aMainSystemID)
		{
			// There is no ORDER BY, so if several rows share a server ID, whichever one SQLite
			// returns first is used. A missing ID gives null.
			return GetUsersBySQL("SELECT * FROM tblUser WHERE MainSystemID = ?", aMainSystemID).FirstOrDefault();
		}

		public static Dictionary<int, int> GetMainSystemIDToUserIDMap()
		{
			return SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkUserID FROM tblUser");
		}

		public static Dictionary<int, int> GetUserIDToMainSystemIDMap()
		{
			// Users without a server ID are left out, so a lookup by their UserID finds no entry.
			return SQL.ExecuteIntIntDictionary("SELECT pkUserID, MainSystemID FROM tblUser");
		}

		/// <summary>
		/// Runs a SELECT on tblUser; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<User> GetUsersBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<User>(sql, args);
			}
		}

		public static User GetUserByLoginName(string aLoginName)
		{
			// LoginName has no Collation attribute, so = uses SQLite's default binary comparison
			// and letter case must match exactly. If no row matches, the method returns null.
			return GetUsersBySQL("SELECT * FROM tblUser WHERE LoginName = ?", aLoginName).FirstOrDefault();
		}

		public static List<User> GetUsersByKioskProgramEventID(int aProgramEventID)
		{
			return GetUsersBySQL("SELECT * FROM tblUser WHERE fkKioskProgramEventID = ?", aProgramEventID);
		}

		/// <summary>
		/// Deletes the user with everything that belongs to the user: the course enrolments and exam
		/// attempts with their own dependent rows, then the user's other rows, in one transaction.
		/// </summary>
		public void CascadeDelete()
		{
			List<string> lSQLList = new List<string>();

			// Each enrolment contributes the statements that remove its own dependent rows. They
			// come before the fkUserID deletes and the delete of the user row, and they run in
			// list order.
			foreach (var lUserLearningActivity in UserLearningActivity.GetUserLearningActivitysByUserID(UserID))
			{
				lSQLList.AddRange(lUserLearningActivity.GetCascadeDeleteSql());
			}
			foreach (var lUserExam in UserExam.GetUserExamsByUserID(UserID))
			{
				lSQLList.AddRange(lUserExam.GetCascadeDeleteSql());
			}

			// The other tables that refer to tblUser; the IDs are ints, so the statements hold only
			// digits.
			foreach (string lTable in new[] { "tblUserTutorial", "tblUserMobileAppMessage", "tblFavoriteLearningActivity", "tblLearningActivityAccess",
				"tblLearningActivityFeaturedCatalog", "tblLearningActivityRecommendation", "tblUserLearningActivityCatalog",
				"tblUserLiveLearningActivitySessionRegistration", "tblEvaluationResponse", "tblExamAccess" })
			{
				// UserID is an int, so the interpolated statement contains only digits. The table
				// names come from the fixed array above.
				lSQLList.Add($"DELETE FROM {lTable} WHERE fkUserID = {UserID}");
			}
			// The app log keeps its entries; they only lose the link to the user.
			lSQLList.Add($"UPDATE tblAppLog SET fkUserID = NULL WHERE fkUserID = {UserID}");
			// The user row is deleted last, after every statement that removes or unlinks rows
			// pointing at it.
			lSQLList.Add($"DELETE FROM tblUser WHERE pkUserID = {UserID}");

			// The enrolment and attempt lists were read before this call, each read under its own
			// lock. Only the statements run here share the transaction: if one fails, all of them
			// roll back, the exception propagates, and this in-memory object is left unchanged.
			SQL.Execute(lSQLList);
		}

		#endregion
	}
}
