// Part of the phone stand-in: the phone's main (UI) thread, one queue of work run in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Phone
{
    public class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private long _lastActivity;
        private int _operations;

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "phone main thread" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public event EventHandler<Exception> Error;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>
        /// An async void method started on the main thread (an event handler) is counted until it ends.
        /// </summary>
        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _operations);
            Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
        }

        public void Enqueue(Action action)
        {
            Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
            _queue.Add(action);
        }

        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return func();
            }

            var result = new TaskCompletionSource<T>();
            Enqueue(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() =>
        {
            action();
            return true;
        });

        /// <summary>
        /// Waits until no work has come to the main thread for a short while and the handlers
        /// started on it have ended (or stop says not to wait for them), or the limit passes, or
        /// after a second, while busy says the work is shown as under way.
        /// </summary>
        public void Settle(TimeSpan limit, Func<bool> stop = null, Func<bool> busy = null)
        {
            var start = Environment.TickCount64;
            var end = start + (long)limit.TotalMilliseconds;
            while (Environment.TickCount64 < end)
            {
                if (busy != null && Environment.TickCount64 - start > 1000 && busy())
                {
                    return;
                }

                if (_queue.Count == 0 && (Volatile.Read(ref _operations) == 0 || stop?.Invoke() == true)
                    && Environment.TickCount64 - Interlocked.Read(ref _lastActivity) > 250)
                {
                    return;
                }

                Thread.Sleep(50);
            }
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Error?.Invoke(this, e);
                }

                Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
            }
        }
    }
}
