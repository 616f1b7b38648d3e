/*
 * Drives the leave screens end to end against the shared test backend. Tests either seed leave
 * requests and their days straight into the in-memory Store or create them through the screens,
 * then sign in, run text commands and check the returned screen text and the seeded objects. The
 * constructor empties both leave lists first. All dates are offsets from the Monday field; Shown
 * and Picked turn them into the text the rows print and the text date commands take.
 */
using System.Globalization;
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;

namespace LanvoLix.Tests;

public class LeaveTests : AppTest
{
    const string User = "0b000000-0000-4000-8000-000000000003";
    static readonly Guid Holiday = Guid.Parse("0d000000-0000-4000-8000-000000000010"), SpecialLeave = Guid.Parse("0d000000-0000-4000-8000-000000000012");
    /// <summary>A Monday one to two weeks ahead, inside the approved lists' default range.</summary>
    static readonly DateTime Monday = DateTime.Today.AddDays(7 + (8 - (int)DateTime.Today.DayOfWeek) % 7);
    /// <summary>
    /// The shared in-memory Store the backend serves from, taken from its service container.
    /// </summary>
    readonly Store store;

    public LeaveTests(Backend backend) : base(backend)
    {
        store = backend.Server.Services.GetRequiredService<Store>();
        // xUnit builds a new instance per test, so this clearing runs before each one.
        lock (store)
        {
            store.LeaveRequests.Clear();
            store.LeaveDays.Clear();
        }
    }

    /// <summary>
    /// Invariant culture keeps both formats independent of the machine's culture: rows print
    /// month/day/year without padding, and date commands take year-month-day.
    /// </summary>
    static string Shown(DateTime day) => day.ToString("M/d/yyyy", CultureInfo.InvariantCulture);

    static string Picked(DateTime day) => day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Adds a request of User from Monday+firstDay to Monday+lastDay, plus one LeaveDay per hours
    /// value on consecutive days from firstDay. For example, (0, 4, approved, 8, 7.5) gives a
    /// Monday-to-Friday request whose Monday has 8 hours and whose Tuesday has 7.5. With no hours
    /// the request has no days, and day dates are not checked against lastDay.
    /// </summary>
    LeaveRequest Seed(Guid activity, int firstDay, int lastDay, int status, params decimal[] hours)
    {
        var request = new LeaveRequest { Id = Guid.NewGuid(), ApplicationUserId = User, ActivityId = activity, StartDate = Monday.AddDays(firstDay), EndDate = Monday.AddDays(lastDay), Status = status };
        lock (store)
        {
            store.LeaveRequests.Add(request);
            for (int i = 0; i < hours.Length; i++)
                store.LeaveDays.Add(new LeaveDay { Id = Guid.NewGuid(), LeaveRequestId = request.Id, Date = Monday.AddDays(firstDay + i), Hours = hours[i] });
        }
        // Callers keep this reference and later read its Status to see what the screens changed.
        return request;
    }

    [Fact]
    public async Task AUserRequestsLeaveAndCannotOverlapAnOpenRequest()
    {
        await SignIn("user@acme.example", "User#2024");
        var screen = await Run("menu Request leave", "tap New", $"date Start date = {Picked(Monday)}", $"date End date = {Picked(Monday.AddDays(4))}",
            "pick Select an activity = Holiday", "type Comment = Winter", "tap Save");
        Assert.Contains($"row 1: {Shown(Monday)} - {Shown(Monday.AddDays(4))} | Holiday | Winter |", screen);

        // Starts on Monday+4, the first request's last day, so one shared day is enough to be
        // refused as an overlap.
        screen = await Run("tap New", $"date Start date = {Picked(Monday.AddDays(4))}", $"date End date = {Picked(Monday.AddDays(8))}", "pick Select an activity = Special leave", "tap Save");
        Assert.Contains("alert Error: This leave request overlaps with another open request.", screen);

        Assert.Contains("picker Select an activity: Holiday", await Run("answer OK", "tap Cancel", $"tap {Shown(Monday)}", "tap Update"));
        // Status is set in the store directly; while the request is rejected, Save is expected to
        // leave the edit form open.
        lock (store)
            store.LeaveRequests.Single().Status = Store.LeaveRejected;
        Assert.Contains("picker Select an activity: Holiday", await Run("tap Save"));
        lock (store)
            store.LeaveRequests.Single().Status = Store.LeaveOpen;
        Assert.Contains("label: There are no open leave requests.", await Run("tap Cancel", $"tap {Shown(Monday)}", "tap Delete", "answer Yes"));
        lock (store)
            Assert.Empty(store.LeaveRequests);
    }

    [Fact]
    public async Task AUserGivesAnOpenRequestItsDays()
    {
        Seed(Holiday, 0, 4, Store.LeaveOpen);
        await SignIn("user@acme.example", "User#2024");
        await Run("menu Request leave", $"tap {Shown(Monday)}", "tap Leave details", "tap Add");

        // Monday+5 is the Saturday after the Monday-to-Friday period, so both messages come back
        // together in one alert.
        var screen = await Run($"date Date = {Picked(Monday.AddDays(5))}", "type Hours = 8", "tap Save");
        Assert.Contains("alert Error: The date is outside the period of the leave request. The date falls on a weekend.", screen);

        // The 8 hours typed before stay in the form, so only the date is corrected before this
        // first Save.
        screen = await Run("answer OK", $"date Date = {Picked(Monday)}", "tap Save", "tap Add", $"date Date = {Picked(Monday.AddDays(1))}", "type Hours = 7.5", "tap Save");
        Assert.Contains($"row 1: {Shown(Monday)} | Monday | 8.0", screen);
        Assert.Contains($"row 2: {Shown(Monday.AddDays(1))} | Tuesday | 7.5", screen);
        Assert.DoesNotContain("row 2", await Run($"tap {Shown(Monday.AddDays(1))}", "tap Delete", "answer Yes"));

        Assert.Contains("alert Error: This date is already in the leave request.", await Run("tap Add", $"date Date = {Picked(Monday)}", "type Hours = 4", "tap Save"));
    }

    [Fact]
    public async Task AUserSeesApprovedLeaveAndTheHoursTakenOfItsDays()
    {
        // Only these two days count toward the 15.5 taken hours in the year row (8 + 7.5); the
        // open request's 8 hours below are left out.
        Seed(Holiday, 0, 4, Store.LeaveApproved, 8, 7.5m);
        Seed(SpecialLeave, 7, 7, Store.LeaveOpen, 8);
        await SignIn("user@acme.example", "User#2024");

        var screen = await Run("menu Request leave", "tab Approved");
        Assert.Contains($"row 1: Ursula User | {Shown(Monday)} - {Shown(Monday.AddDays(4))} | Holiday | check", screen);
        Assert.DoesNotContain("row 2", screen);

        var year = Monday.Year.ToString();
        screen = await Run("tab Overview", $"tap {year}");
        Assert.Contains($"{year} | 160 | 15.5 |", screen);
        Assert.Contains("Hours from the previous year", screen);
    }

    [Fact]
    public async Task AnApproverApprovesRejectsAndRetractsLeave()
    {
        var approved = Seed(Holiday, 0, 1, Store.LeaveOpen, 8);
        var rejected = Seed(SpecialLeave, 7, 7, Store.LeaveOpen);
        await SignIn("admin@acme.example", "Admin#2024");

        await Run("menu Approve leave", $"tap {Shown(Monday)}", "tap Approve");
        var screen = await Run("answer Yes", $"tap {Shown(Monday.AddDays(7))}", "tap Reject", "answer Yes");
        Assert.Contains("label: There are no open leave requests.", screen);
        Assert.Equal((Store.LeaveApproved, Store.LeaveRejected), (approved.Status, rejected.Status));

        Assert.Contains($"row 1: Ursula User | {Shown(Monday)} - {Shown(Monday.AddDays(1))} | Holiday", await Run("tab Approved"));
        Assert.Contains("label: There are no leave requests.", await Run($"tap {Shown(Monday)}", "tap Delete", "answer Yes"));
        // Deleting from the Approved tab sets the seeded request back to open.
        Assert.Equal(Store.LeaveOpen, approved.Status);
    }
}
