/*
 * Stores a user's registration for one live learning-activity session as a row of
 * tblUserLiveLearningActivitySessionRegistration through SQLite-net. Each column value sits in a
 * private field paired with a dirty flag. Setters raise the flag only on a real change. IsDirty,
 * UnsetDirtyFlag and HandleObjectChanged all read or clear these flags. UpdateDataFromJSONString
 * fills a record from main-system JSON and turns main-system IDs into local IDs with
 * caller-supplied maps. The static finders build SQL text and send it through
 * GetUserLiveLearningActivitySessionRegistrationsBySQL, which runs the query while holding
 * Repository.Locker.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// SQLite-net maps the class to this table name; properties with no Column attribute use their
	/// own property name as the column name.
	/// </summary>
	[Table("tblUserLiveLearningActivitySessionRegistration")]
	public class UserLiveLearningActivitySessionRegistration : DbModelBase
	{
		/// <summary>
		/// Static, so one tracker is shared by every instance of this class, and ModelChangeManager
		/// hands it to the base class.
		/// </summary>
		private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();
		/// <summary>
		/// Each backing field has a matching IsDirty flag; only the property setters raise these
		/// flags, while the constructor and HandleObjectChanged write the fields without raising
		/// them.
		/// </summary>
		private int m_userID = 0;
		private bool m_userIDIsDirty;
		private int m_liveLearningActivitySessionID = 0;
		private bool m_liveLearningActivitySessionIDIsDirty;
		private bool m_isCancelled = false;
		private bool m_isCancelledIsDirty;
		private bool m_hasAttended = false;
		private bool m_hasAttendedIsDirty;
		private bool m_isWaitlisted = false;
		private bool m_isWaitlistedIsDirty;
		private bool m_isPaid = false;
		private bool m_isPaidIsDirty;
		private string m_onlineMeetingLink;
		private bool m_onlineMeetingLinkIsDirty;
		private int m_mainSystemID = 0;
		private bool m_mainSystemIDIsDirty;

		/// <summary>
		/// Joins registration to session to live activity so that rows can be filtered by the
		/// learning activity their session belongs to. There is no ORDER BY, so when several rows
		/// match, which one comes back first is not fixed; null is returned when none match.
		/// </summary>
		public static UserLiveLearningActivitySessionRegistration GetFirstUserLiveLearningActivitySessionRegistrationByUserIDAndLearningActivityID(int aUserID, int aLearningActivityID)
		{
			string sql = String.Format("SELECT tblUserLiveLearningActivitySessionRegistration.* FROM tblUserLiveLearningActivitySessionRegistration INNER JOIN tblLiveLearningActivitySession\nON tblUserLiveLearningActivitySessionRegistration.fkLiveLearningActivitySessionID = tblLiveLearningActivitySession.pkLiveLearningActivitySessionID INNER JOIN tblLiveLearningActivity\nON tblLiveLearningActivitySession.fkLiveLearningActivityID = tblLiveLearningActivity.pkLiveLearningActivityID\nWHERE tblUserLiveLearningActivitySessionRegistration.fkUserID = {0} AND tblLiveLearningActivity.fkLearningActivityID = {1}", aUserID, aLearningActivityID);
			return GetFirstUserLiveLearningActivitySessionRegistrationBySQL(sql);
		}

		/// <summary>
		/// Same join and filter as the method above, but every matching row is returned, as an
		/// empty list when there are none.
		/// </summary>
		public static List<UserLiveLearningActivitySessionRegistration> GetUserLiveLearningActivitySessionRegistrationListByUserIDAndLearningActivityID(int aUserID, int aLearningActivityID)
		{
			string sql = String.Format("SELECT tblUserLiveLearningActivitySessionRegistration.* FROM tblUserLiveLearningActivitySessionRegistration INNER JOIN tblLiveLearningActivitySession\nON tblUserLiveLearningActivitySessionRegistration.fkLiveLearningActivitySessionID = tblLiveLearningActivitySession.pkLiveLearningActivitySessionID INNER JOIN tblLiveLearningActivity\nON tblLiveLearningActivitySession.fkLiveLearningActivityID = tblLiveLearningActivity.pkLiveLearningActivityID\nWHERE tblUserLiveLearningActivitySessionRegistration.fkUserID = {0} AND tblLiveLearningActivity.fkLearningActivityID = {1}", aUserID, aLearningActivityID);
			return GetUserLiveLearningActivitySessionRegistrationsBySQL(sql);
		}

		/// <summary>
		/// The extra join on tblUserLearningActivity matches on both user and learning activity, so
		/// a user-activity ID selects that user's registrations for that activity; for example, the
		/// list [4, 9] becomes "IN(4,9)".
		/// </summary>
		public static List<UserLiveLearningActivitySessionRegistration> GetUserLiveLearningActivitySessionRegistrationListByUserActivityIDList(List<int> aUserActivityIDList)
		{
			string sql = "SELECT tblUserLiveLearningActivitySessionRegistration.* FROM tblUserLiveLearningActivitySessionRegistration INNER JOIN tblLiveLearningActivitySession\nON tblUserLiveLearningActivitySessionRegistration.fkLiveLearningActivitySessionID = tblLiveLearningActivitySession.pkLiveLearningActivitySessionID INNER JOIN tblLiveLearningActivity\nON tblLiveLearningActivitySession.fkLiveLearningActivityID = tblLiveLearningActivity.pkLiveLearningActivityID INNER JOIN tblUserLearningActivity\nON tblUserLiveLearningActivitySessionRegistration.fkUserID = tblUserLearningActivity.fkUserID AND tblLiveLearningActivity.fkLearningActivityID=tblUserLearningActivity.fkLearningActivityID \nWHERE tblUserLearningActivity.pkUserLearningActivityID IN(" + String.Join(",", aUserActivityIDList) + ")";
			return GetUserLiveLearningActivitySessionRegistrationsBySQL(sql);
		}

		/// <summary>
		/// Parses the text with JObject.Parse and passes the result to the JObject overload.
		/// </summary>
		public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToUserIDMap, Dictionary<int, int> aMainSystemIDToLiveLearningActivitySessionIDMap)
		{
			JObject jsonDictionary = JObject.Parse(aJSONString);
			return UpdateDataFromJSONString(jsonDictionary, aMainSystemIDToUserIDMap, aMainSystemIDToLiveLearningActivitySessionIDMap);
		}

		/// <summary>
		/// JSON IDs are main-system IDs: UserID and LiveLearningActivitySessionID are looked up in
		/// the maps, so a JSON UserID of 57 with the map {57→3} stores 3. An ID missing from a map
		/// makes the Dictionary indexer throw KeyNotFoundException. All assignments go through the
		/// setters, so only values that change raise dirty flags. The shown code returns true on
		/// every path that ends normally.
		/// </summary>
		public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToUserIDMap, Dictionary<int, int> aMainSystemIDToLiveLearningActivitySessionIDMap)
		{
			JObject jsonDictionary = aJSONObject;
			MainSystemID = jsonDictionary.Value<int>("UserLiveLearningActivitySessionRegistrationID");
			UserID = aMainSystemIDToUserIDMap[jsonDictionary.Value<int>("UserID")];
			LiveLearningActivitySessionID = aMainSystemIDToLiveLearningActivitySessionIDMap[jsonDictionary.Value<int>("LiveLearningActivitySessionID")];
			IsCancelled = jsonDictionary.Value<bool>("IsCancelled");
			HasAttended = jsonDictionary.Value<bool>("HasAttended");
			IsWaitlisted = jsonDictionary.Value<bool>("IsWaitlisted");
			IsPaid = jsonDictionary.Value<bool>("IsPaid");
			OnlineMeetingLink = jsonDictionary.Value<string>("OnlineMeetingLink");
			return true;
		}

		/// <summary>
		/// Local auto-incremented key; it has no dirty flag and IsDirty does not consider it.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkUserLiveLearningActivitySessionRegistrationID")]
		public int UserLiveLearningActivitySessionRegistrationID { get; set; }

		/// <summary>
		/// Stores the local user key, not the main-system one; UpdateDataFromJSONString converts it
		/// before assigning.
		/// </summary>
		[Column("fkUserID")]
		public int UserID
		{ 
			get 
			{
				return m_userID;
			}
			set
			{
				// Writing the same value again leaves the flag unchanged, so a no-op assignment
				// does not make the record dirty.
				if (m_userID != value)
				{
					m_userID = value;
					m_userIDIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Local session key, converted from the main-system ID in the same way as UserID.
		/// </summary>
		[Column("fkLiveLearningActivitySessionID")]
		public int LiveLearningActivitySessionID
		{ 
			get 
			{
				return m_liveLearningActivitySessionID;
			}
			set
			{
				if (m_liveLearningActivitySessionID != value)
				{
					m_liveLearningActivitySessionID = value;
					m_liveLearningActivitySessionIDIsDirty = true;
				}
			}
		}

		/// <summary>
		/// No Column attribute, so the column is named IsCancelled, as are the other flags and
		/// MainSystemID below.
		/// </summary>
		public bool IsCancelled
		{ 
			get 
			{
				return m_isCancelled;
			}
			set
			{
				if (m_isCancelled != value)
				{
					m_isCancelled = value;
					m_isCancelledIsDirty = true;
				}
			}
		}

		public bool HasAttended
		{ 
			get 
			{
				return m_hasAttended;
			}
			set
			{
				if (m_hasAttended != value)
				{
					m_hasAttended = value;
					m_hasAttendedIsDirty = true;
				}
			}
		}

		public bool IsWaitlisted
		{ 
			get 
			{
				return m_isWaitlisted;
			}
			set
			{
				if (m_isWaitlisted != value)
				{
					m_isWaitlisted = value;
					m_isWaitlistedIsDirty = true;
				}
			}
		}

		public bool IsPaid
		{ 
			get 
			{
				return m_isPaid;
			}
			set
			{
				if (m_isPaid != value)
				{
					m_isPaid = value;
					m_isPaidIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Compared by string value; setting null over a null value does not raise the flag.
		/// </summary>
		public string OnlineMeetingLink
		{ 
			get 
			{
				return m_onlineMeetingLink;
			}
			set
			{
				if (m_onlineMeetingLink != value)
				{
					m_onlineMeetingLink = value;
					m_onlineMeetingLinkIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Holds the registration's ID in the main system, taken from the JSON field
		/// UserLiveLearningActivitySessionRegistrationID; the two map methods further down pair it
		/// with the local key.
		/// </summary>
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

		public UserLiveLearningActivitySessionRegistration()
		{
		}

		/// <summary>
		/// Writes the backing fields directly rather than through the setters, so a newly built
		/// object starts with every dirty flag clear and IsDirty false.
		/// </summary>
		public UserLiveLearningActivitySessionRegistration(int NewUserID, int NewLiveLearningActivitySessionID, bool NewIsCancelled, bool NewHasAttended, bool NewIsWaitlisted, bool NewIsPaid, string NewOnlineMeetingLink, int NewMainSystemID)
		{
			m_userID = NewUserID;
			m_liveLearningActivitySessionID = NewLiveLearningActivitySessionID;
			m_isCancelled = NewIsCancelled;
			m_hasAttended = NewHasAttended;
			m_isWaitlisted = NewIsWaitlisted;
			m_isPaid = NewIsPaid;
			m_onlineMeetingLink = NewOnlineMeetingLink;
			m_mainSystemID = NewMainSystemID;
		}

		/// <summary>
		/// Exposes the local auto-increment key to the base class.
		/// </summary>
		public override int PrimaryKey
		{
			get
			{
				return UserLiveLearningActivitySessionRegistrationID;
			}
		}

		/// <summary>
		/// True when any one of the eight tracked fields has changed since the flags were last
		/// cleared.
		/// </summary>
		public override bool IsDirty
		{
			get 
			{
				return (m_userIDIsDirty || m_liveLearningActivitySessionIDIsDirty || m_isCancelledIsDirty || m_hasAttendedIsDirty || m_isWaitlistedIsDirty || m_isPaidIsDirty || m_onlineMeetingLinkIsDirty || m_mainSystemIDIsDirty);
			}
		}

		/// <summary>
		/// Returns the static tracker that all instances share.
		/// </summary>
		protected override ModelChangeTracker ModelChangeManager
		{
			get
			{
				return m_objectChangeTracker;
			}
		}

		/// <summary>
		/// Clears all eight flags; the primary key has no flag to clear.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_userIDIsDirty = false;
			m_liveLearningActivitySessionIDIsDirty = false;
			m_isCancelledIsDirty = false;
			m_hasAttendedIsDirty = false;
			m_isWaitlistedIsDirty = false;
			m_isPaidIsDirty = false;
			m_onlineMeetingLinkIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Takes values from another instance into this one, but only for fields that have no
		/// pending local change, so unsaved edits made here are kept. The copies go straight to the
		/// fields, so no dirty flags are raised. When the sender is this same object, the method
		/// returns at once.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			UserLiveLearningActivitySessionRegistration senderInstance = sender as UserLiveLearningActivitySessionRegistration;
			if (this == senderInstance)
			{
				return;
			}
			if (!m_userIDIsDirty)
			{
				m_userID = senderInstance.UserID;
			}
			if (!m_liveLearningActivitySessionIDIsDirty)
			{
				m_liveLearningActivitySessionID = senderInstance.LiveLearningActivitySessionID;
			}
			if (!m_isCancelledIsDirty)
			{
				m_isCancelled = senderInstance.IsCancelled;
			}
			if (!m_hasAttendedIsDirty)
			{
				m_hasAttended = senderInstance.HasAttended;
			}
			if (!m_isWaitlistedIsDirty)
			{
				m_isWaitlisted = senderInstance.IsWaitlisted;
			}
			if (!m_isPaidIsDirty)
			{
				m_isPaid = senderInstance.IsPaid;
			}
			if (!m_onlineMeetingLinkIsDirty)
			{
				m_onlineMeetingLink = senderInstance.OnlineMeetingLink;
			}
			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = senderInstance.MainSystemID;
			}
		}

		/// <summary>
		/// Adds nothing; it only calls the base Save.
		/// </summary>
		public override int Save()
		{
			return base.Save ();
		}

		/// <summary>
		/// Passes the whole list to the base SaveAll.
		/// </summary>
		public static void SaveAll(List<UserLiveLearningActivitySessionRegistration> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		/// <summary>
		/// The Select(i =&gt; i) projection is an identity and leaves the rows unchanged; the whole
		/// table is read while holding the lock.
		/// </summary>
		public static List<UserLiveLearningActivitySessionRegistration> GetAllUserLiveLearningActivitySessionRegistrations()
		{
			lock(Repository.Locker)
			{
				return Repository.Instance.Table<UserLiveLearningActivitySessionRegistration>().Select(i => i).ToList();
			}
		}

		public static UserLiveLearningActivitySessionRegistration GetUserLiveLearningActivitySessionRegistrationByUserLiveLearningActivitySessionRegistrationID(int UserLiveLearningActivitySessionRegistrationID)
		{
			// Takes the lock and then calls GetFirst..., which takes the same lock again; C# locks
			// are re-entrant on the same thread, so this nesting does not deadlock.
			lock(Repository.Locker)
			{
				string sql = string.Format("select * from tblUserLiveLearningActivitySessionRegistration where pkUserLiveLearningActivitySessionRegistrationID = {0}", UserLiveLearningActivitySessionRegistrationID);
				return GetFirstUserLiveLearningActivitySessionRegistrationBySQL(sql);
			}
		}

		public static List<UserLiveLearningActivitySessionRegistration> GetUserLiveLearningActivitySessionRegistrationsByUserLiveLearningActivitySessionRegistrationIDs(List<int> UserLiveLearningActivitySessionRegistrationIDs)
		{
			// A null or empty list returns an empty result without querying the database.
			if (UserLiveLearningActivitySessionRegistrationIDs == null || UserLiveLearningActivitySessionRegistrationIDs.Count == 0)
			{
				return new List<UserLiveLearningActivitySessionRegistration>();
			}
			string sql = string.Format("select * from tblUserLiveLearningActivitySessionRegistration where pkUserLiveLearningActivitySessionRegistrationID in ({0})", String.Join(",", UserLiveLearningActivitySessionRegistrationIDs.ToArray()));
			return GetUserLiveLearningActivitySessionRegistrationsBySQL(sql);
		}

		/// <summary>
		/// Maps local key to main-system ID, built by SQL.ExecuteIntIntDictionary from the two
		/// selected columns.
		/// </summary>
		public static Dictionary<int, int> GetUserLiveLearningActivitySessionRegistrationIDToMainSystemIDMap()
		{
			string sql = "SELECT pkUserLiveLearningActivitySessionRegistrationID, MainSystemID FROM tblUserLiveLearningActivitySessionRegistration";
			return SQL.ExecuteIntIntDictionary(sql);
		}

		/// <summary>
		/// Reverse of the map above; it turns main-system registration IDs into local keys.
		/// </summary>
		public static Dictionary<int, int> GetMainSystemIDToUserLiveLearningActivitySessionRegistrationIDMap()
		{
			string sql = "SELECT MainSystemID, pkUserLiveLearningActivitySessionRegistrationID FROM tblUserLiveLearningActivitySessionRegistration";
			return SQL.ExecuteIntIntDictionary(sql);
		}

		/// <summary>
		/// Every finder in this class that returns a list goes through this method; holding
		/// Repository.Locker serializes use of the shared Repository.Instance connection.
		/// </summary>
		public static List<UserLiveLearningActivitySessionRegistration> GetUserLiveLearningActivitySessionRegistrationsBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<UserLiveLearningActivitySessionRegistration>(sql).ToList();
			}
		}

		/// <summary>
		/// Runs the full query and keeps only the first row; it returns null for no rows or a null
		/// list.
		/// </summary>
		public static UserLiveLearningActivitySessionRegistration GetFirstUserLiveLearningActivitySessionRegistrationBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				List<UserLiveLearningActivitySessionRegistration> list = GetUserLiveLearningActivitySessionRegistrationsBySQL(sql);
				if (list == null || list.Count == 0)
				{
					return null;
				}
				return list[0];
			}
		}

		/// <summary>
		/// IDs are joined with commas into the IN clause, for example [2, 5] gives "IN(2,5)"; the
		/// statement runs through SQL.ExecuteNonQuery and does not take Repository.Locker in this
		/// method.
		/// </summary>
		public static void DeleteUserLiveLearningActivitySessionRegistrationByUserLiveLearningActivitySessionRegistrationIDList(List<int> aUserLiveLearningActivitySessionRegistrationIDList)
		{
			string sql = String.Format("DELETE FROM tblUserLiveLearningActivitySessionRegistration WHERE pkUserLiveLearningActivitySessionRegistrationID IN({0})", String.Join(",", aUserLiveLearningActivitySessionRegistrationIDList));
			SQL.ExecuteNonQuery(sql);
		}

		/// <summary>
		/// The integer session ID is appended straight into the SQL text.
		/// </summary>
		public static List<UserLiveLearningActivitySessionRegistration> GetUserLiveLearningActivitySessionRegistrationsByLiveLearningActivitySessionID(int LiveLearningActivitySessionID)
		{
			string sql = "select * from tblUserLiveLearningActivitySessionRegistration where fkLiveLearningActivitySessionID = " + LiveLearningActivitySessionID.ToString();
			return GetUserLiveLearningActivitySessionRegistrationsBySQL(sql);
		}

		/// <summary>
		/// Returns every registration row for this local user key across all sessions, including
		/// cancelled and waitlisted ones.
		/// </summary>
		public static List<UserLiveLearningActivitySessionRegistration> GetUserLiveLearningActivitySessionRegistrationsByUserID(int UserID)
		{
			string sql = "select * from tblUserLiveLearningActivitySessionRegistration where fkUserID = " + UserID.ToString();
			return GetUserLiveLearningActivitySessionRegistrationsBySQL(sql);
		}

	}
}
