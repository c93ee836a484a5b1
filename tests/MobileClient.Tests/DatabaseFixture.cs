using System;
using System.IO;
using System.Threading.Tasks;
using MobileClient.Data;
using MobileClient.Data.Models;
using Xunit;

namespace MobileClient.Tests
{
    /// <summary>
    /// One database in a temporary folder for the whole collection: the folder is a static setting.
    /// </summary>
    public class DatabaseFixture : IAsyncLifetime
    {
        readonly string _directory = Path.Combine(Path.GetTempPath(), "MobileClient.Tests." + Guid.NewGuid().ToString("N"));

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(_directory);
            DatabaseContext.Directory = _directory;
            await DatabaseContext.InitializeAsync();
        }

        public Task DisposeAsync()
        {
            Directory.Delete(_directory, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each test works in an account of its own.
        /// </summary>
        public async Task<int> AddAccountAsync()
        {
            using var db = await DatabaseContext.CreateAsync();
            var account = new AccountModel { Name = Guid.NewGuid().ToString("N").Substring(0, 12) };
            await db.Accounts.AddAsync(account);
            await db.SaveChangesAsync();
            return account.Id;
        }
    }

    /// <summary>
    /// The database folder and the message view model cache are static, so these tests run one at
    /// a time.
    /// </summary>
    [CollectionDefinition("Shared state")]
    public class SharedStateCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
