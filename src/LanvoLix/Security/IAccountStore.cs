/*
 * Contract for storing, reading and deleting account info, and for checking the logged-in state.
 */
using Newtonsoft.Json;

namespace LanvoLix.Security
{
    public interface IAccountStore
    {
        bool IsLoggedIn();

        void SetAccountInfo(AccountInfo accountInfo);

        AccountInfo GetAccountInfo();

        void DeleteAccount();
    }
}
