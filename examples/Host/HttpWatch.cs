// Counts the app's HTTP calls in flight (from the runtime's HttpClient diagnostics), so the host can wait for them.
using System.Diagnostics;

namespace Host;

sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    static int inFlight;
    static IDisposable subscription;

    static long lastChange;

    /// <summary>No call in flight, and none started or ended for <paramref name="quiet"/>.</summary>
    public static bool IsQuiet(TimeSpan quiet) =>
        Volatile.Read(ref inFlight) == 0 && Environment.TickCount64 - Interlocked.Read(ref lastChange) >= quiet.TotalMilliseconds;

    public static void Start() => subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

    public void OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener")
            listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
    }

    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
            Interlocked.Increment(ref inFlight);
        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
            Interlocked.Decrement(ref inFlight);
        Interlocked.Exchange(ref lastChange, Environment.TickCount64);
    }

    public void OnCompleted() { }

    public void OnError(Exception error) { }
}
