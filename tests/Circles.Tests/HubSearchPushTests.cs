/*
 * Drives phones against the circle server to check the notification hub, message search and push
 * registration. Each phone is driven with Do, whose returned screen text the tests match, and with
 * WaitFor, which waits until the given text shows. AssertScrolledTo finds a message's ID in the
 * phone's messages.json and then checks the phone's log to see that the opened chat was told to
 * scroll to that message.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CircleServer;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Circles.Tests
{
    /// <summary>The notification hub, search, and push registration and a start from a push (K25, K26, K27).</summary>
    public class HubSearchPushTests : TwoPhones
    {
        [Fact]
        public async Task K25_AMessageFromTheOtherPhoneIsListedAndPickingItOpensItsTopicAtItAndDismissesIt()
        {
            var (phone1, phone2) = InOneCircle();
            phone2.Do("type message Dinner at eight");
            // The three-dot menu is opened first so the message can arrive while the hub is being
            // opened from it.
            phone1.Do("tap threedotswhite.png");
            // The message comes while the hub opens.
            var sent = Task.Run(() => phone2.Do("enter message"));
            phone1.Do("tap Notifications");
            await sent;
            // Each hub entry shows the message text and, on the next line, the circle and topic.
            phone1.WaitFor("\"Dinner at eight\"\n    \"Family / General\"");

            Assert.StartsWith("== MessagesPageUC: General", phone1.Do("tap \"Dinner at eight\""));
            AssertScrolledTo(phone1, "Dinner at eight");
            phone1.Do("tap threedotswhite.png");
            // Picking the entry dismissed it, so the hub list stays empty until dismissed entries
            // are shown again.
            Assert.Contains("<list 0 items>", phone1.Do("tap Notifications"));
            Assert.Contains("\"Dinner at eight\"", phone1.Do("tap #ShowDismissedNotifs"));
        }

        [Fact]
        public void K26_ASearchFindsAMessageInAnotherTopicAndOpensThatTopicAtIt()
        {
            var phone = NewPhone();
            CreateTrialCircle(phone, "Family");
            phone.Do("menu");
            phone.Do("tap Topics");
            phone.Do("tap \"New topic\"");
            phone.Do("type #topicName Photos");
            phone.Do("tap Create");
            phone.WaitFor("    \"Photos\"");
            phone.Do("back");
            phone.Do("tap Photos");
            phone.Do("type message Beach pictures from Sunday");
            phone.Do("enter message");
            phone.Do("menu");
            phone.Do("tap General");

            // Searching from General, a different topic, shows that results cover other topics.
            phone.Do("tap ic_search_white_24dp.png");
            phone.Do("type #EntryTextToSearchFor beach");
            phone.Do("enter #EntryTextToSearchFor");
            phone.WaitFor("\"Beach pictures from Sunday\"\n    \" in Family / Photos\"");
            Assert.StartsWith("== MessagesPageUC: Photos", phone.Do("tap \"Beach pictures from Sunday\""));
            AssertScrolledTo(phone, "Beach pictures from Sunday");

            // Picked while another topic shows its Files tab, the result opens on the Messages tab.
            phone.Do("menu");
            phone.Do("tap General");
            phone.Do("tab Files");
            phone.Do("tap threedotswhite.png");
            phone.Do("tap Search");
            phone.Do("type #EntryTextToSearchFor beach");
            phone.Do("enter #EntryTextToSearchFor");
            phone.WaitFor("\"Beach pictures from Sunday\"\n    \" in Family / Photos\"");
            // The first search already logged a scroll to the same ID, so only log text after this
            // point counts for the second pick.
            var logLength = phone.Log.Length;
            Assert.StartsWith("== MessagesPageUC: Photos", phone.Do("tap \"Beach pictures from Sunday\""));
            AssertScrolledTo(phone, "Beach pictures from Sunday", logLength);
        }

        [Fact]
        public void K27_TheServerHoldsThePushRegistrationUnderTheDeviceProfileIdAndAStartFromAPushOpensTheHub()
        {
            var phone = new CirclesPhone(Server.Urls.First());
            phone.WaitFor("== WelcomeJoinOrCreate");
            CreateTrialCircle(phone, "Family");
            // The device profile ID is read from the phone's device.json, and the push token from
            // firebase-iid.txt in the same data folder.
            var profileID = JsonDocument.Parse(File.ReadAllText(Path.Combine(phone.DataFolder, "device.json"))).RootElement.GetProperty("DeviceProfileID").GetString();
            var token = File.ReadAllText(Path.Combine(phone.DataFolder, "firebase-iid.txt"));
            // Registration happens in the background, so the store is polled for up to 10 s for
            // the token under that ID.
            Assert.True(SpinWait.SpinUntil(() => Server.Services.GetRequiredService<CircleStore>().GetPushTokens(profileID).Contains(token), 10000));
            phone.Do("quit");

            // A new phone on the same data folder, started as if from a push, must open on the
            // notification hub.
            var pushed = new CirclesPhone(Server.Urls.First(), phone.DataFolder, push: true);
            pushed.WaitFor("== NotificationHub");
            pushed.Do("quit");
        }

        /// <summary>The chat shown handed its control the id of the message with that text to scroll to (logged after logFrom chars).</summary>
        static void AssertScrolledTo(CirclesPhone phone, string text, int logFrom = 0)
        {
            // Single requires exactly one messages.json under circles; the ID is taken from the
            // one message whose MarkupText equals the text.
            var messages = JsonDocument.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(phone.DataFolder, "circles"), "messages.json", SearchOption.AllDirectories).Single()));
            var msgID = messages.RootElement.GetProperty("Messages").EnumerateArray().Single(m => m.GetProperty("MarkupText").GetString() == text).GetProperty("MsgID").GetString();
            // Polled for up to 10 s, since the scroll property may be logged after the page shows.
            Assert.True(SpinWait.SpinUntil(() => phone.Log.Substring(logFrom).Contains("setting control-prop ScrollToMsgId to " + msgID), 10000));
        }
    }
}
