// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

namespace VerkoSdk.ApiModels.User;

/// <summary>
/// Request for a user's SFTs and tokens.
/// </summary>
public class GetUserSftsAndTokensDto
{
    public List<string> sftCollections { get; set; }
    public string userId { get; set; }
}
