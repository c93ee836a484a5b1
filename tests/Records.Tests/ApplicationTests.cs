/*
 * Tests the application list and the application lifecycle at the core level, with no UI.
 * ApplicationManager is started with a RecordingActionHandler that records which controllers would
 * be shown, and commands are executed directly. Add goes through the add command and the edit
 * controller with the fixture's product key and returns the last listed application. StartAsync
 * runs the start command and waits for the main controller. Tests in the Core collection never run
 * in parallel, since they share ApplicationManager's static state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileClient;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Records.Tests
{
    [Collection("Core")]
    public class ApplicationTests
    {
        private readonly CoreFixture _fixture;
        /// <summary>
        /// Each test gets a new handler, because xUnit creates a fresh instance per test.
        /// </summary>
        private readonly RecordingActionHandler _handler = new RecordingActionHandler();

        public ApplicationTests(CoreFixture fixture)
        {
            _fixture = fixture;
            // Restarted for every test so the shown controllers are recorded against this test's
            // handler.
            ApplicationManager.Start(_handler);
        }

        private MCApplication Add(string user, string password)
        {
            ApplicationManager.ApplicationList.AddApplicationCommand.Execute();
            var edit = _handler.Shown<ApplicationEditController>();
            edit.AppKey = CoreFixture.ProductKey;
            edit.AppUsername = user;
            edit.AppPassword = password;
            edit.SaveCommand.Execute();
            // This relies on the saved application being the last entry in the list.
            return ApplicationManager.ApplicationList.Applications.Last();
        }

        private async Task<MainController> StartAsync(MCApplication application)
        {
            ApplicationManager.ApplicationList.StartApplicationCommand.Execute(application);
            // Starting is asynchronous, so Until waits until the handler has recorded a
            // MainController.
            return await CoreFixture.Until(() => _handler.Shown<MainController>());
        }

        [Fact]
        public void AnApplicationIsSavedListedAndKeptAcrossANewList()
        {
            var application = Add("sales", "old");
            ApplicationManager.ApplicationList.EditApplicationCommand.Execute(application);
            var edit = _handler.Shown<ApplicationEditController>();
            Assert.Equal("sales", edit.AppUsername);
            // The changed key must not be kept. The reloaded application still has the fixture's
            // product key, while the new password is saved.
            edit.AppKey = "OTHER";
            edit.AppPassword = "sales";
            edit.SaveCommand.Execute();

            // A new ApplicationListController reloads from storage, which proves the edit was
            // stored and not only held in memory.
            var kept = new ApplicationListController(ApplicationManager.Current).Applications.Single(a => a.ID == application.ID);
            Assert.Equal(CoreFixture.ProductKey, kept.ProductKey);
            Assert.Equal("sales", kept.Password);
        }

        [Fact]
        public async Task StartSignsInFetchesConfigurationAndDataAndShowsTheMainController()
        {
            var main = await StartAsync(Add("demo", "demo"));

            Assert.Equal("Example Records", main.CaptionRow1);
            // The configuration yields 11 sub views, and the first two are Dashboard and Accounts.
            Assert.Equal(11, main.SubViews.Count);
            Assert.Equal(new[] { "Dashboard", "Accounts" }, main.SubViews.Take(2).Select(v => v.Caption));
            Assert.Equal(UserTypes.Administrator, ApplicationManager.DefaultUserType);
            var data = ApplicationManager.Current.Data;
            Assert.Equal(6, data.LoadTable("accounts").Rows.Count);
            // The $id placeholder is bound by name through the parameter dictionary.
            var appointment = data.LoadTable("appointments", "id = $id", null, new Dictionary<string, object> { ["$id"] = "app-1" }).Rows.Single();
            Assert.Equal(new System.DateTime(2026, 12, 14, 9, 0, 0), appointment["start"]);

            main.SubViewSelectedCommand.Execute(main.SubViews.Single(v => v.Name == "sync"));
            Assert.Equal("Synchronization", _handler.Shown<SynchronizationController>().CaptionRow1);

            main.ShowApplicationListCommand.Execute();
            // Going back to the application list clears the current application's main controller.
            Assert.Null(ApplicationManager.Current.MainController);
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedWithTheServersAnswer()
        {
            ApplicationManager.ApplicationList.StartApplicationCommand.Execute(Add("demo", "wrong"));

            await CoreFixture.Until(() => RecordingMessageBox.Messages.Contains("Wrong user name or password."));
            // A refused start goes back exactly once and never shows the main controller.
            Assert.Equal(1, _handler.GoBacks);
            Assert.Null(_handler.Shown<MainController>());
        }

        [Fact]
        public async Task SynchronizationUploadsLocalChangesAndDownloadsTheServers()
        {
            await StartAsync(Add("demo", "demo"));
            var data = ApplicationManager.Current.Data;
            var contacts = data.LoadTable("contacts");
            contacts.Rows.Single(r => (string)r["id"] == "con-2")["title"] = "Head of sales";
            var added = contacts.NewRow();
            added["name"] = "Hanna Ito";
            contacts.Rows.Add(added);
            var dropped = contacts.NewRow();
            dropped["name"] = "Never uploaded";
            contacts.Rows.Add(dropped);
            // The dropped row is saved and then removed before the sync, so the server must never
            // receive it.
            data.SaveChanges(contacts);
            contacts.Rows.Remove(dropped);
            data.SaveChanges(contacts);
            // The server store gets an account the phone lacks, which the sync must download.
            _fixture.Store.Apply("accounts", new JArray(JObject.FromObject(new { id = "acc-9", name = "Server Side Ltd", active = true })), null);

            var sync = (SynchronizationController)ApplicationManager.Current.CreateController("sync");
            await sync.OnStartSync();

            var server = _fixture.Store.GetRows("contacts");
            Assert.Equal("Head of sales", (string)server.Single(r => (string)r["id"] == "con-2")["title"]);
            Assert.Equal("Hanna Ito", (string)server.Single(r => (string)r["id"] == (string)added["id"])["name"]);
            Assert.DoesNotContain(server, r => (string)r["name"] == "Never uploaded");
            var account = data.LoadTable("accounts", "id = 'acc-9'").Rows.Single();
            Assert.Equal(true, account["active"]);
            Assert.Equal(1.0, sync.TaskResult.Progress);
            // Cleanup removes the server-side account and logs out, so later tests in the
            // collection see the original data.
            _fixture.Store.Apply("accounts", null, new JArray("acc-9"));
            ApplicationManager.Logout();
        }

        [Fact]
        public async Task DeleteRemovesTheApplicationAndItsLocalFiles()
        {
            var application = Add("demo", "demo");
            await StartAsync(application);
            ApplicationManager.Logout();
            // The root path holds data.db, which is created by starting the application.
            var folder = ApplicationManager.OSManager.GetAppPath(application, ApplicationPath.Root);
            Assert.True(File.Exists(Path.Combine(folder, "data.db")));

            ApplicationManager.ApplicationList.DeleteApplicationCommand.Execute(application);

            Assert.DoesNotContain(application, ApplicationManager.ApplicationList.Applications);
            // A freshly loaded list must also lack the application, which shows the deletion was
            // stored.
            Assert.DoesNotContain(new ApplicationListController(ApplicationManager.Current).Applications, a => a.ID == application.ID);
            Assert.False(Directory.Exists(folder));
        }
    }
}
