using System.IO;
using System.Threading.Tasks;
using MobileClient.Data;
using Xunit;

namespace Chat.Tests
{
    /// <summary>
    /// DatabaseContext uses one static file path, so the tests that touch it run one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DatabaseCollection
    {
        public const string Name = "Database";

        public static Task UseNewDatabaseAsync()
        {
            DatabaseContext.Directory = Directory.CreateTempSubdirectory("chat-db").FullName;
            return DatabaseContext.InitializeAsync();
        }
    }
}
