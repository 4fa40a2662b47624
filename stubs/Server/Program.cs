// Stand-in for the learning platform's web service that the app calls (oauth/token and oauth/revoke at the root,
// the JSON API under api/2.7/, pages, media and packages at the root). Start:
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// and point the app at it with ELMETOR_SERVER_URL=http://127.0.0.1:5080/
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace MelviTec.Server
{
    public static class Program
    {
        public static void Main(string[] aArgs)
        {
            WebApplicationBuilder lBuilder = WebApplication.CreateBuilder(aArgs);
            if (string.IsNullOrEmpty(lBuilder.Configuration["urls"]))
            {
                lBuilder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            // Database files and log uploads run to several MB as base64 JSON.
            lBuilder.WebHost.ConfigureKestrel(x => x.Limits.MaxRequestBodySize = 512L * 1024 * 1024);
            string lDatabasePath = lBuilder.Configuration["Database"] ?? Path.Combine(AppContext.BaseDirectory, "server.db");
            Store lStore = new Store(lDatabasePath, Path.Combine(AppContext.BaseDirectory, "SeedData.json"));

            WebApplication lApp = lBuilder.Build();
            AuthRoutes.Map(lApp, lStore);
            RouteGroupBuilder lOpen = lApp.MapGroup("/api/2.7");
            RouteGroupBuilder lSecure = lApp.MapGroup("/api/2.7").AddEndpointFilter(async (aContext, aNext) =>
            {
                if (!AuthRoutes.Authorize(aContext.HttpContext, lStore))
                {
                    aContext.HttpContext.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
                    return Results.Unauthorized();
                }
                return await aNext(aContext);
            });
            SyncRoutes.Map(lOpen, lSecure, lStore);
            ActivityRoutes.Map(lApp, lSecure, lStore);
            ExamRoutes.Map(lApp, lSecure, lStore);
            UploadRoutes.Map(lOpen, lSecure, lStore);
            PageRoutes.Map(lApp, lStore);
            lApp.Run();
        }
    }
}
