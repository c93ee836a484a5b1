// Stand-in for the chat server: registration, message and receipt queues, photo blobs and the SignalR hub, in memory.
// It also stands in for the push service: what it pushes to a device's token waits at /push/poll for the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Chat.Common;
using Chat.Messaging;
using Chat.Puzzles;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace ChatServer
{
    public static class Program
    {
        public static Task Main(string[] args)
        {
            return Build(args).RunAsync();
        }

        /// <summary>
        /// Builds and starts the server with command-line style arguments (--urls, --difficulty);
        /// the bound address is in the returned app's Urls.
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
            var store = new ChatStore { Difficulty = builder.Configuration.GetValue("difficulty", 16) };
            builder.Services.AddSingleton(store);
            builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();

            var app = builder.Build();
            var hub = app.Services.GetRequiredService<IHubContext<ChatHub>>();

            // Only holders of a token from /chat/token reach the hub.
            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments("/" + Constants.SignalRHubName) &&
                    store.GetDeviceId(ChatHub.GetToken(context)) == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                await next(context);
            });
            app.MapHub<ChatHub>("/" + Constants.SignalRHubName);

            app.MapGet("/reg/puzzle", () => Json(store.NewPuzzle()));

            app.MapPost("/reg/register", async (HttpRequest request, string d, string n, string pk) =>
            {
                var solution = JsonConvert.DeserializeObject<Solution>(await new StreamReader(request.Body).ReadToEndAsync());
                try
                {
                    Validation.ValidateDeviceId(d);
                    Validation.ValidateUsername(n);
                    Validation.ValidatePublicKey(pk);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException)
                {
                    return Results.Text(e.Message, statusCode: StatusCodes.Status400BadRequest);
                }

                if (!store.IsSolved(solution))
                {
                    return Results.Text("Puzzle not solved", statusCode: StatusCodes.Status400BadRequest);
                }

                var userKey = store.Register(d, n, pk, solution.Challenge);
                return userKey == null ? Results.Conflict() : Results.Text(userKey);
            });

            app.MapGet("/reg/delete", (string d, string n, string k) =>
            {
                var account = store.Find(d, n, k);
                if (account == null)
                {
                    return Results.Unauthorized();
                }

                store.Delete(account);
                return Results.Ok();
            });

            app.MapGet("/reg/update", (string d, string sn, string sid) =>
            {
                try
                {
                    Validation.ValidateDeviceId(d);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException)
                {
                    return Results.Text(e.Message, statusCode: StatusCodes.Status400BadRequest);
                }

                store.SetPushRegistration(d, sn, sid);
                return Results.Ok();
            });

            // The phone holding the token waits here (up to 20 seconds) for what was pushed to it.
            app.MapGet("/push/poll", async (string token, CancellationToken aborted) =>
            {
                var pushes = store.GetPushes(token);
                using (var wait = CancellationTokenSource.CreateLinkedTokenSource(aborted, app.Lifetime.ApplicationStopping))
                {
                    wait.CancelAfter(TimeSpan.FromSeconds(20));
                    try
                    {
                        await pushes.WaitToReadAsync(wait.Token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                var received = new List<AndroidNotificationPayload>();
                while (pushes.TryRead(out var payload))
                {
                    received.Add(payload);
                }

                return Json(received);
            });

            app.MapGet("/chat/pk", (string n) =>
            {
                var account = store.FindByName(n);
                return account == null ? Results.NotFound() : Results.Text(account.PublicKey);
            });

            app.MapGet("/chat/token", (string id) => Results.Text(store.NewToken(id)));

            // The sender is known by its key; the send time is stamped here and photo ids become
            // download addresses on this server.
            app.MapPost("/chat/send", async (HttpRequest request, string d, string k) =>
            {
                var sender = store.FindByKey(d, k);
                var message = JsonConvert.DeserializeObject<ChatMessage>(await new StreamReader(request.Body).ReadToEndAsync());
                if (sender == null || message.From != sender.Name)
                {
                    return Results.Unauthorized();
                }

                message.SentOn = TimeHelper.FromDateTime(DateTime.UtcNow);
                foreach (var photo in message.EncryptedPhotos ?? new List<ChatPhoto>())
                {
                    photo.BlobId = GetBlobUri(request, photo.BlobId);
                }

                foreach (var recipient in store.Queue(message))
                {
                    await hub.Clients.Group(recipient.DeviceId)
                        .SendAsync(Constants.SignalRMessageMethodName, recipient.Name, message);
                    store.Push(recipient.DeviceId, GetPayload(recipient.Name, message));
                }

                return Results.Ok();
            });

            app.MapGet("/chat/fetch", (string d, string n, string k, string? mck, string? rck) =>
            {
                var account = store.Find(d, n, k);
                return account == null ? Results.Unauthorized() : Json(store.Fetch(account, mck, rck));
            });

            app.MapGet("/chat/receipt", async (string to, string id, string d, string n, string k) =>
            {
                var account = store.Find(d, n, k);
                if (account == null)
                {
                    return Results.Unauthorized();
                }

                var sender = store.AddReceipt(account, to, id, out var receipt);
                if (sender != null)
                {
                    var receipts = new ReceiptCollection { Receipts = new List<Receipt> { receipt }, HasMoreReceipts = false };
                    await hub.Clients.Group(sender.DeviceId)
                        .SendAsync(Constants.SignalRReceiptsMethodName, sender.Name, receipts);
                    store.Push(sender.DeviceId, new AndroidNotificationPayload
                    {
                        Data = new AndroidNotificationPayloadData { Id = receipt.Id, SentOn = receipt.SentOn, To = sender.Name, Type = "receipt" },
                    });
                }

                return Results.Ok();
            });

            app.MapGet("/chat/ack", (string id, string d, string n, string k) =>
            {
                var account = store.Find(d, n, k);
                if (account == null)
                {
                    return Results.Unauthorized();
                }

                store.Acknowledge(account, id);
                return Results.Ok();
            });

            // The client sends no credentials with typing notices; one for an unknown name is dropped.
            app.MapGet("/chat/typing", async (string to, string room, string n) =>
            {
                var recipient = store.FindByName(to);
                if (recipient != null)
                {
                    await hub.Clients.Group(recipient.DeviceId)
                        .SendAsync(Constants.SignalRTypingMethodName, recipient.Name, room, n);
                }

                return Results.Ok();
            });

            app.MapGet("/chat/block", (string bn, string d, string n, string k) => Block(store, bn, d, n, k, true));
            app.MapGet("/chat/unblock", (string bn, string d, string n, string k) => Block(store, bn, d, n, k, false));

            app.MapGet("/chat/upload", (HttpRequest request, string d, string n, string k) =>
                store.Find(d, n, k) == null ? Results.Unauthorized() : Results.Text(GetBlobUri(request, store.NewBlob())));

            app.MapPut("/blob/{id}", async (HttpRequest request, string id) =>
            {
                using (var data = new MemoryStream())
                {
                    await request.Body.CopyToAsync(data);
                    return store.PutBlob(id, data.ToArray()) ? Results.StatusCode(StatusCodes.Status201Created) : Results.NotFound();
                }
            });

            app.MapGet("/blob/{id}", (string id) =>
            {
                var data = store.GetBlob(id);
                return data == null ? Results.NotFound() : Results.Bytes(data, "application/octet-stream");
            });

            return app;
        }

        private static IResult Block(ChatStore store, string name, string d, string n, string k, bool block)
        {
            var account = store.Find(d, n, k);
            if (account == null)
            {
                return Results.Unauthorized();
            }

            store.Block(account, name, block);
            return Results.Ok();
        }

        /// <summary>
        /// The push of a message: the server cannot read it, so the notification names only the sender.
        /// </summary>
        private static AndroidNotificationPayload GetPayload(string to, ChatMessage message)
        {
            return new AndroidNotificationPayload
            {
                Notification = new AndroidNotificationPayloadNotification { Title = message.From, Body = message.Reaction == null ? "New message" : "New reaction" },
                Data = new AndroidNotificationPayloadData
                {
                    Id = message.Id,
                    ReferenceId = message.ReferenceId,
                    SentOn = message.SentOn,
                    From = message.From,
                    To = to,
                    Recipients = string.Join(",", message.To),
                    RoomId = message.RoomId,
                    Type = "message",
                    Reaction = message.Reaction,
                    EncryptedMessage = message.EncryptedMessage,
                    EncryptedPhotos = message.EncryptedPhotos,
                    Keys = message.Keys,
                },
            };
        }

        private static string GetBlobUri(HttpRequest request, string id)
        {
            return $"{request.Scheme}://{request.Host}/blob/{id}";
        }

        private static IResult Json(object value)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json");
        }
    }

    /// <summary>
    /// Pushes only; each connection joins the group of the device its token was issued for.
    /// </summary>
    public class ChatHub : Hub
    {
        private readonly ChatStore _store;

        public ChatHub(ChatStore store)
        {
            _store = store;
        }

        public override async Task OnConnectedAsync()
        {
            var deviceId = _store.GetDeviceId(GetToken(Context.GetHttpContext()));
            await Groups.AddToGroupAsync(Context.ConnectionId, deviceId);
            await base.OnConnectedAsync();
        }

        /// <summary>
        /// WebSockets carry the token in the query string, other requests as a Bearer header.
        /// </summary>
        public static string GetToken(HttpContext context)
        {
            string token = context.Request.Query["access_token"];
            string authorization = context.Request.Headers.Authorization;
            if (token == null && authorization != null && authorization.StartsWith("Bearer ", StringComparison.Ordinal))
            {
                token = authorization.Substring("Bearer ".Length);
            }

            return token;
        }
    }
}
