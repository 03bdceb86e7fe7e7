/*
 * Worker config holding RewardLagSecs, an integer lag for arena reward distribution.
 */
namespace Common.Dto.Worker;

public class ArenaRewardDistributorConfig: IWorkerConfig {
    public int RewardLagSecs { get; set; }
}
