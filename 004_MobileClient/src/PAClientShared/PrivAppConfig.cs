using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace PAClientShared
{
    /// <summary>
    /// The device's settings, kept as JSON in settings.json under BaseFolder. FendaDorConfig is
    /// the same class under its other name.
    /// </summary>
    public class PrivAppConfig
    {
        protected PrivAppConfig() { }

        /// <summary>
        /// The app's own folder, where the engine keeps all its files. Set it before LoadSettings;
        /// two devices never share one.
        /// </summary>
        public static string BaseFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "circles");

        public static string SettingsFilePath => Path.Combine(BaseFolder, "settings.json");

        public static ClientSettings Settings { get; private set; }

        /// <summary>This device's id, known once StartUp has made or read the device keys.</summary>
        public static string DeviceProfileID { get; internal set; }

        public static void LoadSettings()
        {
            using (new PaMutex(ClientSettings.MOD_SETTINGS_MUTEX, PaConstants.Threading.MUTEX_SHORT_WAIT, true))
            {
                Settings = File.Exists(SettingsFilePath)
                    ? JsonConvert.DeserializeObject<ClientSettings>(File.ReadAllText(SettingsFilePath))
                    : new ClientSettings();
            }
        }

        /// <summary>The device's entry for the circle, or null when it has none.</summary>
        public static ClientCircleInfo GetCircleConfigFromAppID(string appID)
        {
            return Settings.ClientCircleInfos.FirstOrDefault(c => c.AppID.EqualsInsensitiveTrim(appID));
        }
    }

    public class FendaDorConfig : PrivAppConfig
    {
    }

    public class ClientSettings
    {
        public const string MOD_SETTINGS_MUTEX = "MOD_SETTINGS_MUTEX";

        /// <summary>The device's circles.</summary>
        [JsonProperty("ClientCircleInfo_z4")]
        public List<ClientCircleInfo> ClientCircleInfos { get; set; } = new List<ClientCircleInfo>();
        public string LastSelectedCircle { get; set; } = string.Empty;
        /// <summary>AppID to the topic last shown in that circle.</summary>
        public Dictionary<string, string> LastSelectedTopic { get; set; } = new Dictionary<string, string>();
        /// <summary>Customer codes (String1) with their tokens (String2).</summary>
        public List<StringPair> CodesAndTokens { get; set; } = new List<StringPair>();
        public bool ShowDismissedNotifications { get; set; }
        /// <summary>The words a message holds to notify on the phone and on a computer (My Notifications).</summary>
        public string MobileKeyword { get; set; } = string.Empty;
        public string ComputerKeyword { get; set; } = string.Empty;
        public PaLogLevel PaConfiguredLogLevel { get; set; } = PaLogLevel.Info;
        /// <summary>"host:port" that log lines are sent to over UDP; empty sends nothing.</summary>
        public string UdpLogTarget { get; set; } = string.Empty;

        public void Save()
        {
            using (new PaMutex(MOD_SETTINGS_MUTEX, PaConstants.Threading.MUTEX_SHORT_WAIT, true))
            {
                Directory.CreateDirectory(PrivAppConfig.BaseFolder);
                File.WriteAllText(PrivAppConfig.SettingsFilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }
    }

    public class ClientCircleInfo
    {
        public string AppID { get; set; }
        public string CustomerID { get; set; } = string.Empty;
    }

    public class StringPair
    {
        public string String1 { get; set; }
        public string String2 { get; set; }
    }
}
