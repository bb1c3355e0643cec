/// <summary>
/// The runner's own switches: each limits the run to one part of the SIT data (1: Azure AD,
/// 2: SharePoint Online).
/// </summary>
internal static class ParamNames
{
    internal const string JustUploadDataPart1 = "JustUploadDataPart1";
    internal const string JustUploadDataPart2 = "JustUploadDataPart2";
}

/// <summary>
/// Why a run ended before uploading, as written to the log.
/// </summary>
internal static class ExitCode
{
    internal const string THERE_NO_DATA_TO_PROCESS_IN_SELECTED_PERIOD = "The scope changed, but no scope item changed: there is no data to process.";
    internal const string LICENSE_COUNTERS_COLLECTED = "State-in-time collection is disabled for the monitoring plan: only the license counters were collected.";
    internal const string UPLOAD_ONLY_REPORT_DATA_NOT_NEEDED = "State-in-time reporting is disabled for the monitoring plan: the collected data is not uploaded.";
}
