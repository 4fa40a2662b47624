using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Lookup table of exam types, filled from the server with the server's own IDs (see
	/// SyncManager.SyncExamDataFromServer); Exam.ExamTypeID refers to its key.
	/// </summary>
	[Table("tblExamType")]
	public class ExamType : DbModelBase
	{
		/// <summary>
		/// Shared by all instances so a save of one copy can refresh other in-memory copies of the
		/// same row.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// The server's IDs of the exam types the app treats specially: the pre-test and post-test of
		/// a learning activity (LearningActivity.GetFirstLearningActivityByExam) and its assessment exam.
		/// </summary>
		public const int PreTest = 6;
		public const int PostTest = 7;
		public const int Assessment = 8;

		#region Model properties

		[PrimaryKey, AutoIncrement, Column("pkExamTypeID")]
		public int ExamTypeID { get; set; }

		private string m_examTypeName = "";
		private bool m_examTypeNameIsDirty = false;

		public string ExamTypeName
		{
			get { return m_examTypeName; }
			set
			{
				if (m_examTypeName != value)
				{
					m_examTypeName = value;
					m_examTypeNameIsDirty = true;
				}
			}
		}

		#endregion // Model properties

		#region Inherited DbModelBase Methods

		public override int PrimaryKey { get { return ExamTypeID; } }

		public override bool IsDirty
		{
			get { return
					m_examTypeNameIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			m_examTypeNameIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as ExamType;

			if (this == obj)
			{
				return;
			}

			if (!m_examTypeNameIsDirty)
			{
				m_examTypeName = obj.ExamTypeName;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		public override int Save()
		{
			return base.Save();
		}

		public static List<ExamType> GetAllExamTypes()
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<ExamType>().ToList();
			}
		}

		#endregion
	}
}
