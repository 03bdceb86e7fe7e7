namespace Common.Orchestration.Models
{
    // Has to have a parameterless constructor - class can be serialized/deserialized when setting/getting from redis 
    public class GameyeBuildWorkerSettings
    {
        public string Image { get; set; }
        public string Build { get; set; }
        public string ArgsToAllocateBase { get; set; }
        public bool IsBeacon { get; set; }
    }
}
