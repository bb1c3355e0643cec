namespace Ellavan.ADA.Common.NodeHelpers
{
    /// <summary>
    /// Written from its callers (ActiveDirectoryChangeToReportNodeConverter, MembershipToNodeConverter):
    /// the node types and attribute names of the report nodes this assembly builds; each name is
    /// its constant's name.
    /// </summary>
    public static class RptFields
    {
        public const string AuditItemSummaryTypeName = "AuditItemSummaryTypeName";
        public const string AuditItemSummaryValue = "AuditItemSummaryValue";
        public const string ObjChangeDetValuesUnknownSummary = "ObjChangeDetValuesUnknownSummary";
        public const string ObjectChangeDetailSummary = "ObjectChangeDetailSummary";
        public const string ObjectSummaryNodeType = "ObjectSummaryNodeType";
        public const string ObjectSummaryTimestamp = "ObjectSummaryTimestamp";
        public const string adc_StNaChangeType = "adc_StNaChangeType";
        public const string adc_StNaDuplicateId = "adc_StNaDuplicateId";
        public const string adc_StNaObjectPath = "adc_StNaObjectPath";
        public const string adc_StNaObjectType = "adc_StNaObjectType";
        public const string adc_StNaProductId = "adc_StNaProductId";
        public const string adc_StNtEvent = "adc_StNtEvent";
        public const string adc_StNtEventTimestamp = "adc_StNtEventTimestamp";
        public const string cAccountCollectionDate = "cAccountCollectionDate";
        public const string cAccountDataNodeType = "cAccountDataNodeType";
        public const string cAccountName = "cAccountName";
        public const string cAccountSid = "cAccountSid";
        public const string cAccountSidArray = "cAccountSidArray";
        public const string cAccountSidDistinctArray = "cAccountSidDistinctArray";
        public const string cAttValChgNodeType = "cAttValChgNodeType";
        public const string cAttValMultiChgNodeType = "cAttValMultiChgNodeType";
        public const string cAttValNewValMulti = "cAttValNewValMulti";
        public const string cAttValNewValSingle = "cAttValNewValSingle";
        public const string cAttValOldValMulti = "cAttValOldValMulti";
        public const string cAttValOldValSingle = "cAttValOldValSingle";
        public const string cAttValPropName = "cAttValPropName";
        public const string cAttValPropName_Full = "cAttValPropName_Full";
        public const string cAttValUNChgNodeType = "cAttValUNChgNodeType";
        public const string cGroupDataNodeType = "cGroupDataNodeType";
        public const string cGroupDomain = "cGroupDomain";
        public const string cGroupName = "cGroupName";
        public const string cGroupSid = "cGroupSid";
        public const string cRecDateCR = "cRecDateCR";
        public const string cRowGuid_AccountData = "cRowGuid_AccountData";
        public const string cRowGuid_AuditSystem = "cRowGuid_AuditSystem";
        public const string cRowGuid_GroupData = "cRowGuid_GroupData";
        public const string cRowGuid_ManagedObject = "cRowGuid_ManagedObject";
        public const string cRowGuid_ManagedObjectName = "cRowGuid_ManagedObjectName";
        public const string cRowGuid_ObjectMembership = "cRowGuid_ObjectMembership";
    }
}
