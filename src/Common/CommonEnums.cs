/*
 * Converts configuration strings into SDK enum values. Each method returns a result object: on a
 * match its Data holds the enum, and when no case matches IsError and Message are set, so callers
 * check IsError instead of catching an exception.
 */
using VerkoSdk;

namespace Common;

public static class CommonEnums
{
    /// <summary>
    /// Matching is exact and case-sensitive, so "Roll_Each" falls to the error branch. A null
    /// string also reaches default, because a switch on null matches no case, and the message then
    /// ends after the equals sign.
    /// </summary>
    public static OperationResult<PoolRngMethodEnum> PoolRngMethodEnumToEnum(string strValue)
    {
        switch (strValue)
        {
            case "roll_each":
                return new OperationResult<PoolRngMethodEnum> { Data = PoolRngMethodEnum.RollEach };
            case "choose_one":
                return new OperationResult<PoolRngMethodEnum> { Data = PoolRngMethodEnum.ChooseOne };
            default:
                return new OperationResult<PoolRngMethodEnum> { IsError = true, Message = "cannot find enum value by str value = " + strValue };
        }
    }
    
    /// <summary>
    /// Keys mix lower case and camel case, so callers must send "battlePassToken" exactly as
    /// written; "vipSubscription" maps to the VIPSubscription member.
    /// </summary>
    public static OperationResult<PoolRewardTypeEnum> PoolRewardTypeEnumToEnum(string strValue)
    {
        switch (strValue)
        {
            case "pool":
                return new OperationResult<PoolRewardTypeEnum> { Data = PoolRewardTypeEnum.Pool };
            case "item":
                return new OperationResult<PoolRewardTypeEnum> { Data = PoolRewardTypeEnum.Item };
            case "weapon":
                return new OperationResult<PoolRewardTypeEnum> { Data = PoolRewardTypeEnum.Weapon };
            case "character":
                return new OperationResult<PoolRewardTypeEnum> { Data = PoolRewardTypeEnum.Character };
            case "battlePassToken":
                return new OperationResult<PoolRewardTypeEnum> { Data = PoolRewardTypeEnum.BattlePassToken };
            case "vipSubscription":
                return new OperationResult<PoolRewardTypeEnum> { Data = PoolRewardTypeEnum.VIPSubscription };
            default:
                return new OperationResult<PoolRewardTypeEnum> { IsError = true, Message = "cannot find enum value by str value = " + strValue };
        }
    }
    
    public static OperationResult<EnumHostingProvider> EnumHostingProviderToEnum(string strValue)
    {
        // Lowercasing first makes this lookup case-insensitive, so "Local" and "LOCAL" both match,
        // while the error message keeps the caller's spelling. A null string throws here instead
        // of reaching default.
        switch (strValue.ToLower())
        {
            case "playfab":
                return new OperationResult<EnumHostingProvider> { Data = EnumHostingProvider.Playfab };
            case "local":
                return new OperationResult<EnumHostingProvider> { Data = EnumHostingProvider.Local };
            case "gameye":
                return new OperationResult<EnumHostingProvider> { Data = EnumHostingProvider.Gameye };
            default:
                return new OperationResult<EnumHostingProvider> { IsError = true, Message = "cannot find enum value by str value = " + strValue };
        }
    }
}
