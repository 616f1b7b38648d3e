/*
 * Loads and changes projects for the organisation id stored in MAUI Preferences under
 * UserOrganisationId, using an empty id when none is stored. The readers call the Projects,
 * Projects2, ParentProjects and SubProjects routes and turn the JSON arrays into lists, returning
 * an empty list rather than null when the body is null. They differ in failure handling: some
 * return an empty list on a bad status, GetProjects also logs parse errors to Sentry, and
 * GetProjects2 parses the body whatever the status. Saving posts a Project2, and deleting returns
 * a ServiceReturnMessage in the user's language.
 */
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Models;
using LanvoLixApp.Model;
using LanvoLixApp.Services;
using System.Net.Http.Headers;
using System.Text;

namespace LanvoLix.Services;

/// <summary>
/// This Service is used to get a Project information from the API
/// </summary>
public class ProjectService : ServiceBase
{
    /// <summary>
    /// Get the list of Projects in an organisation in to a List
    /// </summary>
    public async Task<List<Project>> GetProjects()
    {
        string organisation = Microsoft.Maui.Storage.Preferences.Default.Get("UserOrganisationId", "");


        var client = await BuildHttpClientAsync().ConfigureAwait(false);
        var url = $"{App.ApiUrl}/Projects/{organisation}";

        using var message = await RetryPolicies
        .GetRetryPolicy()
        .ExecuteAsync(() => client.GetAsync(new Uri(url)))
        .ConfigureAwait(false);
        
        // The body is read before the status check so it can be included in the Sentry message if
        // parsing fails.
        var apiMessage = await message.Content.ReadAsStringAsync().ConfigureAwait(false);

        Project[]? projectList = null;
        try
        {
            // A non-success status skips parsing, which leaves projectList null and makes the
            // result an empty list.
            if(message.IsSuccessStatusCode)
                projectList = Newtonsoft.Json.JsonConvert.DeserializeObject<Project[]>(apiMessage);   
        }
        catch (Exception ex)
        {
            // A parse error is logged twice, once as the exception and once as an Info-level
            // message with the raw response text. The method then returns an empty list instead of
            // throwing.
            Sentry.SentrySdk.CaptureException(ex);
            Sentry.SentrySdk.CaptureMessage($"Error deserializing projects: {apiMessage}", Sentry.SentryLevel.Info);
        }

        return new List<Project>(projectList ?? Enumerable.Empty<Project>());
    }

    /// <summary>
    /// Get the list of Projects in an organisation in to a List
    /// </summary>
    public async Task<List<Models.Project2>> GetProjects2()
    {
        string organisation = Microsoft.Maui.Storage.Preferences.Default.Get("UserOrganisationId", "");

        var client = await BuildHttpClientAsync().ConfigureAwait(false);
        var url = $"{App.ApiUrl}/Projects2/{organisation}";

        using var message = await RetryPolicies
        .GetRetryPolicy()
        .ExecuteAsync(() => client.GetAsync(new Uri(url)))
        .ConfigureAwait(false);

        // The body is parsed without checking the status code, so a body that is not a JSON array
        // of Project2 makes DeserializeObject throw to the caller.
        var projects = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Project2[]>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));

        var list = new List<Models.Project2>(projects ?? Enumerable.Empty<Models.Project2>());

        if (projects != null)
        {
            // Sort the activities of each project
            foreach (var project in list)
            {
                // Lists of zero or one activity are already in order. Longer lists are replaced by
                // a new list sorted by ActivityName, so Paint, Assembly becomes Assembly, Paint.
                if (project.Activities != null && project.Activities.Count > 1)
                {
                    // Sort the activities alphabetically by activity name
                    var sortedActivities = project.Activities.OrderBy(a => a.ActivityName).ToList();
                    project.Activities = sortedActivities;
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Get the list of Projects in an organisation in to a List
    /// </summary>
    public async Task<List<Project>> GetParentProjects()
    {
        string organisation = Microsoft.Maui.Storage.Preferences.Default.Get("UserOrganisationId", "");

        var client = await BuildHttpClientAsync().ConfigureAwait(false);
        var url = $"{App.ApiUrl}/ParentProjects/{organisation}";

        using var message = await RetryPolicies
        .GetRetryPolicy()
        .ExecuteAsync(() => client.GetAsync(new Uri(url)))
        .ConfigureAwait(false);
        // A failed call returns an empty list, so callers cannot tell an error from an
        // organisation with no parent projects.
        if (!message.IsSuccessStatusCode)
            return new List<Project>();
        var projectList = Newtonsoft.Json.JsonConvert.DeserializeObject<Project[]>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));

        return new List<Project>(projectList ?? Enumerable.Empty<Project>());
    }

    public async Task<List<Project>> GetSubProjects(Guid projectId)
    {
        var client = await BuildHttpClientAsync().ConfigureAwait(false);
        // Sub-projects are looked up by the parent project's Guid alone, not by organisation.
        var url = $"{App.ApiUrl}/SubProjects/{projectId.ToString()}";

        using var message = await RetryPolicies
        .GetRetryPolicy()
        .ExecuteAsync(() => client.GetAsync(new Uri(url)))
            .ConfigureAwait(false);
        if (!message.IsSuccessStatusCode)
            return new List<Project>();
        var projectList = Newtonsoft.Json.JsonConvert.DeserializeObject<Project[]>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));

        return new List<Project>(projectList ?? Enumerable.Empty<Project>());
    }

    /// <summary>
    /// Post a new Project
    /// </summary>
    public async Task<bool> PostProject(Project2 project)
    {
        // The Project2 is sent as JSON to Projects2/Save, and only whether the status was
        // successful is returned.
        var postData = Newtonsoft.Json.JsonConvert.SerializeObject(project);

        HttpRequestMessage inputMessage = new HttpRequestMessage
        {
            Content = new StringContent(postData, Encoding.UTF8, "application/json")
        };
        inputMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        using HttpResponseMessage message = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.PostAsync(new Uri($"{App.ApiUrl}/Projects2/Save/"), inputMessage.Content))
            .ConfigureAwait(false);

        return message.IsSuccessStatusCode;
    }

    /// <summary>
    /// Delete a project
    /// </summary>
    public async Task<ServiceReturnMessage> DeleteProject(Guid projectId)
    {
        // Locale() must return at least two characters, because Substring(0, 2) throws otherwise.
        // Only a locale beginning with nl selects Dutch and every other locale falls back to en,
        // so nl-BE gives nl and de-DE gives en.
        var uicultureName = L10n.Locale().Substring(0, 2);
        var language = "en";
        if (uicultureName == "nl")
        {
            language = "nl";
        }
        // The language becomes a route segment, for example .../Projects2/Delete/nl/{projectId}.
        string url = $@"{App.ApiUrl}/Projects2/Delete/{language}/{projectId}";

        ServiceReturnMessage serviceReturnMessage = new ServiceReturnMessage();

        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        using var message = await RetryPolicies
        .GetRetryPolicy()
        .ExecuteAsync(() => client.DeleteAsync(url))
        .ConfigureAwait(false);

        // On success, the server's own ServiceReturnMessage is returned as parsed. On failure, a
        // local one is filled with Success set to false and the HTTP reason phrase.
        if (message.IsSuccessStatusCode)
        {
            var data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
            serviceReturnMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<ServiceReturnMessage>(data);
        }
        else
        {
            serviceReturnMessage.Success = false;
            serviceReturnMessage.Message = message.ReasonPhrase;
        }
        return serviceReturnMessage;
    } 
}
