namespace Ellavan.O365.AzureAdResources.Properties
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's RealTimeProvider): the trace messages
    /// of the Azure AD real-time collection cycle. Each text holds the placeholders its name and
    /// caller give it.
    /// </summary>
    public static class Resources
    {
        public const string GetThepocketnameWasCalculatedByTheAzureaccountValu = "The pocket name could not be calculated from the Azure account {0}: {1}";
        public const string Datacollectionsettingsmanager01 = "Data collection settings: {0}";
        public const string DataCollectionSettings01 = "Data collection settings saved: {0}";
        public const string BEGINCOLLECTIONCYCLE = "BEGIN COLLECTION CYCLE";
        public const string BEGINCOLLECTIONDIFF = "BEGIN COLLECTION: DIFF QUERY";
        public const string BEGINCOLLECTIONGRAPHAPILOGONS = "BEGIN COLLECTION: GRAPH API LOGONS";
        public const string BEGINCOLLECTIONPOCKET = "BEGIN COLLECTION: POCKET";
        public const string BEGINCOLLECTIONDMP = "BEGIN COLLECTION: DUMPS";
        public const string Importexchangeaudittobpatomicstorage = "Importing the Exchange audit log to the atomic storage";
        public const string Datacollectionexchange = "Data collection: Exchange audit log done";
        public const string Datacollectiongraphapi = "Data collection: Graph API logons done";
        public const string DatacollectiondiffNotYetCount = "Data collection: diff query changes not yet matched: ";
        public const string DatacollectiondiffNotYetTime = "Data collection: diff query changes not yet matched loaded in ";
        public const string DiffqueryEventProcessingFailedRecord0 = "Diff query event processing failed for the record {0}: {1}";
        public const string NotYetProcessedDueToMissedAuditLogEvent0 = "Not yet processed due to a missed audit log event: object {0}";
        public const string NotYetProcessedDueToMissedAuditLogEvent110 = ", path {0}, delay {1}";
        public const string CollectionCycleTime0 = "Collection cycle time: {0}. ";
        public const string DiffqueryEvents1Diffquery = "Diff query changes matched to events: {0}; diff query pocket changes: {1}. ";
        public const string DiffqueryPoketChanges2And3 = "Diff query system pocket changes: {0}, not timed out: {1}.";
        public const string COLLECTIONCYCLEUNMATCHEDEVENTS = "COLLECTION CYCLE: UNMATCHED EVENTS";
        public const string CreatedChanges1Matched2NotMatchedEvents = "Created {0} changes from not matched events in {1}";
        public const string DATACOLLECTIONTIME0 = "DATA COLLECTION TIME: ";
        public const string TOTALCHANGESRESTORED0 = "Total changes restored: {0}";
        public const string Pocketreaderisnull = "The pocket reader is null";
        public const string LOADEDDMPCHANGES0 = "Loaded dump changes: {0}";
        public const string FILTEREDCHANGESCOUNT = "Filtered changes: {0}";
    }
}
