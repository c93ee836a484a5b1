/*
 * Tests the engine's logger, its ActionThrottler and its e-mail check. Each logger test installs a
 * new RecentEntriesLog in the static Logging.AppLogger and reads entries back with
 * GetMoreRecentEntries, which takes a byte limit and a time window in milliseconds. The throttler
 * tests count how often ActionRequested fires while requests arrive either in a short burst or in
 * a steady stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using PAClientShared;
using Xunit;

// The app logger is one static; tests that log must not run beside each other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Circles.Tests
{
    public class EngineUtilityTests
    {
        [Fact]
        public void RecentEntriesAreThoseInsideTheWindowAndTheByteLimit()
        {
            Logging.AppLogger = new RecentEntriesLog();
            IPALog log = Logging.GetClassLogger();
            log.InfoFormat("first {0}", 1);
            // The 600 ms gap lets a 300 ms window keep "second" and drop "first".
            Thread.Sleep(600);
            log.Info("second");

            string all = log.GetMoreRecentEntries(5120, 60000);
            Assert.Contains("EngineUtilityTests: first 1", all);
            Assert.True(all.IndexOf("first 1") < all.IndexOf("second"));

            string recent = log.GetMoreRecentEntries(5120, 300);
            Assert.Contains("second", recent);
            Assert.DoesNotContain("first", recent);

            // The limit is the length of the second entry line plus one for its newline, so only
            // the newest entry fits and "first" is left out.
            string newest = log.GetMoreRecentEntries(all.Split('\n')[1].Length + 1, 60000);
            Assert.Contains("second", newest);
            Assert.DoesNotContain("first", newest);
        }

        [Fact]
        public void SetLevelFiltersWhatIsKept()
        {
            Logging.AppLogger = new RecentEntriesLog();
            IPALog log = Logging.GetClassLogger("Levels");
            log.SetLevel(PaLogLevel.Warn);
            log.Info("info hidden");
            log.DebugFormat("debug hidden");
            log.WarnFormat("warn {0}", "kept");
            log.Error("error kept");
            // At Warn, IsDebug reports false; setting Debug further down turns it true.
            Assert.False(Logging.IsDebug());

            string entries = log.GetMoreRecentEntries(5120, 60000);
            Assert.DoesNotContain("hidden", entries);
            Assert.Contains("warn kept", entries);
            Assert.Contains("error kept", entries);

            log.SetLevel(PaLogLevel.Debug);
            log.Debug("debug now kept");
            Assert.True(Logging.IsDebug());
            Assert.Contains("debug now kept", log.GetMoreRecentEntries(5120, 60000));
        }

        [Fact]
        public async Task ThrottlerTurnsABurstIntoOneAction()
        {
            // Ten requests 10 ms apart never leave a 100 ms quiet gap, so nothing fires until the
            // burst ends. The 700 ms wait covers that short delay but not the 2000 ms one, and
            // exactly one firing is expected.
            var throttler = new ActionThrottler(100, 2000, "burst");
            int fired = 0;
            throttler.ActionRequested += (s, e) => Interlocked.Increment(ref fired);
            for (int i = 0; i < 10; i++)
            {
                throttler.RequestAction();
                await Task.Delay(10);
            }
            await Task.Delay(700);
            Assert.Equal(1, fired);
        }

        [Fact]
        public async Task ThrottlerFiresByTheLongDelayUnderASteadyStream()
        {
            // Requests every 50 ms never leave the 200 ms quiet gap, so only the 600 ms longest
            // wait makes it fire. The first firing is expected between 550 and 1300 ms, with at
            // least two within 2.5 s.
            var throttler = new ActionThrottler(200, 600, "stream");
            var watch = Stopwatch.StartNew();
            var firedAt = new List<long>();
            throttler.ActionRequested += (s, e) => { lock (firedAt) firedAt.Add(watch.ElapsedMilliseconds); };
            while (watch.ElapsedMilliseconds < 2500)
            {
                throttler.RequestAction();
                await Task.Delay(50);
            }
            lock (firedAt)
            {
                Assert.True(firedAt.Count >= 2, "fired " + firedAt.Count + " times while requests kept coming");
                Assert.InRange(firedAt[0], 550, 1300);
            }
        }

        /// <summary>
        /// Null, empty, missing parts, a space, a doubled @ and an empty domain label must all be
        /// rejected.
        /// </summary>
        [Theory]
        [InlineData("alice@example.com", true)]
        [InlineData("first.last+tag@mail.example.org", true)]
        [InlineData("", false)]
        [InlineData(null, false)]
        [InlineData("alice", false)]
        [InlineData("alice@example", false)]
        [InlineData("@example.com", false)]
        [InlineData("alice smith@example.com", false)]
        [InlineData("alice@@example.com", false)]
        [InlineData("alice@example..com", false)]
        public void IsValidEmailAcceptsGoodAddressesOnly(string email, bool valid)
        {
            Assert.Equal(valid, UsefulFunctions.IsValidEmail(email));
        }
    }
}
