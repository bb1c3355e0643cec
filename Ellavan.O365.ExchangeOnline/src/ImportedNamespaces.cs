// Lost from the decompiled tree: files of this part import these namespaces, and no assembly in
// the build declares them. They are declared here with no type in them (as 102 does); a type of
// them that a file uses is written where its own namespace stands.
namespace Ellavan.ADA.ExchangeServer.DataModel
{
}

namespace Ellavan.AuditCoreHelpers.Encryption
{
}

namespace Ellavan.Auditing.NotificationMessages
{
}

namespace Ellavan.Auditing.PolicyValidator
{
}

namespace Ellavan.Auditing.Workflow.Extensions
{
}

namespace Ellavan.Common.AzureAd.Authentication.Common
{
}

namespace Ellavan.Common.AzureAd.PathManagement
{
}

namespace Ellavan.Common.AzureAd.SecurityModel
{
}

namespace Ellavan.Common.Logging
{
}

namespace Ellavan.Common.MicrosoftGraph.MsGraphAuthorization
{
}

namespace Ellavan.Common.PowerShellHelpers
{
}

namespace Ellavan.Common.Services.Configuration.ModuleSettings.Exceptions
{
}

namespace Ellavan.Common.Services.General
{
}

namespace Ellavan.O365.AzureAd.Extensions
{
}

namespace Ellavan.O365.CloudAdministration
{
}

namespace Ellavan.O365.ExchangeAuditDataModel.Langauge
{
}

namespace Ellavan.O365.ExchangeAuditServices.CmdLetExceptions
{
}

namespace Ellavan.O365.ExchangeOnline.Common
{
}

namespace Ellavan.O365.ExchangeOnline.O365Azure
{
}

namespace Ellavan.O365.MailboxPermissions.Snapshot.Abstract
{
}

namespace Ellavan.O365.MailboxPermissions.SnapshotContext
{
}

namespace Ellavan.O365.MailboxPermissions.SnapshotDataModel
{
}

namespace Ellavan.O365.AzureAd.Extensions.Service
{
}

namespace Ellavan.Common.AzureAd.Authentication.Common.Migration
{
}

namespace Ellavan.Common.PowerShellHelpers.Measures
{
}

namespace Ellavan.Common.MicrosoftGraph.MsGraphAuthorization.Interfaces
{
}

namespace Ellavan.O365.CloudAdministration.Connections
{
}

