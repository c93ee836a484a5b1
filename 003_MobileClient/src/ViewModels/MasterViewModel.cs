/*
 * Keeps the chat accounts in step with the server and the device's app lifecycle. App start,
 * resume and connectivity events run a biometric check, load accounts from the database, and call
 * ConnectAsync. ConnectAsync pulls cached and server messages and receipts, opens the SignalR hub
 * for live pushes, then uploads pending data. Incoming data is routed to the AccountViewModel
 * whose Name equals the recipient. The selected account is saved in Preferences, and the unread
 * total feeds Notifications.UnreadMessageCount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MobileClient.Data;
using MobileClient.Messaging;
using MobileClient.Platforms;
using Chat.Common;
using Chat.Messaging;
using Chat.Puzzles;
using Microsoft.AppCenter.Crashes;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
	public class MasterViewModel : ViewModelBase
	{
		/// <summary>
		/// One retry policy instance is shared by the hub's automatic reconnect.
		/// </summary>
		private static readonly RandomRetryPolicy RetryPolicy = new RandomRetryPolicy();

		private const string SelectedAccountNameKey = "SelectedAccountName";

		public ObservableCollection<AccountViewModel> Accounts { get; } = new ObservableCollection<AccountViewModel>();

		public string Id { get; private set; }

		private HubConnection _hub;
		private readonly IBackgroundHttpClient _httpClient = BackgroundHttpClientHelper.Create();
		private bool _initialized;
		private AccountViewModel _selectedAccount;
		private Task<bool> _authenticationTask;
		private DateTime _lastAuthenticated;
		private bool _authenticating;
		private DateTime _lastFetch;
		private Solution _solution;

		/// <summary>
		/// Subscribes to lifecycle, connectivity and push-token events. Because these handlers
		/// drive every fetch and connection, the instance is expected to be created before the app
		/// raises Starting.
		/// </summary>
		public MasterViewModel()
		{
			App.Starting += AppOnStarting;
			App.Resuming += AppOnResuming;
			App.Sleeping += AppOnSleeping;

			Xamarin.Essentials.Connectivity.ConnectivityChanged += ConnectivityOnConnectivityChanged;

			// A new push token is registered under the device Id, so the Id is loaded or created
			// first. Any failure is swallowed, leaving the old registration in place.
			PlatformDispatcher.NotificationTokenUpdated += async (sender, args) =>
			{
				try
				{
					await RefreshIdAsync();
					await Notifications.SetRegistrationAsync(args.ServiceName, Id, args.Token);
				}
				catch
				{
				}
			};

			// Keeps the PropertyChanged subscription of each account in step with the collection,
			// so unread counts stay summed.
			Accounts.CollectionChanged += AccountsOnCollectionChanged;
			PlatformDispatcher.NotificationTapped += OnNotificationTapped;
		}

		public AccountViewModel SelectedAccount
		{
			get => _selectedAccount;
			// Reassigning the same instance does nothing. Otherwise the old account's IsSelected
			// flag is cleared and the new one's is set, so at most one account carries the flag.
			// The name is stored in Preferences, or null when cleared, for
			// SelectLastUsedAccountAsync to restore on the next launch.
			set
			{
				if (ReferenceEquals(_selectedAccount, value))
					return;

				if (_selectedAccount != null)
				{
					_selectedAccount.IsSelected = false;
				}

				_selectedAccount = value;

				if (_selectedAccount != null)
				{
					_selectedAccount.IsSelected = true;
				}

				Notifications.SelectedAccountName = _selectedAccount?.Name;

				Preferences.Set(SelectedAccountNameKey, _selectedAccount?.Name);

				OnPropertyChanged(nameof(SelectedAccount));
			}
		}
		/// <summary>
		/// Runs three steps in order: fetch, then hub start, then a sequential upload for each
		/// account. A failure stops the remaining steps. Cancellations are ignored silently, and
		/// other errors are reported to crash tracking instead of thrown.
		/// </summary>
		public async Task ConnectAsync()
		{
			// Ignore exceptions if we can't connect

			try
			{
				await FetchAsync().ConfigureAwait(false);
				await StartSignalRAsync().ConfigureAwait(false);

				foreach (AccountViewModel account in Accounts)
				{
					await account.UploadAsync().ConfigureAwait(false);
				}
			}
			catch (TaskCanceledException)
			{
			}
			catch (Exception e)
			{
				Crashes.TrackError(e);
			}
		}

		public async Task FetchAsync()
		{
			// ToList drains the cache directory right away, and FetchLocal deletes every file it
			// reads.
			var localNotifications = FetchLocal().ToList();
			Task notificationTask = Task.CompletedTask;

			try
			{
				// Wait for notifications but allow fetching to continue in background if it takes more than 3 seconds
				notificationTask = FetchAsync(localNotifications);
				Task timeoutTask = Task.Delay(TimeSpan.FromSeconds(3));
				await Task.WhenAny(notificationTask, timeoutTask).ConfigureAwait(false);
			}
			finally
			{
				// Runs even when the fetch throws, so a pending biometric prompt is always awaited
				// and _authenticating is reset.
				await FinishAuthenticationAsync().ConfigureAwait(false);

				// Clean up photos after everything has been processed, in the background too; a photo
				// that is not a local file is a download address and stays.

				_ = notificationTask.ContinueWith(_ =>
				{
					foreach (IChatPhoto photo in localNotifications.Select(notification => notification.ChatMessage).SelectMany(chatMessage => chatMessage.GetAllPhotos()).Where(photo => File.Exists(photo.BlobId)))
					{
						File.Delete(photo.BlobId);
					}
				});
			}
		}

		/// <summary>
		/// The uri carries the username, room, passkey and key as query parameters.
		/// </summary>
		/// <param name="uri"></param>
		/// <returns></returns>
		public Task ImportKeyAsync(Uri uri)
		{
			// Parses the key type, recipient, passkey and key bytes from the uri, using the
			// username length limits. First throws InvalidOperationException when no loaded
			// account has the recipient's name.
			Crypto.GetKeyInfo(uri, out string keyType, out string recipient, out string passKey, out byte[] keyMaterial, Validation.UsernameMinLength, Validation.UsernameMaxLength);

			return Accounts.First(accountViewModel => accountViewModel.Name == recipient).ImportKeyAsync(keyType, passKey, keyMaterial);
		}

		public async Task DeleteAccountAsync(AccountViewModel account)
		{
			// The account is removed from storage first; if that throws, the collection and
			// selection are left unchanged.
			await account.DeleteAccountAsync();
			Accounts.Remove(account);

			// IsSelected is still true after removal, so a deleted selected account clears the
			// selection, which also clears the saved name.
			if (account.IsSelected)
			{
				SelectedAccount = null;
			}
		}
		public async Task RegisterAccountAsync(string username, Progress<double> progress, CancellationToken cancellationToken)
		{
			// Names are stored in lowercase.
			username = username.ToLowerInvariant();
			// The solved puzzle is kept in _solution until a registration succeeds, so a retry
			// after a failed registration skips the costly solve.
			_solution ??= await GetSolutionAsync(progress, cancellationToken);
			string serviceName = await Notifications.GetServiceNameAsync();
			string serviceId = await Notifications.GetServiceIdAsync();

			Validation.ValidateUsername(username);

			Crypto.PublicPrivateKeyPair keyPair = Crypto.GeneratePublicPrivatePair();
			// The server returns the passkey that is then stored with the new key pair.
			string userKey = await new MessageHandlerBase(BackgroundHttpClientHelper.Create).RegisterAsync(_solution, Id, username, keyPair.PublicKey, serviceName, serviceId);

			PlatformDispatcher.TriggerUserAdded(username, userKey, keyPair.PrivateKey);
			_solution = null;

			// Save the account

			using DatabaseContext db = await DatabaseContext.CreateAsync();

			var account = new Data.Models.AccountModel
			{
				Name = username,
				PassKey = userKey,
				PublicKey = keyPair.PublicKey,
				PrivateKey = keyPair.PrivateKey
			};

			// The account is saved before the view model is created, so account.Id holds the
			// database-assigned key.
			await db.Accounts.AddAsync(account, cancellationToken);
			await db.SaveChangesAsync(cancellationToken);

			var accountViewModel = new AccountViewModel(account.Id, Id, account.Name, account.PassKey, account.PrivateKey);
			Accounts.Add(accountViewModel);
			await accountViewModel.InitializeAsync();

			// The new account becomes the selected one and its name is saved.
			SelectedAccount = accountViewModel;
		}

		private static async Task<Solution> GetSolutionAsync(IProgress<double> progress, CancellationToken cancellationToken)
		{
			// Fetches a puzzle from the server and solves it on the device, reporting progress
			// along the way.
			Puzzle puzzle = await new MessageHandlerBase(BackgroundHttpClientHelper.Create).GetPuzzleAsync(cancellationToken);
			return await new PuzzleSolver().FindSolutionAsync(puzzle, progress, cancellationToken);
		}

		private async Task FetchAsync(List<Notification> localNotifications)
		{
			// Skipped when offline, or when the last completed fetch was less than
			// Constants.FetchCooldown ago. _lastFetch is set only at the end, so a fetch that
			// throws does not start the cooldown.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				return;

			if (DateTime.UtcNow - _lastFetch < Constants.FetchCooldown)
				return;

			var localMessages = localNotifications.Select(notification => new Tuple<string, ChatMessage>(notification.To, notification.ChatMessage)).ToArray();
			// All accounts fetch at the same time, and each result is tagged with the account
			// name.
			var fetchResults = await Task.WhenAll(Accounts.Select(async accountViewModel =>
			{
				string id = accountViewModel.Name;
				FetchResults results = await accountViewModel.FetchAllAsync().ConfigureAwait(false);
				return new Tuple<string, FetchResults>(id, results);
			})).ConfigureAwait(false);

			// Process Chat Massages

			var chatMessages = fetchResults.SelectMany(tuple => tuple.Item2.Messages, (tuple, message) => new Tuple<string, ChatMessage>(tuple.Item1, message));
			// Cached messages come first, so when a message Id appears in both the cache and the
			// server results, GroupBy then First keeps the cached copy.
			var allChatMessages = localMessages.Concat(chatMessages);

			// The group join yields every account, including those with no messages, which get an
			// empty sequence.
			var accountChatMessages = from model in Accounts
				join tuple in allChatMessages on model.Name equals tuple.Item1 into tuples
				let uniqueMessages = tuples.GroupBy(tuple => tuple.Item2.Id).Select(grouping => grouping.First()).Select(tuple => tuple.Item2)
				select new Tuple<AccountViewModel, IEnumerable<ChatMessage>>(model, uniqueMessages);

			foreach ((AccountViewModel accountViewModel, IEnumerable<ChatMessage> messages) in accountChatMessages)
			{
				if (messages == null)
					continue;

				// A failure in one account is reported and does not stop the others.
				try
				{
					await accountViewModel.ProcessMessagesAsync(messages.ToList()).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					Crashes.TrackError(e);
				}
			}

			// Process Receipts

			var receipts = fetchResults.SelectMany(tuple => tuple.Item2.Receipts, (tuple, receipt) => new Tuple<string, Receipt>(tuple.Item1, receipt));
			// Receipts use the same per-account group join, without deduplication.
			var accountReceipts = from model in Accounts
				join tuple in receipts on model.Name equals tuple.Item1 into tuples
				select new Tuple<AccountViewModel, IEnumerable<Receipt>>(model, tuples.Select(t => t.Item2));

			foreach ((AccountViewModel accountViewModel, IEnumerable<Receipt> receiptsForAccount) in accountReceipts)
			{
				try
				{
					await accountViewModel.ProcessReceiptsAsync(receiptsForAccount.ToList()).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					Crashes.TrackError(e);
				}
			}

			_lastFetch = DateTime.UtcNow;
		}

		/// <summary>
		/// Runs once per instance; _initialized is set only after success, so a failed attempt runs
		/// again on the next start.
		/// </summary>
		private async Task InitializeAsync()
		{
			if (_initialized)
				return;

			Accounts.Clear();
			await RefreshIdAsync();


			List<AccountViewModel> accountViewModels;
			// Always read from DB because we need to update rooms.

			using (DatabaseContext db = await DatabaseContext.CreateAsync())
			{
				accountViewModels = (await db.Accounts.OrderBy(accountModel => accountModel.Name)
						.ToListAsync())
					.Select(accountModel => new AccountViewModel(accountModel.Id, Id, accountModel.Name, accountModel.PassKey, accountModel.PrivateKey))
					.ToList();
			}

			foreach (var accountViewModel in accountViewModels)
			{
				Accounts.Add(accountViewModel);
			}

			// Select is lazy, so each InitializeAsync starts only when the loop reaches it;
			// accounts initialize one at a time in name order.
			var initializedAccounts = accountViewModels.Select(account => account.InitializeAsync());

			foreach (var initializedAccount in initializedAccounts)
			{
				await initializedAccount;
			}

			// Restoring the last selection needs the rooms loaded by InitializeAsync.
			await SelectLastUsedAccountAsync();
			_initialized = true;
		}

		private async void OnNotificationTapped(object sender, NotificationTappedEventArgs e)
		{
			// Opens the recipient's account and the room named by the message's RoomId, if any.
			await SelectAccountAsync(e.Notification.To, e.Notification.ChatMessage?.RoomId);
		}

		/// <summary>
		/// The device Id is read from secure storage. When missing, Constants.DeviceIdLength random
		/// bytes are base64url-encoded and saved, so the same Id is kept across launches. Listeners
		/// are told of the Id on every call.
		/// </summary>
		private async Task RefreshIdAsync()
		{
			string id = await SecureStorage.GetAsync(Constants.SharedDeviceIdName);

			if (id == null)
			{
				RNGCryptoServiceProvider crypto = new RNGCryptoServiceProvider();
				byte[] bytes = new byte[Constants.DeviceIdLength];
				crypto.GetBytes(bytes);
				id = bytes.ToBase64Url();

				await SecureStorage.SetAsync(Constants.SharedDeviceIdName, id);
			}

			PlatformDispatcher.TriggerDeviceIdUpdated(id);

			Id = id;
		}

		/// <summary>
		/// Set a new selected account.
		/// </summary>
		/// <param name="accountName"></param>
		/// <returns></returns>
		private Task SelectAccountAsync(string accountName, string roomId = null)
		{
			// Unknown names, including a null saved name, leave the selection unchanged.
			AccountViewModel accountViewModel = Accounts.FirstOrDefault(accountViewModel => accountViewModel.Name == accountName);

			if (accountViewModel == null)
				return Task.CompletedTask;

			// This prevents two accounts being selected at the same time.

			SelectedAccount = accountViewModel;
			// find the room in the account's rooms
			RoomViewModel roomViewModel = accountViewModel.Rooms.FirstOrDefault(roomViewModel => roomViewModel.Name == roomId);
			return accountViewModel.SetSelectedRoomAsync(roomViewModel);
		}

		private Task SelectLastUsedAccountAsync()
		{
			if (!Preferences.ContainsKey(SelectedAccountNameKey))
			{
				return Task.CompletedTask;
			}

			var lastSelected = Preferences.Get(SelectedAccountNameKey, null);

			return SelectAccountAsync(lastSelected);
		}

		private void AccountViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(AccountViewModel.UnreadMessageCount):
					UpdateUnreadRoomCount();
					break;
			}
		}

		private void UpdateUnreadRoomCount()
		{
			// The sum across accounts is cast to int for the notification badge count.
			Notifications.UnreadMessageCount = (int)Accounts.Sum(accountViewModel => accountViewModel.UnreadMessageCount);
		}

		private async Task StartSignalRAsync()
		{
			// The hub and its handlers are created once and reused; later calls only restart it.
			if (_hub == null)
			{
				_hub = new HubConnectionBuilder()
					.WithUrl(Constants.BaseUri + "/" + Constants.SignalRHubName, options =>
					{
						options.AccessTokenProvider = GetTokenAsync;
					})
					.WithAutomaticReconnect(RetryPolicy)
					.AddNewtonsoftJsonProtocol()
					.Build();
				_hub.On<string, ChatMessage>(Constants.SignalRMessageMethodName, HandleChatMessage);
				_hub.On<string, ReceiptCollection>(Constants.SignalRReceiptsMethodName, HandleReceipts);
				_hub.On<string, string, string>(Constants.SignalRTypingMethodName, HandleTypingNotification);
				_hub.Closed += OnHubClosedAsync;
				_hub.Reconnecting += HubOnReconnecting;
				_hub.Reconnected += HubOnReconnectedAsync;
			}

			// Start is called only when Disconnected, so calls while connecting, connected or
			// reconnecting do nothing.
			if (_hub.State != HubConnectionState.Disconnected)
				return;

			await _hub.StartAsync().ConfigureAwait(false);
		}

		private Task<string> GetTokenAsync()
		{
			// A fresh token is requested for the current device Id each time the hub needs one.
			var tokenUrl = Constants.BaseUri + "/chat/token?id=" + Id;
			return _httpClient.GetAsStringAsync(tokenUrl);
		}

		/// <summary>
		/// async void adapter for the hub callback; errors are caught inside
		/// HandleChatMessageAsync.
		/// </summary>
		private async void HandleChatMessage(string to, ChatMessage message)
		{
			await HandleChatMessageAsync(to, message);
		}

		private async Task HandleChatMessageAsync(string to, ChatMessage message)
		{
			AccountViewModel accountViewModel = Accounts.FirstOrDefault(viewModel => viewModel.Name == to);

			if (accountViewModel == null)
				return;

			try
			{
				// Live messages go through ProcessMessageAsync with false as the second argument.
				await accountViewModel.ProcessMessageAsync(message, false).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Crashes.TrackError(e);
			}
		}

		private void HandleTypingNotification(string to, string room, string from)
		{
			AccountViewModel accountViewModel = Accounts.FirstOrDefault(viewModel => viewModel.Name == to);
			// Ignored when no account matches the recipient.
			accountViewModel?.HandleTypingNotification(room, from);
		}

		private async Task HandleReceiptsAsync(string to, ReceiptCollection receipts)
		{
			AccountViewModel accountViewModel = Accounts.FirstOrDefault(viewModel => viewModel.Name == to);

			if (accountViewModel != null)
			{
				await accountViewModel.ProcessReceiptsAsync(receipts.Receipts).ConfigureAwait(false);
			}

			// When the server reports more receipts than this push carried, a full fetch pulls the
			// rest, subject to the fetch cooldown.
			if (receipts.HasMoreReceipts)
			{
				await FetchAsync().ConfigureAwait(false);
			}
		}

		private async void HandleReceipts(string to, ReceiptCollection receipts)
		{
			try
			{
				await HandleReceiptsAsync(to, receipts);
			}
			catch (Exception e)
			{
				Crashes.TrackError(e);
			}
		}

		private Task OnHubClosedAsync(Exception exception)
		{
			return Task.CompletedTask;
		}

		private Task HubOnReconnecting(Exception exception)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Messages pushed while the hub was disconnected are caught up with a fetch after it
		/// reconnects.
		/// </summary>
		private async Task HubOnReconnectedAsync(string connectionId)
		{
			await FetchAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Each cached notification file is deleted in finally, whether or not it parses. A parse
		/// error still ends the enumeration and reaches the caller.
		/// </summary>
		private IEnumerable<Notification> FetchLocal()
		{
			if (LocalCache.Directory == null)
			{
				yield break;
			}

			if (!Directory.Exists(LocalCache.Directory))
			{
				yield break;
			}

			var files = Directory.EnumerateFiles(LocalCache.Directory).ToList();
			foreach (string file in files)
			{
				try
				{
					using var stream = new FileStream(file, FileMode.Open, FileAccess.Read);
					using var reader = new StreamReader(stream);
					// Deserialization happens before the yield, so the file's stream is closed by
					// the time its notification is returned.
					var notification = MessageSerializer.DeserializeNotification(reader.ReadToEnd());
					yield return notification;
				}
				finally
				{
					File.Delete(file);
				}
			}
		}

		private Task ShowLoadingPageAsync()
		{
			var service = DependencyService.Get<ILoadingPageService>();
			service?.ShowLoadingPage();

			return Task.CompletedTask;
		}

		private Task HideLoadingPageAsync()
		{
			var service = DependencyService.Get<ILoadingPageService>();
			service?.HideLoadingPage();

			return Task.CompletedTask;
		}

		private Task StartAuthenticationAsync()
		{
			// While a check is pending, repeat calls keep the existing _authenticationTask.
			if (_authenticating)
				return Task.CompletedTask;

			_authenticating = true;

			var service = DependencyService.Get<IBiometricsService>();
			// With no biometrics service registered there is nothing to prompt with, so none is
			// assumed.
			var authType = service?.GetAuthenticationType() ?? AuthenticationType.None;
			// No prompt is shown within 10 seconds of the last success; for example, resuming 4
			// seconds after one gets an immediately true result.
			var needsAuthentication = DateTime.UtcNow - _lastAuthenticated > TimeSpan.FromSeconds(10);
			_authenticationTask = authType == AuthenticationType.None || !needsAuthentication
				? Task.FromResult(true)
				: service.AuthenticateAsync();

			return Task.CompletedTask;
		}

		private async Task FinishAuthenticationAsync()
		{
			if (_authenticationTask != null)
			{
				// The prompt task is awaited on the main thread.
				await MainThreadSwitcher.GetInstance();
				var success = await _authenticationTask;

				// On failure the loading page stays up, and the next start or resume asks again.
				if (success)
				{
					_lastAuthenticated = DateTime.UtcNow;
					await HideLoadingPageAsync().ConfigureAwait(false);
				}
			}

			_authenticating = false;
		}

		/// <summary>
		/// The loading page is shown first and hidden only once FinishAuthenticationAsync sees a
		/// successful check during the fetch inside ConnectAsync.
		/// </summary>
		private async void AppOnStarting(object sender, EventArgs e)
		{
			await ShowLoadingPageAsync();
			await StartAuthenticationAsync();
			await InitializeAsync();
			await ConnectAsync();
		}

		private async void AppOnResuming(object sender, EventArgs e)
		{
			await StartAuthenticationAsync();
			await ConnectAsync();
		}

		private async void AppOnSleeping(object sender, EventArgs e)
		{
			// The loading page stays shown until authentication succeeds after resume. The hub is
			// stopped here, and resume restarts it through ConnectAsync.
			await ShowLoadingPageAsync();
			KeyboardService.HideKeyboard();

			if (_hub == null || _hub.State == HubConnectionState.Disconnected)
				return;

			await _hub.StopAsync().ConfigureAwait(false);
		}

		private async void ConnectivityOnConnectivityChanged(object sender, ConnectivityChangedEventArgs connectivityChangedEventArgs)
		{
			// Any connectivity change triggers a reconnect; when offline, FetchAsync returns
			// early.
			await ConnectAsync().ConfigureAwait(false);
		}

		private void AccountsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Accounts that were removed are unsubscribed so they no longer update the unread
			// count.
			if (e.OldItems != null)
				foreach (var item in e.OldItems)
				{
					var accountViewModel = (AccountViewModel)item;
					accountViewModel.PropertyChanged -= AccountViewModelOnPropertyChanged;
				}

			if (e.NewItems == null)
				return;

			foreach (var item in e.NewItems)
			{
				var accountViewModel = (AccountViewModel)item;
				accountViewModel.PropertyChanged += AccountViewModelOnPropertyChanged;
			}
		}
	}
}
