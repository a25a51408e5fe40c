// Stands in for Android's main looper (the app's UI thread) and MAUI's Android dispatcher: one thread
// runs the app's work in order, and async code resumes on it through its SynchronizationContext.
// It also tells when the app is quiet: nothing queued or running, no HTTP request out, for a moment.
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using Microsoft.Maui.Dispatching;

namespace Android.OS;

public sealed class Looper : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<(SendOrPostCallback Work, object? State)> _queue = new();
    private readonly Thread _thread;
    private readonly MeterListener _http = new();
    private readonly List<Action> _idleHandlers = new();
    private int _pending, _requests;
    private long _lastActivity = Environment.TickCount64;

    public Looper()
    {
        // The app's HTTP calls, counted through .NET's own HttpClient metrics.
        _http.InstrumentPublished = (instrument, listener) =>
        {
            if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
                listener.EnableMeasurementEvents(instrument);
        };
        _http.SetMeasurementEventCallback<long>((_, change, _, _) => { Interlocked.Add(ref _requests, (int)change); Touch(); });
        _http.Start();
        _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    /// <summary>An exception the app left uncaught on the main thread.</summary>
    public event Action<Exception>? Crashed;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public override void Post(SendOrPostCallback work, object? state)
    {
        Interlocked.Increment(ref _pending);
        Touch();
        _queue.Add((work, state));
    }

    public override void Send(SendOrPostCallback work, object? state) => Invoke(() => work(state));

    public override SynchronizationContext CreateCopy() => this;

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref _pending);
        Task.Delay(delay).ContinueWith(_ => { Dispatch(action); Interlocked.Decrement(ref _pending); });
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;

    /// <summary>Runs the function on the main thread and waits for it, as a caller from another thread.</summary>
    public T Invoke<T>(Func<T> function)
    {
        if (!IsDispatchRequired) return function();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ => { try { done.SetResult(function()); } catch (Exception e) { done.SetException(e); } }, null);
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    /// <summary>Waits until nothing is queued, running or out on the network for a moment, at most <paramref name="max"/>.</summary>
    public async Task<bool> WaitUntilQuietAsync(TimeSpan max)
    {
        if (!IsDispatchRequired) throw new InvalidOperationException("The main thread can't wait for itself.");
        var end = Environment.TickCount64 + (long)max.TotalMilliseconds;
        while (Environment.TickCount64 < end)
        {
            if (Volatile.Read(ref _pending) == 0 && Volatile.Read(ref _requests) <= 0
                && Environment.TickCount64 - Interlocked.Read(ref _lastActivity) >= 250)
                return true;
            await Task.Delay(25).ConfigureAwait(false);
        }
        return false;
    }

    /// <summary>Runs the handler on the main thread each time its queue runs empty.</summary>
    public void AddIdleHandler(Action handler) => _idleHandlers.Add(handler);

    private void Touch() => Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var (work, state) in _queue.GetConsumingEnumerable())
        {
            Run(() => work(state));
            if (_queue.Count == 0)
                foreach (var handler in _idleHandlers.ToList()) Run(handler);
            Touch();
            Interlocked.Decrement(ref _pending);
        }
    }

    private void Run(Action work)
    {
        try { work(); }
        // On a phone this ends the app; here it is logged as Android would, and the phone goes on.
        catch (Exception e)
        {
            Console.Error.WriteLine($"E/AndroidRuntime: FATAL EXCEPTION: main\n{e}");
            Crashed?.Invoke(e);
        }
    }

    private sealed class Timer(Looper looper) : IDispatcherTimer
    {
        private System.Threading.Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new System.Threading.Timer(_ => looper.Dispatch(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
