// Stand-in for the PlayFab SDK, which no package registry serves. No PlayFab service stands behind
// it: a login is answered in process with an entity token, and a server request with the address of
// a local game server (127.0.0.1), which this library does not start. Written from this
// repository's callers.

using PlayFab.ClientModels;

namespace PlayFab;

/// <summary>Client API: player login.</summary>
public static class PlayFabClientAPI
{
    /// <summary>
    /// Logs in with a custom id and issues an entity token that expires 24 hours later. Answers
    /// with an Error when no TitleId is set, the custom id is empty, or the custom id has no
    /// account and CreateAccount is not set.
    /// </summary>
    public static Task<PlayFabResult<LoginResult>> LoginWithCustomIDAsync(LoginWithCustomIDRequest request)
    {
        var titleError = PlayFabSession.CheckTitleId<LoginResult>();
        if (titleError != null)
        {
            return Task.FromResult(titleError);
        }

        if (request == null || string.IsNullOrWhiteSpace(request.CustomId))
        {
            return Task.FromResult(PlayFabError.Fail<LoginResult>("InvalidParams", "CustomId is required."));
        }

        if (!PlayFabSession.TryUseAccount(PlayFabSettings.staticSettings.TitleId, request.CustomId, request.CreateAccount == true))
        {
            return Task.FromResult(PlayFabError.Fail<LoginResult>("AccountNotFound", "No account exists for this CustomId."));
        }

        var (token, expiration) = PlayFabSession.IssueEntityToken();
        return Task.FromResult(new PlayFabResult<LoginResult>
        {
            Result = new LoginResult
            {
                SessionTicket = Guid.NewGuid().ToString("N"),
                EntityToken = new EntityTokenResponse { EntityToken = token, TokenExpiration = expiration },
            },
        });
    }
}
