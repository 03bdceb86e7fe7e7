/*
 * Row shapes for two arena game-data tables, each naming its table in a TableName constant.
 * NFTRanks describes one rank band. It has trophy bounds, trophy, crown and score amounts for a
 * win, draw or loss, and six numbered trophy, crown and score fields. Leaderboard ties a span of
 * ranks to a reward pool. The outer Arena class only groups them.
 */
namespace Common.Dto.GameData;

public class Arena
{
    // Arena.NFTRanks
    public class NFTRanks : IGameData
    {
        public const string TableName = "Arena.NFTRanks";
        public int RankIndex { get; set; }
        public string NameID { get; set; }
        /// <summary>
        /// MinTrophy and MaxTrophy bound the trophy count of this rank row, keyed by RankIndex.
        /// They are plain ints with no ordering check here.
        /// </summary>
        public int MinTrophy { get; set; }
        public int MaxTrophy { get; set; }
        public int WinTrophy { get; set; }
        public int DrawTrophy { get; set; }
        public int LoseTrophy { get; set; }
        public int WinCrown { get; set; }
        public int DrawCrown { get; set; }
        public int LoseCrown { get; set; }
        /// <summary>
        /// Each of the Trophy, Crown and Score groups has six separate numbered properties rather
        /// than an array, so reading code has to pick a property by its number.
        /// </summary>
        public int TrophyRank1 { get; set; }
        public int TrophyRank2 { get; set; }
        public int TrophyRank3 { get; set; }
        public int TrophyRank4 { get; set; }
        public int TrophyRank5 { get; set; }
        public int TrophyRank6 { get; set; }
        public int CrownRank1 { get; set; }
        public int CrownRank2 { get; set; }
        public int CrownRank3 { get; set; }
        public int CrownRank4 { get; set; }
        public int CrownRank5 { get; set; }
        public int CrownRank6 { get; set; }
        public int ScoreRank1 { get; set; }
        public int ScoreRank2 { get; set; }
        public int ScoreRank3 { get; set; }
        public int ScoreRank4 { get; set; }
        public int ScoreRank5 { get; set; }
        public int ScoreRank6 { get; set; }
        public int WinScore { get; set; }
        public bool IsEnabled { get; set; }
    }
    
    // Arena.Leaderboard
    public class Leaderboard : IGameData
    {
        public const string TableName = "Arena.Leaderboard";
        /// <summary>
        /// PoolID is an int here, while BattlePassPool keeps its PoolID as a string. MinRank to
        /// MaxRank gives the rank span linked to RewardPoolID.
        /// </summary>
        public int PoolID { get; set; }
        public int MinRank { get; set; }
        public int MaxRank { get; set; }
        public string RewardPoolID { get; set; }
    }
}
