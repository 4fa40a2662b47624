/*
 * Opens the app's single SQLite database and exposes it as one shared connection, built the first
 * time the type is used; its constructor turns on statement tracing and creates every table and
 * index not yet present. Most members take the static Locker before calling the base connection.
 * Execute, Insert and the query members record the statement with a UTC time in a rolling
 * in-memory log of at most 50 entries, which FlushDbOperationLog writes to Logger and then
 * empties. The tracer adds the writes the base class issues on its own. Backups copy the main file
 * after a WAL checkpoint, and RecreateDB deletes the files and builds a fresh instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using SQLite;

using Newtonsoft.Json;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Derives from the sqlite-net connection and hides its Execute, query, find, get, table and
	/// one Insert overload with the new modifier rather than overriding them. The locking and
	/// logging below therefore apply only when a call is made through a reference typed as
	/// Repository; the same call through a SQLiteConnection-typed reference goes straight to the
	/// base member. NewCommand is the one true override, so every command the connection builds,
	/// including those the base class makes internally, uses the nested command type.
	/// </summary>
	public class Repository	: SQLiteConnection
	{
		/// <summary>
		/// Returns whatever _instance holds at the moment of the call; after RecreateDB replaces
		/// it, later reads see the new connection, while a caller that kept an earlier value still
		/// holds the object it already had.
		/// </summary>
		public static Repository Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Shared monitor for every locking member here and for CreateDBBackup. C# locks are
		/// re-entrant, so a thread already inside it can call another locking member, as
		/// CreateDBBackup does when it runs the checkpoint. It is public, so outside code can hold
		/// it around a group of calls. It must stay declared above _instance: static field
		/// initializers run in text order, and the instance's constructor runs Execute, which locks
		/// on this field; if it were still null, the lock statement would throw
		/// ArgumentNullException.
		/// </summary>
		public static object Locker = new object();
		/// <summary>
		/// Built during type initialization, so the database file is opened and its schema created
		/// the first time any static member of Repository is touched. An exception thrown by the
		/// constructor reaches callers wrapped in a TypeInitializationException, and the type then
		/// stays unusable for the rest of the process.
		/// </summary>
		private static Repository _instance = new Repository(ConnectionString.DBPath);
		/// <summary>
		/// Upper bound on the entries the operation log keeps: with 50 entries held, adding a 51st
		/// drops the oldest, so the log never holds more than the 50 most recent operations.
		/// </summary>
		private const int m_dbOperationLogMaxSize = 50;

		/// <summary>
		/// Rolling log of operation text paired with the UTC time it was recorded, with the oldest
		/// entry at index 0. Because it is an instance field, its initializer runs before the base
		/// constructor, so the list exists by the time the constructor body installs the tracer and
		/// creates the schema. The list also serves as its own lock object, separate from Locker.
		/// </summary>
		private List<KeyValuePair<string, DateTime>> m_dbOperationLog = new List<KeyValuePair<string, DateTime>>();
		/// <summary>
		/// Set while Execute or Insert below hands a statement it has already logged to sqlite-net,
		/// so that the tracer set up in the constructor does not log it a second time.
		/// </summary>
		[ThreadStatic]
		private static bool m_isLoggedCall;

		/// <summary>
		/// Private, so instances come only from the static initializer and from RecreateDB. The
		/// false passed to the base constructor is sqlite-net's storeDateTimeAsTicks flag, so
		/// DateTime values are stored as text rather than as tick counts, which matters for any SQL
		/// that compares the DATETIME columns created below. The tracer is installed before
		/// CreateDatabase runs, so tracing is already active for every statement of the schema
		/// step.
		/// </summary>
		private Repository(string DBPath) : base(DBPath, false)
		{
			// sqlite-net 1.11 does not let the members below override its own, so the writes it
			// runs internally (Insert(obj), InsertAll, Update, Delete, transactions) bypass them.
			// Its tracer sees every statement: those writes are logged by their text alone,
			// without the bound values (such as passwords). Queries stay logged by the members
			// below only, as before.
			Tracer = aTrace =>
			{
				// Skips a trace in two cases. The first is when the current thread is inside this
				// class's Execute or Insert, which have already logged the statement together with
				// its arguments. The second is when the text starts with "Executing Query", the
				// prefix of query traces, which the query members below log themselves. Everything
				// else, such as writes and transaction statements the base class issues on its
				// own, passes through.
				if (!m_isLoggedCall && !aTrace.StartsWith("Executing Query"))
				{
					// Keeps only the text before the first newline, so a multi-line statement is
					// logged by its first line: a trace "A\nB" is recorded as "DbLog-A". Text
					// without a newline is kept whole, because Split then returns a single
					// element.
					LogDbOperation("DbLog-" + aTrace.Split('\n')[0]);
				}
			};
			// Without this flag the base connection does not call Tracer at all, and the log would
			// miss every write the base class runs internally.
			Trace = true;

			// Runs on every construction, including the one RecreateDB triggers. Every statement
			// uses IF NOT EXISTS, so on an existing file this step only adds tables or indexes
			// that are missing and leaves existing ones as they are.
			CreateDatabase();
		}

		/// <summary>
		/// Copies the database file to aBackupPath while holding Locker, so no statement issued
		/// through this class's locking members can change the file during the copy. It creates the
		/// target directory if needed, checkpoints the WAL so that committed data sits in the main
		/// file, and then copies the file in 4 KiB chunks. Only the main file is copied, not the
		/// -wal and -shm files beside it, so the checkpoint has to come before the copy.
		/// </summary>
		public void CreateDBBackup(string aBackupPath)
		{
			lock (Locker)
			{
				// The source is the file this connection opened, taken from the base class's
				// DatabasePath.
				FileInfo fiSource = new FileInfo(this.DatabasePath);
				FileInfo fiTarget = new FileInfo(aBackupPath);

				// Directory.Create also creates any missing parent folders, so a nested backup
				// path works the first time it is used.
				if (!fiTarget.Directory.Exists)
				{
					fiTarget.Directory.Create();
				}

				//flush WAL file so that the main db file has the latest data
				this.ExecuteScalar<string>("PRAGMA wal_checkpoint(RESTART)");

				// The stream starts at position 0 and the loop below reads to end of file, so the
				// copy is a byte-for-byte image of the main file as it stands after the
				// checkpoint.
				using (Stream source = fiSource.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) //FileShare.Read may not be sufficient since we are using WAL mode so read/write is allowed
				{
					// FileMode.Create truncates any file already at aBackupPath, so a backup to
					// the same path replaces the earlier one instead of failing.
					using (Stream destination = fiTarget.Open(FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
					{
						// A 4096-byte buffer: the file is streamed, so its size does not change
						// memory use.
						int bufferSize = 1024 * 4;
						byte[] buffer = new byte[bufferSize];
						int readCount = 0;

						// Example: a 10000-byte file gives reads of 4096, 4096 and 1808 bytes,
						// then a read of 0 that ends the loop. An empty file costs one read, which
						// returns 0 and writes nothing.
						do
						{
							readCount = source.Read(buffer, 0, bufferSize);
							// Read may return fewer bytes than the buffer holds, so only readCount
							// bytes are written; writing the whole buffer would append stale bytes
							// left over from the previous chunk.
							if (readCount > 0)
							{
								destination.Write(buffer, 0, readCount);
							}
						}
						while (readCount > 0);
					}
				}
			}
		}

		/// <summary>
		/// Creates the db backup.
		/// </summary>
		/// <returns>The backup file path.</returns>
		public string CreateDBBackup()
		{
			// Builds <database folder>/DbBackup/<UTC time>.db3, with hyphens in place of colons in
			// the time so that it forms a valid file name, and with millisecond precision so that
			// successive backups get distinct names. Two calls within the same millisecond produce
			// the same path, and the second copy then overwrites the first, because the copy opens
			// the target with FileMode.Create.
			string backupFilePath = Path.Combine(Path.GetDirectoryName(this.DatabasePath), "DbBackup", DateTime.UtcNow.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".db3");
			// Hands the copy to the overload above, which also creates the DbBackup folder and
			// runs the WAL checkpoint.
			this.CreateDBBackup(backupFilePath);
			// The path is returned so the caller can find or upload the file just written.
			return backupFilePath;
		}

		/// <summary>
		/// Upgrades the db.
		/// </summary>
		/// <param name="UpgradeScripts">Upgrade scripts.</param>
		public void UpgradeDB(List<string> UpgradeScripts)
		{
			// Runs the scripts one at a time in list order, each through this class's Execute, so
			// each one is locked and logged on its own. Nothing here groups them in a transaction:
			// if one throws, the scripts before it stay applied and the rest do not run. A null
			// list throws from the foreach; an empty list does nothing.
			foreach (string script in UpgradeScripts)
			{
				// Each script is passed with no arguments, so the args part of its log entry is
				// empty.
				this.Execute(script);
			}
		}

		/// <summary>
		/// Deletes the database file together with its -wal and -shm companions, then builds a new
		/// instance on the same path, whose constructor creates the full schema again. All stored
		/// data is gone afterwards. The new object replaces _instance, so Instance returns it from
		/// then on.
		/// </summary>
		public static void RecreateDB()
		{
			List<string> pathsToRemove = new List<string>();
			pathsToRemove.Add(ConnectionString.DBPath);
			pathsToRemove.Add(ConnectionString.DBPath + "-wal");
			pathsToRemove.Add(ConnectionString.DBPath + "-shm");

			foreach (var path in pathsToRemove)
			{
				// Files that are absent, for example a -wal file that SQLite never created, are
				// skipped.
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}

			// Assigned after the deletions, so the new connection opens a path that no longer
			// exists, and SQLite starts it as an empty database that the constructor then fills
			// with the schema.
			_instance = new Repository(ConnectionString.DBPath);
		}

		/// <summary>
		/// Creates each table and index with IF NOT EXISTS, one statement per Execute call, so each
		/// goes through this class's Execute and is logged. There are more statements than the log
		/// holds, so after a fresh start only the last 50 remain in it. Existing tables are never
		/// altered, so adding or changing a column here has no effect on a database created
		/// earlier; that takes a script passed to UpgradeDB. A NULL in a NOT NULL ON CONFLICT
		/// ROLLBACK column fails the statement and rolls back any open transaction, not just the
		/// statement.
		/// </summary>
		private void CreateDatabase()
		{
			// Each AUTOINCREMENT key makes SQLite record the largest id used in its
			// sqlite_sequence table, so the id of a deleted row is never handed out again. PRIMARY
			// KEY ON CONFLICT ROLLBACK applies the same rollback rule to a duplicate id that NOT
			// NULL applies to a missing value.
			Execute(
			@"CREATE TABLE IF NOT EXISTS [tblQuestionSeries] (
   [pkQuestionSeriesID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [QuestionSeriesTitle] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Stem] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [LastModifiedDate] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            // The unique index allows at most one series per MainSystemID. An index cannot carry
            // an ON CONFLICT clause, so a duplicate uses SQLite's default ABORT, which undoes only
            // the failing statement. An insert made with extra "OR REPLACE" instead deletes the
            // row that already has that MainSystemID and stores the new one.
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_QuestionSeries_MainSystemID] ON [tblQuestionSeries] ([MainSystemID]); 
");

            // ParentCategoryID is the only nullable column here and is a plain integer with no
            // REFERENCES clause.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblCategory] (
   [pkCategoryID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [CategoryName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [ParentCategoryID] INTEGER, 
   [ExpandedCategoryName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            // Same unique MainSystemID rule as for question series: one category row per
            // MainSystemID.
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_Category_MainSystemID] ON [tblCategory] ([MainSystemID]); 
");

            // Unlike most catalogue tables, this one has no MainSystemID column and no index
            // besides its key.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblQuestionType] (
   [pkQuestionTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [QuestionTypeName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [HasCorrectAnswer] BOOLEAN NOT NULL ON CONFLICT ROLLBACK); 

");
            // The question type and category links are required, while the series link and its
            // SequenceInQuestionSeries position are nullable, so a question can stand outside any
            // series. PopulationCorrectPct is the only other nullable column.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblQuestion] (
   [pkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [Stem] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [LeadIn] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Commentary] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Reference] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [fkQuestionTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_QuestionTypeID_QuestionType_Question] REFERENCES [tblQuestionType]([pkQuestionTypeID]), 
   [fkCategoryID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_CategoryID_Category_Question] REFERENCES [tblCategory]([pkCategoryID]), 
   [fkQuestionSeriesID] INTEGER CONSTRAINT [FK_QuestionSeries_Question] REFERENCES [tblQuestionSeries]([pkQuestionSeriesID]), 
   [SequenceInQuestionSeries] INTEGER, 
   [FixedAnswerOptionSequence] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [PopulationCorrectPct] FLOAT, 
   [RemediationField1] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [RemediationField2] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [LastModifiedDate] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Question_CategoryID] ON [tblQuestion] ([fkCategoryID]); 
");
            // This is a plain index, so unlike tblQuestionSeries and tblCategory, tblQuestion
            // allows several rows with the same MainSystemID.
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Question_MainSystemID] ON [tblQuestion] ([MainSystemID]); 
");

            // COLLATE NOCASE on AnswerText makes equality and sorting on that column ignore the
            // case of ASCII letters, so a WHERE AnswerText = 'yes' also matches 'YES' unless the
            // query names another collation.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblAnswerOption] (
   [pkAnswerOptionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_QuestionID_Question_AnswerOption] REFERENCES [tblQuestion]([pkQuestionID]), 
   [AnswerText] TEXT NOT NULL ON CONFLICT ROLLBACK COLLATE NOCASE, 
   [DefaultSequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [IsCorrect] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [HasImage] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_AnswerOption_MainSystemID] ON [tblAnswerOption] ([MainSystemID]); 
");
            // Indexes fkQuestionID, which speeds up loading the options that belong to one
            // question.
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_AnswerOption_QuestionID] ON [tblAnswerOption] ([fkQuestionID]); 
");

            //custom local table
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblApplicationState] (
   [pkApplicationStateID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [AppVersion] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DeviceGuid] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [LastDataSyncDateTime] DATETIME NOT NULL ON CONFLICT ROLLBACK,
   [LastDatabaseUploadDateTime] DATETIME); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblProgram] (
   [pkProgramID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [ProgramCode] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ProgramName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [LogoImagePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_Program_MainSystemID] ON [tblProgram] ([MainSystemID]); 
");

            // Each program event points to its program through the required fkProgramID. The
            // indexes below make MainSystemID unique and speed up lookups of all events of one
            // program.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblProgramEvent] (
   [pkProgramEventID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkProgramID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Program_ProgramEvent] REFERENCES [tblProgram]([pkProgramID]), 
   [EventName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [AccessCode] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [EventStartDate] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [EventEndDate] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [BadgeDigitCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [IsRetired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [CoverImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_ProgramEvent_MainSystemID] ON [tblProgramEvent] ([MainSystemID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_ProgramEvent_ProgramID] ON [tblProgramEvent] ([fkProgramID]); 
");

            // PRIMARY KEY is written before NOT NULL here, but the order of column constraints
            // does not change their meaning, so this key behaves like the others.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblMembershipLevel](
   [pkMembershipLevelID] INTEGER PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT NOT NULL ON CONFLICT ROLLBACK, 
   [LevelName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            // fkMembershipLevelID, fkKioskProgramEventID and MainSystemID are nullable, so a user
            // row can exist without a membership level, a kiosk event or a MainSystemID; every
            // other column must be filled.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUser] (
   [pkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [LoginName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Password] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [fkMembershipLevelID] INTEGER CONSTRAINT [FK_MembershipLevel_User] REFERENCES [tblMembershipLevel]([pkMembershipLevelID]), 
   [EmailAddress] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [UserName] TEXT NOT NULL ON CONFLICT ROLLBACK,
   [KioskBadgeID] TEXT NOT NULL ON CONFLICT ROLLBACK,
   [fkKioskProgramEventID] INTEGER CONSTRAINT [FK_ProgramEvent_User] REFERENCES [tblProgramEvent]([pkProgramEventID]), 
   [MainSystemID] INTEGER,
   [LastLoginDate] DATETIME NOT NULL ON CONFLICT ROLLBACK); 

");
            // EmailAddress here and LoginName below are each unique. A second user with a value
            // already present fails with SQLite's default ABORT, or replaces the existing row when
            // inserted with OR REPLACE. Both indexes use the default binary collation, so values
            // that differ only in letter case count as different.
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_EmailAddress] ON [tblUser] ([EmailAddress]); 
");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_LoginName] ON [tblUser] ([LoginName]); 
");
            // A plain index, so several users may share a MainSystemID or have none.
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_User_MainSystemID] ON [tblUser] ([MainSystemID]); 
");

            // fkUserID is nullable, so a log entry can be written without a user.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblAppLog] (
   [pkAppLogID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [LogType] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [fkUserID] INTEGER CONSTRAINT [FK_UserID_User_AppLog] REFERENCES [tblUser]([pkUserID]), 
   [LogDateTime] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [LogDescription] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            // A lookup table of type names only, referenced by tblAssignment.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblAssignmentType] (
   [pkAssignmentTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [AssignmentTypeName] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityType](
   [pkLearningActivityTypeID] INTEGER PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT NOT NULL ON CONFLICT ROLLBACK, 
   [ActivityType] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblExamQuestionGenerationRule] (
   [pkExamQuestionGenerationRuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [RuleName] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            // Exam type names are unique through the index below, so a name identifies at most one
            // type row.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblExamType] (
   [pkExamTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [ExamTypeName] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_ExamType_ExamTypeName] ON [tblExamType] ([ExamTypeName]); 
");

            // The nullable columns here are the three practice-exam rule settings, the time limit,
            // the start and end dates, the required question count and the maximum reset count;
            // every other column, including the price, the passing score and the remaining flags,
            // must be present.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblExam] (
   [pkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [ExamName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [fkExamTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Exam_ExamType_ExamTypeID] REFERENCES [tblExamType]([pkExamTypeID]), 
   [IsExpired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsDeleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [fkExamQuestionGenerationRuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ExamQuestionGenerationRule_Exam] REFERENCES [tblExamQuestionGenerationRule]([pkExamQuestionGenerationRuleID]), 
   [IsPracticeExam] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [CustomQuizName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [PracticeExamGenerationRule_UserDefined] BOOLEAN, 
   [PracticeExamGenerationRule_MaxPracticeCount] INTEGER, 
   [PracticeExamGenerationRule_MaxConcurrentOpen] INTEGER,
   [MaxTimeLimitInMinutes] INTEGER, 
   [Price] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [MinimumPassingScore] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [Disclosure] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [PrivacyPolicy] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Description] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [StartDate] DATETIME, 
   [EndDate] DATETIME, 
   [RandomizeQuestions] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayRemediation] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [AllowReviewPostSubmission] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [AllowResetPostSubmission] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [AllowExamMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [AllowLearningMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DownloadSize] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [ExamPurchaseURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ExamCreditDescription] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [PresentLearnerTool_Comment] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [PresentLearnerTool_Bookmark] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [PresentLearnerTool_Strikethrough] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [PresentLearnerTool_FontResize] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [PresentLearnerTool_NoteTaking] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [RequiredQuestionCount] INTEGER, 
   [TotalQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MaxExamReset] INTEGER, 
   [FailedExamFullReset] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [LastModifiedDate] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Exam_ExamTypeID] ON [tblExam] ([fkExamTypeID]); 
");
            // One exam row per MainSystemID, under the same unique-index rule as question series.
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_Exam_MainSystemID] ON [tblExam] ([MainSystemID]); 
");

            // Four nullable links to tblExam, for the base, pre, post and assessment exams, let an
            // activity point to up to four exams, any of which may be absent. The release,
            // expiration, publication and download dates may be NULL; all counts, sizes and flags
            // are required.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivity] (
   [pkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityType_LearningActivity] REFERENCES [tblLearningActivityType]([pkLearningActivityTypeID]), 
   [ParentID] INTEGER, 
   [Title] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Subtitle] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [Price] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [IsRetired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ActivityPurchaseURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DoEngagementTimeBasedCredit] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [AvailableCreditSummary] TEXT NOT NULL ON CONFLICT ROLLBACK,
   [CreditRequestInstruction] TEXT NOT NULL ON CONFLICT ROLLBACK,
   [CustomPostAssignmentSubmissionMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,
   [CustomBonusContentMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,
   [CustomCompletionMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,
   [CustomRevokedAccessMessage] TEXT NOT NULL ON CONFLICT ROLLBACK,
   [fkBaseExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_BaseExam] REFERENCES [tblExam]([pkExamID]), 
   [fkPreExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PreExam] REFERENCES [tblExam]([pkExamID]), 
   [fkPostExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_PostExam] REFERENCES [tblExam]([pkExamID]), 
   [fkAssessmentExamID] INTEGER CONSTRAINT [FK_Exam_LearningActivity_AssessmentExam] REFERENCES [tblExam]([pkExamID]), 
   [ReleaseDate] DATETIME, 
   [ExpirationDate] DATETIME, 
   [PublicationDate] DATETIME, 
   [AllowPostTestRetake] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayPreTestScore] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MinimumDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [FullDownloadMBSize] REAL NOT NULL ON CONFLICT ROLLBACK,
   [HasStreamableAsset] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [CoverImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [CoverImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [EvaluationQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [Phase1LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [Phase2LearningAssetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [ModuleCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [ChildActivityCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [AssignmentCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [IsBonusContentRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsStreamableAssetsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DownloadDate] DATETIME, 
   [IsMobileAppCompatible] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [RequirePassingGradeForEvaluation] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [PrerequisiteName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [PrerequisiteDescription] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [BlockAccessUponExpiration] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [HiddenFromNewUserIfExpired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityModule] (
   [pkLearningActivityModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityModule] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [Title] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Description] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            // fkLearningActivityModuleID is nullable, so an assignment belongs to an activity and
            // optionally to one of its modules. AvailableDate, DueDate, DaysDueFromStart and
            // NumOfFileToUploaded may also be NULL.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblAssignment] (
   [pkAssignmentID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [AssignmentTitle] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [fkAssignmentTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_AssignmentType_Assignment] REFERENCES [tblAssignmentType]([pkAssignmentTypeID]), 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_Assignment] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkLearningActivityModuleID] INTEGER CONSTRAINT [FK_LearningActivityModule_Assignment] REFERENCES [tblLearningActivityModule]([pkLearningActivityModuleID]), 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [AssignmentInstruction] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [AvailableDate] DATETIME, 
   [DueDate] DATETIME, 
   [DaysDueFromStart] INTEGER, 
   [IsRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsAutoComplete] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsScored] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [NumOfFileToUploaded] INTEGER, 
   [YesMessage] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [NoMessage] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [RequireAcknowledgement] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [AcceptableUploadFileExtensions] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Assignment_AssignmentTypeID] ON [tblAssignment] ([fkAssignmentTypeID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Assignment_LearningActivityID] ON [tblAssignment] ([fkLearningActivityID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Assignment_LearningActivityModuleID] ON [tblAssignment] ([fkLearningActivityModuleID]); 
");

            // PRIMARY KEY has no ON CONFLICT clause here, so a duplicate key uses SQLite's default
            // ABORT and undoes only the failing statement, while a NULL in the NOT NULL columns
            // still rolls back the open transaction.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblAssignmentUploadFriendlyName] (
   [pkAssignmentUploadFriendlyNameID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY AUTOINCREMENT, 
   [fkAssignmentID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Assignment_AssignmentUploadFriendlyName] REFERENCES [tblAssignment]([pkAssignmentID]), 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [FriendlyName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_AssignmentUploadFriendlyName_AssignmentID] ON [tblAssignmentUploadFriendlyName] ([fkAssignmentID]); 
");

            // Audio rows require every text and path column, so a clip without an icon still needs
            // a non-NULL value, such as an empty string, in the icon columns.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblAudio] (
   [pkAudioID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Question_Audio] REFERENCES [tblQuestion]([pkQuestionID]), 
   [Title] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Caption] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [FilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IconImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IconImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ShowInQuestion] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ShowInCommentary] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Audio_QuestionID] ON [tblAudio] ([fkQuestionID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblClientAssignmentFeedback] (
   [pkClientAssignmentFeedbackID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [Feedback] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IsFail] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsPass] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [RequireRedo] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [FeedbackImage] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            // SettingCode and SettingName each get a unique index below, so either one identifies
            // a single setting and neither can repeat. The table has no MainSystemID column.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblClientSetting] (
   [pkClientSettingID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [SettingCode] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [SettingName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [SettingValue] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_SettingCode] ON [tblClientSetting] ([SettingCode]); 
");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_SettingName] ON [tblClientSetting] ([SettingName]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblDocumentType] (
   [pkDocumentTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [DocumentTypeName] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            // fkDocumentTypeID and FileSize are required, while DocumentDuration and MainSystemID
            // may be NULL.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblDocument] (
   [pkDocumentID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkDocumentTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_DocumentType_Document] REFERENCES [tblDocumentType]([pkDocumentTypeID]), 
   [DocumentName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Tag] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [RelativeFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [FileSize] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [DocumentDuration] REAL, 
   [MainSystemID] INTEGER); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Document_DocumentTypeID] ON [tblDocument] ([fkDocumentTypeID]); 
");

            // fkExamID and fkLearningActivityID are both nullable, so the schema lets an
            // evaluation question be tied to an exam, to an activity, or to neither.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblEvaluationQuestion] (
   [pkEvaluationQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [QuestionTitle] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [fkExamID] INTEGER CONSTRAINT [FK_Exam_EvaluationQuestion] REFERENCES [tblExam]([pkExamID]), 
   [fkLearningActivityID] INTEGER CONSTRAINT [FK_LearningActivity_EvaluationQuestion] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [IsRadio] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsCheckbox] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsText] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsInteger] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsDate] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsMatrix] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsInstructionOnly] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsRequired] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_EvaluationQuestion_MainSystemID] ON [tblEvaluationQuestion] ([MainSystemID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblEvalQuestionMatrixItemX] (
   [pkEvalQuestionMatrixItemXID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkEvaluationQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_EvaluationQuestion_EvalQuestionMatrixItemX] REFERENCES [tblEvaluationQuestion]([pkEvaluationQuestionID]), 
   [ItemText] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [AnswerValue] INTEGER, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_EvalQuestionMatrixItemX_MainSystemID] ON [tblEvalQuestionMatrixItemX] ([MainSystemID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblEvalQuestionMatrixItemY] (
   [pkEvalQuestionMatrixItemYID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkEvaluationQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_EvaluationQuestion_EvalQuestionMatrixItemY] REFERENCES [tblEvaluationQuestion]([pkEvaluationQuestionID]), 
   [ItemText] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [DoAllowMultipleSelection] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_EvalQuestionMatrixItemY_MainSystemID] ON [tblEvalQuestionMatrixItemY] ([MainSystemID]); 
");

            // Each matrix cell row names an evaluation question plus one X item and one Y item.
            // The schema declares the three links separately and has no rule that ties the X and Y
            // items to the named question.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblEvalQuestionMatrixItem] (
   [pkEvalQuestionMatrixItemID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkEvaluationQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_EvaluationQuestion_EvalQuestionMatrixItem] REFERENCES [tblEvaluationQuestion]([pkEvaluationQuestionID]), 
   [fkEvalQuestionMatrixItemXID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_EvalQuestionMatrixItemX_EvalQuestionMatrixItem] REFERENCES [tblEvalQuestionMatrixItemX]([pkEvalQuestionMatrixItemXID]), 
   [fkEvalQuestionMatrixItemYID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_EvalQuestionMatrixItemY_EvalQuestionMatrixItem] REFERENCES [tblEvalQuestionMatrixItemY]([pkEvalQuestionMatrixItemYID]), 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_EvalQuestionMatrixItem_MainSystemID] ON [tblEvalQuestionMatrixItem] ([MainSystemID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblEvaluationAnswerOption] (
   [pkEvaluationAnswerOptionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [AnswerOptionText] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [DoRequireUserTextResponse] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [fkEvaluationQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_EvaluationQuestion_EvaluationAnswerOption] REFERENCES [tblEvaluationQuestion]([pkEvaluationQuestionID]), 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_EvaluationAnswerOption_MainSystemID] ON [tblEvaluationAnswerOption] ([MainSystemID]); 
");

            // A response links to at most one answer option and at most one matrix cell, both
            // nullable. UserTextResponse is required, so a response without text must store a
            // non-NULL value, such as an empty string.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblEvaluationResponse] (
   [pkEvaluationResponseID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_EvaluationResponse] REFERENCES [tblUser]([pkUserID]), 
   [fkEvaluationQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_EvaluationQuestion_EvaluationResponse] REFERENCES [tblEvaluationQuestion]([pkEvaluationQuestionID]), 
   [fkEvaluationAnswerOptionID] INTEGER CONSTRAINT [FK_EvaluationAnswerOption_EvaluationResponse] REFERENCES [tblEvaluationAnswerOption]([pkEvaluationAnswerOptionID]), 
   [fkEvalQuestionMatrixItemID] INTEGER CONSTRAINT [FK_EvalQuestionMatrixItem_EvaluationResponse] REFERENCES [tblEvalQuestionMatrixItem]([pkEvalQuestionMatrixItemID]), 
   [UserTextResponse] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [AnsweredDate] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");

            // HasAccess is stored per user and exam pair; the two indexes that follow speed up
            // lookups by user and by exam.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblExamAccess] (
   [pkExamAccessID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserID_Exam_User] REFERENCES [tblUser]([pkUserID]), 
   [fkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ExamID_Exam_ExamAccess] REFERENCES [tblExam]([pkExamID]), 
   [HasAccess] BOOLEAN NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_ExamAccess_UserID] ON [tblExamAccess] ([fkUserID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAccess_ExamID] ON [tblExamAccess] ([fkExamID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblExamCategoryRequiredQuestionCount] (
   [pkExamCategoryRequiredQuestionCountID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Exam_ExamCategoryRequiredQuestionCount] REFERENCES [tblExam]([pkExamID]), 
   [fkCategoryID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Category_ExamCategoryRequiredQuestionCount] REFERENCES [tblCategory]([pkCategoryID]), 
   [NumberOfRequiredQuestion] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblExamQuestion] (
   [pkExamQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Exam_ExamQuestion] REFERENCES [tblExam]([pkExamID]), 
   [fkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Question_ExamQuestion] REFERENCES [tblQuestion]([pkQuestionID]), 
   [IsEnabled] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK);

");

            // Each favourite row carries two separate required flags, one for deletion and one for
            // addition.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblFavoriteLearningActivity] (
   [pkFavoriteLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_FavoriteLearningActivity] REFERENCES [tblUser]([pkUserID]), 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_FavoriteLearningActivity] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [DoSyncForDeletion] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DoSyncForAddition] BOOLEAN NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblImage] (
   [pkImageID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [Caption] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [FilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DownloadURL] TEXT, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Image_MainSystemID] ON [tblImage] ([MainSystemID]); 
");

            // fkLearningActivityTrackID is a nullable plain integer with no REFERENCES clause,
            // unlike the user and activity links beside it.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityAccess] (
   [pkLearningActivityAccessID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_LearningActivityAccess] REFERENCES [tblUser]([pkUserID]), 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityAccess] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkLearningActivityTrackID] INTEGER, 
   [DoShowInMyActivities] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [HasAccess] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DoRequirePurchase] BOOLEAN NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityAssetType] (
   [pkLearningActivityAssetTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [AssetTypeName] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityModuleSection] (
   [pkLearningActivityModuleSectionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityModule_LearningActivityModuleSection] REFERENCES [tblLearningActivityModule]([pkLearningActivityModuleID]), 
   [Title] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Description] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            // fkLearningActivityModuleID and fkLearningActivityModuleSectionID are nullable, so an
            // asset belongs to an activity and optionally to a module and a section within it.
            // Duration may be NULL.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityAsset] (
   [pkLearningActivityAssetID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityAssetTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityAssetType_LearningActivityAsset] REFERENCES [tblLearningActivityAssetType]([pkLearningActivityAssetTypeID]), 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityAsset] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkLearningActivityModuleID] INTEGER CONSTRAINT [FK_LearningActivityModule_LearningActivityAsset] REFERENCES [tblLearningActivityModule]([pkLearningActivityModuleID]), 
   [fkLearningActivityModuleSectionID] INTEGER CONSTRAINT [FK_LearningActivityModuleSection_LearningActivityModule] REFERENCES [tblLearningActivityModuleSection]([pkLearningActivityModuleSectionID]), 
   [ParentLearningActivityAssetID] INTEGER, 
   [AssetName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [AssetPath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [AssetDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IconImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IconImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [AssetContent] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Caption] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Duration] REAL, 
   [IsInPhase1] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsInPhase2] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [AllowSkipping] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserLearningActivityStatus] (
   [pkUserLearningActivityStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [StatusName] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");
            
            // ActivityStartTime and ActivityLastVisitedTime are required; the other start and
            // completion times are nullable, while the completion flags, Progress and
            // ChildActivityCompletionCount must always hold a value.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserLearningActivity] (
   [pkUserLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_UserLearningActivity] REFERENCES [tblUser]([pkUserID]), 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_UserLearningActivity] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkProgramEventID] INTEGER CONSTRAINT [FK_ProgramEvent_UserLearningActivity] REFERENCES [tblProgramEvent]([pkProgramEventID]), 
   [fkUserLearningActivityStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivityStatus_UserLearningActivity] REFERENCES [tblUserLearningActivityStatus]([pkUserLearningActivityStatusID]), 
   [IsAccessRevoked] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ActivityStartTime] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [ActivityCompletionTime] DATETIME, 
   [IsActivityCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [LearningStartTime] DATETIME, 
   [LearningCompletionTime] DATETIME, 
   [IsLearningCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [PreExamStartTime] DATETIME, 
   [PreExamCompletionTime] DATETIME, 
   [PostExamStartTime] DATETIME, 
   [PostExamCompletionTime] DATETIME, 
   [IsAssessmentExamCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsAssignmentCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsAssignmentRedoRequested] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsAssignmentPendingReview] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsBonusContentCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsEvaluationCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ChildActivityCompletionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [Progress] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [HasReadLegalInfo] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [HasCreditsForManualRequest] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [TimeSpentInSeconds] INTEGER, 
   [CreditStatus] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ExternalUrl] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ActivityLastVisitedTime] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityAssetViewHistory] (
   [pkLearningActivityAssetViewHistoryID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivity_LearningActivityAssetViewHistory] REFERENCES [tblUserLearningActivity]([pkUserLearningActivityID]), 
   [fkLearningActivityAssetID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityAsset_LearningActivityAssetViewHistory] REFERENCES [tblLearningActivityAsset]([pkLearningActivityAssetID]), 
   [LastViewedTime] DATETIME, 
   [HasFinished] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ElapsedTimeInSeconds] INTEGER, 
   [EngagementTimeInSeconds] INTEGER, 
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");

            // Both activity links point into tblLearningActivity, one as the bundle parent and one
            // as the content, so each row pairs two activities with a DisplayOrder.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityBundle] (
   [pkLearningActivityBundleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkBundleParentLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_BundleParent_LearningActivityBundleMap] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkBundleContentLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_BundleContent_LearningActivityBundleMap] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityDependency] (
   [pkLearningActivityDependencyID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkTargetLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityDependency_Target] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkRequiredLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityDependency_Required] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [WaitOnAllRequiredLearningActivity] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityFeaturedCatalog] (
   [pkLearningActivityFeaturedCatalogID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityFeaturedCatalog] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_LearningActivityFeaturedCatalog] REFERENCES [tblUser]([pkUserID]), 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityInformation] (
   [pkLearningActivityInformationID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityInformation] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [SectionTitle] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [SectionDescription] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityPrerequisite] (
   [pkLearningActivityPrerequisiteID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkTargetLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_Target_LearningActivityPrerequisite] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkPrerequisiteLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_Prerequisite_LearningActivityPrerequisite] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [WaitOnAllPrerequisites] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            
            // These two indexes speed up lookups from either side of a prerequisite pair, by
            // prerequisite and by target.
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_LearningActivityPrerequisite_PrerequisiteLearningActivityID] ON [tblLearningActivityPrerequisite] ([fkPrerequisiteLearningActivityID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_LearningActivityPrerequisite_TargetLearningActivityID] ON [tblLearningActivityPrerequisite] ([fkTargetLearningActivityID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityPrice] (
   [pkLearningActivityPriceID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityPrice] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkMembershipLevelID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_MembershipLevel_LearningActivityPrice] REFERENCES [tblMembershipLevel]([pkMembershipLevelID]), 
   [Price] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityProperty] (
   [pkLearningActivityPropertyID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [PropertyName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityPropertyValue] (
   [pkLearningActivityPropertyValueID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityPropertyValue] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkLearningActivityPropertyID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityProperty_LearningActivityPropertyValue] REFERENCES [tblLearningActivityProperty]([pkLearningActivityPropertyID]), 
   [PropertyValue] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityRecommendation] (
   [pkLearningActivityRecommendationID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_LearningActivityRecommendation] REFERENCES [tblUser]([pkUserID]), 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityRecommendation] REFERENCES [tblLearningActivity]([pkLearningActivityID])); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblSearchCriteria] (
   [pkSearchCriteriaID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [CriteriaName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [CurrentUserCourseCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblSearchCriteriaOption] (
   [pkSearchCriteriaOptionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkSearchCriteriaID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_SearchCriteria_SearchCriteriaOption] REFERENCES [tblSearchCriteria]([pkSearchCriteriaID]), 
   [OptionName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [CurrentUserCourseCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivitySearchTag] (
   [pkLearningActivitySearchTagID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivitySearchTag] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkSearchCriteriaOptionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_SearchCriteriaOption_LearningActivitySearchTag] REFERENCES [tblSearchCriteriaOption]([pkSearchCriteriaOptionID]), 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityTimeBasedPrerequisiteRule] (
   [pkLearningActivityTimeBasedPrerequisiteRuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkTargetLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_Target_LearningActivityTimeBasedPrerequisiteRule] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [WaitOnAllPrerequisites] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [TotalEngagementTimeRequiredInMinutes] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityTimeBasedPrerequisite] (
   [pkLearningActivityTimeBasedPrerequisiteID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityTimeBasedPrerequisiteRuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityTimeBasedPrerequisiteRule_LearningActivityTimeBasedPrerequisite] REFERENCES [tblLearningActivityTimeBasedPrerequisiteRule]([pkLearningActivityTimeBasedPrerequisiteRuleID]), 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityTimeBasedPrerequisite] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityTrack] (
   [pkLearningActivityTrackID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [TrackName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IsPublished] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLearningActivityTrackMap] (
   [pkLearningActivityTrackMapID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LearningActivityTrackMap] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkLearningActivityTrackID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityTrack_LearningActivityTrackMap] REFERENCES [tblLearningActivityTrack]([pkLearningActivityTrackID]), 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLiveLearningActivity] (
   [pkLiveLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_LiveLearningActivity] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [RegistrationURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            // Start and end times are stored as required DATETIME values, each with its own
            // required REAL offset column and a required TimezoneCode.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblLiveLearningActivitySession] (
   [pkLiveLearningActivitySessionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLiveLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LiveLearningActivity_LiveLearningActivitySession] REFERENCES [tblLiveLearningActivity]([pkLiveLearningActivityID]), 
   [LiveEventLocation] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [SessionStartTimeUTC] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [SessionStartTimeOffset] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [SessionEndTimeUTC] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [SessionEndTimeOffset] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [TimezoneCode] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [LiveEventURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [OnlineMeetingID] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [OnlineMeetingCallInNumber] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [OnlineMeetingCallInAccessCode] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblMobileAppMessage] (
   [pkMobileAppMessageID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [Message] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ExpiryDate] DATETIME, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblProgramEventLearningActivity] (
   [pkProgramEventLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkProgramEventID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ProgramEvent_ProgramEventLearningActivity] REFERENCES [tblProgramEvent]([pkProgramEventID]), 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_ProgramEventLearningActivity] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_ProgramEventLearningActivity_LearningActivityID] ON [tblProgramEventLearningActivity] ([fkLearningActivityID]); 
");
            // MainSystemID is unique here, while the two links get plain indexes, so an event can
            // have many activities and an activity many events.
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_ProgramEventLearningActivity_MainSystemID] ON [tblProgramEventLearningActivity] ([MainSystemID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_ProgramEventLearningActivity_ProgramEventID] ON [tblProgramEventLearningActivity] ([fkProgramEventID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblQuestionImage] (
   [pkQuestionImageID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Question_QuestionImage] REFERENCES [tblQuestion]([pkQuestionID]), 
   [fkImageID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Image_QuestionImage] REFERENCES [tblImage]([pkImageID]), 
   [Title] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ShowInQuestion] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ShowInCommentary] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblQuestionSeriesDocument] (
   [pkQuestionSeriesDocumentID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkQuestionSeriesID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_QuestionSeriesDocument_QuestionSeries] REFERENCES [tblQuestionSeries]([pkQuestionSeriesID]), 
   [Title] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [DocumentPath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DocumentDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [CoverPath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [CoverDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IsImage] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsVideo] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsAudio] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [Duration] REAL, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_QuestionSeriesDocument_MainSystemID] ON [tblQuestionSeriesDocument] ([MainSystemID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblSCORMInteractionType] (
   [pkSCORMInteractionTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,
   [InteractionType] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblSCORMItemType] (
   [pkSCORMItemTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,
   [ItemType] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblSCORMModule] (
   [pkSCORMModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityAssetID] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [ModuleTitle] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [RelativePackageFolderPath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IsThinPackage] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [RequiresExitButtonFromLMS] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblSCORMTimeLimitAction] (
   [pkSCORMTimeLimitActionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,
   [ActionName] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            // fkParentItemID is a nullable plain integer; MasteryScore, MaxTimeAllowedInSeconds
            // and the time-limit action link may also be NULL.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblSCORMItem] (
   [pkSCORMItemID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkSCORMItemTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_SCORMItemType_SCORMItem] REFERENCES [tblSCORMItemType]([pkSCORMItemTypeID]), 
   [fkSCORMModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_SCORMModule_SCORMItem] REFERENCES [tblSCORMModule]([pkSCORMModuleID]), 
   [fkParentItemID] INTEGER, 
   [ItemIdentifier] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ItemTitle] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DisplayOrder] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [RelativeFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MasteryScore] REAL, 
   [MaxTimeAllowedInSeconds] REAL, 
   [fkSCORMTimeLimitActionID] INTEGER CONSTRAINT [FK_SCORMTimeLimitAction_SCORMItem] REFERENCES [tblSCORMTimeLimitAction]([pkSCORMTimeLimitActionID]), 
   [PrerequisiteFormula] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IsVisible] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK);

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblSCORMLessonStatus] (
   [pkSCORMLessonStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,
   [StatusName] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            // Both links point into tblExam, one for the shadowed exam and one for the shadowing
            // exam, so each row pairs two exams.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblShadowExam] (
   [pkShadowExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkShadowedExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Exam_ShadowedExamID_ShadowExam] REFERENCES [tblExam]([pkExamID]), 
   [fkShadowingExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Exam_ShadowingExamID_ShadowExam] REFERENCES [tblExam]([pkExamID]), 
   [LastModifiedDate] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblTimedReleaseScheduleType] (
   [pkTimedReleaseScheduleTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [ScheduleTypeName] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");

            // fkLearningActivityTrackID and fkLearningActivityID are both nullable, so the schema
            // lets a schedule hang off a track, an activity or neither.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblTimedReleaseSchedule] (
   [pkTimedReleaseScheduleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkTimedReleaseScheduleTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_TimeReleaseScheduleType_TimeReleaseSchedule] REFERENCES [tblTimedReleaseScheduleType]([pkTimedReleaseScheduleTypeID]), 
   [fkLearningActivityTrackID] INTEGER CONSTRAINT [FK_LearningActivityTrack_TimedReleaseSchedule] REFERENCES [tblLearningActivityTrack]([pkLearningActivityTrackID]), 
   [fkLearningActivityID] INTEGER CONSTRAINT [FK_LearningActivity_TimeReleaseSchedule] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [ScheduleName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            // AvailabilityDate, the triggering activity and OffsetInDays are all nullable, so the
            // schema accepts an item with a fixed date, with a trigger and offset, or with both.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblTimedReleaseItem] (
   [pkTimedReleaseItemID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkTimedReleaseScheduleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_TimedReleaseSchedule_TimedReleaseItem] REFERENCES [tblTimedReleaseSchedule]([pkTimedReleaseScheduleID]), 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_TimeReleaseItem] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [AvailabilityDate] DATETIME, 
   [fkTriggeringLearningActivityID] INTEGER CONSTRAINT [FK_TriggeringLearningActivity_TimeReleaseItem] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [OffsetInDays] INTEGER, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            // TutorialCode is unique through the index below, so each code names at most one
            // tutorial row and can serve as a lookup key.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblTutorial] (
   [pkTutorialID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [TutorialCode] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [Description] TEXT NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE UNIQUE INDEX IF NOT EXISTS [IX_TutorialCode] ON [tblTutorial] ([TutorialCode]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserExamStatus] (
   [pkUserExamStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [StatusName] TEXT NOT NULL ON CONFLICT ROLLBACK);

");

            // The counters SecondsSpent, ExamResetCount, UnsyncedResetCount and the three question
            // counts are required integers, so a new row needs explicit starting values for each.
            // The scores, the start time, the cutoff and MainSystemID may be NULL.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserExam] (
   [pkUserExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserID_User_UserExam] REFERENCES [tblUser]([pkUserID]), 
   [fkExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_ExamID_Exam_UserExam] REFERENCES [tblExam]([pkExamID]), 
   [fkUserExamStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserExamStatusID_UserExamStatus_UserExam] REFERENCES [tblUserExamStatus]([pkUserExamStatusID]), 
   [ExamStartTime] DATETIME, 
   [IsCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsSubmitted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [SubmissionDate] DATETIME, 
   [IsLearningMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MaxTimeLimitInMinutes] INTEGER, 
   [AccessCutoffDateTime] DATETIME,
   [HasReadDisclosure] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [HasReadPrivacyPolicy] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [SecondsSpent] INTEGER NOT NULL ON CONFLICT ROLLBACK,
   [IsDownloaded] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [TotalQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [AnsweredQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [CorrectQuestionCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [UserExamCreditDescription] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IsCreditAvailableForManualRequest] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ExamResetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [UnsyncedResetCount] INTEGER NOT NULL ON CONFLICT ROLLBACK,
   [UnsyncedLocalResetDate] DATETIME,
   [OriginalScore] REAL,
   [HighestScore] REAL,
   [LastAccessedUserQuestionID] INTEGER,
   [MainSystemID] INTEGER); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserExam_ExamID] ON [tblUserExam] ([fkExamID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserExam_MainSystemID] ON [tblUserExam] ([MainSystemID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserExam_UserID] ON [tblUserExam] ([fkUserID]); 
");

            // AnsweredDateTime, AvailableStartDate, ServerLastModifiedDate, AnswerResetDate and
            // MainSystemID are nullable, while HasAnswered, HasAnsweredCorrectly and the sync flag
            // are required.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserQuestion] (
   [pkUserQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_QuestionID_Question_UserQuestion] REFERENCES [tblQuestion]([pkQuestionID]), 
   [fkUserExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserExamID_UserExam_UserQuestion] REFERENCES [tblUserExam]([pkUserExamID]), 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [AnsweredDateTime] DATETIME, 
   [HasAnswered] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [HasAnsweredCorrectly] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [SecondsSpent] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsBookmarked] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [UserNotes] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [AvailableStartDate] DATETIME, 
   [ServerLastModifiedDate] DATETIME, 
   [AnswerResetDate] DATETIME, 
   [MainSystemID] INTEGER); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserQuestion_MainSystemID] ON [tblUserQuestion] ([MainSystemID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserQuestion_QuestionID] ON [tblUserQuestion] ([fkQuestionID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserQuestion_UserExamID] ON [tblUserQuestion] ([fkUserExamID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserAnswerOption] (
   [pkUserAnswerOptionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserID_UserAnswerOption_UserQuestion] REFERENCES [tblUserQuestion]([pkUserQuestionID]), 
   [fkAnswerOptionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_AnswerOptionID_UserAnswerOption_AnswerOption] REFERENCES [tblAnswerOption]([pkAnswerOptionID]), 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [IsSelected] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAnswerOption_AnswerOptionID] ON [tblUserAnswerOption] ([fkUserQuestionID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAnswerOption_MainSystemID] ON [tblUserAnswerOption] ([MainSystemID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAnswerOption_UserQuestionID] ON [tblUserAnswerOption] ([fkUserQuestionID]); 
");

            // MainSystemID is required here, unlike tblUserExam and tblUserQuestion.
            // DeletedUserAssignmentDocumentMainSystemIDs is a required text column, so a row with
            // nothing to list still needs a non-NULL value, such as an empty string.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserAssignment] (
   [pkUserAssignmentID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivity_UserAssignment] REFERENCES [tblUserLearningActivity]([pkUserLearningActivityID]), 
   [fkAssignmentID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Assignment_UserAssignment] REFERENCES [tblAssignment]([pkAssignmentID]), 
   [fkClientAssignmentFeedbackID] INTEGER CONSTRAINT [FK_ClientAssignmentFeedback_UserAssignment] REFERENCES [tblClientAssignmentFeedback]([pkClientAssignmentFeedbackID]), 
   [SubmissionDate] DATETIME, 
   [PassedDate] DATETIME, 
   [FailedDate] DATETIME, 
   [Score] REAL, 
   [NotesByUser] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [NotesForUser] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [HasAcknowledged] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [fkFeedbackDocumentID] INTEGER CONSTRAINT [FK_Document_UserAssignment] REFERENCES [tblDocument]([pkDocumentID]), 
   [FeedbackViewedDate] DATETIME, 
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DeletedUserAssignmentDocumentMainSystemIDs] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAssignment_AssignmentID] ON [tblUserAssignment] ([fkAssignmentID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAssignment_ClientAssignmentFeedbackID] ON [tblUserAssignment] ([fkClientAssignmentFeedbackID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAssignment_FeedbackDocumentID] ON [tblUserAssignment] ([fkFeedbackDocumentID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAssignment_UserLearningActivityID] ON [tblUserAssignment] ([fkUserLearningActivityID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserAssignmentDocument] (
   [pkUserAssignmentDocumentID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserAssignmentID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserAssignment_UserAssignmentDocument] REFERENCES [tblUserAssignment]([pkUserAssignmentID]), 
   [fkDocumentID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Document_UserAssignmentDocument] REFERENCES [tblDocument]([pkDocumentID]), 
   [fkFriendlyNameID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_AssignmentUploadFriendlyName_UserAssignmentDocument] REFERENCES [tblAssignmentUploadFriendlyName]([pkAssignmentUploadFriendlyNameID]), 
   [Sequence] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAssignmentDocument_DocumentID] ON [tblUserAssignmentDocument] ([fkDocumentID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAssignmentDocument_FriendlyNameID] ON [tblUserAssignmentDocument] ([fkFriendlyNameID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserAssignmentDocument_UserAssignmentID] ON [tblUserAssignmentDocument] ([fkUserAssignmentID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserExamQuiz] (
   [pkUserExamQuizID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [QuizName] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [fkUserExamID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserExam_UserExamQuiz] REFERENCES [tblUserExam]([pkUserExamID]), 
   [IsLearningMode] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [CreationDate] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [CompletionDate] DATETIME, 
   [Score] REAL, 
   [MaxTimeLimitInMinutes] INTEGER, 
   [AccessCutoffDateTime] DATETIME,
   [IsTimedOut] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [StartTime] DATETIME,
   [ServerLastModifiedDate] DATETIME,
   [IsDeleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK,
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");
            
            // As in tblAssignmentUploadFriendlyName, the key has no ON CONFLICT clause, so a
            // duplicate id uses SQLite's default ABORT.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserExamQuizQuestion] (
   [pkUserExamQuizQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY AUTOINCREMENT, 
   [fkUserExamQuizID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserExamQuiz_UserExamQuizQuestion] REFERENCES [tblUserExamQuiz]([pkUserExamQuizID]), 
   [fkUserQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserQuestion_UserExamQuizQuestion] REFERENCES [tblUserQuestion]([pkUserQuestionID]), 
   [MainSystemID] INTEGER); 

");

            // This table has no MainSystemID column; SequenceInFeatureList is the only nullable
            // column.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserLearningActivityCatalog] (
   [pkUserLearningActivityCatalogID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivity_UserLearningActivityCatalog] REFERENCES [tblLearningActivity]([pkLearningActivityID]), 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_UserLearningActivityCatalog] REFERENCES [tblUser]([pkUserID]), 
   [CreditLabel] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IsRecommended] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsFavorite] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsFeatured] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [SequenceInFeatureList] INTEGER, 
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK);

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserLearningActivityModule] (
   [pkUserLearningActivityModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivity_UserLearningActivityModule] REFERENCES [tblUserLearningActivity]([pkUserLearningActivityID]), 
   [fkLearningActivityModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityModule_UserLearningActivityModule] REFERENCES [tblLearningActivityModule]([pkLearningActivityModuleID]), 
   [StartTime] DATETIME, 
   [IsStarted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [CompletionTime] DATETIME, 
   [IsCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserLearningActivityModuleSection] (
   [pkUserLearningActivityModuleSectionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserLearningActivityModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivityModule_UserLearningActivityModuleSection] REFERENCES [tblUserLearningActivityModule]([pkUserLearningActivityModuleID]), 
   [fkLearningActivityModuleSectionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LearningActivityModuleSection_UserLearningActivityModuleSection] REFERENCES [tblLearningActivityModuleSection]([pkLearningActivityModuleSectionID]), 
   [StartTime] DATETIME, 
   [IsStarted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [CompletionTime] DATETIME, 
   [IsCompleted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserLiveLearningActivitySessionRegistration] (
   [pkUserLiveLearningActivitySessionRegistrationID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserID_User_UserLiveLearningActivitySessionRegistration] REFERENCES [tblUser]([pkUserID]), 
   [fkLiveLearningActivitySessionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_LiveLearningActivitySessionID_LiveLearningActivitySession_UserLiveLearningActivitySessionRegistration] REFERENCES [tblLiveLearningActivitySession]([pkLiveLearningActivitySessionID]), 
   [IsCancelled] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [HasAttended] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsWaitlisted] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [IsPaid] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [OnlineMeetingLink] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserMobileAppMessage] (
   [pkUserMobileAppMessageID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkMobileAppMessageID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_MobileAppMessage_UserMobileAppMessage] REFERENCES [tblMobileAppMessage]([pkMobileAppMessageID]), 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_UserMobileAppMessage] REFERENCES [tblUser]([pkUserID]), 
   [ViewedDate] DATETIME NOT NULL ON CONFLICT ROLLBACK); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserSCORMModule] (
   [pkUserSCORMModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkSCORMModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_SCORMModule_UserSCORMModule] REFERENCES [tblSCORMModule]([pkSCORMModuleID]), 
   [ScoreRaw] REAL, 
   [ScoreMin] REAL, 
   [ScoreMax] REAL, 
   [StartDate] DATETIME, 
   [CompletionDate] DATETIME, 
   [fkUserLearningActivityID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserLearningActivity_UserSCORMModule] REFERENCES [tblUserLearningActivity]([pkUserLearningActivityID]), 
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserSCORMItem] (
   [pkUserSCORMItemID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserSCORMModuleID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserSCORMModule_UserSCORMItem] REFERENCES [tblUserSCORMModule]([pkUserSCORMModuleID]), 
   [fkSCORMItemID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_SCORMItem_UserSCORMItem] REFERENCES [tblSCORMItem]([pkSCORMItemID]), 
   [fkSCORMLessonStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_SCORMLessonStatus_UserSCORMItem] REFERENCES [tblSCORMLessonStatus]([pkSCORMLessonStatusID]), 
   [LessonLocationData] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [EntryMode] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ScoreRaw] REAL, 
   [ScoreMin] REAL, 
   [ScoreMax] REAL, 
   [TotalTimeSpentInSeconds] REAL NOT NULL ON CONFLICT ROLLBACK, 
   [SuspendData] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [LaunchData] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Comments] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IsAccessible] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [DoSync] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserSCORMItemInteraction] (
   [pkUserSCORMItemInteractionID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserSCORMItemID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserSCORMItem_UserSCORMItemInteraction] REFERENCES [tblUserSCORMItem]([pkUserSCORMItemID]), 
   [InteractionIdentifier] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [InteractionIndex] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [CompletedDate] DATETIME NOT NULL ON CONFLICT ROLLBACK, 
   [fkSCORMInteractionTypeID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_SCORMInteractionType_UserSCORMItemInteraction] REFERENCES [tblSCORMInteractionType]([pkSCORMInteractionTypeID]), 
   [ResponsePattern] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Weighting] REAL, 
   [StudentResponse] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Result] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [LatencyInSeconds] REAL, 
   [MainSystemID] INTEGER); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserSCORMItemInteractionObjective] (
   [pkUserSCORMItemInteractionObjectiveID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserSCORMItemInteractionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserSCORMItemInteraction_UserSCORMItemInteractionObjective] REFERENCES [tblUserSCORMItemInteraction]([pkUserSCORMItemInteractionID]), 
   [ObjectiveIdentifier] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [InteractionObjectiveIndex] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER); 

");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserSCORMItemObjective] (
   [pkUserSCORMItemObjectiveID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserSCORMItemID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_UserSCORMItem_UserSCORMItemObjective] REFERENCES [tblUserSCORMItem]([pkUserSCORMItemID]), 
   [ObjectiveIdentifier] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ObjectiveIndex] INTEGER NOT NULL ON CONFLICT ROLLBACK, 
   [ScoreRaw] REAL, 
   [ScoreMin] REAL, 
   [ScoreMax] REAL, 
   [fkSCORMLessonStatusID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_SCORMLessonStatus_UserSCORMItemObjective] REFERENCES [tblSCORMLessonStatus]([pkSCORMLessonStatusID]), 
   [MainSystemID] INTEGER); 

");

            // Each row records one user and tutorial pair, with the two indexes below speeding up
            // lookups from either side.
            Execute(
@"CREATE TABLE IF NOT EXISTS [tblUserTutorial] (
   [pkUserTutorialID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkUserID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_User_UserTutorial] REFERENCES [tblUser]([pkUserID]), 
   [fkTutorialID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Tutorial_UserTutorial] REFERENCES [tblTutorial]([pkTutorialID]));

");
            
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_TutorialID] ON [tblUserTutorial] ([fkTutorialID]); 
");
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_UserID] ON [tblUserTutorial] ([fkUserID]); 
");

            Execute(
@"CREATE TABLE IF NOT EXISTS [tblVideo] (
   [pkVideoID] INTEGER NOT NULL ON CONFLICT ROLLBACK PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT, 
   [fkQuestionID] INTEGER NOT NULL ON CONFLICT ROLLBACK CONSTRAINT [FK_Question_Video] REFERENCES [tblQuestion]([pkQuestionID]), 
   [Title] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [Caption] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [FilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [DownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IconImageFilePath] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [IconImageDownloadURL] TEXT NOT NULL ON CONFLICT ROLLBACK, 
   [ShowInQuestion] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [ShowInCommentary] BOOLEAN NOT NULL ON CONFLICT ROLLBACK, 
   [MainSystemID] INTEGER NOT NULL ON CONFLICT ROLLBACK); 

");
            // Last statement of the schema. A table or index added after it is created on the next
            // construction, for new and existing files alike, because of IF NOT EXISTS.
            Execute(
@"CREATE INDEX IF NOT EXISTS [IX_Video_QuestionID] ON [tblVideo] ([fkQuestionID]); 
");
		}

		/// <summary>
		/// Appends one entry and trims the list back to 50. Locking on the list itself, not on
		/// Locker, keeps the list consistent between the tracer, the members below and
		/// FlushDbOperationLog, which may run on different threads.
		/// </summary>
		private void LogDbOperation(string aDBOperation)
		{
			lock (m_dbOperationLog)
			{
				// The time is taken in UTC when the entry is recorded. For Execute, Insert and the
				// query members this is just before the statement runs.
				m_dbOperationLog.Add(new KeyValuePair<string, DateTime>(aDBOperation, DateTime.UtcNow));
				// The list is trimmed on every add and only grows here, so it holds at most 50
				// entries before an add, and the excess computed below is always 1.
				if (m_dbOperationLog.Count() > m_dbOperationLogMaxSize)
				{
					int excessLogCount = m_dbOperationLog.Count() - m_dbOperationLogMaxSize;
					// Removes from the front, where the oldest entries sit.
					m_dbOperationLog.RemoveRange(0, excessLogCount);
				}
			}
        }

		/// <summary>
		/// Writes every held entry to Logger.Debug, oldest first, then empties the list, so each
		/// entry is written at most once. Holding the list lock for the whole loop stops new
		/// entries from being added mid-loop, which would make the foreach throw because the list
		/// changed.
		/// </summary>
		public void FlushDbOperationLog()
		{
			lock (m_dbOperationLog)
			{
				if (m_dbOperationLog.Count > 0)
				{
					foreach (var item in m_dbOperationLog)
					{
						// Each line shows the stored UTC time in year.month.day -
						// hours:minutes:seconds.milliseconds form, followed by the operation text.
						Logger.Debug(string.Format("[{0:yyyy.M.d - HH:mm:ss.fff}] - {1}", item.Value, item.Key));
					}

					// Runs only after the loop has finished; an empty log skips both steps.
					m_dbOperationLog.Clear();
				}
			}	
		}

		/// <summary>
		/// Takes Locker, records the statement with its arguments, then runs it through the base
		/// class with this thread's m_isLoggedCall flag set, so the tracer does not log it again.
		/// Returns the base Execute result, the number of rows the statement changed.
		/// </summary>
		public new int Execute(string query, params object[] args)
		{
			lock (Locker)
			{
				string argsStr = "";

				// Null or empty args leave argsStr empty. params yields an empty array when no
				// arguments are passed, and null only when a caller passes null explicitly.
				if (args != null && args.Length > 0)
				{
					List<string> values = new List<string>();
					// Example: args of 5, null and "x" become "5,NULL,x". Values are written with
					// ToString, so a DateTime or double appears in the current culture's format,
					// not as it is stored.
					foreach (var item in args)
					{
						if (item != null)
						{
							values.Add(item.ToString());
						}
						else
						{
							values.Add("NULL");
						}
					}

					argsStr = string.Join(",", values);
				}

				// Logged before the statement runs, so a statement that throws still leaves its
				// entry in the log, stamped with the time it started.
				this.LogDbOperation("DbLog-Execute: [" + query + "], args:[" + argsStr + "]");

				// The flag is per thread, so setting it here hides only this thread's trace of
				// this statement; writes the base class makes on other threads are still traced.
				m_isLoggedCall = true;
				try
				{
					return base.Execute(query, args);
				}
				finally
				{
					// Reset in finally so that an exception from the statement does not leave the
					// flag set, which would silence the tracer for every later write on this
					// thread.
					m_isLoggedCall = false;
				}
			}
		}

		/// <summary>
		/// Logs the query text only; the arguments are not recorded. It sets no m_isLoggedCall flag
		/// and leaves duplicate checks to the tracer's "Executing Query" filter.
		/// </summary>
		public new T ExecuteScalar<T>(string query, params object[] args)
		{
			lock (Locker)
			{
				this.LogDbOperation("DbLog-ExecuteScalar: [" + query + "]");

				return base.ExecuteScalar<T>(query, args);
			}
		}

		/// <summary>
		/// Returns a List, so every row has been read before the method returns and the whole query
		/// runs under Locker. Only the query text is logged, not its arguments.
		/// </summary>
		public new List<T> Query<T>(string query, params object[] args) where T : new()
		{
			lock (Locker)
			{
				this.LogDbOperation("DbLog-Query<T>: [" + query + "]");

				return base.Query<T>(query, args);
			}
		}

		/// <summary>
		/// Same as Query&lt;T&gt;, with rows mapped through an explicit TableMapping instead of the
		/// type parameter; the log label names this overload so the two can be told apart.
		/// </summary>
		public new List<object> Query(TableMapping map, string query, params object[] args)
		{
			lock (Locker)
			{
				this.LogDbOperation("DbLog-Query(TableMapping): [" + query + "]");

				return base.Query(map, query, args);
			}
		}

		/// <summary>
		/// Logs and obtains the sequence under Locker. The log entry is made when the method is
		/// called; the rows are read as the caller enumerates the result, after this method has
		/// returned.
		/// </summary>
		public new IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new()
		{
			lock (Locker)
			{
				this.LogDbOperation("DbLog-DeferredQuery<T>: [" + query + "]");

				return base.DeferredQuery<T>(query, args);
			}
		}

		/// <summary>
		/// TableMapping counterpart of the DeferredQuery above, with its own log label.
		/// </summary>
		public new IEnumerable<object> DeferredQuery(TableMapping map, string query, params object[] args)
		{
			lock (Locker)
			{
				this.LogDbOperation("DbLog-DeferredQuery(TableMapping): [" + query + "]");

				return base.DeferredQuery(map, query, args);
			}
		}

		/// <summary>
		/// Find, Get and Table take Locker but add no log entry of their own; their statements
		/// reach the log only if the tracer passes them, and the tracer drops text that starts with
		/// "Executing Query".
		/// </summary>
		public new object Find(object pk, TableMapping map)
		{
			lock (Locker)
			{
				return base.Find(pk, map);
			}
		}

		/// <summary>
		/// Returns the row whose primary key equals pk, or the default value when no such row
		/// exists.
		/// </summary>
		public new T Find<T>(object pk) where T : new()
		{
			lock (Locker)
			{
				return base.Find<T>(pk);
			}
		}

		/// <summary>
		/// Returns the first row that matches the predicate, or the default value when none
		/// matches; the base class translates the predicate into SQL.
		/// </summary>
		public new T Find<T>(Expression<Func<T, bool>> predicate) where T : new()
		{
			lock (Locker)
			{
				return base.Find<T>(predicate);
			}
		}

		/// <summary>
		/// Like Query&lt;T&gt; but returns only the first row, or the default value when the query
		/// yields none; the query text is logged.
		/// </summary>
		public new T FindWithQuery<T>(string query, params object[] args) where T : new()
		{
			lock (Locker)
			{
				this.LogDbOperation("DbLog-FindWithQuery<T>: [" + query + "]");

				return base.FindWithQuery<T>(query, args);
			}
		}

		/// <summary>
		/// Unlike Find, Get throws when no row matches, so it suits lookups where a missing row is
		/// an error.
		/// </summary>
		public new T Get<T>(Expression<Func<T, bool>> predicate) where T : new()
		{
			lock (Locker)
			{
				return base.Get<T>(predicate);
			}
		}

		/// <summary>
		/// Primary-key form of Get, which throws when no row has that key.
		/// </summary>
		public new T Get<T>(object pk) where T : new()
		{
			lock (Locker)
			{
				return base.Get<T>(pk);
			}
		}

		/// <summary>
		/// Returns a TableQuery whose SQL is built and run later, when the caller filters and
		/// enumerates it; only the creation of that object happens under Locker.
		/// </summary>
		public new TableQuery<T> Table<T>() where T : new()
		{
			lock (Locker)
			{
				return base.Table<T>();
			}
		}

		/// <summary>
		/// Hides sqlite-net's three-argument Insert so that inserts made through a Repository
		/// reference log the insert text together with the values, with any column named Password
		/// masked. Returns 0 without logging for a null object or type; otherwise returns the row
		/// count of the base Insert. The base call runs with m_isLoggedCall set, so the tracer does
		/// not log the same insert a second time without its values.
		/// </summary>
		public new int Insert(object obj, string extra, Type objType)
		{
			// A return of 0 here means nothing was inserted and nothing was logged.
			if (obj == null || objType == null)
			{
				return 0;
			}

			// Reads the table name and columns from the type's mapping, the same information the
			// base insert works from.
			var map = GetMapping(objType, CreateFlags.None);

			// An auto-GUID key still holding Guid.Empty gets a fresh Guid here, before the values
			// are read, so the logged key is the one actually stored; the base insert then finds
			// the key already set and keeps it.
			if (map.PK != null && map.PK.IsAutoGuid)
			{
				if (map.PK.GetValue(obj).Equals(Guid.Empty))
				{
					map.PK.SetValue(obj, Guid.NewGuid());
				}
			}

			// Only an extra of exactly "OR REPLACE", in any letter case, counts as replacing: "or
			// replace" matches, while " OR REPLACE" with a leading space does not. A null extra
			// compares as unequal.
			bool replacing = string.Compare(extra, "OR REPLACE", StringComparison.OrdinalIgnoreCase) == 0;

			// Replace inserts use every column, key included, so a row with the same key is
			// overwritten; plain inserts leave out the auto-increment key so that SQLite assigns
			// it. The column set chosen here decides both the logged names and the logged values.
			var cols = replacing ? map.InsertOrReplaceColumns : map.InsertColumns;
			var vals = new object[cols.Length];
            for (var i = 0; i < vals.Length; i++)
            {
				// Values are read in column order, so vals[i] belongs to cols[i]; the masking loop
				// below relies on that pairing to find the Password column.
				vals[i] = cols[i].GetValue(obj);
			}

			// The text is built the way sqlite-net builds its insert command (which 1.11 keeps
			// private), only for the log entry. The base insert below builds its own command.
			var insertCmdText = string.Format("insert {0} into \"{1}\"({2}) values ({3})", extra, map.TableName, string.Join(",", cols.Select(c => "\"" + c.Name + "\"")), string.Join(",", cols.Select(c => "?")));

			// Example: columns LoginName, Password and MainSystemID holding "a", "b" and null are
			// logged as "a,***,NULL". A null value is shown as NULL even in a Password column,
			// because the null test comes first.
			List<string> values = new List<string>();
			for (var i = 0; i < vals.Length; i++)
			{
				var val = vals[i];
				if (val == null)
				{
					values.Add("NULL");
				}
				else if (string.Equals(cols[i].Name, "Password", StringComparison.OrdinalIgnoreCase))
				{
					// Masking is keyed on the column name alone, ignoring case, so it covers a
					// column named password or PASSWORD in any table and no other column.
					values.Add("***");
				}
				else
				{
					values.Add(val.ToString());
				}
			}

			// Logged before the base insert runs, so a failed insert still leaves its entry in the
			// log.
			this.LogDbOperation("DbLog-Insert: [" + insertCmdText + "], VAL: [" + string.Join(",", values) + "]");

			// Same per-thread guard as in Execute: the tracer stays silent for this thread until
			// the finally block clears the flag.
			m_isLoggedCall = true;
			try
			{
				// The base insert builds and runs its own command; for a plain insert it also
				// writes the new auto-increment key back to the object.
				return base.Insert(obj, extra, objType);
			}
			finally
			{
				m_isLoggedCall = false;
			}
        }

		/// <summary>
		/// The base connection calls this whenever it needs a command, so every command it creates,
		/// for queries and writes alike, is the nested type below.
		/// </summary>
		protected override SQLiteCommand NewCommand()
		{
			var cmd = new CustomSqlLiteCommand(this);
			return cmd;
        }

		/// <summary>
		/// Command type whose only change is a hook on each object built from a result row.
		/// </summary>
		class CustomSqlLiteCommand : SQLiteCommand
		{
			internal CustomSqlLiteCommand(SQLiteConnection conn) : base(conn)
			{
				
			}

			/// <summary>
			/// Called once for each object the command builds from a row, after its columns have
			/// been filled. The base behaviour runs first; objects deriving from DbModelBase are
			/// then passed to ConstructModelFromDb, and objects of other types stay as the base
			/// class made them.
			/// </summary>
			protected override void OnInstanceCreated(object obj)
			{
				base.OnInstanceCreated(obj);

				// The is test lets null and non-model objects through unchanged, and after a
				// passing is test the as cast that follows cannot yield null.
				if (obj is DbModelBase)
				{
					DbModelBase dbObj = obj as DbModelBase;
					DbModelBase.ConstructModelFromDb(dbObj);
				}
			}
		}
	}
}
