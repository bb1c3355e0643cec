namespace Ellavan.O365.Teams.SIT
{
    /// <summary>
    /// Configuration store node under which the state-in-time statuses are kept (SitStatusManager).
    /// </summary>
    public static class ConfigurationServerPaths
    {
        public const string AuditData = "\\AuditData";
    }
}
