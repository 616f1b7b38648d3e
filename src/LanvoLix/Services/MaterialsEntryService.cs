/*
 * Client-side create, update, read and delete for materials entries on the MaterialsEntry API
 * route. Post and put send the serialized entry, get builds a user and project path and returns a
 * sorted list, and delete removes an entry by id. Each call takes a fresh authenticated client
 * from BuildHttpClientAsync and runs through the shared retry policy. Post and put report failure
 * as false, while get and delete throw an Exception carrying the response body.
 */
using System.Net.Http.Headers;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;
using System.Text;

namespace LanvoLix.Services;

public class MaterialsEntryService : ServiceBase
{
    /// <summary>
    /// Save a material entry in the Database if it does not exist
    /// </summary>
    public async Task<bool> PostMaterialsEntry(MaterialsEntry materialsEntry)
    {
        // Post and put send the same JSON to the same route, and the HTTP verb is the only
        // difference between the two requests.
        var postData = Newtonsoft.Json.JsonConvert.SerializeObject(materialsEntry);

        HttpRequestMessage inputMessage = new HttpRequestMessage
        {
            Content = new StringContent(postData, Encoding.UTF8, "application/json")
        };
        inputMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        using HttpResponseMessage message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.PostAsync(new Uri($"{App.ApiUrl}/MaterialsEntry/"), inputMessage.Content))
            .ConfigureAwait(false);

        return message.IsSuccessStatusCode;
    }

    public async Task<bool> PutMaterialsEntry(MaterialsEntry materialsEntry)
    {
        var postData = Newtonsoft.Json.JsonConvert.SerializeObject(materialsEntry);

        HttpRequestMessage inputMessage = new HttpRequestMessage
        {
            Content = new StringContent(postData, Encoding.UTF8, "application/json")
        };
        inputMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        using HttpResponseMessage message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.PutAsync(new Uri($"{App.ApiUrl}/MaterialsEntry/"), inputMessage.Content))
            .ConfigureAwait(false);

        return message.IsSuccessStatusCode;
    }

    public async Task<List<MaterialsEntry>> GetMaterialEntries(string userId, string projectId, string parentProjectid)
    {
        List<MaterialsEntry> workEntries = new List<MaterialsEntry>();
        string uri;

        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        // A missing parent or the all-zero Guid string counts as no parent. With userId u and
        // projectId p the route is .../MaterialsEntry/u/p, while a real parent q gives
        // .../MaterialsEntry/u/p/q.
        if (string.IsNullOrEmpty(parentProjectid) == true || parentProjectid == Guid.Empty.ToString())
        {
            uri = $"{userId}/{projectId}";
        }
        else
        {
            uri = $"{userId}/{projectId}/{parentProjectid}";
        }

        Uri uriResult = new Uri($"{App.ApiUrl}/MaterialsEntry/" + uri);

        using HttpResponseMessage message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.GetAsync(uriResult))
            .ConfigureAwait(false);

        // The body is read before the status check so it can serve as the exception message on
        // failure.
        var data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (message.IsSuccessStatusCode)
        {
            MaterialsEntry[] entriesFormApi = Newtonsoft.Json.JsonConvert.DeserializeObject<MaterialsEntry[]>(data);

            // A null or empty array leaves the initial empty list, so callers get an empty list
            // rather than null.
            if (entriesFormApi != null && entriesFormApi.Count() > 0)
            {
                workEntries = entriesFormApi.ToList();
            }
        }
        else
        {
            throw new Exception(data);
        }
        // Newest first: entries are ordered by Date descending, and entries that share a Date are
        // ordered by EntryCreated descending.
        return workEntries.OrderByDescending(m => m.Date).ThenByDescending(m => m.EntryCreated).ToList();
    }

    public async Task<bool> DeleteMaterialsEntry(Guid guid)
    {
        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        Uri uri = new Uri($"{App.ApiUrl}/MaterialsEntry/{guid}");

        using HttpResponseMessage message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.DeleteAsync(uri))
            .ConfigureAwait(false);

        var data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);

        // Failure throws with the body text, so whenever this method returns, it returns true.
        if (!message.IsSuccessStatusCode)
        {
            throw new Exception(data);
        }

        return message.IsSuccessStatusCode;
    }
}
