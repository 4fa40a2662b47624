/*
 * Declares the four selectable languages and an empty word-text type nested under the localization
 * class.
 */
namespace MelviTec
{

	public partial class LanguageManager
	{
		// SETTINGS
		public enum Language
		{
			/// <summary>
			/// Values number from zero in order, so English is 0 and Chinese is 3.
			/// </summary>
			English,
			Spanish,
			Indonesia,
			Chinese
		}
		
		
		// LOCALIZATION
		public partial class LanguageLocalization
		{
			public partial class WordText
			{
				public WordText()
				{
				}
			}
		}
	}
}
