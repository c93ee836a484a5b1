using P42.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoomPage : KeyboardResizingAwareContentPage
    {

        /// <summary>
        /// Loads the page's XAML at run time and binds the named elements to their fields, so
        /// nothing below works until this has run.
        /// </summary>
        void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::MobileClient.Views.RoomPage));
            // The names passed to FindByName must match the x:Name values in the XAML exactly, or
            // the field is left null.
            TitleViewUsers = this.FindByName<global::Xamarin.Forms.StackLayout>("TitleViewUsers");
            ListView = this.FindByName<global::Syncfusion.ListView.XForms.SfListView>("ListView");
            TokenizingEntry = this.FindByName<global::MobileClient.Controls.TokenizingEntry>("TokenizingEntry");
            KeyboardInset = this.FindByName<global::Xamarin.Forms.BoxView>("KeyboardInset");
        }
    }
}
