/*
 * Wraps the REST endpoints for expense entries and their attached files, with each method making
 * one HTTP request against App.ApiUrl. Every method gets a new client from BuildHttpClientAsync,
 * which is disposed when the method returns, and sends its request through the policy from
 * RetryPolicies.GetRetryPolicy. Entries travel as JSON through Newtonsoft. Files travel as
 * multipart form data with a "description" text part and a "file" part. The write methods report
 * success as a bool, the list and delete methods throw an Exception carrying the response body on
 * failure, and the file download catches every error and returns null.
 */
using CommunityToolkit.Maui;
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Model;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;
using System.Net.Http.Headers;
using System.Text;

namespace LanvoLix.Services
{
    public class ExpenseEntryService : ServiceBase
    {

        /// <summary>
        /// Serializes the whole entry with default Newtonsoft settings and POSTs it to the
        /// collection URL. A non-success status returns false instead of throwing, so callers must
        /// check the result.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> PostExpenseItemEntry(
    ExpenseItemEntry ExpenseItemEntry)
        {
            var json = JsonConvert.SerializeObject(ExpenseItemEntry);

            using HttpRequestMessage inputMessage = new() { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            inputMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
    httpClient.PostAsync(new Uri(App.ApiUrl + "/ExpenseItemEntry/"), inputMessage.Content)).ConfigureAwait(false);

            return response.IsSuccessStatusCode;
        }
        /// <summary>
        /// Works like the POST above but uses PUT on the same collection URL. The URL carries no
        /// id, so the entry's identity travels only inside the JSON body.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> PutExpenseItemEntry(
    ExpenseItemEntry ExpenseItemEntry)
        {
            var json = JsonConvert.SerializeObject(ExpenseItemEntry);

            using HttpRequestMessage inputMessage = new() { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            inputMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
    httpClient.PutAsync(new Uri(App.ApiUrl + "/ExpenseItemEntry/"), inputMessage.Content)).ConfigureAwait(false);

            return response.IsSuccessStatusCode;
        }
        /// <summary>
        /// Fetches one user's entries between two dates. Both dates are formatted as zero-padded
        /// yyyy-MM-dd with the invariant culture, so month 3, day 5 becomes the year followed by
        /// -03-05 whatever the device culture is. Only the date part reaches the server.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ExpenseItemEntry>> GetExpenseItemEntries(DateTime startDate, DateTime endDate, Guid userId)
        {
            List<ExpenseItemEntry> ExpenseItemEntrys = new List<ExpenseItemEntry>();

            using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            var startDateString = startDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var endDateString = endDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var uri = new Uri(App.ApiUrl + "/ExpenseItemEntry/" + startDateString + "/" + endDateString + "/" + userId.ToString());
            using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.GetAsync(uri)).ConfigureAwait(false);

            // The body is read before the status check so that, on failure, the server's error
            // text becomes the exception message.
            var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {

                var results = Newtonsoft.Json.JsonConvert.DeserializeObject<ExpenseItemEntry[]>(data);

                // A null or empty array leaves the initial empty list in place, so callers get an
                // empty list and never null.
                if (results != null && results.Count() > 0)
                {
                    ExpenseItemEntrys = results.ToList();
                }
            }
            else
            {
                throw new Exception(data);
            }

            // Entries with the newest Date come first, and entries that share a Date are ordered
            // by Created, newest first.
            return ExpenseItemEntrys
                .OrderByDescending(m => m.Date)
                .ThenByDescending(m => m.Created)
                .ToList();
        }
        /// <summary>
        /// Deletes an entry by id. A failure throws with the response body, so the returned value
        /// is true whenever the method returns normally.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeleteExpenseItemEntry(Guid guid)
        {
            using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            var uri = new Uri(App.ApiUrl + "/ExpenseItemEntry/" + guid.ToString());
            using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.DeleteAsync(uri)).ConfigureAwait(false);

            var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(data);
            }

            return response.IsSuccessStatusCode;
        }
        /// <summary>
        /// Lists the files attached to one entry through the /files sub-route. It follows the same
        /// rules as GetExpenseItemEntries: an empty list when the server sends null or no items,
        /// and an exception carrying the body on an error status.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ExpenseItemEntryFile>> GetExpenseItemEntryFiles(Guid expenseItemEntryId)
        {
            List<ExpenseItemEntryFile> ExpenseItemEntryFiles = new List<ExpenseItemEntryFile>();

            using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            var uri = new Uri(App.ApiUrl + "/ExpenseItemEntry/" + expenseItemEntryId.ToString() + "/files");
            using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.GetAsync(uri)).ConfigureAwait(false);

            var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {

                var results = Newtonsoft.Json.JsonConvert.DeserializeObject<ExpenseItemEntryFile[]>(data);

                if (results != null && results.Count() > 0)
                {
                    ExpenseItemEntryFiles = results.ToList();
                }
            }
            else
            {
                throw new Exception(data);
            }

            // Files are sorted by Created, newest first, with no secondary key.
            return ExpenseItemEntryFiles
                .OrderByDescending(m => m.Created)
                .ToList();
        }
        /// <summary>
        /// Uploads one file to an entry as multipart form data. The stream is wrapped rather than
        /// read up front, so the upload starts from its current position. Disposing formData at the
        /// end also disposes the StreamContent and, with it, the caller's stream.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> PostExpenseItemEntryFile(
            Guid expenseItemEntryId,
            string fileName, Stream image, string comment)
        {
            using var formData = new MultipartFormDataContent();
            // Optional text values (can be null or empty)
            formData.Add(new StringContent(comment ?? string.Empty), "description");
            // File part
            var fileContent = new StreamContent(image);
            // The server receives this part under the field name "file" with the given file name.
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = fileName
            };
            // The content type is always application/octet-stream, whatever the file actually
            // holds.
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            formData.Add(fileContent);

            using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
    httpClient.PostAsync(new Uri(App.ApiUrl + "/ExpenseItemEntry/" + expenseItemEntryId.ToString() + "/file"), formData)).ConfigureAwait(false);

            return response.IsSuccessStatusCode;
        }
        /// <summary>
        /// Replaces an existing attachment. It uses the same multipart layout as
        /// PostExpenseItemEntryFile but sends a PUT to /file/ followed by fileId exactly as given.
        /// The same stream-disposal rule applies.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> PutExpenseItemEntryFile(
            Guid expenseItemEntryId, string fileId,
            string fileName, Stream image, string comment)
        {
            using var formData = new MultipartFormDataContent();

            // Optional text values (can be null or empty)
            formData.Add(new StringContent(comment ?? string.Empty), "description");

            // File part
            var fileContent = new StreamContent(image);
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = fileName
            };
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            formData.Add(fileContent);

            using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
                httpClient.PutAsync(new Uri(App.ApiUrl + "/ExpenseItemEntry/"
                            + expenseItemEntryId.ToString() + "/file/" + fileId), formData)).ConfigureAwait(false);

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Removes one attachment. Like DeleteExpenseItemEntry, it throws with the response body on
        /// failure, so a normal return always yields true.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeleteExpenseItemEntryFile(Guid guid, string fileId)
        {
            using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
            var uri = new Uri(App.ApiUrl + "/ExpenseItemEntry/" + guid.ToString() + "/file/" + fileId);
            using var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.DeleteAsync(uri)).ConfigureAwait(false);

            var data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(data);
            }

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Downloads an attachment. Any exception, including the HttpRequestException that
        /// EnsureSuccessStatusCode raises on a non-success status, is written to the console and
        /// turned into null, so callers must treat null as failure.
        /// </summary>
        public async Task<Stream?> GetExpenseItemEntryFileStream(Guid guid, string fileId)
        {
            try
            {
                using HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
                var uri = new Uri(App.ApiUrl + "/ExpenseItemEntry/" + guid.ToString() + "/file/" + fileId);
                // The response is not disposed here because the returned stream comes from its
                // content. GetAsync buffers the body by default, so the stream stays readable
                // after the client is disposed.
                var response = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => httpClient.GetAsync(uri)).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStream();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error fetching file: " + ex.Message);
                return null;
            }
        }

    }
}
