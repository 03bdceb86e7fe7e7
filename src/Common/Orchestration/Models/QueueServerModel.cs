namespace Common.Orchestration.Models
{
    // Has to have a parameterless constructor - class can be serialized/deserialized when setting/getting from redis 
    public class QueueServerModel
    {
        public string Region { get; set; }
        public int CountToAllocate { get; set; }
    }
}
