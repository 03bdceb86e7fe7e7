/*
 * Maps a version and environment to an alias, two build identifiers, the API, game data and
 * localization versions, the branch and the CI settings, reusing the field names of
 * ServerAliasDto.
 */
namespace Common.Dto.Utils {
    
    public class VersionAliasDto {
        public string version { get; set; }
        public string environment { get; set; }
        public string alias { get; set; }
        public string gmBuild { get; set; }
        public string pfBuild { get; set; }
        public string apiVersion { get; set; }
        public string gameDataVersion { get; set; }
        public string localizationVersion { get; set; }
        public string branch { get; set; }
        public string ciSettings { get; set; }
    }
}
