/*
 * Picks which section of a user's activity list a screen shows and forwards taps on its
 * activities. The constructor loads the list for the current application mode and selects the
 * section for the given track; clicks are passed to the activity data objects together with the
 * user loaded here.
 */
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.ViewModel
{
    public class ActivityListViewModel
    {
        private const string c_BackgroundColor = "#E6E6E6";

        public ActivitySectionAndListData SelectedTrack { get; set; }

        public List<ActivitySectionAndListData.ActivityData> SelectedTrackActivityList
        {
            get { return SelectedTrack.ActivityDataList; }
        }

        public int UserID { get; private set; }
        public int? TrackID { get; private set; }
        public User m_user { get; private set; }
        public string BackgroundColor { get; private set; }

        public ActivityListViewModel(int aUserID, int? aLearningActivityTrackID)
        {
            UserID = aUserID;
            TrackID = aLearningActivityTrackID;

            //Initialize..
            SelectedTrack = GetActivityListData(aLearningActivityTrackID);

            m_user = User.GetUserByUserID(UserID);
            BackgroundColor = c_BackgroundColor;
        }

        private ActivitySectionAndListData GetActivityListData(int? aLearningActivityTrackID)
        {
            ActivitySectionAndListData lActivityListData = new ActivitySectionAndListData();
            List<ActivitySectionAndListData> lActivityListDataList;

            // Kiosk mode needs AppSession.SelectedProgramEvent to be set; other modes use the
            // standard list.
            if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
            {
                lActivityListDataList = ActivitySectionAndListData.GetKioskModeActivityList(UserID, AppSession.SelectedProgramEvent.ProgramEventID, AppSettings.IsEventKioskMode);
            }
            else
            {
                lActivityListDataList = ActivitySectionAndListData.GetStandardModeActivityList(UserID);
            }

            // With several sections, a null track ID selects the section without a track and a
            // value selects the matching track; FirstOrDefault gives null when none matches. A
            // single section is used whatever the track ID, and an empty list leaves the new empty
            // object.
            if (lActivityListDataList.Count > 1)
            {
                lActivityListData = lActivityListDataList.Where(x => (
                    (aLearningActivityTrackID == null && x.LearningActivityTrackID == null)
                    || (
                    x.LearningActivityTrackID != null
                    && aLearningActivityTrackID != null
                    && x.LearningActivityTrackID.Value == aLearningActivityTrackID.Value))
                ).FirstOrDefault();
            }
            else if (lActivityListDataList.Count == 1)
            {
                lActivityListData = lActivityListDataList[0];
            }

            return lActivityListData;
        }

        public void ItemClicked(ActivitySectionAndListData.ActivityData aActivitySelected)
        {
            aActivitySelected.AccessActivity(m_user, null, null);
        }

        public void AccessNonDownloadedActivity(ActivitySectionAndListData.ActivityData aActivitySelected, bool aOpenDownloadScreen)
        {
            aActivitySelected.AccessNonDownloadedActivity(aOpenDownloadScreen, null, null);
        }
    }

}
