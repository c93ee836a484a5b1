/*
 * Defines the startup stages, raised in turn, and the event-argument classes that carry a status,
 * app ID, host or settings file path to handlers. Also defines the app's foreground and background
 * state and its one platform.
 */
using System;

namespace PAClientShared
{
    /// <summary>The steps of ClientShared.StartUp, raised in this order.</summary>
    public enum StartupEvents
    {
        Started,
        DeviceKeysCreating,
        DeviceKeysCreated,
        DiscoveringCircles,
        Done,
        Loaded,
    }

    public class StartupEventArgs : EventArgs
    {
        public StartupEvents Status { get; set; }
        /// <summary>
        /// Starts empty, so a handler reading Details gets no null unless one is set.
        /// </summary>
        public string Details { get; set; } = string.Empty;
    }

    public class NewPrivAppFoundEventArgs : EventArgs
    {
        public FendaDorHost Host { get; set; }
        public string AppID { get; set; }
    }

    public class SyncStatusEventArgs : EventArgs
    {
        public string AppID { get; set; }
    }

    public class SettingsUpdatedEventArgs : EventArgs
    {
        public string AppID { get; set; }
        public string SettingsFilePath { get; set; }
    }

    public enum ApplicationState
    {
        FOREGROUND,
        BACKGROUND,
    }

    public enum DevicePlatform
    {
        Android,
    }
}
