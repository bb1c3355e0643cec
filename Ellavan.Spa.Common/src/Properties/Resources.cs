// Written from its callers (120's EventsHelper): the resources of Ellavan.Spa.Common, whose .resx is
// missing from the tree. The texts are plain texts written here (the product's own are not to be had).
namespace Ellavan.Spa.Common.Properties
{
    public static class Resources
    {
        /// <summary>Logged in place of an error message that is empty.</summary>
        public static string EventsHelper_DefaultValueForAnEmptyErrorMsg => "No error message was given.";

        // Read by 143 (Ellavan.Spa.Common.Sit's DatabaseFacade); plain texts written from their names.
        public static string MessageContainerSettingsUnavailable => "The container settings are not available.";
        public static string MessageSitContainerNotAvailable => "The state-in-time container sessions are not available.";
        public static string StorageOfMonitoringResultsNotAvailable => "The storage of monitoring results is not available.";
        public static string MessageIncorrectSrsDatabaseVersion => "The reporting database has an incorrect version.";
        public static string LogMessageDatabaseVersionSuccessful => "The reporting database version was checked successfully:";
        public static string MessageReportingDisabled => "Reporting is disabled.";
    }
}
