// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

namespace VerkoSdk.ApiModels.GameEconomy.Responses;

/// <summary>
/// A user's balance of one token or SFT.
/// </summary>
public class UserTokenBalance
{
    public string tokenId { get; set; }
    public decimal amount { get; set; }
}

/// <summary>
/// The outcome of one item of ManageBlockchainItems. status is "success" or "failed".
/// </summary>
public class ManageBlockchainItemResult
{
    public bool isError { get; set; }
    public string status { get; set; }
    public string tokenId { get; set; }
    public string item_name { get; set; }
    public decimal amount { get; set; }
    public ManageBlockchainItemMetadata metadata { get; set; }
}

public class ManageBlockchainItemMetadata
{
    /// <summary>The error message of a failed item, otherwise null.</summary>
    public string message { get; set; }
    public bool is_blockchain { get; set; }
}

/// <summary>
/// A minted weapon NFT: its image, its index in the collection and its nonce.
/// </summary>
public class WeaponMintResult
{
    public string image { get; set; }
    public int? index { get; set; }
    public int nonce { get; set; }
}

/// <summary>
/// The answer of UpdateNftDynamicDataStats.
/// </summary>
public class UpdateNftDynamicDataResult
{
    public bool IsOk { get; set; }
    public string Message { get; set; }
}

/// <summary>
/// Terms of a lending offer.
/// </summary>
public class LendingOffer
{
    public DateTime? LoanEnds { get; set; }
    public decimal PayEarnings { get; set; }
    public decimal Price { get; set; }
    public List<string> Strings { get; set; }
}

/// <summary>
/// Counts of lending events in a period.
/// </summary>
public class LendingStatsData
{
    public int direct_lendings_created { get; set; }
    public int direct_lendings_unlisted { get; set; }
    public int direct_lendings_withdrawn { get; set; }
    public int public_borrow_started_count { get; set; }
    public int public_borrow_ended_count { get; set; }
    public int public_lendings_created { get; set; }
    public int public_lendings_withdrawn { get; set; }
}
