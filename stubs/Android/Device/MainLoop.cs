// Part of the text-mode device (stand-in for Android's main thread and looper): one thread runs
// the posted work and the timers in order. It is that thread's SynchronizationContext, so the
// app's await continuations come back to it, and it counts the app's running async void methods
// and HTTP requests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public class MainLoop : SynchronizationContext
    {
        readonly object _lock = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<LoopTimer> _timers = new List<LoopTimer>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Thread _thread;
        long _lastWork;
        bool _running;
        int _operations;
        static int _requests;

        static MainLoop()
        {
            DiagnosticListener.AllListeners.Subscribe(new RequestCounter());
        }

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        // Raised on the main thread for an exception that escaped posted work or a timer.
        public event Action<Exception> Error;

        // Raised on the main thread after each piece of work or timer tick.
        public event Action AfterWork;

        // Says whether the app waits for the user (a dialog is open): then running async void
        // methods do not keep the loop busy.
        public Func<bool> WaitingForUser { get; set; }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        // Set while an animation runs (its frames come from a timer): the loop is not idle then.
        public bool Animating { get; set; }

        long Now => _clock.ElapsedMilliseconds;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public void Enqueue(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
                _lastWork = Now;
                Monitor.Pulse(_lock);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var ms = Math.Max(1, (long)interval.TotalMilliseconds);
            lock (_lock)
            {
                _timers.Add(new LoopTimer { Due = Now + ms, Interval = ms, Callback = callback });
                Monitor.Pulse(_lock);
            }
        }

        public void Invoke(Action action) => Invoke<object>(() =>
        {
            action();
            return null;
        });

        // Runs func on the main thread and waits for its result; its exception is thrown here.
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();

            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        // Waits until the app is idle: nothing queued or running (an animation counts) for quietMs,
        // and no async void method or HTTP request running (or the app waits for the user). Work that
        // stays quiet for patienceMs counts as background work. Gives up after timeoutMs and returns false.
        public bool WaitIdle(int quietMs = 150, int patienceMs = 8000, int timeoutMs = 60000)
        {
            if (IsMainThread)
                throw new InvalidOperationException("WaitIdle is called from outside the main thread.");

            var start = Now;
            while (true)
            {
                Thread.Sleep(10);
                lock (_lock)
                {
                    var quiet = Now - _lastWork;
                    var settled = _queue.Count == 0 && !_running && !Animating;
                    var waiting = (Volatile.Read(ref _operations) <= 0 && Volatile.Read(ref _requests) <= 0)
                        || (WaitingForUser?.Invoke() ?? false);
                    if (settled && quiet >= quietMs && waiting)
                        return true;
                    if (settled && quiet >= patienceMs)
                        return true;
                    if (Now - start >= timeoutMs)
                        return false;
                }
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work = null;
                LoopTimer timer = null;
                lock (_lock)
                {
                    while (true)
                    {
                        if (_queue.Count > 0)
                        {
                            work = _queue.Dequeue();
                            break;
                        }
                        timer = NextTimer();
                        var now = Now;
                        if (timer != null && timer.Due <= now)
                            break;
                        Monitor.Wait(_lock, timer == null ? Timeout.Infinite : (int)(timer.Due - now));
                    }
                    _running = true;
                }

                try
                {
                    if (work != null)
                        work();
                    else
                        Tick(timer);
                    AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    Error?.Invoke(e);
                }

                lock (_lock)
                {
                    _running = false;
                    if (work != null)
                        _lastWork = Now;
                }
            }
        }

        LoopTimer NextTimer()
        {
            LoopTimer next = null;
            foreach (var timer in _timers)
            {
                if (next == null || timer.Due < next.Due)
                    next = timer;
            }
            return next;
        }

        void Tick(LoopTimer timer)
        {
            bool again = false;
            try
            {
                again = timer.Callback();
            }
            finally
            {
                lock (_lock)
                {
                    if (again)
                        timer.Due = Now + timer.Interval;
                    else
                        _timers.Remove(timer);
                }
            }
        }

        // Counts the HTTP requests that are under way (the app's syncs run off the main thread,
        // started by the sync hub's messages too), from HttpClient's diagnostic events.
        class RequestCounter : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref _requests);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref _requests);
            }

            public void OnCompleted() { }

            public void OnError(Exception error) { }
        }

        class LoopTimer
        {
            public long Due;
            public long Interval;
            public Func<bool> Callback;
        }
    }
}
