// Stand-in for the PlayFab SDK, which no package registry serves. No PlayFab service stands behind
// it: a login is answered in process with an entity token, and a server request with the address of
// a local game server (127.0.0.1), which this library does not start. Written from this
// repository's callers.

namespace PlayFab;

/// <summary>The answer to an API call: either Error or Result is set.</summary>
public class PlayFabResult<T> where T : class
{
    /// <summary>Why the call failed; null on success.</summary>
    public PlayFabError Error { get; set; }

    /// <summary>The call's result; null on failure.</summary>
    public T Result { get; set; }
}

/// <summary>A failed call.</summary>
public class PlayFabError
{
    private readonly string errorName;
    private readonly string errorMessage;

    internal PlayFabError(string errorName, string errorMessage)
    {
        this.errorName = errorName;
        this.errorMessage = errorMessage;
    }

    /// <summary>The error's name and message, e.g. "EntityTokenExpired: The entity token has expired.".</summary>
    public string GenerateErrorReport()
    {
        return $"{errorName}: {errorMessage}";
    }

    internal static PlayFabResult<T> Fail<T>(string errorName, string errorMessage) where T : class
    {
        return new PlayFabResult<T> { Error = new PlayFabError(errorName, errorMessage) };
    }
}
