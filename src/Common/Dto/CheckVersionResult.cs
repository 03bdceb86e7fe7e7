/*
 * Result of a version check; it is valid by default and carries an optional error message.
 */
namespace Common.Dto;

public class CheckVersionResult
{
    public bool isValid { get; set; } = true;
    public string? errorMessage { get; set; }
}
