// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

namespace VerkoSdk;

/// <summary>
/// Outcome of an operation: IsError with a Message instead of an exception.
/// </summary>
public class OperationResult
{
    public bool IsError { get; set; }
    public string Message { get; set; }
}

/// <summary>
/// Outcome of an operation that also carries data.
/// </summary>
public class OperationResult<T> : OperationResult
{
    public T Data { get; set; }
}
