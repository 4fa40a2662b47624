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
		/// The chosen code is stored in settings before the lookup, so it persists even when no
		/// available language matches it; in that case the lookup returns null and the next line
		/// throws.
		/// </summary>
		public void SelectLanguage()
		{
			AppSettings.SelectedLanguage = SelectedLanguageCode;
			var lLanguageInfo = LanguageManager.Instance.AvailableLanguages.Where(x => x.LanguageCode == AppSettings.SelectedLanguage)
											 .FirstOrDefault();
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
