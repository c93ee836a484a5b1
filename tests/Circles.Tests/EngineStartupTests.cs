/*
 * Checks the client engine's startup and its settings file against a temporary data folder. Each
 * test instance gets its own folder, which the constructor sets as PrivAppConfig.BaseFolder and
 * Dispose deletes. Start drives the engine the same way each time and records the StartupEvents
 * raised. It uses a TestPlatform that counts the RSA key pairs made and an XorProtect for data
 * protection. The tests compare the event sequences of a first and a second start, check where the
 * keys end up, and check that a circle folder written beforehand is found and loaded into a host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using AzureCommsCommon;
using AzureCommsDroid.net.azurewebsites.sollaza;
using MessagesPCL;
using PAClientShared;
using Xunit;

namespace Circles.Tests
{
    public class EngineStartupTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh, unique folder and
        /// no settings or keys leak between tests.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "circles-" + Guid.NewGuid().ToString("N"));
        readonly TestPlatform m_platform = new TestPlatform();

        public EngineStartupTests()
        {
            PrivAppConfig.BaseFolder = m_folder;
        }

        public void Dispose()
        {
            // The recursive delete removes everything the engine wrote, including the circles
            // folder and device.json.
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void SettingsSavedAndLoadedAgainKeepTheirValues()
        {
            // Values are saved through FendaDorConfig and read back through PrivAppConfig; NotSame
            // proves the second load built a new object from disk rather than handing back the
            // saved one.
            FendaDorConfig.LoadSettings();
            var saved = FendaDorConfig.Settings;
            saved.ClientCircleInfos.Add(new ClientCircleInfo { AppID = "c1", CustomerID = "CUST1" });
            saved.LastSelectedCircle = "c1";
            saved.LastSelectedTopic["c1"] = "t2";
            saved.CodesAndTokens.Add(new StringPair { String1 = "CUST1", String2 = "TOKEN1" });
            saved.ShowDismissedNotifications = true;
            saved.PaConfiguredLogLevel = PaLogLevel.Warn;
            saved.Save();

            PrivAppConfig.LoadSettings();
            var loaded = PrivAppConfig.Settings;
            Assert.NotSame(saved, loaded);
            // The lookup matches " C1 " to "c1", so it ignores surrounding spaces and letter case;
            // an unknown ID gives null.
            Assert.Equal("CUST1", PrivAppConfig.GetCircleConfigFromAppID(" C1 ").CustomerID);
            Assert.Null(PrivAppConfig.GetCircleConfigFromAppID("c2"));
            Assert.Equal("c1", loaded.LastSelectedCircle);
            Assert.Equal("t2", loaded.LastSelectedTopic["c1"]);
            Assert.Equal("TOKEN1", loaded.CodesAndTokens[0].String2);
            Assert.True(loaded.ShowDismissedNotifications);
            Assert.Equal(PaLogLevel.Warn, loaded.PaConfiguredLogLevel);
        }

        [Fact]
        public void AStartRaisesTheStepsInOrderMakesTheKeysAndRaisesEachCircle()
        {
            string circleFolder = Path.Combine(m_folder, "circles", "c1");
            Directory.CreateDirectory(circleFolder);
            // This circle folder is written before the start so that discovery finds exactly one
            // circle, with one topic, one profile and one active member.
            File.WriteAllText(Path.Combine(circleFolder, "circle.json"),
                "{ 'Settings': { 'ID': 'c1', 'DisplayName': 'Family' }," +
                "  'Topics': [ { 'PublicSettings': { 'ID': 't1' }, 'PrivateSettings': { 'Name': 'General' } } ]," +
                "  'PeerCache': { 'CurrentUserMasterProfileID': 'm1', 'Profiles': [ { 'MasterProfileID': 'm1', 'MasterProfileDisplayName': 'Ann' } ] }," +
                "  'ActiveMembers': [ 'm1' ] }");
            var found = new List<NewPrivAppFoundEventArgs>();
            EventHandler onNew = (s, e) => found.Add((NewPrivAppFoundEventArgs)e);
            ClientShared.Instance.OnNewPrivApp += onNew;
            try
            {
                // On a first start the two key steps come between Started and DiscoveringCircles.
                Assert.Equal(new[] { StartupEvents.Started, StartupEvents.DeviceKeysCreating, StartupEvents.DeviceKeysCreated,
                    StartupEvents.DiscoveringCircles, StartupEvents.Done, StartupEvents.Loaded }, Start());
            }
            finally
            {
                ClientShared.Instance.OnNewPrivApp -= onNew;
            }

            // Exactly one key pair was made. The private key holds the <D> element of the RSA XML
            // form, and device.json must not contain it.
            Assert.Equal(1, m_platform.KeysMade);
            Assert.Contains("<Modulus>", ClientShared.Instance.DevicePublicKey);
            Assert.Contains("<D>", ClientShared.Instance.DevicePrivateKey);
            Assert.DoesNotContain("<D>", File.ReadAllText(Path.Combine(m_folder, "device.json")));
            Assert.False(string.IsNullOrEmpty(FendaDorConfig.DeviceProfileID));

            // The host passed with OnNewPrivApp is the same object held in both FendaDors and
            // PrivApps, and it carries the settings, topic, profile and members from circle.json.
            var host = Assert.Single(found).Host;
            Assert.Same(host, ClientShared.Instance.FendaDors["c1"]);
            Assert.Same(host, ClientShared.Instance.PrivApps["c1"]);
            Assert.Equal("Family", host.GetSettings().DisplayName);
            Assert.Equal("General", host.GetMergedTopicByID("t1").PrivateSettings.Name);
            Assert.Equal("Ann", host.PeerCache.GetMasterProfileCurrentUser().MasterProfileDisplayName);
            Assert.Equal(new[] { "m1" }, host.GetActiveCircleMembersMasterProfileIDs());
        }

        [Fact]
        public void ASecondStartKeepsTheKeysAndMakesNoNewOnes()
        {
            Start();
            string publicKey = ClientShared.Instance.DevicePublicKey, privateKey = ClientShared.Instance.DevicePrivateKey;
            string deviceID = PrivAppConfig.DeviceProfileID;

            // With the keys already saved, the second start skips both key steps and leaves the
            // keys and the device profile ID unchanged.
            Assert.Equal(new[] { StartupEvents.Started, StartupEvents.DiscoveringCircles, StartupEvents.Done, StartupEvents.Loaded }, Start());
            Assert.Equal(1, m_platform.KeysMade);
            Assert.Equal(publicKey, ClientShared.Instance.DevicePublicKey);
            Assert.Equal(privateKey, ClientShared.Instance.DevicePrivateKey);
            Assert.Equal(deviceID, PrivAppConfig.DeviceProfileID);
        }

        /// <summary>Starts the engine the way MainActivity does; returns the startup steps raised.</summary>
        List<StartupEvents> Start()
        {
            var steps = new List<StartupEvents>();
            EventHandler onStep = (s, e) => steps.Add(((StartupEventArgs)e).Status);
            // The static handler is removed in finally, so later starts don't add their steps to
            // this list.
            ClientShared.OnStartupEvent += onStep;
            try
            {
                // The platform handler is set before StartUp, because key creation during startup
                // goes through it and is counted there.
                ClientShared.Instance.PlatformSpecificHandler = m_platform;
                FendaDorConfig.LoadSettings();
                ClientShared.Bootstrap();
                ClientShared.Instance.StartUp(typeof(AzureFileTransferAndTopicSub), typeof(AzureFileTransferAndTopicSub), new CircleSupportIProxy(new CircleSupport()), typeof(XorProtect), typeof(NoCloud));
                ClientShared.Instance.UdpSenderSingleton.ProcessSetting();
            }
            finally
            {
                ClientShared.OnStartupEvent -= onStep;
            }
            return steps;
        }

        /// <summary>
        /// Passed as the last type to StartUp; it declares no members of its own.
        /// </summary>
        internal class NoCloud : IDeviceSpecific
        {
        }

        internal class XorProtect : IProtectData
        {
            /// <summary>
            /// XORs a copy with one fixed byte, so the caller's array is untouched. Applying it
            /// twice gives the input back, which is why Unprotect reuses Protect. For example, 0x00
            /// becomes 0x5A and 0x5A becomes 0x00 again.
            /// </summary>
            public byte[] Protect(byte[] data) { var r = (byte[])data.Clone(); for (int i = 0; i < r.Length; i++) r[i] ^= 0x5A; return r; }
            public byte[] Unprotect(byte[] data) { return Protect(data); }
        }

        /// <summary>The platform handler; only its key making does anything.</summary>
        internal class TestPlatform : IPlatformSpecific
        {
            /// <summary>
            /// Counted per instance, so the second-start test can show that no new pair was made.
            /// </summary>
            public int KeysMade;

            public bool GenerateRSAKeys(out string privateKey, out string publicKey)
            {
                KeysMade++;
                // ToXmlString(true) includes private parameters such as <D>, while
                // ToXmlString(false) holds only <Modulus> and <Exponent>.
                using (var rsa = RSA.Create(2048))
                {
                    privateKey = rsa.ToXmlString(true);
                    publicKey = rsa.ToXmlString(false);
                }
                return true;
            }

            /// <summary>
            /// The remaining members return empty or fixed values and do nothing.
            /// </summary>
            public string GetFilePathForThumbnail(byte[] thumbnail, bool relativePath) => "";
            public string ViewingFolder => "";
            public PlatformCapability GetPlatformCapabilities() => PlatformCapability.NONE;
            public string GetMD5ImagePath(string mpfID, FendaDorHost host) => "";
            public string EnhanceMarkup(string markup) => markup;
            public void MsgAffectedByAddUpdate(string msgId) { }
            public void HideToast(string msgID) { }
            public void ShowToastNotification(PaQueryResultEntry entry) { }
            public bool HasExternalFileAccess() => false;
            public void AskForExternalFileAccess() { }
            public bool OpenExternalFileWithViewer(string filePath, out string errorMsg) { errorMsg = ""; return false; }
            public string GetThumbnailPlatformPathForImageFile(string imageFileName, bool relativePath) => "";
            public void EnsureImageThumbnailExists(string imageFileNameOnly) { }
            public void InitPlatformSpecificHandler(object activity) { }
            public int GetBuildNumber() => 0;
            public void CopyToClipboard(string text) { }
            public string GetAvatarPathForMasterProfile(MasterProfileSettings mpf) => "";
            public string GetDeviceIdentifierOfSomeSort() => "test";
            public void SetCurrentState(ApplicationState s) { }
            public ApplicationState CurrentState() => ApplicationState.FOREGROUND;
            public List<string> FilesToDelete() => new List<string>();
            public DevicePlatform GetPlatform() => DevicePlatform.Android;
        }
    }
}
