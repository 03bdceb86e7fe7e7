/*
 * The lowercase property name matches the App Store JSON field without attributes.
 */
namespace Common.Dto.AppStore;

public class TransactionInfoResponse
{
    public string signedTransactionInfo { get; set; }
}
