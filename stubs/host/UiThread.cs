// Stand-in for the phone's platform: the one UI thread, its message loop and its SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace MELREVIO.Host
{
    /// <summary>
    /// The phone's main thread: runs posted work (BeginInvokeOnMainThread, timer callbacks, await
    /// continuations) one item at a time, in order.
    /// </summary>
    public sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly object _lock = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly Dictionary<Timer, DateTime> _timers = new Dictionary<Timer, DateTime>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Thread _thread;
        bool _stopped;
        bool _running;
        long _lastActivity;

        /// <summary>Runs on the UI thread after every work item (the renderer's part).</summary>
        public Action AfterWork;
        /// <summary>Receives exceptions thrown by posted work (an unhandled exception on a phone).</summary>
        public Action<Exception> Unhandled;

        public UiThread(CultureInfo culture)
        {
            _thread = new Thread(Loop) { Name = "phone UI thread", IsBackground = true, CurrentCulture = culture, CurrentUICulture = culture };
            _thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action work)
        {
            lock (_lock)
            {
                if (_stopped)
                    return;
                _queue.Enqueue(work);
                _lastActivity = _clock.ElapsedMilliseconds;
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Runs work on the UI thread and waits for its result; its exception is rethrown here.</summary>
        public T Invoke<T>(Func<T> work)
        {
            if (IsUiThread)
                return work();
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = work(); }
                    catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                    finally { done.Set(); }
                });
                while (!done.Wait(100))
                {
                    lock (_lock)
                    {
                        if (_stopped && !_running)
                            throw new ObjectDisposedException("phone UI thread");
                    }
                }
            }
            error?.Throw();
            return result;
        }

        /// <summary>Calls back on the UI thread after the interval, again while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                lock (_lock)
                    _timers.Remove(timer);
                timer.Dispose();
                if (callback())
                    StartTimer(interval, callback);
            }));
            lock (_lock)
            {
                if (_stopped)
                    return;
                _timers[timer] = DateTime.UtcNow + interval;
            }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Marks outside work finishing (an HTTP answer), so idleness is counted from now.</summary>
        public void Touch()
        {
            lock (_lock)
                _lastActivity = _clock.ElapsedMilliseconds;
        }

        /// <summary>
        /// Waits until nothing is queued or running, no timer falls due before the cap, no HTTP
        /// request is out, and all of that has held for the quiet time; returns false at the cap.
        /// </summary>
        public bool WaitIdle(TimeSpan quiet, TimeSpan cap, Func<bool> outsideBusy)
        {
            if (IsUiThread)
                throw new InvalidOperationException("WaitIdle cannot run on the UI thread");
            DateTime deadline = DateTime.UtcNow + cap;
            while (DateTime.UtcNow < deadline)
            {
                bool idle;
                lock (_lock)
                {
                    if (_stopped)
                        return true;
                    idle = _queue.Count == 0 && !_running
                        && _clock.ElapsedMilliseconds - _lastActivity >= quiet.TotalMilliseconds;
                    foreach (var due in _timers.Values)
                        if (due <= deadline)
                            idle = false;
                }
                if (idle && outsideBusy())
                {
                    Touch();
                    idle = false;
                }
                if (idle)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work;
                lock (_lock)
                {
                    while (_queue.Count == 0 && !_stopped)
                        Monitor.Wait(_lock);
                    if (_stopped)
                        return;
                    work = _queue.Dequeue();
                    _running = true;
                }
                try
                {
                    work();
                    AfterWork?.Invoke();
                }
                catch (Exception ex)
                {
                    Unhandled?.Invoke(ex);
                }
                finally
                {
                    lock (_lock)
                    {
                        _running = false;
                        _lastActivity = _clock.ElapsedMilliseconds;
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _stopped = true;
                _queue.Clear();
                foreach (var timer in _timers.Keys)
                    timer.Dispose();
                _timers.Clear();
                Monitor.PulseAll(_lock);
            }
            if (!IsUiThread)
                _thread.Join(TimeSpan.FromSeconds(5));
        }
    }
}
