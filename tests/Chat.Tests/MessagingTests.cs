/*
 * Unit tests of client messaging helpers that need no server: the puzzle solver and its verifier,
 * AsyncEvent invocation, the byte-counting ProgressStream, and the push payload's photo and key
 * lists. Progress is collected through SyncProgress, which calls straight into a list, so every
 * report is there when the call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Chat.Puzzles;
using MobileClient.Messaging;
using Xunit;

namespace Chat.Tests
{
    public class MessagingTests
    {
        [Fact]
        public async Task PuzzleIsSolvedAndWrongSolutionRefused()
        {
            var puzzle = new Puzzle { Challenge = "abc", Difficulty = 8 };
            var reports = new List<double>();

            var solution = await new PuzzleSolver().FindSolutionAsync(puzzle, new SyncProgress<double>(reports.Add), CancellationToken.None);

            Assert.True(PuzzleSolver.Verify(puzzle, solution));
            // The test expects the last progress report to be 1 once a solution is found.
            Assert.Equal(1, reports[^1]);
            Assert.False(PuzzleSolver.Verify(puzzle, new Solution { Challenge = "abc", Nonce = solution.Nonce + 1 }));
            Assert.False(PuzzleSolver.Verify(puzzle, new Solution { Challenge = "other", Nonce = solution.Nonce }));
        }

        [Fact]
        public async Task AsyncEventAwaitsHandlersInOrderAndAllowsNone()
        {
            AsyncEvent<EventArgs> handlers = null;
            // Invoking a null AsyncEvent completes without error.
            await handlers.InvokeAsync(this, EventArgs.Empty);

            var order = new List<int>();
            handlers += async (s, e) => { await Task.Delay(20); order.Add(1); };
            handlers += (s, e) => { order.Add(2); return Task.CompletedTask; };
            await handlers.InvokeAsync(this, EventArgs.Empty);

            // The first handler is slower yet comes first, so the handlers are awaited one after
            // another rather than run together.
            Assert.Equal(new[] { 1, 2 }, order);
        }

        [Fact]
        public void ProgressStreamReportsBytesRead()
        {
            var reports = new List<long>();
            using (var stream = new ProgressStream(new MemoryStream(new byte[10]), new SyncProgress<long>(reports.Add)))
            {
                var buffer = new byte[4];
                while (stream.Read(buffer, 0, buffer.Length) > 0)
                {
                }

                Assert.Equal(10, stream.Length);
            }

            // Reports are running totals: 10 bytes read 4 at a time gives 4, 8 and 10, and the
            // final zero-byte read adds no report.
            Assert.Equal(new long[] { 4, 8, 10 }, reports);
        }

        [Fact]
        public void PushPayloadWithNoPhotosOrKeysReadsBackEmpty()
        {
            var data = new Messaging.AndroidNotificationPayloadData { EncryptedPhotos = new List<Messaging.ChatPhoto>(), Keys = new List<Messaging.KeyInfo>() };

            Assert.Empty(Messaging.AndroidNotificationPayloadData.DeserializePhotos(data.EncryptedPhotosValue));
            Assert.Empty(Messaging.AndroidNotificationPayloadData.DeserializeKeys(data.KeysValue));
        }

        /// <summary>
        /// Unlike Progress&lt;T&gt;, this calls the action at once on the reporting thread and
        /// posts nothing to a synchronization context.
        /// </summary>
        private class SyncProgress<T> : IProgress<T>
        {
            private readonly Action<T> _report;

            public SyncProgress(Action<T> report) => _report = report;

            public void Report(T value) => _report(value);
        }
    }
}
