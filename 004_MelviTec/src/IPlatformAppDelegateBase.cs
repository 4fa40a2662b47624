/*
 * Platform hooks for home reload, battery level, version prompts and toast messages.
 */
namespace MelviTec
{
	public interface IPlatformAppDelegateBase
	{
		void ReloadHomePage();
		string GetBatteryLevel();
		void OpenUnsupportedVersionView();
		void ShowUpgradeAvailableDialog();
		void ShowToast(string aMessage);
	}
}
