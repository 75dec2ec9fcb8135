// Phone stand-in (stubs/Phone): the phone's one main thread. Everything the app posts to the main
// thread (BeginInvokeOnMainThread, timers, await continuations) runs here in order, and the thread
// knows when the app is idle: nothing queued, no web request in flight, and quiet for a moment.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Phone
{
    public sealed class MainThread : SynchronizationContext, IDisposable
    {
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);

        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread thread;
        private int busy;
        private long lastWork = Stopwatch.GetTimestamp();

        public MainThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "phone main thread" };
            thread.Start();
            HttpActivity.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>Runs on the main thread after each piece of work that leaves the queue empty.</summary>
        public event Action AfterWork;

        /// <summary>The last error that escaped the app's code on the main thread.</summary>
        public Exception LastError { get; private set; }

        /// <summary>Queues the work; once the phone is closed, work still arriving for it is dropped.</summary>
        public override void Post(SendOrPostCallback callback, object state)
        {
            Interlocked.Increment(ref busy);
            try
            {
                queue.Add((callback, state));
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref busy);
            }
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (IsCurrent)
            {
                callback(state);
                return;
            }
            InvokeAsync(() => { callback(state); return Task.CompletedTask; }).GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the work on the main thread and gives back its end.</summary>
        public Task InvokeAsync(Func<Task> work)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async _ =>
            {
                try
                {
                    await work();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            return done.Task;
        }

        public T Invoke<T>(Func<T> work)
        {
            T result = default;
            Send(_ => result = work(), null);
            return result;
        }

        /// <summary>True when nothing is queued, no web request is in flight and nothing ran for a moment.</summary>
        public bool IsIdle =>
            Volatile.Read(ref busy) == 0 && HttpActivity.InFlight == 0 &&
            Stopwatch.GetElapsedTime(Interlocked.Read(ref lastWork)) > Quiet;

        /// <summary>Waits until the app is idle, or the time is up.</summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!IsIdle)
            {
                if (watch.Elapsed > timeout)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose() => queue.CompleteAdding();

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    LastError = e;
                    Console.WriteLine($"[error] {e.GetType().Name}: {e.Message}");
                }
                finally
                {
                    if (queue.Count == 0)
                    {
                        try
                        {
                            AfterWork?.Invoke();
                        }
                        catch (Exception e)
                        {
                            LastError = e;
                            Console.WriteLine($"[error] {e.GetType().Name}: {e.Message}");
                        }
                    }
                    Interlocked.Exchange(ref lastWork, Stopwatch.GetTimestamp());
                    Interlocked.Decrement(ref busy);
                }
            }
        }
    }

    /// <summary>Counts the web requests in flight, through the diagnostics that .NET's HTTP stack emits.</summary>
    internal static class HttpActivity
    {
        private static int started;
        private static int inFlight;

        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 1)
            {
                return;
            }
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new Observer<System.Collections.Generic.KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.Request")
                        {
                            Interlocked.Increment(ref inFlight);
                        }
                        else if (e.Key == "System.Net.Http.Response")
                        {
                            Interlocked.Decrement(ref inFlight);
                        }
                    }), name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
                }
            }));
        }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> next;

            public Observer(Action<T> next) => this.next = next;

            public void OnCompleted() { }

            public void OnError(Exception error) { }

            public void OnNext(T value) => next(value);
        }
    }
}
