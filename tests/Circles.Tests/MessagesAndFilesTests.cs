/*
 * Runs circle scenarios on separate devices, calling the DeviceSteps methods on each device by
 * name through Call, with string arguments and string results. The steps act on the device's Host
 * and return an ID, "ok", "yes" or "no", joined texts, or an outcome text when a call fails. Steps
 * that wait for another device's data poll through Until for up to 20 s and then return their last
 * value, so a timeout shows up as a failed assertion on that value. TwoMembers gives Ann's new
 * Family circle with Bob joined.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MessagesPCL;
using PAClientShared;
using Xunit;
using static Circles.Tests.DeviceSteps;

namespace Circles.Tests
{
    /// <summary>Messages, files, search and notifications of a circle, on devices kept apart.</summary>
    public partial class CircleSyncTests
    {
        /// <summary>
        /// This is the exact text a step returns when an edit or delete of someone else's message
        /// is refused.
        /// </summary>
        const string Refused = "refused: " + PrivAppHost.NOT_YOUR_MESSAGE;

        [Fact]
        public void AnotherUsersMessageCannotBeEditedOrDeleted()
        {
            var (ann, bob) = TwoMembers();
            string id = ann.Call(nameof(Send), "General", "hello", "");
            Assert.Equal(id, bob.Call(nameof(WaitForMessage), "hello"));

            // Bob's edit and delete are both refused, while Ann's edit of her own message succeeds
            // and reaches Bob under the same ID.
            Assert.Equal(Refused, bob.Call(nameof(Edit), id, "changed"));
            Assert.Equal(Refused, bob.Call(nameof(Delete), id));
            Assert.Equal("ok", ann.Call(nameof(Edit), id, "hello all"));
            Assert.Equal(id, bob.Call(nameof(WaitForMessage), "hello all"));
        }

        [Fact]
        public void ChatEntriesAndAFilesCommentsComeBackSeparately()
        {
            var ann = NewDevice();
            ann.Call(nameof(Create), "Family", "PRV1", "");
            ann.Call(nameof(Send), "General", "to everyone", "");
            ann.Call(nameof(Send), "General", "about the file", "FMAP1");

            // A chat message and a file comment in the same topic each come back only on their own
            // page; an unknown file map ID gives an empty string.
            Assert.Equal("to everyone", ann.Call(nameof(Shown), "General", ""));
            Assert.Equal("about the file", ann.Call(nameof(Shown), "General", "FMAP1"));
            Assert.Equal("", ann.Call(nameof(Shown), "General", "FMAP2"));
        }

        [Fact]
        public void AFilePlacedOnOneDeviceIsViewedUnchangedOnAnotherOnceItsBytesArrive()
        {
            var (ann, bob) = TwoMembers();
            var bytes = new byte[50000];
            // The fixed seed gives the same 50000 bytes on every run; they travel as Base64 so
            // they fit the string-only step calls.
            new Random(7).NextBytes(bytes);
            string content = Convert.ToBase64String(bytes);
            ann.Call(nameof(Place), "General", "beach.png", content);

            string fmapID = bob.Call(nameof(WaitForFile), "General", "beach.png");
            // Right after the file is listed, its bytes are not yet local; WaitAvailable polls
            // until they are, and View must then give back the placed content.
            Assert.Equal("no", bob.Call(nameof(Available), fmapID));
            Assert.Equal("yes", bob.Call(nameof(WaitAvailable), fmapID));
            Assert.Equal(content, bob.Call(nameof(View), fmapID));
            // The image shows in the chat as an image message naming its file.
            Assert.Equal(fmapID + " " + content, bob.Call(nameof(ChatImage), "General"));
        }

        [Fact]
        public void SearchFindsAWordInAnotherTopicsMessage()
        {
            var ann = NewDevice();
            ann.Call(nameof(Create), "Family", "PRV1", "");
            ann.Call(nameof(CreateTopic), "Plans");
            ann.Call(nameof(Send), "Plans", "Picnic on Sunday", "");
            ann.Call(nameof(Send), "General", "nothing here", "");
            // A file's comment is not in the chat a result opens.
            ann.Call(nameof(Send), "Plans", "picnic list, page 2", "FMAP1");

            // The upper-case query still matches "Picnic". The file comment also contains the word
            // but is not returned.
            Assert.Equal("Plans: Picnic on Sunday", ann.Call(nameof(Search), "PICNIC"));
        }

        [Fact]
        public void ADismissedNotificationIsHiddenAndShowsAgainWhenTheSettingIsOn()
        {
            var (ann, bob) = TwoMembers();
            // A file's comment is no notification: picking one opens the topic's chat.
            ann.Call(nameof(Send), "General", "page 2 has a typo", "FMAP1");
            string id = ann.Call(nameof(Send), "General", "dinner at six", "");
            // Only the chat message is listed as a notification, not the file comment sent before
            // it.
            Assert.Equal("dinner at six", bob.Call(nameof(WaitForNotifications), "dinner at six"));

            bob.Call(nameof(Dismiss), id);
            // Dismissing hides the entry until ShowDismissedNotifications is turned on.
            Assert.Equal("", bob.Call(nameof(Notifications)));
            bob.Call(nameof(ShowDismissed));
            Assert.Equal("dinner at six", bob.Call(nameof(Notifications)));
        }

        (Device, Device) TwoMembers()
        {
            var ann = NewDevice();
            var bob = NewDevice();
            ann.Call(nameof(Create), "Family", "PRV1", "");
            // Bob joins Ann's circle and must see its name, one topic and two members.
            Joined(ann, bob, false, "Family; topics General; members 2");
            return (ann, bob);
        }
    }

    static partial class DeviceSteps
    {
        const int WAIT_MS = 20000;

        /// <summary>
        /// Topics are looked up by their private name; First throws if no topic has that name.
        /// </summary>
        static string TopicID(string name) => Host.GetMergedTopics().First(t => t.PrivateSettings.Name == name).PublicSettings.ID;

        /// <summary>
        /// Returns the first value for which done holds, checking every 50 ms. After WAIT_MS it
        /// returns the last value read instead of throwing.
        /// </summary>
        static string Until(Func<string> value, Func<string, bool> done)
        {
            string now = value();
            for (var end = DateTime.UtcNow.AddMilliseconds(WAIT_MS); !done(now) && DateTime.UtcNow < end; now = value())
            {
                Thread.Sleep(50);
            }
            return now;
        }

        /// <summary>Sends as the chat page does, or with a file-map id as the file's comments page does; returns the message's id.</summary>
        public static string Send(string topic, string text, string fileMapID)
        {
            // An empty file map ID means a chat message; otherwise the message is a comment on
            // that file, with the file map ID also set as the parent message ID.
            var subType = fileMapID == "" ? MessageSubTypes.Chat : MessageSubTypes.FILE_LEVEL_COMMENT;
            var result = Host.SendMessage(new MessageWithUserID { TopicID = TopicID(topic), MessageType = MessageTypes.TextMessage, SubType = subType, MarkupText = text, FileMapID = fileMapID, ParentMsgID = fileMapID });
            // On success the returned ID is that of the newest message in the topic with the same
            // subtype and file map, which is the one just sent.
            return result.Result ? Host.GetMessages(TopicID(topic), MessageWithUserID.ChatStreamRelatedMessageTypes, fileMapID, fileMapID, [subType]).Last().MsgID : Outcome(result);
        }

        public static string WaitForMessage(string text)
        {
            // The value stays empty while the message is missing, so Until keeps polling until it
            // arrives in General.
            return Until(() => Host.GetMessages(TopicID("General"), MessageWithUserID.ChatStreamRelatedMessageTypes, "", "", [MessageSubTypes.Chat]).FirstOrDefault(m => m.MarkupText == text)?.MsgID ?? "", id => id != "");
        }

        public static string Edit(string msgID, string text) => Outcome(Host.EditMessage(msgID, text));
        public static string Delete(string msgID) => Outcome(Host.DeleteMessage(msgID));

        /// <summary>The texts the chat page (no file-map id) or a file's comments page reads.</summary>
        public static string Shown(string topic, string fileMapID)
        {
            // The chat page asks for the chat subtype only; a file's comments page asks for
            // comments and internal log entries for that file map.
            var messages = fileMapID == ""
                ? Host.GetMessages(TopicID(topic), MessageWithUserID.ChatStreamRelatedMessageTypes, "", "", [MessageSubTypes.Chat])
                : Host.GetMessages(TopicID(topic), MessageWithUserID.DocCommentMessageTypes, fileMapID, fileMapID, [MessageSubTypes.FILE_LEVEL_COMMENT, MessageSubTypes.SYSTEM_INTERNAL_LOG_ENTRY]);
            return string.Join(",", messages.Select(m => m.MarkupText));
        }

        public static string Place(string topic, string name, string base64)
        {
            // Into the folder the engine makes for the topic, as a user does.
            string folder = Host.TopicFolder(TopicID(topic));
            // The engine makes the topic folder itself, so this waits for the folder before
            // writing the file.
            Until(() => Directory.Exists(folder) ? "yes" : "", s => s != "");
            File.WriteAllBytes(Path.Combine(folder, name), Convert.FromBase64String(base64));
            return "";
        }

        public static string WaitForFile(string topic, string name)
        {
            return Until(() => Host.FileMapManager.GetFilesForTopic(TopicID(topic)).FirstOrDefault(f => f.FileName == name)?.FMapID ?? "", id => id != "");
        }

        public static string Available(string fmapID)
        {
            // Asks the engine whether the file's bytes are local; false is the expected answer
            // until they have arrived.
            return Host.EnsureFileAvailableLocally(new dtoResult(), Host.GetGlobalFileRecordFromFMAP(fmapID), false) ? "yes" : "no";
        }

        public static string WaitAvailable(string fmapID) => Until(() => Available(fmapID), a => a == "yes");

        public static string View(string fmapID)
        {
            // On success the prepared path is read back and Base64-encoded, for comparison with
            // what was placed.
            var result = Host.PrepareChannelFileForReadOnlyView(fmapID, true, out string path, out _);
            return result.Result ? Convert.ToBase64String(File.ReadAllBytes(path)) : Outcome(result);
        }

        public static string ChatImage(string topic)
        {
            // Only image messages count; each gives its markup text, which here is the file map
            // ID, followed by its Base64 data.
            return Until(() => string.Join(",", Host.GetMessages(TopicID(topic), MessageWithUserID.ChatStreamRelatedMessageTypes, "", "", [MessageSubTypes.Chat])
                .Where(m => m.MessageType == MessageTypes.ImagMessageBase64Encoded).Select(m => m.MarkupText + " " + m.Base64Data)), s => s != "");
        }

        public static string Search(string text)
        {
            // Each result is listed as topic name, a colon and its text, joined with commas.
            return string.Join(",", ClientShared.Instance.SearchMessages(text).Select(e => e.paqre_TopicName + ": " + e.paqre_Text));
        }

        public static string Notifications()
        {
            return string.Join(",", NotificationHubGlobal.Instance.GetNotifications().Select(e => e.paqre_Text));
        }

        public static string WaitForNotifications(string expected) => Until(Notifications, n => n == expected);

        public static string Dismiss(string msgID)
        {
            NotificationHubGlobal.Instance.Dismiss(msgID);
            return "";
        }

        public static string ShowDismissed()
        {
            // Turning this setting on is enough for Notifications to list dismissed entries again.
            PrivAppConfig.Settings.ShowDismissedNotifications = true;
            return "";
        }
    }
}
