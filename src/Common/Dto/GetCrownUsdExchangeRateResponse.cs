/*
 * Carries a decimal rate and, unlike most responses here, does not derive from BaseResponse.
 */
namespace Common.Dto;

public class GetCrownUsdExchangeRateResponse
{
    public decimal Rate { get; set; }
}
