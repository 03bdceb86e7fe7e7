/*
 * Holds the result of one game session: team results, and for each player the ids, ping figures
 * and in-game counters split between weapon and ultimate. SetPlayersTeams has to run once Teams
 * and Players are filled, because each player's PlayerTeam link is left out of JSON and is not
 * restored by deserialization. PlayerReward and ArenaReward hold reward amounts for the player and
 * for a lender, with helpers that treat an unknown reward id as zero.
 */
using Newtonsoft.Json;

namespace Common.Dto.SessionInfo;

public class GameSessionInfoDto
{
    public string EventId { get; set; }
    /// <summary>
    /// Links each player to the first team whose TeamNumber matches the player's
    /// GameInfo.TeamNumber, or to null if none matches. When Teams is null it does nothing, but it
    /// throws if Teams is set while Players or a player's GameInfo is null. Example: a player with
    /// TeamNumber 2 and teams numbered 1 and 2 gets the team-2 entry.
    /// </summary>
    public void SetPlayersTeams()
    {
        if (Teams != null)
        {
            foreach (var player in Players)
            {
                player.GameInfo.PlayerTeam = Teams.Where(x => x.TeamNumber == player.GameInfo.TeamNumber).FirstOrDefault();
            }
        }
    }
    public List<PlayerTeamInfo> Teams { get; set; }
    public string SessionID { get; set; }
    public float TotalGameTimeInSeconds { get; set; }

    /// <summary>
    /// Sums Score over every team entry with that number, so duplicate entries add together and an
    /// unknown team gives 0. Throws if Teams is null.
    /// </summary>
    public int GetTeamScore(int team)
    { return Teams.Where(x => x.TeamNumber == team).Sum(x => x.Score); }
    public List<PlayerSessionInfo> Players { get; set; } = new();
    public class PlayerSessionInfo
    {
        public string UltimateID { get; set; }
        public string AccountID { get; set; }
        public bool IsBot { get; set; }
        public int Ping50 { get; set; }
        public int Ping90 { get; set; }
        public int Ping95 { get; set; }
        public PlayerIngameInfo GameInfo { get; set; } = new();
    }
    public class PlayerWeaponInfo
    {
        public int Kills { get; set; }
        public int DoubleKills { get; set; }
        public int TripleKills { get; set; }
        public int QuadKills { get; set; }
        public int PentaKills { get; set; }
        public int RevengeKills { get; set; }
        public int TeamKills { get; set; }
        public bool FirstBlood { get; set; }
        public int Assists { get; set; }
        public int TotalAttacks { get; set; }
        public int TotalDamageDone { get; set; }
        public int TotalHits { get; set; }
        public int MMRChange { get; set; }
        public int KillFromGrass { get; set; }
        public int KillDistanceFar { get; set; }
        public int KillDistanceClose { get; set; }
    }

    public class PlayerIngameInfo
    {
        public PlayerWeaponInfo Weapon { get; set; } = new();
        public PlayerWeaponInfo Ultimate { get; set; } = new();
        public int CharacterMMRChange { get; set; }
        public int TeamPlacement { get; set; }
        public int TeamNumber { get; set; }
        public bool IsMVP { get; set; }
        public bool IsSVP { get; set; }
        [JsonIgnore]
        public PlayerTeamInfo PlayerTeam { get; set; }
        public int Score { get; set; }
        public int Placement { get; set; }
        public int Deaths { get; set; }
        public int DamageReceived { get; set; }
        public int KillStreak { get; set; }
        public int HealCount { get; set; }
        public int EnergyRegenerateCount { get; set; }
        public float AliveTime { get; set; }
        public float WalkDistance { get; set; }
        public int UltimateUseCount { get; set; }
        public int CollectedRumbleStars { get; set; }
        public bool FirstBlood { get; set; }
        public bool LastBlood { get; set; }
        public List<int> ScoreFlags { get; set; } = new ();







        /// <summary>
        /// The + is lifted over nullable ints, so if either Weapon or Ultimate is null the sum is
        /// null and the result is 0, not the other part's kills. Example: Weapon.Kills 3 with
        /// Ultimate null returns 0, while Weapon.Kills 3 with Ultimate.Kills 1 returns 4. The sum
        /// helpers below follow the same rule.
        /// </summary>
        public int GetKills() => (Weapon?.Kills + Ultimate?.Kills) ?? 0;
        public int GetUltimateKills() => Ultimate?.Kills ?? 0;
        public int GetDoubleKills() => (Weapon?.DoubleKills + Ultimate?.DoubleKills) ?? 0;
        public int GetAssists() => (Weapon?.Assists + Ultimate?.Assists) ?? 0;
        public int GetTotalDamageDone() => (Weapon?.TotalDamageDone + Ultimate?.TotalDamageDone) ?? 0;


        public int GetKillFromGrass() => (Weapon?.KillFromGrass + Ultimate?.KillFromGrass) ?? 0;
        public int GetKillDistanceFar() => (Weapon?.KillDistanceFar + Ultimate?.KillDistanceFar) ?? 0;
        public int GetKilldistanceClose() => (Weapon?.KillDistanceClose + Ultimate?.KillDistanceClose) ?? 0;

        /// <summary>
        /// Unlike the sums above, a null part is skipped here: the result is true if either part
        /// has FirstBlood set.
        /// </summary>
        public bool HasFirstBlood() => Weapon?.FirstBlood is true || Ultimate?.FirstBlood is true;
    }


    public class PlayerTeamInfo
    {
        public int TeamNumber { get; set; }
        public MatchResult MatchResult { get; set; }
        public int Score { get; set; }
    }
    

    public class PlayerReward
    {
        public Dictionary<string, int> Rewards { get; set; } = new();
        public Dictionary<string, int> LenderRewards { get; set; } = new();
        public ArenaReward ArenaReward { get; set; } = new();

        /// <summary>
        /// Missions, WeaponChanges and BattlePassData have no initializer and stay null unless set.
        /// The two dictionaries and ArenaReward start out empty.
        /// </summary>
        public Services.MissionParameters Missions { get; set; }

        public Store.ChangeWeaponDataDto WeaponChanges { get; set; }
        public Store.ChangeBattlePassDataDto BattlePassData { get; set; }
        public string LenderAccountId { get; set; }
        public int AddEarnedLootboxCount { get; set; }
        /// <summary>
        /// Returns 0 for an id that is not in Rewards, so a missing reward reads the same as a zero
        /// one.
        /// </summary>
        public int GetReward(string id)
        {
            if (!Rewards.ContainsKey(id))
                return 0;
            return Rewards[id];
        }
        
        /// <summary>
        /// Replaces any existing amount for id, whereas AddReward adds to it.
        /// </summary>
        public void SetReward(string id, int value)
        {
            if (!Rewards.ContainsKey(id))
                Rewards.Add(id, value);
            else
                Rewards[id] = value;
        }
        
        /// <summary>
        /// Accumulates amounts: AddReward("x", 5) followed by AddReward("x", 3) leaves 8 for "x".
        /// </summary>
        public void AddReward(string id, int value)
        {
            if (!Rewards.ContainsKey(id))
                Rewards.Add(id, value);
            else
                Rewards[id] += value;
        }

        /// <summary>
        /// Does the same lookup as GetReward, but over LenderRewards, which is kept separate from
        /// the player's own Rewards.
        /// </summary>
        public int GetLenderReward(string id)
        {
            if (!LenderRewards.ContainsKey(id))
                return 0;
            return LenderRewards[id];
        }
        
        public void SetLenderReward(string id, int value)
        {
            if (!LenderRewards.ContainsKey(id))
                LenderRewards.Add(id, value);
            else
                LenderRewards[id] = value;
        }
        
        public void AddLenderReward(string id, int value)
        {
            if (!LenderRewards.ContainsKey(id))
                LenderRewards.Add(id, value);
            else
                LenderRewards[id] += value;
        }
    }

    public class ArenaReward
    {
        public int Score { get; set; }
        public int LenderScore { get; set; }
        public int Trophy { get; set; }
        public int Crowns { get; set; }
        public int LenderCrowns { get; set; }
        public int ParentCrowns { get; set; }
        public List<ArenaCrownReward> CrownRewards { get; set; } = new ();
        public List<ArenaScoreType> ScoreTypes { get; set; } = new();
    }
}
