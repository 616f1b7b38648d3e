// Replacement backend: the five timers of a user, kept on the server; Stop turns a timer into an hour entry.
using System.Globalization;

namespace LanvoLixApi;

public enum TimerState
{
    Running,
    Paused,
    Finished
}

/// <summary>A timer as the app posts it (LanvoLix.Timer); one per user and Sequence 1..5.</summary>
public class Timer
{
    public Guid Id { get; set; }
    public TimerState State { get; set; }
    public DateTime Created { get; set; }
    public string ApplicationUserId { get; set; }
    public List<TimerInterval> TimerIntervals { get; set; } = new();
    public Guid ProjectId { get; set; }
    public Guid? ParentProjectId { get; set; }
    public Guid? ActivityId { get; set; }
    public Guid? HourlyRateId { get; set; }
    public string Comment { get; set; }
    public bool Travel { get; set; }
    public DateTime StopDateTime { get; set; }
    public string Progress { get; set; }
    public string TimeZone { get; set; }
    public long UtcTimeOffSet { get; set; }
    public bool StoreStartEndTime { get; set; }
    public int Sequence { get; set; }
    public string LocationStartTime { get; set; }
    public string LocationEndTime { get; set; }

    /// <summary>The time run so far: every interval, the open one up to now.</summary>
    public TimeSpan Elapsed(DateTime utcNow) =>
        TimerIntervals.Aggregate(TimeSpan.Zero, (sum, i) => sum + ((i.EndTime == DateTime.MaxValue ? utcNow : i.EndTime) - i.StartTime));

    public TimerInterval OpenInterval() => TimerIntervals.FirstOrDefault(i => i.EndTime == DateTime.MaxValue);
}

/// <summary>One running stretch of a timer, in UTC; EndTime is DateTime.MaxValue while it runs.</summary>
public class TimerInterval
{
    public Guid Id { get; set; }
    public Guid TimerId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}

public partial class Store
{
    public static readonly TimeSpan TimerLifetime = TimeSpan.FromDays(7);

    public List<Timer> Timers { get; set; } = new();

    /// <summary>Timers older than a week are removed.</summary>
    public void RemoveOldTimers() => Timers.RemoveAll(t => t.Created < DateTime.UtcNow - TimerLifetime);

    /// <summary>The signed-in user's timer with that id.</summary>
    public Timer FindTimer(Guid id, User user)
    {
        RemoveOldTimers();
        return Timers.FirstOrDefault(t => t.Id == id && string.Equals(t.ApplicationUserId, user.Id, StringComparison.OrdinalIgnoreCase));
    }
}

public static class TimerEndpoints
{
    static DateTime Utc(DateTime time) => time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);

    /// <summary>A UTC time on the app's wall clock: its time zone when the server knows it, else its offset.</summary>
    static DateTime Local(DateTime utc, string timeZone, long offsetTicks)
    {
        try
        {
            return TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.FindSystemTimeZoneById(timeZone));
        }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException or ArgumentNullException)
        {
            return DateTime.SpecifyKind(utc.AddTicks(offsetTicks), DateTimeKind.Unspecified);
        }
    }

    /// <summary>A Running or Paused change of a timer: the state check and the interval change.</summary>
    static IResult Change(Store store, HttpContext ctx, Guid id, TimerState from, Action<Timer> change)
    {
        lock (store)
        {
            var timer = store.FindTimer(id, ctx.CurrentUser());
            if (timer == null)
                return Results.NotFound("Timer not found");
            if (timer.State == from)
                change(timer);
            return Results.Ok(true);
        }
    }

    public static void MapTimer(this RouteGroupBuilder api)
    {
        api.MapPost("/Timer/v2", (Store store, HttpContext ctx, Timer timer) =>
        {
            if (timer.Sequence is < 1 or > 5)
                return Results.BadRequest("Sequence must be 1 to 5");
            var user = ctx.CurrentUser();
            lock (store)
            {
                timer.ApplicationUserId = user.Id;
                timer.Created = Utc(timer.Created);
                timer.State = TimerState.Running;
                timer.TimerIntervals ??= new();
                foreach (var interval in timer.TimerIntervals)
                {
                    interval.TimerId = timer.Id;
                    interval.StartTime = Utc(interval.StartTime);
                }
                // One timer a slot: a new start replaces what the slot held.
                store.Timers.RemoveAll(t => t.Id == timer.Id
                    || (t.Sequence == timer.Sequence && string.Equals(t.ApplicationUserId, user.Id, StringComparison.OrdinalIgnoreCase)));
                store.Timers.Add(timer);
                return Results.Ok(true);
            }
        });

        // "H:MM:SS", the hours may pass 23.
        api.MapGet("/Timer/GetProgress/{id:guid}", (Store store, HttpContext ctx, Guid id) =>
        {
            lock (store)
            {
                var timer = store.FindTimer(id, ctx.CurrentUser());
                if (timer == null)
                    return Results.NotFound();
                var elapsed = timer.Elapsed(DateTime.UtcNow);
                return Results.Ok($"{(int)elapsed.TotalHours:D2}:{elapsed.Minutes:D2}:{elapsed.Seconds:D2}");
            }
        });

        api.MapPost("/Timer/Pause/{id:guid}", (Store store, HttpContext ctx, Guid id) =>
            Change(store, ctx, id, TimerState.Running, timer =>
            {
                timer.OpenInterval()!.EndTime = DateTime.UtcNow;
                timer.State = TimerState.Paused;
            }));

        api.MapPost("/Timer/Continue/{id:guid}", (Store store, HttpContext ctx, Guid id) =>
            Change(store, ctx, id, TimerState.Paused, timer =>
            {
                timer.TimerIntervals.Add(new TimerInterval { Id = Guid.NewGuid(), TimerId = timer.Id, StartTime = DateTime.UtcNow, EndTime = DateTime.MaxValue });
                timer.State = TimerState.Running;
            }));

        api.MapPost("/Timer/Cancel/{id:guid}", (Store store, HttpContext ctx, Guid id) =>
        {
            lock (store)
            {
                var timer = store.FindTimer(id, ctx.CurrentUser());
                if (timer == null)
                    return Results.NotFound("Timer not found");
                store.Timers.Remove(timer);
                return Results.Ok(true);
            }
        });

        // The request carries only the stop: the project and the rest come from the stored timer.
        api.MapPost("/Timer/Stop", (Store store, HttpContext ctx, Timer stop) =>
        {
            var user = ctx.CurrentUser();
            lock (store)
            {
                var timer = store.FindTimer(stop.Id, user);
                if (timer == null)
                    return Results.NotFound("Timer not found");
                var stopTime = stop.StopDateTime == default ? DateTime.UtcNow : Utc(stop.StopDateTime);
                if (timer.OpenInterval() is { } open)
                    open.EndTime = stopTime;

                var elapsed = timer.Elapsed(stopTime);
                var start = timer.TimerIntervals.Count > 0 ? timer.TimerIntervals.Min(i => i.StartTime) : stopTime;
                var localStart = Local(start, stop.TimeZone, stop.UtcTimeOffSet);
                var entry = new HoursEntry
                {
                    Id = Guid.NewGuid(),
                    ApplicationUserId = timer.ApplicationUserId,
                    ProjectId = timer.ProjectId,
                    ParentProjectId = timer.ParentProjectId == Guid.Empty ? null : timer.ParentProjectId,
                    ActivityId = timer.ActivityId,
                    HourlyRateId = timer.HourlyRateId,
                    Date = localStart.Date,
                    Comment = stop.Comment ?? timer.Comment,
                    Travel = stop.Travel,
                    TimeZone = stop.TimeZone,
                    UtcTimeOffSet = stop.UtcTimeOffSet,
                    EntryCreated = DateTime.Now,
                    LocationStartTime = timer.LocationStartTime,
                    LocationEndTime = stop.LocationEndTime,
                };
                if (stop.StoreStartEndTime)
                {
                    // Begin and end on the wall clock, to the minute; the paused time becomes the break.
                    var localStop = Local(stopTime, stop.TimeZone, stop.UtcTimeOffSet);
                    entry.StartTime = localStart.AddTicks(-(localStart.Ticks % TimeSpan.TicksPerMinute));
                    entry.EndTime = localStop.AddTicks(-(localStop.Ticks % TimeSpan.TicksPerMinute));
                    var pausedMinutes = (int)Math.Round((stopTime - start - elapsed).TotalMinutes);
                    entry.BreakTime = pausedMinutes > 0 ? pausedMinutes : null;
                }
                else
                {
                    entry.Hours = (int)elapsed.TotalMinutes / 60;
                    entry.Minutes = (int)elapsed.TotalMinutes % 60;
                }
                store.HoursEntries.Add(entry);
                store.Timers.Remove(timer);
                return Results.Ok(true);
            }
        });

        // An empty, finished timer when the slot is free: the app reads the answer without a check.
        api.MapGet("/Timer/{userId}/{sequence:int}", (Store store, HttpContext ctx, string userId, int sequence) =>
        {
            lock (store)
            {
                store.RemoveOldTimers();
                var timer = store.Timers.FirstOrDefault(t => t.Sequence == sequence && string.Equals(t.ApplicationUserId, userId, StringComparison.OrdinalIgnoreCase));
                return Results.Ok(timer ?? new Timer { Sequence = sequence, State = TimerState.Finished });
            }
        });

        api.MapPut("/Timer/UpdateStartTime/{id:guid}", (Store store, HttpContext ctx, Guid id, string startTime) =>
        {
            if (!DateTimeOffset.TryParse(startTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var newStart))
                return Results.BadRequest("startTime is not a time");
            lock (store)
            {
                var timer = store.FindTimer(id, ctx.CurrentUser());
                if (timer == null)
                    return Results.NotFound("Timer not found");
                var first = timer.TimerIntervals.OrderBy(i => i.StartTime).FirstOrDefault();
                if (first == null || newStart.UtcDateTime > (first.EndTime == DateTime.MaxValue ? DateTime.UtcNow : first.EndTime))
                    return Results.BadRequest("The start must lie before the end of the first interval");
                first.StartTime = newStart.UtcDateTime;
                return Results.Ok(true);
            }
        });
    }
}
