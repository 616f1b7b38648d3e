using Newtonsoft.Json;
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Models;
using System.Text;

namespace LanvoLix.Services;

/// <summary>
/// Reads and saves the activities of projects.
/// </summary>
public class ActivityService : ServiceBase
{
    /// <summary>
    /// The active activities that can be chosen for a project.
    /// </summary>
    public Task<List<Activity2>> GetActivities(string projectId) => GetList($"{App.ApiUrl}/Activities/{projectId}");

    /// <summary>
    /// The active activities that can be chosen for a sub-project: its own and those its parent shares with sub-projects.
    /// </summary>
    public Task<List<Activity2>> GetActivitiesSubProject(string projectId) => GetList($"{App.ApiUrl}/ActivitiesSubProject/{projectId}");

    /// <summary>
    /// Every activity of a project, inactive ones too.
    /// </summary>
    public Task<List<Activity2>> GetActivities3(string projectId) => GetList($"{App.ApiUrl}/Activities3/{projectId}");

    /// <summary>
    /// The leave activities of the organisation stored in preferences.
    /// </summary>
    public Task<List<Activity2>> GetLeaveActivities() => GetList($"{App.ApiUrl}/LeaveActivities/{Preferences.Default.Get("UserOrganisationId", "")}");

    /// <summary>
    /// Adds or updates an activity (by Id).
    /// </summary>
    public async Task<bool> PostActivity(Activity2 activity)
    {
        var postData = JsonConvert.SerializeObject(activity);
        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        using var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
            client.PostAsync(new Uri($"{App.ApiUrl}/Activities2/Save/"), new StringContent(postData, Encoding.UTF8, "application/json"))).ConfigureAwait(false);

        return message.IsSuccessStatusCode;
    }

    async Task<List<Activity2>> GetList(string url)
    {
        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        using var message = await RetryPolicies.GetRetryPolicy().ExecuteAsync(() => client.GetAsync(new Uri(url))).ConfigureAwait(false);

        var data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!message.IsSuccessStatusCode)
        {
            throw new Exception(data);
        }

        return new List<Activity2>(JsonConvert.DeserializeObject<Activity2[]>(data) ?? Enumerable.Empty<Activity2>());
    }
}
