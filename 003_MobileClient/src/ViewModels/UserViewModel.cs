/*
 * A bindable copy of a UserModel's id, name, key, key id, derived shared key, and blocked and
 * valid flags, taken once at construction. Key, IsBlocked and IsValid raise PropertyChanged when
 * set; the other settable properties do not.
 */
using MobileClient.Data.Models;

namespace MobileClient.ViewModels
{
    public class UserViewModel : ViewModelBase
    {
        byte[] _key;
        bool _isBlocked;
        bool _isValid;

        public UserViewModel(UserModel userModel)
        {
            Id = userModel.Id;
            Name = userModel.Name;
            // A model without a Key leaves both the key bytes and KeyId null, so HasKey starts
            // false.
            _key = userModel.Key?.Key;
            KeyId = userModel.Key?.KeyId;
            DerivedSharedKey = userModel.DerivedSharedKey;
            _isBlocked = userModel.IsBlocked;
            _isValid = userModel.IsValid;
        }

        public int Id { get; set; }

        public string Name { get; }

        public byte[] Key
        {
            get => _key;
            set
            {
                _key = value;
                OnPropertyChanged();
                // HasKey is computed from Key, so its change is announced here as well. Without
                // this, bindings to HasKey would keep the old value.
                OnPropertyChanged(nameof(HasKey));
            }
        }

        public string KeyId { get; set; }

        public bool HasKey => Key != null;

        public byte[] DerivedSharedKey { get; set; }

        public bool IsBlocked
        {
            get => _isBlocked;
            set
            {
                // Setting the same value raises no notification. Key has no such check and
                // notifies on every set.
                if (value == _isBlocked)
                    return;
                _isBlocked = value;
                OnPropertyChanged();
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (value == _isValid)
                    return;
                _isValid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every participant chip offers removal.
        /// </summary>
        public bool CanDelete => true;
    }
}
