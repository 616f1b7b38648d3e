/*
 * Exercises the expense list, the add and update form and the receipt screens through the app's
 * commands, checking the rendered text and, for receipts, the bytes the backend store keeps. The
 * constructor runs before each test and clears every expense and expense file, so each test starts
 * from an empty list and seeds only what it needs through Seed.
 */
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;

namespace LanvoLix.Tests;

public class ExpensesTests : AppTest
{
    const string User = "0b000000-0000-4000-8000-000000000003", Admin = "0b000000-0000-4000-8000-000000000002";
    static readonly Guid Garden = Guid.Parse("0c000000-0000-4000-8000-000000000004"), Paving = Guid.Parse("0c000000-0000-4000-8000-000000000005");
    readonly Store store;

    public ExpensesTests(Backend backend) : base(backend)
    {
        store = backend.Server.Services.GetRequiredService<Store>();
        lock (store)
        {
            store.Expenses.Clear();
            store.ExpenseFiles.Clear();
        }
    }

    /// <summary>
    /// Stores an expense for the given user under the Garden and Paving ids, dated daysAgo days
    /// back. Created is set one minute later for every expense already stored, so entries seeded in
    /// turn get distinct creation times: the first now, the second now plus one minute.
    /// </summary>
    ExpenseItemEntry Seed(string user, string description, decimal cost, int daysAgo = 0)
    {
        var entry = new ExpenseItemEntry
        {
            Id = Guid.NewGuid(), ApplicationUserId = user, ParentProjectId = Garden, ProjectId = Paving, Description = description,
            Cost = cost, Date = DateTime.Today.AddDays(-daysAgo), Created = DateTime.Now.AddMinutes(store.Expenses.Count),
        };
        lock (store)
            store.Expenses.Add(entry);
        return entry;
    }

    async Task<string> OpenExpenses()
    {
        await SignIn("user@acme.example", "User#2024");
        return await Run("menu Expenses");
    }

    [Fact]
    public async Task TheListShowsTheUsersExpensesAndLocksApprovedPeriods()
    {
        // Only Gloves is expected at first: Stones is dated 40 days back and Hammer belongs to the
        // admin, so the list holds a single row.
        Seed(User, "Gloves", 7.25m);
        Seed(User, "Stones", 90m, daysAgo: 40);
        Seed(Admin, "Hammer", 20m);
        var screen = await OpenExpenses();
        Assert.Contains("row 1: Garden Works - Paving | 7.25 | " + DateTime.Today.ToString("yyyy-MM-dd") + " | Gloves", screen);
        Assert.DoesNotContain("row 2", screen);

        // Moving the From date to 40 days back brings Stones into view. That day lies inside the
        // 45-to-35-days-back period that RunInApprovedPeriod approves, so the screen reports the
        // approved period and disables Delete.
        screen = await RunInApprovedPeriod(store, User, $"date From = {DateTime.Today.AddDays(-40):yyyy-MM-dd}");
        Assert.Contains("| Stones", screen);
        Assert.Contains("label: The selected date is in an approved period.\n", screen);
        Assert.Contains("button: Delete [disabled]", screen);
    }

    [Fact]
    public async Task AddChecksCostsAndProjectAndShowsTheExpense()
    {
        await OpenExpenses();
        // Saving an empty form gives one alert that joins the messages, with "Select a project."
        // appearing twice in it.
        Assert.Contains("alert Error: Enter the costs as a number. Select a project. Select a project.", await Run("tap Add", "tap Save"));

        var screen = await Run("answer OK", "pick Select a project = Garden Works", "pick Select a subproject = Paving",
            "type Description = Gloves", "type Costs = 7.25", "type Notes = hardware store", "tap Save");
        // Ground work is never picked in these commands, yet it shows in the saved row.
        Assert.Contains("row 1: Garden Works - Paving | Ground work | 7.25 | " + DateTime.Today.ToString("yyyy-MM-dd") + " | Gloves | hardware store", screen);
    }

    [Fact]
    public async Task AnotherProjectDropsTheActivityOfTheFirst()
    {
        // The organisation object is changed in place on the shared backend, so the finally block
        // restores DisplayFirstActivityAsDefault for the tests that follow.
        var organisation = store.Organisations.First(o => o.Name == "Acme Installations");
        organisation.DisplayFirstActivityAsDefault = false;
        try
        {
            await OpenExpenses();
            // An activity is picked under Painting, then the subproject changes to Electrical. The
            // saved row shows the cost straight after the project with no activity text, and a
            // cost typed as 3 reads 3.0.
            var screen = await Run("tap Add", "pick Select a project = Office Renovation", "pick Select a subproject = Painting", "pick Select an activity = Preparation",
                "pick Select a subproject = Electrical", "type Costs = 3", "tap Save");
            Assert.Contains("row 1: Office Renovation - Electrical | 3.0 |", screen);
        }
        finally
        {
            organisation.DisplayFirstActivityAsDefault = true;
        }
    }

    [Fact]
    public async Task UpdateAndDeleteTheSelectedExpense()
    {
        Seed(User, "Gloves", 7.25m);
        Seed(User, "Stones", 90m);
        await OpenExpenses();
        Assert.Contains("alert Update: Select an entry to modify.", await Run("tap Update"));

        // Only the costs are retyped, so the update keeps Gloves and changes 7.25 to 8.5.
        var screen = await Run("answer OK", "tap Gloves", "tap Update", "type Costs = 8.5", "tap Save");
        Assert.Contains("| 8.5 | ", screen);

        screen = await Run("tap Stones", "tap Delete", "answer Yes");
        Assert.DoesNotContain("Stones", screen);
        Assert.Contains("row 1: Garden Works - Paving | Ground work | 8.5 |", screen);
    }

    [Fact]
    public async Task ReceiptsAreUploadedReplacedAndDeleted()
    {
        var expense = Seed(User, "Gloves", 7.25m);
        var files = Enumerable.Range(1, 3).Select(i => Path.Combine(Path.GetTempPath(), $"receipt{i}.png")).ToArray();
        // Each file gets its own index as its fifth byte, so the three contents differ and the
        // stored content can later be matched to the third file.
        for (int i = 0; i < files.Length; i++)
            File.WriteAllBytes(files[i], new byte[] { 0x89, 0x50, 0x4E, 0x47, (byte)i, 1, 2, 3 });
        await OpenExpenses();

        Assert.Contains("alert Error: Select an image or take a photo, and enter a comment.", await Run("tap Gloves", "tap Receipts", "tap Add", "tap Save"));
        await Run("answer OK", $"file {files[0]}", "tap Upload", "type Comment = shop receipt", "tap Save");
        var screen = await Run("tap Add", $"file {files[1]}", "tap Take photo", "type Comment = photo of bill", "tap Save");
        // The newer receipt is listed first, so the photo added second is row 1 and the earlier
        // upload is row 2.
        Assert.Contains("row 1: photo of bill | receipt2.png\nrow 2: shop receipt | receipt1.png", screen);

        screen = await Run("tap shop receipt", "tap Update", $"file {files[2]}", "tap Upload", "type Comment = new receipt", "tap Save");
        Assert.Contains("row 2: new receipt | receipt3.png", screen);
        lock (store)
            Assert.Equal(File.ReadAllBytes(files[2]), store.ExpenseFiles.Single(f => f.Description == "new receipt").Content);

        screen = await Run("tap photo of bill", "tap Delete", "answer Yes");
        Assert.Contains("row 1: new receipt | receipt3.png", screen);
        Assert.DoesNotContain("photo of bill", screen);
        Assert.Contains("row 1: Garden Works - Paving", await Run("tap Back"));
        // After the delete exactly one file remains, and it is still attached to the seeded
        // expense.
        lock (store)
            Assert.Equal(expense.Id, store.ExpenseFiles.Single().ExpenseItemEntryId);
    }
}
