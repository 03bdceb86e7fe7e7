// Stand-in for the PlayFab SDK, which no package registry serves. No PlayFab service stands behind
// it: a login is answered in process with an entity token, and a server request with the address of
// a local game server (127.0.0.1), which this library does not start. Written from this
// repository's callers.

namespace PlayFab.MultiplayerModels;

/// <summary>Request for a game server.</summary>
public class RequestMultiplayerServerRequest
{
    /// <summary>The build alias to allocate from; required.</summary>
    public BuildAliasParams BuildAliasParams { get; set; }

    /// <summary>A GUID naming the game session; required.</summary>
    public string SessionId { get; set; }

    /// <summary>Regions in order of preference; at least one is required.</summary>
    public List<string> PreferredRegions { get; set; }
}

/// <summary>Names a build by alias.</summary>
public class BuildAliasParams
{
    /// <summary>The alias id.</summary>
    public string AliasId { get; set; }
}

/// <summary>An allocated game server.</summary>
public class RequestMultiplayerServerResponse
{
    /// <summary>The server's id.</summary>
    public string ServerId { get; set; }

    /// <summary>The region the server is in.</summary>
    public string Region { get; set; }

    /// <summary>The server's IPv4 address.</summary>
    public string IPV4Address { get; set; }

    /// <summary>The server's ports.</summary>
    public List<Port> Ports { get; set; }
}

/// <summary>A server port.</summary>
public class Port
{
    /// <summary>The port number.</summary>
    public int Num { get; set; }
}
