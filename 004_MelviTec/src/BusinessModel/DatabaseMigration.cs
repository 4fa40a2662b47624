/*
 * Holds, in memory, the ordered SQLite statement lists that migrate the app's local database
 * between schema versions, plus a chain naming the version that follows each one. The constructor
 * fills both dictionaries once, and nothing else in the class writes to them. A caller can step
 * through versions with GetUpgradePath, fetch each version's statements with GetUpgradeScript, and
 * use CheckOlderVersion to ask whether a version still has a successor. Most lists rebuild a table
 * in five steps: rename the old table, create the new shape, copy the rows, drop the old copy,
 * then recreate the indexes. The statements in a list depend on each other, so they must run in
 * the order they were added. Versions are matched as exact strings, and an unknown version makes
 * the lookups throw, except that GetUpgradePath returns a version unchanged when it equals
 * AppConfig.Version.
 */
using System;
using System.Collections.Generic;

namespace MelviTec.BusinessModel
{
    /// <summary>
    /// The class has no database connection and runs nothing itself: it only hands out SQL strings
    /// and version names. Executing the statements, wrapping them in a transaction and storing the
    /// new version number are all left to the caller. Each instance builds its own copy of both
    /// dictionaries in the constructor.
    /// </summary>
    public class DatabaseMigration
    {
        /// <summary>
        /// Maps a version string to the SQLite statements stored for it, kept in the order they
        /// must run. Several versions map to an empty list. An empty list means there is nothing to
        /// execute for that version; it is not the same as a missing key, which makes
        /// GetUpgradeScript throw.
        /// </summary>
        private Dictionary<string, List<string>> m_upgradeScripts = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps each version string to the one version that comes after it, forming a single chain
        /// from 2.0 to 2.7.6. CheckOlderVersion looks only at the keys. The final target, 2.7.6,
        /// never appears as a key, so it counts as not older.
        /// </summary>
        private Dictionary<string, string> m_upgradePath = new Dictionary<string, string>();

        /// <summary>
        /// Initializes the upgrade scripts and the upgrade path.
        /// </summary>
        public DatabaseMigration()
        {
            // The scripts are loaded before the path, but neither loader reads the other's
            // dictionary, so swapping the two calls would change nothing. Both loaders use
            // Dictionary.Add, which throws ArgumentException on a repeated key. A version typed
            // twice in either loader therefore makes the constructor fail.
            LoadUpgradeScripts();
            LoadUpgradePath();
        }

        /// <summary>
        /// Each version's list is added to the dictionary while still empty and filled afterwards.
        /// This works because the dictionary holds a reference to the same List object, so later
        /// Add calls through the local variable show up in m_upgradeScripts. Keys are added in
        /// release order, but lookups go by exact key, so the dictionary itself gives that order no
        /// meaning.
        /// </summary>
        private void LoadUpgradeScripts()
        {
            #region V2.0 Migration Script 
            // The 2.0 list rebuilds five tables: learning activity, user exam, audio, image and
            // video. Rebuilding the whole table lets a new definition place new columns in the
            // middle and carry new constraints, which SQLite's ALTER TABLE cannot add to an
            // existing table in place.
            List<string> version20 = new List<string>();
            m_upgradeScripts.Add("2.0", version20);
            // The rename has to come first. It frees the name tblLearningActivity for the CREATE
            // below, and it keeps the old rows readable under tblLearningActivityDELETE until the
            // copy has finished. SQLite rejects the rename if a table with the DELETE name already
            // exists.
            version20.Add(@"ALTER TABLE [tblLearningActivity] RENAME to [tblLearningActivityDELETE];");
            // After a successful rename the name is free, so this CREATE always builds a fresh,
            // empty table; IF NOT EXISTS only matters if the name was still taken. NOT NULL ON
            // CONFLICT ROLLBACK means a NULL reaching any of these columns fails the statement and
            // rolls back the active transaction. That is why the copy below supplies a literal for
            // every new NOT NULL column.
            version20.Add(@"CREATE TABLE IF NOT EXISTS [tblLearningActivity] (   [pkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkLearningActivityTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityType_LearningActivity] REFERENCES [tblLearningActivityType]([pkLearningActivityTypeID]) ON DELETE CASCADE ON UPDATE CASCADE,    [ParentID] INTEGER,    [Title] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsRetired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AvailableCreditSummary] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CreditRequestInstruction] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomPostAssignmentSubmissionMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomBonusContentMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkBaseExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_BaseExam] REFERENCES [tblExam]([pkExamID]) ON DELETE CASCADE ON UPDATE CASCADE,    [fkPreExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PreExam] REFERENCES [tblExam]([pkExamID]) ON DELETE CASCADE ON UPDATE CASCADE,    [fkPostExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PostExam] REFERENCES [tblExam]([pkExamID]) ON DELETE CASCADE ON UPDATE CASCADE,    [fkAssessmentExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_AssessmentExam] REFERENCES [tblExam]([pkExamID]),    [ReleaseDate] DATETIME,    [ExpirationDate] DATETIME,    [PublicationDate] DATETIME,    [AllowPostTestRetake] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DisplayPreTestScore] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MinimumDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [FullDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [HasStreamableAsset] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [CoverImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CoverImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [EvaluationQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase1LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase2LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ModuleCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ChildActivityCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AssignmentCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsBonusContentRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsStreamableAssetsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DownloadDate] DATETIME,    [IsMobileAppCompatible] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // The INSERT has no column list, so values land by position: the SELECT must give
            // exactly as many values as the table has columns, in the same order. Of the new
            // columns, IsStreamableAssetsDownloaded gets 0 and IsMobileAppCompatible gets 1.
            // DownloadDate is worked out from the old IsDownloaded flag, which has no column of
            // its own in the new table. For example, IsDownloaded = 1 gives the current UTC time
            // from datetime('now'), while 0 or NULL gives NULL, which DownloadDate accepts.
            version20.Add(@"INSERT INTO [tblLearningActivity] SELECT [pkLearningActivityID], [fkLearningActivityTypeID], [ParentID], [Title], [Sequence], [IsRetired], [AvailableCreditSummary], [CreditRequestInstruction], [CustomPostAssignmentSubmissionMessage], [CustomBonusContentMessage], [fkBaseExamID], [fkPreExamID], [fkPostExamID], [fkAssessmentExamID], [ReleaseDate], [ExpirationDate], [PublicationDate], [AllowPostTestRetake], [DisplayPreTestScore], [MinimumDownloadMBSize], [FullDownloadMBSize], [HasStreamableAsset], [CoverImageFilePath], [CoverImageDownloadURL], [EvaluationQuestionCount], [Phase1LearningAssetCount], [Phase2LearningAssetCount], [ModuleCount], [ChildActivityCount], [AssignmentCount], [IsBonusContentRequired], 0, CASE [IsDownloaded] WHEN 1 THEN datetime('now') ELSE NULL END, 1, [MainSystemID] FROM [tblLearningActivityDELETE];");
            // The drop must follow the copy; running it earlier would lose every row. In SQLite,
            // indexes stay attached to a table when it is renamed, so any index on the old
            // learning-activity table disappears here together with it.
            version20.Add(@"DROP TABLE [tblLearningActivityDELETE]");

            // The same rebuild is applied to tblUserExam. Its indexes are created only after
            // tblUserExamDELETE is dropped. Until then the old indexes keep their names on the
            // renamed table, and SQLite index names are shared across the whole schema. A CREATE
            // INDEX IF NOT EXISTS issued earlier would find the name already taken and create
            // nothing on the new table.
            version20.Add(@"ALTER TABLE [tblUserExam] RENAME to [tblUserExamDELETE];");
            // The new definition places CorrectQuestionCount, NOT NULL, between
            // AnsweredQuestionCount and UserExamCreditDescription. MainSystemID here allows NULL,
            // unlike most tables in this file.
            version20.Add(@"CREATE TABLE IF NOT EXISTS [tblUserExam] (   [pkUserExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserID_User_UserExam] REFERENCES [tblUser]([pkUserID]),    [fkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ExamID_Exam_UserExam] REFERENCES [tblExam]([pkExamID]),    [fkUserExamStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserExamStatusID_UserExamStatus_UserExam] REFERENCES [tblUserExamStatus]([pkUserExamStatusID]),    [IsCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsSubmitted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [SubmissionDate] DATETIME,    [IsLearningMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasReadDisclosure] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasReadPrivacyPolicy] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [SecondsSpent] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [TotalQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AnsweredQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [CorrectQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UserExamCreditDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IsCreditAvailableForManualRequest] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [UnsyncedResetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UnsyncedLocalResetDate] DATETIME,    [OriginalScore] REAL,    [HighestScore] REAL,    [LastAccessedUserQuestionID] INTEGER,    [MainSystemID] INTEGER); ");
            // Counting positions: pkUserExamID is first, AnsweredQuestionCount is fifteenth, and
            // the literal -1 is sixteenth, in CorrectQuestionCount's slot. Every copied attempt
            // therefore gets CorrectQuestionCount = -1, which satisfies NOT NULL without any old
            // column to read. The remaining values come from the old columns of the same names.
            version20.Add(@"INSERT INTO [tblUserExam] SELECT [pkUserExamID], [fkUserID], [fkExamID], [fkUserExamStatusID], [IsCompleted], [IsSubmitted], [SubmissionDate], [IsLearningMode], [HasReadDisclosure], [HasReadPrivacyPolicy], [SecondsSpent], [IsDownloaded], [DoSync], [TotalQuestionCount], [AnsweredQuestionCount], -1, [UserExamCreditDescription], [IsCreditAvailableForManualRequest], [UnsyncedResetCount], [UnsyncedLocalResetDate], [OriginalScore], [HighestScore], [LastAccessedUserQuestionID], [MainSystemID] FROM [tblUserExamDELETE];");
            version20.Add(@"DROP TABLE [tblUserExamDELETE]");
            // These three indexes cover lookups on the rebuilt user-exam table by exam, by
            // MainSystemID and by user. IF NOT EXISTS turns each into a no-op when an index with
            // that name already exists, whichever table that index belongs to.
            version20.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserExam_ExamID] ON [tblUserExam] ([fkExamID]); ");
            version20.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserExam_MainSystemID] ON [tblUserExam] ([MainSystemID]); ");
            version20.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserExam_UserID] ON [tblUserExam] ([fkUserID]); ");

            // Audio, image and video are rebuilt the same way. In all three, the new NOT NULL
            // Caption column is filled with an empty string for existing rows, because the old
            // tables have no value to copy.
            version20.Add(@"ALTER TABLE [tblAudio] RENAME to [tblAudioDELETE];");
            // Caption goes directly after Title, which makes it the fourth column. The copy below
            // must put its empty string in exactly that slot.
            version20.Add(@"CREATE TABLE IF NOT EXISTS [tblAudio] (   [pkAudioID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Question_Audio] REFERENCES [tblQuestion]([pkQuestionID]),    [Title] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Caption] TEXT NOT NULL ON CONFLICT ROLLBACK,    [FilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [DownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IconImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IconImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [ShowInQuestion] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ShowInCommentary] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // Tracing the positions: the old Title goes to slot three, the literal '' to slot four
            // (Caption), and the old FilePath to slot five, which keeps every later column
            // aligned. Without the '', FilePath would land in Caption and the SELECT would be one
            // value short, which SQLite rejects as a column-count mismatch.
            version20.Add(@"INSERT INTO [tblAudio] SELECT [pkAudioID], [fkQuestionID], [Title], '', [FilePath], [DownloadURL], [IconImageFilePath], [IconImageDownloadURL], [ShowInQuestion], [ShowInCommentary], [MainSystemID] FROM [tblAudioDELETE];");
            version20.Add(@"DROP TABLE [tblAudioDELETE]");
            // The question index is recreated after the drop, so the name freed by dropping the
            // old table can be used again on the new one.
            version20.Add(@"CREATE INDEX IF NOT EXISTS [IX_Audio_QuestionID] ON [tblAudio] ([fkQuestionID]); ");

            // The image table has no Title, so Caption is its second column.
            version20.Add(@"ALTER TABLE [tblImage] RENAME to [tblImageDELETE];");
            // DownloadURL is the only nullable column apart from the key, so a NULL URL copies
            // across unchanged. A NULL in FilePath or MainSystemID would trigger the ON CONFLICT
            // ROLLBACK.
            version20.Add(@"CREATE TABLE IF NOT EXISTS [tblImage] (   [pkImageID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [Caption] TEXT NOT NULL ON CONFLICT ROLLBACK,    [FilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [DownloadURL] TEXT,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // The literal '' comes right after pkImageID, filling Caption.
            version20.Add(@"INSERT INTO [tblImage] SELECT [pkImageID], '', [FilePath], [DownloadURL], [MainSystemID] FROM [tblImageDELETE];");
            version20.Add(@"DROP TABLE [tblImageDELETE]");
            // Image rows are indexed only on MainSystemID.
            version20.Add(@"CREATE INDEX IF NOT EXISTS [IX_Image_MainSystemID] ON [tblImage] ([MainSystemID]); ");

            version20.Add(@"ALTER TABLE [tblVideo] RENAME to [tblVideoDELETE];");
            version20.Add(@"CREATE TABLE IF NOT EXISTS [tblVideo] (   [pkVideoID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Question_Video] REFERENCES [tblQuestion]([pkQuestionID]),    [Title] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Caption] TEXT NOT NULL ON CONFLICT ROLLBACK,    [FilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [DownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IconImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IconImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [ShowInQuestion] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ShowInCommentary] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // Matches the audio copy column for column, with '' filling Caption after Title.
            version20.Add(@"INSERT INTO [tblVideo] SELECT [pkVideoID], [fkQuestionID], [Title], '', [FilePath], [DownloadURL], [IconImageFilePath], [IconImageDownloadURL], [ShowInQuestion], [ShowInCommentary], [MainSystemID] FROM [tblVideoDELETE];");
            version20.Add(@"DROP TABLE [tblVideoDELETE]");
            // Recreated after the drop, for the same name-reuse reason as the audio index.
            version20.Add(@"CREATE INDEX IF NOT EXISTS [IX_Video_QuestionID] ON [tblVideo] ([fkQuestionID]); ");
            #endregion

            #region V2.1 Migration Script
            // An empty list is still registered, so GetUpgradeScript("2.1") returns zero
            // statements instead of throwing.
            List<string> version21 = new List<string>();
            m_upgradeScripts.Add("2.1", version21);

            // DB migration for V2.1 was attached as part of V2.0 release, so no additional migration needed here
            #endregion

            #region V2.2 Migration Script
            List<string> version22 = new List<string>();
            // This list is two plain UPDATE statements rather than a rebuild: the schema stays as
            // it is and only data changes.
            m_upgradeScripts.Add("2.2", version22);

            // Clear all offline flags from previous release as part of implementing logic to really clear download flag on re-download
            version22.Add("UPDATE tblLearningActivity SET DownloadDate = NULL WHERE DownloadDate IS NOT NULL");
            // Each WHERE clause limits its UPDATE to rows that are still set. Rows that are
            // already cleared are left alone, so running the pair a second time changes no data.
            version22.Add("UPDATE tblUserLearningActivity SET IsDownloaded = 0 WHERE IsDownloaded=1");
            #endregion

            #region V2.3 Migration Script
            // An empty list, registered only so that looking up 2.3 succeeds.
            List<string> version23 = new List<string>();
            // No DB migration for this release
            m_upgradeScripts.Add("2.3", version23);
            #endregion

            #region V2.3.1 Migration Script
            // 2.3.1 rebuilds three tables: tblExam, tblAssignment and tblUserQuestion.
            List<string> version231 = new List<string>();
            m_upgradeScripts.Add("2.3.1", version231);

            // Upgrade the DB from V 2.3 to 2.3.1
            version231.Add(@"ALTER TABLE [tblExam] RENAME to [tblExamDELETE];");
            // Several columns in this exam definition are filled from literals in the copy below
            // rather than read from the old table: the question-generation rule, the practice-exam
            // fields, MaxTimeLimitInMinutes and RequiredQuestionCount. Several of these allow
            // NULL.
            version231.Add(@"CREATE TABLE IF NOT EXISTS [tblExam] (   [pkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [ExamName] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkExamTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Exam_ExamType_ExamTypeID] REFERENCES [tblExamType]([pkExamTypeID]),    [IsExpired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsDeleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [fkExamQuestionGenerationRuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ExamQuestionGenerationRule_Exam] REFERENCES [tblExamQuestionGenerationRule]([pkExamQuestionGenerationRuleID]),    [IsPracticeExam] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [CustomQuizName] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PracticeExamGenerationRule_UserDefined] BOOLEAN,    [PracticeExamGenerationRule_MaxPracticeCount] INTEGER,    [PracticeExamGenerationRule_MaxConcurrentOpen] INTEGER,    [MaxTimeLimitInMinutes] INTEGER,    [Price] REAL NOT NULL ON CONFLICT ROLLBACK,    [MinimumPassingScore] REAL NOT NULL ON CONFLICT ROLLBACK,    [Disclosure] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PrivacyPolicy] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Description] TEXT NOT NULL ON CONFLICT ROLLBACK,    [StartDate] DATETIME,    [EndDate] DATETIME,    [RandomizeQuestions] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DisplayRemediation] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AllowReviewPostSubmission] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AllowResetPostSubmission] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AllowExamMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AllowLearningMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DownloadSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [ExamPurchaseURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [ExamCreditDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_Comment] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_Bookmark] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_Strikethrough] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_FontResize] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_NoteTaking] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [RequiredQuestionCount] INTEGER,    [TotalQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [MaxExamReset] INTEGER,    [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [LastModifiedDate] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // The values after IsDeleted fill the new columns in order: 1 for
            // fkExamQuestionGenerationRuleID, 0 for IsPracticeExam, '' for CustomQuizName, then
            // four NULLs for the three practice-rule columns and MaxTimeLimitInMinutes. The old
            // TotalQuestionCount is read twice, so an exam with 40 questions gets 40 in both
            // RequiredQuestionCount and TotalQuestionCount. When foreign keys are enforced, the 1
            // must exist as a key in tblExamQuestionGenerationRule.
            version231.Add(@"INSERT INTO [tblExam] SELECT [pkExamID], [ExamName], [fkExamTypeID], [IsExpired], [IsDeleted], 1, 
            0, '', NULL, NULL, NULL, NULL, [Price], [MinimumPassingScore], [Disclosure], [PrivacyPolicy], [Description],
            [StartDate], [EndDate], [RandomizeQuestions], [DisplayRemediation], [AllowReviewPostSubmission], [AllowResetPostSubmission], 
            [AllowExamMode], [AllowLearningMode], [DownloadSize], [ExamPurchaseURL], [ExamCreditDescription], 
            [PresentLearnerTool_Comment], [PresentLearnerTool_Bookmark], [PresentLearnerTool_Strikethrough], [PresentLearnerTool_FontResize], [PresentLearnerTool_NoteTaking], 
            [TotalQuestionCount], [TotalQuestionCount], [MaxExamReset], [IsDownloaded], [LastModifiedDate], [MainSystemID] FROM [tblExamDELETE];");
            // Dropping the old exam table also removes the indexes that moved with it when it was
            // renamed, which frees the three names used just below.
            version231.Add(@"DROP TABLE [tblExamDELETE]");
            version231.Add(@"CREATE INDEX IF NOT EXISTS [IX_Exam_ExamTypeID] ON [tblExam] ([fkExamTypeID]); ");
            // These are unique indexes. If two copied exams share a MainSystemID, or in the next
            // statement an ExamName, the CREATE fails instead of building the index.
            version231.Add(@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_Exam_MainSystemID] ON [tblExam] ([MainSystemID]); ");
            version231.Add(@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_ExamName] ON [tblExam] ([ExamName]); ");

            version231.Add(@"ALTER TABLE [tblAssignment] RENAME to [tblAssignmentDELETE];");
            version231.Add(@"CREATE TABLE IF NOT EXISTS [tblAssignment] (   [pkAssignmentID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [AssignmentTitle] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkAssignmentTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_AssignmentType_Assignment] REFERENCES [tblAssignmentType]([pkAssignmentTypeID]),    [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_Assignment] REFERENCES [tblLearningActivity]([pkLearningActivityID]),    [fkLearningActivityModuleID] INTEGER CONSTRAINT [FK_LearningActivityModule_Assignment] REFERENCES [tblLearningActivityModule]([pkLearningActivityModuleID]),    [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AssignmentInstruction] TEXT NOT NULL ON CONFLICT ROLLBACK,    [AvailableDate] DATETIME,    [DueDate] DATETIME,    [DaysDueFromStart] INTEGER,    [IsRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAutoComplete] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsScored] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [NumOfFileToUploaded] INTEGER,    [YesMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [NoMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [RequireAcknowledgement] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AcceptableUploadFileExtensions] TEXT NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // All nineteen columns are read by name from the old table, with no literals. Existing
            // values carry over unchanged, and only the table definition is replaced.
            version231.Add(@"INSERT INTO [tblAssignment] SELECT [pkAssignmentID], [AssignmentTitle], [fkAssignmentTypeID], 
            [fkLearningActivityID], [fkLearningActivityModuleID], [DisplayOrder], [AssignmentInstruction], [AvailableDate], [DueDate], [DaysDueFromStart], 
            [IsRequired], [IsAutoComplete], [IsScored], [NumOfFileToUploaded], [YesMessage], [NoMessage], 
            [RequireAcknowledgement], [AcceptableUploadFileExtensions], [MainSystemID] FROM [tblAssignmentDELETE];");
            version231.Add(@"DROP TABLE [tblAssignmentDELETE]");
            // All three assignment indexes come after the drop. fkLearningActivityModuleID allows
            // NULL, and SQLite still places rows with NULL in that column into the index.
            version231.Add(@"CREATE INDEX IF NOT EXISTS [IX_Assignment_AssignmentTypeID] ON [tblAssignment] ([fkAssignmentTypeID]); ");
            version231.Add(@"CREATE INDEX IF NOT EXISTS [IX_Assignment_LearningActivityID] ON [tblAssignment] ([fkLearningActivityID]); ");
            version231.Add(@"CREATE INDEX IF NOT EXISTS [IX_Assignment_LearningActivityModuleID] ON [tblAssignment] ([fkLearningActivityModuleID]); ");

            version231.Add(@"ALTER TABLE [tblUserQuestion] RENAME to [tblUserQuestionDELETE];");
            // ServerLastModifiedDate and AnswerResetDate are placed after AvailableStartDate, and
            // both allow NULL.
            version231.Add(@"CREATE TABLE IF NOT EXISTS [tblUserQuestion] (   [pkUserQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_QuestionID_Question_UserQuestion] REFERENCES [tblQuestion]([pkQuestionID]),    [fkUserExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserExamID_UserExam_UserQuestion] REFERENCES [tblUserExam]([pkUserExamID]),    [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AnsweredDateTime] DATETIME,    [HasAnswered] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasAnsweredCorrectly] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [SecondsSpent] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsBookmarked] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [UserNotes] TEXT NOT NULL ON CONFLICT ROLLBACK,    [AvailableStartDate] DATETIME,    [ServerLastModifiedDate] DATETIME,    [AnswerResetDate] DATETIME,    [MainSystemID] INTEGER); ");
            // Every existing row gets the same literal date text in ServerLastModifiedDate, so all
            // migrated rows are equal in that column. AnswerResetDate is NULL for every existing
            // row.
            version231.Add(@"INSERT INTO [tblUserQuestion] SELECT [pkUserQuestionID], [fkQuestionID], [fkUserExamID], 
            [Sequence], [AnsweredDateTime], [HasAnswered], [HasAnsweredCorrectly], [SecondsSpent], [DoSync], [IsBookmarked], 
            [UserNotes], [AvailableStartDate], '2000-01-01', NULL, [MainSystemID] FROM [tblUserQuestionDELETE];");
            version231.Add(@"DROP TABLE [tblUserQuestionDELETE]");
            // Recreated after the drop; these cover lookups on MainSystemID, on the question and
            // on the user exam.
            version231.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserQuestion_MainSystemID] ON [tblUserQuestion] ([MainSystemID]); ");
            version231.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserQuestion_QuestionID] ON [tblUserQuestion] ([fkQuestionID]); ");
            version231.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserQuestion_UserExamID] ON [tblUserQuestion] ([fkUserExamID]); ");
            #endregion

            #region V2.4 Migration Script
            // 2.4 rebuilds seven tables, each with the rename, create, copy and drop steps:
            // question, exam, learning activity, learning-activity asset, user learning activity,
            // asset view history and user exam.
            List<string> version24 = new List<string>();
            m_upgradeScripts.Add("2.4", version24);

            version24.Add(@"ALTER TABLE [tblQuestion] RENAME to [tblQuestionDELETE];");
            version24.Add(@"CREATE TABLE IF NOT EXISTS [tblQuestion] (   [pkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [Stem] TEXT NOT NULL ON CONFLICT ROLLBACK,    [LeadIn] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Commentary] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Reference] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkQuestionTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_QuestionTypeID_QuestionType_Question] REFERENCES [tblQuestionType]([pkQuestionTypeID]),    [fkCategoryID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_CategoryID_Category_Question] REFERENCES [tblCategory]([pkCategoryID]),    [fkQuestionSeriesID] INTEGER CONSTRAINT [FK_QuestionSeries_Question] REFERENCES [tblQuestionSeries]([pkQuestionSeriesID]),    [SequenceInQuestionSeries] INTEGER,    [FixedAnswerOptionSequence] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PopulationCorrectPct] FLOAT,    [RemediationField1] TEXT NOT NULL ON CONFLICT ROLLBACK,    [RemediationField2] TEXT NOT NULL ON CONFLICT ROLLBACK,    [LastModifiedDate] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // fkQuestionTypeID is NOT NULL and has no old value to copy, so every existing
            // question gets type 1 in the sixth slot. RemediationField1 and RemediationField2
            // receive empty strings just before LastModifiedDate. A question whose
            // PopulationCorrectPct was NULL keeps NULL, because that column allows it.
            version24.Add(@"INSERT INTO [tblQuestion] SELECT [pkQuestionID], [Stem], [LeadIn], [Commentary], [Reference],
            1, [fkCategoryID], [fkQuestionSeriesID], [SequenceInQuestionSeries], [FixedAnswerOptionSequence],
            [PopulationCorrectPct], '', '', [LastModifiedDate], [MainSystemID] FROM [tblQuestionDELETE];");
            version24.Add(@"DROP TABLE [tblQuestionDELETE]");
            // Only the category and MainSystemID indexes are rebuilt for questions.
            version24.Add(@"CREATE INDEX IF NOT EXISTS [IX_Question_CategoryID] ON [tblQuestion] ([fkCategoryID]); ");
            version24.Add(@"CREATE INDEX IF NOT EXISTS [IX_Question_MainSystemID] ON [tblQuestion] ([MainSystemID]); ");

            // tblExam is rebuilt again, this time adding FailedExamFullReset between MaxExamReset
            // and IsDownloaded.
            version24.Add(@"ALTER TABLE [tblExam] RENAME to [tblExamDELETE];");
            version24.Add(@"CREATE TABLE IF NOT EXISTS [tblExam] (   [pkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [ExamName] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkExamTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Exam_ExamType_ExamTypeID] REFERENCES [tblExamType]([pkExamTypeID]),    [IsExpired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsDeleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [fkExamQuestionGenerationRuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ExamQuestionGenerationRule_Exam] REFERENCES [tblExamQuestionGenerationRule]([pkExamQuestionGenerationRuleID]),    [IsPracticeExam] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [CustomQuizName] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PracticeExamGenerationRule_UserDefined] BOOLEAN,    [PracticeExamGenerationRule_MaxPracticeCount] INTEGER,    [PracticeExamGenerationRule_MaxConcurrentOpen] INTEGER,    [MaxTimeLimitInMinutes] INTEGER,    [Price] REAL NOT NULL ON CONFLICT ROLLBACK,    [MinimumPassingScore] REAL NOT NULL ON CONFLICT ROLLBACK,    [Disclosure] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PrivacyPolicy] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Description] TEXT NOT NULL ON CONFLICT ROLLBACK,    [StartDate] DATETIME,    [EndDate] DATETIME,    [RandomizeQuestions] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DisplayRemediation] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AllowReviewPostSubmission] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AllowResetPostSubmission] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AllowExamMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AllowLearningMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DownloadSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [ExamPurchaseURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [ExamCreditDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_Comment] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_Bookmark] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_Strikethrough] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_FontResize] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PresentLearnerTool_NoteTaking] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [RequiredQuestionCount] INTEGER,    [TotalQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [MaxExamReset] INTEGER,    [FailedExamFullReset] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [LastModifiedDate] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // Every column of the earlier exam definition is read back by name. The single
            // literal, 0, sits right after MaxExamReset, so FailedExamFullReset starts false for
            // every exam. RequiredQuestionCount is copied from its own column, so it keeps
            // whatever value it already held.
            version24.Add(@"INSERT INTO [tblExam] SELECT [pkExamID], [ExamName], [fkExamTypeID], [IsExpired], [IsDeleted], [fkExamQuestionGenerationRuleID], 
            [IsPracticeExam], [CustomQuizName], [PracticeExamGenerationRule_UserDefined], [PracticeExamGenerationRule_MaxPracticeCount], [PracticeExamGenerationRule_MaxConcurrentOpen], [MaxTimeLimitInMinutes], [Price], [MinimumPassingScore], [Disclosure], [PrivacyPolicy], [Description],
            [StartDate], [EndDate], [RandomizeQuestions], [DisplayRemediation], [AllowReviewPostSubmission], [AllowResetPostSubmission], 
            [AllowExamMode], [AllowLearningMode], [DownloadSize], [ExamPurchaseURL], [ExamCreditDescription], 
            [PresentLearnerTool_Comment], [PresentLearnerTool_Bookmark], [PresentLearnerTool_Strikethrough], [PresentLearnerTool_FontResize], [PresentLearnerTool_NoteTaking], 
            [RequiredQuestionCount], [TotalQuestionCount], [MaxExamReset], 0, [IsDownloaded], [LastModifiedDate], [MainSystemID] FROM [tblExamDELETE];");
            version24.Add(@"DROP TABLE [tblExamDELETE]");
            version24.Add(@"CREATE INDEX IF NOT EXISTS [IX_Exam_ExamTypeID] ON [tblExam] ([fkExamTypeID]); ");
            // MainSystemID stays unique on exams; duplicate IDs among the copied rows would make
            // this CREATE fail.
            version24.Add(@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_Exam_MainSystemID] ON [tblExam] ([MainSystemID]); ");

            version24.Add(@"ALTER TABLE [tblLearningActivity] RENAME to [tblLearningActivityDELETE];");
            // In this definition the activity-type foreign key and the base, pre and post exam
            // foreign keys no longer have the ON DELETE CASCADE and ON UPDATE CASCADE clauses they
            // had in the 2.0 definition. The new NOT NULL columns are DoEngagementTimeBasedCredit,
            // RequirePassingGradeForEvaluation, PrerequisiteName and PrerequisiteDescription.
            version24.Add(@"CREATE TABLE IF NOT EXISTS [tblLearningActivity] (   [pkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkLearningActivityTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityType_LearningActivity] REFERENCES [tblLearningActivityType]([pkLearningActivityTypeID]),    [ParentID] INTEGER,    [Title] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsRetired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DoEngagementTimeBasedCredit] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AvailableCreditSummary] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CreditRequestInstruction] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomPostAssignmentSubmissionMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomBonusContentMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkBaseExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_BaseExam] REFERENCES [tblExam]([pkExamID]),    [fkPreExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PreExam] REFERENCES [tblExam]([pkExamID]),    [fkPostExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PostExam] REFERENCES [tblExam]([pkExamID]),    [fkAssessmentExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_AssessmentExam] REFERENCES [tblExam]([pkExamID]),    [ReleaseDate] DATETIME,    [ExpirationDate] DATETIME,    [PublicationDate] DATETIME,    [AllowPostTestRetake] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DisplayPreTestScore] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MinimumDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [FullDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [HasStreamableAsset] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [CoverImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CoverImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [EvaluationQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase1LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase2LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ModuleCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ChildActivityCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AssignmentCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsBonusContentRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsStreamableAssetsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DownloadDate] DATETIME,    [IsMobileAppCompatible] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [RequirePassingGradeForEvaluation] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PrerequisiteName] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PrerequisiteDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // The 0 after IsRetired fills DoEngagementTimeBasedCredit. After
            // IsMobileAppCompatible, a 0 fills RequirePassingGradeForEvaluation and two empty
            // strings fill the prerequisite name and description, which leaves MainSystemID in the
            // last slot.
            version24.Add(@"INSERT INTO [tblLearningActivity] SELECT [pkLearningActivityID], [fkLearningActivityTypeID], [ParentID], [Title], [Sequence], 
            [IsRetired], 0, [AvailableCreditSummary], [CreditRequestInstruction], [CustomPostAssignmentSubmissionMessage], [CustomBonusContentMessage],
            [fkBaseExamID], [fkPreExamID], [fkPostExamID], [fkAssessmentExamID], [ReleaseDate], [ExpirationDate], [PublicationDate], 
            [AllowPostTestRetake], [DisplayPreTestScore], [MinimumDownloadMBSize], [FullDownloadMBSize], [HasStreamableAsset], [CoverImageFilePath], [CoverImageDownloadURL], 
            [EvaluationQuestionCount], [Phase1LearningAssetCount], [Phase2LearningAssetCount], [ModuleCount], [ChildActivityCount], [AssignmentCount], 
            [IsBonusContentRequired], [IsStreamableAssetsDownloaded], [DownloadDate], [IsMobileAppCompatible], 0,
            '', '', [MainSystemID] FROM [tblLearningActivityDELETE];");
            // The old activity rows now exist only in the rebuilt table.
            version24.Add(@"DROP TABLE [tblLearningActivityDELETE]");

            version24.Add(@"ALTER TABLE [tblLearningActivityAsset] RENAME to [tblLearningActivityAssetDELETE];");
            version24.Add(@"CREATE TABLE IF NOT EXISTS [tblLearningActivityAsset] (   [pkLearningActivityAssetID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkLearningActivityAssetTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityAssetType_LearningActivityAsset] REFERENCES [tblLearningActivityAssetType]([pkLearningActivityAssetTypeID]),    [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityAsset] REFERENCES [tblLearningActivity]([pkLearningActivityID]),    [fkLearningActivityModuleID] INTEGER CONSTRAINT [FK_LearningActivityModule_LearningActivityAsset] REFERENCES [tblLearningActivityModule]([pkLearningActivityModuleID]),    [fkLearningActivityModuleSectionID] INTEGER CONSTRAINT [FK_LearningActivityModuleSection_LearningActivityModule] REFERENCES [tblLearningActivityModuleSection]([pkLearningActivityModuleSectionID]),    [ParentLearningActivityAssetID] INTEGER,    [AssetName] TEXT NOT NULL ON CONFLICT ROLLBACK,    [AssetPath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [AssetDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IconImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IconImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AssetContent] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Caption] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Duration] REAL,    [IsInPhase1] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsInPhase2] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AllowSkipping] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // ParentLearningActivityAssetID is new and allows NULL. The copy writes NULL in its
            // sixth slot, so every existing asset starts without a parent.
            version24.Add(@"INSERT INTO [tblLearningActivityAsset] SELECT [pkLearningActivityAssetID], [fkLearningActivityAssetTypeID],
            [fkLearningActivityID], [fkLearningActivityModuleID], [fkLearningActivityModuleSectionID], NULL, 
            [AssetName], [AssetPath], [AssetDownloadURL], [IconImageFilePath], [IconImageDownloadURL], [Sequence], [AssetContent], [Caption], [Duration],
            [IsInPhase1], [IsInPhase2], [AllowSkipping], [MainSystemID] FROM [tblLearningActivityAssetDELETE];");
            version24.Add(@"DROP TABLE [tblLearningActivityAssetDELETE]");

            version24.Add(@"ALTER TABLE [tblUserLearningActivity] RENAME to [tblUserLearningActivityDELETE];");
            version24.Add(@"CREATE TABLE IF NOT EXISTS [tblUserLearningActivity] (   [pkUserLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_UserLearningActivity] REFERENCES [tblUser]([pkUserID]),    [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_UserLearningActivity] REFERENCES [tblLearningActivity]([pkLearningActivityID]),    [fkProgramEventID] INTEGER CONSTRAINT [FK_ProgramEvent_UserLearningActivity] REFERENCES [tblProgramEvent]([pkProgramEventID]),    [fkUserLearningActivityStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivityStatus_UserLearningActivity] REFERENCES [tblUserLearningActivityStatus]([pkUserLearningActivityStatusID]),    [ActivityStartTime] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [ActivityCompletionTime] DATETIME,    [IsActivityCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [LearningStartTime] DATETIME,    [LearningCompletionTime] DATETIME,    [IsLearningCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PreExamStartTime] DATETIME,    [PreExamCompletionTime] DATETIME,    [PostExamStartTime] DATETIME,    [PostExamCompletionTime] DATETIME,    [IsAssessmentExamCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAssignmentCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAssignmentRedoRequested] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAssignmentPendingReview] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsBonusContentCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsEvaluationCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ChildActivityCompletionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [HasReadLegalInfo] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasCreditsForManualRequest] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [TimeSpentInSeconds] INTEGER,    [CreditStatus] TEXT NOT NULL ON CONFLICT ROLLBACK,    [ExternalUrl] TEXT NOT NULL ON CONFLICT ROLLBACK,    [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ActivityLastVisitedTime] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER); ");
            // TimeSpentInSeconds is set to 0 for every row, even though the column allows NULL.
            // ExternalUrl is NOT NULL and starts as an empty string.
            version24.Add(@"INSERT INTO [tblUserLearningActivity] SELECT [pkUserLearningActivityID], [fkUserID], [fkLearningActivityID],
            [fkProgramEventID], [fkUserLearningActivityStatusID], [ActivityStartTime], [ActivityCompletionTime], [IsActivityCompleted],
            [LearningStartTime], [LearningCompletionTime], [IsLearningCompleted], [PreExamStartTime], [PreExamCompletionTime],
            [PostExamStartTime], [PostExamCompletionTime], [IsAssessmentExamCompleted], [IsAssignmentCompleted], [IsAssignmentRedoRequested], [IsAssignmentPendingReview], [IsBonusContentCompleted], [IsActivityCompleted], 
            [ChildActivityCompletionCount], [HasReadLegalInfo], [HasCreditsForManualRequest], 0, [CreditStatus],
            '', [DoSync], [IsDownloaded], [ActivityLastVisitedTime], [MainSystemID] FROM [tblUserLearningActivityDELETE];");
            version24.Add(@"DROP TABLE [tblUserLearningActivityDELETE]");

            version24.Add(@"ALTER TABLE [tblLearningActivityAssetViewHistory] RENAME to [tblLearningActivityAssetViewHistoryDELETE];");
            version24.Add(@"CREATE TABLE IF NOT EXISTS [tblLearningActivityAssetViewHistory] (   [pkLearningActivityAssetViewHistoryID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkUserLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivity_LearningActivityAssetViewHistory] REFERENCES [tblUserLearningActivity]([pkUserLearningActivityID]),    [fkLearningActivityAssetID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityAsset_LearningActivityAssetViewHistory] REFERENCES [tblLearningActivityAsset]([pkLearningActivityAssetID]),    [LastViewedTime] DATETIME,    [HasFinished] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ElapsedTimeInSeconds] INTEGER,    [EngagementTimeInSeconds] INTEGER,    [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER); ");
            // EngagementTimeInSeconds gets 0 for existing view records, while ElapsedTimeInSeconds
            // keeps its old value, including NULL.
            version24.Add(@"INSERT INTO [tblLearningActivityAssetViewHistory] SELECT [pkLearningActivityAssetViewHistoryID], [fkUserLearningActivityID], [fkLearningActivityAssetID], 
            [LastViewedTime], [HasFinished], [ElapsedTimeInSeconds], 0, [DoSync], [MainSystemID] FROM [tblLearningActivityAssetViewHistoryDELETE];");
            version24.Add(@"DROP TABLE [tblLearningActivityAssetViewHistoryDELETE]");

            version24.Add(@"ALTER TABLE [tblUserExam] RENAME to [tblUserExamDELETE];");
            version24.Add(@"CREATE TABLE IF NOT EXISTS [tblUserExam] (   [pkUserExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserID_User_UserExam] REFERENCES [tblUser]([pkUserID]),    [fkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ExamID_Exam_UserExam] REFERENCES [tblExam]([pkExamID]),    [fkUserExamStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserExamStatusID_UserExamStatus_UserExam] REFERENCES [tblUserExamStatus]([pkUserExamStatusID]),    [ExamStartTime] DATETIME,    [IsCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsSubmitted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [SubmissionDate] DATETIME,    [IsLearningMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasReadDisclosure] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasReadPrivacyPolicy] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [SecondsSpent] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [TotalQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AnsweredQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [CorrectQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UserExamCreditDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IsCreditAvailableForManualRequest] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [UnsyncedResetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UnsyncedLocalResetDate] DATETIME,    [OriginalScore] REAL,    [HighestScore] REAL,    [LastAccessedUserQuestionID] INTEGER,    [MainSystemID] INTEGER); ");
            // ExamStartTime is new, sits fifth and allows NULL; existing attempts get NULL there.
            // CorrectQuestionCount is now copied from its own column, replacing the -1 that the
            // 2.0 copy wrote.
            version24.Add(@"INSERT INTO [tblUserExam] SELECT [pkUserExamID], [fkUserID], [fkExamID], 
            [fkUserExamStatusID], NULL, [IsCompleted], [IsSubmitted], [SubmissionDate], [IsLearningMode],
            [HasReadDisclosure], [HasReadPrivacyPolicy], [SecondsSpent], [IsDownloaded], [DoSync],
            [TotalQuestionCount], [AnsweredQuestionCount], [CorrectQuestionCount], [UserExamCreditDescription], [IsCreditAvailableForManualRequest],
            [UnsyncedResetCount], [UnsyncedLocalResetDate], [OriginalScore], [HighestScore], [LastAccessedUserQuestionID], [MainSystemID] FROM [tblUserExamDELETE];");
            version24.Add(@"DROP TABLE [tblUserExamDELETE]");
            // The three user-exam indexes are rebuilt after the drop, just as in the 2.0 list.
            version24.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserExam_ExamID] ON [tblUserExam] ([fkExamID]); ");
            version24.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserExam_MainSystemID] ON [tblUserExam] ([MainSystemID]); ");
            version24.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserExam_UserID] ON [tblUserExam] ([fkUserID]); ");
            #endregion

            #region v2.5 Migration Script
            // An empty list for 2.5, kept so that looking it up returns no statements.
            List<string> version25 = new List<string>();

            // DB migration for V2.5 was attached as part of V2.4 release, so no additional migration needed here
            m_upgradeScripts.Add("2.5", version25);
            #endregion

            #region v2.5.1 Migration Script
            List<string> version251 = new List<string>();
            // 2.5.1 rebuilds tblLearningActivity and tblUserLearningActivity.
            m_upgradeScripts.Add("2.5.1", version251);

            version251.Add(@"ALTER TABLE [tblLearningActivity] RENAME to [tblLearningActivityDELETE];");
            // Price is added sixth, after Sequence. BlockAccessUponExpiration and
            // HiddenFromNewUserIfExpired are added just before MainSystemID.
            version251.Add(@"CREATE TABLE IF NOT EXISTS [tblLearningActivity] (   [pkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkLearningActivityTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityType_LearningActivity] REFERENCES [tblLearningActivityType]([pkLearningActivityTypeID]),    [ParentID] INTEGER,    [Title] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Price] REAL NOT NULL ON CONFLICT ROLLBACK,    [IsRetired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DoEngagementTimeBasedCredit] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AvailableCreditSummary] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CreditRequestInstruction] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomPostAssignmentSubmissionMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomBonusContentMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkBaseExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_BaseExam] REFERENCES [tblExam]([pkExamID]),    [fkPreExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PreExam] REFERENCES [tblExam]([pkExamID]),    [fkPostExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PostExam] REFERENCES [tblExam]([pkExamID]),    [fkAssessmentExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_AssessmentExam] REFERENCES [tblExam]([pkExamID]),    [ReleaseDate] DATETIME,    [ExpirationDate] DATETIME,    [PublicationDate] DATETIME,    [AllowPostTestRetake] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DisplayPreTestScore] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MinimumDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [FullDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [HasStreamableAsset] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [CoverImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CoverImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [EvaluationQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase1LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase2LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ModuleCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ChildActivityCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AssignmentCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsBonusContentRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsStreamableAssetsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DownloadDate] DATETIME,    [IsMobileAppCompatible] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [RequirePassingGradeForEvaluation] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PrerequisiteName] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PrerequisiteDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [BlockAccessUponExpiration] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HiddenFromNewUserIfExpired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // The 0 after Sequence sets Price to 0 for every activity. At the end, 0 sets
            // BlockAccessUponExpiration and 1 sets HiddenFromNewUserIfExpired. For example, an
            // activity with Sequence 3 and IsRetired 1 comes out as Sequence 3, Price 0, IsRetired
            // 1, with access not blocked on expiry and hidden from new users once expired.
            version251.Add(@"INSERT INTO [tblLearningActivity] SELECT [pkLearningActivityID], [fkLearningActivityTypeID], [ParentID], [Title], [Sequence], 0, 
            [IsRetired], [DoEngagementTimeBasedCredit], [AvailableCreditSummary], [CreditRequestInstruction], [CustomPostAssignmentSubmissionMessage], [CustomBonusContentMessage],
            [fkBaseExamID], [fkPreExamID], [fkPostExamID], [fkAssessmentExamID], [ReleaseDate], [ExpirationDate], [PublicationDate], 
            [AllowPostTestRetake], [DisplayPreTestScore], [MinimumDownloadMBSize], [FullDownloadMBSize], [HasStreamableAsset], [CoverImageFilePath], [CoverImageDownloadURL], 
            [EvaluationQuestionCount], [Phase1LearningAssetCount], [Phase2LearningAssetCount], [ModuleCount], [ChildActivityCount], [AssignmentCount], 
            [IsBonusContentRequired], [IsStreamableAssetsDownloaded], [DownloadDate], [IsMobileAppCompatible], [RequirePassingGradeForEvaluation],
            [PrerequisiteName], [PrerequisiteDescription], 0, 1, [MainSystemID] FROM [tblLearningActivityDELETE];");
            version251.Add(@"DROP TABLE [tblLearningActivityDELETE]");

            version251.Add(@"ALTER TABLE [tblUserLearningActivity] RENAME to [tblUserLearningActivityDELETE];");
            version251.Add(@"CREATE TABLE IF NOT EXISTS [tblUserLearningActivity] (   [pkUserLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_UserLearningActivity] REFERENCES [tblUser]([pkUserID]),    [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_UserLearningActivity] REFERENCES [tblLearningActivity]([pkLearningActivityID]),    [fkProgramEventID] INTEGER CONSTRAINT [FK_ProgramEvent_UserLearningActivity] REFERENCES [tblProgramEvent]([pkProgramEventID]),    [fkUserLearningActivityStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivityStatus_UserLearningActivity] REFERENCES [tblUserLearningActivityStatus]([pkUserLearningActivityStatusID]),    [ActivityStartTime] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [ActivityCompletionTime] DATETIME,    [IsActivityCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [LearningStartTime] DATETIME,    [LearningCompletionTime] DATETIME,    [IsLearningCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PreExamStartTime] DATETIME,    [PreExamCompletionTime] DATETIME,    [PostExamStartTime] DATETIME,    [PostExamCompletionTime] DATETIME,    [IsAssessmentExamCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAssignmentCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAssignmentRedoRequested] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAssignmentPendingReview] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsBonusContentCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsEvaluationCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ChildActivityCompletionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Progress] REAL NOT NULL ON CONFLICT ROLLBACK,    [HasReadLegalInfo] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasCreditsForManualRequest] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [TimeSpentInSeconds] INTEGER,    [CreditStatus] TEXT NOT NULL ON CONFLICT ROLLBACK,    [ExternalUrl] TEXT NOT NULL ON CONFLICT ROLLBACK,    [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ActivityLastVisitedTime] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER); ");
            // Progress becomes 0 and sits right after ChildActivityCompletionCount.
            // IsEvaluationCompleted is copied from its own column.
            version251.Add(@"INSERT INTO [tblUserLearningActivity] SELECT [pkUserLearningActivityID], [fkUserID], [fkLearningActivityID],
            [fkProgramEventID], [fkUserLearningActivityStatusID], [ActivityStartTime], [ActivityCompletionTime], [IsActivityCompleted],
            [LearningStartTime], [LearningCompletionTime], [IsLearningCompleted], [PreExamStartTime], [PreExamCompletionTime],
            [PostExamStartTime], [PostExamCompletionTime], [IsAssessmentExamCompleted], [IsAssignmentCompleted], [IsAssignmentRedoRequested], [IsAssignmentPendingReview], [IsBonusContentCompleted], [IsEvaluationCompleted], 
            [ChildActivityCompletionCount], 0, [HasReadLegalInfo], [HasCreditsForManualRequest], [TimeSpentInSeconds], [CreditStatus],
            [ExternalUrl], [DoSync], [IsDownloaded], [ActivityLastVisitedTime], [MainSystemID] FROM [tblUserLearningActivityDELETE];");
            // Once the old table is dropped, the copy is the only remaining source of user
            // learning-activity rows.
            version251.Add(@"DROP TABLE [tblUserLearningActivityDELETE]");
            #endregion

            #region v2.6 Migration Script
            // An empty list for 2.6.
            List<string> version26 = new List<string>();

            // DB migration for V2.6 was attached as part of V2.5 release, so no additional migration needed here
            m_upgradeScripts.Add("2.6", version26);
            #endregion

            #region v2.6.1 Migration Script
            List<string> version261 = new List<string>();
            // 2.6.1 rebuilds only tblUserExam, adding ExamResetCount.
            m_upgradeScripts.Add("2.6.1", version261);

            version261.Add(@"ALTER TABLE [tblUserExam] RENAME to [tblUserExamDELETE];");
            version261.Add(@"CREATE TABLE IF NOT EXISTS [tblUserExam] (   [pkUserExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserID_User_UserExam] REFERENCES [tblUser]([pkUserID]),    [fkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ExamID_Exam_UserExam] REFERENCES [tblExam]([pkExamID]),    [fkUserExamStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserExamStatusID_UserExamStatus_UserExam] REFERENCES [tblUserExamStatus]([pkUserExamStatusID]),    [ExamStartTime] DATETIME,    [IsCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsSubmitted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [SubmissionDate] DATETIME,    [IsLearningMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasReadDisclosure] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasReadPrivacyPolicy] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [SecondsSpent] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [TotalQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AnsweredQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [CorrectQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UserExamCreditDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IsCreditAvailableForManualRequest] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ExamResetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UnsyncedResetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UnsyncedLocalResetDate] DATETIME,    [OriginalScore] REAL,    [HighestScore] REAL,    [LastAccessedUserQuestionID] INTEGER,    [MainSystemID] INTEGER); ");
            // The 0 after IsCreditAvailableForManualRequest fills ExamResetCount, so every
            // existing attempt starts at zero. UnsyncedResetCount keeps its old value.
            version261.Add(@"INSERT INTO [tblUserExam] SELECT [pkUserExamID], [fkUserID], [fkExamID], 
            [fkUserExamStatusID], [ExamStartTime], [IsCompleted], [IsSubmitted], [SubmissionDate], [IsLearningMode],
            [HasReadDisclosure], [HasReadPrivacyPolicy], [SecondsSpent], [IsDownloaded], [DoSync],
            [TotalQuestionCount], [AnsweredQuestionCount], [CorrectQuestionCount], [UserExamCreditDescription], [IsCreditAvailableForManualRequest], 0, 
            [UnsyncedResetCount], [UnsyncedLocalResetDate], [OriginalScore], [HighestScore], [LastAccessedUserQuestionID], [MainSystemID] FROM [tblUserExamDELETE];");
            version261.Add(@"DROP TABLE [tblUserExamDELETE]");
            // Recreated after the drop, so the freed index names can be used again on the new
            // table.
            version261.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserExam_ExamID] ON [tblUserExam] ([fkExamID]); ");
            version261.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserExam_MainSystemID] ON [tblUserExam] ([MainSystemID]); ");
            version261.Add(@"CREATE INDEX IF NOT EXISTS [IX_UserExam_UserID] ON [tblUserExam] ([fkUserID]); ");
            #endregion

            #region v2.7 Migration Script
            List<string> version27 = new List<string>();
            // 2.7 rebuilds tblSCORMModule and tblLearningActivity.
            m_upgradeScripts.Add("2.7", version27);

            version27.Add(@"ALTER TABLE [tblSCORMModule] RENAME to [tblSCORMModuleDELETE];");
            // fkLearningActivityAssetID is NOT NULL but has no REFERENCES clause, so SQLite does
            // not check its values against any other table.
            version27.Add(@"CREATE TABLE IF NOT EXISTS [tblSCORMModule] (   [pkSCORMModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkLearningActivityAssetID] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ModuleTitle] TEXT NOT NULL ON CONFLICT ROLLBACK,    [RelativePackageFolderPath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IsThinPackage] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // IsThinPackage is set to 0 for every existing module.
            version27.Add(@"INSERT INTO [tblSCORMModule] SELECT [pkSCORMModuleID], [fkLearningActivityAssetID], [ModuleTitle], 
            [RelativePackageFolderPath], 0, [MainSystemID] FROM [tblSCORMModuleDELETE];");
            version27.Add(@"DROP TABLE [tblSCORMModuleDELETE]");

            version27.Add(@"ALTER TABLE [tblLearningActivity] RENAME to [tblLearningActivityDELETE];");
            version27.Add(@"CREATE TABLE IF NOT EXISTS [tblLearningActivity] (   [pkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkLearningActivityTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityType_LearningActivity] REFERENCES [tblLearningActivityType]([pkLearningActivityTypeID]),    [ParentID] INTEGER,    [Title] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Subtitle] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Price] REAL NOT NULL ON CONFLICT ROLLBACK,    [IsRetired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ActivityPurchaseURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [DoEngagementTimeBasedCredit] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AvailableCreditSummary] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CreditRequestInstruction] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomPostAssignmentSubmissionMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomBonusContentMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkBaseExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_BaseExam] REFERENCES [tblExam]([pkExamID]),    [fkPreExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PreExam] REFERENCES [tblExam]([pkExamID]),    [fkPostExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PostExam] REFERENCES [tblExam]([pkExamID]),    [fkAssessmentExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_AssessmentExam] REFERENCES [tblExam]([pkExamID]),    [ReleaseDate] DATETIME,    [ExpirationDate] DATETIME,    [PublicationDate] DATETIME,    [AllowPostTestRetake] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DisplayPreTestScore] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MinimumDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [FullDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [HasStreamableAsset] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [CoverImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CoverImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [EvaluationQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase1LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase2LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ModuleCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ChildActivityCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AssignmentCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsBonusContentRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsStreamableAssetsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DownloadDate] DATETIME,    [IsMobileAppCompatible] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [RequirePassingGradeForEvaluation] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PrerequisiteName] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PrerequisiteDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [BlockAccessUponExpiration] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HiddenFromNewUserIfExpired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // Two empty strings are added: one right after Title for Subtitle, and one after
            // IsRetired for ActivityPurchaseURL. Every other value is read from the column of the
            // same name in the 2.5.1 layout.
            version27.Add(@"INSERT INTO [tblLearningActivity] SELECT [pkLearningActivityID], [fkLearningActivityTypeID], [ParentID], [Title], '', [Sequence], [Price], [IsRetired],   '', [DoEngagementTimeBasedCredit], [AvailableCreditSummary], [CreditRequestInstruction], [CustomPostAssignmentSubmissionMessage], [CustomBonusContentMessage],   [fkBaseExamID], [fkPreExamID], [fkPostExamID], [fkAssessmentExamID], [ReleaseDate], [ExpirationDate], [PublicationDate], [AllowPostTestRetake], [DisplayPreTestScore],   [MinimumDownloadMBSize], [FullDownloadMBSize], [HasStreamableAsset], [CoverImageFilePath], [CoverImageDownloadURL], [EvaluationQuestionCount], [Phase1LearningAssetCount],   [Phase2LearningAssetCount], [ModuleCount], [ChildActivityCount], [AssignmentCount], [IsBonusContentRequired], [IsStreamableAssetsDownloaded], [DownloadDate],   [IsMobileAppCompatible], [RequirePassingGradeForEvaluation], [PrerequisiteName], [PrerequisiteDescription], [BlockAccessUponExpiration],   [HiddenFromNewUserIfExpired], [MainSystemID] FROM [tblLearningActivityDELETE];");
            version27.Add(@"DROP TABLE [tblLearningActivityDELETE]");
            #endregion

            #region v2.7.1 Migration Script
            List<string> version271 = new List<string>();
            m_upgradeScripts.Add("2.7.1", version271);

            version271.Add(@"ALTER TABLE [tblSCORMModule] RENAME to [tblSCORMModuleDELETE];");
            version271.Add(@"CREATE TABLE IF NOT EXISTS [tblSCORMModule] (   [pkSCORMModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkLearningActivityAssetID] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ModuleTitle] TEXT NOT NULL ON CONFLICT ROLLBACK,    [RelativePackageFolderPath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IsThinPackage] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [RequiresExitButtonFromLMS] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // RequiresExitButtonFromLMS is set to 1 for existing modules, while IsThinPackage is
            // copied from its own column.
            version271.Add(@"INSERT INTO [tblSCORMModule] SELECT [pkSCORMModuleID], [fkLearningActivityAssetID], [ModuleTitle], 
            [RelativePackageFolderPath], [IsThinPackage], 1, [MainSystemID] FROM [tblSCORMModuleDELETE];");
            version271.Add(@"DROP TABLE [tblSCORMModuleDELETE]");
            #endregion

            #region v2.7.2 Migration Script
            List<string> version272 = new List<string>();
            // 2.7.2 rebuilds the live-session table and the session-registration table.
            m_upgradeScripts.Add("2.7.2", version272);

            version272.Add(@"ALTER TABLE [tblLiveLearningActivitySession] RENAME to [tblLiveLearningActivitySessionDELETE];");
            version272.Add(@"CREATE TABLE IF NOT EXISTS [tblLiveLearningActivitySession] (   [pkLiveLearningActivitySessionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkLiveLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LiveLearningActivity_LiveLearningActivitySession] REFERENCES [tblLiveLearningActivity]([pkLiveLearningActivityID]),    [LiveEventLocation] TEXT NOT NULL ON CONFLICT ROLLBACK,    [SessionStartTimeUTC] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [SessionStartTimeOffset] REAL NOT NULL ON CONFLICT ROLLBACK,    [SessionEndTimeUTC] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [SessionEndTimeOffset] REAL NOT NULL ON CONFLICT ROLLBACK,    [TimezoneCode] TEXT NOT NULL ON CONFLICT ROLLBACK,    [LiveEventURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [OnlineMeetingID] TEXT NOT NULL ON CONFLICT ROLLBACK,    [OnlineMeetingCallInNumber] TEXT NOT NULL ON CONFLICT ROLLBACK,    [OnlineMeetingCallInAccessCode] TEXT NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // Both offset columns are REAL NOT NULL and get 0. The five text columns after
            // SessionEndTimeOffset get empty strings: TimezoneCode, LiveEventURL, OnlineMeetingID
            // and the two call-in fields. A session row becomes: key, activity, location, start,
            // 0, end, 0, five empty strings and MainSystemID, which is thirteen values for
            // thirteen columns.
            version272.Add(@"INSERT INTO [tblLiveLearningActivitySession] SELECT [pkLiveLearningActivitySessionID], [fkLiveLearningActivityID], [LiveEventLocation], 
            [SessionStartTimeUTC], 0, [SessionEndTimeUTC], 0, '', '', '', '', '', [MainSystemID] FROM [tblLiveLearningActivitySessionDELETE];");
            version272.Add(@"DROP TABLE [tblLiveLearningActivitySessionDELETE]");

            version272.Add(@"ALTER TABLE [tblUserLiveLearningActivitySessionRegistration] RENAME to [tblUserLiveLearningActivitySessionRegistrationDELETE];");
            version272.Add(@"CREATE TABLE IF NOT EXISTS [tblUserLiveLearningActivitySessionRegistration] (   [pkUserLiveLearningActivitySessionRegistrationID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserID_User_UserLiveLearningActivitySessionRegistration] REFERENCES [tblUser]([pkUserID]),    [fkLiveLearningActivitySessionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LiveLearningActivitySessionID_LiveLearningActivitySession_UserLiveLearningActivitySessionRegistration] REFERENCES [tblLiveLearningActivitySession]([pkLiveLearningActivitySessionID]),    [IsCancelled] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasAttended] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsWaitlisted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsPaid] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [OnlineMeetingLink] TEXT NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // Existing registrations get three 0s, so they are not cancelled, not attended and not
            // waitlisted. They get 1 for IsPaid and an empty OnlineMeetingLink.
            version272.Add(@"INSERT INTO [tblUserLiveLearningActivitySessionRegistration] SELECT [pkUserLiveLearningActivitySessionRegistrationID], [fkUserID], [fkLiveLearningActivitySessionID], 0, 0, 0, 1, '', [MainSystemID] FROM [tblUserLiveLearningActivitySessionRegistrationDELETE];");
            version272.Add(@"DROP TABLE [tblUserLiveLearningActivitySessionRegistrationDELETE]");
            #endregion

            #region v2.7.3 Migration Script
            List<string> version273 = new List<string>();
            // An empty list for 2.7.3.
            m_upgradeScripts.Add("2.7.3", version273);
            #endregion

            #region v2.7.4 Migration Script
            List<string> version274 = new List<string>();
            // 2.7.4 rebuilds four tables: learning activity, evaluation question, user learning
            // activity and user exam.
            m_upgradeScripts.Add("2.7.4", version274);

            version274.Add(@"ALTER TABLE [tblLearningActivity] RENAME to [tblLearningActivityDELETE];");
            version274.Add(@"CREATE TABLE IF NOT EXISTS [tblLearningActivity] (   [pkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkLearningActivityTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityType_LearningActivity] REFERENCES [tblLearningActivityType]([pkLearningActivityTypeID]),    [ParentID] INTEGER,    [Title] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Subtitle] TEXT NOT NULL ON CONFLICT ROLLBACK,    [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Price] REAL NOT NULL ON CONFLICT ROLLBACK,    [IsRetired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ActivityPurchaseURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [DoEngagementTimeBasedCredit] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [AvailableCreditSummary] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CreditRequestInstruction] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomPostAssignmentSubmissionMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomBonusContentMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomCompletionMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CustomRevokedAccessMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkBaseExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_BaseExam] REFERENCES [tblExam]([pkExamID]),    [fkPreExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PreExam] REFERENCES [tblExam]([pkExamID]),    [fkPostExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PostExam] REFERENCES [tblExam]([pkExamID]),    [fkAssessmentExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_AssessmentExam] REFERENCES [tblExam]([pkExamID]),    [ReleaseDate] DATETIME,    [ExpirationDate] DATETIME,    [PublicationDate] DATETIME,    [AllowPostTestRetake] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DisplayPreTestScore] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MinimumDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [FullDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,    [HasStreamableAsset] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [CoverImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK,    [CoverImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK,    [EvaluationQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase1LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Phase2LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ModuleCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [ChildActivityCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AssignmentCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsBonusContentRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsStreamableAssetsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DownloadDate] DATETIME,    [IsMobileAppCompatible] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [RequirePassingGradeForEvaluation] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PrerequisiteName] TEXT NOT NULL ON CONFLICT ROLLBACK,    [PrerequisiteDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [BlockAccessUponExpiration] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HiddenFromNewUserIfExpired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // The two empty strings after CustomBonusContentMessage fill CustomCompletionMessage
            // and CustomRevokedAccessMessage.
            version274.Add(@"INSERT INTO [tblLearningActivity] SELECT [pkLearningActivityID], [fkLearningActivityTypeID], [ParentID] ,[Title], [Subtitle], [Sequence], [Price], [IsRetired], [ActivityPurchaseURL], [DoEngagementTimeBasedCredit], [AvailableCreditSummary], [CreditRequestInstruction], [CustomPostAssignmentSubmissionMessage], [CustomBonusContentMessage], '', '', [fkBaseExamID], [fkPreExamID], [fkPostExamID], [fkAssessmentExamID], [ReleaseDate], [ExpirationDate], [PublicationDate], [AllowPostTestRetake], [DisplayPreTestScore], [MinimumDownloadMBSize], [FullDownloadMBSize], [HasStreamableAsset], [CoverImageFilePath], [CoverImageDownloadURL], [EvaluationQuestionCount], [Phase1LearningAssetCount], [Phase2LearningAssetCount], [ModuleCount], [ChildActivityCount], [AssignmentCount], [IsBonusContentRequired], [IsStreamableAssetsDownloaded], [DownloadDate], [IsMobileAppCompatible], [RequirePassingGradeForEvaluation], [PrerequisiteName], [PrerequisiteDescription], [BlockAccessUponExpiration], [HiddenFromNewUserIfExpired], [MainSystemID] FROM [tblLearningActivityDELETE];");
            version274.Add(@"DROP TABLE [tblLearningActivityDELETE]");

            version274.Add(@"ALTER TABLE [tblEvaluationQuestion] RENAME to [tblEvaluationQuestionDELETE];");
            version274.Add(@"CREATE TABLE IF NOT EXISTS [tblEvaluationQuestion] (   [pkEvaluationQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [QuestionTitle] TEXT NOT NULL ON CONFLICT ROLLBACK,    [fkExamID] INTEGER CONSTRAINT [FK_Exam_EvaluationQuestion] REFERENCES [tblExam]([pkExamID]),    [fkLearningActivityID] INTEGER CONSTRAINT [FK_LearningActivity_EvaluationQuestion] REFERENCES [tblLearningActivity]([pkLearningActivityID]),    [IsRadio] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsCheckbox] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsText] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsInteger] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsDate] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsMatrix] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsInstructionOnly] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); ");
            // The 0 between IsInteger and IsMatrix fills IsDate, so no existing evaluation
            // question is marked as a date question.
            version274.Add(@"INSERT INTO [tblEvaluationQuestion] SELECT [pkEvaluationQuestionID], [QuestionTitle], [fkExamID], [fkLearningActivityID], [IsRadio], [IsCheckbox], [IsText], [IsInteger], 0, [IsMatrix], [IsInstructionOnly], [IsRequired], [Sequence], [MainSystemID] FROM [tblEvaluationQuestionDELETE];");
            version274.Add(@"DROP TABLE [tblEvaluationQuestionDELETE]");

            version274.Add(@"ALTER TABLE [tblUserLearningActivity] RENAME to [tblUserLearningActivityDELETE];");
            version274.Add(@"CREATE TABLE IF NOT EXISTS [tblUserLearningActivity] (   [pkUserLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_UserLearningActivity] REFERENCES [tblUser]([pkUserID]),    [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_UserLearningActivity] REFERENCES [tblLearningActivity]([pkLearningActivityID]),    [fkProgramEventID] INTEGER CONSTRAINT [FK_ProgramEvent_UserLearningActivity] REFERENCES [tblProgramEvent]([pkProgramEventID]),    [fkUserLearningActivityStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivityStatus_UserLearningActivity] REFERENCES [tblUserLearningActivityStatus]([pkUserLearningActivityStatusID]),    [IsAccessRevoked] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ActivityStartTime] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [ActivityCompletionTime] DATETIME,    [IsActivityCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [LearningStartTime] DATETIME,    [LearningCompletionTime] DATETIME,    [IsLearningCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [PreExamStartTime] DATETIME,    [PreExamCompletionTime] DATETIME,    [PostExamStartTime] DATETIME,    [PostExamCompletionTime] DATETIME,    [IsAssessmentExamCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAssignmentCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAssignmentRedoRequested] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsAssignmentPendingReview] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsBonusContentCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsEvaluationCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ChildActivityCompletionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [Progress] REAL NOT NULL ON CONFLICT ROLLBACK,    [HasReadLegalInfo] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasCreditsForManualRequest] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [TimeSpentInSeconds] INTEGER,    [CreditStatus] TEXT NOT NULL ON CONFLICT ROLLBACK,    [ExternalUrl] TEXT NOT NULL ON CONFLICT ROLLBACK,    [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ActivityLastVisitedTime] DATETIME NOT NULL ON CONFLICT ROLLBACK,    [MainSystemID] INTEGER); ");
            // The 0 after fkUserLearningActivityStatusID fills IsAccessRevoked, so existing
            // enrolments start with access not revoked. Progress and the other columns are copied
            // as stored.
            version274.Add(@"INSERT INTO [tblUserLearningActivity] SELECT [pkUserLearningActivityID], [fkUserID], [fkLearningActivityID], [fkProgramEventID], [fkUserLearningActivityStatusID], 0, [ActivityStartTime], [ActivityCompletionTime], [IsActivityCompleted], [LearningStartTime], [LearningCompletionTime], [IsLearningCompleted], [PreExamStartTime], [PreExamCompletionTime], [PostExamStartTime], [PostExamCompletionTime], [IsAssessmentExamCompleted], [IsAssignmentCompleted], [IsAssignmentRedoRequested], [IsAssignmentPendingReview], [IsBonusContentCompleted], [IsEvaluationCompleted], [ChildActivityCompletionCount], [Progress], [HasReadLegalInfo], [HasCreditsForManualRequest], [TimeSpentInSeconds], [CreditStatus], [ExternalUrl], [DoSync], [IsDownloaded], [ActivityLastVisitedTime], [MainSystemID] FROM [tblUserLearningActivityDELETE];");
            version274.Add(@"DROP TABLE [tblUserLearningActivityDELETE]");

            version274.Add(@"ALTER TABLE [tblUserExam] RENAME to [tblUserExamDELETE];");
            version274.Add(@"CREATE TABLE IF NOT EXISTS [tblUserExam] (   [pkUserExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,    [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserID_User_UserExam] REFERENCES [tblUser]([pkUserID]),    [fkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ExamID_Exam_UserExam] REFERENCES [tblExam]([pkExamID]),    [fkUserExamStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserExamStatusID_UserExamStatus_UserExam] REFERENCES [tblUserExamStatus]([pkUserExamStatusID]),    [ExamStartTime] DATETIME,    [IsCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [IsSubmitted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [SubmissionDate] DATETIME,    [IsLearningMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [MaxTimeLimitInMinutes] INTEGER,    [AccessCutoffDateTime] DATETIME,    [HasReadDisclosure] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [HasReadPrivacyPolicy] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [SecondsSpent] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [TotalQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [AnsweredQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [CorrectQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UserExamCreditDescription] TEXT NOT NULL ON CONFLICT ROLLBACK,    [IsCreditAvailableForManualRequest] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,    [ExamResetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UnsyncedResetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,    [UnsyncedLocalResetDate] DATETIME,    [OriginalScore] REAL,    [HighestScore] REAL,    [LastAccessedUserQuestionID] INTEGER,    [MainSystemID] INTEGER); ");
            // The two NULLs after IsLearningMode fill MaxTimeLimitInMinutes and
            // AccessCutoffDateTime. Both columns allow NULL, so existing attempts start with
            // neither value set.
            version274.Add(@"INSERT INTO [tblUserExam] SELECT [pkUserExamID], [fkUserID], [fkExamID], [fkUserExamStatusID], [ExamStartTime], [IsCompleted], [IsSubmitted], [SubmissionDate], [IsLearningMode], NULL, NULL, [HasReadDisclosure], [HasReadPrivacyPolicy], [SecondsSpent], [IsDownloaded], [DoSync], [TotalQuestionCount], [AnsweredQuestionCount], [CorrectQuestionCount], [UserExamCreditDescription], [IsCreditAvailableForManualRequest], [ExamResetCount], [UnsyncedResetCount], [UnsyncedLocalResetDate], [OriginalScore], [HighestScore], [LastAccessedUserQuestionID], [MainSystemID] FROM [tblUserExamDELETE];");
            version274.Add(@"DROP TABLE [tblUserExamDELETE]");
            #endregion

            #region v2.7.5 Migration Script
            List<string> version275 = new List<string>();
            // An empty list for 2.7.5, the last key in this dictionary; no list exists for 2.7.6.
            m_upgradeScripts.Add("2.7.5", version275);
            #endregion
        }

        /// <summary>
        /// Initialize the schema upgrade path.
        /// </summary>
        public void LoadUpgradePath()
        {
            // Each entry links a version to the one after it. Following the chain from 2.0 takes
            // sixteen steps, visits every key in m_upgradeScripts in release order and ends at
            // 2.7.6. Because Add throws on duplicate keys and this method is public, calling it a
            // second time on the same instance throws ArgumentException.
            m_upgradePath.Add("2.0", "2.1");
            m_upgradePath.Add("2.1", "2.2");
            m_upgradePath.Add("2.2", "2.3");
            m_upgradePath.Add("2.3", "2.3.1");
            m_upgradePath.Add("2.3.1", "2.4");
            m_upgradePath.Add("2.4", "2.5");
            m_upgradePath.Add("2.5", "2.5.1");
            m_upgradePath.Add("2.5.1", "2.6");
            m_upgradePath.Add("2.6", "2.6.1");
            m_upgradePath.Add("2.6.1", "2.7");
            m_upgradePath.Add("2.7", "2.7.1");
            m_upgradePath.Add("2.7.1", "2.7.2");
            m_upgradePath.Add("2.7.2", "2.7.3");
            m_upgradePath.Add("2.7.3", "2.7.4");
            m_upgradePath.Add("2.7.4", "2.7.5");
            // 2.7.6 is the target of this last link but is not a key in either dictionary.
            // GetUpgradePath("2.7.6") therefore succeeds only through the AppConfig.Version
            // comparison, and GetUpgradeScript("2.7.6") throws.
            m_upgradePath.Add("2.7.5", "2.7.6");
        }

        /// <summary>
        /// Returns a list of instructions required to upgrade the schema from the version provided.
        /// </summary>
        /// <param name="CurrentVersion"></param>
        /// <returns></returns>
        public List<string> GetUpgradeScript(string CurrentVersion)
        {
            // The lookup uses the exact, case-sensitive string, so "2.7" and "2.7.0" are different
            // keys. A null argument makes ContainsKey throw ArgumentNullException before the
            // custom message is built. The method only matches the string it receives; whether
            // that is the version being left or the one being reached is up to the caller.
            if (m_upgradeScripts.ContainsKey(CurrentVersion))
            {
                // The stored list itself is returned, not a copy. A caller that adds or removes
                // statements changes what later calls on this instance return. An empty list, as
                // for 2.1 or 2.7.5, means there is nothing to execute.
                List<string> result = m_upgradeScripts[CurrentVersion];
                return result;
            }
            else
            {
                // Any version without a statement list, such as 2.7.6 or an unknown string, ends
                // here with a plain Exception whose message names the version.
                throw new Exception("Unable to upgrade from version " + CurrentVersion.ToString());
            }
        }

        /// <summary>
        /// Returns the schema version that follows the version provided.
        /// </summary>
        /// <param name="CurrentVersion"></param>
        /// <returns></returns>
        public string GetUpgradePath(string CurrentVersion)
        {
            // The key check runs first, so a version that has a successor always returns it, even
            // when it equals AppConfig.Version. For example, 2.3 gives 2.3.1, which in turn gives
            // 2.4. A null argument throws ArgumentNullException from ContainsKey.
            if (m_upgradePath.ContainsKey(CurrentVersion))
            {
                var result = m_upgradePath[CurrentVersion];
                return result;
            }
            else
            {
                // Check if device DB version is same as package version
                if (CurrentVersion == AppConfig.Version)
                    return CurrentVersion;

                // Reached only for a version that has no successor and differs from
                // AppConfig.Version under ordinal string equality. For example, 2.7.6 returns
                // itself when AppConfig.Version is exactly "2.7.6" and throws otherwise. So the
                // result equals the input only when the chain has ended at the app's own version.
                throw new Exception("Unable to upgrade from version " + CurrentVersion.ToString());
            }
        }

        /// <summary>
        /// Check if DB is of older version to current application version to determine if migration is necessary
        /// </summary>
        /// <param name="aVersionToCheck"></param>
        /// <returns></returns>
        public bool CheckOlderVersion(string aVersionToCheck)
        {
            // Returns true for exactly the sixteen keys, 2.0 through 2.7.5. It returns false for
            // 2.7.6, for any unknown string, and for the app's own version unless that version is
            // one of those keys. A null argument throws ArgumentNullException from ContainsKey
            // instead of returning false.
            if (m_upgradePath.ContainsKey(aVersionToCheck)) 
                return true;

            return false;
        }
    }
}
