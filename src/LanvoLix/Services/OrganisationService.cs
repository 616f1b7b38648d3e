/*
 * Reads and changes the current user's organisation through the API, using the organisation id
 * stored in MAUI Preferences under UserOrganisationId. Without that preference, the organisation
 * lookups and EndSubscription return null or false without sending a request, while GetUsers still
 * calls the API with an empty id. Every request uses an authenticated client from
 * BuildHttpClientAsync and the shared retry policy.
 */
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;
using System.Net.Http.Headers;

namespace LanvoLix.Services;

public class OrganisationService : ServiceBase
{
    /// <summary>
    /// This cancellable variant never throws: cancellation returns null silently, and any other
    /// failure, including a non-success status, is reported to Sentry and also returns null.
    /// </summary>
    public async Task<Organisation> GetOrganisation(CancellationToken token)
    {
        try
        {
            if (Microsoft.Maui.Storage.Preferences.Default.ContainsKey("UserOrganisationId"))
            {
                string organisationId = Microsoft.Maui.Storage.Preferences.Default.Get("UserOrganisationId", "");

                var client = await BuildHttpClientAsync().ConfigureAwait(false);
                try
                {
                    using var message = await RetryPolicies
                        .GetRetryPolicy()
                        .ExecuteAsync(() => client.GetAsync(new Uri($"{App.ApiUrl}/Organisation/{organisationId}"), token));

                    // A non-success status throws HttpRequestException here, and the outer catch
                    // logs it to Sentry.
                    message.EnsureSuccessStatusCode();
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<Organisation>(await message.Content.ReadAsStringAsync());
                }
                catch (OperationCanceledException)
                {
                    // A TaskCanceledException from an HttpClient timeout is also an
                    // OperationCanceledException, so a timeout returns null here without reaching
                    // Sentry.
                    return null; // cancelled, no logging
                }
            }
            else
            {
                return null;
            }
        }
        catch (Exception ex)
        {
            Sentry.SentrySdk.CaptureException(ex);
            return null;
        }
    }

    /// <summary>
    /// Get organisation name by OrganisationId
    /// </summary>
    public async Task<Organisation> GetOrganisation()
    {
        // Unlike the token overload, this one lets failures escape: EnsureSuccessStatusCode throws
        // on a non-success status and nothing here catches it. Only a missing preference yields
        // null.
        if (Microsoft.Maui.Storage.Preferences.Default.ContainsKey("UserOrganisationId"))
        {
            string organisationId = Microsoft.Maui.Storage.Preferences.Default.Get("UserOrganisationId", "");

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            using var message = await RetryPolicies
                .GetRetryPolicy()
                .ExecuteAsync(() => client.GetAsync(new Uri($"{App.ApiUrl}/Organisation/{organisationId}")))
                .ConfigureAwait(false);

            message.EnsureSuccessStatusCode();
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Organisation>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Get the list of users of an organisation
    /// </summary>
    public async Task<List<UserInfo>> GetUsers()
    {
        string result;
        // With no stored id, the default empty string gives the route .../GetUsers/, which is
        // still requested.
        string organisation = Microsoft.Maui.Storage.Preferences.Default.Get("UserOrganisationId", "");

        var client = await BuildHttpClientAsync().ConfigureAwait(false);
        var url = $"{App.ApiUrl}/GetUsers/{organisation}";

        using var message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.GetAsync(new Uri(url)))
            .ConfigureAwait(false);
        // A failed call and a null JSON body both come back as an empty list rather than an
        // exception.
        if (!message.IsSuccessStatusCode)
        {
            return new List<UserInfo>();
        }
        result = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
        return new List<UserInfo>(Newtonsoft.Json.JsonConvert.DeserializeObject<UserInfo[]>(result) ?? Array.Empty<UserInfo>());
    }

    /// <summary>
    /// End subscription
    /// </summary>
    public async Task<bool> EndSubscription()
    {
        // The subscription is ended through a GET, and the result is only whether the status code
        // was successful. Without a stored id, no request is made and the method returns false.
        if (Microsoft.Maui.Storage.Preferences.Default.ContainsKey("UserOrganisationId"))
        {
            string organisationId = Microsoft.Maui.Storage.Preferences.Default.Get("UserOrganisationId", "");

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            using HttpResponseMessage message = await RetryPolicies
                .GetRetryPolicy()
                .ExecuteAsync(() => client.GetAsync(new Uri($"{App.ApiUrl}/Organisation/EndSubscription/{organisationId}")))
                .ConfigureAwait(false);
            var endResult = message.IsSuccessStatusCode;
            return endResult;
        }
        return false;
    }
}
