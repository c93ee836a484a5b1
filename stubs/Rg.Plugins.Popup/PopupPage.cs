// Stand-in for Rg.Plugins.Popup's PopupPage (not served): a page shown over the app's pages, kept on
// PopupNavigation's stack, apart from the modal stack.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
