/*
 * Fetches the locations of one project within the organisation whose id is stored in preferences
 * under "UserOrganisationId". A null or empty result gives an empty list, and an error status
 * throws an Exception carrying the response body.
 */
using CommunityToolkit.Maui;
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Model;
using LanvoLix.MAUI.App.Utilities;
using Location = LanvoLix.MAUI.App.Model.Location;

namespace LanvoLix.Services;

public class LocationService : ServiceBase
{
    public async System.Threading.Tasks.Task<List<Location>> GetLocations(Guid projectId)
    {
        var organisationId = Preferences.Get("UserOrganisationId", "");
        List<Location> locations = new List<Location>();

        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        var uri = new Uri(App.ApiUrl + "/Location/" + organisationId + "/" + projectId.ToString());
        using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.GetAsync(uri)).ConfigureAwait(false);

        var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {
            var results = JsonConvert.DeserializeObject<Location[]>(data);

            if (results != null && results.Count() > 0)
            {
                locations = results.ToList();
            }
        }
        else
        {
            throw new Exception(data);
        }

        // ToList returns a new copy, so the caller does not share the list built above.
        return locations.ToList();
    }
}
