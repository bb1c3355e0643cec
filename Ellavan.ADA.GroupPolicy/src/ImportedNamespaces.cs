// Lost from the decompiled tree: files of this part import these namespaces (of the product's
// GP reporting library and other assemblies not in the tree); no assembly in the build declares
// them, so they are declared here, empty (an empty namespace resolves only inside this assembly).
namespace Ellavan.ADA.ActiveDirectory.Services.Probe
{
}

namespace Ellavan.ADA.AuditDataModel.Node
{
}

namespace Ellavan.ADA.AuditTypes
{
}

namespace Ellavan.ADA.Common.ActiveDirectory
{
}

namespace Ellavan.ADA.Common.BlockingTask
{
}

namespace Ellavan.ADA.Common.Captions
{
}

namespace Ellavan.ADA.Common.ChangeProcessors.AlertTranslator
{
}

namespace Ellavan.ADA.Common.ConfigFiles
{
}

namespace Ellavan.ADA.Common.ConfigurationChange
{
}

namespace Ellavan.ADA.Common.Connection
{
}

namespace Ellavan.ADA.Common.DSAL
{
}

namespace Ellavan.ADA.Common.Dtos
{
}

namespace Ellavan.ADA.Common.EventReader
{
}

namespace Ellavan.ADA.Common.RecoveryEngine
{
}

namespace Ellavan.ADA.Common.Reporting
{
}

namespace Ellavan.ADA.Common.Reporting.Impl
{
}

namespace Ellavan.ADA.Common.Resources.Localization
{
}

namespace Ellavan.ADA.Common.Serialization
{
}

namespace Ellavan.ADA.Common.Services
{
}

namespace Ellavan.ADA.Common.Services.EventCollectorQuery
{
}

namespace Ellavan.ADA.Common.Services.EventCollectorQuery.OuputData
{
}

namespace Ellavan.ADA.Common.Services.EventCollectorQuery.Parsers
{
}

namespace Ellavan.ADA.Common.SnapshotDataLayer
{
}

namespace Ellavan.ADA.Common.SnapshotDataLayer.DBAbstraction
{
}

namespace Ellavan.ADA.Common.SyncConfiguration
{
}

namespace Ellavan.ADA.Common.Windows
{
}

namespace Ellavan.ADA.GroupPolicy.GPO
{
}

namespace Ellavan.ADA.GroupPolicyReportingLibrary.Common
{
}

namespace Ellavan.ADA.GroupPolicyReportingLibrary
{
}

namespace Ellavan.ADA.GroupPolicyReportingLibrary.Exceptions
{
}

namespace Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.Builder.Common
{
}

namespace Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.HtmlToChanges
{
}

namespace Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.Reader
{
}

namespace Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.Reader.Common
{
}

namespace Ellavan.ADA.GroupPolicyReportingLibrary.SDDL
{
}

namespace Ellavan.ADA.ParsingFramework.Data
{
}

namespace Ellavan.AuditCore.ActiveDirectory
{
}

namespace Ellavan.AuditCore.Node.Workflow
{
}

namespace Ellavan.AuditCore.Services.LogUtilities.InternalExceptionHandling
{
}

namespace Ellavan.AuditCoreHelpers.Settings
{
}

namespace Ellavan.Auditing.ActiveDirectory.GroupPolicy
{
}

namespace Ellavan.Auditing.Data
{
}

namespace Ellavan.Auditing.Data.ActivityRecord
{
}

namespace Ellavan.Auditing.Diagnostics
{
}

namespace Ellavan.Auditing.Events.Workflow
{
}

namespace Ellavan.Auditing.Infrastructure
{
}

namespace Ellavan.Auditing.Services.EllavanLogging.AuditTrail
{
}

namespace Ellavan.Auditing.Services.EllavanLogging.LoggerService.Client
{
}

namespace Ellavan.Auditing.Services.MarkDescriptors
{
}

namespace Ellavan.Auditing.Workflow.Cancellation
{
}

namespace Ellavan.Auditing.Workflow.Common
{
}

namespace Ellavan.Common.ActiveDirectory.AttributesSource
{
}

namespace Ellavan.Common.ActiveDirectory.Collections
{
}

namespace Ellavan.Common.ActiveDirectory.Configuration
{
}

namespace Ellavan.Common.Resources
{
}

namespace Ellavan.Common.Structures.ExceptionBase
{
}

namespace Ellavan.Common.Verification
{
}

namespace Ellavan.Common.Windows
{
}

namespace Ellavan.GroupPolicyReporting
{
}

namespace Ellavan.Utilities
{
}

namespace GroupPolicyReportingLibrary
{
}

namespace Ellavan.AuditStorage
{
}

