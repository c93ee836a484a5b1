/*
 * Integration tests of the chat client against the server that ChatServerFixture provides, each
 * test on a new local database. The helpers follow the app's flow: solve the server's puzzle,
 * register a name with a new key pair, and store the account row. Messages are then sent and
 * received through a MessageHandler that encrypts, posts, fetches, decrypts and receipts them.
 * Every account created in a test shares the one local database, so the sender's and the reader's
 * copies of a message sit side by side. Names come from a counter shared across the process, so no
 * two registrations clash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Chat.Common;
using Chat.Messaging;
using Chat.Puzzles;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using MobileClient.Data;
using MobileClient.Data.Models;
using MobileClient.Messaging;
using Xunit;

namespace Chat.Tests
{
    [Collection(DatabaseCollection.Name)]
    public class ServerTests : IClassFixture<ChatServerFixture>, IAsyncLifetime
    {
        /// <summary>
        /// Bounds how long a hub test waits for a push before it fails instead of hanging.
        /// </summary>
        private static readonly TimeSpan PushTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Changed only through Interlocked in NewName, so names stay unique even if tests run at
        /// the same time.
        /// </summary>
        private static int _nameCount;

        public ServerTests(ChatServerFixture server)
        {
        }

        /// <summary>
        /// Gives each test a new local database before it starts.
        /// </summary>
        public Task InitializeAsync()
        {
            return DatabaseCollection.UseNewDatabaseAsync();
        }

        public Task DisposeAsync()
        {
            return Task.CompletedTask;
        }

        [Fact]
        public async Task RegistrationNeedsASolvedPuzzleAndAFreeValidName()
        {
            var solution = await SolveAsync();
            var name = NewName();
            // A successful registration returns the user key, made only of letters, digits, dashes
            // and underscores.
            Assert.Matches("^[A-Za-z0-9_-]+$", await RegisterAsync(solution, name));

            // The same solution cannot register a second name.
            await AssertStatusAsync(HttpStatusCode.BadRequest, () => RegisterAsync(solution, NewName()));

            // A refused name leaves the solution usable, as the client keeps it for the next try.
            var fresh = await SolveAsync();
            // A name that is too short is refused with BadRequest and a taken one with Conflict.
            // Neither uses up the solution, which then still registers a new name.
            await AssertStatusAsync(HttpStatusCode.BadRequest, () => RegisterAsync(fresh, "ab"));
            await AssertStatusAsync(HttpStatusCode.Conflict, () => RegisterAsync(fresh, name));
            Assert.NotNull(await RegisterAsync(fresh, NewName()));
        }

        [Fact]
        public async Task TextMessageIsDecryptedByTheReaderAndItsReceiptMarksItDelivered()
        {
            var alice = await CreateAccountAsync();
            var bobby = await CreateAccountAsync();

            await SendAsync(alice, bobby, new DraftMessage { Message = "hello" });
            var received = Assert.Single(await ReceiveAsync(bobby));
            Assert.Equal("hello", received.Message);
            Assert.Equal(alice.Name, received.From);
            Assert.Equal(CryptoStatus.Encrypted, received.CryptoStatus);

            // The sender fetches the receipt the reader sent and applies it to its own stored
            // copy.
            var results = await alice.Handler.FetchAsync(null, null);
            await alice.Handler.ProcessReceiptsAsync(results.Receipts);
            using (var db = DatabaseContext.Create())
            {
                // Only the sender's copy is Originated, which tells it apart from the reader's
                // copy in the shared database.
                var sent = db.Messages.Single(model => model.Originated);
                Assert.Equal(received.ServerId, sent.ServerId);
                Assert.True(sent.DeliveredToClient);
            }

            // The receipt took the message off the reader's queue, and the ack took the receipt off
            // the sender's.
            Assert.Empty((await bobby.Handler.FetchAsync(null, null)).Messages);
            Assert.Empty((await alice.Handler.FetchAsync(null, null)).Receipts);
        }

        [Fact]
        public async Task MessageWithoutAKeyForTheReaderIsNotForMyKey()
        {
            var alice = await CreateAccountAsync();
            var bobby = await CreateAccountAsync();
            // Built by hand so that its only key entry is for the sender, leaving the reader no
            // key for itself.
            var message = new ChatMessage
            {
                Id = Guid.NewGuid().ToString(),
                From = alice.Name,
                To = new List<string> { bobby.Name },
                RoomId = Guid.NewGuid().ToString(),
                EncryptedMessage = new byte[48],
                Keys = new List<KeyInfo> { new KeyInfo(alice.Name, null, new byte[32]) }
            };
            using (var client = CreateClient())
            {
                var body = new MemoryStream(Encoding.UTF8.GetBytes(MessageSerializer.Serialize(message)));
                // Posted as raw JSON with the sender's device id and user key, without going
                // through the handler's send.
                await client.PostAsync($"{Constants.BaseUri}/chat/send?d={alice.DeviceId}&k={alice.UserKey}", body, "application/json");
            }

            Assert.Equal(CryptoStatus.NotForMyKey, Assert.Single(await ReceiveAsync(bobby)).CryptoStatus);
        }

        [Fact]
        public async Task WrongUserKeyIsUnauthorized()
        {
            var alice = await CreateAccountAsync();
            // Same device, name and private key as the registered account; only the user key
            // differs.
            var handler = new MessageHandler(CreateClient, alice.DeviceId, alice.Name, alice.AccountId, "wrong", alice.PrivateKey);

            await AssertStatusAsync(HttpStatusCode.Unauthorized, () => handler.FetchAsync(null, null));
        }

        [Fact]
        public async Task TwoPhotosArriveDecryptedIntact()
        {
            var alice = await CreateAccountAsync();
            var bobby = await CreateAccountAsync();
            // Random data of two sizes, both sent in one message.
            var photos = new[] { RandomNumberGenerator.GetBytes(3000), RandomNumberGenerator.GetBytes(70000) };

            await SendAsync(alice, bobby, new DraftMessage
            {
                Photos =
                {
                    new DraftPhoto { Name = "one.jpg", Data = photos[0] },
                    new DraftPhoto { Name = "two.jpg", Data = photos[1] }
                }
            });

            var received = Assert.Single(await ReceiveAsync(bobby));
            // Names and bytes come back in the order the photos were drafted.
            Assert.Equal(new[] { "one.jpg", "two.jpg" }, received.Photos.Select(photo => photo.Name));
            Assert.Equal(photos, received.Photos.Select(photo => photo.Data));

            // An upload to an address the server did not hand out is refused, and fails.
            using (var client = CreateClient())
                await AssertStatusAsync(HttpStatusCode.NotFound, () => client.PutAsync($"{Constants.BaseUri}/blob/unknown", new MemoryStream(photos[0])));
        }

        [Fact]
        public async Task HubPushesMessageReceiptsAndTyping()
        {
            var alice = await CreateAccountAsync();
            var bobby = await CreateAccountAsync();
            // RunContinuationsAsynchronously keeps the test's continuation off the hub's callback,
            // and TrySetResult keeps only the first push of each kind.
            var message = new TaskCompletionSource<(string To, ChatMessage Message)>(TaskCreationOptions.RunContinuationsAsynchronously);
            var receipts = new TaskCompletionSource<(string To, ReceiptCollection Receipts)>(TaskCreationOptions.RunContinuationsAsynchronously);
            var typing = new TaskCompletionSource<(string To, string Room, string From)>(TaskCreationOptions.RunContinuationsAsynchronously);
            await using var aliceHub = BuildHub(alice.DeviceId);
            await using var bobbyHub = BuildHub(bobby.DeviceId);
            // Handlers are registered before the connections start, so no early push goes
            // unhandled.
            bobbyHub.On<string, ChatMessage>(Constants.SignalRMessageMethodName, (to, m) => message.TrySetResult((to, m)));
            aliceHub.On<string, ReceiptCollection>(Constants.SignalRReceiptsMethodName, (to, r) => receipts.TrySetResult((to, r)));
            bobbyHub.On<string, string, string>(Constants.SignalRTypingMethodName, (to, room, from) => typing.TrySetResult((to, room, from)));
            await aliceHub.StartAsync();
            await bobbyHub.StartAsync();

            await SendAsync(alice, bobby, new DraftMessage { Message = "pushed" });
            var pushed = await message.Task.WaitAsync(PushTimeout);
            Assert.Equal(bobby.Name, pushed.To);
            Assert.Equal(alice.Name, pushed.Message.From);
            Assert.NotNull(pushed.Message.SentOn);

            // Receiving sends the reader's receipt, which the sender is then expected to get as a
            // push.
            await ReceiveAsync(bobby);
            var receipt = await receipts.Task.WaitAsync(PushTimeout);
            Assert.Equal(alice.Name, receipt.To);
            Assert.Equal(pushed.Message.Id, Assert.Single(receipt.Receipts.Receipts).Id);
            // There is one receipt, so HasMoreReceipts is false.
            Assert.False(receipt.Receipts.HasMoreReceipts);

            // The typing notice should reach the reader as recipient, room and sender.
            await alice.Handler.SendTypingAsync(bobby.Name, pushed.Message.RoomId);
            Assert.Equal((bobby.Name, pushed.Message.RoomId, alice.Name), await typing.Task.WaitAsync(PushTimeout));
        }

        [Fact]
        public async Task BlockedSenderIsNotDeliveredUntilUnblocked()
        {
            var alice = await CreateAccountAsync();
            var bobby = await CreateAccountAsync();

            await bobby.Handler.BlockAsync(alice.Name, true);
            await SendAsync(alice, bobby, new DraftMessage { Message = "blocked" });
            // Blocking by name keeps the message from reaching the reader.
            Assert.Empty((await bobby.Handler.FetchAsync(null, null)).Messages);

            await bobby.Handler.BlockAsync(alice.Name, false);
            await SendAsync(alice, bobby, new DraftMessage { Message = "unblocked" });
            // Single shows that the message sent while blocked was dropped, not held for later.
            Assert.Equal("unblocked", Assert.Single(await ReceiveAsync(bobby)).Message);
        }

        [Fact]
        public async Task DeletedAccountLosesItsName()
        {
            var alice = await CreateAccountAsync();
            // The public key the server returns for the name is the one registered with it.
            Assert.Equal(alice.PublicKey, await alice.Handler.GetPublicKeyAsync(alice.Name));

            await alice.Handler.DeleteAccountAsync();

            // After deletion the name no longer resolves, so looking up its public key gives
            // NotFound.
            await AssertStatusAsync(HttpStatusCode.NotFound, () => alice.Handler.GetPublicKeyAsync(alice.Name));
        }

        private static IBackgroundHttpClient CreateClient()
        {
            return new DefaultBackgroundHttpClient();
        }

        private static string NewName()
        {
            // Interlocked.Increment gives each call a distinct number, producing user1, user2 and
            // so on across all tests in the process.
            return "user" + Interlocked.Increment(ref _nameCount);
        }

        private static async Task<Solution> SolveAsync()
        {
            // Each registration needs a puzzle fetched from the server and solved here, with no
            // progress reported.
            var puzzle = await new MessageHandlerBase(CreateClient).GetPuzzleAsync();
            return await new PuzzleSolver().FindSolutionAsync(puzzle, null, CancellationToken.None);
        }

        private static Task<string> RegisterAsync(Solution solution, string name, string deviceId = null, byte[] publicKey = null)
        {
            // A new device id and key pair are made when none is given; CreateAccountAsync passes
            // its own so the account keeps them.
            return new MessageHandlerBase(CreateClient).RegisterAsync(
                solution, deviceId ?? NewDeviceId(), name, publicKey ?? Crypto.GeneratePublicPrivatePair().PublicKey, "fcm", "service-id");
        }

        private static string NewDeviceId()
        {
            // Constants.DeviceIdLength random bytes, base64url encoded.
            return Utilities.ToBase64Url(RandomNumberGenerator.GetBytes(Constants.DeviceIdLength));
        }

        /// <summary>
        /// Registers a new name on the server and stores its account, as the app does.
        /// </summary>
        private static async Task<Account> CreateAccountAsync()
        {
            // The same key pair goes to the server and into the local account row, so the handler
            // can decrypt what is sent to the public key.
            var keyPair = Crypto.GeneratePublicPrivatePair();
            var account = new Account { Name = NewName(), DeviceId = NewDeviceId(), PublicKey = keyPair.PublicKey, PrivateKey = keyPair.PrivateKey };
            account.UserKey = await RegisterAsync(await SolveAsync(), account.Name, account.DeviceId, account.PublicKey);
            using (var db = DatabaseContext.Create())
            {
                var model = new AccountModel { Name = account.Name, PassKey = account.UserKey, PublicKey = keyPair.PublicKey, PrivateKey = keyPair.PrivateKey };
                db.Accounts.Add(model);
                await db.SaveChangesAsync();
                // The row's Id is set only once SaveChangesAsync has run, which is why it is read
                // afterwards.
                account.AccountId = model.Id;
            }

            // The handler is given the server identity (device id, name and user key) together
            // with the local AccountId.
            account.Handler = new MessageHandler(CreateClient, account.DeviceId, account.Name, account.AccountId, account.UserKey, account.PrivateKey);
            // The app's MessageAdded subscriber is what adds a sent message to the context.
            account.Handler.MessageAdded += (sender, e) => e.DatabaseContext.Messages.AddAsync(e.Message).AsTask();
            return account;
        }

        private static async Task SendAsync(Account from, Account to, DraftMessage draft)
        {
            int roomId;
            using (var db = DatabaseContext.Create())
            {
                // The room is looked up or created in its own context, and only its id is passed
                // on to the handler.
                roomId = (await db.GetOrCreateRoomAsync(from.AccountId, new List<string> { to.Name })).Id;
            }

            await from.Handler.SendAsync(draft, roomId, null, CancellationToken.None);
        }

        /// <summary>
        /// Fetches, decrypts, stores and receipts the reader's messages, as the app does.
        /// </summary>
        private static async Task<List<MessageModel>> ReceiveAsync(Account reader)
        {
            var results = await reader.Handler.FetchAsync(null, null);
            var models = new List<MessageModel>();
            using (var db = DatabaseContext.Create())
            {
                foreach (var message in results.Messages)
                {
                    // Each message is decrypted into a model, added and receipted, with a single
                    // save for all of them at the end.
                    var model = await reader.Handler.ProcessMessageAsync(db, message);
                    db.Messages.Add(model);
                    // The receipt is what later takes the message off the reader's queue on the
                    // server.
                    await reader.Handler.SendReceiptAsync(model);
                    models.Add(model);
                }

                await db.SaveChangesAsync();
            }

            return models;
        }

        /// <summary>
        /// Built as the app builds its hub connection.
        /// </summary>
        private static HubConnection BuildHub(string deviceId)
        {
            return new HubConnectionBuilder()
                .WithUrl(Constants.BaseUri + "/" + Constants.SignalRHubName, options =>
                {
                    // The token is fetched afresh from /chat/token for this device each time the
                    // connection asks for one, including on reconnects.
                    options.AccessTokenProvider = async () =>
                    {
                        using (var client = CreateClient())
                        {
                            return await client.GetAsStringAsync(Constants.BaseUri + "/chat/token?id=" + deviceId);
                        }
                    };
                })
                .WithAutomaticReconnect()
                .AddNewtonsoftJsonProtocol()
                .Build();
        }

        private static async Task AssertStatusAsync(HttpStatusCode status, Func<Task> call)
        {
            // Fails the test unless the call throws CommonHttpResponseException carrying exactly
            // this status.
            var exception = await Assert.ThrowsAsync<CommonHttpResponseException>(call);
            Assert.Equal(status, exception.StatusCode);
        }

        /// <summary>
        /// What a test keeps for each registered user: the server identity, the keys, the local row
        /// id and its handler.
        /// </summary>
        private class Account
        {
            public string Name { get; set; }

            public string DeviceId { get; set; }

            public string UserKey { get; set; }

            public int AccountId { get; set; }

            public byte[] PublicKey { get; set; }

            public byte[] PrivateKey { get; set; }

            public MessageHandler Handler { get; set; }
        }
    }
}
