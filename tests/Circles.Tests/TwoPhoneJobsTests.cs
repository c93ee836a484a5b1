/*
 * Tests invites, joining, devices, circle switching and member lists, using two or three phones
 * that share one server. The helpers from TwoPhones (NewPhone, CreateTrialCircle, Invite, Join,
 * InOneCircle, CircleDetails, SaveProfile, MailedCodes) do the usual steps. Tests read the
 * server's CircleStore to find mails it sent. Because phones sync through the server, any check
 * made on a second phone waits with WaitFor or SpinUntil instead of reading the screen straight
 * away.
 */
using System.Threading;
using CircleServer;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Circles.Tests
{
    /// <summary>Invites, joining, devices, circles and members, on two phones (K6, K7, K8, K11, K12, K14, K15).</summary>
    public class TwoPhoneJobsTests : TwoPhones
    {
        [Fact]
        public void K6_AnInviteWithABadEmailIsRefusedAndAGoodOneIsPendingWithItsCodesMailed()
        {
            var phone = NewPhone();
            CreateTrialCircle(phone, "Family");
            phone.Do("tap threedotswhite.png");
            phone.Do("tap Invite");
            phone.Do("type #teName Bob");
            // "bob@" has nothing after the at sign, so it is refused and the invite form stays
            // open.
            phone.Do("type #Email bob@");
            var refused = phone.Do("tap Send");
            Assert.Contains("toast: Email is invalid", refused);
            Assert.StartsWith("== CreateInvite", refused);

            phone.Do("type #Email bob@example.org");
            phone.Do("tap Send");
            // The page reads its invites from the server on a worker thread, after it shows.
            phone.WaitFor("== PendingInvites");
            phone.WaitFor("\"Bob\"\n    \"bob@example.org\"");
            // Assert.Single fails if the refused invite also sent a mail, so exactly one mail has
            // to exist after both attempts.
            var mail = Assert.Single(Server.Services.GetRequiredService<CircleStore>().GetSent(), m => m.Kind == "mail");
            Assert.Equal("bob@example.org", mail.To);
            // The mail carries both codes; the auth code is digits only, which K7 relies on when
            // it makes it wrong.
            Assert.Matches("Invite code: \\S+\nAuth code: \\d+", mail.Text);
        }

        [Fact]
        public void K7_AWrongCodeKeepsJoinOpenAndTheRightOnesJoinSoBothPhonesListBothMembers()
        {
            var phone1 = NewPhone();
            CreateTrialCircle(phone1, "Family");
            var codes = Invite(phone1, "Bob", "bob@example.org");
            var phone2 = NewPhone();
            phone2.Do("tap Join");
            phone2.Do("type #InviteCode " + codes.Invite);
            // A leading 1 changes the digits, so the auth code no longer matches while the invite
            // code is still right.
            phone2.Do("type #AuthCode 1" + codes.Auth);
            // The refusal's toast shows on the screen that follows it.
            if (!phone2.Do("tap Join").Contains("toast: The invite code, auth code or SMS code is wrong"))
                phone2.WaitFor("toast: The invite code, auth code or SMS code is wrong");
            // After the refusal the phone is still on the join page, so the right code can be
            // typed into the same form.
            Assert.StartsWith("== JoinCircle", phone2.Screen);

            phone2.Do("type #AuthCode " + codes.Auth);
            phone2.Do("tap Join");
            phone2.WaitFor("== MessagesPageUC: General  tabs: [Messages] Files Members");
            CircleDetails(phone2, "Family");
            // Both members show on the joining phone and, after a sync, on the inviting phone as
            // well.
            phone2.WaitFor("<list 2 items>");
            CircleDetails(phone1, "Family");
            phone1.WaitFor("<list 2 items>");
        }

        [Fact]
        public void K8_ADeviceInviteJoinsAsTheSameUserAndTheRevokedDeviceGetsNoLaterMessage()
        {
            var phone1 = NewPhone();
            CreateTrialCircle(phone1, "Family");
            phone1.Do("tap threedotswhite.png");
            phone1.Do("tap Profile");
            phone1.Do("tap \"My devices\"");
            phone1.Do("tap \"Add a device\"");
            phone1.Do("type #teName Tablet");
            phone1.Do("type #Email ann@example.org");
            phone1.Do("tap Send");
            phone1.WaitFor("== PendingInvites");
            var phone2 = NewPhone();
            // The device invite is mailed to the user's own address and is joined with those codes
            // like any other invite.
            Join(phone2, MailedCodes("ann@example.org"));

            // Back on the devices, as they were when Add was tapped.
            Assert.StartsWith("== Devices", phone1.Do("back"));
            phone1.Do("back");
            phone1.Do("tap \"My devices\"");
            // The tablet now shows as a second device in the list.
            phone1.WaitFor("<list 2 items> #DevicesList");
            // Revoke#2 targets the Revoke button of the second row, which is the tablet that was
            // just added.
            phone1.Do("tap Revoke#2");
            phone1.WaitFor("\"revoked\"");
            phone1.Do("back");
            phone1.Do("back");
            phone1.Do("type message Too late");
            phone1.Do("enter message");
            // Waits up to 30 seconds for the revoked phone to log that it stops syncing before the
            // message sent after the revoke is checked.
            Assert.True(SpinWait.SpinUntil(() => phone2.Log.Contains("stops syncing"), 30000));
            Assert.DoesNotContain("Too late", phone2.Do("show"));
        }

        [Fact]
        public void K11_TheOverviewListsBothCirclesWithUnreadCountsAndSwitchesToTheOther()
        {
            var (phone1, phone2) = InOneCircle("Family");
            phone1.Do("menu");
            phone1.Do("tap Family");
            phone1.Do("tap Create");
            phone1.Do("tap NEXT");
            phone1.Do("type #CircleNameTrial Work");
            phone1.Do("tap CREATE");
            phone1.WaitFor("\"Work\"");
            phone2.Do("type message Hello");
            phone2.Do("enter message");
            // The overview shown counts the message once it has come.
            var overview = phone1.WaitFor("\"1 unread\"");
            // Family lists one unread message from phone2 and Work lists none, with one line
            // between each name and its count.
            Assert.Matches("\"Family\"\n.*\n  \"1 unread\"(.|\n)*\"Work\"\n.*\n  \"0 unread\"", overview);

            phone1.Do("tap W");
            // After the switch the menu shows Work as the current circle on the circle button.
            Assert.Contains("[Work] #CircleButton", phone1.Do("menu"));

            // A circle joined from the overview shows the day it was made, as on the phone that made it.
            phone1.Do("menu");
            // Invites Bob to Work, which is now phone1's current circle.
            var codes = Invite(phone1, "Bob", "bob@example.org");
            phone2.Do("menu");
            phone2.Do("tap Family");
            phone2.Do("tap Join");
            phone2.Do("type #InviteCode " + codes.Invite);
            phone2.Do("type #AuthCode " + codes.Auth);
            phone2.Do("tap Join");
            // The joined circle shows today's date in the local short format, so this check
            // depends on the date and culture the test runs under.
            phone2.WaitFor("\"Work\"\n  \"Created " + System.DateTime.Today.ToShortDateString() + "\"");
        }

        [Fact]
        public void K12_ARemovedMemberDropsOffBothPhones()
        {
            var (phone1, phone2) = InOneCircle();
            var phone3 = NewPhone();
            // Carol gets a profile name so that both lists can find her row by that name.
            Join(phone3, Invite(phone1, "Carol", "carol@example.org"));
            SaveProfile(phone3, "Carol", "carol", "carol@example.org");
            CircleDetails(phone1, "Family");
            CircleDetails(phone2, "Family");
            phone1.WaitFor("\"Carol\"");
            phone2.WaitFor("\"Carol\"");

            // Carol's name sorts after the two members without one.
            var removed = phone1.Do("tap Remove#3");
            Assert.DoesNotContain("\"Carol\"", removed);
            // phone2 learns of the removal through sync, so it waits until its list is back to two
            // items.
            Assert.DoesNotContain("\"Carol\"", phone2.WaitFor("<list 2 items>"));
        }

        [Fact]
        public void K14_AMembersProfileShowsTheEmailAndTappingItHandsTheLinkToThePhone()
        {
            var (phone1, phone2) = InOneCircle();
            // The profile sets a display name and an email, which phone2 then sees on the member's
            // page.
            SaveProfile(phone1, "Ann Lee", "ann", "ann@example.org");
            phone2.Do("tab Members");
            phone2.WaitFor("\"Ann Lee\"");
            Assert.Contains("\"ann@example.org\"* #email", phone2.Do("tap \"Ann Lee\""));
            // Tapping the email hands a mailto link to the phone instead of handling it in the
            // app.
            Assert.Contains("(phone) opened mailto:ann@example.org", phone2.Do("tap #email"));
        }

        [Fact]
        public void K15_AMemberAddedToATopicShowsOnBothPhones()
        {
            var (phone1, phone2) = InOneCircle();
            phone2.Do("tab Members");
            phone1.Do("tab Members");
            phone1.Do("tap \"Add members\"");
            // Turns on the one member that can be added, phone2's user, before Add is tapped.
            phone1.Do("tap switch");
            phone1.Do("tap Add");
            phone1.WaitFor("<list 2 items> #MembersList");
            // The topic's member list grows to two on the phone that added the member and, after
            // sync, on the other phone.
            phone2.WaitFor("<list 2 items> #MembersList");
        }
    }
}
