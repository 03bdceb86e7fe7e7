/*
 * Holds the character, weapon, game mode and event a match was played with. IsGood tests a
 * mission's restrictions against these values in turn and rejects at the first mismatch.
 * MissionScores collects the score earned per mission type through AddScore.
 */
using Common.Dto.GameData;
using static Common.Dto.GameData.Characters;
using static Common.Dto.GameData.Mission;
using VerkoSdk;

namespace Common.Services;

/// <summary>
/// One entry per AddScore call; the type and score are stored exactly as given.
/// </summary>
public class MissionScore
{
    public string MissionType { get; set; }
    
    public int Score { get; set; }
}

public class MissionParameters
{
    public VerkoClient.NFTCharacterData NFTCharacter { get; set; }
    
    public Infos2 CharacterInfo { get; set; }
    
    public string WeaponType { get; set; }
    
    public string WeaponClass { get; set; }
    
    public string WeaponCollectionID { get; set; }
    
    public string GameModeID { get; set; }
    
    public string EventType { get; set; }
    
    public List<MissionScore> MissionScores { get; set; } = new();

    /// <summary>
    /// A restriction left null or empty in missionData places no limit; a set one must equal the
    /// matching property exactly, compared ordinally and case-sensitively. The character type and
    /// race restrictions also fail when CharacterInfo is null. For example, ResWpType "X" with
    /// WeaponType null returns false, while an empty ResWpType accepts any weapon.
    /// </summary>
    public bool IsGood(Mission.Data missionData)
    {
        if (!string.IsNullOrEmpty(missionData.ResChType))
        {
            if (CharacterInfo == null || missionData.ResChType != CharacterInfo.ID)
            {
                return false;
            }
        }

        if (!string.IsNullOrEmpty(missionData.ResChRaceID))
        {
            if (CharacterInfo == null || missionData.ResChRaceID != CharacterInfo.RaceID)
            {
                return false;
            }
        }

        if (missionData.ResChNFTOnly.HasValue)
        {
            // Only true requires an NFT character; false and null both leave the character
            // unrestricted.
            if (missionData.ResChNFTOnly.Value)
            {
                if (NFTCharacter == null || !NFTCharacter.IsNft)
                {
                    return false;
                }
            }
        }

        if (!string.IsNullOrEmpty(missionData.ResWpType) && missionData.ResWpType != WeaponType)
        {
            return false;
        }
        
        if (!string.IsNullOrEmpty(missionData.ResWpClass) && missionData.ResWpClass != WeaponClass)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(missionData.ResWpCollectionID) && missionData.ResWpCollectionID != WeaponCollectionID)
        {
            return false;
        }
        
        if (!string.IsNullOrEmpty(missionData.ResGameModeID) && missionData.ResGameModeID != GameModeID)
        {
            return false;
        }
        
        if (!string.IsNullOrEmpty(missionData.ResEventType) && missionData.ResEventType != EventType)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Entries are only appended, so two scores for the same mission type stay separate rather than
    /// being summed.
    /// </summary>
    public void AddScore(string missionType, int score)
    {
        MissionScores.Add(new MissionScore
        {
            MissionType = missionType, 
            Score = score
        });
    }
}
