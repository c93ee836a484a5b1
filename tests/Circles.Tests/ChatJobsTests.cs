/*
 * Drives two phones in one circle through a topic's chat with text commands, checking the screen
 * text that each command returns. WaitFor is given text the other phone should show and yields
 * that phone's screen. This way each check follows a change made on one phone across to the other.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Circles.Tests
{
    /// <summary>The chat of a topic on two phones: messages, their context menu, images (K16, K17, K18).</summary>
    public class ChatJobsTests : TwoPhones
    {
        [Fact]
        public void K16_AMessageShowsWithItsSenderOnTheOtherPhonesOpenMessagesTab()
        {
            var (phone1, phone2) = InOneCircle();
            SaveProfile(phone1, "Ann", "ann", "ann@example.org");
            phone1.Do("type message Hello Bob");
            phone1.Do("enter message");
            // The sender's display name and a time appear on one line, with the message text on
            // the next line, on the other phone.
            Assert.Matches("\"Ann \\d+:\\d+.*\"\n  \"Hello Bob\"", phone2.WaitFor("\"Ann "));
        }

        [Fact]
        public void K17_CopyFillsTheClipboardAndOnlyTheSendersEditAndDeletionShowOnBothPhones()
        {
            var (phone1, phone2) = InOneCircle();
            phone1.Do("type message Hello");
            phone1.Do("enter message");
            phone1.WaitFor("\"Hello\"");
            phone2.WaitFor("\"Hello\"");
            // The sender's menu offers Copy, Edit and Delete.
            Assert.Contains("[Copy]\n  [Edit]\n  [Delete]", phone1.Do("longpress Hello"));
            Assert.Contains("(phone) clipboard: Hello", phone1.Do("tap Copy"));
            var offered = phone2.Do("longpress Hello");
            // The reader's menu has only Copy and Close.
            Assert.Contains("[Copy]\n  [Close]", offered);
            Assert.DoesNotContain("[Edit]", offered);
            phone2.Do("tap Close");

            phone1.Do("longpress Hello");
            Assert.Contains("<entry \"Hello\" (message)>", phone1.Do("tap Edit"));
            // Back leaves editing and empties the entry.
            Assert.Contains("<entry \"\" (message)>", phone1.Do("back"));
            phone1.Do("longpress Hello");
            phone1.Do("tap Edit");
            phone1.Do("type message Hello again");
            phone1.Do("enter message");
            phone2.WaitFor("\"Hello again\"");

            phone1.Do("longpress \"Hello again\"");
            phone1.Do("tap Delete");
            phone1.Do("type message Bye");
            phone1.Do("enter message");
            // Once the Bye sent after the deletion shows, nothing with Hello is left on the other
            // phone.
            Assert.DoesNotContain("Hello", phone2.WaitFor("\"Bye\""));
        }

        [Fact]
        public void K18_AnImagePlacedInTheTopicsFolderOpensInViewImageOnTheOtherPhone()
        {
            var (phone1, phone2) = InOneCircle();
            var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAEElEQVR4nGP4z8AARwzEcQCukw/x0F8jngAAAABJRU5ErkJggg==");
            // The one folder whose parent is named topics is taken as the topic's folder; Single
            // fails unless there is exactly one such folder.
            var topic = Directory.GetDirectories(Path.Combine(phone1.DataFolder, "circles"), "*", SearchOption.AllDirectories).Single(d => Path.GetFileName(Path.GetDirectoryName(d)) == "topics");
            // The file is dropped straight into the folder, not sent through the chat.
            File.WriteAllBytes(Path.Combine(topic, "red.png"), png);
            phone2.WaitFor("<image 4x4>");

            // Tapping the image opens ViewImage, and the image id shown there is captured.
            var shown = Regex.Match(phone2.Do("tap 4x4"), "== ViewImage: \n  \\[Back\\]\n  <image (\\w+)>");
            Assert.True(shown.Success);
            // The id names a file under md5images whose bytes must equal those written on the
            // first phone.
            Assert.Equal(png, File.ReadAllBytes(Path.Combine(phone2.DataFolder, "md5images", shown.Groups[1].Value)));
        }
    }
}
