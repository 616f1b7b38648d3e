/*
 * Keeps the sign-in session in secure storage and Preferences. Login first clears any earlier
 * session, posts the credentials to Token, stores the token pair, then calls LoginService.Login2
 * to fetch the account and stores it along with four Preferences keys. When a token is needed,
 * GetAccessTokenInfo and GetAccessToken renew it first with the refresh token and then with the
 * stored credentials. RequestToken turns every failed POST into null, so each caller only checks
 * for null. Login and Logoff both invalidate the organisation context, so it is read again for the
 * new account.
 */
using System.Text;
using LanvoLix.Security;
using LanvoLix.Services;
using LanvoLixApp.Model;
using Newtonsoft.Json;

namespace LanvoLix;

/// <summary>
/// Holds the session: signs in with POST Token, keeps the tokens and the account in secure storage,
/// refreshes the access token when it runs out, and writes the user Preferences the pages read.
/// </summary>
public class LoginManager
{
    /// <summary>
    /// Used only for the token POSTs, through the named client "LanvoLixApi"; the Login2 call goes
    /// through LoginService instead.
    /// </summary>
    private readonly IHttpClientFactory _clientFactory;
    /// <summary>
    /// Invalidated on every Login and Logoff, so its next GetAsync loads the organisation of the
    /// account now signed in.
    /// </summary>
    private readonly OrganisationContext _orgCtx;

    public LoginManager(IHttpClientFactory clientFactory, OrganisationContext orgCtx)
    {
        _clientFactory = clientFactory;
        _orgCtx = orgCtx;
    }

    /// <summary>
    /// These four properties mirror the stored session: IsLoggedInAsync and Login fill them,
    /// GetAccessTokenInfo refreshes TwoFactorToken, and Logoff clears them.
    /// </summary>
    public string UserName { get; private set; }
    public string Password { get; private set; }
    public bool TwoFactorEnabled { get; private set; }
    public string TwoFactorToken { get; private set; }

    /// <summary>
    /// Signed in when an account and a token are stored and, for a two-factor account, its code was
    /// verified; no network call.
    /// </summary>
    public async Task<bool> IsLoggedInAsync()
    {
        var account = await SecureStorageAccountStore.GetAccountAsync();
        if (account == null || await SecureStorageAccountStore.GetAccessTokenInfoAsync() == null)
            return false;

        UserName = account.UserName;
        Password = account.Password;
        TwoFactorEnabled = account.TwoFactorEnabled;
        TwoFactorToken = await SecureStorageAccountStore.GetTwoFactorToken();
        // A non-two-factor account passes at once; a two-factor account needs a non-empty stored
        // token, so TwoFactorEnabled true with a token of "" gives false.
        return !TwoFactorEnabled || !string.IsNullOrEmpty(TwoFactorToken);
    }

    public async Task<bool> Login(string email, string password)
    {
        // Clearing first means a failed attempt leaves no tokens, account or Preferences of a
        // previous user behind.
        Logoff();
        var tokenInfo = await RequestToken("Token", new { Email = email, Password = password });
        if (tokenInfo == null)
            return false;

        // The token pair is stored before Login2 runs; if Login2 fails, the Logoff below removes
        // it again.
        await SaveTokens(tokenInfo);
        UserName = email;
        Password = password;

        var (success, data) = await new LoginService().Login2();
        if (!success)
        {
            Logoff();
            return false;
        }

        // The account fields come from the Login2 response and are copied both into secure storage
        // and into the Preferences keys below.
        var account = JsonConvert.DeserializeObject<Login2Info>(data);
        TwoFactorEnabled = account.TwoFactorEnabled;
        await SecureStorageAccountStore.SaveAccountAsync(new AccountInfo
        {
            UserName = email,
            Password = password,
            Role = account.Role,
            Organisation = account.Organisation,
            HourlyRatesEnabled = account.HourlyRatesEnabled,
            TwoFactorEnabled = account.TwoFactorEnabled,
        });
        // Logoff removes the same four keys; other pages read "UserId" and "UserOrganisationId"
        // from here.
        Preferences.Set("UserId", account.UserId.ToString());
        Preferences.Set("UserOrganisationId", account.OrganisationId.ToString());
        Preferences.Set("UserOrganisation", account.Organisation);
        Preferences.Set("UserEmail", account.Email);
        _orgCtx.Invalidate();
        return true;
    }

    public void Logoff()
    {
        SecureStorageAccountStore.RemoveAccount();
        SecureStorageAccountStore.RemoveAccessTokenInfo();
        SecureStorageAccountStore.RemoveRefreshTokenInfo();
        SecureStorageAccountStore.RemoveTwoFactorToken();
        foreach (var key in new[] { "UserId", "UserOrganisationId", "UserOrganisation", "UserEmail" })
            Preferences.Remove(key);
        // The chained assignment sets all three strings to null.
        UserName = Password = TwoFactorToken = null;
        TwoFactorEnabled = false;
        _orgCtx.Invalidate();
    }

    /// <summary>
    /// The stored access token, refreshed when it has expired; also picks up the two-factor token
    /// that LoginService.VerifyTwoFactorCode stored.
    /// </summary>
    public async Task<TokenInfo?> GetAccessTokenInfo()
    {
        TwoFactorToken = await SecureStorageAccountStore.GetTwoFactorToken().ConfigureAwait(false);
        var tokenInfo = await SecureStorageAccountStore.GetAccessTokenInfoAsync().ConfigureAwait(false);
        // Renewal happens only once Expires is at or before the current UTC time; an Expires of
        // 10:00 UTC read at exactly 10:00 UTC is already renewed.
        if (tokenInfo != null && tokenInfo.Expires <= DateTime.UtcNow)
            tokenInfo = await GetAccessToken(true).ConfigureAwait(false);
        return tokenInfo;
    }

    /// <summary>
    /// With forceRefresh a new access token is asked for with the refresh token, or, when that is
    /// refused, with the stored account's credentials.
    /// </summary>
    public async Task<TokenInfo> GetAccessToken(bool forceRefresh)
    {
        var tokenInfo = await SecureStorageAccountStore.GetAccessTokenInfoAsync().ConfigureAwait(false);
        // Without forceRefresh the stored token is returned even if it has expired; only a missing
        // token falls through to renewal.
        if (!forceRefresh && tokenInfo != null)
            return tokenInfo;

        var refresh = await SecureStorageAccountStore.GetRefreshTokenInfoAsync().ConfigureAwait(false);
        // With no stored refresh token the refresh POST is skipped and the credentials are tried
        // straight away.
        var renewed = refresh == null ? null : await RequestToken("Token/Refresh", new { refresh.RefreshToken }).ConfigureAwait(false);
        if (renewed == null)
        {
            var account = await SecureStorageAccountStore.GetAccountAsync().ConfigureAwait(false);
            if (account != null)
                renewed = await RequestToken("Token", new { Email = account.UserName, account.Password }).ConfigureAwait(false);
        }

        // When both attempts fail, the previously stored token, possibly null, is returned and
        // storage is left unchanged.
        if (renewed == null)
            return tokenInfo;
        await SaveTokens(renewed).ConfigureAwait(false);
        return renewed;
    }

    private async Task<TokenInfo> RequestToken(string path, object body)
    {
        try
        {
            var client = _clientFactory.CreateClient("LanvoLixApi");
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var message = await client.PostAsync(new Uri($"{App.ApiUrl}/{path}"), content).ConfigureAwait(false);
            // A non-success status yields null, which sends GetAccessToken on to its next
            // fallback.
            if (!message.IsSuccessStatusCode)
                return null;
            return JsonConvert.DeserializeObject<TokenInfo>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
        catch (HttpRequestException)
        {
            // Network failures and timeouts both yield null like a refused request; any other
            // exception, such as a JSON error, propagates.
            return null;
        }
        catch (TaskCanceledException)
        {
            return null;
        }
    }

    private static async Task SaveTokens(TokenInfo tokenInfo)
    {
        // Both stores receive the same TokenInfo, and the creation time is recorded in local time.
        await SecureStorageAccountStore.SaveAccessTokensAsync(tokenInfo).ConfigureAwait(false);
        await SecureStorageAccountStore.SaveRefreshTokensAsync(tokenInfo).ConfigureAwait(false);
        await SecureStorageAccountStore.SaveRefreshTokensCreateDateTime(DateTime.Now).ConfigureAwait(false);
    }

    /// <summary>The account that GET Login2/ returns.</summary>
    private class Login2Info
    {
        public Guid UserId { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }
        public Guid OrganisationId { get; set; }
        public string Organisation { get; set; }
        public bool HourlyRatesEnabled { get; set; }
        public bool TwoFactorEnabled { get; set; }
    }
}
