// Stand-in for Mono.Android's bindings of java.lang, java.io and java.util that the Android apps call.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Empty here, where Mono.Android releases the Java object's handle.
        /// </summary>
        public void Dispose()
        {
        }

        protected virtual void JavaFinalize()
        {
        }
    }

    public abstract class Number : Object
    {
        public abstract long LongValue();

        public int IntValue() => (int)LongValue();
    }

    public sealed class Integer : Number
    {
        readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public override long LongValue() => value;
    }

    public sealed class Long : Number
    {
        readonly long value;

        public Long(long value)
        {
            this.value = value;
        }

        public override long LongValue() => value;
    }

    public sealed class Boolean : Object
    {
        readonly bool value;

        public Boolean(bool value)
        {
            this.value = value;
        }

        public bool BooleanValue() => value;
    }

    public class ClassLoader : Object
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>
        /// Lets everyone read the file (or only its owner).
        /// </summary>
        public bool SetReadable(bool readable)
        {
            if (OperatingSystem.IsWindows())
                return false;
            var others = System.IO.UnixFileMode.GroupRead | System.IO.UnixFileMode.OtherRead;
            var mode = System.IO.File.GetUnixFileMode(Path);
            // Java's one-argument setReadable changes only the owner's read permission; this one
            // grants or removes group and other read as well.
            System.IO.File.SetUnixFileMode(Path, readable ? mode | others | System.IO.UnixFileMode.UserRead : mode & ~others);
            return true;
        }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date(long milliseconds)
        {
            Time = milliseconds;
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public long Time { get; set; }
    }

    public class TimeZone : Java.Lang.Object
    {
        TimeZone(string id)
        {
            ID = id;
        }

        public static TimeZone Default => new TimeZone(TimeZoneInfo.Local.Id);

        public string ID { get; }
    }
}
