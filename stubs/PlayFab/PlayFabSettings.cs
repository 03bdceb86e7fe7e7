// Stand-in for the PlayFab SDK, which no package registry serves. No PlayFab service stands behind
// it: a login is answered in process with an entity token, and a server request with the address of
// a local game server (127.0.0.1), which this library does not start. Written from this
// repository's callers.

namespace PlayFab;

/// <summary>Process-wide SDK settings.</summary>
public static class PlayFabSettings
{
    /// <summary>The settings every call in the process uses.</summary>
    public static PlayFabApiSettings staticSettings { get; } = new PlayFabApiSettings();
}

/// <summary>Settings of the SDK.</summary>
public class PlayFabApiSettings
{
    /// <summary>The title (game) id. Calls answer with an error while it is not set.</summary>
    public string TitleId { get; set; }
}
