/*
 * Tests how the app starts on a phone, with each test driving a CirclesPhone against a server that
 * xUnit starts before the test and disposes after it. The first test starts a phone twice on one
 * data folder and checks, through the startup events in the phone's log, that the device keys are
 * made only on the first start. The second test checks that sleep and resume move the phone
 * between background and foreground, and that each return to the foreground registers the crash
 * manager again.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Circles.Tests
{
    /// <summary>The app started on the phone through MainActivity (K1, K2).</summary>
    public class PhoneStartTests : IAsyncLifetime
    {
        /// <summary>
        /// Set in InitializeAsync before each test runs and disposed in DisposeAsync, so every test
        /// gets a fresh server.
        /// </summary>
        WebApplication m_server;

        /// <summary>
        /// The first address the server listens on; each phone is pointed at it.
        /// </summary>
        string Url => m_server.Urls.First();

        public async Task InitializeAsync() => m_server = await CirclesPhone.StartServerAsync();

        public async Task DisposeAsync() => await m_server.DisposeAsync();

        [Fact]
        public void K1_AFirstStartShowsEachStepMakesTheKeysOnceAndWelcomesWithNoCircle()
        {
            var phone = new CirclesPhone(Url);
            var screen = phone.WaitFor("== WelcomeJoinOrCreate");
            Assert.Contains("[Join", screen);
            Assert.Contains("[Create", screen);
            // A fresh data folder goes through key creation once, so the six events come in this
            // exact order.
            Assert.Equal(new[] { "Started", "DeviceKeysCreating", "DeviceKeysCreated", "DiscoveringCircles", "Done", "Loaded" }, Steps(phone.Log));
            var device = File.ReadAllText(Path.Combine(phone.DataFolder, "device.json"));
            phone.Do("quit");

            // Passing the same data folder makes this a second start of the same install.
            var again = new CirclesPhone(Url, phone.DataFolder);
            again.WaitFor("== WelcomeJoinOrCreate");
            // The log still holds the first start's six events, so Skip(6) leaves only the second
            // start, which has no key steps.
            Assert.Equal(new[] { "Started", "DiscoveringCircles", "Done", "Loaded" }, Steps(again.Log).Skip(6));
            // device.json is byte-for-byte the same, which shows the keys were kept and not made
            // again.
            Assert.Equal(device, File.ReadAllText(Path.Combine(phone.DataFolder, "device.json")));
            again.Do("quit");
        }

        [Fact]
        public void K2_SleepAndResumeStopAndStartTheActivity()
        {
            var phone = new CirclesPhone(Url);
            phone.WaitFor("== WelcomeJoinOrCreate");
            Assert.Equal("FOREGROUND", phone.State);
            // Counts one registration for the first time the activity comes to the foreground.
            Assert.Equal(1, Registrations(phone.Log));

            phone.Do("sleep");
            Assert.Equal("BACKGROUND", phone.State);
            phone.Do("resume");
            Assert.Equal("FOREGROUND", phone.State);
            // Resume brings the activity back, so a second registration line appears.
            Assert.Equal(2, Registrations(phone.Log));
            phone.Do("quit");
        }

        /// <summary>The startup steps App heard of, in order.</summary>
        static string[] Steps(string log) => Regex.Matches(log, @"Startup Event: (\w+)").Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// Multiline lets ^ match at the start of every log line, not only at the start of the
        /// whole log.
        /// </summary>
        static int Registrations(string log) => Regex.Matches(log, "^I/HockeyApp: crash manager registered", RegexOptions.Multiline).Count;
    }
}
