/*
 * Backs an in-app purchase web page for one learning activity. It builds the page URL from the
 * user's and the activity's main-system IDs and handles the JSON message the page posts back. On a
 * success message whose IDs match, it grants access on the stored access rows, and also on the
 * bundle contents when the activity is a bundle. It then saves the rows, closes the current screen
 * and shows a success alert; any other message shows a failure alert.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	public class PurchaseWebViewModel
	{
		private const String c_loadingPageBackgroundColor = "#CC2E92B3";
		private const String c_loadingLabelFontColor = "#FFFFFF";

		public String Title { get; private set; }
		public String PurchaseUrl { get; private set; }
		public User CurrentUser { get; private set; }
		public LearningActivity PurchaseLearningActivity { get; private set; }

		public String LoadingPageBackgroundColor { get; private set; }
		public String LoadingLabelFontColor { get; private set; }
		public String LoadingLabelText { get { return LanguageManager.LocalizedWord.LoadingCourse; } }
		public LocalWebServer.WebServer Webserver { get; private set; }

		public PurchaseWebViewModel(User aUser, LearningActivity LearningActivity)
		{
			Title = LanguageManager.LocalizedWord.PurchaseCourse;
			// TrimEnd removes every trailing slash from the base URL, so joining it with
			// "/Public/..." leaves a single separator. The query sends MainSystemID values, not
			// the local IDs.
			PurchaseUrl = $"{AppConfig.BaseSiteURL.TrimEnd("/".ToCharArray())}/Public/MobileAppPurchaseLearningActivity.aspx?UserID={aUser.MainSystemID}&LearningActivityID={LearningActivity.MainSystemID}";
			CurrentUser = aUser;
			PurchaseLearningActivity = LearningActivity;
			LoadingPageBackgroundColor = c_loadingPageBackgroundColor;
			LoadingLabelFontColor = c_loadingLabelFontColor;
		}

		public void HandleScriptMessage(JObject aRequestJson)
		{
			// Only the exact string "Success" counts as success; a missing field or any other
			// value takes the failure branch.
			var _returnValue = aRequestJson.Value<String>("returnValue");
			if (_returnValue == "Success")
			{
				// Both IDs are read as strings and parsed; a missing or non-numeric value makes
				// Int32.Parse throw.
				var _userID = Int32.Parse(aRequestJson.Value<String>("userID"));
				var _learningActivityID = Int32.Parse(aRequestJson.Value<String>("learningActivityID"));
				// The posted IDs are matched against the main-system IDs, while the lookups below
				// use the local UserID and LearningActivityID.
				if (CurrentUser.MainSystemID == _userID
					&& PurchaseLearningActivity.MainSystemID == _learningActivityID)
				{
					//LearningActivityAccess
					var _LearningActivityAccessList = LearningActivityAccess.GetLearningActivityAccessListByUserIDAndLearningActivityID(CurrentUser.UserID, PurchaseLearningActivity.LearningActivityID);

					// Only the purchased activity's own rows are set to show in My Activities; the
					// bundle contents below get access but not that flag.
					foreach (var _LearningActivityAccess in _LearningActivityAccessList)
					{
						_LearningActivityAccess.DoRequirePurchase = false;
						_LearningActivityAccess.HasAccess = true;
						_LearningActivityAccess.DoShowInMyActivities = true;
					}

					LearningActivityAccess.SaveAll(_LearningActivityAccessList);

					if (PurchaseLearningActivity.LearningActivityTypeID == 8) //Course Bundle
					{
						var _learningActivityBundleList = LearningActivityBundle.GetLearningActivityBundlesByBundleParentLearningActivityID(PurchaseLearningActivity.LearningActivityID);

						var _activityBundleContentIDList = _learningActivityBundleList
							.Select(x => x.BundleContentLearningActivityID)
							.ToList();

						// Bundle contents are matched against the user's existing access rows; a
						// content activity without a row gets no new row.
						var _userLearningActivityList = LearningActivityAccess.GetLearningActivityAccesssByUserID(CurrentUser.UserID);

						var _bundleContentUserLearningActivityList = _userLearningActivityList
							.Where(x => _activityBundleContentIDList.Contains(x.LearningActivityID))
							.ToList();

						foreach (var _userLearningActivity in _bundleContentUserLearningActivityList)
						{
							_userLearningActivity.DoRequirePurchase = false;
							_userLearningActivity.HasAccess = true;
						}

						LearningActivityAccess.SaveAll(_bundleContentUserLearningActivityList);
					}

					// The purchase screen is dismissed before the success alert is shown.
					NavigationUtility.DismissCurrentController(true, null);

					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.PurchaseSuccessful, LanguageManager.LocalizedInstruction.PurchaseSuccessful, LanguageManager.LocalizedButton.OK);
				}
				else
				{
					DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.PurchaseFailed, LanguageManager.LocalizedInstruction.PurchaseNotSuccessful, LanguageManager.LocalizedButton.OK);
				}
			}
			else
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.PurchaseFailed, LanguageManager.LocalizedInstruction.PurchaseNotSuccessful, LanguageManager.LocalizedButton.OK);
			}
		}
	}
}
