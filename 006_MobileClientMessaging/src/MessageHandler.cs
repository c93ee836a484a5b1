/*
 * Runs the client side of an end-to-end encrypted chat. Incoming ChatMessages are mapped to a
 * local room, checked for duplicates, applied as reactions, or decrypted with a per-message key
 * that was itself encrypted under a key-encryption key. That key-encryption key comes from this
 * account's private key and the sender's public key, combined with a stored user key when one
 * exists. Outgoing drafts are saved locally first; a fresh message key is then encrypted for each
 * room member, the text and photos are hash-then-encrypted, the photos are uploaded, and the
 * serialized message is posted. Receipts flow both ways, and the async events hand their handlers
 * the same DatabaseContext the caller is working in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Chat.Common;
using Chat.Messaging;
using Microsoft.AppCenter.Crashes;
using Microsoft.EntityFrameworkCore;
using MobileClient.Data;
using MobileClient.Data.Models;

namespace MobileClient.Messaging
{
    public class MessageHandler : MessageHandlerBase
    {
        private readonly string _deviceId;
        /// <summary>
        /// Sent as the k query parameter on every server request here except the typing call.
        /// </summary>
        private readonly string _key;
        /// <summary>
        /// Paired with each user's public key in Crypto.GetSharedSecret to derive that user's
        /// DerivedSharedKey.
        /// </summary>
        private readonly byte[] _privateKey;
        private readonly string _username;
        private readonly int _accountId;
        /// <summary>
        /// The two plain events are raised synchronously through a null-conditional call, while the
        /// AsyncEvent fields below are awaited and their event args carry the DatabaseContext.
        /// </summary>
        public event EventHandler<ReceiptAddedEventArgs> ReceiptAdded;
        public event EventHandler<MessageSentEventArgs> MessageSent;
        public AsyncEvent<UsersChangedEventArgs> UsersChanged;
        public AsyncEvent<MessageAddedEventArgs> MessageAdded;
        public AsyncEvent<ReactionChangedEventArgs> ReactionChanged;
        public AsyncEvent<UserAddedEventArgs> UserAdded;
        public AsyncEvent<UserRemovedEventArgs> UserRemoved;
        public AsyncEvent<UserValidatedEventArgs> UserValidated;

        public MessageHandler(
            Func<IBackgroundHttpClient> createClient,
            string deviceId,
            string username,
            int accountId,
            string key,
            byte[] privateKey)
            : base(createClient)
        {
            _deviceId = deviceId;
            _username = username;
            _accountId = accountId;
            _key = key;
            _privateKey = privateKey;
        }

        /// <summary>
        /// Returns null for a null, duplicate or reaction message. Otherwise it returns a new
        /// MessageModel whose CryptoStatus records how decryption went. Room membership may change
        /// here, but nothing is saved; that is left to the caller's context.
        /// </summary>
        public async Task<MessageModel> ProcessMessageAsync(DatabaseContext db, ChatMessage message)
        {
            if (message == null)
            {
                return null;
            }
            
            var usernames = message.GetUsers();
            // Own name is removed only when other names remain. For example, [alice, me] becomes
            // [alice], while a list holding only [me] keeps it so a room can still be found.
            // Matching relies on Utilities.Normalize producing the same form that GetUsers
            // returns.
            if (usernames.Count > 1)
            {
                usernames.Remove(Utilities.Normalize(_username));
            }

            var room = await db.GetOrCreateRoomAsync(_accountId, usernames, message.RoomId).ConfigureAwait(false);

            foreach (var roomUserModel in room.Users)
            {
                // since new messages can be exchanged when new users joined a room (=not android),
                // it is valid to assume that the user changed his/her public key. It the user hadn't,
                // the current key will not be overwritten, anyway.
                roomUserModel.User.IsValid = true;
            }
            
            // Brings the room's stored members into line with the names on this message, raising
            // UserAdded or UserRemoved for each difference.
            await UpdateRoomUsersAsync(db, room, usernames).ConfigureAwait(false);

            var roomId = room.Id;
            // The !Originated filter keeps a locally sent copy carrying the same ServerId from
            // being taken for an already received message.
            var existingMessage = await db
                .Messages
                .FirstOrDefaultAsync(model =>
                    model.ServerId == message.Id && model.RoomId == roomId && !model.Originated)
                .ConfigureAwait(false);
            if (existingMessage != null)
            {
                // message already exists, skip
                
                await SendReceiptAsync(existingMessage).ConfigureAwait(false);

                return null;
            }

            // A non-null ReferenceId marks a reaction: it updates the referenced message's
            // reactions and yields no new MessageModel. A failed receipt is swallowed so the
            // reaction still counts as processed.
            if (message.ReferenceId != null)
            {
                await ProcessReactionAsync(db, message, roomId, originated: false).ConfigureAwait(false);

                try
                {
                    await SendReceiptAsync(message.From, message.Id).ConfigureAwait(false);
                }
                catch
                {
                    // ignored
                }

                return null;
            }

            var sentOn = message.SentOn.ToDateTime();
            var messageModel = new MessageModel
            {
                ServerId = message.Id,
                RoomId = roomId,
                SentOn = sentOn,
                From = message.From,
                Photos = new List<PhotoModel>()
            };
            
            var user = await db.GetUserAsync(_accountId, message.From).ConfigureAwait(false);
            // Computed outside the try, so a failure fetching the sender's public key reaches the
            // caller instead of being recorded as NotDecrypted.
            var keyEncryptionKey = await GetKeyEncryptionKeyAsync(user).ConfigureAwait(false);
            try
            {
                // A missing entry for this account becomes KeyNotFoundException, which the first
                // catch turns into NotForMyKey.
                var key = message.GetKey(_username) ?? throw new KeyNotFoundException();
                var messageKey = Crypto.DecryptKey(key.EncryptedKey, keyEncryptionKey);
                await ProcessEncryptedMessageAsync(message, messageModel, messageKey).ConfigureAwait(false);

                // Mirrors GetKeyEncryptionKeyAsync: with no stored Key only the shared secret was
                // used (Encrypted); with one, the keys were combined (EncryptedAndSigned).
                messageModel.CryptoStatus = user.Key == null ? CryptoStatus.Encrypted : CryptoStatus.EncryptedAndSigned;
            }
            catch (KeyNotFoundException)
            {
                messageModel.CryptoStatus = CryptoStatus.NotForMyKey;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a wrong key, a failed verification or a photo
                // download error, still returns the message so it can be kept with this status.
                messageModel.CryptoStatus = CryptoStatus.NotDecrypted;
                Crashes.TrackError(ex);
            }

            return messageModel;
        }

        /// <summary>
        /// Compares names with ordinary set differences. For example, existing [a, b] and incoming
        /// [b, c] add c and remove a, and identical lists do nothing. Names must therefore share
        /// one spelling and case form.
        /// </summary>
        private async Task UpdateRoomUsersAsync(DatabaseContext db, RoomModel roomModel, List<string> usernames)
        {
            var existingUsers = roomModel.Users.Select(roomUserModel => roomUserModel.User.Name).ToList();
            var addedUsers = usernames.Except(existingUsers).ToList();
            var removedUsers = existingUsers.Except(usernames).ToList();
            if (addedUsers.Any() || removedUsers.Any())
            {
                foreach (var username in addedUsers)
                {
                    var userModel = await db.AddUserToRoomAsync(roomModel, username).ConfigureAwait(false);
                    await OnUserAddedAsync(db, roomModel.Id, userModel).ConfigureAwait(false);
                }

                foreach (var removedUser in removedUsers)
                {
                    await db.RemoveUserFromRoomAsync(roomModel, removedUser).ConfigureAwait(false);
                    await OnUserRemovedAsync(db, roomModel.Id, removedUser).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The message is stored with a NotDelivered status before any network call. If the send
        /// later throws, it stays Originated and undelivered, and UploadAsync picks it up again.
        /// </summary>
        public async Task SendAsync(
            DraftMessage message,
            int roomId,
            IProgress<double> progress,
            CancellationToken cancellationToken)
        {
            if (!message.HasMessageOrPhotos)
            {
                return;
            }

            using (var db = await DatabaseContext.CreateAsync().ConfigureAwait(false))
            {
                var messageModel = new MessageModel
                {
                    ServerId = Guid.NewGuid().ToString(),
                    From = _username,
                    RoomId = roomId,
                    SentOn = DateTime.UtcNow,
                    Message = message.Message,
                    Photos = message.Photos.Select(photo =>
                    {
                        // In-memory photo data wins; otherwise the file at Location is read whole,
                        // synchronously, inside the projection.
                        var photoData = photo.Data ?? File.ReadAllBytes(photo.Location);
                        return new PhotoModel
                        {
                            Name = photo.Name,
                            Data = photoData,
                        };
                    }).ToList(),
                    Originated = true,
                    CryptoStatus = message.HasKeyedUser ? CryptoStatus.NotDeliveredKeyed : CryptoStatus.NotDelivered
                };

                // Handlers are awaited before the save and receive the same context.
                await OnMessageAddedAsync(db, messageModel).ConfigureAwait(false);
                
                await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

                // The private SendAsync reads Room.Name and each room user's User and Key, so this
                // graph must be loaded or those navigations are empty.
                await db.Entry(messageModel)
                        .Reference(model => model.Room)
                        .Query()
                        .Include(roomModel => roomModel.Users)
                        .ThenInclude(roomUserModel => roomUserModel.User)
                        .ThenInclude(userModel => userModel.Key)
                        .LoadAsync(cancellationToken)
                        .ConfigureAwait(false);

                await SendAsync(db, messageModel, progress).ConfigureAwait(false);
            }

            // Resets progress after a successful send; it is skipped if anything above throws.
            progress?.Report(0);
        }

        /// <summary>
        /// Retries every locally sent message of this account that has reached neither server nor
        /// recipient, oldest first. The includes match what the private SendAsync reads, plus
        /// Photos. It then resends receipts still pending for incoming messages.
        /// </summary>
        public async Task UploadAsync()
        {
            using (var db = await DatabaseContext.CreateAsync().ConfigureAwait(false))
            {
                var messages = db
                    .Messages
                    .Where(messageModel => messageModel.Room.AccountId == _accountId)
                    .Where(messageModel => messageModel.Originated)
                    .Where(
                        messageModel => !messageModel.DeliveredToServer &&
                             !messageModel.DeliveredToClient)
                    .Include(messageModel => messageModel.Room)
                    .ThenInclude(roomModel => roomModel.Users)
                    .ThenInclude(roomUserModel => roomUserModel.User)
                    .ThenInclude(userModel => userModel.Key)
                    .Include(messageModel => messageModel.Photos)
                    .OrderBy(messageModel => messageModel.SentOn);

                foreach (var messageModel in messages)
                {
                    await SendAsync(db, messageModel).ConfigureAwait(false);
                }
                
                var messagesToAcknowledge = db
                    .Messages
                    .Include(messageModel => messageModel.Room)
                    .ThenInclude(roomModel => roomModel.Users)
                    .Where(messageModel =>
                        !messageModel.Originated &&
                        messageModel.Room.Users.Count == 1 &&
                        messageModel.ReceiptedOn == null);
                foreach (var messageModel in messagesToAcknowledge)
                {
                    await SendReceiptAsync(messageModel).ConfigureAwait(false);
                }

                // Persists the ReceiptedOn stamps set by successful receipts. Failed ones stay
                // null and are tried again on the next call.
                await db.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A reaction goes out as a keyless, unencrypted ChatMessage carrying only ReferenceId and
        /// Reaction. It is applied locally only after the server send returns, so a failed send
        /// leaves local state unchanged. A null emoji removes the sender's reaction.
        /// </summary>
        public async Task SendReactionAsync(int roomId, string messageId, string emoji)
        {
            using (var db = await DatabaseContext.CreateAsync().ConfigureAwait(false))
            {
                var room = await db.Rooms
                    .Where(roomModel => roomModel.Id == roomId)
                    .Include(roomModel => roomModel.Users)
                    .ThenInclude(roomUserModel => roomUserModel.User)
                    .FirstOrDefaultAsync()
                    .ConfigureAwait(false);
                var reactionMessage = new ChatMessage
                {
                    Id = Guid.NewGuid().ToString(),
                    ReferenceId = messageId,
                    From = _username,
                    RoomId = room.Name,
                    To = room.Users.Select(userModel => userModel.User.Name).ToList(),
                    Reaction = emoji
                };
                await SendAsync(reactionMessage).ConfigureAwait(false);

                await ProcessReactionAsync(
                    db,
                    reactionMessage,
                    roomId,
                    originated: true).ConfigureAwait(false);
                
                await db.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// For each receipt, every not-yet-receipted message with that ServerId becomes
        /// DeliveredToClient, with ReceiptedOn taken from the receipt. The event and
        /// acknowledgement happen even when nothing matched, and all changes are saved once at the
        /// end.
        /// </summary>
        public async Task ProcessReceiptsAsync(List<Receipt> receipts)
        {
            using (var db = await DatabaseContext.CreateAsync().ConfigureAwait(false))
            {
                foreach (var receipt in receipts)
                {
                    var messages = await db.Messages
                        .Where(messageModel => messageModel.ServerId == receipt.Id && messageModel.ReceiptedOn == null)
                        .ToListAsync()
                        .ConfigureAwait(false);
                    foreach (var message in messages)
                    {
                        message.DeliveredToClient = true;
                        message.ReceiptedOn = receipt.SentOn.ToDateTime();
                    }

                    OnReceiptAdded(receipt.Id);

                    await AcknowledgeReceiptAsync(receipt.Id).ConfigureAwait(false);
                }

                await db.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The continuation keys go out as mck and rck, and the whole response body is read into a
        /// string before deserialization.
        /// </summary>
        public async Task<FetchResults> FetchAsync(
            string messageContinuationKey,
            string receiptContinuationKey,
            CancellationToken cancellationToken = default)
        {
            var uri =
                $"{Constants.BaseUri}/chat/fetch?d={_deviceId}&n={_username}&k={_key}&mck={messageContinuationKey}&rck={receiptContinuationKey}";

            using (var client = CreateClient())
            using (var stream = await client.GetAsStreamAsync(uri, cancellationToken).ConfigureAwait(false))
            using (var reader = new StreamReader(stream))
            {
                var results = await reader.ReadToEndAsync().ConfigureAwait(false);
                return MessageSerializer.DeserializeMessages(results);
            }
        }

        /// <summary>
        /// Sends a notification only; the response is ignored and no device key is included.
        /// </summary>
        public async Task SendTypingAsync(string to, string room)
        {
            using (var client = CreateClient())
            {
                var uri = $"{Constants.BaseUri}/chat/typing?to={to}&room={room}&n={_username}";
                await client.GetAsync(uri, CancellationToken.None);
            }
        }

        public async Task BlockAsync(string username, bool block)
        {
            using (var client = CreateClient())
            {
                // The flag picks the endpoint path, /chat/block or /chat/unblock.
                var state = block ? "block" : "unblock";
                var uri =
                    $"{Constants.BaseUri}/chat/{state}?bn={username}&d={_deviceId}&n={_username}&k={_key}";
                await client.GetAsync(uri, CancellationToken.None);
            }
        }

        public async Task DeleteAccountAsync()
        {
            using (var client = CreateClient())
            {
                var uri = $"{Constants.BaseUri}/reg/delete?d={_deviceId}&n={_username}&k={_key}";
                await client.GetAsync(uri, CancellationToken.None);
            }
        }

        /// <summary>
        /// Builds and posts the wire message for a stored outgoing MessageModel. It needs Room,
        /// Room.Users, each User with its Key, and Photos loaded.
        /// </summary>
        private async Task SendAsync(DatabaseContext db, MessageModel messageModel, IProgress<double> progress = null)
        {
            var users = messageModel
                .Room
                .Users
                .Select(roomUserModel => roomUserModel.User)
                .ToList();

            var usernames = users.Select(userModel => userModel.Name).ToList();

            var chatMessage = new ChatMessage
            {
                Id = messageModel.ServerId,
                RoomId = messageModel.Room.Name,
                From = Utilities.Normalize(_username),
                To = usernames,
                EncryptedPhotos = new List<ChatPhoto>()
            };

            // One random message key is generated per message. Each recipient gets it encrypted
            // under their own key-encryption key, and all users are handled concurrently through
            // Task.WhenAll.
            var key = Crypto.GenerateKey();

            var keys = await Task.WhenAll(users.Select(async user =>
            {
                byte[] encryptedKey;
                try
                {
                    var keyEncryptionKey = await GetKeyEncryptionKeyAsync(user).ConfigureAwait(false);
                    encryptedKey = Crypto.EncryptKey(key, keyEncryptionKey);
                    // Succeeding in encrypting for a user who was marked invalid revalidates them
                    // and notifies subscribers.
                    if (!user.IsValid)
                    {
                        user.IsValid = true;
                        await OnUserValidatedAsync(db, user.Name);
                    }
                }
                catch (CommonHttpResponseException cex) when (cex.StatusCode == HttpStatusCode.NotFound)
                {
                    encryptedKey = null;
                }

                return new KeyInfo
                {
                    Name = user.Name,
                    KeyId = user.Key?.KeyId,
                    EncryptedKey = encryptedKey
                };
            })).ConfigureAwait(false);

            chatMessage.Keys = keys.ToList();

            if (!string.IsNullOrEmpty(messageModel.Message))
            {
                chatMessage.EncryptedMessage = await Crypto
                    .HashThenEncryptAsync(messageModel.Message, key)
                    .ConfigureAwait(false);
            }

            // Progress is the share of plaintext photo bytes. For photos of 300 and 700 bytes,
            // dataLength is 1000, and a count of 350 during the second upload reports (300 + 350)
            // / 1000 = 0.65. With no photos the loop never divides.
            long uploadedCount = 0;
            double dataLength = messageModel.Photos.Sum(photoModel => photoModel.Data.Length);
            foreach (var sendingRoomMessagePhoto in messageModel.Photos)
            {
                var uploadUri = await GetUploadUriAsync().ConfigureAwait(false);
                var photo = sendingRoomMessagePhoto.Data;
                // The blob id is the last path segment. A URI whose path ends in /abc123 gives
                // abc123, since the query string is not part of LocalPath.
                var blobId = GetBlobId(uploadUri);
                var photoName = sendingRoomMessagePhoto.Name ?? "photo";
                // The photo is encrypted whole into memory before upload, under the same message
                // key as the text.
                var stream = new MemoryStream(await Crypto.HashThenEncryptAsync(photo, key).ConfigureAwait(false));
                var photoProgress = progress == null
                    ? null
                    : new Progress<long>(
                        count =>
                        {
                            var relativeCount = (uploadedCount + count) / dataLength;
                            progress.Report(relativeCount);
                        });
                await UploadPhotoAsync(uploadUri, stream, photoProgress).ConfigureAwait(false);
                var encryptedName = await Crypto.HashThenEncryptAsync(photoName, key).ConfigureAwait(false);
                var chatPhoto = new ChatPhoto(encryptedName, blobId);

                chatMessage.EncryptedPhotos.Add(chatPhoto);

                // Advances by the plaintext length so the next photo's reports start where this
                // one ended.
                uploadedCount += photo.Length;
            }

            await SendAsync(chatMessage).ConfigureAwait(false);

            // Marked delivered only after the server accepted the post. Status is Encrypted if any
            // recipient lacks a stored Key, and EncryptedAndSigned only when all have one.
            messageModel.DeliveredToServer = true;
            messageModel.CryptoStatus = users.Any(user => user.Key == null)
                ? CryptoStatus.Encrypted
                : CryptoStatus.EncryptedAndSigned;
            await db.SaveChangesAsync().ConfigureAwait(false);
            // Raised after the save, so subscribers see the persisted status.
            OnMessageSent(messageModel.ServerId, messageModel.CryptoStatus);
        }

        /// <summary>
        /// Caches the derived secret on the UserModel, fetching the public key only when it is
        /// missing. When the key is already cached it completes without awaiting. The new values
        /// persist only when the caller saves the entity.
        /// </summary>
        public async ValueTask UpdateSharedKeyAsync(UserModel user)
        {
            if (user.DerivedSharedKey == null)
            {
                if (user.PublicKey == null)
                {
                    user.PublicKey = await GetPublicKeyAsync(user.Name).ConfigureAwait(false);
                }

                user.DerivedSharedKey = Crypto.GetSharedSecret(user.PublicKey, _privateKey);
            }
        }

        /// <summary>
        /// Yields the plain shared secret, or the shared secret combined with the user's stored Key
        /// when one exists. Both sending and receiving use this method, so both ends must agree on
        /// whether a Key is present.
        /// </summary>
        public async Task<byte[]> GetKeyEncryptionKeyAsync(UserModel user)
        {
            await UpdateSharedKeyAsync(user).ConfigureAwait(false);

            return user.Key == null
                ? user.DerivedSharedKey
                : Crypto.CombineKeys(user.DerivedSharedKey, user.Key.Key);
        }

        private async Task UploadPhotoAsync(Uri uri, Stream stream, IProgress<long> progress)
        {
            using (var client = CreateClient())
            {
                // Every upload is started with CancellationToken.None, so the caller's token in
                // SendAsync does not stop photo uploads.
                await client.PutAsync(uri.ToString(), stream, progress, CancellationToken.None).ConfigureAwait(false);
            }
        }

        private async Task SendAsync(ChatMessage chatMessage)
        {
            var messageString = MessageSerializer.Serialize(chatMessage);
            var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(messageString));

            var uri = $"{Constants.BaseUri}/chat/send?d={_deviceId}&k={_key}";
            using (var client = CreateClient())
            {
                await client.PostAsync(uri, memoryStream, "application/json", CancellationToken.None)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// File URIs are opened from local storage, and anything else is downloaded as a stream.
        /// </summary>
        private async Task<Stream> GetPhotoStreamAsync(Uri uri)
        {
            using (var client = CreateClient())
            {
                if (uri.IsFile)
                {
                    return new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read);
                }

                return await client.GetAsStreamAsync(uri.ToString(), CancellationToken.None).ConfigureAwait(false);
            }
        }

        private static string GetBlobId(Uri uploadUri)
        {
            // GetFileName on LocalPath strips the directories and ignores the query.
            return Path.GetFileName(uploadUri.LocalPath);
        }

        /// <summary>
        /// The server replies with the upload URI as a plain string; new Uri throws if that text is
        /// not an absolute URI.
        /// </summary>
        private async Task<Uri> GetUploadUriAsync()
        {
            var uploadUri =
                $"{Constants.BaseUri}/chat/upload?d={_deviceId}&n={_username}&k={_key}";
            using (var client = CreateClient())
            {
                var response = await client.GetAsStringAsync(uploadUri, CancellationToken.None).ConfigureAwait(false);
                return new Uri(response);
            }
        }

        /// <summary>
        /// Keeps at most one reaction per sender per message. For each matching message in the
        /// room, a new sender is added, a null emoji removes the existing one, and a different
        /// emoji replaces it. An identical emoji changes nothing but still raises ReactionChanged.
        /// </summary>
        private async Task ProcessReactionAsync(
            DatabaseContext db,
            ChatMessage reactionMessage,
            int roomId,
            bool originated)
        {
            var referencedMessages = await db.Messages
                .Include(messageModel => messageModel.Reactions)
                .Where(
                    messageModel =>
                        messageModel.ServerId == reactionMessage.ReferenceId && messageModel.RoomId == roomId)
                .ToListAsync()
                .ConfigureAwait(false);
            // If the referenced message is not stored locally, nothing happens and no event is
            // raised.
            foreach (var referencedMessage in referencedMessages)
            {
                var reaction = referencedMessage.Reactions.FirstOrDefault(model => model.From == reactionMessage.From);
                if (reaction == null)
                {
                    reaction = new ReactionModel
                    {
                        Emoji = reactionMessage.Reaction,
                        From = reactionMessage.From,
                        Originated = originated
                    };
                    referencedMessage.Reactions.Add(reaction);
                }
                else if (reaction.Emoji != reactionMessage.Reaction)
                {
                    if (reactionMessage.Reaction == null)
                    {
                        referencedMessage.Reactions.Remove(reaction);
                    }
                    else
                    {
                        reaction.Emoji = reactionMessage.Reaction;
                    }
                }

                await OnReactionChangedAsync(
                    db,
                    roomId,
                    reactionMessage.ReferenceId,
                    reactionMessage.From,
                    reactionMessage.Reaction,
                    originated).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Fills in the model's text and photos using the decrypted message key. Verification
        /// failures throw and become NotDecrypted in ProcessMessageAsync.
        /// </summary>
        private async Task ProcessEncryptedMessageAsync(ChatMessage message, MessageModel messageModel, byte[] messageKey)
        {
            if (message.EncryptedMessage != null)
            {
                var decryptedMessage = await Crypto.DecryptThenVerifyAsync(message.EncryptedMessage, messageKey)
                    .ConfigureAwait(false);
                messageModel.Message = Encoding.UTF8.GetString(decryptedMessage);
            }

            if (message.EncryptedPhotos != null)
            {
                foreach (var photo in message.EncryptedPhotos)
                {
                    // Photos that are null, lack a BlobId or are not absolute URIs are skipped
                    // silently.
                    if (photo?.BlobId == null || !Uri.TryCreate(photo.BlobId, UriKind.Absolute, out var uploadedPhotoUri))
                    {
                        continue;
                    }

                    // Skips file and UNC URIs, so a received BlobId cannot make this method read a
                    // local or network file path.
                    if (uploadedPhotoUri.IsFile || uploadedPhotoUri.IsUnc)
                    {
                        continue;
                    }

                    try
                    {
                        using (var stream = await GetPhotoStreamAsync(uploadedPhotoUri).ConfigureAwait(false))
                        using (var photoStream = new MemoryStream())
                        {
                            // The photo is decrypted and verified into memory, and its name is
                            // decrypted the same way.
                            await Crypto.DecryptThenVerifyAsync(stream, photoStream, messageKey).ConfigureAwait(false);
                            var nameBytes = await Crypto
                                .DecryptThenVerifyAsync(photo.EncryptedName, messageKey)
                                .ConfigureAwait(false);
                            var name = Encoding.UTF8.GetString(nameBytes);
                            var photoModel = new PhotoModel
                            {
                                Message = messageModel,
                                Name = name,
                                Data = photoStream.ToArray()
                            };
                            messageModel.Photos.Add(photoModel);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Tells the server a receipt was handled. Every failure is swallowed, so one bad
        /// acknowledgement does not stop the receipt loop.
        /// </summary>
        private async Task AcknowledgeReceiptAsync(string id)
        {
            try
            {
                var uri =
                    $"{Constants.BaseUri}/chat/ack?id={id}&d={_deviceId}&n={_username}&k={_key}";

                using (var client = CreateClient())
                {
                    await client.GetAsync(uri, CancellationToken.None).ConfigureAwait(false);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// A null model is ignored. ReceiptedOn is set only after the request succeeds and is not
        /// saved here; the caller's SaveChangesAsync persists it.
        /// </summary>
        public async Task SendReceiptAsync(MessageModel messageModel)
        {
            if (messageModel == null)
            {
                return;
            }

            try
            {
                await SendReceiptAsync(messageModel.From, messageModel.ServerId).ConfigureAwait(false);
                messageModel.ReceiptedOn = DateTime.UtcNow;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private async Task SendReceiptAsync(string from, string serverId)
        {
            // The receipt is addressed to the original sender and names the message by its server
            // id.
            var uri =
                $"{Constants.BaseUri}/chat/receipt?to={from}&id={serverId}&d={_deviceId}&n={_username}&k={_key}";

            using (var client = CreateClient())
            {
                await client.GetAsync(uri, CancellationToken.None).ConfigureAwait(false);
            }
        }

        private Task OnMessageAddedAsync(DatabaseContext db, MessageModel message)
        {
            // The async raisers pass the working context, so handler changes are saved by the
            // caller's later SaveChangesAsync.
            return MessageAdded.InvokeAsync(this, new MessageAddedEventArgs(db, message));
        }

        private Task OnReactionChangedAsync(DatabaseContext db, int roomId, string messageId, string @from,
            string emoji, bool originated)
        {
            return ReactionChanged.InvokeAsync(
                this,
                new ReactionChangedEventArgs(db, roomId, messageId, @from, emoji, originated));
        }

        private void OnReceiptAdded(string receiptId)
        {
            ReceiptAdded?.Invoke(this, new ReceiptAddedEventArgs(receiptId));
        }

        private void OnMessageSent(string messageId, CryptoStatus cryptoStatus)
        {
            MessageSent?.Invoke(this, new MessageSentEventArgs(messageId, cryptoStatus));
        }

        private Task OnUserAddedAsync(DatabaseContext db, int roomId, UserModel user)
        {
            return UserAdded.InvokeAsync(this, new UserAddedEventArgs(db, roomId, user));
        }

        private Task OnUserRemovedAsync(DatabaseContext db, int roomId, string username)
        {
            return UserRemoved.InvokeAsync(this, new UserRemovedEventArgs(db, roomId, username));
        }

        private Task OnUserValidatedAsync(DatabaseContext db, string username)
        {
            return UserValidated.InvokeAsync(this, new UserValidatedEventArgs(db, username));
        }
    }
}
