/*
 * A list of balances; Count is set separately and need not equal Balances.Count.
 */
namespace Common.Dto.Balances
{
    public class BalancesListDto
    {
        public List<BalanceDto> Balances { get; set; }
        
        public int Count { get; set; }
    }
}
