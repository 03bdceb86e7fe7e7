/*
 * Stores a Currency's Rate for one calendar day, using DateOnly so that no time part is kept.
 */
namespace Common.Data.Entities.GameContext
{
    public class CurrencyRate
    {
        public int Id { get; set; }
        public string Currency { get; set; }
        public DateOnly RateDate { get; set; }
        public decimal Rate { get; set; }
    }
}
