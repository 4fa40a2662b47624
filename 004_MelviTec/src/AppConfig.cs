/*
 * Exposes app-wide settings as static members of AppConfig, most of which forward to an IAppConfig
 * implementation resolved once from the Unity container when the type initializes. The nested
 * IAppConfig interface lists what that implementation must supply. The LoginScreenTheme and
 * FlyoutNavTheme classes are read-only styling holders that it returns. A few values are fixed
 * here instead: review-prompt timings that switch on IsProduction, image file names, font sizes
 * and fixed English section labels. The container registration has to exist before any static
 * member is first read, because resolution happens in the static field initializer.
 */
using System;
using System.Collections.Generic;
using Unity;

namespace MelviTec
{
    public class AppConfig
    {
        /// <summary>
        /// Resolved in a static field initializer, so it runs once, no later than the first read of
        /// this field. If the container cannot resolve IAppConfig, the exception surfaces as a
        /// TypeInitializationException, and every later access to AppConfig's statics fails the
        /// same way.
        /// </summary>
        private static IAppConfig m_appConfigInterface = UnityDependencyInjector.Container.Resolve<IAppConfig>();
        /// <summary>
        /// Contract for the settings source. Each member is surfaced through a same-named static
        /// property below, except LoginScreenTheme and FlyoutNavTheme, which appear as LoginTheme
        /// and FlyoutTheme.
        /// </summary>
        public interface IAppConfig
        {
            string Version { get; }
            string ClientName { get; }
            string AssetFolderRelativePath { get; }
            string BaseWebserviceURL { get; }
            string BaseAuthenticationURL { get; }
            string BaseSiteURL { get; }
            bool DoCourseCatalog { get; }
            bool NoCatalog_ShowAllAvailableCourse { get; }
            bool IsProduction { get; }
            bool AllowPurchaseFromMobileApp { get; }
            bool ShowLogScreen { get; }
            ApplicationMode CurrentApplicationMode { get; }
            string DatabaseName { get; }
            string SignUpURL { get; }
            string SSOLoginURL { get; }
            string SSOLogoutURL { get; }
            string ExamPurchaseURL { get; }
            string SupportViewText { get; }
            string AboutViewText { get; }
            bool OutputLogToConsole { get; }
            AppConfig.LoginScreenTheme LoginScreenTheme { get; } 
            AppConfig.FlyoutNavTheme FlyoutNavTheme { get; }

            /// <summary>
            /// An entry count above one turns on DoMultiLanguage.
            /// </summary>
            List<LanguageManager.Language> AvailableLanguages { get; }
            bool DoDisplayCredit { get; }
        }

        /// <summary>
        /// Immutable bundle of login-screen styling: colors stay as the strings passed in and the
        /// float values are kept as given, with no validation or conversion. The setters are
        /// private, so only the constructor assigns them and a theme cannot change after it is
        /// handed out.
        /// </summary>
        public class LoginScreenTheme
        {
            /// <summary>
            /// Parameters share their property names, so each assignment below needs this. to reach
            /// the property rather than the parameter.
            /// </summary>
            public LoginScreenTheme(string LoginIslandBackgroundColor, string LoginInfoPromptBackgroundColor, string CredentialTextColor,
                                    string ForgotPasswordTextColor, string RegisterButtonBorderColor, string RegisterButtonTextColor, string RegisterButtonBackgroundColor,
                                    string LoginButtonBackgroundColor, float LoginButtonBottomToBottomScreen, 
                                    float LanguageConstraintVerticalScreen, float LanguageConstraintHorizontalScreen,
                                    string CreateAccountButtonBackgroundColor, string CreateAccountTextColor)
            {

                this.LoginIslandBackgroundColor = LoginIslandBackgroundColor;
                this.LoginInfoPromptBackgroundColor = LoginInfoPromptBackgroundColor;
                this.CredentialTextColor = CredentialTextColor;
                this.ForgotPasswordTextColor = ForgotPasswordTextColor;
                this.RegisterButtonBorderColor = RegisterButtonBorderColor;
                this.RegisterButtonTextColor = RegisterButtonTextColor;
                this.RegisterButtonBackgroundColor = RegisterButtonBackgroundColor;
                this.LoginButtonBackgroundColor = LoginButtonBackgroundColor;
                this.LoginButtonBottomToBottomScreen = LoginButtonBottomToBottomScreen;

                this.LanguageConstraintVerticalScreen = LanguageConstraintVerticalScreen;
                this.LanguageConstraintHorizontalScreen = LanguageConstraintHorizontalScreen;

                this.CreateAccountButtonBackgroundColor = CreateAccountButtonBackgroundColor;
                this.CreateAccountTextColor = CreateAccountTextColor;
            }
            public string LoginIslandBackgroundColor {get; private set;}
            public string LoginInfoPromptBackgroundColor { get; private set; }
            public string CredentialTextColor { get; private set; }
            public string ForgotPasswordTextColor { get; private set; }
            public string RegisterButtonBorderColor { get; private set; }
            public string RegisterButtonTextColor { get; private set; }
            public string RegisterButtonBackgroundColor { get; private set; }
            public string LoginButtonBackgroundColor { get; private set; }
            public float LoginButtonBottomToBottomScreen { get; private set; }
            public float LanguageConstraintVerticalScreen { get; private set; }
            public float LanguageConstraintHorizontalScreen { get; private set; }
            public string CreateAccountButtonBackgroundColor { get; private set; }
            public string CreateAccountTextColor { get; private set; }

        }

        /// <summary>
        /// Immutable bundle of flyout navigation styling: a background image path and color, one
        /// icon path per menu entry, and text and separator colors, all stored exactly as the
        /// constructor receives them.
        /// </summary>
        public class FlyoutNavTheme
        {

            /// <summary>
            /// Argument order matters: all eight icon paths are strings, so swapping two of them
            /// still compiles but puts the wrong icon on an entry.
            /// </summary>
            public FlyoutNavTheme(string BackgroundImagePath, string BackgroundColor, 
                                  string ExamIconPath, string IntroVideoIconPath, string SettingIconPath,
                                  string SupportIconPath, string MessageCenterIconPath, string FavoritesIconPath,
                                  string AboutIconPath, string LogoutIconPath, 
                                  string TextColor, string SeparatorColor)
            {

                this.BackgroundImagePath = BackgroundImagePath;
                this.BackgroundColor = BackgroundColor;

                this.ExamIconPath = ExamIconPath;
                this.IntroVideoIconPath = IntroVideoIconPath;
                this.SettingIconPath = SettingIconPath;
                this.SupportIconPath = SupportIconPath;
                this.MessageCenterIconPath = MessageCenterIconPath;
                this.FavoritesIconPath = FavoritesIconPath;
                this.AboutIconPath = AboutIconPath;
                this.LogoutIconPath = LogoutIconPath;

                this.TextColor = TextColor;
                this.SeparatorColor = SeparatorColor;
            }

            public string BackgroundImagePath { get; private set; }
            public string BackgroundColor { get; private set; }

            //Flyout nav icons
            public string ExamIconPath { get; private set; }
            public string IntroVideoIconPath { get; private set; }
            public string SettingIconPath { get; private set; }
            public string SupportIconPath { get; private set; }
            public string MessageCenterIconPath { get; private set; }
            public string FavoritesIconPath { get; private set; }
            public string AboutIconPath { get; private set; }
            public string LogoutIconPath { get; private set; }

            public string TextColor { get; private set; }
            public string SeparatorColor { get; private set; }

        }

        /// <summary>
        /// Read through CurrentApplicationMode from the resolved implementation; the member notes
        /// describe what each mode offers.
        /// </summary>
        public enum ApplicationMode
        {
            /// <summary>
            /// Default mode, Login and have access to Exams, Learning Modules, Progress Report, etc. Exams and modules available should be based on login user.
            /// Modules will be removed, as a student should complete the course.
            /// </summary>
            SelfAssessment,
            /// <summary>
            /// User logs in and can access Learning modules for the particular course. SoftTakeExam will not run on Exam Start
            /// </summary>
            OnlineLearning,
            /// <summary>
            /// all user in the iphone will have access to the learning modules. course management removed, user management removed (students will be removed note: sqldb).
            /// </summary>
            OnlineLearningKiosk
        }

        // HOW MANY TIMES SHOULD USER OPEN THE APP BEFORE PROMPTING HIM FOR RATING?
        public static int AppReviewUsesUntilPrompt
        {
            // Outside production a single use is enough, against 3 in production. Like the two
            // timings below, it re-reads IsProduction, and so the resolved implementation, on
            // every access.
            get { return IsProduction ? 3 : 1; }
        }
        // STARTED FROM WHICH DAY, USER FOR SHOULD OPEN THE APP BEFORE WE PROMPT HIM FOR RATING. DEFAULT IS 7 DAYS
        public static TimeSpan AppReviewTimeUntilPrompt
        {
            // Outside production both this wait and the remind-later wait below drop to 5 minutes,
            // against 7 days and 1 day in production.
            get { return IsProduction ? TimeSpan.FromDays(7) : TimeSpan.FromMinutes(5); }
        }
        // IF USER CLICKS "REMIND ME LATER" HOW LONG WE SHOULD WAIT BEFORE REASKING. DEFAULT 1 DAY
        public static TimeSpan AppReviewRemindLaterDays
        {
            get { return IsProduction ? TimeSpan.FromDays(1) : TimeSpan.FromMinutes(5); }
        }

        /// <summary>
        /// Background image file names: phones use one image, while tablets have separate portrait
        /// and landscape variants.
        /// </summary>
        public static class ImagePaths
        {
            public static class Phone
            {
                public const string MainBackgroundImage = "oasis_bg_phone.png";
            }
            public static class Tablet
            {
                public const string MainBackgroundImage_Potrait = "oasis_bg_tablet_potrait.png";
                public const string MainBackgroundImage_Landscape = "oasis_bg_tablet_landscape.png";
            }
        }

        /// <summary>
        /// Point sizes for table cells: main text 13, detail text 2 points smaller.
        /// </summary>
        public static class DefaultFonts
        {
            public const float DefaultTableTextSize = 13;
            public const float DefaultTableDetailTextSize = 11;

        }

        /// <summary>
        /// Three reading sizes each for question and disclaimer text, stepping by 3 points: 14, 17,
        /// 20.
        /// </summary>
        public static class FontSize
        {

            public const float QuestionTextNormalSize = 14;
            public const float QuestionTextLargerSize = 17;
            public const float QuestionTextLargestSize = 20;

            public const float DisclaimerTextNormalSize = 14;
            public const float DisclaimerTextLargerSize = 17;
            public const float DisclaimerTextLargestSize = 20;
        }

        /// <summary>
        /// Fixed English labels held as constants. They are compiled into every use site and do not
        /// change with the selected language.
        /// </summary>
        public static class Localization
        {
            public const string PreExam = "Pre-Test";
            public const string LearningMaterial = "Course Modules";
            public const string PostExam = "Post-Test";
        }

        /// <summary>
        /// Each forwarder reads the resolved implementation on every access and caches nothing, so
        /// a value changes at runtime only if the implementation's own getter returns something
        /// different.
        /// </summary>
        public static string Version { get { return m_appConfigInterface.Version; } }
        public static string ClientName { get { return m_appConfigInterface.ClientName; } }
        public static string AssetFolderRelativePath { get { return m_appConfigInterface.AssetFolderRelativePath; } }
        public static string BaseWebserviceURL { get { return m_appConfigInterface.BaseWebserviceURL; } }
        public static string BaseAuthenticationURL { get { return m_appConfigInterface.BaseAuthenticationURL; } }

        public static string BaseSiteURL { get { return m_appConfigInterface.BaseSiteURL; } }

        public static bool DoCourseCatalog { get { return m_appConfigInterface.DoCourseCatalog; } }
        public static bool NoCatalog_ShowAllAvailableCourse { get { return m_appConfigInterface.NoCatalog_ShowAllAvailableCourse; } }
        /// <summary>
        /// Also drives the three review-prompt timings above.
        /// </summary>
        public static bool IsProduction { get { return m_appConfigInterface.IsProduction; } }
        public static bool AllowPurchaseFromMobileApp { get { return m_appConfigInterface.AllowPurchaseFromMobileApp; } }
        public static bool ShowLogScreen { get { return m_appConfigInterface.ShowLogScreen; } }
        public static ApplicationMode CurrentApplicationMode { get { return m_appConfigInterface.CurrentApplicationMode; } }

        public static string DatabaseName { get { return m_appConfigInterface.DatabaseName; } }
        public static string SignUpURL { get { return m_appConfigInterface.SignUpURL; } }

        public static string SSOLoginURL { get { return m_appConfigInterface.SSOLoginURL; } }
        public static string SSOLogoutURL { get { return m_appConfigInterface.SSOLogoutURL; } }
        public static string ExamPurchaseURL { get { return m_appConfigInterface.ExamPurchaseURL; } }

        public static string SupportViewText { get { return m_appConfigInterface.SupportViewText; } }
        public static string AboutViewText { get { return m_appConfigInterface.AboutViewText; } }

        public static bool OutputLogToConsole { get { return m_appConfigInterface.OutputLogToConsole; } }
        /// <summary>
        /// Renamed on the way out: LoginScreenTheme already names the nested class here, and a
        /// class cannot declare a property with the same name as its nested type.
        /// </summary>
        public static LoginScreenTheme LoginTheme { get { return m_appConfigInterface.LoginScreenTheme; } }

        /// <summary>
        /// Renamed for the same reason as LoginTheme.
        /// </summary>
        public static FlyoutNavTheme FlyoutTheme { get { return m_appConfigInterface.FlyoutNavTheme; } }

        /// <summary>
        /// True only for two or more languages: with one configured language Count is 1 and the
        /// result is false.
        /// </summary>
        public static bool DoMultiLanguage { get { return AvailableLanguages.Count > 1; } }
        public static List<LanguageManager.Language> AvailableLanguages { get { return m_appConfigInterface.AvailableLanguages; } }
        public static bool DoDisplayCredit { get { return m_appConfigInterface.DoDisplayCredit; } }
  }
}
