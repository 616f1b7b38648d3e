/*
 * Drives timers held by the API: it starts and stops them from a serialized Timer, pauses,
 * continues and cancels them by id, polls progress, fetches a timer by slot number and moves its
 * start time. Every call builds a client through BuildHttpClientAsync and runs its request through
 * the shared retry policy. StartTimer reports failure as false and GetProgress as null. The other
 * calls throw an Exception holding the response body. HasSameProjectAndActivity builds on GetTimer
 * by scanning slots 1 to 5.
 */
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using System;
using System.Net.Http.Headers;
using System.Text;
using static LanvoLix.MAUI.App.Utilities.RetryPolicies;

namespace LanvoLix.Services
{
    public class TimerService : ServiceBase
    {
        /// <summary>
        /// Posts the serialized timer to the v2 endpoint; a non-success status returns false and
        /// the response body is not read.
        /// </summary>
        public async Task<bool> StartTimer(Timer timer)
        {
            // Serialize the Timer object  
            var serializedTimer = JsonConvert.SerializeObject(timer);

            var request = new HttpRequestMessage()
            {
                Content = new StringContent(serializedTimer, Encoding.UTF8, "application/json")
            };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // Wrap the HTTP call inside a delegate function  
            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(continueOnCapturedContext: false);
            using HttpResponseMessage httpResponseMessage = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PostAsync(new Uri($"{App.ApiUrl}/Timer/v2"), request.Content)
            ).ConfigureAwait(continueOnCapturedContext: false);

            return httpResponseMessage.IsSuccessStatusCode;
        }

        /// <summary>
        /// Returns the progress text while the server sends an ordinary value, and null on a
        /// non-success status or on the end signal.
        /// </summary>
        public async Task<string> GetProgress(Guid timerId)
        {
            string returnValue = null;

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);

            using HttpResponseMessage httpResponseMessage = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.GetAsync(new Uri($"{App.ApiUrl}/Timer/GetProgress/{timerId}"))
            ).ConfigureAwait(false);

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                returnValue = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Check for value being a GUID; if so then this signifies end of timer
                if (!string.IsNullOrEmpty(returnValue))
                {
                    // The body arrives as a quoted JSON string, so its quote characters are
                    // removed before the hyphen test below.
                    returnValue = returnValue.Replace("\"", "");
                    // A GUID in its usual text form contains hyphens, so any hyphen in the body
                    // counts as the end signal and yields null.
                    if (returnValue.Contains('-')) { return null; }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Posts the serialized timer to the stop endpoint; the method returns true or throws with
        /// the response body, so false is never returned.
        /// </summary>
        public async Task<bool> StopTimer(Timer timer)
        {
            var serializedTimer = JsonConvert.SerializeObject(timer);

            var request = new HttpRequestMessage()
            {
                Content = new StringContent(serializedTimer, Encoding.UTF8, "application/json")
            };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);

            using HttpResponseMessage httpResponseMessage = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PostAsync(new Uri($"{App.ApiUrl}/Timer/Stop"), request.Content)
            ).ConfigureAwait(false);

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Sends an empty POST with the id in the path; PauseTimer and ContinueTimer follow the
        /// same pattern, returning true or throwing with the body.
        /// </summary>
        public async Task<bool> CancelTimer(Guid timerId)
        {
            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);

            using HttpResponseMessage httpResponseMessage = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PostAsync(new Uri($"{App.ApiUrl}/Timer/Cancel/{timerId}"), null)
            ).ConfigureAwait(false);

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new Exception(errorMessage);
            }
        }

        public async Task<bool> PauseTimer(Guid timerId)
        {
            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);

            using HttpResponseMessage httpResponseMessage = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PostAsync(new Uri($"{App.ApiUrl}/Timer/Pause/{timerId}"), null)
            ).ConfigureAwait(false);

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new Exception(errorMessage);
            }
        }

        public async Task<bool> ContinueTimer(Guid timerId)
        {
            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);

            using HttpResponseMessage httpResponseMessage = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PostAsync(new Uri($"{App.ApiUrl}/Timer/Continue/{timerId}"), null)
            ).ConfigureAwait(false);

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Fetches the timer in a numbered slot for the user id stored in preferences; an empty
        /// stored id leaves an empty path segment.
        /// </summary>
        public async Task<Timer> GetTimer(int sequence)
        {
            var userId = Preferences.Get("UserId", "");

            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            using HttpResponseMessage httpResponseMessage = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.GetAsync(new Uri($"{App.ApiUrl}/Timer/{userId}/{sequence.ToString()}"))
            ).ConfigureAwait(false);

            var responseString = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);

            Timer returnValue = null;
            if (httpResponseMessage.IsSuccessStatusCode)
            {
                returnValue = JsonConvert.DeserializeObject<Timer>(responseString);
            }
            else
            {
                throw new Exception(responseString);
            }

            return returnValue;
        }

        public async Task<bool> HasSameProjectAndActivity(Guid? parentProjectId, Guid projectId, Guid? activityId)
        {
            // Slots 1 through 5 are queried one after another, so up to five GETs run before false
            // comes back.
            int maxSequence = 5;

            for (int sequence = 1; sequence <= maxSequence; sequence++)
            {
                // GetTimer throws on a non-success status, which ends the whole scan with that
                // exception rather than skipping the slot.
                Timer existingTimer = await GetTimer(sequence);

                // Two nulls compare equal, so a null parentProjectId or activityId matches timers
                // that have none, and a finished timer never matches. Example: slot 2 with the
                // same project, null activity and state Paused returns true without querying slots
                // 3 to 5.
                if (existingTimer.ParentProjectId == parentProjectId &&
                    existingTimer.ProjectId == projectId &&
                    existingTimer.ActivityId == activityId &&
                    existingTimer.State != TimerState.Finished)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the new start time in the query string of a body-less PUT; returns true or throws
        /// with the response body.
        /// </summary>
        public async Task<bool> UpdateStartTime(Guid timerId, DateTimeOffset startTime)
        {
            HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);

            // The invariant pattern keeps the offset, written like +02:00, and escaping turns it
            // into %2B02%3A00 so the plus sign survives query-string decoding instead of becoming
            // a space.
            var formattedStartTime = Uri.EscapeDataString(startTime.ToString("yyyy-MM-dd'T'HH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture));
            var url = $"{App.ApiUrl}/Timer/UpdateStartTime/{timerId}?startTime={formattedStartTime}";

            using HttpResponseMessage response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PutAsync(new Uri(url), null)
            ).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                var errorMessage = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new Exception(errorMessage);
            }
        }
    }
}
