// Stand-in for the learning platform's web service: the shared request and answer helpers of its routes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace MelviTec.Server
{
    public static class Api
    {
        private static readonly JsonSerializerOptions m_options = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// A JSON answer with the names exactly as given (PascalCase) and a Content-Length, never chunked.
        /// </summary>
        public static IResult Json(object aValue)
        {
            return Results.Bytes(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(aValue, m_options)), "application/json; charset=utf-8");
        }

        /// <summary>
        /// The ReturnMessage the app deserializes from action calls.
        /// </summary>
        public static IResult Message(bool aIsSuccessful, string aSystemMessage = "", string aReturnValue = null)
        {
            return Json(new { IsSuccessful = aIsSuccessful, SystemMessage = aSystemMessage, ReturnValue = aReturnValue });
        }

        public static async Task<string> BodyText(HttpContext aContext)
        {
            using (StreamReader lReader = new StreamReader(aContext.Request.Body, Encoding.UTF8))
            {
                return await lReader.ReadToEndAsync();
            }
        }

        public static async Task<JsonElement> Body(HttpContext aContext)
        {
            string lText = await BodyText(aContext);
            using (JsonDocument lDocument = JsonDocument.Parse(string.IsNullOrWhiteSpace(lText) ? "null" : lText))
            {
                return lDocument.RootElement.Clone();
            }
        }

        public static JsonElement Get(this JsonElement aElement, string aName)
        {
            return aElement.ValueKind == JsonValueKind.Object && aElement.TryGetProperty(aName, out JsonElement lValue) ? lValue : default;
        }

        public static IEnumerable<JsonElement> Items(this JsonElement aElement)
        {
            return aElement.ValueKind == JsonValueKind.Array ? aElement.EnumerateArray() : Enumerable.Empty<JsonElement>();
        }

        public static IEnumerable<JsonElement> Items(this JsonElement aElement, string aName)
        {
            return aElement.Get(aName).Items();
        }

        /// <summary>
        /// An id the app sends as a number, as text ("Key":"12") or not at all.
        /// </summary>
        public static long? Long(this JsonElement aElement)
        {
            switch (aElement.ValueKind)
            {
                case JsonValueKind.Number: return aElement.GetInt64();
                case JsonValueKind.String: return long.TryParse(aElement.GetString(), out long lValue) ? lValue : (long?)null;
                default: return null;
            }
        }

        public static long? Long(this JsonElement aElement, string aName)
        {
            return aElement.Get(aName).Long();
        }

        public static string Text(this JsonElement aElement, string aName)
        {
            JsonElement lValue = aElement.Get(aName);
            return lValue.ValueKind == JsonValueKind.String ? lValue.GetString() : (lValue.ValueKind == JsonValueKind.Undefined || lValue.ValueKind == JsonValueKind.Null ? null : lValue.GetRawText());
        }

        public static bool Flag(this JsonElement aElement, string aName)
        {
            return aElement.Get(aName).ValueKind == JsonValueKind.True;
        }

        /// <summary>
        /// A date the app sends, stored as UTC text; null when absent.
        /// </summary>
        public static string Date(this JsonElement aElement, string aName)
        {
            return Store.FormatDate(Store.ParseDate(aElement.Text(aName)));
        }

        public static long UserID(HttpContext aContext)
        {
            return (long)aContext.Items["UserID"];
        }

        /// <summary>
        /// The address the app reached this server on, used to build media and package URLs.
        /// </summary>
        public static string SiteUrl(HttpContext aContext)
        {
            return $"{aContext.Request.Scheme}://{aContext.Request.Host}/";
        }
    }
}
