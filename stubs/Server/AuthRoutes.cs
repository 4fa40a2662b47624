// Stand-in for the learning platform's OAuth endpoints (oauth/token with the password and refresh grants,
// oauth/revoke) and its bearer-token check on the secure API calls.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace MelviTec.Server
{
    public static class AuthRoutes
    {
        private const int c_accessTokenLifetimeInSeconds = 8 * 60 * 60;
        private const int c_refreshTokenLifetimeInDays = 30;

        public static void Map(WebApplication aApp, Store aStore)
        {
            aApp.MapPost("/oauth/token", async (HttpContext aContext) =>
            {
                Dictionary<string, StringValues> lForm = await ReadForm(aContext);
                string lGrantType = lForm.GetValueOrDefault("grant_type").ToString();
                Row lUser = null;
                if (lGrantType == "password")
                {
                    lUser = aStore.First("User", "LoginName = ? COLLATE NOCASE", lForm.GetValueOrDefault("username").ToString());
                    if (lUser == null || lUser.Str("PasswordHash") != Store.HashPassword(lForm.GetValueOrDefault("password").ToString()))
                    {
                        return Error("invalid_grant", "The user name or password is incorrect.");
                    }
                }
                else if (lGrantType == "refresh_token")
                {
                    Row lToken = aStore.First("Token", "RefreshToken = ? AND RefreshExpiry > ?", lForm.GetValueOrDefault("refresh_token").ToString(), Store.Now());
                    if (lToken == null)
                    {
                        return Error("invalid_grant", "The refresh token is invalid or has expired.");
                    }
                    // The refresh token is used once: both tokens are replaced.
                    aStore.Delete("Token", "TokenID = ?", lToken.Int("TokenID"));
                    lUser = aStore.Find("User", lToken.Int("UserID"));
                }
                else
                {
                    return Error("unsupported_grant_type", "The grant type is not supported.");
                }

                string lAccessToken = NewToken();
                string lRefreshToken = NewToken();
                aStore.Insert("Token", new Row
                {
                    ["UserID"] = lUser.Int("UserID"),
                    ["AccessToken"] = lAccessToken,
                    ["RefreshToken"] = lRefreshToken,
                    ["AccessExpiry"] = Store.FormatDate(DateTime.UtcNow.AddSeconds(c_accessTokenLifetimeInSeconds)),
                    ["RefreshExpiry"] = Store.FormatDate(DateTime.UtcNow.AddDays(c_refreshTokenLifetimeInDays)),
                });
                return Api.Json(new Dictionary<string, object>
                {
                    ["access_token"] = lAccessToken,
                    ["token_type"] = "bearer",
                    ["expires_in"] = c_accessTokenLifetimeInSeconds,
                    ["refresh_token"] = lRefreshToken,
                    ["userName"] = lUser.Str("LoginName"),
                });
            });

            aApp.MapPost("/oauth/revoke", async (HttpContext aContext) =>
            {
                Dictionary<string, StringValues> lForm = await ReadForm(aContext);
                aStore.Delete("Token", "RefreshToken = ? OR AccessToken = ?", lForm.GetValueOrDefault("token").ToString(), lForm.GetValueOrDefault("token").ToString());
                return Results.Ok();
            });
        }

        /// <summary>
        /// Accepts the request when it carries a live access token, and keeps the token's user for the route.
        /// </summary>
        public static bool Authorize(HttpContext aContext, Store aStore)
        {
            string lHeader = aContext.Request.Headers.Authorization.ToString();
            if (!lHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            Row lToken = aStore.First("Token", "AccessToken = ? AND AccessExpiry > ?", lHeader.Substring(7).Trim(), Store.Now());
            if (lToken == null)
            {
                return false;
            }
            aContext.Items["UserID"] = (long)lToken.Int("UserID");
            return true;
        }

        /// <summary>
        /// The app posts the form text serialized as a JSON string ("grant_type=password&amp;..."); a plain form
        /// body is read the same way.
        /// </summary>
        private static async System.Threading.Tasks.Task<Dictionary<string, StringValues>> ReadForm(HttpContext aContext)
        {
            string lText = (await Api.BodyText(aContext)).Trim();
            if (lText.StartsWith("\""))
            {
                lText = JsonSerializer.Deserialize<string>(lText);
            }
            return QueryHelpers.ParseQuery(lText);
        }

        private static IResult Error(string aError, string aDescription)
        {
            return Results.Json(new Dictionary<string, string> { ["error"] = aError, ["error_description"] = aDescription }, statusCode: StatusCodes.Status400BadRequest);
        }

        private static string NewToken()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
