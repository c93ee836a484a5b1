/*
 * Runs jobs R13-R18 on a scripted phone against the records server. Each test logs in as "demo",
 * opens a screen from the drawer, and drives it with text commands. It asserts on the screen text
 * those commands return. Some tests change server data or stop the server through
 * RecordsServerFixture. The class is in the "Phone" collection, so it never runs alongside the
 * other phone tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Records.Tests
{
    /// <summary>
    /// Jobs R13-R18 (synchronization, settings, web view, super search, errors, phone actions)
    /// through the records app's screens on the Android stand-in.
    /// </summary>
    [Collection("Phone")]
    public class JobsR13To18Tests : IClassFixture<RecordsServerFixture>
    {
        private readonly RecordsServerFixture _server;

        public JobsR13To18Tests(RecordsServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Every call builds a new phone with a "demo" application, so tests start from a fresh
        /// login.
        /// </summary>
        private RecordsPhone Open(int view, string screen)
        {
            var phone = new RecordsPhone(_server.Url).Add("demo", "demo");
            phone.LogIn("demo");
            return Open(phone, view, screen);
        }

        /// <summary>
        /// Opens the drawer, picks the entry at position view, and blocks until screen appears in
        /// the display text.
        /// </summary>
        private static RecordsPhone Open(RecordsPhone phone, int view, string screen)
        {
            phone.OpenDrawer();
            phone.Do("pick #drawer " + view);
            phone.WaitFor(screen);
            return phone;
        }

        /// <summary>
        /// Opens the row and switches to edit mode. It changes Name in its dialog, confirms the
        /// dialog, then confirms the record from the overflow menu. Finally it goes back to the
        /// list.
        /// </summary>
        private static void Rename(RecordsPhone phone, int row, string name)
        {
            phone.Do("pick #listView " + row);
            phone.Do("tap #overflow_button");
            phone.Do("tap Edit");
            phone.Do("tap Name");
            phone.Do("type Name " + name);
            phone.Do("tap Confirm");
            phone.Do("tap #overflow_button");
            phone.Do("tap Confirm");
            phone.Do("back");
        }

        [Fact]
        public void SynchronizeUploadsLocalChangesAndDownloadsTheServers()
        {
            var phone = Open(1, "\"Contoso Ltd\" #listitemrow1");
            Rename(phone, 2, "Northwind Group");
            Rename(phone, 5, "Fabrikam Group");
            phone.Do("pick #listView 3");
            phone.Do("tap #overflow_button");
            phone.Do("tap Delete");
            // Changes acc-6 on the server only, so after synchronising the phone's list must show
            // Portland.
            var importers = (JObject)_server.Store.GetRows("accounts").Single(r => (string)r["id"] == "acc-6");
            importers["city"] = "Portland";
            _server.Store.Apply("accounts", new JArray(importers), null);

            // Drawer entry 8 is the synchronization screen. The progress bar must reach 100/100
            // with "Done" shown.
            Open(phone, 8, "#button1").Do("tap Synchronize");
            Assert.Contains("<progress 100/100> #progressBar", phone.WaitFor("\"Done\" #progressText"));
            var names = _server.Store.GetRows("accounts").Select(r => (string)r["name"]).ToList();
            Assert.Contains("Northwind Group", names);
            Assert.Contains("Fabrikam Group", names);
            // The row deleted on the phone earlier must be gone from the server's rows after the
            // upload.
            Assert.DoesNotContain("Tailspin Toys", names);
            var list = Open(phone, 1, "\"Portland\" #listitemrow2");
            Assert.Contains("\"Fabrikam Group\" #listitemrow1", list.Do("show"));
        }

        [Fact]
        public void TheOverviewSettingIsKeptAcrossARestartAndEachButtonRuns()
        {
            var phone = Open(9, "== SettingsActivity2: Settings");
            Assert.Contains("<check on \"Show application overview\">", phone.Do("tap Show application overview"));
            phone.Do("tap Synchronize");
            phone.WaitFor("== FragmentControllerActivity: Synchronization");
            phone.Do("back");
            Assert.StartsWith("== MainActivity: Applications", phone.Do("tap Logout"));

            // The shared_prefs folder is removed before the restart. The overview setting found
            // checked afterwards was therefore kept elsewhere in the data folder.
            Directory.Delete(Path.Combine(phone.DataFolder, "shared_prefs"), true);
            // A new phone on the same data folder stands for the restarted app; it must first show
            // the login screen.
            var restarted = new RecordsPhone(_server.Url, phone.DataFolder);
            restarted.WaitFor("#logintitle");
            restarted.LogIn("demo");
            Assert.Contains("<check on \"Show application overview\">", Open(restarted, 9, "== SettingsActivity2").Do("show"));
        }

        [Fact]
        public void TheWebViewLoadsTheConfiguredAddress()
        {
            Open(7, "<web https://www.example.com/> #webView");
        }

        [Fact]
        public void SuperSearchShowsGroupsOfMatchingRowsAndOpensOne()
        {
            var phone = Open(10, "== SuperSearchActivity");
            // Typing "Co" leaves the result list empty.
            Assert.Contains("<list 0 rows>", phone.Do("type #search_input Co"));
            phone.Do("type #search_input wor");
            // "wor" matches both "Wide World Importers" and "Adventure Works", each under the
            // "Accounts" group header.
            var found = phone.WaitFor("\"Accounts\" #sectionheader");
            Assert.Contains("\"Wide World Importers\" #listitemrow1", found);
            Assert.Contains("\"Adventure Works\" #listitemrow1", found);
            phone.Do("type #search_input xyz");
            phone.WaitFor("<list 0 rows>");

            phone.Do("type #search_input Contoso");
            phone.WaitFor("\"Contoso Ltd\" #listitemrow1");
            phone.Do("pick #search_results 1");
            Assert.Contains("\"Contoso Ltd\" #headerTextView1", phone.WaitFor("== FragmentControllerActivity: Account"));
        }

        [Fact]
        public async Task AFailedSynchronizationShowsItsErrorAndReportSendsABugReport()
        {
            var phone = Open(8, "#button1");
            var url = _server.Url;
            // The server is stopped before the tap so the synchronization fails and shows an alert
            // with OK and Report.
            await _server.StopAsync();
            phone.Do("tap Synchronize");
            Assert.Contains("[OK] [Report]", phone.WaitFor("!! alert \"Error\""));

            // The server is restarted on the same URL before Report is chosen, so the bug report
            // can be delivered.
            await _server.StartAsync(url);
            phone.Do("answer Report");
            // Polls for up to 100 × 100 ms, about ten seconds, until the store holds a bug report.
            for (var i = 0; i < 100 && _server.Store.BugReports.Count == 0; i++)
                await Task.Delay(100);
            Assert.Equal("demo", (string)Assert.Single(_server.Store.BugReports)["user"]);
        }

        [Fact]
        public void FieldActionsHandIntentsToThePhoneAndAnEventGoesToItsCalendar()
        {
            var phone = Open(1, "\"Contoso Ltd\" #listitemrow1");
            phone.Do("pick #listView 1");
            phone.WaitFor("\"Contoso Ltd\" #headerTextView1");
            // Each field action is checked by the intent the phone receives. The phone number and
            // address are URL-encoded, so spaces become %20.
            Assert.Contains("(phone) intent android.intent.action.DIAL tel:+1%20617%20555%200102", phone.Do("tap Phone"));
            Assert.Contains("(phone) chooser: intent android.intent.action.SENDTO mailto:office@contoso.example", phone.Do("tap E-mail"));
            Assert.Contains("(phone) chooser: intent android.intent.action.VIEW https://contoso.example", phone.Do("tap Website"));
            Assert.Contains("(phone) chooser: intent android.intent.action.VIEW geo:0,0?q=4%20Harbor%20Road,%20Boston", phone.Do("tap Address"));
            Assert.Contains("(phone) chooser: intent android.intent.action.VIEW geo:0,0?q=4%20Harbor%20Road,%20Boston", phone.Do("tap Directions"));

            Open(phone, 3, "\"Contract review\" #title_textview").Do("pick #listView 0");
            phone.WaitFor("\"Add to calendar\" #fielddetail_caption");
            // The phone has one calendar, the device's own (no exchange account).
            File.WriteAllText(Path.Combine(phone.DataFolder, "calendar.json"),
                "{\"calendars\":[{\"_id\":\"3\",\"calendar_displayName\":\"Phone\",\"account_name\":\"Phone\",\"account_type\":\"LOCAL\"}]}");
            Assert.Contains("(phone) calendar: events/1 inserted \"Contract review\"", phone.Do("tap Add to calendar"));
            var events = JObject.Parse(File.ReadAllText(Path.Combine(phone.DataFolder, "calendar.json")))["events"];
            // The event start is expected as Unix milliseconds of 14 December 2026, 09:00 local
            // time, stored as a string.
            Assert.Equal(((DateTimeOffset)new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Local)).ToUnixTimeMilliseconds().ToString(), (string)Assert.Single(events)["dtstart"]);
            // The event must go to calendar "3", the only calendar written to calendar.json above.
            Assert.Equal("3", (string)events[0]["calendar_id"]);
        }
    }
}
