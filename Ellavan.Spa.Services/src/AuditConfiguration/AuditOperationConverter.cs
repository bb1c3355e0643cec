// Written from its callers (ConfigurationService.ConvertOperation / UpdateErrors, ConfigurationSynchronizer.IsSecurityEventsAuditEnabled).
using SharePointAuditOperation = Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation;
using SharePointSecurityOperations = Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations;
using SecurityOperations = Ellavan.Spa.Services.Interfaces.SecurityOperations;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// Converts the operations between the instance's audit-item model and the SharePoint-side audit
    /// configuration. Content operations are the same enumeration on both sides; security operations
    /// are mapped flag by flag.
    /// </summary>
    internal static class AuditOperationConverter
    {
        public static SharePointAuditOperation ConvertOperation(SharePointAuditOperation operation)
        {
            return operation;
        }

        public static SharePointSecurityOperations ConvertOperation(SecurityOperations operations)
        {
            var result = SharePointSecurityOperations.None;
            if ((operations & SecurityOperations.SecurityChange) != 0)
                result |= SharePointSecurityOperations.SecurityChange;
            if ((operations & SecurityOperations.GroupChange) != 0)
                result |= SharePointSecurityOperations.GroupChange;
            if ((operations & SecurityOperations.PermissionLevelChange) != 0)
                result |= SharePointSecurityOperations.PermissionLevelChange;
            return result;
        }

        public static SecurityOperations ConvertOperation(SharePointSecurityOperations operations)
        {
            var result = SecurityOperations.None;
            if ((operations & SharePointSecurityOperations.SecurityChange) != 0)
                result |= SecurityOperations.SecurityChange;
            if ((operations & SharePointSecurityOperations.GroupChange) != 0)
                result |= SecurityOperations.GroupChange;
            if ((operations & SharePointSecurityOperations.PermissionLevelChange) != 0)
                result |= SecurityOperations.PermissionLevelChange;
            return result;
        }
    }
}
