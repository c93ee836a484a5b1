namespace MobileClient.ViewModels
{
    /// <summary>
    /// An invite for a person: a device invite's form without the sender's profile.
    /// </summary>
    class CreateInviteViewModel : CreateDeviceInviteViewModel
    {
        public CreateInviteViewModel()
        {
            IsJoin = false;
        }
    }
}
