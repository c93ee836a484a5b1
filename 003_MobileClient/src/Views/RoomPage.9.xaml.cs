using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoomPage : KeyboardResizingAwareContentPage
    {
        public RoomPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a new view tree on each call, so entries share no views; bindings resolve against
        /// the entry's UserViewModel.
        /// </summary>
        private object LoadUserEntryTemplate()
        {
            var platform = Device.RuntimePlatform;

            // Platforms other than Android and iOS get zero margin and square corners.
            var entryView = new ContentView
            {
                Margin = platform == Device.Android ? new Thickness(3, 12)
                    : platform == Device.iOS ? new Thickness(3, 6)
                    : default(Thickness)
            };

            var bubble = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                CornerRadius = platform == Device.Android ? 24f
                    : platform == Device.iOS ? 16f
                    : 0f
            };
            // Dynamic so a later change to the "Bubble" resource recolors existing bubbles.
            bubble.SetDynamicResource(VisualElement.BackgroundColorProperty, "Bubble");

            var content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(8, 6, 6, 6)
            };

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(UserViewModel.Name));
            content.Children.Add(nameLabel);

            var removeLabel = new Label
            {
                Text = "\uF057",
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };

            object fontFamily;
            // Look in the page's resources first, then the app's; if neither has the key,
            // fontFamily stays null and the label uses the default font. The value found must be a
            // string or the cast below throws.
            if (!Resources.TryGetValue("FontAwesomeSolidStyle", out fontFamily))
            {
                Application.Current?.Resources?.TryGetValue("FontAwesomeSolidStyle", out fontFamily);
            }
            removeLabel.FontFamily = (string)fontFamily;
            removeLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            // The remove icon shows only for users whose CanDelete is true.
            removeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(UserViewModel.CanDelete));

            var removeTap = new TapGestureRecognizer();
            removeTap.Tapped += RemoveEntryButtonOnClicked;
            removeLabel.GestureRecognizers.Add(removeTap);
            content.Children.Add(removeLabel);

            bubble.Content = content;
            entryView.Content = bubble;
            return entryView;
        }
    }
}
