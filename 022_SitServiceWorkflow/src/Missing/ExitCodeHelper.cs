namespace Ellavan.ADA.SitServiceWorkflow
{
    /// <summary>
    /// Subsystem id of the SIT service updater: its container workflow and its status folder are keyed
    /// by it. The tree holds no value; this guid is made up here and only has to stay the same.
    /// </summary>
    internal static class ExitCodeHelper
    {
        public const string SitDsMatcherName = "05259372-cab5-4ff9-99e7-d7391992feb4";
    }
}
