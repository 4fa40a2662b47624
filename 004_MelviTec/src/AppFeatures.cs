/*
 * Holds client feature flags, read once from the stored client settings into a lazily created
 * singleton reached through ConfigData. It also offers a static check that every ClientSettingCode
 * enum value has a stored setting. Flags are not reloaded after the first successful read.
 */
using System;
using MelviTec.BusinessModel;

namespace MelviTec
{
    public class AppFeatures
    {
        private static AppFeatures _instance;

        /// <summary>
        /// Get whether the exam description should be prompted
        /// </summary>
        public bool PromptExamDescription { get; private set; }

        /// <summary>
        /// To get instance of Config Data
        /// </summary>
        public static AppFeatures ConfigData
        {
            get
            {
                // If the constructor throws, _instance stays null, so the next ConfigData access
                // retries the database read.
                if (_instance == null)
                {
                    _instance = new AppFeatures();
                }
                return _instance;

            }
        }

        /// <summary>
        /// To read config information from the database
        /// </summary>
        private AppFeatures()
        {
            GetConfigurationFromDatabase();
        }

        /// <summary>
        /// To get all configuration from database
        /// </summary>
        private void GetConfigurationFromDatabase()
        {
            var _clientSettingDict = MelviTec.BusinessModel.ClientSetting.GetClientSettingCodeValueDictionary();

            try
            {
                // A missing key 5 or a null value throws and is rewrapped below. Only TRUE in any
                // letter case enables the flag; any other text disables it.
                string promptExamDescriptionString = _clientSettingDict[5];
                if(promptExamDescriptionString.ToUpper() == "TRUE")
                {
                    PromptExamDescription = true;
                }
                else
                {
                    PromptExamDescription = false;
                }
            }
            catch(Exception e)
            {
                throw new Exception("Unable to parse PromptExamDescription Setting, cause: " + e.ToString());
            }
        }

        public static bool VerifyAppFeatureData()
        {
            var _clientSettingDict = MelviTec.BusinessModel.ClientSetting.GetClientSettingCodeValueDictionary();
            if(_clientSettingDict != null && _clientSettingDict.Count > 0)
            {
                var _clientSettingEnumArray = Enum.GetValues(typeof(Constant.ClientSetting.ClientSettingCode));
                // Each enum value is unboxed as int. The first missing code is logged and returns
                // false, and a null or empty dictionary also returns false.
                foreach (int enumCode in _clientSettingEnumArray)
                {
                    if (!_clientSettingDict.ContainsKey(enumCode))
                    {
                        AppLogger.Info("Cannot find settingcode : " + enumCode.ToString());
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
