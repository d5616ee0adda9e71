// Part of the stand-in for the handheld: the app's one main thread (Android's main looper).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Device
{
    public sealed class MainLoop : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread _thread;
        private int _running;
        private long _lastWork = Environment.TickCount64;

        public MainLoop()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        // what the app's code last threw on the main thread (the app would crash); the device reports it
        public Exception Crash { get; private set; }

        public bool IsIdle => _queue.Count == 0 && Volatile.Read(ref _running) == 0;

        public long IdleMilliseconds => IsIdle ? Environment.TickCount64 - Interlocked.Read(ref _lastWork) : 0;

        // once the device is off, what the app still had going (a timer, a delay) has nowhere to run: it is dropped
        public override void Post(SendOrPostCallback d, object state)
        {
            try { _queue.Add((d, state)); }
            catch (InvalidOperationException) when (_queue.IsAddingCompleted) { }
        }

        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

        public void Run(Action action) => Run<object>(() => { action(); return null; });

        public T Run<T>(Func<T> func)
        {
            if (Thread.CurrentThread == _thread)
                return func();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            _queue.Add((_ =>
            {
                try { result = func(); }
                catch (Exception e) { error = e; }
                done.Set();
            }, null));
            done.Wait();
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
            return result;
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref _running, 1);
                try { callback(state); }
                catch (Exception e) { Crash = e; Console.Error.WriteLine("app error: " + e); }
                Interlocked.Exchange(ref _lastWork, Environment.TickCount64);
                Interlocked.Exchange(ref _running, 0);
            }
        }

        public void Dispose() => _queue.CompleteAdding();
    }
}
