/*
 * Worker config holding RewardUnlockSecs, an integer unlock delay for the rewards sender.
 */
namespace Common.Dto.Worker;

public class RewardsSenderConfig: IWorkerConfig {
    public int RewardUnlockSecs { get; set; }
}
