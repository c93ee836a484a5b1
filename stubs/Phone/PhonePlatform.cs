// Part of the phone stand-in: what a phone's Xamarin.Forms platform head gives the shared code.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    internal class PhonePlatform : IPlatformServices, ISystemResourcesProvider
    {
        private readonly MainLoop _loop;

        public PhonePlatform(MainLoop loop)
        {
            _loop = loop;
        }

        public event EventHandler<Uri> UriOpened;

        public bool QuitRequested { get; private set; }

        public bool IsInvokeRequired => !_loop.IsMainThread;

        /// <summary>
        /// Always Dark here, whatever theme the device uses. The Android platform head reports the
        /// system's night mode instead.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _loop.Enqueue(action);

        public Ticker CreateTicker() => new PhoneTicker(_loop);

        public Assembly[] GetAssemblies() => (AssemblyLoadContext.GetLoadContext(GetType().Assembly) ?? AssemblyLoadContext.Default).Assemblies.ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// This throws here. The Android platform head returns an isolated storage file instead.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => UriOpened?.Invoke(this, uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Enqueue(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() => QuitRequested = true;

        /// <summary>
        /// Every view measures 100 by 20 here, whatever the view or constraints. A real platform
        /// head measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        internal class PhoneDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        private class PhoneTicker : Ticker
        {
            private readonly MainLoop _loop;
            private Timer _timer;

            public PhoneTicker(MainLoop loop)
            {
                _loop = loop;
            }

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => _loop.Enqueue(() => SendSignals()), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
