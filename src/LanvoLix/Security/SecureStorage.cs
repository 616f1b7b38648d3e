/*
 * Stores the signed-in account, the access and refresh token records, the refresh token's creation
 * time and a two-factor token in MAUI SecureStorage, each under its own fixed key. The account and
 * token records are saved as Newtonsoft JSON and read back into AccountInfo or TokenInfo; the
 * timestamp and the two-factor token are stored as strings. Reads of the JSON records and of the
 * two-factor token swallow storage errors and return null or an empty string. Saving the account
 * or the two-factor token, and reading or writing the timestamp, let errors reach the caller.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using LanvoLixApp.Model;

namespace LanvoLix.Security
{
    /// <summary>
    /// Serialized whole to JSON under the Account key, so every property, Password included, is
    /// part of the stored string.
    /// </summary>
    public class AccountInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Role { get; set; }
        public string Organisation { get; set; }
        public bool HourlyRatesEnabled { get; set; }
        public bool TwoFactorEnabled { get; set; }
    }

    public class SecureStorageAccountStore
    {
        public static async Task SaveAccountAsync(AccountInfo account)
        {
            try
            {
                string accountAsString = JsonConvert.SerializeObject(account);
                await SecureStorage.SetAsync("Account", accountAsString);
            }
            catch (Exception)
            {
                // Rethrows unchanged, so callers see storage or serialization failures. The token
                // save methods below drop them instead.
                throw;
            }
        }

        public static bool RemoveAccount()
        {
            // Each Remove method returns SecureStorage.Remove's result, which is true only when
            // the key existed and was deleted.
            return SecureStorage.Remove("Account");
        }

        public static bool RemoveRefreshTokenInfo()
        {
            return SecureStorage.Remove("RefreshTokenInfo");
        }

        public static bool RemoveAccessTokenInfo()
        {
            return SecureStorage.Remove("AccessTokenInfo");
        }

        public static async Task<AccountInfo> GetAccountAsync()
        {
            string tokenJson = null;
            try
            {
                tokenJson = await SecureStorage.GetAsync("Account").ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Possible that device doesn't support secure storage on device.
            }

            // Null is returned both when nothing is stored and when the read threw, so callers
            // cannot tell the two apart. The two token getters below follow the same rule.
            if (!string.IsNullOrEmpty(tokenJson))
            {
                var token = JsonConvert.DeserializeObject<AccountInfo>(tokenJson);
                return token;
            }

            return null;
        }

        public static async Task<TokenInfo> GetAccessTokenInfoAsync()
        {
            string tokenJson = null;
            try
            {
                tokenJson = await SecureStorage.GetAsync("AccessTokenInfo")
                    .ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Possible that device doesn't support secure storage on device.
            }

            if (!string.IsNullOrEmpty(tokenJson))
            {
                var token = JsonConvert.DeserializeObject<TokenInfo>(tokenJson);
                return token;
            }

            return null;
        }

        public static async Task<TokenInfo> GetRefreshTokenInfoAsync()
        {
            string tokenJson = null;
            try
            {
                tokenJson = await SecureStorage.GetAsync("RefreshTokenInfo")
                    .ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Possible that device doesn't support secure storage on device.
            }

            if (!string.IsNullOrEmpty(tokenJson))
            {
                var token = JsonConvert.DeserializeObject<TokenInfo>(tokenJson);
                return token;
            }

            return null;
        }

        /// <summary>
        /// Serialization and storage errors are dropped here and in SaveAccessTokensAsync, so the
        /// caller gets a completed task either way.
        /// </summary>
        public static async Task SaveRefreshTokensAsync(TokenInfo tokenInfo)
        {
            try
            {
                string accountAsString = JsonConvert.SerializeObject(tokenInfo);
                await SecureStorage.SetAsync("RefreshTokenInfo", accountAsString).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        public static async Task SaveAccessTokensAsync(TokenInfo tokenInfo)
        {
            try
            {
                string accountAsString = JsonConvert.SerializeObject(tokenInfo);
                await SecureStorage.SetAsync("AccessTokenInfo", accountAsString).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        public static async Task<DateTime> GetRefreshTokensCreateDateTime()
        {
            // Not wrapped in try/catch, so a storage failure propagates. A missing key gives
            // DateTime.MinValue.
            string result = await SecureStorage.GetAsync("RefreshTokenCreateDateTime").ConfigureAwait(false);
            if (result == null)
            {
                return DateTime.MinValue;
            }

            // Parsing uses the same en-US culture as the save below, so the round trip does not
            // depend on the device culture. An unparseable value also gives MinValue.
            CultureInfo enUS = new CultureInfo("en-US");
            if (DateTime.TryParse(result, enUS, DateTimeStyles.None, out var resultDateTime))
            {
                return resultDateTime;
            }

            return DateTime.MinValue;
        }

        public static async Task SaveRefreshTokensCreateDateTime(DateTime createDateTime)
        {
            // ToString with a culture uses the general "G" pattern (month/day/year, then time with
            // AM/PM). This drops sub-second precision and the DateTimeKind, so the value reads
            // back as Unspecified.
            await SecureStorage.SetAsync("RefreshTokenCreateDateTime", createDateTime.ToString(new CultureInfo("en-US")))
                               .ConfigureAwait(false);
        }

        // >>> 2FA token helpers <<<
        public static async Task<string> GetTwoFactorToken()
        {
            string token = null;
            try
            {
                token = await SecureStorage.GetAsync("TwoFactorToken").ConfigureAwait(false);
            }
            catch (Exception)
            {
                // ignore
            }
            // A missing token and a failed read both become an empty string rather than null.
            return token ?? string.Empty;
        }

        public static async Task SaveTwoFactorToken(string token)
        {
            // Unlike the JSON saves, storage errors here reach the caller.
            await SecureStorage.SetAsync("TwoFactorToken", token).ConfigureAwait(false);
        }

        public static bool RemoveTwoFactorToken()
        {
            return SecureStorage.Remove("TwoFactorToken");
        }
    }
}
