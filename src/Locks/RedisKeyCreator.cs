/*
 * Builds Redis lock key strings for per-account resources; each public method supplies a fixed
 * content label to one private formatter, so every key shares the same prefix-and-account layout.
 */
namespace Locks
{
    public static class RedisKeyCreator
    {
        public static string GetLockAccountStoreService(string accountId)
        {
            return GetLockAccountContent(accountId, "StoreService");
        }
        public static string GetLockAccountCharacterBorrow(string accountId)
        {
            return GetLockAccountContent(accountId, "CharacterBorrow");
        }

        public static string GetLockAccountPlayer(string accountId)
        {
            return GetLockAccountContent(accountId, "Player");
        }

        public static string GetLockAccountServer(string accountId, string controller)
        {
            return GetLockAccountContent(accountId, $"Server_{controller}");
        }

        /// <summary>
        /// Joins the parts with colons, for example account "42" and controller "Shop" give
        /// "GameApi:42:Server_Shop".
        /// </summary>
        private static string GetLockAccountContent(string accountId, string content)
        {
            return $"GameApi:{accountId}:{content}";
        }

    }

}
