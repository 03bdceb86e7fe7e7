/*
 * Worker config that adds no settings beyond IWorkerConfig.
 */
namespace Common.Dto.Worker;

public class DefaultWorkerConfig: IWorkerConfig {
}
