/*
 * Calls the hours-entry endpoints to create, update, list and delete entries and to answer yes/no
 * questions about approved periods. Each call builds a new client, runs through the retry policy
 * and puts any dates inside the URL path. Two date layouts are used, both without zero padding:
 * month-day-year for most routes and year-month-day for the date-range approval check. Most
 * methods that read data throw an Exception carrying the response body on failure.
 * GetHoursEntriesForPeriod instead logs to Sentry and returns an empty list for every failure
 * except 401.
 */
using CommunityToolkit.Maui;
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Services.Input;
using Sentry;
using System.Net.Http.Headers;
using System.Text;

namespace LanvoLix.Services;

public class HoursEntryService : ServiceBase
{
    /// <summary>
    /// POSTs the entry as JSON and reports success as a bool, without throwing on an error status.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> PostHoursEntry(HoursEntry hoursEntry)
    {
        var json = JsonConvert.SerializeObject(hoursEntry);

        using HttpRequestMessage inputMessage = new() { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        inputMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
            httpClient.PostAsync(new Uri(App.ApiUrl + "/HoursEntry/"), inputMessage.Content)).ConfigureAwait(false);

        return response.IsSuccessStatusCode;
    }
    /// <summary>
    /// Sends the entry and its images in one multipart request. A "hoursEntry" part holds the JSON,
    /// and each image gets its own part, all under the same field name "file". With an empty list,
    /// only the JSON part is sent. The JSON part keeps StringContent's default text/plain type.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> PostHoursEntryWithFiles(HoursEntry hoursEntry, List<ImageFile> files)
    {
        var json = JsonConvert.SerializeObject(hoursEntry);
        using var formData = new MultipartFormDataContent
{
    { new StringContent(json), "hoursEntry" }
};

        foreach (var file in files)
        {
            var fileContent = new StreamContent(file.Image);
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = file.FileName
            };
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            formData.Add(fileContent);
        }

        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);

        using var response = await RetryPolicies.GetRetryPolicy()
            .ExecuteAsync(() => httpClient.PostAsync(new Uri(App.ApiUrl + "/HoursEntryWithFiles/"), formData))
            .ConfigureAwait(false);

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Uses PUT on the same collection URL as the POST, so the entry's identity must be inside the
    /// JSON body.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> PutHoursEntry(HoursEntry hoursEntry)
    {
        var json = JsonConvert.SerializeObject(hoursEntry);

        using HttpRequestMessage inputMessage = new() { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        inputMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
            httpClient.PutAsync(new Uri(App.ApiUrl + "/HoursEntry/"), inputMessage.Content)).ConfigureAwait(false);

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Lists one user's entries for a single day. The date is sent as unpadded month-day-year, so
    /// month 3, day 5 gives 3-5- followed by the year. Results come back in server order, and the
    /// list is empty when the server returns null or no items.
    /// </summary>
    public async System.Threading.Tasks.Task<List<HoursEntry>> GetHoursEntries(string userId, DateTime date)
    {
        List<HoursEntry> hoursEntries = new List<HoursEntry>();

        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        var uri = new Uri(App.ApiUrl + "/HoursEntry/" + userId + "/" + date.Month.ToString() + "-" + date.Day.ToString() + "-" + date.Year.ToString());
        using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.GetAsync(uri)).ConfigureAwait(false);

        var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {

            var results = Newtonsoft.Json.JsonConvert.DeserializeObject<HoursEntry[]>(data);

            if (results != null && results.Count() > 0)
            {
                hoursEntries = results.ToList();
            }
        }
        else
        {
            throw new Exception(data);
        }

        return hoursEntries;
    }

    public async System.Threading.Tasks.Task<List<HoursEntry>> GetHoursEntriesForPeriod(string userId, DateTime startDate, DateTime endDate)
    {
        List<HoursEntry> hoursEntries = new List<HoursEntry>();

        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        // Both ends of the range use the same unpadded month-day-year layout as GetHoursEntries.
        var uri = new Uri(App.ApiUrl + "/GetHoursEntriesForPeriod/" + userId + "/" + startDate.Month.ToString() + "-" + startDate.Day.ToString() + "-" + startDate.Year.ToString() + "/" + endDate.Month.ToString() + "-" + endDate.Day.ToString() + "-" + endDate.Year.ToString());

        try
        {
            using var response = await RetryPolicies.GetRetryPolicy()
                .ExecuteAsync(() => httpClient.GetAsync(uri)).ConfigureAwait(false);

            var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                SentrySdk.CaptureMessage($"Failed calling {uri}", SentryLevel.Warning);

                // Only throw for auth errors
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // This exception is not one of the types caught below, so it escapes the
                    // method and reaches the caller.
                    throw new UnauthorizedAccessException();
                }

                // For other server errors, return empty list
                return new List<HoursEntry>();
            }

            // A null parse gives an empty list. Malformed JSON is not caught here and propagates
            // to the caller.
            var results = JsonConvert.DeserializeObject<HoursEntry[]>(data);
            return results?.ToList() ?? new List<HoursEntry>();
        }
        catch (HttpRequestException httpEx)
        {
            // Network-related errors
            SentrySdk.CaptureException(httpEx);
            return new List<HoursEntry>();
        }
        catch (TaskCanceledException timeoutEx)
        {
            // Timeout errors
            SentrySdk.CaptureException(timeoutEx);
            // This catch also covers any other cancellation of the request, not just a timeout.
            return new List<HoursEntry>();
        }
    }
    /// <summary>
    /// Asks whether the date falls in an approved period for the user. The body is parsed as a JSON
    /// boolean such as true, and an error status throws with the body as the message.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> IsInApprovedPeriod(DateTime date, string userId)
    {
        var result = false;

        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        var uri = new Uri(App.ApiUrl + "/HoursEntry/isinapprovedperiod/" + userId + "/" + date.Month.ToString() + "-" + date.Day.ToString() + "-" + date.Year.ToString());
        using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.GetAsync(uri)).ConfigureAwait(false);

        var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {

            result = JsonConvert.DeserializeObject<bool>(data);

        }
        else
        {
            throw new Exception(data);
        }

        return result;
    }

    public async System.Threading.Tasks.Task<bool> DateRangeIsInApprovedPeriod(DateTime startDate, DateTime endDate, string userId)
    {
        var result = false;

        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        // This route takes year-month-day, unlike the others, so month 3, day 5 gives the year
        // followed by -3-5, without padding.
        var uri = new Uri(App.ApiUrl + "/HoursEntry/daterangeisinapprovedperiod2/" + userId + "/" + startDate.Year.ToString() + "-" + startDate.Month.ToString() + "-" + startDate.Day.ToString() + "/" + endDate.Year.ToString() + "-" + endDate.Month.ToString() + "-" + endDate.Day.ToString());
        using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.GetAsync(uri)).ConfigureAwait(false);

        var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {

            result = JsonConvert.DeserializeObject<bool>(data);

        }
        else
        {
            throw new Exception(data);
        }

        return result;
    }

    /// <summary>
    /// Uses the same boolean contract as IsInApprovedPeriod, but keyed by a period id instead of a
    /// date.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> PeriodIsApprovedForUser(Guid periodId, string userId)
    {
        var result = false;

        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        var uri = new Uri(App.ApiUrl + "/HoursEntry/periodisapprovedforuser/" + userId + "/" + periodId.ToString());
        using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.GetAsync(uri)).ConfigureAwait(false);

        var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {

            result = JsonConvert.DeserializeObject<bool>(data);

        }
        else
        {
            throw new Exception(data);
        }

        return result;
    }
    /// <summary>
    /// Returns no value, so success is signalled only by not throwing. An error status throws with
    /// the response body as the message.
    /// </summary>
    public async System.Threading.Tasks.Task DeleteHoursEntry(Guid guid)
    {
        using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        var uri = new Uri(App.ApiUrl + "/HoursEntry/" + guid.ToString());
        using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.DeleteAsync(uri)).ConfigureAwait(false);

        var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception(data);
        }
    }
}
