/*
 * Row of the Shop table, with helpers that judge an item's time window and eligibility. IsEnded,
 * IsRunning and NotStarted compare the server time against StartDate and against StartDate plus
 * Duration days. IsAvailable checks career points against an inclusive range. IsVisible checks the
 * optional age bounds and the web2/web3 user type filter.
 */
using System;

namespace Common.Dto.GameData;

public class ShopData: IGameData
{
    public const string TableName = "Shop";
    
    public string StoreItemID { get; set; }
    public string Category { get; set; }
    public string PricePoolID { get; set; }

    public string RewardPoolID { get; set; }
    public int PurchaseLimit { get; set; }
    public decimal Bonus { get; set; }
    public DateTime? StartDate { get; set; }
    public int? Duration { get; set; }   // in days
    public string NameID { get; set; }
    public string DescriptionID { get; set; }
    public string UserTypeFilter { get; set; }
    public int MinUserCP { get; set; }
    public int MaxUserCP { get; set; }
    public int? MinUserAge { get; set; }
    public int? MaxUserAge { get; set; }
    public string EventRestrictionParam { get; set; }
    public bool IsEnabled { get; set; }
    public int TotalSupply { get; set; }
    public bool IsPurchaseLimitDaily { get; set; }

    public bool IsEnded(DateTime serverTime)
    {
        if (StartDate.HasValue && Duration.HasValue)
        {
            // Ends only once StartDate plus Duration days is strictly before the server time; with
            // Duration 3, the item is still not ended at exactly three days past the start.
            return StartDate.Value.AddDays(Duration.Value) < serverTime;
        }

        // With no StartDate or no Duration, the item never ends.
        return false;
    }
    
    public bool IsRunning(DateTime serverTime)
    {
        // No StartDate means the item is always running, whatever the Duration.
        if (!StartDate.HasValue) return true;
        if (StartDate > serverTime) return false;
        if (Duration.HasValue && StartDate.Value.AddDays(Duration.Value) < serverTime) return false;
        
        return true;
    }

    public bool NotStarted(DateTime serverTime)
    {
        if (StartDate.HasValue)
        {
            return StartDate > serverTime;
        }

        return false;
    }

    public bool IsAvailable(int careerPoints)
    {
        // Both bounds are inclusive: with a range of 100 to 500, both 100 and 500 pass and 501
        // fails.
        return careerPoints >= MinUserCP && careerPoints <= MaxUserCP;
    }
    
    public bool IsVisible(int userAge, bool isNFTOwner)
    {
        // A comparison with a null int? is false, so the explicit null checks are what make a
        // missing bound open.
        if (!((MinUserAge == null || userAge >= MinUserAge) &&
              (MaxUserAge == null || userAge <= MaxUserAge)))
        {
            return false;
        }
        
        // UserTypeFilter must be non-null here. Matching ignores case, and any value other than
        // web2 or web3 shows the item to both kinds of user.
        var userTypeFilter = UserTypeFilter.ToLower();
        if (userTypeFilter == "web3" && !isNFTOwner)
        {
            return false;
        }
        
        if (userTypeFilter == "web2" && isNFTOwner)
        {
            return false;
        }
        
        return true;
    }
}
