/*
 * Computes a user's progress through a learning activity's evaluation as the fraction of required,
 * non-instruction questions that have at least one saved response. The constructor loads the
 * activity's questions, filters them and collects the distinct answered IDs once.
 * EvaluationProgress and GetProgressEvaluation both divide that answered count by the required
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.InterfaceModel
{
    public class EvaluationDetail
    {
        public UserLearningActivity UserLearningActivity { get; private set; }
        /// <summary>
        /// Not cached: every read calls GetUserActivityEvaluationResponses again, so later reads
        /// can differ from the snapshot the constructor took.
        /// </summary>
        public List<EvaluationResponse> ResponseList => EvaluationResponse.GetUserActivityEvaluationResponses(UserLearningActivity);

        private List<EvaluationQuestion> EvaluationQuestionList { get; set; }
        private List<EvaluationQuestion> EvaluationQuestionListRequireNotInstruction { get; set; }

        private List<int> EvaluationQuestionListRequireNotInstructionID { get; set; }
        private List<int> AnsweredRequireNotInstructionQuestionListID { get; set; }

        private int AnswerQuestionCount => AnsweredRequireNotInstructionQuestionListID.Count;
        /// <summary>
        /// Clamped to 1 so the division never divides by zero; an activity with no required
        /// questions reports 0/1 = 0 progress.
        /// </summary>
        private int TotalQuestionCount => EvaluationQuestionListRequireNotInstructionID.Count < 1 ? 1 : EvaluationQuestionListRequireNotInstructionID.Count;

        public double EvaluationProgress => (double)AnswerQuestionCount / (double)TotalQuestionCount;

        public EvaluationDetail(UserLearningActivity aUserActivity)
        {
            // Must be assigned first, because the question lookup and ResponseList both read it.
            UserLearningActivity = aUserActivity;
            EvaluationQuestionList = EvaluationQuestion.GetEvaluationQuestionsByLearningActivityID(UserLearningActivity.LearningActivityID);
            EvaluationQuestionListRequireNotInstruction = EvaluationQuestionList.Where(x => x.IsRequired && !x.IsInstructionOnly).ToList();
            EvaluationQuestionListRequireNotInstructionID = EvaluationQuestionListRequireNotInstruction.Select(x => x.EvaluationQuestionID).ToList();
            // Kept as a list of distinct IDs, so a question answered by several saved responses
            // is counted once; progress does not exceed 1.0.
            AnsweredRequireNotInstructionQuestionListID = ResponseList.Where(x => EvaluationQuestionListRequireNotInstructionID.Contains(x.EvaluationQuestionID)).Select(x => x.EvaluationQuestionID).Distinct().ToList();
        }

        /// <summary>
        /// Returns the same value as EvaluationProgress, computed inline; for example, 3 answered
        /// of 4 required gives 0.75.
        /// </summary>
        public double GetProgressEvaluation()
        {
            int aAnswersCount = AnsweredRequireNotInstructionQuestionListID.Count;
            int aTotalCount = EvaluationQuestionListRequireNotInstructionID.Count;
            if (aTotalCount < 1) { aTotalCount = 1; }
            return (double)aAnswersCount / (double)aTotalCount;
        }
    }
}
