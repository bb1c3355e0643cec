// Lost class of Ellavan.Cancellation, written from UnifiedAuditSettingsVisitor: a unified audit option
// that is not enabled for success (failIfReadFailed: false) or for failure (failIfWriteFailed: false).
using System.Collections.Generic;
using Ellavan.Cancellation.Oracle.Enums;

namespace Ellavan.Cancellation.Oracle.Errors
{
    internal class AuditSettingsErrorNoSetting : AuditSettingsError
    {
        internal AuditSettingsErrorNoSetting(AuditType auditType, IEnumerable<AuditCategory> categories, bool failIfReadFailed = true, bool failIfWriteFailed = true)
            : base(auditType, categories,
                (failIfReadFailed ? AuditSettingValue.None : AuditSettingValue.Success) | (failIfWriteFailed ? AuditSettingValue.None : AuditSettingValue.Failure),
                true)
        {
        }
    }
}
