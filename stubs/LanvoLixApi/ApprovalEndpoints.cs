// Replacement backend: the approval periods, approving a user's hours per period, and completing a period.
namespace LanvoLixApi;

/// <summary>An organisation's approval period (a calendar month).</summary>
public class ApprovalPeriod
{
    public Guid Id { get; set; }
    public Guid OrganisationId { get; set; }
    public string Comment { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

/// <summary>A period approved for, or completed by, one user.</summary>
public class PeriodMark
{
    public Guid PeriodId { get; set; }
    public Guid UserId { get; set; }
}

public record ActivityTotal(string Name, string TotalTime);
public record ProjectTotal(string Name, string ProjectTotalTime, List<ActivityTotal> Activities);
public record ParentProjectTotal(string Name, string ProjectTotalTime, List<ProjectTotal> SubProjects);
public record PeriodTotals(int RowCount, int Minutes, List<ParentProjectTotal> ParentProjects, List<ProjectTotal> Projects);

public partial class Store
{
    public List<ApprovalPeriod> ApprovalPeriods { get; set; } = new();
    public List<PeriodMark> PeriodApprovals { get; set; } = new();
    public List<PeriodMark> CompletedPeriods { get; set; } = new();

    /// <summary>True when the day lies in a period approved for the user (his hours there are locked).</summary>
    public bool IsApproved(Guid userId, DateTime day) =>
        PeriodApprovals.Any(a => a.UserId == userId && ApprovalPeriods.Any(p => p.Id == a.PeriodId && p.StartDate <= day.Date && p.EndDate >= day.Date));

    public bool IsPeriodApprovedForUser(Guid periodId, Guid userId) => PeriodApprovals.Any(a => a.PeriodId == periodId && a.UserId == userId);

    /// <summary>The organisation's periods, newest first; the months of the last year that have none are added.</summary>
    public List<ApprovalPeriod> PeriodsOf(Guid organisationId)
    {
        var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        for (int i = 0; i < 12; i++, month = month.AddMonths(-1))
            if (!ApprovalPeriods.Any(p => p.OrganisationId == organisationId && p.StartDate <= month && p.EndDate >= month))
                ApprovalPeriods.Add(new ApprovalPeriod { Id = Guid.NewGuid(), OrganisationId = organisationId, StartDate = month, EndDate = month.AddMonths(1).AddDays(-1) });
        return ApprovalPeriods.Where(p => p.OrganisationId == organisationId).OrderByDescending(p => p.StartDate).ToList();
    }

    /// <summary>Hours and minutes as the app shows them, e.g. 07:30.</summary>
    public static string Time(int minutes) => $"{minutes / 60:00}:{minutes % 60:00}";

    ProjectTotal ProjectTotalOf(Guid projectId, List<HoursEntry> entries) =>
        new(FindProject(projectId)?.Name, Time(entries.Sum(e => e.TotalMinutes())),
            entries.Where(e => e.ActivityId != null).GroupBy(e => e.ActivityId.Value)
                .Select(g => new ActivityTotal(FindActivity(g.Key)?.Name, Time(g.Sum(e => e.TotalMinutes())))).OrderBy(a => a.Name).ToList());

    /// <summary>The user's hour entries of the period, totalled per sub-project under its parent, and per project without a parent.</summary>
    public PeriodTotals TotalsOf(Guid userId, ApprovalPeriod period)
    {
        var entries = EntriesOf(userId.ToString(), period.StartDate, period.EndDate).ToList();
        var byProject = entries.GroupBy(e => e.ProjectId).OrderBy(g => FindProject(g.Key)?.Name).ToList();
        var parents = byProject.Where(g => FindProject(g.Key)?.ParentProjectId != null)
            .GroupBy(g => FindProject(g.Key).ParentProjectId.Value)
            .Select(pg => new ParentProjectTotal(FindProject(pg.Key)?.Name, Time(pg.Sum(g => g.Sum(e => e.TotalMinutes()))), pg.Select(g => ProjectTotalOf(g.Key, g.ToList())).ToList()))
            .OrderBy(p => p.Name).ToList();
        var projects = byProject.Where(g => FindProject(g.Key)?.ParentProjectId == null).Select(g => ProjectTotalOf(g.Key, g.ToList())).ToList();
        return new PeriodTotals(entries.Count, entries.Sum(e => e.TotalMinutes()), parents, projects);
    }
}

public static class ApprovalEndpoints
{
    public static void MapApprovals(this RouteGroupBuilder api)
    {
        api.MapGet("/CanApprove/{userId}", (Store store, string userId) =>
        {
            lock (store)
                return Results.Ok(store.Users.Any(u => u.ApproverId == userId));
        });

        api.MapGet("/GetUsersIcanApprove/{userId}", (Store store, HttpContext ctx, string userId) =>
        {
            lock (store)
            {
                var approver = store.FindUser(userId);
                if (approver == null || approver.OrganisationId != ctx.CurrentUser().OrganisationId)
                    return Results.NotFound();
                return Results.Ok(store.Users.Where(u => u.Active && store.CanApprove(approver, u))
                    .OrderBy(u => u.UserName).Select(u => new { u.Id, Name = u.UserName }).ToList());
            }
        });

        api.MapGet("/ApprovedPeriods/{org:guid}", (Store store, HttpContext ctx, Guid org) =>
        {
            if (ctx.CurrentUser().OrganisationId != org)
                return Results.StatusCode(403);
            lock (store)
                return Results.Ok(store.PeriodsOf(org));
        });

        // The users I approve with their hours in the period and whether it is approved for them.
        api.MapGet("/GetUsersForApproval/{periodId:guid}", (Store store, HttpContext ctx, Guid periodId) =>
        {
            lock (store)
            {
                var period = store.ApprovalPeriods.FirstOrDefault(p => p.Id == periodId && p.OrganisationId == ctx.CurrentUser().OrganisationId);
                if (period == null)
                    return Results.NotFound();
                return Results.Ok(store.Users.Where(u => u.Active && store.CanApprove(ctx.CurrentUser(), u)).OrderBy(u => u.UserName).Select(u =>
                {
                    var totals = store.TotalsOf(Guid.Parse(u.Id), period);
                    return new
                    {
                        u.Id, u.UserName,
                        Approved = store.IsPeriodApprovedForUser(periodId, Guid.Parse(u.Id)),
                        TotalTime = Store.Time(totals.Minutes),
                        ContractHours = store.Contracts.FirstOrDefault(c => c.UserId == u.Id)?.ContractHours ?? 0,
                        totals.ParentProjects, totals.Projects,
                    };
                }).ToList());
            }
        });

        foreach (var approve in new[] { true, false })
        {
            api.MapPost((approve ? "/Approve" : "/UnApprove") + "/{periodId:guid}/{userId:guid}", (Store store, HttpContext ctx, Guid periodId, Guid userId) =>
            {
                lock (store)
                {
                    var period = store.ApprovalPeriods.FirstOrDefault(p => p.Id == periodId && p.OrganisationId == ctx.CurrentUser().OrganisationId);
                    if (period == null || !store.CanApprove(ctx.CurrentUser(), store.FindUser(userId.ToString())))
                        return Results.NotFound();
                    store.PeriodApprovals.RemoveAll(a => a.PeriodId == periodId && a.UserId == userId);
                    if (approve)
                        store.PeriodApprovals.Add(new PeriodMark { PeriodId = periodId, UserId = userId });
                    return Results.Ok();
                }
            });
        }

        // The user's periods with his totals, and whether he completed them and they are approved.
        api.MapGet("/CompletePeriod/{org:guid}/{userId:guid}", (Store store, HttpContext ctx, Guid org, Guid userId) =>
        {
            var me = ctx.CurrentUser();
            lock (store)
            {
                if (me.OrganisationId != org || (me.Id != userId.ToString() && !store.CanApprove(me, store.FindUser(userId.ToString()))))
                    return Results.StatusCode(403);
                return Results.Ok(store.PeriodsOf(org).Select(p =>
                {
                    var totals = store.TotalsOf(userId, p);
                    return new
                    {
                        p.Id, ApplicationUserId = userId.ToString(), PeriodId = p.Id, totals.RowCount, p.StartDate, p.EndDate, p.Comment,
                        IsPeriodCompleted = store.CompletedPeriods.Any(c => c.PeriodId == p.Id && c.UserId == userId),
                        IsPeriodApproved = store.IsPeriodApprovedForUser(p.Id, userId),
                        TotalHours = totals.Minutes / 60.0,
                        totals.ParentProjects, totals.Projects,
                    };
                }).ToList());
            }
        });

        foreach (var complete in new[] { true, false })
        {
            api.MapPost((complete ? "/CompletePeriod/Complete" : "/CompletePeriod/UnComplete") + "/{periodId:guid}/{userId:guid}", (Store store, HttpContext ctx, Guid periodId, Guid userId) =>
            {
                if (ctx.CurrentUser().Id != userId.ToString())
                    return Results.StatusCode(403);
                lock (store)
                {
                    if (!store.ApprovalPeriods.Any(p => p.Id == periodId && p.OrganisationId == ctx.CurrentUser().OrganisationId))
                        return Results.NotFound();
                    store.CompletedPeriods.RemoveAll(c => c.PeriodId == periodId && c.UserId == userId);
                    if (complete)
                        store.CompletedPeriods.Add(new PeriodMark { PeriodId = periodId, UserId = userId });
                    return Results.Ok();
                }
            });
        }
    }
}
