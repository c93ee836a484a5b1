namespace MobileClient
{
    /// <summary>
    /// Hides the phone's keyboard, got through DependencyService.
    /// </summary>
    public interface IForceKeyboardDismissalService
    {
        void DismissKeyboard();
    }
}
