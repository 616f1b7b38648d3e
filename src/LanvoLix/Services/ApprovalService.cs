/*
 * Wraps the approval and leave endpoints under App.ApiUrl as async calls. Each call awaits the
 * inherited BuildHttpClientAsync, runs one request through the policy from
 * RetryPolicies.GetRetryPolicy, and turns the response into a bool or a list. Read methods
 * deserialize the body with Newtonsoft.Json and replace a null result with an empty list. Write
 * and action methods report only whether the status was a success, except the two delete methods,
 * which throw with the response body on failure. The current user and organisation come from the
 * MAUI Preferences keys "UserId" and "UserOrganisationId", which default to an empty string when
 * unset.
 */
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;
using Sentry;
using System.Text;

namespace LanvoLix.Services
{
    /// <summary>
    /// Keeps no fields of its own; every method awaits BuildHttpClientAsync on each call, so no
    /// client or response is held between calls.
    /// </summary>
    public class ApprovalService : ServiceBase
    {
        /// <summary>
        /// Returns false unless the server answers with a success status and a body that
        /// deserializes to a JSON boolean; a non-success status returns false without reporting
        /// anything.
        /// </summary>
        public async Task<bool> IsInApprovalGroup()
        {
            var InApprovalGroup = false;

            var client = await BuildHttpClientAsync();

            // With no stored id, the empty default yields the path "/CanApprove/" with an empty
            // trailing segment.
            var userId = Preferences.Default.Get("UserId", string.Empty);
            using var result = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(App.ApiUrl + "/CanApprove/" + userId)));
            // The body read starts here, and its text is taken through .Result both in the parse
            // and in the Sentry message below.
            var responseString = result.Content.ReadAsStringAsync();
            if (result.IsSuccessStatusCode)
            {
                try
                {
                    // A body of true or false parses directly; text that isn't a JSON boolean
                    // throws and is caught below, which leaves the result false.
                    InApprovalGroup = JsonConvert.DeserializeObject<bool>(responseString.Result);
                }
                catch (Exception ex)
                {
                    // The raw body goes to Sentry at Info level before the exception itself, so
                    // the server text that failed to parse is recorded next to the stack trace.
                    SentrySdk.CaptureMessage("Error checking if user is in approval group: Api result: " + responseString.Result, SentryLevel.Info);
                    SentrySdk.CaptureException(ex);
                }
            }

            return InApprovalGroup;
        }
        /// <summary>
        /// Lists the periods for the stored organisation; the status code is not checked, so the
        /// body is parsed whatever the server returned.
        /// </summary>
        public async Task<List<ApprovedPeriod>> GetApprovedPeriods()
        {
            var organisation = Preferences.Default.Get("UserOrganisationId", string.Empty);

            ApprovedPeriod[]? approvedPeriods;

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            // An unset organisation id gives the path "/ApprovedPeriods/" with an empty last
            // segment.
            var url = App.ApiUrl + "/ApprovedPeriods/" + organisation;
            using var message = RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).Result;
            var result = message.Content.ReadAsStringAsync();

            // A JSON null body gives null here, which the next line turns into an empty list; a
            // body that isn't a JSON array of ApprovedPeriod makes this throw to the caller.
            approvedPeriods = JsonConvert.DeserializeObject<ApprovedPeriod[]>(result.Result);

            return approvedPeriods != null ? new List<ApprovedPeriod>(approvedPeriods) : new List<ApprovedPeriod>();
        }

        /// <summary>
        /// Fetches open leave requests from a fixed path, so the URL carries no user or
        /// organisation segment; the response is parsed without checking its status code.
        /// </summary>
        public async Task<List<LeaveRequest>> GetOpenLeaveRequests()
        {
            var organisationId = Preferences.Get("UserOrganisationId", string.Empty);

            LeaveRequest[]? leaveRequests;

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/getopenleaverequests";
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);
            // The try/finally disposes the response even when reading or deserializing throws, and
            // that exception then reaches the caller.
            try
            {
                leaveRequests = JsonConvert.DeserializeObject<LeaveRequest[]>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
                // Copies the array into a new list; a JSON null body yields an empty list rather
                // than null, so callers can enumerate the result without a null check.
                return leaveRequests != null ? new List<LeaveRequest>(leaveRequests) : new List<LeaveRequest>();
            }
            finally
            {
                message?.Dispose();
            }
        }

        /// <summary>
        /// Follows the same steps as GetOpenLeaveRequests but uses the approval path; the status
        /// code is likewise not checked before parsing.
        /// </summary>
        public async Task<List<LeaveRequest>> GetOpenLeaveRequestsForApproval()
        {
            var organisationId = Preferences.Get("UserOrganisationId", string.Empty);

            LeaveRequest[]? leaveRequests;

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/getleaverequestsforapproval";
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);
            try
            {
                leaveRequests = JsonConvert.DeserializeObject<LeaveRequest[]>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
                return leaveRequests != null ? new List<LeaveRequest>(leaveRequests) : new List<LeaveRequest>();
            }
            finally
            {
                message?.Dispose();
            }
        }

        /// <summary>
        /// Fetches leave requests for one user between two dates; only the date part of each
        /// DateTime is sent, so any time of day is dropped.
        /// </summary>
        public async Task<List<LeaveRequest>> GetApprovedLeaveRequests(DateTime startDate, DateTime endDate, string userId)
        {
            var organisationId = Preferences.Get("UserOrganisationId", string.Empty);

            LeaveRequest[]? leaveRequests;

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            // Each date becomes month-day-year with no zero padding: a start date with Month 3 and
            // Day 5 gives the segment "3-5-" followed by the year, not "03-05". The userId string
            // is appended unchanged as the last segment.
            var url = App.ApiUrl + "/getleaverequestsbydaterange/" + startDate.Month.ToString() + "-" + startDate.Day.ToString() + "-" + startDate.Year.ToString() + "/" + endDate.Month.ToString() + "-" + endDate.Day.ToString() + "-" + endDate.Year.ToString() + "/" + userId;
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);
            try
            {
                // A non-success response body is still deserialized here, and anything other than
                // a JSON array or null throws after the finally block disposes the response.
                leaveRequests = JsonConvert.DeserializeObject<LeaveRequest[]>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
                return leaveRequests != null ? new List<LeaveRequest>(leaveRequests) : new List<LeaveRequest>();
            }
            finally
            {
                message?.Dispose();
            }
        }

        /// <summary>
        /// Uses the same date format as GetApprovedLeaveRequests but adds no user segment, so the
        /// URL ends at the end date.
        /// </summary>
        public async Task<List<LeaveRequest>> GetMyApprovedLeaveRequests(DateTime startDate, DateTime endDate)
        {
            var organisationId = Preferences.Get("UserOrganisationId", string.Empty);

            LeaveRequest[]? leaveRequests;

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/getmyleaverequestsbydaterange/" + startDate.Month.ToString() + "-" + startDate.Day.ToString() + "-" + startDate.Year.ToString() + "/" + endDate.Month.ToString() + "-" + endDate.Day.ToString() + "-" + endDate.Year.ToString();
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);
            try
            {
                leaveRequests = JsonConvert.DeserializeObject<LeaveRequest[]>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
                return leaveRequests != null ? new List<LeaveRequest>(leaveRequests) : new List<LeaveRequest>();
            }
            finally
            {
                message?.Dispose();
            }
        }

        /// <summary>
        /// Posts the request as JSON and returns true only for a success status.
        /// </summary>
        public async Task<bool> CreateLeaveRequest(LeaveRequest leaveRequest)
        {
            var itemJson = JsonConvert.SerializeObject(leaveRequest);
            var inputMessage = new HttpRequestMessage();
            // The body is the Newtonsoft serialization of the whole LeaveRequest, sent as UTF-8
            // with content type application/json.
            inputMessage.Content = new StringContent(itemJson, Encoding.UTF8, "application/json");
            inputMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.PostAsync(new Uri(App.ApiUrl + "/createleaverequest"), inputMessage.Content)).ConfigureAwait(false);
            try
            {
                // The body is read before disposal, but its text plays no part in the returned
                // value.
                var jsonResult = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                return message.IsSuccessStatusCode;
            }
            finally
            {
                message?.Dispose();
            }

        }
        /// <summary>
        /// Sends the serialized LeaveRequest with PUT to a fixed path, so the record to update is
        /// identified only by data inside the JSON body; returns whether the status was a success.
        /// </summary>
        public async Task<bool> UpdateLeaveRequest(LeaveRequest leaveRequest)
        {
            var itemJson = JsonConvert.SerializeObject(leaveRequest);
            var inputMessage = new HttpRequestMessage();
            inputMessage.Content = new StringContent(itemJson, Encoding.UTF8, "application/json");
            inputMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.PutAsync(new Uri(App.ApiUrl + "/updateleaverequest"), inputMessage.Content)).ConfigureAwait(false);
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
        /// Never returns false: a success status returns true, and any other status throws an
        /// Exception whose message is the response body, so callers must catch it to see the
        /// server's error text.
        /// </summary>
        public async Task<bool> DeleteLeaveRequest(Guid id)
        {
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            // The Guid is written in its default hyphenated form as the last path segment.
            Uri uri = new Uri(App.ApiUrl + "/deleteleaverequest/" + id.ToString());

            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.DeleteAsync(uri)).ConfigureAwait(false);
            try
            {
                // The body is read before the status check so that it can become the exception
                // message below.
                var result = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!message.IsSuccessStatusCode)
                {
                    throw new Exception(result);
                }
                return message.IsSuccessStatusCode;
            }
            finally
            {
                message?.Dispose();
            }
        }

        /// <summary>
        /// Lists the users attached to one approval period; the period id is the only input, and no
        /// stored preference is read.
        /// </summary>
        public async Task<List<User>> GetUsersForApproval(Guid approvalPeriodId)
        {

            User[]? users;

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/GetUsersForApproval/" + approvalPeriodId.ToString();
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);
            try
            {
                users = JsonConvert.DeserializeObject<User[]>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
                return users != null ? new List<User>(users) : new List<User>();
            }
            finally
            {
                message?.Dispose();
            }
        }

        /// <summary>
        /// Uses the stored "UserId" instead of a parameter, so the list is for whoever is signed
        /// in; an unset id gives an empty final segment.
        /// </summary>
        public async Task<List<UserInfo>> GetUsersIcanApprove()
        {
            var userId = Preferences.Default.Get("UserId", string.Empty);

            UserInfo[]? users;

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/GetUsersIcanApprove/" + userId;
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);
            try
            {
                users = JsonConvert.DeserializeObject<UserInfo[]>(await message.Content.ReadAsStringAsync());
                return users != null ? new List<UserInfo>(users) : new List<UserInfo>();
            }
            finally
            {
                message?.Dispose();
            }
        }

        /// <summary>
        /// Approves one user for one period by posting with no body to /Approve/{period}/{user};
        /// the result is only the status check, and the response body is never read.
        /// </summary>
        public async Task<bool> Approve(Guid approvalPeriodId, Guid userId)
        {
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/Approve/" + approvalPeriodId.ToString() + "/" + userId.ToString();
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
        /// Posts with no body to act on one leave request by id; the response status is the only
        /// result.
        /// </summary>
        public async Task<bool> ApproveLeaveRequest(Guid id)
        {
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/ApproveLeaveRequest/" + id.ToString();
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
        /// Works like ApproveLeaveRequest but uses the retract path; it returns true only on a
        /// success status.
        /// </summary>
        public async Task<bool> RetractLeaveRequest(Guid id)
        {
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/RetractLeaveRequest/" + id.ToString();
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
        /// Works like ApproveLeaveRequest but uses the reject path; it returns true only on a
        /// success status.
        /// </summary>
        public async Task<bool> RejectLeaveRequest(Guid id)
        {
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/RejectLeaveRequest/" + id.ToString();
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
        /// Mirrors Approve with the same two-segment path under /UnApprove; it returns true only on
        /// a success status.
        /// </summary>
        public async Task<bool> UnApprove(Guid approvalPeriodId, Guid userId)
        {
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/UnApprove/" + approvalPeriodId.ToString() + "/" + userId.ToString();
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
        /// Fetches the annual leave overview for the stored organisation and returns an empty list
        /// when the body deserializes to null.
        /// </summary>
        public async Task<List<OverviewAnnualLeave>> GetOverviewAnnualLeaves()
        {
            OverviewAnnualLeave[]? overviewAnnuals;

            var organisationId = Preferences.Get("UserOrganisationId", string.Empty);

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + "/GetOverviewAnnualLeave/" + organisationId;
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);
            try
            {
                overviewAnnuals = JsonConvert.DeserializeObject<OverviewAnnualLeave[]>(await message.Content.ReadAsStringAsync());
                return overviewAnnuals != null ? new List<OverviewAnnualLeave>(overviewAnnuals) : new List<OverviewAnnualLeave>();
            }
            finally
            {
                message?.Dispose();
            }
        }

        /// <summary>
        /// Loads the day entries of one leave request from a nested days path; the Guid is
        /// interpolated in its default hyphenated form.
        /// </summary>
        public async Task<List<LeaveDetailListItem>> GetLeaveDetailsForLeaveRequest(Guid leaveRequestListItemId)
        {
            var organisation = Preferences.Get("UserOrganisationId", string.Empty);

            LeaveDetailListItem[]? leaveRequestDays;

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var url = App.ApiUrl + $"/leaveRequests/{leaveRequestListItemId}/days";
            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);
            try
            {
                leaveRequestDays = JsonConvert.DeserializeObject<LeaveDetailListItem[]>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
                return leaveRequestDays != null ? new List<LeaveDetailListItem>(leaveRequestDays) : new List<LeaveDetailListItem>();
            }
            finally
            {
                message?.Dispose();
            }
        }
        /// <summary>
        /// Posts one day entry under its parent request: leaveDetail.LeaveRequestId chooses the
        /// URL, and the whole item, including that id, goes in the JSON body.
        /// </summary>
        public async Task<bool> CreateLeaveRequestDay(LeaveDetailListItem leaveDetail)
        {
            var itemJson = JsonConvert.SerializeObject(leaveDetail);
            var inputMessage = new HttpRequestMessage();
            inputMessage.Content = new StringContent(itemJson, Encoding.UTF8, "application/json");
            inputMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.PostAsync(new Uri(App.ApiUrl + $"/leaverequests/{leaveDetail.LeaveRequestId}/days"), inputMessage.Content)).ConfigureAwait(false);
            try
            {
                var jsonResult = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                return message.IsSuccessStatusCode;
            }
            finally
            {
                message?.Dispose();
            }

        }
        /// <summary>
        /// Both leaveDetail.LeaveRequestId and leaveDetail.Id go into the PUT path, so both must be
        /// set on the item before calling.
        /// </summary>
        public async Task<bool> UpdateLeaveRequestDay(LeaveDetailListItem leaveDetail)
        {
            var itemJson = JsonConvert.SerializeObject(leaveDetail);
            var inputMessage = new HttpRequestMessage();
            inputMessage.Content = new StringContent(itemJson, Encoding.UTF8, "application/json");
            inputMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.PutAsync(new Uri(App.ApiUrl + $"/leaverequests/{leaveDetail.LeaveRequestId}/days/{leaveDetail.Id}"), inputMessage.Content)).ConfigureAwait(false);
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
        /// Follows DeleteLeaveRequest: it returns true on success and otherwise throws an Exception
        /// carrying the response body.
        /// </summary>
        public async Task<bool> DeleteLeaveRequestDay(Guid leaveRequestId, Guid id)
        {
            var client = await BuildHttpClientAsync().ConfigureAwait(false);

            Uri uri = new Uri(App.ApiUrl + $"/leaverequests/{leaveRequestId}/days/{id}");

            var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.DeleteAsync(uri)).ConfigureAwait(false);
            try
            {
                var result = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!message.IsSuccessStatusCode)
                {
                    throw new Exception(result);
                }
                return message.IsSuccessStatusCode;
            }
            finally
            {
                message?.Dispose();
            }
        }
    }
}
