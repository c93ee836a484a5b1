namespace MobileClient.Utils
{
    /// <summary>
    /// The tabs of a topic; the first three are the tab page's child indexes.
    /// </summary>
    public enum MobileClientTabConstants
    {
        Chat = 0,
        Files = 1,
        Members = 2,
        Notifications = 3,
    }
}
