/*
 * Tests circle creation, invites, joins, revocation and catch-up against a real circle server
 * started in this process, with several simulated devices. Each Device loads this test assembly
 * again into its own AssemblyLoadContext, so the engine's statics used by DeviceSteps are separate
 * for each device. Tests reach those statics only through Call, with string arguments and a string
 * result. Invite and auth codes are read from the mail the server records in its CircleStore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AzureCommsCommon;
using AzureCommsDroid.net.azurewebsites.sollaza;
using CircleServer;
using MessagesPCL;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PAClientShared;
using Xunit;
using static Circles.Tests.DeviceSteps;

namespace Circles.Tests
{
    /// <summary>Creating, inviting, joining and keeping a circle in step, on devices kept apart, with the server in this process.</summary>
    public partial class CircleSyncTests : IAsyncLifetime
    {
        /// <summary>
        /// Started fresh for every test in InitializeAsync and torn down in DisposeAsync.
        /// </summary>
        WebApplication m_server;
        /// <summary>
        /// Every device a test makes, including restarts on an existing folder.
        /// </summary>
        readonly List<Device> m_devices = new List<Device>();

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port, and the bound address is read back from
            // Urls when devices are made.
            m_server = await CircleServer.Program.StartAsync("--urls", "http://127.0.0.1:0");
        }

        public async Task DisposeAsync()
        {
            m_devices.ForEach(d => d.Call(nameof(Stop)));
            // Stopping, the server ends the receives the devices wait on; only then are their folders left alone.
            await m_server.StopAsync();
            await m_server.DisposeAsync();
            m_devices.ForEach(d => d.Call(nameof(Stopped)));
            // Distinct because a restarted device shares its folder with the one it replaced.
            m_devices.Select(d => d.Folder).Distinct().ToList().ForEach(f => Directory.Delete(f, true));
        }

        [Fact]
        public void APermanentCreateIsRefusedWithTheServersMessageAndNothingIsKept()
        {
            var ann = NewDevice();
            // The refusal carries the server's text and should leave no host, no saved circle info
            // and nothing in the circles folder.
            Assert.Equal("refused: The customer code or token is not valid", ann.Call(nameof(Create), "Family", "CUST1", "TOKEN1"));
            Assert.Equal("hosts 0, infos 0", ann.Call(nameof(Kept)));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(ann.Folder, "circles")));
        }

        [Fact]
        public void AJoinWithAWrongAuthCodeIsRefusedAndTheInviteStillServesTheRightOne()
        {
            var ann = NewDevice();
            var bob = NewDevice();
            string appID = ann.Call(nameof(Create), "Family", "PRV1", "");
            var (invite, auth) = InviteCodes(ann, "bob@example.org", false);

            // A changed auth code is refused and nothing is kept; the same invite then still joins
            // with the right code and returns the circle's AppID.
            Assert.Equal("refused: The invite code, auth code or SMS code is wrong", bob.Call(nameof(Join), invite, "x" + auth));
            Assert.Equal("hosts 0, infos 0", bob.Call(nameof(Kept)));
            Assert.Equal(appID, bob.Call(nameof(Join), invite, auth));

            // Bob's device gets the key from Ann's and builds the circle from its messages.
            Assert.Equal("Family; topics General; members 2", bob.Call(nameof(WaitFor), "Family; topics General; members 2", "20"));
            Assert.Equal("Family; topics General; members 2", ann.Call(nameof(WaitFor), "Family; topics General; members 2", "20"));
            string key = ann.Call(nameof(Key)), held = ann.Call(nameof(ServerCopy));
            Assert.Equal(key, bob.Call(nameof(Key)));
            // The server's copy of the messages holds the key grant but neither the topic name nor
            // the key as text.
            Assert.Contains("KeyGrant", held);
            Assert.DoesNotContain("General", held);
            Assert.DoesNotContain(key, held);
        }

        [Fact]
        public void ARevokedDeviceAppliesNoLaterChange()
        {
            var phone = NewDevice();
            var tablet = NewDevice();
            phone.Call(nameof(Create), "Family", "PRV1", "");
            // Joined as the phone's own device, so the circle still counts one member.
            Joined(phone, tablet, true, "Family; topics General; members 1");

            Assert.Equal("ok", phone.Call(nameof(Revoke), tablet.DeviceID));
            Assert.Equal("ok", phone.Call(nameof(Rename), "Renamed"));
            // The tablet is given only 2 s and is expected to keep the old name, so no change made
            // after the revoke reaches it in that time.
            Assert.Equal("Family; topics General; members 1", tablet.Call(nameof(WaitFor), "Renamed; topics General; members 1", "2"));
        }

        [Fact]
        public void ADeviceThatWasOffGetsTheChangesMadeMeanwhileWhenItStarts()
        {
            var ann = NewDevice();
            var bob = NewDevice();
            ann.Call(nameof(Create), "Family", "PRV1", "");
            Joined(ann, bob, false, "Family; topics General; members 2");
            // The second device is stopped, and the next changes are made while it is off.
            bob.Call(nameof(Stop));

            Assert.Equal("ok", ann.Call(nameof(Rename), "Family and friends"));
            Assert.Equal("ok", ann.Call(nameof(CreateTopic), "Plans"));
            // A new engine on the stopped device's folder starts from its saved state, as a phone
            // would after restarting.
            var bobAgain = NewDevice(bob.Folder);
            Assert.Equal("Family and friends; topics General,Plans; members 2", bobAgain.Call(nameof(WaitFor), "Family and friends; topics General,Plans; members 2", "20"));
            Assert.NotEqual("0", bobAgain.Call(nameof(SettingsUpdates)));
        }

        Device NewDevice(string folder = null)
        {
            var device = new Device(m_server.Urls.First(), folder);
            m_devices.Add(device);
            return device;
        }

        (string Invite, string Auth) InviteCodes(Device from, string email, bool ownDevice)
        {
            Assert.Equal("ok", from.Call(nameof(DeviceSteps.Invite), email, ownDevice ? "yes" : "no"));
            // The codes are taken from the last mail the server sent to this address.
            string mail = m_server.Services.GetRequiredService<CircleStore>().GetSent().Last(m => m.To == email).Text;
            return (Regex.Match(mail, "Invite code: (\\S+)").Groups[1].Value, Regex.Match(mail, "Auth code: (\\S+)").Groups[1].Value);
        }

        void Joined(Device member, Device joiner, bool ownDevice, string circle)
        {
            var (invite, auth) = InviteCodes(member, "someone@example.org", ownDevice);
            joiner.Call(nameof(Join), invite, auth);
            Assert.Equal(circle, joiner.Call(nameof(WaitFor), circle, "20"));
        }
    }

    /// <summary>
    /// A device: the engine in a load context of its own, with its own folder, so that its
    /// statics are its own as on a phone of its own. Call runs one of DeviceSteps' methods there.
    /// </summary>
    sealed class Device
    {
        /// <summary>
        /// DeviceSteps as loaded in this device's context; its statics belong to this device only.
        /// </summary>
        readonly Type m_steps;

        public Device(string server, string folder)
        {
            // With no folder given, a new temporary one is made; passing an existing folder
            // restarts a device on its saved data.
            Folder = folder ?? Directory.CreateTempSubdirectory("circle-device-").FullName;
            m_steps = new DeviceContext().LoadFromAssemblyPath(typeof(Device).Assembly.Location).GetType(typeof(DeviceSteps).FullName);
            // Start has to run before any other step, because it sets the folder and the server
            // for the engine.
            DeviceID = Call(nameof(Start), Folder, server);
        }

        public string Folder { get; }
        public string DeviceID { get; }

        public string Call(string step, params string[] args)
        {
            try
            {
                // Looks the step up by name as a public static method and passes the string array
                // as its arguments.
                return (string)m_steps.GetMethod(step).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the step's own exception with its original stack, so a failure shows
                // the real cause rather than the reflection wrapper.
                ExceptionDispatchInfo.Throw(e.InnerException);
                // Never reached, since Throw always throws; it lets the catch block end without a
                // return.
                throw;
            }
        }

        class DeviceContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                // Any assembly found beside the tests is loaded again into this context; returning
                // null leaves the rest, such as framework assemblies, to the default context.
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }

    /// <summary>What the tests do on a device, run in the device's load context; strings in and out.</summary>
    static partial class DeviceSteps
    {
        /// <summary>
        /// Counts SettingsUpdated events from all circles on this device, and is kept per device
        /// because each context has its own copy.
        /// </summary>
        static int s_settingsUpdates;

        /// <summary>
        /// Steps that use Host assume the device holds exactly one circle; Single throws otherwise.
        /// </summary>
        static PrivAppHost Host => ClientShared.Instance.FendaDors.Values.Single();

        /// <summary>Starts the engine as MainActivity does; returns the device's id.</summary>
        public static string Start(string folder, string server)
        {
            // The folder and server address are set before settings load and the engine starts.
            PrivAppConfig.BaseFolder = folder;
            CloudServer.Address = server;
            ClientShared.Instance.PlatformSpecificHandler = new EngineStartupTests.TestPlatform();
            // Hooks each circle to the counter as its host appears; Interlocked keeps the count
            // exact if events come from several threads.
            ClientShared.Instance.OnNewPrivApp += (s, e) => ((NewPrivAppFoundEventArgs)e).Host.SettingsUpdated += (s2, e2) => Interlocked.Increment(ref s_settingsUpdates);
            PrivAppConfig.LoadSettings();
            ClientShared.Bootstrap();
            ClientShared.Instance.StartUp(typeof(AzureFileTransferAndTopicSub), typeof(AzureFileTransferAndTopicSub), new CircleSupportIProxy(new CircleSupport()),
                typeof(EngineStartupTests.XorProtect), typeof(EngineStartupTests.NoCloud));
            return PrivAppConfig.DeviceProfileID;
        }

        public static string Create(string name, string code, string token)
        {
            PrivAppHost host = null;
            // On success, host is filled in through the ref argument and its AppID is returned;
            // otherwise the refusal text is returned.
            var result = PrivAppHost.CreateNewCircle(name, "", PrivAppConfig.DeviceProfileID, code, token, ref host);
            return result.Result ? host.AppID : Outcome(result);
        }

        public static string Join(string inviteCode, string authCode)
        {
            PrivAppHost host = null;
            var result = PrivAppHost.JoinCircle(inviteCode, authCode, "", ref host);
            return result.Result ? host.AppID : Outcome(result);
        }

        public static string Invite(string email, string ownDevice)
        {
            var invite = new dtoInvite { CircleID = Host.AppID, InviteeName = "You", EmailAddress = email, SendEmail = true };
            // A master profile id marks the invitee as another device of the current user, while
            // null invites someone else.
            invite.MasterID = ownDevice == "yes" ? Host.PeerCache.CurrentUserMasterProfileID : null;
            return Outcome(Host.SendInvite(invite));
        }

        public static string Revoke(string deviceID) => Outcome(Host.RevokeDevice(deviceID));
        public static string Rename(string name) => Outcome(Host.UpdateCircleSettings(name, ""));
        public static string CreateTopic(string name) => Outcome(Host.CreateTopic(name));
        public static string Kept() => $"hosts {ClientShared.Instance.FendaDors.Count}, infos {PrivAppConfig.Settings.ClientCircleInfos.Count}";
        /// <summary>How many times the device's circles raised SettingsUpdated, once they did or after 5 s.</summary>
        public static string SettingsUpdates()
        {
            // Polls for up to 5000 ms for a first event, then returns whatever the count is.
            SpinWait.SpinUntil(() => s_settingsUpdates > 0, 5000);
            return s_settingsUpdates.ToString();
        }
        public static string Key() => Convert.ToBase64String(Host.CircleKey);

        public static string Stop()
        {
            // Only asks the engine to stop; Stopped later waits for the loops to end.
            ClientShared.Instance.StopSync();
            return "";
        }

        /// <summary>Stops the device's sync and waits until its loops have ended.</summary>
        public static string Stopped()
        {
            // Waits for every host's StopSync task, but for at most WAIT_MS, so a stuck loop
            // cannot hang teardown.
            Task.WaitAll(ClientShared.Instance.FendaDors.Values.Select(h => h.StopSync()).ToArray(), WAIT_MS);
            return "";
        }

        /// <summary>The circle's messages as the server holds them.</summary>
        public static string ServerCopy()
        {
            // Message bodies are read as UTF-8 text, one per line.
            return string.Join("\n", ClientShared.Instance.TopicSubscription.Receive(Host.Data.Access, 0, 0).Select(m => Encoding.UTF8.GetString(m.Body)));
        }

        /// <summary>Waits up to the seconds given until the circle is as described; returns how it is.</summary>
        public static string WaitFor(string circle, string seconds)
        {
            // Seconds arrive as text, like every step argument, and are parsed here.
            var end = DateTime.UtcNow.AddSeconds(int.Parse(seconds));
            while (Describe() != circle && DateTime.UtcNow < end)
            {
                Thread.Sleep(50);
            }
            // Returns the state reached, so a caller's assertion shows the actual circle when the
            // wait runs out.
            return Describe();
        }

        static string Describe()
        {
            var topics = Host.GetMergedTopics().Select(t => t.PrivateSettings.Name);
            // Gives the display name, the comma-joined topic names and the count of active
            // members, for example "Family; topics General,Plans; members 2".
            return $"{Host.Settings.DisplayName}; topics {string.Join(",", topics)}; members {Host.GetActiveCircleMembersMasterProfileIDs().Count}";
        }

        /// <summary>
        /// Gives "ok", or the server's message prefixed with "refused: ".
        /// </summary>
        static string Outcome(dtoResult result) => result.Result ? "ok" : "refused: " + result.MessageText;
    }
}
