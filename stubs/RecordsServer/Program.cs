// Stand-in for the records server: sign-in, configuration, table rows, uploads, documents and bug reports.
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace RecordsServer
{
    /// <summary>
    /// Hosts a small ASP.NET Core web API over one RecordsStore, loaded from the data argument or
    /// else the example folder under the content root. Sign-in hands out a token, and the
    /// configuration, table and document routes answer 401 unless that token comes back in an
    /// Authorization Bearer header. Table uploads merge rows and deletions into the store, and
    /// documents are served from its files folder with a content type taken from the file
    /// extension.
    /// </summary>
    public static class Program
    {
        public static Task Main(string[] args)
        {
            return Build(args).RunAsync();
        }

        /// <summary>
        /// Builds and starts the server with command-line style arguments (--urls, --data); the
        /// bound address is in the returned app's Urls.
        /// </summary>
        public static async Task<WebApplication> StartAsync(params string[] args)
        {
            var app = Build(args);
            await app.StartAsync().ConfigureAwait(false);
            return app;
        }

        private static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var store = new RecordsStore(builder.Configuration["data"] ?? Path.Combine(builder.Environment.ContentRootPath, "example"));
            builder.Services.AddSingleton(store);

            var app = builder.Build();
            var log = app.Logger;

            app.MapPost("/api/signin", async (HttpRequest request) =>
            {
                var body = await ReadJsonAsync(request);
                var answer = store.SignIn((string)body["productKey"], (string)body["userName"], (string)body["password"], out var refusal);
                if (answer == null)
                {
                    log.LogInformation("Sign-in of {User} refused: {Refusal}", (string)body["userName"], refusal);
                    return Results.Text(refusal, statusCode: StatusCodes.Status401Unauthorized);
                }

                return Json(answer);
            });

            app.MapGet("/api/configuration", (HttpRequest request) =>
                GetUser(request) == null ? SignInFirst() : Results.Text(store.Configuration, "application/json"));

            app.MapGet("/api/tables/{table}", (HttpRequest request, string table) =>
            {
                if (GetUser(request) == null)
                {
                    return SignInFirst();
                }

                return store.HasTable(table) ? Json(store.GetRows(table)) : Results.NotFound("No table " + table);
            });

            app.MapPost("/api/tables/{table}", async (HttpRequest request, string table) =>
            {
                var user = GetUser(request);
                if (user == null)
                {
                    return SignInFirst();
                }

                if (!store.HasTable(table))
                {
                    return Results.NotFound("No table " + table);
                }

                var body = await ReadJsonAsync(request);
                var rows = (JArray)body["rows"];
                var deleted = (JArray)body["deleted"];
                store.Apply(table, rows, deleted);
                log.LogInformation("{User} uploaded {Table}: {Rows} rows changed, {Deleted} deleted", user, table, rows?.Count ?? 0, deleted?.Count ?? 0);
                return Results.Ok();
            });

            app.MapGet("/api/documents/{id}", (HttpRequest request, string id) =>
            {
                if (GetUser(request) == null)
                {
                    return SignInFirst();
                }

                var path = store.FindFile(id);
                if (path == null)
                {
                    return Results.NotFound("No document " + id);
                }

                if (!new FileExtensionContentTypeProvider().TryGetContentType(path, out var contentType))
                {
                    contentType = "application/octet-stream";
                }

                return Results.File(Path.GetFullPath(path), contentType);
            });

            app.MapPost("/api/bugreports", async (HttpRequest request) =>
            {
                var report = await ReadJsonAsync(request);
                store.AddBugReport(report);
                log.LogWarning("Bug report from {User} ({Application}) on {Device}: {Message}",
                    (string)report["user"], (string)report["application"], (string)report["device"], (string)report["message"]);
                return Results.Ok();
            });

            string GetUser(HttpRequest request)
            {
                var header = (string)request.Headers.Authorization;
                // Substring(7) drops the "Bearer " prefix, and any other scheme counts as signed
                // out.
                return header != null && header.StartsWith("Bearer ") ? store.GetUser(header.Substring(7)) : null;
            }

            return app;
        }

        private static IResult SignInFirst()
        {
            return Results.Text("Sign in first.", statusCode: StatusCodes.Status401Unauthorized);
        }

        private static IResult Json(JToken value)
        {
            return Results.Text(value.ToString(), "application/json");
        }

        private static async Task<JObject> ReadJsonAsync(HttpRequest request)
        {
            return JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
        }
    }
}
