/*
 * Wraps a success flag and method name around an update record that holds generate and burn
 * transaction hashes and descriptions. Its account transaction ids are nullable, so an absent one
 * stays null instead of reading as zero.
 */
namespace Common.Dto.SessionInfo;

public class WeaponNftUpdateDto
{
    public bool success { get; set; }
    public string method { get; set; }
    public WeaponNftUpdateData data { get; set; }
}

public class WeaponNftUpdateData
{
    public string tokenId { get; set; }
    public int index { get; set; }
    public int nonce { get; set; }
    public string generateTxHash { get; set; }
    public string burnTxHash { get; set; }
    public string receiver { get; set; }
    public int? generatedAccountTransaction { get; set; }
    public string generateDescription { get; set; }
    public string burnDescription { get; set; }
    public bool burn { get; set; }
    public int? burnedAccountTransaction { get; set; }
}
