/*
 * Stores each user's progress on SCORM items as rows of the local SQLite table tblUserSCORMItem,
 * and rolls the lesson statuses of child items up into their parent item. Every query helper
 * builds SQL text and passes it to GetUserSCORMItemsBySQL, which runs it under Repository.Locker.
 * Each property setter raises its own dirty flag. IsDirty, UnsetDirtyFlag and HandleObjectChanged
 * use these flags together with one ModelChangeTracker that all instances share. When the roll-up
 * changes a parent, it sets DoSync and saves the row, and GetDoSyncUserSCORMItemList later returns
 * that row. Nested helper classes convert between stored IDs or numbers and SCORM runtime strings
 * and times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCORMLessonStatusVocabulary = MelviTec.Constant.SCORMLessonStatus;

namespace MelviTec.BusinessModel
{
    
    /// <summary>
    /// Maps the class to tblUserSCORMItem. Properties with a SQLite.Column attribute use the pk/fk
    /// column names, and the others keep their property names as column names, which is why the raw
    /// SQL here can refer to DoSync and MainSystemID directly.
    /// </summary>
    [SQLite.Table("tblUserSCORMItem")]
    public class UserSCORMItem : DbModelBase
    {
        
        #region Custom Methods
        
        /// <summary>
        /// Returns every item row of every user module that belongs to the given user learning
        /// activity, found by joining each item to its module on fkUserSCORMModuleID.
        /// </summary>
        public static List<UserSCORMItem> GetUserSCORMItemsByUserLearningActivityID(int aUserLearningActivityID)
        {
            // SELECT * also returns the module table's columns, and Query maps result columns onto
            // this class by name; GetUserSCORMItemsByUserID instead selects only
            // tblUserSCORMItem.*.
            string sql = $@"SELECT * FROM tblUserSCORMItem INNER JOIN tblUserSCORMModule 
ON tblUserSCORMItem.fkUserSCORMModuleID=tblUserSCORMModule.pkUserSCORMModuleID
WHERE tblUserSCORMModule.fkUserLearningActivityID={aUserLearningActivityID}";

            return GetUserSCORMItemsBySQL(sql);
        }

        /// <summary>
        /// Returns all the UserSCORM items for a user.
        /// </summary>
        /// <param name="aUserID"></param>
        /// <returns></returns>
        public static List<UserSCORMItem> GetUserSCORMItemsByUserID(int aUserID)
        {
            // Walks from item to module to learning activity, so only items whose activity row has
            // this fkUserID are returned; selecting tblUserSCORMItem.* keeps the joined tables'
            // columns out of the result.
            string sql = $@"SELECT tblUserSCORMItem.* FROM tblUserSCORMItem INNER JOIN tblUserSCORMModule
ON tblUserSCORMItem.fkUserSCORMModuleID =  tblUserSCORMModule.pkUserSCORMModuleID INNER JOIN tblUserLearningActivity
ON tblUserSCORMModule.fkUserLearningActivityID =  tblUserLearningActivity.pkUserLearningActivityID
WHERE  tblUserLearningActivity.fkUserID={aUserID}";

            return GetUserSCORMItemsBySQL(sql);
        }

        public static List<UserSCORMItem> GetDoSyncUserSCORMItemList()
        {
            // Selects the rows whose DoSync flag is set, for example by
            // CalculateAndUpdateAggregationLessonStatus when a parent status changes; sqlite-net
            // stores a bool as an integer, hence DoSync=1.
            string sql = $"SELECT * FROM tblUserSCORMItem WHERE DoSync=1";
            return GetUserSCORMItemsBySQL(sql);
        }

        /// <summary>
        /// Recomputes IsAccessible for every item of one user module from a single status map built
        /// in memory, so the map is not reloaded from the database for each item.
        /// </summary>
        public static void CalculateAndUpdateIsAccessibleByUserModuleID(int targetUserScormModuleID)
        {
            var userSCORMItemList = UserSCORMItem.GetUserSCORMItemsByUserSCORMModuleID(targetUserScormModuleID);

            // Keys are SCORMItemID and values the lesson status ID; ToDictionary throws
            // ArgumentException if two rows of the module share a SCORMItemID.
            Dictionary<int, int> targetUserCosrseScormItemIDToStatusIDMap = userSCORMItemList.ToDictionary(x => x.SCORMItemID, x => x.SCORMLessonStatusID);

            foreach (var userSCormItem in userSCORMItemList)
            {
                // Passing false defers the write, so the rows are saved together by the SaveAll
                // call below.
                userSCormItem.CalculateAndUpdateIsAccessible(targetUserCosrseScormItemIDToStatusIDMap, false);
            }

            // SaveAll runs only after the loop finishes, so if any per-item call throws, this
            // method saves none of the module's rows.
            UserSCORMItem.SaveAll(userSCORMItemList);

        }

        /// <summary>
        /// This is used for other opeations like intial sync, or unlocking all items via pincodes.
        /// NOTE: This will assume that the course scorm item status is already set in the local UserCourseScormItem
        /// UserCourseScormItem is the read-only table for the UserGroupSCORMItem
        /// </summary>
        /// <param name="UserCourseScormItemIDToStatusIDMap"></param>
        public void CalculateAndUpdateIsAccessible(Dictionary<int, int> UserCourseScormItemIDToStatusIDMap = null, bool aDoSave = true)
        {
            // Just incase we have not set it.
            if (UserCourseScormItemIDToStatusIDMap == null)
            {
                // When no map is passed, it is loaded from the database for this item's own
                // module, keyed the same way as the map that
                // CalculateAndUpdateIsAccessibleByUserModuleID builds.
                UserCourseScormItemIDToStatusIDMap = GetUserScormCourseItemIDToLessonStatusIDMap(this.UserSCORMModuleID);
            }
            // The prerequisite formula is read from the shared SCORMItem definition, not from this
            // per-user row.
            var TheSCORMItem = SCORMItem.GetSCORMItemBySCORMItemID(SCORMItemID);
            var PrerequisiteFormula = TheSCORMItem.PrerequisiteFormula;

            // There is no prerequisite thats required.
            if (string.IsNullOrEmpty(PrerequisiteFormula))
            {
                // A null or empty formula means there is no prerequisite, so the item is opened
                // whatever the status map holds.
                IsAccessible = true;
                // With aDoSave false the caller must save this row itself, as
                // CalculateAndUpdateIsAccessibleByUserModuleID does through SaveAll.
                if (aDoSave)
                {
                    Save();
                }
                return;
            }

            throw new NotImplementedException("The SCORM Prerequisite is not yet implemented in mobile");
        }

        /// <summary>
        /// Rolls the lesson statuses of this item's direct children up into this item's own status.
        /// Returns true only when that status changed and the row was saved.
        /// </summary>
        public bool CalculateAndUpdateAggregationLessonStatus()
        {
            // Loads only direct children in the same user module. Grandchildren affect the result
            // only through their own parent's stored status, so lower parents must be rolled up
            // first for their changes to reach this item.
            var userScormCourseItemsForThisModule = UserSCORMItem.GetChildUserScormItemIDByParentUserScormItemID(UserSCORMItemID);

            // Passed and Completed both count as done; Passed is tracked separately so that it can
            // win over Completed below.
            List<int> PassedAndCompletedStatusIDs = new List<int>() {Convert.ToInt32(SCORMLessonStatusVocabulary.Completed), Convert.ToInt32(SCORMLessonStatusVocabulary.Passed)};
            // With no children the loop never runs, so this stays true while IsOnePassed stays
            // false, and the result is Completed.
            var allChildItemPassedandCompleted = true;
            var IsOnePassed = false;
            var isThereAtLeastOneNotAttempted = false;
            var isOneFailedScored = false;
            foreach (var item in userScormCourseItemsForThisModule)
            {
                if (PassedAndCompletedStatusIDs.Contains(item.SCORMLessonStatusID))
                {
                    if (item.SCORMLessonStatusID==Convert.ToInt32(SCORMLessonStatusVocabulary.Passed))
                    {
                        IsOnePassed = true;
                    }
                }
                else
                {
                    // The aggregation is false since others are failed or not attempted
                    allChildItemPassedandCompleted = false;
                    // A Failed child sets the failed flag and continues, which skips the check
                    // below, so a Failed child never sets isThereAtLeastOneNotAttempted.
                    if (item.SCORMLessonStatusID==Convert.ToInt32(SCORMLessonStatusVocabulary.Failed))
                    {
                        isOneFailedScored = true;
                        continue;
                    }
                }

                // This flag is set for any child that reaches this point with a status other than
                // NotAttempted, and that includes Passed and Completed as well as Incomplete and
                // Browsed.
                if (item.SCORMLessonStatusID != Convert.ToInt32(SCORMLessonStatusVocabulary.NotAttempted))
                {
                    isThereAtLeastOneNotAttempted = true;
                }
            } // end of for

            // Follow the S_1.3 SCORM 2004 RTE spec.
            int aggregationLessonStatusID = Convert.ToInt32(SCORMLessonStatusVocabulary.NotAttempted);

            // The order sets precedence. All children passed or completed wins first, then any
            // failed child, then the flag, and otherwise the value stays NotAttempted. For example, children
            // {Passed, Completed} give Passed, {Completed, Completed} give Completed, and {Passed,
            // Failed} give Failed.
            if (allChildItemPassedandCompleted)
            {
                // Can either be passed or completed
                if (IsOnePassed)
                {
                    aggregationLessonStatusID = Convert.ToInt32(SCORMLessonStatusVocabulary.Passed);
                }
                else
                {
                    aggregationLessonStatusID = Convert.ToInt32(SCORMLessonStatusVocabulary.Completed);
                }
            }
            else if (isOneFailedScored)
            {
                aggregationLessonStatusID = Convert.ToInt32(SCORMLessonStatusVocabulary.Failed);
            }
            else if (isThereAtLeastOneNotAttempted)
            {
                // Reached when some child is not done, none failed, and at least one child has
                // moved off NotAttempted. For example, {Completed, NotAttempted} gives Incomplete,
                // while {NotAttempted, NotAttempted} leaves NotAttempted.
                aggregationLessonStatusID = Convert.ToInt32(SCORMLessonStatusVocabulary.Incomplete);
            }

            // The parent row is written, and marked for sync, only when the rolled-up status
            // differs from the stored one. The true result tells the caller that this parent
            // changed. If no rule matched, the value stays NotAttempted.
            bool isNeedToSave = aggregationLessonStatusID != SCORMLessonStatusID;
            if ((isNeedToSave))
            {
                SCORMLessonStatusID = aggregationLessonStatusID;
                // Setting DoSync makes GetDoSyncUserSCORMItemList return this row. Both setters
                // raise their dirty flags before Save runs.
                DoSync = true;
                Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps SCORMItemID to lesson status ID for every item row of one user module;
        /// CalculateAndUpdateIsAccessible loads its map through this when none is passed.
        /// </summary>
        public static Dictionary<int, int> GetUserScormCourseItemIDToLessonStatusIDMap(int TargetUserSCORMModuleID)
        {
            string sql = $"SELECT fkSCORMItemID, fkSCORMLessonStatusID FROM tblUserSCORMItem WHERE fkUserSCORMModuleID={TargetUserSCORMModuleID}";

            return SQL.ExecuteIntIntDictionary(sql);
        }

        /// <summary>
        /// Returns full child rows, not IDs. From the parent row it finds the parent's SCORMItem,
        /// then the SCORMItems whose fkParentItemID points at it, then the user rows for those
        /// children.
        /// </summary>
        public static List<UserSCORMItem> GetChildUserScormItemIDByParentUserScormItemID(int aParentUserScormItemID)
        {
            // Matching fkUserSCORMModuleID in the last join keeps copies of the same child items
            // from other user modules out of the result. A parent ID with no row, or a parent with
            // no children, yields an empty list.
            string sql = $@"SELECT tblChildUserItem.* FROM tblUserSCORMItem AS tblParentUserItem INNER JOIN tblSCORMItem AS tblParentItem ON tblParentUserItem.fkSCORMItemID = tblParentItem.pkSCORMItemID INNER JOIN tblSCORMItem AS tblChildItem ON tblParentItem.pkSCORMItemID = tblChildItem.fkParentItemID INNER JOIN tblUserSCORMItem AS tblChildUserItem ON tblParentUserItem.fkUserSCORMModuleID = tblChildUserItem.fkUserSCORMModuleID AND tblChildItem.pkSCORMItemID = tblChildUserItem.fkSCORMItemID WHERE tblParentUserItem.pkUserSCORMItemID={aParentUserScormItemID}";

            return GetUserSCORMItemsBySQL(sql);
        }

        

        #region Constants

        #region CMIVocabulary

        /// <summary>
        /// Groups the string values of the SCORM runtime data model with helpers that convert some
        /// of them to and from stored integer IDs.
        /// </summary>
        public class CMIVocabulary
        {
            // Credit of the user to take this course. Since this is an Oasis offline mobile, this will never be used.
            public class Credit
            {
                public const string HasCredit = "credit";
                public const string NoCredit = "no-credit";
            }

            /// <summary>
            /// View tblSCORMLessonStatus in Enum and lists for Mapping to UserSCORMItem lesson_id
            /// </summary>
            public class LessonStatus
            {
                /// <summary>
                /// The switches below compare these strings exactly, so case and the space in "not
                /// attempted" matter.
                /// </summary>
                public const string Passed = "passed";              // SCORMLessonStatusEnum.Passed
                public const string Completed = "completed";        // SCORMLessonStatusEnum.Completed
                public const string Failed = "failed";              // SCORMLessonStatusEnum.Failed
                public const string Incomplete = "incomplete";      // SCORMLessonStatusEnum.Incomplete
                public const string Browsed = "browsed";            // SCORMLessonStatusEnum.Browsed
                public const string NotAttempted = "not attempted"; // SCORMLessonStatusEnum.NotAttempted

                /// <summary>
                /// This will recognize only the EntryMode defined in the SCORM RTE and not custom added by other LMSs
                /// The SCORMLessonStatusEnum are exactly the same as the LessonStatusVocabulary CMI values, so we can just convert by ID
                /// </summary>
                /// <param name="TargetLessonStatusID"></param>
                /// <returns></returns>
                public static string GetStringFromLessonStatusID(int TargetLessonStatusID)
                {
                    // Each of the six known IDs returns its string and any other ID throws, so a
                    // new status ID with no case here fails when it is converted.
                    switch (TargetLessonStatusID)
                    {
                        case SCORMLessonStatusVocabulary.Passed:
                            return Passed;
                        case SCORMLessonStatusVocabulary.Completed:
                            return Completed;
                        case SCORMLessonStatusVocabulary.Failed:
                            return Failed;
                        case SCORMLessonStatusVocabulary.Incomplete:
                            return Incomplete;
                        case SCORMLessonStatusVocabulary.Browsed:
                            return Browsed;
                        case SCORMLessonStatusVocabulary.NotAttempted:
                            return NotAttempted;
                        default:
                            throw new Exception("Unrecognized Lesson Status ID");
                    }
                }

                public static int GetLessonStatusIDFromString(string TargetLessonStatusVocabulary)
                {
                    // C# string switches compare ordinally and case-sensitively, so "Passed" or a
                    // null value falls to default and throws. For the six values this is the exact
                    // inverse of GetStringFromLessonStatusID.
                    switch (TargetLessonStatusVocabulary)
                    {
                        case Passed:
                            return SCORMLessonStatusVocabulary.Passed;
                        case Completed:
                            return SCORMLessonStatusVocabulary.Completed;
                        case Failed:
                            return SCORMLessonStatusVocabulary.Failed;
                        case Incomplete:
                            return SCORMLessonStatusVocabulary.Incomplete;
                        case Browsed:
                            return SCORMLessonStatusVocabulary.Browsed;
                        case NotAttempted:
                            return SCORMLessonStatusVocabulary.NotAttempted;
                        default:
                            throw new Exception("Unrecognized Lesson Status Vocabulary");
                    }
                }
            }

            public class EntryMode
            {
                /// <summary>
                /// Entry-mode strings; the first two are the non-empty values a stored EntryMode
                /// can be compared with.
                /// </summary>
                public const string FirstEntry = "ab-initio"; // SCORMEntryModeEnum.FirstEntry
                public const string Resume = "resume"; // SCORMEntryModeEnum.Resume
                public const string EmptyString = ""; // SCORMEntryModeEnum.EmptyString
            }

            public class LessonMode
            {
                /// <summary>
                /// Lesson-mode strings, matched exactly like the other vocabularies.
                /// </summary>
                public const string Browse = "browse";
                public const string Normal = "normal";
                public const string Review = "review";
            }

            // When a SCO terminate, it indicate how it was exited.
            public class ExitMode
            {
                public const string TimeOut = "time-out";
                public const string Suspend = "suspend";
                public const string Logout = "logout";
                public const string EmptyString = "";
            }

            public class ObjectiveStatus
            {
                /// <summary>
                /// The same six strings as LessonStatus, kept as separate constants for objective
                /// status values.
                /// </summary>
                public const string Passed = "passed";
                public const string Completed = "completed";
                public const string Failed = "failed";
                public const string Incomplete = "incomplete";
                public const string Browsed = "browsed";
                public const string NotAttempted = "not attempted";
            }

            public class TimeLimitAction
            {
                /// <summary>
                /// The comma belongs to each value, so a parsed string must match the whole text,
                /// for example "exit,message", exactly.
                /// </summary>
                public const string ExitWithMessage = "exit,message";
                public const string ExitWithoutMessage = "exit,no message";
                public const string ContinueWithMessage = "continue,message";
                public const string ContinueWithoutMessage = "continue,no message";

                public static string GetStringFromTimeLimitActionID(int TargetTimeLimitActionID)
                {
                    // Casts each TimeLimitActionVocabulary member to int to match the stored ID;
                    // an ID with no case throws.
                    switch (TargetTimeLimitActionID)
                    {
                        case (int)TimeLimitActionVocabulary.ContinueWithMessage:
                            return ContinueWithMessage;
                        case (int)TimeLimitActionVocabulary.ContinueWithoutMessage:
                            return ContinueWithoutMessage;
                        case (int)TimeLimitActionVocabulary.ExitWithMessage:
                            return ExitWithMessage;
                        case (int)TimeLimitActionVocabulary.ExitWithoutMessage:
                            return ExitWithoutMessage;
                        default:
                            throw new Exception("Unrecognized Time Limit Action Vocabulary");
                    }
                }

                public static int GetTimeLimitActionIDFromString(string TargetTimeLimitActionVocabulary)
                {
                    // Inverse of GetStringFromTimeLimitActionID; a string that matches no case, or
                    // null, throws.
                    switch (TargetTimeLimitActionVocabulary)
                    {
                        case ContinueWithMessage:
                            return Convert.ToInt32(TimeLimitActionVocabulary.ContinueWithMessage);
                        case ContinueWithoutMessage:
                            return Convert.ToInt32(TimeLimitActionVocabulary.ContinueWithoutMessage);
                        case ExitWithMessage:
                            return Convert.ToInt32(TimeLimitActionVocabulary.ExitWithMessage);
                        case ExitWithoutMessage:
                            return Convert.ToInt32(TimeLimitActionVocabulary.ExitWithoutMessage);
                        default:
                            throw new Exception("Unrecognized Time Limit Action ID");
                    }
                }
            }

            /// <summary>
            /// Unlike the other converters, string parsing here never throws: unknown input is
            /// logged and stored as Choice.
            /// </summary>
            public class InteractionType
            {
                /// <summary>
                /// Other is an interaction whose page gives no type. tblSCORMInteractionType and
                /// GetStringFromInteractionTypeID know only the eight types, so like an unrecognised
                /// type string (GetInteractionTypeIDFromString) it is stored as Choice.
                /// </summary>
                public enum InteractionTypeType
                {
                    Other = Constant.SCORMInteractionType.Choice
                }

                public const string TrueOrFalse = "true-false";
                public const string Choice = "choice";
                public const string FillIn = "fill-in";
                public const string Matching = "matching";
                public const string Performance = "performance";
                public const string Sequencing = "sequencing";
                public const string Likert = "likert";
                public const string Numeric = "numeric";

                public static string GetStringFromInteractionTypeID(int TargetInteractionTypeID)
                {
                    // An ID outside the eight Vocabulary.InteractionType cases still throws in
                    // this direction.
                    switch (TargetInteractionTypeID)
                    {
                        case (int)Vocabulary.InteractionType.TrueOrFalse:
                            return TrueOrFalse;
                        case (int)Vocabulary.InteractionType.Choice:
                            return Choice;
                        case (int)Vocabulary.InteractionType.FillIn:
                            return FillIn;
                        case (int)Vocabulary.InteractionType.Matching:
                            return Matching;
                        case (int)Vocabulary.InteractionType.Performance:
                            return Performance;
                        case (int)Vocabulary.InteractionType.Sequencing:
                            return Sequencing;
                        case (int)Vocabulary.InteractionType.Likert:
                            return Likert;
                        case (int)Vocabulary.InteractionType.Numeric:
                            return Numeric;
                        default:
                            throw new Exception("Unrecognized Interaction Type Vocabulary");
                    }
                }

                public static int GetInteractionTypeIDFromString(string TargetInteractionTypeVocabulary)
                {
                    // This direction returns the literals 1 to 8, while the other direction
                    // matches on Vocabulary.InteractionType members. A string therefore
                    // round-trips only while those members keep these same values.
                    switch (TargetInteractionTypeVocabulary)
                    {
                        case TrueOrFalse:
                            return 1;
                        case Choice:
                            return 2;
                        case FillIn:
                            return 3;
                        case Matching:
                            return 4;
                        case Performance:
                            return 5;
                        case Sequencing:
                            return 6;
                        case Likert:
                            return 7;
                        case Numeric:
                            return 8;

                        default:
                            // A null or unknown type string is logged instead of thrown, so the
                            // caller still gets a storable ID.
                            Logger.Error($"Invalid interaction type vocabulary [{TargetInteractionTypeVocabulary}], returning default value of choice");
                            return Convert.ToInt32(Vocabulary.InteractionType.Choice);
                    }
                }
            }

            public class Result
            {
                /// <summary>
                /// Lowercase strings that an interaction result can take.
                /// </summary>
                public const string Correct = "correct";
                public const string wrong = "wrong";
                public const string unanticipanted = "unanticipanted";
                public const string neutral = "neutral";
                public const string CMIDecimal = "";
            }
        }

        #endregion

        #region CLASS PUT TO HELPER LIB
        /// <summary>
        /// Converts a TimeSpan to and from hours:minutes:seconds text, where hours may go past 24.
        /// </summary>
        public class CMITimeSpan
        {
            public static string FormatTime(TimeSpan TargetTimeSpan)
            {
                // Hours come from the floored TotalHours, so days roll into hours, padded to at
                // least two digits. Seconds add the milliseconds as a fraction with up to two
                // decimals. Example: 1 day 2 h 3 min 4.5 s gives 26:03:04.5, and exactly 5 s gives
                // 00:00:05. A remainder of 59.996 s rounds to 60, which ParseToTimeSpan still
                // accepts.
                return string.Format("{0:##00}:{1:00}:{2:00.##}",
                Math.Floor(TargetTimeSpan.TotalHours),
                    TargetTimeSpan.Minutes,
                    TargetTimeSpan.Seconds + ((double)TargetTimeSpan.Milliseconds) / 1000);
            }

            /// <summary>
            /// Parses a time string complying with the CMITimeSpan type defined in SCORM 2004 RTE 4th Ed,
            /// Section 4.2.9.
            /// </summary>
            /// <param name="CMITimeSpanString"> a CMITimeSpan valid string </param>
            /// <returns>TimeSpan representing the time string passed as parameter</returns>
            /// <exception cref="ArgumentNullException">Thrown if StringTimeSpanFormat is null</exception>
            /// <exception cref="FormatException">Thrown when TimeSpanFormat is not in the right format</exception>
            public static TimeSpan ParseToTimeSpan(string CMITimeSpanString)
            {
                // A string that does not match leaves the groups without values, so int.Parse
                // below throws FormatException; a null string makes Regex.Match throw
                // ArgumentNullException.
                System.Text.RegularExpressions.Match matchResult = System.Text.RegularExpressions.Regex.Match(CMITimeSpanString,
                            @"^([0-9]{2,4}):([0-9]{2}):([0-9]{2}(?:\.[0-9]{1,2})?)$");

                // Hours take two to four digits, so at most 9999. Minutes and seconds take exactly
                // two digits, and seconds may add one or two decimals.
                int numberHours = int.Parse(matchResult.Groups[1].Value);
                int numberMinutes = int.Parse(matchResult.Groups[2].Value);
                double numberSeconds = double.Parse(matchResult.Groups[3].Value);

                // Only values above 60 are rejected, so 60 minutes or 60 seconds still parse and
                // add a full hour or minute.
                if (numberMinutes > 60)
                {
                    throw new Exception("Invalid TimeSpan! minute field is larger than 60");
                }
                else if (numberSeconds > 60)
                {
                    throw new Exception("Invalid TimeSpan! second field is larger than 60");
                }

                // Example: "0012:30:05.25" is 12*3600 + 30*60 + 5.25 = 45005.25 seconds.
                return TimeSpan.FromSeconds(
                                            numberHours * 3600 +
                                            numberMinutes * 60 +
                                            numberSeconds);
            }
        }

        /// <summary>
        /// Converts a time of day to and from the same hours:minutes:seconds text.
        /// </summary>
        public class CMITime
        {
            public static string FormatTime(DateTime TargetDate)
            {
                // Uses only the clock part of the DateTime and drops the date, so 2:05:09.250 pm
                // formats as 14:05:09.25.
                return string.Format("{0:00}:{1:00}:{2:00.##}",
                    TargetDate.Hour,
                    TargetDate.Minute,
                    TargetDate.Second + ((double)TargetDate.Millisecond) / 1000);
            }

            /// <summary>
            /// Parses a time string complying with the CMITime type defined in SCORM 2004 RTE 4th Ed,
            /// Section 4.2.8.
            /// </summary>
            /// <param name="CMITimeString"> a CMITime valid string </param>
            /// <returns>DateTime representing the time string passed as parameter</returns>
            /// <exception cref="ArgumentNullException">Thrown if CMITImeString is null</exception>
            /// <exception cref="FormatException">Thrown when CMITimeString is not in the right format</exception>
            public static DateTime ParseToDate(string CMITimeString)
            {
                // Uses the same pattern as CMITimeSpan.ParseToTimeSpan, so the same rules for
                // four-digit hours and non-matching input apply.
                System.Text.RegularExpressions.Match matchResult = System.Text.RegularExpressions.Regex.Match(CMITimeString,
                            @"^([0-9]{2,4}):([0-9]{2}):([0-9]{2}(?:\.[0-9]{1,2})?)$");

                int numberHours = int.Parse(matchResult.Groups[1].Value);
                int numberMinutes = int.Parse(matchResult.Groups[2].Value);
                double numberSeconds = double.Parse(matchResult.Groups[3].Value);

                if (numberMinutes > 60)
                {
                    throw new Exception("Invalid Time! minute field is larger than 60");
                }
                else if (numberSeconds > 60)
                {
                    throw new Exception("Invalid Time! second field is larger than 60");
                }

                // The result starts from midnight of today's local date. Hours above 23 roll
                // forward, so "25:00:00" gives 01:00 tomorrow.
                var TargetDate = DateTime.Today;
                TargetDate = TargetDate.AddHours(numberHours);
                TargetDate = TargetDate.AddMinutes(numberMinutes);
                TargetDate = TargetDate.AddSeconds(numberSeconds);

                return TargetDate;
            }
        }
        #endregion

        #endregion //Constants

        #endregion Custom Methods

        #region Model Property

        /// PrimaryKeyIntegerAsText
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        [SQLite.Column("pkUserSCORMItemID")]
        public int UserSCORMItemID { get; set; }

        /// ForeignKeyIntegerAsText
        private int m_userSCORMModuleID;

        /// ForeignKeyIntegerAsText
        [SQLite.Column("fkUserSCORMModuleID")]
        public int UserSCORMModuleID
        {
            get
            {
                return m_userSCORMModuleID;
            }
            set
            {
                // Every setter in this class follows this pattern: the dirty flag is raised only
                // when the new value differs, so assigning an equal value leaves IsDirty
                // unchanged.
                if (m_userSCORMModuleID != value)
                {
                    m_userSCORMModuleID = value;
                    m_userSCORMModuleIDIsDirty = true;
                }
            }
        }
        /// <summary>
        /// Per-column dirty flag. IsDirty reads it, UnsetDirtyFlag clears it, and
        /// HandleObjectChanged uses it to keep this copy's own edits.
        /// </summary>
        private bool m_userSCORMModuleIDIsDirty;

        /// ForeignKeyIntegerAsText
        private int m_sCORMItemID;

        /// ForeignKeyIntegerAsText
        [SQLite.Column("fkSCORMItemID")]
        public int SCORMItemID
        {
            get
            {
                return m_sCORMItemID;
            }
            set
            {
                if (m_sCORMItemID != value)
                {
                    m_sCORMItemID = value;
                    m_sCORMItemIDIsDirty = true;
                }
            }
        }
        private bool m_sCORMItemIDIsDirty;

        /// ForeignKeyIntegerAsText
        private int m_sCORMLessonStatusID;

        /// ForeignKeyIntegerAsText
        [SQLite.Column("fkSCORMLessonStatusID")]
        public int SCORMLessonStatusID
        {
            get
            {
                return m_sCORMLessonStatusID;
            }
            set
            {
                // CalculateAndUpdateAggregationLessonStatus writes through this setter, so a
                // changed status raises this flag before Save.
                if (m_sCORMLessonStatusID != value)
                {
                    m_sCORMLessonStatusID = value;
                    m_sCORMLessonStatusIDIsDirty = true;
                }
            }
        }
        private bool m_sCORMLessonStatusIDIsDirty;

        private string m_lessonLocationData;

        /// NVPVarCharText
        public string LessonLocationData
        {
            get
            {
                return m_lessonLocationData;
            }
            set
            {
                // String != compares by value, so setting an equal but separate string instance
                // does not mark the column dirty.
                if (m_lessonLocationData != value)
                {
                    m_lessonLocationData = value;
                    m_lessonLocationDataIsDirty = true;
                }
            }
        }
        private bool m_lessonLocationDataIsDirty;

        private string m_entryMode;

        /// LookupStringText
        public string EntryMode
        {
            get
            {
                return m_entryMode;
            }
            set
            {
                if (m_entryMode != value)
                {
                    m_entryMode = value;
                    m_entryModeIsDirty = true;
                }
            }
        }
        private bool m_entryModeIsDirty;

        private double? m_scoreRaw;

        /// OptionalDoubleText
        public double? ScoreRaw
        {
            get
            {
                return m_scoreRaw;
            }
            set
            {
                // Lifted nullable comparison: null to null counts as equal, while null to 5.0 and
                // 5.0 to null both count as changes.
                if (m_scoreRaw != value)
                {
                    m_scoreRaw = value;
                    m_scoreRawIsDirty = true;
                }
            }
        }
        private bool m_scoreRawIsDirty;

        private double? m_scoreMin;

        /// OptionalDoubleText
        public double? ScoreMin
        {
            get
            {
                return m_scoreMin;
            }
            set
            {
                if (m_scoreMin != value)
                {
                    m_scoreMin = value;
                    m_scoreMinIsDirty = true;
                }
            }
        }
        private bool m_scoreMinIsDirty;

        private double? m_scoreMax;

        /// OptionalDoubleText
        public double? ScoreMax
        {
            get
            {
                return m_scoreMax;
            }
            set
            {
                if (m_scoreMax != value)
                {
                    m_scoreMax = value;
                    m_scoreMaxIsDirty = true;
                }
            }
        }
        private bool m_scoreMaxIsDirty;

        private double m_totalTimeSpentInSeconds;

        /// DoubleText
        public double TotalTimeSpentInSeconds
        {
            get
            {
                return m_totalTimeSpentInSeconds;
            }
            set
            {
                // Exact double comparison, so even a tiny difference in the total marks the column
                // dirty.
                if (m_totalTimeSpentInSeconds != value)
                {
                    m_totalTimeSpentInSeconds = value;
                    m_totalTimeSpentInSecondsIsDirty = true;
                }
            }
        }
        private bool m_totalTimeSpentInSecondsIsDirty;

        private string m_suspendData;

        /// NVPVarCharText
        public string SuspendData
        {
            get
            {
                return m_suspendData;
            }
            set
            {
                if (m_suspendData != value)
                {
                    m_suspendData = value;
                    m_suspendDataIsDirty = true;
                }
            }
        }
        private bool m_suspendDataIsDirty;

        private string m_launchData;

        /// NVPVarCharText
        public string LaunchData
        {
            get
            {
                return m_launchData;
            }
            set
            {
                if (m_launchData != value)
                {
                    m_launchData = value;
                    m_launchDataIsDirty = true;
                }
            }
        }
        private bool m_launchDataIsDirty;

        private string m_comments;

        /// NoteText
        public string Comments
        {
            get
            {
                return m_comments;
            }
            set
            {
                if (m_comments != value)
                {
                    m_comments = value;
                    m_commentsIsDirty = true;
                }
            }
        }
        private bool m_commentsIsDirty;

        private bool m_isAccessible;

        /// BoolText
        public bool IsAccessible
        {
            get
            {
                return m_isAccessible;
            }
            set
            {
                // CalculateAndUpdateIsAccessible sets this to true, and the flag is raised only
                // when the item was not already accessible.
                if (m_isAccessible != value)
                {
                    m_isAccessible = value;
                    m_isAccessibleIsDirty = true;
                }
            }
        }
        private bool m_isAccessibleIsDirty;

        private bool m_doSync;

        /// BoolText
        public bool DoSync
        {
            get
            {
                return m_doSync;
            }
            set
            {
                // GetDoSyncUserSCORMItemList selects the rows where this column is 1.
                if (m_doSync != value)
                {
                    m_doSync = value;
                    m_doSyncIsDirty = true;
                }
            }
        }
        private bool m_doSyncIsDirty;

        private int? m_mainSystemID;

        /// OptionalForeignKeyIntegerText
        public int? MainSystemID
        {
            get
            {
                return m_mainSystemID;
            }
            set
            {
                // GetUserSCORMItemIDToMainSystemIDMap and its inverse read this column under its
                // property name, MainSystemID.
                if (m_mainSystemID != value)
                {
                    m_mainSystemID = value;
                    m_mainSystemIDIsDirty = true;
                }
            }
        }
        private bool m_mainSystemIDIsDirty;

        #endregion //Model Property


        #region Model Construction

        /// <summary>
        /// sqlite-net needs a parameterless constructor to build each row returned by Table and
        /// Query.
        /// </summary>
        public UserSCORMItem() { }

        // This does not have UserSCORMItemID!
        public UserSCORMItem(
            int NewUserSCORMModuleID,
            int NewSCORMItemID,
            int NewSCORMLessonStatusID,
            string NewLessonLocationData,
            string NewEntryMode,
            double? NewScoreRaw,
            double? NewScoreMin,
            double? NewScoreMax,
            double NewTotalTimeSpentInSeconds,
            string NewSuspendData,
            string NewLaunchData,
            string NewComments,
            bool NewIsAccessible,
            bool NewDoSync,
            int? NewMainSystemID
        )
        {
            // Assigns the fields directly instead of through the properties, so a new object
            // starts with every dirty flag false and IsDirty false.
            m_userSCORMModuleID = NewUserSCORMModuleID;
            m_sCORMItemID = NewSCORMItemID;
            m_sCORMLessonStatusID = NewSCORMLessonStatusID;
            m_lessonLocationData = NewLessonLocationData;
            m_entryMode = NewEntryMode;
            m_scoreRaw = NewScoreRaw;
            m_scoreMin = NewScoreMin;
            m_scoreMax = NewScoreMax;
            m_totalTimeSpentInSeconds = NewTotalTimeSpentInSeconds;
            m_suspendData = NewSuspendData;
            m_launchData = NewLaunchData;
            m_comments = NewComments;
            m_isAccessible = NewIsAccessible;
            m_doSync = NewDoSync;
            m_mainSystemID = NewMainSystemID;
        }
        #endregion //Model Construction


        #region DbModelBase

        public override int PrimaryKey
        {
            // Exposes the auto-increment key to DbModelBase; an object built with the full
            // constructor reports 0 until UserSCORMItemID is set.
            get { return UserSCORMItemID; }
        }

        
        public override bool IsDirty
        {
            get
            {
                // True if any one column changed since the flags were last cleared.
                // UserSCORMItemID has no flag and never counts.
                return (
                        m_userSCORMModuleIDIsDirty ||
                        m_sCORMItemIDIsDirty ||
                        m_sCORMLessonStatusIDIsDirty ||
                        m_lessonLocationDataIsDirty ||
                        m_entryModeIsDirty ||
                        m_scoreRawIsDirty ||
                        m_scoreMinIsDirty ||
                        m_scoreMaxIsDirty ||
                        m_totalTimeSpentInSecondsIsDirty ||
                        m_suspendDataIsDirty ||
                        m_launchDataIsDirty ||
                        m_commentsIsDirty ||
                        m_isAccessibleIsDirty ||
                        m_doSyncIsDirty ||
                        m_mainSystemIDIsDirty);
            }
        }


        /// <summary>
        /// Static, so every UserSCORMItem instance shares this one tracker instead of each object
        /// having its own.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        /// <summary>
        /// Clears every column flag so that IsDirty becomes false; no field value changes.
        /// </summary>
        protected override void UnsetDirtyFlag()
        {
            m_userSCORMModuleIDIsDirty = false;
            m_sCORMItemIDIsDirty = false;
            m_sCORMLessonStatusIDIsDirty = false;
            m_lessonLocationDataIsDirty = false;
            m_entryModeIsDirty = false;
            m_scoreRawIsDirty = false;
            m_scoreMinIsDirty = false;
            m_scoreMaxIsDirty = false;
            m_totalTimeSpentInSecondsIsDirty = false;
            m_suspendDataIsDirty = false;
            m_launchDataIsDirty = false;
            m_commentsIsDirty = false;
            m_isAccessibleIsDirty = false;
            m_doSyncIsDirty = false;
            m_mainSystemIDIsDirty = false;
            
        }

        /// <summary>
        /// When another UserSCORMItem reports a change, this copy takes that object's value for
        /// every column it has not edited itself, so its own unsaved edits win.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            var theObjectModel = sender as UserSCORMItem;
            // An object told about its own change returns at once.
            if (this==theObjectModel)
            {
                return;
            }
            if (!m_userSCORMModuleIDIsDirty)
            {
                // Writes the field, not the property, so taking the other object's value does not
                // raise a dirty flag here.
                m_userSCORMModuleID = theObjectModel.UserSCORMModuleID;
            }

            if (!m_sCORMItemIDIsDirty)
            {
                m_sCORMItemID = theObjectModel.SCORMItemID;
            }

            if (!m_sCORMLessonStatusIDIsDirty)
            {
                m_sCORMLessonStatusID = theObjectModel.SCORMLessonStatusID;
            }

            if (!m_lessonLocationDataIsDirty)
            {
                m_lessonLocationData = theObjectModel.LessonLocationData;
            }

            if (!m_entryModeIsDirty)
            {
                m_entryMode = theObjectModel.EntryMode;
            }

            if (!m_scoreRawIsDirty)
            {
                m_scoreRaw = theObjectModel.ScoreRaw;
            }

            if (!m_scoreMinIsDirty)
            {
                m_scoreMin = theObjectModel.ScoreMin;
            }

            if (!m_scoreMaxIsDirty)
            {
                m_scoreMax = theObjectModel.ScoreMax;
            }

            if (!m_totalTimeSpentInSecondsIsDirty)
            {
                m_totalTimeSpentInSeconds = theObjectModel.TotalTimeSpentInSeconds;
            }

            if (!m_suspendDataIsDirty)
            {
                m_suspendData = theObjectModel.SuspendData;
            }

            if (!m_launchDataIsDirty)
            {
                m_launchData = theObjectModel.LaunchData;
            }

            if (!m_commentsIsDirty)
            {
                m_comments = theObjectModel.Comments;
            }

            if (!m_isAccessibleIsDirty)
            {
                m_isAccessible = theObjectModel.IsAccessible;
            }

            if (!m_doSyncIsDirty)
            {
                m_doSync = theObjectModel.DoSync;
            }

            if (!m_mainSystemIDIsDirty)
            {
                m_mainSystemID = theObjectModel.MainSystemID;
            }
            
        }

        public override int Save()
        {
            return base.Save();
        }

        /// <summary>
        /// Saves a batch through DbModelBase.SaveAll; CalculateAndUpdateIsAccessibleByUserModuleID
        /// uses it after updating a whole module.
        /// </summary>
        public static void SaveAll(List<UserSCORMItem> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        #endregion //DbModelBase

        #region Repository Operations

        public static List<UserSCORMItem> GetAllUserSCORMItems()
        {
            lock (Repository.Locker)
            {
                // Holding Repository.Locker until ToList finishes reads every row before another
                // thread can use the connection.
                return Repository.Instance.Table<UserSCORMItem>().Select(i => i).ToList();
            }
        }

        /// <summary>
        /// Gets the UserSCORMItem for a given UserSCORMItemID from the local DB.
        /// </summary>
        /// <param name="UserSCORMItemID"></param>
        /// <returns></returns>
        public static UserSCORMItem GetUserSCORMItemByUserSCORMItemID(int UserSCORMItemID)
        {
            // lock can be re-entered on the same thread, so taking Repository.Locker here and
            // again in GetFirstUserSCORMItemBySQL and GetUserSCORMItemsBySQL does not deadlock.
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblUserSCORMItem where pkUserSCORMItemID = {0}", UserSCORMItemID);
                return GetFirstUserSCORMItemBySQL(sql);
            }
        }

        /// <summary>
        /// Gets all instances of UserSCORMItem for the given UserSCORMItemIDs from the local DB.
        /// </summary>
        /// <param name="UserSCORMItemIDs"></param>
        /// <returns></returns>
        public static List<UserSCORMItem> GetUserSCORMItemsByUserSCORMItemIDs(List<int> UserSCORMItemIDs)
        {
            // Null or empty input returns an empty list without querying.
            if (UserSCORMItemIDs == null || UserSCORMItemIDs.Count == 0)
            {
                return new List<UserSCORMItem>();
            }
            // Joins the IDs into an IN list; for example, [3, 7] gives "in (3,7)".
            string sql = string.Format("select * from tblUserSCORMItem where pkUserSCORMItemID in ({0})",
                                       string.Join(",", UserSCORMItemIDs.ToArray()));
            return GetUserSCORMItemsBySQL(sql);
        }

        public static Dictionary<int, int> GetUserSCORMItemIDToMainSystemIDMap()
        {
            // Keys are local primary keys and values the MainSystemID column;
            // GetMainSystemIDToUserSCORMItemIDMap builds the reverse map.
            string sql = "SELECT pkUserSCORMItemID, MainSystemID FROM tblUserSCORMItem";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToUserSCORMItemIDMap()
        {
            // Reverse of GetUserSCORMItemIDToMainSystemIDMap, for turning MainSystemID values back
            // into local primary keys.
            string sql = "SELECT MainSystemID, pkUserSCORMItemID FROM tblUserSCORMItem";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static List<UserSCORMItem> GetUserSCORMItemsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                // Every list query in this class passes through here, and the whole result is read
                // into a list while Repository.Locker is held.
                return Repository.Instance.Query<UserSCORMItem>(sql).ToList();
            }
        }

        public static UserSCORMItem GetFirstUserSCORMItemBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                List<UserSCORMItem> objectList = GetUserSCORMItemsBySQL(sql);
                // No matching row returns null instead of throwing; when several rows match, the
                // first in query order is returned.
                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }
                return objectList[0];
            }
        }

        public static void DeleteUserSCORMItemByUserSCORMItemIDList(List<int> aUserSCORMItemIDList)
        {
            // string.Join throws ArgumentNullException for a null list.
            string sql = string.Format("DELETE FROM tblUserSCORMItem WHERE pkUserSCORMItemID IN({0})", string.Join(",", aUserSCORMItemIDList));
            SQL.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Gets all instances of UserSCORMItem for a given SCORMLessonStatusID from the local DB.
        /// </summary>
        /// <param name="SCORMLessonStatusID"></param>
        /// <returns></returns>
        public static List<UserSCORMItem> GetUserSCORMItemsBySCORMLessonStatusID(int SCORMLessonStatusID)
        {
            // The ID is written into the SQL text, and every row with that status is returned,
            // across all users.
            string sql = "select * from tblUserSCORMItem where " +
                         "fkSCORMLessonStatusID = " + SCORMLessonStatusID.ToString();
            return GetUserSCORMItemsBySQL(sql);
        }

        /// <summary>
        /// Gets all instances of UserSCORMItem for a given SCORMItemID from the local DB.
        /// </summary>
        /// <param name="SCORMItemID"></param>
        /// <returns></returns>
        public static List<UserSCORMItem> GetUserSCORMItemsBySCORMItemID(int SCORMItemID)
        {
            // Returns the rows for every user and module that track the same SCORMItem.
            string sql = "select * from tblUserSCORMItem where " +
                         "fkSCORMItemID = " + SCORMItemID.ToString();
            return GetUserSCORMItemsBySQL(sql);
        }
        

        /// <summary>
        /// Gets all instances of UserSCORMItem for a given UserSCORMModuleID from the local DB.
        /// </summary>
        /// <param name="UserSCORMModuleID"></param>
        /// <returns></returns>
        public static List<UserSCORMItem> GetUserSCORMItemsByUserSCORMModuleID(int UserSCORMModuleID)
        {
            // CalculateAndUpdateIsAccessibleByUserModuleID uses this to load the items of one
            // module.
            string sql = "select * from tblUserSCORMItem where " +
                         "fkUserSCORMModuleID = " + UserSCORMModuleID.ToString();
            return GetUserSCORMItemsBySQL(sql);
        }


        #endregion //Repository Operations

    }
}
