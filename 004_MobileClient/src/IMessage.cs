namespace MobileClient
{
    /// <summary>
    /// A toast on the phone, got through DependencyService.
    /// </summary>
    public interface IMessage
    {
        void LongAlert(string message);
        void LongAlertError(string message);
    }
}
