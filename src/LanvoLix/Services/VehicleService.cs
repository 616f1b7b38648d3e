/*
 * Reads vehicles from the API, either all vehicles for the organisation stored in preferences or
 * one vehicle by id. Both requests run through the shared retry policy on a client from
 * BuildHttpClientAsync. Both throw an Exception holding the response body when the status is not a
 * success.
 */
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;

namespace LanvoLix.Services
{
    public class VehicleService : ServiceBase
    {
        public async Task<List<Vehicle>> GetVehicles()
        {
            // A missing preference falls back to an empty string, leaving the URL ending in a bare
            // slash.
            var organisationId = Preferences.Get("UserOrganisationId", "");

            List<Vehicle> result = new();

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);

            Uri uri = new Uri($"{App.ApiUrl}/Vehicle/{organisationId}");

            using HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.GetAsync(uri)
            ).ConfigureAwait(continueOnCapturedContext: false);

            var responseString = await message.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (message.IsSuccessStatusCode)
            {
                Vehicle[] model = JsonConvert.DeserializeObject<Vehicle[]>(responseString);
                // A null or empty array keeps the empty list, so the caller gets an empty list and
                // never null.
                if (model != null && model.Count() > 0)
                {
                    result = model.ToList();
                }
            }
            else
            {
                throw new Exception(responseString);
            }

            return result;
        }

        /// <summary>
        /// An error status throws the body, as in GetVehicles.
        /// </summary>
        public async Task<Vehicle> GetVehicle(Guid vehicleId)
        {
            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);

            string url = $"{App.ApiUrl}/Vehicle/{vehicleId}";
            using HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.GetAsync(new Uri(url))
            ).ConfigureAwait(continueOnCapturedContext: false);

            var responseString = await message.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (!message.IsSuccessStatusCode)
            {
                throw new Exception(responseString);
            }

            // A JSON body of null deserializes to a null Vehicle, which is returned as is.
            Vehicle model = JsonConvert.DeserializeObject<Vehicle>(responseString);

            return model;
        }
    }
}
