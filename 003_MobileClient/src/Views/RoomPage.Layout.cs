/*
 * Builds the room page in code. The title bar shows participant chips. A four-row grid holds the
 * message list with the progress bar and recipient picker drawn over it, then a typing indicator,
 * the composer and an inset below it.
 */
using MobileClient.Controls;
using MobileClient.Converters;
using MobileClient.Data.Models;
using MobileClient.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace MobileClient.Views
{
    public partial class RoomPage : KeyboardResizingAwareContentPage
    {
        private StackLayout TitleViewUsers;
        /// <summary>
        /// ScaleY -1 draws this list upside down.
        /// </summary>
        private SfListView ListView;
        private TokenizingEntry TokenizingEntry;
        private BoxView KeyboardInset;

        /// <summary>
        /// The list, progress bar and recipient picker share grid row 0, so the later ones are
        /// drawn on top of the list.
        /// </summary>
        private void InitializeComponent()
        {
            SetDynamicResource(BackgroundColorProperty, "RoomPageBackground");

            Resources.Add("LinkLabelConverter", new LinkLabelConverter());
            Resources.Add("DateTimeDescriptionConverter", new DateTimeDescriptionConverter());
            Resources.Add("OriginationWidthConverter", new OriginationWidthConverter());
            Resources.Add("CryptoStatusColorConverter", new CryptoStatusColorConverter());

            ScrollView scrollView = new ScrollView { Orientation = ScrollOrientation.Horizontal };
            TitleViewUsers = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 2,
                Margin = Device.RuntimePlatform == Device.Android
                    ? new Thickness(0, 0, 72, 0)
                    : Device.RuntimePlatform == Device.iOS
                        ? new Thickness(0, 0, 36, 0)
                        : new Thickness(0)
            };
            TitleViewUsers.SetBinding(BindableLayout.ItemsSourceProperty, nameof(RoomViewModel.Users));
            TapGestureRecognizer headerTapGestureRecognizer = new TapGestureRecognizer();
            headerTapGestureRecognizer.Tapped += HeaderOnTapped;
            TitleViewUsers.GestureRecognizers.Add(headerTapGestureRecognizer);
            BindableLayout.SetItemTemplate(TitleViewUsers, CreateUserTemplate());
            scrollView.Content = TitleViewUsers;
            NavigationPage.SetTitleView(this, scrollView);

            Grid grid;

            const int messagesRow = 0;
            const int progressBarRow = 0;
            const int tokenizingEntryRow = 0;
            const int expanderRow = 1;
            const int compositionRow = 2;
            const int keyboardInsetRow = 3;

            ListView = new SfListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutoFitMode = AutoFitMode.DynamicHeight,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                ScaleY = -1d,
                ItemTemplate = new DataTemplate(LoadMessageGroupTemplate)
            };
            Grid.SetRow(ListView, messagesRow);
            ListView.SetBinding(SfListView.ItemsSourceProperty, new Binding(nameof(RoomViewModel.Messages), BindingMode.OneWay));
            ListView.ItemAppearing += ListView_OnItemAppearing;

            ProgressBar progressBar = new ProgressBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = 0
            };
            Grid.SetRow(progressBar, progressBarRow);
            progressBar.SetBinding(IsVisibleProperty, nameof(RoomViewModel.ShowProgress));
            progressBar.SetBinding(ProgressBar.ProgressProperty, nameof(RoomViewModel.Progress));
            progressBar.SetDynamicResource(ProgressBar.ProgressColorProperty, "Accent");

            TokenizingEntry = new TokenizingEntry();
            Grid.SetRow(TokenizingEntry, tokenizingEntryRow);
            TokenizingEntry.SetBinding(TokenizingEntry.ItemsSourceProperty, nameof(RoomViewModel.Users));
            TokenizingEntry.SetBinding(IsVisibleProperty, nameof(RoomViewModel.IsEditingUsers));
            TokenizingEntry.EntryAdded += ToEntryOnEntryAdded;
            TokenizingEntry.SetBinding(TokenizingEntry.AutoSuggestFilterProperty, nameof(RoomViewModel.ContactsFilter));
            TokenizingEntry.SetDynamicResource(BackgroundColorProperty, "BarBackground2");
            TokenizingEntry.SetValue(TokenizingEntry.ItemTemplateProperty, new DataTemplate(LoadUserEntryTemplate));

            Expander expander = new Expander
            {
                ExpandAnimationLength = 50,
                CollapseAnimationLength = 0,
                Content = new Label
                {
                    Text = "\uF4AD",
                    FontSize = 28,
                    Padding = new Thickness(12, 0),
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolidStyle"],
                    ScaleY = -1
                }
            };
            Grid.SetRow(expander, expanderRow);
            expander.SetBinding(Expander.IsExpandedProperty, nameof(RoomViewModel.IsRemoteTyping));

            Composition composition = new Composition
            {
                Margin = new Thickness(12, 0, 6, 6),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(composition, compositionRow);
            composition.SetBinding(Composition.MessageProperty, new Binding(nameof(RoomViewModel.Message), BindingMode.TwoWay));
            composition.SendPressed += OnSend;
            composition.SetBinding(Composition.PhotosProperty, new Binding(nameof(RoomViewModel.MessagePhotos), BindingMode.TwoWay));
            composition.Typing += OnTyping;
            composition.Manipulated += CompositionOnManipulated;

            KeyboardInset = new BoxView
            {
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = Device.RuntimePlatform == Device.Android
                    ? 0d
                    : Device.RuntimePlatform == Device.iOS
                        ? 24d
                        : 0d
            };
            Grid.SetRow(KeyboardInset, keyboardInsetRow);

            grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                },
                Children =
                {
                    ListView,
                    progressBar,
                    TokenizingEntry,
                    expander,
                    composition,
                    KeyboardInset
                }
            };

            Content = grid;
        }
    }
}
