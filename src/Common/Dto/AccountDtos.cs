/*
 * Account payloads. One response bundles a player's account, loadout, character id, skin id,
 * character, talents and weapon. The other two responses return either a list of accounts or a
 * single account. AccountData holds profile flags, counters and dates, and its two helpers work
 * out an age in days from RegDate and a subscription check from VIPSubscriptionEndDate.
 * AccountMatchesPlayed holds per-event match tallies that sit inside AccountData.
 */
using System;
using System.Collections.Generic;
using static VerkoSdk.VerkoClient;

namespace Common.Dto;
using Common.Dto.Player;
using Utils;


public class GetPlayerDatasResponse : BaseResponse
{
    public AccountData Account { get; set; }
    public AccountLoadoutDto LoadOutData { get; set; }
    public string CharacterId { get; set; }
    public string SkinId { get; set; }
    public NFTCharacterData Character { get; set; }
    public List<CharacterTalentCloudData> Talents { get; set; }
    public WeaponCloudData Weapon { get; set; }
}

public class GetAccountDatasResponse : BaseResponse
{
    public List<AccountData> Accounts { get; set; }
}

public class AccountData
{
    public string ImageUrl { get; set; }

    public string AccountId { get; set; }
    public string Nickname { get; set; }
    public ulong? CompletedTutorials { get; set; }
    public int SelectedLoadOutId { get; set; }
    public bool IsGolden { get; set; }

    public bool IsGuest { get; set; }
    public int NickNameChangeCount { get; set; }
    public bool FirstNickNameChanged { get; set; }
    public int MaxCountToBorrow { get; set; }

    public bool IsNFTOwner { get; set; }

    public string LanguageID { get; set; }
    public DateTime? RegDate { get; set; }
    public DateTime? VIPSubscriptionEndDate { get; set; }
    public List<string> Milestones { get; set; }
    public List<AccountMatchesPlayed> MatchesPlayed { get; set; }

    public int TeamWins { get; set; }
    public int SoloWins { get; set; }
    public int TopArenaRank { get; set; }
    public int TotalKills { get; set; }
    public int TotalDeaths { get; set; }
    public int DaysPlayed { get; set; }
    public string DisplayWallet { get; set; }
    public EnumLoginTypeFlags LoginTypes { get; set; }

    /// <summary>
    /// Counts whole calendar days between registration and the given server time. Both values are
    /// cut to midnight first, so the time of day is ignored: an account registered at 23:50 and
    /// checked at 00:10 the next day gives 1, not 0.
    /// </summary>
    public int GetUserAge(DateTime serverTime)
    {
        // With no registration date the age is reported as 0, the same result as for an account
        // registered today.
        if (RegDate.HasValue == false) return 0;
    
        var regDate = RegDate.Value.Date;
        var serverDate = serverTime.Date;
        // Both values sit at midnight, so the TotalDays difference is a whole number and the cast
        // loses nothing. A RegDate later than serverTime gives a negative result.
        return (int)(serverDate - regDate).TotalDays;
    }

    public bool HasVIPSubscription()
    {
        // Unlike GetUserAge, this compares against the local DateTime.UtcNow rather than a
        // passed-in server time. The comparison is strict, so an end date equal to now already
        // returns false.
        return VIPSubscriptionEndDate != null && VIPSubscriptionEndDate > DateTime.UtcNow;
    }
}

public class AccountMatchesPlayed
{
    public string EventId { get; set; }
    public string EventSetupId { get; set; }
    public int Total { get; set; }
    public int Completed { get; set; }
    public int Won { get; set; }
    public int Draw { get; set; }
    public int Lost { get; set; }
}

public class GetAccountDataResponse : BaseResponse
{
    public AccountData Account { get; set; } 
}
