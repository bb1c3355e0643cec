// Lost from the tree; written from MsGraphApiAzureAdConverter: the property names of a Microsoft Graph directoryAudit record (its published schema). The activity names and the converter's own names are hidden: each key stands as text.
namespace Ellavan.O365.AzureAd.MsGraph.Converter
{
    internal static class PropertyName
    {
        internal const string Id = "id";
        internal const string RequestId = "RequestId";
        internal const string Result = "result";
        internal const string Activity = "activityDisplayName";
        internal const string TimeGenerated = "activityDateTime";
        internal const string InitiatedBy = "initiatedBy";
        internal const string TargetResources = "targetResources";
        internal const string AdditionalDetails = "additionalDetails";
        internal const string DisplayName = "displayName";
        internal const string PrincipalName = "userPrincipalName";
        internal const string UserPrincipalName = "userPrincipalName";
        internal const string ServicePrincipalName = "servicePrincipalName";
        internal const string ServicePrincipalId = "servicePrincipalId";
        internal const string ModifiedProperties = "modifiedProperties";
        internal const string NewValue = "newValue";
        internal const string OldValue = "oldValue";
    }
    internal static class ResultValue
    {
        internal const string Success = "success";
    }
    internal static class ValueName
    {
        internal const string Empty = "Empty";
        internal const string InitialValueTag = "InitialValueTag";
    }
    internal static class ActivityName
    {
        internal const string Add1 = "Add1";
        internal const string Add2 = "Add2";
        internal const string Add3 = "Add3";
        internal const string Add4 = "Add4";
        internal const string Add5 = "Add5";
        internal const string Add6 = "Add6";
        internal const string Add7 = "Add7";
        internal const string Add8 = "Add8";
        internal const string Add9 = "Add9";
        internal const string Add10 = "Add10";
        internal const string Remove1 = "Remove1";
        internal const string Remove2 = "Remove2";
        internal const string Remove3 = "Remove3";
        internal const string Remove4 = "Remove4";
        internal const string Remove5 = "Remove5";
        internal const string Remove6 = "Remove6";
        internal const string Remove7 = "Remove7";
        internal const string Remove8 = "Remove8";
        internal const string Remove9 = "Remove9";
        internal const string Remove10 = "Remove10";
        internal const string Remove11 = "Remove11";
        internal const string Remove12 = "Remove12";
        internal const string Remove13 = "Remove13";
        internal const string Remove14 = "Remove14";
        internal const string Remove15 = "Remove15";
    }
}
