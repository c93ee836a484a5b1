/*
 * A contract for running a named asynchronous task that receives a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace MobileClient.Platforms
{
    public interface IBackgroundTaskRunner
    {
        Task RunAsync(string taskName, System.Func<CancellationToken, Task> task);
    }
}
