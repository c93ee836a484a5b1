/*
 * Drives the example application's views end to end against the shared fixture. Each test starts
 * the demo application through the application list and edit screen, waits until a main controller
 * is shown, then creates a view controller by name and checks what it queries, lays out or opens.
 * The constructor starts the manager with a recording handler that captures every controller and
 * document shown, and tests assert on what it recorded. Dispose logs out only if a session is
 * still open, so each test begins without a logged-in session.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Layout;
using MobileClient.Core.Documents;
using MobileClient.Core.Fields;
using MobileClient.Core.ViewModels;
using Xunit;

namespace Records.Tests
{
    /// <summary>
    /// The calendar, scheduler, dashboard, chart, document, search and settings views of the
    /// example application, started as a user starts it.
    /// </summary>
    [Collection("Core")]
    public class ViewsTests : IDisposable
    {
        private readonly CoreFixture _fixture;
        /// <summary>
        /// A fresh handler per test instance, so Shown&lt;T&gt; and Document reflect only what this
        /// test caused.
        /// </summary>
        private readonly DocumentHandler _handler = new DocumentHandler();

        public ViewsTests(CoreFixture fixture)
        {
            _fixture = fixture;
            // Must run before StartAsync, which reads the application list from the started
            // manager.
            ApplicationManager.Start(_handler);
        }

        public void Dispose()
        {
            // The settings test logs out through its own button and leaves MainController null, so
            // a second Logout is skipped.
            if (ApplicationManager.Current.MainController != null)
                ApplicationManager.Logout();
        }

        /// <summary>
        /// Adds an application entry, fills in the fixture key and demo credentials, saves it,
        /// starts the newest entry and polls until the handler has shown a MainController.
        /// </summary>
        private async Task<ApplicationManager> StartAsync()
        {
            var list = ApplicationManager.ApplicationList;
            list.AddApplicationCommand.Execute();
            // The add command shows an edit controller through the handler rather than returning
            // it, so it is fetched from the recording.
            var edit = _handler.Shown<ApplicationEditController>();
            edit.AppKey = CoreFixture.ProductKey;
            edit.AppUsername = "demo";
            edit.AppPassword = "demo";
            edit.SaveCommand.Execute();
            // Saving appends the entry, so the last application in the list is the one just
            // configured.
            list.StartApplicationCommand.Execute(list.Applications.Last());
            await CoreFixture.Until(() => _handler.Shown<MainController>());
            return ApplicationManager.Current;
        }

        [Fact]
        public async Task TheSchedulerSpansDaysWeeksAndMonthsAndQueriesTheirRows()
        {
            var newYearsEve = new DateTime(2026, 12, 31, 15, 0, 0);
            // End dates are exclusive. Thursday 31 Dec 2026 at 15:00 gives midnight to next
            // midnight, the week Monday 28 Dec to Monday 4 Jan, and the month 1 Dec to 1 Jan, each
            // crossing the year.
            Assert.Equal((new DateTime(2026, 12, 31), new DateTime(2027, 1, 1)), Span(newYearsEve, SchedulerViewType.Day));
            Assert.Equal((new DateTime(2026, 12, 28), new DateTime(2027, 1, 4)), Span(newYearsEve, SchedulerViewType.Week));
            Assert.Equal((new DateTime(2026, 12, 1), new DateTime(2027, 1, 1)), Span(newYearsEve, SchedulerViewType.Month));

            var app = await StartAsync();
            var scheduler = (SchedulerController)app.CreateController("scheduler");
            // Wednesday 16 Dec gives the week 14 Dec to 21 Dec, which holds three appointments in
            // the order asserted.
            var week = SchedulerController.GetDateSpan(new DateTime(2026, 12, 16), SchedulerViewType.Week);
            Assert.Equal(new[] { "Contract review", "Product demo", "Partner call" },
                scheduler.GetDatesWithTimeSliceSql(week.StartDate, week.EndDate).Select(e => e.Title));
            // An appointment that started before the span and lasts into it belongs to it.
            var fair = scheduler.GetDatesWithTimeSliceSql(new DateTime(2027, 1, 12, 12, 0, 0), new DateTime(2027, 1, 12, 13, 0, 0)).Single();
            // The window is noon to 13:00 on 12 Jan, and the matched appointment ends at 17:00, so
            // overlap rather than start time decides membership.
            Assert.Equal(new DateTime(2027, 1, 12, 17, 0, 0), fair.End);
            // Selecting an appointment opens a detail view on the very same row object.
            scheduler.RowSelectedCommand.Execute(fair.row);
            Assert.Same(fair.row, _handler.Shown<DetailController>().Row);

            var nextWeek = SchedulerController.GetDateSpan(new DateTime(2026, 12, 21), SchedulerViewType.Week);
            Assert.Single(scheduler.GetDatesWithTimeSliceSql(nextWeek.StartDate, nextWeek.EndDate));
            // The week of 21 Dec holds one appointment, and the account filter removes it, so
            // filters apply to the span query.
            scheduler.Filter = scheduler.Filters.Single(f => f.Caption == "With an account");
            Assert.Empty(scheduler.GetDatesWithTimeSliceSql(nextWeek.StartDate, nextWeek.EndDate));

            var calendar = (CalendarController)app.CreateController("calendar");
            var first = (CalendarItemViewModel)((ListItemSource)calendar.ItemsMvvm).First();
            Assert.Equal(("Contract review", "12 Pike Street, Seattle"), (first.Title, first.Subtitle));
            // The calendar item's date text equals what the calendar's date field displays for
            // that row.
            Assert.Equal(calendar.GetDateField().GetDisplayText(first.row), first.Date);
        }

        /// <summary>
        /// Returns both ends as one tuple so a single assertion compares start and end together.
        /// </summary>
        private static (DateTime, DateTime) Span(DateTime date, SchedulerViewType type)
        {
            var range = SchedulerController.GetDateSpan(date, type);
            return (range.StartDate, range.EndDate);
        }

        [Fact]
        public async Task TheDashboardShowsTilesAndAChartSummingEachLabel()
        {
            var app = await StartAsync();
            var dashboard = (DashboardController)app.CreateController("dashboard");
            var parts = dashboard.GetDashboardViewFields().ToList();
            var controllers = parts.Select(p => p.CreateTargetController()).ToList();
            // The parts come back in this container order, and index 0 is the tile and index 2 the
            // chart.
            Assert.Equal(new[] { "left", "right", "bottom" }, parts.Select(p => p.DashContainer));
            Assert.Equal(2, dashboard.GetDashboardContainerFields2().Single(c => c.FieldName == "bottom").Width);

            var tile = (TileController)controllers[0];
            Assert.Equal(new[] { "Accounts", "6" }, tile.TilesDatasource.Select(t => t.Text));
            var views = tile.TilesDatasource.Select(t => new LayoutView(t.Text)).ToList();
            // Registering the views in reverse order still stacks them by tile order: the 60-high
            // area splits into rows at top 0 and 30, each 100 wide and 30 high.
            tile.LayoutManager.RegisterView((Field)tile.TilesDatasource[1].Field, views[1]);
            tile.LayoutManager.RegisterView((Field)tile.TilesDatasource[0].Field, views[0]);
            tile.LayoutManager.Layout(new ViewSize(100, 60));
            Assert.Equal(new[] { (0, 100, 30), (30, 100, 30) }, views.Select(v => (v.Top, v.Width, v.Height)));
            // Clicking the tile opens the list of the table it counts.
            tile.ClickedCommand.Execute();
            Assert.Equal("accounts", _handler.Shown<ListController>().TableName);

            var chart = (ChartController)controllers[2];
            Assert.Equal(ChartController.ChartTypes.ColumnChart, chart.ChartType);
            // One point per label with the label's values summed, in the order asserted.
            Assert.Equal(new[] { ("Boston", 1410000.0), ("Denver", 700000.0), ("Seattle", 3350000.0) },
                chart.ChartDataSource.Select(r => (r.Label, r.Value)));
            // A chart point leads back to a row, and selecting it opens the Denver record.
            chart.RowSelectedCommand.Execute(chart.ChartDataSource[1].GetRow());
            Assert.Equal("Denver", _handler.Shown<DetailController>().Row["city"]);
        }

        [Fact]
        public async Task ADocumentIsFetchedOnceAndKeptUntilReload()
        {
            var app = await StartAsync();
            var documents = (DocumentListController)app.CreateController("documents");
            var row = documents.Table.Rows.Single(r => (string)r["id"] == "doc-1");
            // Before any download no local copy exists, so deletion is refused and reports false.
            Assert.False(documents.DocumentExists(row));
            Assert.False(documents.DeleteDocumentCommand.ExecuteIfPossible(row));

            documents.RowSelectedCommand.Execute(row);
            var preview = _handler.Shown<DocumentPreviewController>();
            // The first load fetches the served file even without a reload request.
            var path = await preview.LoadDocumentAsync(false);
            var served = File.ReadAllText(_fixture.Store.FindFile("doc-1"));
            Assert.Equal(served, File.ReadAllText(path));
            Assert.True(documents.DocumentExists(row));

            // Overwriting the local copy shows that a load without reload keeps the cached file,
            // while a reload fetches the served content again.
            File.WriteAllText(path, "kept copy");
            Assert.Equal("kept copy", File.ReadAllText(await preview.LoadDocumentAsync(false)));
            Assert.Equal(served, File.ReadAllText(await preview.LoadDocumentAsync(true)));

            preview.OpenDocumentCommand.Execute();
            // Opening reaches the handler asynchronously, so the test polls until a document has
            // been recorded.
            var shown = await CoreFixture.Until(() => _handler.Document);
            Assert.Equal((path, "text/plain"), (shown.FilePath, shown.MimeType));

            // Deleting is allowed once the copy exists and removes the file from disk.
            Assert.True(documents.DeleteDocumentCommand.ExecuteIfPossible(row));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task SuperSearchGroupsTheMatchingRowsOfEachList()
        {
            var app = await StartAsync();
            var search = (SuperSearchController)app.CreateController("search");

            var groups = search.Search("ra");
            // Lists with no match form no group. Every row shown contains "ra" in its name.
            Assert.Equal(new[] { "Accounts", "Contacts" }, groups.Select(g => g.Caption));
            Assert.Equal(new[] { "Northwind Traders" }, groups[0].Items.Select(r => (string)r["name"]));
            Assert.Equal(new[] { "Clara Diaz", "Frank Green", "Grace Hill" }, groups[1].Items.Select(r => (string)r["name"]));
            search.RowSelectedCommand.Execute(groups[1].Items[0]);
            Assert.Same(groups[1].Items[0], _handler.Shown<DetailController>().Row);

            // Lowercase "denver" still matches, and only the accounts list has a hit.
            Assert.Equal(new[] { "Accounts" }, search.Search("denver").Select(g => g.Caption));
        }

        [Fact]
        public async Task SettingsAreSavedAndTheButtonsRun()
        {
            var app = await StartAsync();
            var settings = (SettingsController)app.CreateController("settings");
            using (var connection = ApplicationManager.globalConnectionFactory.CreateLocalConnection())
            {
                ApplicationManager.Settings.AppOverview = true;
                // Both values are saved and reloaded, so a stored default cannot make the check
                // pass.
                ApplicationManager.Settings.Save(connection);
                Assert.True(AppSettings.Load(connection).AppOverview);
                ApplicationManager.Settings.AppOverview = false;
                ApplicationManager.Settings.Save(connection);
                Assert.False(AppSettings.Load(connection).AppOverview);
            }

            settings.Buttons.Single(b => b.Title == "Synchronize").Invoke();
            Assert.NotNull(_handler.Shown<SynchronizationController>());
            // Logging out clears MainController, so Dispose later skips its own logout.
            settings.Buttons.Single(b => b.Title == "Logout").Invoke();
            Assert.Null(ApplicationManager.Current.MainController);

            // A bug report can still be sent after logout, and the fixture store keeps the message
            // and device.
            await ApplicationManager.Current.SendBugReportAsync("The chart stays empty.");
            var report = _fixture.Store.BugReports.Last();
            Assert.Equal(("The chart stays empty.", "test machine"), ((string)report["message"], (string)report["device"]));
        }

        /// <summary>
        /// Extends the recording handler to keep the last document it was asked to show.
        /// </summary>
        private class DocumentHandler : RecordingActionHandler
        {
            public Document Document { get; private set; }

            public override void ShowDocument(Document document) => Document = document;
        }
    }
}
