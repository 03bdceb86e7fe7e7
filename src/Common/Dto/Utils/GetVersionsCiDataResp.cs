/*
 * Reply with the build, API, game data and localization versions, plus the CI settings held as a
 * string.
 */
namespace Common.Dto.Utils {
    public class GetVersionsCiDataResp {
        public string BuildVersion { get; set; }
        public string ApiVersion { get; set; }
        public string GameDataVersion { get; set; }
        public string LocalizationVersion { get; set; }
        public string CiSettings { get; set; }
    }
}
