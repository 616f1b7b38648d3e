/*
 * Fetches the hourly rates for the organisation whose id is stored in preferences under
 * "UserOrganisationId". An error status returns an empty list instead of throwing.
 */
using CommunityToolkit.Maui;
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;

namespace LanvoLix.Services
{
    public class HourlyRateService : ServiceBase
    {
        public async System.Threading.Tasks.Task<List<HourlyRate>> GetHourlyRates()
        {
            var organisationId = Preferences.Get("UserOrganisationId", "");
            using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            using var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.GetAsync(new Uri(App.ApiUrl + "/HourlyRates/" + organisationId))).ConfigureAwait(false);

            // A null result from the parse makes the List constructor throw.
            var data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!message.IsSuccessStatusCode)
            {
                return new List<HourlyRate>();
            }
            // The parsed array is copied into a new list, which the caller then owns.
            var hourlyRates = new List<HourlyRate>(JsonConvert.DeserializeObject<HourlyRate[]>(data));

            return hourlyRates;
        }
    }
}
