/*
 * A contract for setting an optional content page, then showing or hiding a loading page.
 */
using Xamarin.Forms;

namespace MobileClient.Platforms
{
    public interface ILoadingPageService
    {
        void SetPage(ContentPage page = null);
        void ShowLoadingPage();
        void HideLoadingPage();
    }
}
