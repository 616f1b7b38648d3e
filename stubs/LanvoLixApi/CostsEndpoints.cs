// Replacement backend: material entries and units, mileage entries and vehicles, expense lines and their receipt files (kept as bytes).
using System.Globalization;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.StaticFiles;

namespace LanvoLixApi;

/// <summary>A material of an organisation (LanvoLixApp.Model.MaterialUnit).</summary>
public class MaterialUnit
{
    public Guid Id { get; set; }
    public Guid OrganisationId { get; set; }
    public string Name { get; set; }
    public bool Active { get; set; } = true;
}

/// <summary>A material entry as the app posts it (LanvoLixApp.Model.MaterialsEntry); the names are filled on every read.</summary>
public class MaterialsEntry
{
    public Guid Id { get; set; }
    public DateTime? Date { get; set; }
    public Guid MaterialUnitId { get; set; }
    public Guid? ParentProjectId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid? ActivityId { get; set; }
    public decimal Amount { get; set; }
    public decimal Costs { get; set; }
    public string Description { get; set; }
    public string ApplicationUserId { get; set; }
    public DateTime EntryCreated { get; set; }
    public bool FromRestService { get; set; }

    public string MaterialUnitName { get; set; }
    public string ActivityName { get; set; }
    public string UserName { get; set; }

    public MaterialsEntry Copy() => (MaterialsEntry)MemberwiseClone();
}

/// <summary>A trip as the app posts it (LanvoLixApp.Model.TravelDistanceEntry): Amount is the distance, EndValue - StartValue.</summary>
public class TravelDistanceEntry
{
    public Guid Id { get; set; }
    public string ApplicationUserId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid? ParentProjectId { get; set; }
    public Guid? ActivityId { get; set; }
    public Guid VehicleId { get; set; }
    public decimal StartValue { get; set; }
    public decimal EndValue { get; set; }
    public decimal Amount { get; set; }
    public string Comment { get; set; }
    public DateTime Date { get; set; }
    public DateTime Created { get; set; }

    public string UserName { get; set; }
    public string ProjectName { get; set; }
    public string ActivityName { get; set; }
    public string VehicleName { get; set; }

    public TravelDistanceEntry Copy() => (TravelDistanceEntry)MemberwiseClone();
}

/// <summary>An expense line as the app posts it (LanvoLixApp.Model.ExpenseItemEntry).</summary>
public class ExpenseItemEntry
{
    public Guid Id { get; set; }
    public string ApplicationUserId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid? ParentProjectId { get; set; }
    public Guid? ActivityId { get; set; }
    public string Description { get; set; }
    public decimal Cost { get; set; }
    public DateTime Date { get; set; }
    public DateTime Created { get; set; }
    public string Notes { get; set; }

    public string UserName { get; set; }
    public string ProjectName { get; set; }
    public string ParentProjectName { get; set; }
    public string ActivityName { get; set; }

    public ExpenseItemEntry Copy() => (ExpenseItemEntry)MemberwiseClone();
}

/// <summary>A receipt of an expense line; Uri is its id in the file routes, Content its bytes (never listed).</summary>
public class ExpenseItemEntryFile
{
    public Guid Id { get; set; }
    public Guid ExpenseItemEntryId { get; set; }
    public string Uri { get; set; }
    public string Description { get; set; }
    public string FileName { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
    [JsonIgnore] public byte[] Content { get; set; }
}

public partial class Store
{
    public List<MaterialUnit> MaterialUnits { get; set; } = new();
    public List<MaterialsEntry> Materials { get; set; } = new();
    public List<TravelDistanceEntry> TravelDistances { get; set; } = new();
    public List<ExpenseItemEntry> Expenses { get; set; } = new();
    public List<ExpenseItemEntryFile> ExpenseFiles { get; set; } = new();

    public MaterialsEntry Describe(MaterialsEntry e)
    {
        var copy = e.Copy();
        copy.MaterialUnitName = MaterialUnits.FirstOrDefault(m => m.Id == e.MaterialUnitId)?.Name;
        copy.ActivityName = e.ActivityId is Guid a ? FindActivity(a)?.Name : null;
        copy.UserName = FindUser(e.ApplicationUserId)?.UserName;
        return copy;
    }

    public TravelDistanceEntry Describe(TravelDistanceEntry e)
    {
        var copy = e.Copy();
        copy.UserName = FindUser(e.ApplicationUserId)?.UserName;
        copy.ProjectName = FindProject(e.ProjectId)?.Name;
        copy.ActivityName = e.ActivityId is Guid a ? FindActivity(a)?.Name : null;
        copy.VehicleName = Vehicles.FirstOrDefault(v => v.Id == e.VehicleId)?.Name;
        return copy;
    }

    public ExpenseItemEntry Describe(ExpenseItemEntry e)
    {
        var copy = e.Copy();
        copy.UserName = FindUser(e.ApplicationUserId)?.UserName;
        copy.ProjectName = FindProject(e.ProjectId)?.Name;
        copy.ParentProjectName = e.ParentProjectId is Guid p ? FindProject(p)?.Name : null;
        copy.ActivityName = e.ActivityId is Guid a ? FindActivity(a)?.Name : null;
        return copy;
    }
}

public static class CostsEndpoints
{
    /// <summary>Path dates: yyyy-MM-dd.</summary>
    static DateTime Day(string text) => DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);

    static readonly FileExtensionContentTypeProvider ContentTypes = new();

    /// <summary>Adds the entry, or replaces the one with its Id (the app retries its posts); the owner is the caller when none is given.</summary>
    static IResult Save<T>(Store store, List<T> list, T entry, Func<T, Guid> id, Func<T, string> owner, Action<T, string> setOwner, HttpContext ctx, bool update)
    {
        lock (store)
        {
            var stored = list.FirstOrDefault(e => id(e) == id(entry));
            if (update && stored == null)
                return Results.NotFound("Entry not found");
            if (stored != null)
                setOwner(entry, owner(stored));
            else if (string.IsNullOrEmpty(owner(entry)))
                setOwner(entry, ctx.CurrentUser().Id);
            list.Remove(stored);
            list.Add(entry);
            return Results.Ok();
        }
    }

    /// <summary>The multipart form of a receipt: the comment in "description", the file in "file".</summary>
    static async Task<(string description, IFormFile file, byte[] content)> ReadReceipt(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        var file = form.Files["file"];
        using var stream = new MemoryStream();
        if (file != null)
            await file.CopyToAsync(stream);
        return (form["description"].ToString(), file, stream.ToArray());
    }

    public static void MapCosts(this RouteGroupBuilder api)
    {
        // Materials
        api.MapPost("/MaterialsEntry/", (Store store, HttpContext ctx, MaterialsEntry entry) =>
            Save(store, store.Materials, entry, e => e.Id, e => e.ApplicationUserId, (e, u) => e.ApplicationUserId = u, ctx, false));

        api.MapPut("/MaterialsEntry/", (Store store, HttpContext ctx, MaterialsEntry entry) =>
            Save(store, store.Materials, entry, e => e.Id, e => e.ApplicationUserId, (e, u) => e.ApplicationUserId = u, ctx, true));

        // Without a project (Guid.Empty) the list holds the entries under the parent project, if one is given.
        Func<Store, string, Guid, Guid?, IResult> materialsOf = (store, userId, projectId, parentProjectId) =>
        {
            lock (store)
                return Results.Ok(store.Materials
                    .Where(e => SameUser(e.ApplicationUserId, userId)
                                && (projectId != Guid.Empty ? e.ProjectId == projectId : parentProjectId != null && e.ParentProjectId == parentProjectId))
                    .Select(store.Describe).ToList());
        };
        api.MapGet("/MaterialsEntry/{userId}/{projectId:guid}", (Store store, string userId, Guid projectId) => materialsOf(store, userId, projectId, null));
        api.MapGet("/MaterialsEntry/{userId}/{projectId:guid}/{parentProjectId:guid}", (Store store, string userId, Guid projectId, Guid parentProjectId) =>
            materialsOf(store, userId, projectId, parentProjectId));

        api.MapDelete("/MaterialsEntry/{id:guid}", (Store store, Guid id) =>
        {
            lock (store)
                return store.Materials.RemoveAll(e => e.Id == id) == 0 ? Results.NotFound("Material entry not found") : Results.Ok();
        });

        // Always an array.
        api.MapGet("/Materials/MaterialList/{organisationId}", (Store store, HttpContext ctx, string organisationId) =>
        {
            lock (store)
                return Results.Ok(store.MaterialUnits
                    .Where(m => m.Active && m.OrganisationId.ToString() == organisationId && m.OrganisationId == ctx.CurrentUser().OrganisationId)
                    .OrderBy(m => m.Name).ToList());
        });

        api.MapGet("/Materials/MaterialUnit/{id:guid}", (Store store, Guid id) =>
        {
            lock (store)
                return store.MaterialUnits.FirstOrDefault(m => m.Id == id) is { } unit ? Results.Ok(unit) : Results.NotFound("Material not found");
        });

        // Mileage
        api.MapPost("/TravelDistanceEntry/", (Store store, HttpContext ctx, TravelDistanceEntry entry) =>
            Save(store, store.TravelDistances, entry, e => e.Id, e => e.ApplicationUserId, (e, u) => e.ApplicationUserId = u, ctx, false));

        api.MapPut("/TravelDistanceEntry/", (Store store, HttpContext ctx, TravelDistanceEntry entry) =>
            Save(store, store.TravelDistances, entry, e => e.Id, e => e.ApplicationUserId, (e, u) => e.ApplicationUserId = u, ctx, true));

        api.MapGet("/TravelDistanceEntry/{start}/{end}/{userId}", (Store store, string start, string end, string userId) =>
        {
            DateTime first = Day(start), last = Day(end);
            lock (store)
                return Results.Ok(store.TravelDistances
                    .Where(e => SameUser(e.ApplicationUserId, userId) && e.Date.Date >= first && e.Date.Date <= last)
                    .Select(store.Describe).ToList());
        });

        api.MapGet("/TravelDistanceEntry/{userId}/{projectId:guid}", (Store store, string userId, Guid projectId) =>
        {
            lock (store)
                return Results.Ok(store.TravelDistances
                    .Where(e => SameUser(e.ApplicationUserId, userId) && e.ProjectId == projectId)
                    .Select(store.Describe).ToList());
        });

        // The odometer of the vehicle now: the highest end value of its trips.
        api.MapGet("/TravelDistanceEntry/Mileage/{vehicleId:guid}", (Store store, Guid vehicleId) =>
        {
            lock (store)
                return Results.Ok(store.TravelDistances.Where(e => e.VehicleId == vehicleId).Select(e => e.EndValue).DefaultIfEmpty(0).Max());
        });

        api.MapDelete("/TravelDistanceEntry/{id:guid}", (Store store, Guid id) =>
        {
            lock (store)
                return store.TravelDistances.RemoveAll(e => e.Id == id) == 0 ? Results.NotFound("Mileage entry not found") : Results.Ok();
        });

        // One route for both calls: an organisation id lists its vehicles, a vehicle id gives that vehicle.
        api.MapGet("/Vehicle/{id:guid}", (Store store, HttpContext ctx, Guid id) =>
        {
            lock (store)
            {
                if (store.FindOrganisation(id) != null)
                    return Results.Ok(id != ctx.CurrentUser().OrganisationId
                        ? new List<Vehicle>()
                        : store.Vehicles.Where(v => v.OrganisationId == id).OrderBy(v => v.Name).ToList());
                return store.Vehicles.FirstOrDefault(v => v.Id == id) is { } vehicle ? Results.Ok(vehicle) : Results.NotFound("Vehicle not found");
            }
        });

        // Expenses
        api.MapPost("/ExpenseItemEntry/", (Store store, HttpContext ctx, ExpenseItemEntry entry) =>
            Save(store, store.Expenses, entry, e => e.Id, e => e.ApplicationUserId, (e, u) => e.ApplicationUserId = u, ctx, false));

        api.MapPut("/ExpenseItemEntry/", (Store store, HttpContext ctx, ExpenseItemEntry entry) =>
            Save(store, store.Expenses, entry, e => e.Id, e => e.ApplicationUserId, (e, u) => e.ApplicationUserId = u, ctx, true));

        api.MapGet("/ExpenseItemEntry/{start}/{end}/{userId}", (Store store, string start, string end, string userId) =>
        {
            DateTime first = Day(start), last = Day(end);
            lock (store)
                return Results.Ok(store.Expenses
                    .Where(e => SameUser(e.ApplicationUserId, userId) && e.Date.Date >= first && e.Date.Date <= last)
                    .Select(store.Describe).ToList());
        });

        api.MapDelete("/ExpenseItemEntry/{id:guid}", (Store store, Guid id) =>
        {
            lock (store)
            {
                if (store.Expenses.RemoveAll(e => e.Id == id) == 0)
                    return Results.NotFound("Expense not found");
                store.ExpenseFiles.RemoveAll(f => f.ExpenseItemEntryId == id);
                return Results.Ok();
            }
        });

        api.MapGet("/ExpenseItemEntry/{id:guid}/files", (Store store, Guid id) =>
        {
            lock (store)
                return Results.Ok(store.ExpenseFiles.Where(f => f.ExpenseItemEntryId == id).ToList());
        });

        api.MapPost("/ExpenseItemEntry/{id:guid}/file", async (Store store, Guid id, HttpRequest request) =>
        {
            var (description, file, content) = await ReadReceipt(request);
            if (file == null)
                return Results.BadRequest("file missing");
            lock (store)
            {
                if (store.Expenses.All(e => e.Id != id))
                    return Results.NotFound("Expense not found");
                var now = DateTime.Now;
                store.ExpenseFiles.Add(new ExpenseItemEntryFile
                {
                    Id = Guid.NewGuid(), ExpenseItemEntryId = id, Uri = Guid.NewGuid().ToString("N"),
                    Description = description, FileName = file.FileName, Created = now, Updated = now, Content = content,
                });
                return Results.Ok();
            }
        });

        api.MapPut("/ExpenseItemEntry/{id:guid}/file/{fileId}", async (Store store, Guid id, string fileId, HttpRequest request) =>
        {
            var (description, file, content) = await ReadReceipt(request);
            if (file == null)
                return Results.BadRequest("file missing");
            lock (store)
            {
                var stored = store.ExpenseFiles.FirstOrDefault(f => f.ExpenseItemEntryId == id && f.Uri == fileId);
                if (stored == null)
                    return Results.NotFound("File not found");
                stored.Description = description;
                stored.FileName = file.FileName;
                stored.Content = content;
                stored.Updated = DateTime.Now;
                return Results.Ok();
            }
        });

        api.MapDelete("/ExpenseItemEntry/{id:guid}/file/{fileId}", (Store store, Guid id, string fileId) =>
        {
            lock (store)
                return store.ExpenseFiles.RemoveAll(f => f.ExpenseItemEntryId == id && f.Uri == fileId) == 0 ? Results.NotFound("File not found") : Results.Ok();
        });

        api.MapGet("/ExpenseItemEntry/{id:guid}/file/{fileId}", (Store store, Guid id, string fileId) =>
        {
            lock (store)
            {
                var stored = store.ExpenseFiles.FirstOrDefault(f => f.ExpenseItemEntryId == id && f.Uri == fileId);
                if (stored == null)
                    return Results.NotFound("File not found");
                var contentType = ContentTypes.TryGetContentType(stored.FileName ?? "", out var type) ? type : "application/octet-stream";
                return Results.File(stored.Content, contentType);
            }
        });
    }

    static bool SameUser(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
