// Stand-in for the chat server's storage: accounts, message and receipt queues, photo blobs, hub tokens,
// and the devices' push registrations with what was pushed to each push token, in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Channels;
using Chat.Common;
using Chat.Messaging;
using Chat.Puzzles;

namespace ChatServer
{
    public class Account
    {
        public string Name { get; set; }

        public string DeviceId { get; set; }

        public string PublicKey { get; set; }

        public string UserKey { get; set; }

        public HashSet<string> Blocked { get; } = new HashSet<string>();

        public Inbox<ChatMessage> Messages { get; } = new Inbox<ChatMessage>();

        public Inbox<Receipt> Receipts { get; } = new Inbox<Receipt>();
    }

    /// <summary>
    /// A queue whose entries are replaced by id and read in pages; a page key is the position of
    /// the first entry of the next page.
    /// </summary>
    public class Inbox<T>
    {
        private const int PageSize = 50;
        private readonly List<(long Position, string Id, T Item)> _entries = new List<(long, string, T)>();
        private long _next;

        public void Put(string id, T item)
        {
            var index = _entries.FindIndex(entry => entry.Id == id);
            if (index < 0)
            {
                _entries.Add((_next++, id, item));
            }
            else
            {
                _entries[index] = (_entries[index].Position, id, item);
            }
        }

        public void Remove(string id)
        {
            _entries.RemoveAll(entry => entry.Id == id);
        }

        /// <summary>
        /// An empty key reads from the front and the termination indicator reads nothing; the next
        /// key is null when nothing is left.
        /// </summary>
        public List<T> Read(string key, out string nextKey)
        {
            nextKey = null;
            if (key == Constants.FetchTerminationIndicator)
            {
                return new List<T>();
            }

            var from = string.IsNullOrEmpty(key) ? 0 : long.Parse(key, CultureInfo.InvariantCulture);
            var rest = _entries.Where(entry => entry.Position >= from).ToList();
            if (rest.Count > PageSize)
            {
                nextKey = rest[PageSize].Position.ToString(CultureInfo.InvariantCulture);
            }

            return rest.Take(PageSize).Select(entry => entry.Item).ToList();
        }
    }

    /// <summary>
    /// Every member takes one lock, since requests arrive on many threads.
    /// </summary>
    public class ChatStore
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Puzzle> _puzzles = new Dictionary<string, Puzzle>();
        private readonly Dictionary<string, string> _deviceIdsByToken = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> _blobs = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, (string Service, string Token)> _pushRegistrations = new Dictionary<string, (string, string)>();
        private readonly Dictionary<string, Channel<AndroidNotificationPayload>> _pushes = new Dictionary<string, Channel<AndroidNotificationPayload>>();

        /// <summary>
        /// Leading zero bits asked of each new puzzle.
        /// </summary>
        public int Difficulty { get; set; } = 16;

        public Puzzle NewPuzzle()
        {
            lock (_lock)
            {
                var puzzle = new Puzzle { Challenge = NewKey(), Difficulty = Difficulty };
                _puzzles[puzzle.Challenge] = puzzle;
                return puzzle;
            }
        }

        /// <summary>
        /// A solution stays good until a registration succeeds with it, since the client keeps it
        /// when the server refuses the name.
        /// </summary>
        public bool IsSolved(Solution solution)
        {
            lock (_lock)
            {
                return solution?.Challenge != null &&
                       _puzzles.TryGetValue(solution.Challenge, out var puzzle) &&
                       PuzzleSolver.Verify(puzzle, solution);
            }
        }

        /// <summary>
        /// Returns the new user key and uses up the challenge, or returns null when the name is
        /// taken or the challenge is already used.
        /// </summary>
        public string Register(string deviceId, string name, string publicKey, string challenge)
        {
            lock (_lock)
            {
                if (_accounts.ContainsKey(name) || !_puzzles.Remove(challenge))
                {
                    return null;
                }

                var account = new Account { Name = name, DeviceId = deviceId, PublicKey = publicKey, UserKey = NewKey() };
                _accounts.Add(name, account);
                return account.UserKey;
            }
        }

        public Account Find(string deviceId, string name, string userKey)
        {
            lock (_lock)
            {
                return _accounts.TryGetValue(name, out var account) && account.DeviceId == deviceId && account.UserKey == userKey
                    ? account
                    : null;
            }
        }

        public Account FindByKey(string deviceId, string userKey)
        {
            lock (_lock)
            {
                return _accounts.Values.FirstOrDefault(account => account.DeviceId == deviceId && account.UserKey == userKey);
            }
        }

        public Account FindByName(string name)
        {
            lock (_lock)
            {
                return _accounts.GetValueOrDefault(name);
            }
        }

        public void Delete(Account account)
        {
            lock (_lock)
            {
                _accounts.Remove(account.Name);
            }
        }

        /// <summary>
        /// Queues the message for each registered recipient that has not blocked the sender and
        /// returns those recipients.
        /// </summary>
        public List<Account> Queue(ChatMessage message)
        {
            lock (_lock)
            {
                var recipients = message.To
                    .Distinct()
                    .Select(name => _accounts.GetValueOrDefault(name))
                    .Where(account => account != null && !account.Blocked.Contains(message.From))
                    .ToList();
                foreach (var recipient in recipients)
                {
                    recipient.Messages.Put(message.Id, message);
                }

                return recipients;
            }
        }

        /// <summary>
        /// Takes the message off the reader's queue and queues a receipt for its sender; returns the
        /// sender, or null when that name is not registered.
        /// </summary>
        public Account AddReceipt(Account reader, string to, string id, out Receipt receipt)
        {
            lock (_lock)
            {
                reader.Messages.Remove(id);
                receipt = new Receipt { Id = id, SentOn = TimeHelper.FromDateTime(DateTime.UtcNow) };
                var sender = _accounts.GetValueOrDefault(to);
                sender?.Receipts.Put(id, receipt);
                return sender;
            }
        }

        public void Acknowledge(Account account, string id)
        {
            lock (_lock)
            {
                account.Receipts.Remove(id);
            }
        }

        public void Block(Account account, string name, bool block)
        {
            lock (_lock)
            {
                if (block)
                {
                    account.Blocked.Add(name);
                }
                else
                {
                    account.Blocked.Remove(name);
                }
            }
        }

        public FetchResults Fetch(Account account, string messageKey, string receiptKey)
        {
            lock (_lock)
            {
                var results = new FetchResults
                {
                    Messages = account.Messages.Read(messageKey, out var nextMessageKey),
                    Receipts = account.Receipts.Read(receiptKey, out var nextReceiptKey)
                };
                results.MessagesContinuationKey = nextMessageKey;
                results.ReceiptsContinuationKey = nextReceiptKey;
                return results;
            }
        }

        public string NewToken(string deviceId)
        {
            lock (_lock)
            {
                var token = NewKey();
                _deviceIdsByToken.Add(token, deviceId);
                return token;
            }
        }

        public string GetDeviceId(string token)
        {
            lock (_lock)
            {
                return token == null ? null : _deviceIdsByToken.GetValueOrDefault(token);
            }
        }

        /// <summary>
        /// Reserves a blob id; only reserved ids can be stored.
        /// </summary>
        public string NewBlob()
        {
            lock (_lock)
            {
                var id = Guid.NewGuid().ToString("N");
                _blobs.Add(id, null);
                return id;
            }
        }

        public bool PutBlob(string id, byte[] data)
        {
            lock (_lock)
            {
                if (!_blobs.ContainsKey(id))
                {
                    return false;
                }

                _blobs[id] = data;
                return true;
            }
        }

        public byte[] GetBlob(string id)
        {
            lock (_lock)
            {
                return _blobs.GetValueOrDefault(id);
            }
        }

        public void SetPushRegistration(string deviceId, string service, string token)
        {
            lock (_lock)
            {
                _pushRegistrations[deviceId] = (service, token);
            }
        }

        public (string Service, string Token) GetPushRegistration(string deviceId)
        {
            lock (_lock)
            {
                return _pushRegistrations.GetValueOrDefault(deviceId);
            }
        }

        /// <summary>
        /// Pushes the payload to the device's token when it is registered with the Android push
        /// service, the one push service this stand-in stands in for.
        /// </summary>
        public void Push(string deviceId, AndroidNotificationPayload payload)
        {
            lock (_lock)
            {
                if (_pushRegistrations.TryGetValue(deviceId, out var registration) && registration.Service == Constants.AndroidNotificationServiceName)
                {
                    payload.Token = registration.Token;
                    Pushes(registration.Token).Writer.TryWrite(payload);
                }
            }
        }

        /// <summary>
        /// What was pushed to the token and not yet received.
        /// </summary>
        public ChannelReader<AndroidNotificationPayload> GetPushes(string token)
        {
            lock (_lock)
            {
                return Pushes(token).Reader;
            }
        }

        private Channel<AndroidNotificationPayload> Pushes(string token)
        {
            if (!_pushes.TryGetValue(token, out var pushes))
            {
                _pushes.Add(token, pushes = Channel.CreateUnbounded<AndroidNotificationPayload>());
            }

            return pushes;
        }

        private static string NewKey()
        {
            return Utilities.ToBase64Url(RandomNumberGenerator.GetBytes(32));
        }
    }
}
