using MobileClient.Platforms;
using MobileClient.Views;
using Xamarin.Forms;

namespace MobileClient
{
	/// <summary>
	/// Covers the app with the updating page while it starts, sleeps or signs in.
	/// </summary>
	public class LoadingPageService : ILoadingPageService
	{
		private ContentPage _page = new UpdatingPage();
		private bool _shown;

		public void SetPage(ContentPage page = null)
		{
			_page = page ?? new UpdatingPage();
		}

		public async void ShowLoadingPage()
		{
			if (_shown)
				return;

			_shown = true;
			await Application.Current.MainPage.Navigation.PushModalAsync(_page, false);
		}

		public async void HideLoadingPage()
		{
			if (!_shown)
				return;

			_shown = false;
			await Application.Current.MainPage.Navigation.PopModalAsync(false);
		}
	}
}
