// Replacement backend: leave requests, their days, approving them, and the annual-leave overview.
using System.Globalization;

namespace LanvoLixApi;

/// <summary>A leave request (LanvoLixApp.Model.LeaveRequest). Status: 0 open, 1 approved, 2 rejected.</summary>
public class LeaveRequest
{
    public Guid Id { get; set; }
    public string ApplicationUserId { get; set; }
    public string UserName { get; set; }
    public Guid ActivityId { get; set; }
    public string ActivityName { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Comment { get; set; }
    public DateTime Created { get; set; }
    public int Status { get; set; }
}

/// <summary>One day of a leave request with its hours (LanvoLixApp.Model.LeaveDetailListItem).</summary>
public class LeaveDay
{
    public Guid Id { get; set; }
    public Guid LeaveRequestId { get; set; }
    public DateTime Date { get; set; }
    public decimal Hours { get; set; }
}

/// <summary>A user's contract: weekly hours, and leave hours a year from FromYear on.</summary>
public class Contract
{
    public string UserId { get; set; }
    public decimal ContractHours { get; set; }
    public decimal AnnualLeaveHours { get; set; }
    public int FromYear { get; set; }
}

public record LeavePreviousYear(DateTime ValidBefore, decimal Hours, decimal HoursTaken, decimal Remaining);
public record OverviewAnnualLeave(Guid Id, string UserId, int Year, decimal EntitledHours, decimal HoursTaken, decimal Remaining, List<LeavePreviousYear> LeavePreviousYear);

public partial class Store
{
    public const int LeaveOpen = 0, LeaveApproved = 1, LeaveRejected = 2;

    public List<LeaveRequest> LeaveRequests { get; set; } = new();
    public List<LeaveDay> LeaveDays { get; set; } = new();
    public List<Contract> Contracts { get; set; } = new();

    /// <summary>An approver approves the users who name him, and an OrgAdmin every other user of the organisation.</summary>
    public bool CanApprove(User approver, User user) =>
        user != null && user.Id != approver.Id && user.OrganisationId == approver.OrganisationId
        && (user.ApproverId == approver.Id || approver.Role == "OrgAdmin");

    /// <summary>The request as the app reads it, with the user's and the activity's names.</summary>
    public LeaveRequest Answer(LeaveRequest r) => new()
    {
        Id = r.Id, ApplicationUserId = r.ApplicationUserId, UserName = FindUser(r.ApplicationUserId)?.UserName,
        ActivityId = r.ActivityId, ActivityName = FindActivity(r.ActivityId)?.Name,
        StartDate = r.StartDate, EndDate = r.EndDate, Comment = r.Comment, Created = r.Created, Status = r.Status,
    };

    /// <summary>Per year: the leave hours, those taken on days of approved requests, and the rest of last year, which is used first until July.</summary>
    public List<OverviewAnnualLeave> AnnualLeaveOverview(User user)
    {
        var contract = Contracts.FirstOrDefault(c => c.UserId == user.Id);
        if (contract == null)
            return new();
        var days = LeaveDays.Where(d => LeaveRequests.Any(r => r.Id == d.LeaveRequestId && r.ApplicationUserId == user.Id && r.Status == LeaveApproved)).ToList();
        int lastYear = Math.Max(DateTime.Today.Year, days.Select(d => d.Date.Year).DefaultIfEmpty(0).Max());
        var rows = new List<OverviewAnnualLeave>();
        decimal carried = 0;
        for (int year = contract.FromYear; year <= lastYear; year++)
        {
            var validBefore = new DateTime(year, 7, 1);
            decimal taken = days.Where(d => d.Date.Year == year).Sum(d => d.Hours);
            decimal fromCarried = Math.Min(carried, days.Where(d => d.Date.Year == year && d.Date < validBefore).Sum(d => d.Hours));
            var previous = carried > 0 ? new List<LeavePreviousYear> { new(validBefore, carried, fromCarried, carried - fromCarried) } : new();
            decimal remaining = contract.AnnualLeaveHours - (taken - fromCarried);
            rows.Add(new OverviewAnnualLeave(Guid.NewGuid(), user.Id, year, contract.AnnualLeaveHours, taken, remaining, previous));
            carried = Math.Max(remaining, 0);
        }
        return rows;
    }
}

public static class LeaveEndpoints
{
    static DateTime Day(string mdy) => DateTime.ParseExact(mdy, "M-d-yyyy", CultureInfo.InvariantCulture);

    public static void MapLeave(this RouteGroupBuilder api)
    {
        api.MapGet("/getopenleaverequests", (Store store, HttpContext ctx) =>
        {
            lock (store)
                return Results.Ok(store.LeaveRequests
                    .Where(r => r.ApplicationUserId == ctx.CurrentUser().Id && r.Status == Store.LeaveOpen)
                    .Select(store.Answer).ToList());
        });

        api.MapGet("/getleaverequestsforapproval", (Store store, HttpContext ctx) =>
        {
            lock (store)
                return Results.Ok(store.LeaveRequests
                    .Where(r => r.Status == Store.LeaveOpen && store.CanApprove(ctx.CurrentUser(), store.FindUser(r.ApplicationUserId)))
                    .Select(store.Answer).ToList());
        });

        // The approved requests overlapping the range, of one user or (Guid.Empty) of all users I approve.
        api.MapGet("/getleaverequestsbydaterange/{start}/{end}/{userId}", (Store store, HttpContext ctx, string start, string end, string userId) =>
        {
            DateTime from = Day(start), to = Day(end);
            lock (store)
                return Results.Ok(store.LeaveRequests
                    .Where(r => r.Status == Store.LeaveApproved && r.StartDate <= to && r.EndDate >= from
                        && (userId == Guid.Empty.ToString() || r.ApplicationUserId == userId)
                        && store.CanApprove(ctx.CurrentUser(), store.FindUser(r.ApplicationUserId)))
                    .Select(store.Answer).ToList());
        });

        api.MapGet("/getmyleaverequestsbydaterange/{start}/{end}", (Store store, HttpContext ctx, string start, string end) =>
        {
            DateTime from = Day(start), to = Day(end);
            lock (store)
                return Results.Ok(store.LeaveRequests
                    .Where(r => r.ApplicationUserId == ctx.CurrentUser().Id && r.Status == Store.LeaveApproved && r.StartDate <= to && r.EndDate >= from)
                    .Select(store.Answer).ToList());
        });

        // A retried create finds its own Id and changes nothing.
        api.MapPost("/createleaverequest", (Store store, HttpContext ctx, LeaveRequest body) =>
        {
            lock (store)
            {
                if (store.LeaveRequests.Any(r => r.Id == body.Id))
                    return Results.Ok();
                body.ApplicationUserId = ctx.CurrentUser().Id;
                body.Status = Store.LeaveOpen;
                body.UserName = body.ActivityName = null;
                store.LeaveRequests.Add(body);
                return Results.Ok();
            }
        });

        api.MapPut("/updateleaverequest", (Store store, HttpContext ctx, LeaveRequest body) =>
        {
            lock (store)
            {
                var request = store.LeaveRequests.FirstOrDefault(r => r.Id == body.Id && r.ApplicationUserId == ctx.CurrentUser().Id);
                if (request == null)
                    return Results.NotFound();
                if (request.Status != Store.LeaveOpen)
                    return Results.Conflict();
                (request.StartDate, request.EndDate, request.ActivityId, request.Comment) = (body.StartDate, body.EndDate, body.ActivityId, body.Comment);
                return Results.Ok();
            }
        });

        api.MapDelete("/deleteleaverequest/{id:guid}", (Store store, HttpContext ctx, Guid id) =>
        {
            lock (store)
            {
                var request = store.LeaveRequests.FirstOrDefault(r => r.Id == id && r.ApplicationUserId == ctx.CurrentUser().Id);
                if (request == null)
                    return Results.NotFound("Leave request not found");
                store.LeaveRequests.Remove(request);
                store.LeaveDays.RemoveAll(d => d.LeaveRequestId == id);
                return Results.Ok();
            }
        });

        // Approve, reject, or retract an approval (the request is open again).
        foreach (var (verb, from, to) in new[] { ("ApproveLeaveRequest", Store.LeaveOpen, Store.LeaveApproved), ("RejectLeaveRequest", Store.LeaveOpen, Store.LeaveRejected), ("RetractLeaveRequest", Store.LeaveApproved, Store.LeaveOpen) })
        {
            api.MapPost("/" + verb + "/{id:guid}", (Store store, HttpContext ctx, Guid id) =>
            {
                lock (store)
                {
                    var request = store.LeaveRequests.FirstOrDefault(r => r.Id == id && store.CanApprove(ctx.CurrentUser(), store.FindUser(r.ApplicationUserId)));
                    if (request == null)
                        return Results.NotFound();
                    if (request.Status != from && request.Status != to)
                        return Results.Conflict();
                    request.Status = to;
                    return Results.Ok();
                }
            });
        }

        api.MapGet("/GetOverviewAnnualLeave/{org:guid}", (Store store, HttpContext ctx, Guid org) =>
        {
            if (ctx.CurrentUser().OrganisationId != org)
                return Results.StatusCode(403);
            lock (store)
                return Results.Ok(store.Users.Where(u => u.OrganisationId == org).SelectMany(store.AnnualLeaveOverview).ToList());
        });

        api.MapGet("/leaveRequests/{reqId:guid}/days", (Store store, HttpContext ctx, Guid reqId) =>
        {
            lock (store)
            {
                var request = store.LeaveRequests.FirstOrDefault(r => r.Id == reqId);
                if (request == null || (request.ApplicationUserId != ctx.CurrentUser().Id && !store.CanApprove(ctx.CurrentUser(), store.FindUser(request.ApplicationUserId))))
                    return Results.NotFound();
                return Results.Ok(store.LeaveDays.Where(d => d.LeaveRequestId == reqId).OrderBy(d => d.Date).ToList());
            }
        });

        // Days are added, changed and deleted by the requester while the request is open; a repeated add changes nothing.
        api.MapPost("/leaverequests/{reqId:guid}/days", (Store store, HttpContext ctx, Guid reqId, LeaveDay body) =>
        {
            lock (store)
            {
                var request = store.LeaveRequests.FirstOrDefault(r => r.Id == reqId && r.ApplicationUserId == ctx.CurrentUser().Id);
                if (request == null)
                    return Results.NotFound();
                if (request.Status != Store.LeaveOpen)
                    return Results.Conflict();
                if (!store.LeaveDays.Any(d => d.Id == body.Id))
                    store.LeaveDays.Add(new LeaveDay { Id = body.Id, LeaveRequestId = reqId, Date = body.Date.Date, Hours = body.Hours });
                return Results.Ok();
            }
        });

        api.MapPut("/leaverequests/{reqId:guid}/days/{id:guid}", (Store store, HttpContext ctx, Guid reqId, Guid id, LeaveDay body) =>
        {
            lock (store)
            {
                var request = store.LeaveRequests.FirstOrDefault(r => r.Id == reqId && r.ApplicationUserId == ctx.CurrentUser().Id);
                var day = store.LeaveDays.FirstOrDefault(d => d.Id == id && d.LeaveRequestId == reqId);
                if (request == null || day == null)
                    return Results.NotFound();
                if (request.Status != Store.LeaveOpen)
                    return Results.Conflict();
                (day.Date, day.Hours) = (body.Date.Date, body.Hours);
                return Results.Ok();
            }
        });

        api.MapDelete("/leaverequests/{reqId:guid}/days/{id:guid}", (Store store, HttpContext ctx, Guid reqId, Guid id) =>
        {
            lock (store)
            {
                var request = store.LeaveRequests.FirstOrDefault(r => r.Id == reqId && r.ApplicationUserId == ctx.CurrentUser().Id);
                if (request == null || !store.LeaveDays.Any(d => d.Id == id && d.LeaveRequestId == reqId))
                    return Results.NotFound("Leave day not found");
                if (request.Status != Store.LeaveOpen)
                    return Results.Conflict("The leave request is no longer open");
                store.LeaveDays.RemoveAll(d => d.Id == id);
                return Results.Ok();
            }
        });
    }
}
