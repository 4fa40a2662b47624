/*
 * Maps one row of tblLearningActivity through sqlite-net and adds download-size math, local asset
 * cleanup and parent/child hierarchy walks on top of it. Each stored property pairs a backing
 * field with a dirty flag that its setter raises only when the value really changes. IsDirty ORs
 * those flags, UnsetDirtyFlag clears them, and HandleObjectChanged copies another instance's
 * values into every field this one hasn't edited, through a change tracker that all instances
 * share. Server JSON comes in through UpdateDataFromJSONString/Object and UpdateRelativePath,
 * which set properties without saving. Children link through ParentID, the size and deletion
 * methods walk them, and the static helpers build raw SQL that runs under Repository.Locker.
 */
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelviTec.BusinessModel
{
    /// <summary>
    /// The table name here is the one every raw SQL string in this class spells out by hand, so
    /// renaming it means editing those strings as well. Primary key access, dirty tracking and the
    /// change-tracker hook are supplied by the DbModelBase overrides near the end of the class.
    /// </summary>
    [Table("tblLearningActivity")]
    public class LearningActivity : DbModelBase
    {
        /// <summary>
        /// Lazy caches behind AssociatedActivityModules, AssociatedChildLearningActivitys and
        /// AssociatedActivityInformationList. Each stays null until its property is first read and
        /// is only assigned in that getter, so rows added or removed later are not seen by the same
        /// instance.
        /// </summary>
        private List<LearningActivityModule> m_activityModuleList;
        private List<LearningActivity> m_childActivityList;
        private List<LearningActivityInformation> m_activityInfoList;

        /// <summary>
        /// Every stored value below has a paired IsDirty flag. Setters raise the flag, while the
        /// constructor and HandleObjectChanged write the fields directly and leave it alone.
        /// IsDirty, UnsetDirtyFlag and HandleObjectChanged each list every pair, so a new column
        /// needs entries in all three places.
        /// </summary>
        private int m_learningActivityTypeID;
        private bool m_learningActivityTypeIDIsDirty;
        private int? m_parentID;
        private bool m_parentIDIsDirty;
        private string m_title;
        private bool m_titleIsDirty;
        private string m_subtitle;
        private bool m_subtitleIsDirty;
        private int m_sequence;
        private bool m_sequenceIsDirty;
        private double m_price;
        private bool m_priceIsDirty;
        private bool m_isRetired;
        private bool m_isRetiredIsDirty;
        private string m_activityPurchaseURL;
        private bool m_activityPurchaseURLIsDirty;
        private bool m_doEngagementTimeBasedCredit;
        private bool m_doEngagementTimeBasedCreditIsDirty;
        private string m_availableCreditSummary;
        private bool m_availableCreditSummaryIsDirty;
        private string m_creditRequestInstruction;
        private bool m_creditRequestInstructionIsDirty;
        private string m_customPostAssignmentSubmissionMessage;
        private bool m_customPostAssignmentSubmissionMessageIsDirty;
        private string m_customBonusContentMessage;
        private bool m_customBonusContentMessageIsDirty;
        private string m_customCompletionMessage;
        private bool m_customCompletionMessageIsDirty;
        private string m_customRevokedAccessMessage;
        private bool m_customRevokedAccessMessageIsDirty;
        private int? m_baseExamID;
        private bool m_baseExamIDIsDirty;
        private int? m_preExamID;
        private bool m_preExamIDIsDirty;
        private int? m_postExamID;
        private bool m_postExamIDIsDirty;
        private int? m_assessmentExamID;
        private bool m_assessmentExamIDIsDirty;
        private DateTime? m_releaseDate;
        private bool m_releaseDateIsDirty;
        private DateTime? m_expirationDate;
        private bool m_expirationDateIsDirty;
        private DateTime? m_publicationDate;
        private bool m_publicationDateIsDirty;
        private bool m_allowPostTestRetake;
        private bool m_allowPostTestRetakeIsDirty;
        private bool m_displayPreTestScore;
        private bool m_displayPreTestScoreIsDirty;
        private double m_minimumDownloadMBSize;
        private bool m_minimumDownloadMBSizeIsDirty;
        private double m_fullDownloadMBSize;
        private bool m_fullDownloadMBSizeIsDirty;
        private bool m_hasStreamableAsset;
        private bool m_hasStreamableAssetIsDirty;
        private string m_coverImageFilePath;
        private bool m_coverImageFilePathIsDirty;
        private string m_coverImageDownloadURL;
        private bool m_coverImageDownloadURLIsDirty;
        private int m_evaluationQuestionCount;
        private bool m_evaluationQuestionCountIsDirty;
        private int m_phase1LearningAssetCount;
        private bool m_phase1LearningAssetCountIsDirty;
        private int m_phase2LearningAssetCount;
        private bool m_phase2LearningAssetCountIsDirty;
        private int m_moduleCount;
        private bool m_moduleCountIsDirty;
        private int m_childActivityCount;
        private bool m_childActivityCountIsDirty;
        private int m_assignmentCount;
        private bool m_assignmentCountIsDirty;
        private bool m_isBonusContentRequired;
        private bool m_isBonusContentRequiredIsDirty;
        private bool m_isStreamableAssetsDownloaded;
        private bool m_isStreamableAssetsDownloadedIsDirty;
        private DateTime? m_downloadDate;
        private bool m_downloadDateIsDirty;
        private bool m_isMobileAppCompatible;
        private bool m_isMobileAppCompatibleIsDirty;
        private bool m_requirePassingGradeForEvaluation;
        private bool m_requirePassingGradeForEvaluationIsDirty;
        private string m_prerequisiteName;
        private bool m_prerequisiteNameIsDirty;
        private string m_prerequisiteDescription;
        private bool m_prerequisiteDescriptionIsDirty;
        private bool m_blockAccessUponExpiration;
        private bool m_blockAccessUponExpirationIsDirty;
        private bool m_hiddenFromNewUserIfExpired;
        private bool m_hiddenFromNewUserIfExpiredIsDirty;
        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

        /// <summary>
        /// A plain auto-property with no dirty flag, so IsDirty ignores changes to it. The Column
        /// attribute maps it to pkLearningActivityID, the name the SQL strings use.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("pkLearningActivityID")]
        public int LearningActivityID { get; set; }

        /// <summary>
        /// Every setter follows this pattern: it assigns and flags only when the new value differs,
        /// and it never clears the flag. Setting Title "A" to "A" leaves the flag false, but "A" to
        /// "B" and back to "A" leaves it true even though the value matches the start.
        /// </summary>
        [Column("fkLearningActivityTypeID")]
        public int LearningActivityTypeID
        {
            get { return m_learningActivityTypeID; }
            set
            {
                if (m_learningActivityTypeID != value)
                {
                    m_learningActivityTypeID = value;
                    m_learningActivityTypeIDIsDirty = true;
                }
            }
        }

        /// <summary>
        /// There is no Column attribute, so the SQL filters on the property name ParentID itself. A
        /// null value marks a root for GetLearningActivityIDToRootLearningActivityIDMap.
        /// UpdateDataFromJSONObject does not set this value.
        /// </summary>
        public int? ParentID
        {
            get { return m_parentID; }
            set
            {
                if (m_parentID != value)
                {
                    m_parentID = value;
                    m_parentIDIsDirty = true;
                }
            }
        }

        public string Title
        {
            get { return m_title; }
            set
            {
                if (m_title != value)
                {
                    m_title = value;
                    m_titleIsDirty = true;
                }
            }
        }

        public string Subtitle
        {
            get { return m_subtitle; }
            set
            {
                if (m_subtitle != value)
                {
                    m_subtitle = value;
                    m_subtitleIsDirty = true;
                }
            }
        }

        /// <summary>
        /// The list queries below sort on this column in descending order, so the activity with the
        /// highest Sequence comes first.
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

        /// <summary>
        /// The setter uses != on doubles, so assigning NaN flags the property as dirty every time,
        /// because NaN never compares equal to itself.
        /// </summary>
        public double Price
        {
            get { return m_price; }
            set
            {
                if (m_price != value)
                {
                    m_price = value;
                    m_priceIsDirty = true;
                }
            }
        }

        public bool IsRetired
        {
            get { return m_isRetired; }
            set
            {
                if (m_isRetired != value)
                {
                    m_isRetired = value;
                    m_isRetiredIsDirty = true;
                }
            }
        }

        public string ActivityPurchaseURL
        {
            get { return m_activityPurchaseURL; }
            set
            {
                if (m_activityPurchaseURL != value)
                {
                    m_activityPurchaseURL = value;
                    m_activityPurchaseURLIsDirty = true;
                }
            }
        }

        public bool DoEngagementTimeBasedCredit
        {
            get { return m_doEngagementTimeBasedCredit; }
            set
            {
                if (m_doEngagementTimeBasedCredit != value)
                {
                    m_doEngagementTimeBasedCredit = value;
                    m_doEngagementTimeBasedCreditIsDirty = true;
                }
            }
        }

        public string AvailableCreditSummary
        {
            get { return m_availableCreditSummary; }
            set
            {
                if (m_availableCreditSummary != value)
                {
                    m_availableCreditSummary = value;
                    m_availableCreditSummaryIsDirty = true;
                }
            }
        }

        public string CreditRequestInstruction
        {
            get { return m_creditRequestInstruction; }
            set
            {
                if (m_creditRequestInstruction != value)
                {
                    m_creditRequestInstruction = value;
                    m_creditRequestInstructionIsDirty = true;
                }
            }
        }

        public string CustomPostAssignmentSubmissionMessage
        {
            get { return m_customPostAssignmentSubmissionMessage; }
            set
            {
                if (m_customPostAssignmentSubmissionMessage != value)
                {
                    m_customPostAssignmentSubmissionMessage = value;
                    m_customPostAssignmentSubmissionMessageIsDirty = true;
                }
            }
        }

        public string CustomBonusContentMessage
        {
            get { return m_customBonusContentMessage; }
            set
            {
                if (m_customBonusContentMessage != value)
                {
                    m_customBonusContentMessage = value;
                    m_customBonusContentMessageIsDirty = true;
                }
            }
        }

        public string CustomCompletionMessage
        {
            get { return m_customCompletionMessage; }
            set
            {
                if (m_customCompletionMessage != value)
                {
                    m_customCompletionMessage = value;
                    m_customCompletionMessageIsDirty = true;
                }
            }
        }

        public string CustomRevokedAccessMessage
        {
            get { return m_customRevokedAccessMessage; }
            set
            {
                if (m_customRevokedAccessMessage != value)
                {
                    m_customRevokedAccessMessage = value;
                    m_customRevokedAccessMessageIsDirty = true;
                }
            }
        }

        /// <summary>
        /// The exam references use fk-prefixed column names. UpdateDataFromJSONObject fills them
        /// with local IDs that it translates through the map passed to it. The size, asset and
        /// deletion methods load exams by these IDs.
        /// </summary>
        [Column("fkBaseExamID")]
        public int? BaseExamID
        {
            get { return m_baseExamID; }
            set
            {
                if (m_baseExamID != value)
                {
                    m_baseExamID = value;
                    m_baseExamIDIsDirty = true;
                }
            }
        }

        [Column("fkPreExamID")]
        public int? PreExamID
        {
            get { return m_preExamID; }
            set
            {
                if (m_preExamID != value)
                {
                    m_preExamID = value;
                    m_preExamIDIsDirty = true;
                }
            }
        }

        [Column("fkPostExamID")]
        public int? PostExamID
        {
            get { return m_postExamID; }
            set
            {
                if (m_postExamID != value)
                {
                    m_postExamID = value;
                    m_postExamIDIsDirty = true;
                }
            }
        }

        [Column("fkAssessmentExamID")]
        public int? AssessmentExamID
        {
            get { return m_assessmentExamID; }
            set
            {
                if (m_assessmentExamID != value)
                {
                    m_assessmentExamID = value;
                    m_assessmentExamIDIsDirty = true;
                }
            }
        }

        /// <summary>
        /// The three dates are parsed from JSON text by Utility.ConvertToNullableDate. Null is a
        /// valid stored value for each of them.
        /// </summary>
        public DateTime? ReleaseDate
        {
            get { return m_releaseDate; }
            set
            {
                if (m_releaseDate != value)
                {
                    m_releaseDate = value;
                    m_releaseDateIsDirty = true;
                }
            }
        }

        public DateTime? ExpirationDate
        {
            get { return m_expirationDate; }
            set
            {
                if (m_expirationDate != value)
                {
                    m_expirationDate = value;
                    m_expirationDateIsDirty = true;
                }
            }
        }

        public DateTime? PublicationDate
        {
            get { return m_publicationDate; }
            set
            {
                if (m_publicationDate != value)
                {
                    m_publicationDate = value;
                    m_publicationDateIsDirty = true;
                }
            }
        }

        public bool AllowPostTestRetake
        {
            get { return m_allowPostTestRetake; }
            set
            {
                if (m_allowPostTestRetake != value)
                {
                    m_allowPostTestRetake = value;
                    m_allowPostTestRetakeIsDirty = true;
                }
            }
        }

        public bool DisplayPreTestScore
        {
            get { return m_displayPreTestScore; }
            set
            {
                if (m_displayPreTestScore != value)
                {
                    m_displayPreTestScore = value;
                    m_displayPreTestScoreIsDirty = true;
                }
            }
        }

        /// <summary>
        /// MinimumDownloadMBSize feeds the streaming size calculations and FullDownloadMBSize feeds
        /// the full ones. Both reach this class from JSON through a float cast.
        /// </summary>
        public double MinimumDownloadMBSize
        {
            get { return m_minimumDownloadMBSize; }
            set
            {
                if (m_minimumDownloadMBSize != value)
                {
                    m_minimumDownloadMBSize = value;
                    m_minimumDownloadMBSizeIsDirty = true;
                }
            }
        }

        public double FullDownloadMBSize
        {
            get { return m_fullDownloadMBSize; }
            set
            {
                if (m_fullDownloadMBSize != value)
                {
                    m_fullDownloadMBSize = value;
                    m_fullDownloadMBSizeIsDirty = true;
                }
            }
        }

        public bool HasStreamableAsset
        {
            get { return m_hasStreamableAsset; }
            set
            {
                if (m_hasStreamableAsset != value)
                {
                    m_hasStreamableAsset = value;
                    m_hasStreamableAssetIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Holds a path relative to the asset root: AppConfig.AssetFolderRelativePath joined with a
        /// flattened server path. UpdateRelativePath stores an empty string here when the server
        /// sends no cover image. UpdateDataFromJSONObject does not touch this value.
        /// </summary>
        public string CoverImageFilePath
        {
            get { return m_coverImageFilePath; }
            set
            {
                if (m_coverImageFilePath != value)
                {
                    m_coverImageFilePath = value;
                    m_coverImageFilePathIsDirty = true;
                }
            }
        }

        public string CoverImageDownloadURL
        {
            get { return m_coverImageDownloadURL; }
            set
            {
                if (m_coverImageDownloadURL != value)
                {
                    m_coverImageDownloadURL = value;
                    m_coverImageDownloadURLIsDirty = true;
                }
            }
        }

        public int EvaluationQuestionCount
        {
            get { return m_evaluationQuestionCount; }
            set
            {
                if (m_evaluationQuestionCount != value)
                {
                    m_evaluationQuestionCount = value;
                    m_evaluationQuestionCountIsDirty = true;
                }
            }
        }

        /// <summary>
        /// A positive Phase1LearningAssetCount adds the LearningContent part in GetActivityParts,
        /// and Phase2LearningAssetCount below adds BonusContent.
        /// </summary>
        public int Phase1LearningAssetCount
        {
            get { return m_phase1LearningAssetCount; }
            set
            {
                if (m_phase1LearningAssetCount != value)
                {
                    m_phase1LearningAssetCount = value;
                    m_phase1LearningAssetCountIsDirty = true;
                }
            }
        }

        public int Phase2LearningAssetCount
        {
            get { return m_phase2LearningAssetCount; }
            set
            {
                if (m_phase2LearningAssetCount != value)
                {
                    m_phase2LearningAssetCount = value;
                    m_phase2LearningAssetCountIsDirty = true;
                }
            }
        }

        /// <summary>
        /// These counts come from the server JSON. HasModules, HasChildActivity and
        /// GetActivityParts read them without querying the database, so they can differ from the
        /// number of rows the Associated lists actually load.
        /// </summary>
        public int ModuleCount
        {
            get { return m_moduleCount; }
            set
            {
                if (m_moduleCount != value)
                {
                    m_moduleCount = value;
                    m_moduleCountIsDirty = true;
                }
            }
        }

        public int ChildActivityCount
        {
            get { return m_childActivityCount; }
            set
            {
                if (m_childActivityCount != value)
                {
                    m_childActivityCount = value;
                    m_childActivityCountIsDirty = true;
                }
            }
        }

        public int AssignmentCount
        {
            get { return m_assignmentCount; }
            set
            {
                if (m_assignmentCount != value)
                {
                    m_assignmentCount = value;
                    m_assignmentCountIsDirty = true;
                }
            }
        }

        public bool IsBonusContentRequired
        {
            get { return m_isBonusContentRequired; }
            set
            {
                if (m_isBonusContentRequired != value)
                {
                    m_isBonusContentRequired = value;
                    m_isBonusContentRequiredIsDirty = true;
                }
            }
        }

        public bool IsStreamableAssetsDownloaded
        {
            get { return m_isStreamableAssetsDownloaded; }
            set
            {
                if (m_isStreamableAssetsDownloaded != value)
                {
                    m_isStreamableAssetsDownloaded = value;
                    m_isStreamableAssetsDownloadedIsDirty = true;
                }
            }
        }

        /// <summary>
        /// IsDownloaded and GetIsDownloadedLearningActivityList treat a non-null value as
        /// downloaded. DeleteLocalAsset sets it back to null and saves.
        /// </summary>
        public DateTime? DownloadDate
        {
            get { return m_downloadDate; }
            set
            {
                if (m_downloadDate != value)
                {
                    m_downloadDate = value;
                    m_downloadDateIsDirty = true;
                }
            }
        }

        public bool IsMobileAppCompatible
        {
            get { return m_isMobileAppCompatible; }
            set
            {
                if (m_isMobileAppCompatible != value)
                {
                    m_isMobileAppCompatible = value;
                    m_isMobileAppCompatibleIsDirty = true;
                }
            }
        }

        public bool RequirePassingGradeForEvaluation
        {
            get { return m_requirePassingGradeForEvaluation; }
            set
            {
                if (m_requirePassingGradeForEvaluation != value)
                {
                    m_requirePassingGradeForEvaluation = value;
                    m_requirePassingGradeForEvaluationIsDirty = true;
                }
            }
        }

        public string PrerequisiteName
        {
            get { return m_prerequisiteName; }
            set
            {
                if (m_prerequisiteName != value)
                {
                    m_prerequisiteName = value;
                    m_prerequisiteNameIsDirty = true;
                }
            }
        }

        public string PrerequisiteDescription
        {
            get { return m_prerequisiteDescription; }
            set
            {
                if (m_prerequisiteDescription != value)
                {
                    m_prerequisiteDescription = value;
                    m_prerequisiteDescriptionIsDirty = true;
                }
            }
        }

        public bool BlockAccessUponExpiration
        {
            get { return m_blockAccessUponExpiration; }
            set
            {
                if (m_blockAccessUponExpiration != value)
                {
                    m_blockAccessUponExpiration = value;
                    m_blockAccessUponExpirationIsDirty = true;
                }
            }
        }

        public bool HiddenFromNewUserIfExpired
        {
            get { return m_hiddenFromNewUserIfExpired; }
            set
            {
                if (m_hiddenFromNewUserIfExpired != value)
                {
                    m_hiddenFromNewUserIfExpired = value;
                    m_hiddenFromNewUserIfExpiredIsDirty = true;
                }
            }
        }

        /// <summary>
        /// UpdateDataFromJSONObject does not set this value, yet the lookups and ID maps keyed on
        /// MainSystemID depend on it, so callers must assign it themselves.
        /// </summary>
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

        /// <summary>
        /// Returns FullDownloadMBSize plus the size of one attached exam. If the caller passes an
        /// exam, it must match the ID being checked or an exception is thrown; if the caller passes
        /// null, the exam is loaded by ID. Example: FullDownloadMBSize 120 and a base exam with
        /// DownloadSize 15 return 135.
        /// </summary>
        public double CalculateFullDownloadSizeWithExam(Exam aAssociatedExam = null)
        {
            Exam associatedExam = aAssociatedExam;
            // BaseExamID takes precedence: when both IDs are set, only the base exam is counted
            // and AssessmentExamID is never checked.
            if (BaseExamID.HasValue)
            {
                if (associatedExam == null)
                {
                    associatedExam = Exam.GetExamByExamID(BaseExamID.Value);
                }
                else if (associatedExam.ExamID != BaseExamID.Value)
                {
                    throw new Exception("Passed Associated exam is different than the base exam id");
                }
            }
            else if (AssessmentExamID.HasValue)
            {
                if (associatedExam == null)
                {
                    associatedExam = Exam.GetExamByExamID(AssessmentExamID.Value);
                }
                else if (associatedExam.ExamID != AssessmentExamID.Value)
                {
                    throw new Exception("Passed Associated exam is different than the assessment exam id");
                }
            }
            // An exam passed in while neither ID is set skips both checks and is still added to
            // the total.
            if (associatedExam != null)
            {
                return FullDownloadMBSize + associatedExam.DownloadSize;
            }
            return FullDownloadMBSize;
        }

        /// <summary>
        /// Only BaseExamID is checked here. An activity with only an assessment exam gets
        /// MinimumDownloadMBSize alone, unless the caller passes an exam, which is then added
        /// without any ID check.
        /// </summary>
        public double CalculateStreamingDownloadSizeWithExam(Exam aAssociatedExam = null)
        {
            Exam associatedExam = aAssociatedExam;
            if (BaseExamID.HasValue)
            {
                if (associatedExam == null)
                {
                    associatedExam = Exam.GetExamByExamID(BaseExamID.Value);
                }
                else if (associatedExam.ExamID != BaseExamID.Value)
                {
                    throw new Exception("Passed Associated exam is different than the base exam id");
                }
            }
            if (associatedExam != null)
            {
                return MinimumDownloadMBSize + associatedExam.DownloadSize;
            }
            return MinimumDownloadMBSize;
        }

        /// <summary>
        /// Adds this activity's full size and exam to each direct child's
        /// CalculateFullDownloadSizeWithExam result. Example: parent 100 with a base exam of 10,
        /// plus children of 40 and 25 that each have a 5 MB exam, gives 110 + 45 + 30 = 185.
        /// </summary>
        public double CalculateFullDownloadSizeWithExamAndChild(Exam aAssociatedExam = null)
        {
            Exam associatedExam = aAssociatedExam;
            if (BaseExamID.HasValue)
            {
                if (associatedExam == null)
                {
                    associatedExam = Exam.GetExamByExamID(BaseExamID.Value);
                }
                else if (associatedExam.ExamID != BaseExamID.Value)
                {
                    throw new Exception("Passed Associated exam is different than the base exam id");
                }
            }
            else if (AssessmentExamID.HasValue)
            {
                if (associatedExam == null)
                {
                    associatedExam = Exam.GetExamByExamID(AssessmentExamID.Value);
                }
                else if (associatedExam.ExamID != AssessmentExamID.Value)
                {
                    throw new Exception("Passed Associated exam is different than the assessment exam id");
                }
            }
            double ret = 0;
            if (associatedExam != null)
            {
                ret = FullDownloadMBSize + associatedExam.DownloadSize;
            }
            else
            {
                ret = FullDownloadMBSize;
            }

            // This branch is gated on the ChildActivityCount figure, not on the rows themselves.
            // Each child is summed with the non-child method, so grandchildren are not counted.
            if (HasChildActivity)
            {
                List<LearningActivity> childs = AssociatedChildLearningActivitys;
                foreach (LearningActivity child in childs)
                {
                    // The child's exam is chosen with the same precedence as above, base first and
                    // then assessment, so the ID check inside the child call passes.
                    Exam childExam = null;
                    if (child.BaseExamID.HasValue)
                    {
                        childExam = Exam.GetExamByExamID(child.BaseExamID.Value);
                    }
                    else if (child.AssessmentExamID.HasValue)
                    {
                        childExam = Exam.GetExamByExamID(child.AssessmentExamID.Value);
                    }
                    ret += child.CalculateFullDownloadSizeWithExam(childExam);
                }
            }
            return ret;
        }

        /// <summary>
        /// This works like the full variant but on MinimumDownloadMBSize, and only this activity's
        /// base exam is considered.
        /// </summary>
        public double CalculateStreamingDownloadSizeWithExamAndChild(Exam aAssociatedExam = null)
        {
            Exam associatedExam = aAssociatedExam;
            if (BaseExamID.HasValue)
            {
                if (associatedExam == null)
                {
                    associatedExam = Exam.GetExamByExamID(BaseExamID.Value);
                }
                else if (associatedExam.ExamID != BaseExamID.Value)
                {
                    throw new Exception("Passed Associated exam is different than the base exam id");
                }
            }
            double ret = 0;
            if (associatedExam != null)
            {
                ret = MinimumDownloadMBSize + associatedExam.DownloadSize;
            }
            else
            {
                ret = MinimumDownloadMBSize;
            }

            if (HasChildActivity)
            {
                List<LearningActivity> childs = AssociatedChildLearningActivitys;
                foreach (LearningActivity child in childs)
                {
                    Exam childExam = null;
                    if (child.BaseExamID.HasValue)
                    {
                        childExam = Exam.GetExamByExamID(child.BaseExamID.Value);
                    }
                    else if (child.AssessmentExamID.HasValue)
                    {
                        childExam = Exam.GetExamByExamID(child.AssessmentExamID.Value);
                    }
                    // A child with only an assessment exam passes that exam in, and because the
                    // streaming method checks just BaseExamID, the exam's size is added to the
                    // child's total.
                    ret += child.CalculateStreamingDownloadSizeWithExam(childExam);
                }
            }
            return ret;
        }
        /// <summary>
        /// Queries children by this activity's ID on first read, so LearningActivityID must already
        /// be set by then; the cached list is kept from that point on.
        /// </summary>
        public List<LearningActivity> AssociatedChildLearningActivitys
        {
            get
            {
                if (m_childActivityList == null)
                {
                    m_childActivityList = GetLearningActivitysByParentID(this.LearningActivityID);
                }

                return m_childActivityList;
            }
        }

        /// <summary>
        /// Recomputed from Subtitle on every read rather than cached, so it follows Subtitle
        /// changes immediately.
        /// </summary>
        public string SimplifiedSubtitleDisplay
        {
            get
            {
                return Utility.TrimComplexHtmlFromString(this.Subtitle);
            }
        }

        /// <summary>
        /// Relies on the stored count rather than loading children, so it costs no query but trusts
        /// the server figure.
        /// </summary>
        public bool HasChildActivity
        {
            get
            {
                return this.ChildActivityCount > 0;
            }
        }

        /// <summary>
        /// Activity type IDs as the navigation and progress code names them. Each equals the
        /// Constant.LearningActivityType ID of the same kind; SelfAssessment and Evaluation have no
        /// activity type in this client's table, so they are 0, which no row ID takes.
        /// </summary>
        public static class LearningActivityType
        {
            public const int Assessment = Constant.LearningActivityType.AssessmentExam;
            /// <summary>
            /// Exam and Assessment carry the same value, so a switch over these constants cannot
            /// use both as case labels.
            /// </summary>
            public const int Exam = Constant.LearningActivityType.AssessmentExam;
            public const int Bundle = Constant.LearningActivityType.Bundle;
            public const int External = Constant.LearningActivityType.External;
            public const int LiveLearningActivity = Constant.LearningActivityType.LiveCourse;
            public const int SelfAssessment = 0;
            public const int Evaluation = 0;
            // The course list's content publisher type has none either.
            public const int ContentPublisher = 0;
        }

        /// <summary>
        /// GetActivityParts produces only some of these members; Overview and
        /// ChildActivityPrerequisite are never added there.
        /// </summary>
        public enum ActivityPart
        {
           AssessmentExam,
           PreExam,
           LearningContent,
           PostExam,
           Assignment,
           BonusContent,
           Evaluation,
           ChildActivity,
           ChildActivityPrerequisite,
           Overview
        }


        /// <summary>
        /// Loaded on first read by this activity's ID and then cached, just like the child list.
        /// </summary>
        public List<LearningActivityModule> AssociatedActivityModules
        {
            get
            {
                if (m_activityModuleList == null)
                {
                    m_activityModuleList = LearningActivityModule.GetLearningActivityModulesByLearningActivityID(this.LearningActivityID);
                }

                return m_activityModuleList;
            }
        }

        public bool HasModules
        {
            get
            {
                return this.ModuleCount > 0;
            }
        }

        public List<LearningActivityInformation> AssociatedActivityInformationList
        {
            get
            {
                if (m_activityInfoList == null)
                {
                    m_activityInfoList = LearningActivityInformation.GetLearningActivityInformationsByLearningActivityID(this.LearningActivityID);
                }

                return m_activityInfoList;
            }
        }

        /// <summary>
        /// Unlike HasModules, this loads the information list, which triggers a query on first use,
        /// and counts the rows that come back.
        /// </summary>
        public bool HasActivityOverview
        {
            get
            {
                return this.AssociatedActivityInformationList.Count > 0;
            }
        }

        /// <summary>
        /// DownloadDate is the only input, so IsStreamableAssetsDownloaded plays no part in this
        /// result.
        /// </summary>
        public bool IsDownloaded
        {
            get
            {
                return this.DownloadDate.HasValue;
            }
        }

        /// <summary>
        /// Builds the ordered sequence of sections from IDs and counts. Example: a pre-exam,
        /// Phase1LearningAssetCount 3, ChildActivityCount 2, a post-exam and 5 evaluation questions
        /// give PreExam, LearningContent, ChildActivity, ChildActivity, PostExam, Evaluation.
        /// Changing the order of these checks changes that sequence.
        /// </summary>
        public List<ActivityPart> GetActivityParts()
        {
            List<ActivityPart> parts = new List<ActivityPart>();
            if (this.PreExamID.HasValue)
            {
                parts.Add(ActivityPart.PreExam);
            }
            if (this.Phase1LearningAssetCount > 0 || this.HasModules)
            {
                parts.Add(ActivityPart.LearningContent);
            }
            if (this.HasChildActivity)
            {
                // Adds one entry per counted child rather than a single ChildActivity marker, so
                // the number of children affects the length of the list.
                for (int i = 0; i < ChildActivityCount; ++i)
                {
                    parts.Add(ActivityPart.ChildActivity);
                }                
            }
            if (this.PostExamID.HasValue)
            {
                parts.Add(ActivityPart.PostExam);
            }
             if (this.AssessmentExamID.HasValue)
            {
                parts.Add(ActivityPart.AssessmentExam);
            }
            if (this.AssignmentCount > 0)
            {
                parts.Add(ActivityPart.Assignment);
            }
            if (this.Phase2LearningAssetCount > 0)
            {
                parts.Add(ActivityPart.BonusContent);
            }
            if (this.EvaluationQuestionCount > 0)
            {
                parts.Add(ActivityPart.Evaluation);
            }
            return parts;
        }

        /// <summary>
        /// Equals the number of parts, so each child counts as its own section; the example above
        /// gives 6.
        /// </summary>
        public int CalculateActivitySectionCount()
        {
            int ret = this.GetActivityParts().Count;
            return ret;                              
        }

        /// <summary>
        /// JObject.Parse throws on malformed JSON or on JSON whose top level is not an object,
        /// before any property is touched.
        /// </summary>
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToExamIDMap)
        {
            JObject parsedJSON = JObject.Parse(aJSONString);
            return this.UpdateDataFromJSONObject(parsedJSON, aMainSystemIDToExamIDMap);
        }

        /// <summary>
        /// Copies server fields into this instance through the setters, so only values that changed
        /// get flagged. A cast that fails partway through throws and leaves the earlier assignments
        /// in place. ParentID, MainSystemID, CoverImageFilePath, DownloadDate and
        /// IsStreamableAssetsDownloaded are not read here.
        /// </summary>
        public bool UpdateDataFromJSONObject(JObject aJSONObj, Dictionary<int, int> aMainSystemIDToExamIDMap)
        {
            JObject jsonObj = aJSONObj;
            this.Title = (string)jsonObj["Title"];
            this.Subtitle = (string)jsonObj["Subtitle"];
            // The non-nullable casts throw when a key is missing or null, while the string casts
            // simply yield null in that case.
            this.Sequence = (int)jsonObj["Sequence"];
            this.Price = (double)jsonObj["Price"];
            this.IsRetired = (bool)jsonObj["IsRetired"];
            this.ActivityPurchaseURL = (string)jsonObj["ActivityPurchaseURL"];
            this.DoEngagementTimeBasedCredit = (bool)jsonObj["DoEngagementTimeBasedCredit"];
            this.AvailableCreditSummary = (string)jsonObj["AvailableCreditSummary"];
            this.CreditRequestInstruction = (string)jsonObj["CreditRequestInstruction"];
            // The JSON key spells Pretest with a lowercase t, and JObject lookup is
            // case-sensitive, so the server must send exactly this spelling.
            this.DisplayPreTestScore = (bool)jsonObj["DisplayPretestScore"];
            // The nullable cast turns a missing or null value into null, and in that case the
            // current value is kept.
            this.AllowPostTestRetake = (bool?)jsonObj["AllowPostTestRetake"] ?? this.AllowPostTestRetake;
            this.LearningActivityTypeID = (int)jsonObj["LearningActivityTypeID"];

            // Each exam ID token is read as text first, so a JSON number such as 42 becomes "42"
            // before Utility.ConvertToNullableInt converts it.
            int? baseExamID = Utility.ConvertToNullableInt((string)jsonObj["BaseExamID"]);
            int? preExamID = Utility.ConvertToNullableInt((string)jsonObj["PreExamID"]);
            int? postExamID = Utility.ConvertToNullableInt((string)jsonObj["PostExamID"]);
            int? assessmentExamID = Utility.ConvertToNullableInt((string)jsonObj["AssessmentExamID"]);

            // The server's exam IDs are translated through the map. A present ID with no entry in
            // the map throws KeyNotFoundException.
            this.BaseExamID = baseExamID.HasValue ? aMainSystemIDToExamIDMap[baseExamID.Value] : (int?)null;
            this.PreExamID = preExamID.HasValue ? aMainSystemIDToExamIDMap[preExamID.Value] : (int?)null;
            this.PostExamID = postExamID.HasValue ? aMainSystemIDToExamIDMap[postExamID.Value] : (int?)null;
            this.AssessmentExamID = assessmentExamID.HasValue ? aMainSystemIDToExamIDMap[assessmentExamID.Value] : (int?)null;

            this.ReleaseDate = Utility.ConvertToNullableDate((string)jsonObj["ReleaseDate"]);
            this.ExpirationDate = Utility.ConvertToNullableDate((string)jsonObj["ExpirationDate"]);
            this.PublicationDate = Utility.ConvertToNullableDate((string)jsonObj["PublicationDate"]);

            // The sizes pass through float before widening to double, so 12.3 is stored as about
            // 12.300000190734863.
            this.MinimumDownloadMBSize = (float)jsonObj["MinimumDownloadMBSize"];
            this.FullDownloadMBSize = (float)jsonObj["FullDownloadMBSize"];
            
            this.Phase1LearningAssetCount = (int)jsonObj["Phase1LearningAssetCount"];
            this.Phase2LearningAssetCount = (int)jsonObj["Phase2LearningAssetCount"];
            this.EvaluationQuestionCount = (int)jsonObj["EvaluationQuestionCount"];
            this.IsBonusContentRequired = (bool)jsonObj["IsBonusContentRequired"];
            this.AssignmentCount = (int)jsonObj["AssignmentCount"];
            this.ModuleCount = (int)jsonObj["ModuleCount"];
            this.ChildActivityCount = (int)jsonObj["ChildActivityCount"];
            this.HasStreamableAsset = (bool)jsonObj["HasStreamableAsset"];
            this.CustomPostAssignmentSubmissionMessage = (string)jsonObj["CustomPostAssignmentSubmissionMessage"];
            this.CustomBonusContentMessage = (string)jsonObj["CustomBonusContentMessage"];
            this.CustomCompletionMessage = (string)jsonObj["CustomCompletionMessage"];
            this.CustomRevokedAccessMessage = (string)jsonObj["CustomRevokedAccessMessage"];
            this.CoverImageDownloadURL = (string)jsonObj["CoverImageDownloadURL"];
            this.IsMobileAppCompatible = (bool)jsonObj["IsMobileAppCompatible"];
            this.RequirePassingGradeForEvaluation = (bool)jsonObj["RequirePassingGradeForEvaluation"];
            this.PrerequisiteName = (string)jsonObj["PrerequisiteName"];
            this.PrerequisiteDescription = (string)jsonObj["PrerequisiteDescription"];
            this.BlockAccessUponExpiration = (bool)jsonObj["BlockAccessUponExpiration"];
            this.HiddenFromNewUserIfExpired = (bool)jsonObj["HiddenFromNewUserIfExpired"];
            // This method always returns true and never saves, so the caller must call Save to
            // persist the changes.
            return true;
        }

        /// <summary>
        /// Reconciles the cover image path with the server's CoverImageRelativePath value. When the
        /// path changes or is removed, the old local file is deleted; an unchanged path leaves
        /// everything as it is.
        /// </summary>
        public void UpdateRelativePath(JObject aJSONObj)
        {
            string assetFolderNameRelativeToWebServer = (string)aJSONObj["CoverImageRelativePath"];


            // The regex collapses each run of slashes or backslashes into a single underscore, so
            // "a//b\c.png" becomes "a_b_c.png", which is then joined under the asset folder.
            if (!string.IsNullOrEmpty(assetFolderNameRelativeToWebServer))
            {
                // i.e. GraphicsFile\AssetsUploads\SCORMPackages\220\2-1-01-sec\103\index.html" => "GraphicsFile_AssetsUploads_SCORMPackages_220_2-1-01-sec_103_index.html"
                string relativePath = Path.Combine(AppConfig.AssetFolderRelativePath, Regex.Replace(assetFolderNameRelativeToWebServer, @"[/\\]+", "_"));

                // This is true when no path is stored yet or the flattened path differs. With no
                // stored path, the deletion block below is skipped and only the assignment runs.
                if (String.IsNullOrEmpty(CoverImageFilePath) || this.CoverImageFilePath != relativePath)
                {

                    if (!String.IsNullOrEmpty(CoverImageFilePath))
                    {
                        string oldAbsolutePath = FileUtility.GetAbsoluteFilePath(CoverImageFilePath);
                        if (File.Exists(oldAbsolutePath))
                        {
                            // delete exisitng file no matter shared or not
                            File.Delete(oldAbsolutePath);
                        }
                    }
                    // This marks the path dirty but does not save it.
                    this.CoverImageFilePath = relativePath;
                }
            }
            else
            {
                // Without a server path, any stored file is deleted and the path becomes an empty
                // string. A null path turning into "" counts as a change, while an existing ""
                // does not.
                if (!String.IsNullOrEmpty(CoverImageFilePath))
                {
                    string oldAbsolutePath = FileUtility.GetAbsoluteFilePath(CoverImageFilePath);
                    if (File.Exists(oldAbsolutePath))
                    {
                        // delete exisitng file no matter shared or not
                        File.Delete(oldAbsolutePath);
                    }
                }
                this.CoverImageFilePath = "";
            }
        }


        /// <summary>
        /// These four helpers return the first matching row, or null when none matches. The
        /// GetLearningActivitysBy...ExamID methods further down return every match.
        /// </summary>
        public static LearningActivity GetFirstLearningActivityByPreExamID(int preExamID)
        {
            string sql = "SELECT * FROM tblLearningActivity WHERE fkPreExamID=" + preExamID.ToString();
            return GetFirstLearningActivityBySQL(sql);
        }

        public static LearningActivity GetFirstLearningActivityByPostExamID(int postExamID)
        {
            string sql = "SELECT * FROM tblLearningActivity WHERE fkPostExamID=" + postExamID.ToString();
            return GetFirstLearningActivityBySQL(sql);
        }

        public static LearningActivity GetFirstLearningActivityByBaseExamID(int baseExamID)
        {
            string sql = "SELECT * FROM tblLearningActivity WHERE fkBaseExamID=" + baseExamID.ToString();
            return GetFirstLearningActivityBySQL(sql);
        }

        public static LearningActivity GetFirstLearningActivityByAssessmentExamID(int assessmentExamID)
        {
            string sql = "SELECT * FROM tblLearningActivity WHERE fkAssessmentExamID=" + assessmentExamID.ToString();
            return GetFirstLearningActivityBySQL(sql);
        }


        /// <summary>
        /// Picks the exam column to match from the exam's type and returns null for any other type
        /// or when no row matches.
        /// </summary>
        public static LearningActivity GetFirstLearningActivityByExam(Exam aExam)
        {
            switch (aExam.ExamTypeID)
            {
                case ExamType.PreTest:
                    return GetFirstLearningActivityBySQL("SELECT * FROM tblLearningActivity WHERE fkPreExamID=" + aExam.ExamID.ToString());

                case ExamType.PostTest:
                    return GetFirstLearningActivityBySQL("SELECT * FROM tblLearningActivity WHERE fkPostExamID=" + aExam.ExamID.ToString());
                    
                // Assessment-type exams are matched against fkBaseExamID, not fkAssessmentExamID.
                case ExamType.Assessment:
                    return GetFirstLearningActivityBySQL("SELECT * FROM tblLearningActivity WHERE fkBaseExamID=" + aExam.ExamID.ToString());

                // These literal type IDs are matched against fkAssessmentExamID.
                case 1:
                case 20:
                case 21:
                    return GetFirstLearningActivityBySQL("SELECT * FROM tblLearningActivity WHERE fkAssessmentExamID=" + aExam.ExamID.ToString());

                default:
                    break;
            }

            return null;
        }


        /// <summary>
        /// Returns the activities tagged with the given search criteria option, one row per
        /// matching tag row, in no particular order.
        /// </summary>
        public static List<LearningActivity> GetLearningActivityByBrowseCriteria(int aSearchCriteriaOptionID)
        {
            string sql = $@"SELECT tblLearningActivity.* FROM tblLearningActivity INNER JOIN tblLearningActivitySearchTag
             ON tblLearningActivity.pkLearningActivityID = tblLearningActivitySearchTag.fkLearningActivityID
 WHERE tblLearningActivitySearchTag.fkSearchCriteriaOptionID = {aSearchCriteriaOptionID}";
            return GetLearningActivitysBySQL(sql);
        }

        /// <summary>
        /// The recommendation table limits the results to this user, with the highest Sequence
        /// first.
        /// </summary>
        public static List<LearningActivity> GetRecommendLearningActivitysByUserID(int aUserID)
        {
            string sql = $@"SELECT tblLearningActivity.* FROM tblLearningActivity INNER JOIN tblLearningActivityRecommendation 
            ON tblLearningActivity.pkLearningActivityID = tblLearningActivityRecommendation.fkLearningActivityID 
WHERE tblLearningActivityRecommendation.fkUserID = {aUserID} ORDER BY tblLearningActivity.Sequence DESC";
            return GetLearningActivitysBySQL(sql);
        }

        /// <summary>
        /// Favorite rows with DoSyncForDeletion set to a nonzero value are left out, so favorites
        /// queued for removal disappear from this list right away.
        /// </summary>
        public static List<LearningActivity> GetFavoriteLearningActivitysByUserID(int aUserID)
        {
            string sql = $@"SELECT tblLearningActivity.* FROM tblLearningActivity INNER JOIN tblFavoriteLearningActivity 
            ON tblLearningActivity.pkLearningActivityID = tblFavoriteLearningActivity.fkLearningActivityID 
WHERE tblFavoriteLearningActivity.DoSyncForDeletion = 0 
AND tblFavoriteLearningActivity.fkUserID = {aUserID} ORDER BY tblLearningActivity.Sequence DESC";
            return GetLearningActivitysBySQL(sql);
        }

        /// <summary>
        /// Joins the featured catalog table to the activities and orders the rows by Sequence,
        /// highest first.
        /// </summary>
        public static List<LearningActivity> GetFeaturedLearningActivitysByUserID(int UserID)
        {
            string sql = $@"SELECT tblLearningActivity.* FROM tblLearningActivity INNER JOIN tblLearningActivityFeaturedCatalog 
            ON tblLearningActivity.pkLearningActivityID = tblLearningActivityFeaturedCatalog.fkLearningActivityID ORDER BY tblLearningActivity.Sequence DESC";
            return GetLearningActivitysBySQL(sql);
        }

        /// <summary>
        /// Returns direct children only, highest Sequence first. AssociatedChildLearningActivitys
        /// and DeleteLocalAsset both use this query.
        /// </summary>
        public static List<LearningActivity> GetLearningActivitysByParentID(int aParentActivityID)
        {
            string sql = $@"SELECT * FROM tblLearningActivity WHERE ParentID = {aParentActivityID} ORDER BY tblLearningActivity.Sequence DESC";
            return GetLearningActivitysBySQL(sql);
        }

        /// <summary>
        /// The IDs are joined with commas into an IN list, and with no ORDER BY the row order is up
        /// to SQLite.
        /// </summary>
        public static List<LearningActivity> GetLearningActivitysByLearningActivityIDList(List<int> aLearningActivityIDList)
        {
            string sql = $@"SELECT * FROM tblLearningActivity WHERE pkLearningActivityID IN ({String.Join(",", aLearningActivityIDList)})";
            return GetLearningActivitysBySQL(sql);
        }


        /// <summary>
        /// The same non-null DownloadDate test as IsDownloaded, applied in SQL.
        /// </summary>
        public static List<LearningActivity> GetIsDownloadedLearningActivityList()
        {
            string sql = "SELECT * FROM tblLearningActivity WHERE DownloadDate IS NOT NULL";
            return GetLearningActivitysBySQL(sql);
        }

        /// <summary>
        /// Collects this activity's local asset paths: each non-empty AssetPath, each icon image
        /// path, and the package folders of its SCORM assets. The list is not deduplicated. With
        /// filtering on, any path that another downloaded activity also lists is removed.
        /// </summary>
        public List<string> GetDownloadedLocalAssetRelativePathList(bool aDoFilterInUseAssets = false)
        {

            List<string> fileRelativePathList = new List<string>();
            List<LearningActivityAsset> learningActivityAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(this.LearningActivityID);

            fileRelativePathList.AddRange(learningActivityAssetList.Where(x => !string.IsNullOrEmpty(x.AssetPath)).Select(x => x.AssetPath));
            fileRelativePathList.AddRange(learningActivityAssetList.Where(x => !String.IsNullOrEmpty(x.IconImageFilePath)).Select(x => x.IconImageFilePath));


            // Only SCORM-typed assets contribute module IDs, so other asset types add no folder
            // paths.
            List<int> scormLearningActivityAssetIDList = learningActivityAssetList.Where(x => x.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.SCORM)
                .Select(x => x.LearningActivityAssetID)
                .ToList();
           
            List<SCORMModule> scormModuleList = SCORMModule.GetScormModulesByLearningActivityAssetIDList(scormLearningActivityAssetIDList);
            fileRelativePathList.AddRange(scormModuleList.Where(x => !string.IsNullOrEmpty(x.RelativePackageFolderPath)).Select(x => x.RelativePackageFolderPath));

            // Example: this activity lists a.mp4 and b.png, and another downloaded activity lists
            // b.png; with filtering the result is a.mp4 only. This activity itself is excluded
            // from the set by its ID.
            if (aDoFilterInUseAssets)
            {
                // The inner calls pass false, so each other activity lists its own paths without
                // building its own in-use set; passing true would recurse across every downloaded
                // activity.
                HashSet<string> inUsePathSet = new HashSet<string>(GetIsDownloadedLearningActivityList()
                    .Where(x => x.LearningActivityID != this.LearningActivityID)
                    .SelectMany(x => x.GetDownloadedLocalAssetRelativePathList(false)));
                fileRelativePathList.RemoveAll(x => inUsePathSet.Contains(x));
            }

            return fileRelativePathList;
        }

        /// <summary>
        /// Sums the sizes on disk of the unfiltered asset paths, so assets shared with other
        /// activities are counted too. Paths that exist neither as a file nor as a folder add 0.
        /// </summary>
        public long CalculateDownloadedLocalAssetSize(bool aDoIncludeExamAssets = true)
        {
            long ret = 0;
            List<string> fileRelativePathList = GetDownloadedLocalAssetRelativePathList(false);

            foreach (string filePath in fileRelativePathList)
            {
                string fileAbsolutePath = FileUtility.GetAbsoluteFilePath(filePath);
                FileInfo fi = new FileInfo(fileAbsolutePath);

                // A path is tried first as a file and then as a folder, whose files are summed
                // across all subfolders; SCORM package paths are folders.
                if (fi.Exists)
                {
                    ret += fi.Length;
                }
                else
                {
                    // handle scorm, folder
                    DirectoryInfo di = new DirectoryInfo(fileAbsolutePath);
                    if (di.Exists)
                    {                       
                        List<FileInfo> fileInfos = di.EnumerateFiles("*.*", SearchOption.AllDirectories).ToList();

                        ret += fileInfos.Select(x => x.Length).Sum();
                    }
                }
            }


            // Only the base and assessment exams add their stored assets to the total; the pre-
            // and post-exams are not counted here.
            if (aDoIncludeExamAssets)
            {
                if (this.BaseExamID.HasValue)
                {
                    Exam baseExam = Exam.GetExamByExamID(this.BaseExamID.Value);
                    ret += baseExam.GetDownloadedLocalAssetSize();
                }
                if (this.AssessmentExamID.HasValue)
                {
                    Exam assessmentExam = Exam.GetExamByExamID(this.AssessmentExamID.Value);
                    ret += assessmentExam.GetDownloadedLocalAssetSize();
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes this activity's downloaded files, resets its download state for the activity and
        /// its user records, and by default repeats this for each child. Shared assets are kept
        /// unless aForceDeleteSharedAssets is true.
        /// </summary>
        public void DeleteLocalAsset(bool aDoDeleteExamAssets = true, bool aForceDeleteSharedAssets = false, bool aPerformRecursiveDeletion = true)
        {        
            // The force flag is inverted into the filter flag: when deletion isn't forced, paths
            // still used by other downloaded activities are filtered out and kept on disk.
            List<string> fileRelativePathList = GetDownloadedLocalAssetRelativePathList(!aForceDeleteSharedAssets);

            foreach (string fileRelativePath in fileRelativePathList)
            {
                // File.Delete does NOT support relative path, so getting absolute path first
                string fileAbsolutePath = FileUtility.GetAbsoluteFilePath(fileRelativePath);
        
                FileInfo fileInfo = new FileInfo(fileAbsolutePath);

                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
                else
                {
                    // handle scorm, folder
                    DirectoryInfo directoryInfo = new DirectoryInfo(fileAbsolutePath);
                    if (directoryInfo.Exists)
                    {
                        directoryInfo.Delete(true);
                    }
                }
            }


            // Base and assessment exams delete their own assets with the same force flag, while
            // pre- and post-exams are only marked as not downloaded.
            if (aDoDeleteExamAssets)
            {
                if (this.BaseExamID.HasValue)
                {
                    Exam baseExam = Exam.GetExamByExamID(this.BaseExamID.Value);
                    baseExam.DeleteLocalAsset(aForceDeleteSharedAssets);
                }
                if (this.PreExamID.HasValue)
                {
                    Exam preExam = Exam.GetExamByExamID(this.PreExamID.Value);
                    preExam.MarkAsNotDownloaded();
                }
                if (this.PostExamID.HasValue)
                {
                    Exam postExam = Exam.GetExamByExamID(this.PostExamID.Value);
                    postExam.MarkAsNotDownloaded();
                }
                if (this.AssessmentExamID.HasValue)
                {
                    Exam assessmentExam = Exam.GetExamByExamID(this.AssessmentExamID.Value);
                    assessmentExam.DeleteLocalAsset(aForceDeleteSharedAssets);
                }
            }

            // Files are deleted before DownloadDate is cleared. Because of that order, when the
            // children run their own filtered deletion afterwards, this activity no longer counts
            // as downloaded, so its paths don't protect theirs.
            this.DownloadDate = null;
            this.Save();

            // Every user's record for this activity is marked not downloaded and saved in one
            // batch.
            List<UserLearningActivity> userLearningActivitys = UserLearningActivity.GetUserLearningActivitysByLearningActivityID(this.LearningActivityID);
            foreach (UserLearningActivity ula in userLearningActivitys)
            {
                ula.IsDownloaded = false;
            }
            UserLearningActivity.SaveAll(userLearningActivitys);

            // Children are read fresh from the database rather than from the cached list, and each
            // repeats the whole process with the same flags, going down through every level.
            if (aPerformRecursiveDeletion)
            {
                var childs = GetLearningActivitysByParentID(this.LearningActivityID);
                foreach (var child in childs)
                {
                    child.DeleteLocalAsset(aDoDeleteExamAssets, aForceDeleteSharedAssets, aPerformRecursiveDeletion);
                }
            }
        }

        /// <summary>
        /// Maps each reachable activity ID to the ID of its top-level ancestor, working down one
        /// level at a time. Example: root 1, child 5 under 1, and 7 under 5 give {1:1, 5:1, 7:1}.
        /// Rows whose parent chain never reaches a null ParentID are left out.
        /// </summary>
        public static Dictionary<int, int> GetLearningActivityIDToRootLearningActivityIDMap()
        {
            Dictionary<int, int> ret = new Dictionary<int, int>();

            // handle level 1 categories
            List<int> rootIDList = SQL.ExecuteIntList("SELECT pkLearningActivityID FROM tblLearningActivity WHERE ParentID IS NULL");
            if (rootIDList != null && rootIDList.Count > 0)
            {
                foreach (int idx in rootIDList)
                {
                    ret.Add(idx, idx);
                }

                // handle level >= 2 categories
                Dictionary<int, int> childParentIDMap = GetChildParentIDMapByParentIDList(rootIDList);

                while (childParentIDMap != null && childParentIDMap.Count > 0)
                {
                    List<int> grandChildIDList = new List<int>();

                    foreach (KeyValuePair<int, int> kv in childParentIDMap)
                    {
                        // The parent was added in an earlier pass, because the levels are
                        // processed in order, so ret[kv.Value] is always present here.
                        ret.Add(kv.Key, ret[kv.Value]);
                        grandChildIDList.Add(kv.Key);
                    }
                    childParentIDMap = GetChildParentIDMapByParentIDList(grandChildIDList);
                }
            }

            return ret;
        }


        /// <summary>
        /// Keys are child IDs and values are their parent IDs. Both loops call this only with
        /// non-empty lists, since they stop once a level finds no children.
        /// </summary>
        public static Dictionary<int, int> GetChildParentIDMapByParentIDList(List<int> aParentCategoryIDList)
        {
            Dictionary<int, int> ret = SQL.ExecuteIntIntDictionary($"SELECT pkLearningActivityID,ParentID FROM tblLearningActivity WHERE ParentID IN({String.Join(",", aParentCategoryIDList)})");
            return ret;
        }

        /// <summary>
        /// Returns every descendant of aRootID, level by level, without the root itself. Example:
        /// under root 1, children 5 and 6 with 9 under 5 give 5, 6, 9, though the order within a
        /// level follows the query.
        /// </summary>
        public static List<int> GetAllChildLearningActivityIDListByRootID(int aRootID)
        {
            List<int> ret = new List<int>();

            // handle level 1 categories
            List<int> rootIDList = SQL.ExecuteIntList($"SELECT pkLearningActivityID FROM tblLearningActivity WHERE ParentID = {aRootID}");
            if (rootIDList != null && rootIDList.Count > 0)
            {
                ret.AddRange(rootIDList);

                Dictionary<int, int> childParentIDMap = GetChildParentIDMapByParentIDList(rootIDList);

                while (childParentIDMap != null && childParentIDMap.Count > 0)
                {
                    List<int> grandChildIDList = new List<int>();

                    foreach (KeyValuePair<int, int> kv in childParentIDMap)
                    {
                        ret.Add(kv.Key);
                        grandChildIDList.Add(kv.Key);
                    }
                    childParentIDMap = GetChildParentIDMapByParentIDList(grandChildIDList);
                }
            }

            return ret;
        }

         /// <summary>
         /// LIMIT 1 makes this return just one row when several share a MainSystemID.
         /// </summary>
         public static LearningActivity GetLearningActivityByMainSystemID(int aMainSystemID)
        {
            string sql = $"SELECT * FROM tblLearningActivity WHERE MainSystemID={aMainSystemID} LIMIT 1";
            return GetFirstLearningActivityBySQL(sql);
        }

        /// <summary>
        /// Leaves every field at its default and every dirty flag false; sqlite-net query results
        /// are built through this constructor.
        /// </summary>
        public LearningActivity()
        {
        }

        /// <summary>
        /// Assigns the backing fields directly, so a newly built instance reports IsDirty false and
        /// LearningActivityID stays 0 until it is saved.
        /// </summary>
        public LearningActivity(int NewLearningActivityTypeID, int? NewParentID
                            ,  string NewTitle
                            ,  string NewSubtitle
                            ,  int NewSequence
                            ,  double NewPrice
                            ,  bool NewIsRetired
                            ,  string NewActivityPurchaseURL
                            ,  bool NewDoEngagementTimeBasedCredit
                            ,  string NewAvailableCreditSummary
                            ,  string NewCreditRequestInstruction
                            ,  string NewCustomPostAssignmentSubmissionMessage
                            ,  string NewCustomBonusContentMessage
                            ,  string NewCustomCompletionMessage
                            ,  string NewCustomRevokedAccessMessage
                            ,  int? NewBaseExamID
                            ,  int? NewPreExamID
                            ,  int? NewPostExamID
                            ,  int? NewAssessmentExamID
                            ,  DateTime? NewReleaseDate
                            ,  DateTime? NewExpirationDate
                            ,  DateTime? NewPublicationDate
                            ,  bool NewAllowPostTestRetake
                            ,  bool NewDisplayPreTestScore
                            ,  double NewMinimumDownloadMBSize
                            ,  double NewFullDownloadMBSize
                            ,  bool NewHasStreamableAsset
                            ,  string NewCoverImageFilePath
                            ,  string NewCoverImageDownloadURL
                            ,  int NewEvaluationQuestionCount
                            ,  int NewPhase1LearningAssetCount
                            ,  int NewPhase2LearningAssetCount
                            ,  int NewModuleCount
                            ,  int NewChildActivityCount
                            ,  int NewAssignmentCount
                            ,  bool NewIsBonusContentRequired
                            ,  bool NewIsStreamableAssetsDownloaded
                            ,  DateTime? NewDownloadDate
                            ,  bool NewIsMobileAppCompatible
                            ,  bool NewRequirePassingGradeForEvaluation
                            ,  string NewPrerequisiteName
                            ,  string NewPrerequisiteDescription
                            ,  bool NewBlockAccessUponExpiration
                            ,  bool NewHiddenFromNewUserIfExpired
                            ,  int NewMainSystemID
                            )
        {
            this.m_learningActivityTypeID = NewLearningActivityTypeID;
            this.m_parentID = NewParentID;
            this.m_title = NewTitle;
            this.m_subtitle = NewSubtitle;
            this.m_sequence = NewSequence;
            this.m_price = NewPrice;
            this.m_isRetired = NewIsRetired;
            this.m_activityPurchaseURL = NewActivityPurchaseURL;
            this.m_doEngagementTimeBasedCredit = NewDoEngagementTimeBasedCredit;
            this.m_availableCreditSummary = NewAvailableCreditSummary;
            this.m_creditRequestInstruction = NewCreditRequestInstruction;
            this.m_customPostAssignmentSubmissionMessage = NewCustomPostAssignmentSubmissionMessage;
            this.m_customBonusContentMessage = NewCustomBonusContentMessage;
            this.m_customCompletionMessage = NewCustomCompletionMessage;
            this.m_customRevokedAccessMessage = NewCustomRevokedAccessMessage;
            this.m_baseExamID = NewBaseExamID;
            this.m_preExamID = NewPreExamID;
            this.m_postExamID = NewPostExamID;
            this.m_assessmentExamID = NewAssessmentExamID;
            this.m_releaseDate = NewReleaseDate;
            this.m_expirationDate = NewExpirationDate;
            this.m_publicationDate = NewPublicationDate;
            this.m_allowPostTestRetake = NewAllowPostTestRetake;
            this.m_displayPreTestScore = NewDisplayPreTestScore;
            this.m_minimumDownloadMBSize = NewMinimumDownloadMBSize;
            this.m_fullDownloadMBSize = NewFullDownloadMBSize;
            this.m_hasStreamableAsset = NewHasStreamableAsset;
            this.m_coverImageFilePath = NewCoverImageFilePath;
            this.m_coverImageDownloadURL = NewCoverImageDownloadURL;
            this.m_evaluationQuestionCount = NewEvaluationQuestionCount;
            this.m_phase1LearningAssetCount = NewPhase1LearningAssetCount;
            this.m_phase2LearningAssetCount = NewPhase2LearningAssetCount;
            this.m_moduleCount = NewModuleCount;
            this.m_childActivityCount = NewChildActivityCount;
            this.m_assignmentCount = NewAssignmentCount;
            this.m_isBonusContentRequired = NewIsBonusContentRequired;
            this.m_isStreamableAssetsDownloaded = NewIsStreamableAssetsDownloaded;
            this.m_downloadDate = NewDownloadDate;
            this.m_isMobileAppCompatible = NewIsMobileAppCompatible;
            this.m_requirePassingGradeForEvaluation = NewRequirePassingGradeForEvaluation;
            this.m_prerequisiteName = NewPrerequisiteName;
            this.m_prerequisiteDescription = NewPrerequisiteDescription; 
            this.m_blockAccessUponExpiration = NewBlockAccessUponExpiration;
            this.m_hiddenFromNewUserIfExpired  = NewHiddenFromNewUserIfExpired ;
            this.m_mainSystemID = NewMainSystemID;
        }

        /// <summary>
        /// Exposes the auto-increment key to DbModelBase.
        /// </summary>
        public override int PrimaryKey
        {
            get { return this.LearningActivityID; }
        }

        /// <summary>
        /// True as soon as any tracked property has changed through its setter since the last
        /// UnsetDirtyFlag call.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return m_learningActivityTypeIDIsDirty || m_parentIDIsDirty || m_titleIsDirty || m_subtitleIsDirty || m_sequenceIsDirty || m_priceIsDirty || m_isRetiredIsDirty || m_activityPurchaseURLIsDirty || m_doEngagementTimeBasedCreditIsDirty || m_availableCreditSummaryIsDirty || m_creditRequestInstructionIsDirty || m_customPostAssignmentSubmissionMessageIsDirty || m_customBonusContentMessageIsDirty || m_customCompletionMessageIsDirty || m_customRevokedAccessMessageIsDirty || m_baseExamIDIsDirty || m_preExamIDIsDirty || m_postExamIDIsDirty || m_assessmentExamIDIsDirty || m_releaseDateIsDirty || m_expirationDateIsDirty || m_publicationDateIsDirty || m_allowPostTestRetakeIsDirty || m_displayPreTestScoreIsDirty || m_minimumDownloadMBSizeIsDirty || m_fullDownloadMBSizeIsDirty || m_hasStreamableAssetIsDirty || m_coverImageFilePathIsDirty || m_coverImageDownloadURLIsDirty || m_evaluationQuestionCountIsDirty || m_phase1LearningAssetCountIsDirty || m_phase2LearningAssetCountIsDirty || m_moduleCountIsDirty || m_childActivityCountIsDirty || m_assignmentCountIsDirty || m_isBonusContentRequiredIsDirty || m_isStreamableAssetsDownloadedIsDirty || m_downloadDateIsDirty || m_isMobileAppCompatibleIsDirty || m_requirePassingGradeForEvaluationIsDirty || m_prerequisiteNameIsDirty || m_prerequisiteDescriptionIsDirty || m_blockAccessUponExpirationIsDirty || m_hiddenFromNewUserIfExpiredIsDirty || m_mainSystemIDIsDirty;
            }
        }

        /// <summary>
        /// Static, so every LearningActivity instance shares this one tracker.
        /// </summary>
        static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        /// <summary>
        /// Resets every flag, after which IsDirty reads false until a setter changes a value again.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_learningActivityTypeIDIsDirty = false;
            m_parentIDIsDirty = false;
            m_titleIsDirty = false;
            m_subtitleIsDirty = false;
            m_sequenceIsDirty = false;
            m_priceIsDirty = false;
            m_isRetiredIsDirty = false;
            m_activityPurchaseURLIsDirty = false;
            m_doEngagementTimeBasedCreditIsDirty = false;
            m_availableCreditSummaryIsDirty = false;
            m_creditRequestInstructionIsDirty = false;
            m_customPostAssignmentSubmissionMessageIsDirty = false;
            m_customBonusContentMessageIsDirty = false;
            m_customCompletionMessageIsDirty = false;
            m_customRevokedAccessMessageIsDirty = false;
            m_baseExamIDIsDirty = false;
            m_preExamIDIsDirty = false;
            m_postExamIDIsDirty = false;
            m_assessmentExamIDIsDirty = false;
            m_releaseDateIsDirty = false;
            m_expirationDateIsDirty = false;
            m_publicationDateIsDirty = false;
            m_allowPostTestRetakeIsDirty = false;
            m_displayPreTestScoreIsDirty = false;
            m_minimumDownloadMBSizeIsDirty = false;
            m_fullDownloadMBSizeIsDirty = false;
            m_hasStreamableAssetIsDirty = false;
            m_coverImageFilePathIsDirty = false;
            m_coverImageDownloadURLIsDirty = false;
            m_evaluationQuestionCountIsDirty = false;
            m_phase1LearningAssetCountIsDirty = false;
            m_phase2LearningAssetCountIsDirty = false;
            m_moduleCountIsDirty = false;
            m_childActivityCountIsDirty = false;
            m_assignmentCountIsDirty = false;
            m_isBonusContentRequiredIsDirty = false;
            m_isStreamableAssetsDownloadedIsDirty = false;
            m_downloadDateIsDirty = false;
            m_isMobileAppCompatibleIsDirty = false;
            m_requirePassingGradeForEvaluationIsDirty = false;
            m_prerequisiteNameIsDirty = false;
            m_prerequisiteDescriptionIsDirty = false;
            m_blockAccessUponExpirationIsDirty = false;
            m_hiddenFromNewUserIfExpiredIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Brings this instance up to date from another LearningActivity that changed. Fields with
        /// unsaved local edits keep their values and the rest take the sender's. Example: if Title
        /// was edited here, it keeps that edit while Price takes the sender's 5. The cached lists
        /// and LearningActivityID are not copied.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            LearningActivity senderLearningActivity = sender as LearningActivity;
            if (this == senderLearningActivity)
            {
                return;
            }

            // The fields are written directly so that values taken from the sender don't raise
            // dirty flags of their own.
            if (!this.m_learningActivityTypeIDIsDirty)
            {
                this.m_learningActivityTypeID = senderLearningActivity.LearningActivityTypeID;
            }
            if (!this.m_parentIDIsDirty)
            {
                this.m_parentID = senderLearningActivity.ParentID;
            }
            if (!this.m_titleIsDirty)
            {
                this.m_title = senderLearningActivity.Title;
            }
            if (!this.m_subtitleIsDirty)
            {
                this.m_subtitle = senderLearningActivity.Subtitle;
            }
            if (!this.m_sequenceIsDirty)
            {
                this.m_sequence = senderLearningActivity.Sequence;
            }
            if (!this.m_priceIsDirty)
            {
                this.m_price = senderLearningActivity.Price;
            }
            if (!this.m_isRetiredIsDirty)
            {
                this.m_isRetired = senderLearningActivity.IsRetired;
            }
            if (!this.m_activityPurchaseURLIsDirty)
            {
                this.m_activityPurchaseURL = senderLearningActivity.ActivityPurchaseURL;
            }
            if (!this.m_doEngagementTimeBasedCreditIsDirty)
            {
                this.m_doEngagementTimeBasedCredit = senderLearningActivity.DoEngagementTimeBasedCredit;
            }
            if (!this.m_availableCreditSummaryIsDirty)
            {
                this.m_availableCreditSummary = senderLearningActivity.AvailableCreditSummary;
            }
            if (!this.m_creditRequestInstructionIsDirty)
            {
                this.m_creditRequestInstruction = senderLearningActivity.CreditRequestInstruction;
            }
            if (!this.m_customPostAssignmentSubmissionMessageIsDirty)
            {
                this.m_customPostAssignmentSubmissionMessage = senderLearningActivity.CustomPostAssignmentSubmissionMessage;
            }
            if (!this.m_customBonusContentMessageIsDirty)
            {
                this.m_customBonusContentMessage = senderLearningActivity.CustomBonusContentMessage;
            }
            if (!this.m_customCompletionMessageIsDirty)
            {
                this.m_customCompletionMessage = senderLearningActivity.CustomCompletionMessage;
            }
            if (!this.m_customRevokedAccessMessageIsDirty)
            {
                this.m_customRevokedAccessMessage = senderLearningActivity.CustomRevokedAccessMessage;
            }
            if (!this.m_baseExamIDIsDirty)
            {
                this.m_baseExamID = senderLearningActivity.BaseExamID;
            }
            if (!this.m_preExamIDIsDirty)
            {
                this.m_preExamID = senderLearningActivity.PreExamID;
            }
            if (!this.m_postExamIDIsDirty)
            {
                this.m_postExamID = senderLearningActivity.PostExamID;
            }
            if (!this.m_assessmentExamIDIsDirty)
            {
                this.m_assessmentExamID = senderLearningActivity.AssessmentExamID;
            }
            if (!this.m_releaseDateIsDirty)
            {
                this.m_releaseDate = senderLearningActivity.ReleaseDate;
            }
            if (!this.m_expirationDateIsDirty)
            {
                this.m_expirationDate = senderLearningActivity.ExpirationDate;
            }
            if (!this.m_publicationDateIsDirty)
            {
                this.m_publicationDate = senderLearningActivity.PublicationDate;
            }
            if (!this.m_allowPostTestRetakeIsDirty)
            {
                this.m_allowPostTestRetake = senderLearningActivity.AllowPostTestRetake;
            }
            if (!this.m_displayPreTestScoreIsDirty)
            {
                this.m_displayPreTestScore = senderLearningActivity.DisplayPreTestScore;
            }
            if (!this.m_minimumDownloadMBSizeIsDirty)
            {
                this.m_minimumDownloadMBSize = senderLearningActivity.MinimumDownloadMBSize;
            }
            if (!this.m_fullDownloadMBSizeIsDirty)
            {
                this.m_fullDownloadMBSize = senderLearningActivity.FullDownloadMBSize;
            }
            if (!this.m_hasStreamableAssetIsDirty)
            {
                this.m_hasStreamableAsset = senderLearningActivity.HasStreamableAsset;
            }
            if (!this.m_coverImageFilePathIsDirty)
            {
                this.m_coverImageFilePath = senderLearningActivity.CoverImageFilePath;
            }
            if (!this.m_coverImageDownloadURLIsDirty)
            {
                this.m_coverImageDownloadURL = senderLearningActivity.CoverImageDownloadURL;
            }
            if (!this.m_evaluationQuestionCountIsDirty)
            {
                this.m_evaluationQuestionCount = senderLearningActivity.EvaluationQuestionCount;
            }
            if (!this.m_phase1LearningAssetCountIsDirty)
            {
                this.m_phase1LearningAssetCount = senderLearningActivity.Phase1LearningAssetCount;
            }
            if (!this.m_phase2LearningAssetCountIsDirty)
            {
                this.m_phase2LearningAssetCount = senderLearningActivity.Phase2LearningAssetCount;
            }
            if (!this.m_moduleCountIsDirty)
            {
                this.m_moduleCount = senderLearningActivity.ModuleCount;
            }
            if (!this.m_childActivityCountIsDirty)
            {
                this.m_childActivityCount = senderLearningActivity.ChildActivityCount;
            }
            if (!this.m_assignmentCountIsDirty)
            {
                this.m_assignmentCount = senderLearningActivity.AssignmentCount;
            }
            if (!this.m_isBonusContentRequiredIsDirty)
            {
                this.m_isBonusContentRequired = senderLearningActivity.IsBonusContentRequired;
            }
            if (!this.m_isStreamableAssetsDownloadedIsDirty)
            {
                this.m_isStreamableAssetsDownloaded = senderLearningActivity.IsStreamableAssetsDownloaded;
            }
            if (!this.m_downloadDateIsDirty)
            {
                this.m_downloadDate = senderLearningActivity.DownloadDate;
            }
            if (!this.m_isMobileAppCompatibleIsDirty)
            {
                this.m_isMobileAppCompatible = senderLearningActivity.IsMobileAppCompatible;
            }
            if (!this.m_requirePassingGradeForEvaluationIsDirty)
            {
                this.m_requirePassingGradeForEvaluation = senderLearningActivity.RequirePassingGradeForEvaluation;
            }
            if (!this.m_prerequisiteNameIsDirty)
            {
                this.m_prerequisiteName = senderLearningActivity.PrerequisiteName;
            }
            if (!this.m_prerequisiteDescriptionIsDirty)
            {
                this.m_prerequisiteDescription = senderLearningActivity.PrerequisiteDescription;
            }
             if (!this.m_blockAccessUponExpirationIsDirty)
            {
                this.m_blockAccessUponExpiration = senderLearningActivity.BlockAccessUponExpiration;
            }
            if (!this.m_hiddenFromNewUserIfExpiredIsDirty)
            {
                this.m_hiddenFromNewUserIfExpired = senderLearningActivity.HiddenFromNewUserIfExpired;
            }
            if (!this.m_mainSystemIDIsDirty)
            {
                this.m_mainSystemID = senderLearningActivity.MainSystemID;
            }
        }

        /// <summary>
        /// Simply defers to DbModelBase.
        /// </summary>
        public override int Save()
        {
            return base.Save();
        }

        /// <summary>
        /// Saves the whole list through the base batch routine.
        /// </summary>
        public static void SaveAll(List<LearningActivity> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

#region Static methods

        /// <summary>
        /// Reads the whole table under the shared lock.
        /// </summary>
        public static List<LearningActivity> GetAllLearningActivitys()
        {
            lock(Repository.Locker)
            {
                return Repository.Instance.Table<LearningActivity>().Select(i => i).ToList();
            }
        }

	    /// <summary>
	    /// GetFirstLearningActivityBySQL takes the same lock again. C# lock can be re-entered on
	    /// the same thread, so nesting it here does not block. Returns null when the ID has no row.
	    /// </summary>
	    public static LearningActivity GetLearningActivityByLearningActivityID(int LearningActivityID)
        {
	        lock(Repository.Locker)
            {
                string sql = string.Format("select * from tblLearningActivity where pkLearningActivityID = {0}", LearningActivityID);
                return GetFirstLearningActivityBySQL(sql);
	        }
        
        }

	    /// <summary>
	    /// A null or empty ID list returns an empty list without querying the database.
	    /// </summary>
	    public static List<LearningActivity> GetLearningActivitysByLearningActivityIDs(List<int> LearningActivityIDs)
        {
            if (LearningActivityIDs == null || LearningActivityIDs.Count == 0)
            {
                return new List<LearningActivity>();
            }

            string sql = string.Format("select * from tblLearningActivity where pkLearningActivityID in ({0})", string.Join(",", LearningActivityIDs.ToArray()));

            return GetLearningActivitysBySQL(sql);
        }


        /// <summary>
        /// Each call runs one full-table query; the reverse map below swaps the key and value
        /// columns.
        /// </summary>
        public static Dictionary<int, int> GetLearningActivityIDToMainSystemIDMap()
        {
            string sql = "SELECT pkLearningActivityID, MainSystemID FROM tblLearningActivity";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToLearningActivityIDMap()
        {
            string sql = "SELECT MainSystemID, pkLearningActivityID FROM tblLearningActivity";
            return SQL.ExecuteIntIntDictionary(sql);
        }


        /// <summary>
        /// Every query helper in this class funnels through here, which is what serializes them on
        /// Repository.Locker.
        /// </summary>
        public static List<LearningActivity> GetLearningActivitysBySQL(string sql)
        {
            lock(Repository.Locker)
            {
                return Repository.Instance.Query<LearningActivity>(sql).ToList();
            }
        }

        /// <summary>
        /// Loads every matching row and then returns the first, or null when there are no rows.
        /// </summary>
        public static LearningActivity GetFirstLearningActivityBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<LearningActivity> ret = GetLearningActivitysBySQL(sql);
                if (ret == null || ret.Count == 0)
                {
                    return null;
                }
                return ret[0];
            }
        }

        /// <summary>
        /// Removes the rows only: no files, children or user records are touched, and it does not
        /// take Repository.Locker in this method.
        /// </summary>
        public static void DeleteLearningActivityByLearningActivityIDList(List<int> aLearningActivityIDList)
        {
            string sql = string.Format("DELETE FROM tblLearningActivity WHERE pkLearningActivityID IN({0})", string.Join(",", aLearningActivityIDList));
            SQL.ExecuteNonQuery(sql);
        }

	    /// <summary>
	    /// This and the next three return every row that references the given exam ID, unlike the
	    /// GetFirst variants above.
	    /// </summary>
	    public static List<LearningActivity> GetLearningActivitysByAssessmentExamID(int AssessmentExamID)
        {
            string sql = "select * from tblLearningActivity where fkAssessmentExamID = " + AssessmentExamID;
            return GetLearningActivitysBySQL(sql);
        }

	    public static List<LearningActivity> GetLearningActivitysByPostExamID(int PostExamID)
        {
            string sql = "select * from tblLearningActivity where fkPostExamID = " + PostExamID;
            return GetLearningActivitysBySQL(sql);
        }

	    public static List<LearningActivity> GetLearningActivitysByPreExamID(int PreExamID)
        {
            string sql = "select * from tblLearningActivity where fkPreExamID = " + PreExamID;
            return GetLearningActivitysBySQL(sql);
        }

	    public static List<LearningActivity> GetLearningActivitysByBaseExamID(int BaseExamID)
        {
            string sql = "select * from tblLearningActivity where fkBaseExamID = " + BaseExamID;
            return GetLearningActivitysBySQL(sql);
        }

	    /// <summary>
	    /// Matches on fkLearningActivityTypeID and returns every row of that type.
	    /// </summary>
	    public static List<LearningActivity> GetLearningActivitysByLearningActivityTypeID(int LearningActivityTypeID)
        {
            string sql = "select * from tblLearningActivity where fkLearningActivityTypeID = " + LearningActivityTypeID;
            return GetLearningActivitysBySQL(sql);
        }

#endregion // Static methods

    }
}
