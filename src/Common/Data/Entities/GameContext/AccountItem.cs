/*
 * Records how much of one item an account holds, as a decimal Quantity.
 */
namespace Common.Data.Entities.GameContext
{
    public class AccountItem
    {
        public decimal Quantity { get; set; }
        public string AccountId { get; set; }       
        public string ItemId { get; set; }
    }
}
