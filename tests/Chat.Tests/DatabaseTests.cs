/*
 * Checks the local database's room lookup and account deletion on a fresh database. An account
 * gets a room with two other users, and the room is found again whatever the order of those users
 * but not by a subset of them. Deleting the account leaves no rooms or users behind, which a
 * second, separate context then confirms.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using MobileClient.Data;
using MobileClient.Data.Models;
using Xunit;

namespace Chat.Tests
{
    [Collection(DatabaseCollection.Name)]
    public class DatabaseTests
    {
        [Fact]
        public async Task RoomIsFoundAgainByItsUsersAndDeleteAccountRemovesItsRows()
        {
            await DatabaseCollection.UseNewDatabaseAsync();
            using (var db = DatabaseContext.Create())
            {
                var account = new AccountModel { Name = "alice" };
                db.Accounts.Add(account);
                await db.SaveChangesAsync();

                var room = await db.CreateRoomAsync(account.Id, new List<string> { "bobby", "carol" });
                // The same users in another order still match the room.
                Assert.Equal(room.Id, (await db.FindMatchingRoomAsync(account.Id, new List<string> { "carol", "bobby" })).Id);
                Assert.Null(await db.FindMatchingRoomAsync(account.Id, new List<string> { "bobby" }));

                await db.DeleteAccountAsync(account.Id);
            }

            using (var db = DatabaseContext.Create())
            {
                Assert.False(await db.Rooms.AnyAsync());
                Assert.False(await db.Users.AnyAsync());
            }
        }
    }
}
