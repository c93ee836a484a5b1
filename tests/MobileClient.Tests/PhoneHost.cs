using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;

// Two phones and a server per test keep both cores busy: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MobileClient.Tests
{
    /// <summary>
    /// A phone stand-in running the chat app in a load context of its own, so that each phone has
    /// its own Forms, app and database statics, as two phones would.
    /// </summary>
    public sealed class PhoneHost
    {
        readonly dynamic _phone;

        public PhoneHost(string name, string server, string dataFolder = null)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("phone-" + name).FullName;
            var context = new PhoneLoadContext(name);
            var assembly = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            _phone = assembly.GetType("Phone.ChatPhone").GetMethod("Start").Invoke(null, new object[] { DataFolder, server });
        }

        public string DataFolder { get; }

        public string Screen => (string)_phone.Screen();

        public string Do(string command) => (string)_phone.Execute(command);

        /// <summary>
        /// Waits until the screen shows the text, and returns the screen.
        /// </summary>
        public string WaitFor(string text, int seconds = 30)
        {
            if (!(bool)_phone.WaitFor(text, TimeSpan.FromSeconds(seconds)))
                throw new TimeoutException($"\"{text}\" not shown on\n{Screen}");
            return Screen;
        }

        /// <summary>
        /// Registers the account from the accounts screen and waits for its conversations.
        /// </summary>
        public PhoneHost Register(string name)
        {
            WaitFor("#RegisterButton");
            Do("type UsernameEntry " + name);
            Do("tap Register");
            WaitFor("tabs: [Chat]");
            return this;
        }

        /// <summary>
        /// The chat server stand-in on a free port of this machine, with an easy puzzle.
        /// </summary>
        public static async Task<string> StartServerAsync() => (await StartServerWithStoreAsync()).Url;

        public static async Task<(string Url, ChatServer.ChatStore Store)> StartServerWithStoreAsync()
        {
            WebApplication server = await ChatServer.Program.StartAsync("--urls", "http://127.0.0.1:0", "--difficulty", "4");
            return (System.Linq.Enumerable.First(server.Urls), (ChatServer.ChatStore)server.Services.GetService(typeof(ChatServer.ChatStore)));
        }

        class PhoneLoadContext : AssemblyLoadContext
        {
            public PhoneLoadContext(string name) : base(name)
            {
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                // SkiaSharp's native library calls back into the one managed copy that registered
                // with it, so all phones share that copy.
                if (assemblyName.Name == "SkiaSharp")
                    return null;
                var path = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
