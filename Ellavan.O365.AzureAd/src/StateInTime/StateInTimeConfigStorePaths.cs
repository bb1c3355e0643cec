/*
 * Names of nodes and attributes, state values and command names used to read and write
 * state-in-time data in the configuration store. Most are compile-time constants. The names passed
 * through Ln.Wrap are static readonly fields set when the type initializes, because a method
 * result cannot be a const.
 */
using Ellavan.Utils;

namespace Ellavan.O365.AzureAd.StateInTime
{
    internal static class StateInTimeConfigStorePaths
    {
        #region XPaths

        //File storage:
        public const string LongTermStorageNodeName = "LongTermStorage";

        //Database:
        public const string DatabaseNodeName = "Database";

        //Common attributes:
        public const string StateAttribute = "State";
        /// <summary>
        /// StatusDateTime, CommandGUID and CommandName are listed as attributes shared by the
        /// long-term storage and database nodes.
        /// </summary>
        public const string StatusDateTimeAttribute = "StatusDateTime";
        public const string CommandGUIDAttribute = "CommandGUID";
        public const string CommandNameAttribute = "CommandName";

        //Database attributes:
        public const string UpdateCommandGUIDAttribute = "UpdateCommandGUID";
        public const string SessionTimeDateTimeAttribute = "SessionTime";
        public const string ZeroSessionIdentificatorAttribute = "ZeroSession";
        /// <summary>
        /// As readonly fields rather than constants, these can't be used in attribute arguments or
        /// switch case labels.
        /// </summary>
        public static readonly string SitStateNodeName = Ln.Wrap("SitState");
        public static readonly string SitStateAuditedSystemNodeName = Ln.Wrap("AuditedSystem");
        public static readonly string UpdateSITCommandNodeName = Ln.Wrap("CommandToUpdateSIT");
        public const string DescriptionAttribute = "Description";
        #endregion

        #region States
        /// <summary>
        /// Values that the State attribute can hold.
        /// </summary>
        public const string StateRunInProgressValue = "RunInProgress";
        public const string StateStopInProgressValue = "StopInProgress";
        public const string StateCompletedValue = "Completed";
        public const string StateFailedValue = "Failed";
        public const string StateCompletedPartiallyValue = "CompletedPartially";
        public const string StateStoppedValue = "Stopped";
        #endregion

        #region Commands
        /// <summary>
        /// Values of the CommandName attribute.
        /// </summary>
        public const string RunCommandName = "Run";
        public const string StopCommandName = "Stop";
        #endregion
    }
}
