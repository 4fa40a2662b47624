/*
 * Supplies the fixed client settings that the app reads through IAppConfig: version, feature
 * switches, page addresses, support text, themes and languages. Each getter computes its value
 * when read and needs no setup, so callers need no call order. The only state is the two cached
 * theme objects. The server base addresses are resolved from the process environment on each read,
 * so a change to the variable takes effect on the next read.
 */
using static MelviTec.AppConfig;
using System;
using System.Collections.Generic;

namespace ELMETOR.Droid
{
    /// <summary>
    /// Fixed settings for this client. Properties return constants, except the three base
    /// addresses and the sign-up page (see ServerURL), the two themes, which are built once and
    /// cached, and the language list, which is rebuilt on each read.
    /// </summary>
    public class Implementation_AppConfig : IAppConfig
    {
        /// <summary>
        /// Filled lazily by the theme getters below, and null until the first read.
        /// </summary>
        LoginScreenTheme m_loginScreenTheme;
        FlyoutNavTheme m_flyoutNavTheme;

        #region IAppConfig
        public string Version { get { return "2.7.2"; } }

        public string ClientName { get { return "ELMETOR"; } }

        /// <summary>
        /// Path.Combine joins with the platform separator, giving "Library/Application
        /// Support/Assets" on Android.
        /// </summary>
        public string AssetFolderRelativePath { get { return System.IO.Path.Combine("Library", "Application Support", "Assets"); } }

        /// <summary>
        /// The environment variable ELMETOR_SERVER_URL (e.g. "http://127.0.0.1:5080/") points the
        /// three base addresses (and so the sign-up page on the site) at another server; unset, they stay at the fixed addresses.
        /// </summary>
        string ServerURL { get { return Environment.GetEnvironmentVariable("ELMETOR_SERVER_URL"); } }

        public string BaseWebserviceURL { get { return ServerURL is null ? "https://services.portal.example/api/2.7/" : ServerURL + "api/2.7/"; } }
        /// <summary>
        /// Unlike the service address, these two take the override as it is, with no path appended.
        /// </summary>
        public string BaseAuthenticationURL { get { return ServerURL ?? "https://services.portal.example/"; } }
        public string BaseSiteURL { get { return ServerURL ?? "https://site.portal.example/"; } }

        public bool IsProduction { get { return true; } }

        public bool AllowPurchaseFromMobileApp { get { return false; } }

        public bool ShowLogScreen { get { return false;} }

        public bool DoRemoteNotifications { get { return false;} }

        public bool DoCourseCatalog { get { return false;} }

        public bool NoCatalog_ShowAllAvailableCourse { get { return true; } }

        public ApplicationMode CurrentApplicationMode { get { return ApplicationMode.OnlineLearning;} }

        public string DatabaseName { get { return "Learning.db3";} }

        /// <summary>
        /// This is a fixed address and does not follow the environment override.
        /// </summary>
        public string PasswordRecoveryURL { get { return "https://site.portal.example/Public/PasswordRecovery.aspx"; } }

        public string SignUpURL { get { return BaseSiteURL + "Public/Registration.aspx"; } }

        /// <summary>
        /// The SSO and exam purchase addresses are empty strings rather than null.
        /// </summary>
        public string SSOLoginURL { get { return ""; } }

        public string SSOLogoutURL { get{return ""; } }

        public string ExamPurchaseURL { get { return ""; } }

        public string SupportViewText { get { return "Please use contact us on the about us screen to contact our representative"; }}

        public string AboutViewText { get { return String.Empty; } }

        public bool OutputLogToConsole { get { return true;} }

        public LoginScreenTheme LoginScreenTheme
        {
            get
            {
                // The first read builds the theme, and every later read returns that same
                // instance, so all callers share one object.
                if (m_loginScreenTheme is null)
                {
                    m_loginScreenTheme = new LoginScreenTheme("#CCDCED", "#002C5C", "#000000",
                                              "#000000", "#000000", "#000000",
                                              "#808080", "#002C5C",
                                              0.65f, 0.95f, 0.05f,
                                              "#85b8ed", "#FFFFFF");
                    return m_loginScreenTheme;
                }
            return m_loginScreenTheme;
            }
        }

        public FlyoutNavTheme FlyoutNavTheme
        {
            get
            {
                // Uses the same lazy pattern as LoginScreenTheme, and the image arguments are
                // relative paths.
                if (m_flyoutNavTheme is null)
                {

                    m_flyoutNavTheme = new FlyoutNavTheme("Images/ClientImages/FlyoutNav-BG-Yellow.png", "#D0D0D0",
                                                            "Images/Icon-Book.png", "Images/Intro-Video.png",
                                                            "Images/Icon-Gear.png", "Images/Icon-Lifebuoy.png",
                                                            "Images/Icon-Message.png", "Images/Icon-Favorite-Border.png",
                                                            "Images/Icon-Beaker.png", "Images/Icon-Logout.png",
                                                            "#000000", "#000000");
                    return m_flyoutNavTheme;

                }
                return m_flyoutNavTheme;
            }
        }

        public bool DoDisplayCredit { get { return false; } }

        public List<MelviTec.LanguageManager.Language> AvailableLanguages
        {
            get
            {
                // A new list is built on each read, so a caller that edits its copy leaves other
                // callers' lists, and the order English, Spanish, Chinese, untouched.
                List<MelviTec.LanguageManager.Language> x = new List<MelviTec.LanguageManager.Language>();
                x.Add(MelviTec.LanguageManager.Language.English);
                x.Add(MelviTec.LanguageManager.Language.Spanish);
                x.Add(MelviTec.LanguageManager.Language.Chinese);
                return x;
            }
        }

        public string LanguageLocalizationFolderPath { get { return "";} }
        #endregion
    }
}
