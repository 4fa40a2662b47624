/*
 * Holds one row of tblUserMobileAppMessage linking a user id to a message id with the date it was
 * viewed, and supplies static helpers to query, save and delete these rows. Each of the three
 * mapped fields has its own dirty flag; IsDirty combines them, UnsetDirtyFlag clears all three,
 * and HandleObjectChanged refreshes only the fields whose flag is clear. Every lookup, by primary
 * key, id list, user id or message id, ends in GetUserMobileAppMessagesBySQL, which runs the query
 * under Repository.Locker and returns a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	///<summary>
	///Stores users read Mobile App Messages
	///</summary>
	[Table("tblUserMobileAppMessage")]
	public class UserMobileAppMessage : DbModelBase
	{
		/// <summary>
		/// Static, so all UserMobileAppMessage instances share one tracker, which the base class
		/// obtains through ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
		[PrimaryKey, AutoIncrement, Column("pkUserMobileAppMessageID")]
		public int UserMobileAppMessageID { get; set; }

		private int m_mobileAppMessageID;
		private bool m_mobileAppMessageIDIsDirty;
		/// <summary>
		/// Maps this property to the fkMobileAppMessageID column instead of a column named after
		/// the property.
		/// </summary>
		[Column("fkMobileAppMessageID")]
		public int MobileAppMessageID
		{
			get { return m_mobileAppMessageID; }
			set
			{
				if (m_mobileAppMessageID != value)
				{
					m_mobileAppMessageID = value;
					m_mobileAppMessageIDIsDirty = true;
				}
			}
		}		
		private int m_userID;
		private bool m_userIDIsDirty;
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
		private DateTime m_viewedDate;
		private bool m_viewedDateIsDirty;
		/// <summary>
		/// Has no Column attribute, so SQLite maps it to a column with the property's name; the !=
		/// check compares the two DateTime values by their ticks.
		/// </summary>
		public DateTime ViewedDate
		{
			get { return m_viewedDate; }
			set
			{
				if (m_viewedDate != value)
				{
					m_viewedDate = value;
					m_viewedDateIsDirty = true;
				}
			}
		}		
		
		public UserMobileAppMessage() { }
		public UserMobileAppMessage(int NewMobileAppMessageID, int NewUserID, DateTime NewViewedDate)
		{
			// Fills the backing fields directly, so a message built here is not dirty until a
			// property is changed.
			m_mobileAppMessageID = NewMobileAppMessageID;
			m_userID = NewUserID;
			m_viewedDate = NewViewedDate;
		}
		public override int PrimaryKey
		{
			get { return this.UserMobileAppMessageID; }
		}
		public override bool IsDirty
		{
			// True when any one of the three fields has been changed since the flags were last
			// cleared.
			get { return m_mobileAppMessageIDIsDirty || m_userIDIsDirty || m_viewedDateIsDirty; }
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
			// Resets all three flags together, so IsDirty is false afterwards.
			m_mobileAppMessageIDIsDirty = false;
			m_userIDIsDirty = false;
			m_viewedDateIsDirty = false;
		}
		/// <summary>
		/// Handles the object changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			UserMobileAppMessage anotherObject = sender as UserMobileAppMessage;
			if (this == anotherObject)
			{
				return;
			}
			// Each field is handled on its own: for example, if only UserID was edited here,
			// MobileAppMessageID and ViewedDate are copied from the other object while UserID
			// keeps the local value.
			if (!m_mobileAppMessageIDIsDirty) { m_mobileAppMessageID = anotherObject.MobileAppMessageID; }
			if (!m_userIDIsDirty) { m_userID = anotherObject.UserID; }
			if (!m_viewedDateIsDirty) { m_viewedDate = anotherObject.ViewedDate; }
		}

		public override int Save()
		{
			return base.Save();
		}
		
		public static void SaveAll(List<UserMobileAppMessage> modelList)
		{
			SaveAll<UserMobileAppMessage>(modelList);
		}
		
		public static List<UserMobileAppMessage> GetAllUserMobileAppMessages()
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<UserMobileAppMessage>().Select(i => i).ToList();
			}
		}
		
		public static UserMobileAppMessage GetUserMobileAppMessageByUserMobileAppMessageID(int UserMobileAppMessageID)
		{
			lock (Repository.Locker)
			{
				// The int id is formatted straight into the text, e.g. 42 gives
				// "pkUserMobileAppMessageID = 42".
				string sql = string.Format("select * from tblUserMobileAppMessage where pkUserMobileAppMessageID = {0}", UserMobileAppMessageID);
				return GetFirstUserMobileAppMessageBySQL(sql);
			}
		}
		
		public static List<UserMobileAppMessage> GetUserMobileAppMessagesByUserMobileAppMessageIDs(List<int> UserMobileAppMessageIDs)
		{
			if (UserMobileAppMessageIDs == null || UserMobileAppMessageIDs.Count == 0)
				return new List<UserMobileAppMessage>();
			// Null or empty input returns an empty list above; otherwise ids [4, 8] become "in
			// (4,8)".
			string sql = string.Format("select * from tblUserMobileAppMessage where pkUserMobileAppMessageID in ({0})", string.Join(",", UserMobileAppMessageIDs.ToArray()));
			return GetUserMobileAppMessagesBySQL(sql);
		}
		
		public static List<UserMobileAppMessage> GetUserMobileAppMessagesBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				var result = Repository.Instance.Query<UserMobileAppMessage>(sql);
				return result.ToList();
			}
		}
		
		public static UserMobileAppMessage GetFirstUserMobileAppMessageBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				var result = GetUserMobileAppMessagesBySQL(sql);
				// Returns the first row of the result or null when there is none; the nested lock
				// is re-entered by the same thread.
				if ((result == null) || (result.Count == 0)) return null;
				return result[0];
			}
		}
		
		public static void DeleteUserMobileAppMessageByUserMobileAppMessageIDList(List<int> aUserMobileAppMessageIDList)
		{
			string sql = string.Format("DELETE FROM tblUserMobileAppMessage WHERE pkUserMobileAppMessageID IN({0})", string.Join(",", aUserMobileAppMessageIDList));
			SQL.ExecuteNonQuery(sql);
		}
		
		public static List<UserMobileAppMessage> GetUserMobileAppMessagesByUserID(int UserID)
		{
			// For UserID 12 the query ends "where fkUserID = 12" and returns every message row
			// recorded for that user.
			string sql = "select * from tblUserMobileAppMessage where fkUserID = " + UserID.ToString();
			return GetUserMobileAppMessagesBySQL(sql);
		}
		
		public static List<UserMobileAppMessage> GetUserMobileAppMessagesByMobileAppMessageID(int MobileAppMessageID)
		{
			// Returns one row per user recorded against the message id, in whatever order the
			// query yields.
			string sql = "select * from tblUserMobileAppMessage where fkMobileAppMessageID = " + MobileAppMessageID.ToString();
			return GetUserMobileAppMessagesBySQL(sql);
		}
	}
}
