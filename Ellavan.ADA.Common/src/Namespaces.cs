// Namespaces that files of this assembly import but that no line of the tree declares, and from
// which no type is used. Declared empty so that the using lines resolve; nothing is added to them.
namespace Common.AuditDatabase
{
}

namespace Ellavan.ADA.AuditCoreHelpers
{
}

namespace Ellavan.ADA.Authorization
{
}

namespace Ellavan.ADA.Common.ADChange.ADSearch
{
}

namespace Ellavan.ADA.Common.ADChange.Probe
{
}

namespace Ellavan.ADA.Common.ADChange.Security
{
}

namespace Ellavan.ADA.Common.ADConnectors
{
}

namespace Ellavan.ADA.Common.AalResult
{
}

namespace Ellavan.ADA.Common.ActiveDirectory
{
}

namespace Ellavan.ADA.Common.ActiveDirectory.ConfigurationReport
{
}

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.Management
{
}

namespace Ellavan.ADA.Common.ActiveDirectoryServices.Management.Model
{
}

namespace Ellavan.ADA.Common.ActiveDirectoryServices.Naming
{
}

namespace Ellavan.ADA.Common.ActiveDirectoryServices.eSessionModel
{
}

namespace Ellavan.ADA.Common.BackgroundRoutine
{
}

namespace Ellavan.ADA.Common.ConfigServerHelpers
{
}

namespace Ellavan.ADA.Common.Data_Readers
{
}

namespace Ellavan.ADA.Common.Discovery
{
}

namespace Ellavan.ADA.Common.EllaVanLists.Advanced.Prop
{
}

namespace Ellavan.ADA.Common.EllaVanLists.Auditing
{
}

namespace Ellavan.ADA.Common.EllaVanLists.Trans
{
}

namespace Ellavan.ADA.Common.EllavanResources
{
}

namespace Ellavan.ADA.Common.Errors
{
}

namespace Ellavan.ADA.Common.IO.Settings.Registry
{
}

namespace Ellavan.ADA.Common.IOLogonIntegration
{
}

namespace Ellavan.ADA.Common.LegacyMembership
{
}

namespace Ellavan.ADA.Common.Logging.Record
{
}

namespace Ellavan.ADA.Common.LogonEventsStorage.Entity
{
}

namespace Ellavan.ADA.Common.Managedby
{
}

namespace Ellavan.ADA.Common.Management
{
}

namespace Ellavan.ADA.Common.Mapping
{
}

namespace Ellavan.ADA.Common.Packages
{
}

namespace Ellavan.ADA.Common.Protocols
{
}

namespace Ellavan.ADA.Common.Providers
{
}

namespace Ellavan.ADA.Common.RegistryInfoProviders
{
}

namespace Ellavan.ADA.Common.Repository.DatabaseInfoComposer
{
}

namespace Ellavan.ADA.Common.Resolvers
{
}

namespace Ellavan.ADA.Common.Resreplication
{
}

namespace Ellavan.ADA.Common.Services
{
}

namespace Ellavan.ADA.Common.Services.ChangeTypeService
{
}

namespace Ellavan.ADA.Common.Services.ObjectTypeService
{
}

namespace Ellavan.ADA.Common.Support
{
}

namespace Ellavan.ADA.Common.Tagging
{
}

namespace Ellavan.ADA.Common.Tools
{
}

namespace Ellavan.ADA.Common.Transactions
{
}

namespace Ellavan.ADA.Common.WinAPI
{
}

namespace Ellavan.ADA.Common.WinAPI.Unsafe.NativeMethods
{
}

namespace Ellavan.ADA.Common.flightRecorderService
{
}

namespace Ellavan.ADA.Interop
{
}

namespace Ellavan.ADA.Interop.CrossDomain
{
}

namespace Ellavan.ADA.Record.ADChange.Elements
{
}

namespace Ellavan.ADA.Reporting.Common.Configurations
{
}

namespace Ellavan.AuditCore.ConfigServer.ConfigServerHelpers
{
}

namespace Ellavan.AuditCore.Node.Audit
{
}

namespace Ellavan.AuditCore.Node.Services
{
}

namespace Ellavan.Auditing.Authentication
{
}

namespace Ellavan.Auditing.Authorization
{
}

namespace Ellavan.Auditing.EventLogProcessing
{
}

namespace Ellavan.Auditing.Helpers
{
}

namespace Ellavan.Auditing.Processing
{
}

namespace Ellavan.Auditing.Properties
{
}

namespace Ellavan.Auditing.Services.ChangedObject
{
}

namespace Ellavan.Auditing.Services.FileStorage
{
}

namespace Ellavan.Auditing.StateInTime
{
}

namespace Ellavan.Auditing.Workflow.ActiveDirectory
{
}

namespace Ellavan.Auditing.Workflow.Common
{
}

namespace Ellavan.Auditing.Workflow.Services.ActiveDirectory
{
}

namespace Ellavan.Common.Abstractions
{
}

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory.ActiveDirectoryConnection
{
}

namespace Ellavan.Common.ActiveDirectory.Connection
{
}

namespace Ellavan.Common.ActiveDirectory.Connectors
{
}

namespace Ellavan.Common.AuditArchive
{
}

namespace Ellavan.Common.AuditCoreConfiguration
{
}

namespace Ellavan.Common.Auditing.Entities
{
}

namespace Ellavan.Common.Auditing.Integration
{
}

namespace Ellavan.Common.BaseLocalization
{
}

namespace Ellavan.Common.Collections
{
}

namespace Ellavan.Common.Configuration
{
}

namespace Ellavan.Common.Data
{
}

namespace Ellavan.Common.DataContracts
{
}

namespace Ellavan.Common.Database
{
}

namespace Ellavan.Common.DatabaseInterop
{
}

namespace Ellavan.Common.Interfaces
{
}

namespace Ellavan.Common.Interop
{
}

namespace Ellavan.Common.Localization
{
}

namespace Ellavan.Common.Logs
{
}

namespace Ellavan.Common.LongTasks
{
}

namespace Ellavan.Common.LongTasks.Impl
{
}

namespace Ellavan.Common.Properties
{
}

namespace Ellavan.Common.Registry
{
}

namespace Ellavan.Common.Services.Threading.Extensions
{
}

namespace Ellavan.Common.SimpleDB
{
}

namespace Ellavan.Common.WeakReference
{
}

namespace Ellavan.CommonServices.ActiveDirectory
{
}

namespace Ellavan.Global
{
}

namespace Ellavan.MembershipTracker.Data
{
}

namespace Ellavan.MembershipTracker.Interfaces.Data
{
}

namespace Ellavan.MembershipTracker.Legacy
{
}

namespace Ellavan.Service
{
}

namespace Ellavan.Utilities
{
}

namespace Ellavan.Utils
{
}

namespace Ellavan.WW.Utils
{
}

namespace ExtensionMethods
{
}

namespace LogonSessionManagement.Common
{
}

namespace LogonSessionManagement.Interfaces
{
}

namespace LogonSessionManagement.Interfaces.LogonSession
{
}

namespace LogonSessionManagement.Retention
{
}

namespace MembershipTracker
{
}

namespace MembershipTracker.AD
{
}

namespace MembershipTracker.Data
{
}

namespace MembershipTracker.ErrorCollector
{
}

namespace MembershipTracker.Interfaces.Core
{
}

namespace MembershipTracker.Interfaces.Data
{
}

namespace Utils
{
}

namespace com.ellavan.ada.licensing.core
{
}

namespace com.ellavan.ada.licensing.core.manager
{
}

namespace com.ellavan.common.licensing.types
{
}
