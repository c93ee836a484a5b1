/*
 * Drives a single phone through the screens for creating circles and topics, the welcome wizard
 * and the three-dot menu. A circle server is started before each test and disposed after it. Phone
 * commands such as tap, type, menu, back and quit return the screen as text. The tests match that
 * text by page header, quoted labels, #-prefixed field names and tab lists, where the chosen tab
 * is shown in brackets. CreateTrialCircle and CreateTopic wrap the common step sequences and wait
 * until their result shows, and a second CirclesPhone on the same data folder acts as a restart.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Circles.Tests
{
    /// <summary>A circle made, reopened, its topics and the 3-dot menu, on one phone (K3, K4, K5, K9, K10, K13).</summary>
    public class OnePhoneJobsTests : IAsyncLifetime
    {
        WebApplication m_server;

        /// <summary>
        /// The server's first bound address, which is passed to each phone.
        /// </summary>
        string Url => m_server.Urls.First();

        public async Task InitializeAsync() => m_server = await CirclesPhone.StartServerAsync();

        public async Task DisposeAsync() => await m_server.DisposeAsync();

        [Fact]
        public void K3_ATrialCircleCreatedFromWelcomeOpensOnItsFirstTopic()
        {
            var phone = new CirclesPhone(Url);
            phone.WaitFor("== WelcomeJoinOrCreate");
            CreateTrialCircle(phone, "Family");
            // The circle button in the menu carries the name of the circle just created.
            Assert.Contains("[Family] #CircleButton", phone.Do("menu"));
            phone.Do("quit");
        }

        [Fact]
        public void K4_AnAccountRequestIsThankedAndAPermanentCircleIsRefused()
        {
            var phone = new CirclesPhone(Url);
            phone.WaitFor("== WelcomeJoinOrCreate");
            phone.Do("tap Create");
            phone.Do("tap Permanent");
            phone.Do("tap NEXT");
            phone.Do("tap \"I do not\"");
            phone.Do("tap NEXT");
            phone.Do("type #EntryName Ann Lee");
            phone.Do("type #EmailField ann@example.org");
            phone.Do("type #OrgField Lee Ltd");
            Assert.Contains("\"Thank you.", phone.Do("tap SUBMIT"));

            phone.Do("tap PREVIOUS");
            phone.Do("tap \"I already\"");
            phone.Do("tap NEXT");
            phone.Do("type #CircleNamePremium Office");
            phone.Do("tap NEXT");
            phone.Do("type #CustomerID ABC123");
            phone.Do("type #CustomerCode TOKEN456");
            // The refusal's toast shows on the screen that follows it; the wizard stays open on the server's message.
            if (!phone.Do("tap CREATE").Contains("toast: Error Creating Circle"))
                phone.WaitFor("toast: Error Creating Circle");
            var refused = phone.Do("show");
            Assert.StartsWith("== CreateCircle", refused);
            Assert.Contains("\"The customer code or token is not valid\"", refused);
            phone.Do("tap Back");
            phone.WaitFor("== WelcomeJoinOrCreate");
            // The refused create left no circle folder behind.
            Assert.Empty(Directory.GetDirectories(Path.Combine(phone.DataFolder, "circles")));
            phone.Do("quit");
        }

        [Fact]
        public void AWizardFieldErrorNamesItsFieldAndFocusesIt()
        {
            var phone = new CirclesPhone(Url);
            phone.WaitFor("== WelcomeJoinOrCreate");
            phone.Do("tap Create");
            phone.Do("tap Permanent");
            phone.Do("tap NEXT");
            phone.Do("tap \"I do not\"");
            phone.Do("tap NEXT");
            phone.Do("type #EntryName Ann Lee");
            // An address with nothing after the @ must be refused by name, keep focus on that
            // field and leave the wizard open.
            phone.Do("type #EmailField ann@");
            var screen = phone.Do("tap SUBMIT");
            Assert.Contains("toast: Email field is not valid", screen);
            Assert.Contains("#EmailField (focused)", screen);
            Assert.Contains("== CreateCircle", screen);
            phone.Do("quit");
        }

        [Fact]
        public void K5_ARestartOpensTheLastCircleOnItsLastTopic()
        {
            var phone = new CirclesPhone(Url);
            phone.WaitFor("== WelcomeJoinOrCreate");
            CreateTrialCircle(phone, "Work");
            phone.Do("menu");
            phone.Do("tap \"My circles\"");
            phone.Do("tap Create");
            phone.Do("tap NEXT");
            phone.Do("type #CircleNameTrial Family");
            phone.Do("tap CREATE");
            // The second circle shows in the menu by its first letter; tapping it switches to
            // Family before Photos is made there.
            phone.WaitFor("[F]");
            phone.Do("tap F");
            CreateTopic(phone, "Photos");
            phone.Do("back");
            phone.Do("tap Photos");
            phone.Do("quit");

            var again = new CirclesPhone(Url, phone.DataFolder);
            // The restart returns to Photos in Family on the Messages tab, the last circle and
            // topic chosen.
            again.WaitFor("Photos  tabs: [Messages] Files Members");
            Assert.Contains("[Family] #CircleButton", again.Do("menu"));
            again.Do("quit");
        }

        [Fact]
        public void K9_PickingASecondTopicShowsItsTabs()
        {
            var phone = new CirclesPhone(Url);
            phone.WaitFor("== WelcomeJoinOrCreate");
            CreateTrialCircle(phone, "Family");
            phone.Do("tab Files");
            CreateTopic(phone, "Photos");
            phone.Do("back");
            // The tab last chosen stays chosen.
            Assert.Contains("== FilesPage: Photos  tabs: Messages [Files] Members", phone.Do("tap Photos"));
            phone.Do("menu");
            // Tapping the circle's name in the menu opens its overview.
            Assert.Contains("== CircleOverview", phone.Do("tap Family"));
            phone.Do("quit");
        }

        [Fact]
        public void K10_EachThreeDotEntryOpensItsScreen()
        {
            var phone = new CirclesPhone(Url);
            phone.WaitFor("== WelcomeJoinOrCreate");
            CreateTrialCircle(phone, "Family");
            // Each pair names a three-dot menu entry and the page it must open; back must return
            // to the General chat every time.
            foreach (var (entry, page) in new[] { ("Notifications", "NotificationHub"), ("Search", "Search"), ("Profile", "MyProfile"), ("Invite", "CreateInvite"),
                ("\"Messages from Fendador\"", "DirectMessages"), ("Troubleshooting", "Troubleshooting"), ("Settings", "SettingsPage") })
            {
                Assert.Contains("== popup threedotMenuPopup", phone.Do("tap threedotswhite.png"));
                Assert.StartsWith($"== {page}:", phone.Do("tap " + entry));
                Assert.StartsWith("== MessagesPageUC: General", phone.Do("back"));
            }
            phone.Do("quit");
        }

        [Fact]
        public void K13_ATopicNeedsANameAndShowsInTheListOnceCreatedAndRenamed()
        {
            var phone = new CirclesPhone(Url);
            phone.WaitFor("== WelcomeJoinOrCreate");
            CreateTrialCircle(phone, "Family");
            phone.Do("menu");
            phone.Do("tap Topics");
            phone.Do("tap \"New topic\"");
            // Create with an empty name is refused with a toast, and the form stays open.
            var refused = phone.Do("tap Create");
            Assert.Contains("toast: Please enter a topic name", refused);
            Assert.Contains("== CreateTopic", refused);

            phone.Do("type #topicName Photos");
            phone.Do("tap Create");
            phone.WaitFor("    \"Photos\"");
            phone.Do("tap Photos");
            phone.Do("tap Edit");
            phone.Do("type #topicName Pictures");
            // After Save, the list must show the new name and not the old one.
            phone.Do("tap Save");
            phone.WaitFor("== TopicDetails");
            var list = phone.Do("back");
            Assert.Contains("\"Pictures\"", list);
            Assert.DoesNotContain("\"Photos\"", list);
            phone.Do("quit");
        }

        /// <summary>Welcome, or My circles, then Create: a trial circle, shown on its first topic.</summary>
        static void CreateTrialCircle(CirclesPhone phone, string name)
        {
            phone.Do("tap Create");
            phone.Do("tap NEXT");
            phone.Do("type #CircleNameTrial " + name);
            phone.Do("tap CREATE");
            // Waiting on the full header checks that the circle opened on General with the
            // Messages tab chosen.
            phone.WaitFor("== MessagesPageUC: General  tabs: [Messages] Files Members");
        }

        /// <summary>Menu, Topics, New topic: leaves Manage topics open on the new topic.</summary>
        static void CreateTopic(CirclesPhone phone, string name)
        {
            phone.Do("menu");
            phone.Do("tap Topics");
            phone.Do("tap \"New topic\"");
            phone.Do("type #topicName " + name);
            phone.Do("tap Create");
            // The new name, indented by four spaces, marks its row in the topics list.
            phone.WaitFor($"    \"{name}\"");
        }
    }
}
