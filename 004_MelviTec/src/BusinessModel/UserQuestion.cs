/*
 * Stores one tblUserQuestion row for each question of a user's exam attempt, and tracks which
 * columns have changed since the last save. Each setter raises a flag for its own field only when
 * the value really changes. IsDirty and UnsetDirtyFlag give the base class that state, and
 * HandleObjectChanged copies another instance's values into this one, skipping fields with unsaved
 * local edits. The static queries all lock Repository.Locker before using Repository.Instance.
 * Server JSON is turned into local IDs through caller-supplied maps, and CascadeDelete removes
 * dependent rows before the questions themselves, inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// A question of a user's exam attempt (UserExam): its place in the attempt, the user's answer
	/// state, bookmark and notes. The selected options are its UserAnswerOption rows.
	/// </summary>
	[Table("tblUserQuestion")]
	public class UserQuestion : DbModelBase
	{
		/// <summary>
		/// Static, so every UserQuestion instance gives the base class the same tracker through
		/// ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		#region Model properties

		/// <summary>
		/// SQLite assigns this key on insert. It has no dirty flag, so changing it alone leaves
		/// IsDirty false, and HandleObjectChanged never copies it.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkUserQuestionID")]
		public int UserQuestionID { get; set; }

		private int m_questionID;
		/// <summary>
		/// Each property below pairs a backing field with a flag. The setter raises the flag only
		/// when the new value differs, so setting QuestionID = 5 when it is already 5 leaves the
		/// row clean.
		/// </summary>
		private bool m_questionIDIsDirty = false;

		[Column("fkQuestionID")]
		public int QuestionID
		{
			get { return m_questionID; }
			set
			{
				if (m_questionID != value)
				{
					m_questionID = value;
					m_questionIDIsDirty = true;
				}
			}
		}

		private int m_userExamID;
		private bool m_userExamIDIsDirty = false;

		[Column("fkUserExamID")]
		public int UserExamID
		{
			get { return m_userExamID; }
			set
			{
				if (m_userExamID != value)
				{
					m_userExamID = value;
					m_userExamIDIsDirty = true;
				}
			}
		}

		private int m_sequence;
		private bool m_sequenceIsDirty = false;

		/// <summary>
		/// No Column attribute, so SQLite-net maps this to a column with the property's own name.
		/// </summary>
		public int Sequence
		{
			get { return m_sequence; }
			set
			{
				if (m_sequence != value)
				{
					m_sequence = value;
					m_sequenceIsDirty = true;
				}
			}
		}

		private DateTime? m_answeredDateTime;
		private bool m_answeredDateTimeIsDirty = false;

		public DateTime? AnsweredDateTime
		{
			get { return m_answeredDateTime; }
			set
			{
				// Lifted comparison on DateTime?: two nulls are equal, and null against any date
				// counts as a change.
				if (m_answeredDateTime != value)
				{
					m_answeredDateTime = value;
					m_answeredDateTimeIsDirty = true;
				}
			}
		}

		private bool m_hasAnswered;
		private bool m_hasAnsweredIsDirty = false;

		public bool HasAnswered
		{
			get { return m_hasAnswered; }
			set
			{
				if (m_hasAnswered != value)
				{
					m_hasAnswered = value;
					m_hasAnsweredIsDirty = true;
				}
			}
		}

		private bool m_hasAnsweredCorrectly;
		private bool m_hasAnsweredCorrectlyIsDirty = false;

		public bool HasAnsweredCorrectly
		{
			get { return m_hasAnsweredCorrectly; }
			set
			{
				if (m_hasAnsweredCorrectly != value)
				{
					m_hasAnsweredCorrectly = value;
					m_hasAnsweredCorrectlyIsDirty = true;
				}
			}
		}

		private int m_secondsSpent;
		private bool m_secondsSpentIsDirty = false;

		public int SecondsSpent
		{
			get { return m_secondsSpent; }
			set
			{
				if (m_secondsSpent != value)
				{
					m_secondsSpent = value;
					m_secondsSpentIsDirty = true;
				}
			}
		}

		private bool m_doSync;
		private bool m_doSyncIsDirty = false;

		public bool DoSync
		{
			get { return m_doSync; }
			set
			{
				if (m_doSync != value)
				{
					m_doSync = value;
					m_doSyncIsDirty = true;
				}
			}
		}

		private bool m_isBookmarked;
		private bool m_isBookmarkedIsDirty = false;

		public bool IsBookmarked
		{
			get { return m_isBookmarked; }
			set
			{
				if (m_isBookmarked != value)
				{
					m_isBookmarked = value;
					m_isBookmarkedIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Starts as "" rather than null; the JSON import also turns a null note into "".
		/// </summary>
		private string m_userNotes = "";
		private bool m_userNotesIsDirty = false;

		public string UserNotes
		{
			get { return m_userNotes; }
			set
			{
				// String != compares the text, so assigning equal text from another string
				// instance does not mark the field dirty.
				if (m_userNotes != value)
				{
					m_userNotes = value;
					m_userNotesIsDirty = true;
				}
			}
		}

		private DateTime? m_availableStartDate;
		private bool m_availableStartDateIsDirty = false;

		public DateTime? AvailableStartDate
		{
			get { return m_availableStartDate; }
			set
			{
				if (m_availableStartDate != value)
				{
					m_availableStartDate = value;
					m_availableStartDateIsDirty = true;
				}
			}
		}

		private DateTime? m_serverLastModifiedDate;
		private bool m_serverLastModifiedDateIsDirty = false;

		public DateTime? ServerLastModifiedDate
		{
			get { return m_serverLastModifiedDate; }
			set
			{
				if (m_serverLastModifiedDate != value)
				{
					m_serverLastModifiedDate = value;
					m_serverLastModifiedDateIsDirty = true;
				}
			}
		}

		private DateTime? m_answerResetDate;
		private bool m_answerResetDateIsDirty = false;

		public DateTime? AnswerResetDate
		{
			get { return m_answerResetDate; }
			set
			{
				if (m_answerResetDate != value)
				{
					m_answerResetDate = value;
					m_answerResetDateIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Nullable here, unlike Video.MainSystemID, so a row can be stored with no server ID. The
		/// JSON import always fills it.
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

		#endregion // Model properties

		#region Inherited DbModelBase Methods

		/// <summary>
		/// Returns 0 for an instance that has not been inserted yet, since UserQuestionID is still
		/// the int default.
		/// </summary>
		public override int PrimaryKey { get { return UserQuestionID; } }

		/// <summary>
		/// True as soon as any single tracked column has changed. UserQuestionID is not part of
		/// this check.
		/// </summary>
		public override bool IsDirty
		{
			get { return
					m_questionIDIsDirty
					|| m_userExamIDIsDirty
					|| m_sequenceIsDirty
					|| m_answeredDateTimeIsDirty
					|| m_hasAnsweredIsDirty
					|| m_hasAnsweredCorrectlyIsDirty
					|| m_secondsSpentIsDirty
					|| m_doSyncIsDirty
					|| m_isBookmarkedIsDirty
					|| m_userNotesIsDirty
					|| m_availableStartDateIsDirty
					|| m_serverLastModifiedDateIsDirty
					|| m_answerResetDateIsDirty
					|| m_mainSystemIDIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		/// <summary>
		/// After this, every field counts as clean, so a later HandleObjectChanged may overwrite
		/// any of them.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_questionIDIsDirty = false;
			m_userExamIDIsDirty = false;
			m_sequenceIsDirty = false;
			m_answeredDateTimeIsDirty = false;
			m_hasAnsweredIsDirty = false;
			m_hasAnsweredCorrectlyIsDirty = false;
			m_secondsSpentIsDirty = false;
			m_doSyncIsDirty = false;
			m_isBookmarkedIsDirty = false;
			m_userNotesIsDirty = false;
			m_availableStartDateIsDirty = false;
			m_serverLastModifiedDateIsDirty = false;
			m_answerResetDateIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as UserQuestion;

			// Skips the instance that raised the change, so it does not copy onto itself.
			if (this == obj)
			{
				return;
			}

			// Writes the backing field and not the property, so a copied value does not raise the
			// dirty flag and the field stays open to later merges.
			if (!m_questionIDIsDirty)
			{
				m_questionID = obj.QuestionID;
			}

			if (!m_userExamIDIsDirty)
			{
				m_userExamID = obj.UserExamID;
			}

			if (!m_sequenceIsDirty)
			{
				m_sequence = obj.Sequence;
			}

			if (!m_answeredDateTimeIsDirty)
			{
				m_answeredDateTime = obj.AnsweredDateTime;
			}

			if (!m_hasAnsweredIsDirty)
			{
				m_hasAnswered = obj.HasAnswered;
			}

			if (!m_hasAnsweredCorrectlyIsDirty)
			{
				m_hasAnsweredCorrectly = obj.HasAnsweredCorrectly;
			}

			if (!m_secondsSpentIsDirty)
			{
				m_secondsSpent = obj.SecondsSpent;
			}

			if (!m_doSyncIsDirty)
			{
				m_doSync = obj.DoSync;
			}

			if (!m_isBookmarkedIsDirty)
			{
				m_isBookmarked = obj.IsBookmarked;
			}

			if (!m_userNotesIsDirty)
			{
				m_userNotes = obj.UserNotes;
			}

			if (!m_availableStartDateIsDirty)
			{
				m_availableStartDate = obj.AvailableStartDate;
			}

			if (!m_serverLastModifiedDateIsDirty)
			{
				m_serverLastModifiedDate = obj.ServerLastModifiedDate;
			}

			if (!m_answerResetDateIsDirty)
			{
				m_answerResetDate = obj.AnswerResetDate;
			}

			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = obj.MainSystemID;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<UserQuestion> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<UserQuestion> GetAllUserQuestions()
		{
			// The lock serialises use of the shared Repository.Instance connection; every query in
			// this class takes it.
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<UserQuestion>().ToList();
			}
		}

		public static UserQuestion GetUserQuestionByUserQuestionID(int aUserQuestionID)
		{
			// Gives null when no row has that key.
			return GetUserQuestionsBySQL("SELECT * FROM tblUserQuestion WHERE pkUserQuestionID = ?", aUserQuestionID).FirstOrDefault();
		}

		public static UserQuestion GetUserQuestionByMainSystemID(int aMainSystemID)
		{
			// Takes the first match when several rows share the same server ID.
			return GetUserQuestionsBySQL("SELECT * FROM tblUserQuestion WHERE MainSystemID = ?", aMainSystemID).FirstOrDefault();
		}

		public static List<UserQuestion> GetUserQuestionsByUserQuestionIDs(List<int> aUserQuestionIDList)
		{
			// Builds one ? for each ID. For example, [4, 9, 12] gives "IN (?,?,?)" with the
			// arguments 4, 9, 12. Cast<object>() is needed because an int array cannot fill the
			// params object[] argument.
			return GetUserQuestionsBySQL($"SELECT * FROM tblUserQuestion WHERE pkUserQuestionID IN ({string.Join(",", aUserQuestionIDList.Select(x => "?"))})", aUserQuestionIDList.Cast<object>().ToArray());
		}

		public static Dictionary<int, int> GetMainSystemIDToUserQuestionIDMap()
		{
			return SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkUserQuestionID FROM tblUserQuestion");
		}

		public static Dictionary<int, int> GetUserQuestionIDToMainSystemIDMap()
		{
			return SQL.ExecuteIntIntDictionary("SELECT pkUserQuestionID, MainSystemID FROM tblUserQuestion");
		}

		/// <summary>
		/// Runs a SELECT on tblUserQuestion; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<UserQuestion> GetUserQuestionsBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<UserQuestion>(sql, args);
			}
		}

		public static List<UserQuestion> GetUserQuestionsByUserExamID(int aUserExamID)
		{
			return GetUserQuestionsBySQL("SELECT * FROM tblUserQuestion WHERE fkUserExamID = ?", aUserExamID);
		}

		public static List<UserQuestion> GetUserQuestionListByUserExamQuizID(int aUserExamQuizID)
		{
			// Selects only user-question columns; the join just limits the rows to those listed in
			// the quiz.
			return GetUserQuestionsBySQL("SELECT tblUserQuestion.* FROM tblUserQuestion INNER JOIN tblUserExamQuizQuestion ON tblUserQuestion.pkUserQuestionID = tblUserExamQuizQuestion.fkUserQuestionID WHERE tblUserExamQuizQuestion.fkUserExamQuizID = ?", aUserExamQuizID);
		}

		public static List<UserQuestion> GetUserQuestionListByUserID(int aUserID)
		{
			// Covers every exam attempt of the user, not just one.
			return GetUserQuestionsBySQL("SELECT tblUserQuestion.* FROM tblUserQuestion INNER JOIN tblUserExam ON tblUserQuestion.fkUserExamID = tblUserExam.pkUserExamID WHERE tblUserExam.fkUserID = ?", aUserID);
		}

		/// <summary>
		/// Maps each user question of the user exam (the local UserExamID) to its question's category.
		/// </summary>
		public static Dictionary<int, int> GetUserQuestionIDToCategoryIDMapByUserExamMapID(int aUserExamID)
		{
			List<UserQuestion> lUserQuestionList = GetUserQuestionsByUserExamID(aUserExamID);
			// Distinct loads each question once. For example, user questions 101 (Q7), 102 (Q7)
			// and 103 (Q9) fetch Q7 and Q9 only.
			Dictionary<int, int> lQuestionIDToCategoryIDMap = Question.GetQuestionsByQuestionIDs(lUserQuestionList.Select(x => x.QuestionID).Distinct().ToList()).ToDictionary(x => x.QuestionID, x => x.CategoryID);

			// Continuing the example with Q7 in category 3 and Q9 in category 5, the result is
			// {101:3, 102:3, 103:5}. A QuestionID that has no Question row throws
			// KeyNotFoundException here.
			return lUserQuestionList.ToDictionary(x => x.UserQuestionID, x => lQuestionIDToCategoryIDMap[x.QuestionID]);
		}

		/// <summary>
		/// Deletes the user questions with their answer options and quiz entries, in one transaction.
		/// </summary>
		public static void CascadeDelete(List<int> aUserQuestionIDList)
		{
			// The placeholder string and its arguments are built once and reused by all three
			// statements.
			string lIDParameters = string.Join(",", aUserQuestionIDList.Select(x => "?"));
			object[] lIDs = aUserQuestionIDList.Cast<object>().ToArray();

			lock (Repository.Locker)
			{
				// Answer options and quiz entries are removed before the question rows they point
				// to. The transaction means all three deletes either take effect together or not
				// at all.
				Repository.Instance.RunInTransaction(() =>
				{
					SQL.ExecuteNonQuery($"DELETE FROM tblUserAnswerOption WHERE fkUserQuestionID IN ({lIDParameters})", lIDs);
					SQL.ExecuteNonQuery($"DELETE FROM tblUserExamQuizQuestion WHERE fkUserQuestionID IN ({lIDParameters})", lIDs);
					SQL.ExecuteNonQuery($"DELETE FROM tblUserQuestion WHERE pkUserQuestionID IN ({lIDParameters})", lIDs);
				});
			}
		}

		/// <summary>
		/// The same question in the user's attempts at the exams that shadow this question's exam
		/// (ShadowExam), which mirror this attempt's answers.
		/// </summary>
		public List<UserQuestion> GetShadowingUserQuestionList()
		{
			// Loads this attempt's UserExam, then collects the UserExamIDs of the attempts that
			// shadow it.
			List<int> lShadowingUserExamIDList = UserExam.GetUserExamByUserExamID(UserExamID).GetShadowingUserExamList().Select(x => x.UserExamID).ToList();

			// QuestionID comes first in the arguments to match the first ?, followed by one
			// argument for each exam. For example, question 7 with exams 20 and 21 gives [7, 20,
			// 21].
			return GetUserQuestionsBySQL($"SELECT * FROM tblUserQuestion WHERE fkQuestionID = ? AND fkUserExamID IN ({string.Join(",", lShadowingUserExamIDList.Select(x => "?"))})",
				new object[] { QuestionID }.Concat(lShadowingUserExamIDList.Cast<object>()).ToArray());
		}

		/// <summary>
		/// Adds time spent on the question and marks it for upload; the caller saves.
		/// </summary>
		public void IncrementSecondsSpent(int aSeconds)
		{
			// Goes through the setters, so SecondsSpent is marked dirty only when aSeconds is not
			// 0, while DoSync is still set to true.
			SecondsSpent += aSeconds;
			DoSync = true;
		}

		/// <summary>
		/// Throws on text that is not a JSON object; the caller saves.
		/// </summary>
		public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToQuestionIDMap, Dictionary<int, int> aMainSystemIDToUserExamIDMap)
		{
			// JObject.Parse does the parsing; the overload below does the mapping.
			return UpdateDataFromJSONString(JObject.Parse(aJSONString), aMainSystemIDToQuestionIDMap, aMainSystemIDToUserExamIDMap);
		}

		/// <summary>
		/// Reads UserQuestionID (the server's ID), QuestionID and UserExamMapID (the server's IDs of
		/// the question and the user exam, through the maps) and the answer state under the column
		/// names. The row then matches the server, so it is not marked for upload. An ID missing from
		/// its map throws.
		/// </summary>
		public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToQuestionIDMap, Dictionary<int, int> aMainSystemIDToUserExamIDMap)
		{
			// MainSystemID is set before the map lookups, so if a lookup throws, this field has
			// already changed in memory.
			MainSystemID = aJSONObject.Value<int>("UserQuestionID");
			QuestionID = aMainSystemIDToQuestionIDMap[aJSONObject.Value<int>("QuestionID")];
			UserExamID = aMainSystemIDToUserExamIDMap[aJSONObject.Value<int>("UserExamMapID")];
			Sequence = aJSONObject.Value<int>("Sequence");
			AnsweredDateTime = aJSONObject.Value<DateTime?>("AnsweredDateTime");
			HasAnswered = aJSONObject.Value<bool>("HasAnswered");
			HasAnsweredCorrectly = aJSONObject.Value<bool>("HasAnsweredCorrectly");
			SecondsSpent = aJSONObject.Value<int>("SecondsSpent");
			IsBookmarked = aJSONObject.Value<bool>("IsBookmarked");
			// A missing or null note is stored as "".
			UserNotes = aJSONObject.Value<string>("UserNotes") ?? "";
			AvailableStartDate = aJSONObject.Value<DateTime?>("AvailableStartDate");
			ServerLastModifiedDate = aJSONObject.Value<DateTime?>("ServerLastModifiedDate");
			AnswerResetDate = aJSONObject.Value<DateTime?>("AnswerResetDate");
			// No setter in this method touches DoSync, so it is cleared only here.
			DoSync = false;

			// Always true; this overload reports failure only by throwing.
			return true;
		}

		#endregion
	}
}
