// Stand-in for the PlayFab SDK, which no package registry serves. No PlayFab service stands behind
// it: a login is answered in process with an entity token, and a server request with the address of
// a local game server (127.0.0.1), which this library does not start. Written from this
// repository's callers.

namespace PlayFab;

/// <summary>The accounts and the entity token of this process, like the SDK's process-wide login.</summary>
internal static class PlayFabSession
{
    internal static readonly TimeSpan EntityTokenLifetime = TimeSpan.FromHours(24);

    private static readonly object Sync = new();

    // Custom ids that have an account, per title.
    private static readonly HashSet<(string TitleId, string CustomId)> Accounts = new();

    private static string entityToken;
    private static DateTime entityTokenExpiration;

    /// <summary>Null when a TitleId is set, else the error to answer with.</summary>
    internal static PlayFabResult<T> CheckTitleId<T>() where T : class
    {
        return string.IsNullOrWhiteSpace(PlayFabSettings.staticSettings.TitleId)
            ? PlayFabError.Fail<T>("InvalidTitleId", "PlayFabSettings.staticSettings.TitleId is not set.")
            : null;
    }

    /// <summary>False when the custom id has no account and none may be created.</summary>
    internal static bool TryUseAccount(string titleId, string customId, bool createAccount)
    {
        lock (Sync)
        {
            return Accounts.Contains((titleId, customId)) || (createAccount && Accounts.Add((titleId, customId)));
        }
    }

    internal static (string Token, DateTime Expiration) IssueEntityToken()
    {
        lock (Sync)
        {
            entityToken = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            entityTokenExpiration = DateTime.UtcNow.Add(EntityTokenLifetime);
            return (entityToken, entityTokenExpiration);
        }
    }

    /// <summary>Null when a valid entity token exists, else the error to answer with.</summary>
    internal static PlayFabResult<T> CheckEntityToken<T>() where T : class
    {
        lock (Sync)
        {
            if (entityToken == null)
            {
                return PlayFabError.Fail<T>("NotAuthenticated", "Must be logged in to call this method.");
            }

            if (DateTime.UtcNow >= entityTokenExpiration)
            {
                return PlayFabError.Fail<T>("EntityTokenExpired", "The entity token has expired.");
            }

            return null;
        }
    }
}
