using Ellavan.O365.Teams.Common;

namespace Ellavan.O365.Teams.AuditRunner
{
    /// <summary>
    /// Texts and names of the audit runner's log.
    /// </summary>
    internal static class AuditRunnerStrings
    {
        internal const string sTeamsCollectFolder = Constants.ShortTermFolder;
        internal const string parametersSeparator = " ";
        internal const string sLicenseNotFound = "No license found for Microsoft Teams auditing.";
        internal const string sTaskCancelled = "The task has been cancelled.";
        internal const string sNoRecepientsCatch = "No enabled e-mail recipients: the license expiration notification is not sent.";
        internal const string sTrialExpirationNotification = "Sending the license expiration notification...";
    }
}

namespace Ellavan.O365.Teams.AuditRunner.Properties
{
    /// <summary>
    /// Texts of the SIT runner's log.
    /// </summary>
    internal static class Resources
    {
        internal const string SitDisabledMessage = "State-in-time reporting is disabled for the monitoring plan; health events go to the log only.";
        internal const string PreviouslyLaunchedRunningProcessWasNotDetected = "Another collection of this plan is running; waiting for it to finish.";
        internal const string SkipCurrentWorkflowBecauseAnotherInstanceOfTheWorkflowIsRunning = "Another collection of this plan is running; this run is skipped.";
        internal const string SkipCurrentWorkflowBecauseWaitingForMutex_0_IsTimedOut = "Another SharePoint Online collection of this plan is running; this run is skipped.";
    }
}
