using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Forms9Patch;
using MobileClient.Controls;
using MobileClient.Data;
using MobileClient.Platforms;
using MobileClient.ViewModels;
using P42.Utils;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using FlyoutPopup = Forms9Patch.FlyoutPopup;
using Button = Forms9Patch.Button;
using Label = Forms9Patch.Label;
using StackLayout = Forms9Patch.StackLayout;

namespace MobileClient.Views
{
	public partial class RoomPage : KeyboardResizingAwareContentPage
	{
		#region Fields
		BubblePopup _actionPopup;
		List<Button> _popupButtons;
		FlyoutPopup _infoFlyout;
		StackLayout _reactionStackLayout;
		#endregion

		#region Constructors
		public RoomPage()
		{
			InitializeComponent();
			// The inset height is captured once, right after InitializeComponent, as the base used
			// for keyboard resizing. Later changes to HeightRequest are not picked up.
			KeyboardInsetBase = KeyboardInset.HeightRequest;
			Appearing += (sender, args) =>
			{
				if (!(BindingContext is RoomViewModel roomViewModel))
					return;

				// A pending room opens in participant editing mode with the token entry focused,
				// so users can be added before anything else is done.
				if (roomViewModel.IsPending)
				{
					roomViewModel.IsEditingUsers = true;
					TokenizingEntry.FocusEntry();
				}
			};
			BindingContextChanged += OnBindingContextChanged;
			CreateActionPopup();
			CreateInfoFlyout();
		}
		#endregion

		#region Properties
		public override double KeyboardInsetBase { get; }
		protected override View GetKeyboardInsetView() => KeyboardInset;
		#endregion

		#region Event Handlers
		async void ToEntryOnEntryAdded(object sender, EntryAddedEventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;

			var user = e.Value;
			await roomViewModel.AddUserAsync(user);
		}

		async void RemoveEntryButtonOnClicked(object sender, EventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;

			// The sender is a button inside a participant row, and it is expected to be bound to a
			// UserViewModel. The cast throws if it is bound to anything else.
			var userViewModel = (UserViewModel)((View)sender).BindingContext;
			await roomViewModel.RemoveUserAsync(userViewModel.Name);
		}

		async void ImageOnTapped(object sender, EventArgs e)
		{
			if (!(((VisualElement)sender).BindingContext is PhotoViewModel photoViewModel))
				return;

			var photoPage = new PhotoPage {BindingContext = photoViewModel};
			await Navigation.PushAsync(photoPage);
		}

		async void OnSend(object sender, EventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;

			// Sending ends participant editing before the message goes out.
			roomViewModel.IsEditingUsers = false;
			await roomViewModel.SendAsync();
		}

		async Task DeleteMessageAsync(MessageViewModel messageViewModel)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;
			
			using (var db = await DatabaseContext.CreateAsync())
			{
				// The stored row is deleted before the view model is removed from Messages. If the
				// database call throws, the message stays on screen.
				await db.DeleteMessageAsync((int)messageViewModel.Id);
			}

			roomViewModel.Messages.Remove(messageViewModel);
		}

		async void MessageOnLongPressed(object sender, EventArgs e)
		{
			if (!(sender is VisualElement messageElement))
				return;

			if (!(messageElement.BindingContext is MessageViewModel messageViewModel))
				return;

			_actionPopup.Target = messageElement;
			// The action buttons and the timestamp label bind to the message through the popup's
			// BindingContext. This is why each button handler reads the message from its own
			// BindingContext.
			_actionPopup.BindingContext = messageViewModel;
			IndicateReaction(messageViewModel);

			//
			// Give a little delay for the binding to update, otherwise the SentOn text won't update
			await Task.Delay(TimeSpan.FromMilliseconds(10));
			
			_actionPopup.IsVisible = true;
		}

		void IndicateReaction(MessageViewModel messageViewModel)
		{
			foreach (var button in _popupButtons)
			{
				button.IsSelected = false;
			}

			// Only the reaction made by this user (Originated) is shown as selected. Every button
			// is reset first, so a selection left over from the previous message never carries
			// over.
			var reaction = messageViewModel.Reactions.FirstOrDefault(reactionViewModel => reactionViewModel.Originated);
			
			if (reaction == null)
				return;

			// The match is on button text. A reaction whose emoji is not one of the six popup
			// emojis leaves no button selected.
			var reactionButton = _popupButtons.FirstOrDefault(button => button.Text == reaction.Emoji);

			if (reactionButton == null)
				return;

			reactionButton.IsSelected = true;
		}

		void HeaderOnTapped(object sender, EventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;
			
			// With a single user the header tap does nothing, so editing participants cannot be
			// toggled.
			if (roomViewModel.Users.Count == 1)
				return;
			
			roomViewModel.IsEditingUsers = !roomViewModel.IsEditingUsers;
		}

		void CompleteUserEditing()
		{
			TokenizingEntry.Complete();
		}

		void CreateActionPopup()
		{
			var timestampLabel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Application.Current.GetResource<Color>("Foreground"),
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				Margin = new Thickness(0, 6, 0, 0),
			};
			timestampLabel.SetBinding(Label.TextProperty, "SentOn", BindingMode.OneWay);
			
			var emojis = new[] { "👍", "👎", "😆", "🥰", "🤯", "💩" };
			
			var foreground = Application.Current.GetResource<Color>("Foreground");
			_popupButtons = emojis.Select(e =>
			{
				var button = new Button(e)
				{
					FontSize = 24,
					Padding = 6,
					BorderWidth = 0,
					TextColor = foreground,
					ElementShape = ElementShape.Circle,
					ToggleBehavior = true,
				};

				button.Clicked += ReactionButtonOnClicked;
				
				return button;
			}).ToList();
			
			var stackLayout1 = new StackLayout { Orientation = StackOrientation.Horizontal };
			stackLayout1.Children.AddRange(_popupButtons);

			var stackLayout2 = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			const string saveIcon = "\uf0c5";
			var saveButton = new Button(saveIcon)
			{
				OutlineWidth = 0,
				Margin = new Thickness(0, 12,0, 0),
				Padding = 12,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontFamily = Application.Current.GetResource<OnPlatform<string>>("FontAwesomeRegularStyle"),
				FontSize = 24,
				BackgroundColor = Application.Current.GetResource<Color>("Background"),
				TextColor = foreground,
				BorderRadius = 16,
			};
			saveButton.Clicked += CopyButtonOnClicked;
			
			const string deleteIcon = "\uf2ed";
			var deleteButton = new Button(deleteIcon)
			{
				OutlineWidth = saveButton.OutlineWidth,
				Margin = saveButton.Margin,
				HorizontalOptions = saveButton.HorizontalOptions,
				Padding = saveButton.Padding,
				TextColor = Application.Current.GetResource<Color>("Alert"),
				FontFamily = saveButton.FontFamily,
				FontSize = saveButton.FontSize,
				BackgroundColor = saveButton.BackgroundColor,
				BorderRadius = saveButton.BorderRadius,
			};
			deleteButton.Clicked += DeleteButtonOnClicked;
			
			stackLayout2.Children.Add(saveButton);
			stackLayout2.Children.Add(deleteButton);
			
			var vStackLayout = new StackLayout { Orientation = StackOrientation.Vertical };
			vStackLayout.Children.Add(stackLayout1);
			vStackLayout.Children.Add(stackLayout2);
			vStackLayout.Children.Add(timestampLabel);

			_actionPopup = new BubblePopup(this)
			{
				IsAnimationEnabled = true,
				BorderRadius = 24,
				BorderWidth = 0,
				OutlineWidth = 0,
				PointerCornerRadius = 8,
				PointerLength = 12,
				BackgroundColor = Application.Current.GetResource<Color>("MasterPageBackground"),
				Content = vStackLayout,
			};
		}

		void CreateInfoFlyout()
		{
			// The flyout closes on its own after two seconds. Its background lets touches through,
			// so the conversation stays usable while it shows.
			_infoFlyout = new FlyoutPopup(TimeSpan.FromSeconds(2))
			{
				IsAnimationEnabled = true,
				Orientation = StackOrientation.Vertical,
				BackgroundInputTransparent = true,
				PageOverlayColor = Color.Transparent,
				BackgroundColor = Application.Current.GetResource<Color>("Background"),
			};

			_reactionStackLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 12,
			};

			_infoFlyout.Content = _reactionStackLayout;
		}

		async void DeleteButtonOnClicked(object sender, EventArgs e)
		{
			if (!(sender is Button button))
				return;

			if (!(button.BindingContext is MessageViewModel messageViewModel))
				return;
			
			_actionPopup.IsVisible = false;
			// The bubble shrinks to nothing before the row is removed. Deletion waits for the
			// animation to finish.
			await _actionPopup.Target.ScaleTo(0);
			await DeleteMessageAsync(messageViewModel);
		}

		void CopyButtonOnClicked(object sender, EventArgs e)
		{
			if (!(sender is Button button))
				return;
			
			if (!(button.BindingContext is MessageViewModel messageViewModel))
				return;

			_actionPopup.IsVisible = false;
			
			// The popup is hidden even when no clipboard service is registered. In that case the
			// tap does nothing else.
			var clipboardService = DependencyService.Get<IClipboardService>();
			if (clipboardService == null)
				return;

			// Text takes priority. Only a message with a null Message copies an image.
			// SingleOrDefault throws if such a message holds more than one photo, and copies
			// nothing if it holds none.
			if (messageViewModel.Message != null)
			{
				clipboardService.SetText(messageViewModel.Message);
				return;
			}

			var photoViewModel = messageViewModel.Photos.SingleOrDefault();
			if (photoViewModel != null)
				clipboardService.SetImage(photoViewModel.Data);
		}

		async void ReactionButtonOnClicked(object sender, EventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;
			
			if (!(sender is Button button))
				return;

			if (!(button.BindingContext is MessageViewModel messageViewModel))
				return;

			_actionPopup.IsVisible = false;
			// ToggleBehavior has already flipped IsSelected by the time Clicked fires. A selected
			// button sends its emoji, and tapping the selected one again sends null, which clears
			// the reaction.
			var emoji = button.IsSelected ? button.Text : null;
			await roomViewModel.ReactAsync(messageViewModel.ServerId, emoji);
		}

		void ReactionsOnTapped(object sender, EventArgs e)
		{
			if (!(sender is VisualElement messageElement))
				return;

			if (!(messageElement.BindingContext is MessageViewModel messageViewModel))
				return;

			var reactions = messageViewModel.Reactions;
			if (reactions.Count == 0)
				return;
			
			var reactionViews = reactions.Select(reaction =>
			{
				var stackLayout = new StackLayout { Orientation = StackOrientation.Vertical };
				var emojiLabel = new Label(reaction.Emoji)
				{
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Application.Current.GetResource<Color>("Foreground"),
					FontSize = 24,
				};
				var fromLabel = new Label(reaction.From)
				{
					HorizontalOptions = emojiLabel.HorizontalOptions,
					TextColor = emojiLabel.TextColor,
				};
				
				stackLayout.Children.Add(emojiLabel);
				stackLayout.Children.Add(fromLabel);

				return stackLayout;
			});

			// The flyout reuses one layout, so old entries are cleared first. Each reaction shows
			// its emoji above the sender name.
			_reactionStackLayout.Children.Clear();
			_reactionStackLayout.Children.AddRange(reactionViews);
			
			_infoFlyout.IsVisible = true;
		}

		void CompositionOnManipulated(object sender, EventArgs e)
		{
			CompleteUserEditing();
		}

		async void OnTyping(object sender, EventArgs e)
		{
			if (BindingContext is RoomViewModel roomViewModel)
				await roomViewModel.TextChangedAsync();
		}

		void OnBindingContextChanged(object sender, EventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;

			// This subscribes again each time the binding context changes. Handlers on an earlier
			// view model are not removed.
			roomViewModel.Users.CollectionChanged += (o, args) => LayoutBugWorkaround();
		}

		void LayoutBugWorkaround()
		{
			//
			// Workaround force layout update bug
			var titleView = NavigationPage.GetTitleView(this);
			// The title view bounds are grown by 0.1 on each side, so the new rectangle differs
			// from the current one. This forces the users view in the title to lay out again after
			// the user list changes.
			TitleViewUsers.Layout(titleView.Bounds.Inflate(.1, .1));
		}
		#endregion
		
		void ListView_OnItemAppearing(object sender, ItemAppearingEventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;

			if (!(e.ItemData is MessageViewModel itemViewModel))
				return;

			var index = roomViewModel.Messages.IndexOf(itemViewModel);
			// Loads the next page once an item within the last five of Messages appears. With 40
			// messages, indexes 36 to 39 trigger it. This handler can fire many times near the
			// end, so LoadPage is called repeatedly while those items keep appearing.
			if (roomViewModel.Messages.Count - 5 < index)
				roomViewModel.LoadPage();
		}
	}
}
