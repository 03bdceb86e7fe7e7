namespace Common.Dto.Worker;

/// <summary>
/// Marks the typed form of a worker's WorkerState.ConfigJson.
/// </summary>
public interface IWorkerConfig
{
}
