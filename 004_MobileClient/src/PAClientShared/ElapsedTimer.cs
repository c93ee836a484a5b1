using System.Diagnostics;

namespace PAClientShared
{
    /// <summary>
    /// Counts from its creation; ElapsedMs logs and returns the milliseconds so far.
    /// </summary>
    public class ElapsedTimer
    {
        static readonly IPALog log = Logging.GetClassLogger("ElapsedTimer");

        readonly string m_name;
        readonly Stopwatch m_watch = Stopwatch.StartNew();

        public ElapsedTimer(string name)
        {
            m_name = name;
        }

        public long ElapsedMs(string label)
        {
            long ms = m_watch.ElapsedMilliseconds;
            log.DebugFormat("{0} {1}: {2} ms", m_name, label, ms);
            return ms;
        }
    }
}
