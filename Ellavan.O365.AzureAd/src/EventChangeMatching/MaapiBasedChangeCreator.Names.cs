// The lost half of MaapiBasedChangeCreator: the Management API operation names and the detail names it matches and writes. They are hidden strings: each key stands as text (the decoder stand-in's rule, StringDecoder.Standin.cs).
namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal partial class MaapiBasedChangeCreator
    {
        internal const string OpAccountLicensesAssigned = "OpAccountLicensesAssigned";
        internal const string OpAddExternalAccessRoleToDirectoryObjects = "OpAddExternalAccessRoleToDirectoryObjects";
        internal const string OpChangeManager = "OpChangeManager";
        internal const string OpCompanyInformationChanged = "OpCompanyInformationChanged";
        internal const string OpLicenseAdded = "OpLicenseAdded";
        internal const string OpLicenseCreated = "OpLicenseCreated";
        internal const string OpLicenseRemoved = "OpLicenseRemoved";
        internal const string OpLicenseReprocessing = "OpLicenseReprocessing";
        internal const string OpLicenseTemplateCreated = "OpLicenseTemplateCreated";
        internal const string OpLicenseTemplateCreatedFromOnPremise = "OpLicenseTemplateCreatedFromOnPremise";
        internal const string OpLicenseTemplateModified = "OpLicenseTemplateModified";
        internal const string OpLicenseUpdated = "OpLicenseUpdated";
        internal const string OpReassignManager = "OpReassignManager";
        internal const string OpRemoveExternalAccessRoleFromDirectoryObjects = "OpRemoveExternalAccessRoleFromDirectoryObjects";
        internal const string OpReplaceManager = "OpReplaceManager";
        internal const string OpRetentionRuleCreated = "OpRetentionRuleCreated";
        internal const string OpRetentionRuleUpdated = "OpRetentionRuleUpdated";
        internal const string OpSetManager = "OpSetManager";
        internal const string ManagerAdded = "ManagerAdded";
        internal const string ManagerRemoved = "ManagerRemoved";
        internal const string ChangeManager = "ChangeManager";
        internal const string ClearManager = "ClearManager";
        internal const string IdPropertyName = "IdPropertyName";
        internal const string OldIdPropertyName = "OldIdPropertyName";
        internal const string OldLicenseTypePropertyName = "OldLicenseTypePropertyName";
        internal const string PreviousLicense = "PreviousLicense";
        internal const string LinkedGroupMemberAdded = "LinkedGroupMemberAdded";
        internal const string LinkedGroupMemberRemoved = "LinkedGroupMemberRemoved";
        internal const string CompanyInfoPropertyNameInternal = "CompanyInfoPropertyNameInternal";
    }
}
