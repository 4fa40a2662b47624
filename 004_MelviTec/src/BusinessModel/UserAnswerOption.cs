/*
 * Holds one row of tblUserAnswerOption and tracks which fields have changed since they were last
 * marked clean. Each setter raises a per-field dirty flag only when the value really changes.
 * IsDirty ORs those flags, and UnsetDirtyFlag clears them all. HandleObjectChanged pulls another
 * copy's values into the fields that have no pending edit. Every query goes through
 * GetUserAnswerOptionsBySQL under Repository.Locker. The JSON import turns server IDs into local
 * keys through maps the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// One answer option as the user sees it in a UserQuestion: its place in the option list and
	/// whether the user selected it.
	/// </summary>
	[Table("tblUserAnswerOption")]
	public class UserAnswerOption : DbModelBase
	{
		/// <summary>
		/// One tracker is shared by every UserAnswerOption instance and handed to the base class
		/// through ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		#region Model properties

		/// <summary>
		/// The local auto-increment key has no dirty flag, so assigning it alone never makes
		/// IsDirty true.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkUserAnswerOptionID")]
		public int UserAnswerOptionID { get; set; }

		private int m_userQuestionID;
		private bool m_userQuestionIDIsDirty = false;

		[Column("fkUserQuestionID")]
		public int UserQuestionID
		{
			get { return m_userQuestionID; }
			set
			{
				// Assigning the current value leaves the flag untouched, so rewriting identical
				// data keeps the row clean.
				if (m_userQuestionID != value)
				{
					m_userQuestionID = value;
					m_userQuestionIDIsDirty = true;
				}
			}
		}

		private int m_answerOptionID;
		private bool m_answerOptionIDIsDirty = false;

		[Column("fkAnswerOptionID")]
		public int AnswerOptionID
		{
			get { return m_answerOptionID; }
			set
			{
				if (m_answerOptionID != value)
				{
					m_answerOptionID = value;
					m_answerOptionIDIsDirty = true;
				}
			}
		}

		private int m_sequence;
		private bool m_sequenceIsDirty = false;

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

		private bool m_isSelected;
		private bool m_isSelectedIsDirty = false;

		public bool IsSelected
		{
			get { return m_isSelected; }
			set
			{
				if (m_isSelected != value)
				{
					m_isSelected = value;
					m_isSelectedIsDirty = true;
				}
			}
		}

		/// <summary>
		/// This is the server's ID of the row and stays null until an import sets it; the local key
		/// is UserAnswerOptionID.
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

		public override int PrimaryKey { get { return UserAnswerOptionID; } }

		public override bool IsDirty
		{
			// This lists the same five flags that UnsetDirtyFlag clears and HandleObjectChanged
			// checks; a new tracked field must be added to all three places.
			get { return
					m_userQuestionIDIsDirty
					|| m_answerOptionIDIsDirty
					|| m_sequenceIsDirty
					|| m_isSelectedIsDirty
					|| m_mainSystemIDIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			m_userQuestionIDIsDirty = false;
			m_answerOptionIDIsDirty = false;
			m_sequenceIsDirty = false;
			m_isSelectedIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as UserAnswerOption;

			// This is a reference comparison, so the instance that raised the change is skipped
			// and only other copies of the row take its values.
			if (this == obj)
			{
				return;
			}

			// The backing fields are written directly so that copying leaves every flag clear. A
			// field with an unsaved local edit keeps that edit: if IsSelected was changed here but
			// not saved, another copy's save does not overwrite it.
			if (!m_userQuestionIDIsDirty)
			{
				m_userQuestionID = obj.UserQuestionID;
			}

			if (!m_answerOptionIDIsDirty)
			{
				m_answerOptionID = obj.AnswerOptionID;
			}

			if (!m_sequenceIsDirty)
			{
				m_sequence = obj.Sequence;
			}

			if (!m_isSelectedIsDirty)
			{
				m_isSelected = obj.IsSelected;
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

		public static void SaveAll(List<UserAnswerOption> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<UserAnswerOption> GetAllUserAnswerOptions()
		{
			// Every read holds Repository.Locker, so queries from different threads run one at a
			// time on the shared connection.
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<UserAnswerOption>().ToList();
			}
		}

		/// <summary>
		/// Runs a SELECT on tblUserAnswerOption; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<UserAnswerOption> GetUserAnswerOptionsBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<UserAnswerOption>(sql, args);
			}
		}

		public static List<UserAnswerOption> GetUserAnswerOptionsByUserQuestionID(int aUserQuestionID)
		{
			return GetUserAnswerOptionsBySQL("SELECT * FROM tblUserAnswerOption WHERE fkUserQuestionID = ?", aUserQuestionID);
		}

		public static List<UserAnswerOption> GetUserAnswerOptionsByUserQuestionIDList(List<int> aUserQuestionIDList)
		{
			// One placeholder is built per ID, and the IDs are passed as parameters. For example,
			// [5, 9] gives "IN (?,?)" with the arguments 5 and 9.
			return GetUserAnswerOptionsBySQL($"SELECT * FROM tblUserAnswerOption WHERE fkUserQuestionID IN ({string.Join(",", aUserQuestionIDList.Select(x => "?"))})", aUserQuestionIDList.Cast<object>().ToArray());
		}

		public static List<UserAnswerOption> GetUserAnswerOptionsByUserExamID(int aUserExamID)
		{
			// This joins through tblUserQuestion because answer options store only their user
			// question, not the exam.
			return GetUserAnswerOptionsBySQL("SELECT tblUserAnswerOption.* FROM tblUserAnswerOption INNER JOIN tblUserQuestion ON tblUserAnswerOption.fkUserQuestionID = tblUserQuestion.pkUserQuestionID WHERE tblUserQuestion.fkUserExamID = ?", aUserExamID);
		}

		public static List<UserAnswerOption> GetUserAnswerOptionsByUserID(int aUserID)
		{
			return GetUserAnswerOptionsBySQL("SELECT tblUserAnswerOption.* FROM tblUserAnswerOption INNER JOIN tblUserQuestion ON tblUserAnswerOption.fkUserQuestionID = tblUserQuestion.pkUserQuestionID INNER JOIN tblUserExam ON tblUserQuestion.fkUserExamID = tblUserExam.pkUserExamID WHERE tblUserExam.fkUserID = ?", aUserID);
		}

		/// <summary>
		/// Throws on text that is not a JSON object; the caller saves.
		/// </summary>
		public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToUserQuestionIDMap, Dictionary<int, int> aMainSystemIDToAnswerOptionIDMap)
		{
			return UpdateDataFromJSONString(JObject.Parse(aJSONString), aMainSystemIDToUserQuestionIDMap, aMainSystemIDToAnswerOptionIDMap);
		}

		/// <summary>
		/// Reads UserAnswerOptionID (the server's ID), UserQuestionID and AnswerOptionID (server IDs,
		/// through the maps), Sequence and IsSelected. An ID missing from its map throws.
		/// </summary>
		public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToUserQuestionIDMap, Dictionary<int, int> aMainSystemIDToAnswerOptionIDMap)
		{
			MainSystemID = aJSONObject.Value<int>("UserAnswerOptionID");
			// The server's question ID is looked up in the map to get the local key. For example,
			// server ID 812 mapped to 15 sets UserQuestionID to 15.
			UserQuestionID = aMainSystemIDToUserQuestionIDMap[aJSONObject.Value<int>("UserQuestionID")];
			AnswerOptionID = aMainSystemIDToAnswerOptionIDMap[aJSONObject.Value<int>("AnswerOptionID")];
			Sequence = aJSONObject.Value<int>("Sequence");
			IsSelected = aJSONObject.Value<bool>("IsSelected");

			// Every path that gets this far returns true; a failure shows only as an exception.
			return true;
		}

		#endregion
	}
}
