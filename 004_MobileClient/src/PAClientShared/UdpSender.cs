using System;
using System.Net.Sockets;
using System.Text;

namespace PAClientShared
{
    /// <summary>
    /// Sends each line of the app log as one UDP datagram to Settings.UdpLogTarget ("host:port").
    /// With no target it sends nothing.
    /// </summary>
    public class UdpSender
    {
        readonly object m_lock = new object();
        UdpClient m_client;
        RecentEntriesLog m_source;

        /// <summary>Reads the setting again: starts, moves or stops the sending.</summary>
        public void ProcessSetting()
        {
            string target = PrivAppConfig.Settings?.UdpLogTarget;
            lock (m_lock)
            {
                if (m_source != null)
                    m_source.LineWritten -= Send;
                m_source = null;
                m_client?.Dispose();
                m_client = null;
                if (target.IsNullEmpty())
                    return;

                int colon = target.LastIndexOf(':');
                m_client = new UdpClient();
                m_client.Connect(target.Substring(0, colon), int.Parse(target.Substring(colon + 1)));
                m_source = Logging.AppLogger as RecentEntriesLog;
                if (m_source != null)
                    m_source.LineWritten += Send;
            }
        }

        void Send(string line)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line);
                lock (m_lock)
                {
                    m_client?.Send(bytes, bytes.Length);
                }
            }
            catch (SocketException)
            {
                // Nobody listening; a log line is not worth failing the caller for.
            }
        }
    }
}
