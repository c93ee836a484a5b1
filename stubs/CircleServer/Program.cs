// Stand-in for the circles' cloud (cannot be had): a circle's file storage, its topic messages
// between its devices, and the support web service (circles, invites and joining, devices,
// customer requests, feedback, push registration), all in memory. Mail and SMS it would send are
// printed on its console and kept (CircleStore.GetSent).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MessagesPCL;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CircleServer
{
    public static class Program
    {
        public static Task Main(string[] args)
        {
            return Build(args).RunAsync();
        }

        /// <summary>
        /// Builds and starts the server with command-line style arguments (--urls); the bound
        /// address is in the returned app's Urls, the store in its Services.
        /// </summary>
        public static async Task<WebApplication> StartAsync(params string[] args)
        {
            var app = Build(args);
            await app.StartAsync().ConfigureAwait(false);
            return app;
        }

        record CreateRequest(string Name, string CustomerCode, string Token, string DeviceID, string PublicKey);
        record JoinRequest(string InviteCode, string AuthCode, string SmsCode, string DeviceID, string PublicKey);
        record CustomerRequest(string Name, string Email, string Org, string Info);
        record FeedbackRequest(string DeviceID, string AppID, int TicketType, string Text);
        record PushRequest(string Token, string[] Tags);

        private static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Per-request logs would bury the mail and SMS printed on the console.
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var store = new CircleStore();
            builder.Services.AddSingleton(store);
            var app = builder.Build();

            app.Use(async (context, next) =>
            {
                try
                {
                    await next(context);
                }
                catch (RefusedException e)
                {
                    context.Response.StatusCode = e.Status;
                    await context.Response.WriteAsync(e.Message);
                }
            });

            // A circle's own calls carry the device's access key as a Bearer token.
            CircleStore.Device Caller(HttpRequest request, string id)
            {
                string authorization = request.Headers.Authorization;
                string key = authorization != null && authorization.StartsWith("Bearer ", StringComparison.Ordinal) ? authorization.Substring("Bearer ".Length) : null;
                return store.Authorize(id, key);
            }

            app.MapPost("/circles", (CreateRequest r) => store.CreateCircle(r.Name, r.CustomerCode, r.Token, r.DeviceID, r.PublicKey));
            app.MapPost("/join", (JoinRequest r) => store.Join(r.InviteCode, r.AuthCode, r.SmsCode, r.DeviceID, r.PublicKey));

            app.MapPost("/circles/{id}/invites", (HttpRequest request, string id, dtoInvite invite) => store.SendInvite(Caller(request, id), invite));
            app.MapGet("/circles/{id}/invites", (HttpRequest request, string id) => store.GetPendingInvites(Caller(request, id)));
            app.MapGet("/circles/{id}/devices", (HttpRequest request, string id) => store.GetDevices(Caller(request, id)));
            app.MapPost("/circles/{id}/devices/{deviceID}/revoke", (HttpRequest request, string id, string deviceID) => store.RevokeDevice(Caller(request, id), deviceID));
            app.MapPost("/circles/{id}/members/{masterProfileID}/remove", (HttpRequest request, string id, string masterProfileID) => store.RemoveMember(Caller(request, id), masterProfileID));

            app.MapPut("/circles/{id}/files/{name}", async (HttpRequest request, string id, string name) =>
            {
                var caller = Caller(request, id);
                // A circle's file is kept whatever its size.
                request.HttpContext.Features.Get<IHttpMaxRequestBodySizeFeature>().MaxRequestBodySize = null;
                store.PutFile(caller, name, await ReadBody(request));
                return Results.Ok();
            });

            app.MapGet("/circles/{id}/files/{name}", (HttpRequest request, string id, string name) =>
            {
                var data = store.GetFile(Caller(request, id), name);
                return data == null ? Results.NotFound() : Results.Bytes(data, "application/octet-stream");
            });

            app.MapPost("/circles/{id}/topic", async (HttpRequest request, string id) =>
            {
                var caller = Caller(request, id);
                return store.Publish(caller, await ReadBody(request));
            });

            // A device waits here (up to 30 seconds) for messages after the last one it has.
            app.MapGet("/circles/{id}/topic", async (HttpRequest request, string id, CancellationToken aborted, long after = 0, int wait = 0) =>
            {
                var caller = Caller(request, id);
                using (var stop = CancellationTokenSource.CreateLinkedTokenSource(aborted, app.Lifetime.ApplicationStopping))
                {
                    return await store.Receive(caller, after, TimeSpan.FromSeconds(Math.Clamp(wait, 0, 30)), stop.Token);
                }
            });

            app.MapPost("/customers", (CustomerRequest r) => store.RequestCustomerAccount(r.Name, r.Email, r.Org, r.Info));
            app.MapPost("/feedback", (FeedbackRequest r) => store.SendFeedback(r.DeviceID, r.AppID, r.TicketType, r.Text));
            app.MapPost("/push", (PushRequest r) => store.RegisterPush(r.Token, r.Tags));

            return app;
        }

        private static async Task<byte[]> ReadBody(HttpRequest request)
        {
            using (var data = new MemoryStream())
            {
                await request.Body.CopyToAsync(data);
                return data.ToArray();
            }
        }
    }
}
