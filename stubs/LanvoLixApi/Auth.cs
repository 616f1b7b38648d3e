// Replacement backend: the sign-in check of the authenticated route group (Bearer or Basic, plus otpAuth for two-factor users).
using System.Text;

namespace LanvoLixApi;

/// <summary>Marks an endpoint that a two-factor user may call before the second factor (no otpAuth needed).</summary>
public sealed class SecondFactorNotRequired { }

public static class Auth
{
    const string UserKey = "LanvoLixApi.User";

    /// <summary>The signed-in caller, set by the group's check.</summary>
    public static User CurrentUser(this HttpContext ctx) => ctx.Items[UserKey] as User;

    /// <summary>Lets a two-factor user call the endpoint without the otpAuth header.</summary>
    public static RouteHandlerBuilder AllowBeforeSecondFactor(this RouteHandlerBuilder endpoint) =>
        endpoint.WithMetadata(new SecondFactorNotRequired());

    public static RouteGroupBuilder RequireSignedInUser(this RouteGroupBuilder group)
    {
        group.AddEndpointFilter(async (context, next) =>
        {
            var http = context.HttpContext;
            var store = http.RequestServices.GetRequiredService<Store>();
            bool beforeSecondFactor = http.GetEndpoint()?.Metadata.GetMetadata<SecondFactorNotRequired>() != null;
            User user;
            lock (store)
            {
                user = Authenticate(store, http.Request);
                if (user != null && user.TwoFactorEnabled && !beforeSecondFactor
                    && store.UserOfToken(store.TwoFactorTokens, http.Request.Headers["otpAuth"].ToString()) != user)
                    user = null;
            }
            if (user == null)
                return Results.Unauthorized();
            http.Items[UserKey] = user;
            return await next(context);
        });
        return group;
    }

    /// <summary>The user of "Bearer {access token}" or "Basic base64(email:password)", if that user may sign in.</summary>
    static User Authenticate(Store store, HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        User user = null;
        if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            user = store.UserOfToken(store.AccessTokens, header.Substring(7).Trim());
        }
        else if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                if (colon > 0)
                    user = store.CheckPassword(pair.Substring(0, colon), pair.Substring(colon + 1));
            }
            catch (FormatException)
            {
                user = null;
            }
        }
        return store.CanSignIn(user) ? user : null;
    }
}
