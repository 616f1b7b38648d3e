// Replacement backend: sign-in (token, refresh), account, two-factor, organisation, users, end of subscription, trial sign-up and invitations.
using Microsoft.AspNetCore.Http.Features;

namespace LanvoLixApi;

public record TokenRequest(string Email, string Password);
public record RefreshRequest(string RefreshToken);
public record TokenAnswer(string AccessToken, string RefreshToken, DateTime Expires);

/// <summary>The trial sign-up as the app sends it (LanvoLixApp.Model.TryOutInfo).</summary>
public class TryOutInfo
{
    public string Email { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Company { get; set; }
    public string TelephoneNo { get; set; }
    public string Language { get; set; }
    public string Source { get; set; }
    public string Project { get; set; }
    public string Activity1 { get; set; }
    public string Activity2 { get; set; }
}

public partial class Store
{
    public static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromHours(1);
    public static readonly TimeSpan RefreshTokenLifetime = TimeSpan.FromDays(30);
    public static readonly TimeSpan TwoFactorTokenLifetime = TimeSpan.FromDays(30);

    public User CheckPassword(string email, string password)
    {
        var user = FindUserByEmail(email);
        return user != null && user.Password == password ? user : null;
    }

    public TokenAnswer IssueTokens(User user)
    {
        var access = Issue(AccessTokens, user, AccessTokenLifetime);
        var refresh = Issue(RefreshTokens, user, RefreshTokenLifetime);
        return new TokenAnswer(access.Token, refresh.Token, access.Expires);
    }
}

public static class LoginEndpoints
{
    static bool IsAdmin(User user) => user.Role == "Admin" || user.Role == "OrgAdmin";

    /// <summary>A refusal whose reason phrase carries the message (the app shows the reason phrase).</summary>
    static IResult Refuse(HttpContext ctx, int status, string reason)
    {
        ctx.Features.Get<IHttpResponseFeature>()!.ReasonPhrase = reason;
        return Results.StatusCode(status);
    }

    /// <summary>The endpoints that need no sign-in.</summary>
    public static void MapSignIn(this IEndpointRouteBuilder app)
    {
        app.MapPost("/Token", (Store store, TokenRequest body) =>
        {
            lock (store)
            {
                var user = store.CheckPassword(body?.Email, body?.Password);
                return store.CanSignIn(user) ? Results.Ok(store.IssueTokens(user)) : Results.Unauthorized();
            }
        });

        // The refresh token is used once: a new pair replaces it.
        app.MapPost("/Token/Refresh", (Store store, RefreshRequest body) =>
        {
            lock (store)
            {
                var user = store.UserOfToken(store.RefreshTokens, body?.RefreshToken);
                if (!store.CanSignIn(user))
                    return Results.Unauthorized();
                store.RefreshTokens.Remove(body.RefreshToken);
                return Results.Ok(store.IssueTokens(user));
            }
        });

        // Free trial: a new organisation, its OrgAdmin, a project and up to two activities; the admin can sign in at once.
        app.MapPut("/tryout2", (Store store, HttpContext ctx, TryOutInfo info) =>
        {
            if (info == null || string.IsNullOrWhiteSpace(info.Email) || string.IsNullOrEmpty(info.Password))
                return Refuse(ctx, 400, "E-mail address and password are required");
            if (string.IsNullOrWhiteSpace(info.Company))
                return Refuse(ctx, 400, "A company name is required");
            if (string.IsNullOrWhiteSpace(info.Project))
                return Refuse(ctx, 400, "A project name is required");
            lock (store)
            {
                if (store.FindUserByEmail(info.Email) != null)
                    return Refuse(ctx, 409, "This e-mail address is already registered");

                var org = new Organisation
                {
                    Id = Guid.NewGuid(),
                    Name = info.Company.Trim(),
                    Language = info.Language,
                    DefaultBreakTime = "30",
                    DefaultStartTimeApp = "08:00",
                    DefaultEndTimeApp = "17:00",
                    DisplayFirstActivityAsDefault = true,
                };
                var user = new User
                {
                    Id = Guid.NewGuid().ToString(),
                    OrganisationId = org.Id,
                    Email = info.Email.Trim(),
                    Password = info.Password,
                    FirstName = info.FirstName,
                    LastName = info.LastName,
                    UserName = $"{info.FirstName} {info.LastName}".Trim(),
                    TelephoneNo = info.TelephoneNo,
                    Language = info.Language,
                    Role = "OrgAdmin",
                };
                var project = new Project
                {
                    Id = Guid.NewGuid(),
                    OrganisationId = org.Id,
                    Name = info.Project.Trim(),
                    CreatedByUserId = user.Id,
                };
                store.Organisations.Add(org);
                store.Users.Add(user);
                store.Projects.Add(project);
                foreach (var name in new[] { info.Activity1, info.Activity2 }.Where(n => !string.IsNullOrWhiteSpace(n)))
                    store.Activities.Add(new Activity { Id = Guid.NewGuid(), ProjectId = project.Id, Name = name.Trim() });
                return Results.Ok(new { OrganisationId = org.Id, UserId = user.Id, ProjectId = project.Id });
            }
        });
    }

    /// <summary>The signed-in endpoints of this area.</summary>
    public static void MapLogin(this RouteGroupBuilder api)
    {
        // The caller's account; a two-factor user may read it before the second factor.
        api.MapGet("/Login2", (Store store, HttpContext ctx) =>
        {
            var user = ctx.CurrentUser();
            lock (store)
            {
                var org = store.FindOrganisation(user.OrganisationId);
                return Results.Ok(new
                {
                    UserId = user.Id,
                    user.Email,
                    user.UserName,
                    user.Role,
                    user.OrganisationId,
                    Organisation = org?.Name,
                    HourlyRatesEnabled = org?.HourlyRatesEnabled ?? false,
                    user.TwoFactorEnabled,
                });
            }
        }).AllowBeforeSecondFactor();

        // The second factor: the right code gives the token the app then sends in otpAuth. Both answers are JSON strings.
        api.MapGet("/Login/VerifyTwoAuthCode/{code}", (Store store, HttpContext ctx, string code) =>
        {
            var user = ctx.CurrentUser();
            lock (store)
            {
                if (!user.TwoFactorEnabled)
                    return Results.Json("Two-factor authentication is not enabled for this account", statusCode: 400);
                if (string.IsNullOrEmpty(user.TwoFactorCode) || code?.Trim() != user.TwoFactorCode)
                    return Results.Json("The verification code is not valid", statusCode: 400);
                return Results.Json(store.Issue(store.TwoFactorTokens, user, Store.TwoFactorTokenLifetime).Token);
            }
        }).AllowBeforeSecondFactor();

        api.MapGet("/Login/VerifyTwoAuthCredential/{credential}", (Store store, HttpContext ctx, string credential) =>
        {
            var user = ctx.CurrentUser();
            lock (store)
            {
                if (!user.TwoFactorEnabled || string.IsNullOrEmpty(user.TwoFactorCredential) || credential != user.TwoFactorCredential)
                    return Results.Json("The credential is not valid", statusCode: 400);
                return Results.Json(store.Issue(store.TwoFactorTokens, user, Store.TwoFactorTokenLifetime).Token);
            }
        }).AllowBeforeSecondFactor();

        api.MapGet("/Organisation/{id:guid}", (Store store, HttpContext ctx, Guid id) =>
        {
            if (ctx.CurrentUser().OrganisationId != id)
                return Results.StatusCode(403);
            lock (store)
                return Results.Ok(store.FindOrganisation(id));
        });

        api.MapGet("/GetUsers/{org:guid}", (Store store, HttpContext ctx, Guid org) =>
        {
            if (ctx.CurrentUser().OrganisationId != org)
                return Results.StatusCode(403);
            lock (store)
                return Results.Ok(store.Users
                    .Where(u => u.OrganisationId == org && u.Active)
                    .OrderBy(u => u.UserName)
                    .Select(u => new { u.Id, Name = u.UserName })
                    .ToList());
        });

        // An admin ends the organisation's subscription; from then on its accounts can no longer sign in.
        api.MapGet("/Organisation/EndSubscription/{org:guid}", (Store store, HttpContext ctx, Guid org) =>
        {
            var user = ctx.CurrentUser();
            lock (store)
            {
                var organisation = store.FindOrganisation(org);
                if (user.OrganisationId != org || !IsAdmin(user) || organisation == null || organisation.DemoOrganisation)
                    return Results.StatusCode(403);
                organisation.SubscriptionEnded = true;
                organisation.SubscriptionEndDate = DateTime.UtcNow;
                return Results.Ok();
            }
        });

        // An admin invites a new user into the own organisation (upsert by Id, the app retries).
        api.MapPost("/Login/NewUserRequest", (Store store, HttpContext ctx, NewUserRequest request) =>
        {
            var user = ctx.CurrentUser();
            if (request == null || string.IsNullOrWhiteSpace(request.Email))
                return Refuse(ctx, 400, "An e-mail address is required");
            if (request.Role != "User" && request.Role != "Admin")
                return Refuse(ctx, 400, "Unknown role");
            if (!IsAdmin(user) || request.OrganisationId != user.OrganisationId)
                return Results.StatusCode(403);
            lock (store)
            {
                if (store.FindUserByEmail(request.Email) != null)
                    return Refuse(ctx, 409, "This e-mail address is already registered");
                request.RequestorEmail = user.Email;
                store.NewUserRequests.RemoveAll(r => r.Id == request.Id);
                store.NewUserRequests.Add(request);
                return Results.Ok();
            }
        });
    }
}
