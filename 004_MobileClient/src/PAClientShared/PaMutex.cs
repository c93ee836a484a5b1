using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PAClientShared
{
    /// <summary>
    /// using (new PaMutex(name, waitMs, throwOnTimeout)) holds the app-wide lock of that name for
    /// the block; the thread that holds it may take it again. When the lock is not had in waitMs
    /// it throws TimeoutException, or, with throwOnTimeout false, logs a warning and runs the
    /// block without it.
    /// </summary>
    public sealed class PaMutex : IDisposable
    {
        static readonly IPALog log = Logging.GetClassLogger("PaMutex");
        static readonly ConcurrentDictionary<string, object> s_locks = new ConcurrentDictionary<string, object>();

        readonly object m_held;

        public PaMutex(string name, int waitMs, bool throwOnTimeout)
        {
            var lockObject = s_locks.GetOrAdd(name, _ => new object());
            if (Monitor.TryEnter(lockObject, waitMs))
            {
                m_held = lockObject;
                return;
            }
            if (throwOnTimeout)
                throw new TimeoutException("PaMutex " + name + " not had in " + waitMs + " ms");
            log.WarnFormat("{0} not had in {1} ms, going on without it", name, waitMs);
        }

        public void Dispose()
        {
            if (m_held != null)
                Monitor.Exit(m_held);
        }
    }
}
