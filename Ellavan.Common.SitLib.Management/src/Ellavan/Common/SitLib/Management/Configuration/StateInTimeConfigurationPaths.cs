/*
 * Collects the fixed node names, attribute names, state values and command names used for
 * State-in-Time configuration data.
 */
namespace Ellavan.Common.SitLib.Management.Configuration
{
    public static class StateInTimeConfigurationPaths
    {
        public const string LongTermStorageNodeName = "LongTermStorage";
        public const string DatabaseNodeName = "Database";

        public const string StateAttribute = "State";
        public const string StatusDateTimeAttribute = "StatusDateTime";
        public const string CommandGUIDAttribute = "CommandGUID";
        public const string CommandNameAttribute = "CommandName";
        public const string UpdateCommandGUIDAttribute = "UpdateCommandGUID";
        public const string SessionTimeDateTimeAttribute = "SessionTime";
        public const string ZeroSessionIdentificatorAttribute = "ZeroSession";

        public const string DescriptionAttribute = "Description";

        public const string StateRunInProgressValue = "RunInProgress";
        public const string StateStopInProgressValue = "StopInProgress";
        public const string StateCompletedValue = "Completed";
        public const string StateFailedValue = "Failed";
        public const string StateCompletedPartiallyValue = "CompletedPartially";
        public const string StateStoppedValue = "Stopped";

        /// <summary>
        /// These three are static readonly rather than const, so other assemblies read them at run
        /// time instead of copying the value in when they compile, unlike the const members above.
        /// </summary>
        public static readonly string SitStateNodeName = "StateInTimeState";
        /// <summary>
        /// A format string with one placeholder after a backslash: formatting it with "X" gives
        /// StateInTimeState\X.
        /// </summary>
        public static readonly string SitStateAuditedSystemNodeName = SitStateNodeName + @"\{0}";
        public static readonly string UpdateSITCommandNodeName = "UpdateSITCommand";

        public const string RunCommandName = "Run";
        public const string StopCommandName = "Stop";
    }
}
