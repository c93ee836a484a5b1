using System;
using System.Collections.Generic;
using System.IO;
using MessagesPCL;
using Xamarin.Forms;

namespace MobileClient.Controls.CCV4
{
    /// <summary>
    /// The chat control: its entries in Forms views and an entry box. A tap on a text entry reaches
    /// NotifyChatItemClicked and a long press NotifyChatItemLongClicked, as the Android renderer's
    /// list did; a tap on an image entry selects it (ItemSelected). Completing the box raises
    /// MessageEntered.
    /// </summary>
    public class ChatControlPCL : ContentView
    {
        readonly StackLayout _rows = new StackLayout();
        readonly Entry _entry = new Entry { Placeholder = "message" };
        List<ChatEntryForJS> _items = new List<ChatEntryForJS>();
        bool _inEditMode;

        public ChatControlPCL()
        {
            BindableLayout.SetItemTemplate(_rows, new DataTemplate(() => new ChatRow(this)));
            _entry.Completed += OnEntryCompleted;
            Content = new StackLayout { Children = { new ScrollView { Content = _rows, VerticalOptions = LayoutOptions.FillAndExpand }, _entry } };
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public event EventHandler<ChatItemClickedEventArgs> ChatEntryClicked;

        public event EventHandler<ChatItemClickedEventArgs> ChatEntryLongClicked;

        public event EventHandler<MessageEnteredEventArgs> MessageEntered;

        /// <summary>
        /// Builds the context menu of the entry with the given id.
        /// </summary>
        public MenuCommandCallbackHandler MenuCommandCallback { get; set; }

        /// <summary>
        /// The entries shown; setting the list (even the same one again) shows it anew, on the main
        /// thread.
        /// </summary>
        public List<ChatEntryForJS> Items
        {
            get { return _items; }
            set
            {
                var items = _items = value ?? new List<ChatEntryForJS>();
                if (Device.IsInvokeRequired)
                {
                    Device.BeginInvokeOnMainThread(() => Show(items));
                }
                else
                {
                    Show(items);
                }
            }
        }

        /// <summary>
        /// Leaving edit mode empties the entry box of the text being edited.
        /// </summary>
        public bool InEditMode
        {
            get { return _inEditMode; }
            set
            {
                if (_inEditMode && !value)
                {
                    _entry.Text = string.Empty;
                }

                _inEditMode = value;
            }
        }

        public string MsgIdBeingEdited { get; set; }

        /// <summary>
        /// Puts the text of the message being edited in the entry box and enters edit mode.
        /// </summary>
        public string EditMarkupText
        {
            get { return _entry.Text; }
            set
            {
                _entry.Text = value;
                InEditMode = true;
            }
        }

        /// <summary>
        /// The entry to bring into view; every entry is shown here, so it is only kept.
        /// </summary>
        public string ScrollToMsgId { get; set; }

        public void NotifyChatItemClicked(string msgID)
        {
            ChatEntryClicked?.Invoke(this, new ChatItemClickedEventArgs { MsgID = msgID });
        }

        public void NotifyChatItemLongClicked(string msgID)
        {
            ChatEntryLongClicked?.Invoke(this, new ChatItemClickedEventArgs { MsgID = msgID });
        }

        void Show(List<ChatEntryForJS> items)
        {
            BindableLayout.SetItemsSource(_rows, null);
            BindableLayout.SetItemsSource(_rows, items);
        }

        void OnEntryCompleted(object sender, EventArgs e)
        {
            var text = _entry.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            _entry.Text = string.Empty;
            MessageEntered?.Invoke(this, new MessageEnteredEventArgs { MessageText = text });
        }

        /// <summary>
        /// A row laid out as the renderer's layouts were: a divider's text; a text message with its
        /// sender and time when it has an avatar; an image message with its sender and time.
        /// </summary>
        class ChatRow : StackLayout
        {
            readonly ChatControlPCL _control;

            public ChatRow(ChatControlPCL control)
            {
                _control = control;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                Children.Clear();
                GestureRecognizers.Clear();
                Effects.Clear();
                if (!(BindingContext is ChatEntryForJS entry))
                {
                    return;
                }

                if (entry.ClientEntryType == EntryTypeEnum.Divider)
                {
                    Children.Add(new Label { Text = entry.MarkupText });
                    return;
                }

                var tap = new TapGestureRecognizer();
                if (entry.MessageType == MessageTypes.TextMessage)
                {
                    if (!string.IsNullOrEmpty(entry.avatarPath))
                    {
                        Children.Add(new Image { Source = entry.avatarPath });
                        Children.Add(new Label { Text = string.Format("{0} {1}", entry.UserName, entry.MessageHeaderDateTime) });
                    }

                    Children.Add(new Label { Text = entry.MarkupText });
                    tap.Tapped += (sender, e) => _control.NotifyChatItemClicked(entry.MsgID);
                    Effects.Add(new LongPress(_control, entry.MsgID));
                }
                else
                {
                    Children.Add(new Label { Text = string.Format("{0} {1}", entry.UserName, entry.MessageHeaderDateTime) });
                    Children.Add(new Image { Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(entry.Base64Data))) });
                    tap.Tapped += (sender, e) => _control.ItemSelected?.Invoke(_control, new SelectedItemChangedEventArgs(entry, _control._items.IndexOf(entry)));
                }

                GestureRecognizers.Add(tap);
            }
        }

        /// <summary>
        /// Marks a text entry whose long press the phone reports through OnLongPressed.
        /// </summary>
        class LongPress : RoutingEffect
        {
            readonly ChatControlPCL _control;
            readonly string _msgID;

            public LongPress(ChatControlPCL control, string msgID) : base("MobileClient.ChatEntryLongPress")
            {
                _control = control;
                _msgID = msgID;
            }

            public void OnLongPressed(Element element)
            {
                _control.NotifyChatItemLongClicked(_msgID);
            }
        }
    }
}
