/*
 * Contract that builds warning text for each admin audit log parameter, one method per parameter;
 * the age-limit warning takes the limit value.
 */
namespace Ellavan.ADA.Common.Audit
{
    public interface IAALSettingsWarningBuilder
    {
        string GetAdminAuditLogExcludedCmdletsParameterWarning();

        string GetAdminAuditLogCmdletsParameterWarning();

        string GetAdminAuditLogParametersParameterWarning();

        string GetAdminAuditLogVerboseParameterWarning();

        string GetAdminAuditLogAgeLimitParameterWarning(int ageLimit);

        string GetAdminAuditLogEnabledParameterWarning();
    }
}
