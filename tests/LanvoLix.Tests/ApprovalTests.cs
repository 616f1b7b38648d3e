/*
 * Drives period approval and period completion through the app's screens against the shared
 * backend, and checks both the rendered screen text and the backend store. xUnit builds a fresh
 * instance for each test, so the constructor runs before every test. It clears all period
 * approvals and completed periods, then replaces this user's hours with two entries for today,
 * 07:30 and 01:15. Those entries give the 08:45 total the approver sees and the 8.75 decimal hours
 * the user sees on the completion list (8 + 45/60).
 */
using System.Globalization;
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;

namespace LanvoLix.Tests;

public class ApprovalTests : AppTest
{
    const string User = "0b000000-0000-4000-8000-000000000003";
    static readonly Guid Painting = Guid.Parse("0c000000-0000-4000-8000-000000000002"), PaintingWalls = Guid.Parse("0d000000-0000-4000-8000-000000000003"),
        Internal = Guid.Parse("0c000000-0000-4000-8000-000000000006"), Meeting = Guid.Parse("0d000000-0000-4000-8000-000000000008");
    /// <summary>The first day of this month's period, as the lists show it.</summary>
    static readonly string Period = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("M/d/yyyy", CultureInfo.InvariantCulture);
    readonly Store store;

    public ApprovalTests(Backend backend) : base(backend)
    {
        store = backend.Server.Services.GetRequiredService<Store>();
        lock (store)
        {
            store.PeriodApprovals.Clear();
            store.CompletedPeriods.Clear();
            store.HoursEntries.RemoveAll(e => e.ApplicationUserId == User);
            store.HoursEntries.Add(new LanvoLixApi.HoursEntry { Id = Guid.NewGuid(), ApplicationUserId = User, ProjectId = Painting, ActivityId = PaintingWalls, Hours = 7, Minutes = 30, Date = DateTime.Today });
            store.HoursEntries.Add(new LanvoLixApi.HoursEntry { Id = Guid.NewGuid(), ApplicationUserId = User, ProjectId = Internal, ActivityId = Meeting, Hours = 1, Minutes = 15, Date = DateTime.Today });
        }
    }

    [Fact]
    public async Task AnApproverApprovesAUsersHoursOfAPeriodAndWithdrawsIt()
    {
        await SignIn("admin@acme.example", "Admin#2024");
        Assert.Contains("alert Approve hours: Select a period first.", await Run("menu Approve hours", "tap Approve hours"));

        // answer OK dismisses the alert, and the period is then picked by the first-of-month text
        // that Period holds.
        var screen = await Run("answer OK", $"tap {Period}", "tap Approve hours", "tap Ursula User");
        Assert.Contains("Ursula User | 32 | 08:45 | check 08:45: off", screen);
        Assert.Contains("Office Renovation | 07:30 | - | Painting | 07:30 | - | Painting walls | 07:30 | - | Internal | 01:15 | - | Meeting | 01:15", screen);

        Assert.Contains("Ursula User | 32 | 08:45 | check 08:45: on", await Run("tap Approve"));
        // The approval is read back from the store itself, not only from the screen, and while it
        // stands the user's hours can't be edited.
        Assert.True(store.IsApproved(Guid.Parse(User), DateTime.Today));
        Assert.Contains("alert Update hours: The hours of an approved employee cannot be modified.", await Run("tap Ursula User", "tap Update hours"));

        Assert.Contains("Ursula User | 32 | 08:45 | check 08:45: off", await Run("answer OK", "tap Withdraw approval"));
        Assert.False(store.IsApproved(Guid.Parse(User), DateTime.Today));
    }

    [Fact]
    public async Task AUserCompletesAPeriodAndReopensIt()
    {
        await SignIn("user@acme.example", "User#2024");
        var screen = await Run("menu Mark period as completed", $"tap {Period}");
        Assert.Contains($"row 1: check: off [disabled] | {Period} - ", screen);
        Assert.Contains("| 8.75 | Office Renovation | 07:30 | - | Painting | 07:30 | - | Painting walls | 07:30 | - | Internal | 01:15 |", screen);

        Assert.Contains($"row 1: check: on [disabled] | {Period} - ", await Run("tap Complete period"));
        // Picking the period again and tapping Complete period a second time reopens it, so the
        // check returns to off.
        Assert.Contains($"row 1: check: off [disabled] | {Period} - ", await Run($"tap {Period}", "tap Complete period"));
    }

    [Fact]
    public async Task APeriodListTheServerRefusesIsEmpty()
    {
        await SignIn("user@acme.example", "User#2024");
        lock (store)
            store.AccessTokens.Clear();
        // The service is created directly rather than through the screens. With every access token
        // gone the backend refuses its request, and the test requires an empty list rather than an
        // exception.
        Assert.Empty(await new LanvoLix.Services.CompletePeriodService().GetPeriodList());
    }
}
