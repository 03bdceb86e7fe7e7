/*
 * Records one ad revenue amount with its currency and UTC time, the network, site and campaign,
 * the user and the platform. IsOrganic is stored as an int, not a bool.
 */
namespace Common.Data.Entities.SingularContext
{
    public class AdRevenueTransaction
    {
        public int Id { get; set; }
        public string? Currency { get; set; }
        public decimal CurrencyAmount { get; set; }
        public DateTime UtcCreated { get; set; }
        public int IsOrganic { get; set; }
        public string? Network { get; set; }
        public string? Site { get; set; }
        public string? Campaign { get; set; }
        public string? UnityUserId { get; set; }
        public string? Platform { get; set; }
    }
}
