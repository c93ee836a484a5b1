using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PAClientShared
{
    /// <summary>
    /// using (MethodLoggerX.Log("")) logs the method's entry and, at the end of the block, its
    /// exit with the time it took (debug entries).
    /// </summary>
    public sealed class MethodLoggerX : IDisposable
    {
        static readonly IPALog log = Logging.GetClassLogger("MethodLoggerX");

        readonly string m_name;
        readonly Stopwatch m_watch = Stopwatch.StartNew();

        MethodLoggerX(string name)
        {
            m_name = name;
            log.DebugFormat("> {0}", m_name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable Log(string methodName)
        {
            return new MethodLoggerX(string.IsNullOrEmpty(methodName) ? EH.MethodNameAt(1, true) : methodName);
        }

        public void Dispose()
        {
            log.DebugFormat("< {0} {1} ms", m_name, m_watch.ElapsedMilliseconds);
        }
    }
}
