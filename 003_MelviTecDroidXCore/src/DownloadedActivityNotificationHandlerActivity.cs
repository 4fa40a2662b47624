/*
 * A history-less activity opened from a notification. OnStart requires both the fromNotification
 * and LearningActivityID extras, looks up that learning activity for the logged-in user and hands
 * it to NavigationUtility.OpenActivity. It finishes itself instead when an extra is missing, the
 * flag is false or no match exists.
 */
using Android.App;
using MelviTec.BusinessModel;

namespace MelviTec.DroidXCore
{
    [Activity(
        Label = "Notification Handler",
        NoHistory = true,
        Theme = "@style/OasisTheme.Activity")]
    public class DownloadedActivityNotificationHandlerActivity : Activity
    {
        #region Screen Life Cycle & State

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (Intent.HasExtra("fromNotification") && Intent.HasExtra("LearningActivityID"))
            {
                bool fromNotification = Intent.GetBooleanExtra("fromNotification", false);
                int learningActivityID = Intent.GetIntExtra("LearningActivityID", 0);

                UserLearningActivity localUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(AppSession.LoggedInUser.UserID, learningActivityID);

                if (fromNotification && localUserLearningActivity != null)
                {
                    // It does not finish here; NoHistory removes it from the back stack once the
                    // user leaves it.
                    NavigationUtility.OpenActivity(localUserLearningActivity, null, null, false, true);
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                Finish();
            }
        }

        #endregion
    }
}
