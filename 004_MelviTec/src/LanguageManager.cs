/*
 * Keeps one process-wide set of translated interface text for the language chosen at runtime. A
 * static constructor builds the only instance, which fixes the offered languages from a built-in
 * list, filtered by app configuration and sorted by name. SetLanguage reads that language's text
 * file into a key-to-text map, lays any registered overrides on top, then builds a
 * LanguageLocalization whose button, instruction and word groups take their strings from the map.
 * Overrides are applied only while SetLanguage runs, so they must be registered before it is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;

namespace MelviTec
{
	public partial class LanguageManager
	{
		public static LanguageManager Instance { get; private set; }
		private static Dictionary<string, string> CurrentLocalizationMap { get { return Instance.LocalizationMap; } }

		static LanguageManager()
		{
			Instance = new LanguageManager();
		}

		/// <summary>
		/// These shortcuts read SelectedLanguageLocalization, which stays null until SetLanguage
		/// has run, so reading them earlier throws a NullReferenceException.
		/// </summary>
		public static LanguageLocalization.ButtonText LocalizedButton { get { return Instance.SelectedLanguageLocalization.LocalizedButton; } }
		public static LanguageLocalization.InstructionText LocalizedInstruction { get { return Instance.SelectedLanguageLocalization.LocalizedInstruction; } }
		public static LanguageLocalization.WordText LocalizedWord { get { return Instance.SelectedLanguageLocalization.LocalizedWord; } }

		private Dictionary<string, string> LocalizationMap { get; set; }
		private Dictionary<Language, Dictionary<string, string>> LanguageToLocalizationOverridesMap { get; set; }

		public List<LanguageInfo> AvailableLanguages { get; private set; }
		public LanguageInfo SelectedLanguage { get; private set; }
		public LanguageLocalization SelectedLanguageLocalization { get; private set; }

		public class LanguageInfo
		{
			public Language Language { get; set; }
			public string LanguageName { get; set; }
			public string LanguageCode { get; set; }

			public LanguageInfo(Language language, string languageName, string languageCode)
			{
				Language = language;
				LanguageName = languageName;
				LanguageCode = languageCode;
			}
		}

		public partial class LanguageLocalization
		{
			public LanguageInfo LanguageInfo { get; private set; }
			public CultureInfo LanguageCulture { get; private set; }

			public ButtonText LocalizedButton;
			public InstructionText LocalizedInstruction;
			public WordText LocalizedWord;

			public LanguageLocalization(LanguageInfo languageInfo)
			{
				this.LanguageInfo = languageInfo;
				this.LanguageCulture = new CultureInfo(languageInfo.LanguageCode);
				this.LocalizedButton = new ButtonText();
				this.LocalizedInstruction = new InstructionText();
				this.LocalizedWord = new WordText();
			}

			public void LoadFromLocalizationMap(Dictionary<string, string> localizationMap)
			{
				LocalizedButton.LoadFromLocalizationMap(localizationMap);
				LocalizedInstruction.LoadFromLocalizationMap(localizationMap);
				LocalizedWord.LoadFromLocalizationMap(localizationMap);
			}
		}

		private LanguageManager()
		{
			LoadAvailableLanguage();
			LocalizationMap = new Dictionary<string, string>();
			LanguageToLocalizationOverridesMap = new Dictionary<Language, Dictionary<string, string>>();
		}

		#region Load Language Localization

		private void LoadAvailableLanguage()
		{
			AvailableLanguages = new List<LanguageInfo>();
			AvailableLanguages.Add(new LanguageInfo(Language.English, "English", "en-US"));
			AvailableLanguages.Add(new LanguageInfo(Language.Spanish, "Spanish", "es-ES"));
			AvailableLanguages.Add(new LanguageInfo(Language.Indonesia, "Indonesia", "id-ID"));
			AvailableLanguages.Add(new LanguageInfo(Language.Chinese, "Chinese", "zh-CN"));

			// An empty configured list means no filtering, so all four built-in languages stay
			// available.
			if (AppConfig.AvailableLanguages.Count > 0)
			{
				AvailableLanguages = AvailableLanguages.Where(x => AppConfig.AvailableLanguages.Contains(x.Language)).ToList();
			}

			// Sorting by display name gives, for example, Chinese, English, Indonesia, Spanish
			// when nothing is filtered out.
			AvailableLanguages = AvailableLanguages.OrderBy(x => x.LanguageName).ToList();
		}

		public void SetLanguage(Language language)
		{
			// First throws InvalidOperationException if the language was removed by the
			// configuration filter.
			SelectedLanguage = AvailableLanguages.Where(x => x.Language == language).First();
			// The file is loaded before the overrides, so an override replaces a file entry with
			// the same key.
			LoadLocalizationFromFile();
			LoadLocalizationOverrides();

			SelectedLanguageLocalization = new LanguageLocalization(SelectedLanguage);
			SelectedLanguageLocalization.LoadFromLocalizationMap(this.LocalizationMap);
		}

		public void SetLocalizationOverride(Language language, string localizationKey, string localizedText)
		{
			if (LanguageToLocalizationOverridesMap.ContainsKey(language) == false)
			{
				LanguageToLocalizationOverridesMap.Add(language, new Dictionary<string, string>());
			}
			// Calling this again with the same language and key keeps only the latest text.
			Dictionary<string, string> map = LanguageToLocalizationOverridesMap[language];
			if (map.ContainsKey(localizationKey))
			{
				map[localizationKey] = localizedText;
			}
			else
			{
				map.Add(localizationKey, localizedText);
			}
		}

		private void LoadLocalizationOverrides()
		{
			Dictionary<string, string> map = null;
			if (LanguageToLocalizationOverridesMap.ContainsKey(SelectedLanguage.Language) == true)
			{
				map = LanguageToLocalizationOverridesMap[SelectedLanguage.Language];
				foreach (var pair in map)
				{
					LocalizationMap[pair.Key] = pair.Value;
				}
			}
		}

		private void LoadLocalizationFromFile()
		{
			// Clearing first stops keys from a previously selected language from remaining in the
			// map.
			LocalizationMap.Clear();
			// The file is named after the culture code, for example es-ES.txt for Spanish.
			string filePath = Path.Combine(FileUtility.LanguageLocalizationFolderPath, SelectedLanguage.LanguageCode + ".txt");
			string content = File.ReadAllText(filePath);

			//load to localization map
			Regex regex = new Regex(@"\|\?\|(.*?)\|:\|(.*?)\|\?\|", RegexOptions.Singleline);
			// Each entry has the form |?|key|:|text|?|. Singleline lets the text span lines, and
			// the lazy groups stop at the first closing marker.
			var matches = regex.Matches(content);
			foreach(Match match in matches)
			{
				// Add throws ArgumentException if the file repeats a key. A literal backslash-n in
				// the text becomes a real line break.
				LocalizationMap.Add(match.Groups[1].Value, match.Groups[2].Value.Replace("\\n", Environment.NewLine));
			}
		}

		#endregion
	}
}
