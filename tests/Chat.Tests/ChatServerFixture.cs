using System.Linq;
using System.Threading.Tasks;
using Chat.Common;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Chat.Tests
{
    /// <summary>
    /// Starts the chat server stand-in on a free local port, with an easy puzzle, and points the
    /// client at it.
    /// </summary>
    public class ChatServerFixture : IAsyncLifetime
    {
        private WebApplication _app;

        public async Task InitializeAsync()
        {
            _app = await ChatServer.Program.StartAsync(
                "--urls", "http://127.0.0.1:0", "--difficulty", "4", "--Logging:LogLevel:Default", "Warning");
            Constants.BaseUri = _app.Urls.First();
        }

        public Task DisposeAsync()
        {
            return _app.DisposeAsync().AsTask();
        }
    }
}
