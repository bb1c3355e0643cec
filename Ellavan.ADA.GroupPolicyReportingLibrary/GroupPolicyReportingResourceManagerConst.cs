// The names of the strings in GroupPolicyReportingResources.resx (the labels of a Group Policy
// Management Console report), written from the callers in Ellavan.ADA.GroupPolicy.
namespace GPReportingLib
{
    public static class GroupPolicyReportingResourceManagerConst
    {
        public const string CommonDisabledText = "CommonDisabledText";
        public const string CommonEnabledText = "CommonEnabledText";
        public const string CommonNoText = "CommonNoText";
        public const string CommonYesText = "CommonYesText";
        public const string GeneralHeaderText = "GeneralHeaderText";
        public const string GeneralDetailHeaderText = "GeneralDetailHeaderText";
        public const string GeneralLinksHeaderText = "GeneralLinksHeaderText";
        public const string GeneralLinksLocationText = "GeneralLinksLocationText";
        public const string GeneralLinksEnforcedText = "GeneralLinksEnforcedText";
        public const string GeneralLinksStatusText = "GeneralLinksStatusText";
        public const string GeneralLinksPathText = "GeneralLinksPathText";
        public const string GeneralSecurityFilteringHeaderText = "GeneralSecurityFilteringHeaderText";
        public const string GeneralSecurityFilteringTableTitlesName = "GeneralSecurityFilteringTableTitlesName";
        public const string GeneralDelegationHeaderText = "GeneralDelegationHeaderText";
        public const string GeneralDelegationTableTitlesHeaderText = "GeneralDelegationTableTitlesHeaderText";
        public const string GeneralDelegationAllowedPermissionsHeaderText = "GeneralDelegationAllowedPermissionsHeaderText";
        public const string GeneralDelegationInheritedHeaderText = "GeneralDelegationInheritedHeaderText";
        public const string GeneralDelegationReadText = "GeneralDelegationReadText";
        public const string GeneralDelegationReadFromSecurityFilteringText = "GeneralDelegationReadFromSecurityFilteringText";
        public const string GeneralDelegationEditSettingsText = "GeneralDelegationEditSettingsText";
        public const string GeneralDelegationEditDeleteModifySecurityText = "GeneralDelegationEditDeleteModifySecurityText";
        public const string GeneralDelegationCustomText = "GeneralDelegationCustomText";
        public const string GpoStatusText = "GpoStatusText";
        public const string GpoStatusAllEnabledText = "GpoStatusAllEnabledText";
        public const string GpoStatusAllDisabledText = "GpoStatusAllDisabledText";
        public const string GpoStatusComputerDisabledText = "GpoStatusComputerDisabledText";
        public const string GpoStatusUserDisabledText = "GpoStatusUserDisabledText";
        public const string GeneralWmiFilteringHeaderText = "GeneralWmiFilteringHeaderText";
        public const string GpoWmiFilterNameText = "GpoWmiFilterNameText";
        public const string GpoWmiFilterFromGroupPolicyIdText = "GpoWmiFilterFromGroupPolicyIdText";
        public const string GpoWmiFilterFromGroupPolicyIdCantParseText = "GpoWmiFilterFromGroupPolicyIdCantParseText";
    }
}
