// Part of the headless host: the one UI thread a MAUI platform would give, as the app's dispatcher.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace HeadlessHost;

public sealed class UiThread : IDispatcherProvider, IDispatcher
{
    private readonly BlockingCollection<Action> _queue = new();
    private Thread _thread;
    private long _lastBusy = Environment.TickCount64;

    /// <summary>What a platform does with an exception its UI thread did not handle: the app's UnhandledException handlers hear of it.</summary>
    public Action<Exception> OnError { get; set; } = e =>
    {
        Console.Error.WriteLine(e);
        System.Runtime.ExceptionServices.ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(e);
    };

    public IDispatcher GetForCurrentThread() => Thread.CurrentThread == _thread ? this : null;
    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    /// <summary>Queues the action; once the thread has stopped (the app closed) nothing more runs, as on a platform.</summary>
    public bool Dispatch(Action action)
    {
        try { _queue.Add(action); return true; }
        catch (InvalidOperationException) when (_queue.IsAddingCompleted) { return false; }
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    /// <summary>Runs the queue on the calling thread until <see cref="Stop"/>; await continuations come back here.</summary>
    public void Run(Func<Task> start)
    {
        _thread = Thread.CurrentThread;
        SynchronizationContext.SetSynchronizationContext(new Context(this));
        Dispatch(() => start().ContinueWith(t => OnError(t.Exception), TaskContinuationOptions.OnlyOnFaulted));
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            try { action(); }
            catch (Exception e) { OnError(e); }
            _lastBusy = Environment.TickCount64;
        }
    }

    public void Stop() => _queue.CompleteAdding();

    /// <summary>Waits, off the UI thread, until nothing ran on it for <paramref name="quiet"/> (at most <paramref name="max"/>).</summary>
    public void WaitIdle(TimeSpan quiet, TimeSpan max)
    {
        var end = Environment.TickCount64 + (long)max.TotalMilliseconds;
        while (Environment.TickCount64 < end && (_queue.Count > 0 || Environment.TickCount64 - _lastBusy < quiet.TotalMilliseconds))
            Thread.Sleep(20);
    }

    /// <summary>Runs <paramref name="work"/> on the UI thread and waits for it, from another thread.</summary>
    public T Invoke<T>(Func<Task<T>> work)
    {
        var done = new TaskCompletionSource<T>();
        Dispatch(async () =>
        {
            try { done.SetResult(await work()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    private sealed class Context(UiThread ui) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => ui.Dispatch(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (!ui.IsDispatchRequired) d(state);
            else ui.Invoke(() => { d(state); return Task.FromResult(true); });
        }
        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class Timer(UiThread ui) : IDispatcherTimer
    {
        private CancellationTokenSource _run;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _run != null;
        public event EventHandler Tick;

        public void Start()
        {
            if (IsRunning) return;
            var run = _run = new CancellationTokenSource();
            _ = Loop(run.Token);
        }

        public void Stop()
        {
            _run?.Cancel();
            _run = null;
        }

        private async Task Loop(CancellationToken ct)
        {
            do
            {
                try { await Task.Delay(Interval, ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { return; }
                ui.Dispatch(() => { if (!ct.IsCancellationRequested) Tick?.Invoke(this, EventArgs.Empty); });
            } while (IsRepeating && !ct.IsCancellationRequested);
            ui.Dispatch(() => { if (!ct.IsCancellationRequested) _run = null; });
        }
    }
}
