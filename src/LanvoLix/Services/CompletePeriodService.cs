/*
 * Lists periods, marks them complete and reverses that for the signed-in user through the API
 * under App.ApiUrl. The organisation and user ids come from MAUI Preferences with empty-string
 * defaults. Each call builds a client through BuildHttpClientAsync, runs one request through the
 * retry policy, and disposes the response in a finally block. Unlike the list calls in
 * ApprovalService, the period list checks the status code before parsing.
 */
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;

namespace LanvoLix.Services
{
    public class CompletePeriodService : ServiceBase
    {
        /// <summary>
        /// A non-success status returns an empty list without reading the body, and a JSON null
        /// body is replaced with an empty array, so the method returns a list rather than null.
        /// </summary>
        public async Task<List<CompletedPeriod>> GetPeriodList()
        {
            var organisation = Preferences.Default.Get("UserOrganisationId", string.Empty);
            var userId = Preferences.Default.Get("UserId", string.Empty);
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            // The organisation and then the user id form the last two segments; an unset
            // organisation leaves an empty segment, giving "/CompletePeriod//" followed by the
            // user id.
            var url = App.ApiUrl + "/CompletePeriod/" + organisation + "/" + userId;
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);
            try
            {
                if (!message.IsSuccessStatusCode)
                {
                    return new List<CompletedPeriod>();
                }
                return new List<CompletedPeriod>(JsonConvert.DeserializeObject<CompletedPeriod[]>(await message.Content.ReadAsStringAsync()) ?? Array.Empty<CompletedPeriod>());
            }
            finally
            {
                message?.Dispose();
            }
        }
        /// <summary>
        /// Marks the period complete for the stored user; it returns true only on a success status,
        /// and the body is not read.
        /// </summary>
        public async Task<bool> Complete(Guid periodId)
        {
            var userId = Preferences.Default.Get("UserId", string.Empty);
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/CompletePeriod/Complete/" + periodId.ToString() + "/" + userId;
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.PostAsync(new Uri(url), null)).ConfigureAwait(false);
            try
            {
                return message.IsSuccessStatusCode;
            }
            finally
            {
                message?.Dispose();
            }
        }
        /// <summary>
        /// Reverses Complete using the same period-and-user path shape under UnComplete.
        /// </summary>
        public async Task<bool> UnComplete(Guid periodId)
        {
            var userId = Preferences.Default.Get("UserId", string.Empty);
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/CompletePeriod/UnComplete/" + periodId.ToString() + "/" + userId;
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.PostAsync(new Uri(url), null)).ConfigureAwait(false);
            try
            {
                return message.IsSuccessStatusCode;
            }
            finally
            {
                message?.Dispose();
            }
        }
    }
}
