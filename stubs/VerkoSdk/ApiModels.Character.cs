// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

namespace VerkoSdk.ApiModels.Character;

/// <summary>
/// Character data read from an NFT. The callers only hold it as a property; no member is read.
/// </summary>
public class CharacterFromNftDataDto
{
}
