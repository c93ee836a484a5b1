// Part of the phone stand-in: hosts an Android app on the Android stand-in (stubs/Android), shows its
// screen as text and takes typed commands (tap, type, pick, long-press, menu, back, answer, wait, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Phone
{
    public class AndroidPhone
    {
        private readonly MainLoop _loop = new MainLoop();
        private readonly List<string> _log = new List<string>();

        public AndroidPhone(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            ActivityThread.Post = _loop.Enqueue;
            ActivityThread.Log = Log;
            _loop.Error += (sender, e) => Log("error: " + e.Message);
        }

        /// <summary>
        /// App-specific start code, by the app assembly's name: it runs before the app is created,
        /// with the phone and the --server address (for example set from a [ModuleInitializer]).
        /// </summary>
        public static Dictionary<string, Action<AndroidPhone, string>> Starting { get; } = new Dictionary<string, Action<AndroidPhone, string>>();

        /// <summary>
        /// Screen lines for views of other stand-ins (a chart, a calendar), from app-specific start
        /// code; a describer returns null for views it does not know.
        /// </summary>
        public static List<Func<View, string>> Describers { get; } = new List<Func<View, string>>();

        /// <summary>
        /// Further commands by verb (run on the UI thread with the command's words), from
        /// app-specific start code; Find gives the view shown as a word.
        /// </summary>
        public static Dictionary<string, Action<List<string>>> Commands { get; } = new Dictionary<string, Action<List<string>>>();

        public string DataFolder { get; }

        public bool HasQuit { get; private set; }

        public MainLoop MainLoop => _loop;

        /// <summary>
        /// Loads the app assembly by name and starts it as Android does: its [Application] class, then
        /// the activity marked MainLauncher.
        /// </summary>
        public static AndroidPhone Start(string appAssembly, string dataFolder, string server)
        {
            var phone = new AndroidPhone(dataFolder);
            var app = Assembly.Load(appAssembly);
            if (Starting.TryGetValue(appAssembly, out var starting))
            {
                starting(phone, server);
            }

            phone._loop.Invoke(() => ActivityThread.Start(app, phone.DataFolder));
            phone._loop.Settle(TimeSpan.FromSeconds(5));
            return phone;
        }

        /// <summary>
        /// The console phone: prints the screen and runs the commands typed.
        /// </summary>
        public static int Run(string appAssembly, string dataFolder, string server)
        {
            AndroidPhone phone;
            try
            {
                phone = Start(appAssembly, dataFolder, server);
            }
            catch (FileNotFoundException)
            {
                Console.Error.WriteLine($"the app {appAssembly} is not built");
                return 1;
            }

            Console.WriteLine("commands: tap X | type X TEXT | pick LIST N | longpress X [N] | menu | back | answer [TEXT] | wait TEXT [SECONDS] | show | quit  (X#2: the second shown as X)");
            Console.Write(phone.Screen());
            while (!phone.HasQuit)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                Console.Write(phone.Execute(line ?? "quit"));
            }

            return 0;
        }

        /// <summary>
        /// Lines the phone itself shows outside the app: intents for other apps, errors.
        /// </summary>
        public void Log(string line)
        {
            lock (_log)
            {
                _log.Add(line);
            }
        }

        /// <summary>
        /// Runs one typed command and returns the screen afterwards.
        /// </summary>
        public string Execute(string command)
        {
            var parts = Regex.Matches(command, "\"([^\"]*)\"|(\\S+)").Select(match => match.Groups[1].Success ? match.Groups[1].Value : match.Value).ToList();
            if (parts.Count == 0)
            {
                return Screen();
            }

            var verb = parts[0].ToLowerInvariant();
            var args = parts.Skip(1).ToList();
            try
            {
                if (verb == "wait")
                {
                    var seconds = args.Count > 1 && int.TryParse(args[1], out var s) ? s : 30;
                    if (!WaitFor(args.FirstOrDefault() ?? string.Empty, TimeSpan.FromSeconds(seconds)))
                    {
                        Log("not shown: " + args.FirstOrDefault());
                    }

                    return Screen();
                }

                _loop.Invoke(() => Run(verb, args));
            }
            catch (Exception e)
            {
                Log("error: " + e.Message);
            }

            _loop.Settle(TimeSpan.FromSeconds(3));
            return Screen();
        }

        public bool WaitFor(string text, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                if (_loop.Invoke(() => Show(new StringBuilder()).ToString()).Contains(text, StringComparison.Ordinal))
                {
                    return true;
                }

                Thread.Sleep(100);
            }

            return false;
        }

        /// <summary>
        /// The top activity's class and title and its visible views; then open dialogs and menus as
        /// !! lines, and what the phone itself did as (phone) lines.
        /// </summary>
        public string Screen() => _loop.Invoke(() =>
        {
            var text = Show(new StringBuilder());
            lock (_log)
            {
                _log.ForEach(line => text.AppendLine("(phone) " + line));
                _log.Clear();
            }

            return text.ToString();
        });

        private static StringBuilder Show(StringBuilder text)
        {
            var activity = ActivityThread.TopActivity;
            text.AppendLine(activity == null ? "== (no activity)" : $"== {activity.GetType().Name}: {activity.Title}");
            if (activity != null)
            {
                ShowViews(text, activity.Window.Content);
            }

            foreach (var dialog in ActivityThread.Dialogs)
            {
                switch (dialog)
                {
                    case ProgressDialog progress:
                        text.AppendLine($"!! progress \"{progress.Message}\"");
                        break;
                    case AlertDialog alert:
                        text.AppendLine($"!! alert \"{alert.Title}\": \"{alert.Message}\"" + string.Concat(alert.Buttons.Select(button => $" [{button.Text}]")));
                        break;
                    default:
                        text.AppendLine($"!! dialog \"{dialog.Title}\"");
                        ShowViews(text, dialog.Window.Content);
                        break;
                }
            }

            if (ActivityThread.OpenMenu is Menu menu)
            {
                text.AppendLine("!! menu:" + string.Concat(menu.Items.Select(item => $" [{item.Title}]")));
            }

            return text;
        }

        private static void ShowViews(StringBuilder text, View root)
        {
            foreach (var (view, depth) in Visible(root, 1))
            {
                if (Describe(view) is string line)
                {
                    text.Append(' ', depth * 2).AppendLine(line);
                }
            }
        }

        /// <summary>
        /// The views shown: visible ones, only the displayed child of a flipper, a drawer only while
        /// open, only the top fragment of a container, only an open panel of a frame; a list's rows
        /// and what a tappable group holds are indented under it.
        /// </summary>
        private static IEnumerable<(View View, int Depth)> Visible(View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                yield break;
            }

            yield return (view, depth);
            if (view is ViewGroup group)
            {
                var children = group.Children.Where((child, index) => group is ViewFlipper flipper ? index == flipper.DisplayedChild
                    : group is DrawerLayout drawers ? index == 0 || drawers.IsDrawerOpen(child) : true).ToList();
                // Of the fragments' views in one container, the last added covers the others; a panel
                // shown over a frame's other views (a ScrollView after them, such as an overlay menu)
                // covers them.
                var fragments = ActivityThread.TopActivity?.ShownFragments.Select(fragment => fragment.View).ToList() ?? new List<View>();
                var top = children.LastOrDefault(fragments.Contains);
                children.RemoveAll(child => fragments.Contains(child) && child != top);
                var panel = group is FrameLayout ? children.Skip(1).LastOrDefault(child => child is ScrollView && child.Visibility == ViewStates.Visible) : null;
                children.RemoveRange(0, panel == null ? 0 : children.IndexOf(panel));
                var childDepth = group is AdapterView || Tappable(group) ? depth + 1 : depth;
                foreach (var pair in children.SelectMany(child => Visible(child, childDepth)))
                {
                    yield return pair;
                }
            }
        }

        private static bool Tappable(View view) => view.HasOnClickListeners || view is CompoundButton || view is AdapterView list && list.HasItemClick;

        private static string NameOf(View view) => view.Id == 0 ? null : ResourceTable.NameOf(view.Id);

        private static string Describe(View view)
        {
            var name = NameOf(view) is string id ? " #" + id : string.Empty;
            var tap = Tappable(view) ? "*" : string.Empty;
            if (Describers.Select(describe => describe(view)).FirstOrDefault(line => line != null) is string described)
            {
                return described + tap + name;
            }

            switch (view)
            {
                case EditText edit:
                    return $"<edit \"{edit.Text}\" ({edit.Hint})>{name}";
                case ToggleButton toggle:
                    return $"<toggle {(toggle.Checked ? "on" : "off")} \"{(toggle.Checked ? toggle.TextOn : toggle.TextOff)}\">{tap}{name}";
                case CompoundButton check:
                    return $"<check {(check.Checked ? "on" : "off")} \"{check.Text}\">{tap}{name}";
                case Button button:
                    return $"[{button.Text}]{tap}{name}";
                case TextView label:
                    return label.Text.Length == 0 && name.Length == 0 && tap.Length == 0 ? null : $"\"{label.Text}\"{tap}{name}";
                case ImageView image:
                    return image.Drawable == null && tap.Length == 0 ? null : $"<image {DescribeDrawable(image.Drawable)}>{tap}{name}";
                case ProgressBar progress:
                    return $"<progress {progress.Progress}/{progress.Max}>{name}";
                case AbsListView list:
                    return $"<list {(list as ListView)?.Adapter?.Count ?? 0} rows>{tap}{name}";
                case WebView web:
                    return $"<web {web.Url}>{name}";
                case DatePicker:
                case TimePicker:
                    return $"<{(view is DatePicker ? "date" : "time")} {TextOf(view)}>{name}";
                case SearchView search:
                    return $"<search \"{search.Query}\">{name}";
                case DrawerLayout drawer:
                    return drawer.Children.Skip(1).Any(drawer.IsDrawerOpen) ? "<drawer open>" : null;
                default:
                    // A view of another stand-in (a chart, a calendar) shows what its ToString says.
                    if (view.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object))
                    {
                        return $"<{view}>{tap}{name}";
                    }

                    return tap.Length > 0 ? $"<{view.GetType().Name}>{tap}{name}" : null;
            }
        }

        private static string DescribeDrawable(Drawable drawable) => drawable switch
        {
            null => "none",
            ResourceDrawable resource => resource.Name,
            BitmapDrawable bitmap => $"{bitmap.Bitmap.Width}x{bitmap.Bitmap.Height}",
            ColorDrawable color => color.Color.ToString(),
            _ => drawable.GetType().Name,
        };

        private static string TextOf(View view) => view switch
        {
            EditText edit => edit.Hint,
            ToggleButton toggle => toggle.Checked ? toggle.TextOn : toggle.TextOff,
            TextView label => label.Text,
            ImageView image => DescribeDrawable(image.Drawable),
            DatePicker date => $"{date.Year:0000}-{date.Month + 1:00}-{date.DayOfMonth:00}",
            TimePicker time => $"{time.CurrentHour.IntValue():00}:{time.CurrentMinute.IntValue():00}",
            _ => null,
        };

        /// <summary>
        /// The views a command reaches: the front dialog's, or the top activity's when no dialog is open.
        /// </summary>
        internal static List<View> Shown()
        {
            var dialog = ActivityThread.Dialogs.LastOrDefault();
            var root = dialog != null ? (dialog is AlertDialog ? null : dialog.Window.Content) : ActivityThread.TopActivity?.Window.Content;
            return root == null ? new List<View>() : Visible(root, 0).Select(pair => pair.View).ToList();
        }

        /// <summary>
        /// The view shown as target (an id or a text); "target#N" is the Nth of them, counted from the top.
        /// </summary>
        public static View Find(string target)
        {
            var views = Shown();
            var nth = Regex.Match(target, @"^(.+)#(\d+)$");
            var shownAs = nth.Success ? nth.Groups[1].Value : target;
            var found = new[]
                {
                    views.Where(view => NameOf(view) == shownAs.TrimStart('#')),
                    views.Where(view => TextOf(view) == shownAs),
                    views.Where(view => TextOf(view)?.Contains(shownAs, StringComparison.OrdinalIgnoreCase) == true),
                }
                .FirstOrDefault(matches => matches.Any());
            return found?.ElementAtOrDefault(nth.Success ? int.Parse(nth.Groups[2].Value, CultureInfo.InvariantCulture) - 1 : 0)
                ?? throw new ArgumentException("nothing shown as " + target);
        }

        private void Run(string verb, List<string> args)
        {
            switch (verb)
            {
                case "tap":
                    Tap(string.Join(" ", args));
                    break;
                case "type":
                    TypeInto(Find(args[0]), string.Join(" ", args.Skip(1)));
                    break;
                case "pick":
                    Pick(Find(args[0]), int.Parse(args[1], CultureInfo.InvariantCulture), false);
                    break;
                case "longpress":
                    LongPress(Find(args[0]), args.Count > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : (int?)null);
                    break;
                case "menu":
                    ActivityThread.TopActivity?.OpenOptionsMenu();
                    break;
                case "back":
                    ActivityThread.Back();
                    break;
                case "answer":
                    Answer(args.Count == 0 ? null : string.Join(" ", args));
                    break;
                case "quit":
                    HasQuit = true;
                    break;
                case "show":
                    break;
                default:
                    (Commands.TryGetValue(verb, out var command) ? command : throw new ArgumentException("unknown command " + verb))(args);
                    break;
            }
        }

        /// <summary>
        /// A tap on an open menu's item, or on the view shown as X: the first of it and the views
        /// holding it that takes a tap gets it; a list row is picked.
        /// </summary>
        private static void Tap(string target)
        {
            if (ActivityThread.OpenMenu is Menu menu && menu.Items.FirstOrDefault(item => item.Title == target) is MenuItem item)
            {
                ActivityThread.SelectMenuItem(item);
                return;
            }

            for (var view = Find(target); view != null; view = view.Parent)
            {
                if (view.HasOnClickListeners || view is CompoundButton)
                {
                    view.PerformClick();
                    return;
                }

                if (view.Parent is AdapterView list)
                {
                    var position = list.GetPositionForView(view);
                    list.PerformItemClick(view, position, list.GetItemIdAtPosition(position));
                    return;
                }
            }

            throw new ArgumentException("nothing to tap there");
        }

        /// <summary>
        /// Types into the text field shown as X, or the first one after the label X, a key at a time
        /// (the key listener sees each key before the text takes it); sets a date or time picker.
        /// </summary>
        private static void TypeInto(View target, string text)
        {
            var field = target is EditText || target is DatePicker || target is TimePicker || target is SearchView
                ? target
                : Shown().SkipWhile(view => view != target).FirstOrDefault(view => view is EditText);
            switch (field)
            {
                case EditText edit:
                    if (edit.KeyListener == null)
                    {
                        throw new ArgumentException("the field takes no typing");
                    }

                    edit.Text = string.Empty;
                    foreach (var c in text)
                    {
                        var code = char.IsAsciiLetter(c) ? Keycode.A + (char.ToLowerInvariant(c) - 'a') : char.IsAsciiDigit(c) ? Keycode.Num0 + (c - '0') : c == ' ' ? Keycode.Space : Keycode.Unknown;
                        if (!edit.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, code)))
                        {
                            edit.Text += c;
                        }

                        edit.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, code));
                    }

                    break;
                case DatePicker date:
                    var day = DateTime.Parse(text, CultureInfo.InvariantCulture);
                    date.UpdateDate(day.Year, day.Month - 1, day.Day);
                    break;
                case TimePicker time:
                    var clock = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                    time.CurrentHour = new Java.Lang.Integer(clock.Hours);
                    time.CurrentMinute = new Java.Lang.Integer(clock.Minutes);
                    break;
                case SearchView search:
                    search.SetQuery(text, false);
                    break;
                default:
                    throw new ArgumentException("not a text field");
            }
        }

        /// <summary>
        /// Picks (or long-presses) row N of the list shown as X, scrolling it into view first.
        /// </summary>
        private static void Pick(View target, int position, bool longPress)
        {
            var list = target as AbsListView ?? throw new ArgumentException("not a list");
            if (position < list.FirstVisiblePosition || position >= list.FirstVisiblePosition + list.ChildCount)
            {
                list.SetSelection(position);
                list.Layout();
            }

            var row = list.GetChildAt(position - list.FirstVisiblePosition) ?? throw new ArgumentException($"the list has no row {position}");
            if (longPress)
            {
                list.ShowContextMenuForChild(row);
            }
            else
            {
                list.PerformItemClick(row, position, list.GetItemIdAtPosition(position));
            }
        }

        private static void LongPress(View target, int? position)
        {
            if (position != null)
            {
                Pick(target, position.Value, true);
                return;
            }

            for (var view = target; view.Parent != null; view = view.Parent)
            {
                if (view.Parent is AbsListView list)
                {
                    list.ShowContextMenuForChild(view);
                    return;
                }
            }

            target.PerformLongClick();
        }

        /// <summary>
        /// Answers the open menu with the item chosen, or the front dialog with the button tapped; no
        /// text cancels (Back).
        /// </summary>
        private static void Answer(string answer)
        {
            if (ActivityThread.OpenMenu == null && ActivityThread.Dialogs.Count == 0)
            {
                throw new ArgumentException("no dialog is open");
            }

            if (answer == null)
            {
                ActivityThread.Back();
            }
            else if (ActivityThread.OpenMenu is Menu menu)
            {
                ActivityThread.SelectMenuItem(menu.Items.FirstOrDefault(item => item.Title == answer) ?? throw new ArgumentException("the menu has no " + answer));
            }
            else
            {
                (ActivityThread.Dialogs.LastOrDefault() as AlertDialog ?? throw new ArgumentException("no alert is open")).Press(answer);
            }
        }
    }
}
