namespace MobileClient
{
    /// <summary>
    /// The type of App.CurrentView.
    /// </summary>
    public class TopicView
    {
    }
}
