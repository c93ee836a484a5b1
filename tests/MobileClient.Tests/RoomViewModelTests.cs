/*
 * Tests RoomViewModel against the real database: adding participants, ordering and paging
 * messages, tracking the newest message and storing the unread count. Each test adds its own
 * account through DatabaseFixture and creates a room through a DatabaseContext. It then builds the
 * view model with CreateRoomViewModel, which copies the room's users and calls Update with the
 * stored id, name and unread count. Each context is disposed after one step, so later reads
 * through a fresh context show what was actually saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileClient.Data;
using MobileClient.Data.Models;
using MobileClient.ViewModels;
using Xunit;

namespace MobileClient.Tests
{
    [Collection("Shared state")]
    public class RoomViewModelTests
    {
        /// <summary>
        /// The fixture is shared, but each test adds a fresh account, so rooms from other tests
        /// never match.
        /// </summary>
        readonly DatabaseFixture _database;

        public RoomViewModelTests(DatabaseFixture database)
        {
            _database = database;
        }

        static RoomViewModel CreateRoomViewModel(RoomModel room, int accountId)
        {
            var users = room.Users.Select(roomUser => new UserViewModel(roomUser.User)).ToList();
            var roomViewModel = new RoomViewModel(room.Name, users, null, null, null, accountId);
            // Update hands the view model the room's stored id, name and unread count.
            roomViewModel.Update(room.Id, room.Name, room.UnreadMessageCount);
            return roomViewModel;
        }

        [Fact]
        public async Task AddedParticipantIsStoredSoTheRoomIsFoundAgain()
        {
            int accountId = await _database.AddAccountAsync();
            RoomModel room;
            using (var db = await DatabaseContext.CreateAsync())
                room = await db.CreateRoomAsync(accountId, new List<string> { "bobby" });
            var roomViewModel = CreateRoomViewModel(room, accountId);

            // AddUserAsync must update both the in-memory users and the stored membership.
            await roomViewModel.AddUserAsync("carol");

            Assert.Equal(new[] { "bobby", "carol" }, roomViewModel.Users.Select(user => user.Name));
            Assert.Equal("bobby, carol", roomViewModel.Title);
            using (var db = await DatabaseContext.CreateAsync())
            {
                // The names are given in a different order than they were stored in, so matching
                // must not depend on order.
                var found = await db.FindMatchingRoomAsync(accountId, new List<string> { "carol", "bobby" });
                Assert.Equal(room.Id, found?.Id);
            }
        }

        [Fact]
        public async Task MessagesStayNewestFirstAcrossPagesAndNewArrivals()
        {
            int accountId = await _database.AddAccountAsync();
            var start = new DateTime(2024, 1, 1, 12, 0, 0);
            RoomModel room;
            using (var db = await DatabaseContext.CreateAsync())
            {
                room = await db.CreateRoomAsync(accountId, new List<string> { "bobby" });
                // Stored out of order: the view model must sort by time, not by row.
                foreach (int minute in Enumerable.Range(0, 25).OrderBy(minute => minute % 2))
                    await db.Messages.AddAsync(new MessageModel { RoomId = room.Id, ServerId = "m" + minute, From = "bobby", SentOn = start.AddMinutes(minute), Message = "text " + minute });
                await db.SaveChangesAsync();
            }

            var roomViewModel = CreateRoomViewModel(room, accountId);
            // Construction loads one page of 20 of the 25 messages. After the two LoadPage calls
            // all 25 must be present, newest first.
            Assert.Equal(20, roomViewModel.Messages.Count);
            roomViewModel.LoadPage();
            roomViewModel.LoadPage();

            Assert.Equal(Enumerable.Range(0, 25).Reverse().Select(minute => "text " + minute), roomViewModel.Messages.Select(message => message.Message));
            // MostRecent is the time of the newest stored message, minute 24.
            Assert.Equal(start.AddMinutes(24), roomViewModel.MostRecent);

            var latest = new MessageModel { RoomId = room.Id, ServerId = "new", From = "bobby", SentOn = start.AddMinutes(30), Message = "latest" };
            // The first argument carries the previous newest time. The new message, at minute 30,
            // must land at index 0 and become both MostRecent and MostRecentMessage.
            roomViewModel.AddMessage(new MessageModel { SentOn = start.AddMinutes(24), From = "bobby" }, latest);

            Assert.Equal("latest", roomViewModel.Messages[0].Message);
            Assert.Equal(start.AddMinutes(30), roomViewModel.MostRecent);
            Assert.Equal("latest", roomViewModel.MostRecentMessage);
        }

        [Fact]
        public void NeighboursAreFoundAcrossCacheBuckets()
        {
            // WithPreviousAndNext pairs each item with its neighbours, with 0 where there is none,
            // so 1 to 4 gives (0,1,2) through (3,4,0). WithNext pairs the last item with itself,
            // so 3 gives (3,3).
            Assert.Equal(new[] { (0, 1, 2), (1, 2, 3), (2, 3, 4), (3, 4, 0) }, Enumerable.Range(1, 4).AsQueryable().WithPreviousAndNext(true).Select(tuple => (tuple.Item1, tuple.Item2, tuple.Item3)));
            Assert.Equal(new[] { (1, 2), (2, 3), (3, 3) }, Enumerable.Range(1, 3).AsQueryable().WithNext(true).Select(tuple => (tuple.Item1, tuple.Item2)));
        }

        [Fact]
        public async Task UnreadCountIsStoredWithTheRoom()
        {
            int accountId = await _database.AddAccountAsync();
            RoomModel room;
            using (var db = await DatabaseContext.CreateAsync())
                room = await db.CreateRoomAsync(accountId, new List<string> { "bobby" });
            var roomViewModel = CreateRoomViewModel(room, accountId);

            using (var db = await DatabaseContext.CreateAsync())
                await roomViewModel.SetUnreadMessageCountAsync(db, 3);

            Assert.Equal(3, roomViewModel.UnreadMessageCount);
            using (var db = await DatabaseContext.CreateAsync())
                Assert.Equal(3, (await db.Rooms.FindAsync(room.Id)).UnreadMessageCount);
        }
    }
}
