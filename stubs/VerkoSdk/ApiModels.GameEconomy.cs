// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

using VerkoSdk.Enums;

namespace VerkoSdk.ApiModels.GameEconomy;

/// <summary>
/// An item a player holds, with its quantity.
/// </summary>
public class PlayerItem
{
    public string Name { get; set; }
    public decimal Quantity { get; set; }
    public string DisplayName { get; set; }
    public string Category { get; set; }
}

/// <summary>
/// One item for ManageBlockchainItems. A burn sets transactionType = Burn with userId, tokenId,
/// tokenType and amount; a grant leaves transactionType null and sets account_id, item_name,
/// token_type and amount.
/// </summary>
public class ManageBlockchainItemsDto
{
    public decimal amount { get; set; }
    public string description { get; set; }

    public string userId { get; set; }
    public string tokenId { get; set; }
    public int tokenType { get; set; }
    public EnumCoreTransactionType? transactionType { get; set; }

    public string account_id { get; set; }
    public string item_name { get; set; }
    /// <summary>The caller's token-type enum value (boxed), or null.</summary>
    public object token_type { get; set; }
}

/// <summary>
/// Request to mint a weapon NFT of the collection token_id for user_id.
/// </summary>
public class WeaponMintDto
{
    public string user_id { get; set; }
    public string nft_name { get; set; }
    public string token_id { get; set; }
    public string nft_image { get; set; }
    public string description { get; set; }
}

/// <summary>
/// Request to burn weapon NFTs.
/// </summary>
public class WeaponsDismantleDto
{
    public List<WeaponDismantleDto> burn_nfts { get; set; }
}

/// <summary>
/// One weapon NFT to burn, named by collection token_id and nonce.
/// </summary>
public class WeaponDismantleDto
{
    public string user_id { get; set; }
    public string token_id { get; set; }
    public int nonce { get; set; }
    public string description { get; set; }
}

/// <summary>
/// The JSON error body that MintNftWeapon puts in OperationResult.Message.
/// </summary>
public class GameApiErrorResponse
{
    public ErrorMetadata metadata { get; set; }

    public class ErrorMetadata
    {
        public string message { get; set; }
    }
}
