/*
 * One log line with its stream name and time, all kept as strings.
 */
namespace Common.Dto.Utils {
    public class PlayFabLogDto {
        public string log { get; set; }
        public string stream { get; set; }
        public string time { get; set; }
    }
}
