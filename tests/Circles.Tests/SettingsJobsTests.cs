/*
 * Tests the settings screens reached from the 3-dot menu on a phone with a trial circle: editing
 * the profile, saving notification keywords, reading log lines under troubleshooting, and sending
 * feedback. Each test drives the phone through Do and WaitFor and reads the returned screen text.
 * The profile test also checks that a name change reaches a second phone in the same circle. The
 * feedback test reads the server's CircleStore through its service container to see the ticket it
 * recorded.
 */
using CircleServer;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Circles.Tests
{
    /// <summary>Settings: profile, notification keywords, troubleshooting and feedback (K21, K22, K23, K24).</summary>
    public class SettingsJobsTests : TwoPhones
    {
        /// <summary>A phone with a new circle, on the 3-dot menu's Settings.</summary>
        CirclesPhone OnSettings()
        {
            // Shared setup for K22 to K24, which all start on the Settings page of a phone that
            // has just made a circle called Family.
            var phone = NewPhone();
            CreateTrialCircle(phone, "Family");
            phone.Do("tap threedotswhite.png");
            phone.Do("tap Settings");
            return phone;
        }

        [Fact]
        public void K21_AnInvalidProfileStaysOpenAndANewNameShowsInTheOtherPhonesChat()
        {
            // A message from phone1 is first confirmed on phone2 so that the chat has a line whose
            // sender name can change later.
            var (phone1, phone2) = InOneCircle();
            phone1.Do("type message Hello");
            phone1.Do("enter message");
            phone2.WaitFor("\"Hello\"");

            phone1.Do("tap threedotswhite.png");
            phone1.Do("tap Settings");
            phone1.Do("tap Profile");
            phone1.Do("type \"Your name\" Ann Lee");
            // The name was typed but #userName is still empty, so Back is refused and the profile
            // page stays open.
            var refused = phone1.Do("tap Back");
            Assert.StartsWith("== MyProfile", refused);
            Assert.Contains("toast: Please enter a user name", refused);

            // Once the user name is filled, Back is accepted and the app returns to SettingsPage.
            phone1.Do("type #userName ann");
            Assert.StartsWith("== SettingsPage", phone1.Do("tap Back"));
            // The new display name shows on the other phone next to the old message; the trailing
            // space means only the start of the sender text is matched.
            phone2.WaitFor("\"Ann Lee ");
        }

        [Fact]
        public void K22_KeywordsSavedShowAgainWhenThePageReopens()
        {
            var phone = OnSettings();
            phone.Do("tap \"My Notifications\"");
            phone.Do("type #mobilekeyword urgent");
            phone.Do("type #computerkeyword deadline");
            phone.Do("tap Save");
            // Save returns to SettingsPage, so the reopened page below has to read the values back
            // rather than show what was typed.
            phone.WaitFor("== SettingsPage");
            var reopened = phone.Do("tap \"My Notifications\"");
            Assert.Contains("<entry \"urgent\" (Phone keyword)>", reopened);
            Assert.Contains("<entry \"deadline\" (Computer keyword)>", reopened);
        }

        [Fact]
        public void K23_TroubleshootingListsRecentLogLinesAndShowsOneWhole()
        {
            var phone = OnSettings();
            // The troubleshooting list shows log lines by level and source, such as the navigation
            // logged while the circle was created.
            Assert.Contains("INFO RootCircleMD: NavigateToTopic\"", phone.Do("tap Troubleshooting"));
            // Tapping a line opens an alert titled log with the whole entry.
            Assert.Contains("!! alert \"log\": \"", phone.Do("tap \"RootCircleMD: NavigateToTopic\""));
        }

        [Fact]
        public void K24_AnEmptyCommentIsRefusedAndATicketReachesTheServerWithThanks()
        {
            var phone = OnSettings();
            phone.Do("tap \"Send Feedback\"");
            // Sending with no comment is refused while the feedback page stays open.
            var refused = phone.Do("tap Send");
            Assert.StartsWith("== GiveFeedbackPage", refused);
            Assert.Contains("toast: Please enter a comment", refused);

            phone.Do("tap Suggestion");
            phone.Do("type #Comment Please add dark mode");
            // The toast shows on the screen that follows it.
            if (!phone.Do("tap Send").Contains("toast: Thank You for your Feedback"))
                phone.WaitFor("toast: Thank You for your Feedback");
            // Choosing Suggestion records the ticket as type 1, and the comment text ends the
            // recorded line.
            Assert.Contains(Server.Services.GetRequiredService<CircleStore>().GetRecorded(), r => r.StartsWith("feedback (type 1)") && r.EndsWith(": Please add dark mode"));
        }
    }
}
