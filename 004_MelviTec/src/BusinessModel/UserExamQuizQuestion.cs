/*
 * A SQLite-mapped row that links an exam quiz to a user question and can carry a main-system ID.
 * Each property setter raises its own dirty flag only when the value really changes. Through a
 * change tracker shared by every instance, HandleObjectChanged copies a changed sibling's values
 * into any field this instance has not edited. Static helpers build SQL text and run it under
 * Repository.Locker, and the JSON import turns main-system IDs into local IDs through maps the
 * caller supplies.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MelviTec.BusinessModel
{
	[Table("tblUserExamQuizQuestion")]
	public class UserExamQuizQuestion : DbModelBase
	{
		/// <summary>
		/// The IDs are comma-joined into the IN list, so [3, 7] becomes "IN(3,7)".
		/// </summary>
		public static List<UserExamQuizQuestion> GetUserExamQuizQuestionsByUserExamQuizIDList(List<int> aUserExamQuizIDList)
        {
            string lSql = $"SELECT * FROM tblUserExamQuizQuestion WHERE fkUserExamQuizID IN({string.Join(",", aUserExamQuizIDList)})";
            return GetUserExamQuizQuestionsBySQL(lSql);
        }
        /// <summary>
        /// The JSON holds main-system IDs, and the two maps turn them into local row IDs before
        /// they are stored.
        /// </summary>
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToUserExamQuizIDMap, Dictionary<int, int> aMainSystemIDToUserQuestionIDMap)
        {
            JObject lJSONObj = JObject.Parse(aJSONString);
            return UpdateDataFromJSONObject(lJSONObj, aMainSystemIDToUserExamQuizIDMap, aMainSystemIDToUserQuestionIDMap);
        }

        public bool UpdateDataFromJSONObject(JObject aJSONObj, Dictionary<int, int> aMainSystemIDToUserExamQuizIDMap, Dictionary<int, int> aMainSystemIDToUserQuestionIDMap)
        {
            JObject lJSONObj = aJSONObj;
            // The dictionary indexer throws KeyNotFoundException for an ID with no mapping. If
            // only the second lookup fails, UserExamQuizID has already been assigned. MainSystemID
            // is not read from the JSON, and the method returns true whenever it does not throw.
            UserExamQuizID = aMainSystemIDToUserExamQuizIDMap[lJSONObj.Value<int>("UserExamQuizID")];
			UserQuestionID = aMainSystemIDToUserQuestionIDMap[lJSONObj.Value<int>("UserQuestionID")];
            return true;
        }

        [PrimaryKey, AutoIncrement,Column("pkUserExamQuizQuestionID")]
        public int UserExamQuizQuestionID { get; set; }

		/// <summary>
		/// Each field has a dirty flag, which IsDirty reads and UnsetDirtyFlag clears.
		/// </summary>
		private int m_userExamQuizID;
		private bool m_userExamQuizIDIsDirty;
		[Column("fkUserExamQuizID")]
		public int UserExamQuizID {
			set {
				// The flag rises only on a real change, so assigning the current value leaves
				// IsDirty unchanged.
				if(m_userExamQuizID != value) {
					m_userExamQuizID = value;
					m_userExamQuizIDIsDirty = true;
				}
			}
			get { return m_userExamQuizID; }
		}
		
		private int m_userQuestionID;
		private bool m_userQuestionIDIsDirty;
		[Column("fkUserQuestionID")]
		public int UserQuestionID {
			set {
				if(m_userQuestionID != value) {
					m_userQuestionID = value;
					m_userQuestionIDIsDirty = true;
				}
			}
			get { return m_userQuestionID; }
		}
		
		private int? m_mainSystemID;
		private bool m_mainSystemIDIsDirty;
		public int? MainSystemID {
			set {
				int? temp = m_mainSystemID;
				// Both HasValue checks are needed because GetValueOrDefault alone treats null and
				// 0 as equal. Going from null to 0 compares 0 with 0, yet it still counts as a
				// change.
				if(temp.GetValueOrDefault() != value.GetValueOrDefault()
					|| (temp.HasValue && !value.HasValue) || (!temp.HasValue && value.HasValue)) {
					
					m_mainSystemID = value;
					m_mainSystemIDIsDirty = true;
				}
			}
			get { return m_mainSystemID; }
		}
		

		#region constructors
		public UserExamQuizQuestion() : base()
		{
		}
		/// <summary>
		/// This constructor writes the backing fields directly, so the new object starts with no
		/// dirty flags.
		/// </summary>
		public UserExamQuizQuestion(int NewUserExamQuizID, int NewUserQuestionID, int? NewMainSystemID)
		{
			m_userExamQuizID = NewUserExamQuizID;
			m_userQuestionID = NewUserQuestionID;
			m_mainSystemID = NewMainSystemID;
		}
		#endregion

		/// <summary>
		/// Being static, one tracker serves all instances, which is how a change in one object
		/// reaches the others through HandleObjectChanged.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		#region implementation
		public override int PrimaryKey {
			get { return UserExamQuizQuestionID; }
		}

		// sets all IsDirty flags to false.
		protected override void UnsetDirtyFlag()
		{
			m_userExamQuizIDIsDirty = false;
			m_userQuestionIDIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}
		
		/// <summary>
		/// Called when another instance reports a change. The instance ignores its own
		/// notification, and any field the user has edited here keeps its local value instead of
		/// being overwritten.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			UserExamQuizQuestion lNofifyingUserExamQuizQuestion = sender as UserExamQuizQuestion;
			if( this == lNofifyingUserExamQuizQuestion )
            {
                return;
            }
			if(!m_userExamQuizIDIsDirty)
			{
				m_userExamQuizID = lNofifyingUserExamQuizQuestion.UserExamQuizID;
			}
			if(!m_userQuestionIDIsDirty)
			{
				m_userQuestionID = lNofifyingUserExamQuizQuestion.UserQuestionID;
			}
			if(!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = lNofifyingUserExamQuizQuestion.MainSystemID;
			}
		}
		
		public override bool IsDirty
		{
			get { return m_userExamQuizIDIsDirty || m_userQuestionIDIsDirty || m_mainSystemIDIsDirty; }
		}

		protected override ModelChangeTracker ModelChangeManager {
			get { return m_objectChangeTracker; }
		}
		#endregion

		#region save and static quick save
		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<UserExamQuizQuestion> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		#endregion

		#region utility
		public static List<UserExamQuizQuestion> GetAllUserExamQuizQuestions() {
			lock (Repository.Locker)
			{
				return (from i in Repository.Instance.Table<UserExamQuizQuestion>() select i).ToList();
			}
		}

		public static UserExamQuizQuestion GetUserExamQuizQuestionByUserExamQuizQuestionID(int UserExamQuizQuestionID)
		{
			lock (Repository.Locker)
			{
				var lSql = string.Format("select * from tblUserExamQuizQuestion where pkUserExamQuizQuestionID = {0}", UserExamQuizQuestionID);
				return GetFirstUserExamQuizQuestionBySQL(lSql);
			}
		}

		public static List<UserExamQuizQuestion> GetUserExamQuizQuestionsByUserExamQuizQuestionIDs(List<int> UserExamQuizQuestionIDs)
		{
			// A null or empty list returns an empty result without running a query.
			if ((UserExamQuizQuestionIDs == null) || (UserExamQuizQuestionIDs.Count == 0))
			{
				return new List<UserExamQuizQuestion>();
			}
			var lSql = string.Format("select * from tblUserExamQuizQuestion where pkUserExamQuizQuestionID in ({0})", string.Join(",", UserExamQuizQuestionIDs.ToArray()));
			return GetUserExamQuizQuestionsBySQL(lSql);
		}

		public static Dictionary<int, int> GetUserExamQuizQuestionIDToMainSystemIDMap()
		{
			// This map and the next differ only in which column is selected first.
			var lSql = "SELECT pkUserExamQuizQuestionID, MainSystemID FROM tblUserExamQuizQuestion";
			return SQL.ExecuteIntIntDictionary(lSql);
		}

		public static Dictionary<int, int> GetMainSystemIDToUserExamQuizQuestionIDMap()
		{
			var lSql = "SELECT MainSystemID, pkUserExamQuizQuestionID FROM tblUserExamQuizQuestion";
			return SQL.ExecuteIntIntDictionary(lSql);
		}

		public static List<UserExamQuizQuestion> GetUserExamQuizQuestionsBySQL(string sql)
		{
			// The lock keeps database access through Repository.Instance in step with all other
			// code that takes Repository.Locker.
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<UserExamQuizQuestion>(sql).ToList();
			}
		}

		public static UserExamQuizQuestion GetFirstUserExamQuizQuestionBySQL(string sql)
		{
			// The inner call takes the same lock again. This works because C# locks are reentrant
			// on the same thread.
			lock (Repository.Locker)
			{
				var modelList = GetUserExamQuizQuestionsBySQL(sql);
				if ((modelList == null) || (modelList.Count == 0))
				{
					return null;
				}
				// When several rows match, only the first one returned is used.
				return modelList[0];
			}
		}

		public static void DeleteUserExamQuizQuestionByUserExamQuizQuestionIDList(List<int> aUserExamQuizQuestionIDList)
        {
            // No empty-list check is made here, unlike
            // GetUserExamQuizQuestionsByUserExamQuizQuestionIDs.
            string lSql = $"DELETE FROM tblUserExamQuizQuestion WHERE pkUserExamQuizQuestionID IN({string.Join(",", aUserExamQuizQuestionIDList)})";
            SQL.ExecuteNonQuery(lSql);
        }
		#endregion

		#region refrence set utility
		public static List<UserExamQuizQuestion> GetUserExamQuizQuestionsByUserQuestionID(int UserQuestionID)
		{
			var lSql = "select * from tblUserExamQuizQuestion where fkUserQuestionID = " + UserQuestionID.ToString();
			return GetUserExamQuizQuestionsBySQL(lSql);
		}
		public static List<UserExamQuizQuestion> GetUserExamQuizQuestionsByUserExamQuizID(int UserExamQuizID)
		{
			var lSql = "select * from tblUserExamQuizQuestion where fkUserExamQuizID = " + UserExamQuizID.ToString();
			return GetUserExamQuizQuestionsBySQL(lSql);
		}
		#endregion
	}
}
