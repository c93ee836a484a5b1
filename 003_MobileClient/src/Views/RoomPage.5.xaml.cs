using System;
using System.Timers;
using Chat.Common.DTO;
using Chat.Messaging;
using Chat.Puzzles.Core;
using Chat.Puzzles.DTO;
using Chat.Puzzles.DTO.Core;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using MobileClient.ApiInterface;
using MobileClient.Constants;
using MobileClient.Controls;
using MobileClient.Converters;
using MobileClient.Data;
using MobileClient.Data.Models;
using MobileClient.Effects;
using MobileClient.Puzzles;
using MobileClient.Services.Chat;
using MobileClient.Services.Contacts;
using MobileClient.Services.Http;
using MobileClient.Services.Identity;
using MobileClient.Utils;
using MobileClient.ViewModels;
using P42.Serilog.QuickLogger;
using P42.Utils;
using P42.Utils.Environment;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    // ReSharper disable once RedundantExtendsListEntry
    public partial class RoomPage : KeyboardResizingAwareContentPage
    {
        private void Message_DeliveryMarkTapped(object sender, EventArgs e)
        {
             // Only a Label whose BindingContext is a MessageViewModel leads to ShowResult; any
             // other sender or context is silently ignored.
             if(!(sender is Label label))
                return;
             if (!(label.BindingContext is MessageViewModel messageViewModel))
                return;
             ShowResult(messageViewModel);
        }

        /// <summary>
        /// The page's own resources are checked before the application's, so a page entry with the
        /// same key wins. Returns null when neither has the key, and the casts at the call sites
        /// then pass null along.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private object LoadMessageGroupTemplate()
        {
            // Flipped vertically with ScaleY = -1, which only reads upright if the hosting list is
            // itself flipped, so the newest group can sit at the bottom. Removing this or the
            // list's flip turns every group upside down.
            var groupLayout = new StackLayout
            {
                ScaleY = -1,
                Margin = new Thickness(0, 0, 5, 0)
            };

            var dateLabel = new Label
            {
                Margin = new Thickness(0, 12, 0, 0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // OneTime bindings are read only when the template first binds, so a later change to
            // SentOn or LotsOfTimeHasPassed does not update this header.
            dateLabel.SetBinding(Label.TextProperty, new Binding("SentOn", BindingMode.OneTime, (IValueConverter)FindStaticResource("DateTimeDescriptionConverter")));
            dateLabel.SetDynamicResource(Label.TextColorProperty, "LowText");
            dateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LotsOfTimeHasPassed", BindingMode.OneTime));
            groupLayout.Children.Add(dateLabel);

            var bubbleLayout = new StackLayout
            {
                Padding = new Thickness(6, 0, 32, 0),
                HorizontalOptions = LayoutOptions.Start
            };
            // Margin comes from the group's view model, while the Originated trigger below only
            // moves the bubble to End and swaps its padding to the other side.
            bubbleLayout.SetBinding(View.MarginProperty, new Binding("Margin"));
            bubbleLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("Originated", BindingMode.OneTime),
                Value = true,
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(32, 0, 3, 0) }
                }
            });

            var fromLabel = new Label
            {
                Margin = new Thickness(6, 3, 0, 0)
            };
            fromLabel.SetBinding(Label.TextProperty, new Binding("From", BindingMode.OneTime));
            fromLabel.SetDynamicResource(Label.TextColorProperty, "LowText");
            fromLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            fromLabel.VerticalTextAlignment = TextAlignment.Center;
            fromLabel.VerticalOptions = LayoutOptions.Center;
            fromLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShouldShowFrom", BindingMode.OneTime));
            bubbleLayout.Children.Add(fromLabel);

            var contentRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };

            var contentGrid = new Grid();
            var firstColumn = new ColumnDefinition();
            // Both columns bind the same Originated flag with opposite converter parameters (true
            // here, false below), so one column widens while the other narrows and the bubble is
            // pushed to its side.
            firstColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("Originated", BindingMode.OneTime, (IValueConverter)FindStaticResource("OriginationWidthConverter"), true));
            contentGrid.ColumnDefinitions.Add(firstColumn);
            var secondColumn = new ColumnDefinition();
            secondColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("Originated", BindingMode.OneTime, (IValueConverter)FindStaticResource("OriginationWidthConverter"), false));
            contentGrid.ColumnDefinitions.Add(secondColumn);

            var messagesLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, -3, 1)
            };
            // Column 0 and Start suit received messages. The trigger below moves sent messages to
            // column 1 and End, mirroring the reactions row, which trades columns the other way.
            Grid.SetColumn(messagesLayout, 0);
            messagesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ItemsSource"));
            messagesLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("Originated", BindingMode.OneTime),
                Value = true,
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = Grid.ColumnProperty, Value = 1 }
                }
            });
            // The long-press effect sits on the whole message stack, so MessageOnLongPressed gets
            // the stack, not the single message that was pressed.
            var longPressedEffect = new LongPressedEffect();
            longPressedEffect.LongPressed += MessageOnLongPressed;
            messagesLayout.Effects.Add(longPressedEffect);
            var templateSelector = new MessageDataTemplateSelector
            {
                MessageAndPhotosTemplate = new DataTemplate(CreateMessageAndPhotosView),
                PhotosOnlyTemplate = new DataTemplate(CreatePhotosOnlyView),
                EmojiOnlyTemplate = new DataTemplate(CreateEmojiOnlyView)
            };
            BindableLayout.SetItemTemplateSelector(messagesLayout, templateSelector);
            contentGrid.Children.Add(messagesLayout);

            var reactionsLayout = new StackLayout
            {
                Margin = new Thickness(-12, -3, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Spacing = -24
            };
            Grid.SetColumn(reactionsLayout, 1);
            reactionsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Reactions", BindingMode.OneTime));
            reactionsLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("Originated", BindingMode.OneTime),
                Value = true,
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = Grid.ColumnProperty, Value = 0 },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, -3, -12, 0) }
                }
            });
            // One tap recognizer covers the whole reactions row rather than each reaction, so a
            // tap anywhere on the row reaches ReactionsOnTapped with the group's context, not a
            // single reaction's.
            var reactionsTap = new TapGestureRecognizer();
            reactionsTap.Tapped += ReactionsOnTapped;
            reactionsLayout.GestureRecognizers.Add(reactionsTap);
            BindableLayout.SetItemTemplate(reactionsLayout, new DataTemplate(CreateReactionView));
            contentGrid.Children.Add(reactionsLayout);

            contentRow.Children.Add(contentGrid);

            var statusLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            // Only received messages get the -6 left margin, pulling the status marks closer to
            // the bubble; sent messages keep the default margin.
            statusLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("Originated", BindingMode.OneTime),
                Value = false,
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(-6, 0, 0, 0) }
                }
            });

            var deliveryLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            deliveryLabel.SetDynamicResource(Label.TextColorProperty, "BubbleMid");
            // Visibility is bound OneTime, but the mark's text and font are OneWay, so the mark
            // can change after delivery while whether it shows is settled once.
            deliveryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShouldShowDeliveryIndicator", BindingMode.OneTime));
            deliveryLabel.SetBinding(Label.TextProperty, new Binding("MessageDeliveryIndicator", BindingMode.OneWay));
            deliveryLabel.SetBinding(Label.FontFamilyProperty, new Binding("MessageDeliveryIndicatorStyle", BindingMode.OneWay));
            statusLayout.Children.Add(deliveryLabel);

            var cryptoLabel = new Label
            {
                Text = "G",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var fontStyle = FindStaticResource("ChatNoirFontStyle");
            // The resource may be an OnPlatform<string> or a plain string; the implicit conversion
            // picks the current platform's value. Any other type throws InvalidCastException here,
            // and a missing key leaves the family null.
            cryptoLabel.FontFamily = fontStyle is OnPlatform<string> platformFont ? platformFont : (string)fontStyle;
            cryptoLabel.SetBinding(Label.TextColorProperty, new Binding("CryptoStatus", converter: (IValueConverter)FindStaticResource("CryptoStatusColorConverter")));
            // Both triggers watch CryptoStatus. None hides the mark and Verified swaps "G" for
            // "H"; any other status keeps "G", tinted by the color converter.
            cryptoLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("CryptoStatus"),
                Value = CryptoStatus.None,
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            });
            cryptoLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("CryptoStatus"),
                Value = CryptoStatus.Verified,
                Setters =
                {
                    new Setter { Property = Label.TextProperty, Value = "H" }
                }
            });
            statusLayout.Children.Add(cryptoLabel);

            contentRow.Children.Add(statusLayout);
            bubbleLayout.Children.Add(contentRow);
            groupLayout.Children.Add(bubbleLayout);
            return groupLayout;
        }
    }
}
