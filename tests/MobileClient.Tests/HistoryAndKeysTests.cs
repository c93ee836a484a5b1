/*
 * Drives two phones against one shared server by sending text commands such as tap, type, answer,
 * back and tab, then checks the screen text each command returns. StartAsync registers both phones
 * and adds bobby to alice's contacts, so every test starts with alice able to open a room with
 * bobby. Send opens that room, sends each text and backs out, so the phone ends on the tab it
 * started from. The tests cover blocking, paging older history after a restart, pre-shared keys,
 * deleting conversations, photos, and sleep and resume. WaitFor is used wherever the expected text
 * depends on the other phone or the server.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MobileClient.Tests
{
    public class HistoryAndKeysTests
    {
        /// <summary>
        /// These are the exact screen labels for the icon buttons and the delivery marks. Taps and
        /// assertions match them as raw strings, so the two delivery marks keep the surrounding
        /// quotes.
        /// </summary>
        const string SendButton = "{f0aa}";
        const string UserInfoButton = "{f05a}";
        const string DeleteButton = "{f2ed}";
        const string PickPhotoButton = "{f03e}";
        const string ShareButton = "{f14d}";
        const string SentToServer = "\"{f042}\"";
        const string DeliveredToClient = "\"{f111}\"";

        /// <summary>
        /// Two registered phones; alice has bobby as a contact.
        /// </summary>
        static async Task<(string Server, PhoneHost Alice, PhoneHost Bobby)> StartAsync()
        {
            var server = await PhoneHost.StartServerAsync();
            var alice = new PhoneHost("alice", server).Register("alice");
            var bobby = new PhoneHost("bobby", server).Register("bobby");
            alice.Do("tab Contacts");
            alice.Do("tap Add");
            alice.Do("answer bobby");
            // Waiting for the quoted name confirms the contact row exists before any test taps it
            // by name.
            alice.WaitFor("\"bobby\"");
            return (server, alice, bobby);
        }

        /// <summary>
        /// Opens the room with the contact shown as name (a row of the current tab) and sends the texts.
        /// </summary>
        static void Send(PhoneHost phone, string name, params string[] texts)
        {
            // Tapping the name only opens the room if that contact is a row on the phone's current
            // tab, so callers switch tabs first when needed.
            phone.Do("tap " + name);
            foreach (var text in texts)
            {
                phone.Do("type MessageEntry " + text);
                phone.Do("tap " + SendButton);
            }

            // Backing out leaves the phone on its list, ready for another Send or a tab switch.
            phone.Do("back");
        }

        [Fact]
        public async Task BlockStopsDeliveryAndUnblockRestoresIt()
        {
            var (_, alice, bobby) = await StartAsync();
            Send(alice, "bobby", "before");
            bobby.WaitFor("\"before\"");
            bobby.Do("tab Contacts");
            bobby.Do("tap " + UserInfoButton);
            bobby.Do("tap Block");
            // Seeing the Unblock label confirms the block took effect before alice sends.
            bobby.WaitFor("\"Unblock\"");

            alice.Do("tap bobby");
            alice.Do("type MessageEntry blocked");
            alice.Do("tap " + SendButton);
            // Only the server mark is awaited here, because this message should reach the server
            // but never appear for bobby.
            alice.WaitFor(SentToServer);
            alice.Do("back");
            bobby.Do("tap Unblock");
            bobby.WaitFor("\"Block\"");
            // This message is sent after unblocking. Its arrival on bobby's Chat tab shows
            // delivery has resumed, and the room is then checked for no trace of the blocked text.
            Send(alice, "bobby", "after");
            bobby.Do("back");
            bobby.Do("tab Chat");
            bobby.WaitFor("\"after\"");
            Assert.DoesNotContain("blocked", bobby.Do("tap alice"));
        }

        [Fact]
        public async Task OlderMessagesArePagedInWhenTheOldestShownAppears()
        {
            var (server, alice, _) = await StartAsync();
            // Sends twenty-one messages, m1 to m21, which is one more than the page of 20. After a
            // restart the first page should hold m2 to m21, and m1 has to be paged in.
            Send(alice, "bobby", Enumerable.Range(1, 21).Select(n => "m" + n).ToArray());
            alice.Do("quit");

            // A new host over the same data folder acts as a restart, so the history must come
            // from local storage.
            var restarted = new PhoneHost("alice-again", server, alice.DataFolder);
            restarted.WaitFor("\"bobby\"");
            var firstPage = restarted.Do("tap bobby");
            Assert.Contains("\"m2\"", firstPage);
            Assert.DoesNotContain("\"m1\"", firstPage);
            // Rendering the screen again, once the oldest shown message has appeared, must bring
            // m1 in from the older page.
            Assert.Contains("\"m1\"", restarted.Do("show"));
        }

        [Fact]
        public async Task PreSharedKeyGoesByLinkAndQrImage()
        {
            var (_, alice, bobby) = await StartAsync();
            alice.Do("tap " + UserInfoButton);
            alice.Do("tap Generate");
            // Tapping the export label shares the key. The link is taken from the shared text so
            // bobby can import it.
            var link = Regex.Match(alice.Do("tap #ExportLabel"), "shared \"Share key\": (\\S+)").Groups[1].Value;
            alice.Do("tap #ExportQrLabel");
            // The QR code is rendered as an image of any size that carries the #QrCode id.
            Assert.Matches("<image \\d+x\\d+> #QrCode", alice.Screen);

            bobby.Do("link " + link);
            alice.Do("tap #QrCode");
            alice.Do("back");
            alice.Do("back");
            Send(alice, "bobby", "keyed");
            bobby.WaitFor("\"keyed\"");
            Send(bobby, "alice", "reply");
            alice.Do("tab Chat");
            alice.WaitFor("\"reply\"");
            // Lines starting with !! mark alerts, so neither screen may show one after keyed
            // messages have gone both ways.
            Assert.DoesNotContain("!!", bobby.Screen + alice.Screen);
        }

        [Fact]
        public async Task UndecryptableMessageOffersToRemoveTheKey()
        {
            var (_, alice, bobby) = await StartAsync();
            alice.Do("tap " + UserInfoButton);
            alice.Do("tap Generate");
            alice.Do("back");
            alice.Do("back");

            // Shown again after another account, bobby's page prompts once.
            bobby.Do("menu");
            bobby.Register("carol");
            bobby.Do("menu");
            bobby.Do("tap bobby");
            // Alice now has a key bobby never received, so this message cannot be decrypted on
            // bobby's side.
            Send(alice, "bobby", "unreadable");
            Assert.Contains("!! alert \"Decryption failed\"", bobby.WaitFor("!! alert"));
            // Answering Remove must close the alert without raising another one.
            Assert.DoesNotContain("!!", bobby.Do("answer Remove"));
        }

        [Fact]
        public async Task KeyMadeAfterARestartShowsInTheRoom()
        {
            var (server, alice, _) = await StartAsync();
            Send(alice, "bobby", "hello");
            alice.Do("quit");

            // This restart works as in the paging test, so the key is generated only after history
            // has been loaded from disk.
            var restarted = new PhoneHost("alice-again", server, alice.DataFolder);
            restarted.WaitFor("\"bobby\"");
            restarted.Do("tab Contacts");
            restarted.Do("tap " + UserInfoButton);
            restarted.Do("tap Generate");
            restarted.Do("back");
            restarted.Do("back");
            restarted.Do("tab Chat");
            // The room's title view must show the contact followed by the given mark straight
            // after the key is generated, without reopening the app.
            Assert.Contains("#TitleViewUsers \"bobby\" \"{f023}\"", restarted.Do("tap bobby"));
        }

        [Fact]
        public async Task DeleteConversation()
        {
            var (_, alice, bobby) = await StartAsync();
            Send(alice, "bobby", "hello");
            alice.Do("tab Chat");
            alice.Do("tap " + DeleteButton);
            // Answering Delete confirms the deletion. The returned screen and the room reopened
            // from Contacts must both be free of the message.
            Assert.DoesNotContain("hello", alice.Do("answer Delete"));
            alice.Do("tab Contacts");
            Assert.DoesNotContain("hello", alice.Do("tap bobby"));
        }

        [Fact]
        public async Task PhotoOpenedAndShared()
        {
            var (_, alice, bobby) = await StartAsync();
            // The Pictures folder lives under the phone's data folder. A small PNG of a QR code is
            // written there to be picked as the photo.
            var pictures = Directory.CreateDirectory(Path.Combine(alice.DataFolder, "Pictures")).FullName;
            File.WriteAllBytes(Path.Combine(pictures, "cat.png"), QRCoder.PngByteQRCodeHelper.GetQRCode("cat", QRCoder.QRCodeGenerator.ECCLevel.L, 2));
            alice.Do("tap bobby");
            alice.Do("tap " + PickPhotoButton);
            alice.Do("answer cat.png");
            alice.Do("tap " + SendButton);

            bobby.WaitFor("\"alice\"");
            bobby.Do("tap alice");
            // The photo appears as a 58 by 58 image, and that size is also the label used to tap
            // it.
            bobby.WaitFor("<image 58x58>");
            Assert.Contains("== PhotoPage", bobby.Do("tap 58x58"));
            // The phone host reports the share as a shared file line.
            Assert.Contains("(phone) shared file", bobby.Do("tap " + ShareButton));
        }

        [Fact]
        public async Task SleepStopsTheHubAndResumeFetchesWhatArrived()
        {
            var (_, alice, bobby) = await StartAsync();
            // Bobby sleeps first, so alice's message can reach the server but not bobby.
            bobby.Do("sleep");
            alice.Do("tap bobby");
            alice.Do("type MessageEntry while asleep");
            alice.Do("tap " + SendButton);
            alice.WaitFor(SentToServer);
            // After a full fetch cooldown the message still carries only the server mark, which
            // shows nothing delivered it while bobby slept.
            Thread.Sleep(Chat.Common.Constants.FetchCooldown);
            Assert.Contains(SentToServer, alice.Screen);

            // Resuming must fetch what arrived, and alice must then see the delivered mark.
            bobby.Do("resume");
            bobby.WaitFor("\"while asleep\"");
            alice.WaitFor(DeliveredToClient);
        }
    }
}
