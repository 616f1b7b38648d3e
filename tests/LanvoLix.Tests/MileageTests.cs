/*
 * Checks the mileage screen. TravelDistanceEntry rows are seeded into the shared Store with the
 * distance already worked out, or added through the form, after the user opens Mileage tracking.
 * The tests check the list and its date filter, the approved-period lock, the add and edit forms,
 * and the vehicle service.
 */
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;

namespace LanvoLix.Tests;

public class MileageTests : AppTest
{
    const string User = "0b000000-0000-4000-8000-000000000003", Admin = "0b000000-0000-4000-8000-000000000002";
    static readonly Guid Garden = Guid.Parse("0c000000-0000-4000-8000-000000000004"), Paving = Guid.Parse("0c000000-0000-4000-8000-000000000005"), Van = Guid.Parse("1b000000-0000-4000-8000-000000000001"),
        Car = Guid.Parse("1b000000-0000-4000-8000-000000000002");
    readonly Store store;

    public MileageTests(Backend backend) : base(backend)
    {
        store = backend.Server.Services.GetRequiredService<Store>();
        lock (store)
            store.TravelDistances.Clear();
    }

    /// <summary>
    /// Amount is end minus start, so (100, 130) lists as 30. daysAgo moves Date back, and Created
    /// advances one minute per stored entry.
    /// </summary>
    void Seed(string user, Guid vehicle, decimal start, decimal end, int daysAgo = 0)
    {
        lock (store)
            store.TravelDistances.Add(new TravelDistanceEntry
            {
                Id = Guid.NewGuid(), ApplicationUserId = user, ParentProjectId = Garden, ProjectId = Paving, VehicleId = vehicle, StartValue = start, EndValue = end,
                Amount = end - start, Date = DateTime.Today.AddDays(-daysAgo), Created = DateTime.Now.AddMinutes(store.TravelDistances.Count),
            });
    }

    async Task<string> OpenMileage()
    {
        await SignIn("user@acme.example", "User#2024");
        return await Run("menu Mileage tracking");
    }

    [Fact]
    public async Task TheListShowsTheUsersEntriesAndLocksApprovedPeriods()
    {
        Seed(User, Van, 100, 130);
        // Forty days back lies outside the list's default range and only appears once From is
        // moved back (row 2 below); the Admin entry is left out of the first list.
        Seed(User, Car, 10, 15, daysAgo: 40);
        Seed(Admin, Car, 15, 99);
        var screen = await OpenMileage();
        Assert.Contains("row 1: Paving | 30 | ", screen);
        Assert.DoesNotContain("row 2", screen);

        // The test expects a date inside an approved period to show the notice and disable Add.
        screen = await RunInApprovedPeriod(store, User, $"date From = {DateTime.Today.AddDays(-40):yyyy-MM-dd}");
        Assert.Contains("row 2: Paving | 5 | ", screen);
        Assert.Contains("label: The selected date is in an approved period.\n", screen);
        Assert.Contains("button: Add [disabled]", screen);
    }

    [Fact]
    public async Task AddFillsTheVehiclesMileageAndSavesTheDistance()
    {
        Seed(User, Car, 400, 500, daysAgo: 3);
        await OpenMileage();
        // An empty Save lists the missing vehicle, project and mileages in one alert.
        Assert.Contains("alert Error: Select a vehicle. Select a project. Enter the start and end mileage", await Run("tap Add", "tap Save"));

        var screen = await Run("answer OK", "pick Select a vehicle = Van", "pick Select a project = Garden Works", "pick Select a subproject = Paving",
            "type Start mileage = 1000", "type End mileage = 1042.5", "type Comment = to site", "tap Save");
        // 42.5 is 1042.5 - 1000, and the start is printed with one decimal.
        Assert.Contains("row 1: Paving | 42.5 | " + DateTime.Today.ToString("yyyy-MM-dd") + " | 1000.0 - 1042.5 | Van | to site", screen);

        // A new entry takes its start mileage from the vehicle's last end value: 500 from the
        // seeded Car entry, then 1042.5 for the Van entry just saved.
        Assert.Contains("entry Start mileage: 500", await Run("tap Add", "pick Select a vehicle = Car"));
        Assert.Contains("entry Start mileage: 1042.5", await Run("pick Select a vehicle = Van"));
    }

    [Fact]
    public async Task UpdateAndDeleteTheSelectedEntry()
    {
        Seed(User, Van, 100, 130);
        Seed(User, Car, 10, 15);
        await OpenMileage();
        Assert.Contains("alert Update: Select an entry to modify.", await Run("tap Update"));
        Assert.Contains("alert Delete mileage entry: Select a mileage entry first.", await Run("answer OK", "tap Delete"));

        // An end of 180 on the Van entry that starts at 100 lists as 80.0.
        var screen = await Run("answer OK", "tap Van", "tap Update", "type End mileage = 180", "tap Save");
        Assert.Contains("Paving | 80.0 | ", screen);

        screen = await Run("tap Car", "tap Delete", "answer Yes");
        Assert.DoesNotContain("Car", screen);
        Assert.Contains("row 1: Paving | 80.0", screen);
    }

    [Fact]
    public async Task AVehicleThatIsNotThereIsAnError()
    {
        await SignIn("user@acme.example", "User#2024");
        // Used directly after sign-in: a known id returns the Van, and an unknown one throws an
        // Exception naming the missing vehicle.
        var service = new LanvoLix.Services.VehicleService();
        Assert.Equal("Van", (await service.GetVehicle(Van)).Name);
        Assert.Contains("Vehicle not found", (await Assert.ThrowsAsync<Exception>(() => service.GetVehicle(Guid.NewGuid()))).Message);
    }
}
