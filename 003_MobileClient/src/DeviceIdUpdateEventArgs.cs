/*
 * Event data carrying one device identifier, set at construction.
 */
using System;

namespace MobileClient
{
    public class DeviceIdUpdateEventArgs : EventArgs
    {
        public DeviceIdUpdateEventArgs(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }
    }
}
