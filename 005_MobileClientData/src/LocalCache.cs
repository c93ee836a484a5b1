/*
 * Holds a process-wide folder path that callers set and read.
 */
namespace MobileClient.Data
{
    public static class LocalCache
    {
        #region Properties

        public static string Directory { get; set; }

        #endregion
    }
}
