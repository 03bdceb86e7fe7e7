namespace Common.Services.IapValidator
{
    /// <summary>
    /// Validates the receipts of one store; StoreService picks the implementation by its type.
    /// </summary>
    public interface IIapValidatorService
    {
        string GetIapExternalTransactionId(string receipt);

        Task<EnumReceiptValidationStatus> IsValid(string receipt);
    }
}
