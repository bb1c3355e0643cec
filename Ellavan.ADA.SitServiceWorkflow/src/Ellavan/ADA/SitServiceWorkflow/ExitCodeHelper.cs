namespace Ellavan.ADA.SitServiceWorkflow
{
    /// <summary>
    /// Subsystem id of the SIT service updater: its container workflow and its status folder are keyed
    /// by it. 021's container is started with the AD audited system (006's ActiveDirectoryAuditedSystemGuid),
    /// whose items its scope-item runs read as AD settings.
    /// </summary>
    internal static class ExitCodeHelper
    {
        public const string SitDsMatcherName = "8C63E732-B569-4357-91A6-3F29BB5E35D2";
    }
}
