/*
 * Maps rows of tblExam, fills them from a server JSON record and manages the media files its
 * questions keep on the device. Each column property has a backing field and a dirty flag, and its
 * setter raises the flag only when the value changes. IsDirty ORs the flags, UnsetDirtyFlag clears
 * them, and HandleObjectChanged copies another instance's values into the fields whose flag is
 * down. Reads go through Repository.Instance under Repository.Locker. Media cleanup builds one SQL
 * query for the file paths of the exam's questions, deletes those files, then marks the exam and
 * the attempts at it as not downloaded.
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
	/// An exam (pre-test, post-test, assessment or practice exam) with its rules. Its questions are
	/// listed in tblExamQuestion; a user's attempt at it is a UserExam.
	/// </summary>
	[Table("tblExam")]
	public class Exam : DbModelBase
	{
		/// <summary>
		/// Static, so every Exam instance returns this same tracker through ModelChangeManager.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		/// <summary>
		/// The exam types (ExamTypeID) the question screen treats specially.
		/// </summary>
		public enum ExamType
		{
			/// <summary>
			/// The qualified name reaches the namespace-level ExamType, not this nested enum, so
			/// this member carries that type's Assessment value and the two stay equal.
			/// </summary>
			Assessment = BusinessModel.ExamType.Assessment
		}

		#region Model properties

		/// <summary>
		/// The local key, with no dirty flag; the server's ID for the exam is kept in MainSystemID.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkExamID")]
		public int ExamID { get; set; }

		private string m_examName = "";
		private bool m_examNameIsDirty = false;

		public string ExamName
		{
			get { return m_examName; }
			set
			{
				// The setter compares before assigning, so writing the current value does not
				// raise the flag; every property below follows the same pattern.
				if (m_examName != value)
				{
					m_examName = value;
					m_examNameIsDirty = true;
				}
			}
		}

		private int m_examTypeID;
		private bool m_examTypeIDIsDirty = false;

		[Column("fkExamTypeID")]
		public int ExamTypeID
		{
			get { return m_examTypeID; }
			set
			{
				if (m_examTypeID != value)
				{
					m_examTypeID = value;
					m_examTypeIDIsDirty = true;
				}
			}
		}

		private bool m_isExpired;
		private bool m_isExpiredIsDirty = false;

		public bool IsExpired
		{
			get { return m_isExpired; }
			set
			{
				if (m_isExpired != value)
				{
					m_isExpired = value;
					m_isExpiredIsDirty = true;
				}
			}
		}

		private bool m_isDeleted;
		private bool m_isDeletedIsDirty = false;

		public bool IsDeleted
		{
			get { return m_isDeleted; }
			set
			{
				if (m_isDeleted != value)
				{
					m_isDeleted = value;
					m_isDeletedIsDirty = true;
				}
			}
		}

		private int m_examQuestionGenerationRuleID;
		private bool m_examQuestionGenerationRuleIDIsDirty = false;

		[Column("fkExamQuestionGenerationRuleID")]
		public int ExamQuestionGenerationRuleID
		{
			get { return m_examQuestionGenerationRuleID; }
			set
			{
				if (m_examQuestionGenerationRuleID != value)
				{
					m_examQuestionGenerationRuleID = value;
					m_examQuestionGenerationRuleIDIsDirty = true;
				}
			}
		}

		private bool m_isPracticeExam;
		private bool m_isPracticeExamIsDirty = false;

		public bool IsPracticeExam
		{
			get { return m_isPracticeExam; }
			set
			{
				if (m_isPracticeExam != value)
				{
					m_isPracticeExam = value;
					m_isPracticeExamIsDirty = true;
				}
			}
		}

		private string m_customQuizName = "";
		private bool m_customQuizNameIsDirty = false;

		public string CustomQuizName
		{
			get { return m_customQuizName; }
			set
			{
				if (m_customQuizName != value)
				{
					m_customQuizName = value;
					m_customQuizNameIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Nullable comparisons are lifted: null over null stays clean, while null over false or
		/// false over null raises the flag.
		/// </summary>
		private bool? m_practiceExamGenerationRule_UserDefined;
		private bool m_practiceExamGenerationRule_UserDefinedIsDirty = false;

		public bool? PracticeExamGenerationRule_UserDefined
		{
			get { return m_practiceExamGenerationRule_UserDefined; }
			set
			{
				if (m_practiceExamGenerationRule_UserDefined != value)
				{
					m_practiceExamGenerationRule_UserDefined = value;
					m_practiceExamGenerationRule_UserDefinedIsDirty = true;
				}
			}
		}

		private int? m_practiceExamGenerationRule_MaxPracticeCount;
		private bool m_practiceExamGenerationRule_MaxPracticeCountIsDirty = false;

		public int? PracticeExamGenerationRule_MaxPracticeCount
		{
			get { return m_practiceExamGenerationRule_MaxPracticeCount; }
			set
			{
				if (m_practiceExamGenerationRule_MaxPracticeCount != value)
				{
					m_practiceExamGenerationRule_MaxPracticeCount = value;
					m_practiceExamGenerationRule_MaxPracticeCountIsDirty = true;
				}
			}
		}

		private int? m_practiceExamGenerationRule_MaxConcurrentOpen;
		private bool m_practiceExamGenerationRule_MaxConcurrentOpenIsDirty = false;

		public int? PracticeExamGenerationRule_MaxConcurrentOpen
		{
			get { return m_practiceExamGenerationRule_MaxConcurrentOpen; }
			set
			{
				if (m_practiceExamGenerationRule_MaxConcurrentOpen != value)
				{
					m_practiceExamGenerationRule_MaxConcurrentOpen = value;
					m_practiceExamGenerationRule_MaxConcurrentOpenIsDirty = true;
				}
			}
		}

		private int? m_maxTimeLimitInMinutes;
		private bool m_maxTimeLimitInMinutesIsDirty = false;

		public int? MaxTimeLimitInMinutes
		{
			get { return m_maxTimeLimitInMinutes; }
			set
			{
				if (m_maxTimeLimitInMinutes != value)
				{
					m_maxTimeLimitInMinutes = value;
					m_maxTimeLimitInMinutesIsDirty = true;
				}
			}
		}

		private double m_price;
		private bool m_priceIsDirty = false;

		public double Price
		{
			get { return m_price; }
			set
			{
				// Doubles compare exactly, so 12.5 over 12.5 stays clean but 12.5 over 12.50000001
				// raises the flag.
				if (m_price != value)
				{
					m_price = value;
					m_priceIsDirty = true;
				}
			}
		}

		private double m_minimumPassingScore;
		private bool m_minimumPassingScoreIsDirty = false;

		public double MinimumPassingScore
		{
			get { return m_minimumPassingScore; }
			set
			{
				if (m_minimumPassingScore != value)
				{
					m_minimumPassingScore = value;
					m_minimumPassingScoreIsDirty = true;
				}
			}
		}

		private string m_disclosure = "";
		private bool m_disclosureIsDirty = false;

		public string Disclosure
		{
			get { return m_disclosure; }
			set
			{
				if (m_disclosure != value)
				{
					m_disclosure = value;
					m_disclosureIsDirty = true;
				}
			}
		}

		private string m_privacyPolicy = "";
		private bool m_privacyPolicyIsDirty = false;

		public string PrivacyPolicy
		{
			get { return m_privacyPolicy; }
			set
			{
				if (m_privacyPolicy != value)
				{
					m_privacyPolicy = value;
					m_privacyPolicyIsDirty = true;
				}
			}
		}

		private string m_description = "";
		private bool m_descriptionIsDirty = false;

		public string Description
		{
			get { return m_description; }
			set
			{
				if (m_description != value)
				{
					m_description = value;
					m_descriptionIsDirty = true;
				}
			}
		}

		private DateTime? m_startDate;
		private bool m_startDateIsDirty = false;

		public DateTime? StartDate
		{
			get { return m_startDate; }
			set
			{
				if (m_startDate != value)
				{
					m_startDate = value;
					m_startDateIsDirty = true;
				}
			}
		}

		private DateTime? m_endDate;
		private bool m_endDateIsDirty = false;

		public DateTime? EndDate
		{
			get { return m_endDate; }
			set
			{
				if (m_endDate != value)
				{
					m_endDate = value;
					m_endDateIsDirty = true;
				}
			}
		}

		private bool m_randomizeQuestions;
		private bool m_randomizeQuestionsIsDirty = false;

		public bool RandomizeQuestions
		{
			get { return m_randomizeQuestions; }
			set
			{
				if (m_randomizeQuestions != value)
				{
					m_randomizeQuestions = value;
					m_randomizeQuestionsIsDirty = true;
				}
			}
		}

		private bool m_displayRemediation;
		private bool m_displayRemediationIsDirty = false;

		public bool DisplayRemediation
		{
			get { return m_displayRemediation; }
			set
			{
				if (m_displayRemediation != value)
				{
					m_displayRemediation = value;
					m_displayRemediationIsDirty = true;
				}
			}
		}

		private bool m_allowReviewPostSubmission;
		private bool m_allowReviewPostSubmissionIsDirty = false;

		public bool AllowReviewPostSubmission
		{
			get { return m_allowReviewPostSubmission; }
			set
			{
				if (m_allowReviewPostSubmission != value)
				{
					m_allowReviewPostSubmission = value;
					m_allowReviewPostSubmissionIsDirty = true;
				}
			}
		}

		private bool m_allowResetPostSubmission;
		private bool m_allowResetPostSubmissionIsDirty = false;

		public bool AllowResetPostSubmission
		{
			get { return m_allowResetPostSubmission; }
			set
			{
				if (m_allowResetPostSubmission != value)
				{
					m_allowResetPostSubmission = value;
					m_allowResetPostSubmissionIsDirty = true;
				}
			}
		}

		private bool m_allowExamMode;
		private bool m_allowExamModeIsDirty = false;

		public bool AllowExamMode
		{
			get { return m_allowExamMode; }
			set
			{
				if (m_allowExamMode != value)
				{
					m_allowExamMode = value;
					m_allowExamModeIsDirty = true;
				}
			}
		}

		private bool m_allowLearningMode;
		private bool m_allowLearningModeIsDirty = false;

		public bool AllowLearningMode
		{
			get { return m_allowLearningMode; }
			set
			{
				if (m_allowLearningMode != value)
				{
					m_allowLearningMode = value;
					m_allowLearningModeIsDirty = true;
				}
			}
		}

		private double m_downloadSize;
		private bool m_downloadSizeIsDirty = false;

		public double DownloadSize
		{
			get { return m_downloadSize; }
			set
			{
				if (m_downloadSize != value)
				{
					m_downloadSize = value;
					m_downloadSizeIsDirty = true;
				}
			}
		}

		private string m_examPurchaseURL = "";
		private bool m_examPurchaseURLIsDirty = false;

		public string ExamPurchaseURL
		{
			get { return m_examPurchaseURL; }
			set
			{
				if (m_examPurchaseURL != value)
				{
					m_examPurchaseURL = value;
					m_examPurchaseURLIsDirty = true;
				}
			}
		}

		private string m_examCreditDescription = "";
		private bool m_examCreditDescriptionIsDirty = false;

		public string ExamCreditDescription
		{
			get { return m_examCreditDescription; }
			set
			{
				if (m_examCreditDescription != value)
				{
					m_examCreditDescription = value;
					m_examCreditDescriptionIsDirty = true;
				}
			}
		}

		private bool m_presentLearnerTool_Comment;
		private bool m_presentLearnerTool_CommentIsDirty = false;

		public bool PresentLearnerTool_Comment
		{
			get { return m_presentLearnerTool_Comment; }
			set
			{
				if (m_presentLearnerTool_Comment != value)
				{
					m_presentLearnerTool_Comment = value;
					m_presentLearnerTool_CommentIsDirty = true;
				}
			}
		}

		private bool m_presentLearnerTool_Bookmark;
		private bool m_presentLearnerTool_BookmarkIsDirty = false;

		public bool PresentLearnerTool_Bookmark
		{
			get { return m_presentLearnerTool_Bookmark; }
			set
			{
				if (m_presentLearnerTool_Bookmark != value)
				{
					m_presentLearnerTool_Bookmark = value;
					m_presentLearnerTool_BookmarkIsDirty = true;
				}
			}
		}

		private bool m_presentLearnerTool_Strikethrough;
		private bool m_presentLearnerTool_StrikethroughIsDirty = false;

		public bool PresentLearnerTool_Strikethrough
		{
			get { return m_presentLearnerTool_Strikethrough; }
			set
			{
				if (m_presentLearnerTool_Strikethrough != value)
				{
					m_presentLearnerTool_Strikethrough = value;
					m_presentLearnerTool_StrikethroughIsDirty = true;
				}
			}
		}

		private bool m_presentLearnerTool_FontResize;
		private bool m_presentLearnerTool_FontResizeIsDirty = false;

		public bool PresentLearnerTool_FontResize
		{
			get { return m_presentLearnerTool_FontResize; }
			set
			{
				if (m_presentLearnerTool_FontResize != value)
				{
					m_presentLearnerTool_FontResize = value;
					m_presentLearnerTool_FontResizeIsDirty = true;
				}
			}
		}

		private bool m_presentLearnerTool_NoteTaking;
		private bool m_presentLearnerTool_NoteTakingIsDirty = false;

		public bool PresentLearnerTool_NoteTaking
		{
			get { return m_presentLearnerTool_NoteTaking; }
			set
			{
				if (m_presentLearnerTool_NoteTaking != value)
				{
					m_presentLearnerTool_NoteTaking = value;
					m_presentLearnerTool_NoteTakingIsDirty = true;
				}
			}
		}

		private int? m_requiredQuestionCount;
		private bool m_requiredQuestionCountIsDirty = false;

		public int? RequiredQuestionCount
		{
			get { return m_requiredQuestionCount; }
			set
			{
				if (m_requiredQuestionCount != value)
				{
					m_requiredQuestionCount = value;
					m_requiredQuestionCountIsDirty = true;
				}
			}
		}

		private int m_totalQuestionCount;
		private bool m_totalQuestionCountIsDirty = false;

		public int TotalQuestionCount
		{
			get { return m_totalQuestionCount; }
			set
			{
				if (m_totalQuestionCount != value)
				{
					m_totalQuestionCount = value;
					m_totalQuestionCountIsDirty = true;
				}
			}
		}

		private int? m_maxExamReset;
		private bool m_maxExamResetIsDirty = false;

		public int? MaxExamReset
		{
			get { return m_maxExamReset; }
			set
			{
				if (m_maxExamReset != value)
				{
					m_maxExamReset = value;
					m_maxExamResetIsDirty = true;
				}
			}
		}

		private bool m_failedExamFullReset;
		private bool m_failedExamFullResetIsDirty = false;

		public bool FailedExamFullReset
		{
			get { return m_failedExamFullReset; }
			set
			{
				if (m_failedExamFullReset != value)
				{
					m_failedExamFullReset = value;
					m_failedExamFullResetIsDirty = true;
				}
			}
		}

		/// <summary>
		/// UpdateDataFromJSONObject never sets this, so a server refresh keeps the device's own
		/// download state; MarkAsNotDownloaded clears it.
		/// </summary>
		private bool m_isDownloaded;
		private bool m_isDownloadedIsDirty = false;

		public bool IsDownloaded
		{
			get { return m_isDownloaded; }
			set
			{
				if (m_isDownloaded != value)
				{
					m_isDownloaded = value;
					m_isDownloadedIsDirty = true;
				}
			}
		}

		/// <summary>
		/// Holds DateTime.MinValue until it is set, because the field is not nullable.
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
		/// Holds the server's ExamID; GetExamByMainSystemID and the two ID maps look exams up by
		/// it.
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
		/// Reports the local ExamID as the key, not MainSystemID.
		/// </summary>
		public override int PrimaryKey { get { return ExamID; } }

		public override bool IsDirty
		{
			// True when any column property changed since the flags were last cleared; ExamID has
			// no flag, so changing only the key leaves this false.
			get { return
					m_examNameIsDirty
					|| m_examTypeIDIsDirty
					|| m_isExpiredIsDirty
					|| m_isDeletedIsDirty
					|| m_examQuestionGenerationRuleIDIsDirty
					|| m_isPracticeExamIsDirty
					|| m_customQuizNameIsDirty
					|| m_practiceExamGenerationRule_UserDefinedIsDirty
					|| m_practiceExamGenerationRule_MaxPracticeCountIsDirty
					|| m_practiceExamGenerationRule_MaxConcurrentOpenIsDirty
					|| m_maxTimeLimitInMinutesIsDirty
					|| m_priceIsDirty
					|| m_minimumPassingScoreIsDirty
					|| m_disclosureIsDirty
					|| m_privacyPolicyIsDirty
					|| m_descriptionIsDirty
					|| m_startDateIsDirty
					|| m_endDateIsDirty
					|| m_randomizeQuestionsIsDirty
					|| m_displayRemediationIsDirty
					|| m_allowReviewPostSubmissionIsDirty
					|| m_allowResetPostSubmissionIsDirty
					|| m_allowExamModeIsDirty
					|| m_allowLearningModeIsDirty
					|| m_downloadSizeIsDirty
					|| m_examPurchaseURLIsDirty
					|| m_examCreditDescriptionIsDirty
					|| m_presentLearnerTool_CommentIsDirty
					|| m_presentLearnerTool_BookmarkIsDirty
					|| m_presentLearnerTool_StrikethroughIsDirty
					|| m_presentLearnerTool_FontResizeIsDirty
					|| m_presentLearnerTool_NoteTakingIsDirty
					|| m_requiredQuestionCountIsDirty
					|| m_totalQuestionCountIsDirty
					|| m_maxExamResetIsDirty
					|| m_failedExamFullResetIsDirty
					|| m_isDownloadedIsDirty
					|| m_lastModifiedDateIsDirty
					|| m_mainSystemIDIsDirty
				; }
		}

		/// <summary>
		/// Returns the static tracker that all Exam instances share.
		/// </summary>
		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			// Clears every flag that IsDirty reads. A new property's flag must be added here, to
			// IsDirty and to HandleObjectChanged, or the field would stay dirty, go unreported or
			// never take another copy's value.
			m_examNameIsDirty = false;
			m_examTypeIDIsDirty = false;
			m_isExpiredIsDirty = false;
			m_isDeletedIsDirty = false;
			m_examQuestionGenerationRuleIDIsDirty = false;
			m_isPracticeExamIsDirty = false;
			m_customQuizNameIsDirty = false;
			m_practiceExamGenerationRule_UserDefinedIsDirty = false;
			m_practiceExamGenerationRule_MaxPracticeCountIsDirty = false;
			m_practiceExamGenerationRule_MaxConcurrentOpenIsDirty = false;
			m_maxTimeLimitInMinutesIsDirty = false;
			m_priceIsDirty = false;
			m_minimumPassingScoreIsDirty = false;
			m_disclosureIsDirty = false;
			m_privacyPolicyIsDirty = false;
			m_descriptionIsDirty = false;
			m_startDateIsDirty = false;
			m_endDateIsDirty = false;
			m_randomizeQuestionsIsDirty = false;
			m_displayRemediationIsDirty = false;
			m_allowReviewPostSubmissionIsDirty = false;
			m_allowResetPostSubmissionIsDirty = false;
			m_allowExamModeIsDirty = false;
			m_allowLearningModeIsDirty = false;
			m_downloadSizeIsDirty = false;
			m_examPurchaseURLIsDirty = false;
			m_examCreditDescriptionIsDirty = false;
			m_presentLearnerTool_CommentIsDirty = false;
			m_presentLearnerTool_BookmarkIsDirty = false;
			m_presentLearnerTool_StrikethroughIsDirty = false;
			m_presentLearnerTool_FontResizeIsDirty = false;
			m_presentLearnerTool_NoteTakingIsDirty = false;
			m_requiredQuestionCountIsDirty = false;
			m_totalQuestionCountIsDirty = false;
			m_maxExamResetIsDirty = false;
			m_failedExamFullResetIsDirty = false;
			m_isDownloadedIsDirty = false;
			m_lastModifiedDateIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as Exam;

			// The sender is this same instance, so there is nothing to copy.
			if (this == obj)
			{
				return;
			}

			// Writes fields, not properties, so copied values raise no flag, and a field with an
			// unsaved local edit keeps it. For example, an unsaved local ExamName "Draft" stays
			// while Price takes the other copy's 20.0.
			if (!m_examNameIsDirty)
			{
				m_examName = obj.ExamName;
			}

			if (!m_examTypeIDIsDirty)
			{
				m_examTypeID = obj.ExamTypeID;
			}

			if (!m_isExpiredIsDirty)
			{
				m_isExpired = obj.IsExpired;
			}

			if (!m_isDeletedIsDirty)
			{
				m_isDeleted = obj.IsDeleted;
			}

			if (!m_examQuestionGenerationRuleIDIsDirty)
			{
				m_examQuestionGenerationRuleID = obj.ExamQuestionGenerationRuleID;
			}

			if (!m_isPracticeExamIsDirty)
			{
				m_isPracticeExam = obj.IsPracticeExam;
			}

			if (!m_customQuizNameIsDirty)
			{
				m_customQuizName = obj.CustomQuizName;
			}

			if (!m_practiceExamGenerationRule_UserDefinedIsDirty)
			{
				m_practiceExamGenerationRule_UserDefined = obj.PracticeExamGenerationRule_UserDefined;
			}

			if (!m_practiceExamGenerationRule_MaxPracticeCountIsDirty)
			{
				m_practiceExamGenerationRule_MaxPracticeCount = obj.PracticeExamGenerationRule_MaxPracticeCount;
			}

			if (!m_practiceExamGenerationRule_MaxConcurrentOpenIsDirty)
			{
				m_practiceExamGenerationRule_MaxConcurrentOpen = obj.PracticeExamGenerationRule_MaxConcurrentOpen;
			}

			if (!m_maxTimeLimitInMinutesIsDirty)
			{
				m_maxTimeLimitInMinutes = obj.MaxTimeLimitInMinutes;
			}

			if (!m_priceIsDirty)
			{
				m_price = obj.Price;
			}

			if (!m_minimumPassingScoreIsDirty)
			{
				m_minimumPassingScore = obj.MinimumPassingScore;
			}

			if (!m_disclosureIsDirty)
			{
				m_disclosure = obj.Disclosure;
			}

			if (!m_privacyPolicyIsDirty)
			{
				m_privacyPolicy = obj.PrivacyPolicy;
			}

			if (!m_descriptionIsDirty)
			{
				m_description = obj.Description;
			}

			if (!m_startDateIsDirty)
			{
				m_startDate = obj.StartDate;
			}

			if (!m_endDateIsDirty)
			{
				m_endDate = obj.EndDate;
			}

			if (!m_randomizeQuestionsIsDirty)
			{
				m_randomizeQuestions = obj.RandomizeQuestions;
			}

			if (!m_displayRemediationIsDirty)
			{
				m_displayRemediation = obj.DisplayRemediation;
			}

			if (!m_allowReviewPostSubmissionIsDirty)
			{
				m_allowReviewPostSubmission = obj.AllowReviewPostSubmission;
			}

			if (!m_allowResetPostSubmissionIsDirty)
			{
				m_allowResetPostSubmission = obj.AllowResetPostSubmission;
			}

			if (!m_allowExamModeIsDirty)
			{
				m_allowExamMode = obj.AllowExamMode;
			}

			if (!m_allowLearningModeIsDirty)
			{
				m_allowLearningMode = obj.AllowLearningMode;
			}

			if (!m_downloadSizeIsDirty)
			{
				m_downloadSize = obj.DownloadSize;
			}

			if (!m_examPurchaseURLIsDirty)
			{
				m_examPurchaseURL = obj.ExamPurchaseURL;
			}

			if (!m_examCreditDescriptionIsDirty)
			{
				m_examCreditDescription = obj.ExamCreditDescription;
			}

			if (!m_presentLearnerTool_CommentIsDirty)
			{
				m_presentLearnerTool_Comment = obj.PresentLearnerTool_Comment;
			}

			if (!m_presentLearnerTool_BookmarkIsDirty)
			{
				m_presentLearnerTool_Bookmark = obj.PresentLearnerTool_Bookmark;
			}

			if (!m_presentLearnerTool_StrikethroughIsDirty)
			{
				m_presentLearnerTool_Strikethrough = obj.PresentLearnerTool_Strikethrough;
			}

			if (!m_presentLearnerTool_FontResizeIsDirty)
			{
				m_presentLearnerTool_FontResize = obj.PresentLearnerTool_FontResize;
			}

			if (!m_presentLearnerTool_NoteTakingIsDirty)
			{
				m_presentLearnerTool_NoteTaking = obj.PresentLearnerTool_NoteTaking;
			}

			if (!m_requiredQuestionCountIsDirty)
			{
				m_requiredQuestionCount = obj.RequiredQuestionCount;
			}

			if (!m_totalQuestionCountIsDirty)
			{
				m_totalQuestionCount = obj.TotalQuestionCount;
			}

			if (!m_maxExamResetIsDirty)
			{
				m_maxExamReset = obj.MaxExamReset;
			}

			if (!m_failedExamFullResetIsDirty)
			{
				m_failedExamFullReset = obj.FailedExamFullReset;
			}

			if (!m_isDownloadedIsDirty)
			{
				m_isDownloaded = obj.IsDownloaded;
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

		public override int Save()
		{
			// Only forwards to the base save; MarkAsNotDownloaded calls it after clearing
			// IsDownloaded.
			return base.Save();
		}

		public static void SaveAll(List<Exam> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		/// <summary>
		/// No filter is applied, so deleted and expired exams are returned too.
		/// </summary>
		public static List<Exam> GetAllExams()
		{
			lock (Repository.Locker)
			{
				// ToList runs inside the lock, so the rows are read while Repository.Locker is
				// held.
				return Repository.Instance.Table<Exam>().ToList();
			}
		}

		public static Exam GetExamByExamID(int aExamID)
		{
			// Goes through GetExamsBySQL so the lock applies; FirstOrDefault gives null when no
			// row has this key.
			return GetExamsBySQL("SELECT * FROM tblExam WHERE pkExamID = ?", aExamID).FirstOrDefault();
		}

		public static Exam GetExamByMainSystemID(int aMainSystemID)
		{
			// Null when no row carries this server ID; when several do, the first row the query
			// returns is taken.
			return GetExamsBySQL("SELECT * FROM tblExam WHERE MainSystemID = ?", aMainSystemID).FirstOrDefault();
		}

		public static Dictionary<int, int> GetMainSystemIDToExamIDMap()
		{
			// Reads the same two columns as GetExamIDToMainSystemIDMap in the opposite order, for
			// turning server exam IDs into local keys.
			return SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkExamID FROM tblExam");
		}

		public static Dictionary<int, int> GetExamIDToMainSystemIDMap()
		{
			// Reads local keys against server IDs, the reverse of the map above.
			return SQL.ExecuteIntIntDictionary("SELECT pkExamID, MainSystemID FROM tblExam");
		}

		/// <summary>
		/// Runs a SELECT on tblExam; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<Exam> GetExamsBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				// sqlite-net's Query returns a filled list, so the rows are read before the lock
				// is released.
				return Repository.Instance.Query<Exam>(sql, args);
			}
		}

		/// <summary>
		/// Reads the exam record of the server: ExamID (the server's ID), ExamTypeID (the server's exam
		/// type IDs are kept as they are), ExamQuestionGenerationRuleID (the seeded rule IDs are the
		/// server's) and the other columns under their own names; IsDownloaded is the device's own.
		/// The caller saves.
		/// </summary>
		public bool UpdateDataFromJSONObject(JObject aJSONObject)
		{
			// The server's ExamID goes into MainSystemID and the local ExamID key is left alone,
			// so a record with ExamID 57 sets MainSystemID 57 on whichever row is being filled.
			MainSystemID = aJSONObject.Value<int>("ExamID");
			// Value<string> gives null for a missing key or a JSON null, and that becomes "" to
			// match the fields' defaults.
			ExamName = aJSONObject.Value<string>("ExamName") ?? "";
			ExamTypeID = aJSONObject.Value<int>("ExamTypeID");
			// A missing key gives the type's default through Value<T>, so an absent IsExpired
			// reads false and an absent TotalQuestionCount reads 0.
			IsExpired = aJSONObject.Value<bool>("IsExpired");
			// Only copies the flag; no row is removed here.
			IsDeleted = aJSONObject.Value<bool>("IsDeleted");
			ExamQuestionGenerationRuleID = aJSONObject.Value<int>("ExamQuestionGenerationRuleID");
			IsPracticeExam = aJSONObject.Value<bool>("IsPracticeExam");
			CustomQuizName = aJSONObject.Value<string>("CustomQuizName") ?? "";
			// Nullable targets keep a missing or null entry as null instead of a default value.
			PracticeExamGenerationRule_UserDefined = aJSONObject.Value<bool?>("PracticeExamGenerationRule_UserDefined");
			PracticeExamGenerationRule_MaxPracticeCount = aJSONObject.Value<int?>("PracticeExamGenerationRule_MaxPracticeCount");
			PracticeExamGenerationRule_MaxConcurrentOpen = aJSONObject.Value<int?>("PracticeExamGenerationRule_MaxConcurrentOpen");
			MaxTimeLimitInMinutes = aJSONObject.Value<int?>("MaxTimeLimitInMinutes");
			Price = aJSONObject.Value<double>("Price");
			MinimumPassingScore = aJSONObject.Value<double>("MinimumPassingScore");
			Disclosure = aJSONObject.Value<string>("Disclosure") ?? "";
			PrivacyPolicy = aJSONObject.Value<string>("PrivacyPolicy") ?? "";
			Description = aJSONObject.Value<string>("Description") ?? "";
			StartDate = aJSONObject.Value<DateTime?>("StartDate");
			EndDate = aJSONObject.Value<DateTime?>("EndDate");
			RandomizeQuestions = aJSONObject.Value<bool>("RandomizeQuestions");
			DisplayRemediation = aJSONObject.Value<bool>("DisplayRemediation");
			AllowReviewPostSubmission = aJSONObject.Value<bool>("AllowReviewPostSubmission");
			AllowResetPostSubmission = aJSONObject.Value<bool>("AllowResetPostSubmission");
			AllowExamMode = aJSONObject.Value<bool>("AllowExamMode");
			AllowLearningMode = aJSONObject.Value<bool>("AllowLearningMode");
			DownloadSize = aJSONObject.Value<double>("DownloadSize");
			ExamPurchaseURL = aJSONObject.Value<string>("ExamPurchaseURL") ?? "";
			ExamCreditDescription = aJSONObject.Value<string>("ExamCreditDescription") ?? "";
			PresentLearnerTool_Comment = aJSONObject.Value<bool>("PresentLearnerTool_Comment");
			PresentLearnerTool_Bookmark = aJSONObject.Value<bool>("PresentLearnerTool_Bookmark");
			PresentLearnerTool_Strikethrough = aJSONObject.Value<bool>("PresentLearnerTool_Strikethrough");
			PresentLearnerTool_FontResize = aJSONObject.Value<bool>("PresentLearnerTool_FontResize");
			PresentLearnerTool_NoteTaking = aJSONObject.Value<bool>("PresentLearnerTool_NoteTaking");
			RequiredQuestionCount = aJSONObject.Value<int?>("RequiredQuestionCount");
			TotalQuestionCount = aJSONObject.Value<int>("TotalQuestionCount");
			MaxExamReset = aJSONObject.Value<int?>("MaxExamReset");
			FailedExamFullReset = aJSONObject.Value<bool>("FailedExamFullReset");
			LastModifiedDate = aJSONObject.Value<DateTime>("LastModifiedDate");

			// Always true. Every assignment above goes through a setter, so a record equal to the
			// stored row leaves IsDirty false.
			return true;
		}

		/// <summary>
		/// Bytes on the device taken by the exam's media: the images, videos, audios and answer option
		/// images of its questions and the documents of their question series.
		/// </summary>
		public long GetDownloadedLocalAssetSize()
		{
			// Passes false, so files shared with other exams are counted too. Paths whose file is
			// gone are dropped by Exists, and an empty list sums to 0. Paths of 1,000 and 2,500
			// bytes plus one missing file give 3,500.
			return GetDownloadedLocalAssetRelativePathList(false)
				.Select(x => new FileInfo(FileUtility.GetAbsoluteFilePath(x)))
				.Where(x => x.Exists)
				.Sum(x => x.Length);
		}

		/// <summary>
		/// Deletes the exam's media files and marks it as not downloaded. Unless forced, files of
		/// questions that another downloaded exam also uses are kept.
		/// </summary>
		public void DeleteLocalAsset(bool aForceDeleteSharedAssets)
		{
			// The flag is inverted here. A normal call filters out questions used by another
			// downloaded exam, and a forced call takes every question of this exam. The path list
			// is built once, before any file is deleted.
			foreach (string lRelativeFilePath in GetDownloadedLocalAssetRelativePathList(!aForceDeleteSharedAssets))
			{
				string lAbsoluteFilePath = FileUtility.GetAbsoluteFilePath(lRelativeFilePath);
				// Skips paths whose file is already gone from disk.
				if (File.Exists(lAbsoluteFilePath))
				{
					File.Delete(lAbsoluteFilePath);
				}
			}

			// Runs after the loop, even when no file was found; if a delete throws, this is not
			// reached and the exam stays marked as downloaded.
			MarkAsNotDownloaded();
		}

		/// <summary>
		/// Marks the exam and the users' attempts at it as not downloaded, so they are downloaded
		/// again before use.
		/// </summary>
		public void MarkAsNotDownloaded()
		{
			// Saves the exam row first, then clears the flag on tblUserExam in one SQL statement
			// covering every attempt at this exam by any user, matched on the local ExamID.
			IsDownloaded = false;
			Save();

			SQL.ExecuteNonQuery("UPDATE tblUserExam SET IsDownloaded = 0 WHERE fkExamID = ?", ExamID);
		}

		/// <summary>
		/// The relative paths of the media files of the exam's questions; with aDoFilterInUseAssets,
		/// only of the questions that no other downloaded exam uses.
		/// </summary>
		private List<string> GetDownloadedLocalAssetRelativePathList(bool aDoFilterInUseAssets)
		{
			// ?1 is this exam's ID in every subquery.
			string lQuestionIDSQL = "SELECT fkQuestionID FROM tblExamQuestion WHERE fkExamID = ?1";
			// The filter drops whole questions. With questions 10 and 11 here, and question 11
			// also in downloaded exam 6, only question 10's files are listed. pkExamID != ?1
			// leaves this exam out of the subquery, so its own IsDownloaded value does not matter.
			if (aDoFilterInUseAssets)
			{
				lQuestionIDSQL += " AND fkQuestionID NOT IN (SELECT tblExamQuestion.fkQuestionID FROM tblExamQuestion INNER JOIN tblExam ON tblExamQuestion.fkExamID = tblExam.pkExamID WHERE tblExam.IsDownloaded = 1 AND tblExam.pkExamID != ?1)";
			}

			// The question ID query is pasted into every branch. UNION removes duplicate paths, so
			// an image shown by two questions is listed once. Series documents and covers are
			// found through each question's fkQuestionSeriesID.
			string lSQL = $@"SELECT tblImage.FilePath FROM tblImage INNER JOIN tblQuestionImage ON tblImage.pkImageID = tblQuestionImage.fkImageID WHERE tblQuestionImage.fkQuestionID IN ({lQuestionIDSQL})
UNION SELECT FilePath FROM tblVideo WHERE fkQuestionID IN ({lQuestionIDSQL})
UNION SELECT IconImageFilePath FROM tblVideo WHERE fkQuestionID IN ({lQuestionIDSQL})
UNION SELECT FilePath FROM tblAudio WHERE fkQuestionID IN ({lQuestionIDSQL})
UNION SELECT IconImageFilePath FROM tblAudio WHERE fkQuestionID IN ({lQuestionIDSQL})
UNION SELECT ImageFilePath FROM tblAnswerOption WHERE fkQuestionID IN ({lQuestionIDSQL})
UNION SELECT DocumentPath FROM tblQuestionSeriesDocument WHERE fkQuestionSeriesID IN (SELECT fkQuestionSeriesID FROM tblQuestion WHERE pkQuestionID IN ({lQuestionIDSQL}))
UNION SELECT CoverPath FROM tblQuestionSeriesDocument WHERE fkQuestionSeriesID IN (SELECT fkQuestionSeriesID FROM tblQuestion WHERE pkQuestionID IN ({lQuestionIDSQL}))";

			lock (Repository.Locker)
			{
				// Every placeholder is the numbered ?1, so the single ExamID argument binds all of
				// them. UNION can still return a NULL for rows with an empty column; it and empty
				// strings are dropped here, so callers get only real paths.
				return Repository.Instance.QueryScalars<string>(lSQL, ExamID).Where(x => !string.IsNullOrEmpty(x)).ToList();
			}
		}

		#endregion
	}
}
