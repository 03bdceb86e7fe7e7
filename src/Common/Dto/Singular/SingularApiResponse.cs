/*
 * Status and reason from a Singular API reply, checked through IsError.
 */
namespace Common.Dto.Singular;

public class SingularApiResponse
{
    public string status { get; set; }
    public string reason { get; set; }

    public bool IsError()
    {
        // True only when status is exactly "error", compared case-sensitively. Null, empty or any
        // other value counts as no error.
        return !String.IsNullOrEmpty(status) && status == "error";
    }
}
