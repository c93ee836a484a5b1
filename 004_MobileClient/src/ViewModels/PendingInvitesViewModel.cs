using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The invites of a circle that nobody has joined with yet.
    /// </summary>
    public class PendingInvitesViewModel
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

        string m_appID;

        public ObservableCollection<PendingInvite> Invites { get; } = new ObservableCollection<PendingInvite>();

        /// <summary>
        /// The circle; its invites are read from the circle service on a worker thread.
        /// </summary>
        public string AppID
        {
            get { return m_appID; }
            set
            {
                m_appID = value;
                var host = ClientShared.Instance.PrivApps[value];
                Task.Factory.StartNew(() =>
                {
                    List<PendingInvite> invites;
                    try
                    {
                        invites = host.GetPendingInvites().Select(i => new PendingInvite { Name = i.InviteeName, Email = i.EmailAddress, Phone = i.SMSNumber }).ToList();
                    }
                    catch (Exception ex)
                    {
                        EH.StdLogException(log, ex);
                        Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().LongAlertError(ex.Message));
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() => invites.ForEach(Invites.Add));
                });
            }
        }
    }

    /// <summary>
    /// An invite not used yet: to whom it went.
    /// </summary>
    public class PendingInvite
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }
    }
}
