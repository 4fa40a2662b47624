/*
 * Keeps, for each kind of user record, an in-memory collection of integer IDs flagged as needing
 * sync, and lets any thread flag, unflag or query them. Each nested static class owns its own
 * collection, but all of them lock the single shared m_locker, so every flag, unflag and check in
 * any category runs one at a time. Callers flag an ID with SetRequireSync, test it with
 * CheckRequireSync and clear it with RemoveRequireSync. The list overloads behave like the
 * single-ID ones but hold the lock for the whole batch. Each newly added ID and each removal
 * request is written to the console while the lock is held, and nothing is persisted, so the flags
 * last only as long as the process.
 */
using System;
using System.Collections.Generic;
namespace MelviTec
{    
    public static class ThreadSafeSyncMarker
    {
        /// <summary>
        /// The one lock object shared by all nine nested classes, which can use this private static
        /// field of the enclosing class. Because it is shared, a long list operation on one
        /// category also delays calls on every other category.
        /// </summary>
        private static object m_locker = new object();
        
        /// <summary>
        /// Flags for user question IDs, stored in a List&lt;int&gt;. The Contains test before every
        /// Add keeps each ID in the list at most once, so one Remove clears it. Contains and Remove
        /// scan the list, so their cost grows with the number of flagged IDs.
        /// </summary>
        public static class UserQuestion
        {
            /// <summary>
            /// Flagging an ID that is already present changes nothing and prints nothing, so
            /// repeated calls with the same ID are harmless.
            /// </summary>
            public static void SetRequireSync(int aUserQuestionID) 
            {
                lock (m_locker)
                {
                    // The test and the add run under the same lock, so two threads flagging the
                    // same ID cannot both pass the test and store it twice.
                    if (!m_requireSyncIDList.Contains(aUserQuestionID))
                    {
                        m_requireSyncIDList.Add(aUserQuestionID);
                        // Printed inside the lock, so console lines appear in the same order as
                        // the changes to the list.
                        Console.WriteLine("Setting Required Sync for UserQuestionID = " + aUserQuestionID.ToString());
                    }
                }
            }
            
            /// <summary>
            /// Holds the lock across the whole input, so no other thread sees a batch half applied.
            /// A null list makes the foreach throw before anything is added, and the lock statement
            /// still releases the lock.
            /// </summary>
            public static void SetRequireSync(List<int> aUserQuestionIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userQuestionID in aUserQuestionIDList)
                    {
                        // Duplicates inside the input are absorbed here: for [5, 5, 7] on an empty
                        // list, 5 is added, the second 5 fails this test, then 7 is added, giving
                        // two console lines.
                        if (!m_requireSyncIDList.Contains(userQuestionID))
                        {
                            m_requireSyncIDList.Add(userQuestionID);
                            Console.WriteLine("Setting Required Sync for UserQuestionID = " + userQuestionID.ToString());
                        }
                    }
                }
            }

            /// <summary>
            /// List.Remove returns false for an ID that was never flagged. That result is ignored,
            /// so the removal message is printed either way.
            /// </summary>
            public static void RemoveRequireSync(int aUserQuestionID) 
            {
                lock (m_locker)
                {
                    m_requireSyncIDList.Remove(aUserQuestionID);
                    Console.WriteLine("Removing Required Sync for UserQuestionID = " + aUserQuestionID.ToString());
                }
            }

            /// <summary>
            /// Removes each input ID in order under one lock. An ID that is not flagged, or that
            /// repeats in the input, removes nothing but still prints its line.
            /// </summary>
            public static void RemoveRequireSync(List<int> aUserQuestionIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userQuestionID in aUserQuestionIDList)
                    {
                        m_requireSyncIDList.Remove(userQuestionID);
                        Console.WriteLine("Removing Required Sync for UserQuestionID = " + userQuestionID.ToString());
                    }
                }
            }

            /// <summary>
            /// The lock is taken even for a read because a List&lt;T&gt; cannot be read while
            /// another thread adds or removes. The answer holds only at the moment of the call, so
            /// a check followed by a separate remove is not atomic.
            /// </summary>
            public static bool CheckRequireSync(int aUserQuestionID) 
            {
                lock (m_locker)
                    return m_requireSyncIDList.Contains(aUserQuestionID);
            }
            
            /// <summary>
            /// Created when UserQuestion is first used; it is read and changed only inside lock
            /// blocks on m_locker.
            /// </summary>
            private static List<int> m_requireSyncIDList = new List<int>();
        }



        /// <summary>
        /// Same logic as UserQuestion, applied to user exam IDs. Its List&lt;int&gt; is separate
        /// from every other category, so the same integer can be flagged here and elsewhere
        /// independently.
        /// </summary>
        public static class UserExam
        {
            /// <summary>
            /// An ID already present is left alone and not logged.
            /// </summary>
            public static void SetRequireSync(int aUserExamID) 
            {
                lock (m_locker)
                {
                    if (!m_requireSyncIDList.Contains(aUserExamID))
                    {
                        m_requireSyncIDList.Add(aUserExamID);
                        Console.WriteLine("Setting Required Sync for UserExamID = " + aUserExamID.ToString());
                    }
                }
            }
            
            /// <summary>
            /// For an input of [3, 4] where 3 is already flagged, only 4 is added and only 4 is
            /// logged.
            /// </summary>
            public static void SetRequireSync(List<int> aUserExamIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userExamID in aUserExamIDList)
                    {
                        if (!m_requireSyncIDList.Contains(userExamID))
                        {
                            m_requireSyncIDList.Add(userExamID);
                            Console.WriteLine("Setting Required Sync for UserExamID = " + userExamID.ToString());
                        }
                    }
                }
            }

            /// <summary>
            /// One call clears the ID fully because the Set methods never store it twice.
            /// </summary>
            public static void RemoveRequireSync(int aUserExamID) 
            {
                lock (m_locker)
                {
                    m_requireSyncIDList.Remove(aUserExamID);
                    Console.WriteLine("Removing Required Sync for UserExamID = " + aUserExamID.ToString());
                }
            }

            /// <summary>
            /// Prints a removal line for every input element, whether or not it was flagged.
            /// </summary>
            public static void RemoveRequireSync(List<int> aUserExamIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userExamID in aUserExamIDList)
                    {
                        m_requireSyncIDList.Remove(userExamID);
                        Console.WriteLine("Removing Required Sync for UserExamID = " + userExamID.ToString());
                    }
                }
            }

            /// <summary>
            /// Returns true only if the ID was flagged and has not been removed since.
            /// </summary>
            public static bool CheckRequireSync(int aUserExamID) 
            {
                lock (m_locker)
                    return m_requireSyncIDList.Contains(aUserExamID);
            }
            
            /// <summary>
            /// Separate from the other categories' collections but guarded by the same shared lock.
            /// </summary>
            private static List<int> m_requireSyncIDList = new List<int>();
        }

        /// <summary>
        /// Flags for user activity IDs. The logic matches UserQuestion, backed by its own
        /// List&lt;int&gt;.
        /// </summary>
        public static class UserActivity
        {
            public static void SetRequireSync(int aUserActivityID) 
            {
                lock (m_locker)
                {
                    if (!m_requireSyncIDList.Contains(aUserActivityID))
                    {
                        m_requireSyncIDList.Add(aUserActivityID);
                        Console.WriteLine("Setting Required Sync for UserActivityID = " + aUserActivityID.ToString());
                    }
                }
            }
            
            /// <summary>
            /// The whole batch runs under one lock; IDs already flagged are skipped without output.
            /// </summary>
            public static void SetRequireSync(List<int> aUserActivityIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userActivityID in aUserActivityIDList)
                    {
                        if (!m_requireSyncIDList.Contains(userActivityID))
                        {
                            m_requireSyncIDList.Add(userActivityID);
                            Console.WriteLine("Setting Required Sync for UserActivityID = " + userActivityID.ToString());
                        }
                    }
                }
            }

            /// <summary>
            /// Absent IDs are ignored by List.Remove, but the message is still printed.
            /// </summary>
            public static void RemoveRequireSync(int aUserActivityID) 
            {
                lock (m_locker)
                {
                    m_requireSyncIDList.Remove(aUserActivityID);
                    Console.WriteLine("Removing Required Sync for UserActivityID = " + aUserActivityID.ToString());
                }
            }

            public static void RemoveRequireSync(List<int> aUserActivityIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userActivityID in aUserActivityIDList)
                    {
                        m_requireSyncIDList.Remove(userActivityID);
                        Console.WriteLine("Removing Required Sync for UserActivityID = " + userActivityID.ToString());
                    }
                }
            }

            /// <summary>
            /// Locked read; the result may be stale as soon as the lock is released.
            /// </summary>
            public static bool CheckRequireSync(int aUserActivityID) 
            {
                lock (m_locker)
                    return m_requireSyncIDList.Contains(aUserActivityID);
            }
            
            private static List<int> m_requireSyncIDList = new List<int>();
        }

        /// <summary>
        /// Flags for user activity module IDs, with the same List-backed logic and linear-time
        /// lookups as UserQuestion.
        /// </summary>
        public static class UserActivityModule
        {
            public static void SetRequireSync(int aUserActivityModuleID) 
            {
                lock (m_locker)
                {
                    if (!m_requireSyncIDList.Contains(aUserActivityModuleID))
                    {
                        m_requireSyncIDList.Add(aUserActivityModuleID);
                        Console.WriteLine("Setting Required Sync for UserActivityModuleID = " + aUserActivityModuleID.ToString());
                    }
                }
            }
            
            /// <summary>
            /// Each ID is checked against the list, including IDs added earlier in this same loop,
            /// so the input's duplicates are stored once.
            /// </summary>
            public static void SetRequireSync(List<int> aUserActivityModuleIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userActivityModuleID in aUserActivityModuleIDList)
                    {
                        if (!m_requireSyncIDList.Contains(userActivityModuleID))
                        {
                            m_requireSyncIDList.Add(userActivityModuleID);
                            Console.WriteLine("Setting Required Sync for UserActivityModuleID = " + userActivityModuleID.ToString());
                        }
                    }
                }
            }

            public static void RemoveRequireSync(int aUserActivityModuleID) 
            {
                lock (m_locker)
                {
                    m_requireSyncIDList.Remove(aUserActivityModuleID);
                    Console.WriteLine("Removing Required Sync for UserActivityModuleID = " + aUserActivityModuleID.ToString());
                }
            }

            /// <summary>
            /// Holds the shared lock for the whole loop, which also blocks the other categories
            /// until it ends.
            /// </summary>
            public static void RemoveRequireSync(List<int> aUserActivityModuleIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userActivityModuleID in aUserActivityModuleIDList)
                    {
                        m_requireSyncIDList.Remove(userActivityModuleID);
                        Console.WriteLine("Removing Required Sync for UserActivityModuleID = " + userActivityModuleID.ToString());
                    }
                }
            }

            /// <summary>
            /// True only while the ID sits in this class's own list.
            /// </summary>
            public static bool CheckRequireSync(int aUserActivityModuleID) 
            {
                lock (m_locker)
                    return m_requireSyncIDList.Contains(aUserActivityModuleID);
            }
            
            private static List<int> m_requireSyncIDList = new List<int>();
        }

        /// <summary>
        /// Flags for user activity module section IDs, with List-backed storage and the same
        /// add-once, remove-and-log behaviour.
        /// </summary>
        public static class UserActivityModuleSection
        {
            public static void SetRequireSync(int aUserActivityModuleSectionID) 
            {
                lock (m_locker)
                {
                    if (!m_requireSyncIDList.Contains(aUserActivityModuleSectionID))
                    {
                        m_requireSyncIDList.Add(aUserActivityModuleSectionID);
                        Console.WriteLine("Setting Required Sync for UserActivityModuleSectionID = " + aUserActivityModuleSectionID.ToString());
                    }
                }
            }
            
            /// <summary>
            /// Atomic with respect to the other methods here, since every one of them takes
            /// m_locker.
            /// </summary>
            public static void SetRequireSync(List<int> aUserActivityModuleSectionIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userActivityModuleSectionID in aUserActivityModuleSectionIDList)
                    {
                        if (!m_requireSyncIDList.Contains(userActivityModuleSectionID))
                        {
                            m_requireSyncIDList.Add(userActivityModuleSectionID);
                            Console.WriteLine("Setting Required Sync for UserActivityModuleSectionID = " + userActivityModuleSectionID.ToString());
                        }
                    }
                }
            }

            public static void RemoveRequireSync(int aUserActivityModuleSectionID) 
            {
                lock (m_locker)
                {
                    m_requireSyncIDList.Remove(aUserActivityModuleSectionID);
                    Console.WriteLine("Removing Required Sync for UserActivityModuleSectionID = " + aUserActivityModuleSectionID.ToString());
                }
            }

            /// <summary>
            /// Each element is removed at most once from the list; the console line is printed for
            /// each element.
            /// </summary>
            public static void RemoveRequireSync(List<int> aUserActivityModuleSectionIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userActivityModuleSectionID in aUserActivityModuleSectionIDList)
                    {
                        m_requireSyncIDList.Remove(userActivityModuleSectionID);
                        Console.WriteLine("Removing Required Sync for UserActivityModuleSectionID = " + userActivityModuleSectionID.ToString());
                    }
                }
            }

            /// <summary>
            /// Lookup scans the list under the lock.
            /// </summary>
            public static bool CheckRequireSync(int aUserActivityModuleSectionID) 
            {
                lock (m_locker)
                    return m_requireSyncIDList.Contains(aUserActivityModuleSectionID);
            }
            
            private static List<int> m_requireSyncIDList = new List<int>();
        }

        /// <summary>
        /// From here on the IDs are kept in a HashSet&lt;int&gt;, so Contains, Add and Remove take
        /// about constant time however many IDs are flagged. HashSet.Add already ignores
        /// duplicates; the Contains test before it keeps the console line from printing for an ID
        /// already present.
        /// </summary>
        public static class UserSCORMModule
        {
            public static void SetRequireSync(int aUserSCORMModuleID) 
            {
                lock (m_locker)
                {
                    if (!m_requireSyncIDSet.Contains(aUserSCORMModuleID))
                    {
                        m_requireSyncIDSet.Add(aUserSCORMModuleID);
                        Console.WriteLine("Setting Required Sync for UserSCORMModuleID = " + aUserSCORMModuleID.ToString());
                    }
                }
            }

            /// <summary>
            /// Same batch rule as the List-backed classes: an input of [8, 8] adds 8 once and logs
            /// once.
            /// </summary>
            public static void SetRequireSync(List<int> aUserSCORMModuleIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userSCORMModuleID in aUserSCORMModuleIDList)
                    {
                        if (!m_requireSyncIDSet.Contains(userSCORMModuleID))
                        {
                            m_requireSyncIDSet.Add(userSCORMModuleID);
                            Console.WriteLine("Setting Required Sync for UserSCORMModuleID = " + userSCORMModuleID.ToString());
                        }
                    }
                }
            }

            /// <summary>
            /// HashSet.Remove on an absent ID returns false and changes nothing; the message is
            /// printed regardless.
            /// </summary>
            public static void RemoveRequireSync(int aUserSCORMModuleID) 
            {
                lock (m_locker)
                {
                    m_requireSyncIDSet.Remove(aUserSCORMModuleID);
                    Console.WriteLine("Removing Required Sync for UserSCORMModuleID = " + aUserSCORMModuleID.ToString());
                }
            }

            /// <summary>
            /// Each element of the given list is removed in turn under one lock.
            /// </summary>
            public static void RemoveRequireSync(List<int> aUserSCORMModuleID) 
            {
                lock (m_locker)
                {
                    foreach(int userSCORMModuleID in aUserSCORMModuleID)
                    {
                        m_requireSyncIDSet.Remove(userSCORMModuleID);
                        Console.WriteLine("Removing Required Sync for UserSCORMModuleID = " + userSCORMModuleID.ToString());
                    }
                }
            }

            /// <summary>
            /// Constant-time membership test, still locked because HashSet&lt;T&gt; cannot be read
            /// during another thread's write.
            /// </summary>
            public static bool CheckRequireSync(int aUserSCORMModuleID) 
            {
                lock (m_locker)
                    return m_requireSyncIDSet.Contains(aUserSCORMModuleID);
            }
            
            /// <summary>
            /// Created on first use of UserSCORMModule and changed only under m_locker.
            /// </summary>
            private static HashSet<int> m_requireSyncIDSet = new HashSet<int>();
        }
        /// <summary>
        /// Flags for user SCORM item IDs, with the same HashSet-backed behaviour as
        /// UserSCORMModule.
        /// </summary>
        public static class UserSCORMItem
        {
            public static void SetRequireSync(int aUserSCORMItemID) 
            {
                lock (m_locker)
                {
                    if (!m_requireSyncIDSet.Contains(aUserSCORMItemID))
                    {
                        m_requireSyncIDSet.Add(aUserSCORMItemID);
                        Console.WriteLine("Setting Required Sync for UserSCORMItemID = " + aUserSCORMItemID.ToString());
                    }
                }
            }

            /// <summary>
            /// Each ID in the input is added once; ones already present produce no output.
            /// </summary>
            public static void SetRequireSync(List<int> aUserSCORMItemIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userSCORMItemID in aUserSCORMItemIDList)
                    {
                        if (!m_requireSyncIDSet.Contains(userSCORMItemID))
                        {
                            m_requireSyncIDSet.Add(userSCORMItemID);
                            Console.WriteLine("Setting Required Sync for UserSCORMItemID = " + userSCORMItemID.ToString());
                        }
                    }
                }
            }

            /// <summary>
            /// Safe to call for an ID that was never flagged; only the console line results.
            /// </summary>
            public static void RemoveRequireSync(int aUserSCORMItemID) 
            {
                lock (m_locker)
                {
                    m_requireSyncIDSet.Remove(aUserSCORMItemID);
                    Console.WriteLine("Removing Required Sync for UserSCORMItemID = " + aUserSCORMItemID.ToString());
                }
            }

            public static void RemoveRequireSync(List<int> aUserSCORMItemIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userSCORMItemID in aUserSCORMItemIDList)
                    {
                        m_requireSyncIDSet.Remove(userSCORMItemID);
                        Console.WriteLine("Removing Required Sync for UserSCORMItemID = " + userSCORMItemID.ToString());
                    }
                }
            }

            /// <summary>
            /// Reports whether the item ID is currently flagged.
            /// </summary>
            public static bool CheckRequireSync(int aUserSCORMItemID) 
            {
                lock (m_locker)
                    return m_requireSyncIDSet.Contains(aUserSCORMItemID);
            }
            
            private static HashSet<int> m_requireSyncIDSet = new HashSet<int>();
        }

        /// <summary>
        /// Flags for user assignment IDs, with the same HashSet-backed behaviour as
        /// UserSCORMModule.
        /// </summary>
        public static class UserAssignment
        {
            public static void SetRequireSync(int aUserAssignmentID) 
            {
                lock (m_locker)
                {
                    if (!m_requireSyncIDSet.Contains(aUserAssignmentID))
                    {
                        m_requireSyncIDSet.Add(aUserAssignmentID);
                        Console.WriteLine("Setting Required Sync for UserAssignmentID = " + aUserAssignmentID.ToString());
                    }
                }
            }

            /// <summary>
            /// The lock covers the whole loop, so a concurrent CheckRequireSync sees the state from
            /// before or after the batch.
            /// </summary>
            public static void SetRequireSync(List<int> aUserAssignmentIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userAssignmentID in aUserAssignmentIDList)
                    {
                        if (!m_requireSyncIDSet.Contains(userAssignmentID))
                        {
                            m_requireSyncIDSet.Add(userAssignmentID);
                            Console.WriteLine("Setting Required Sync for UserAssignmentID = " + userAssignmentID.ToString());
                        }
                    }
                }
            }

            public static void RemoveRequireSync(int aUserAssignmentID) 
            {
                lock (m_locker)
                {
                    m_requireSyncIDSet.Remove(aUserAssignmentID);
                    Console.WriteLine("Removing Required Sync for UserAssignmentID = " + aUserAssignmentID.ToString());
                }
            }

            /// <summary>
            /// Removes every ID in the given list under one lock, logging each.
            /// </summary>
            public static void RemoveRequireSync(List<int> aUserAssignmentID) 
            {
                lock (m_locker)
                {
                    foreach(int userAssignmentID in aUserAssignmentID)
                    {
                        m_requireSyncIDSet.Remove(userAssignmentID);
                        Console.WriteLine("Removing Required Sync for UserAssignmentID = " + userAssignmentID.ToString());
                    }
                }
            }

            /// <summary>
            /// Locked membership test on the assignment set.
            /// </summary>
            public static bool CheckRequireSync(int aUserAssignmentID) 
            {
                lock (m_locker)
                    return m_requireSyncIDSet.Contains(aUserAssignmentID);
            }
            
            private static HashSet<int> m_requireSyncIDSet = new HashSet<int>();
        }

        /// <summary>
        /// Flags for user exam quiz IDs. The field is named as a list but is a HashSet&lt;int&gt;,
        /// so lookups here run in about constant time like the SCORM and assignment classes.
        /// </summary>
        public static class UserExamQuiz
        {
            /// <summary>
            /// Adds and logs the ID only if it is not already flagged.
            /// </summary>
            public static void SetRequireSync(int aUserExamQuizID) 
            {
                lock (m_locker)
                {
                    if (!m_requireSyncIDList.Contains(aUserExamQuizID))
                    {
                        m_requireSyncIDList.Add(aUserExamQuizID);
                        Console.WriteLine("Setting Required Sync for UserExamQuizID = " + aUserExamQuizID.ToString());
                    }
                }
            }

            /// <summary>
            /// Repeated IDs in the input are stored and logged once.
            /// </summary>
            public static void SetRequireSync(List<int> aUserExamQuizIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userExamQuizID in aUserExamQuizIDList)
                    {
                        if (!m_requireSyncIDList.Contains(userExamQuizID))
                        {
                            m_requireSyncIDList.Add(userExamQuizID);
                            Console.WriteLine("Setting Required Sync for UserExamQuizID = " + userExamQuizID.ToString());
                        }
                    }
                }
            }

            /// <summary>
            /// Logs the removal even when the ID was not flagged.
            /// </summary>
            public static void RemoveRequireSync(int aUserExamQuizID) 
            {
                lock (m_locker)
                {
                    m_requireSyncIDList.Remove(aUserExamQuizID);
                    Console.WriteLine("Removing Required Sync for UserExamQuizID = " + aUserExamQuizID.ToString());
                }
            }

            /// <summary>
            /// Each element is removed in order under the shared lock.
            /// </summary>
            public static void RemoveRequireSync(List<int> aUserExamQuizIDList) 
            {
                lock (m_locker)
                {
                    foreach(int userExamQuizID in aUserExamQuizIDList)
                    {
                        m_requireSyncIDList.Remove(userExamQuizID);
                        Console.WriteLine("Removing Required Sync for UserExamQuizID = " + userExamQuizID.ToString());
                    }
                }
            }

            /// <summary>
            /// True only while the quiz ID is flagged.
            /// </summary>
            public static bool CheckRequireSync(int aUserExamQuizID) 
            {
                lock (m_locker)
                    return m_requireSyncIDList.Contains(aUserExamQuizID);
            }
            
            /// <summary>
            /// Despite the name, a HashSet&lt;int&gt;; guarded by m_locker like every other
            /// collection here.
            /// </summary>
            private static HashSet<int> m_requireSyncIDList = new HashSet<int>();
        }
    }
}
