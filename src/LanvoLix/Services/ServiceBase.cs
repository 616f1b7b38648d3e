using Microsoft.Extensions.DependencyInjection;
using LanvoLixApp.Model;
using System.Net.Http.Headers;
using System.Text;

namespace LanvoLix.Services;

/// <summary>
/// Base class for API services
/// </summary>
public abstract class ServiceBase
{
    /// <summary>
    /// Class constructor
    /// </summary>
    public ServiceBase()
    {
    }
    /// <summary>
    /// Shorthand that always adds authentication.
    /// </summary>
    protected async Task<HttpClient> BuildHttpClientAsync() => await BuildHttpClientAsync(includeAuthentication: true);

    /// <summary>
    /// Builds a HttpClient, always sets the Json Header and optionally the Authorization header
    /// </summary>
    protected async Task<HttpClient> BuildHttpClientAsync(bool includeAuthentication = true)
    {
        var clientFactory = MauiProgram.AppServices.GetRequiredService<IHttpClientFactory>();
        // Clients come from the named factory client, so handlers and base settings set up for
        // "LanvoLixApi" apply to every service.
        var client = clientFactory.CreateClient("LanvoLixApi");

        if (!includeAuthentication)
        {
            // Clients without authentication carry no Authorization or 2FA headers.
            return client;
        }

        var loginManager = MauiProgram.AppServices.GetRequiredService<LoginManager>();

        if (App.UseBasicAuthentication)
        {
            // Use Basic Authentication
            var userName = loginManager.UserName;
            var password = loginManager.Password;

            // If either value is missing, no Authorization header is set and the request goes
            // unauthenticated.
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
            {
                var authenticationString = $"{userName}:{password}";
                var base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(authenticationString));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64String);
            }
        }
        else
        {
            TokenInfo? tokenInfo = await loginManager.GetAccessTokenInfo().ConfigureAwait(false);
            // A missing token still sets a Bearer scheme, but with no value.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenInfo?.AccessToken);

            // Add 2FA token
            if (loginManager.TwoFactorEnabled && !string.IsNullOrEmpty(loginManager.TwoFactorToken))
            {
                // The header is removed before being added, because Add would otherwise append a
                // second value to the same header.
                if (client.DefaultRequestHeaders.Contains("otpAuth"))
                {
                    client.DefaultRequestHeaders.Remove("otpAuth");
                }
                client.DefaultRequestHeaders.Add("otpAuth", loginManager.TwoFactorToken);
            }
        }

        return client;
    }
}
