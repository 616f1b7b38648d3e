/*
 * Checks project management: list order and row details, adding with validation, per-user edit
 * rights, delete refusals, activities, report links and the costs export. Projects are not
 * cleared, because the tests rely on the seeded ones. Instead the constructor records the existing
 * ids, and Dispose, which xUnit calls after every test, removes whatever the test added together
 * with those projects' activities.
 */
using System.Text.RegularExpressions;
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;
using MiniExcelLibs;

namespace LanvoLix.Tests;

public class ProjectsTests : AppTest, IDisposable
{
    const string User = "0b000000-0000-4000-8000-000000000003";
    static readonly Guid Paving = Guid.Parse("0c000000-0000-4000-8000-000000000005");
    readonly Store store;
    /// <summary>
    /// Project ids present before the test; any other id found in Dispose was added by it.
    /// </summary>
    readonly HashSet<Guid> projectsBefore;

    public ProjectsTests(Backend backend) : base(backend)
    {
        store = backend.Server.Services.GetRequiredService<Store>();
        lock (store)
            projectsBefore = store.Projects.Select(p => p.Id).ToHashSet();
    }

    /// <summary>The projects a test added go again.</summary>
    public void Dispose()
    {
        lock (store)
        {
            // Collected into a set first so the activity removal below still knows which projects
            // went.
            var added = store.Projects.Where(p => !projectsBefore.Contains(p.Id)).Select(p => p.Id).ToHashSet();
            store.Projects.RemoveAll(p => added.Contains(p.Id));
            // Activities added to a new project, such as Roofing on Shed, would otherwise stay
            // behind pointing at a removed project.
            store.Activities.RemoveAll(a => added.Contains(a.ProjectId));
        }
    }

    async Task<string> Projects(string email, string password)
    {
        await SignIn(email, password);
        return await Run("menu Manage projects");
    }

    [Fact]
    public async Task TheListIsSortedAndTheSelectedRowShowsItsDetails()
    {
        var screen = await Projects("admin@acme.example", "Admin#2024");
        Assert.Contains("row 1: Archived Project\nrow 2: Electrical\nrow 3: Garden Works\n", screen);
        Assert.Contains("row 8: Paving | Active | Shown in reports | Description | - | Activity not required | Time tracking code not required | Activities | Ground work | Laying stones\n",
            await Run("tap Paving"));
    }

    [Fact]
    public async Task AddedProjectsNeedANameAndAppearInTheList()
    {
        await Projects("admin@acme.example", "Admin#2024");
        Assert.Contains("label: Enter a name.", await Run("tap Add", "tap Save"));

        // The new project is expected in the list at once, and tapping it shows the typed values
        // and the switch.
        var screen = await Run("type Name = Kitchen", "type Description = New kitchen", "switch Activity required = on", "tap Save", "tap Kitchen");
        Assert.Contains("Kitchen | Active | Shown in reports | Description | New kitchen | Activity required |", screen);
    }

    [Fact]
    public async Task UsersEditOnlyTheirOwnProjectsAndKeepThemAfterAnAdminsEdit()
    {
        await Projects("user@acme.example", "User#2024");
        Assert.Contains("alert Update: Select a project first.", await Run("tap Update"));
        // The user may not update the seeded Paving project, but may create Workshop and edit it.
        Assert.Contains("alert Update: You are not allowed to modify this project.", await Run("answer OK", "tap Paving", "tap Update"));
        await Run("answer OK", "tap Add", "type Name = Workshop", "tap Save", "menu Logout");

        await Projects("admin@acme.example", "Admin#2024");
        await Run("tap Workshop", "tap Update", "type Description = Tools", "tap Save");
        // After an admin's Save the selection is cleared, so Update asks for a project again.
        Assert.Contains("alert Update: Select a project first.", await Run("tap Update"));
        await Run("answer OK", "menu Logout");

        await Projects("user@acme.example", "User#2024");
        // The user still edits Workshop after the admin's change and sees the admin's description.
        Assert.Contains("entry Description: Tools", await Run("tap Workshop", "tap Update"));
    }

    [Fact]
    public async Task DeleteAsksAndShowsTheServersRefusal()
    {
        await Projects("admin@acme.example", "Admin#2024");
        Assert.Contains("alert Delete project: Do you want to delete the project Office Renovation? [Yes | No]", await Run("tap Office Renovation", "tap Delete"));
        // The server's refusal for a project with sub-projects reaches the user as an alert with a
        // single Ok.
        Assert.Contains("alert Delete project: The project has sub-projects and cannot be deleted. [Ok]", await Run("answer Yes"));

        await Run("answer Ok", "tap Add", "type Name = Temporary", "tap Save", "tap Temporary", "tap Delete");
        Assert.DoesNotContain("Temporary", await Run("answer Yes"));
    }

    [Fact]
    public async Task ActivitiesOfAProjectAreAddedAndEdited()
    {
        await Projects("user@acme.example", "User#2024");
        // Activity management is limited in the same way as Update; on the user's own Shed it
        // opens.
        Assert.Contains("alert Manage activities: You are not allowed to manage the activities of this project.", await Run("tap Paving", "tap Manage activities"));
        await Run("answer OK", "tap Add", "type Name = Shed", "tap Save", "tap Shed", "tap Manage activities");

        Assert.Contains("label: Enter a name.", await Run("tap Add", "tap Save"));
        Assert.Contains("row 1: Roofing | Active | Shown in reports\n", await Run("type Name = Roofing", "tap Save"));
        Assert.Contains("row 1: Roofing | Inactive | Shown in reports | Tiles\n", await Run("tap Roofing", "type Description = Tiles", "switch Active = off", "tap Save"));
        // back returns to the project list, where Shed's details now list the activity.
        Assert.Contains("| Activities | Roofing\n", await Run("back", "tap Shed"));
    }

    [Fact]
    public async Task ReportsOpenTheWebsitePageOfTheRole()
    {
        await SignIn("admin@acme.example", "Admin#2024");
        // An admin's Excel report opens the website's login-token page for DownloadReport with a
        // word-character access token, while a plain user's Monthly report opens the user's
        // monthly statements.
        Assert.Matches("opened https://timesheet-maker.example/en/Account/LoginToken\\?destUrl=Report/DownloadReport&access_token=\\w+", await Run("menu Reports", "tap Excel"));

        await Run("menu Logout");
        await SignIn("user@acme.example", "User#2024");
        Assert.Contains("destUrl=Report/DownloadMonthlyStatementsUser&", await Run("menu Reports", "tap Monthly"));
    }

    [Fact]
    public async Task TheCostsOverviewIsSavedAsAnExcelFileOfTheUsersCosts()
    {
        var expense = new ExpenseItemEntry { Id = Guid.NewGuid(), ApplicationUserId = User, ProjectId = Paving, Description = "Train ticket", Cost = 23.5m, Date = new DateTime(2025, 3, 4) };
        // Dated in the next month, so the March range must leave it out of the file.
        var late = new ExpenseItemEntry { Id = Guid.NewGuid(), ApplicationUserId = User, ProjectId = Paving, Description = "Later", Cost = 9m, Date = new DateTime(2025, 4, 1) };
        lock (store)
            store.Expenses.AddRange(new[] { expense, late });
        try
        {
            await SignIn("user@acme.example", "User#2024");
            var screen = await Run("menu Costs overview", "date From = 2025-03-01", "date to = 2025-03-31", "tap Download");
            // The path is whatever follows "saved" on its own screen line; its file name carries
            // both range ends as yyyyMMdd.
            var path = Regex.Match(screen, "^saved (.+)$", RegexOptions.Multiline).Groups[1].Value;
            Assert.EndsWith("CostsOverview_20250301_20250331.xlsx", path);
            Assert.Contains($"alert Download complete: The file was saved to {path} [OK]", screen);

            // Reads the sheet back with its first row as column names, so cells are looked up by
            // header text.
            var rows = MiniExcel.Query(path, useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
            Assert.Equal("Train ticket", Assert.Single(rows)["Description"]);
            Assert.Equal(23.5, Convert.ToDouble(rows[0]["Costs"]));
        }
        finally
        {
            // Expenses are not cleared by the constructor, so both rows are removed here even when
            // an assertion failed.
            lock (store)
                store.Expenses.RemoveAll(e => e == expense || e == late);
        }
    }
}
