/*
 * Sets up the shared environment for the core tests. It starts the records server in-process on a
 * local port and sets ApplicationManager's server URL. It then initialises the core once with a
 * test platform and an action handler that records what it is asked to do. Platform members the
 * tests never reach throw NotSupportedException, so any unexpected use fails the test. Until polls
 * a condition for the async steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MobileClient.Core;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Documents;
using MobileClient.Core.Services.Mvvm;
using MobileClient.Core.Services.Mvvm.Platform;
using MobileClient.Core.Tasks;
using RecordsServer;
using Xunit;

namespace Records.Tests
{
    /// <summary>
    /// The core is process-wide (ApplicationManager.Init runs once), so its tests share this
    /// fixture and run one at a time: the test platform with its data folder, and the records
    /// server stand-in with the example application on a free local port.
    /// </summary>
    public class CoreFixture : IAsyncLifetime
    {
        /// <summary>
        /// Key the tests type in when adding an application; it must match an application in the
        /// example data folder.
        /// </summary>
        public const string ProductKey = "EXAMPLE-1";

        private WebApplication _server;

        public TestPlatformFactory Platform { get; } = new TestPlatformFactory();

        /// <summary>
        /// Resolved from the running server's service container each time, so it is only usable
        /// after InitializeAsync has started the server.
        /// </summary>
        public RecordsStore Store => _server.Services.GetRequiredService<RecordsStore>();

        public async Task InitializeAsync()
        {
            // Walks up from the test binaries until it reaches the folder holding
            // MobileClient.sln. If no folder has it, GetDirectoryName eventually returns null and
            // Path.Combine throws.
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "MobileClient.sln")))
                root = Path.GetDirectoryName(root);
            // Port 0 makes the OS choose a free port. The actual address is read back from Urls
            // afterwards.
            _server = await RecordsServer.Program.StartAsync("--urls", "http://127.0.0.1:0",
                "--data", Path.Combine(root, "stubs", "RecordsServer", "example"), "--Logging:LogLevel:Default", "Warning");
            ApplicationManager.ServerUrl = _server.Urls.First();
            // The handler given here only serves Init. Tests pass their own RecordingActionHandler
            // to ApplicationManager.Start to inspect what is shown.
            ApplicationManager.Init(Platform, new RecordingActionHandler());
        }

        public async Task DisposeAsync()
        {
            await _server.DisposeAsync();
            // Removes the per-run data folder, including everything the core wrote under it, after
            // the server is stopped.
            Directory.Delete(Platform.OSManager.GetBasePath(), true);
        }

        /// <summary>
        /// Waits (up to ten seconds) until probe gives something other than null or false.
        /// </summary>
        public static async Task<T> Until<T>(Func<T> probe)
        {
            // 500 tries with a 20 ms pause between them give roughly ten seconds plus the time the
            // probe takes. The result is compared with default(T), so a probe returning 0 for an
            // int also counts as not ready yet.
            for (var i = 0; i < 500; i++)
            {
                var result = probe();
                if (!EqualityComparer<T>.Default.Equals(result, default(T)))
                    return result;
                await Task.Delay(20);
            }
            throw new TimeoutException();
        }
    }

    /// <summary>
    /// Every class marked [Collection("Core")] gets this one CoreFixture instance, and xUnit runs
    /// the classes in a collection one after another.
    /// </summary>
    [CollectionDefinition("Core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }

    public class TestPlatformFactory : IPlatformFactory
    {
        public TestOSManager OSManager { get; } = new TestOSManager();

        /// <summary>
        /// Hands out the same TestOSManager every time, so a test can compare
        /// ApplicationManager.OSManager with Platform.OSManager by reference.
        /// </summary>
        public OSManager CreateOSManager() => OSManager;
        public SystemManagerBase CreateSystemManager() => null;
        public ISecurityManager CreateSecurityManager() => null;
        public ILocationManager CreateLocationManager() => null;
        public IDeviceDebugger CreateDeviceDebugger() => null;

        public void RegisterServices()
        {
            // Routes every message box the core shows to RecordingMessageBox.
            InstanceFactory.RegisterSingleton<IMessageBoxService, RecordingMessageBox>();
        }
    }

    public class TestOSManager : OSManager
    {
        /// <summary>
        /// A new GUID in "N" form (32 hex digits, no hyphens) gives each instance its own folder
        /// under the temp path.
        /// </summary>
        private readonly string _basePath = Path.Combine(Path.GetTempPath(), "records-tests-" + Guid.NewGuid().ToString("N"));

        public override string GetBasePath() => _basePath;
        public override object GetImageAsset(string name) => null;
        public override object GetImageFile(string path) => null;
        public override object GetImageBlob(byte[] data) => null;
        /// <summary>
        /// The color string is handed back unchanged as the platform color object.
        /// </summary>
        public override object GetColor(string colorString) => colorString;
        public override string GetMachineType() => "test";
        public override string GetMachineIdentifier() => "test";
        public override string GetMachineName() => "test machine";
        /// <summary>
        /// Work the core schedules for the main thread runs on the thread pool instead.
        /// </summary>
        public override TaskScheduler GetMainTaskScheduler() => TaskScheduler.Default;
        public override bool IsTablet => false;
        public override DisplayOrientation Orientation => DisplayOrientation.Portrait;
        public override string ClientVersion => "test";
        public override string OsVersion => "test";
        /// <summary>
        /// The members from here down throw NotSupportedException, so a test that reaches one fails
        /// instead of getting a made-up answer.
        /// </summary>
        public override long FileSize(string path) => throw new NotSupportedException();
        public override void ClearDirectory(string path) => throw new NotSupportedException();
        public override bool DirectoryExists(string path) => throw new NotSupportedException();
        public override Stream DownloadFile(Uri uri) => throw new NotSupportedException();
        public override void Sleep(TimeSpan timeout) => throw new NotSupportedException();
        public override string GetTimeZoneId() => throw new NotSupportedException();
        public override byte[] GetMD5(byte[] data) => throw new NotSupportedException();
        public override string[] GetDirectories(string path) => throw new NotSupportedException();
        public override string[] GetFiles(string path) => throw new NotSupportedException();
        public override string[] GetFilesRecursive(string path) => throw new NotSupportedException();
        public override byte[] GetFileData(string path) => throw new NotSupportedException();
        public override Task<byte[]> GetFileDataAsync(string path) => throw new NotSupportedException();
    }

    /// <summary>
    /// Keeps every message shown, newest last.
    /// </summary>
    public class RecordingMessageBox : MessageBoxServiceBase
    {
        /// <summary>
        /// Static and never cleared, so it collects messages from every test in the run. Assertions
        /// therefore use Contains rather than positions.
        /// </summary>
        public static List<string> Messages { get; } = new List<string>();

        public override Task<MessageResult> ShowMessageAsync(string title, string message, string button1, string button2, string button3)
        {
            lock (Messages)
                Messages.Add(message);
            // Every message is answered as if its first button had been pressed.
            return Task.FromResult(MessageResult.Button1);
        }
    }

    /// <summary>
    /// Keeps the controllers it was asked to show and counts the steps back.
    /// </summary>
    public class RecordingActionHandler : ActionHandlerBase
    {
        /// <summary>
        /// Holds every controller shown, in order. Shown&lt;T&gt; returns the most recent one of
        /// type T, or null when none was shown.
        /// </summary>
        private readonly List<Controller> _shown = new List<Controller>();

        /// <summary>
        /// Counted without the lock that guards _shown.
        /// </summary>
        public int GoBacks { get; private set; }

        public T Shown<T>() where T : Controller
        {
            lock (_shown)
                return _shown.OfType<T>().LastOrDefault();
        }

        public override void ShowController(Controller controller)
        {
            lock (_shown)
                _shown.Add(controller);
        }

        public override void GoBack() => GoBacks++;
        /// <summary>
        /// The container is ignored, so dashboard controllers land in the same list as the others.
        /// </summary>
        public override void ShowController(Controller controller, string dashboardContainer) => ShowController(controller);
        public override void HideController(Controller controller, string dashboardContainer) => throw new NotSupportedException();
        public override void ShowDocument(Document document) => throw new NotSupportedException();
        public override void ShowDocumentForControllerId(Document doc, string p) => throw new NotSupportedException();
        public override void ShowDocumentForControllerId(Document doc, string p, ViewController viewcontroller) => throw new NotSupportedException();
        public override Task ShowBlockingTaskAsync(Task task, ITaskResult taskResult) => throw new NotSupportedException();
        public override Task HideBlockingTaskAsync() => throw new NotSupportedException();
        public override void TakePhoto(Action<byte[]> completion, FileshareImageType imageExtensionType, float maxImageSizeInMB, PhotoInputSourceType inputSourceType) => throw new NotSupportedException();
    }
}
