// Stands in for the phone's UI thread: one thread with a work queue, its SynchronizationContext, and MAUI's dispatcher on it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace DeviceStub;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    int running;
    long lastBusy = Environment.TickCount64;

    internal readonly List<VirtualTimer> Timers = new();

    /// <summary>The time that the dispatcher timers have seen pass (moved by <see cref="AdvanceAsync"/>).</summary>
    public TimeSpan Clock { get; private set; }

    /// <summary>Exceptions that escaped queued work, such as an async void handler's.</summary>
    public event Action<Exception> Unhandled;

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == thread;

    /// <summary>No work queued or running for at least <paramref name="quiet"/>.</summary>
    public bool IsIdle(TimeSpan quiet) =>
        queue.Count == 0 && Volatile.Read(ref running) == 0 && Environment.TickCount64 - Interlocked.Read(ref lastBusy) >= quiet.TotalMilliseconds;

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in queue.GetConsumingEnumerable())
        {
            Volatile.Write(ref running, 1);
            try
            {
                work();
            }
            catch (Exception e)
            {
                Unhandled?.Invoke(e);
            }
            finally
            {
                Interlocked.Exchange(ref lastBusy, Environment.TickCount64);
                Volatile.Write(ref running, 0);
            }
        }
    }

    public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs <paramref name="func"/> on the UI thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> func) => IsCurrent ? func() : Queue(func, TaskCreationOptions.None).GetAwaiter().GetResult();

    public void Invoke(Action action) => Invoke(() => { action(); return true; });

    /// <summary>Runs <paramref name="func"/> on the UI thread; the caller goes on off the UI thread.</summary>
    public Task<T> InvokeAsync<T>(Func<T> func) => Queue(func, TaskCreationOptions.RunContinuationsAsynchronously);

    Task<T> Queue<T>(Func<T> func, TaskCreationOptions options)
    {
        var done = new TaskCompletionSource<T>(options);
        queue.Add(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task;
    }

    public bool IsDispatchRequired => !IsCurrent;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => queue.Add(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new VirtualTimer(this);

    public IDispatcher GetForCurrentThread() => this;

    /// <summary>
    /// Moves the timers' clock on by <paramref name="span"/>: every running timer ticks (on the UI thread) as often
    /// as its interval fits, in time order. Before each tick <paramref name="before"/> gets the tick's offset from
    /// the start, so the caller can let that much real time pass first.
    /// </summary>
    public async Task AdvanceAsync(TimeSpan span, Func<TimeSpan, Task> before)
    {
        var start = await InvokeAsync(() => Clock);
        var end = start + span;
        while (await InvokeAsync(() => Timers.Where(t => t.IsRunning).OrderBy(t => t.Due).FirstOrDefault()) is { } next && next.Due <= end)
        {
            await before(next.Due - start);
            await InvokeAsync(() =>
            {
                if (!next.IsRunning)
                    return false;
                Clock = next.Due;
                next.Fire();
                return true;
            });
        }
        await InvokeAsync(() => Clock = end);
    }
}

sealed class VirtualTimer(UiThread ui) : IDispatcherTimer
{
    public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(1);
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning { get; private set; }
    public TimeSpan Due { get; private set; }
    public event EventHandler Tick;

    public void Start()
    {
        if (IsRunning)
            return;
        IsRunning = true;
        Due = ui.Clock + (Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1));
        if (!ui.Timers.Contains(this))
            ui.Timers.Add(this);
    }

    public void Stop()
    {
        IsRunning = false;
        ui.Timers.Remove(this);
    }

    public void Fire()
    {
        if (IsRepeating)
            Due += Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
        else
            Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }
}
