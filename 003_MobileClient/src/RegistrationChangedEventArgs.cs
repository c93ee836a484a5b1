/*
 * Immutable event data naming a service and its id, both set once in the constructor.
 */
using System;

namespace MobileClient
{
    public class RegistrationChangedEventArgs : EventArgs
    {
        public RegistrationChangedEventArgs(string serviceName, string serviceId)
        {
            ServiceName = serviceName;
            ServiceId = serviceId;
        }

        public string ServiceName { get; }
        public string ServiceId { get; }
    }
}
