/*
 * Reads a JSON property as T, returning default(T) for a missing or empty value unless T is
 * string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelviTec
{
	public static class JsonExtension
	{
		public static T ParseNullableValue<T>(this JObject obj, string propertyName)
		{
			var _returnString = obj.Value<string>(propertyName);

			if (string.IsNullOrEmpty(_returnString) && typeof(T) != typeof(string))
				return default(T);

			

			return obj.Value<T>(propertyName);
		}
	}
}
