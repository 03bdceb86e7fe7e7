using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities;

/// <summary>
/// Build versions of each service, keyed by ApiVersion. The *Class getters parse the stored strings
/// for comparison.
/// </summary>
public class GameDataVersion
{
    [Key]
    public string ApiVersion { get; set; }
    
    public string? GameData { get; set; }
    public string? MatchmakingBuildVersion { get; set; }
    public string? SessInfoScanBuildVersion { get; set; }
    public string? DynamicDataApiBuildVersion { get; set; }
    public string? ControlPanelBuildVersion { get; set; }
    public string? ConsoleToolBuildVersion { get; set; }

    /// <summary>
    /// Null or empty gives null. Any other text must parse as System.Version, for example "1.2.3",
    /// or the getter throws.
    /// </summary>
    public Version? ApiVersionClass
    {
        get
        {
            Version result = !string.IsNullOrEmpty(ApiVersion) ? new Version(ApiVersion) : null;
            return result;
        }
    }
    /// <summary>
    /// Same parsing rule as ApiVersionClass. Every call parses the string again, so nothing is
    /// cached.
    /// </summary>
    public Version? MatchmakingBuildVersionClass
    {
        get
        {
            Version result = !string.IsNullOrEmpty(MatchmakingBuildVersion) ? new Version(MatchmakingBuildVersion) : null;
            return result;
        }
    }
    public Version? SessInfoScanBuildVersionClass
    {
        get
        {
            Version result = !string.IsNullOrEmpty(SessInfoScanBuildVersion) ? new Version(SessInfoScanBuildVersion) : null;
            return result;
        }
    }
    public Version? DynamicDataApiBuildVersionClass
    {
        get
        {
            Version result = !string.IsNullOrEmpty(DynamicDataApiBuildVersion) ? new Version(DynamicDataApiBuildVersion) : null;
            return result;
        }
    }
    public Version? ControlPanelBuildVersionClass
    {
        get
        {
            Version result = !string.IsNullOrEmpty(ControlPanelBuildVersion) ? new Version(ControlPanelBuildVersion) : null;
            return result;
        }
    }
    public Version? ConsoleToolBuildVersionClass
    {
        get
        {
            Version result = !string.IsNullOrEmpty(ConsoleToolBuildVersion) ? new Version(ConsoleToolBuildVersion) : null;
            return result;
        }
    }

    /// <summary>
    /// Shallow copy of the version strings. No Version objects are stored, because the getters
    /// build them on demand.
    /// </summary>
    public GameDataVersion Clone()
    {
        return this.MemberwiseClone() as GameDataVersion;
    }
}
