using MobileClient.Controls;
using MobileClient.Converters;
using MobileClient.Data.Models;
using MobileClient.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoomPage 
        : KeyboardResizingAwareContentPage
    {
        /// <summary>
        /// Builds the view for one message: the label's formatted text is bound to the item's
        /// Message, so the binding context must be a MessageViewModel or the label stays empty.
        /// </summary>
        internal static DataTemplate CreateMessageTemplate()
        {
            return new DataTemplate(() =>
            {
                var message = new ExtendedLabelControl
                {
                    StyleId = "Message",
                    Margin = new Thickness(0),
                    FontSize = 32,
                    TextColor = Color.Black
                };
                message.SetBinding(Label.FormattedTextProperty, new Binding(nameof(MessageViewModel.Message)));
                return message;
            });
        }

        internal static DataTemplate CreateReactionTemplate()
        {
            return new DataTemplate(() =>
            {
                // Corner radius is half of the 32-unit size, which makes the badge a circle; the
                // negative margin lets neighbouring badges overlap by a few units.
                var bubble = new Frame
                {
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 32,
                    HeightRequest = 32,
                    Padding = new Thickness(0),
                    Margin = new Thickness(-3),
                    HasShadow = true,
                    CornerRadius = 16
                };
                // Dynamic resource, so the default badge colour follows theme changes; the trigger
                // below overrides it when set.
                bubble.SetDynamicResource(VisualElement.BackgroundColorProperty, "Background");

                // OneTime binding means the highlight is decided once per binding context and will
                // not follow later changes to Originated.
                var originatedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("Originated", BindingMode.OneTime),
                    Value = "True"
                };
                // Setter value is a DynamicResource so the highlighted colour also tracks the
                // current theme.
                originatedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new DynamicResource("Bubble")
                });
                bubble.Triggers.Add(originatedTrigger);

                var emoji = new Label
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                emoji.SetBinding(Label.TextProperty, new Binding(nameof(ReactionViewModel.Emoji), BindingMode.OneWay));

                bubble.Content = emoji;
                return bubble;
            });
        }
    }
}
