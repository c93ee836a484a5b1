/*
 * Shows another member's profile. Setting MasterProfileID looks the profile up through the current
 * host, copies its fields and announces them all at once.
 */
using System.ComponentModel;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// A member's profile in the current circle.
    /// </summary>
    public class ViewProfileViewModel : INotifyPropertyChanged
    {
        string m_masterProfileID;

        public string MasterProfileID
        {
            get { return m_masterProfileID; }
            set
            {
                m_masterProfileID = value;
                // Looked up through whichever host is current when the ID is set.
                var mps = App.CurrentHost?.PeerCache.GetMasterProfileByID(value);
                // With no host or an unknown ID, the ID is kept but the fields keep their previous
                // values and nothing is announced.
                if (mps == null)
                    return;

                Name = mps.MasterProfileDisplayName;
                Username = mps.MasterProfileUserName;
                Email = mps.MasterProfileEmail;
                Phone = mps.MasterProfilePhone;
                ThumbnailSource = mps.SetImageFromMpfOrDefaultUserImage();
                // The properties have plain private setters that raise nothing, so all five are
                // announced here together after every copy.
                foreach (var name in new[] { nameof(Name), nameof(Username), nameof(Email), nameof(Phone), nameof(ThumbnailSource) })
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        public string Name { get; private set; }

        public string Username { get; private set; }

        public string Email { get; private set; }

        public string Phone { get; private set; }

        public ImageSource ThumbnailSource { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
