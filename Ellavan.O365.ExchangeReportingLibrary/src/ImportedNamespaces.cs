// Lost from the decompiled tree: files of this part import these namespaces, and no assembly in
// the build declares them. They are declared here with no type in them (as 102, 106 and 114 do).
namespace Ellavan.O365.ExchangeOnline.StorageItems
{
}

namespace Ellavan.O365.CloudServices.TenantMetadata.Types
{
}

namespace Ellavan.O365.CloudServices.TenantMetadata.AmStorageHelper
{
}

namespace Ellavan.O365.CloudServices.TenantMetadata.TenantMetadataConfigurationFile
{
}

namespace Ellavan.O365.ExchangeAuditServices.Audit
{
}

namespace Ellavan.Auditing.Workflow.Builder
{
}

namespace Ellavan.O365.MailboxAudit.Model
{
}

namespace Ellavan.Auditing.Workflow.Interfaces.Workflow
{
}
