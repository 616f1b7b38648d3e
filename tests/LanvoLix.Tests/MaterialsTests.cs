/*
 * Checks the materials screen. Tests seed MaterialsEntry rows into the shared Store or add them
 * through the form, sign in as the plain user, pick a project and subproject, and check the list,
 * the add and edit forms, and their alerts.
 */
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;

namespace LanvoLix.Tests;

public class MaterialsTests : AppTest
{
    /// <summary>
    /// Entries of Admin are seeded to show that the user's list leaves out other users' rows.
    /// </summary>
    const string User = "0b000000-0000-4000-8000-000000000003", Admin = "0b000000-0000-4000-8000-000000000002";
    static readonly Guid Renovation = Guid.Parse("0c000000-0000-4000-8000-000000000001"), Painting = Guid.Parse("0c000000-0000-4000-8000-000000000002"),
        Electrical = Guid.Parse("0c000000-0000-4000-8000-000000000003"), Cable = Guid.Parse("1c000000-0000-4000-8000-000000000001"), Pipe = Guid.Parse("1c000000-0000-4000-8000-000000000002");
    readonly Store store;

    public MaterialsTests(Backend backend) : base(backend)
    {
        store = backend.Server.Services.GetRequiredService<Store>();
        lock (store)
            store.Materials.Clear();
    }

    /// <summary>
    /// Every entry sits under Renovation. EntryCreated is pushed one minute further for each entry
    /// already stored, so seeds get distinct creation times in seeding order.
    /// </summary>
    void Seed(string user, Guid project, Guid material, decimal amount)
    {
        lock (store)
            store.Materials.Add(new MaterialsEntry
            {
                Id = Guid.NewGuid(), ApplicationUserId = user, ParentProjectId = Renovation, ProjectId = project, MaterialUnitId = material,
                Amount = amount, Date = DateTime.Today, EntryCreated = DateTime.Now.AddMinutes(store.Materials.Count),
            });
    }

    async Task<string> OpenPainting()
    {
        await SignIn("user@acme.example", "User#2024");
        return await Run("menu Materials", "pick Select a project = Office Renovation", "pick Select a subproject = Painting");
    }

    [Fact]
    public async Task TheListShowsTheUsersEntriesOfThePickedProject()
    {
        Seed(User, Painting, Cable, 4);
        Seed(User, Electrical, Pipe, 2);
        // Same subproject but another user, so Painting still shows a single row.
        Seed(Admin, Painting, Pipe, 9);

        var screen = await OpenPainting();
        Assert.Contains("row 1: Cable (m) | 4 |", screen);
        Assert.DoesNotContain("row 2", screen);
        Assert.Contains("row 1: Pipe (m) | 2 |", await Run("pick Select a subproject = Electrical"));
    }

    [Fact]
    public async Task AddNeedsAProjectAMaterialAndAnAmount()
    {
        await SignIn("user@acme.example", "User#2024");
        Assert.Contains("alert Add: Select a project first.", await Run("menu Materials", "tap Add"));

        await Run("answer OK", "pick Select a project = Office Renovation", "pick Select a subproject = Painting", "tap Add");
        // Saving the empty form reports the missing quantity and material together in one alert.
        Assert.Contains("alert Error: Enter the quantity as a number. Select a material.", await Run("tap Save"));

        var screen = await Run("answer OK", "pick Select a material = Cable (m)", "type Quantity = 12.5", "type Comment = first", "tap Save");
        Assert.Contains("row 1: Cable (m) | 12.5 | first |", screen);
        // The entry just saved is expected at row 1, above the earlier Cable entry.
        Assert.Contains("row 1: Pipe (m) | 3", await Run("tap Add", "pick Select a material = Pipe (m)", "type Quantity = 3", "tap Save"));
    }

    [Fact]
    public async Task UpdateAndDeleteTheSelectedEntry()
    {
        // A material unit added outside the seeded data, in the user's own organisation. Its name
        // holds a literal &amp; and the test taps it by its first word.
        var bolts = new MaterialUnit { Id = Guid.NewGuid(), OrganisationId = store.FindUser(User).OrganisationId, Name = "Nuts &amp; bolts" };
        lock (store)
            store.MaterialUnits.Add(bolts);
        Seed(User, Painting, bolts.Id, 1);
        Seed(User, Painting, Cable, 4);
        Seed(User, Painting, Pipe, 2);
        await OpenPainting();
        Assert.Contains("alert Update: Select a material entry first.", await Run("tap Update"));

        var screen = await Run("answer OK", "tap Cable", "tap Update", "type Quantity = 20", "tap Save");
        Assert.Contains("Cable (m) | 20", screen);

        screen = await Run("tap Pipe", "tap Delete", "answer Yes");
        Assert.DoesNotContain("Pipe", screen);
        Assert.Contains("row 1: Cable (m) | 20", screen);

        // Updating and saving without changes must keep the entry on this unit, which the entry
        // with Amount 1 then shows.
        await Run("tap Nuts", "tap Update", "tap Save");
        lock (store)
        {
            Assert.Equal(bolts.Id, store.Materials.Single(m => m.Amount == 1).MaterialUnitId);
            // Removed again because the store is shared with the other tests.
            store.MaterialUnits.Remove(bolts);
        }
    }

    [Fact]
    public async Task AMaterialThatIsNotThereIsAnError()
    {
        await SignIn("user@acme.example", "User#2024");
        // Calls the service directly after sign-in. An unknown id must throw a plain Exception
        // whose message names the missing material.
        Assert.Contains("Material not found", (await Assert.ThrowsAsync<Exception>(() => new MaterialUnitHours.Services.MaterialUnitService().GetMaterialUnit(Guid.NewGuid()))).Message);
    }
}
