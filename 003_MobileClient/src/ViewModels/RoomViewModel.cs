using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Chat.Common;
using Microsoft.EntityFrameworkCore;
using MobileClient.Data;
using MobileClient.Data.Models;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// One conversation of an account. Name is the room id the members share; Messages are newest
    /// first. Sending, typing notices and reactions go through the delegates the account hands in.
    /// </summary>
    public class RoomViewModel : ViewModelBase, IDisposable
    {
        const int PageSize = 20;
        static readonly TimeSpan TypingInterval = TimeSpan.FromSeconds(3);
        static readonly TimeSpan RemoteTypingTimeout = TimeSpan.FromSeconds(5);

        readonly Func<RoomViewModel, IProgress<double>, Task> _send;
        readonly Func<RoomViewModel, string, string, Task> _typing;
        readonly Func<RoomViewModel, string, string, Task> _react;
        readonly int _accountId;

        int _unreadMessageCount;
        DateTime? _mostRecent;
        string _mostRecentMessage;
        bool _isEditingUsers;
        bool _isRemoteTyping;
        CancellationTokenSource _remoteTypingCancellation;
        DateTime _lastTyping;
        string _contactsFilter;
        List<UserViewModel> _contactsSource = new List<UserViewModel>();
        string _message;
        double _progress;

        public RoomViewModel(string roomName, List<UserViewModel> users, Func<RoomViewModel, IProgress<double>, Task> send, Func<RoomViewModel, string, string, Task> typing, Func<RoomViewModel, string, string, Task> react, int accountId)
        {
            Name = roomName;
            _send = send;
            _typing = typing;
            _react = react;
            _accountId = accountId;

            Users = new ObservableCollection<UserViewModel>(users ?? new List<UserViewModel>());
            Users.CollectionChanged += (sender, args) => OnPropertyChanged(nameof(Title));
            Messages = new ObservableCollection<MessageViewModel>();
            MessagePhotos = new ObservableCollection<PhotoViewModel>();
            MessagePhotos.CollectionChanged += (sender, args) => OnPropertyChanged(nameof(CanAddPhotos));
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string Title => string.Join(", ", Users.Select(user => user.Name));

        public int UnreadMessageCount
        {
            get => _unreadMessageCount;
            private set
            {
                if (value == _unreadMessageCount)
                    return;
                _unreadMessageCount = value;
                OnPropertyChanged();
            }
        }

        public DateTime? MostRecent
        {
            get => _mostRecent;
            private set
            {
                if (value == _mostRecent)
                    return;
                _mostRecent = value;
                OnPropertyChanged();
            }
        }

        public string MostRecentMessage
        {
            get => _mostRecentMessage;
            private set
            {
                if (value == _mostRecentMessage)
                    return;
                _mostRecentMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A room not stored yet: it gets its id on the first send.
        /// </summary>
        public bool IsPending { get; set; }

        public bool IsEditingUsers
        {
            get => _isEditingUsers;
            set
            {
                if (value == _isEditingUsers)
                    return;
                _isEditingUsers = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set on each typing notice from another member; it clears itself when no further notice
        /// comes within the timeout.
        /// </summary>
        public bool IsRemoteTyping
        {
            get => _isRemoteTyping;
            set
            {
                _remoteTypingCancellation?.Cancel();
                if (value)
                {
                    _remoteTypingCancellation = new CancellationTokenSource();
                    _ = ClearRemoteTypingAsync(_remoteTypingCancellation.Token);
                }

                if (value == _isRemoteTyping)
                    return;
                _isRemoteTyping = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The members other than the account itself, in the order they were added.
        /// </summary>
        public ObservableCollection<UserViewModel> Users { get; }

        /// <summary>
        /// The text typed in the participant entry. The account's contacts whose names contain it
        /// and who are not members yet become ContactsSource.
        /// </summary>
        public string ContactsFilter
        {
            get => _contactsFilter;
            set
            {
                if (value == _contactsFilter)
                    return;
                _contactsFilter = value;
                OnPropertyChanged();

                var filter = value == null ? string.Empty : Validation.GetCleanUsername(value);
                ContactsSource = filter.Length == 0 ? new List<UserViewModel>() : FindContacts(filter);
            }
        }

        public List<UserViewModel> ContactsSource
        {
            get => _contactsSource;
            private set
            {
                _contactsSource = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<MessageViewModel> Messages { get; }

        public double Progress
        {
            get => _progress;
            private set
            {
                _progress = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowProgress));
            }
        }

        /// <summary>
        /// The sender reports 0 when it is done, which hides the bar.
        /// </summary>
        public bool ShowProgress => Progress > 0;

        public string Message
        {
            get => _message;
            set
            {
                if (value == _message)
                    return;
                _message = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<PhotoViewModel> MessagePhotos { get; }

        public bool CanAddPhotos => MessagePhotos.Count < Constants.MaxPhotoCount;

        public bool HasMessageOrPhotos => !string.IsNullOrWhiteSpace(Message) || MessagePhotos.Count > 0;

        /// <summary>
        /// Takes the stored identity and count, then shows the newest page of stored messages.
        /// </summary>
        public void Update(int id, string name, int unreadMessageCount)
        {
            Id = id;
            Name = name;
            UnreadMessageCount = unreadMessageCount;
            LoadPage();
        }

        /// <summary>
        /// Stores the count with the room, so it is still there after a restart.
        /// </summary>
        public async Task SetUnreadMessageCountAsync(DatabaseContext db, int unreadMessageCount)
        {
            UnreadMessageCount = unreadMessageCount;

            var roomModel = await db.Rooms.FindAsync(Id);
            if (roomModel == null)
                return;
            roomModel.UnreadMessageCount = unreadMessageCount;
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Puts the message in its place by time: a new one goes to the top.
        /// </summary>
        public void AddMessage(MessageModel previousMessageModel, MessageModel messageModel)
        {
            var messageViewModel = new MessageViewModel(previousMessageModel, messageModel, Users.Count > 1);
            Messages.Insert(messageViewModel, (first, second) => DateTime.Compare(second.SentOn, first.SentOn));
            UpdateMostRecent();
        }

        /// <summary>
        /// Appends the next older page of stored messages. Each message is built with the one
        /// before it in time, the next row of the newest-first query; one extra row is read for
        /// the page's oldest message.
        /// </summary>
        public void LoadPage()
        {
            using (var db = DatabaseContext.Create())
            {
                var query = db.Messages
                    .Where(messageModel => messageModel.RoomId == Id)
                    .OrderByDescending(messageModel => messageModel.SentOn)
                    .Include(messageModel => messageModel.Photos)
                    .Include(messageModel => messageModel.Reactions)
                    .Skip(Messages.Count)
                    .Take(PageSize + 1);

                foreach (var (_, messageModel, previousMessageModel) in query.WithPreviousAndNext(false).Take(PageSize))
                    Messages.Add(new MessageViewModel(previousMessageModel, messageModel, Users.Count > 1));
            }

            UpdateMostRecent();
        }

        /// <summary>
        /// A pending room only gains the member in memory; a stored room stores the membership.
        /// </summary>
        public async Task AddUserAsync(string name)
        {
            if (Users.Any(user => user.Name == name))
                return;

            UserModel userModel;
            using (var db = await DatabaseContext.CreateAsync())
            {
                if (IsPending)
                    userModel = await db.GetOrAddUserAsync(_accountId, name);
                else
                    userModel = await db.AddUserToRoomAsync(await GetRoomModelAsync(db), name);
            }

            Users.Add(new UserViewModel(userModel));
        }

        public async Task RemoveUserAsync(string name)
        {
            var userViewModel = Users.FirstOrDefault(user => user.Name == name);
            if (userViewModel == null)
                return;

            if (!IsPending)
            {
                using (var db = await DatabaseContext.CreateAsync())
                {
                    await db.RemoveUserFromRoomAsync(await GetRoomModelAsync(db), name);
                }
            }

            Users.Remove(userViewModel);
        }

        public Task SendAsync()
        {
            return _send(this, new Progress<double>(value => Progress = value));
        }

        /// <summary>
        /// A null emoji takes the account's reaction back.
        /// </summary>
        public Task ReactAsync(string serverId, string emoji)
        {
            return _react(this, serverId, emoji);
        }

        /// <summary>
        /// Tells each member that the account is typing, at most once per interval. A notice that
        /// fails is dropped.
        /// </summary>
        public async Task TextChangedAsync()
        {
            if (DateTime.UtcNow - _lastTyping < TypingInterval)
                return;
            _lastTyping = DateTime.UtcNow;

            try
            {
                await Task.WhenAll(Users.ToList().Select(user => _typing(this, user.Name, Name)));
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            _remoteTypingCancellation?.Cancel();
        }

        Task<RoomModel> GetRoomModelAsync(DatabaseContext db)
        {
            return db.Rooms
                .Include(roomModel => roomModel.Users)
                .ThenInclude(roomUserModel => roomUserModel.User)
                .FirstAsync(roomModel => roomModel.Id == Id);
        }

        List<UserViewModel> FindContacts(string filter)
        {
            var memberNames = Users.Select(user => user.Name).ToList();
            using (var db = DatabaseContext.Create())
            {
                return db.GetUsers(_accountId)
                    .Where(userModel => userModel.Name.Contains(filter) && !memberNames.Contains(userModel.Name))
                    .OrderBy(userModel => userModel.Name)
                    .AsEnumerable()
                    .Select(userModel => new UserViewModel(userModel))
                    .ToList();
            }
        }

        void UpdateMostRecent()
        {
            var newest = Messages.FirstOrDefault();
            MostRecentMessage = newest?.MostRecentMessage;
            MostRecent = newest?.SentOn;
        }

        async Task ClearRemoteTypingAsync(CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(RemoteTypingTimeout, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            await MainThreadSwitcher.GetInstance();
            if (!cancellationToken.IsCancellationRequested)
                IsRemoteTyping = false;
        }
    }
}
