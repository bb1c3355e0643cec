// The host's names, missing from the tree, written from their callers: the log folders and the
// process environment variables the launcher sets and reads (HostLauncher), the configuration
// section name, the collector and node states (CollectorStatusBuilder, HostLauncher), the daily
// signal prefix (DailyTaskConfig) and the SSL element's attribute name (SslConfigElement).
namespace Ellavan.Common
{
    internal static class XmlElementPropertyNames
    {
        // The attribute its ConfigurationProperty declares.
        public const string SslProtocolMask = "sslProtocolMask";
    }
}

internal static class Const
{
    public const string OnlineLogFolder = "SpaOnline";
    public const string OnlineTeamsHost = "Teams";
    public const string OnlineLoggingPathVariable = "ELLAVAN_SPA_ONLINE_LOGS_PATH";
    public const string OnlineLoggingRuleVariable = "ELLAVAN_SPA_ONLINE_LOGGING_RULE";
    /// <summary>The variable that hands the launcher the inherited stop handle (decimal).</summary>
    public const string StopHandleMarker = "ELLAVAN_SPA_ONLINE_STOP_HANDLE";
}

internal static class OnlineService
{
    internal static class SectionHandler
    {
        public const string SectionName = "spaOnlineServiceSettings";
    }
}

internal static class NcConstants
{
    internal static class NodeState
    {
        public const string Active = "Active";
    }
}

internal static class SignalDailyProtocol
{
    public const string SignalLogonPrefix = "LOGON";
}

internal enum CollectorState
{
    Initiating,
    OK,
    Error
}
