using System.Threading.Tasks;

namespace MobileClient.Messaging
{
    /// <summary>
    /// An event whose handlers return a task; InvokeAsync awaits them one after another.
    /// </summary>
    public delegate Task AsyncEvent<in TEventArgs>(object sender, TEventArgs e);

    public static class AsyncEventExtensions
    {
        public static async Task InvokeAsync<TEventArgs>(this AsyncEvent<TEventArgs> handler, object sender, TEventArgs e)
        {
            if (handler == null)
            {
                return;
            }

            foreach (AsyncEvent<TEventArgs> invocation in handler.GetInvocationList())
            {
                await invocation(sender, e).ConfigureAwait(false);
            }
        }
    }
}
