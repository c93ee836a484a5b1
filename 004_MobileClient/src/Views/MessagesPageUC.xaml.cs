/*
 * Shows the chat messages of the current topic (App.TopicID) in a ChatControlPCL, filled from a
 * ClientSideMessageCache. The constructor wires the control's events and a reload throttler.
 * OnAppearing waits briefly on a background task, loads the messages and then subscribes to
 * MessagingCenter events for profile updates, scroll requests, message changes and system info
 * messages. Each load and update replaces the control's Items with the cache's CurrentMessages on
 * the main thread. The static ScrollToMsgId is set by ScrollToMessage and used up by the next
 * LoadMessages. Sending, editing, context menus and opening tapped images go through the handlers
 * further down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MobileClient.Messages;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileClient.Controls.CCV4;

using MessagesPCL;
using PAClientShared;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagesPageUC : ContentPage
    {
        /// <summary>
        /// Both fields are static, so the logger is created on first access and then shared by
        /// every page instance.
        /// </summary>
        static PAClientShared.IPALog log { get { if (m_log == null) { m_log = Logging.GetClassLogger(""); } return m_log; } }
        static IPALog m_log = null;

        ChatControlPCL _chatControl;

        /// <summary>
        /// Static so it can be set before the page exists or while it is hidden. LoadMessages hands
        /// it to the control and then clears it, so each request causes at most one scroll.
        /// </summary>
        public static string ScrollToMsgId = string.Empty;

        ClientSideMessageCache m_csMsgCache;
        /// <summary>
        /// Reload requests from message-change events go through this throttler instead of calling
        /// LoadMessages directly; its ActionRequested event runs ReloadMessagesThrottled.
        /// </summary>
        ActionThrottler m_reloadActionThrottler;
        /// <summary>
        /// Also the sleep before the first load in OnAppearing.
        /// </summary>
        const int REFRESH_DELAY_MS = 250;
        const int MAX_ALLOWABLE_DELAY_MS = 5000;

        public MessagesPageUC()
        {
            try
            {
                InitializeComponent();

                // The two constants are the throttler's delay arguments, and the page's type name
                // is passed as its name.
                m_reloadActionThrottler = new ActionThrottler(REFRESH_DELAY_MS, MAX_ALLOWABLE_DELAY_MS, GetType().Name);
                m_reloadActionThrottler.ActionRequested += ReloadMessagesThrottled;

                // FindByName looks the control up by its XAML name, so it only works after
                // InitializeComponent has built the page.
                _chatControl = this.FindByName<ChatControlPCL>("msgPageChatControl");

                _chatControl.ItemSelected += OnLvItemSelected;
                _chatControl.ChatEntryClicked += OnChatEntryClicked;
                _chatControl.ChatEntryLongClicked += OnChatEntryLongClicked;
                // The callback is added to the control here and invoked again in
                // OnChatEntryLongClicked to build the popup menu.
                _chatControl.MenuCommandCallback += GetMenuCommandsForMessage;
                _chatControl.MessageEntered += OnChatMessageEntered;

                // The cache is bound to the host that is current when the page is constructed.
                m_csMsgCache = new ClientSideMessageCache(App.CurrentHost);

                // A topic opened at a message (search, notification hub) is built before RootCircleMD
                // sends CircleSelectedNoLastTopic with the message; its next load scrolls there.
                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSelectedNoLastTopic.ToString(), ScrollToMessage);
            }
            catch (System.Exception ex) { EH.StdLogException(log, ex); }
        }

        /// <summary>
        /// Decides whether a message-change event concerns this page. Either the affected topics
        /// contain App.TopicID, or the event's AppID matches the current host's AppID ignoring
        /// case. For example, an event whose topic list leaves out the open topic but carries the
        /// host's AppID still triggers a reload.
        /// </summary>
        void MessagesChangedMessagingCenterSubscriptionHandler(VVMessages evtInfo)
        {
            try
            {
                log.DebugFormat("{0} Circle:{1} Topics:{2}", new StackFrame().GetMethod().Name, evtInfo.AppID, evtInfo.TopicsAffected.ToCSV());

                log.InfoFormat("{0} MIGF ", EH.MethodName("MessagesChangedMessagingCenterSubscriptionHandler"));

                // X we all are associated with the host try not to get confused with a appid/ circle id
                bool msgAboutMe = false;
                msgAboutMe = evtInfo.TopicsAffected.Contains(App.TopicID, true);
                // The AppID test only runs when the topic test failed, and an empty AppID never
                // matches.
                if (!msgAboutMe) { msgAboutMe = evtInfo.AppID.NotNullEmpty() && evtInfo.AppID.EqualsInsensitive(App.CurrentHost?.AppID); }

                if (msgAboutMe)
                {
                    log.DebugFormat("{0} we are affected, requesting action", new StackFrame().GetMethod().Name);
                    m_reloadActionThrottler.RequestAction();
                    log.InfoFormat("{0} MIGF RequestAction", EH.MethodName("MessagesChangedMessagingCenterSubscriptionHandler"));
                }
            }
            catch (Exception ex) { EH.StdLogException(log, ex); }
        }

        void SystemInfoMessageSubscriptionHandler(VVMessages evtInfo)
        {
            try
            {
                log.InfoFormat("{0} ==> {1}", new StackFrame().GetMethod().Name, evtInfo.String1);
                // Puts the info message into the cache and shows the whole list again, on the main
                // thread, where the reload changes the cache too.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        m_csMsgCache.ShowSystemInternalInfoMessage(evtInfo.String1);
                        _chatControl.Items = m_csMsgCache.CurrentMessages;
                    }
                    catch (Exception ex) { EH.StdLogException(log, ex); }
                });
            }
            catch (Exception ex) { EH.StdLogException(log, ex); }
        }

        /// <summary>
        /// Raised by the throttler, possibly off the main thread; LoadMessages moves its own work
        /// onto the main thread.
        /// </summary>
        void ReloadMessagesThrottled(object sender, EventArgs e)
        {
            log.InfoFormat("{0} MIGF is reloading the message list", new StackFrame().GetMethod().Name);
            LoadMessages();
        }

        /// <summary>
        /// Returns at once; the load and the subscriptions run on a background task that is not
        /// awaited.
        /// </summary>
        protected override void OnAppearing()
        {
            log.InfoFormat("{0}-{1} #2042", GetType().Name, new StackFrame().GetMethod().Name);
            base.OnAppearing();

            var loadTask = Task.Factory.StartNew(() =>
            {
                // The load only starts REFRESH_DELAY_MS (250 ms) after the page appears.
                System.Threading.Thread.Sleep(REFRESH_DELAY_MS);

                LoadMessages();

                // Each Subscribe is preceded by an Unsubscribe, so a page that appears several
                // times holds one subscription per event, not one per appearance.
                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.AnyProfileUpdated.ToString());
                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.AnyProfileUpdated.ToString(), OnAnyProfileUpdated);

                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.ScrollToMessage.ToString());
                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.ScrollToMessage.ToString(), ScrollToMessage);

                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.MessagesChangedEvt.ToString());
                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.MessagesChangedEvt.ToString(), MessagesChangedMessagingCenterSubscriptionHandler);

                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.SystemInternalInfoMessage.ToString());
                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.SystemInternalInfoMessage.ToString(), SystemInfoMessageSubscriptionHandler);

            });
        }

        /// <summary>
        /// Removes the profile, scroll and message-change subscriptions added in OnAppearing. The
        /// constructor's CircleSelectedNoLastTopic subscription is not touched, so it stays active
        /// while the page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                log.InfoFormat("{0}-{1} #2042", GetType().Name, new StackFrame().GetMethod().Name);
                base.OnDisappearing();

                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.AnyProfileUpdated.ToString());
                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.ScrollToMessage.ToString());
                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.MessagesChangedEvt.ToString());

                log.InfoFormat("{0} OnDisappearing has UNSUB'd to messages", GetType().Name);
            }
            catch (Exception ex) { EH.StdLogException(log, ex); }
        }

        /// <summary>
        /// Refreshes the author details shown on cached messages for one MasterProfileId, then
        /// shows the updated list.
        /// </summary>
        void OnAnyProfileUpdated(VVMessages msg)
        {
            try
            {
                log.InfoFormat("{0} fired for MPFID {1}",
                                new StackFrame().GetMethod().Name,
                                msg.MasterProfileId);

                List<string> msgsToDelete = new List<string>();
                // The list of ids to delete is filled by the cache call but not used after it. The
                // cache is changed on the main thread, where the reload changes it too.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        m_csMsgCache.UpdateMessagesWithNewUserDetails(msg.MasterProfileId, msgsToDelete);
                        _chatControl.Items = m_csMsgCache.CurrentMessages;
                    }
                    catch (System.Exception ex) { EH.StdLogException(log, ex); }
                });

            }
            catch (System.Exception ex) { EH.StdLogException(log, ex); }
        }

        /// <summary>
        /// While the chat control is in edit mode, a back press only leaves edit mode and returns
        /// true, which keeps the page open. Otherwise, and on an exception, it returns false so
        /// normal back navigation goes ahead. The result of the base call is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                base.OnBackButtonPressed();
                // true will not allow movement back to main page.
                if (_chatControl.InEditMode)
                {
                    _chatControl.InEditMode = false;
                    return true;
                }
                else
                    return false;

            }
            catch (System.Exception ex) { EH.StdLogException(log, ex); }
            return false;
        }

        /// <summary>
        /// Does nothing but log a warning when App.TopicID is null or empty, and the current Items
        /// stay as they were. Otherwise, on the main thread, it reads the topic's chat-stream
        /// message types with the Chat subtype into the cache and assigns the cache's list to the
        /// control.
        /// </summary>
        void LoadMessages()
        {
            try
            {
                if (App.TopicID.NotNullEmpty())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Times the database read and the Items assignment for the log.
                        var et = new ElapsedTimer(new StackFrame().GetMethod().Name);

                        m_csMsgCache.GetChatEntriesFromDb(App.TopicID, MessageWithUserID.ChatStreamRelatedMessageTypes, et,
                            string.Empty, string.Empty, new List<MessageSubTypes>() { MessageSubTypes.Chat });
                        _chatControl.Items = m_csMsgCache.CurrentMessages;
                        et.ElapsedMs("GetChatEntriesFromDb set_Items");

                        // Handled after Items is replaced, then cleared, so a later reload does
                        // not scroll to the same message again.
                        if (ScrollToMsgId.NotNullEmpty())
                        {
                            log.InfoFormat("{0}-{1} setting control-prop ScrollToMsgId to {2}",
                                GetType().Name,
                                new StackFrame().GetMethod().Name,
                                ScrollToMsgId);

                            _chatControl.ScrollToMsgId = ScrollToMsgId;
                            ScrollToMsgId = string.Empty;
                        }
                    });
                }
                else
                    log.WarnFormat("{0} App.TopicId was NullEmpty() no data will be loaded", new StackFrame().GetMethod().Name);
            }
            catch (System.Exception ex) { EH.StdLogException(log, ex); }
        }

        /// <summary>
        /// Trims the entered text, then saves or sends it on a background task so the UI thread is
        /// not blocked.
        /// </summary>
        void OnChatMessageEntered(object sender, MessageEnteredEventArgs e)
        {
            var markupText = string.Empty;
            try
            {
                markupText = e.MessageText.TrimWhitespaceAndNewlines();
                log.InfoFormat("{0} len:{1}", EH.MethodName("OnChatMessageEntered"), markupText.Length);
                // The control is read here, on the main thread, and reset on it after the save.
                bool inEditMode = _chatControl.InEditMode;
                string msgIdBeingEdited = _chatControl.MsgIdBeingEdited;
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (inEditMode)
                        {
                            // Rewrites the message whose id was being edited in the current topic.
                            // A failed result shows its MessageText as a long alert.
                            dtoResult result = m_csMsgCache.SaveEditedMessage(m_csMsgCache.Host, App.TopicID, ChatHostType.Chat, string.Empty, markupText, msgIdBeingEdited);
                            if (!result.Result)
                            {
                                DependencyService.Get<IMessage>().LongAlert(result.MessageText);
                            }
                            // Edit mode is left whether or not the save succeeded; the control is
                            // reset on the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                _chatControl.InEditMode = false;
                                _chatControl.MsgIdBeingEdited = string.Empty;
                            });
                        }
                        else
                        {
                            // The message text is logged only when debug logging is on; otherwise
                            // an empty string takes its place, so message content stays out of
                            // ordinary logs.
                            String loggedMarkupText = Logging.IsDebug() ? markupText : string.Empty;
                            log.InfoFormat("{0}about to SendMarkupTextMessage  len:{1} ===> {2}",
                                    EH.MethodName("OnChatMessageEntered"),
                                    markupText.Length,
                                    loggedMarkupText);

                            // A new text message with the Chat subtype for the current host and
                            // topic. The returned result is not used.
                            var sendResult = UserInterfaceShared.SendMarkupTextMessage(
                                                        MessagesPCL.MessageTypes.TextMessage,
                                                        UserInterfaceShared.GetMsgSubType(ChatHostType.Chat),
                                                        App.CurrentHost,
                                                        markupText,
                                                        App.TopicID,
                                                        string.Empty,
                                                        string.Empty, 
                                                        string.Empty);
                        }

                    }
                    catch (System.Exception ex)
                    {
                        EH.StdLogException(log, ex);
                    }
                });
            }
            catch (System.Exception ex) { EH.StdLogException(log, ex,
                ReflectionHelper.PrintNameVal(() => markupText, false)); }
        }

        /// <summary>
        /// Builds the long-press menu for one message. Copy is always offered; Edit and Delete are
        /// added only when CanEditDeleteMessage allows them for this message and the current host.
        /// If the id is not among the current Items, msg is null and Copy does nothing. On an
        /// exception the entries added so far are returned.
        /// </summary>
        public List<MenuCommandActions> GetMenuCommandsForMessage(string msgID)
        {
            var result = new List<MenuCommandActions>();

            try
            {
                var msg = _chatControl.Items.Where(qry => qry.MsgID == msgID).FirstOrDefault();
                bool CanEditDelete = UserInterfaceShared.CanEditDeleteMessage(msg, App.CurrentHost);

                result.Add(new MenuCommandActions()
                {
                    MenuCommandCaption = "Copy",
                    MenuCommandAction = () =>
                    {
                        if (msg != null)
                            ClientShared.Instance.PlatformSpecificHandler.CopyToClipboard(msg.MarkupText);
                    }
                });

                if (CanEditDelete)
                {
                    result.Add(new MenuCommandActions()
                    {
                        MenuCommandCaption = "Edit",
                        MenuCommandAction = () => EditChatMessage(msgID)
                    });

                    result.Add(new MenuCommandActions()
                    {
                        MenuCommandCaption = "Delete",
                        MenuCommandAction = () => DeleteChatMessage(msgID)
                    });
                }
            }
            catch (System.Exception ex) { EH.StdLogException(log, ex,
                ReflectionHelper.PrintNameVal(() => msgID, false)); }

            return result;
        }

        /// <summary>
        /// Puts the control into editing of a known message by giving it the message's id and text.
        /// An id not found among the current Items is ignored. OnChatMessageEntered later reads
        /// MsgIdBeingEdited back to save the edit.
        /// </summary>
        void EditChatMessage(string msgID)
        {
            try
            {
                var item = _chatControl.Items.Where(qry => qry.MsgID == msgID).FirstOrDefault();
                if (item != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            _chatControl.MsgIdBeingEdited = item.MsgID;
                            _chatControl.EditMarkupText = item.MarkupText;
                        }
                        catch (System.Exception ex) { EH.StdLogException(log, ex, ReflectionHelper.PrintNameVal(() => msgID, false)); }
                    });
                }
            }
            catch (System.Exception ex) { EH.StdLogException(log, ex,
                ReflectionHelper.PrintNameVal(() => msgID, false)); }
        }

        /// <summary>
        /// Marks the message deleted for the current host and topic on the calling thread. A failed
        /// result is shown as a long alert. Items is not reassigned here.
        /// </summary>
        public void DeleteChatMessage(string msgIdBeingDeleted)
        {
            try
            {
                log.InfoFormat("{0} msgid:{1}", new StackFrame().GetMethod().Name, msgIdBeingDeleted);

                dtoResult result = m_csMsgCache.MarkMessageDeleted(App.CurrentHost, App.TopicID, ChatHostType.Chat, string.Empty, msgIdBeingDeleted);
                if (!result.Result)
                {
                    DependencyService.Get<IMessage>().LongAlert(result.MessageText);
                }
            }
            catch (System.Exception ex) { EH.StdLogException(log, ex,
                ReflectionHelper.PrintNameVal(() => msgIdBeingDeleted, false)); }
        }

        /// <summary>
        /// Asks the control's MenuCommandCallback, which is GetMenuCommandsForMessage as wired in
        /// the constructor, for the entries and shows them in a ChatLvContextMenu popup.
        /// </summary>
        async void OnChatEntryLongClicked(object sender, ChatItemClickedEventArgs e)
        {
			try
			{
				log.InfoFormat("HOST {0} {1}", new System.Diagnostics.StackFrame().GetMethod().Name, e.MsgID);

                var menuItems = _chatControl.MenuCommandCallback(e.MsgID);

                var menuFrame = new ChatLvContextMenu(menuItems);
                await Navigation.PushPopupAsync(menuFrame);
			}
			catch (Exception ex) { EH.StdLogException(log, ex); }
        }

        void OnChatEntryClicked(object sender, ChatItemClickedEventArgs e)
        {
            try
            {
				log.InfoFormat("HOST {0} {1}", new System.Diagnostics.StackFrame().GetMethod().Name, e.MsgID);

                // An id that is not among the Items gives null, which ChatEntryClicked ignores.
                var entry = _chatControl.Items.Where(qry => qry.MsgID == e.MsgID).FirstOrDefault();
                ChatEntryClicked(entry);
            }
            catch (Exception ex) { EH.StdLogException(log, ex); }
        }

        void OnLvItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Only ChatEntryForJS selections are handled; anything else is ignored.
                var item = e.SelectedItem as ChatEntryForJS;
                if (item != null)
                {
					log.InfoFormat("HOST {0} {1}", new System.Diagnostics.StackFrame().GetMethod().Name, item?.MsgID);
                    ChatEntryClicked(item);
                }
            }
            catch (Exception ex) { EH.StdLogException(log, ex); }
        }

        /// <summary>
        /// Opens a full-screen viewer for image messages; other message types do nothing.
        /// </summary>
        void ChatEntryClicked(ChatEntryForJS entry)
        {
            try
            {
                string FullFilePath = string.Empty;
                if (entry != null)
                {
                    if (entry.MessageType == (int)MessageTypes.ImagMessageBase64Encoded)
                    {
                        // The entry's MarkupText is used as the key into the host's file map. The
                        // local file is only used if it exists on disk.
                        var fileRecord = App.CurrentHost.FileMapManager.GetCopyOfGlobalFileRecordFromFMAP(entry.MarkupText);

                        if (fileRecord != null)
                        {
                            string PotentialPath = fileRecord.GetLocalFullPath(App.CurrentHost);

                            if (File.Exists(PotentialPath)) 
                            {
                                FullFilePath = PotentialPath; 
                            }
                        }

                        // Without a usable local file, the image is rebuilt from the entry's
                        // Base64Data. Invalid or null data throws, the exception is logged by the
                        // outer catch, and no viewer opens.
                        if (FullFilePath.IsNullEmpty())
                        {
                            var bytes = Convert.FromBase64String(entry.Base64Data);
                            var folder = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

                            var pathToRootMessagesCache = ImageMobile.GetMobileMd5ImagesPath();
                            // The file is named after a hash of the encoded data, so the same
                            // image always maps to the same cache file and is only written once.
                            string fileName = HashCrc32.GetMD5ForString(entry.Base64Data); 
                            var imageFullPath = Path.Combine(pathToRootMessagesCache, fileName);

                            if (!File.Exists(imageFullPath))
                            {
                                File.WriteAllBytes(imageFullPath, bytes);
                            }

                            FullFilePath = imageFullPath;
                        }

                        if (FullFilePath.NotNullEmpty())
                        {
                            // Shown modally; the push is not awaited.
                            var viewImage = new ViewImage(FullFilePath);
                            Navigation.PushModalAsync(viewImage);
                        }
                    }
                }
            }
            catch (System.Exception ex) { EH.StdLogException(log, ex,
                ReflectionHelper.PrintNameVal(() => entry, false)); }
        }

        async void OnMenu(object sender, System.EventArgs args)
        {
            threedotMenuPopup popup = new threedotMenuPopup();
            await Navigation.PushPopupAsync(popup);
        }

        public async void OnSearch(object sender, System.EventArgs args)
        {
            await Navigation.PushModalAsync(new Views.Search());
        }

        /// <summary>
        /// Only stores the target id; the scroll itself happens when the next LoadMessages passes
        /// it to the control. Reached through both the ScrollToMessage and the
        /// CircleSelectedNoLastTopic subscriptions.
        /// </summary>
        void ScrollToMessage(VVMessages obj)
        {
            log.InfoFormat("{0} is scrolling to msg {1}", new StackFrame().GetMethod().Name, obj.TargetMsgId);
            MessagesPageUC.ScrollToMsgId = obj.TargetMsgId;
        }
    }
}
