// Stand-in for the learning platform's web service: opening and downloading a course (enrolment, its content, its
// evaluation and assignments, the user's progress on it) and the pages, media and packages it links to.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace MelviTec.Server
{
    public static class ActivityRoutes
    {
        public static Dictionary<string, object> UserAssignmentData(Store aStore, List<long> aEnrolmentIDs)
        {
            List<Row> lUserAssignments = aStore.In("UserAssignment", "UserLearningActivityID", aEnrolmentIDs);
            List<Row> lUserAssignmentDocuments = aStore.In("UserAssignmentDocument", "UserAssignmentID", lUserAssignments.Select(x => (long)x.Int("UserAssignmentID")));
            List<long> lDocumentIDs = lUserAssignmentDocuments.Select(x => (long)x.Int("DocumentID"))
                .Concat(lUserAssignments.Where(x => x.NInt("FeedbackDocumentID") != null).Select(x => (long)x.Int("FeedbackDocumentID"))).ToList();
            return new Dictionary<string, object>
            {
                ["DocumentList"] = aStore.In("Document", "DocumentID", lDocumentIDs),
                ["UserAssignmentList"] = lUserAssignments,
                ["UserAssignmentDocumentList"] = lUserAssignmentDocuments,
            };
        }

        /// <summary>
        /// The user's module and section progress and SCORM tracking for a set of enrolments.
        /// </summary>
        public static Dictionary<string, object> UserProgressData(Store aStore, List<long> aEnrolmentIDs)
        {
            List<Row> lModules = aStore.In("UserLearningActivityModule", "UserLearningActivityID", aEnrolmentIDs);
            List<Row> lScormModules = aStore.In("UserSCORMModule", "UserLearningActivityID", aEnrolmentIDs);
            List<Row> lScormItems = aStore.In("UserSCORMItem", "UserSCORMModuleID", lScormModules.Select(x => (long)x.Int("UserSCORMModuleID")));
            List<long> lScormItemIDs = lScormItems.Select(x => (long)x.Int("UserSCORMItemID")).ToList();
            List<Row> lInteractions = aStore.In("UserSCORMItemInteraction", "UserSCORMItemID", lScormItemIDs);
            return new Dictionary<string, object>
            {
                ["UserLearningActivityModules"] = lModules,
                ["UserLearningActivityModuleSections"] = aStore.In("UserLearningActivityModuleSection", "UserLearningActivityModuleID", lModules.Select(x => (long)x.Int("UserLearningActivityModuleID"))),
                ["UserSCORMModuleList"] = lScormModules,
                ["UserSCORMItemList"] = lScormItems,
                ["UserScormItemInteractionList"] = lInteractions,
                ["UserScormItemObjectiveList"] = aStore.In("UserSCORMItemObjective", "UserSCORMItemID", lScormItemIDs),
                ["UserScormItemInteractionObjectiveList"] = aStore.In("UserSCORMItemInteractionObjective", "UserSCORMItemInteractionID", lInteractions.Select(x => (long)x.Int("UserSCORMItemInteractionID"))),
            };
        }
    }
}
