/*
 * Maps an API version, which is the key, to the game data and to the build versions of other
 * services. Each property ending in Class parses its string with System.Version on every read and
 * returns null for null or empty text.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities;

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
    /// Parsing allows numeric comparison: "1.10" ranks above "1.9" as a Version, though below it as
    /// a string.
    /// </summary>
    public Version? ApiVersionClass
    {
        get
        {
            // new Version throws for text such as "1.2.x" or a bare "3", so a malformed stored
            // value makes the getter throw rather than return null.
            return !string.IsNullOrEmpty(ApiVersion) ? new Version(ApiVersion) : null;
        }
    }
    public Version? MatchmakingBuildVersionClass
    {
        get
        {
            return !string.IsNullOrEmpty(MatchmakingBuildVersion) ? new Version(MatchmakingBuildVersion) : null;
        }
    }
    public Version? SessInfoScanBuildVersionClass
    {
        get
        {
            return !string.IsNullOrEmpty(SessInfoScanBuildVersion) ? new Version(SessInfoScanBuildVersion) : null;
        }
    }
    public Version? DynamicDataApiBuildVersionClass
    {
        get
        {
            return !string.IsNullOrEmpty(DynamicDataApiBuildVersion) ? new Version(DynamicDataApiBuildVersion) : null;
        }
    }
    public Version? ControlPanelBuildVersionClass
    {
        get
        {
            return !string.IsNullOrEmpty(ControlPanelBuildVersion) ? new Version(ControlPanelBuildVersion) : null;
        }
    }
    public Version? ConsoleToolBuildVersionClass
    {
        get
        {
            return !string.IsNullOrEmpty(ConsoleToolBuildVersion) ? new Version(ConsoleToolBuildVersion) : null;
        }
    }

    /// <summary>
    /// MemberwiseClone copies every field, and all of them are immutable strings, so the copy can
    /// be edited without touching the original.
    /// </summary>
    public GameDataVersion Clone()
    {
        return this.MemberwiseClone() as GameDataVersion;
    }
}
