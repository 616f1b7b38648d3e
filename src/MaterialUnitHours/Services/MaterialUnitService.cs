/*
 * Fetches material units from the web API through an HTTP client built by the base class, wrapping
 * each GET in a retry policy and deserializing the JSON body with Newtonsoft.Json. The list call
 * scopes its request by the organisation id kept in app preferences and answers a failed status
 * with an empty list. The single-item call instead throws an exception carrying the response body.
 */
namespace MaterialUnitHours.Services;

public class MaterialUnitService : LanvoLix.Services.ServiceBase
{
    #region Task<List<MaterialUnit>> GetMaterialUnits()
    public async Task<List<LanvoLixApp.Model.MaterialUnit>> GetMaterialUnits()
    {
        // An unset preference yields an empty string, so the URL then ends in a slash with no
        // organisation segment.
        string organisation = Microsoft.Maui.Storage.Preferences.Default.Get("UserOrganisationId", "");
        HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        string url = $"{LanvoLix.App.ApiUrl}/Materials/MaterialList/{organisation}";
        using HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
        {
            // The delegate builds a fresh Uri and GET call each time it runs, so every retry
            // attempt sends its own request.
            var request = new Uri(url);

            return httpClient.GetAsync(request);
        }).ConfigureAwait(false);
        string data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!message.IsSuccessStatusCode)
        {
            return new List<LanvoLixApp.Model.MaterialUnit>();
        }
        List<LanvoLixApp.Model.MaterialUnit> materialUnits = new List<LanvoLixApp.Model.MaterialUnit>(Newtonsoft.Json.JsonConvert.DeserializeObject<LanvoLixApp.Model.MaterialUnit[]>(data));
        return materialUnits;
    }
    #endregion

    #region Task<MaterialUnit> GetMaterialUnit(Guid materialUnitId)
    public async Task<LanvoLixApp.Model.MaterialUnit> GetMaterialUnit(Guid materialUnitId)
    {
        HttpClient httpClient = await BuildHttpClientAsync().ConfigureAwait(false);
        string url = $"{LanvoLix.App.ApiUrl}/Materials/MaterialUnit/{materialUnitId.ToString()}";
        using HttpResponseMessage message = await LanvoLix.MAUI.App.Utilities.RetryPolicies.GetRetryPolicy().ExecuteAsync(() =>
        {
            var request = new Uri(url);

            return httpClient.GetAsync(request);
        }).ConfigureAwait(false);
        // The body is read before the status check so its text can become the exception message
        // below.
        string data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!message.IsSuccessStatusCode)
        {
            throw new Exception(data);
        }
        LanvoLixApp.Model.MaterialUnit materialUnit = Newtonsoft.Json.JsonConvert.DeserializeObject<LanvoLixApp.Model.MaterialUnit>(data);
        return materialUnit;
    }
    #endregion
}
