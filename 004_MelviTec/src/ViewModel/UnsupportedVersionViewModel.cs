/*
 * Builds the display data for the screen shown when the app version is below the minimum
 * supported. This data is the localized title, instruction and button text, fixed background and
 * button colours, and the download link read from client settings. All values are set once in the
 * constructor and are read-only afterwards.
 */
using System;

namespace MelviTec.ViewModel
{
    public class UnsupportedVersionViewModel
    {
        public string UnsupportedTitle { get; private set; }
        public string UnsupportedInstruction { get; private set; }

        public string UpgradeApp { get; private set; }
        public string AppLink { get; private set; }
        public string BackgroundColor { get; private set; }
        public string BtnUpgradeBackgroundColor { get; private set; }

        const string c_BackgroundColor = "#333333";
        const string c_BtnUpgradeBackgroundColor = "#0080FF";

        public UnsupportedVersionViewModel()
        {
            // Setting that stores App link when minimum support is not reached.
            var clientSetting = MelviTec.BusinessModel.ClientSetting.GetClientSettingBySettingCode((int)MelviTec.Constant.ClientSetting.ClientSettingCode.PlatformAppDownloadPath);
            // AppLink stays null when the setting is missing or its value is null or empty, so a
            // view binding to it gets no link.
            if (clientSetting != null && !String.IsNullOrEmpty(clientSetting.SettingValue))
            {
                this.AppLink = clientSetting.SettingValue;
            }
            this.UnsupportedTitle = LanguageManager.LocalizedWord.UnsupportedVersion;
            this.UnsupportedInstruction = LanguageManager.LocalizedInstruction.VersionNotSupported;
            this.UpgradeApp = LanguageManager.LocalizedWord.UpgradeNow;
            this.BackgroundColor = c_BackgroundColor;
            this.BtnUpgradeBackgroundColor = c_BtnUpgradeBackgroundColor;
        }
    }
}
