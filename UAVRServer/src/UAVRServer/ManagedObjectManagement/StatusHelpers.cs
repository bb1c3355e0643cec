/*
 * Turns an agent Status into a fixed status code and then into user-facing details text.
 * CurrentWorkingStatus picks the code by checking, in order, a missing status, missing
 * installation info, ownership by the given configuration, and then the installation operation
 * type and its outcome. DetailsText takes that code and returns a resource string, adding agent
 * timestamps, installation messages or the outdated threshold where the code calls for them. Any
 * code the second method does not recognise comes back as "NONE".
 */
using System;
using System.Text;
using UAVR.AgentStatuses;
using UAVRServer.ManagedObjectManagement;
using UAVRServer.Properties;


namespace UavrServer.ManagedObjectManagement
{
    internal static class StatusHelpers
    {
        /// <summary>
        /// The order of checks decides the result. Ownership is tested before any installation
        /// state, so an owned computer is "OWNED" even if its install failed. A Completed install
        /// reports "DISABLED" before "OUTDATED" before "RUNNING".
        /// </summary>
        public static string CurrentWorkingStatus(Status status, string configurationGuid, IAgentStatusByConfigResolver uavrAgentStatusResolver)
        {

            if (status == null)
                return "NONE";

            // Without installation info, only whether the computer was identified is reported.
            if (!status.HasInstallationInfo)
            {
                if (!status.ComputerState.IsIdentified)
                    return "UNIDENTIFIED";
                return "IDENTIFIED";
            }

            if (status.IsOwnedBy(configurationGuid))
                return "OWNED";

            if (status.AgentState.InstallationState.Type == InstallationOperationType.Install)
            {
                if (status.AgentState.InstallationState.Status == InstallationStatus.Pending)
                    return "INSTALLATIONPENDING";

                if (status.AgentState.InstallationState.Status == InstallationStatus.Failed)
                    return "INSTALLATIONFAILED";

                if (status.AgentState.InstallationState.Status == InstallationStatus.Completed)
                {
                    if (status.IsDisabled)
                        return "DISABLED";

                    if (uavrAgentStatusResolver.IsAgentOutDated(status.AgentState))
                        return "OUTDATED";

                    return "RUNNING";
                }
            }
            // An Install whose status is not Pending, Failed or Completed matches none of these
            // branches and ends at "NONE".
            if (status.AgentState.InstallationState.Type == InstallationOperationType.Uninstall)
            {
                if (status.AgentState.InstallationState.Status == InstallationStatus.Pending)
                    return "UNINSTALLATIONPENDING";

                if (status.AgentState.InstallationState.Status == InstallationStatus.Failed)
                    return "UNINSTALLATIONFAILED";

                if (status.AgentState.InstallationState.Status == InstallationStatus.Completed)
                    return "UNINSTALLATIONCOMPLETE";
            }

            // An Upgrade has no Completed case, so a completed upgrade also yields "NONE".
            if (status.AgentState.InstallationState.Type == InstallationOperationType.Upgrade)
            {
                if (status.AgentState.InstallationState.Status == InstallationStatus.Pending)
                    return "UPGRADEPENDING";

                if (status.AgentState.InstallationState.Status == InstallationStatus.Failed)
                    return "UPGRADEFAILED";
            }

            return "NONE";
        }

        /// <summary>
        /// Expects a code from CurrentWorkingStatus; "OWNED" maps to the Duplicate resource, and an
        /// unrecognised code returns the literal "NONE" rather than a resource.
        /// </summary>
        public static string DetailsText(string status, Status uavrStatus, IAgentStatusByConfigResolver uavrAgentStatusResolver)
        {
            switch (status)
            {
                case "IDENTIFIED":
                    return Resources.Identified;

                case "UNIDENTIFIED":
                    return Resources.UnIdentified;

                case "OWNED":
                    return Resources.Duplicate;

                case "DISABLED":
                    // Disabled agents get the same timestamp lines as running ones, only with a
                    // different heading.
                    return FormatRunningDetails(Resources.Disabled, uavrStatus);

                case "OUTDATED":
                    return FormatOutdatedDetails(Resources.Outdated, uavrStatus, uavrAgentStatusResolver);

                case "RUNNING":
                    return FormatRunningDetails(Resources.Running, uavrStatus);

                case "INSTALLATIONPENDING":
                    return FormatInstallationDetails(Resources.InstallationPending, uavrStatus);

                case "INSTALLATIONFAILED":
                    return FormatInstallationDetails(Resources.InstallationFailed, uavrStatus);

                case "UNINSTALLATIONPENDING":
                    return FormatInstallationDetails(Resources.UnInstallationPending, uavrStatus);

                case "UNINSTALLATIONFAILED":
                    return FormatInstallationDetails(Resources.UnInstallationFailed, uavrStatus);

                case "UNINSTALLATIONCOMPLETE":
                    return Resources.UnInstallationComplete;

                case "UPGRADEPENDING":
                    return FormatInstallationDetails(Resources.UpgradePending, uavrStatus);

                case "UPGRADEFAILED":
                    return FormatInstallationDetails(Resources.UpgradeFailed, uavrStatus);
            }

            return "NONE";
        }

        /// <summary>
        /// The threshold is inserted as {0} in minutes, e.g. a 1.5-hour threshold formats as 90;
        /// the resource string must contain that placeholder.
        /// </summary>
        public static string FormatOutdatedDetails(string details, Status uavrStatus, IAgentStatusByConfigResolver uavrAgentStatusResolver)
        {
            var outDatedThreshold = uavrAgentStatusResolver.GetAgentOutdatedThreshold(uavrStatus.AgentState);
            return string.Format(details, outDatedThreshold.TotalMinutes);
        }

        /// <summary>
        /// The heading is always the first line. The configuration-load and last-activity lines are
        /// added only when AgentState exists and each time has a value, formatted with the current
        /// culture's short date and time.
        /// </summary>
        private static string FormatRunningDetails(string baseDetails, Status uavrStatus)
        {
            var detailsBuilder = new StringBuilder();
            detailsBuilder.AppendLine(baseDetails);

            if (uavrStatus.AgentState != null)
            {
                if (uavrStatus.AgentState.LastConfigurationUpdateTime.HasValue)
                {
                    var configurationLoadDate = uavrStatus.AgentState.LastConfigurationUpdateTime.Value;
                    detailsBuilder.AppendLine($"Configuration loaded: {configurationLoadDate.ToShortDateString()} {configurationLoadDate.ToShortTimeString()}");
                }

                if (uavrStatus.AgentState.LastSessionDownloadTime.HasValue)
                {
                    var lastActivity = uavrStatus.AgentState.LastSessionDownloadTime.Value;
                    detailsBuilder.AppendLine($"Last activity: {lastActivity.ToShortDateString()} {lastActivity.ToShortTimeString()}");
                }
            }

            return detailsBuilder.ToString();
        }

        /// <summary>
        /// Each installation message becomes its own "Info: " line, and only when the status
        /// carries installation info; otherwise just the heading is returned.
        /// </summary>
        private static string FormatInstallationDetails(string baseDetails, Status uavrStatus)
        {
            var detailsBuilder = new StringBuilder();

            detailsBuilder.AppendLine(baseDetails);

            if (uavrStatus.HasInstallationInfo)
            {
                if (uavrStatus.AgentState.InstallationState.Messages.Length > 0)
                {
                    foreach (var message in uavrStatus.AgentState.InstallationState.Messages)
                        detailsBuilder.AppendLine($"Info: {message} ");
                }
            }

            return detailsBuilder.ToString();
        }
    }
}
