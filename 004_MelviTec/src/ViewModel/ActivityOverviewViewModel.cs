/*
 * Loads the information entries of a user's learning activity sorted by DisplayOrder, and
 * separately asks Utility for a single HTML page built from the activity ID, so the sorted list
 * and the page come from distinct calls.
 */
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.ViewModel
{
    public class ActivityOverviewViewModel
    {
        public UserLearningActivity UserLearningActivity { get; private set; }
        public List<LearningActivityInformation> LearningActivityInformationList { get; private set; }

        public string SingleHTMLInformation { get; private set; }

        public ActivityOverviewViewModel(UserLearningActivity aUserLearningActivity)
        {
            UserLearningActivity = aUserLearningActivity;
            LearningActivityInformationList = LearningActivityInformation.GetLearningActivityInformationsByLearningActivityID(UserLearningActivity.LearningActivityID);

            //Order by Display Order
            LearningActivityInformationList = LearningActivityInformationList.OrderBy(x => x.DisplayOrder).ToList();

            SingleHTMLInformation = Utility.ConvertToSingleHTMLPage(UserLearningActivity.LearningActivityID);

        }

     
    }
}
