using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
	public class SelectLanguageViewModel
	{
		private bool NavigateToLoginPage;

		public SelectLanguageViewModel(bool aNavigateToLoginPage)
		{
			NavigateToLoginPage = aNavigateToLoginPage;
		}

		public string SelectedLanguageCode { get; set; }

		/// <summary>
		/// The chosen code is looked up among the available languages and stored in settings only
		/// when one matches it; otherwise nothing changes.
		/// </summary>
		public void SelectLanguage()
		{
			var lLanguageInfo = LanguageManager.Instance.AvailableLanguages.Where(x => x.LanguageCode == SelectedLanguageCode)
											 .FirstOrDefault();
			if (lLanguageInfo == null)
			{
				return;
			}
			AppSettings.SelectedLanguage = SelectedLanguageCode;
			LanguageManager.Instance.SetLanguage(lLanguageInfo.Language);

			// The flag set at construction picks between first-run flow to login and returning to
			// the menu.
			if (NavigateToLoginPage)
			{
				NavigationUtility.NavigateToLoginScreen(true, true);
			}
			else
			{
				// The flyout menu is rebuilt after dismissal so its labels pick up the newly set
				// language.
				NavigationUtility.DismissCurrentController();
				NavigationUtility.LoadFlyoutMenuNavigationElements(AppSession.LoggedInUser);
			}
		}
	}
}
