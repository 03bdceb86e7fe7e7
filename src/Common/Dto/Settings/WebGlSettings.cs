/*
 * Holds settings for serving a WebGL build: product and company names, version, build and preview
 * URLs, framework URL, the loader, data and code file names, and width and height.
 */
namespace Common.Dto.Settings;

public class WebGlSettings
{
    public string ProductName { get; set; }
    public string BuildUrl { get; set; }
    public string PreviewBuildUrl { get; set; }
    public string LoaderFileName { get; set; }
    public string DataFileName { get; set; }
    public string FrameworkUrl { get; set; }
    public string CodeFileName { get; set; }
    public string CompanyName { get; set; }
    public string ProductVersion { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}
