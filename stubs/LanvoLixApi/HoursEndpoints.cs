// Replacement backend: hour entries, and the projects, activities, locations, hourly rates and time-tracking codes the entry pages pick from.
using System.Globalization;
using System.Text.Json;

namespace LanvoLixApi;

/// <summary>An hour entry as the app posts it (LanvoLix.HoursEntry); the names are filled on every read.</summary>
public class HoursEntry
{
    public Guid Id { get; set; }
    public string ApplicationUserId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid? ParentProjectId { get; set; }
    public Guid? ActivityId { get; set; }
    public Guid? HourlyRateId { get; set; }
    public int? Hours { get; set; }
    public int? Minutes { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public DateTime Date { get; set; }
    public bool Travel { get; set; }
    public DateTime EntryCreated { get; set; }
    public string Comment { get; set; }
    public string TimeZone { get; set; }
    public long UtcTimeOffSet { get; set; }
    public int? BreakTime { get; set; }
    public Guid? TimeTrackingCodeId { get; set; }
    public Guid? LocationId { get; set; }
    public string LocationStartTime { get; set; }
    public string LocationEndTime { get; set; }

    public string ProjectName { get; set; }
    public string ParentProjectName { get; set; }
    public string ActivityName { get; set; }
    public string HourlyRateName { get; set; }
    public string TimeTrackingCode { get; set; }
    public string LocationName { get; set; }
    public bool? IsLeaveActivity { get; set; }

    public HoursEntry Copy() => (HoursEntry)MemberwiseClone();

    /// <summary>The worked minutes: Hours and Minutes, or a begin/end span less its break.</summary>
    public int TotalMinutes() => StartTime.HasValue && EndTime.HasValue
        ? Math.Max(0, (int)(EndTime.Value - StartTime.Value).TotalMinutes - (BreakTime ?? 0))
        : (Hours ?? 0) * 60 + (Minutes ?? 0);
}

/// <summary>A file posted with an hour entry (HoursEntryWithFiles), kept as bytes.</summary>
public class HoursEntryFile
{
    public Guid Id { get; set; }
    public Guid HoursEntryId { get; set; }
    public string FileName { get; set; }
    public byte[] Content { get; set; }
}

public partial class Store
{
    public List<HoursEntry> HoursEntries { get; set; } = new();
    public List<HoursEntryFile> HoursEntryFiles { get; set; } = new();

    /// <summary>The user's entries from the first day to the last, both included.</summary>
    public IEnumerable<HoursEntry> EntriesOf(string userId, DateTime first, DateTime last) =>
        HoursEntries.Where(e => string.Equals(e.ApplicationUserId, userId, StringComparison.OrdinalIgnoreCase)
                                && e.Date.Date >= first.Date && e.Date.Date <= last.Date);

    /// <summary>A copy of the entry with its names filled and, for a begin/end entry, Hours and Minutes.</summary>
    public HoursEntry Describe(HoursEntry e)
    {
        var copy = e.Copy();
        var activity = e.ActivityId is Guid a ? FindActivity(a) : null;
        copy.ProjectName = FindProject(e.ProjectId)?.Name;
        copy.ParentProjectName = e.ParentProjectId is Guid p ? FindProject(p)?.Name : null;
        copy.ActivityName = activity?.Name;
        copy.IsLeaveActivity = activity?.IsLeaveActivity;
        copy.HourlyRateName = HourlyRates.FirstOrDefault(r => r.Id == e.HourlyRateId)?.Name;
        copy.TimeTrackingCode = TimeTrackingCodes.FirstOrDefault(c => c.Id == e.TimeTrackingCodeId)?.Code;
        copy.LocationName = Locations.FirstOrDefault(l => l.Id == e.LocationId)?.LocationName;
        if (e.StartTime.HasValue && e.EndTime.HasValue)
        {
            copy.Hours = e.TotalMinutes() / 60;
            copy.Minutes = e.TotalMinutes() % 60;
        }
        return copy;
    }

    /// <summary>Adds the entry, or replaces the one with its Id (the app retries its posts).</summary>
    public void SaveEntry(HoursEntry entry, User user)
    {
        if (string.IsNullOrEmpty(entry.ApplicationUserId))
            entry.ApplicationUserId = user.Id;
        HoursEntries.RemoveAll(e => e.Id == entry.Id);
        HoursEntries.Add(entry);
    }
}

public static class HoursEndpoints
{
    /// <summary>Path dates: unpadded M-d-yyyy (3-5-2024).</summary>
    static DateTime Day(string text) => DateTime.ParseExact(text, "M-d-yyyy", CultureInfo.InvariantCulture);

    static bool InOrganisation(Store store, HttpContext ctx, Guid organisationId) => ctx.CurrentUser().OrganisationId == organisationId;

    static object ProjectItem(Store store, Project p) =>
        new { p.Id, p.Name, p.Description, p.Active, Author = store.FindUser(p.CreatedByUserId)?.UserName };

    static IEnumerable<Project> ProjectsOf(Store store, Guid organisationId) =>
        store.Projects.Where(p => p.OrganisationId == organisationId).OrderBy(p => p.Name);

    public static void MapHours(this RouteGroupBuilder api)
    {
        api.MapPost("/HoursEntry/", (Store store, HttpContext ctx, HoursEntry entry) =>
        {
            lock (store)
            {
                store.SaveEntry(entry, ctx.CurrentUser());
                return Results.Ok();
            }
        });

        api.MapPost("/HoursEntryWithFiles/", async (Store store, HttpContext ctx, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var entry = JsonSerializer.Deserialize<HoursEntry>(form["hoursEntry"].ToString(), Store.SeedOptions);
            if (entry == null)
                return Results.BadRequest("hoursEntry missing");
            var files = new List<HoursEntryFile>();
            foreach (var file in form.Files.Where(f => f.Name == "file"))
            {
                using var stream = new MemoryStream();
                await file.CopyToAsync(stream);
                files.Add(new HoursEntryFile { Id = Guid.NewGuid(), HoursEntryId = entry.Id, FileName = file.FileName, Content = stream.ToArray() });
            }
            lock (store)
            {
                store.SaveEntry(entry, ctx.CurrentUser());
                store.HoursEntryFiles.RemoveAll(f => f.HoursEntryId == entry.Id);
                store.HoursEntryFiles.AddRange(files);
                return Results.Ok();
            }
        });

        api.MapPut("/HoursEntry/", (Store store, HttpContext ctx, HoursEntry entry) =>
        {
            lock (store)
            {
                var stored = store.HoursEntries.FirstOrDefault(e => e.Id == entry.Id);
                if (stored == null)
                    return Results.NotFound("Hour entry not found");
                entry.ApplicationUserId = stored.ApplicationUserId;
                store.SaveEntry(entry, ctx.CurrentUser());
                return Results.Ok();
            }
        });

        api.MapDelete("/HoursEntry/{id:guid}", (Store store, Guid id) =>
        {
            lock (store)
            {
                if (store.HoursEntries.RemoveAll(e => e.Id == id) == 0)
                    return Results.NotFound("Hour entry not found");
                store.HoursEntryFiles.RemoveAll(f => f.HoursEntryId == id);
                return Results.Ok();
            }
        });

        api.MapGet("/HoursEntry/{userId}/{date}", (Store store, string userId, string date) =>
        {
            lock (store)
                return Results.Ok(store.EntriesOf(userId, Day(date), Day(date)).OrderBy(e => e.StartTime).Select(store.Describe).ToList());
        });

        api.MapGet("/GetHoursEntriesForPeriod/{userId}/{start}/{end}", (Store store, string userId, string start, string end) =>
        {
            lock (store)
                return Results.Ok(store.EntriesOf(userId, Day(start), Day(end))
                    .OrderBy(e => e.Date).ThenBy(e => e.StartTime).ThenBy(e => e.EntryCreated)
                    .Select(store.Describe).ToList());
        });

        api.MapGet("/HoursEntry/isinapprovedperiod/{userId:guid}/{date}", (Store store, Guid userId, string date) =>
        {
            lock (store)
                return Results.Ok(store.IsApproved(userId, Day(date)));
        });

        api.MapGet("/HoursEntry/daterangeisinapprovedperiod2/{userId:guid}/{start}/{end}", (Store store, Guid userId, string start, string end) =>
        {
            var first = DateTime.ParseExact(start, "yyyy-M-d", CultureInfo.InvariantCulture);
            var last = DateTime.ParseExact(end, "yyyy-M-d", CultureInfo.InvariantCulture);
            lock (store)
            {
                for (var day = first; day <= last; day = day.AddDays(1))
                    if (store.IsApproved(userId, day))
                        return Results.Ok(true);
                return Results.Ok(false);
            }
        });

        api.MapGet("/HoursEntry/periodisapprovedforuser/{userId:guid}/{periodId:guid}", (Store store, Guid userId, Guid periodId) =>
        {
            lock (store)
                return Results.Ok(store.IsPeriodApprovedForUser(periodId, userId));
        });

        // The projects, activities and other lists the entry pages pick from.
        api.MapGet("/Projects/{organisationId:guid}", (Store store, HttpContext ctx, Guid organisationId) =>
        {
            lock (store)
                return Results.Ok(InOrganisation(store, ctx, organisationId)
                    ? ProjectsOf(store, organisationId).Where(p => p.Active).Select(p => ProjectItem(store, p)).ToList()
                    : new List<object>());
        });

        api.MapGet("/ParentProjects/{organisationId:guid}", (Store store, HttpContext ctx, Guid organisationId) =>
        {
            lock (store)
                return Results.Ok(InOrganisation(store, ctx, organisationId)
                    ? ProjectsOf(store, organisationId).Where(p => p.Active && p.ParentProjectId == null).Select(p => ProjectItem(store, p)).ToList()
                    : new List<object>());
        });

        api.MapGet("/SubProjects/{projectId:guid}", (Store store, HttpContext ctx, Guid projectId) =>
        {
            lock (store)
                return Results.Ok(ProjectsOf(store, ctx.CurrentUser().OrganisationId)
                    .Where(p => p.Active && p.ParentProjectId == projectId).Select(p => ProjectItem(store, p)).ToList());
        });

        // Inactive projects too: a running timer looks its project up here.
        api.MapGet("/Projects2/{organisationId:guid}", (Store store, HttpContext ctx, Guid organisationId) =>
        {
            lock (store)
                return Results.Ok(!InOrganisation(store, ctx, organisationId) ? new List<object>() : ProjectsOf(store, organisationId).Select(p => (object)new
                {
                    p.Id, p.OrganisationId, p.Name, p.Description, p.Active, p.DisplayInReports,
                    p.IsActivityRequired, p.IsTimeTrackingCodeRequired, p.CreatedByUserId,
                    Activities = store.Activities.Where(a => a.ProjectId == p.Id).Select(a => new { a.Id, ActivityName = a.Name }).ToList(),
                }).ToList());
        });

        api.MapGet("/Activities/{projectId:guid}", (Store store, Guid projectId) =>
        {
            lock (store)
                return Results.Ok(store.Activities.Where(a => a.Active && a.ProjectId == projectId).OrderBy(a => a.Name).ToList());
        });

        // A sub-project offers its own activities and those of its parent.
        api.MapGet("/ActivitiesSubProject/{projectId:guid}", (Store store, Guid projectId) =>
        {
            lock (store)
            {
                var parentId = store.FindProject(projectId)?.ParentProjectId;
                return Results.Ok(store.Activities.Where(a => a.Active && (a.ProjectId == projectId || a.ProjectId == parentId)).OrderBy(a => a.Name).ToList());
            }
        });

        api.MapGet("/LeaveActivities/{organisationId:guid}", (Store store, HttpContext ctx, Guid organisationId) =>
        {
            lock (store)
                return Results.Ok(store.Activities
                    .Where(a => a.Active && a.IsLeaveActivity && store.FindProject(a.ProjectId)?.OrganisationId == organisationId && InOrganisation(store, ctx, organisationId))
                    .OrderBy(a => a.Name).ToList());
        });

        api.MapPost("/Activities2/Save/", (Store store, HttpContext ctx, Activity activity) =>
        {
            lock (store)
            {
                if (store.FindProject(activity.ProjectId)?.OrganisationId != ctx.CurrentUser().OrganisationId)
                    return Results.BadRequest("Unknown project");
                var stored = store.FindActivity(activity.Id);
                if (stored != null)
                    activity.IsLeaveActivity = stored.IsLeaveActivity;
                store.Activities.RemoveAll(a => a.Id == activity.Id);
                store.Activities.Add(activity);
                return Results.Ok();
            }
        });

        // Locations of the whole organisation, of the project, and of its parent.
        api.MapGet("/Location/{organisationId:guid}/{projectId:guid}", (Store store, Guid organisationId, Guid projectId) =>
        {
            lock (store)
            {
                var parentId = store.FindProject(projectId)?.ParentProjectId;
                return Results.Ok(store.Locations
                    .Where(l => l.OrganisationId == organisationId && (l.ProjectId == null || l.ProjectId == projectId || l.ProjectId == parentId))
                    .OrderBy(l => l.LocationName).Select(l => new { l.Id, l.LocationName }).ToList());
            }
        });

        // Always an array: the app parses the body without looking at the status.
        api.MapGet("/HourlyRates/{organisationId}", (Store store, string organisationId) =>
        {
            lock (store)
                return Results.Ok(store.HourlyRates.Where(r => r.Active && r.OrganisationId.ToString() == organisationId).OrderBy(r => r.Name).ToList());
        });

        api.MapGet("/TimeTrackingCode/{organisationId:guid}", (Store store, Guid organisationId) =>
        {
            lock (store)
                return Results.Ok(store.TimeTrackingCodes.Where(c => c.OrganisationId == organisationId).OrderBy(c => c.Code).Select(c => new { c.Id, c.Code }).ToList());
        });
    }
}
