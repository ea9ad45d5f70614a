// Stands in for Android's main (UI) thread and its Looper under MAUI's Android platform: one thread that
// runs queued work in order, a SynchronizationContext so awaits resume on it, MAUI's dispatcher over it,
// and MainThread. After each batch of work it runs the platform's pass (building the page that Shell
// navigated to), as Android's frame callback would.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;

namespace AndroidHost;

sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;
    long _lastWork = Environment.TickCount64;

    /// <summary>Runs when the queue has run dry (the platform's layout/render pass).</summary>
    public Action? Pass;
    /// <summary>An exception that escaped to the loop (an async void handler's, for instance).</summary>
    public Action<Exception>? Crashed;

    public UiThread()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    public bool IsUiThread => Thread.CurrentThread == _thread;
    public bool IsQuiet(int ms) => _queue.Count == 0 && Environment.TickCount64 - Interlocked.Read(ref _lastWork) >= ms;

    public void MakeCurrent()
    {
        DispatcherProvider.SetCurrent(this);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new Func<bool>(() => IsUiThread), new Action<Action>(a => Dispatch(a))]);
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            Run(work);
            if (_queue.Count == 0 && Pass != null) Run(Pass);
            Interlocked.Exchange(ref _lastWork, Environment.TickCount64);
        }
    }

    void Run(Action work)
    {
        try { work(); }
        catch (Exception e) { Crashed?.Invoke(e); }
    }

    public void Stop() => _queue.CompleteAdding();

    public bool Dispatch(Action action)
    {
        Interlocked.Exchange(ref _lastWork, Environment.TickCount64);
        return !_queue.IsAddingCompleted && _queue.TryAdd(action);
    }

    public Task<T> Invoke<T>(Func<T> f)
    {
        if (IsUiThread) return Task.FromResult(f());
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!Dispatch(() => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } }))
            done.SetException(new InvalidOperationException("The device is stopped."));
        return done.Task;
    }

    // SynchronizationContext: awaits on the UI thread come back here.
    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));

    // IDispatcher / IDispatcherProvider: threads other than the UI thread have no dispatcher, as on Android.
    public bool IsDispatchRequired => !IsUiThread;
    public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    public IDispatcher? GetForCurrentThread() => IsUiThread ? this : null;
}
