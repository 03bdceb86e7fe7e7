// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

namespace VerkoSdk.Enums;

/// <summary>
/// Kind of a ManageBlockchainItems transaction.
/// </summary>
public enum EnumCoreTransactionType
{
    Burn
}
