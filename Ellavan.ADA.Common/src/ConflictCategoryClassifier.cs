/*
 * Turns an audit policy result into combined conflict flags, one for each audited setting that is
 * off and differs from an expected resource value. For each conflict it traces an error with the
 * result's DC_Name and Policy_Display_Name.
 */
using System.Diagnostics;

using Ellavan.ADA.Common.Audit;

internal sealed class ConflictCategoryClassifier
{
    public static ConflictCategories ClassifyConflicts(AuditPolicyResult result)
    {
        ConflictCategories categories = ConflictCategories.None;
        // A result that raised an exception or holds error text yields None, so a failed read is
        // never reported as a conflict.
        if (result.FlagException || !string.IsNullOrEmpty(result.Error))
            return categories;

        string expectedValue = ResourceStrings.GetString(-1403045164);

        // A setting conflicts only when its flag is false and its value also differs from the
        // expected one. Either condition alone is accepted.
        if (!result.AuditAccountManagement && result.AuditAccountManagementValue != expectedValue)
        {
            // Flags are combined with OR, so several conflicts can be returned together.
            categories |= ConflictCategories.AccountManagement;
            Trace.TraceError(string.Format(ResourceStrings.GetString(-1403045150), result.PolicyDataFile.DC_Name, result.PolicyDataFile.Policy_Display_Name));
        }

        if (!result.AuditDirectoryServiceAccess && result.AuditDirectoryServiceAccessValue != expectedValue)
        {
            categories |= ConflictCategories.DirectoryServiceAccess;
            Trace.TraceError(string.Format(ResourceStrings.GetString(-1403045298), result.PolicyDataFile.DC_Name, result.PolicyDataFile.Policy_Display_Name));
        }

        if (!result.ManageAuditingAndSecurityLog && result.ManageAuditingAndSecurityLogValue != expectedValue)
        {
            categories |= ConflictCategories.ManageAuditing;
            Trace.TraceError(string.Format(ResourceStrings.GetString(-1403045356), result.PolicyDataFile.DC_Name, result.PolicyDataFile.Policy_Display_Name));
        }

        return categories;
    }
}
