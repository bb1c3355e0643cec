// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the lock and
// creation policies this host names stand in 055 under these namespaces (as in 126).
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using System.Collections.Concurrent;
// The default data collection status of 120's IBackgroundTaskManager is 141's, not the
// scheduler task's (Ellavan.Spa.Common.TaskStatus).
global using TaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;
// The token 120's task manager interface takes (Ellavan.Spa.Common's token and its source stand in
// 055; the files that alias them name 055's).
global using Ellavan.Common.Sit.Cancellation;
global using Throw = Ellavan.Common.Sit.Throw;
// Names that 120 (Ellavan.O365.Spa.Core.*) and 141 (Ellavan.Spa.Common.Core.*) both hold: this host
// calls 141's LogUtils members (LogEvent, LogOperationCanceled) and 120's O365 nodes and helpers.
global using LogUtils = Ellavan.Spa.Common.Core.Logging.LogUtils;
global using ManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.ManagedObjectNode;
global using ManagedObjectNode2 = Ellavan.O365.Spa.Core.Configurations.Nodes.ManagedObjectNode2;
global using AuditedSystems = Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
global using HostConfigurationHelper = Ellavan.O365.Spa.Core.Configurations.HostConfigurationHelper;
global using ConfigurationHelper = Ellavan.O365.Spa.Core.Configurations.ConfigurationHelper;
global using Ellavan.Common.Sit.Provider;
