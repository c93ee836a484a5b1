/*
 * Sets up the application. It points storage at the app data directory, registers the loading-page
 * and QR code services, and builds the main page around one MasterViewModel. Lifecycle callbacks
 * are re-raised as the static Starting, Sleeping and Resuming events for other code to observe.
 * Both app links and platform universal links are passed to MasterViewModel.ImportKeyAsync, and
 * failures appear as an alert.
 */
using System;
using System.IO;
using Chat.Common;
using MobileClient.Data;
using MobileClient.Platforms;
using MobileClient.ViewModels;
using MobileClient.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Application
	{
		public static event EventHandler Starting;
		public static event EventHandler Resuming;
		public static event EventHandler Sleeping;

		public App()
		{
			InitializeComponent();

			// The storage directories are set before the view model and page are built, so
			// anything they open already has its location.
			DatabaseContext.Directory = FileSystem.AppDataDirectory;
			LocalCache.Directory = Path.Combine(FileSystem.AppDataDirectory, Constants.SharedInboxFolderName);
			DependencyService.RegisterSingleton<ILoadingPageService>(new LoadingPageService());
			DependencyService.RegisterSingleton<IQrCodeGenerator>(new QrCodeGenerator());
			PlatformDispatcher.UniversalLinkOpened += (sender, args) => OnAppLinkRequestReceived(args.Uri);

			MasterViewModel = new MasterViewModel();
			MainPage = new MainPage(MasterViewModel);
		}

		public MasterViewModel MasterViewModel { get; }

		protected override async void OnStart()
		{
			// The cover stays up while the database is created; the start hides it once signed in.
			DependencyService.Get<ILoadingPageService>().ShowLoadingPage();
			// Starting is raised only after the database exists, so its handlers can rely on it.
			await DatabaseContext.InitializeAsync();
			Starting?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnSleep()
		{
			Sleeping?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnResume()
		{
			Resuming?.Invoke(this, EventArgs.Empty);
		}

		protected override async void OnAppLinkRequestReceived(Uri uri)
		{
			try
			{
				// An exception escaping an async void method would reach the synchronization
				// context, so every failure is caught here and shown as an alert with its message.
				await MasterViewModel.ImportKeyAsync(uri);
			}
			catch (Exception e)
			{
				await MainPage.DisplayAlert("Key not imported", e.Message, "OK");
			}
		}
	}
}
