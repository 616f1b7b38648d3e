/*
 * Exercises the hours screen: adding, updating and deleting entries, start and end times, the
 * demo, and the lock an approved period puts on entries. The constructor runs before each test and
 * clears every hours entry in the shared store, and Seed adds entries for today under the
 * Renovation and Painting ids. Totals are checked through the label that sums the visible rows in
 * hours and minutes.
 */
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;

namespace LanvoLix.Tests;

public class HoursTests : AppTest
{
    const string User = "0b000000-0000-4000-8000-000000000003";
    static readonly Guid Renovation = Guid.Parse("0c000000-0000-4000-8000-000000000001"), Painting = Guid.Parse("0c000000-0000-4000-8000-000000000002");
    readonly Store store;

    public HoursTests(Backend backend) : base(backend)
    {
        store = backend.Server.Services.GetRequiredService<Store>();
        lock (store)
            store.HoursEntries.Clear();
    }

    /// <summary>
    /// Each seeded entry gets an EntryCreated one minute later for every entry already stored, so
    /// entries seeded in turn have distinct creation times.
    /// </summary>
    void Seed(string comment, int hours, int minutes)
    {
        lock (store)
            store.HoursEntries.Add(new LanvoLixApi.HoursEntry
            {
                Id = Guid.NewGuid(), ApplicationUserId = User, ParentProjectId = Renovation, ProjectId = Painting,
                Hours = hours, Minutes = minutes, Date = DateTime.Today, Comment = comment, EntryCreated = DateTime.Now.AddMinutes(store.HoursEntries.Count),
            });
    }

    /// <summary>
    /// Signing in lands on the hours list, so no menu step follows.
    /// </summary>
    Task<string> OpenHours() => SignIn("user@acme.example", "User#2024");

    [Fact]
    public async Task AddedEntriesShowAsRowsWithTheirTotal()
    {
        await OpenHours();
        Assert.Contains("alert Error: Select a project.", await Run("tap Add", "tap Save"));

        var screen = await Run("answer OK", "pick Select a project = Office Renovation", "pick Select a subproject = Painting",
            "pick Select a location = Head office", "pick Hours = 2", "pick Minutes = 30", "type Comment = walls", "tap Save");
        Assert.Contains("row 1: Office Renovation | - | Painting |", screen);
        Assert.Contains("| walls | 02:30", screen);

        screen = await Run("tap Add", "pick Select a project = Garden Works", "pick Select a subproject = Paving",
            "pick Select a location = Site Utrecht", "pick Hours = 1", "pick Minutes = 45", "tap Save");
        Assert.Contains("row 2: Garden Works | - | Paving |", screen);
        // The label sums both rows: 02:30 plus 01:45 gives 04:15.
        Assert.Contains("label: 04:15", screen);
    }

    [Fact]
    public async Task BeginEndEntriesCountTheirSpanLessTheBreak()
    {
        Seed("morning", 2, 30);
        await OpenHours();
        await Run("menu Settings", "switch Enter start and end times = on", "menu Hours", "tap Add",
            "pick Select a project = Office Renovation", "pick Select a subproject = Electrical", "pick Select a location = Head office");
        // An end time before the start is refused. After the alert only the end time is retyped,
        // so the start stays 14:00.
        Assert.Contains("alert Error: The end time must be after the start time.", await Run("time Start time = 14:00", "time End time = 13:00", "tap Save"));

        var screen = await Run("answer OK", "time End time = 16:15", "tap Save");
        Assert.Contains("| 30m break |", screen);
        // 14:00 to 16:15 spans 02:15, and the 30-minute break shown in the row brings it to 01:45.
        // Added to the seeded 02:30, that gives a total of 04:15.
        Assert.Contains("| 01:45", screen);
        Assert.Contains("label: 04:15", screen);
    }

    [Fact]
    public async Task UpdateOpensTheSelectedEntryFilledIn()
    {
        Seed("walls", 2, 30);
        await OpenHours();
        Assert.Contains("alert Update: Select an entry to modify.", await Run("tap Update"));

        var screen = await Run("answer OK", "tap walls", "tap Update");
        Assert.Contains("picker Select a subproject: Painting", screen);
        Assert.Contains("entry Comment: walls", screen);

        // The seeded entry has no location, so one is picked before saving. Only the hour changes,
        // so 02:30 becomes 03:30.
        screen = await Run("pick Select a location = Head office", "pick Hours = 3", "tap Save");
        Assert.Contains("| walls | 03:30", screen);
        Assert.Contains("label: 03:30", screen);
    }

    [Fact]
    public async Task DeleteRemovesTheSelectedRow()
    {
        Seed("walls", 2, 30);
        Seed("doors", 1, 0);
        await OpenHours();

        var screen = await Run("tap doors", "tap Delete", "answer Yes");
        Assert.DoesNotContain("doors", screen);
        // Deleting doors (01:00) leaves only walls, so the total falls to 02:30.
        Assert.Contains("label: 02:30", screen);
    }

    [Fact]
    public async Task TheDemoWarnsAndTakesDecimalHours()
    {
        // The demo is opened without signing in, and its hours field takes a decimal: 1.5 hours
        // shows as 01:30.
        var screen = await Run("menu Try the demo");
        Assert.Contains("label: This is a demo", screen);

        screen = await Run("tap Add", "pick Select a project = Demo Project", "pick Select a location = Demo office", "type Hours = 1.5", "tap Save");
        Assert.Contains("row 1: Demo Project |", screen);
        Assert.Contains("label: 01:30", screen);
    }

    [Fact]
    public async Task AnApprovedPeriodLocksItsEntries()
    {
        Seed("walls", 2, 30);
        PeriodMark mark;
        lock (store)
        {
            // The approval goes to whichever of the organisation's periods covers today, the date
            // the seeded entry carries.
            var period = store.PeriodsOf(store.FindUser(User).OrganisationId).First(p => p.StartDate <= DateTime.Today && p.EndDate >= DateTime.Today);
            store.PeriodApprovals.Add(mark = new PeriodMark { PeriodId = period.Id, UserId = Guid.Parse(User) });
        }
        try
        {
            var screen = await OpenHours();
            Assert.Contains("label: The selected date is in an approved period.", screen);
            Assert.Contains("button: Add [disabled]", screen);

            screen = await Run("tap walls");
            Assert.Contains("label: This entry has been approved and can no longer be changed.", screen);
            Assert.Contains("button: Update [disabled]", screen);
        }
        finally
        {
            // The mark is removed in finally because the backend and its store outlive this test.
            lock (store)
                store.PeriodApprovals.Remove(mark);
        }
    }
}
