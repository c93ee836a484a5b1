using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;

namespace Circles.Tests
{
    /// <summary>
    /// The circles app on the phone stand-in, started through MainActivity on the Android stand-in,
    /// in a load context of its own (the Android stand-in, Forms and the engine keep statics: one set
    /// per phone).
    /// </summary>
    public sealed class CirclesPhone
    {
        readonly AssemblyLoadContext m_context = new PhoneLoadContext();
        readonly dynamic m_phone;

        public CirclesPhone(string server, string dataFolder = null, bool push = false)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("circles-phone").FullName;
            var phone = m_context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            m_phone = phone.GetType("Phone.CirclesPhone").GetMethod("Start").Invoke(null, new object[] { DataFolder, server, push });
        }

        public string DataFolder { get; }

        public string Screen => (string)m_phone.Screen();

        /// <summary>The device log (logcat) so far.</summary>
        public string Log => File.ReadAllText(Path.Combine(DataFolder, "logcat.txt"));

        /// <summary>The app's state as its platform handler has it: FOREGROUND or BACKGROUND.</summary>
        public string State
        {
            get
            {
                var shared = m_context.Assemblies.Single(a => a.GetName().Name == "PAClientShared").GetType("PAClientShared.ClientShared");
                dynamic engine = shared.GetProperty("Instance").GetValue(null);
                return engine.PlatformSpecificHandler.CurrentState().ToString();
            }
        }

        public string Do(string command) => (string)m_phone.Execute(command);

        /// <summary>Waits until the screen shows the text, and returns the screen.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            if (!(bool)m_phone.WaitFor(text, TimeSpan.FromSeconds(seconds)))
                throw new TimeoutException($"\"{text}\" not shown on\n{Screen}");
            return Screen;
        }

        /// <summary>The circle server stand-in on a free port of this machine.</summary>
        public static async Task<WebApplication> StartServerAsync() => await CircleServer.Program.StartAsync("--urls", "http://127.0.0.1:0");

        class PhoneLoadContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName assemblyName)
            {
                // SkiaSharp's native library calls back into the one managed copy that registered with it.
                if (assemblyName.Name == "SkiaSharp")
                    return null;
                var path = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
