/*
 * Sends a try-out sign-up as JSON with a PUT to the tryout2 endpoint through the shared retry
 * policy. It reports a non-success status in a ServiceReturnMessage instead of throwing.
 */
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;
using LanvoLixApp.Services;
using System.Net.Http.Headers;
using System.Text;
using static LanvoLix.MAUI.App.Utilities.RetryPolicies;

namespace LanvoLix.Services
{
    public class TryOutSignUpService : ServiceBase
    {
        public async Task<ServiceReturnMessage> SignUp(TryOutInfo tryOutInfo)
        {
            var serialized = JsonConvert.SerializeObject(tryOutInfo);

            var request = new HttpRequestMessage()
            {
                Content = new StringContent(serialized, Encoding.UTF8, "application/json")
            };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // Passes false to BuildHttpClientAsync, unlike the other services, which call it with
            // no argument.
            HttpClient httpClient = await BuildHttpClientAsync(false);

            using HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PutAsync(new Uri($"{App.ApiUrl}/tryout2/"), request.Content)
            ).ConfigureAwait(false);

            ServiceReturnMessage returnMessage = new();

            if (message.IsSuccessStatusCode)
            {
                returnMessage.Success = true;
            }
            else
            {
                returnMessage.Success = false;
                // On failure only the HTTP reason phrase is passed back; the response body is
                // never read.
                returnMessage.Message = message.ReasonPhrase;
            }

            return returnMessage;
        }
    }
}
