/*
 * Holds a QR image URL and a manual key string; either may be null.
 */
namespace Common.Dto.ControPanel;

public class AccountQrInfo
{
    public string? QrImageUrl { get; set; }
    public string? ManualKey { get; set; }
}
