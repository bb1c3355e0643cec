namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Column aliases of the monitoring plans query (DataDiscoveryMonitoringPlansUpdater) and the
    /// names of the stored procedure parameters and table type.
    /// </summary>
    internal static class SQLResource
    {
        public const string SQLReaderRuleMatchedColPlanId = "PlanId";
        public const string SQLReaderPlanName = "PlanName";
        public const string SQLReaderPlanDatabase = "PlanDatabase";
        public const string SQLReaderPlanGuid = "PlanGuid";
        public const string SQLReaderRuleMatchedColRuleId = "PlanItemId";
        public const string SQLReaderConMatchedColRuleName = "PlanItemType";
        public const string SQLReaderPlanItemValue = "PlanItemValue";

        public const string SQLParameterMonitoringPlans = "MonitoringPlans";
        public const string SQLParameterAuditorID = DataClassificationTableNames.StoredProcedureParameterAuditorID;
        public const string SQLParameterNestedFolder = "NestedFolder";
        public const string SQLMonitoringPlanNameType = "MonitoringPlanNameType";
    }

    internal static class DataResource
    {
        public const string TransaksnName = "NA_DDC_NestedCategories";
    }
}
