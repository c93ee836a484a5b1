/*
 * Drives list, detail, edit and lookup controllers directly, without a UI, against data
 * synchronised from the example server. Each test starts the application list with its own
 * RecordingActionHandler. StartAsync logs in as "demo", and the test inspects whatever the handler
 * was last asked to show. Results are checked three ways: in the controllers, in the local store
 * through Stored, and in the change queue through Queued. Dispose logs out so the next test starts
 * from the application list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Fields;
using MobileClient.Core.Fields.Editors;
using MobileClient.Core.Resources;
using MobileClient.Core.ViewModels;
using MobileClient.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Records.Tests
{
    [Collection("Core")]
    public class ListDetailTests : IDisposable
    {
        /// <summary>
        /// A new handler per test, so Shown and GoBacks reflect only this test.
        /// </summary>
        private readonly RecordingActionHandler _handler = new RecordingActionHandler();

        /// <summary>
        /// Asking for CoreFixture ensures the shared initialisation has run before Start is called.
        /// </summary>
        public ListDetailTests(CoreFixture fixture)
        {
            ApplicationManager.Start(_handler);
        }

        public void Dispose()
        {
            if (ApplicationManager.Current.MainController != null)
                ApplicationManager.Logout();
        }

        /// <summary>
        /// Adds an application with the fixture's product key and demo credentials, then starts the
        /// last application in the list. It waits until a MainController is shown, which happens
        /// asynchronously after the start.
        /// </summary>
        private async Task StartAsync()
        {
            ApplicationManager.ApplicationList.AddApplicationCommand.Execute();
            var edit = _handler.Shown<ApplicationEditController>();
            edit.AppKey = CoreFixture.ProductKey;
            edit.AppUsername = "demo";
            edit.AppPassword = "demo";
            edit.SaveCommand.Execute();
            ApplicationManager.ApplicationList.StartApplicationCommand.Execute(ApplicationManager.ApplicationList.Applications.Last());
            await CoreFixture.Until(() => _handler.Shown<MainController>());
        }

        private DetailController Open(ListController list, string id)
        {
            // Single throws unless exactly one loaded row has this id. The DetailController
            // returned is the one the selection showed.
            list.RowSelectedCommand.Execute(list.Table.Rows.Single(r => (string)r["id"] == id));
            return _handler.Shown<DetailController>();
        }

        private IEditor EditorOf(DetailController detail, string column)
        {
            // Selects the edit field for the column and expects the resulting edit screen to hold
            // exactly one editor.
            detail.FieldSelectedCommand.Execute(detail.DetailRow.EditFields.Single(f => f.Field.Column == column).Field);
            return _handler.Shown<EditFieldController>().Editors.Single();
        }

        private static DataRow Stored(string table, string id)
        {
            // Reads straight from the local store with a filter on id. It returns null when no row
            // matches, which the delete test relies on.
            return ApplicationManager.Current.Data.LoadTable(table, "id = '" + id + "'").Rows.SingleOrDefault();
        }

        private static JArray Queued(string table, out JArray deleted)
        {
            // Rows come back as the queued inserts and updates. Deleted receives the ids of the
            // queued deletes.
            ApplicationManager.Current.Data.GetChanges(ApplicationManager.Current.Configuration.GetTable(table), out var rows, out deleted);
            return rows;
        }

        private static string[] Titles(ListController list)
        {
            return list.Table.Rows.Select(r => list.GetTitleField().GetDisplayText(r)).ToArray();
        }

        [Fact]
        public async Task SearchFilterAndSubViewNarrowAListOfSections()
        {
            await StartAsync();
            var list = (ListController)ApplicationManager.Current.CreateController("accounts");
            var loads = 0;
            list.DataLoadedEvent += (s, e) => loads++;

            var sections = (ListSectionSource)list.ItemsMvvm;
            Assert.Equal(new[] { "Customer", "Partner", "Prospect" }, sections.Select(s => s.Name));
            Assert.Equal(new[] { "Contoso Ltd", "Northwind Traders", "Tailspin Toys" }, sections[0].Items.Select(i => i.Title));
            var flat = new FlatListAdapter(sections);
            var partner = list.Table.Groups[1];
            // The flat adapter is indexed from a group's Offset: Offset + 1 holds the Partner
            // header and Offset + 2 its first item, Fabrikam Inc.
            Assert.Equal("Partner", ((ListSectionViewModel)flat[partner.Offset + 1]).Name);
            Assert.Equal("Fabrikam Inc", ((ListItemViewModel)flat[partner.Offset + 2]).Title);

            list.SearchQuery = "seattle";
            // Setting the query alone leaves all six accounts; only switching SearchMode to
            // SearchQuery narrows the rows.
            Assert.Equal(6, list.Table.Rows.Count);
            list.SearchMode = SearchMode.SearchQuery;
            Assert.Equal(new[] { "Northwind Traders", "Fabrikam Inc" }, Titles(list));
            list.Filter = list.Filters.Single(f => f.Caption == "Customers");
            Assert.Equal(new[] { "Northwind Traders" }, Titles(list));
            list.SearchMode = SearchMode.Default;
            // Returning to Default drops the search but keeps the Customers filter, so the three
            // customers remain.
            Assert.Equal(new[] { "Contoso Ltd", "Northwind Traders", "Tailspin Toys" }, Titles(list));
            // One data load for each of the four changes made after subscribing: query, mode,
            // filter and mode again.
            Assert.Equal(4, loads);

            var account = Open(list, "acc-1");
            account.FieldSelectedCommand.Execute(account.DetailRow.ContentFields.Single(f => f.Caption == "Contacts").Field);
            var contacts = _handler.Shown<ListController>();
            Assert.Equal(new[] { "Anna Berg", "Ben Carter" }, Titles(contacts));
            contacts.AddRowCommand.Execute();
            // A row added from the contacts sub-view of acc-1 starts with account_id set to acc-1.
            Assert.Equal("acc-1", _handler.Shown<DetailController>().Row["account_id"]);
        }

        [Fact]
        public async Task AnEditSavedIsStoredAndQueuedAndADiscardLeavesItUnchanged()
        {
            await StartAsync();
            var list = (ListController)ApplicationManager.Current.CreateController("accounts");
            var detail = Open(list, "acc-2");
            Assert.False(detail.IsEditMode);

            detail.EditCommand.Execute();
            EditorOf(detail, "city").SetValue(detail.Row, "Cambridge");
            // The header shows the new city as soon as the editor writes it, before saving.
            Assert.Equal("Cambridge", detail.DetailRow.HeaderFields[1].DisplayText);
            detail.SaveChangesCommand.Execute();

            Assert.False(detail.IsEditMode);
            Assert.Equal("Cambridge", Stored("accounts", "acc-2")["city"]);
            // Saving writes the row locally and queues exactly one change for upload.
            Assert.Equal("Cambridge", (string)Queued("accounts", out _).Single()["city"]);
            Assert.Contains("Cambridge", ((ListSectionSource)list.ItemsMvvm)[0].Items.Select(i => i.Subtitle));

            detail.EditCommand.Execute();
            EditorOf(detail, "city").SetValue(detail.Row, "Nowhere");
            EditorOf(detail, "name").SetValue(detail.Row, "Renamed");
            detail.DiscardChangesCommand.Execute();

            // Discarding restores the row to its last saved state: the saved Cambridge stays, and
            // the unsaved name goes back.
            Assert.Equal("Cambridge", detail.Row["city"]);
            Assert.Equal("Contoso Ltd", detail.Row["name"]);
            Assert.Equal(DataRowState.Unchanged, detail.Row.State);
            Assert.Equal("Contoso Ltd", Stored("accounts", "acc-2")["name"]);
            Assert.Single(Queued("accounts", out _));
            // Saving or discarding an existing record stays on the detail screen; GoBack is never
            // called.
            Assert.Equal(0, _handler.GoBacks);
        }

        [Fact]
        public async Task AnAddedRecordStartsInEditModeAndDeleteRemovesARow()
        {
            await StartAsync();
            var list = (ListController)ApplicationManager.Current.CreateController("contacts");
            list.AddRowCommand.Execute();
            var added = _handler.Shown<DetailController>();
            Assert.True(added.IsEditMode);
            EditorOf(added, "name").SetValue(added.Row, "Hanna Ito");
            added.SaveChangesCommand.Execute();
            Assert.Equal("Hanna Ito", Stored("contacts", (string)added.Row["id"])["name"]);
            Assert.Contains("Hanna Ito", Titles(list));

            list.AddRowCommand.Execute();
            _handler.Shown<DetailController>().DiscardChangesCommand.Execute();
            // Discarding a record that was never saved leaves its screen, so GoBack is counted
            // once.
            Assert.Equal(1, _handler.GoBacks);

            var detail = Open(list, "con-3");
            detail.DeleteCommand.Execute();

            Assert.Null(Stored("contacts", "con-3"));
            Queued("contacts", out var deleted);
            Assert.Equal(new[] { "con-3" }, deleted.Select(d => (string)d));
            Assert.DoesNotContain("Clara Diaz", Titles(list));
            // Deleting removes the row from storage and from the open list, queues con-3 as a
            // delete, and goes back a second time.
            Assert.Equal(7, list.Table.Rows.Count);
            Assert.Equal(2, _handler.GoBacks);
        }

        [Fact]
        public async Task ALookupChoiceIsWrittenIntoTheRow()
        {
            await StartAsync();
            var detail = Open((ListController)ApplicationManager.Current.CreateController("contacts"), "con-1");
            Assert.Equal("Northwind Traders", detail.DetailRow.ContentFields.Single(f => f.Caption == "Account").DisplayText);
            detail.EditCommand.Execute();

            detail.FieldSelectedCommand.Execute(detail.DetailRow.EditFields.Single(f => f.Caption == "Account").Field);
            var lookup = _handler.Shown<LookupController>();
            Assert.Equal("Adventure Works", lookup.LookupValues[0].Value);
            // The lookup opens with the contact's current account, acc-1 (Northwind Traders),
            // selected.
            Assert.Equal("acc-1", lookup.SelectedValue.ID);
            lookup.ValueSelectedCommand.Execute(lookup.LookupValues.Single(v => v.Value == "Contoso Ltd"));

            Assert.Equal("acc-2", detail.Row["account_id"]);
            Assert.Equal("Contoso Ltd", detail.DetailRow.EditFields.Single(f => f.Caption == "Account").DisplayText);
            // Choosing a value writes its id into account_id, updates the shown text and goes back
            // once.
            Assert.Equal(1, _handler.GoBacks);
        }

        [Fact]
        public async Task EachEditorKindWritesItsValueInTheColumnsType()
        {
            await StartAsync();
            var account = Open((ListController)ApplicationManager.Current.CreateController("accounts"), "acc-1");
            account.EditCommand.Execute();
            Assert.Equal(TextEditorKeyboardLayout.Phone, ((ITextEditor)EditorOf(account, "phone")).KeyboardLayout);
            var employees = (INumberEditor)EditorOf(account, "employees");
            var revenue = (INumberEditor)EditorOf(account, "revenue");
            var active = (IYesNoEditor)EditorOf(account, "active");
            var name = (ITextEditor)EditorOf(account, "name");
            Assert.Equal(2, revenue.Decimals);

            employees.SetValue(account.Row, 42.0);
            revenue.SetValue(account.Row, 99.5);
            active.SetValue(account.Row, false);
            name.SetValue(account.Row, "Northwind");
            account.SaveChangesCommand.Execute();

            var stored = Stored("accounts", "acc-1");
            // The number editor is given 42.0 but stores the employees column as a long, read back
            // as 42L.
            Assert.Equal(42L, employees.GetValue(stored));
            Assert.Equal(99.5, revenue.GetValue(stored));
            Assert.Equal(false, active.GetValue(stored));
            Assert.Equal("Northwind", name.GetValue(stored));

            var appointment = Open((ListController)ApplicationManager.Current.CreateController("calendar"), "app-1");
            appointment.EditCommand.Execute();
            var start = (IDateEditor)EditorOf(appointment, "start");
            Assert.Equal(DateEditorType.DateTime, start.EditorType);
            start.SetValue(appointment.Row, new DateTime(2027, 1, 2, 8, 30, 0));
            appointment.SaveChangesCommand.Execute();
            // The controller is named "calendar" while its rows are stored in the "appointments"
            // table.
            Assert.Equal(new DateTime(2027, 1, 2, 8, 30, 0), start.GetValue(Stored("appointments", "app-1")));
        }

        [Fact]
        public async Task AFieldWithNoValueShowsFieldNoValue()
        {
            await StartAsync();
            var detail = Open((ListController)ApplicationManager.Current.CreateController("accounts"), "acc-3");
            detail.EditCommand.Execute();
            EditorOf(detail, "website").SetValue(detail.Row, "");
            detail.SaveChangesCommand.Execute();

            // An empty string is stored as null.
            Assert.Null(Stored("accounts", "acc-3")["website"]);
            Assert.DoesNotContain(detail.DetailRow.ContentFields, f => f.Caption == "Website");
            // After saving, the empty field disappears from both the content fields and the button
            // fields.
            Assert.DoesNotContain(detail.ButtonFields, f => f.Caption == "Website");
            detail.EditCommand.Execute();
            var website = detail.DetailRow.EditFields.Single(f => f.Caption == "Website");
            // In edit mode the field stays visible and shows the FieldNoValue text, while
            // HasDisplayText reports false.
            Assert.Equal(CoreResources.FieldNoValue, website.DisplayText);
            Assert.False(website.Field.HasDisplayText(detail.Row));
        }
    }
}
