using PAClientShared;

namespace DroidShared
{
    /// <summary>
    /// What differs between Android devices; the engine asks nothing of it yet.
    /// </summary>
    public class DroidDeviceSpecific : IDeviceSpecific
    {
    }
}
