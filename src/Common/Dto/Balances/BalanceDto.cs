/*
 * One balance entry; Amount is text, so values pass through without numeric rounding or range
 * limits.
 */
namespace Common.Dto.Balances;

public class BalanceDto
{
    public int Id { get; set; }
    
    public DateTime UpdatedAt { get; set; }
    
    public string Amount { get; set; }
    
    public string UserId { get; set; }

    public string Message { get; set; }
    
    public string Token_id { get; set; }
    
    public int Nonce { get; set; }
}
