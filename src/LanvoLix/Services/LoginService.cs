/*
 * Wraps the login-related API calls. Each method gets an authenticated client from
 * BuildHttpClientAsync, sends one request to an App.ApiUrl route through the shared retry policy,
 * and reduces the response to a bool or to a status-and-body pair. Only VerifyTwoFactorCode keeps
 * state: it saves the token the server returns into secure storage, while the other methods leave
 * nothing behind.
 */
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Models;
using LanvoLix.Security;
using System.Net.Http.Headers;
using System.Text;

namespace LanvoLix.Services;

public class LoginService : ServiceBase
{
    /// <summary>
    /// Send new user request to Api endpoint
    /// </summary>
    public async Task<bool> NewUserRequest(NewUserRequest newUserRequest)
    {
        // The request body is the whole NewUserRequest serialized as Newtonsoft JSON and wrapped
        // in UTF-8 StringContent.
        var ms = Newtonsoft.Json.JsonConvert.SerializeObject(newUserRequest);

        HttpRequestMessage inputMessage = new HttpRequestMessage
        {
            Content = new StringContent(ms, Encoding.UTF8, "application/json")
        };
        inputMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        using HttpResponseMessage message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.PostAsync(new Uri($"{App.ApiUrl}/Login/NewUserRequest"), inputMessage.Content))
            .ConfigureAwait(false);

        // Only the status code counts; the response body is never read.
        return message.IsSuccessStatusCode;
    }

    public async Task<bool> VerifyTwoFactorCode(string code)
    {
        string signInResult = "";
        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        // The code is appended as a raw path segment with a trailing slash, so code 123456 gives
        // .../Login/VerifyTwoAuthCode/123456/.
        Uri uri = new Uri($"{App.ApiUrl}/Login/VerifyTwoAuthCode/" + code + "/");

        using HttpResponseMessage message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.GetAsync(uri))
            .ConfigureAwait(false);

        if (message.IsSuccessStatusCode)
        {
            // The body is parsed as a JSON string literal, so a body of "abc" yields abc, and that
            // value is stored as the two-factor token before true is returned.
            signInResult = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
            await SecureStorageAccountStore.SaveTwoFactorToken(signInResult);
            return true;
        }
        else
        {
            return false;
        }
    }

    public async Task<bool> VerifyTwoFactorCredential(string credential)
    {
        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        Uri uri = new Uri($"{App.ApiUrl}/Login/VerifyTwoAuthCredential/" + credential + "/");

        using HttpResponseMessage message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.GetAsync(uri))
            .ConfigureAwait(false);

        if (message.IsSuccessStatusCode)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public async Task<Tuple<bool, string>> Login2()
    {
        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        using HttpResponseMessage message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.GetAsync(new Uri($"{App.ApiUrl}/Login2/")))
            .ConfigureAwait(false);

        // The body is read whether or not the call succeeded, so on failure the caller gets the
        // server's response text alongside false.
        bool succes = message.IsSuccessStatusCode;
        string data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);

        return Tuple.Create(succes, data);
    }
}
