using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using MelviTec.BusinessModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Unity;

namespace MelviTec
{
    /// <summary>
    /// General helpers: JSON and value parsing, HTML checks, and the thread, device and zip work
    /// that the platform layer does through IUtility.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Reports progress as a fraction from 0 to 1.
        /// </summary>
        public delegate void ProgressHandler(double aFraction);

        /// <summary>
        /// The kinds of text whose size follows the user's text size setting.
        /// </summary>
        public enum TextType
        {
            Normal,
            NormalControl,
            ContentHeader,
            Academy,
            QuestionText
        }

        /// <summary>
        /// Platform implementation, registered by the platform layer in the Unity container. It is
        /// resolved on use, so the helpers that need no platform also work before registration.
        /// </summary>
        private static IUtility PlatformUtility
        {
            get
            {
                return UnityDependencyInjector.Container.Resolve<IUtility>();
            }
        }

        /// <summary>
        /// Inline formatting tags that a plain text view can show; any other tag makes a string
        /// "complex" HTML.
        /// </summary>
        private static readonly HashSet<string> m_simpleHtmlTagSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "b", "i", "u", "em", "strong", "sub", "sup", "span", "font", "a", "br" };
        private static readonly Regex m_htmlTagRegex = new Regex(@"<\s*/?\s*([a-zA-Z][a-zA-Z0-9]*)\b[^>]*>");

        #region Platform

        public static bool CheckIsAppBackgrounded()
        {
            return PlatformUtility.CheckIsAppBackgrounded();
        }

        public static bool GetUserInterfaceIdiomIsPhone()
        {
            return PlatformUtility.GetUserInterfaceIdiomIsPhone();
        }

        public static void InvokeOnMainThread(Action aAction)
        {
            PlatformUtility.InvokeOnMainThread(aAction);
        }

        public static void RunBackgroundTask(Func<Task> aAction)
        {
            PlatformUtility.RunBackgroundTask(aAction);
        }

        public static Task ExtractToDirectoryAsync(string aSourceZipPath, string aDestinationDirectoryPath, bool aOverwrite, ProgressHandler aProgressHandler = null)
        {
            return PlatformUtility.ExtractToDirectoryAsync(aSourceZipPath, aDestinationDirectoryPath, aOverwrite, aProgressHandler);
        }

        public static HttpClient CreateBackgroundCompatibleHttpClient()
        {
            return PlatformUtility.CreateBackgroundCompatibleHttpClient();
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Parses a JSON object with the application's serializer settings (dates stay text).
        /// Invalid or empty text is logged under the caller's name and gives false.
        /// </summary>
        public static bool TryParseJson(string functionIdentifier, string unparsedJson, out JObject json)
        {
            return TryParseJsonToken(functionIdentifier, unparsedJson, out json);
        }

        /// <summary>
        /// Parses a JSON array the same way as TryParseJson.
        /// </summary>
        public static bool TryParseJsonArray(string methodName, string jsonString, out JArray result)
        {
            return TryParseJsonToken(methodName, jsonString, out result);
        }

        private static bool TryParseJsonToken<T>(string aFunctionIdentifier, string aJson, out T aResult) where T : JToken
        {
            try
            {
                aResult = JsonConvert.DeserializeObject<T>(aJson);
            }
            catch (Exception lException)
            {
                aResult = null;
                AppLogger.Error(string.Format("{0}: invalid JSON received: {1}", aFunctionIdentifier, lException.Message));
                return false;
            }

            if (aResult == null)
            {
                AppLogger.Error(string.Format("{0}: empty JSON received", aFunctionIdentifier));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null, empty or blank text gives null; other text must be a whole number.
        /// </summary>
        public static int? ConvertToNullableInt(string aValue)
        {
            return string.IsNullOrWhiteSpace(aValue) ? (int?)null : int.Parse(aValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null, empty or blank text gives null; other text must be a number with a dot as decimal
        /// separator, as the server sends it.
        /// </summary>
        public static double? ConvertToNullableDouble(string aValue)
        {
            return string.IsNullOrWhiteSpace(aValue) ? (double?)null : double.Parse(aValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null, empty or blank text gives null; other text must be a date in the server's format.
        /// </summary>
        public static DateTime? ConvertToNullableDate(string aValue)
        {
            return string.IsNullOrWhiteSpace(aValue) ? (DateTime?)null : DateTime.Parse(aValue, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Text and HTML

        public static void WriteToConsole(string aMessage)
        {
            Console.WriteLine(aMessage);
        }

        public static bool DoStringContainHTML(string aText)
        {
            return !string.IsNullOrEmpty(aText) && m_htmlTagRegex.IsMatch(aText);
        }

        /// <summary>
        /// True when the text has a tag other than the simple inline ones (b, i, u, em, strong,
        /// sub, sup, span, font, a, br), such as a paragraph, list, table or image, which lays out
        /// the text itself.
        /// </summary>
        public static bool DoStringContainComplexHTML(string aText)
        {
            if (string.IsNullOrEmpty(aText))
            {
                return false;
            }
            return m_htmlTagRegex.Matches(aText).Cast<Match>().Any(x => !m_simpleHtmlTagSet.Contains(x.Groups[1].Value));
        }

        /// <summary>
        /// Removes the complex tags and keeps their text and the simple inline tags.
        /// </summary>
        public static string TrimComplexHtmlFromString(string aText)
        {
            if (string.IsNullOrEmpty(aText))
            {
                return aText;
            }
            return m_htmlTagRegex.Replace(aText, x => m_simpleHtmlTagSet.Contains(x.Groups[1].Value) ? x.Value : " ").Trim();
        }

        /// <summary>
        /// Joins the activity's information sections, in display order, into one HTML page: each
        /// section's title as a heading followed by its description.
        /// </summary>
        public static string ConvertToSingleHTMLPage(int aLearningActivityID)
        {
            StringBuilder lPage = new StringBuilder("<html><head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\"></head><body>");
            foreach (LearningActivityInformation lSection in LearningActivityInformation.GetLearningActivityInformationsByLearningActivityID(aLearningActivityID).OrderBy(x => x.DisplayOrder))
            {
                if (!string.IsNullOrEmpty(lSection.SectionTitle))
                {
                    lPage.Append("<h3>").Append(WebUtility.HtmlEncode(lSection.SectionTitle)).Append("</h3>");
                }
                lPage.Append(lSection.SectionDescription);
            }
            return lPage.Append("</body></html>").ToString();
        }

        /// <summary>
        /// The question text follows the AppConfig.FontSize steps; the other kinds start at the
        /// default table text size and step up by the same three points per setting.
        /// </summary>
        public static float GetPreferredFontSize(TextType aTextType, Constant.AppSettings.TextSize aTextSize)
        {
            if (aTextType == TextType.QuestionText)
            {
                switch (aTextSize)
                {
                    case Constant.AppSettings.TextSize.Larger:
                        return AppConfig.FontSize.QuestionTextLargerSize;
                    case Constant.AppSettings.TextSize.Largest:
                        return AppConfig.FontSize.QuestionTextLargestSize;
                    default:
                        return AppConfig.FontSize.QuestionTextNormalSize;
                }
            }
            return AppConfig.DefaultFonts.DefaultTableTextSize + 3 * (int)aTextSize;
        }

        #endregion

        #region Downloads

        /// <summary>
        /// Sends a HEAD request and returns the response, whose ContentLength is the size of the
        /// file at aURL. A failed request is logged and gives null.
        /// </summary>
        public static async Task<WebResponse> GetURLHeadResponse(string aURL)
        {
            try
            {
                WebRequest lRequest = WebRequest.Create(aURL);
                lRequest.Method = "HEAD";
                return await lRequest.GetResponseAsync().ConfigureAwait(false);
            }
            catch (Exception lException)
            {
                AppLogger.Warn(string.Format("HEAD request to {0} failed: {1}", aURL, lException.Message));
                return null;
            }
        }

        /// <summary>
        /// Drops the idle download managers of all four kinds, so the next screen builds them
        /// again from the current data.
        /// </summary>
        public static void ClearAllDownloadManagerCache()
        {
            ActivityDownloadManager.ClearManagerCache();
            ExamDownloadManager.ClearManagerCache();
            UserActivityDownloadManager.ClearManagerCache();
            UserExamDownloadManager.ClearManagerCache();
        }

        #endregion

        /// <summary>
        /// Provides an interface to run threads, read the device and extract archives in a
        /// platform specific manner
        /// </summary>
        public interface IUtility
        {
            bool CheckIsAppBackgrounded();
            bool GetUserInterfaceIdiomIsPhone();
            void InvokeOnMainThread(Action action);
            void RunBackgroundTask(Func<Task> action);
            Task ExtractToDirectoryAsync(string aSourceZipPath, string aDestinationDirectoryPath, bool aOverwrite, ProgressHandler aProgressHandler = null);
            HttpClient CreateBackgroundCompatibleHttpClient();
        }
    }
}
