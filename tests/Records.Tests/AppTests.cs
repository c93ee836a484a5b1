/*
 * Runs UI tests of the records app. Each test starts a phone against the fixture's server URL,
 * drives it with text commands and checks the screen text, where ids follow # and alerts start
 * with !!. The tests cover adding, editing, cancelling, resetting and deleting applications,
 * keeping them across a restart, login with wrong and right passwords, auto-login, drawer
 * navigation and back handling. A restart is a new RecordsPhone over the previous DataFolder. The
 * last test reaches the activity mapper by reflection and checks which fragment or activity class
 * each controller resolves to.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MobileClient.Core.Controllers;
using Xunit;

namespace Records.Tests
{
    /// <summary>
    /// Jobs R1-R5 through the records app's own activities and fragments on the Android stand-in.
    /// </summary>
    [Collection("Phone")]
    public class AppTests : IClassFixture<RecordsServerFixture>
    {
        /// <summary>
        /// Only the server is shared through IClassFixture, and every test builds its own phone.
        /// </summary>
        private readonly RecordsServerFixture _server;

        public AppTests(RecordsServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void StartShowsTheEmptyApplicationList()
        {
            // A fresh phone has no applications, so the list reports zero rows.
            var screen = new RecordsPhone(_server.Url).WaitFor("#lvAppMenu");

            Assert.StartsWith("== MainActivity: Applications", screen);
            Assert.Contains("<list 0 rows>* #lvAppMenu", screen);
        }

        [Fact]
        public void AnAddedApplicationIsEditedCancelledAndKeptAcrossARestart()
        {
            var phone = new RecordsPhone(_server.Url).Add("demo", "demo");
            // After Add, the login title shows the new application.
            Assert.Contains("\"EXAMPLE-1\" #logintitle", phone.Do("show"));

            phone.Do("longpress #lvAppMenu 0");
            phone.Do("tap Edit");
            // The key field cannot be edited, so typing into it is refused with an error.
            Assert.Contains("(phone) error: the field takes no typing", phone.Do("type #key OTHER"));
            phone.Do("type #username sales");
            // Cancel must discard the typed username, which is why the dialog reopens with the old
            // value.
            phone.Do("tap Cancel");
            phone.Do("longpress #lvAppMenu 0");
            Assert.Contains("<edit \"demo\" ()> #username", phone.Do("tap Edit"));
            phone.Do("type #username sales");
            phone.Do("type #password sales");
            phone.Do("tap Confirm");

            // Building over the same DataFolder restarts the app with its saved applications.
            var restarted = new RecordsPhone(_server.Url, phone.DataFolder);
            restarted.WaitFor("\"EXAMPLE-1\" #logintitle");
            restarted.Do("longpress #lvAppMenu 0");
            var edit = restarted.Do("tap Edit");
            Assert.Contains("<edit \"sales\" ()> #username", edit);
            Assert.Contains("<edit \"sales\" ()> #password", edit);
        }

        [Fact]
        public void TheContextMenuResetsAndDeletesAnApplication()
        {
            var phone = new RecordsPhone(_server.Url).Add("demo", "demo");
            phone.LogIn("demo");
            phone.OpenDrawer();
            // Drawer entry 11 leads back to the Applications list, as in the other tests.
            phone.Do("pick #drawer 11");
            phone.WaitFor("\"Example Records\" #logintitle");
            // The app keeps exactly one folder under files. Overwriting its configuration.json
            // with an empty object lets the test see whether the reset rewrites it.
            var folder = Directory.GetDirectories(Path.Combine(phone.DataFolder, "files")).Single();
            File.WriteAllText(Path.Combine(folder, "configuration.json"), "{}");

            Assert.Contains("[Reset configuration] [Recreate indices]", phone.Do("longpress #lvAppMenu 0"));
            phone.Do("tap Reset configuration");
            phone.WaitFor("\"Example Records\" #logintitle");
            // The reset must rewrite the configuration, which brings back the accounts key.
            Assert.Contains("\"accounts\"", File.ReadAllText(Path.Combine(folder, "configuration.json")));
            foreach (var item in new[] { "Reset application", "Recreate indices" })
            {
                phone.Do("longpress #lvAppMenu 0");
                // Neither menu item may raise an alert.
                Assert.DoesNotContain("!!", phone.Do("tap " + item));
            }

            phone.Do("longpress #lvAppMenu 0");
            Assert.Contains("<list 0 rows>", phone.Do("tap Delete"));
            // Delete must remove both the list row and the application's folder.
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void AWrongPasswordIsRefusedTheRightOneStartsAndAutoLoginSkipsTheLogin()
        {
            var phone = new RecordsPhone(_server.Url).Add("demo", "demo");
            phone.Do("pick #lvAppMenu 0");
            phone.Do("type #password wrong");
            // The refusal arrives as an alert with an empty title and the server's wording.
            Assert.Contains("!! alert \"\": \"The user name or the password is wrong.\"", phone.Do("tap Login"));
            phone.Do("back");
            // Auto-login is ticked before the right password, so the next start goes straight to
            // the dashboard.
            phone.Do("tap #autologin");
            phone.Do("type #password demo");
            phone.Do("tap Login");
            Assert.Contains("\"Accounts\"", phone.WaitFor("== MainActivity: Dashboard"));

            phone.OpenDrawer();
            phone.Do("pick #drawer 11");
            phone.WaitFor("== MainActivity: Applications");
            phone.Do("pick #lvAppMenu 0");
            phone.WaitFor("== MainActivity: Dashboard");
            // Starting the application again must skip the login activity entirely.
            Assert.DoesNotContain("LoginActivity", phone.Do("show"));
        }

        [Fact]
        public void TheDrawerShowsSubViewsAndBackClosesOverlayDrawerAndScreen()
        {
            var phone = new RecordsPhone(_server.Url).Add("demo", "demo");
            phone.LogIn("demo");
            var drawer = phone.OpenDrawer();
            Assert.Contains("<drawer open>", drawer);
            Assert.Contains("\"Accounts\" #captionRow1", drawer);
            phone.Do("pick #drawer 1");
            Assert.Contains("\"Contoso Ltd\" #listitemrow1", phone.WaitFor("== MainActivity: Accounts"));

            // The overflow button opens an overlay, and back closes only that overlay.
            Assert.Contains("\"Active\" #textView", phone.Do("tap #overflow_button"));
            Assert.DoesNotContain("\"Active\" #textView", phone.Do("back"));
            phone.OpenDrawer();
            // With the drawer open, back closes the drawer and stays on Accounts. A further back
            // returns to Dashboard.
            var closed = phone.Do("back");
            Assert.DoesNotContain("<drawer open>", closed);
            Assert.StartsWith("== MainActivity: Accounts", closed);
            Assert.StartsWith("== MainActivity: Dashboard", phone.Do("back"));

            phone.OpenDrawer();
            phone.Do("pick #drawer 11");
            phone.WaitFor("== MainActivity: Applications");
        }

        // Each controller the core shows reaches its fragment or activity.
        [Fact]
        public void EachControllerMapsToItsScreen()
        {
            // The mapper type is looked up by name in the assembly that holds the Android Resource
            // type.
            var mapper = typeof(MobileClient.Android.Resource).Assembly.GetType("MobileClient.Android.Managers.ActivityMapper");
            Type Screen(Type controller)
            {
                // GetUninitializedObject creates the controller without running any constructor.
                var instance = RuntimeHelpers.GetUninitializedObject(controller);
                // TryGetFragment is tried first and the type of its result is used. When it
                // returns null, the type returned by TryGetActivityType is used instead. Both
                // calls pass a null target, so they are static.
                return mapper.GetMethod("TryGetFragment").Invoke(null, new[] { instance })?.GetType()
                    ?? (Type)mapper.GetMethod("TryGetActivityType").Invoke(null, new[] { instance });
            }

            var table = new (Type Controller, string Screen)[]
            {
                (typeof(ApplicationListController), "ApplicationListFragment"), (typeof(ApplicationEditController), "ApplicationEditDialog"),
                (typeof(TaskController), "TaskFragment"), (typeof(EditFieldController), "EditFieldDialog"),
                (typeof(LookupController), "LookupDialog"), (typeof(DocumentListController), "DocumentListFragment"),
                (typeof(DocumentPreviewController), "DocumentPreviewFragment"), (typeof(ShortcutController), "ShortcutFragment"),
                (typeof(DashboardController), "DashboardFragment"), (typeof(TileController), "TileFragment"),
                (typeof(CalendarController), "CalendarFragment"), (typeof(ListController), "ListFragment"),
                (typeof(DetailController), "DetailFragment"), (typeof(ChartController), "ChartFragment"),
                (typeof(SchedulerController), "SchedulerFragment2"), (typeof(SynchronizationController), "SyncFragment"),
                (typeof(WebController), "WebFragment"), (typeof(SuperSearchController), "SuperSearchActivity"),
                (typeof(SettingsController), "SettingsActivity2"),
            };
            Assert.All(table, row => Assert.Equal(row.Screen, Screen(row.Controller)?.Name));
            // MainController maps to neither a fragment nor an activity, so Screen returns null
            // for it.
            Assert.Null(Screen(typeof(MainController)));
        }
    }
}
