/*
 * Loads the user and the track list for the track selection screen. In kiosk mode it uses the
 * kiosk-mode list for the selected program event, and otherwise the standard list. Clicking a
 * track navigates to that track's activity list.
 */
using System.Collections.Generic;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class TrackSelectionViewModel
    {
        public TrackSelectionViewModel(int aUserID)
        {
            UserID = aUserID;
            CurrentUser = User.GetUserByUserID(UserID);
            Title = "Track Selection";
			// Kiosk mode also needs a selected program event in the session, because its ID is
			// read here.
			if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
			{
				TrackTableViewData = InterfaceModel.ActivitySectionAndListData.GetKioskModeActivityList(UserID, AppSession.SelectedProgramEvent.ProgramEventID, AppSettings.IsEventKioskMode);
			}
			else
			{
				TrackTableViewData = InterfaceModel.ActivitySectionAndListData.GetStandardModeActivityList(UserID);
			}
        }

        public string Title
        {
            get; private set;
        }

        public List<InterfaceModel.ActivitySectionAndListData> TrackTableViewData
        {
            get; private set;
        }

        public int UserID
        {
            get; private set;
        }

        public User CurrentUser
        {
            get; private set;
        }

        public void ItemTrackClicked(int aTrackID)
        {
            // The user is reloaded by UserID at click time rather than reusing CurrentUser.
            NavigationUtility.NavigateToActivityListScreen(User.GetUserByUserID(UserID),
                                                           aTrackID);
        }
    }
}
