// Stand-in for the PlayFab SDK, which no package registry serves. No PlayFab service stands behind
// it: a login is answered in process with an entity token, and a server request with the address of
// a local game server (127.0.0.1), which this library does not start. Written from this
// repository's callers.

namespace PlayFab.ClientModels;

/// <summary>Login with a title-specific custom id.</summary>
public class LoginWithCustomIDRequest
{
    /// <summary>The custom id; required.</summary>
    public string CustomId { get; set; }

    /// <summary>Create an account when none exists for the custom id.</summary>
    public bool? CreateAccount { get; set; }
}

/// <summary>A successful login.</summary>
public class LoginResult
{
    /// <summary>The player's session ticket.</summary>
    public string SessionTicket { get; set; }

    /// <summary>The entity token and its expiry.</summary>
    public EntityTokenResponse EntityToken { get; set; }
}

/// <summary>An entity token.</summary>
public class EntityTokenResponse
{
    /// <summary>The token.</summary>
    public string EntityToken { get; set; }

    /// <summary>When the token expires, in UTC.</summary>
    public DateTime? TokenExpiration { get; set; }
}
