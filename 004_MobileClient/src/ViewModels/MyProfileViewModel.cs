/*
 * Edits the current user's profile. The constructor copies the saved profile into editable fields.
 * IsValidProfile checks those fields, builds a trimmed profile and compares it with the last saved
 * one. Only a difference starts a background update through the host, and a failure of that update
 * is shown as a toast on the main thread. SetThumbnail replaces the picture and refreshes
 * ThumbnailSource.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The user's own profile in the current circle: names, e-mail, phone and picture. A valid
    /// profile that was changed is saved to every device of the circle.
    /// </summary>
    public class MyProfileViewModel : INotifyPropertyChanged
    {
        static IPALog m_log;
        /// <summary>
        /// Created on first use and shared by all instances.
        /// </summary>
        static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");
                return m_log;
            }
        }

        readonly PrivAppHost m_host;
        /// <summary>
        /// An empty profile serves as the saved state when there is no host or no current-user
        /// profile, so the field copies below never read from null.
        /// </summary>
        MasterProfileSettings m_saved = new MasterProfileSettings();
        string _displayName, _userName, _email, _phone, _thumbnailBase64;

        public MyProfileViewModel()
        {
            m_host = App.CurrentHost;
            m_saved = m_host?.PeerCache.GetMasterProfileCurrentUser() ?? m_saved;
            _displayName = m_saved.MasterProfileDisplayName;
            _userName = m_saved.MasterProfileUserName;
            _email = m_saved.MasterProfileEmail;
            _phone = m_saved.MasterProfilePhone;
            _thumbnailBase64 = m_saved.MasterProfileImageThumbnailBase64;
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; OnPropertyChanged(nameof(DisplayName)); }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; OnPropertyChanged(nameof(UserName)); }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; OnPropertyChanged(nameof(Email)); }
        }

        public string Phone
        {
            get { return _phone; }
            set { _phone = value; OnPropertyChanged(nameof(Phone)); }
        }

        public ImageSource ThumbnailSource
        {
            // A throwaway settings object carries only the picture, so the shared helper can turn
            // it into an image. Per its name, that helper falls back to a default user image when
            // there is no picture. A new ImageSource is built on every read.
            get { return new MasterProfileSettings { MasterProfileImageThumbnailBase64 = _thumbnailBase64 }.SetImageFromMpfOrDefaultUserImage(); }
        }

        /// <summary>
        /// The picture read from the stream becomes the profile's picture.
        /// </summary>
        public void SetThumbnail(Stream stream)
        {
            // The stream is read from its current position to its end and is not disposed here;
            // the caller keeps ownership of it.
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                _thumbnailBase64 = Convert.ToBase64String(bytes.ToArray());
            }
            // Only ThumbnailSource is announced, because the Base64 text itself is not a bound
            // property.
            OnPropertyChanged(nameof(ThumbnailSource));
        }

        /// <summary>
        /// A profile needs a user name, and an e-mail address, if one is given, must be valid; the
        /// first fault is told as FieldValidationError. A valid profile that differs from the saved
        /// one is saved, in the background; a failure shows as a toast.
        /// </summary>
        public bool IsValidProfile()
        {
            // A name of only spaces counts as missing. String2 names the field at fault, so the
            // page can tell which input to flag.
            if (string.IsNullOrWhiteSpace(UserName))
            {
                MessagingCenter.Send(new VVMessages { String1 = "Please enter a user name", String2 = "USERNAME" }, VVMEvents.FieldValidationError.ToString());
                return false;
            }
            // An empty e-mail is allowed; a non-empty one is checked after trimming, so
            // surrounding spaces alone do not make it invalid.
            if (Email.NotNullEmpty() && !UsefulFunctions.IsValidEmail(Email.Trim()))
            {
                MessagingCenter.Send(new VVMessages { String1 = "Email is invalid", String2 = "EMAIL" }, VVMEvents.FieldValidationError.ToString());
                return false;
            }

            // Every text is trimmed and null becomes empty, so it compares evenly with saved
            // values. The ID is carried over from the saved profile and is never edited here.
            var profile = new MasterProfileSettings
            {
                MasterProfileID = m_saved.MasterProfileID,
                MasterProfileDisplayName = (DisplayName ?? string.Empty).Trim(),
                MasterProfileUserName = UserName.Trim(),
                MasterProfileEmail = (Email ?? string.Empty).Trim(),
                MasterProfilePhone = (Phone ?? string.Empty).Trim(),
                MasterProfileImageThumbnailBase64 = _thumbnailBase64 ?? string.Empty,
            };
            // Without a host, a valid profile is reported valid but not saved. If the saved phone
            // is "555" and the field holds " 555 ", trimming makes the profiles equal and nothing
            // is sent.
            if (m_host == null || IsSame(profile, m_saved))
                return true;

            // The new profile counts as saved before the update runs, so calling again with the
            // same input does not send it twice. It stays counted even if the update then fails.
            m_saved = profile;
            // The host is copied to a local so the background task uses the one captured at this
            // moment.
            var host = m_host;
            Task.Factory.StartNew(() =>
            {
                // A fresh result exists before the call, so the catch has an object on which to
                // record the exception.
                dtoResult result = new dtoResult();
                try
                {
                    result = host.UpdateCurrentUserProfile(profile);
                }
                catch (Exception ex)
                {
                    Logging.LogExceptionSetErrorMessage(log, result, ex, "Unexpected failure.");
                }

                // The toast is posted to the main thread because this check runs on the background
                // task.
                if (!result.Result)
                    Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().LongAlertError(result.MessageText));
            });
            // True means the input was valid; the save may still be running or may fail later.
            return true;
        }

        /// <summary>
        /// Compares every editable field with ordinal, case-sensitive string equality;
        /// MasterProfileID is not compared.
        /// </summary>
        static bool IsSame(MasterProfileSettings a, MasterProfileSettings b)
        {
            return a.MasterProfileDisplayName == b.MasterProfileDisplayName && a.MasterProfileUserName == b.MasterProfileUserName
                && a.MasterProfileEmail == b.MasterProfileEmail && a.MasterProfilePhone == b.MasterProfilePhone
                && a.MasterProfileImageThumbnailBase64 == b.MasterProfileImageThumbnailBase64;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
