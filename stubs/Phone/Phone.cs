// The phone stand-in: hosts a Xamarin.Forms app without a phone, shows its screen as text and
// takes typed commands (tap, type, pick, long-press, back, sleep, resume, link, answer, quit), and
// stands in for the phone's notifications and network switch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone
    {
        private static readonly ConditionalWeakTable<StreamImageSource, string> LoadedImages = new ConditionalWeakTable<StreamImageSource, string>();
        private readonly MainLoop _loop = new MainLoop();
        private readonly PhonePlatform _platform;
        private readonly List<object> _dialogs = new List<object>();
        private readonly List<string> _log = new List<string>();
        private readonly List<(string Text, Action Tapped)> _notifications = new List<(string, Action)>();
        private Application _app;
        private Page _shownPage;
        private VisualElement _focused;
        private List<MenuItem> _actions;

        public Phone(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            _platform = new PhonePlatform(_loop);
            _platform.UriOpened += (sender, uri) => Log("opened " + uri);
            _loop.Error += (sender, e) => Log("error: " + e.Message);
            Plugin.Media.CrossMedia.Gallery = ChoosePictureAsync;
            _loop.Invoke(() =>
            {
                Device.PlatformServices = _platform;
                Device.Info = new PhonePlatform.PhoneDeviceInfo();
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(_platform);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => _dialogs.Add(args));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => _dialogs.Add(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => _dialogs.Add(args));
            });
        }

        public string DataFolder { get; }

        public bool HasQuit { get; private set; }

        public MainLoop MainLoop => _loop;

        public bool IsAsleep { get; private set; }

        /// <summary>
        /// Raised on the main thread by the offline (false) and online (true) commands.
        /// </summary>
        public event Action<bool> NetworkChanged;

        /// <summary>
        /// Lines the phone itself shows outside the app: shared links, clipboard, errors.
        /// </summary>
        public void Log(string line)
        {
            lock (_log)
            {
                _log.Add(line);
            }
        }

        /// <summary>
        /// A notification the phone shows until it is tapped; a tap brings the app to the front and
        /// runs tapped on the main thread.
        /// </summary>
        public void Notify(string text, Action tapped)
        {
            lock (_notifications)
            {
                _notifications.Add((text, tapped));
            }
        }

        /// <summary>
        /// A chooser the phone itself shows (a gallery, a share sheet); null when cancelled.
        /// </summary>
        public System.Threading.Tasks.Task<string> ChooseAsync(string title, IEnumerable<string> options)
        {
            var sheet = new ActionSheetArguments(title, "Cancel", null, options);
            _loop.Enqueue(() => _dialogs.Add(sheet));
            return sheet.Result.Task.ContinueWith(task => task.Result == "Cancel" ? null : task.Result);
        }

        /// <summary>
        /// The phone's gallery: the pictures are the files in Pictures/ under the data folder; gives
        /// the path of the one chosen, or null.
        /// </summary>
        public async Task<string> ChoosePictureAsync()
        {
            var folder = Directory.CreateDirectory(Path.Combine(DataFolder, "Pictures")).FullName;
            var chosen = await ChooseAsync("Pictures", Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name));
            return chosen == null ? null : Path.Combine(folder, chosen);
        }

        public void Start(Func<Application> createApp)
        {
            _loop.Invoke(() =>
            {
                _app = createApp();
                _app.SendStart();
            });
            _loop.Settle(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// The app's platform head, when it creates and starts the app (an Android activity that
        /// hands it to Show): sleep, resume, quit and link (with its address) go to the head, which
        /// tells the app.
        /// </summary>
        public Action<string, string> Head { get; set; }

        public void Show(Application app) => _loop.Invoke(() => _app = app);

        /// <summary>
        /// Runs one typed command and returns the screen afterwards, once the main thread has run
        /// what the command started (but for handlers that wait on an open dialog).
        /// </summary>
        public string Execute(string command)
        {
            var parts = Split(command);
            if (parts.Count == 0)
            {
                return Screen();
            }

            var verb = parts[0].ToLowerInvariant();
            var args = parts.Skip(1).Select(Unprintable).ToList();
            try
            {
                if (verb == "wait")
                {
                    // The text is matched as typed, quotes included; a last number is the seconds.
                    var wait = Regex.Match(command.Trim().Substring(4).Trim(), @"^(.*?)(?:\s+(\d+))?$");
                    var seconds = wait.Groups[2].Success ? int.Parse(wait.Groups[2].Value) : 30;
                    if (!WaitFor(wait.Groups[1].Value, TimeSpan.FromSeconds(seconds)))
                    {
                        Log("not shown: " + wait.Groups[1].Value);
                    }

                    return Screen();
                }

                if (verb == "tap" && args.Count == 2 && args[0] == "notification")
                {
                    TapNotification(int.Parse(args[1]));
                }
                else
                {
                    _loop.Invoke(() =>
                    {
                        Run(verb, args);
                        EnablePages();
                    });
                }
            }
            catch (Exception e)
            {
                Log("error: " + e.Message);
            }

            Settle();
            if (_loop.Invoke(() => ShowPage(TopPage())))
            {
                Settle();
            }

            return Screen();
        }

        public bool WaitFor(string text, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                if (Screen().Contains(Printable(text), StringComparison.Ordinal))
                {
                    return true;
                }

                Thread.Sleep(100);
            }

            return false;
        }

        public string Screen()
        {
            return _loop.Invoke(() =>
            {
                var text = new StringBuilder();
                EnablePages();
                var page = TopPage();
                ShowPage(page);
                if (page != null)
                {
                    text.AppendLine($"== {page.GetType().Name}: {TitleOf(page)}");
                    foreach (var item in ToolbarItems(page))
                    {
                        text.AppendLine($"  [toolbar] \"{ToolbarText(item)}\"");
                    }

                    // The popups shown over the page follow it, the top one last.
                    var shown = Visible(page, 1).Concat(PopupNavigation.PopupStack.SelectMany(popup => Visible(popup, 1))).ToList();
                    foreach (var (element, depth) in shown)
                    {
                        var line = element is PopupPage popup ? $"== popup {popup.GetType().Name}: {popup.Title}" : Describe(element);
                        if (line != null)
                        {
                            text.Append(' ', element is PopupPage ? 0 : depth * 2).Append(line).Append(element is VisualElement { IsEnabled: false } ? " (disabled)" : string.Empty).AppendLine(element == _focused ? " (focused)" : string.Empty);
                        }
                    }

                    // A list stand-in that offers SendItemAppearing is told of each of its rows the
                    // screen has shown, as a phone's list is told of the rows scrolled into view.
                    foreach (var (element, _) in shown.Where(pair => pair.Item1.Parent is Layout rows && BindableLayout.GetItemsSource(rows) != null))
                    {
                        TryInvoke(element.Parent.Parent, "SendItemAppearing", element);
                    }
                }

                foreach (var dialog in _dialogs)
                {
                    text.AppendLine(DescribeDialog(dialog));
                }

                if (_actions != null)
                {
                    text.AppendLine("!! actions: " + string.Join(" ", _actions.Select(action => $"[{action.Text}]")));
                }

                lock (_notifications)
                {
                    for (var i = 0; i < _notifications.Count; i++)
                    {
                        text.AppendLine($"(phone) notification {i + 1}: {_notifications[i].Text}");
                    }
                }

                lock (_log)
                {
                    foreach (var line in _log)
                    {
                        text.AppendLine("(phone) " + line);
                    }

                    _log.Clear();
                }

                return Printable(text.ToString());
            });
        }

        private void Run(string verb, List<string> args)
        {
            if (Head != null && (verb == "sleep" || verb == "resume" || verb == "quit" || verb == "link"))
            {
                Head(verb, args?.FirstOrDefault());
                IsAsleep = verb == "sleep";
                HasQuit = verb == "quit";
                return;
            }

            switch (verb)
            {
                case "tap":
                    Tap(Find(args[0]));
                    break;
                case "type":
                    SetText(Find(args[0]), string.Join(" ", args.Skip(1)));
                    break;
                case "enter":
                    ((IEntryController)Find(args[0])).SendCompleted();
                    break;
                case "pick":
                    Pick(Find(args[0]), args[1]);
                    break;
                case "longpress":
                    LongPress(Find(args[0]));
                    break;
                case "back":
                    Back();
                    break;
                case "tab":
                    var tabs = (MultiPage<Page>)TopPage().Parent;
                    tabs.CurrentPage = tabs.Children.First(child => child.Title == args[0]);
                    break;
                case "menu":
                    if (_app.MainPage is FlyoutPage flyoutPage)
                    {
                        flyoutPage.IsPresented = !flyoutPage.IsPresented;
                    }

                    break;
                case "answer":
                    Answer(args.Count == 0 ? null : string.Join(" ", args));
                    break;
                case "sleep":
                    _app.SendSleep();
                    IsAsleep = true;
                    break;
                case "resume":
                    _app.SendResume();
                    IsAsleep = false;
                    break;
                case "offline":
                case "online":
                    NetworkChanged?.Invoke(verb == "online");
                    break;
                case "link":
                    _app.SendOnAppLinkRequestReceived(new Uri(args[0]));
                    break;
                case "quit":
                    _app.SendSleep();
                    HasQuit = true;
                    break;
                case "show":
                    break;
                default:
                    throw new ArgumentException("unknown command " + verb);
            }
        }

        private Page TopPage()
        {
            if (_app?.MainPage == null)
            {
                return null;
            }

            var page = _app.MainPage.Navigation.ModalStack.LastOrDefault() ?? _app.MainPage;
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigationPage when navigationPage.CurrentPage != null:
                        page = navigationPage.CurrentPage;
                        break;
                    case FlyoutPage flyoutPage:
                        page = flyoutPage.IsPresented ? flyoutPage.Flyout : flyoutPage.Detail;
                        break;
                    case MultiPage<Page> multiPage when multiPage.CurrentPage != null:
                        page = multiPage.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        /// <summary>
        /// A page that a phone has put on screen is platform enabled; only then do its alerts,
        /// prompts and action sheets reach the phone.
        /// </summary>
        private void EnablePages()
        {
            if (_app?.MainPage == null)
            {
                return;
            }

            var pages = new Stack<Page>(_app.MainPage.Navigation.ModalStack.Append(_app.MainPage).Concat(PopupNavigation.PopupStack));
            while (pages.Count > 0)
            {
                var page = pages.Pop();
                page.IsPlatformEnabled = true;
                HookFocus(page);

                foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                {
                    pages.Push(child);
                }
            }
        }

        /// <summary>
        /// The focus the app asks for moves to the element, as a phone's cursor does.
        /// </summary>
        private void HookFocus(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.FocusChangeRequested -= OnFocusChangeRequested;
                visual.FocusChangeRequested += OnFocusChangeRequested;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.Where(child => !(child is Page)))
            {
                HookFocus(child);
            }
        }

        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            ((IElementController)_focused)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            _focused = e.Focus ? (VisualElement)sender : null;
            ((IElementController)_focused)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            e.Result = true;
        }

        /// <summary>
        /// Tells a page and the pages that hold it that they are shown, and those of the page it
        /// replaced that are no longer shown that they are gone, as a phone does.
        /// </summary>
        private bool ShowPage(Page page)
        {
            if (page == _shownPage)
            {
                return false;
            }

            var shown = PagesHolding(page).ToList();
            foreach (var gone in PagesHolding(_shownPage).Except(shown))
            {
                gone.SendDisappearing();
            }

            _shownPage = page;
            foreach (var holder in Enumerable.Reverse(shown))
            {
                holder.SendAppearing();
            }

            return true;
        }

        private static IEnumerable<Page> PagesHolding(Page page)
        {
            for (Element element = page; element is Page current; element = element.Parent)
            {
                yield return current;
            }
        }

        private static string TitleOf(Page page)
        {
            var title = page.Title;
            foreach (var titleView in TitleViews(page))
            {
                title += " " + string.Join(" ", Visible(titleView, 0).Select(pair => Describe(pair.Item1)).Where(line => line != null));
            }

            if (page.Parent is MultiPage<Page> multiPage)
            {
                // The navigation bar shows the tabbed page's title, when it has one.
                title = (string.IsNullOrEmpty(multiPage.Title) ? title : multiPage.Title) + "  tabs: " + string.Join(" ", multiPage.Children.Select(child => child == page ? $"[{child.Title}]" : child.Title));
            }

            return title;
        }

        /// <summary>
        /// The navigation bar's views of the page and the pages that hold it.
        /// </summary>
        private static IEnumerable<View> TitleViews(Page page)
        {
            for (Element element = page; element is Page current; element = element.Parent)
            {
                if (NavigationPage.GetTitleView(current) is View titleView)
                {
                    yield return titleView;
                }
            }
        }

        private static IEnumerable<ToolbarItem> ToolbarItems(Page page)
        {
            for (Element element = page; element is Page current; element = element.Parent)
            {
                foreach (var item in current.ToolbarItems)
                {
                    yield return item;
                }
            }
        }

        private static IEnumerable<(Element, int)> Visible(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }

            yield return (element, depth);
            IEnumerable<Element> children = element is ListView listView
                ? listView.TemplatedItems.Cast<Cell>().Select(cell => cell is ViewCell viewCell ? (Element)viewCell.View : cell)
                : ((IElementController)element).LogicalChildren;
            if (element is SwipeView swipeView)
            {
                // The screen shows a row's swipe actions after it, so they are tapped without a swipe.
                children = children.Concat(swipeView.LeftItems.Concat(swipeView.RightItems).OfType<Element>());
            }

            var childDepth = element is Layout || element is ContentView || element is ScrollView || element is Page ? depth : depth + 1;
            foreach (var child in children.Where(child => child != null).ToList())
            {
                if (child is Page)
                {
                    continue;
                }

                foreach (var pair in Visible(child, child is ViewCell || element is ListView ? depth + 1 : childDepth))
                {
                    yield return pair;
                }
            }
        }

        private static string Describe(Element element)
        {
            var name = NameOf(element);
            var tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? "*" : string.Empty;
            string text;
            switch (element)
            {
                case Button button:
                    return $"[{button.Text}]{tappable}{name}";
                case Label label:
                    text = label.FormattedText?.ToString() ?? label.Text;
                    return string.IsNullOrEmpty(text) && name == string.Empty ? null : $"\"{text}\"{tappable}{name}";
                case Entry entry:
                    return $"<entry \"{entry.Text}\" ({entry.Placeholder})>{name}";
                case Editor editor:
                    return $"<editor \"{editor.Text}\" ({editor.Placeholder})>{name}";
                case Switch toggle:
                    return $"<switch {(toggle.IsToggled ? "on" : "off")}>{name}";
                case ProgressBar progressBar:
                    return $"<progress {progressBar.Progress:P0}>{name}";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? $"<busy>{name}" : null;
                case Image image:
                    return $"<image {DescribeSource(image.Source)}>{tappable}{name}";
                case ListView listView:
                    return $"<list {listView.TemplatedItems.Count} items>{name}";
                case WebView webView:
                    return $"<web {(webView.Source as UrlWebViewSource)?.Url}>{name}";
                case VisualElement box when (box is BoxView || box is Frame { Content: null }) && name == string.Empty && tappable == string.Empty && box.BackgroundColor != Color.Default:
                    // An unnamed box or empty frame tells something by its colour, such as an unread dot.
                    return "<dot>";
                default:
                    return name != string.Empty || tappable != string.Empty ? $"<{element.GetType().Name}>{tappable}{name}" : null;
            }
        }

        private static string DescribeSource(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return Path.GetFileName(file.File);
                case StreamImageSource stream:
                    if (!LoadedImages.TryGetValue(stream, out var size))
                    {
                        LoadedImages.Add(stream, size = "loading");
                        _ = LoadAsync(stream);
                    }

                    return size;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case null:
                    return "none";
                default:
                    return source.GetType().Name;
            }
        }

        /// <summary>
        /// A phone decodes a picture when it shows it; the screen then gives its size in pixels.
        /// </summary>
        private static async Task LoadAsync(StreamImageSource source)
        {
            string size;
            try
            {
                using (var stream = await source.Stream(CancellationToken.None))
                {
                    var info = SKBitmap.DecodeBounds(stream);
                    size = info.Width == 0 ? "unreadable" : $"{info.Width}x{info.Height}";
                }
            }
            catch (Exception e)
            {
                size = "unreadable: " + e.Message;
            }

            LoadedImages.AddOrUpdate(source, size);
        }

        private static string DescribeDialog(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    return $"!! alert \"{alert.Title}\": \"{alert.Message}\" [{alert.Accept}] [{alert.Cancel}]";
                case PromptArguments prompt:
                    return $"!! prompt \"{prompt.Title}\": \"{prompt.Message}\" [{prompt.Accept}] [{prompt.Cancel}]";
                case ActionSheetArguments sheet:
                    return $"!! choose \"{sheet.Title}\": {string.Join(" ", sheet.Buttons.Select(b => $"[{b}]"))} [{sheet.Destruction}] [{sheet.Cancel}]";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The name an element has in the page or control that holds it (its x:Name field).
        /// </summary>
        private static string NameOf(Element element)
        {
            for (var holder = element.Parent; holder != null; holder = holder.Parent)
            {
                var type = holder.GetType();
                if (type.Assembly == typeof(Element).Assembly)
                {
                    continue;
                }

                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.Name.StartsWith("_") && ReferenceEquals(field.GetValue(holder), element))
                    {
                        return " #" + field.Name;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The element shown as target; "target#N" is the Nth of them, counted from the top.
        /// </summary>
        private Element Find(string target)
        {
            // The actions a long press showed take the next tap of one of them.
            var action = _actions?.FirstOrDefault(item => item.Text == target);
            if (action != null)
            {
                _actions = null;
                return action;
            }

            var page = (Page)PopupNavigation.PopupStack.LastOrDefault() ?? TopPage();
            var elements = Visible(page, 0).Select(pair => pair.Item1).ToList();
            foreach (var titleView in TitleViews(page))
            {
                elements.AddRange(Visible(titleView, 0).Select(pair => pair.Item1));
            }

            var nth = Regex.Match(target, @"^(.+)#(\d+)$");
            var shownAs = nth.Success ? nth.Groups[1].Value : target;
            var found = new[]
                {
                    ToolbarItems(page).Where(item => ToolbarText(item) == shownAs).Cast<Element>(),
                    elements.Where(element => NameOf(element) == " #" + shownAs.TrimStart('#')),
                    elements.Where(element => TextOf(element) == shownAs),
                    elements.Where(element => TextOf(element)?.Contains(shownAs, StringComparison.OrdinalIgnoreCase) == true),
                }
                .FirstOrDefault(matches => matches.Any());
            return found?.ElementAtOrDefault(nth.Success ? int.Parse(nth.Groups[2].Value) - 1 : 0)
                ?? throw new ArgumentException("nothing shown as " + target);
        }

        /// <summary>
        /// A toolbar item shows its icon's file name (Android draws the icon), or else its text.
        /// </summary>
        private static string ToolbarText(ToolbarItem item) => (item.IconImageSource as FileImageSource)?.File ?? item.Text;

        private static string TextOf(Element element)
        {
            switch (element)
            {
                case Button button:
                    return button.Text;
                case Label label:
                    return label.FormattedText?.ToString() ?? label.Text;
                case Entry entry:
                    return entry.Placeholder;
                case Editor editor:
                    return editor.Placeholder;
                case Image image:
                    return DescribeSource(image.Source);
                case Switch _:
                    return "switch";
                default:
                    return null;
            }
        }

        private void Tap(Element element)
        {
            switch (element)
            {
                case MenuItem menuItem:
                    ((IMenuItemController)menuItem).Activate();
                    return;
                case Button button:
                    ((IButtonController)button).SendPressed();
                    ((IButtonController)button).SendReleased();
                    ((IButtonController)button).SendClicked();
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
            }

            for (var current = element; current != null; current = current.Parent)
            {
                if (current is View view)
                {
                    var recognizer = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (recognizer != null)
                    {
                        recognizer.SendTapped(view);
                        return;
                    }
                }

                if (current.Parent is ListView listView && current is Cell cell)
                {
                    listView.NotifyRowTapped(listView.TemplatedItems.IndexOf(cell), cell);
                    return;
                }

                if (current is View cellView && current.Parent is ViewCell viewCell && viewCell.Parent is ListView cellList)
                {
                    cellList.NotifyRowTapped(cellList.TemplatedItems.IndexOf(viewCell), viewCell);
                    return;
                }
            }

            throw new ArgumentException("nothing to tap there");
        }

        private static void SetText(Element element, string text)
        {
            switch (element)
            {
                case Entry entry:
                    entry.Text = text;
                    break;
                case Editor editor:
                    editor.Text = text;
                    break;
                default:
                    throw new ArgumentException("not a text field");
            }
        }

        private void Pick(Element list, string item)
        {
            var index = int.Parse(item);
            if (list is ListView listView)
            {
                var cell = listView.TemplatedItems[index];
                listView.NotifyRowTapped(index, cell);
                return;
            }

            // Other lists (the list stand-ins) lay their items out with a BindableLayout.
            var items = Visible(list, 0).Select(pair => pair.Item1).OfType<Layout<View>>().First(layout => BindableLayout.GetItemsSource(layout) != null);
            Tap(items.Children[index]);
        }

        /// <summary>
        /// A long press is reported by the platform half of an effect; an effect attached to the
        /// element or one of its parents that offers OnLongPressed gets it. On a list row with
        /// context actions, it shows them (Android's action bar) until one is tapped or back.
        /// </summary>
        private void LongPress(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                foreach (var effect in current.Effects)
                {
                    if (TryInvoke(effect, "OnLongPressed", current))
                    {
                        return;
                    }
                }

                if (current is Cell cell && cell.ContextActions.Count > 0)
                {
                    _actions = cell.ContextActions.ToList();
                    return;
                }
            }

            throw new ArgumentException("nothing to long-press there");
        }

        private static bool TryInvoke(object target, string methodName, object argument)
        {
            var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == 1
                && m.GetParameters()[0].ParameterType.IsInstanceOfType(argument));
            if (method == null)
            {
                return false;
            }

            method.Invoke(target, new[] { argument });
            return true;
        }

        private void Back()
        {
            if (_actions != null)
            {
                _actions = null;
                return;
            }

            if (_dialogs.Count > 0)
            {
                Answer(null);
                return;
            }

            // The top popup closes first, unless it keeps itself open.
            var popup = PopupNavigation.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.PopAsync();
                }

                return;
            }

            var navigation = _app.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
            {
                var modal = navigation.ModalStack.Last();
                if (!modal.SendBackButtonPressed())
                {
                    navigation.PopModalAsync();
                }

                return;
            }

            if (_app.MainPage is FlyoutPage flyoutPage && flyoutPage.IsPresented)
            {
                flyoutPage.IsPresented = false;
                return;
            }

            _app.MainPage.SendBackButtonPressed();
        }

        /// <summary>
        /// Answers the oldest open dialog: an alert with its accept text (anything else cancels), a
        /// prompt with the text typed (none cancels), an action sheet with the button chosen.
        /// </summary>
        private void Answer(string answer)
        {
            if (_dialogs.Count == 0)
            {
                throw new ArgumentException("no dialog is open");
            }

            var dialog = _dialogs[0];
            _dialogs.RemoveAt(0);
            switch (dialog)
            {
                case AlertArguments alert:
                    alert.SetResult(answer != null && answer == alert.Accept);
                    break;
                case PromptArguments prompt:
                    prompt.SetResult(answer == prompt.Cancel ? null : answer);
                    break;
                case ActionSheetArguments sheet:
                    sheet.SetResult(answer ?? sheet.Cancel);
                    break;
            }
        }

        /// <summary>
        /// Waits until the main thread is idle and the app's handlers started on it have finished,
        /// but not for those that wait on an open dialog, nor for work that a popup shows the
        /// progress of (a user acts on the popup meanwhile).
        /// </summary>
        private void Settle() => _loop.Settle(TimeSpan.FromSeconds(30), () => _dialogs.Count > 0,
            () => PopupNavigation.PopupStack.LastOrDefault() is PopupPage popup && Visible(popup, 0).Any(pair => pair.Item1 is ProgressBar));

        /// <summary>
        /// A tapped notification brings a sleeping app to the front first.
        /// </summary>
        private void TapNotification(int number)
        {
            Action tapped;
            lock (_notifications)
            {
                tapped = _notifications[number - 1].Tapped;
                _notifications.RemoveAt(number - 1);
            }

            if (IsAsleep)
            {
                _loop.Invoke(() => Run("resume", null));
                Settle();
            }

            _loop.Invoke(tapped);
        }

        /// <summary>
        /// A terminal shows icon-font characters (private use) as blanks, so the screen gives their
        /// codes in braces, as {f0aa}, and commands take that form.
        /// </summary>
        private static string Printable(string text) => Regex.Replace(text, "[\ue000-\uf8ff]", match => $"{{{(int)match.Value[0]:x4}}}");

        private static string Unprintable(string text) => Regex.Replace(text, "\\{([ef][0-9a-f]{3})\\}", match => ((char)Convert.ToInt32(match.Groups[1].Value, 16)).ToString(), RegexOptions.IgnoreCase);

        private static List<string> Split(string command)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            foreach (var c in command.Trim())
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ' ' && !quoted)
                {
                    if (current.Length > 0)
                    {
                        parts.Add(current.ToString());
                        current.Clear();
                    }
                }
                else
                {
                    current.Append(c);
                }
            }

            if (current.Length > 0)
            {
                parts.Add(current.ToString());
            }

            return parts;
        }
    }
}
