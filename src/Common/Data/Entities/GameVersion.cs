/*
 * Describes one game build's configuration: version strings for the game, API, localization and
 * game data, enable and maintenance flags, and build and branch metadata. Four read-only
 * properties parse those strings into System.Version on every access and return null when the
 * string is null or empty. Clone gives a shallow copy.
 */
namespace Common.Data.Entities;

public class GameVersion
{
    public string Version { get; set; }
    public string Alias { get; set; }
    public string GmBuild { get; set; }
    public List<string> PfBuilds { get; set; }
    public string Environment { get; set; }
    public string ApiVersion { get; set; }
    public string LocalizationVersion { get; set; }
    public string GameDataVersion { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsOnMaintenance { get; set; }
    public string MaintenanceMessage { get; set; }
    public string Branch { get; set; }
    public DateTime? BuildCreated { get; set; }
    public string CiSettings { get; set; }

    /// <summary>
    /// Conversion to class Version
    /// </summary>
    public Version VersionClass
    {
        get
        {
            // The System.Version constructor throws on strings that aren't two to four
            // dot-separated non-negative integers. For example, "1.2.3" parses but "1" or
            // "1.2-beta" throws. The same holds for the three getters below.
            if (!string.IsNullOrEmpty(Version))
            {
                return new Version(Version);
            }

            return null;
        }
    }

    /// <summary>
    /// Conversion to class Version
    /// </summary>
    public Version ApiVersionClass
    {
        get
        {
            if (!string.IsNullOrEmpty(ApiVersion))
            {
                return new Version(ApiVersion);
            }

            return null;
        }
    }

    /// <summary>
    /// Conversion to class Version
    /// </summary>
    public Version LocalizationVersionClass
    {
        get
        {
            if (!string.IsNullOrEmpty(LocalizationVersion))
            {
                return new Version(LocalizationVersion);
            }

            return null;
        }
    }

    /// <summary>
    /// Conversion to class Version
    /// </summary>
    public Version GameDataVersionClass
    {
        get
        {
            if (!string.IsNullOrEmpty(GameDataVersion))
            {
                return new Version(GameDataVersion);
            }

            return null;
        }
    }

    /// <summary>
    /// Shallow object copy
    /// </summary>
    /// <returns></returns>
    public GameVersion Clone()
    {
        // MemberwiseClone copies the PfBuilds reference, so the clone and the original share one
        // list, and adding a build to either shows up in both.
        return MemberwiseClone() as GameVersion;
    }
}
