/*
 * Hosts the circle's side menu of topics and a detail area of Messages, Files and Members tabs,
 * and rebuilds that detail when the shown circle or topic changes. Topic choices come from the
 * menu list, from MessagingCenter events or from CircleSelected, and each ends in NavigateToTopic
 * and then CreateTabbedRoot. CreateTabbedRoot compares App.CurrentHost.AppID and App.TopicID with
 * the circle and topic saved in FendaDorConfig.Settings. It builds a new bottom bar only when they
 * differ and then saves the new pair, so a repeat call for the same topic does nothing. The chosen
 * tab is kept across rebuilds in selectedTab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileClient.Messages;
using PAClientShared;
using BottomBar.XamarinForms;
using MobileClient.Utils;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootCircleMD : MasterDetailPage
    {
        /// <summary>
        /// Never read or written after construction.
        /// </summary>
        bool initialized = false;
        /// <summary>
        /// Tab to show after each rebuild. Its integer value is used as the bottom bar's child
        /// index, so it has to match the order in which CreateTabbedRoot adds pages: Messages,
        /// Files, Members.
        /// </summary>
        MobileClientTabConstants selectedTab = MobileClientTabConstants.Chat;
        /// <summary>
        /// True while CreateTabbedRoot is adding pages, so page-change events raised during
        /// construction do not overwrite selectedTab.
        /// </summary>
        bool isTabsInitializing = false;
        private static IPALog m_log = null;
        /// <summary>
        /// Created on first use and kept in m_log for later calls.
        /// </summary>
        private static IPALog log { get { if (m_log == null) { m_log = Logging.GetClassLogger(""); } return m_log; } }

        public RootCircleMD()
        {
            InitializeComponent();
            // Selections in the side menu come through ListView_ItemSelected, including the ones
            // CircleSelected and the master page make in code.
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            // Each handler runs for messages sent with a VVMessages sender under the matching
            // event name. OnMenuSelected opens modal pages, and the two navigation events rebuild
            // the detail.
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.MenuSelected.ToString(), OnMenuSelected);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.NavigateToCircle.ToString(), NavigateToCircle);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.NavigateToCircleTopicMsg.ToString(), NavigateToCircleTopicMsg);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.NewCircleFound.ToString(), NewCircleFound);
        }

        /// <summary>
        /// callback timer which may launch the push notification screen
        /// </summary>
        /// <returns>false to stop timer</returns>
        private bool PushNotificationTimerElapsed()
        {
            // The modal push is queued on the main thread. Returning false makes Device.StartTimer
            // fire this callback only once.
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushModalAsync(new NotificationHub());
            });
            return (false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void CircleSelected()
        {
            // Clearing first means that setting the same topic again below still counts as a
            // change and raises ItemSelected. ListView_ItemSelected drops the null selection
            // itself.
            MasterPage.ListView.SelectedItem = null;

            MessagingCenter.Send<RootCircleMD>(this, "CircleSelected");

            if (MasterPage.ListView.ItemsSource != null)
            {
                var views = (ObservableCollection<ViewModels.TopicItem>)MasterPage.ListView.ItemsSource;
                if (views.Count > 0)
                {
                    ViewModels.TopicItem t = null;

                    // The saved topic for this circle is used only when it is present, not blank
                    // and still in the list. For example, a saved "t9" that is no longer listed
                    // leaves t null.
                    if ((FendaDorConfig.Settings.LastSelectedTopic.ContainsKey(App.CurrentHost.AppID)) &&
                        (!string.IsNullOrWhiteSpace(FendaDorConfig.Settings.LastSelectedTopic[App.CurrentHost.AppID])))
                    {
                        t = (from tx in views where tx.TopicID == FendaDorConfig.Settings.LastSelectedTopic[App.CurrentHost.AppID] select tx).FirstOrDefault();
                    }

                    if (t == null)
                    {
                        // A stale or missing saved topic is cleared, and the first listed topic is
                        // used instead.
                        FendaDorConfig.Settings.LastSelectedTopic[App.CurrentHost.AppID] = "";
                        t = views[0];
                    }

                    App.TopicID = t.TopicID;
                    // This raises ItemSelected, which calls SetTopic and so builds the tabs. Once
                    // that build has saved the topic, the NavigateToTopic below finds a match and
                    // skips the rebuild.
                    MasterPage.ListView.SelectedItem = t;
                }
            }

            // Runs even when the list is empty or unbound, so the detail can still be built for
            // whatever App.TopicID already holds.
            NavigateToTopic();
        }

        private void SetTopic(MobileClient.ViewModels.TopicItem topic, bool resetUnreadCount)
        {
            try
            {
                log.InfoFormat("{0} is setting App.TopicID to {1}, resetUnreadCount={2}  old App.TopicID was {3}", new System.Diagnostics.StackFrame().GetMethod().Name, topic.TopicID, resetUnreadCount, App.TopicID);

                App.TopicID = topic.TopicID;

                if (resetUnreadCount)
                {
                    topic.ResetUnreadCount();
                }

                NavigateToTopic();
            }
            catch (Exception ex)
            {
                // Failures are logged with both arguments and are not rethrown.
                EH.StdLogException(log, ex, ReflectionHelper.PrintNameVal2(() => topic), ReflectionHelper.PrintNameVal2(() => resetUnreadCount));
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var topic = e.SelectedItem as ViewModels.TopicItem;

            if (topic == null)
            {
                return;
            }

            this.SetTopic(topic, true); 
        }


        void NavigateToTopic()
        {
            log.Info(new System.Diagnostics.StackFrame().GetMethod().Name);

            CreateTabbedRoot();
        }

        /// <summary>
        /// Rebuilds the tabbed Detail only when none exists yet, another circle was shown, or App.TopicID differs, ignoring
        /// case, from the topic saved for the current circle.
        /// </summary>
        void CreateTabbedRoot()
        {
            try
            {
                bool createTabs = false;
                isTabsInitializing = true;

                // Detail must be a NavigationPage. Anything else makes this cast throw, and the
                // catch below logs it.
                var page = (NavigationPage)Detail;
                if (page.RootPage == null)
                {
                    createTabs = true;
                }
                else 
                {
                    //if we are presented, but with a wrong circle or topic, then create the tabs
                    if (!App.CurrentHost.AppID.EqualsInsensitive(FendaDorConfig.Settings.LastSelectedCircle) ||
                        (FendaDorConfig.Settings.LastSelectedTopic.ContainsKey(App.CurrentHost.AppID)) &&
                        (string.Compare(App.TopicID, FendaDorConfig.Settings.LastSelectedTopic[App.CurrentHost.AppID], true) != 0))                    
                    {
                        // The condition reads A || (B && C). A different circle always rebuilds.
                        // For the same circle, a topic mismatch counts only if a topic was saved
                        // for it, and the comparison ignores case, so "T1" against "t1" does not
                        // rebuild.
                        log.InfoFormat("{0} createTabs = true;", new System.Diagnostics.StackFrame().GetMethod().Name);
                        createTabs = true;
                    }
                }

                log.InfoFormat("{0} App.TopicID {1} LastSelectedTopic {2} App.CurrentHost.AppID {3}", new System.Diagnostics.StackFrame().GetMethod().Name, App.TopicID , FendaDorConfig.Settings.LastSelectedTopic.GetValueOrDefault(App.CurrentHost.AppID) , App.CurrentHost.AppID);

                // A joined circle has no topic until its key and state arrive; the topic's selection then builds the tabs.
                if(!createTabs || App.CurrentHost.GetMergedTopicByID(App.TopicID) == null)
                {
                    // The flag is also cleared on this early exit; otherwise later page-change
                    // events would keep being ignored.
                    isTabsInitializing = false;
                    return;
                }

                var bottomBar = new BottomBarPage();
                // Subscribed before the children are added, so the events raised while adding them
                // reach the handler and are skipped through isTabsInitializing.
                bottomBar.CurrentPageChanged += BottomBarPage_CurrentPageChanged;
                bottomBar.FixedMode = true;

                var chatIcon = (Xamarin.Forms.FileImageSource)Xamarin.Forms.ImageSource.FromFile("ic_chat_black_24dp");
                var chatMessagesUC = new MessagesPageUC { Title = "Messages", Icon = chatIcon };
                bottomBar.Children.Add(chatMessagesUC);

                var filesIcon = (Xamarin.Forms.FileImageSource)Xamarin.Forms.ImageSource.FromFile("ic_insert_drive_file_black_24dp");
                var filesPage = new FilesPage { Title = "Files", Icon = filesIcon };

                bottomBar.Children.Add(filesPage);

                var membersIcon = (Xamarin.Forms.FileImageSource)Xamarin.Forms.ImageSource.FromFile("ic_people_black_24dp");
                var membersPage = new TopicMembersPage { Title = "Members", Icon = membersIcon };
                bottomBar.Children.Add(membersPage);

                // Cleared just before SelectedIndex is set, so the change raised by choosing the
                // saved tab goes through the handler normally.
                isTabsInitializing = false;
                bottomBar.SelectedIndex = (int)this.selectedTab;

                var topic = App.CurrentHost.GetMergedTopicByID(App.TopicID);
                // Saving the pair here is what lets the next call for the same circle and topic
                // skip the rebuild.
                FendaDorConfig.Settings.LastSelectedTopic[App.CurrentHost.AppID] = App.TopicID;
                FendaDorConfig.Settings.LastSelectedCircle = App.CurrentHost.AppID;

                FendaDorConfig.Settings.Save();

                // GetMergedTopicByID was checked as non-null above, so the topic's name can title
                // the bar.
                bottomBar.Title = topic.PrivateSettings.Name;

                Detail = new NavigationPage(bottomBar);

                // Closes the side menu so the new topic's tabs are visible.
                IsPresented = false;

                // After a start from a push, the first circle shown opens the notification hub.
                if (App.IsPushNotification)
                {
                    App.IsPushNotification = false;
                    // The flag is cleared first, so only this rebuild schedules the notification
                    // hub, one second later.
                    Device.StartTimer(TimeSpan.FromSeconds(1), PushNotificationTimerElapsed);
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        private void BottomBarPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // Ignores changes raised while CreateTabbedRoot is still adding pages.
            if (isTabsInitializing)
            {
                return;
            }

            var thisBottomBar = (BottomBarPage) sender;

            // Each check is independent, so the last matching type wins. A page of any other type
            // leaves selectedTab unchanged.
            if(thisBottomBar!=null)
            {
                if(thisBottomBar.CurrentPage is MessagesPageUC)
                {
                    selectedTab = MobileClientTabConstants.Chat;
                }
                if (thisBottomBar.CurrentPage is FilesPage)
                {
                    selectedTab = MobileClientTabConstants.Files;
                }
                if (thisBottomBar.CurrentPage is Views.NotificationHub)
                {
                    selectedTab = MobileClientTabConstants.Notifications;
                }

                if (thisBottomBar.CurrentPage is TopicMembersPage)
                {
                    selectedTab = MobileClientTabConstants.Members;
                }
            }
        }

        private void OnMenuSelected(VVMessages obj)
        {
            try
            {
                // Matches the menu entry text exactly, and any other text is ignored. Each entry
                // opens a modal page, and some of them take the current circle's AppID.
                switch (obj.String1)
                {
                    case "Notifications":
                        Navigation.PushModalAsync(new Views.NotificationHub());
                        break;
                    case "Search":
                        Navigation.PushModalAsync(new Views.Search());
                        break;
                    case "Profile":
                        Navigation.PushModalAsync(new Views.MyProfile(App.CurrentHost.AppID));
                        break;
                    case "Invite":
                        Navigation.PushModalAsync(new Views.CreateInvite(App.CurrentHost.AppID));
                        break;
                    case "Messages from Fendador":
                        Navigation.PushModalAsync(new Views.DirectMessages());
                        break;
                    case "Troubleshooting":
                        Navigation.PushModalAsync(new Views.Troubleshooting());
                        break;
                    case "Settings":
                        Navigation.PushModalAsync(new Views.SettingsPage(App.CurrentHost.AppID));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        void NavigateToCircle(VVMessages obj)
        {
            // Reopens the current circle with its last saved topic, ignoring the message payload.
            CircleSelected();
        }

        void NavigateToCircleTopicMsg(VVMessages obj)
        {
            // The side menu lists the message's circle and selects its topic.
            MessagingCenter.Send<RootCircleMD>(this, "CircleSelected");
            // Search.NagivateToMessage sets App.CurrentHost and App.TopicID before sending this
            // message, so NavigateToTopic sees a changed circle or topic and rebuilds on the chat
            // tab.
            selectedTab = MobileClientTabConstants.Chat;
            this.NavigateToTopic();

            // The same message is rebroadcast under CircleSelectedNoLastTopic after the tabs
            // exist, carrying its topic and target message ID on to other subscribers.
            MessagingCenter.Send<VVMessages>(obj, VVMEvents.CircleSelectedNoLastTopic.ToString());
        }

        void NewCircleFound(VVMessages obj)
        {
        }
    }
}
