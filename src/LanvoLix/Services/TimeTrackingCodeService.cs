/*
 * Fetches the time-tracking codes for the organisation whose id is stored in preferences. The GET
 * runs through the shared retry policy on a client from BuildHttpClientAsync. A non-success status
 * throws an Exception carrying the response body. A null or empty JSON array yields an empty list,
 * never null.
 */
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;

namespace LanvoLix.Services
{
    public class TimeTrackingCodeService : ServiceBase
    {
        public async Task<List<TimeTrackingCode>> GetTimeTrackingCodes()
        {
            // A missing preference falls back to an empty string, which leaves the request URL
            // ending in a bare slash.
            var organisationId = Preferences.Get("UserOrganisationId", "");

            List<TimeTrackingCode> result = new();

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);

            Uri uri = new Uri($"{App.ApiUrl}/TimeTrackingCode/{organisationId}");
            HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.GetAsync(uri)
            ).ConfigureAwait(continueOnCapturedContext: false);

            var responseString = await message.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (message.IsSuccessStatusCode)
            {
                TimeTrackingCode[] model = JsonConvert.DeserializeObject<TimeTrackingCode[]>(responseString);
                if (model != null && model.Count() > 0)
                {
                    result = model.ToList();
                }
            }
            else
            {
                throw new Exception(responseString);
            }

            return result.ToList();
        }
    }
}
