/*
 * A Xamarin.Forms page that shows, sends, edits and deletes comments tied to one file map id
 * within the current topic, using a chat control. When the page appears, a background task waits
 * briefly, loads entries from a client-side message cache and subscribes to MessagingCenter
 * events. Event handlers change the cache and then reassign the control's Items on the main
 * thread. Control events lead to sending or saving edits, a context menu of per-message commands,
 * and an image viewer that needs a local file. A static ScrollToMsgId holds a scroll target from
 * the ScrollToMessage event until the next load applies it and clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MessagesPCL;
using ImageCircle.Forms.Plugin.Abstractions;
using ImageCircle.Forms.Plugin;

using PAClientShared;
using MobileClient.Controls.CCV4;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Diagnostics;
using System.IO;
using MobileClient.Messages;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileLevelComments : ContentPage
    {
		#region logger
		/// <summary>
		/// Shared by every instance of the page; the log property creates it the first time it is
		/// read.
		/// </summary>
		static IPALog m_log = null;
		private static IPALog log
		{
			get
			{
				if (m_log == null)
				{
					m_log = Logging.GetClassLogger("");
				}
				return m_log;
			}
		}
        #endregion
        /// <summary>
        /// Found by name after InitializeComponent; the handlers look up messages in its Items, and
        /// the cache's CurrentMessages are assigned back to its Items after each change.
        /// </summary>
        ChatControlPCL _chatControl;
		/// <summary>
		/// Holds the messages shown on this page; loading, editing, deleting, profile refresh and
		/// system info all go through it before Items is rebound.
		/// </summary>
		PAClientShared.ClientSideMessageCache m_csMsgCache;
		/// <summary>
		/// Passed twice as the two id arguments when loading and sending, and as the host id when
		/// saving an edit or deleting.
		/// </summary>
		string m_fmapId;
        string m_fileName;
        /// <summary>
        /// Static, so it is shared by all instances of this page. ScrollToMessage sets it, and
        /// LoadMessages hands it to the control once and then clears it.
        /// </summary>
        public static string ScrollToMsgId = string.Empty;

        /// <summary>
        /// Both fields start empty and are set only after the control and cache are wired. If any
        /// step throws, the exception is logged with both arguments and the page keeps empty ids.
        /// </summary>
        public FileLevelComments(string fmapid, string fileName)
        {
            m_fmapId = string.Empty;
            m_fileName = string.Empty;
            try
            {
                // Must run first, because BindingContext and the named chat control come from the
                // XAML.
                InitializeComponent();
                ((ViewModels.FileLevelCommentsViewModel)BindingContext).FileMapID = fmapid;
                ((ViewModels.FileLevelCommentsViewModel)BindingContext).FileName = fileName;

                _chatControl = this.FindByName<ChatControlPCL>("FileLevelCommentChatControl");
                _chatControl.ItemSelected += OnLvItemSelected;
                _chatControl.ChatEntryClicked += OnChatEntryClicked;
                _chatControl.ChatEntryLongClicked += OnChatEntryLongClicked;
                // OnChatEntryLongClicked calls this callback to build its popup menu, so the menu
                // contents come from GetMenuCommandsForMessage.
                _chatControl.MenuCommandCallback += GetMenuCommandsForMessage;
                _chatControl.MessageEntered += OnChatMessageEntered;

                // Bound to the host that is current when the page is built; later calls pass
                // App.CurrentHost or the cache's own Host.
                m_csMsgCache = new ClientSideMessageCache(App.CurrentHost);

                m_fmapId = fmapid;
                m_fileName = fileName;
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex, PAClientShared.ReflectionHelper.PrintNameVal(() => fmapid),
                    PAClientShared.ReflectionHelper.PrintNameVal(() => fileName));
            }
        }
        #region subscription handlers
        /// <summary>
        /// Reloads when the event's affected topics include the current topic. Failing that, it
        /// reloads when the event's AppID is non-empty and matches the current host's AppID
        /// ignoring case. For example, an event for some other topic but with the same AppID still
        /// triggers a reload.
        /// </summary>
        private void MessagesChangedMessagingCenterSubscriptionHandler(VVMessages evtInfo)
        {
            try
            {
                log.DebugFormat("{0} Circle:{1} Topics:{2}", new StackFrame().GetMethod().Name, evtInfo.AppID, evtInfo.TopicsAffected.ToCSV());
                var isUs = false;

                isUs = evtInfo.TopicsAffected.Contains(App.TopicID, true);

                if (isUs == false)
                {
                    isUs = evtInfo.AppID.NotNullEmpty() && evtInfo.AppID.EqualsInsensitive(App.CurrentHost?.AppID);
                }

                if (isUs)
                {
                    log.DebugFormat("{0} we are affected, requesting action", new StackFrame().GetMethod().Name);
                    // LoadMessages does its own dispatch to the main thread, so this handler can
                    // run on whichever thread published the event.
                    LoadMessages();
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }
		/// <summary>
		/// Logs the info text, then adds it to the cache and rebinds the list.
		/// </summary>
		private void SystemInfoMessageSubscriptionHandler(VVMessages evtInfo)
		{
            try
            {
                log.InfoFormat("{0} ==> {1}", new StackFrame().GetMethod().Name, evtInfo.String1); 
                // On the main thread, where the load changes the cache too.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    try
                    {
                        m_csMsgCache.ShowSystemInternalInfoMessage(evtInfo.String1);
                        _chatControl.Items = m_csMsgCache.CurrentMessages;
                    }
                    catch (Exception ex)
                    {
                        EH.StdLogException(log, ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
		}
        #endregion

        #region data loading and unloading/subscriptions/events
        /// <summary>
        /// Does nothing but log a warning when App.TopicID is empty. Otherwise it queues the
        /// database read and the rebind on the main thread and returns before they run.
        /// </summary>
        void LoadMessages()
        {
            try
            {
                if(App.TopicID.NotNullEmpty())
                {
                    // Started before dispatch, so the elapsed time logged after set_Items covers
                    // both the wait for the main thread and the database read.
                    ElapsedTimer et = new ElapsedTimer(new StackFrame().GetMethod().Name); //start counter

                    // load comments into CSMC and assign itemsource with info from CSMC as main
                    // thread, so the cache is only changed from one thread
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        // Only document-comment message types are read, limited to the file-level
                        // comment and system internal log entry subtypes for this file map id.
                        m_csMsgCache.GetChatEntriesFromDb(App.TopicID, MessageWithUserID.DocCommentMessageTypes, et,
                            m_fmapId, m_fmapId, new List<MessageSubTypes> { MessageSubTypes.FILE_LEVEL_COMMENT, MessageSubTypes.SYSTEM_INTERNAL_LOG_ENTRY });
                        _chatControl.Items = m_csMsgCache.CurrentMessages;
                        et.ElapsedMs("GetChatEntriesFromDb set_Items");
                        // Applied after Items is assigned, so the target can be among the loaded
                        // entries. Clearing it means one request scrolls only once.
                        if (ScrollToMsgId.NotNullEmpty())
                        {
                            log.InfoFormat("{0}-{1} setting control-prop ScrollToMsgId to {2}", this.GetType().Name, new StackFrame().GetMethod().Name, ScrollToMsgId);
                            _chatControl.ScrollToMsgId = ScrollToMsgId;
                            ScrollToMsgId = string.Empty;
                        }
                    }));
                }
                else
                {
                    log.WarnFormat("{0} App.TopicId was NullEmpty() no data will be loaded", new StackFrame().GetMethod().Name);
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }
        /// <summary>
        /// The load and subscriptions run on a background task after a 250 ms sleep, so events
        /// published before the task subscribes are not received. Each Subscribe comes after an
        /// Unsubscribe for the same event, so appearing more than once leaves one handler per event
        /// for this page.
        /// </summary>
        protected override void OnAppearing()
        {
            log.InfoFormat("{0}-{1} #2042", this.GetType().Name, new StackFrame().GetMethod().Name);
            base.OnAppearing();
            Task LoadTask = Task.Factory.StartNew(() =>
            {
                Thread.Sleep(250);
                LoadMessages();

                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.AnyProfileUpdated.ToString());
                MessagingCenter.Subscribe<VVMessages>(this, (VVMEvents.AnyProfileUpdated.ToString()), OnAnyProfileUpdated);

                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.ScrollToMessage.ToString());
                MessagingCenter.Subscribe<VVMessages>(this, (VVMEvents.ScrollToMessage.ToString()), ScrollToMessage);

                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.MessagesChangedEvt.ToString());
                MessagingCenter.Subscribe<VVMessages>(this, (VVMEvents.MessagesChangedEvt.ToString()), MessagesChangedMessagingCenterSubscriptionHandler);

                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.SystemInternalInfoMessage.ToString());
                MessagingCenter.Subscribe<VVMessages>(this, (VVMEvents.SystemInternalInfoMessage.ToString()), SystemInfoMessageSubscriptionHandler);

            });
        }
        /// <summary>
        /// Removes the profile, scroll and messages-changed subscriptions added in OnAppearing.
        /// Errors are logged, not thrown.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                log.InfoFormat("{0}-{1} #2042", this.GetType().Name, new StackFrame().GetMethod().Name);
                base.OnDisappearing();
                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.AnyProfileUpdated.ToString());
                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.ScrollToMessage.ToString());
                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.MessagesChangedEvt.ToString());
                log.InfoFormat("{0} OnDisappearing has UNSUB'd to messages",this.GetType().Name);

            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        /// <summary>
        /// Can be raised on any thread; the cache change and rebind are deferred to the main thread
        /// like the other handlers.
        /// </summary>
        private void OnAnyProfileUpdated(VVMessages msg)
        {
            try
            {
                log.InfoFormat("{0} fired for MPFID {1}", new StackFrame().GetMethod().Name, msg.MasterProfileId);

                List<string> users = new List<string>();
                // The user list is passed empty; messages are refreshed for the one updated
                // profile id and rebound, on the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    try
                    {
                        this.m_csMsgCache.UpdateMessagesWithNewUserDetails(msg.MasterProfileId, users);
                        _chatControl.Items = m_csMsgCache.CurrentMessages;
                    }
                    catch (Exception ex)
                    {
                        EH.StdLogException(log, ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }
        #endregion

        /// <summary>
        /// While the chat control is editing, a back press only leaves edit mode and returns true,
        /// which keeps the page open. Otherwise it returns false and navigation goes ahead. The
        /// base result is ignored, and an exception also leads to false.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                base.OnBackButtonPressed();
                if (_chatControl.InEditMode)
                {
                    _chatControl.InEditMode = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
            return false;
        }
        private void OnBack(object sender, EventArgs args)
        {
            // The pop is not awaited, so the handler returns before navigation completes.
            Navigation.PopModalAsync();
        }
        private void OnChatMessageEntered(object sender, MessageEnteredEventArgs e)
        {
            string markupText = string.Empty;
            try
            {
                // Leading and trailing whitespace and newlines are trimmed first, and only the
                // trimmed length is logged.
                markupText = e.MessageText.TrimWhitespaceAndNewlines();
                log.InfoFormat("{0} len:{1}", EH.MethodName(), markupText.Length);

                // Saving or sending runs off the UI thread; failures there are logged inside the
                // task because nothing awaits it. The control is read here and reset on the UI thread.
                bool inEditMode = _chatControl.InEditMode;
                string msgIdBeingEdited = _chatControl.MsgIdBeingEdited;
                Task OnSendTask = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (inEditMode)
                        {
                            var results = m_csMsgCache.SaveEditedMessage(m_csMsgCache.Host, App.TopicID, ChatHostType.FILE_LEVEL, m_fmapId, markupText, msgIdBeingEdited);
                            // A failed save shows the cache's message text as a long alert. This
                            // is raised from the background task.
                            if (results.Result == false)
                                DependencyService.Get<IMessage>().LongAlert(results.MessageText);

                            // Edit mode and the edited id are reset whether or not the save
                            // succeeded.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(new Action(() =>
                            {
                                _chatControl.InEditMode = false;
                                _chatControl.MsgIdBeingEdited = string.Empty;
                            }));
                        }
                        else
                        {
                            // The full text goes to the log only when debug logging is on;
                            // otherwise only its length is logged.
                            string sendingString = Logging.IsDebug() ? markupText : string.Empty;
                            log.InfoFormat("{0}about to SendMarkupTextMessage  len:{1} ===> {2}", EH.MethodName(), markupText.Length, sendingString);
                            // Sends the comment as a text message with the file-level subtype,
                            // using the file map id for both id arguments. The result is not used
                            // here.
                            var result = UserInterfaceShared.SendMarkupTextMessage( MessageTypes.TextMessage,UserInterfaceShared.GetMsgSubType(ChatHostType.FILE_LEVEL), 
                               App.CurrentHost, markupText, App.TopicID, 
                                m_fmapId, m_fmapId, string.Empty);
                        }
                    }
                    catch (Exception ex)
                    {
                        EH.StdLogException(log, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex, PAClientShared.ReflectionHelper.PrintNameVal(() => markupText));
            }
        }
        /// <summary>
        /// Looks up the message by id in the control's Items. Copy is always added and checks for a
        /// null message only when run. Edit and Delete are added only when CanEditDeleteMessage
        /// allows it for the current host. For example, the author gets Copy, Edit and Delete, and
        /// anyone else gets only Copy. If an exception occurs, the commands added so far are
        /// returned.
        /// </summary>
        public List<MenuCommandActions> GetMenuCommandsForMessage(string msgID)
        {
            var commands = new List<MenuCommandActions>();
            try
            {
                var msg = this._chatControl.Items.Where(qry => qry.MsgID == msgID).FirstOrDefault();
                var userIsMsgAuthor = UserInterfaceShared.CanEditDeleteMessage(msg, App.CurrentHost);

                 commands.Add(new MenuCommandActions()
                 {
                      MenuCommandCaption = "Copy",
                      MenuCommandAction = new Action(() => { if (msg != null) { ClientShared.Instance.PlatformSpecificHandler.CopyToClipboard(msg.MarkupText); } })
                }); 

                 if (userIsMsgAuthor)
                 {
                      commands.Add(new MenuCommandActions()
                      {
                          MenuCommandCaption = "Edit",
                          MenuCommandAction = new Action(() => { this.EditChatMessage(msgID); })
                      });
                      commands.Add(new MenuCommandActions()
                      {
                          MenuCommandCaption = "Delete",
                          MenuCommandAction = new Action(() => { this.DeleteChatMessage(msgID); })
                      });
                 }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex, PAClientShared.ReflectionHelper.PrintNameVal(() => msgID));
            }

            return commands;
        }

		/// <summary>
		/// Does nothing when the id is not in Items. Otherwise it sets the id and text on the main
		/// thread. OnChatMessageEntered later reads that id as the message to save.
		/// </summary>
		private void EditChatMessage(string msgID)
		{
			try
			{
				var item = this._chatControl.Items.Where(qry => qry.MsgID == msgID).FirstOrDefault();
				if (item != null)
				{
					Device.BeginInvokeOnMainThread(new Action(() =>
					{
						try
						{
							this._chatControl.MsgIdBeingEdited = item.MsgID;
							this._chatControl.EditMarkupText = item.MarkupText;
						}
						catch (Exception ex)
						{
							EH.StdLogException(log, ex, PAClientShared.ReflectionHelper.PrintNameVal(() => msgID));
                        }
					}));
				}
			}
			catch (Exception ex)
			{
				EH.StdLogException(log, ex, PAClientShared.ReflectionHelper.PrintNameVal(() => msgID));
			}
		}
		/// <summary>
		/// Runs on the caller's thread and does not reassign Items itself. A failed delete shows
		/// the cache's message as a long alert.
		/// </summary>
		public void DeleteChatMessage(string msgIdBeingDeleted)
		{
			try
			{
                log.InfoFormat("{0} msgid:{1}", new StackFrame().GetMethod().Name, msgIdBeingDeleted);
                var results = m_csMsgCache.MarkMessageDeleted(App.CurrentHost, App.TopicID, ChatHostType.FILE_LEVEL, m_fmapId, msgIdBeingDeleted);
                if (results.Result == false)
                    DependencyService.Get<IMessage>().LongAlert(results.MessageText);
            }
			catch (Exception ex)
			{
				EH.StdLogException(log, ex, PAClientShared.ReflectionHelper.PrintNameVal(() => msgIdBeingDeleted));
			}
		}

		/// <summary>
		/// Builds the menu through the control's callback, which is hooked to
		/// GetMenuCommandsForMessage in the constructor, and then shows it as a popup.
		/// </summary>
		async void OnChatEntryLongClicked(object sender, ChatItemClickedEventArgs e)
		{
			try
			{
               log.InfoFormat("HOST {0} {1}", new StackFrame().GetMethod().Name, e.MsgID);
               var commands = this._chatControl.MenuCommandCallback(e.MsgID);

               var chatLvContextMenu = new ChatLvContextMenu(commands);
               await Navigation.PushPopupAsync(chatLvContextMenu, true);
            }
			catch (Exception ex)
			{
				EH.StdLogException(log, ex);
			}
		}
		/// <summary>
		/// A missing entry is passed on as null, and ChatEntryClicked then does nothing.
		/// </summary>
		private void OnChatEntryClicked(object sender, ChatItemClickedEventArgs e)
		{
			try
			{
                log.InfoFormat("HOST {0} {1}", new StackFrame().GetMethod().Name, e.MsgID);
                ChatEntryForJS foundEntry = this._chatControl.Items.Where(qry => qry.MsgID == e.MsgID).FirstOrDefault();
				ChatEntryClicked(foundEntry);
			}
			catch (Exception ex)
			{
				EH.StdLogException(log, ex);
			}
		}
		/// <summary>
		/// Selections that are null or not a ChatEntryForJS are ignored.
		/// </summary>
		private void OnLvItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				ChatEntryForJS item;
				if ((item = (e.SelectedItem as ChatEntryForJS)) != null)
				{
					log.InfoFormat("HOST {0} {1}", new StackFrame().GetMethod().Name, item?.MsgID);
					this.ChatEntryClicked(item);
				}
			}
			catch (Exception ex)
			{
				EH.StdLogException(log, ex);
			}
		}
		/// <summary>
		/// Acts only on base64 image messages, whose MarkupText is used as the file map key. It
		/// prefers an existing local copy of the matching global file record. If there is none, it
		/// writes the decoded Base64Data to the mobile images folder and opens that path in a modal
		/// ViewImage.
		/// </summary>
		private void ChatEntryClicked(ChatEntryForJS entry)
		{
			try
			{
				var path = string.Empty;
				if (entry != null && entry.MessageType == MessageTypes.ImagMessageBase64Encoded)		// image
				{
					// get from from GlobalFileRecord cache which is keyed on file master file id
                    var file = App.CurrentHost.FileMapManager.GetCopyOfGlobalFileRecordFromFMAP(entry.MarkupText);

					if (file != null)
					{
						// if found, check if exists locally
						var candidatePath = file.GetLocalFullPath(App.CurrentHost);
						if (File.Exists(candidatePath))
						{
							// if found, assign to path
							path = candidatePath;
						}            
					}

					if (path.IsNullEmpty())
					{
						// if not found, write from base64 to disk
						byte[] content_Data = Convert.FromBase64String(entry.Base64Data);
						string localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        var imgFolder = ImageMobile.GetMobileMd5ImagesPath();
                        // The file is named by the MD5 of the base64 text, so the same image data
                        // always maps to the same file and is reused.
                        string tmpFileName = PAClientShared.HashCrc32.GetMD5ForString(entry.Base64Data); ;
						string tmpPath = Path.Combine(imgFolder, tmpFileName);
						// An existing file with that name is not rewritten.
						if (!File.Exists(tmpPath))
						{
							File.WriteAllBytes(tmpPath, content_Data);
						}
						path = tmpPath;
					}

					if (path.NotNullEmpty())
					{
                        var viewImage = new ViewImage(path);
						this.Navigation.PushModalAsync(viewImage);
					}
				}
			}
			catch (Exception ex)
			{
				EH.StdLogException(log, ex, PAClientShared.ReflectionHelper.PrintNameVal(() => entry));
			}
		}

        async void OnMenu(object sender, EventArgs args)
        {
            // Shows the three-dot menu as an animated popup page.
            var popup = new threedotMenuPopup();
            await Navigation.PushPopupAsync(popup, true);
        }
        public async void OnSearch(object sender, EventArgs args)
        {
            // Opens the search page modally on top of this one.
            await Navigation.PushModalAsync(new Search());
        }

        #region scroll to msg
        /// <summary>
        /// handler for scroll messages
        /// </summary>
        private void ScrollToMessage(VVMessages obj)
        {
            // Only stores the target id. The scroll happens at the next LoadMessages, such as
            // after a messages-changed event or the next appearance.
            log.InfoFormat("{0} is scrolling to msg {1}", new StackFrame().GetMethod().Name, obj.TargetMsgId);
            ScrollToMsgId = obj.TargetMsgId;
        }
        #endregion

    }
}
