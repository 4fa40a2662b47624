/*
 * Turns a non-success HTTP response into a thrown exception that keeps the response, so callers
 * can still read its status and content after catching it.
 */
using System;
using System.Net.Http;

namespace MelviTec
{
	public static class HttpClientExtension
	{
		public static void EnsureSuccessStatusCodeCustom(this HttpResponseMessage aHttpResponse)
		{
			if (!aHttpResponse.IsSuccessStatusCode)
				throw new HttpStatusCodeException($"Server returns {aHttpResponse.StatusCode} Status Code", aHttpResponse); 	
		}

		/// <summary>
		/// Nested in the static class, so outside code names it as
		/// HttpClientExtension.HttpStatusCodeException.
		/// </summary>
		public class HttpStatusCodeException : Exception
		{
			public HttpResponseMessage Response {get;set;}
			public HttpStatusCodeException(string aMessage, HttpResponseMessage aResponse ) : base(aMessage)
			{
				Response = aResponse;
			}
		}
	}
}
