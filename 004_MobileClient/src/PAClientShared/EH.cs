using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PAClientShared
{
    /// <summary>
    /// Standard exception and event logging, and the names of the calling methods for log lines.
    /// Frame numbers count from the method called: 1 is its caller.
    /// </summary>
    public static class EH
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StdLogException(IPALog log, Exception ex, params string[] info)
        {
            StdLog("Exception", log, 0, ex, true, 2, info);
        }

        /// <summary>
        /// Logs message (as an error, or a warning) with the event id, the method callerFrame
        /// frames up (the caller when null), the info strings and the exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StdLog(string message, IPALog log, int eventId, Exception ex, bool isError, int? callerFrame, params string[] info)
        {
            string text = string.Format("[{0}] {1}: {2}", eventId, MethodNameAt(callerFrame ?? 1, true), message);
            if (info != null && info.Length > 0)
                text += " " + string.Join(" ", info);
            if (ex != null)
                text += string.Format(" {0}: {1}\n{2}", ex.GetType().FullName, ex.Message, ex.StackTrace);

            if (isError)
                log.Error(text);
            else
                log.WarnFormat("{0}", text);
        }

        /// <summary>
        /// The name given, or else the calling method's name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MethodName(string name = "")
        {
            return string.IsNullOrEmpty(name) ? MethodNameAt(1, false) : name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallingMethodName(int frame = 2)
        {
            return MethodNameAt(frame, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallingMethodTypeName(int frame = 2)
        {
            return TypeNameAt(frame);
        }

        // frame counts from the method that calls these two.
        internal static string TypeNameAt(int frame)
        {
            MethodBase method = new StackFrame(frame + 1).GetMethod();
            return method == null ? string.Empty : OwnType(method.DeclaringType).Name;
        }

        internal static string MethodNameAt(int frame, bool withType)
        {
            MethodBase method = new StackFrame(frame + 1).GetMethod();
            if (method == null)
                return string.Empty;

            // Lambdas and async methods run in compiler-made types named "<Method>...".
            string name = method.Name;
            Type type = method.DeclaringType;
            if (type != null && type.Name.StartsWith("<", StringComparison.Ordinal) && type.Name.IndexOf('>') > 1)
                name = type.Name.Substring(1, type.Name.IndexOf('>') - 1);
            else if (name.StartsWith("<", StringComparison.Ordinal) && name.IndexOf('>') > 1)
                name = name.Substring(1, name.IndexOf('>') - 1);

            return withType && type != null ? OwnType(type).Name + "." + name : name;
        }

        static Type OwnType(Type type)
        {
            while (type.DeclaringType != null && type.Name.StartsWith("<", StringComparison.Ordinal))
                type = type.DeclaringType;
            return type;
        }
    }
}
