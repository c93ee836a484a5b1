/*
 * Wraps a local SQLite database in an Entity Framework Core context that stores accounts and,
 * under each account, users with their keys, rooms, messages and photos. Contexts come only from
 * the static factories. Each context chooses its database file in OnConfiguring when it is first
 * used. InitializeAsync creates the schema if the file lacks it. Room membership is a join entity
 * between rooms and users. Room creation therefore looks users up or adds them, then writes users,
 * room and membership rows in one SaveChangesAsync. The remove and delete helpers save at once,
 * while GetOrAddUserAsync leaves saving to its caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using MobileClient.Data.Models;

namespace MobileClient.Data
{
    public class DatabaseContext : DbContext
    {
        #region Constants

        /// <summary>
        /// File name only; OnConfiguring decides the folder for each platform.
        /// </summary>
        private const string DatabaseName = "database.db";

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from the static factory methods below.
        /// </summary>
        private DatabaseContext()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Locates the database file on macOS and Linux, so it must be set before the first
        /// context is configured there.
        /// </summary>
        public static string Directory { get; set; }

        public DbSet<AccountModel> Accounts { get; set; }

        public DbSet<RoomModel> Rooms { get; set; }

        public DbSet<UserModel> Users { get; set; }

        public DbSet<MessageModel> Messages { get; set; }

        public DbSet<PhotoModel> Photos { get; set; }

        public DbSet<KeyModel> Keys { get; set; }

        #endregion

        #region Factory

        /// <summary>
        /// Completes at once with a new context; nothing is awaited and no connection is opened
        /// here.
        /// </summary>
        public static Task<DatabaseContext> CreateAsync()
        {
            return Task.FromResult(new DatabaseContext());
        }

        public static DatabaseContext Create()
        {
            return new DatabaseContext();
        }

        /// <summary>
        /// Creates the database file and its schema when they do not exist yet.
        /// </summary>
        public static async Task InitializeAsync()
        {
            using (var db = new DatabaseContext())
            {
                // An existing database is left as it is, even if the model has changed since it
                // was made.
                await db.Database.EnsureCreatedAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds a context configured exactly as Create does.
        /// </summary>
        public static DatabaseContext CreateReadOnly()
        {
            return new DatabaseContext();
        }

        #endregion

        #region Queries

        /// <summary>
        /// Eagerly loads each room's membership rows, their users and each user's key, so callers
        /// can read members and keys without further queries.
        /// </summary>
        public Task<List<RoomModel>> GetRoomsAsync(int accountId)
        {
            return Rooms
                .Where(roomModel => roomModel.AccountId == accountId)
                .Include(roomModel => roomModel.Users)
                .ThenInclude(roomUserModel => roomUserModel.User)
                .ThenInclude(userModel => userModel.Key)
                .ToListAsync();
        }

        public Task<List<UserModel>> GetUsersAsync(int accountId)
        {
            // Runs the composable query from GetUsers, so each returned user carries its key.
            return GetUsers(accountId).ToListAsync();
        }

        public Task<UserModel> GetUserAsync(int accountId, string username)
        {
            // Matches the exact name within one account and yields null when none exists; the
            // user's key is loaded with it.
            return Users
                .Include(userModel => userModel.Key)
                .FirstOrDefaultAsync(userModel => userModel.AccountId == accountId && userModel.Name == username);
        }

        public IQueryable<UserModel> GetUsers(int accountId)
        {
            // Returns an unexecuted query that callers may refine before running it.
            return Users
                .Where(userModel => userModel.AccountId == accountId)
                .Include(userModel => userModel.Key);
        }

        /// <summary>
        /// Tries three sources in order: the room named roomId, then any room of the account whose
        /// members are exactly usernames, then a new room. For example, say roomId "r1" is unknown,
        /// usernames is [a, b] and a room with members a and b exists: that room is returned even
        /// though its name is not "r1". A room named "r1" is created only when no such room exists.
        /// </summary>
        public async Task<RoomModel> GetOrCreateRoomAsync(int accountId, List<string> usernames, string roomId = null)
        {
            RoomModel roomModel;
            if (roomId != null)
            {
                // Loads members and their users but not their keys, unlike GetRoomsAsync.
                roomModel = await Rooms
                    .Include(room => room.Users)
                    .ThenInclude(roomUserModel => roomUserModel.User)
                    .FirstOrDefaultAsync(room => room.AccountId == accountId && room.Name == roomId)
                    .ConfigureAwait(false);
                if (roomModel != null)
                {
                    return roomModel;
                }
            }

            roomModel = await FindMatchingRoomAsync(accountId, usernames).ConfigureAwait(false);
            if (roomModel != null)
            {
                return roomModel;
            }

            return await CreateRoomAsync(accountId, usernames, roomId).ConfigureAwait(false);
        }

        public async Task<RoomModel> CreateRoomAsync(int accountId, List<string> usernames, string roomId = null)
        {
            // The room name falls back to a fresh GUID string when no roomId is given.
            var roomModel = new RoomModel
            {
                AccountId = accountId,
                Name = roomId ?? Guid.NewGuid().ToString(),
                Users = new List<RoomUserModel>()
            };

            var userModels = new List<UserModel>();
            // Users are resolved one at a time; any new ones stay unsaved until the
            // SaveChangesAsync at the end.
            foreach (var username in usernames)
            {
                var userModel = await GetOrAddUserAsync(accountId, username).ConfigureAwait(false);
                userModels.Add(userModel);
            }

            // Select is deferred; AddRangeAsync enumerates it and creates one membership row per
            // resolved user. Each row points at the room and user objects rather than ids, so EF
            // fills RoomId and UserId from the keys generated on save.
            var userRoomModels = userModels.Select(userModel => new RoomUserModel
            {
                User = userModel,
                Room = roomModel
            });

            await Rooms.AddAsync(roomModel).ConfigureAwait(false);
            await AddRangeAsync(userRoomModels).ConfigureAwait(false);
            // One save writes the new users, the room and its membership rows together.
            await SaveChangesAsync().ConfigureAwait(false);
            return roomModel;
        }

        /// <summary>
        /// Adds a missing user to the change tracker only; the caller must save, as CreateRoomAsync
        /// and AddUserToRoomAsync do.
        /// </summary>
        public async ValueTask<UserModel> GetOrAddUserAsync(int accountId, string username)
        {
            var user = await GetUserAsync(accountId, username);
            if (user == null)
            {
                user = new UserModel
                {
                    AccountId = accountId,
                    Name = username
                };
                await Users.AddAsync(user).ConfigureAwait(false);
            }

            return user;
        }

        /// <summary>
        /// Precondition: the user must not already be a member, because the (RoomId, UserId)
        /// composite key allows one membership row per pair. The save also persists the user if
        /// GetOrAddUserAsync has just created it.
        /// </summary>
        public async ValueTask<UserModel> AddUserToRoomAsync(RoomModel roomModel, string username)
        {
            var user = await GetOrAddUserAsync(roomModel.AccountId, username).ConfigureAwait(false);
            var roomUserModel = new RoomUserModel
            {
                User = user,
                Room = roomModel
            };
            await AddAsync(roomUserModel).ConfigureAwait(false);
            await SaveChangesAsync().ConfigureAwait(false);
            return user;
        }

        /// <summary>
        /// Searches the room's in-memory Users list, so the room must have been loaded with Users
        /// and each User included, as GetOrCreateRoomAsync and GetRoomsAsync do. Only the
        /// membership row is deleted and the user stays. A name that is not a member leaves
        /// everything unchanged.
        /// </summary>
        public async Task RemoveUserFromRoomAsync(RoomModel roomModel, string username)
        {
            var roomUserModel = roomModel.Users.FirstOrDefault(model => model.User.Name == username);
            if (roomUserModel == null)
            {
                return;
            }

            Remove(roomUserModel);
            await SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task RemoveKeyAsync(string keyId)
        {
            // KeyId is the indexed key identifier, not the primary key Id; only the first match is
            // removed, and the user row is kept.
            var keyModel = await Keys
                .Include(model => model.User)
                .FirstOrDefaultAsync(model => model.KeyId == keyId)
                .ConfigureAwait(false);
            if (keyModel != null)
            {
                Keys.Remove(keyModel);
                await SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public Task<RoomModel> FindMatchingRoomAsync(int accountId, List<string> usernames)
        {
            // A room matches when its member count equals usernames.Count and every member's name
            // is in usernames. With [a, b], a room holding a and b matches, one holding a and c
            // fails the name test, and one holding only a fails the count.
            return Rooms
                .Where(roomModel => roomModel.AccountId == accountId)
                .Where(roomModel => roomModel.Users.Count == usernames.Count)
                .Where(roomModel => roomModel.Users.All(roomUserModel => usernames.Contains(roomUserModel.User.Name)))
                .Include(roomModel => roomModel.Users)
                .ThenInclude(roomUserModel => roomUserModel.User)
                .FirstOrDefaultAsync();
        }

        public async Task DeleteAccountAsync(int id)
        {
            // Loading Users and Rooms makes them tracked, so EF's cascade for their required
            // AccountId foreign keys deletes them together with the account.
            var accountModel = await Accounts
                .Include(model => model.Users)
                .Include(model => model.Rooms)
                .FirstOrDefaultAsync(model => model.Id == id)
                .ConfigureAwait(false);
            if (accountModel == null)
            {
                return;
            }

            Accounts.Remove(accountModel);
            await SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task DeleteRoomAsync(int id)
        {
            // FindAsync looks up by primary key and returns an already tracked instance without
            // querying; a missing id is a no-op, here and in DeleteMessageAsync.
            var roomModel = await Rooms.FindAsync(id).ConfigureAwait(false);
            if (roomModel == null)
            {
                return;
            }

            Rooms.Remove(roomModel);
            await SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task DeleteMessageAsync(int id)
        {
            var messageModel = await Messages.FindAsync(id).ConfigureAwait(false);
            if (messageModel == null)
            {
                return;
            }

            Messages.Remove(messageModel);
            await SaveChangesAsync().ConfigureAwait(false);
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Runs when a context instance is first used, so the platform check and path choice happen
        /// for each context.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string databasePath;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // On macOS the SQLitePCL provider is initialised before use, and Directory must be
                // non-null or Path.Combine throws.
                SQLitePCL.Batteries_V2.Init();
                databasePath = Path.Combine(Directory, DatabaseName);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // A bare file name, so the database file is resolved against the process's current
                // working directory.
                databasePath = DatabaseName;
            }
            else
            {
                // Linux and any other platform fall back to the user's Documents folder when
                // Directory is unset.
                databasePath = Path.Combine(Directory ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DatabaseName);
            }

            optionsBuilder.UseSqlite("Filename=" + databasePath);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Non-unique indexes on columns used for lookups and filtering; duplicate values are
            // still allowed.
            modelBuilder.Entity<AccountModel>().HasIndex(accountModel => accountModel.Name);
            modelBuilder.Entity<RoomModel>().HasIndex(roomModel => roomModel.Name);
            modelBuilder.Entity<MessageModel>().HasIndex(messageModel => messageModel.ServerId);
            modelBuilder.Entity<MessageModel>().HasIndex(messageModel => messageModel.Originated);
            modelBuilder.Entity<MessageModel>().HasIndex(messageModel => messageModel.DeliveredToServer);
            modelBuilder.Entity<MessageModel>().HasIndex(messageModel => messageModel.DeliveredToClient);

            // The composite key makes each user appear at most once per room.
            modelBuilder.Entity<RoomUserModel>()
                .HasKey(roomUserModel => new { roomUserModel.RoomId, roomUserModel.UserId });

            // These two relationships make RoomUserModel the join between RoomModel.Users and
            // UserModel.Rooms.
            modelBuilder.Entity<RoomUserModel>()
                .HasOne(roomUserModel => roomUserModel.Room)
                .WithMany(roomModel => roomModel.Users)
                .HasForeignKey(roomUserModel => roomUserModel.RoomId);

            modelBuilder.Entity<RoomUserModel>()
                .HasOne(roomUserModel => roomUserModel.User)
                .WithMany(userModel => userModel.Rooms)
                .HasForeignKey(roomUserModel => roomUserModel.UserId);

            // Supports the lookup by KeyId in RemoveKeyAsync.
            modelBuilder.Entity<KeyModel>().HasIndex(keyModel => keyModel.KeyId);
        }

        #endregion
    }
}
