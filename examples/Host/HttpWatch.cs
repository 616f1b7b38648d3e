// Counts the app's HTTP calls in flight (from the runtime's HttpClient telemetry, each call from its start until its
// answer has been read), so the host can wait for them.
using System.Diagnostics.Tracing;

namespace Host;

sealed class HttpWatch : EventListener
{
    static int inFlight;
    static long lastChange;
    static HttpWatch listener;

    /// <summary>No call in flight, and none started or ended for <paramref name="quiet"/>.</summary>
    public static bool IsQuiet(TimeSpan quiet) =>
        Volatile.Read(ref inFlight) == 0 && Environment.TickCount64 - Interlocked.Read(ref lastChange) >= quiet.TotalMilliseconds;

    public static void Start() => listener ??= new HttpWatch();

    protected override void OnEventSourceCreated(EventSource source)
    {
        if (source.Name == "System.Net.Http")
            EnableEvents(source, EventLevel.Informational);
    }

    protected override void OnEventWritten(EventWrittenEventArgs e)
    {
        if (e.EventName == "RequestStart")
            Interlocked.Increment(ref inFlight);
        else if (e.EventName == "RequestStop")
            Interlocked.Decrement(ref inFlight);
        else
            return;
        Interlocked.Exchange(ref lastChange, Environment.TickCount64);
    }
}
