/*
 * Tests an account's whole life on one phone: registering, being refused for a user name that is
 * too short, staying registered after the phone restarts on the same data folder, and deleting the
 * account from the menu.
 */
using System.Threading.Tasks;
using Xunit;

namespace MobileClient.Tests
{
    public class AccountsTests
    {
        [Fact]
        public async Task RegisterSelectAndDeleteAnAccount()
        {
            var server = await PhoneHost.StartServerAsync();
            var phone = new PhoneHost("alice", server);
            Assert.Contains("== MasterPage: Accounts", phone.WaitFor("#RegisterButton"));
            // The local database file exists as soon as the first screen shows, before any account
            // is made.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(phone.DataFolder, "database.db")));

            phone.Do("type UsernameEntry ab");
            phone.Do("tap Register");
            // The two-letter name "ab" is refused with an alert that must be dismissed before the
            // name can be typed again.
            Assert.Contains("!! alert \"Not registered\": \"Too short\"", phone.WaitFor("!! alert"));
            phone.Do("answer OK");

            phone.Do("type UsernameEntry alice");
            phone.Do("tap Register");
            Assert.Contains("\"alice\"", phone.WaitFor("tabs: [Chat]"));
            phone.Do("quit");

            // Reusing the data folder makes this a restart, and the account opens straight into
            // the chat tab without registering again.
            var restarted = new PhoneHost("alice-again", server, phone.DataFolder);
            Assert.Contains("\"alice\"", restarted.WaitFor("tabs: [Chat]"));

            restarted.Do("menu");
            Assert.Contains("\"selected\"", restarted.Screen);
            restarted.Do("tap Delete");
            // After the delete the account list is empty.
            Assert.DoesNotContain("\"alice\"", restarted.WaitFor("<list 0 items>"));
        }
    }
}
