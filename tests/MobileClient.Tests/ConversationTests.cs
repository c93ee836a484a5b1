/*
 * Tests chat between two registered phones, alice and bobby, on one server: adding contacts,
 * creating a conversation on its first send, delivery and encryption marks, photos, push and fetch
 * of messages, typing signs, reactions, copy and delete, and notifications while asleep. Phones
 * are driven through Do and WaitFor, and some results are read from files in each phone's data
 * folder, such as preferences, the clipboard and the inbox. Checks that depend on the server are
 * retried with WaitFor or SpinWait.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Xunit;

namespace MobileClient.Tests
{
    /// <summary>
    /// Contacts, conversations, sending and receiving, on two phones (alice and bobby) and the
    /// server. Icon-font buttons are tapped by their code, as the screen shows them.
    /// </summary>
    public class ConversationTests
    {
        /// <summary>
        /// Buttons drawn with the icon font are matched by these codes, the way the screen text
        /// shows them.
        /// </summary>
        const string SendGlyph = "{f0aa}";
        const string PickPhotoGlyph = "{f03e}";
        const string DeliveredGlyph = "{f111}";
        const string TypingGlyph = "{f4ad}";
        const string CopyGlyph = "{f0c5}";
        const string DeleteGlyph = "{f2ed}";

        [Fact]
        public async Task AddContact()
        {
            var (alice, _) = await StartTwoPhonesAsync();
            alice.Do("tab Contacts");
            alice.Do("tap Add User");
            // The user name is given as the answer to the prompt that Add User opens.
            alice.Do("answer nobody");
            Assert.Contains("!! alert \"User not found\"", alice.WaitFor("!! alert"));
            alice.Do("answer OK");

            alice.Do("tap Add User");
            alice.Do("answer bobby");
            Assert.Contains("\"bobby\"", alice.WaitFor("\"bobby\""));
        }

        [Fact]
        public async Task NewConversationIsCreatedOnFirstSend()
        {
            var (alice, _) = await StartTwoPhonesAsync();
            OpenNewConversationWithBobby(alice);
            Assert.Contains("#TitleViewUsers \"bobby\"", alice.Screen);
            alice.Do("back");
            // Leaving a new conversation before anything is sent does not create it.
            Assert.DoesNotContain("\"bobby\"", alice.Screen);

            OpenNewConversationWithBobby(alice);
            alice.Do("type MessageEntry hello");
            alice.Do("tap " + SendGlyph);
            alice.WaitFor("\"hello\"");
            alice.Do("back");
            Assert.Contains("\"bobby\"", alice.WaitFor("\"hello\""));
            // Bobby is listed as a contact only once, since the helper adds him only if he is
            // missing.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(alice.Do("tab Contacts"), "\"bobby\""));
        }

        [Fact]
        public async Task SentTextIsDeliveredAndDecrypted()
        {
            var (alice, bobby) = await StartTwoPhonesAsync();
            SendFromAlice(alice, "hello bobby");

            OpenRoomWithAlice(bobby);
            Assert.Contains("\"hello bobby\"", bobby.WaitFor("\"hello bobby\""));

            // The mark has the same glyph before sending as after delivery; its alert tells them apart.
            // Between the two it shows the server's glyph, and a tap then finds no delivered one.
            string alert = null;
            // Taps until the alert says Delivered, for up to 30 seconds; any other alert is
            // dismissed so the next tap can open its own.
            SpinWait.SpinUntil(() =>
            {
                alert = alice.Do("tap " + DeliveredGlyph);
                if (alert.Contains("!! alert"))
                    alice.Do("answer OK");
                return alert.Contains("\"Delivered");
            }, TimeSpan.FromSeconds(30));
            Assert.Contains("\"Delivered\nEncryption: Encrypted\"", alert);
        }

        [Fact]
        public async Task PhotosAreSentAndReceived()
        {
            var (alice, bobby) = await StartTwoPhonesAsync();
            var pictures = Path.Combine(alice.DataFolder, "Pictures");
            // Pictures are written into the phone's Pictures folder, where the photo picker finds
            // them by file name.
            SavePicture(pictures, "wide.png", 1600, 1200, SKColors.Red);
            SavePicture(pictures, "small.png", 300, 200, SKColors.Blue);

            OpenNewConversationWithBobby(alice);
            foreach (var picture in new[] { "wide.png", "small.png" })
            {
                alice.Do("tap " + PickPhotoGlyph);
                alice.Do("answer " + picture);
            }

            alice.WaitFor("<image 1600x1200>");
            alice.WaitFor("<image 300x200>");
            alice.Do("tap " + SendGlyph);
            // After sending, the 1600x1200 picture shows at 800x600, while the 300x200 one keeps
            // its size.
            alice.WaitFor("<image 800x600>");
            alice.WaitFor("<image 300x200>");

            // Bobby's conversation list sums up the message as two images.
            bobby.WaitFor("\"2 images\"");
            OpenRoomWithAlice(bobby);
            bobby.WaitFor("<image 800x600>");
            bobby.WaitFor("<image 300x200>");
        }

        [Fact]
        public async Task MessagesArriveByPushAndCountAsUnreadOutsideTheRoom()
        {
            var (alice, bobby) = await StartTwoPhonesAsync();
            SendFromAlice(alice, "first");
            OpenRoomWithAlice(bobby);
            bobby.WaitFor("\"first\"");

            alice.Do("type MessageEntry second");
            alice.Do("tap " + SendGlyph);
            // While bobby's room is open the message arrives by push without any action on his
            // side.
            Assert.Contains("\"second\"", bobby.WaitFor("\"second\""));

            bobby.Do("back");
            alice.Do("type MessageEntry third");
            alice.Do("tap " + SendGlyph);
            bobby.WaitFor("\"third\"");
            // Only the third message arrived while bobby was outside the room, so the saved count
            // is 1.
            Assert.Contains("\"unreadCount\":\"1\"", File.ReadAllText(Path.Combine(bobby.DataFolder, "preferences.json")));
        }

        [Fact]
        public async Task TypingIsShownOnTheOtherPhone()
        {
            var (alice, bobby) = await StartTwoPhonesAsync();
            SendFromAlice(alice, "hello");
            OpenRoomWithAlice(bobby);
            bobby.WaitFor("\"hello\"");
            Assert.DoesNotContain(TypingGlyph, alice.Screen);

            bobby.Do("type MessageEntry h");
            alice.WaitFor(TypingGlyph);
        }

        [Fact]
        public async Task ReactThenTakeTheReactionBack()
        {
            var (alice, bobby) = await StartTwoPhonesAsync();
            SendFromAlice(alice, "hello");
            OpenRoomWithAlice(bobby);
            bobby.WaitFor("\"hello\"");

            LongPress(bobby, "hello");
            // Tapping the same reaction a second time takes it back, and it disappears from both
            // phones.
            bobby.Do("tap 👍");
            alice.WaitFor("\"👍\"");

            LongPress(bobby, "hello");
            bobby.Do("tap 👍");
            WaitUntilGone(bobby, "👍");
            WaitUntilGone(alice, "👍");
            // Taking the reaction back must not bring up an error alert on the sender.
            Assert.DoesNotContain("!! alert", alice.Screen);
        }

        [Fact]
        public async Task CopyThenDeleteMessage()
        {
            var (alice, _) = await StartTwoPhonesAsync();
            SendFromAlice(alice, "hello bobby");

            LongPress(alice, "hello bobby");
            Assert.Contains("(phone) clipboard: hello bobby", alice.Do("tap " + CopyGlyph));
            // The copied text is also written to clipboard.txt in the phone's data folder.
            Assert.Equal("hello bobby", File.ReadAllText(Path.Combine(alice.DataFolder, "clipboard.txt")));

            LongPress(alice, "hello bobby");
            alice.Do("tap " + DeleteGlyph);
            WaitUntilGone(alice, "hello bobby");

            // A message of two photos copies its first.
            var pictures = Path.Combine(alice.DataFolder, "Pictures");
            SavePicture(pictures, "a.png", 30, 20, SKColors.Red);
            SavePicture(pictures, "b.png", 10, 10, SKColors.Blue);
            foreach (var picture in new[] { "a.png", "b.png" })
            {
                alice.Do("tap " + PickPhotoGlyph);
                alice.Do("answer " + picture);
            }

            alice.Do("tap " + SendGlyph);
            alice.WaitFor("<image 30x20>");
            // The image bubble is found by the size text it shows.
            LongPress(alice, "30x20");
            Assert.Contains("(phone) clipboard: image of", alice.Do("tap " + CopyGlyph));
        }

        [Fact]
        public async Task PushTokenIsRegisteredUnderTheDeviceId()
        {
            var (server, store) = await PhoneHost.StartServerWithStoreAsync();
            var phone = new PhoneHost("alice", server);
            // The device id is read from the phone's stored secure settings.
            var deviceId = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(phone.DataFolder, "securestorage.json"))).RootElement.GetProperty("DeviceId").GetString();
            var token = File.ReadAllText(Path.Combine(phone.DataFolder, "push-token.txt"));
            // Waits up to 10 seconds for the registration to reach the server; the assertion below
            // fails if it never comes.
            SpinWait.SpinUntil(() => store.GetPushRegistration(deviceId).Token != null, TimeSpan.FromSeconds(10));
            Assert.Equal((Chat.Common.Constants.AndroidNotificationServiceName, token), store.GetPushRegistration(deviceId));
        }

        [Fact]
        public async Task MessageToASleepingPhoneIsNotifiedAndOpensItsRoomWhenTapped()
        {
            var (alice, bobby) = await StartTwoPhonesAsync();
            bobby.Do("sleep");
            SendFromAlice(alice, "are you there");
            Assert.Contains("(phone) notification 1: alice: New message", bobby.WaitFor("(phone) notification"));
            var inbox = Path.Combine(bobby.DataFolder, "Inbox");
            // While asleep the message waits as one file in the inbox, addressed to bobby.
            Assert.Contains("\"to\":\"bobby\"", File.ReadAllText(Assert.Single(Directory.GetFiles(inbox))));

            // A resume within the fetch cooldown of the last fetch would fetch nothing.
            Thread.Sleep(Chat.Common.Constants.FetchCooldown);
            bobby.Do("tap notification 1");
            Assert.Contains("\"are you there\"", bobby.WaitFor("== RoomPage"));
            // Opening the room from the notification uses up the inbox file.
            Assert.Empty(Directory.GetFiles(inbox));
        }

        [Fact]
        public async Task BackOnlineTheAppFetchesAndStartsItsHub()
        {
            var (alice, bobby) = await StartTwoPhonesAsync();
            SendFromAlice(alice, "first");
            bobby.WaitFor("\"first\"");
            // Going offline and then to sleep stops the hub, so the second message can only come
            // by a fetch.
            bobby.Do("offline");
            bobby.Do("sleep");
            alice.Do("type MessageEntry second");
            alice.Do("tap " + SendGlyph);
            Thread.Sleep(Chat.Common.Constants.FetchCooldown);

            // The hub stopped on sleep: the second comes by the fetch, the third by the hub.
            bobby.Do("online");
            bobby.WaitFor("\"second\"");
            alice.Do("type MessageEntry third");
            alice.Do("tap " + SendGlyph);
            bobby.WaitFor("\"third\"");
        }

        /// <summary>
        /// The server and two phones, each with a registered account.
        /// </summary>
        static async Task<(PhoneHost, PhoneHost)> StartTwoPhonesAsync()
        {
            var server = await PhoneHost.StartServerAsync();
            // Both phones use the same server, and each is registered under its own name before it
            // is returned.
            return (new PhoneHost("alice", server).Register("alice"), new PhoneHost("bobby", server).Register("bobby"));
        }

        /// <summary>
        /// Adds bobby as alice's contact if needed, then opens a new conversation and picks him.
        /// </summary>
        static void OpenNewConversationWithBobby(PhoneHost alice)
        {
            if (!alice.Do("tab Contacts").Contains("\"bobby\""))
            {
                alice.Do("tap Add User");
                alice.Do("answer bobby");
                alice.WaitFor("\"bobby\"");
            }

            alice.Do("tab Chat");
            alice.Do("tap AddRoomButton");
            // Typing part of the name filters the user list, and then bobby is picked.
            alice.Do("type Entry bob");
            alice.Do("tap bobby");
        }

        /// <summary>
        /// Alice sends the text in a new conversation with bobby.
        /// </summary>
        static void SendFromAlice(PhoneHost alice, string text)
        {
            OpenNewConversationWithBobby(alice);
            alice.Do("type MessageEntry " + text);
            alice.Do("tap " + SendGlyph);
            // Returns only once the text shows in quotes on alice's screen.
            alice.WaitFor($"\"{text}\"");
        }

        static void OpenRoomWithAlice(PhoneHost bobby)
        {
            // Waits until alice's conversation reaches bobby's list before tapping it.
            bobby.WaitFor("\"alice\"");
            bobby.Do("tap alice");
        }

        /// <summary>
        /// The message popup opens a moment after the press.
        /// </summary>
        static void LongPress(PhoneHost phone, string message)
        {
            phone.Do("longpress " + message);
            phone.WaitFor("== BubblePopup");
        }

        static void WaitUntilGone(PhoneHost phone, string text)
        {
            // SpinUntil returns false on timeout without failing, so the assertion below reports a
            // text that never went away.
            SpinWait.SpinUntil(() => !phone.Screen.Contains(text), TimeSpan.FromSeconds(10));
            Assert.DoesNotContain(text, phone.Screen);
        }

        static void SavePicture(string folder, string name, int width, int height, SKColor color)
        {
            // Fills a bitmap of the given size with one colour and saves it as PNG, creating the
            // folder first if it is missing.
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(color);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, name), bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }
    }
}
