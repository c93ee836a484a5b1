/*
 * Passes every call through to an inner stream while counting the bytes read and written. After
 * each read or write that moved at least one byte, the running total is sent to the optional
 * progress sink. Seeking and setting Position leave the total unchanged. Disposing the wrapper
 * also disposes the inner stream.
 */
using System;
using System.IO;

namespace MobileClient.Messaging
{
    /// <summary>
    /// Wraps a stream and reports the total bytes read or written so far.
    /// </summary>
    public class ProgressStream : Stream
    {
        private readonly Stream _inner;
        private readonly IProgress<long> _progress;
        /// <summary>
        /// A single total for reads and writes together; it never goes back when the stream seeks.
        /// </summary>
        private long _total;

        public ProgressStream(Stream inner, IProgress<long> progress)
        {
            _inner = inner;
            _progress = progress;
        }

        public override bool CanRead => _inner.CanRead;

        public override bool CanSeek => _inner.CanSeek;

        public override bool CanWrite => _inner.CanWrite;

        public override long Length => _inner.Length;

        public override long Position
        {
            get => _inner.Position;
            set => _inner.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = _inner.Read(buffer, offset, count);
            // Counts the bytes actually read; a read of zero at the end is not reported.
            Report(read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            // Counts the bytes asked for, since the inner Write returns no count. Writes of 4096
            // and then 1000 bytes report 4096 and then 5096.
            Report(count);
        }

        public override void Flush() => _inner.Flush();

        public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);

        public override void SetLength(long value) => _inner.SetLength(value);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The wrapper owns the inner stream, so the inner stream cannot be used after the
                // wrapper is disposed.
                _inner.Dispose();
            }

            base.Dispose(disposing);
        }

        private void Report(int count)
        {
            if (count > 0)
            {
                _total += count;
                // Progress is optional; with null, the total is still kept.
                _progress?.Report(_total);
            }
        }
    }
}
