using System;
using System.Threading;

namespace PAClientShared
{
    /// <summary>
    /// Turns a burst of requests into one ActionRequested: it fires the short delay after the
    /// latest request, and never later than the long delay after the first request it holds.
    /// The event is raised on a timer thread.
    /// </summary>
    public class ActionThrottler
    {
        static readonly IPALog log = Logging.GetClassLogger("ActionThrottler");

        readonly int m_shortDelayMs;
        readonly int m_longDelayMs;
        readonly string m_name;
        readonly object m_lock = new object();
        readonly Timer m_timer;
        bool m_pending;
        long m_firstRequest;
        long m_due;

        public event EventHandler ActionRequested;

        public ActionThrottler(int shortDelayMs, int longDelayMs, string name)
        {
            m_shortDelayMs = shortDelayMs;
            m_longDelayMs = longDelayMs;
            m_name = name;
            m_timer = new Timer(OnTimer);
        }

        public void RequestAction()
        {
            lock (m_lock)
            {
                long now = Environment.TickCount64;
                if (!m_pending)
                {
                    m_pending = true;
                    m_firstRequest = now;
                }
                m_due = Math.Min(now + m_shortDelayMs, m_firstRequest + m_longDelayMs);
                m_timer.Change(Math.Max(0, m_due - now), Timeout.Infinite);
            }
        }

        void OnTimer(object state)
        {
            lock (m_lock)
            {
                long now = Environment.TickCount64;
                if (!m_pending)
                    return;
                // A request made while this callback was queued moved the due time on.
                if (now < m_due)
                {
                    m_timer.Change(m_due - now, Timeout.Infinite);
                    return;
                }
                m_pending = false;
                log.DebugFormat("{0} fires {1} ms after the first request", m_name, now - m_firstRequest);
            }
            ActionRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
