/*
 * Creates, updates, lists and deletes travel distance entries, and reads a vehicle's mileage over
 * the API. Each call takes a client from BuildHttpClientAsync and runs its request through the
 * shared retry policy. Post and Put report failure as false. The two list methods and Delete throw
 * an Exception holding the response body. GetMileage swallows every error and yields 0. Both list
 * methods return entries newest first.
 */
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;
using System.Text;
using static LanvoLix.MAUI.App.Utilities.RetryPolicies;

namespace LanvoLix.Services
{
    public class TravelDistanceEntryService : ServiceBase
    {
        /// <summary>
        /// Posts the serialized entry as JSON; a non-success status returns false and the body is
        /// left unread.
        /// </summary>
        public async Task<bool> PostTravelDistanceEntry(TravelDistanceEntry TravelDistanceEntry)
        {
            var serializedEntry = JsonConvert.SerializeObject(TravelDistanceEntry);

            var request = new HttpRequestMessage()
            {
                Content = new StringContent(serializedEntry, Encoding.UTF8, "application/json")
            };

            request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);

            using HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PostAsync(new Uri($"{App.ApiUrl}/TravelDistanceEntry/"), request.Content)
            ).ConfigureAwait(continueOnCapturedContext: false);

            return message.IsSuccessStatusCode;
        }

        /// <summary>
        /// Uses the same collection URL as the post, with no id in it, so only the serialized entry
        /// tells the server which entry to change.
        /// </summary>
        public async Task<bool> PutTravelDistanceEntry(TravelDistanceEntry TravelDistanceEntry)
        {
            var serializedEntry = JsonConvert.SerializeObject(TravelDistanceEntry);

            var request = new HttpRequestMessage()
            {
                Content = new StringContent(serializedEntry, Encoding.UTF8, "application/json")
            };

            request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);

            using HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PutAsync(new Uri($"{App.ApiUrl}/TravelDistanceEntry/"), request.Content)
            ).ConfigureAwait(continueOnCapturedContext: false);

            return message.IsSuccessStatusCode;
        }

        /// <summary>
        /// Lists one user's entries for the range given by the two dates in the path; only the date
        /// parts are sent, so any time of day is dropped.
        /// </summary>
        public async Task<List<TravelDistanceEntry>> GetTravelDistanceEntries(DateTime startDate, DateTime endDate, Guid userId)
        {
            List<TravelDistanceEntry> result = new();

            // Invariant culture keeps ASCII digits and the Gregorian calendar whatever the device
            // culture, so the segments keep the yyyy-MM-dd shape.
            var formattedStartDate = startDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var formattedEndDate = endDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);

            Uri uri = new Uri($"{App.ApiUrl}/TravelDistanceEntry/{formattedStartDate}/{formattedEndDate}/{userId}");
            HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.GetAsync(uri)
            ).ConfigureAwait(continueOnCapturedContext: false);

            var responseString = await message.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (message.IsSuccessStatusCode)
            {
                TravelDistanceEntry[] model = JsonConvert.DeserializeObject<TravelDistanceEntry[]>(responseString);
                // A null or empty array leaves the empty list in place, so callers get an empty
                // list rather than null.
                if (model != null && model.Count() > 0)
                {
                    result = model.ToList();
                }
            }
            else
            {
                throw new Exception(responseString);
            }

            // Sorts by newest Date first and breaks ties by newest Created; of two entries on the
            // same Date, the one created later comes first.
            return result
                .OrderByDescending(m => m.Date)
                .ThenByDescending(m => m.Created)
                .ToList();
        }

        /// <summary>
        /// Reads a vehicle's recorded mileage as a decimal. Any failure leaves the result at 0, so
        /// 0 can mean no mileage or a failed call. This covers exhausted retries, a non-success
        /// status and an unparsable body.
        /// </summary>
        public async Task<decimal> GetMileage(Guid vehicleId)
        {
            decimal finalValue = 0;

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);

            Uri uri = new Uri($"{App.ApiUrl}/TravelDistanceEntry/Mileage/{vehicleId.ToString()}");

            try
            {
                HttpResponseMessage response = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                    httpClient.GetAsync(uri)
                ).ConfigureAwait(continueOnCapturedContext: false);

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

                if (response.IsSuccessStatusCode)
                {
                    finalValue = JsonConvert.DeserializeObject<decimal>(responseString);
                }
                else
                {
                    // This throw is caught by the empty catch just below, so it only jumps to
                    // returning 0.
                    throw new Exception(responseString);
                }
            }
            catch (Exception) { }

            return finalValue;
        }

        /// <summary>
        /// Lists a user's entries for one project, with the same empty-result handling, error
        /// throwing and ordering as the date-range overload.
        /// </summary>
        public async Task<List<TravelDistanceEntry>> GetTravelDistanceEntries(Guid userId, Guid projectId)
        {
            List<TravelDistanceEntry> result = new();

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);

            Uri uri = new Uri($"{App.ApiUrl}/TravelDistanceEntry/{userId}/{projectId}");
            HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.GetAsync(uri)
            ).ConfigureAwait(continueOnCapturedContext: false);

            var responseString = await message.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (message.IsSuccessStatusCode)
            {
                TravelDistanceEntry[] model = JsonConvert.DeserializeObject<TravelDistanceEntry[]>(responseString);
                if (model != null && model.Count() > 0)
                {
                    result = model.ToList();
                }
            }
            else
            {
                throw new Exception(responseString);
            }

            return result
                .OrderByDescending(m => m.Date)
                .ThenByDescending(m => m.Created)
                .ToList();
        }

        /// <summary>
        /// Deletes by id; a non-success status throws with the body, so the value reaching the
        /// final return is always true.
        /// </summary>
        public async Task<bool> DeleteTravelDistanceEntry(Guid guid)
        {
            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);

            Uri uri = new Uri($"{App.ApiUrl}/TravelDistanceEntry/{guid}");

            HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.DeleteAsync(uri)
            ).ConfigureAwait(continueOnCapturedContext: false);

            var responseString = await message.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

            if (!message.IsSuccessStatusCode)
            {
                throw new Exception(responseString);
            }

            return message.IsSuccessStatusCode;
        }
    }
}
