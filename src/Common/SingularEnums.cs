namespace Common
{
    /// <summary>
    /// Status of an asynchronous Singular report, named as the report API's JSON gives it;
    /// stored as an int in SingularNetworkReportsLogs.Status.
    /// </summary>
    public enum SingularReportStatusEnum
    {
        QUEUED = 0,
        STARTED = 1,
        DONE = 2,
        FAILED = 3
    }

    /// <summary>
    /// iOS App Tracking Transparency authorization status; sent to Singular as its int value.
    /// </summary>
    public enum AttAuthorizationStatusEnum
    {
        Undetermined = 0,
        Restricted = 1,
        Denied = 2,
        Authorized = 3
    }
}
