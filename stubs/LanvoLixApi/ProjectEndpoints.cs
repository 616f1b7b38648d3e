// Replacement backend: managing projects and their activities, and the cost overview of a user as an xlsx file.
using System.Globalization;
using MiniExcelLibs;

namespace LanvoLixApi;

/// <summary>A project as the app saves it (LanvoLix.Models.Project2); its activities are saved on their own.</summary>
public class Project2
{
    public Guid Id { get; set; }
    public Guid OrganisationId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool Active { get; set; }
    public bool DisplayInReports { get; set; }
    public bool IsActivityRequired { get; set; }
    public bool IsTimeTrackingCodeRequired { get; set; }
    public string CreatedByUserId { get; set; }
}

public static class ProjectEndpoints
{
    static bool Dutch(string lang) => lang == "nl";

    public static void MapProjects(this RouteGroupBuilder api)
    {
        // Add or update by Id (the app retries its posts); the activities and the parent stay as they are.
        api.MapPost("/Projects2/Save/", (Store store, HttpContext ctx, Project2 body) =>
        {
            var user = ctx.CurrentUser();
            if (body == null || string.IsNullOrWhiteSpace(body.Name))
                return Results.BadRequest("A project name is required");
            lock (store)
            {
                var project = store.FindProject(body.Id);
                if (body.OrganisationId != user.OrganisationId || (project != null && project.OrganisationId != user.OrganisationId))
                    return Results.StatusCode(403);
                if (project == null)
                {
                    project = new Project { Id = body.Id, OrganisationId = body.OrganisationId };
                    store.Projects.Add(project);
                }
                project.Name = body.Name.Trim();
                project.Description = body.Description;
                project.Active = body.Active;
                project.DisplayInReports = body.DisplayInReports;
                project.IsActivityRequired = body.IsActivityRequired;
                project.IsTimeTrackingCodeRequired = body.IsTimeTrackingCodeRequired;
                project.CreatedByUserId = body.CreatedByUserId ?? project.CreatedByUserId ?? user.Id;
                return Results.Ok();
            }
        });

        // A project that sub-projects or registrations still use stays; the answer says why, in the app's language.
        api.MapDelete("/Projects2/Delete/{lang}/{id:guid}", (Store store, HttpContext ctx, string lang, Guid id) =>
        {
            lock (store)
            {
                var project = store.FindProject(id);
                string message = null;
                if (project == null || project.OrganisationId != ctx.CurrentUser().OrganisationId)
                    message = Dutch(lang) ? "Het project bestaat niet." : "The project does not exist.";
                else if (store.Projects.Any(p => p.ParentProjectId == id))
                    message = Dutch(lang) ? "Het project heeft subprojecten en kan niet worden verwijderd." : "The project has sub-projects and cannot be deleted.";
                else if (store.HoursEntries.Any(e => e.ProjectId == id || e.ParentProjectId == id)
                    || store.Materials.Any(e => e.ProjectId == id || e.ParentProjectId == id)
                    || store.TravelDistances.Any(e => e.ProjectId == id || e.ParentProjectId == id)
                    || store.Expenses.Any(e => e.ProjectId == id || e.ParentProjectId == id))
                    message = Dutch(lang) ? "Op het project is tijd of kosten geregistreerd; het kan niet worden verwijderd." : "Time or costs are registered on the project; it cannot be deleted.";
                if (message != null)
                    return Results.Ok(new { Success = false, Message = message });

                store.Projects.Remove(project);
                store.Activities.RemoveAll(a => a.ProjectId == id);
                return Results.Ok(new { Success = true, Message = "" });
            }
        });

        // Every activity of a project, inactive ones too (the management list).
        api.MapGet("/Activities3/{projectId:guid}", (Store store, HttpContext ctx, Guid projectId) =>
        {
            lock (store)
                return Results.Ok(store.FindProject(projectId)?.OrganisationId != ctx.CurrentUser().OrganisationId
                    ? new List<Activity>()
                    : store.Activities.Where(a => a.ProjectId == projectId).OrderBy(a => a.Name).ToList());
        });

        // The expense, material and mileage entries of a user from one day to another (dates M-d-yyyy), as an xlsx file.
        api.MapGet("/{lang}/DownloadCostsOverview/{userId}/{from}/{to}", (Store store, HttpContext ctx, string lang, string userId, string from, string to) =>
        {
            var caller = ctx.CurrentUser();
            if (!DateTime.TryParseExact(from, "M-d-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start)
                || !DateTime.TryParseExact(to, "M-d-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
                return Results.BadRequest("Dates must be M-d-yyyy");
            List<CostsOverviewRow> rows;
            lock (store)
            {
                var user = store.FindUser(userId);
                if (user == null || user.OrganisationId != caller.OrganisationId
                    || (user.Id != caller.Id && caller.Role != "Admin" && caller.Role != "OrgAdmin"))
                    return Results.StatusCode(403);
                bool InRange(DateTime? date) => date?.Date >= start && date?.Date <= end;
                string ProjectName(Guid id) => store.FindProject(id)?.Name;
                string ActivityName(Guid? id) => id is Guid a ? store.FindActivity(a)?.Name : null;
                bool Mine(string owner) => string.Equals(owner, user.Id, StringComparison.OrdinalIgnoreCase);

                rows = store.Expenses.Where(e => Mine(e.ApplicationUserId) && InRange(e.Date))
                    .Select(e => new CostsOverviewRow(e.Date, Dutch(lang) ? "Onkosten" : "Expense", ProjectName(e.ProjectId), ActivityName(e.ActivityId), e.Description, null, e.Cost))
                    .Concat(store.Materials.Where(e => Mine(e.ApplicationUserId) && InRange(e.Date))
                        .Select(e => new CostsOverviewRow(e.Date.Value, Dutch(lang) ? "Materiaal" : "Material", ProjectName(e.ProjectId), ActivityName(e.ActivityId),
                            string.Join(" - ", new[] { store.MaterialUnits.FirstOrDefault(m => m.Id == e.MaterialUnitId)?.Name, e.Description }.Where(s => !string.IsNullOrEmpty(s))),
                            e.Amount, e.Costs)))
                    .Concat(store.TravelDistances.Where(e => Mine(e.ApplicationUserId) && InRange(e.Date))
                        .Select(e => new CostsOverviewRow(e.Date, Dutch(lang) ? "Kilometers" : "Mileage", ProjectName(e.ProjectId), ActivityName(e.ActivityId),
                            string.Join(" - ", new[] { store.Vehicles.FirstOrDefault(v => v.Id == e.VehicleId)?.Name, e.Comment }.Where(s => !string.IsNullOrEmpty(s))),
                            e.Amount, null)))
                    .OrderBy(r => r.Date).ToList();
            }

            var file = new MemoryStream();
            file.SaveAs(rows, sheetName: Dutch(lang) ? "Kosten" : "Costs");
            return Results.File(file.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                $"{(Dutch(lang) ? "Kostenoverzicht" : "CostsOverview")}_{start:yyyyMMdd}_{end:yyyyMMdd}.xlsx");
        });
    }
}

/// <summary>One line of the cost overview: Amount is the quantity or the distance; mileage has no cost of its own.</summary>
public record CostsOverviewRow(DateTime Date, string Type, string Project, string Activity, string Description, decimal? Amount, decimal? Costs);
