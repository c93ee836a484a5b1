/*
 * Chat room page that keeps the message list scrolled to the newest message and opens a
 * full-screen image viewer for tapped media. Setup happens when the binding context changes: a
 * modal room view model switches the page to modal layout, messages are loaded, and handlers for
 * entry height changes and for additions to the view model's Chattables collection are attached.
 * Those handlers scroll to the end, or to the last message while the keyboard is open. A media tap
 * collects the run of non-text messages around the tapped one and shows their photos in a modal
 * viewer.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Chat.Messaging;
using MobileClient.Controls;
using MobileClient.ViewModels;
using P42.Utils;
using Syncfusion.XForms.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoomPage : KeyboardResizingAwareContentPage
    {      
        public RoomPage()
        {
            TrackAppearance = true;
            InitializeComponent();
            // All view-model-dependent setup runs from this handler, not the constructor, since
            // BindingContext is not yet set here.
            BindingContextChanged += RoomPage_BindingContextChanged;
        }


        /// <summary>
        /// Guards Subscribe and Unsubscribe so the CollectionChanged handler is added or removed
        /// only once in a row.
        /// </summary>
        bool _lifeCycleSubscribed = false;

        void Subscribe()
        {
            if (_lifeCycleSubscribed != true)
            {
                _lifeCycleSubscribed = true;
                ((RoomViewModel)BindingContext).Chattables.CollectionChanged += OnCollectionChanged;
            }
        }

        void Unsubscribe()
        {
            if (_lifeCycleSubscribed == true)
            {
                _lifeCycleSubscribed = false;
                ((RoomViewModel)BindingContext).Chattables.CollectionChanged -= OnCollectionChanged;
            }
        }

        public void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if(args.Action == NotifyCollectionChangedAction.Add)
            {
                // Scrolling is queued on the main thread because the collection can raise events
                // from any thread.
                MainThread.BeginInvokeOnMainThread(() => ScrollToEnd());
            }
        }

        async void RoomPage_BindingContextChanged(object sender, EventArgs e)
        {
            switch (BindingContext)
            {
                // Modal rooms have no back button and lay out messages from top to bottom.
                case ModalRoomViewModel vm:
                    HideBackButton();
                    MessageListView.LoadMode = Mode.TopToBottom;
                    break;
            }

            // A null binding context skips loading; any other type that is not a RoomViewModel
            // throws here.
            RoomViewModel viewModel = (RoomViewModel)BindingContext;

            if (viewModel != null)
                await viewModel.PopulateMessages();

            
            // Entry height changes are tracked so the latest message stays visible as the keyboard
            // and entry resize.
            ChatEntry.PropertyChanged += OnEntryPropertyChanged;
            Subscribe();
            ScrollToEnd();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ScrollToEnd();
        }


        void OnEntryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Scrolls only when the list is not already at the top and the keyboard is open; a
            // missing list view counts as index 0.
            if (e.PropertyName == "Height" && (MessageListView?.FirstVisibleIndex ?? 0) > 0 && IsKeyboardOpen)
                MessageListView.ScrollTo(((RoomViewModel)BindingContext).Messages.Last(), ScrollToPosition.MakeVisible, true);
        }


        public void ImageOnTapped(object sender, EventArgs args)
        {
            RoomViewModel viewModel = BindingContext as RoomViewModel;
            if (viewModel == null)
                return;
             
            if(sender is MediaControl mediaControl)
            {

                var index = viewModel.Messages.IndexOf((MessageViewModel)mediaControl.BindingContext);

                int startIndex = -1;
                // Walks back from the tapped message to the nearest text message; the photo run
                // starts just after it. With Text, Photo, Photo, Text at 0 to 3 and a tap on 2,
                // startIndex is 1.
                for (int i = index; i >= 0; --i)
                {
                    if (viewModel.Messages[i].Type == Chat.Common.MessageType.Text)
                    {
                        startIndex = i + 1;
                        break;
                    }
                }
                // No earlier text message, so the run starts at the first message.
                if (startIndex == -1)
                    startIndex = 0;

                int endIndex = -1;
                // Walks forward to the next text message; in the example above endIndex becomes 2.
                for (int i = index; i < viewModel.Messages.Count; ++i)
                {
                    if (viewModel.Messages[i].Type == Chat.Common.MessageType.Text)
                    {
                        endIndex = i - 1;
                        break;
                    }
                }
                // No later text message, so the run reaches the last message.
                if (endIndex == -1)
                    endIndex = viewModel.Messages.Count - 1;

                // Messages without photos are dropped after slicing, so SelectedIndex counts the
                // messages with photos before the tapped one. For example, with a run of 4..7, a
                // tap on 6 and no photo on 5, the viewer shows 3 images and selects index 1.
                SfImageViewer sfImageViewer = new SfImageViewer
                {
                    ImageSources = viewModel.Messages.Skip(startIndex).Take(endIndex - startIndex + 1).Where(x => x.Photos.Count > 0).Select(x => ImageSource.FromFile((string)x.Photos.In(x.Type == Chat.Common.MessageType.Photo ? "Transcoded" : "Original"))).ToArray(),
                    SelectedIndex = viewModel.Messages.Skip(startIndex).Take(index - startIndex).Count(x => x.Photos.Count > 0),
                    ZoomFactor = 1
                };
                // The viewer sits in a NavigationPage so it gets a title bar; the push is not
                // awaited.
                Navigation.PushModalAsync(new NavigationPage(new ContentPage { Content = sfImageViewer, Title = "Preview" }));
            }
        }

    }
}
