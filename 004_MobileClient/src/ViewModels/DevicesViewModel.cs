/*
 * Lists the current user's devices in one circle. Setting AppID picks the circle's host from
 * ClientShared and loads the list, and RevokeDevice asks the host to revoke one device and then
 * reloads. Fetching and revoking run on background tasks, while collection changes and alerts run
 * on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MessagesPCL;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The current user's devices in a circle, as the circle service knows them; one can be revoked.
    /// </summary>
    public class DevicesViewModel
    {
        static IPALog m_log;
        static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");
                return m_log;
            }
        }

        PrivAppHost m_host;
        string m_appID;

        public ObservableCollection<dtoDevice> Devices { get; } = new ObservableCollection<dtoDevice>();

        public string AppID
        {
            get { return m_appID; }
            set
            {
                m_appID = value;
                m_host = ClientShared.Instance.PrivApps[value];
                LoadDevices();
            }
        }

        /// <summary>
        /// Revokes the device with that id: it gets nothing more of the circle.
        /// </summary>
        public void RevokeDevice(string deviceID)
        {
            // The host is copied so a later AppID change does not redirect this revocation.
            var host = m_host;
            Task.Factory.StartNew(() =>
            {
                var result = host.RevokeDevice(deviceID);
                if (!result.Result)
                    Alert(result.MessageText);
                // Reloaded whether or not the revocation succeeded, so the list follows the
                // service.
                LoadDevices();
            });
        }

        void LoadDevices()
        {
            var host = m_host;
            Task.Factory.StartNew(() =>
            {
                List<dtoDevice> devices;
                try
                {
                    string me = host.PeerCache.CurrentUserMasterProfileID;
                    // Only devices whose MasterProfileID equals the user's own, ignoring case, are
                    // kept.
                    devices = host.GetDevices().Where(d => d.MasterProfileID.EqualsInsensitive(me)).ToList();
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                    // On failure the list keeps what it showed before.
                    Alert(ex.Message);
                    return;
                }

                // The bound collection is replaced only on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Devices.Clear();
                    devices.ForEach(Devices.Add);
                });
            });
        }

        static void Alert(string text)
        {
            // Callable from any thread; the toast is always shown on the main thread.
            Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().LongAlertError(text));
        }
    }
}
