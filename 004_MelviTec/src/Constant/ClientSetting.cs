/*
 * Maps each client setting code to how it is stored and to the key string used to look it up.
 * GetClientSettingTypeBySettingCode places a code in one of three storage kinds.
 * GetClientSettingNameBySettingCode returns its key from the private name table. Three codes are
 * platform specific: their keys are built per device by swapping the "Platform" prefix for "IOS"
 * or "Android", so those lookups need device info. Both lookups throw for any code value they do
 * not list. The only shared state is the fixed list of platform-specific codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.Constant
{
	public class ClientSetting
	{
		/// <summary>
		/// Key strings for each setting. Several differ from the enum member name, so the code's
		/// name cannot stand in for the key: IntroVideoRemoteURL's key is
		/// "Media_IntroductionVideoURL" and CEUScale's is "Accreditation_CEUScale". The three
		/// Platform-prefixed keys are templates and are never returned as written.
		/// </summary>
		private class ClientSettingName
		{
			public const string UseExternalShoppingCart = "UseExternalShoppingCart";
			public const string PlatformLatestAppVersion = "PlatformLatestAppVersion";
			public const string PlatformLastSupportedAppVersion = "PlatformLastSupportedAppVersion";
			public const string PlatformAppDownloadPath = "PlatformAppDownloadPath";
            public const string PromptExamDescription = "PromptExamDescription";
			public const string IntroVideoLocalFilePath = "IntroVideoLocalFilePath";
			public const string IntroVideoRemoteURL = "Media_IntroductionVideoURL";
			public const string IntroVideoCoverLocalFilePath = "IntroVideoCoverLocalFilePath";
			public const string IntroVideoCoverRemoteURL = "Media_IntroductionVideoCoverURL";
			public const string KioskModeMobileSyncInterval = "KioskModeMobileSyncInterval";
            public const string QuestionRemediationField1Alias = "Question_RemediationField1Alias";
			public const string QuestionRemediationField2Alias = "Question_RemediationField2Alias";
			public const string AccreditationManualRequestIncrement = "Accreditation_ManualRequestIncrement";
			public const string WebTextExaminationModeInstruction = "WebText_ExaminationModeInstruction";
			public const string WebTextLearningModeInstruction = "WebText_LearningModeInstruction";
			public const string PasswordRecoveryUrl = "PasswordRecoveryUrl";
			public const string CEUScale = "Accreditation_CEUScale";
		}

		/// <summary>
		/// Storage kind of a setting. By the switch below, only the two local file path codes are
		/// LocalOnly, seven codes are RemoteSystemSetting and the other eight are
		/// RemoteConfiguration.
		/// </summary>
		public enum ClientSettingType
		{
			LocalOnly = 1, 
			RemoteSystemSetting = 2, 
			RemoteConfiguration = 3 
		}

		/// <summary>
		/// Values 1 to 17 are explicit, so a stored or cast integer maps to a fixed code. A value
		/// outside this range falls to the default branch of both lookups and throws.
		/// </summary>
		public enum ClientSettingCode
		{
			UseExternalShoppingCart = 1,
			PlatformLatestAppVersion = 2,
			PlatformLastSupportedAppVersion = 3,
			PlatformAppDownloadPath = 4,
			PromptExamDescription = 5,
			IntroVideoLocalFilePath = 6,
			IntroVideoRemoteURL = 7,
			IntroVideoCoverLocalFilePath = 8,
			IntroVideoCoverRemoteURL = 9,
			KioskModeMobileSyncInterval = 10,
			QuestionRemediationField1Alias = 11,
			QuestionRemediationField2Alias = 12,
			AccreditationManualRequestIncrement = 13,
			WebTextExaminationModeInstruction = 14,
			WebTextLearningModeInstruction = 15,
			PasswordRecoveryUrl = 16,
			CEUScale = 17
		}

        /// <summary>
        /// Codes whose key depends on the device platform. Membership only makes the name lookup
        /// demand device info; the prefix substitution is written into each of their switch cases.
        /// A new platform-specific code therefore needs both an entry here and a Replace call in
        /// its case.
        /// </summary>
        private static List<ClientSettingCode> m_platformSpecificClientSettingCodeList = new List<ClientSettingCode>() {
            ClientSettingCode.PlatformAppDownloadPath,
            ClientSettingCode.PlatformLatestAppVersion,
            ClientSettingCode.PlatformLastSupportedAppVersion
        };

        /// <summary>
        /// Returns the storage kind through a switch with one case per code, e.g.
        /// KioskModeMobileSyncInterval gives RemoteSystemSetting while CEUScale gives
        /// RemoteConfiguration. A new enum member with no case here compiles but throws at run
        /// time.
        /// </summary>
        public static ClientSettingType GetClientSettingTypeBySettingCode(ClientSettingCode aSettingCode)
        {
            switch (aSettingCode)
            {
                case ClientSettingCode.UseExternalShoppingCart:
                    return ClientSettingType.RemoteSystemSetting;
                case ClientSettingCode.PlatformLatestAppVersion:
                    return ClientSettingType.RemoteSystemSetting;
                case ClientSettingCode.PlatformLastSupportedAppVersion:
                    return ClientSettingType.RemoteSystemSetting;
                case ClientSettingCode.PlatformAppDownloadPath:
                    return ClientSettingType.RemoteSystemSetting;
                case ClientSettingCode.PromptExamDescription:
                    return ClientSettingType.RemoteSystemSetting;
                case ClientSettingCode.IntroVideoLocalFilePath:
                    return ClientSettingType.LocalOnly;
                case ClientSettingCode.IntroVideoRemoteURL:
                    return ClientSettingType.RemoteConfiguration;
                case ClientSettingCode.IntroVideoCoverLocalFilePath:
                    return ClientSettingType.LocalOnly;
                case ClientSettingCode.IntroVideoCoverRemoteURL:
                    return ClientSettingType.RemoteConfiguration;
                case ClientSettingCode.KioskModeMobileSyncInterval:
                    return ClientSettingType.RemoteSystemSetting;
                case ClientSettingCode.QuestionRemediationField1Alias:
                    return ClientSettingType.RemoteConfiguration;
                case ClientSettingCode.QuestionRemediationField2Alias:
                    return ClientSettingType.RemoteConfiguration;
                case ClientSettingCode.AccreditationManualRequestIncrement:
                    return ClientSettingType.RemoteConfiguration;
                case ClientSettingCode.WebTextExaminationModeInstruction:
                    return ClientSettingType.RemoteConfiguration;
                case ClientSettingCode.WebTextLearningModeInstruction:
                    return ClientSettingType.RemoteConfiguration;
                case ClientSettingCode.PasswordRecoveryUrl:
                    return ClientSettingType.RemoteSystemSetting;
                case ClientSettingCode.CEUScale:
                    return ClientSettingType.RemoteConfiguration;
                default:
                    throw new System.Exception("Unrecognized setting code to type value");
            }
        }

        /// <summary>
        /// Gets the client setting name by setting code.
        /// Device Info is required for platform specific settings.
        /// </summary>
        /// <returns>The client setting name by setting code.</returns>
        /// <param name="aSettingCode">A setting code.</param>
        /// <param name="deviceInfo">Device info (required for platform specific settings).</param>
        public static string GetClientSettingNameBySettingCode(ClientSettingCode aSettingCode, AppSession.DeviceInfo deviceInfo = null)
        {
            // Stays null for codes outside the platform list. It is read only in the three
            // platform cases, where the check below has already set it.
            string platformString = null;

            // This check runs before the switch, so a platform code passed without device info
            // throws even though the name table holds its key.
            if (m_platformSpecificClientSettingCodeList.Contains(aSettingCode))
            {
                if (deviceInfo != null)
                {
                    // Any device not reported as iOS is treated as Android. For example,
                    // PlatformLatestAppVersion becomes "IOSLatestAppVersion" on iOS and
                    // "AndroidLatestAppVersion" otherwise.
                    platformString = deviceInfo.IsIOSDevice ? "IOS" : "Android";
                }
                else
                {
                    // Callers may omit deviceInfo only for the fourteen codes outside the platform
                    // list.
                    throw new System.Exception("Device Info is required for platform specific settings");
                }
            }

            switch (aSettingCode)
            {
                case ClientSettingCode.UseExternalShoppingCart:
                    return ClientSettingName.UseExternalShoppingCart;
                case ClientSettingCode.PlatformLatestAppVersion:
                    return ClientSettingName.PlatformLatestAppVersion.Replace("Platform", platformString);
                case ClientSettingCode.PlatformLastSupportedAppVersion:
                    return ClientSettingName.PlatformLastSupportedAppVersion.Replace("Platform", platformString);
                case ClientSettingCode.PlatformAppDownloadPath:
                    return ClientSettingName.PlatformAppDownloadPath.Replace("Platform", platformString);
                case ClientSettingCode.PromptExamDescription:
                    return ClientSettingName.PromptExamDescription;
                case ClientSettingCode.IntroVideoLocalFilePath:
                    return ClientSettingName.IntroVideoLocalFilePath;
                case ClientSettingCode.IntroVideoRemoteURL:
                    return ClientSettingName.IntroVideoRemoteURL;
                case ClientSettingCode.IntroVideoCoverLocalFilePath:
                    return ClientSettingName.IntroVideoCoverLocalFilePath;
                case ClientSettingCode.IntroVideoCoverRemoteURL:
                    return ClientSettingName.IntroVideoCoverRemoteURL;
                case ClientSettingCode.KioskModeMobileSyncInterval:
                    return ClientSettingName.KioskModeMobileSyncInterval;
                case ClientSettingCode.QuestionRemediationField1Alias:
                    return ClientSettingName.QuestionRemediationField1Alias;
                case ClientSettingCode.QuestionRemediationField2Alias:
                    return ClientSettingName.QuestionRemediationField2Alias;
                case ClientSettingCode.AccreditationManualRequestIncrement:
                    return ClientSettingName.AccreditationManualRequestIncrement;
                case ClientSettingCode.WebTextExaminationModeInstruction:
                    return ClientSettingName.WebTextExaminationModeInstruction;
                case ClientSettingCode.WebTextLearningModeInstruction:
                    return ClientSettingName.WebTextLearningModeInstruction;
                case ClientSettingCode.PasswordRecoveryUrl:
                    return ClientSettingName.PasswordRecoveryUrl;
                case ClientSettingCode.CEUScale:
                    return ClientSettingName.CEUScale;
                default:
                    // Reached only by a code value outside the listed members, such as one cast
                    // from an unknown integer.
                    throw new System.Exception("Unrecognized setting code to name value");
            }
        }
	}
}
