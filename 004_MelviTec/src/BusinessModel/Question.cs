/*
 * Stores one exam question as a row of tblQuestion. Each column has a backing field and a dirty
 * flag, and a setter raises the flag only when the value really changes. IsDirty reports whether
 * any flag is raised, and UnsetDirtyFlag clears them all. HandleObjectChanged copies another
 * Question's values into every field that has no unsaved edit. All row reads go through
 * GetQuestionsBySQL, or the SQL map helpers, under Repository.Locker. UpdateDataFromJSONString
 * fills the fields from a server record and turns the server's category and series IDs into local
 * keys through maps that the caller supplies. It does not save.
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
	/// An exam question. Exams list their questions through tblExamQuestion; the answer options
	/// are AnswerOption rows and the user's attempt at it is a UserQuestion.
	/// </summary>
	[Table("tblQuestion")]
	public class Question : DbModelBase
	{
		/// <summary>
		/// Static, so every Question instance shares one tracker, and each instance hands it to the
		/// base class through ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// The question types (tblQuestionType, seeded by Constant.QuestionType) the question screen
		/// treats specially: an ordered response question takes a set of selected options.
		/// </summary>
		public enum QuestionType
		{
			/// <summary>
			/// The enum value is the seeded type ID itself, so a QuestionTypeID can be compared
			/// directly with (int)QuestionType.OrderedResponse.
			/// </summary>
			OrderedResponse = Constant.QuestionType.MultipleSelectXAnswers
		}

		#region Model properties

		/// <summary>
		/// This is the local key, assigned by SQLite on insert. It is separate from MainSystemID,
		/// which holds the server's question ID, and it has no dirty flag.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkQuestionID")]
		public int QuestionID { get; set; }

		private string m_stem = "";
		private bool m_stemIsDirty = false;

		public string Stem
		{
			get { return m_stem; }
			set
			{
				// Because the comparison comes first, assigning an equal value leaves the flag
				// alone. A re-sync that writes back an unchanged Stem therefore does not make the
				// object dirty.
				if (m_stem != value)
				{
					m_stem = value;
					m_stemIsDirty = true;
				}
			}
		}

		private string m_leadIn = "";
		private bool m_leadInIsDirty = false;

		public string LeadIn
		{
			get { return m_leadIn; }
			set
			{
				if (m_leadIn != value)
				{
					m_leadIn = value;
					m_leadInIsDirty = true;
				}
			}
		}

		private string m_commentary = "";
		private bool m_commentaryIsDirty = false;

		public string Commentary
		{
			get { return m_commentary; }
			set
			{
				if (m_commentary != value)
				{
					m_commentary = value;
					m_commentaryIsDirty = true;
				}
			}
		}

		private string m_reference = "";
		private bool m_referenceIsDirty = false;

		public string Reference
		{
			get { return m_reference; }
			set
			{
				if (m_reference != value)
				{
					m_reference = value;
					m_referenceIsDirty = true;
				}
			}
		}

		private int m_questionTypeID;
		private bool m_questionTypeIDIsDirty = false;

		/// <summary>
		/// The property is named QuestionTypeID, but it is stored in the column fkQuestionTypeID.
		/// Raw SQL must use the column name.
		/// </summary>
		[Column("fkQuestionTypeID")]
		public int QuestionTypeID
		{
			get { return m_questionTypeID; }
			set
			{
				if (m_questionTypeID != value)
				{
					m_questionTypeID = value;
					m_questionTypeIDIsDirty = true;
				}
			}
		}

		private int m_categoryID;
		private bool m_categoryIDIsDirty = false;

		[Column("fkCategoryID")]
		public int CategoryID
		{
			get { return m_categoryID; }
			set
			{
				if (m_categoryID != value)
				{
					m_categoryID = value;
					m_categoryIDIsDirty = true;
				}
			}
		}

		/// <summary>
		/// A null value means the question belongs to no series. The JSON import writes null when
		/// the record has no QuestionSeriesID.
		/// </summary>
		private int? m_questionSeriesID;
		private bool m_questionSeriesIDIsDirty = false;

		[Column("fkQuestionSeriesID")]
		public int? QuestionSeriesID
		{
			get { return m_questionSeriesID; }
			set
			{
				if (m_questionSeriesID != value)
				{
					m_questionSeriesID = value;
					m_questionSeriesIDIsDirty = true;
				}
			}
		}

		private int? m_sequenceInQuestionSeries;
		private bool m_sequenceInQuestionSeriesIsDirty = false;

		public int? SequenceInQuestionSeries
		{
			get { return m_sequenceInQuestionSeries; }
			set
			{
				// The comparison uses lifted int? equality, so null against null counts as equal
				// and does not raise the flag, while null against 0 counts as a change.
				if (m_sequenceInQuestionSeries != value)
				{
					m_sequenceInQuestionSeries = value;
					m_sequenceInQuestionSeriesIsDirty = true;
				}
			}
		}

		private bool m_fixedAnswerOptionSequence;
		private bool m_fixedAnswerOptionSequenceIsDirty = false;

		public bool FixedAnswerOptionSequence
		{
			get { return m_fixedAnswerOptionSequence; }
			set
			{
				if (m_fixedAnswerOptionSequence != value)
				{
					m_fixedAnswerOptionSequence = value;
					m_fixedAnswerOptionSequenceIsDirty = true;
				}
			}
		}

		private double? m_populationCorrectPct;
		private bool m_populationCorrectPctIsDirty = false;

		public double? PopulationCorrectPct
		{
			get { return m_populationCorrectPct; }
			set
			{
				if (m_populationCorrectPct != value)
				{
					m_populationCorrectPct = value;
					m_populationCorrectPctIsDirty = true;
				}
			}
		}

		private string m_remediationField1 = "";
		private bool m_remediationField1IsDirty = false;

		public string RemediationField1
		{
			get { return m_remediationField1; }
			set
			{
				if (m_remediationField1 != value)
				{
					m_remediationField1 = value;
					m_remediationField1IsDirty = true;
				}
			}
		}

		private string m_remediationField2 = "";
		private bool m_remediationField2IsDirty = false;

		public string RemediationField2
		{
			get { return m_remediationField2; }
			set
			{
				if (m_remediationField2 != value)
				{
					m_remediationField2 = value;
					m_remediationField2IsDirty = true;
				}
			}
		}

		/// <summary>
		/// DateTime equality compares ticks only. A value that differs from the stored one only in
		/// Kind does not mark the field dirty.
		/// </summary>
		private DateTime m_lastModifiedDate;
		private bool m_lastModifiedDateIsDirty = false;

		public DateTime LastModifiedDate
		{
			get { return m_lastModifiedDate; }
			set
			{
				if (m_lastModifiedDate != value)
				{
					m_lastModifiedDate = value;
					m_lastModifiedDateIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Holds the server's QuestionID. The two map methods below pair it with the local
		/// pkQuestionID.
		/// </summary>
		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;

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

		#endregion // Model properties

		#region Inherited DbModelBase Methods

		/// <summary>
		/// The base class sees the local key, not the server ID.
		/// </summary>
		public override int PrimaryKey { get { return QuestionID; } }

		/// <summary>
		/// Only the flags listed here count as changes. A new column needs its own flag here, in
		/// UnsetDirtyFlag and in HandleObjectChanged, or its edits will be missed or overwritten.
		/// </summary>
		public override bool IsDirty
		{
			get { return
					m_stemIsDirty
					|| m_leadInIsDirty
					|| m_commentaryIsDirty
					|| m_referenceIsDirty
					|| m_questionTypeIDIsDirty
					|| m_categoryIDIsDirty
					|| m_questionSeriesIDIsDirty
					|| m_sequenceInQuestionSeriesIsDirty
					|| m_fixedAnswerOptionSequenceIsDirty
					|| m_populationCorrectPctIsDirty
					|| m_remediationField1IsDirty
					|| m_remediationField2IsDirty
					|| m_lastModifiedDateIsDirty
					|| m_mainSystemIDIsDirty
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
			m_stemIsDirty = false;
			m_leadInIsDirty = false;
			m_commentaryIsDirty = false;
			m_referenceIsDirty = false;
			m_questionTypeIDIsDirty = false;
			m_categoryIDIsDirty = false;
			m_questionSeriesIDIsDirty = false;
			m_sequenceInQuestionSeriesIsDirty = false;
			m_fixedAnswerOptionSequenceIsDirty = false;
			m_populationCorrectPctIsDirty = false;
			m_remediationField1IsDirty = false;
			m_remediationField2IsDirty = false;
			m_lastModifiedDateIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as Question;

			// The instance that raised the change already holds these values, so there is nothing
			// to copy.
			if (this == obj)
			{
				return;
			}

			// This method writes the backing field rather than the property. Copying a saved value
			// therefore does not raise the dirty flag, and a field with its own unsaved edit is
			// skipped.
			if (!m_stemIsDirty)
			{
				m_stem = obj.Stem;
			}

			if (!m_leadInIsDirty)
			{
				m_leadIn = obj.LeadIn;
			}

			if (!m_commentaryIsDirty)
			{
				m_commentary = obj.Commentary;
			}

			if (!m_referenceIsDirty)
			{
				m_reference = obj.Reference;
			}

			if (!m_questionTypeIDIsDirty)
			{
				m_questionTypeID = obj.QuestionTypeID;
			}

			if (!m_categoryIDIsDirty)
			{
				m_categoryID = obj.CategoryID;
			}

			if (!m_questionSeriesIDIsDirty)
			{
				m_questionSeriesID = obj.QuestionSeriesID;
			}

			if (!m_sequenceInQuestionSeriesIsDirty)
			{
				m_sequenceInQuestionSeries = obj.SequenceInQuestionSeries;
			}

			if (!m_fixedAnswerOptionSequenceIsDirty)
			{
				m_fixedAnswerOptionSequence = obj.FixedAnswerOptionSequence;
			}

			if (!m_populationCorrectPctIsDirty)
			{
				m_populationCorrectPct = obj.PopulationCorrectPct;
			}

			if (!m_remediationField1IsDirty)
			{
				m_remediationField1 = obj.RemediationField1;
			}

			if (!m_remediationField2IsDirty)
			{
				m_remediationField2 = obj.RemediationField2;
			}

			if (!m_lastModifiedDateIsDirty)
			{
				m_lastModifiedDate = obj.LastModifiedDate;
			}

			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = obj.MainSystemID;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		/// <summary>
		/// Delegates to the base class. The override adds no behaviour of its own.
		/// </summary>
		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<Question> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		public static List<Question> GetAllQuestions()
		{
			// The lock serialises this read with every other use of the shared Repository.Instance
			// connection.
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<Question>().ToList();
			}
		}

		public static Question GetQuestionByQuestionID(int aQuestionID)
		{
			// FirstOrDefault returns null when no row has this key.
			return GetQuestionsBySQL("SELECT * FROM tblQuestion WHERE pkQuestionID = ?", aQuestionID).FirstOrDefault();
		}

		public static List<Question> GetQuestionsByQuestionIDs(List<int> aQuestionIDList)
		{
			// The query gets one ? per ID, and the IDs are bound as parameters. For example, [3,
			// 8, 9] becomes IN (?,?,?) with the arguments 3, 8 and 9.
			return GetQuestionsBySQL($"SELECT * FROM tblQuestion WHERE pkQuestionID IN ({string.Join(",", aQuestionIDList.Select(x => "?"))})", aQuestionIDList.Cast<object>().ToArray());
		}

		public static Dictionary<int, int> GetMainSystemIDToQuestionIDMap()
		{
			// Maps server ID to local key. Rows whose MainSystemID is NULL are left out, and if
			// two rows share a server ID, the later row read wins.
			return SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkQuestionID FROM tblQuestion");
		}

		public static Dictionary<int, int> GetQuestionIDToMainSystemIDMap()
		{
			// The reverse direction, local key to server ID, with the same skipping of NULLs.
			return SQL.ExecuteIntIntDictionary("SELECT pkQuestionID, MainSystemID FROM tblQuestion");
		}

		/// <summary>
		/// Runs a SELECT on tblQuestion; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<Question> GetQuestionsBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<Question>(sql, args);
			}
		}

		/// <summary>
		/// The questions enabled in an exam.
		/// </summary>
		public static List<Question> GetQuestionsByExamID(int aExamID)
		{
			// Links with IsEnabled other than 1 are filtered out. There is no ORDER BY, so the
			// questions come back in whatever order SQLite returns them.
			return GetQuestionsBySQL("SELECT tblQuestion.* FROM tblQuestion INNER JOIN tblExamQuestion ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID WHERE tblExamQuestion.fkExamID = ? AND tblExamQuestion.IsEnabled = 1", aExamID);
		}

		/// <summary>
		/// Throws on text that is not a JSON object; the caller saves.
		/// </summary>
		public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToCategoryIDMap, Dictionary<int, int> aMainSystemIDToQuestionSeriesIDMap)
		{
			return UpdateDataFromJSONString(JObject.Parse(aJSONString), aMainSystemIDToCategoryIDMap, aMainSystemIDToQuestionSeriesIDMap);
		}

		/// <summary>
		/// Reads QuestionID (the server's ID), CategoryID and QuestionSeriesID (server IDs, through the
		/// maps; no series is null), QuestionTypeID (the seeded type IDs are the server's) and the other
		/// columns under their own names. A category or series missing from its map throws.
		/// </summary>
		public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToCategoryIDMap, Dictionary<int, int> aMainSystemIDToQuestionSeriesIDMap)
		{
			// The setters run in this order. If a later line throws, the fields assigned before it
			// keep their new values and their raised dirty flags.
			MainSystemID = aJSONObject.Value<int>("QuestionID");
			// A missing or null string in the JSON becomes an empty string, which matches the
			// fields' initial values.
			Stem = aJSONObject.Value<string>("Stem") ?? "";
			LeadIn = aJSONObject.Value<string>("LeadIn") ?? "";
			Commentary = aJSONObject.Value<string>("Commentary") ?? "";
			Reference = aJSONObject.Value<string>("Reference") ?? "";
			QuestionTypeID = aJSONObject.Value<int>("QuestionTypeID");
			// The server's category ID is translated to the local key. For example, a JSON
			// CategoryID of 12 with the map {12 → 3} gives CategoryID 3. A key that is not in the
			// map throws KeyNotFoundException.
			CategoryID = aMainSystemIDToCategoryIDMap[aJSONObject.Value<int>("CategoryID")];
			int? lQuestionSeriesID = aJSONObject.Value<int?>("QuestionSeriesID");
			// A missing or null series gives null. A series ID of 40 gives the map's value for 40,
			// and a series ID that is not in the map throws, just as a missing category does.
			QuestionSeriesID = lQuestionSeriesID.HasValue ? aMainSystemIDToQuestionSeriesIDMap[lQuestionSeriesID.Value] : (int?)null;
			SequenceInQuestionSeries = aJSONObject.Value<int?>("SequenceInQuestionSeries");
			FixedAnswerOptionSequence = aJSONObject.Value<bool>("FixedAnswerOptionSequence");
			PopulationCorrectPct = aJSONObject.Value<double?>("PopulationCorrectPct");
			RemediationField1 = aJSONObject.Value<string>("RemediationField1") ?? "";
			RemediationField2 = aJSONObject.Value<string>("RemediationField2") ?? "";
			LastModifiedDate = aJSONObject.Value<DateTime>("LastModifiedDate");

			// Every path that does not throw returns true, so failures reach the caller only as
			// exceptions.
			return true;
		}

		#endregion
	}
}
