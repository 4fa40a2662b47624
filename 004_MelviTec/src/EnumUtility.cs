using System.Threading;

namespace MelviTec
{
    /// <summary>
    /// Seeds the lookup ("enum") tables from the Constant classes.
    /// </summary>
    public static class EnumUtility
    {
        /// <summary>
        /// Held by a Constant.*.SeedEnumTable run. The seeders share static working lists, so two
        /// runs must not interleave; the lock is re-entrant for the thread that holds it.
        /// </summary>
        private static readonly object m_seedLocker = new object();

        public static void ObtainSeedLock()
        {
            Monitor.Enter(m_seedLocker);
        }

        public static void ReleaseSeedLock()
        {
            Monitor.Exit(m_seedLocker);
        }

        /// <summary>
        /// Brings every lookup table in line with its Constant class; safe to run on each start.
        /// </summary>
        public static void SeedAllEnumTable()
        {
            Constant.AssignmentType.SeedEnumTable();
            Constant.DocumentType.SeedEnumTable();
            Constant.ExamQuestionGenerationRule.SeedEnumTable();
            Constant.LearningActivityAssetType.SeedEnumTable();
            Constant.LearningActivityType.SeedEnumTable();
            Constant.QuestionType.SeedEnumTable();
            Constant.SCORMInteractionType.SeedEnumTable();
            Constant.SCORMItemType.SeedEnumTable();
            Constant.SCORMLessonStatus.SeedEnumTable();
            Constant.SCORMTimeLimitAction.SeedEnumTable();
            Constant.TimedReleaseScheduleType.SeedEnumTable();
            Constant.UserExamStatus.SeedEnumTable();
            Constant.UserLearningActivityStatus.SeedEnumTable();
        }
    }
}
