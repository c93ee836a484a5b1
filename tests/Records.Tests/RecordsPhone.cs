using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Records.Tests
{
    /// <summary>
    /// The records app on the phone stand-in's Android host, in a load context of its own (the
    /// Android stand-in and the app's core are process-wide statics, one set per phone).
    /// </summary>
    public sealed class RecordsPhone
    {
        private readonly dynamic _phone;

        public RecordsPhone(string server, string dataFolder = null)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("records-phone").FullName;
            var assembly = new PhoneLoadContext().LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            _phone = assembly.GetType("Phone.AndroidPhone").GetMethod("Start").Invoke(null, new object[] { "MobileClient.Android", DataFolder, server });
        }

        public string DataFolder { get; }

        public string Do(string command) => (string)_phone.Execute(command);

        public string WaitFor(string text, int seconds = 30)
        {
            if (!(bool)_phone.WaitFor(text, TimeSpan.FromSeconds(seconds)))
                throw new TimeoutException($"\"{text}\" not shown on\n{(string)_phone.Screen()}");
            return (string)_phone.Screen();
        }

        /// <summary>
        /// Adds the example application from the list's overlay.
        /// </summary>
        public RecordsPhone Add(string user, string password)
        {
            WaitFor("#lvAppMenu");
            Do("tap #overflow_button");
            Do("tap Add new");
            Do("type #key " + RecordsServerFixture.ProductKey);
            Do("type #username " + user);
            Do("type #password " + password);
            Do("tap Confirm");
            WaitFor("#logintitle");
            return this;
        }

        /// <summary>
        /// Opens the first application through the login screen and waits for its first view.
        /// </summary>
        public string LogIn(string password, bool autoLogin = false)
        {
            Do("pick #lvAppMenu 0");
            WaitFor("== LoginActivity");
            if (autoLogin)
                Do("tap #autologin");
            Do("type #password " + password);
            Do("tap Login");
            return WaitFor("== MainActivity: Dashboard");
        }

        public string OpenDrawer()
        {
            Do("menu");
            return Do("tap Menu");
        }

        private class PhoneLoadContext : AssemblyLoadContext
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

    /// <summary>
    /// The records server stand-in with the example application on a free local port.
    /// </summary>
    public class RecordsServerFixture : IAsyncLifetime
    {
        public const string ProductKey = "EXAMPLE-1";

        private WebApplication _server;

        public string Url => _server.Urls.First();

        public RecordsServer.RecordsStore Store => (RecordsServer.RecordsStore)_server.Services.GetService(typeof(RecordsServer.RecordsStore));

        public Task InitializeAsync() => StartAsync("http://127.0.0.1:0");

        /// <summary>
        /// Starts the server (again, with the example's data, after StopAsync) at the address.
        /// </summary>
        public async Task StartAsync(string url)
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "MobileClient.sln")))
                root = Path.GetDirectoryName(root);
            _server = await RecordsServer.Program.StartAsync("--urls", url,
                "--data", Path.Combine(root, "stubs", "RecordsServer", "example"), "--Logging:LogLevel:Default", "Warning");
        }

        public async Task StopAsync() => await _server.DisposeAsync();

        public async Task DisposeAsync() => await _server.DisposeAsync();
    }
}
