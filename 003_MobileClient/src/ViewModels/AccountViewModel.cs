/*
 * Keeps the view state of one chat account, with its rooms and users held as observable
 * collections, and passes all network and crypto work to a MessageHandler built in the
 * constructor. Events from the handler become updates to those collections, to unread counts and
 * to the pending-message cache. Incoming messages go from FetchAllAsync and ProcessMessagesAsync
 * through the handler's ProcessMessageAsync into AddMessageAsync, which stores each one, finds or
 * creates its room and counts it as unread. Outgoing sends, typing and reactions reach the handler
 * through delegates given to every RoomViewModel. InitializeAsync loads users before rooms so that
 * room view models reuse the user view models already in Users.
 */
namespace MobileClient.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Xamarin.Forms;

/// <summary>
/// Rooms and Users are bound collections, so the handlers below await
/// MainThreadSwitcher.GetInstance() before they change them or the pending-message cache.
/// </summary>
public class AccountViewModel : ViewModelBase
{
    /// <summary>
    /// This instance owns the handler; every server call and every key operation for the account
    /// goes through it.
    /// </summary>
    readonly MobileClient.Messaging.MessageHandler _messageHandler;
    bool _isSelected;

    /// <summary>
    /// FetchAllAsync sets this on an HTTP 401 and clears it after any page that is fetched
    /// successfully.
    /// </summary>
    bool _isUnauthorized;

    /// <summary>
    /// deviceId, key and privateKey go only to the MessageHandler and are not kept on this object.
    /// </summary>
    public AccountViewModel(int id, string deviceId, string name, string key, byte[] privateKey)
    {
        Id = id;
        Name = name;

        Rooms = new ObservableCollection<RoomViewModel>();
        // The subscription is made before any room is added, so every room that later enters Rooms
        // gets its PropertyChanged hook.
        Rooms.CollectionChanged += RoomsOnCollectionChanged;

        Users = new ObservableCollection<UserViewModel>();
        _messageHandler = new MobileClient.Messaging.MessageHandler(MobileClient.Platforms.BackgroundHttpClientHelper.Create, deviceId, name, Id, key, privateKey);

        // Users are refreshed before rooms so that the rooms built in RefreshRoomsAsync can reuse
        // the user view models found by Id.
        _messageHandler.UsersChanged += async (sender, args) =>
        {
            await RefreshUsersAsync(args.DatabaseContext);
            await RefreshRoomsAsync(args.DatabaseContext);
        };

        // Messages pushed by the handler are added with silent set to false, so a message in the
        // selected room makes the device vibrate for 100 ms.
        _messageHandler.MessageAdded += async (sender, args) => await AddMessageAsync(args.DatabaseContext, args.Message, true).ConfigureAwait(true);
        _messageHandler.ReceiptAdded += async (sender, args) =>
        {
            await MainThreadSwitcher.GetInstance();
            // The receipt id marks the matching cached outgoing message as delivered to the other
            // client.
            PendingMessageViewModelCache.DeliveredToClient(args.ReceiptId);
        };

        // The cached message is updated first. In the selected room, a reaction that did not come
        // from this device gives a 10 ms vibration; in any other room it counts as unread, so a
        // room with 2 unread messages goes to 3.
        _messageHandler.ReactionChanged += async (sender, args) =>
        {
            await MainThreadSwitcher.GetInstance();
            PendingMessageViewModelCache.React(args.MessageId, args.From, args.Emoji, args.Originated);

            // Reactions for rooms that are not in Rooms still update the cache but are otherwise
            // ignored.
            var room = Rooms.FirstOrDefault(roomViewModel => roomViewModel.Id == args.RoomId);
            if (room == null) return;

            if (room == SelectedRoom)
            {
                if (!args.Originated) Vibrate(TimeSpan.FromMilliseconds(10));
            }
            else
                await room.SetUnreadMessageCountAsync(args.DatabaseContext, room.UnreadMessageCount + 1);
        };
        _messageHandler.MessageSent += async (sender, args) =>
        {
            await MainThreadSwitcher.GetInstance();
            // Server delivery and the crypto status are both recorded against the same message id.
            PendingMessageViewModelCache.DeliveredToServer(args.MessageId);
            PendingMessageViewModelCache.SetCryptoStatus(args.MessageId, args.CryptoStatus);
        };
        // Events for unknown rooms, and users whose Name is already in the room, are dropped
        // before the switch to the main thread.
        _messageHandler.UserAdded += async (_, args) =>
        {
            var room = Rooms.FirstOrDefault(roomViewModel => roomViewModel.Id == args.RoomId);
            if (room == null)
                return;
            var userViewModel = room.Users.FirstOrDefault(existingUser => existingUser.Name == args.User.Name);
            if (userViewModel != null)
                return;

            await MainThreadSwitcher.GetInstance();
            room.Users.Add(GetOrCreateUserViewModel(args.User));
        };
        _messageHandler.UserRemoved += async (_, args) =>
        {
            var room = Rooms.FirstOrDefault(roomViewModel => roomViewModel.Id == args.RoomId);
            // When the room is unknown, user stays null and the handler returns early.
            var user = room?.Users.FirstOrDefault(userViewModel => userViewModel.Name == args.Name);
            if (user is null) return;

            await MainThreadSwitcher.GetInstance();
            room.Users.Remove(user);
        };
        _messageHandler.UserValidated += async (_, args) =>
        {
            await MainThreadSwitcher.GetInstance();
            // Only users already in Users are marked valid; an unknown name is ignored.
            var user = Users.FirstOrDefault(u => u.Name == args.Name);
            if (user != null)
                user.IsValid = true;
        };
    }

    public int Id { get; }
    public string Name { get; }
    public ObservableCollection<RoomViewModel> Rooms { get; }
    public ObservableCollection<UserViewModel> Users { get; }

    /// <summary>
    /// PropertyChanged is raised only when the value really changes; IsSelected below follows the
    /// same rule.
    /// </summary>
    public bool IsUnauthorized
    {
        get => _isUnauthorized;
        set
        {
            if (value == _isUnauthorized)
                return;
            _isUnauthorized = value;
            OnPropertyChanged();
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (value == _isSelected)
                return;
            _isSelected = value;
            OnPropertyChanged();
        }
    }

    public RoomViewModel SelectedRoom { get; private set; }

    /// <summary>
    /// Null clears the selection. The unread count is reset only when it is above zero, so a
    /// database context is opened only in that case. Notifications receives the room name, or null,
    /// and the pending-message cache is cleaned on every change.
    /// </summary>
    public async Task SetSelectedRoomAsync(RoomViewModel roomViewModel)
    {
        this.SelectedRoom = roomViewModel;
        if (this.SelectedRoom is not null && this.SelectedRoom.UnreadMessageCount > 0)
        {
            using var db = await Data.DatabaseContext.CreateAsync();
            await this.SelectedRoom.SetUnreadMessageCountAsync(db, 0);
        }

        Notifications.SelectedRoom = this.SelectedRoom?.Name;
        PendingMessageViewModelCache.Clean();
        OnPropertyChanged(nameof(SelectedRoom));
    }

    /// <summary>
    /// The sum is recomputed on every read; change notices for it come from
    /// RoomsOnCollectionChanged and RoomPropertyChanged.
    /// </summary>
    public long UnreadMessageCount => Rooms.Sum(roomViewModel => roomViewModel.UnreadMessageCount);

    public event EventHandler<DecryptionFailedEventArgs> DecryptionFailed;

    public async Task InitializeAsync()
    {
        // One context is shared by both refreshes, and users are loaded first so that rooms can
        // reuse their view models.
        using var db = await Data.DatabaseContext.CreateAsync().ConfigureAwait(true);

        await RefreshUsersAsync(db).ConfigureAwait(true);
        await RefreshRoomsAsync(db).ConfigureAwait(false);
    }

    public ValueTask UpdateSharedKeyAsync(MobileClient.Data.Models.UserModel user) => this._messageHandler.UpdateSharedKeyAsync(user);

    /// <summary>
    /// The new room is wired back to this account's SendAsync, TypingAsync and ReactAsync but is
    /// not added to Rooms. With the default pending value, SendAsync looks up or creates the stored
    /// room on the first send.
    /// </summary>
    public RoomViewModel CreateRoomViewModel(string roomId = null, List<UserViewModel> users = null, bool pending = true)
    {
        return new RoomViewModel(roomId, users, this.SendAsync, this.TypingAsync, this.ReactAsync, this.Id)
        {
            IsPending = pending,
        };
    }

    /// <summary>
    /// Pages are fetched until both continuation keys come back null. The first call passes two
    /// nulls; the results of all successful pages are returned even when a later page fails.
    /// </summary>
    public async Task<Chat.Messaging.FetchResults> FetchAllAsync()
    {
        Chat.Messaging.FetchResults results;
        Chat.Messaging.FetchResults tempResults = null;
        results = new Chat.Messaging.FetchResults { Messages = new List<Chat.Messaging.ChatMessage>(), Receipts = new List<Chat.Messaging.Receipt>() };
        bool morePages;
        do
        {
            try
            {
                // A stream that has already ended sends the termination indicator on later calls
                // instead of null. For example, a page with message key "m1" and receipt key null
                // leads to a request with "m1" and the indicator.
                if (tempResults is not null)
                {
                    if (tempResults.MessagesContinuationKey is null)
                        tempResults.MessagesContinuationKey = Chat.Common.Constants.FetchTerminationIndicator;
                    if (tempResults.ReceiptsContinuationKey is null)
                        tempResults.ReceiptsContinuationKey = Chat.Common.Constants.FetchTerminationIndicator;
                }

                tempResults = await FetchAsync(tempResults?.MessagesContinuationKey, tempResults?.ReceiptsContinuationKey).ConfigureAwait(false);
                IsUnauthorized = false;
            }
            catch (Chat.Common.CommonHttpResponseException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // A 401 stops paging and raises IsUnauthorized; any other error is reported to App
                // Center Crashes and also stops paging.
                IsUnauthorized = true;
                break;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                break;
            }
            // A page with null Messages ends the loop without adding its receipts.
            if (tempResults?.Messages is null)
                break;
            if (tempResults.Messages != null)
                results.Messages.AddRange(tempResults.Messages);
            if (tempResults.Receipts != null)
                results.Receipts.AddRange(tempResults.Receipts);
            // morePages is worked out from the raw keys, before the null keys are replaced at the
            // top of the next pass.
            morePages = tempResults.MessagesContinuationKey != null || tempResults.ReceiptsContinuationKey != null;
        } while (morePages);
        return results;
    }

    public async Task ProcessMessagesAsync(List<Chat.Messaging.ChatMessage> messages)
    {
        // Plain messages are handled first and reactions afterwards, so each reaction in a batch
        // comes after every plain message in it. Both passes are silent.
        var normalMessages = messages.Where(m => m.Reaction == null);
        await ProcessMessagesAsync(normalMessages, true).ConfigureAwait(false);

        var reactions = messages.Where(m => m.Reaction is not null);
        await ProcessMessagesAsync(reactions, true).ConfigureAwait(false);
    }

    /// <summary>
    /// The account is deleted on the server before the local rows are removed and the rooms
    /// disposed. If the server call throws, the local data stays in place.
    /// </summary>
    public async Task DeleteAccountAsync()
    {
        await this._messageHandler.DeleteAccountAsync().ConfigureAwait(false);

        using (var db = await Data.DatabaseContext.CreateAsync())
        {
            await db.DeleteAccountAsync(Id);
        }
        await this.DisposeAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The whole batch shares one database context. Null results from the handler are dropped, and
    /// the rest are added in SentOn order so that each one finds the right previous message.
    /// </summary>
    async Task ProcessMessagesAsync(IEnumerable<Chat.Messaging.ChatMessage> messages, bool silent)
    {
        var messageModels = new List<MobileClient.Data.Models.MessageModel>();

        using (var db = await Data.DatabaseContext.CreateAsync().ConfigureAwait(false))
        {
            foreach (var message in messages)
            {
                var messageModel = await this._messageHandler.ProcessMessageAsync(db, message);
                if (messageModel != null)
                    messageModels.Add(messageModel);
            }

            foreach (var messageModel in messageModels.OrderBy(m => m.SentOn))
                await this.AddMessageAsync(db, messageModel, silent).ConfigureAwait(false);

            // send a receipt for each processed message
            await Task.WhenAll(messageModels.Select(messageModel => this._messageHandler.SendReceiptAsync(messageModel))).ConfigureAwait(false);
            // Receipts for all added models are sent at the same time, and the context is saved
            // only after all of them finish.
            await db.SaveChangesAsync().ConfigureAwait(false);
        }

        // Events are raised after the context is disposed, once per sender and per status. Three
        // InvalidKey messages and one NotFound message from one sender give two events.
        foreach (var invalidKeyGroup in messageModels.Where(messageModel => messageModel.CryptoStatus == MobileClient.Data.Models.CryptoStatus.InvalidKey).GroupBy(messageModel => messageModel.From))
            this.DecryptionFailed?.Invoke(this, new DecryptionFailedEventArgs(invalidKeyGroup.Key, DecryptionFailedReason.InvalidKey));

        foreach (var notFoundKeyGroup in messageModels.Where(messageModel => messageModel.CryptoStatus == MobileClient.Data.Models.CryptoStatus.NotFound).GroupBy(messageModel => messageModel.From))
            this.DecryptionFailed?.Invoke(this, new DecryptionFailedEventArgs(notFoundKeyGroup.Key, DecryptionFailedReason.NoKey));
    }

    async Task AddMessageAsync(Data.DatabaseContext db, MobileClient.Data.Models.MessageModel messageModel, bool silent)
    {
        if (messageModel == null)
            return;

        // the previous message is looked for in 2 places: the database and the locally tracked entities
        var previousMessage = await db.Messages
            .Where(model => model.RoomId == messageModel.RoomId)
            .Where(model => model.SentOn < messageModel.SentOn)
            .OrderBy(model => model.SentOn)
            .LastOrDefaultAsync().ConfigureAwait(false);

        var localPreviousMessage = db.Messages.Local
            .Where(model => model.RoomId == messageModel.RoomId)
            .Where(model => model.SentOn < messageModel.SentOn)
            .OrderBy(model => model.SentOn)
            .LastOrDefault();
        // The database result is kept unless it is null or the tracked local entity is newer. A
        // stored message at 10:00 and a tracked one at 10:05 select the 10:05 one.
        if (previousMessage is null || localPreviousMessage?.SentOn > previousMessage.SentOn)
            previousMessage = localPreviousMessage;

        // An unknown room is built from messageModel.Room and inserted at the top of Rooms.
        await db.Messages.AddAsync(messageModel).ConfigureAwait(false);

        var room = this.Rooms.FirstOrDefault(roomViewModel => roomViewModel.Id == messageModel.RoomId);
        if (room == null)
            room = await this.CreateRoomViewModelAsync(messageModel.Room, db);
        if (room == this.SelectedRoom && !silent)
            this.Vibrate(TimeSpan.FromMilliseconds(100));

        // The message is saved before the switch to the main thread, so the room view receives the
        // stored entity together with its predecessor.
        await db.SaveChangesAsync().ConfigureAwait(false);
        await MainThreadSwitcher.GetInstance();
        room.AddMessage(previousMessage, messageModel);

        // A new message ends the remote-typing indicator; in rooms that are not selected, the
        // message also counts as unread.
        room.IsRemoteTyping = false;
        if (room != this.SelectedRoom)
            await room.SetUnreadMessageCountAsync(db, room.UnreadMessageCount + 1);
    }

    /// <summary>
    /// Any exception from the platform vibration call is swallowed, so vibration never makes the
    /// caller fail.
    /// </summary>
    void Vibrate(TimeSpan duration)
    {
        try
        {
            Xamarin.Essentials.Vibration.Vibrate(duration);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Any exception from the upload is swallowed.
    /// </summary>
    public async Task UploadAsync()
    {
        try
        {
            await this._messageHandler.UploadAsync();
        }
        catch
        {
        }
    }

    public Task<Chat.Messaging.FetchResults> FetchAsync(string messageContinuationKey, string receiptContinuationKey, CancellationToken cancellationToken = default)
    {
        return this._messageHandler.FetchAsync(messageContinuationKey, receiptContinuationKey, cancellationToken);
    }

    /// <summary>
    /// The draft takes a snapshot of the text, the photos and whether any user has a key before the
    /// composer is cleared. A room with no text and no photos sends nothing.
    /// </summary>
    async Task SendAsync(RoomViewModel sendingRoom, IProgress<double> progress = null)
    {
        if (!sendingRoom.HasMessageOrPhotos)
            return;

        var sendingUsers = sendingRoom.Users.ToList();
        var draftMessage = new MobileClient.Messaging.DraftMessage
        {
            Message = sendingRoom.Message,

            Photos = sendingRoom.MessagePhotos
                .Select(photoViewModel => new MobileClient.Messaging.DraftPhoto { Name = photoViewModel.Name, Data = photoViewModel.Data, Location = photoViewModel.Location })
                .ToList(),
            HasKeyedUser = sendingUsers.Any(user => user.HasKey),
        };

        sendingRoom.Message = null;
        sendingRoom.MessagePhotos.Clear();

        // if it is pending, always find and add room
        var usernames = sendingUsers.Select(userViewModel => Chat.Common.Utilities.Normalize(userViewModel.Name)).ToList();
        if (sendingRoom.IsPending)
        {
            using var db = await Data.DatabaseContext.CreateAsync();

            // we can only create a new room if it doesn't already exist
            var room = await db.FindMatchingRoomAsync(this.Id, usernames);
            if (room == null)
            {
                // The account's own name is removed only when other names remain: ["alice", "me"]
                // becomes ["alice"], while ["me"] alone stays as it is.
                if (usernames.Count > 1)
                    usernames.Remove(Chat.Common.Utilities.Normalize(this.Name));
                room = await db.CreateRoomAsync(this.Id, usernames, null);
                sendingRoom.Update(room.Id, room.Name, room.UnreadMessageCount);
                Rooms.Add(sendingRoom);
            }
            else
                sendingRoom.Update(room.Id, room.Name, room.UnreadMessageCount);

            // Room users that are not yet in Users are listed with ToList before Users changes.
            // Each one takes its Id from the stored room, and First throws if that room has no
            // user with that name.
            foreach (var userViewModel in sendingRoom.Users.Where(roomUser => Users.All(user => user.Name != roomUser.Name)).ToList())
            {
                this.Users.Add(userViewModel);
                var roomUserModel = room.Users.First(roomUser => roomUser.User.Name == userViewModel.Name);
                userViewModel.Id = roomUserModel.UserId;
            }
            sendingRoom.IsPending = false;
        }

        // kick off app background task to perform the send
        await Xamarin.Forms.DependencyService.Get<global::MobileClient.Platforms.IBackgroundTaskRunner>().RunAsync(
            "send",
            async token =>
            {
                try
                {
                    // The send runs through the platform background runner under the name "send",
                    // and any exception from it is swallowed.
                    await this._messageHandler.SendAsync(draftMessage, sendingRoom.Id, progress, token);
                }
                catch (Exception)
                {
                }
            }).ConfigureAwait(false);
    }


    /// <summary>
    /// A null message is ignored. A single message goes straight to the batch overload without
    /// splitting out reactions.
    /// </summary>
    public async Task ProcessMessageAsync(Chat.Messaging.ChatMessage message, bool silent = false)
    {
        if (message == null)
            return;

        await this.ProcessMessagesAsync(new List<Chat.Messaging.ChatMessage>
        {
            message,
        }, silent);
    }

    /// <summary>
    /// The shared key is updated before decryption because DecryptThenVerifyKey uses
    /// DerivedSharedKey. If decryption throws, nothing is saved, including the removal of the old
    /// key.
    /// </summary>
    public async Task ImportKeyAsync(string username, string keyId, byte[] encryptedKey)
    {
        using var db = await Data.DatabaseContext.CreateAsync().ConfigureAwait(true);

        var userModel = await db.GetOrAddUserAsync(Id, username).ConfigureAwait(true);
        if (userModel.Key is not null)
            db.Remove(userModel.Key);

        await this._messageHandler.UpdateSharedKeyAsync(userModel).ConfigureAwait(true);

        var key = Chat.Messaging.Crypto.DecryptThenVerifyKey(encryptedKey, userModel.DerivedSharedKey); // throws

        var keyModel = new MobileClient.Data.Models.KeyModel
        {
            User = userModel,
            KeyId = keyId,
            Key = key,
        };
        await db.Keys.AddAsync(keyModel).ConfigureAwait(true);
        await db.SaveChangesAsync().ConfigureAwait(true);

        // An existing view model gets the new key in place; otherwise one is created and added to
        // Users.
        var viewModel = Users.FirstOrDefault(userViewModel => userViewModel.Name == username);
        if (viewModel is null)
        {
            viewModel = this.GetOrCreateUserViewModel(userModel);
            Users.Add(viewModel);
        }
        else
        {
            viewModel.Key = keyModel.Key;
            viewModel.KeyId = keyModel.KeyId;
        }

        if (Rooms.FirstOrDefault(roomViewModel => roomViewModel.Name == username) is null)
            this.CreateRoomViewModel().Users.Add(viewModel);

        // After the import, the user's key-encryption key is published through PlatformDispatcher.
        await UpdateKeyEncryptionKeyAsync(userModel).ConfigureAwait(false);
    }

    public async Task UpdateKeyEncryptionKeyAsync(MobileClient.Data.Models.UserModel user)
    {
        var keyEncryptionKey = await this._messageHandler.GetKeyEncryptionKeyAsync(user).ConfigureAwait(false);
        // The dispatcher receives the account name, the user's name and the key fetched from the
        // handler.
        PlatformDispatcher.TriggerUserKeyUpdated(this.Name, user.Name, keyEncryptionKey);
    }

    public void HandleTypingNotification(string room, string from)
    {
        // we got a typing notification
        if (this.SelectedRoom is not null && room == this.SelectedRoom.Name)
        {
            this.SelectedRoom.IsRemoteTyping = true;
        }
    }

    /// <summary>
    /// Every room view model is disposed synchronously, and the returned task has already
    /// completed.
    /// </summary>
    public Task DisposeAsync()
    {
        foreach (var viewModel in this.Rooms)
            viewModel.Dispose();
        return Task.CompletedTask;
    }

    Task ReactAsync(RoomViewModel roomViewModel, string id, string emoji)
    {
        // Only exceptions thrown before the task is returned are turned into a completed task. A
        // returned task that faults later is passed back as it is.
        try
        {
            return this._messageHandler.SendReactionAsync(roomViewModel.Id, id, emoji);
        }
        catch (Exception)
        {
            return Task.CompletedTask;
        }
    }

    Task TypingAsync(RoomViewModel sendingRoom, string to, string room)
    {
        // Pending rooms send no typing notifications.
        if (!sendingRoom.IsPending)
            return _messageHandler.SendTypingAsync(to, room);
        return Task.CompletedTask;
    }

    public async Task<RoomViewModel> GetOrCreateRoomViewModelAsync(MobileClient.Data.Models.RoomModel room, Data.DatabaseContext db)
    {
        // Rooms are matched by Id; a miss builds a new view model and inserts it at the top.
        var viewModel = Rooms.FirstOrDefault(roomViewModel => roomViewModel.Id == room.Id);
        if (viewModel is null)
            viewModel = await CreateRoomViewModelAsync(room, db);
        return viewModel;
    }

    public async Task<RoomViewModel> CreateRoomViewModelAsync(MobileClient.Data.Models.RoomModel room, Data.DatabaseContext db)
    {
        // reuse user view models that already exist, create the rest
        var users = room.Users.Select(user => this.GetOrCreateUserViewModel(user.User)).ToList();
        var roomViewModel = this.CreateRoomViewModel(room.Name, users, false);
        roomViewModel.Update(room.Id, room.Name, room.UnreadMessageCount);
        await MainThreadSwitcher.GetInstance();
        // A room created here goes to index 0, and then the account's users are reloaded from the
        // same context.
        Rooms.Insert(0, roomViewModel);

        await RefreshUsersAsync(db);

        return roomViewModel;
    }

    UserViewModel GetOrCreateUserViewModel(MobileClient.Data.Models.UserModel user)
    {
        // The lookup is by Id; a new view model is returned without being added to Users.
        return Users.FirstOrDefault(userViewModel => userViewModel.Id == user.Id) ?? new UserViewModel(user);
    }

    async Task RefreshRoomsAsync(Data.DatabaseContext db)
    {
        var rooms = await db.GetRoomsAsync(Id).ConfigureAwait(true);
        foreach (var room in rooms)
        {
            // Rooms are matched by Name here, so a stored room whose name is already shown is
            // skipped.
            if (Rooms.Any(roomViewModel => roomViewModel.Name == room.Name))
                continue;

            var viewModel = this.Convert(room);
            viewModel.Update(room.Id, room.Name, room.UnreadMessageCount);
            // The comparer puts rooms with a MostRecent value first, newest first, and rooms
            // without one last. With first at 10:00 and second at 11:00, DateTime.Compare returns
            // 1, so first goes after second.
            Rooms.Insert(viewModel, (first, second) =>
            {
                if (first.MostRecent is null)
                {
                    if (second.MostRecent is null)
                        return 0;
                    return 1;
                }

                if (second.MostRecent is null)
                    return -1;
                return DateTime.Compare(second.MostRecent.Value, first.MostRecent.Value);
            });
        }
    }

    public async Task RefreshUsersAsync(Data.DatabaseContext db)
    {
        // Users whose Name is already present are skipped; new ones are inserted in ordinal name
        // order, so "Bob" comes before "alice".
        var users = await db.GetUsersAsync(Id).ConfigureAwait(false);
        await MainThreadSwitcher.GetInstance();
        foreach (var user in users)
        {
            if (Users.Any(userViewModel => userViewModel.Name == user.Name))
                continue;

            var viewModel = this.GetOrCreateUserViewModel(user);
            Users.Insert(viewModel, (first, second) => string.CompareOrdinal(first.Name, second.Name));
        }
    }

    RoomViewModel Convert(MobileClient.Data.Models.RoomModel model)
    {
        // Each room user is mapped through GetOrCreateUserViewModel, so users already loaded are
        // shared with the room.
        var users = model.Users.Select(roomUserModel => this.GetOrCreateUserViewModel(roomUserModel.User)).ToList();
        return this.CreateRoomViewModel(model.Name, users, false);
    }

    void RoomsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // A Move reports the same room in both OldItems and NewItems, so it is unhooked and then
        // hooked again, leaving one handler per room.
        if (e.OldItems != null)
            foreach (RoomViewModel roomViewModel in e.OldItems)
                roomViewModel.PropertyChanged -= this.RoomPropertyChanged;

        if (e.NewItems != null)
            foreach (RoomViewModel roomViewModel in e.NewItems)
                roomViewModel.PropertyChanged += this.RoomPropertyChanged;

        // Any change to the collection, moves included, refreshes the total unread count.
        this.OnPropertyChanged(nameof(this.UnreadMessageCount));
    }

    void RoomPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
        case nameof(RoomViewModel.UnreadMessageCount):
            this.OnPropertyChanged(nameof(this.UnreadMessageCount));
            break;

        case nameof(RoomViewModel.MostRecent):
            // the room just became active and needs to be at the top
            Rooms.Move(Rooms.IndexOf((RoomViewModel)sender), 0);
            break;
        }
    }

    public Task ProcessReceiptsAsync(List<Chat.Messaging.Receipt> receipts)
    {
        return this._messageHandler.ProcessReceiptsAsync(receipts);
    }

    /// <summary>
    /// The block state changes on the server first. The local user is then looked up by name and
    /// saved only if found.
    /// </summary>
    public async Task BlockAsync(string name, bool block)
    {
        await this._messageHandler.BlockAsync(name, block).ConfigureAwait(false);

        using var db = await Data.DatabaseContext.CreateAsync().ConfigureAwait(false);
        var user = await db.Users.Where(userModel => userModel.Name == name).FirstOrDefaultAsync().ConfigureAwait(false);
        if (user is not null)
        {
            user.IsBlocked = block;
            await db.SaveChangesAsync().ConfigureAwait(false);
        }
    }
}
