using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Forms9Patch;
using NeoSmart.Unicode;
using Microsoft.Data.Sqlite;
using P42.Utils;
using MobileClient.ViewModels;
using Chat.Messaging;
using Microsoft.AppCenter.Analytics;
using MobileClient.Messaging;
using System.Runtime.CompilerServices;


namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoomPage : KeyboardResizingAwareContentPage
    {
        // Bindings used by the message item template
        static class MessageTemplateBindings
        {
            /// <summary>
            /// Each property uses "=&gt;", so every read builds a new Binding and each templated
            /// item gets its own instance rather than one shared object. nameof keeps the path in
            /// step if the view model member is renamed.
            /// </summary>
            public static BindingBase SentOn => new Xamarin.Forms.Binding(nameof(MessageViewModel.SentOn));

            public static BindingBase LotsOfTimeHasPassed => new Xamarin.Forms.Binding(nameof(MessageViewModel.LotsOfTimeHasPassed));

            public static BindingBase Margin => new Xamarin.Forms.Binding(nameof(MessageViewModel.Margin));

            /// <summary>
            /// The path "." binds to the item's own binding context, the whole MessageViewModel,
            /// rather than to one of its members.
            /// </summary>
            public static BindingBase Self => new Xamarin.Forms.Binding(".");

            public static BindingBase From => new Xamarin.Forms.Binding(nameof(MessageViewModel.From));

            public static BindingBase ShouldShowFrom => new Xamarin.Forms.Binding(nameof(MessageViewModel.ShouldShowFrom));

            public static BindingBase ItemsSource => new Xamarin.Forms.Binding(nameof(MessageViewModel.ItemsSource));

            public static BindingBase Reactions => new Xamarin.Forms.Binding(nameof(MessageViewModel.Reactions));

            public static BindingBase ShouldShowDeliveryIndicator => new Xamarin.Forms.Binding(nameof(MessageViewModel.ShouldShowDeliveryIndicator));

            public static BindingBase MessageDeliveryIndicator => new Xamarin.Forms.Binding(nameof(MessageViewModel.MessageDeliveryIndicator));

            public static BindingBase MessageDeliveryIndicatorStyle => new Xamarin.Forms.Binding(nameof(MessageViewModel.MessageDeliveryIndicatorStyle));

            /// <summary>
            /// Only this binding is TwoWay, so changes the view makes to the encryption status are
            /// written back to the view model.
            /// </summary>
            public static BindingBase CryptoStatus => new Xamarin.Forms.Binding(nameof(MessageViewModel.CryptoStatus), BindingMode.TwoWay);
        }
    }


}
