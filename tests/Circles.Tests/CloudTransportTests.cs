/*
 * Runs the real cloud client classes against a circle server started inside the test process,
 * checking message delivery, refusal of outsiders and file round trips. InitializeAsync starts the
 * server and sets the static CloudServer.Address to its bound URL before each test, and
 * DisposeAsync stops it afterwards. Each test first builds a circle of two devices through the
 * proxy, reading the invite codes from the mail the server records. It then drives publish,
 * receive and file calls through one AzureFileTransferAndTopicSub.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AzureCommsCommon;
using AzureCommsDroid.net.azurewebsites.sollaza;
using CircleServer;
using MessagesPCL;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Circles.Tests
{
    /// <summary>The cloud client classes against the circle server stand-in in this process.</summary>
    public class CloudTransportTests : IAsyncLifetime
    {
        WebApplication m_server;
        /// <summary>
        /// Circle management calls (create, invite, join, remove) go through this proxy, while
        /// message and file traffic goes through m_cloud.
        /// </summary>
        readonly CircleSupportIProxy m_proxy = new CircleSupportIProxy(new CircleSupport());
        readonly AzureFileTransferAndTopicSub m_cloud = new AzureFileTransferAndTopicSub();

        public async Task InitializeAsync()
        {
            // Port 0 lets the operating system pick a free port so runs never clash; the chosen
            // address is read back from Urls.
            m_server = await CircleServer.Program.StartAsync("--urls", "http://127.0.0.1:0");
            CloudServer.Address = m_server.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await m_server.DisposeAsync();
        }

        [Fact]
        public async Task AMessageReachesTheCirclesOtherDeviceInOrderFromWhereItLeftOff()
        {
            var (ann, bob) = TwoDevicesOfOneCircle();
            m_cloud.Publish(ann, Encoding.UTF8.GetBytes("one"));
            m_cloud.Publish(ann, Encoding.UTF8.GetBytes("two"));

            // Reading from sequence 0 with a zero last argument returns everything already
            // published, here both messages in publish order.
            var first = m_cloud.Receive(bob, 0, 0);
            Assert.Equal(new[] { "one", "two" }, first.Select(m => Encoding.UTF8.GetString(m.Body)));
            Assert.All(first, m => Assert.Equal("ann-phone", m.FromDeviceID));

            // Resuming from the last sequence seen must return only what comes after it; the 200
            // ms delay lets this call start waiting before "three" is published, so delivery to a
            // receiver that is already waiting is tested.
            var waiting = Task.Run(() => m_cloud.Receive(bob, first.Last().Sequence, 20));
            await Task.Delay(200);
            m_cloud.Publish(ann, Encoding.UTF8.GetBytes("three"));
            Assert.Equal("three", Encoding.UTF8.GetString((await waiting).Single().Body));
        }

        [Fact]
        public void ADeviceOutsideTheCircleGetsNothingAndIsRefused()
        {
            var (ann, bob) = TwoDevicesOfOneCircle();
            m_cloud.Publish(ann, new byte[] { 1 });
            m_cloud.PutFile(ann, "f1", new byte[] { 2 });
            // Eve owns a different circle, so pairing her valid key with Ann's circle ID gives an
            // access that belongs to no member of that circle.
            Assert.True(m_proxy.CreateCircle("Other", "PRV1", "", "eve-phone", "pk", out var eveOwn).Result);
            var eve = new dtoCircleAccess { CircleID = ann.CircleID, AccessKey = eveOwn.AccessKey };
            // Bob is removed so that he is refused too, even though his key was once valid.
            Assert.True(m_proxy.RemoveMember(ann, bob.MasterProfileID).Result);

            foreach (var outsider in new[] { eve, bob })
            {
                Assert.Throws<CloudRefusedException>(() => m_cloud.Receive(outsider, 0, 0));
                Assert.Throws<CloudRefusedException>(() => m_cloud.Publish(outsider, new byte[] { 3 }));
                Assert.Throws<CloudRefusedException>(() => m_cloud.GetFile(outsider, "f1"));
                Assert.Throws<CloudRefusedException>(() => m_cloud.PutFile(outsider, "f1", new byte[] { 4 }));
            }
            // The refused publish added nothing, so Ann still sees her one message, and the
            // refused put left the file's byte unchanged.
            Assert.Single(m_cloud.Receive(ann, 0, 0));
            Assert.Equal(new byte[] { 2 }, m_cloud.GetFile(ann, "f1"));
        }

        [Fact]
        public void AFileThatIsPutIsReadBackByteForByte()
        {
            var (ann, bob) = TwoDevicesOfOneCircle();
            byte[] data = RandomNumberGenerator.GetBytes(300000);
            m_cloud.PutFile(ann, "photo 1.jpg", data);
            Assert.Equal(data, m_cloud.GetFile(bob, "photo 1.jpg"));
            // A name that was never put reads back as null rather than throwing.
            Assert.Null(m_cloud.GetFile(bob, "photo 2.jpg"));
        }

        /// <summary>Ann creates a trial circle and invites Bob, who joins with the mailed codes.</summary>
        (dtoCircleAccess Ann, dtoCircleAccess Bob) TwoDevicesOfOneCircle()
        {
            Assert.True(m_proxy.CreateCircle("Family", "PRV1", "", "ann-phone", "pk-ann", out var ann).Result);
            Assert.True(m_proxy.SendInvite(ann, new dtoInvite { CircleID = ann.CircleID, InviteeName = "Bob", EmailAddress = "bob@example.org", SendEmail = true }).Result);
            // The server keeps the mails it sends in its CircleStore; the newest one addressed to
            // Bob holds his codes.
            string mail = m_server.Services.GetRequiredService<CircleStore>().GetSent().Last(s => s.To == "bob@example.org").Text;
            // Both codes are runs of word characters on consecutive lines of the mail text.
            var codes = Regex.Match(mail, @"Invite code: (\w+)\nAuth code: (\w+)");
            var joined = m_proxy.JoinCircle(codes.Groups[1].Value, codes.Groups[2].Value, null, "bob-phone", "pk-bob", out var bob);
            // The join result's message text is shown if the join fails.
            Assert.True(joined.Result, joined.MessageText);
            return (ann, bob);
        }
    }
}
