using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace PAClientShared
{
    /// <summary>
    /// The engine. The app sets PlatformSpecificHandler, loads the settings, then calls
    /// Bootstrap and StartUp, which makes the device keys once and raises a host for each circle
    /// kept on the device.
    /// </summary>
    public partial class ClientShared
    {
        static readonly IPALog log = Logging.GetClassLogger("ClientShared");

        public static ClientShared Instance { get; } = new ClientShared();

        /// <summary>Raised with StartupEventArgs at each step of StartUp.</summary>
        public static event EventHandler OnStartupEvent;

        /// <summary>Raised with NewPrivAppFoundEventArgs for each circle that becomes a host.</summary>
        public event EventHandler OnNewPrivApp;

        public IPlatformSpecific PlatformSpecificHandler { get; set; }

        public UdpSender UdpSenderSingleton { get; } = new UdpSender();

        /// <summary>The hosts by AppID; PrivApps is the same dictionary.</summary>
        public ConcurrentDictionary<string, FendaDorHost> FendaDors { get; } = new ConcurrentDictionary<string, FendaDorHost>(StringComparer.OrdinalIgnoreCase);

        public ConcurrentDictionary<string, FendaDorHost> PrivApps => FendaDors;

        public IFileTransfer FileTransfer { get; private set; }
        public ITopicSubscription TopicSubscription { get; private set; }
        public IProxy SupportProxy { get; private set; }
        public IProtectData ProtectData { get; private set; }
        public IDeviceSpecific DeviceSpecific { get; private set; }

        /// <summary>This device's RSA key pair (.NET XML key strings), known after StartUp.</summary>
        public string DevicePublicKey { get; private set; }
        public string DevicePrivateKey { get; private set; }

        public static string CirclesFolder => Path.Combine(PrivAppConfig.BaseFolder, "circles");

        static string DeviceFilePath => Path.Combine(PrivAppConfig.BaseFolder, "device.json");

        /// <summary>What device.json holds; the private key only as the protect-data type left it.</summary>
        class DeviceFile
        {
            public string DeviceProfileID { get; set; }
            public string PublicKey { get; set; }
            public string ProtectedPrivateKey { get; set; }
        }

        ClientShared()
        {
        }

        /// <summary>Makes the engine's folders under the base folder.</summary>
        public static void Bootstrap()
        {
            Directory.CreateDirectory(CirclesFolder);
            Directory.CreateDirectory(ImageMobile.GetMobileMd5ImagesPath());
        }

        public void StartUp(Type fileTransferType, Type topicSubscriptionType, IProxy supportProxy, Type protectDataType, Type deviceSpecificType)
        {
            using (MethodLoggerX.Log(""))
            {
                try
                {
                    Raise(StartupEvents.Started);
                    FileTransfer = (IFileTransfer)Activator.CreateInstance(fileTransferType);
                    TopicSubscription = (ITopicSubscription)Activator.CreateInstance(topicSubscriptionType);
                    SupportProxy = supportProxy;
                    ProtectData = (IProtectData)Activator.CreateInstance(protectDataType);
                    DeviceSpecific = (IDeviceSpecific)Activator.CreateInstance(deviceSpecificType);

                    LoadOrCreateDeviceKeys();

                    Raise(StartupEvents.DiscoveringCircles);
                    StopSync();
                    FendaDors.Clear();
                    foreach (var folder in Directory.GetDirectories(CirclesFolder))
                    {
                        string circleFile = Path.Combine(folder, PrivAppHost.CIRCLE_FILE);
                        if (File.Exists(circleFile))
                        {
                            var host = PrivAppHost.Load(circleFile);
                            AddHost(host);
                            // It catches up from the last message it applied.
                            host.StartSync();
                        }
                    }

                    Raise(StartupEvents.Done);
                    Raise(StartupEvents.Loaded);
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
        }

        void LoadOrCreateDeviceKeys()
        {
            DeviceFile device;
            if (File.Exists(DeviceFilePath))
            {
                device = JsonConvert.DeserializeObject<DeviceFile>(File.ReadAllText(DeviceFilePath));
                DevicePrivateKey = Encoding.UTF8.GetString(ProtectData.Unprotect(Convert.FromBase64String(device.ProtectedPrivateKey)));
            }
            else
            {
                Raise(StartupEvents.DeviceKeysCreating);
                PlatformSpecificHandler.GenerateRSAKeys(out string privateKey, out string publicKey);
                if (privateKey.IsNullEmpty() || publicKey.IsNullEmpty())
                {
                    throw new InvalidOperationException("The platform made no device keys");
                }
                device = new DeviceFile
                {
                    DeviceProfileID = Guid.NewGuid().ToString(),
                    PublicKey = publicKey,
                    ProtectedPrivateKey = Convert.ToBase64String(ProtectData.Protect(Encoding.UTF8.GetBytes(privateKey))),
                };
                Directory.CreateDirectory(PrivAppConfig.BaseFolder);
                File.WriteAllText(DeviceFilePath, JsonConvert.SerializeObject(device, Formatting.Indented));
                DevicePrivateKey = privateKey;
                Raise(StartupEvents.DeviceKeysCreated);
            }
            DevicePublicKey = device.PublicKey;
            PrivAppConfig.DeviceProfileID = device.DeviceProfileID;
        }

        /// <summary>Stops every circle's sync, as when the device goes off.</summary>
        internal void StopSync()
        {
            foreach (var host in FendaDors.Values)
            {
                host.StopSync();
            }
        }

        /// <summary>Asks the support service for a customer id and auth token for a permanent circle; they come by mail.</summary>
        public dtoResult RequestCustomerIdAndAuthToken(string name, string email, string org, string info)
        {
            return SupportProxy.RequestCustomerIdAndAuthToken(name, email, org, info);
        }

        /// <summary>Sends a feedback ticket of the type the feedback page's choice gives, from this device.</summary>
        public dtoResult SendFeedbackTicket(string appID, int ticketType, string text)
        {
            return SupportProxy.SendFeedback(PrivAppConfig.DeviceProfileID, appID, ticketType, text);
        }

        /// <summary>Adds the host, or replaces the one with its AppID, and raises OnNewPrivApp.</summary>
        internal void AddHost(FendaDorHost host)
        {
            FendaDors[host.AppID] = host;
            log.InfoFormat("circle found {0}", host.AppID);
            OnNewPrivApp?.Invoke(this, new NewPrivAppFoundEventArgs { Host = host, AppID = host.AppID });
        }

        void Raise(StartupEvents status, string details = "")
        {
            log.InfoFormat("startup {0}", status);
            OnStartupEvent?.Invoke(this, new StartupEventArgs { Status = status, Details = details });
        }
    }
}
