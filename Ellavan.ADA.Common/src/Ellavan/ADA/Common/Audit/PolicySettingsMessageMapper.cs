/*
 * Maps each handled PolicySettingValues member to its display text from ADCR_AuditResourcesUI;
 * every other value gets the not-defined text.
 */
namespace Ellavan.ADA.Common.Audit
{
    /// <exclude/>
    public static class PolicySettingsMessageMapper
    {
        public static string GetDisplayString(PolicySettingValues value)
        {
            switch (value)
            {
                case PolicySettingValues.Failure:
                    return ADCR_AuditResourcesUI.PolicyFailure;
                case PolicySettingValues.NoAuditing:
                    return ADCR_AuditResourcesUI.PolicyNoauditing;
                case PolicySettingValues.Success:
                    return ADCR_AuditResourcesUI.PolicySuccess;
                case PolicySettingValues.SuccessFailure:
                    return ADCR_AuditResourcesUI.PolicySuccessFailure;
                // Also catches values cast to the enum that match no named member.
                default:
                    return ADCR_AuditResourcesUI.PolicyNotDefined;

            }
        }
    }
}
