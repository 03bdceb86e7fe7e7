/*
 * Maps a version and environment to an alias and two build identifiers.
 */
namespace Common.Dto.Utils {
    public class ServerAliasDto {
        public string version { get; set; }
        public string environment { get; set; }
        public string alias { get; set; }
        public string gmBuild { get; set; }
        public string pfBuild { get; set; }
    }
}
