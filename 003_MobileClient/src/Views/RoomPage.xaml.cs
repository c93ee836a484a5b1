/*
 * Code-behind for a chat room page. It routes taps, long presses, typing and list scrolling to the
 * RoomViewModel held in BindingContext, and builds in code the message, media, emoji, reaction and
 * user-entry templates. Every handler that needs the room first checks that BindingContext is a
 * RoomViewModel and silently returns otherwise. A single action popup is built once and shared by
 * all messages: a long press points it at the pressed message, and its reaction, copy and delete
 * buttons then read that message back from their own BindingContext. The constructor builds the
 * popup and flyout, so both fields are set before any handler can run.
 */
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
using System.Timers;
using Chat.Messaging;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using MobileClient.Converters;
using MobileClient.Data.Models;
using MobileClient.Effects;
using MobileClient.Messaging;
using Microsoft.Data.Sqlite;
using NeoSmart.Unicode;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using FlyoutPopup = Forms9Patch.FlyoutPopup;
using Button = Forms9Patch.Button;
using Label = Forms9Patch.Label;
using StackLayout = Forms9Patch.StackLayout;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RoomPage : KeyboardResizingAwareContentPage
	{
		#region Fields
		/// <summary>
		/// Shared popup for every message; MessageOnLongPressed reassigns its Target and
		/// BindingContext on each use, and DeleteButtonOnClicked reads Target back to animate the
		/// row.
		/// </summary>
		BubblePopup _actionPopup;
		/// <summary>
		/// The six emoji toggle buttons, in the same order as the emojis array; IndicateReaction
		/// finds a button by comparing its Text with a reaction's Emoji.
		/// </summary>
		List<Button> _popupButtons;
		/// <summary>
		/// Flyout that lists who reacted with what; it is built with a two-second time span and its
		/// content is the reaction row below.
		/// </summary>
		FlyoutPopup _infoFlyout;
		/// <summary>
		/// Content of the info flyout, cleared and refilled with one column per reaction each time
		/// the reactions row is tapped.
		/// </summary>
		StackLayout _reactionStackLayout;
		#endregion

		#region Constructors
		public RoomPage()
		{
			// Must run first: KeyboardInset and TokenizingEntry are named elements created here,
			// and the next line reads KeyboardInset.
			InitializeComponent();
			// KeyboardInsetBase is get-only, so it can only be set in the constructor; it keeps
			// the height request from construction and does not follow later changes.
			KeyboardInsetBase = KeyboardInset.HeightRequest;
			// A room whose view model reports IsPending opens straight into user editing with the
			// token entry focused; other rooms appear unchanged.
			Appearing += (sender, args) =>
			{
				if (!(BindingContext is RoomViewModel roomViewModel))
					return;

				if (roomViewModel.IsPending)
				{
					roomViewModel.IsEditingUsers = true;
					TokenizingEntry.FocusEntry();
				}
			};
			// Each new view model gets a Users change handler that forces a title-view relayout.
			BindingContextChanged += OnBindingContextChanged;
			// Built once here so the fields are non-null before any long press, click or tap
			// handler uses them.
			CreateActionPopup();
			CreateInfoFlyout();
		}
		#endregion

		#region Properties
		public override double KeyboardInsetBase { get; }
		/// <summary>
		/// The keyboard-resizing base page resizes this XAML element to track the keyboard.
		/// </summary>
		protected override View GetKeyboardInsetView() => KeyboardInset;
		#endregion

		#region Event Handlers
		/// <summary>
		/// Adding a token to the entry adds that user to the room; the view model decides what
		/// adding means.
		/// </summary>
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

			// The sender's BindingContext must be a UserViewModel; the direct cast throws
			// InvalidCastException for anything else, unlike the pattern checks elsewhere.
			var userViewModel = (UserViewModel)((View)sender).BindingContext;
			await roomViewModel.RemoveUserAsync(userViewModel.Name);
		}

		async void ImageOnTapped(object sender, EventArgs e)
		{
			// Pushes a PhotoPage bound to the same PhotoViewModel the tapped image shows.
			if (!(((VisualElement)sender).BindingContext is PhotoViewModel photoViewModel))
				return;

			var photoPage = new PhotoPage {BindingContext = photoViewModel};
			await Navigation.PushAsync(photoPage);
		}

		async void OnSend(object sender, EventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;

			// Sending ends user editing first, so the recipient editor closes before the send
			// starts.
			roomViewModel.IsEditingUsers = false;
			await roomViewModel.SendAsync();
		}

		/// <summary>
		/// Removes a message from the local database, then from the room's Messages collection. If
		/// the database call throws, the in-memory list is left untouched.
		/// </summary>
		async Task DeleteMessageAsync(MessageViewModel messageViewModel)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;
			
			// A new context per call, disposed by the using block once the delete completes.
			using (var db = await DatabaseContext.CreateAsync())
			{
				await db.DeleteMessageAsync((int)messageViewModel.Id);
			}

			roomViewModel.Messages.Remove(messageViewModel);
		}

		/// <summary>
		/// Opens the action popup over the long-pressed element. The handler returns quietly unless
		/// the sender is a VisualElement bound to a MessageViewModel.
		/// </summary>
		async void MessageOnLongPressed(object sender, EventArgs e)
		{
			if (!(sender is VisualElement messageElement))
				return;

			if (!(messageElement.BindingContext is MessageViewModel messageViewModel))
				return;

			_actionPopup.Target = messageElement;
			_actionPopup.BindingContext = messageViewModel;
			// Runs before the popup shows, so the emoji row already marks this user's own reaction
			// when it appears.
			IndicateReaction(messageViewModel);

			//
			// Give a little delay for the binding to update, otherwise the SentOn text won't update
			await Task.Delay(TimeSpan.FromMilliseconds(10));
			
			_actionPopup.IsVisible = true;
		}

		/// <summary>
		/// Clears every toggle, then selects the button whose Text equals the emoji of the first
		/// reaction marked Originated. For example, if that reaction is "😆" the third button is
		/// selected; if the user has no reaction, or used an emoji not among the six, all stay
		/// cleared.
		/// </summary>
		void IndicateReaction(MessageViewModel messageViewModel)
		{
			foreach (var button in _popupButtons)
			{
				button.IsSelected = false;
			}

			var reaction = messageViewModel.Reactions.FirstOrDefault(reactionViewModel => reactionViewModel.Originated);
			
			if (reaction == null)
				return;

			var reactionButton = _popupButtons.FirstOrDefault(button => button.Text == reaction.Emoji);

			if (reactionButton == null)
				return;

			reactionButton.IsSelected = true;
		}

		/// <summary>
		/// Toggles user editing from the header. It does nothing when the room has exactly one
		/// user; for any other count each tap flips IsEditingUsers.
		/// </summary>
		void HeaderOnTapped(object sender, EventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;
			
			if (roomViewModel.Users.Count == 1)
				return;
			
			roomViewModel.IsEditingUsers = !roomViewModel.IsEditingUsers;
		}

		void CompleteUserEditing()
		{
			TokenizingEntry.Complete();
		}

		/// <summary>
		/// Builds the shared popup as a vertical stack: the emoji row, then a row with copy and
		/// delete buttons, then a timestamp. None of these controls gets its own context, and the
		/// handlers find the message through the BindingContext the popup passes down.
		/// </summary>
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
			// Bound to SentOn of the popup's message; MessageOnLongPressed waits briefly after
			// setting the context so this text refreshes before display.
			timestampLabel.SetBinding(Label.TextProperty, "SentOn", BindingMode.OneWay);
			
			// Order here fixes button order in the row and the index IndicateReaction selects.
			var emojis = new[] { "👍", "👎", "😆", "🥰", "🤯", "💩" };
			
			var foreground = Application.Current.GetResource<Color>("Foreground");
			// ToggleBehavior lets each button hold a selected state; ReactionButtonOnClicked reads
			// IsSelected to decide between sending the emoji and sending null.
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
			
			var reactionButtonsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			reactionButtonsLayout.Children.AddRange(_popupButtons);

			var actionButtonsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			// Glyph drawn with the font from the FontAwesomeRegularStyle resource.
			const string copyIcon = "\uf0c5";
			var copyButton = new Button(copyIcon)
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
			copyButton.Clicked += CopyButtonOnClicked;
			
			const string deleteIcon = "\uf2ed";
			// Copies the copy button's look so the two buttons match, except for the Alert text
			// color.
			var deleteButton = new Button(deleteIcon)
			{
				OutlineWidth = copyButton.OutlineWidth,
				Margin = copyButton.Margin,
				HorizontalOptions = copyButton.HorizontalOptions,
				Padding = copyButton.Padding,
				TextColor = Application.Current.GetResource<Color>("Alert"),
				FontFamily = copyButton.FontFamily,
				FontSize = copyButton.FontSize,
				BackgroundColor = copyButton.BackgroundColor,
				BorderRadius = copyButton.BorderRadius,
			};
			deleteButton.Clicked += DeleteButtonOnClicked;
			
			actionButtonsLayout.Children.Add(copyButton);
			actionButtonsLayout.Children.Add(deleteButton);
			
			var vStackLayout = new StackLayout { Orientation = StackOrientation.Vertical };
			vStackLayout.Children.Add(reactionButtonsLayout);
			vStackLayout.Children.Add(actionButtonsLayout);
			vStackLayout.Children.Add(timestampLabel);

			// Anchored to this page; its Target is set per message on long press.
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

		/// <summary>
		/// Builds the reaction info flyout with a transparent overlay and the page Background
		/// color; its content is the shared reaction row.
		/// </summary>
		void CreateInfoFlyout()
		{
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

		/// <summary>
		/// Hides the popup, shrinks the message element to nothing, deletes the message, then
		/// restores the element's scale.
		/// </summary>
		async void DeleteButtonOnClicked(object sender, EventArgs e)
		{
			if (!(sender is Button button))
				return;

			if (!(button.BindingContext is MessageViewModel messageViewModel))
				return;
			
			_actionPopup.IsVisible = false;
			// The bubble shrinks to nothing before the row is removed. Deletion waits for the
			// animation to finish; the row's view is then restored for whatever it shows next.
			var target = _actionPopup.Target;
			// Target is copied into a local first because a later long press can reassign
			// _actionPopup.Target during these awaits; the finally restores scale 1 even when the
			// delete throws.
			await target.ScaleTo(0);
			try
			{
				await DeleteMessageAsync(messageViewModel);
			}
			finally
			{
				target.Scale = 1;
			}
		}

		/// <summary>
		/// Hides the popup whether or not anything gets copied.
		/// </summary>
		void CopyButtonOnClicked(object sender, EventArgs e)
		{
			if (!(sender is Button button))
				return;
			
			if (!(button.BindingContext is MessageViewModel messageViewModel))
				return;

			_actionPopup.IsVisible = false;
			
			// DependencyService.Get returns null when no platform implementation is registered; in
			// that case nothing is copied.
			var clipboardService = DependencyService.Get<IClipboardService>();
			if (clipboardService == null)
				return;

			// Text takes priority. Only a message with a null Message copies an image: its first
			// photo, or nothing if it holds none.
			if (messageViewModel.Message != null)
			{
				clipboardService.SetText(messageViewModel.Message);
				return;
			}

			var photoViewModel = messageViewModel.Photos.FirstOrDefault();
			if (photoViewModel != null)
				clipboardService.SetImage(photoViewModel.Data);
		}

		/// <summary>
		/// Sends or clears this user's reaction to the message identified by ServerId.
		/// </summary>
		async void ReactionButtonOnClicked(object sender, EventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;
			
			if (!(sender is Button button))
				return;

			if (!(button.BindingContext is MessageViewModel messageViewModel))
				return;

			_actionPopup.IsVisible = false;
			// A selected button sends its emoji and an unselected one sends null. So tapping "👍"
			// when it was off sends "👍", and tapping it again, once it is off, sends null.
			var emoji = button.IsSelected ? button.Text : null;
			await roomViewModel.ReactAsync(messageViewModel.ServerId, emoji);
		}

		/// <summary>
		/// Fills the info flyout with one column per reaction, a 24-point emoji above the sender's
		/// name, and shows it.
		/// </summary>
		void ReactionsOnTapped(object sender, EventArgs e)
		{
			if (!(sender is VisualElement messageElement))
				return;

			if (!(messageElement.BindingContext is MessageViewModel messageViewModel))
				return;

			var reactions = messageViewModel.Reactions;
			// With no reactions the flyout stays hidden and keeps its previous content.
			if (reactions.Count == 0)
				return;
			
			// Select is lazy, so these views are created only when AddRange enumerates them after
			// the Clear below.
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

			_reactionStackLayout.Children.Clear();
			_reactionStackLayout.Children.AddRange(reactionViews);
			
			_infoFlyout.IsVisible = true;
		}

		/// <summary>
		/// Any manipulation of the composition area completes the pending token in the user entry.
		/// </summary>
		void CompositionOnManipulated(object sender, EventArgs e)
		{
			CompleteUserEditing();
		}

		/// <summary>
		/// Each typing event is forwarded to the view model; pages without a RoomViewModel ignore
		/// it.
		/// </summary>
		async void OnTyping(object sender, EventArgs e)
		{
			if (BindingContext is RoomViewModel roomViewModel)
				await roomViewModel.TextChangedAsync();
		}

		/// <summary>
		/// Hooks the new view model's Users collection so each add or remove forces a title-view
		/// relayout.
		/// </summary>
		void OnBindingContextChanged(object sender, EventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;

			roomViewModel.Users.CollectionChanged += (o, args) => LayoutBugWorkaround();
		}

		/// <summary>
		/// Forces a layout pass on the title-view user list by laying it out into the title view's
		/// bounds grown by 0.1 on each side. Bounds (0, 0, 200, 44) become (-0.1, -0.1, 200.2,
		/// 44.2), a different rectangle, so the layout is redone.
		/// </summary>
		void LayoutBugWorkaround()
		{
			//
			// Workaround force layout update bug
			var titleView = NavigationPage.GetTitleView(this);
			TitleViewUsers.Layout(titleView.Bounds.Inflate(.1, .1));
		}
		#endregion
		
		/// <summary>
		/// Requests another page of messages when an item near the end of Messages appears. With
		/// 100 messages, 95 &lt; index holds only for indexes 96 to 99, the last four. With 3
		/// messages, -2 &lt; index holds for every item, so each appearance calls LoadPage.
		/// </summary>
		void ListView_OnItemAppearing(object sender, ItemAppearingEventArgs e)
		{
			if (!(BindingContext is RoomViewModel roomViewModel))
				return;

			if (!(e.ItemData is MessageViewModel itemViewModel))
				return;

			var index = roomViewModel.Messages.IndexOf(itemViewModel);
			if (roomViewModel.Messages.Count - 5 < index)
				roomViewModel.LoadPage();
		}

		/// <summary>
		/// These four wrap the template builders as DataTemplate factories; each call builds a new
		/// template and returns its content.
		/// </summary>
		object CreateMessageAndPhotosView() => CreateMessageTemplate().CreateContent();
		object CreatePhotosOnlyView() => CreateMediaTemplate().CreateContent();
		object CreateEmojiOnlyView() => CreateEmojiTemplate().CreateContent();
		object CreateReactionView() => CreateReactionTemplate().CreateContent();

		/// <summary>
		/// Shows a message's delivery and encryption state. Messages from others read "Received";
		/// for the user's own messages, client delivery outranks server delivery, and with neither
		/// flag set they read "Not sent yet".
		/// </summary>
		async void ShowResult(MessageViewModel messageViewModel)
		{
			var delivery = !messageViewModel.Originated ? "Received"
				: messageViewModel.DeliveredToClient ? "Delivered"
				: messageViewModel.DeliveredToServer ? "Sent to server"
				: "Not sent yet";
			await DisplayAlert("Message", $"{delivery}\nEncryption: {messageViewModel.CryptoStatus}", "OK");
		}

        /// <summary>
        /// Template for a user chip: the name, recolored with BarBackground when IsValid matches
        /// False, and a lock glyph shown only when HasKey is true, inside a rounded LowText frame.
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
                    FontFamily = FindStaticResource("FontAwesomeSolidStyle") is OnPlatform<string> solidFont ? solidFont : (string)FindStaticResource("FontAwesomeSolidStyle")
                };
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

        /// <summary>
        /// Tapping the delivery mark shows the delivery and encryption alert for the bound message.
        /// </summary>
        private void Message_DeliveryMarkTapped(object sender, EventArgs e)
        {
             if(!(sender is Label label))
                return;
             if (!(label.BindingContext is MessageViewModel messageViewModel))
                return;
             ShowResult(messageViewModel);
        }

        /// <summary>
        /// Looks in the page's resources, then the application's; returns null when neither has the
        /// key or there is no current application.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Builds the template for one message group. ScaleY -1 mirrors it vertically, so it reads
        /// upright only inside a container mirrored the same way.
        /// </summary>
        private object LoadMessageGroupTemplate()
        {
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
            // One-time bindings: the date header is computed and shown or hidden once, when the
            // row binds.
            dateLabel.SetBinding(Label.TextProperty, new Binding("SentOn", BindingMode.OneTime, (IValueConverter)FindStaticResource("DateTimeDescriptionConverter")));
            dateLabel.SetDynamicResource(Label.TextColorProperty, "LowText");
            dateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LotsOfTimeHasPassed", BindingMode.OneTime));
            groupLayout.Children.Add(dateLabel);

            var bubbleLayout = new StackLayout
            {
                Padding = new Thickness(6, 0, 32, 0),
                HorizontalOptions = LayoutOptions.Start
            };
            // The bubble's outer margin comes from the view model.
            bubbleLayout.SetBinding(View.MarginProperty, new Binding("Margin"));
            // The user's own messages move to the end side, and the 32-unit gap moves from the
            // right padding to the left.
            bubbleLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("Originated", BindingMode.OneTime),
                Value = true,
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(32, 0, 3, 0) }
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
            // The sender name shows only when ShouldShowFrom is true.
            fromLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShouldShowFrom", BindingMode.OneTime));
            bubbleLayout.Children.Add(fromLabel);

            var contentRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };

            var contentGrid = new Grid();
            var firstColumn = new ColumnDefinition();
            // Column widths come from OriginationWidthConverter, given true for the first column
            // and false for the second. Messages sit in column 0 and reactions in column 1, and
            // the triggers below swap them for the user's own messages.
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
            // The effect sits on the whole messages stack, so MessageOnLongPressed receives this
            // layout and points the popup at it, using its group-level MessageViewModel.
            var longPressedEffect = new LongPressedEffect();
            longPressedEffect.LongPressed += MessageOnLongPressed;
            messagesLayout.Effects.Add(longPressedEffect);
            // Each item gets one of three templates; MessageDataTemplateSelector decides which
            // one.
            var templateSelector = new MessageDataTemplateSelector
            {
                MessageAndPhotosTemplate = new DataTemplate(CreateMessageAndPhotosView),
                PhotosOnlyTemplate = new DataTemplate(CreatePhotosOnlyView),
                EmojiOnlyTemplate = new DataTemplate(CreateEmojiOnlyView)
            };
            BindableLayout.SetItemTemplateSelector(messagesLayout, templateSelector);
            contentGrid.Children.Add(messagesLayout);

            // Negative spacing makes neighbouring 32-wide reaction bubbles overlap.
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
            // Tapping anywhere on the reactions row opens the info flyout for the group's message.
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
            // Received messages pull the status column 6 units to the left.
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
            deliveryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShouldShowDeliveryIndicator", BindingMode.OneTime));
            // Text and font family both follow the view model, so the mark can change as delivery
            // progresses.
            deliveryLabel.SetBinding(Label.TextProperty, new Binding("MessageDeliveryIndicator", BindingMode.OneWay));
            deliveryLabel.SetBinding(Label.FontFamilyProperty, new Binding("MessageDeliveryIndicatorStyle", BindingMode.OneWay));
            var deliveryTap = new TapGestureRecognizer();
            deliveryTap.Tapped += Message_DeliveryMarkTapped;
            deliveryLabel.GestureRecognizers.Add(deliveryTap);
            statusLayout.Children.Add(deliveryLabel);

            // Glyph drawn in the ChatNoirFontStyle font. Its color comes from
            // CryptoStatusColorConverter; it is hidden for CryptoStatus.None, and for Verified its
            // text becomes "H".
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
            cryptoLabel.FontFamily = fontStyle is OnPlatform<string> platformFont ? platformFont : (string)fontStyle;
            cryptoLabel.SetBinding(Label.TextColorProperty, new Binding("CryptoStatus", converter: (IValueConverter)FindStaticResource("CryptoStatusColorConverter")));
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

        // Bindings used by the message item template
        static class MessageTemplateBindings
        {
            /// <summary>
            /// Each property builds a new Binding on every access. Only CryptoStatus uses TwoWay
            /// mode; the rest use the default.
            /// </summary>
            public static BindingBase SentOn => new Xamarin.Forms.Binding(nameof(MessageViewModel.SentOn));

            public static BindingBase LotsOfTimeHasPassed => new Xamarin.Forms.Binding(nameof(MessageViewModel.LotsOfTimeHasPassed));

            public static BindingBase Margin => new Xamarin.Forms.Binding(nameof(MessageViewModel.Margin));

            public static BindingBase Self => new Xamarin.Forms.Binding(".");

            public static BindingBase From => new Xamarin.Forms.Binding(nameof(MessageViewModel.From));

            public static BindingBase ShouldShowFrom => new Xamarin.Forms.Binding(nameof(MessageViewModel.ShouldShowFrom));

            public static BindingBase ItemsSource => new Xamarin.Forms.Binding(nameof(MessageViewModel.ItemsSource));

            public static BindingBase Reactions => new Xamarin.Forms.Binding(nameof(MessageViewModel.Reactions));

            public static BindingBase ShouldShowDeliveryIndicator => new Xamarin.Forms.Binding(nameof(MessageViewModel.ShouldShowDeliveryIndicator));

            public static BindingBase MessageDeliveryIndicator => new Xamarin.Forms.Binding(nameof(MessageViewModel.MessageDeliveryIndicator));

            public static BindingBase MessageDeliveryIndicatorStyle => new Xamarin.Forms.Binding(nameof(MessageViewModel.MessageDeliveryIndicatorStyle));

            public static BindingBase CryptoStatus => new Xamarin.Forms.Binding(nameof(MessageViewModel.CryptoStatus), BindingMode.TwoWay);
        }

        #region Chat Message Template

        /// <summary>
        /// Like FindStaticResource, but falls back to the application dictionary's indexer, which
        /// throws when the key is absent instead of returning null.
        /// </summary>
        object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the text-and-photos bubble: a rounded frame with the Background color, switched
        /// to Bubble for the user's own messages, holding the photos above the linked text.
        /// </summary>
        DataTemplate CreateMessageTemplate() => new DataTemplate(() =>
        {
            var bubbleFrame = new Frame
            {
                Padding = new Thickness(3),
                CornerRadius = 18,
                HasShadow = false,

                Triggers =
                {
                    new DataTrigger(typeof(Frame))
                    {
                        Binding = new Binding("Originated", BindingMode.OneTime),
                        Value = true,
                        Setters =
                        {
                            new Setter { Property = BackgroundColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("Bubble") }
                        }
                    }
                }
            };
            // Base color. The Originated trigger above overrides it while its condition holds.
            bubbleFrame.SetDynamicResource(BackgroundColorProperty, "Background");

            var mediaControl = new MediaControl
            {
                Triggers =
                {
                    new DataTrigger(typeof(MediaControl))
                    {
                        // Hides the media control when the message has no photos; being one-time,
                        // this check runs only when the row binds.
                        Binding = new Binding("Photos.Count", BindingMode.OneTime),
                        Value = 0,
                        Setters =
                        {
                            new Setter { Property = IsVisibleProperty, Value = false }
                        }
                    }
                }
            };
            mediaControl.ImageTapped += ImageOnTapped;

            var message = new ExtendedLabelControl
            {
                Margin = new Thickness(6, 5)
            };
            // The text goes through LinkLabelConverter with the Link resource as parameter and is
            // shown only when ShouldShowMessage is true.
            message.SetBinding(Label.FormattedTextProperty, new Binding(nameof(MessageViewModel.Message), BindingMode.OneTime, (IValueConverter)FindResource("LinkLabelConverter"), FindResource("Link")));
            message.SetBinding(IsVisibleProperty, new Binding(nameof(MessageViewModel.ShouldShowMessage), BindingMode.OneTime));

            bubbleFrame.Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Children = { mediaControl, message }
            };
            return bubbleFrame;
        });

        /// <summary>
        /// Photos-only items use a bare media control; image taps open the photo page as in the
        /// bubble template.
        /// </summary>
        DataTemplate CreateMediaTemplate() => new DataTemplate(() =>
        {
            var mediaControl = new MediaControl();
            mediaControl.ImageTapped += ImageOnTapped;
            return mediaControl;
        });

        #endregion

        /// <summary>
        /// Emoji-only messages render as 32-point black text with no bubble.
        /// </summary>
        internal static DataTemplate CreateEmojiTemplate()
        {
            return new DataTemplate(() =>
            {
                var message = new ExtendedLabelControl
                {
                    StyleId = "Message",
                    Margin = new Thickness(0),
                    FontSize = 32,
                    TextColor = Color.Black
                };
                message.SetBinding(Label.FormattedTextProperty, new Binding(nameof(MessageViewModel.Message)));
                return message;
            });
        }

        /// <summary>
        /// A 32 by 32 circle (corner radius 16, half the size) showing one reaction emoji;
        /// Background by default, and Bubble when the Originated trigger matches.
        /// </summary>
        internal static DataTemplate CreateReactionTemplate()
        {
            return new DataTemplate(() =>
            {
                var bubble = new Frame
                {
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 32,
                    HeightRequest = 32,
                    Padding = new Thickness(0),
                    Margin = new Thickness(-3),
                    HasShadow = true,
                    CornerRadius = 16
                };
                bubble.SetDynamicResource(VisualElement.BackgroundColorProperty, "Background");

                var originatedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("Originated", BindingMode.OneTime),
                    Value = "True"
                };
                originatedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new Xamarin.Forms.Internals.DynamicResource("Bubble")
                });
                bubble.Triggers.Add(originatedTrigger);

                var emoji = new Label
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                emoji.SetBinding(Label.TextProperty, new Binding(nameof(ReactionViewModel.Emoji), BindingMode.OneWay));

                bubble.Content = emoji;
                return bubble;
            });
        }

        /// <summary>
        /// Builds one recipient token for the user entry. Margin and corner radius depend on the
        /// platform: Android uses (3, 12) and 24, iOS uses (3, 6) and 16, and any other platform
        /// gets zero for both.
        /// </summary>
        private object LoadUserEntryTemplate()
        {
            var platform = Device.RuntimePlatform;

            var entryView = new ContentView
            {
                Margin = platform == Device.Android ? new Thickness(3, 12)
                    : platform == Device.iOS ? new Thickness(3, 6)
                    : default(Thickness)
            };

            var bubble = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                CornerRadius = platform == Device.Android ? 24f
                    : platform == Device.iOS ? 16f
                    : 0f
            };
            bubble.SetDynamicResource(VisualElement.BackgroundColorProperty, "Bubble");

            var content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(8, 6, 6, 6)
            };

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(UserViewModel.Name));
            content.Children.Add(nameLabel);

            var removeLabel = new Label
            {
                Text = "\uF057",
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };

            object fontFamily;
            // Look in the page's resources first, then the app's; if neither has the key,
            // fontFamily stays null and the label uses the default font. The value found must be an
            // OnPlatform<string> or a string, or the cast below throws.
            if (!Resources.TryGetValue("FontAwesomeSolidStyle", out fontFamily))
            {
                // If this lookup fails too, TryGetValue leaves fontFamily null; if there is no
                // current application or resource dictionary, the call is skipped and fontFamily
                // keeps the null from the first lookup.
                Application.Current?.Resources?.TryGetValue("FontAwesomeSolidStyle", out fontFamily);
            }
            removeLabel.FontFamily = fontFamily is OnPlatform<string> platformFont ? platformFont : (string)fontFamily;
            removeLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            // The remove glyph shows only when CanDelete is true. Its tap goes to
            // RemoveEntryButtonOnClicked, whose cast works because this label inherits the entry's
            // UserViewModel as its context.
            removeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(UserViewModel.CanDelete));

            var removeTap = new TapGestureRecognizer();
            removeTap.Tapped += RemoveEntryButtonOnClicked;
            removeLabel.GestureRecognizers.Add(removeTap);
            content.Children.Add(removeLabel);

            bubble.Content = content;
            entryView.Content = bubble;
            return entryView;
        }
	}
}
