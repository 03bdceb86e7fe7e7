// Stand-in for the PlayFab SDK, which no package registry serves. No PlayFab service stands behind
// it: a login is answered in process with an entity token, and a server request with the address of
// a local game server (127.0.0.1), which this library does not start. Written from this
// repository's callers.

using PlayFab.MultiplayerModels;

namespace PlayFab;

/// <summary>Multiplayer servers API: game-server allocation.</summary>
public static class PlayFabMultiplayerAPI
{
    // The port a local game server is expected to listen on; nothing here listens on it.
    private const int LocalGameServerPort = 7777;

    /// <summary>
    /// Allocates a server: answers with a new ServerId, the first preferred region, and the
    /// address 127.0.0.1 with one port. No server is started. Answers with an Error when no
    /// TitleId is set, there has been no login or its entity token has expired
    /// ("EntityTokenExpired"), or the request lacks an alias id, a GUID session id or a region.
    /// </summary>
    public static Task<PlayFabResult<RequestMultiplayerServerResponse>> RequestMultiplayerServerAsync(RequestMultiplayerServerRequest request)
    {
        var error = PlayFabSession.CheckTitleId<RequestMultiplayerServerResponse>()
                    ?? PlayFabSession.CheckEntityToken<RequestMultiplayerServerResponse>();
        if (error != null)
        {
            return Task.FromResult(error);
        }

        if (request == null || string.IsNullOrWhiteSpace(request.BuildAliasParams?.AliasId))
        {
            return Task.FromResult(PlayFabError.Fail<RequestMultiplayerServerResponse>("InvalidRequest", "BuildAliasParams.AliasId is required."));
        }

        if (!Guid.TryParse(request.SessionId, out _))
        {
            return Task.FromResult(PlayFabError.Fail<RequestMultiplayerServerResponse>("InvalidRequest", "SessionId must be a GUID."));
        }

        string region = request.PreferredRegions?.FirstOrDefault(r => !string.IsNullOrWhiteSpace(r));
        if (region == null)
        {
            return Task.FromResult(PlayFabError.Fail<RequestMultiplayerServerResponse>("InvalidRequest", "PreferredRegions must name at least one region."));
        }

        return Task.FromResult(new PlayFabResult<RequestMultiplayerServerResponse>
        {
            Result = new RequestMultiplayerServerResponse
            {
                ServerId = Guid.NewGuid().ToString("N"),
                Region = region,
                IPV4Address = "127.0.0.1",
                Ports = new List<Port> { new Port { Num = LocalGameServerPort } },
            },
        });
    }
}
