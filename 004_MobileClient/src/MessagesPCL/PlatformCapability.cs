/*
 * Holds only NONE, whose value 0 is also the default of any unset PlatformCapability.
 */
namespace MessagesPCL
{
    public enum PlatformCapability
    {
        NONE = 0,
    }
}
