/*
 * Lists the files of one topic for a page and keeps the list current. The constructor fixes the
 * host and topic once, subscribes to message changes and fills Files. Each matching
 * MessagesChangedEvt clears and refills the whole list on the main thread.
 */
using System.Collections.ObjectModel;
using MobileClient.Messages;
using MobileClient.Model;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The files of the topic shown (App.TopicID of App.CurrentHost when the tab was made), listed
    /// anew when the topic's messages or files change.
    /// </summary>
    public class FilesPageViewModel
    {
        readonly PrivAppHost m_host;
        readonly string m_topicID;

        public FilesPageViewModel()
        {
            // Both values are read once, so a later change of App.CurrentHost or App.TopicID does
            // not retarget this list.
            m_host = App.CurrentHost;
            m_topicID = App.TopicID;
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.MessagesChangedEvt.ToString(), OnMessagesChanged);
            LoadFiles();
        }

        public ObservableCollection<FileItem> Files { get; } = new ObservableCollection<FileItem>();

        public void LoadFiles()
        {
            // The list is emptied first, so a missing host or topic leaves an empty list rather
            // than stale files.
            Files.Clear();
            if (m_host == null || m_topicID.IsNullEmpty())
                return;

            foreach (var file in UserInterfaceShared.GetTopicFiles(m_host, m_topicID))
            {
                Files.Add(file);
            }
        }

        void OnMessagesChanged(VVMessages obj)
        {
            // A message counts only for the same AppID (compared case-insensitively), and only if
            // TopicsAffected is null, meaning any topic, or names this topic. The reload is posted
            // to the main thread because the ObservableCollection feeds the UI.
            if (m_host != null && m_host.AppID.EqualsInsensitive(obj.AppID) && (obj.TopicsAffected == null || obj.TopicsAffected.Contains(m_topicID, true)))
                Device.BeginInvokeOnMainThread(LoadFiles);
        }
    }
}
