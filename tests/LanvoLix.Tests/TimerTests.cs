/*
 * Checks the timer screen. Timers are either seeded into the shared Store, running or paused with
 * one interval, or started through the tabs. The tests cover starting, pausing, cancelling, moving
 * the start, stopping into an hour entry, restoring tabs, and cancelling timers whose project can
 * no longer be used. The constructor clears timers and hour entries so that store counts reflect
 * one test only.
 */
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;

namespace LanvoLix.Tests;

using TimerInterval = LanvoLixApi.TimerInterval;
using TimerState = LanvoLixApi.TimerState;

public class TimerTests : AppTest
{
    const string User = "0b000000-0000-4000-8000-000000000003";
    /// <summary>
    /// The seeded project, subproject and activity that the pickers show as Office Renovation,
    /// Painting and Preparation.
    /// </summary>
    static readonly Guid Renovation = Guid.Parse("0c000000-0000-4000-8000-000000000001"), Painting = Guid.Parse("0c000000-0000-4000-8000-000000000002"),
        Preparation = Guid.Parse("0d000000-0000-4000-8000-000000000002");
    readonly Store store;

    public TimerTests(Backend backend) : base(backend)
    {
        store = backend.Server.Services.GetRequiredService<Store>();
        lock (store)
        {
            store.Timers.Clear();
            store.HoursEntries.Clear();
        }
    }

    /// <summary>A timer of the user on Office Renovation / Painting / Preparation that started the given minutes ago.</summary>
    LanvoLixApi.Timer Seed(int sequence, int minutesAgo, TimerState state = TimerState.Running)
    {
        // UTC, because stored interval times are compared in UTC further down.
        var start = DateTime.UtcNow.AddMinutes(-minutesAgo);
        var timer = new LanvoLixApi.Timer
        {
            Id = Guid.NewGuid(), ApplicationUserId = User, Created = start, Sequence = sequence, State = state,
            ParentProjectId = Renovation, ProjectId = Painting, ActivityId = Preparation,
        };
        // A running timer's only interval ends at DateTime.MaxValue; any other state ends it now.
        // So Seed(2, 5, Paused) holds five minutes and shows 00:05:00.
        timer.TimerIntervals.Add(new TimerInterval { Id = Guid.NewGuid(), TimerId = timer.Id, StartTime = start, EndTime = state == TimerState.Running ? DateTime.MaxValue : DateTime.UtcNow });
        lock (store)
            store.Timers.Add(timer);
        return timer;
    }

    async Task<string> OpenTimers()
    {
        await SignIn("user@acme.example", "User#2024");
        return await Run("tap Timer");
    }

    [Fact]
    public async Task TwoSlotsRunAtOnceButNotOnTheSameProjectAndActivity()
    {
        await OpenTimers();
        Assert.Contains("alert Timer: Select a project.", await Run("tap play.png"));

        var screen = await Run("answer OK", "wait 2", "pick Select a project = Office Renovation", "pick Select a subproject = Painting",
            "pick Select an activity = Preparation", "tap play.png");
        Assert.Contains("label: Running", screen);

        screen = await Run("tab Timer 2", "pick Select a project = Office Renovation", "pick Select a subproject = Painting",
            "pick Select an activity = Preparation", "tap play.png");
        // The same project and activity in the second slot is refused while the first timer runs.
        Assert.Contains("alert Timer: A timer is already running for this project and activity.", screen);

        // Changing only the subproject to Electrical is enough for the second slot to start.
        screen = await Run("answer OK", "wait 2", "pick Select a subproject = Electrical", "tap play.png", "wait 1");
        Assert.Contains("label: Running", screen);
        lock (store)
            Assert.Equal(new[] { 1, 2 }, store.Timers.Select(t => t.Sequence).OrderBy(s => s));
    }

    [Fact]
    public async Task PauseHoldsTheClockAndContinueGoesOnFromTheServer()
    {
        Seed(1, 10);
        Assert.Contains("label: 00:10:", await OpenTimers());

        var screen = await Run("tap pause.png", "wait 2");
        Assert.Contains("label: Paused", screen);
        // The clock line is captured after pausing and must be unchanged one second later.
        var paused = screen.Split('\n').First(l => l.StartsWith("label: 00:10:"));
        Assert.Contains(paused, await Run("wait 1"));

        screen = await Run("tap play.png", "wait 1");
        Assert.Contains("label: Running", screen);
        lock (store)
            Assert.Equal(2, store.Timers.Single().TimerIntervals.Count);
    }

    [Fact]
    public async Task CancelRemovesTheTimerWithoutAnEntry()
    {
        Seed(1, 5);
        await OpenTimers();

        var screen = await Run("tap delete.png", "answer Yes");
        Assert.StartsWith("== Hours ==", screen);
        lock (store)
        {
            Assert.Empty(store.Timers);
            Assert.Empty(store.HoursEntries);
        }
        screen = await Run("tap Timer");
        // Back on Timer the project pick remains, but the Update start time button is gone.
        Assert.Contains("picker Select a project: Office Renovation\n", screen);
        Assert.DoesNotContain("Update start time", screen);
    }

    [Fact]
    public async Task TheStartMovesOnlyIntoThePast()
    {
        var timer = Seed(1, 2);
        await OpenTimers();
        // A start time later than now is refused.
        Assert.Contains("alert Timer: The new start time must be in the past.", await Run("tap Update start time", "time Start time = 23:59", "tap OK"));

        // Half an hour back, or to midnight early in the day.
        var start = DateTime.Now.AddMinutes(-30) < DateTime.Today ? DateTime.Today : DateTime.Now.AddMinutes(-30);
        await Run("answer OK", "tap Update start time", $"time Start time = {start:HH:mm}", "tap OK");
        lock (store)
            Assert.Equal(start.Date.Add(new TimeSpan(start.Hour, start.Minute, 0)).ToUniversalTime(), timer.TimerIntervals.Single().StartTime);
    }

    [Fact]
    public async Task StopTurnsTheTimerIntoAnHourEntry()
    {
        // Capped at the minutes since midnight so the seeded start stays today. At 00:40 it is 40;
        // otherwise it is 75, which the entry shows as 01:15.
        var minutes = Math.Min(75, (int)DateTime.Now.TimeOfDay.TotalMinutes);
        Seed(1, minutes);
        await OpenTimers();
        await Run("tap stop.png");
        // A 141-character comment is refused with an alert giving its length.
        Assert.Contains("alert Error: The comment has 141 characters", await Run($"type Comment = {new string('x', 141)}", "tap Save"));

        var screen = await Run("answer OK", "type Comment = timed", "tap Save");
        Assert.StartsWith("== Hours ==", screen);
        Assert.Contains($"| Preparation | timed | {minutes / 60:00}:{minutes % 60:00}", screen);
        lock (store)
            Assert.Empty(store.Timers);
    }

    [Fact]
    public async Task ATabRestoresItsTimerFromTheServer()
    {
        Seed(2, 5, TimerState.Paused);
        // The third slot's timer has no activity, which the restored tab shows as None.
        Seed(3, 5, TimerState.Paused).ActivityId = null;
        await OpenTimers();

        var screen = await Run("tab Timer 2");
        Assert.Contains("picker Select a subproject: Painting [disabled]", screen);
        Assert.Contains("label: 00:05:00", screen);
        Assert.Contains("label: Paused", screen);
        Assert.Contains("picker Select an activity: None", await Run("tab Timer 3"));
    }

    [Fact]
    public async Task ARunningTimerOnAnInactiveSubprojectIsCancelled()
    {
        Seed(1, 5);
        // Changed on the shared store, which the constructor does not reset, so finally restores
        // it.
        var painting = store.FindProject(Painting);
        painting.Active = false;
        try
        {
            await OpenTimers();
        }
        finally
        {
            painting.Active = true;
        }
        lock (store)
            Assert.Empty(store.Timers);
    }

    [Fact]
    public async Task ARunningTimerOnAProjectThatIsGoneIsCancelled()
    {
        // The subproject id points at no project, and subprojects are switched off for the
        // organisation.
        Seed(1, 5).ProjectId = Guid.NewGuid();
        var organisation = store.Organisations.First(o => o.Name == "Acme Installations");
        organisation.SubprojectsEnabled = false;
        try
        {
            await OpenTimers();
        }
        finally
        {
            organisation.SubprojectsEnabled = true;
        }
        lock (store)
            Assert.Empty(store.Timers);
    }
}
