/*
 * Game data rows for mission types and the mission list, with the scoring rules for each mission.
 * CalculateScore folds a new result into the stored score according to TargetReachType.
 * IsCompleted then checks that score against Target, which counts as 0 when absent.
 */
using Newtonsoft.Json;

namespace Common.Dto.GameData;

public class Mission
{
    public class Types : IGameData
    {
        public const string TableName = "Mission.Types";

        public string MissionTypeID { get; set; }
        public string TitleID { get; set; }
        public string DescID { get; set; }
    }
    
    public class Data : IGameData
    {
        public const string TableName = "Mission.List";

        public string CategoryID { get; set; }
        public string MissionID { get; set; }

        public string MissionTypeID { get; set; }
        public int? Target { get; set; }
        public string TargetReachType { get; set; }
        
        public int? SortIndex { get; set; }
        public string ParentMissionID { get; set; }
        
        public string RewardPoolID { get; set; }

        // mission restrictions/filters
        public string ResChType { get; set; }
        public string ResChRaceID { get; set; }
        public bool? ResChNFTOnly { get; set; }

        public string ResWpType { get; set; }
        public string ResWpClass { get; set; }
        public string ResWpCollectionID { get; set; }

        public string ResGameModeID { get; set; }

        public string ResEventType { get; set; }
        
        public bool IsCompleted(int score)
        {
            // A lower score is better here, so completion needs a positive score at or under the
            // target; a score of 0 never completes it.
            if (TargetReachType == "lowest_one_match")
            {
                return score > 0 && score <= GetTarget();
            }
            // Other types complete at or above the target; with no Target set, any score of 0 or
            // more counts as complete.
            return score >= GetTarget();
        }

        public int GetTarget()
        {
            return Target ?? 0;
        }

        public int CalculateScore(int oldScore, int newScore)
        {
            switch (TargetReachType)
            {
                case "sum":
                    // Accumulates results; for example, old 3 and new 4 give 7.
                    return oldScore += newScore;
                case "lowest_one_match":
                    // Keeps the smaller score and treats 0 as empty: old 0, new 5 gives 5; old 5,
                    // new 3 gives 3; old 3, new 5 keeps 3.
                    if (oldScore == 0 || oldScore > newScore)
                    {
                        return newScore;
                    }
                    break;
                case "highest":
                // Both types keep the larger score; for example, old 4 and new 7 give 7, while old
                // 7 and new 4 keep 7.
                case "highest_one_match":
                    if (oldScore < newScore)
                    {
                        return newScore;
                    }
                    break;
                // An unknown or null TargetReachType leaves the old score unchanged.
                default:
                    break;

            }

            return oldScore;
        }
    }
}
