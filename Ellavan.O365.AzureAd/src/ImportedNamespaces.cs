// Lost from the decompiled tree: files of this part import these namespaces, and no assembly in
// the build declares them. They are declared here with no type in them (as 141 and 161 do); a
// type of them that a file uses is written where its own namespace stands.
namespace AzureApi.GraphApi.Models.MsGraphDataModel
{
}

namespace AzureApi.GraphApi.UserManagement
{
}

namespace Ellavan.Common.AzureAd.AzureUserlicensesUploading
{
}

namespace Ellavan.Common.AzureAd.Graph.Abstractions.UserManagement
{
}

namespace Ellavan.Common.AzureAd.GraphApiHelper.Converters
{
}

namespace Ellavan.AuditCore.ConfigServer.AgentManager
{
}

namespace Ellavan.AuditCore.Extensions
{
}

namespace Ellavan.AuditCore.Node
{
}

namespace Ellavan.AuditCoreHelpers.SettingsModel
{
}

namespace Ellavan.AuditCoreHelpers.Workflow
{
}

namespace Ellavan.Auditing.AccountImport
{
}

namespace Ellavan.Auditing.AuditDataModel
{
}

namespace Ellavan.Auditing.ExtensionMethods
{
}

namespace Ellavan.Auditing.Filters.AzureAd
{
}

namespace Ellavan.Auditing.Module
{
}

namespace Ellavan.Auditing.Repository.Realtime
{
}

namespace Ellavan.Auditing.Services.Configuration
{
}

namespace Ellavan.Auditing.Services.ProductRoots
{
}

namespace Ellavan.Auditing.Structures.Alert
{
}

namespace Ellavan.Auditing.Utils.ExecProcess
{
}

namespace Ellavan.Common.Auditing.Retention
{
}

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports.SignInsReport
{
}

namespace Ellavan.Common.AzureApi.LicensingApi
{
}

namespace Ellavan.Common.AzureApi.ResourceApi.Models.ResourceApiDataModel
{
}

namespace Ellavan.Common.DatabaseServices.SharedParameters
{
}

namespace Ellavan.Common.Microsoft.Graph
{
}

namespace Ellavan.Common.MsGraph
{
}

namespace Ellavan.Common.Services.ActiveDirectory
{
}

namespace Ellavan.Common.Services.Caching
{
}

namespace Ellavan.Common.Workflow
{
}

namespace Ellavan.O365.AzureAd.Archive
{
}

namespace Ellavan.O365.AzureAd.AuditDataModelServices
{
}

namespace Ellavan.O365.AzureAd.Data
{
}

namespace Ellavan.O365.AzureAd.MsGraph.Exceptions
{
}

namespace Ellavan.O365.AzureAd.Snapshot.Converters
{
}

namespace Ellavan.O365.AzureAd.Snapshot.Storages
{
}

namespace Ellavan.O365.AzureAd.States
{
}

namespace Ellavan.O365.AzureAdAuditDataModel.ManagementApi.Attributes
{
}

namespace Ellavan.O365.AzureAdResources.EnumResources
{
}

namespace Ellavan.O365.AzureAdResources.Enums
{
}

namespace Ellavan.O365.AzureAdResources.GenericAuditDataListeners.O365Audit
{
}

namespace Ellavan.O365.AzureAdResources.ObjectModelResources
{
}

namespace Ellavan.O365.AzureAdResources.PowerShellCmdletResources
{
}

namespace Ellavan.O365.AzureAdResources.ReadersAzureAdDifferenceQuery
{
}

namespace Ellavan.O365.AzureAdResources.SinglePropertyResources
{
}

namespace Ellavan.O365.CloudServices.CloudAzureAD
{
}

namespace Microsoft.Azure.AD.IdentityProtection.Audit.DataModel.Implementation
{
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Utility
{
}
namespace AuditDataModel.AzureAd
{
}

