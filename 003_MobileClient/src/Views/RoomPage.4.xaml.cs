using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.ListView.XForms;
using MobileClient.ViewModels;
using Xamarin.Essentials;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RoomPage : KeyboardResizingAwareContentPage
    {
        /// <summary>
        /// Builds the chip shown for each room member: the name, then a lock icon, inside a rounded
        /// frame.
        /// </summary>
        private DataTemplate CreateUserTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(UserViewModel.Name));

                // The trigger compares IsValid against the string "False", so the warning colour
                // applies only while the member is not valid and reverts once the binding turns
                // true.
                var invalidTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsValid", BindingMode.OneWay),
                    Value = "False"
                };
                invalidTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = new Xamarin.Forms.Internals.DynamicResource("BarBackground")
                });
                nameLabel.Triggers.Add(invalidTrigger);

                var keyLabel = new Label
                {
                    Text = "\uF023",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    Margin = new Thickness(0),
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = (string)FindStaticResource("FontAwesomeSolidStyle")
                };
                // The lock glyph shows only while the member holds an encryption key.
                keyLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(UserViewModel.HasKey));

                var frame = new Frame
                {
                    Padding = new Thickness(12, 6),
                    Margin = new Thickness(1),
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = 16,
                    IsClippedToBounds = true,
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { nameLabel, keyLabel }
                    }
                };
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "LowText");

                return frame;
            });
        }

        private object FindStaticResource(string key)
        {
            // Returns the first match for the key, or null when neither dictionary holds it.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
