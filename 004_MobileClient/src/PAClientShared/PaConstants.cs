/*
 * Holds shared constants; Threading.MUTEX_SHORT_WAIT is the value 3000.
 */
namespace PAClientShared
{
    public static class PaConstants
    {
        public static class Threading
        {
            public const int MUTEX_SHORT_WAIT = 3000;
        }
    }
}
