/*
 * Write drops entries below Level, then stamps each line with the time and level. Under the lock
 * it appends the line with a tick count and trims the oldest lines to the byte limit. It then
 * hands the line to Output and LineWritten outside the lock. GetMoreRecentEntries reads the same
 * list back from the newest end.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PAClientShared
{
    /// <summary>
    /// The app logger: keeps its recent entries in memory (about the last 256 KB) and writes each
    /// one to Output. A platform logger derives from it and overrides Output.
    /// </summary>
    public class RecentEntriesLog : IPALog
    {
        const int KEEP_BYTES = 256 * 1024;

        readonly object m_lock = new object();
        readonly LinkedList<KeyValuePair<long, string>> m_entries = new LinkedList<KeyValuePair<long, string>>();
        /// <summary>
        /// Running total of the UTF-8 bytes of all kept lines, plus one per line for its newline.
        /// </summary>
        int m_keptBytes;

        public PaLogLevel Level { get; private set; } = PaLogLevel.Info;

        /// <summary>Raised with each line written (the UDP sender listens).</summary>
        public event Action<string> LineWritten;

        public void SetLevel(PaLogLevel level)
        {
            Level = level;
        }

        public void Debug(string message) { Write(PaLogLevel.Debug, message); }
        public void DebugFormat(string format, params object[] args) { Write(PaLogLevel.Debug, Format(format, args)); }
        public void Info(string message) { Write(PaLogLevel.Info, message); }
        public void InfoFormat(string format, params object[] args) { Write(PaLogLevel.Info, Format(format, args)); }
        public void WarnFormat(string format, params object[] args) { Write(PaLogLevel.Warn, Format(format, args)); }
        public void Error(string message) { Write(PaLogLevel.Error, message); }

        static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        void Write(PaLogLevel level, string message)
        {
            if (level < Level)
                return;

            // A line reads like "14:03:07.125 WARN disk low".
            string line = string.Format("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, level.ToString().ToUpperInvariant(), message);
            int bytes = Encoding.UTF8.GetByteCount(line) + 1;
            lock (m_lock)
            {
                m_entries.AddLast(new KeyValuePair<long, string>(Environment.TickCount64, line));
                m_keptBytes += bytes;
                // At least the newest line stays, even when that line alone is over 256 KB.
                while (m_keptBytes > KEEP_BYTES && m_entries.Count > 1)
                {
                    m_keptBytes -= Encoding.UTF8.GetByteCount(m_entries.First.Value.Value) + 1;
                    m_entries.RemoveFirst();
                }
            }
            // Called outside the lock, so slow output or listeners never hold up other threads'
            // writes.
            Output(level, line);
            LineWritten?.Invoke(line);
        }

        protected virtual void Output(PaLogLevel level, string line)
        {
            System.Diagnostics.Trace.WriteLine(line);
        }

        public string GetMoreRecentEntries(int maxBytes, int withinMs)
        {
            // Entries stamped at or after this tick count fall within the window; TickCount64
            // counts milliseconds since the system started.
            long since = Environment.TickCount64 - withinMs;
            var picked = new List<string>();
            int bytes = 0;
            lock (m_lock)
            {
                for (var node = m_entries.Last; node != null && node.Value.Key >= since; node = node.Previous)
                {
                    bytes += Encoding.UTF8.GetByteCount(node.Value.Value) + 1;
                    // The walk stops at the first line that would pass maxBytes. With maxBytes 100
                    // and three newest lines of 39 bytes, the running totals with newlines are 40,
                    // 80 and 120, so two lines are returned.
                    if (bytes > maxBytes)
                        break;
                    picked.Add(node.Value.Value);
                }
            }
            // Lines are picked newest first, so the list is reversed to read oldest first.
            picked.Reverse();
            return string.Join("\n", picked);
        }
    }
}
